/*
 * Drives a TextMeshPro label from three sources. The locale picks the font asset for the stored
 * font type, and theme tokens set color, font type and size. The string comes from a bound
 * TalmeroTextVM or from the view's own locale group and key. Theme and validation write into
 * serialized fields, then UpdateComponent pushes font, color and size into the label, while locale
 * changes set the font and then rebuild the text. Each rebuild in SetText is followed by
 * auto-sizing and the OnTextChanged event.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    [DisallowMultipleComponent]
    public class TalmeroText : TalmeroView
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private FontTypes _localeFontType = FontTypes.Text;
        [SerializeField] private Color _textColor = Color.white;
        [SerializeField] private float _textSize = 14f;
        [SerializeField] private bool _autoSizeWidth = false;
        [SerializeField] private bool _autoSizeHeight = false;
        [SerializeField] private string _fontGroup = "";
        [SerializeField] private string _fontKey = "";
        [SerializeField] private string _colorGroup = "";
        [SerializeField] private string _colorKey = "";
        /// <summary>
        /// Each slot pairs a token name with strings equal to the names of the serialized group and
        /// key fields above: _colorGroup and _colorKey, _fontGroup and _fontKey.
        /// </summary>
        private static readonly ThemeTokenSlot[] s_slots = new[]
        {
            new ThemeTokenSlot("Color", "_colorGroup", "_colorKey"),
            new ThemeTokenSlot("Font", "_fontGroup", "_fontKey"),
        };

        public event Action<TalmeroText> OnTextChanged;

        public override bool UseBaseLocale => true;
        /// <summary>
        /// When bound, plain-text mode turns localization off outright. Locale override counts as
        /// localized only when both the view model's group and key are non-empty; otherwise the
        /// base rule applies.
        /// </summary>
        protected override bool HasLocale
        {
            get
            {
                if (_vm == null)
                    return base.HasLocale;

                if (_vm.PlainTextMode)
                    return false;

                if (_vm.LocaleOverride)
                    return !string.IsNullOrEmpty(_vm.LocaleGroup) && !string.IsNullOrEmpty(_vm.LocaleKey);

                return base.HasLocale;
            }
        }

        public override IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots => s_slots;
        /// <summary>
        /// A token pair counts only when both its group and key are set, so a group without a key
        /// applies no theme.
        /// </summary>
        protected override bool HasTheme => HasColorTheme || HasFontTheme;
        protected bool HasFontTheme => !string.IsNullOrEmpty(_fontGroup) && !string.IsNullOrEmpty(_fontKey);
        protected bool HasColorTheme => !string.IsNullOrEmpty(_colorGroup) && !string.IsNullOrEmpty(_colorKey);

        public TextMeshProUGUI UnityText => _text;

        private TalmeroTextVM _vm;

        protected override void OnValidate()
        {
            base.OnValidate();

            // First validation seeds settings from the existing TextMeshPro: the font type
            // matching its current font in the current locale, plus its color and size. It also
            // forces left alignment.
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();

                var editorFont = LocaleHelper.GetFontTypesForEditor(_currentLocale, _text.font);
                // None means no match was found, so the serialized font type is kept.
                if (editorFont != FontTypes.None)
                    _localeFontType = editorFont;

                _textColor = _text.color;
                _textSize = _text.fontSize;
                _text.alignment = TextAlignmentOptions.Left;
            }

            // In edit mode only, this retries the font type lookup while it is still None, then
            // previews font, color and size on the label.
            if (!Application.isPlaying)
            {
                if(_localeFontType == FontTypes.None)
                {
                    var editorFont = LocaleHelper.GetFontTypesForEditor(_currentLocale, _text.font);
                    if (editorFont != FontTypes.None)
                        _localeFontType = editorFont;
                }

                UpdateComponent();
            }
        }

        protected override void InitializeComponentImpl()
        {
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
            }

            if (_text == null)
            {
                Debug.LogError("TalmeroText requires a TextMeshProUGUI component.");
            }
        }

        private void ApplyColorTheme(TalmeroTheme theme)
        {
            if (!HasColorTheme)
                return;

            var themeData = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, _colorGroup, _colorKey);
            if (themeData == null)
            {
                Talmero.Core.TalmeroDebug.LogError($"[TalmeroTextThemeData] Theme data not found. ThemeGroup={_colorGroup}, ThemeKey={_colorKey}", this);
                return;
            }

            _textColor = themeData.color;
        }

        private void ApplyFontTheme(TalmeroTheme theme)
        {
            if (!HasFontTheme)
                return;

            var themeData = ThemeHelper.GetThemeData<TalmeroTextFontThemeData>(theme, _fontGroup, _fontKey);
            if (themeData == null)
            {
                Talmero.Core.TalmeroDebug.LogError($"[TalmeroTextFontThemeData] Theme data not found. FontGroup={_fontGroup}, FontKey={_fontKey}", this);
                return;
            }

            var fontType = themeData.font;
            var fontSize = themeData.fontSize;

            // Bad theme values are logged and replaced. A None font type falls back to Text, and a
            // size of 0 or below falls back to 14.
            if (fontType == FontTypes.None)
            {
                Talmero.Core.TalmeroDebug.LogError($"[TalmeroTextFontThemeData] Font type is None. FontGroup={_fontGroup}, FontKey={_fontKey}", this);
                fontType = FontTypes.Text;
            }

            if (fontSize <= 0f)
            {
                Talmero.Core.TalmeroDebug.LogError($"[TalmeroTextFontThemeData] Font size is invalid. FontGroup={_fontGroup}, FontKey={_fontKey}", this);
                fontSize = 14f;
            }

            _localeFontType = fontType;
            _textSize = fontSize;
        }

        /// <summary>
        /// Color and font are read into fields first, then UpdateComponent pushes them together. A
        /// token whose data is missing keeps its previous value.
        /// </summary>
        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            ApplyColorTheme(theme);
            ApplyFontTheme(theme);
            UpdateComponent();
        }

        protected override void ApplyLocaleImpl(string locale)
        {
            var localizedFont = LocaleHelper.GetFontAsset(locale, _localeFontType);
            if (localizedFont != null && localizedFont != _text.font)
            {
                _text.font = localizedFont;
            }

            // Text is set after the font changes, so AutoSize inside SetText measures with the
            // locale's font.
            SetText();
        }

        /// <summary>
        /// The font is replaced only when the current locale has an asset for the font type and it
        /// differs from the one in use. Color and size are always written.
        /// </summary>
        private void UpdateComponent()
        {
            var localizedFont = LocaleHelper.GetFontAsset(_currentLocale, _localeFontType);
            if (localizedFont != null && localizedFont != _text.font)
                _text.font = localizedFont;
            _text.color = _textColor;
            _text.fontSize = _textSize;
        }

        /// <summary>
        /// When unbound, the text comes from the view's own locale group and key; when bound, the
        /// view model is passed as well. AutoSize runs on the new text before OnTextChanged is
        /// raised.
        /// </summary>
        private void SetText()
        {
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
            // Only notifications from the bound view model are handled, and every text-related
            // property rebuilds the whole string.
            if (vm != _vm)
                return;

            switch (name)
            {
                case "Text":
                case "SmartStrings":
                case "PlainTextMode":
                case "LocaleGroup":
                case "LocaleKey":
                case "SetLocale":
                case "CopyFrom":
                    SetText();
                    break;
                case "Enabled":
                    _text.enabled = _vm.Enabled;
                    break;
                case "Visible":
                    _text.gameObject.SetActive(_vm.Visible);
                    break;
            }
        }

        /// <summary>
        /// Other view model types are declined and leave _vm unchanged.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroTextVM textVm)
            {
                _vm = textVm;
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel == _vm)
                _vm = null;
        }

        /// <summary>
        /// Does nothing when unbound; an unbound label's text is then set only through
        /// ApplyLocaleImpl.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            if (_vm == null)
                return;

            _text.enabled = _vm.Enabled;
            _text.gameObject.SetActive(_vm.Visible);
            SetText();
        }

        /// <summary>
        /// Re-measures the current text with the same width and height flags each time the view is
        /// enabled.
        /// </summary>
        protected override void OnEnableImpl()
        {
            TalmeroTextViewUtils.AutoSize(_text, _autoSizeWidth, _autoSizeHeight);
        }

        protected override void OnDisableImpl()
        {
        }
    }
}
