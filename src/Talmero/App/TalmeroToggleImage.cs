/*
 * Drives a Unity UI Image from a toggle's on/off flag and its interaction state (normal, hover,
 * pressed, disabled), picking a fill color, sprite and outline color for each of the eight
 * combinations. Theme tokens are resolved in ApplyThemeImpl into the serialized color and sprite
 * fields. They come either from one combined theme entry or from eight per-state token sets. The
 * SetState methods then copy the matching fields onto the Image and store the outline color. As an
 * IMeshModifier, the class builds the Image's vertices in ModifyMesh after each SetVerticesDirty,
 * drawing the rounded shape, border, outline and effects from the current settings.
 */
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;


namespace Talmero.App
{
    /// <summary>
    /// ExecuteAlways lets the state and mesh updates run in edit mode as well as play mode;
    /// RequireComponent guarantees an Image exists for the GetComponent fallbacks.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(Image))]
    [DisallowMultipleComponent]
    public class TalmeroToggleImage : TalmeroToggleViewChild, IMeshModifier
    {
        /// <summary>
        /// Resources path of the shared material; AssignMaterial loads it on every call and leaves
        /// the Image's material alone if the load returns null.
        /// </summary>
        private const string k_MaterialPath = "Materials/UI/TalmeroRoundedImage";

        /// <summary>
        /// Twenty-eight token slots: three per on/off state (color, outline, sprite) plus four
        /// effect colors. Each names a label and the serialized group and key fields it edits. They
        /// are exposed only when per-state theming is used.
        /// </summary>
        private static readonly ThemeTokenSlot[] s_slots = new ThemeTokenSlot[]
        {
            new ThemeTokenSlot("On/Normal Color", "_onNormalTheme.colorGroup", "_onNormalTheme.colorKey"),
            new ThemeTokenSlot("On/Normal Outline", "_onNormalTheme.outlineGroup", "_onNormalTheme.outlineKey"),
            new ThemeTokenSlot("On/Normal Sprite", "_onNormalTheme.spriteGroup", "_onNormalTheme.spriteKey"),
            new ThemeTokenSlot("On/Hover Color", "_onHoverTheme.colorGroup", "_onHoverTheme.colorKey"),
            new ThemeTokenSlot("On/Hover Outline", "_onHoverTheme.outlineGroup", "_onHoverTheme.outlineKey"),
            new ThemeTokenSlot("On/Hover Sprite", "_onHoverTheme.spriteGroup", "_onHoverTheme.spriteKey"),
            new ThemeTokenSlot("On/Pressed Color", "_onPressedTheme.colorGroup", "_onPressedTheme.colorKey"),
            new ThemeTokenSlot("On/Pressed Outline", "_onPressedTheme.outlineGroup", "_onPressedTheme.outlineKey"),
            new ThemeTokenSlot("On/Pressed Sprite", "_onPressedTheme.spriteGroup", "_onPressedTheme.spriteKey"),
            new ThemeTokenSlot("On/Disabled Color", "_onDisabledTheme.colorGroup", "_onDisabledTheme.colorKey"),
            new ThemeTokenSlot("On/Disabled Outline", "_onDisabledTheme.outlineGroup", "_onDisabledTheme.outlineKey"),
            new ThemeTokenSlot("On/Disabled Sprite", "_onDisabledTheme.spriteGroup", "_onDisabledTheme.spriteKey"),
            new ThemeTokenSlot("Off/Normal Color", "_offNormalTheme.colorGroup", "_offNormalTheme.colorKey"),
            new ThemeTokenSlot("Off/Normal Outline", "_offNormalTheme.outlineGroup", "_offNormalTheme.outlineKey"),
            new ThemeTokenSlot("Off/Normal Sprite", "_offNormalTheme.spriteGroup", "_offNormalTheme.spriteKey"),
            new ThemeTokenSlot("Off/Hover Color", "_offHoverTheme.colorGroup", "_offHoverTheme.colorKey"),
            new ThemeTokenSlot("Off/Hover Outline", "_offHoverTheme.outlineGroup", "_offHoverTheme.outlineKey"),
            new ThemeTokenSlot("Off/Hover Sprite", "_offHoverTheme.spriteGroup", "_offHoverTheme.spriteKey"),
            new ThemeTokenSlot("Off/Pressed Color", "_offPressedTheme.colorGroup", "_offPressedTheme.colorKey"),
            new ThemeTokenSlot("Off/Pressed Outline", "_offPressedTheme.outlineGroup", "_offPressedTheme.outlineKey"),
            new ThemeTokenSlot("Off/Pressed Sprite", "_offPressedTheme.spriteGroup", "_offPressedTheme.spriteKey"),
            new ThemeTokenSlot("Off/Disabled Color", "_offDisabledTheme.colorGroup", "_offDisabledTheme.colorKey"),
            new ThemeTokenSlot("Off/Disabled Outline", "_offDisabledTheme.outlineGroup", "_offDisabledTheme.outlineKey"),
            new ThemeTokenSlot("Off/Disabled Sprite", "_offDisabledTheme.spriteGroup", "_offDisabledTheme.spriteKey"),
            new ThemeTokenSlot("Effect/Gradient A", "_effect.gradientColorAGroup", "_effect.gradientColorAKey"),
            new ThemeTokenSlot("Effect/Gradient B", "_effect.gradientColorBGroup", "_effect.gradientColorBKey"),
            new ThemeTokenSlot("Effect/Drop Shadow", "_effect.dropShadowColorGroup", "_effect.dropShadowColorKey"),
            new ThemeTokenSlot("Effect/Inner Shadow", "_effect.innerShadowColorGroup", "_effect.innerShadowColorKey"),
        };

        /// <summary>
        /// Selects the theme source: true reads one combined entry through the inherited group and
        /// key, false uses the eight per-state token sets below.
        /// </summary>
        [SerializeField] private bool _useSingleTheme;
        /// <summary>
        /// Per-state tokens; a state whose token lacks a color, outline or sprite part leaves the
        /// matching serialized value untouched.
        /// </summary>
        [SerializeField] private TalmeroImageStateToken _onNormalTheme;
        [SerializeField] private TalmeroImageStateToken _onHoverTheme;
        [SerializeField] private TalmeroImageStateToken _onPressedTheme;
        [SerializeField] private TalmeroImageStateToken _onDisabledTheme;
        [SerializeField] private TalmeroImageStateToken _offNormalTheme;
        [SerializeField] private TalmeroImageStateToken _offHoverTheme;
        [SerializeField] private TalmeroImageStateToken _offPressedTheme;
        [SerializeField] private TalmeroImageStateToken _offDisabledTheme;

        /// <summary>
        /// Filled from the sibling Image in OnValidate and SetBorderType when unassigned; every
        /// state setter does nothing while it is null.
        /// </summary>
        [SerializeField] private Image _image;
        /// <summary>
        /// Shape settings handed unchanged to ViewUtils.BuildRoundedImageMesh on every vertex
        /// rebuild.
        /// </summary>
        [SerializeField] private float _cornerRadius = 8f;
        [SerializeField] private bool _roundTL = true;
        [SerializeField] private bool _roundTR = true;
        [SerializeField] private bool _roundBR = true;
        [SerializeField] private bool _roundBL = true;
        [SerializeField] private BorderType _borderType;
        [SerializeField] private bool _outlineEnabled;
        [SerializeField] private float _outlineWidth;

        /// <summary>
        /// Effect settings whose tokens are resolved at the start of ApplyThemeImpl; the slot below
        /// is passed to every mesh build and released in OnDisableImpl.
        /// </summary>
        [SerializeField] private TalmeroUIEffectSettings _effect = new();
        private readonly UIEffectSlot _effectSlot = new();

        /// <summary>
        /// Resolved per-state values, defaulting to white fills and black outlines; ApplyThemeImpl
        /// overwrites them from the theme and the SetState methods read them.
        /// </summary>
        [SerializeField] private Color _onColor = Color.white;
        [SerializeField] private Color _onHoverColor = Color.white;
        [SerializeField] private Color _onPressedColor = Color.white;
        [SerializeField] private Color _onDisableColor = Color.white;
        [SerializeField] private Color _onOutlineColor = Color.black;
        [SerializeField] private Color _onOutlineHoverColor = Color.black;
        [SerializeField] private Color _onOutlinePressedColor = Color.black;
        [SerializeField] private Color _onOutlineDisabledColor = Color.black;
        [SerializeField] private Color _offColor = Color.white;
        [SerializeField] private Color _offHoverColor = Color.white;
        [SerializeField] private Color _offPressedColor = Color.white;
        [SerializeField] private Color _offDisableColor = Color.white;
        [SerializeField] private Color _offOutlineColor = Color.black;
        [SerializeField] private Color _offOutlineHoverColor = Color.black;
        [SerializeField] private Color _offOutlinePressedColor = Color.black;
        [SerializeField] private Color _offOutlineDisabledColor = Color.black;

        /// <summary>
        /// Hover, pressed and disabled sprites fall back to the on or off normal sprite when
        /// unassigned; the normal sprites have no fallback, so a null one clears the Image's
        /// sprite.
        /// </summary>
        [SerializeField] private Sprite _onSprite;
        [SerializeField] private Sprite _onHoverSprite;
        [SerializeField] private Sprite _onPressedSprite;
        [SerializeField] private Sprite _onDisableSprite;
        [SerializeField] private Sprite _offSprite;
        [SerializeField] private Sprite _offHoverSprite;
        [SerializeField] private Sprite _offPressedSprite;
        [SerializeField] private Sprite _offDisableSprite;

        /// <summary>
        /// Outline color of the current state, written by the SetState methods and read by
        /// ModifyMesh; it is not serialized, so before any state is applied it is default(Color).
        /// </summary>
        private Color _currentOutlineColor;

        /// <summary>
        /// Fills a missing Image reference and puts the shared material on before the base
        /// validation runs.
        /// </summary>
        protected override void OnValidate()
        {
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }

            AssignMaterial();
            base.OnValidate();
        }

        public override System.Collections.Generic.IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots
        {
            get
            {
                // Only per-state mode exposes the 28 slots; single-theme mode falls back to the
                // base list.
                if (!_useSingleTheme)
                {
                    return s_slots;
                }
                return base.ThemeTokenSlots;
            }
        }

        public override bool UseBaseTheme => _useSingleTheme;

        protected override bool HasTheme
        {
            get
            {
                // Single mode counts as themed when both group and key are non-empty, or when any
                // effect token is set even if group or key is missing.
                if (_useSingleTheme) return (!string.IsNullOrEmpty(_themeGroup) && !string.IsNullOrEmpty(_themeKey)) || _effect.HasAnyToken;
                // Per-state mode counts as themed when any of the eight token sets has any part,
                // or any effect token is set.
                return _onNormalTheme.HasAny || _onHoverTheme.HasAny || _onPressedTheme.HasAny || _onDisabledTheme.HasAny ||
                       _offNormalTheme.HasAny || _offHoverTheme.HasAny || _offPressedTheme.HasAny || _offDisabledTheme.HasAny ||
                       _effect.HasAnyToken;
            }
        }

        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            // Effect tokens resolve first in both modes, so even a missing single-theme entry
            // still gets effect colors resolved before the early return.
            _effect.ResolveTheme(theme);
            if (_useSingleTheme)
            {
                TalmeroToggleImageThemeData singleData = ThemeHelper.GetThemeData<TalmeroToggleImageThemeData>(theme, _themeGroup, _themeKey);
                // A missing combined entry logs and returns before ApplyState, so every stored
                // state value stays as it was.
                if (singleData == null)
                {
                    TalmeroDebug.LogError($"[TalmeroToggleImageThemeData] Theme data not found. Group={_themeGroup}, Key={_themeKey}", this);
                    return;
                }

                // Each call pairs one state's token with the three fields it fills; these pairings
                // must match the fields each SetState method reads, or a state would show another
                // state's values.
                ApplyStateTheme(theme, singleData.onNormal, ref _onColor, ref _onOutlineColor, ref _onSprite);
                ApplyStateTheme(theme, singleData.onHover, ref _onHoverColor, ref _onOutlineHoverColor, ref _onHoverSprite);
                ApplyStateTheme(theme, singleData.onPressed, ref _onPressedColor, ref _onOutlinePressedColor, ref _onPressedSprite);
                ApplyStateTheme(theme, singleData.onDisabled, ref _onDisableColor, ref _onOutlineDisabledColor, ref _onDisableSprite);
                ApplyStateTheme(theme, singleData.offNormal, ref _offColor, ref _offOutlineColor, ref _offSprite);
                ApplyStateTheme(theme, singleData.offHover, ref _offHoverColor, ref _offOutlineHoverColor, ref _offHoverSprite);
                ApplyStateTheme(theme, singleData.offPressed, ref _offPressedColor, ref _offOutlinePressedColor, ref _offPressedSprite);
                ApplyStateTheme(theme, singleData.offDisabled, ref _offDisableColor, ref _offOutlineDisabledColor, ref _offDisableSprite);
            }
            else
            {
                ApplyStateTheme(theme, _onNormalTheme, ref _onColor, ref _onOutlineColor, ref _onSprite);
                ApplyStateTheme(theme, _onHoverTheme, ref _onHoverColor, ref _onOutlineHoverColor, ref _onHoverSprite);
                ApplyStateTheme(theme, _onPressedTheme, ref _onPressedColor, ref _onOutlinePressedColor, ref _onPressedSprite);
                ApplyStateTheme(theme, _onDisabledTheme, ref _onDisableColor, ref _onOutlineDisabledColor, ref _onDisableSprite);
                ApplyStateTheme(theme, _offNormalTheme, ref _offColor, ref _offOutlineColor, ref _offSprite);
                ApplyStateTheme(theme, _offHoverTheme, ref _offHoverColor, ref _offOutlineHoverColor, ref _offHoverSprite);
                ApplyStateTheme(theme, _offPressedTheme, ref _offPressedColor, ref _offOutlinePressedColor, ref _offPressedSprite);
                ApplyStateTheme(theme, _offDisabledTheme, ref _offDisableColor, ref _offOutlineDisabledColor, ref _offDisableSprite);
            }
            // Called once after all eight states are written, so the displayed state is refreshed
            // only when every resolved value is in place.
            ApplyState();
        }

        /// <summary>
        /// Switches to single-theme mode with the given group and key and reapplies the theme at
        /// once; the per-state token sets stay stored but are not read while the flag is true.
        /// </summary>
        public void SetSingleThemeData(TalmeroTheme theme, string group, string key)
        {
            _useSingleTheme = true;
            _themeGroup = group;
            _themeKey = key;
            ApplyTheme(theme, true);
        }

        public void SetBorderType(BorderType borderType)
        {
            // An unchanged type returns early to skip a needless vertex rebuild; otherwise the
            // Image is fetched if needed and dirtied so ModifyMesh redraws with the new type.
            if (_borderType == borderType) return;
            _borderType = borderType;
            if (_image == null) _image = GetComponent<Image>();
            if (_image != null) _image.SetVerticesDirty();
        }

        /// <summary>
        /// Resolves one state token's color, outline and sprite parts. Each part is written only
        /// when the token has it and the lookup succeeds. Otherwise the ref target keeps its
        /// previous value and an error is logged.
        /// </summary>
        private void ApplyStateTheme(TalmeroTheme theme, TalmeroImageStateToken st, ref Color color, ref Color outline, ref Sprite sprite)
        {
            if (st.HasColor)
            {
                TalmeroColorThemeData data = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, st.colorGroup, st.colorKey);
                if (data != null) color = data.color;
                else TalmeroDebug.LogError($"Color theme not found. Group={st.colorGroup}, Key={st.colorKey}", this);
            }

            if (st.HasOutline)
            {
                TalmeroColorThemeData outlineData = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, st.outlineGroup, st.outlineKey);
                if (outlineData != null) outline = outlineData.color;
                else TalmeroDebug.LogError($"Outline color theme not found. Group={st.outlineGroup}, Key={st.outlineKey}", this);
            }

            if (st.HasSprite)
            {
                TalmeroImageSpriteThemeData spriteData = ThemeHelper.GetThemeData<TalmeroImageSpriteThemeData>(theme, st.spriteGroup, st.spriteKey);
                // A found entry whose sprite is null is treated like a missing one, so a theme
                // cannot clear a sprite this way.
                if (spriteData != null && spriteData.sprite != null) sprite = spriteData.sprite;
                else TalmeroDebug.LogError($"Sprite theme not found. Group={st.spriteGroup}, Key={st.spriteKey}", this);
            }
        }

        protected override void SetStateNormal()
        {
            if (_image == null) return;
            // AssignMaterial runs on every state change, reloading the resource each time.
            AssignMaterial();

            // _isOn picks the on or off set; unlike the other states, the normal sprite has no
            // fallback.
            if (_isOn)
            {
                _image.color = _onColor;
                _image.sprite = _onSprite;
                _currentOutlineColor = _onOutlineColor;
            }
            else
            {
                _image.color = _offColor;
                _image.sprite = _offSprite;
                _currentOutlineColor = _offOutlineColor;
            }
            // The outline color is drawn into the mesh rather than taken from Image.color, so
            // vertices must be dirtied for ModifyMesh to pick up the new _currentOutlineColor.
            _image.SetVerticesDirty();
        }

        protected override void SetStateHighlighted()
        {
            if (_image == null) return;
            AssignMaterial();

            if (_isOn)
            {
                _image.color = _onHoverColor;
                // Example: with the toggle on and no hover sprite assigned, the sprite becomes
                // _onSprite while color and outline still use the hover values.
                _image.sprite = _onHoverSprite ?? _onSprite;
                _currentOutlineColor = _onOutlineHoverColor;
            }
            else
            {
                _image.color = _offHoverColor;
                _image.sprite = _offHoverSprite ?? _offSprite;
                _currentOutlineColor = _offOutlineHoverColor;
            }
            _image.SetVerticesDirty();
        }

        protected override void SetStatePressed()
        {
            if (_image == null) return;
            AssignMaterial();

            if (_isOn)
            {
                _image.color = _onPressedColor;
                // Same fallback as hover: an unassigned pressed sprite shows the normal sprite of
                // the same on/off side.
                _image.sprite = _onPressedSprite ?? _onSprite;
                _currentOutlineColor = _onOutlinePressedColor;
            }
            else
            {
                _image.color = _offPressedColor;
                _image.sprite = _offPressedSprite ?? _offSprite;
                _currentOutlineColor = _offOutlinePressedColor;
            }
            _image.SetVerticesDirty();
        }

        protected override void SetStateDisabled()
        {
            if (_image == null) return;
            AssignMaterial();

            if (_isOn)
            {
                _image.color = _onDisableColor;
                // An unassigned disabled sprite also falls back to the normal sprite, so only the
                // disabled color marks the state.
                _image.sprite = _onDisableSprite ?? _onSprite;
                _currentOutlineColor = _onOutlineDisabledColor;
            }
            else
            {
                _image.color = _offDisableColor;
                _image.sprite = _offDisableSprite ?? _offSprite;
                _currentOutlineColor = _offOutlineDisabledColor;
            }
            _image.SetVerticesDirty();
        }

        /// <summary>
        /// Called by the Image during vertex rebuilds. While this component is inactive or disabled
        /// it returns and leaves the Image's own mesh. Otherwise it hands the rect, shape, outline
        /// and effect settings to ViewUtils.BuildRoundedImageMesh.
        /// </summary>
        public void ModifyMesh(VertexHelper vh)
        {
            if (!isActiveAndEnabled) return;
            ViewUtils.BuildRoundedImageMesh(vh, ((RectTransform)transform).rect, _effectSlot, _borderType, _cornerRadius, _roundTL, _roundTR, _roundBR, _roundBL, _outlineEnabled, _outlineWidth, _currentOutlineColor, _effect);
        }

        /// <summary>
        /// Only the VertexHelper overload does work; this one is left empty.
        /// </summary>
        public void ModifyMesh(Mesh mesh) { }

        protected override void OnDisableImpl()
        {
            // Base teardown runs first, then the effect slot used by ModifyMesh is released.
            base.OnDisableImpl();
            _effectSlot.Release();
        }

        private void AssignMaterial()
        {
            if (_image == null) return;
            // The material is set only when it loaded and differs from the current one, so repeat
            // calls do not reassign the same material.
            Material mat = Resources.Load<Material>(k_MaterialPath);
            if (mat != null && _image.material != mat) _image.material = mat;
        }
    }
}
