/*
 * Drives a TextMeshPro label from the interaction state, giving each state its own font type, size
 * and color. ApplyThemeImpl fills those per-state fields from a single theme entry or from four
 * per-state tokens, then ApplyState writes the current state's values onto the text. A font type
 * becomes a font asset through LocaleHelper using the current locale. _currentFont records the
 * type on display so ApplyLocaleImpl can resolve the same type for a new locale. The string comes
 * from a bound TalmeroTextVM or, without one, from the inherited locale group and key, and each
 * update is followed by auto-sizing and OnTextChanged.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// 인터랙션 상태(Normal/Hover/Pressed/Disabled)에 따라
    /// 텍스트 색상을 Theme 기반으로 변경하는 View.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    [DisallowMultipleComponent]
    public class TalmeroSelectableText : TalmeroSelectableChildView
    {
        [SerializeField] private TextMeshProUGUI _text;
        /// <summary>
        /// The font type last written to the text. SetFont compares against it, and ApplyLocaleImpl
        /// resolves it for a new locale.
        /// </summary>
        [SerializeField, ReadOnly] private FontTypes _currentFont;
        
        [SerializeField] private FontTypes _fontType = FontTypes.English;
        [SerializeField] private FontTypes _hoverFontType = FontTypes.English;
        [SerializeField] private FontTypes _pressedFontType = FontTypes.English;
        [SerializeField] private FontTypes _disabledFontType = FontTypes.English;
        
        [SerializeField] private Color _textColor = Color.white;
        [SerializeField] private Color _hoverTextColor = Color.white;
        [SerializeField] private Color _pressedTextColor = Color.white;
        [SerializeField] private Color _disabledTextColor = Color.gray;
        
        [SerializeField] private float _textSize = 24f;
        [SerializeField] private float _hoverTextSize = 24f;
        [SerializeField] private float _pressedTextSize = 24f;
        [SerializeField] private float _disabledTextSize = 20f;
        
        [SerializeField] private bool _useSingleTheme;
        [SerializeField] private TalmeroTextStateToken _normalTheme;
        [SerializeField] private TalmeroTextStateToken _hoverTheme;
        [SerializeField] private TalmeroTextStateToken _pressedTheme;
        [SerializeField] private TalmeroTextStateToken _disabledTheme;
        
        /// <summary>
        /// Passed to TalmeroTextViewUtils.AutoSize after every SetText and whenever the component
        /// is enabled.
        /// </summary>
        [SerializeField] private bool _autoSizeWidth;
        [SerializeField] private bool _autoSizeHeight;

        /// <summary>
        /// The bound view model, or null when the text comes from the locale group and key alone.
        /// </summary>
        private TalmeroTextVM _vm;

        /// <summary>
        /// Token slots used when _useSingleTheme is false. There is a font slot and a color slot
        /// per state, each naming the serialized group and key fields.
        /// </summary>
        private static readonly ThemeTokenSlot[] s_slots =
        {
            new ThemeTokenSlot("Normal Font", "_normalTheme.fontGroup", "_normalTheme.fontKey"),
            new ThemeTokenSlot("Normal Color", "_normalTheme.colorGroup", "_normalTheme.colorKey"),
            new ThemeTokenSlot("Hover Font", "_hoverTheme.fontGroup", "_hoverTheme.fontKey"),
            new ThemeTokenSlot("Hover Color", "_hoverTheme.colorGroup", "_hoverTheme.colorKey"),
            new ThemeTokenSlot("Pressed Font", "_pressedTheme.fontGroup", "_pressedTheme.fontKey"),
            new ThemeTokenSlot("Pressed Color", "_pressedTheme.colorGroup", "_pressedTheme.colorKey"),
            new ThemeTokenSlot("Disabled Font", "_disabledTheme.fontGroup", "_disabledTheme.fontKey"),
            new ThemeTokenSlot("Disabled Color", "_disabledTheme.colorGroup", "_disabledTheme.colorKey"),
        };

        /// <summary>
        /// Raised after the text is set and auto-sized, so listeners see the final size.
        /// </summary>
        public event Action<TalmeroSelectableText> OnTextChanged;
        
        public override bool UseBaseLocale => true;
        public override IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots => _useSingleTheme
            ? base.ThemeTokenSlots
            : s_slots;
        public override bool UseBaseTheme => _useSingleTheme;
        /// <summary>
        /// Per-state mode counts any font or color token. Single-theme mode needs both group and
        /// key to be non-empty.
        /// </summary>
        protected override bool HasTheme => !_useSingleTheme 
            ? (_normalTheme.HasFont || _normalTheme.HasColor 
                                    || _hoverTheme.HasFont || _hoverTheme.HasColor 
                                    || _pressedTheme.HasFont || _pressedTheme.HasColor 
                                    || _disabledTheme.HasFont || _disabledTheme.HasColor)
            : (!string.IsNullOrEmpty(_themeGroup) && !string.IsNullOrEmpty(_themeKey));

        public TextMeshProUGUI UnityText => _text;
        
        protected override void OnValidate()
        {
            base.OnValidate();
            
            // Runs on the first validation only. The component's current font, size and color
            // become the defaults for all four states. The font type is copied only when
            // LocaleHelper returns a type other than None for that asset and the current locale;
            // otherwise the inspector's types stay.
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
                var fontTypes = LocaleHelper.GetFontTypesForEditor(_currentLocale, _text.font);
                if (fontTypes != FontTypes.None)
                {
                    _currentFont = fontTypes;
                    _fontType = fontTypes;
                    _hoverFontType = fontTypes;
                    _pressedFontType = fontTypes;
                    _disabledFontType = fontTypes;
                }
                _textSize = _text.fontSize;
                _hoverTextSize = _text.fontSize;
                _pressedTextSize = _text.fontSize;
                _disabledTextSize = _text.fontSize;
                _textColor = _text.color;
                _hoverTextColor = _text.color;
                _pressedTextColor = _text.color;
                _disabledTextColor = _text.color;
            }
            // Reapplies the current state so inspector edits reach the text.
            ApplyState();
        }
        
        /// <summary>
        /// A None type is rejected and logged, and the target is left unchanged.
        /// </summary>
        private void ApplyFont(ref FontTypes target, FontTypes fontType)
        {
            if (fontType != FontTypes.None)
            {
                target = fontType;
                return;
            }

            TalmeroDebug.LogError($"FontType is None.", this);
        }

        /// <summary>
        /// A zero or negative size is rejected and logged, and the target is left unchanged.
        /// </summary>
        private void ApplyFontSize(ref float target, float fontSize)
        {
            if (fontSize > 0)
            {
                target = fontSize;
                return;
            }

            TalmeroDebug.LogError($"Font size is invalid.", this);
        }

        /// <summary>
        /// Each part changes only when the token names it and its lookup succeeds. A font entry
        /// supplies both type and size, and the two are checked separately. For example, a valid
        /// font type with size 0 updates the type, logs the size error and keeps the old size. A
        /// missing entry is logged and leaves that part's targets as they were.
        /// </summary>
        private void ApplyStateTheme(TalmeroTheme theme, TalmeroTextStateToken st,
                                     ref FontTypes fontTarget, ref float sizeTarget, ref Color colorTarget)
        {
            // ---------- Font ----------
            if (st.HasFont)
            {
                var fontData = ThemeHelper.GetThemeData<TalmeroTextFontThemeData>(theme, st.fontGroup, st.fontKey);
                if (fontData != null)
                {
                    ApplyFont(ref fontTarget, fontData.font);
                    ApplyFontSize(ref sizeTarget, fontData.fontSize);
                }
                else
                {
                    TalmeroDebug.LogError($"Font theme not found. Group={st.fontGroup}, Key={st.fontKey}", this);
                }
            }

            // ---------- Color ----------
            if (st.HasColor)
            {
                var colorData = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, st.colorGroup, st.colorKey);
                if (colorData != null)
                {
                    colorTarget = colorData.color;
                }
                else
                {
                    TalmeroDebug.LogError($"Color theme not found. Group={st.colorGroup}, Key={st.colorKey}", this);
                }
            }
        }
        
        /// <summary>
        /// A missing single-theme entry is logged and the method returns before ApplyState, so the
        /// text keeps showing its previous values.
        /// </summary>
        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            if (_useSingleTheme)
            {
                var data = ThemeHelper.GetThemeData<TalmeroSelectableTextThemeData>(theme, _themeGroup, _themeKey);
                if (data == null)
                {
                    TalmeroDebug.LogError($"[TalmeroSelectableTextThemeData] Theme data not found. Group={_themeGroup}, Key={_themeKey}", this);
                    return;
                }
                
                ApplyStateTheme(theme, data.normal, ref _fontType, ref _textSize, ref _textColor);
                ApplyStateTheme(theme, data.hover, ref _hoverFontType, ref _hoverTextSize, ref _hoverTextColor);
                ApplyStateTheme(theme, data.pressed, ref _pressedFontType, ref _pressedTextSize, ref _pressedTextColor);
                ApplyStateTheme(theme, data.disabled, ref _disabledFontType, ref _disabledTextSize, ref _disabledTextColor);
            }
            else
            {
                ApplyStateTheme(theme, _normalTheme, ref _fontType, ref _textSize, ref _textColor);
                ApplyStateTheme(theme, _hoverTheme, ref _hoverFontType, ref _hoverTextSize, ref _hoverTextColor);
                ApplyStateTheme(theme, _pressedTheme, ref _pressedFontType, ref _pressedTextSize, ref _pressedTextColor);
                ApplyStateTheme(theme, _disabledTheme, ref _disabledFontType, ref _disabledTextSize, ref _disabledTextColor);
            }
            ApplyState();
        }

        protected override void ApplyLocaleImpl(string locale)
        {
            // Resolves _currentFont rather than _fontType, so the new locale gets the font type of
            // the state currently shown. If no asset exists for that locale, the old asset stays.
            var fontAsset = LocaleHelper.GetFontAsset(locale, _currentFont);
            if (fontAsset != null && fontAsset != _text.font)
            {
                _text.font = fontAsset;
            }
            
            // The text is set after the font swap, so the auto-size inside SetText measures with
            // the new locale's font.
            SetText();
        }
        
        private void SetText()
        {
            // Without a view model, the text is looked up from the inherited locale group and key.
            // With one, the view model is passed along with the same keys.
            if (_vm == null)
            {
                TalmeroTextViewUtils.SetText(_text, _localeGroup, _localeKey, this);
            }
            else
            {
                TalmeroTextViewUtils.SetText(_text, _vm, _localeGroup, _localeKey, this); 
            }
            TalmeroTextViewUtils.AutoSize(_text, _autoSizeWidth, _autoSizeHeight);
            OnTextChanged?.Invoke(this);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Notifications from any view model other than the bound one are ignored.
            if (vm != _vm) 
                return;

            switch (name)
            {
                // Each of these names re-runs SetText, which also auto-sizes and raises
                // OnTextChanged. Names not listed here are ignored.
                case nameof(TalmeroTextVM.SmartStrings):
                case nameof(TalmeroTextVM.Text):
                case nameof(TalmeroTextVM.PlainTextMode):
                case nameof(TalmeroTextVM.LocaleGroup):
                case nameof(TalmeroTextVM.LocaleKey):
                case nameof(TalmeroTextVM.SetLocale):
                case nameof(TalmeroTextVM.CopyFrom):
                    SetText();
                    break;

                // Enabled toggles only the text component and leaves the object active. Visible
                // toggles the whole GameObject.
                case nameof(TalmeroTextVM.Enabled):
                    _text.enabled = _vm.Enabled;
                    break;
                
                case nameof(TalmeroTextVM.Visible):
                    _text.gameObject.SetActive(_vm.Visible);
                    break;
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            // Only a TalmeroTextVM is accepted. Any other view model gets false, and _vm stays as
            // it was.
            if (viewModel is TalmeroTextVM text)
            {
                _vm = text;
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Clears the binding only for the view model currently held, so unbinding a different
            // one keeps it.
            if (viewModel == _vm)
                _vm = null;
        }

        protected override void InitializeViewImpl()
        {
            // With no view model, enabled state, visibility and text are left alone here, and the
            // text is set by ApplyLocaleImpl instead.
            if (_vm == null)
                return;
            
            _text.enabled = _vm.Enabled;
            _text.gameObject.SetActive(_vm.Visible);
            SetText();
        }

        private void SetFont(FontTypes fontType)
        {
            // Skips the asset lookup when the type is unchanged. _currentFont is updated even when
            // no asset is found for the type, and in that case the text keeps its previous asset.
            if (_currentFont != fontType)
            {
                _currentFont = fontType;
                var fontAsset = LocaleHelper.GetFontAsset(_currentLocale, fontType);
                if (fontAsset != null && fontAsset != _text.font)
                {
                    _text.font = fontAsset;
                }
            }
        }

        /// <summary>
        /// Each SetState override writes color, font type and size for its state. Unlike the image
        /// view, no state falls back to the normal values.
        /// </summary>
        protected override void SetStateNormal()
        {
            _text.color = _textColor;
            SetFont(_fontType);
            _text.fontSize = _textSize;
        }

        protected override void SetStateHighlighted()
        {
            _text.color = _hoverTextColor;
            SetFont(_hoverFontType);
            _text.fontSize = _hoverTextSize;
        }

        protected override void SetStatePressed()
        {
            _text.color = _pressedTextColor;
            SetFont(_pressedFontType);
            _text.fontSize = _pressedTextSize;
        }

        protected override void SetStateDisabled()
        {
            _text.color = _disabledTextColor;
            SetFont(_disabledFontType);
            _text.fontSize = _disabledTextSize;
        }

        protected override void InitializeComponentImpl()
        {
        }

        protected override void OnEnableImpl()
        {
            // Re-runs auto-sizing whenever the component is enabled, using the current text and
            // font.
            TalmeroTextViewUtils.AutoSize(_text, _autoSizeWidth, _autoSizeHeight);
        }

        protected override void OnDisableImpl()
        {
        }
    }
}
