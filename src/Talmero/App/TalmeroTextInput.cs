/*
 * Wraps a TextMeshPro input field as a themed view that can be bound to a view model. It copies
 * look settings (transition, colors, sprites, font, text color) into the input field and its text
 * component. It re-raises the field's select, deselect, end-edit, submit and value-change events
 * with itself as the sender. It also tracks focus for Tab navigation and an optional ASCII-only
 * input mode. Theme application first resolves tokens into the serialized fields; SyncComponent
 * then pushes them to the input field and UpdateText to the text component. Focus and interactable
 * changes flow through Sync, where a bound view model's Interactable overrides the flag before
 * children and text color are refreshed.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// OnValidate and InitializeComponentImpl look up the TMP_InputField on this same GameObject,
    /// which RequireComponent guarantees is present.
    /// </summary>
    [RequireComponent(typeof(TMP_InputField))]
    [DisallowMultipleComponent]
    public class TalmeroTextInput : TalmeroSelectableView, IScrollHandler
    {
        #region Serialized

        /// <summary>
        /// Filled from this GameObject by OnValidate or InitializeComponentImpl when left empty;
        /// SetContentType, SetText and SetTextDirect do nothing while it is null.
        /// </summary>
        [SerializeField] private TMP_InputField _inputField;
        /// <summary>
        /// OnValidate writes this back into the input field's textComponent, so the component
        /// assigned here replaces the field's own; UpdateText styles it.
        /// </summary>
        [SerializeField] private TMP_Text _text;
        /// <summary>
        /// Written back into the input field's placeholder on every OnValidate.
        /// </summary>
        [SerializeField] private Graphic _placeHolder;

        // FSM 동기화 여부 판단용 내부 플래그
        [SerializeField, ReadOnly] private bool _isFocused = false;
        /// <summary>
        /// Tab moves focus here; a non-interactable target is skipped by following its own
        /// NextField if it is also a TalmeroTextInput.
        /// </summary>
        [SerializeField] private Selectable _nextField = null;

        /// <summary>
        /// When set, ApplyEnglishInputMode installs ValidateEnglishChar and turns the IME off while
        /// focused; change it at runtime through SetForceEnglishInput so the IME mode is restored
        /// correctly.
        /// </summary>
        [SerializeField] private bool _forceEnglishInput = false;
        
        #endregion


        #region Theme Fields

        /// <summary>
        /// Copied into the input field by SyncComponent unless it carries a TalmeroToggleImage, in
        /// which case the input field gets no target graphic.
        /// </summary>
        [SerializeField] private Graphic _targetGraphic;
        /// <summary>
        /// Written into the target graphic when that graphic is an Image; seeded from that Image in
        /// OnValidate and replaced by the theme's normal sprite when one resolves.
        /// </summary>
        [SerializeField] private Sprite _sprite;
        /// <summary>
        /// These three mirror the input field's Selectable settings: OnValidate seeds them from the
        /// field once, a text-input theme overwrites them, and SyncComponent copies them back.
        /// </summary>
        [SerializeField] private SpriteState _spriteState = default;
        [SerializeField] private Selectable.Transition _transition = Selectable.Transition.ColorTint;
        [SerializeField] private ColorBlock _colorBlock = ColorBlock.defaultColorBlock;
        /// <summary>
        /// Token for the input field's selection highlight color, applied only when both group and
        /// key are non-empty.
        /// </summary>
        [SerializeField] private string _selectionColorGroup = "";
        [SerializeField] private string _selectionColorKey = "";

        /// <summary>
        /// Alternate target token used in place of _themeGroup/_themeKey while _isError is true and
        /// both parts are set.
        /// </summary>
        [SerializeField] private string _errorThemeGroup = "";
        [SerializeField] private string _errorThemeKey = "";

        /// <summary>
        /// Changed only through SetError, which re-applies the theme so the error token takes
        /// effect.
        /// </summary>
        [SerializeField, ReadOnly] private bool _isError = false;

        /// <summary>
        /// Font slot that UpdateText turns into a concrete font asset for the current locale; the
        /// font theme substitutes KRText when it names None.
        /// </summary>
        [SerializeField] private FontTypes _localeFontType = FontTypes.KRText;
        [SerializeField] private Color _textColor = Color.white;
        /// <summary>
        /// Applied to both the text component and the field's point size; the font theme
        /// substitutes 14 for zero or negative sizes.
        /// </summary>
        [SerializeField] private float _textSize = 14f;
        [SerializeField] private string _fontGroup = "";
        [SerializeField] private string _fontKey = "";
        [SerializeField] private string _colorGroup = "";
        [SerializeField] private string _colorKey = "";
        [SerializeField] private string _disableColorGroup = "";
        [SerializeField] private string _disableColorKey = "";
        /// <summary>
        /// Used instead of _textColor only while not interactable and only when the disable-color
        /// token pair is set.
        /// </summary>
        [SerializeField] private Color _disabledTextColor = Color.gray;

        /// <summary>
        /// Pairs a label with the field names of each group/key token; the array holds only names,
        /// so one static copy serves every instance through ThemeTokenSlots.
        /// </summary>
        private static readonly ThemeTokenSlot[] s_themeSlots = new[]
        {
            new ThemeTokenSlot("Target",        nameof(_themeGroup),             nameof(_themeKey)),
            new ThemeTokenSlot("Selection",     nameof(_selectionColorGroup),    nameof(_selectionColorKey)),
            new ThemeTokenSlot("Font",          nameof(_fontGroup),              nameof(_fontKey)),
            new ThemeTokenSlot("Color",         nameof(_colorGroup),             nameof(_colorKey)),
            new ThemeTokenSlot("Disable Color", nameof(_disableColorGroup),      nameof(_disableColorKey)),
            new ThemeTokenSlot("Error",         nameof(_errorThemeGroup),        nameof(_errorThemeKey))
        };

        public override bool UseBaseTheme => true;

        public override IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots => s_themeSlots;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each pair is tested as a unit; a pair with only a
        /// group or only a key counts as absent.
        /// </summary>
        protected override bool HasTheme => !string.IsNullOrEmpty(_themeGroup) && !string.IsNullOrEmpty(_themeKey)
                                            || !string.IsNullOrEmpty(_selectionColorGroup) && !string.IsNullOrEmpty(_selectionColorKey)
                                            || HasFontTheme
                                            || HasColorTheme
                                            || HasDisableColorTheme
                                            || HasErrorTheme;
        private bool HasFontTheme => !string.IsNullOrEmpty(_fontGroup) && !string.IsNullOrEmpty(_fontKey);
        private bool HasColorTheme => !string.IsNullOrEmpty(_colorGroup) && !string.IsNullOrEmpty(_colorKey);
        private bool HasDisableColorTheme => !string.IsNullOrEmpty(_disableColorGroup) && !string.IsNullOrEmpty(_disableColorKey);
        private bool HasErrorTheme => !string.IsNullOrEmpty(_errorThemeGroup) && !string.IsNullOrEmpty(_errorThemeKey);
        #endregion


        #region Properties

        public Selectable NextField { get => _nextField; set => _nextField = value; }

        #endregion


        #region Event

        /// <summary>
        /// Each event passes this component plus the field's current string; all are raised from
        /// listeners added in InitializeComponentImpl.
        /// </summary>
        public event Action<TalmeroTextInput, string> onDeselect;
        public event Action<TalmeroTextInput, string> onSelect;
        public event Action<TalmeroTextInput, string> onEndEdit;
        public event Action<TalmeroTextInput, string> onSubmit;
        public event Action<TalmeroTextInput, string> onStringChanged;
        /// <summary>
        /// Carries only the vertical scroll delta.
        /// </summary>
        public event Action<TalmeroTextInput, float> onScroll;

        #endregion

        
        #region Unity Event

        /// <summary>
        /// IScrollHandler entry point; it only re-raises the vertical delta to onScroll listeners.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            onScroll?.Invoke(this, eventData.scrollDelta.y);
        }

        #endregion


        #region Public Methods

        // 숫자 전용 등 InputField ContentType 변경
        public void SetContentType(TMP_InputField.ContentType type)
        {
            if (_inputField == null)
            {
                return;
            }
            _inputField.contentType = type;
        }

        // 영문(ASCII) 입력 전용 모드 토글 - true 시 IME는 포커스 동안 Off, 문자 검증은 ASCII 만 통과
        public void SetForceEnglishInput(bool enable)
        {
            // ApplyEnglishInputMode touches the IME only while the flag is true, so turning the
            // mode off while focused must restore the IME before the flag is cleared; otherwise
            // the IME would stay Off.
            if (!enable && _isFocused)
            {
                ApplyEnglishInputMode(false);
            }
            _forceEnglishInput = enable;
            // Re-applies with the new flag: enabling while focused switches the IME off at once;
            // disabling only removes the validator.
            ApplyEnglishInputMode(_isFocused);
        }
        
        /// <summary>
        /// focused picks IME Off versus Auto; when the mode is not forced, the IME is left alone
        /// and only the validator is cleared.
        /// </summary>
        private void ApplyEnglishInputMode(bool focused)
        {
            if (_inputField == null)
            {
                return;
            }
            // Assigning overwrites any other validator set on this field's onValidateInput.
            _inputField.onValidateInput = _forceEnglishInput ? ValidateEnglishChar : null;
            if (_forceEnglishInput)
            {
                Input.imeCompositionMode = focused ? IMECompositionMode.Off : IMECompositionMode.Auto;
            }
        }
        
        /// <summary>
        /// Returning '\0' makes the input field drop the character; for example 'a' (97) passes
        /// while a Hangul syllable, above 127, is rejected.
        /// </summary>
        private static char ValidateEnglishChar(string text, int charIndex, char addedChar)
        {
            // ASCII(0x00~0x7F) 외는 무시 -> 버퍼에 한글 등 비ASCII 문자 유입 차단
            return addedChar <= 127 ? addedChar : '\0';
        }

        // UI 갱신 전용 (OnChanged 루프 방지)
        public void SetTextDirect(string text)
        {
            if (_inputField == null)
            {
                return;
            }
            // Because onValueChanged is skipped, onStringChanged listeners are not re-triggered by
            // this write.
            _inputField.SetTextWithoutNotify(text);
            // 포커스 상태면 커서를 문자열 끝으로 이동하여 덮어씌워진 위치 보정
            if (_inputField.isFocused)
            {
                // A null text puts the caret at 0; "abc" puts it at 3.
                _inputField.caretPosition = text?.Length ?? 0;
            }
        }

        // 외부에서 사용: ViewModel 바인딩이 있으면 무시
        public void SetText(string text, bool withEvent = true)
        {
            if (_inputField == null)
            {
                return;
            }
            // While a view model is bound, its Text reaches the field through
            // OnPropertyChangedImpl, so direct writes here are ignored.
            if (_vm != null)
            {
                return;
            }
            // true assigns text, which raises onValueChanged and so onStringChanged; false skips
            // both.
            if (withEvent)
            {
                _inputField.text = text;
            }
            else
            {
                _inputField.SetTextWithoutNotify(text);
            }
        }

        /// <summary>
        /// On the first validation with no input field assigned, it adopts the field's text
        /// component, placeholder, Selectable look, interactable flag, font slot, color and size as
        /// its own settings; every validation then pushes those settings back to the field.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();

            if (_inputField == null)
            {
                _inputField = GetComponent<TMP_InputField>();
                _text = _inputField.textComponent;
                _placeHolder = _inputField.placeholder;

                _targetGraphic = _inputField.targetGraphic;
                _transition = _inputField.transition;
                _colorBlock = _inputField.colors;
                _spriteState = _inputField.spriteState;

                if (_targetGraphic is Image img)
                {
                    _sprite = img.sprite;
                }
                _interactable = _inputField.interactable;

                if (_text != null)
                {
                    // Maps the field's current font asset back to a slot for the current locale;
                    // None means no match, so the existing slot is kept.
                    FontTypes resolved = LocaleHelper.GetFontTypesForEditor(_currentLocale, _text.font);
                    if (resolved != FontTypes.None)
                    {
                        _localeFontType = resolved;
                    }
                    _textColor = _text.color;
                    _textSize = _text.fontSize;
                }

                // Turns off the field's automatic Selectable navigation; moving between fields
                // goes through NextField in Update instead.
                _inputField.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Runs on every validation, so the serialized _text and _placeHolder take precedence
            // over what is set on the input field.
            _inputField.textComponent = _text;
            _inputField.placeholder = _placeHolder;

            SyncComponent();
            UpdateText();
        }

        #endregion


        #region Theme

        /// <summary>
        /// Picks the target token (the error token while in error), looks up its data and applies
        /// it by type. A toggle-image entry is handed to the TalmeroToggleImage on the target
        /// graphic. A text-input entry is converted into transition, colors, sprite state and
        /// normal sprite. The selection color, text color and font tokens are then applied
        /// independently, and UpdateText pushes the font and color.
        /// </summary>
        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            string themeGroup = _themeGroup;
            string themeKey = _themeKey;

            // If the error pair is incomplete, the normal token is used, so an error state without
            // an error theme looks the same as the normal state.
            if (_isError && HasErrorTheme)
            {
                themeGroup = _errorThemeGroup;
                themeKey = _errorThemeKey;
            }

            if (!string.IsNullOrEmpty(themeGroup) && !string.IsNullOrEmpty(themeKey))
            {
                var data = ThemeHelper.GetThemeData<TalmeroThemeDatabase>(theme, themeGroup, themeKey);
                if (data == null)
                {
                    Debug.LogError($"[{nameof(TalmeroTextInput)}] TargetGraphic ThemeData not found. Group={themeGroup}, Key={themeKey}", this);
                }
                else if (data is TalmeroToggleImageThemeData)
                {
                    var toggle = _targetGraphic != null ? _targetGraphic.GetComponent<TalmeroToggleImage>() : null;
                    if (toggle != null)
                    {
                        toggle.SetSingleThemeData(theme, themeGroup, themeKey);
                        // This SyncComponent call clears the field's transition and target
                        // graphic, so the toggle image's styling is not overridden.
                        SyncComponent();
                    }
                    else
                    {
                        Debug.LogError($"[{nameof(TalmeroTextInput)}] {nameof(TalmeroToggleImageThemeData)}는 TargetGraphic에 {nameof(TalmeroToggleImage)}가 있어야 사용할 수 있습니다.", this);
                    }
                }
                else if (data is TalmeroTextInputThemeData themeData)
                {
                    // Reuses the button theme converters, so the states of a text-input entry are
                    // resolved the same way as a button's.
                    _transition = TalmeroButtonTheme.ToUnity(themeData.transition);
                    _colorBlock = TalmeroButtonTheme.BuildColorBlock(
                        theme,
                        themeData.normal,
                        themeData.highlighted,
                        themeData.pressed,
                        themeData.selected,
                        themeData.disabled,
                        themeData.colorMultiplier,
                        themeData.fadeDuration);

                    _spriteState = TalmeroButtonTheme.BuildSpriteState(
                        theme,
                        themeData.highlighted,
                        themeData.pressed,
                        themeData.selected,
                        themeData.disabled);

                    Sprite normalSprite = TalmeroButtonTheme.ResolveNormalSprite(theme, themeData.normal);
                    // When no normal sprite resolves, the previous sprite is kept.
                    if (normalSprite != null)
                    {
                        _sprite = normalSprite;
                    }

                    SyncComponent();
                }
                else
                {
                    Debug.LogError($"[{nameof(TalmeroTextInput)}] 지원하지 않는 ThemeData 타입: {data.GetType().Name}", this);
                }
            }

            // Unlike the other looks, the selection color goes straight to the input field instead
            // of through a serialized field.
            if (_inputField != null && !string.IsNullOrEmpty(_selectionColorGroup) && !string.IsNullOrEmpty(_selectionColorKey))
            {
                var selectionData = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, _selectionColorGroup, _selectionColorKey);
                if (selectionData != null)
                {
                    _inputField.selectionColor = selectionData.color;
                }
                else
                {
                    Debug.LogError($"[{nameof(TalmeroTextInput)}] SelectionColor not found. Group={_selectionColorGroup}, Key={_selectionColorKey}", this);
                }
            }

            // These only store color, font and size in fields; UpdateText applies them afterwards,
            // so this order matters.
            ApplyColorTheme(theme);
            ApplyFontTheme(theme);
            UpdateText();
        }

        private void ApplyColorTheme(TalmeroTheme theme)
        {
            if (HasColorTheme)
            {
                var colorData = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, _colorGroup, _colorKey);
                if (colorData != null)
                {
                    _textColor = colorData.color;
                }
                else
                {
                    Debug.LogError($"[{nameof(TalmeroTextInput)}] Text color theme not found. Group={_colorGroup}, Key={_colorKey}", this);
                }
            }

            if (HasDisableColorTheme)
            {
                var disableData = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, _disableColorGroup, _disableColorKey);
                if (disableData != null)
                {
                    _disabledTextColor = disableData.color;
                }
                else
                {
                    Debug.LogError($"[{nameof(TalmeroTextInput)}] Disable color theme not found. Group={_disableColorGroup}, Key={_disableColorKey}", this);
                }
            }
        }

        private void ApplyFontTheme(TalmeroTheme theme)
        {
            if (!HasFontTheme)
            {
                return;
            }

            var fontData = ThemeHelper.GetThemeData<TalmeroTextFontThemeData>(theme, _fontGroup, _fontKey);
            if (fontData == null)
            {
                Debug.LogError($"[{nameof(TalmeroTextInput)}] Font theme not found. Group={_fontGroup}, Key={_fontKey}", this);
                return;
            }

            // Falls back to defaults: a font of None becomes KRText, and a size of 0 or below
            // becomes 14.
            _localeFontType = fontData.font == FontTypes.None ? FontTypes.KRText : fontData.font;
            _textSize = fontData.fontSize <= 0f ? 14f : fontData.fontSize;
        }

        private void UpdateText()
        {
            if (_text == null)
            {
                return;
            }

            // If the locale has no asset for the slot, the font and the field's point size are
            // left as they are, but color and size still reach the text component.
            TMP_FontAsset fontAsset = LocaleHelper.GetFontAsset(_currentLocale, _localeFontType);
            if (fontAsset != null)
            {
                if (_text.font != fontAsset)
                {
                    _text.font = fontAsset;
                }

                // Both the text component and the field's fontAsset are set; each is compared
                // first so an unchanged asset is not reassigned.
                if (_inputField != null && _inputField.fontAsset != fontAsset)
                {
                    _inputField.fontAsset = fontAsset;
                }

                if (_inputField != null)
                {
                    _inputField.pointSize = _textSize;
                }
            }

            _text.color = ResolveTextColor();
            _text.fontSize = _textSize;
        }

        /// <summary>
        /// Example: not interactable with a disable token set gives _disabledTextColor; not
        /// interactable without one keeps _textColor.
        /// </summary>
        private Color ResolveTextColor()
        {
            if (!_interactable && HasDisableColorTheme)
            {
                return _disabledTextColor;
            }
            return _textColor;
        }

        /// <summary>
        /// Copies the serialized look onto the input field, except when the target graphic carries
        /// a TalmeroToggleImage; then the field gets no transition and no graphic, and interactable
        /// and the other settings are not copied here.
        /// </summary>
        private void SyncComponent()
        {
            if (_inputField == null)
            {
                return;
            }

            // TalmeroToggleImage applies the theme through TargetGraphic.
            // Keep InputField logic from overriding that sprite/color.
            if (_targetGraphic != null && _targetGraphic.GetComponent<TalmeroToggleImage>() != null)
            {
                _inputField.transition = Selectable.Transition.None;
                _inputField.targetGraphic = null;
                return;
            }

            _inputField.targetGraphic = _targetGraphic;
            _inputField.transition = _transition;
            _inputField.colors = _colorBlock;
            _inputField.spriteState = _spriteState;
            _inputField.interactable = _interactable;

            if (_targetGraphic is Image img)
            {
                img.sprite = _sprite;
            }

            // For any transition other than ColorTint, resets the graphic's tint to white
            // instantly so no tint from a previous ColorTint transition remains.
            if (_transition != Selectable.Transition.ColorTint && _targetGraphic != null)
            {
                _targetGraphic.CrossFadeColor(Color.white, 0f, true, true);
            }
        }
        #endregion


        #region Initialize

        /// <summary>
        /// Fetches the field if it is unassigned, then wires its UnityEvents to focus tracking,
        /// English-mode switching and the public events; the listeners are added on every call.
        /// </summary>
        protected override void InitializeComponentImpl()
        {
            if (_inputField == null)
            {
                _inputField = GetComponent<TMP_InputField>();
            }

            if (_inputField == null)
            {
                Debug.LogError($"{nameof(TalmeroTextInput)} requires a {nameof(TMP_InputField)} component.");
            }

            // Deselect clears focus before restoring the IME, and select sets focus before
            // switching it off, so onDeselect and onSelect subscribers see the updated state.
            _inputField.onDeselect.AddListener(str =>
            {
                SetFocused(false);
                ApplyEnglishInputMode(false);
                onDeselect?.Invoke(this, str);
            });

            _inputField.onEndEdit.AddListener(str =>
            {
                onEndEdit?.Invoke(this, str);
            });

            _inputField.onSubmit.AddListener(str =>
            {
                onSubmit?.Invoke(this, str);
            });

            _inputField.onSelect.AddListener(str =>
            {
                SetFocused(true);
                ApplyEnglishInputMode(true);
                onSelect?.Invoke(this, str);
            });

            _inputField.onValueChanged.AddListener(str =>
            {
                onStringChanged?.Invoke(this, str);
            });

            // Starts in the unfocused mode: the validator is installed if the mode is forced, and
            // the IME is set to Auto.
            ApplyEnglishInputMode(false);
        }

        #endregion


        #region MVVM

        /// <summary>
        /// Non-null only while a TalmeroTextVM is bound; while it is set, SetText is ignored and
        /// its Interactable wins in Sync.
        /// </summary>
        private TalmeroTextVM _vm;

        /// <summary>
        /// Dispatches on the changed property name; CopyFrom refreshes text and error together.
        /// </summary>
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            switch (name)
            {
                // Text skipped during editing is not retried when focus ends; only a later Text or
                // CopyFrom notification writes it.
                case nameof(TalmeroTextVM.CopyFrom):
                    // 포커스 중이면 건드리지 않음 - 입력 끊김 방지
                    if (!_inputField.isFocused)
                    {
                        _inputField.SetTextWithoutNotify(_vm.Text);
                    }
                    SetError(_vm.IsError);
                    break;
                case nameof(TalmeroTextVM.Text):
                    // "텍스트 바뀌었는데 포커스 중" ->  VM->View 방향 드롭
                    if (!_inputField.isFocused)
                    {
                        _inputField.SetTextWithoutNotify(_vm.Text);
                    }
                    break;
                case nameof(TalmeroTextVM.IsError):
                    SetError(_vm.IsError);
                    break;
                // Sync reads _vm.Interactable itself, so no value is passed.
                case nameof(TalmeroTextVM.Interactable):
                    Sync();
                    break;
                case nameof(TalmeroTextVM.Visible):
                    this.gameObject.SetActive(_vm.Visible);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Accepts only TalmeroTextVM; for any other view model it returns false and leaves _vm
        /// unchanged.
        /// </summary>
        protected override bool BindImplChild(IViewModel viewModel)
        {
            if (viewModel is TalmeroTextVM vm)
            {
                _vm = vm;
                return true;
            }
            return false;
        }

        /// <summary>
        /// After this, SetText works again and Sync falls back to the component's own interactable
        /// flag.
        /// </summary>
        protected override void UnbindImplChild(IViewModel viewModel)
        {
            if (viewModel is TalmeroTextVM vm)
            {
                _vm = null;
            }
        }

        /// <summary>
        /// Pushes the whole view-model state at once without waiting for notifications; it does
        /// nothing before a model is bound or without a field.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            if (_vm == null || _inputField == null)
            {
                return;
            }

            _inputField.SetTextWithoutNotify(_vm.Text);
            _inputField.interactable = _vm.Interactable;
            this.gameObject.SetActive(_vm.Visible);
            SetError(_vm.IsError);
        }

        /// <summary>
        /// Each non-null child gets the current selection state; toggle children also receive the
        /// focus flag.
        /// </summary>
        protected override void SetChilds()
        {
            foreach (var child in _childs)
            {
                if (child == null)
                {
                    continue;
                }

                child.SetStatus(CurrentSelectionState);

                if (child is TalmeroToggleViewChild toggleChild)
                {
                    toggleChild.Set(_isFocused);
                }
            }
        }

        #endregion


        #region FSM Interface

        /// <summary>
        /// Keeps the current interactable flag and changes only focus.
        /// </summary>
        private void SetFocused(bool set)
        {
            Sync(set, _interactable);
        }

        public void SetInteractable(bool interactable)
        {
            Sync(_isFocused, interactable);
        }

        /// <summary>
        /// A call with the current value is ignored, so repeated IsError notifications do not
        /// re-apply the theme.
        /// </summary>
        public void SetError(bool isError)
        {
            if (_isError == isError)
            {
                return;
            }
            _isError = isError;
            // RefreshFocusState() 우회 - theme cache 우회 방지
            ApplyTheme(_currentTheme, true);
        }

        private void Sync(bool focus, bool interatable)
        {
            _isFocused = focus;
            _interactable = interatable;
            Sync();
        }

        /// <summary>
        /// Runs after every focus, interactable or bound Interactable change: it sets the field's
        /// flag, refreshes children and recolors the text for the enabled or disabled state.
        /// </summary>
        protected void Sync()
        {
            // VM 바인딩 시 VM의 Interactable이 최종 권한 (바인드된 상태면 FSM 호출이 무시됨)
            if (_vm != null)
            {
                _interactable = _vm.Interactable;
            }
            _inputField.interactable = _interactable;
            SetChilds();
            if (_text != null)
            {
                _text.color = ResolveTextColor();
            }
        }

        /// <summary>
        /// Restores the IME if it was switched off for focus, then clears focus so Update stops
        /// polling Tab.
        /// </summary>
        protected override void OnDisableImpl()
        {
            if (_isFocused)
            {
                ApplyEnglishInputMode(false);
            }
            _isFocused = false;
            base.OnDisableImpl();
        }

        #endregion


        #region Tab Navigation

        // 입력 중(isFocused) 동안 매 프레임 Tab 체크
        private void Update()
        {
            // Only a focused field with a NextField polls the Tab key.
            if (!_isFocused || _nextField == null)
            {
                return;
            }
            if (!Input.GetKeyDown(KeyCode.Tab))
            {
                return;
            }
            // 같은 프레임에 다른 입력 필드가 이미 이동시켰으면 무시 (한 번 누름에 한 칸만)
            if (Time.frameCount == s_lastTabMoveFrame)
            {
                return;
            }

            if (MoveFocusToNextField())
            {
                // Recorded only on success, so a failed move leaves other fields free to try in
                // the same frame.
                s_lastTabMoveFrame = Time.frameCount;
            }
        }
        
        /// <summary>
        /// Static, so it is shared by every instance. Example: after focus moves, the newly focused
        /// field sees the same Tab press in that frame and is blocked here.
        /// </summary>
        private static int s_lastTabMoveFrame = -1;

        // interactable한 다음 필드로 포커스 이동 - 자기 참조(A -> B -> A 순환) 루프백 시 멈춤
        private bool MoveFocusToNextField()
        {
            // Walks the chain: an interactable candidate is taken, a non-interactable
            // TalmeroTextInput hands over to its own NextField, and any other non-interactable
            // Selectable ends the search. Example: NextField B is disabled and B.NextField C is
            // enabled, so focus moves to C.
            Selectable candidate = _nextField;
            // Caps the walk at 32 hops, so a cycle of disabled fields that never returns here
            // cannot loop forever.
            const int safetyMax = 32;
            for (int guard = 0; candidate != null && guard < safetyMax; guard++)
            {
                // 자기 자신으로 순환 -> 다른 후보 없으므로 종료
                if (candidate == _inputField)
                {
                    // The comparison is against this component's TMP_InputField, so a chain that
                    // leads back here stops without moving focus.
                    return false;
                }
                if (candidate.interactable)
                {
                    break;
                }
                // 현재 candidate 가 TalmeroTextInput 이라면 (NextField) 으로 이어붙이기
                if (candidate.GetComponent<TalmeroTextInput>() is TalmeroTextInput ninp)
                {
                    candidate = ninp.NextField;
                }
                else
                {
                    candidate = null;
                }
            }
            // Also covers running out of hops while the candidate is still disabled.
            if (candidate == null || !candidate.interactable)
            {
                return false;
            }
            // 현재 포커스 해제 -> 다음 필드 선택 + 편집 시작 (onDeselect -> SetFocused(false) 자동 동작)
            _inputField.DeactivateInputField();
            candidate.Select();
            // Only TMP input fields are put straight into editing; other Selectables are only
            // selected.
            if (candidate is TMP_InputField neti)
            {
                neti.ActivateInputField();
            }
            return true;
        }

        #endregion
    }
}
