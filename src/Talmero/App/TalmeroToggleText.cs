/*
 * Styles a TextMeshPro label that sits inside a toggle: the on/off flag from the base class and
 * the current selection state (normal, hover, pressed, disabled) pick one of eight font, color and
 * size sets. Those sets live in serialized fields and can be refilled from theme data, either
 * through one group/key entry (single-theme mode) or through eight separate per-state tokens. Each
 * write to them ends in ApplyState, which routes to a SetState* method that pushes the chosen
 * values onto the text. Text content comes from serialized locale keys or from a bound
 * TalmeroTextVM, and every refresh runs through SetText, which auto-sizes and then raises
 * OnTextChanged.
 */
using Talmero.Core;
using Talmero.App;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    [RequireComponent(typeof(TextMeshProUGUI)), DisallowMultipleComponent]
    public class TalmeroToggleText : TalmeroToggleViewChild
    {
        /// <summary>
        /// Raised at the end of every SetText, after the new string and auto sizing have been
        /// applied, so listeners see the final text and size.
        /// </summary>
        public event System.Action<TalmeroToggleText> OnTextChanged;

        public override bool UseBaseLocale => true;

        /// <summary>
        /// Decides from the bound view model; with no view model the base answer stands.
        /// PlainTextMode wins over everything, so plain text with LocaleOverride set still reports
        /// false.
        /// </summary>
        protected override bool HasLocale
        {
            get
            {
                if (_vm is null) return base.HasLocale;

                if (_vm.PlainTextMode)
                {
                    return false;
                }

                // 本地化覆盖
                if (_vm.LocaleOverride)
                {
                    // An override only counts when both keys are filled in; for example group
                    // "Menu" with an empty key yields false.
                    return !string.IsNullOrEmpty(_vm.LocaleGroup) &&
                           !string.IsNullOrEmpty(_vm.LocaleKey);
                }

                return base.HasLocale;
            }
        }

        /// <summary>
        /// Sixteen slots, a font and a color slot for each of the eight on/off × state
        /// combinations, each naming the serialized group and key paths of one token field, such as
        /// "_onNormalTheme.fontGroup".
        /// </summary>
        private static readonly ThemeTokenSlot[] s_slots = new[]
        {
            new ThemeTokenSlot("On/Normal Font", nameof(_onNormalTheme) + ".fontGroup", nameof(_onNormalTheme) + ".fontKey"),
            new ThemeTokenSlot("On/Normal Color", nameof(_onNormalTheme) + ".colorGroup", nameof(_onNormalTheme) + ".colorKey"),

            new ThemeTokenSlot("On/Hover Font", nameof(_onHoverTheme) + ".fontGroup", nameof(_onHoverTheme) + ".fontKey"),
            new ThemeTokenSlot("On/Hover Color", nameof(_onHoverTheme) + ".colorGroup", nameof(_onHoverTheme) + ".colorKey"),

            new ThemeTokenSlot("On/Pressed Font", nameof(_onPressedTheme) + ".fontGroup", nameof(_onPressedTheme) + ".fontKey"),
            new ThemeTokenSlot("On/Pressed Color", nameof(_onPressedTheme) + ".colorGroup", nameof(_onPressedTheme) + ".colorKey"),

            new ThemeTokenSlot("On/Disabled Font", nameof(_onDisabledTheme) + ".fontGroup", nameof(_onDisabledTheme) + ".fontKey"),
            new ThemeTokenSlot("On/Disabled Color", nameof(_onDisabledTheme) + ".colorGroup", nameof(_onDisabledTheme) + ".colorKey"),

            new ThemeTokenSlot("Off/Normal Font", nameof(_offNormalTheme) + ".fontGroup", nameof(_offNormalTheme) + ".fontKey"),
            new ThemeTokenSlot("Off/Normal Color", nameof(_offNormalTheme) + ".colorGroup", nameof(_offNormalTheme) + ".colorKey"),

            new ThemeTokenSlot("Off/Hover Font", nameof(_offHoverTheme) + ".fontGroup", nameof(_offHoverTheme) + ".fontKey"),
            new ThemeTokenSlot("Off/Hover Color", nameof(_offHoverTheme) + ".colorGroup", nameof(_offHoverTheme) + ".colorKey"),

            new ThemeTokenSlot("Off/Pressed Font", nameof(_offPressedTheme) + ".fontGroup", nameof(_offPressedTheme) + ".fontKey"),
            new ThemeTokenSlot("Off/Pressed Color", nameof(_offPressedTheme) + ".colorGroup", nameof(_offPressedTheme) + ".colorKey"),

            new ThemeTokenSlot("Off/Disabled Font", nameof(_offDisabledTheme) + ".fontGroup", nameof(_offDisabledTheme) + ".fontKey"),
            new ThemeTokenSlot("Off/Disabled Color", nameof(_offDisabledTheme) + ".colorGroup", nameof(_offDisabledTheme) + ".colorKey"),
        };
        /// <summary>
        /// Single-theme mode exposes the base slots (one group/key pair), otherwise the per-state
        /// slots above.
        /// </summary>
        public override System.Collections.Generic.IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots => _useSingleTheme ? base.ThemeTokenSlots : s_slots;

        public override bool UseBaseTheme => _useSingleTheme;
        /// <summary>
        /// In per-state mode one filled token is enough: if only _offHoverTheme has a color, this
        /// is true.
        /// </summary>
        protected override bool HasTheme
        {
            get
            {
                if (!_useSingleTheme)
                {
                    return _onNormalTheme.HasFont || _onNormalTheme.HasColor ||
                           _onHoverTheme.HasFont || _onHoverTheme.HasColor ||
                           _onPressedTheme.HasFont || _onPressedTheme.HasColor ||
                           _onDisabledTheme.HasFont || _onDisabledTheme.HasColor ||
                           _offNormalTheme.HasFont || _offNormalTheme.HasColor ||
                           _offHoverTheme.HasFont || _offHoverTheme.HasColor ||
                           _offPressedTheme.HasFont || _offPressedTheme.HasColor ||
                           _offDisabledTheme.HasFont || _offDisabledTheme.HasColor;
                }

                // Single-theme mode needs both _themeGroup and _themeKey to be non-empty.
                return !string.IsNullOrEmpty(_themeGroup) && !string.IsNullOrEmpty(_themeKey);
            }
        }

        public TextMeshProUGUI UnityText => _text;

        [SerializeField]
        private TextMeshProUGUI _text;

        /// <summary>
        /// Font type last pushed to the text by SetFont; ApplyLocaleImpl reads it to pick the
        /// matching font asset for a new locale.
        /// </summary>
        [SerializeField, ReadOnly]
        private FontTypes _currentFont;

        // ---------------- ON ----------------

        [SerializeField]
        private FontTypes _onFont = FontTypes.Regular;

        [SerializeField]
        private FontTypes _onHoverFont = FontTypes.Regular;

        [SerializeField]
        private FontTypes _onPressedFont = FontTypes.Regular;

        [SerializeField]
        private FontTypes _onDisabledFont = FontTypes.Thin;

        [SerializeField]
        private Color _onTextColor = Color.white;

        [SerializeField]
        private Color _onHoverTextColor = Color.white;

        [SerializeField]
        private Color _onPressedTextColor = Color.white;

        [SerializeField]
        private Color _onDisableTextColor = Color.gray;

        [SerializeField]
        private float _onTextSize = 24;

        [SerializeField]
        private float _onHoverTextSize = 24;

        [SerializeField]
        private float _onPressedTextSize = 24;

        [SerializeField]
        private float _onDisableTextSize = 20;

        // ---------------- OFF ----------------

        [SerializeField]
        private FontTypes _offFont = FontTypes.Thin;

        [SerializeField]
        private FontTypes _offHoverFont = FontTypes.Thin;

        [SerializeField]
        private FontTypes _offPressedFont = FontTypes.Thin;

        [SerializeField]
        private FontTypes _offDisabledFont = FontTypes.Thin;

        [SerializeField]
        private Color _offTextColor = Color.white;

        [SerializeField]
        private Color _offHoverTextColor = Color.white;

        [SerializeField]
        private Color _offPressedTextColor = Color.white;

        [SerializeField]
        private Color _offDisableTextColor = Color.gray;

        [SerializeField]
        private float _offTextSize = 20;

        [SerializeField]
        private float _offHoverTextSize = 20;

        [SerializeField]
        private float _offPressedTextSize = 20;

        [SerializeField]
        private float _offDisabledTextSize = 20;


        /// <summary>
        /// Picks the theme source: true reads one TalmeroToggleTextThemeData by
        /// _themeGroup/_themeKey, false reads the eight token fields below.
        /// </summary>
        [SerializeField]
        private bool _useSingleTheme;

        /// <summary>
        /// Per-state tokens, read only when _useSingleTheme is false; each may carry a font
        /// reference, a color reference, both or neither.
        /// </summary>
        [SerializeField]
        private TalmeroTextStateToken _onNormalTheme;
        [SerializeField]
        private TalmeroTextStateToken _onHoverTheme;
        [SerializeField]
        private TalmeroTextStateToken _onPressedTheme;
        [SerializeField]
        private TalmeroTextStateToken _onDisabledTheme;

        [SerializeField]
        private TalmeroTextStateToken _offNormalTheme;
        [SerializeField]
        private TalmeroTextStateToken _offHoverTheme;
        [SerializeField]
        private TalmeroTextStateToken _offPressedTheme;
        [SerializeField]
        private TalmeroTextStateToken _offDisabledTheme;

        /// <summary>
        /// Passed to TalmeroTextViewUtils.AutoSize after each text change and on enable.
        /// </summary>
        [SerializeField]
        private bool _autoSizeWidth;

        [SerializeField]
        private bool _autoSizeHeight;


        // 检视面板
        protected override void OnValidate()
        {
            base.OnValidate();

            // Seeding runs only while _text is unassigned, so the current label's look is copied
            // into all eight states once and later edits to those fields are kept.
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
                // Detects which font type the label's current asset matches in the editor locale;
                // None means no match, and the font fields are then left alone.
                var fontType = LocaleHelper.GetFontTypesForEditor(_currentLocale, _text.font);

                if (fontType != FontTypes.None)
                {
                    _onFont = fontType;
                    _onHoverFont = fontType;
                    _onPressedFont = fontType;
                    _onDisabledFont = fontType;
                    _offFont = fontType;
                    _offHoverFont = fontType;
                    _offPressedFont = fontType;
                    _offDisabledFont = fontType;
                }
                // Sizes and colors are copied unconditionally, so every state starts out looking
                // like the label as it was authored.
                _onTextSize = _text.fontSize;
                _onHoverTextSize = _text.fontSize;
                _onPressedTextSize = _text.fontSize;
                _onDisableTextSize = _text.fontSize;
                _offTextSize = _text.fontSize;
                _offHoverTextSize = _text.fontSize;
                _offDisabledTextSize = _text.fontSize;
                _offPressedTextSize = _text.fontSize;

                _onTextColor = _text.color;
                _onHoverTextColor = _text.color;
                _onPressedTextColor = _text.color;
                _onDisableTextColor = _text.color;
                _offTextColor = _text.color;
                _offHoverTextColor = _text.color;
                _offPressedTextColor = _text.color;
                _offDisableTextColor = _text.color;
            }
        }

        /// <summary>
        /// Leaves target unchanged and logs when the theme gives FontTypes.None, so a bad entry
        /// keeps the previous font.
        /// </summary>
        private void ApplyFont(ref FontTypes target, FontTypes fontType)
        {
            if (fontType != FontTypes.None)
                target = fontType;
            else
                TalmeroDebug.LogError("FontType is None.", this);
        }

        /// <summary>
        /// Zero or negative sizes are rejected and logged, keeping the previous size; for example
        /// fontSize 0 leaves _onTextSize at 24.
        /// </summary>
        private void ApplyFontSize(ref float target, float fontSize)
        {
            if (fontSize > 0)
                target = fontSize;
            else
                TalmeroDebug.LogError("Font size is invalid.", this);
        }

        /// <summary>
        /// Writes one state's values through the refs; a token with neither HasFont nor HasColor
        /// changes nothing, and a missing lookup is logged without touching the target.
        /// </summary>
        private void ApplyStateTheme(TalmeroTheme theme, TalmeroTextStateToken st, ref FontTypes fontTarget, ref float sizeTarget, ref Color colorTarget)
        {
            if (st.HasFont)
            {
                var ft = ThemeHelper.GetThemeData<TalmeroTextFontThemeData>(theme, st.fontGroup, st.fontKey);

                if (ft != null)
                {
                    ApplyFont(ref fontTarget, ft.font);
                    // Font and size come from the same font entry and are checked separately, so a
                    // valid font with size 0 still changes the font.
                    ApplyFontSize(ref sizeTarget, ft.fontSize);
                }
                else
                {
                    TalmeroDebug.LogError(
                        "Font theme not found. Group=" + st.fontGroup + ", Key=" + st.fontKey,
                        this
                    );
                }
            }

            if (st.HasColor)
            {
                var c = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, st.colorGroup, st.colorKey);

                if (c != null)
                {
                    colorTarget = c.color;
                }
                else
                {
                    TalmeroDebug.LogError(
                        "Color theme not found. Group=" + st.colorGroup + ", Key=" + st.colorKey,
                        this
                    );
                }
            }
        }

        /// <summary>
        /// Both branches fill the same sixteen fields; only the source of the tokens differs.
        /// </summary>
        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            if (_useSingleTheme)
            {
                var td = ThemeHelper.GetThemeData<TalmeroToggleTextThemeData>(theme, _themeGroup, _themeKey);

                if (td == null)
                {
                    TalmeroDebug.LogError(
                        "[TalmeroToggleTextThemeData] Theme data not found. Group=" + _themeGroup + ", Key=" + _themeKey,
                        this
                    );
                    // Returning here skips ApplyState, so the text keeps its earlier styling when
                    // the single-theme entry is missing.
                    return;
                }

                // ===================== ON 状态 =====================
                ApplyStateTheme(theme, td.onNormal, ref _onFont, ref _onTextSize, ref _onTextColor);
                ApplyStateTheme(theme, td.onHover, ref _onHoverFont, ref _onHoverTextSize, ref _onHoverTextColor);
                ApplyStateTheme(theme, td.onPressed, ref _onPressedFont, ref _onPressedTextSize, ref _onPressedTextColor);
                ApplyStateTheme(theme, td.onDisabled, ref _onDisabledFont, ref _onDisableTextSize, ref _onDisableTextColor);


                // ==================== OFF 状态 ====================
                ApplyStateTheme(theme, td.offNormal, ref _offFont, ref _offTextSize, ref _offTextColor);
                ApplyStateTheme(theme, td.offHover, ref _offHoverFont, ref _offHoverTextSize, ref _offHoverTextColor);
                ApplyStateTheme(theme, td.offPressed, ref _offPressedFont, ref _offPressedTextSize, ref _offPressedTextColor);
                ApplyStateTheme(theme, td.offDisabled, ref _offDisabledFont, ref _offDisabledTextSize, ref _offDisableTextColor);
            }
            else
            {
                // ===================== ON 状态 =====================
                ApplyStateTheme(theme, _onNormalTheme, ref _onFont, ref _onTextSize, ref _onTextColor);
                ApplyStateTheme(theme, _onHoverTheme, ref _onHoverFont, ref _onHoverTextSize, ref _onHoverTextColor);
                ApplyStateTheme(theme, _onPressedTheme, ref _onPressedFont, ref _onPressedTextSize, ref _onPressedTextColor);
                ApplyStateTheme(theme, _onDisabledTheme, ref _onDisabledFont, ref _onDisableTextSize, ref _onDisableTextColor);


                // ==================== OFF 状态 ====================
                ApplyStateTheme(theme, _offNormalTheme, ref _offFont, ref _offTextSize, ref _offTextColor);
                ApplyStateTheme(theme, _offHoverTheme, ref _offHoverFont, ref _offHoverTextSize, ref _offHoverTextColor);
                ApplyStateTheme(theme, _offPressedTheme, ref _offPressedFont, ref _offPressedTextSize, ref _offPressedTextColor);
                ApplyStateTheme(theme, _offDisabledTheme, ref _offDisabledFont, ref _offDisabledTextSize, ref _offDisableTextColor);
            }

            // The fields alone do not change the label; this pushes the freshly themed values for
            // the current on/off flag and state onto the text.
            ApplyState();
        }

        protected override void ApplyLocaleImpl(string locale)
        {
            // Uses _currentFont rather than a state field, so the label keeps its current weight
            // and only the asset changes to the locale's variant.
            var targetFont = LocaleHelper.GetFontAsset(locale, _currentFont);
            if (targetFont != null && targetFont != _text.font) _text.font = targetFont;

            // Text is set after the font is swapped for the locale, so auto sizing in SetText
            // measures the new string with that font.
            SetText();
        }

        /// <summary>
        /// Without a view model the serialized locale keys drive the text; with one, the view model
        /// is passed as well.
        /// </summary>
        private void SetText()
        {
            if (_vm is null)
            {
                TalmeroTextViewUtils.SetText(_text, _localeGroup, _localeKey, this);
            }
            else
            {
                TalmeroTextViewUtils.SetText(_text, _vm, _localeGroup, _localeKey, this);
            }

            // Auto sizing has to follow the text change so it measures the new string.
            TalmeroTextViewUtils.AutoSize(_text, _autoSizeWidth, _autoSizeHeight);

            OnTextChanged?.Invoke(this);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Notifications from any other view model are ignored, including ones that arrive
            // after unbinding, since _vm is then null.
            if (vm != _vm) return;

            switch (name)
            {
                // Every one of these members can change the displayed string, so each triggers a
                // full SetText.
                case nameof(TalmeroTextVM.Text):
                case nameof(TalmeroTextVM.SmartStrings):
                case nameof(TalmeroTextVM.PlainTextMode):
                case nameof(TalmeroTextVM.LocaleGroup):
                case nameof(TalmeroTextVM.LocaleKey):
                case nameof(TalmeroTextVM.SetLocale):
                case nameof(TalmeroTextVM.CopyFrom):
                    SetText();
                    break;

                // Enabled toggles only the text component, while Visible below activates or
                // deactivates the whole GameObject.
                case nameof(TalmeroViewModel.Enabled):
                    _text.enabled = _vm.Enabled;
                    break;
                case nameof(TalmeroViewModel.Visible):
                    _text.gameObject.SetActive(_vm.Visible);
                    break;
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroTextVM vm)
            {
                _vm = vm;
                return true;
            }
            // Only a TalmeroTextVM binds, and returning false declines any other view model.
            return false;
        }

        /// <summary>
        /// Set by BindImpl and cleared by UnbindImpl; null means the text comes from the serialized
        /// locale keys.
        /// </summary>
        private TalmeroTextVM _vm;

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Clears only when the matching view model is unbound, so unbinding an unrelated one
            // keeps the current binding.
            if (viewModel == _vm) _vm = null;

            base.UnbindImpl(viewModel);
        }

        /// <summary>
        /// Overrides the base version, which calls ApplyState, so this path only syncs view-model
        /// state; styling is applied by the base InitializeComponentImpl.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            // Without a bound view model, enabled, visible and text are left as authored.
            if (_vm is null) return;
            _text.enabled = _vm.Enabled;
            _text.gameObject.SetActive(_vm.Visible);
            SetText();
        }

        /// <summary>
        /// Skips all work when the type is unchanged, which avoids repeated asset lookups on every
        /// state change.
        /// </summary>
        private void SetFont(FontTypes fontType)
        {
            if (_currentFont != fontType)
            {
                _currentFont = fontType;
                // _currentFont is updated before the lookup, so a null asset still records the new
                // type while the text keeps its old font.
                var targetFont = LocaleHelper.GetFontAsset(_currentLocale, fontType);
                if (targetFont != null && targetFont != _text.font) _text.font = targetFont;
            }
        }

        /// <summary>
        /// The base OnValidate calls ApplyState before the derived OnValidate assigns _text, so
        /// each SetState* method checks for null first.
        /// </summary>
        protected override void SetStateNormal()
        {
            if (_text == null) return;
            // _isOn picks the on or off set; the other three SetState* methods follow the same
            // color, font, size order with their own fields.
            _text.color = _isOn ? _onTextColor : _offTextColor;
            SetFont(_isOn ? _onFont : _offFont);
            _text.fontSize = _isOn ? _onTextSize : _offTextSize;
        }

        protected override void SetStateHighlighted()
        {
            if (_text == null) return;
            _text.color = _isOn ? _onHoverTextColor : _offHoverTextColor;
            SetFont(_isOn ? _onHoverFont : _offHoverFont);
            _text.fontSize = _isOn ? _onHoverTextSize : _offHoverTextSize;
        }

        protected override void SetStatePressed()
        {
            if (_text == null) return;
            _text.color = _isOn ? _onPressedTextColor : _offPressedTextColor;
            SetFont(_isOn ? _onPressedFont : _offPressedFont);
            _text.fontSize = _isOn ? _onPressedTextSize : _offPressedTextSize;
        }

        protected override void SetStateDisabled()
        {
            if (_text == null) return;
            _text.color = _isOn ? _onDisableTextColor : _offDisableTextColor;
            SetFont(_isOn ? _onDisabledFont : _offDisabledFont);
            _text.fontSize = _isOn ? _onDisableTextSize : _offDisabledTextSize;
        }

        /// <summary>
        /// Auto-sizes again on enable, when the text may have changed while the object was
        /// inactive.
        /// </summary>
        protected override void OnEnableImpl()
        {
            TalmeroTextViewUtils.AutoSize(_text, _autoSizeWidth, _autoSizeHeight);
        }
    }
}
