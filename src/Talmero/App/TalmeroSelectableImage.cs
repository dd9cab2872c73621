/*
 * Themes a UI Image per interaction state and replaces its mesh with a rounded, optionally
 * outlined shape. Each state keeps its own color, outline color and sprite. ApplyThemeImpl fills
 * those fields from the theme, taking them either from one bundled entry named by the inherited
 * group and key or from four per-state tokens. It then calls ApplyState to push the current state
 * onto the Image. Each SetState override writes color and sprite, stores the outline color in
 * _currentOutlineColor and marks the vertices dirty, so Unity calls ModifyMesh to rebuild the
 * geometry with that outline.
 */
using System.Collections.Generic;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    [RequireComponent(typeof(Image))]
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class TalmeroSelectableImage : TalmeroSelectableChildView, IMeshModifier
    {
        private const string k_MaterialPath = "Materials/UI/TalmeroRoundedImage";
        
        /// <summary>
        /// When true, the theme comes from one entry located by the inherited _themeGroup and
        /// _themeKey. When false, it comes from the four per-state tokens below.
        /// </summary>
        [SerializeField] private bool _useSingleTheme;
        [SerializeField] private TalmeroImageStateToken _normalTheme;
        [SerializeField] private TalmeroImageStateToken _hoverTheme;
        [SerializeField] private TalmeroImageStateToken _pressedTheme;
        [SerializeField] private TalmeroImageStateToken _disabledTheme;

        // 보더 설정.
        [SerializeField] private Image  _image;
        [SerializeField] private BorderType _borderType;
        [SerializeField] private float _cornerRadius = 8f;
        [SerializeField] private bool  _roundTL = true, _roundTR = true, _roundBR = true, _roundBL = true;
        // 아웃라인 설정.
        [SerializeField] private bool  _outlineEnabled;
        [SerializeField] private float _outlineWidth;
        /// <summary>
        /// Normal-state sprite. The other states fall back to it when their own sprite is
        /// unassigned.
        /// </summary>
        [SerializeField] private UnityEngine.Sprite _sprite;
        [SerializeField] private TalmeroUIEffectSettings _effect = new TalmeroUIEffectSettings();

        /// <summary>
        /// Not serialized. It is passed to every mesh build and released when the component is
        /// disabled.
        /// </summary>
        private readonly UIEffectSlot _effectSlot = new UIEffectSlot();
        
        [SerializeField] private Sprite _hoverSprite;
        [SerializeField] private Sprite _pressedSprite;
        [SerializeField] private Sprite _disableSprite;
        
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private Color _hoverColor = Color.white;
        [SerializeField] private Color _pressedColor = Color.white;
        [SerializeField] private Color _disableColor = Color.white;
        
        [SerializeField] private Color _outlineColor = Color.black;
        [SerializeField] private Color _outlineHoverColor = Color.black;
        [SerializeField] private Color _outlinePressedColor = Color.black;
        [SerializeField] private Color _outlineDisableColor = Color.black;
        
        /// <summary>
        /// Runtime-only outline color of the state last applied. ModifyMesh reads it, so it must be
        /// set before the vertices are rebuilt.
        /// </summary>
        private Color _currentOutlineColor;

        /// <summary>
        /// Token slots used when _useSingleTheme is false. Each has a label plus the serialized
        /// paths of its group and key fields: three slots for each of the four states and four for
        /// the effect colors.
        /// </summary>
        private static readonly ThemeTokenSlot[] s_slots =
        {
            new ThemeTokenSlot("Normal Color", "_normalTheme.colorGroup", "_normalTheme.colorKey"),
            new ThemeTokenSlot("Normal Outline", "_normalTheme.outlineGroup", "_normalTheme.outlineKey"),
            new ThemeTokenSlot("Normal Sprite", "_normalTheme.spriteGroup", "_normalTheme.spriteKey"),
            new ThemeTokenSlot("Hover Color", "_hoverTheme.colorGroup", "_hoverTheme.colorKey"),
            new ThemeTokenSlot("Hover Outline", "_hoverTheme.outlineGroup", "_hoverTheme.outlineKey"),
            new ThemeTokenSlot("Hover Sprite", "_hoverTheme.spriteGroup", "_hoverTheme.spriteKey"),
            new ThemeTokenSlot("Pressed Color", "_pressedTheme.colorGroup", "_pressedTheme.colorKey"),
            new ThemeTokenSlot("Pressed Outline", "_pressedTheme.outlineGroup", "_pressedTheme.outlineKey"),
            new ThemeTokenSlot("Pressed Sprite", "_pressedTheme.spriteGroup", "_pressedTheme.spriteKey"),
            new ThemeTokenSlot("Disabled Color", "_disabledTheme.colorGroup", "_disabledTheme.colorKey"),
            new ThemeTokenSlot("Disabled Outline", "_disabledTheme.outlineGroup", "_disabledTheme.outlineKey"),
            new ThemeTokenSlot("Disabled Sprite", "_disabledTheme.spriteGroup", "_disabledTheme.spriteKey"),
            new ThemeTokenSlot("Effect/Gradient A", "_effect.gradientColorAGroup", "_effect.gradientColorAKey"),
            new ThemeTokenSlot("Effect/Gradient B", "_effect.gradientColorBGroup", "_effect.gradientColorBKey"),
            new ThemeTokenSlot("Effect/Drop Shadow", "_effect.dropShadowColorGroup", "_effect.dropShadowColorKey"),
            new ThemeTokenSlot("Effect/Inner Shadow", "_effect.innerShadowColorGroup", "_effect.innerShadowColorKey"),
        };

        protected override void OnValidate()
        {
            // Runs only on the first validation after the component is added. RequireComponent
            // guarantees an Image, and its current sprite and color become the normal-state
            // defaults. Later validations keep the inspector values.
            if (_image == null)
            {
                _image = GetComponent<Image>();
                _sprite = _image.sprite;
                _color = _image.color;
            }

            // The rounded material is assigned before the base validation and ApplyState run, so
            // the state is applied to an Image that already uses it.
            AssignMaterial();
            base.OnValidate();
            ApplyState();
        }

        public override IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots => _useSingleTheme
            ? base.ThemeTokenSlots
            : s_slots;
        public override bool UseBaseTheme => _useSingleTheme;
        /// <summary>
        /// Single-theme mode needs both group and key to be non-empty, while per-state mode counts
        /// any per-state token. Effect tokens make the theme count in either mode.
        /// </summary>
        protected override bool HasTheme =>
            (_useSingleTheme ? (!string.IsNullOrEmpty(_themeGroup) && !string.IsNullOrEmpty(_themeKey)) :
                _normalTheme.HasAny || _hoverTheme.HasAny || _pressedTheme.HasAny || _disabledTheme.HasAny)
            || _effect.HasAnyToken;

        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            // Effect colors are resolved first, so they update even when the single-theme entry
            // below is missing and the method returns early without calling ApplyState.
            _effect.ResolveTheme(theme);
            
            if (_useSingleTheme)
            {
                var data = ThemeHelper.GetThemeData<TalmeroSelectableImageThemeData>(theme, _themeGroup, _themeKey);
                if (data == null)
                {
                    TalmeroDebug.LogError($"[TalmeroSelectableImageThemeData] Theme data not found. Group={_themeGroup}, Key={_themeKey}", this);
                    return;
                }
                
                ApplyStateTheme(theme, data.normal, ref _color, ref _outlineColor, ref _sprite);
                ApplyStateTheme(theme, data.hover, ref _hoverColor, ref _outlineHoverColor, ref _hoverSprite);
                ApplyStateTheme(theme, data.pressed, ref _pressedColor, ref _outlinePressedColor, ref _pressedSprite);
                ApplyStateTheme(theme, data.disabled, ref _disableColor, ref _outlineDisableColor, ref _disableSprite);
            }
            else
            {
                ApplyStateTheme(theme, _normalTheme, ref _color, ref _outlineColor, ref _sprite);
                ApplyStateTheme(theme, _hoverTheme, ref _hoverColor, ref _outlineHoverColor, ref _hoverSprite);
                ApplyStateTheme(theme, _pressedTheme, ref _pressedColor, ref _outlinePressedColor, ref _pressedSprite);
                ApplyStateTheme(theme, _disabledTheme, ref _disableColor, ref _outlineDisableColor, ref _disableSprite);
            }
            // Up to here only the state fields have changed. This call pushes the current state's
            // values onto the Image.
            ApplyState();
        }

        public void SetSingleThemeData(TalmeroTheme theme, string group, string key)
        {
            _useSingleTheme = true;
            _themeGroup = group;
            _themeKey = key;
            
            ApplyTheme(theme, true);
        }

        /// <summary>
        /// Same as the overload above, but reuses the theme held in the inherited _currentTheme.
        /// </summary>
        public void SetSingleThemeData(string group, string key)
        {
            _useSingleTheme = true;
            _themeGroup = group;
            _themeKey = key;
            
            ApplyTheme(_currentTheme, true);
        }

        public void SetBorderType(BorderType borderType)
        {
            // Skips the mesh rebuild when the type is unchanged. The Image is fetched here because
            // _image may still be unassigned.
            if (_borderType == borderType) return;
            _borderType = borderType;
            
            if (_image == null) _image = GetComponent<Image>();
            if (_image != null) _image.SetVerticesDirty();
        }
        
        /// <summary>
        /// Color, outline and sprite are each overwritten only when the token names them and the
        /// lookup succeeds. A missing entry is logged and the previous value is kept. For example,
        /// a token with only a color set leaves the outline color and sprite untouched. A sprite
        /// entry whose sprite is null counts as missing.
        /// </summary>
        private void ApplyStateTheme(TalmeroTheme theme, TalmeroImageStateToken st, ref Color color, ref Color outline, ref UnityEngine.Sprite sprite)
        {
            if (st.HasColor)
            {
                var data = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, st.colorGroup, st.colorKey);
                if (data != null) color = data.color;
                else TalmeroDebug.LogError($"Color theme not found. Group={st.colorGroup}, Key={st.colorKey}", this);
            }

            if (st.HasOutline)
            {
                var data = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, st.outlineGroup, st.outlineKey);
                if (data != null) outline = data.color;
                else TalmeroDebug.LogError($"Outline color theme not found. Group={st.outlineGroup}, Key={st.outlineKey}", this);
            }

            if (st.HasSprite)
            {
                var data = ThemeHelper.GetThemeData<TalmeroImageSpriteThemeData>(theme, st.spriteGroup, st.spriteKey);
                if (data != null && data.sprite != null) sprite = data.sprite;
                else TalmeroDebug.LogError($"Sprite theme not found. Group={st.spriteGroup}, Key={st.spriteKey}", this);
            }
        }

        /// <summary>
        /// Accepts no view model and returns false for every one.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            // Image는 VM이 필요 없음
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel) { }

        protected override void SetStateNormal()
        {
            if (_image == null) return;

            _image.color = _color;
            _image.sprite = _sprite;
            _currentOutlineColor = _outlineColor;
            // The outline color is baked into the vertices by ModifyMesh, not carried by
            // Image.color, so the mesh must be rebuilt for it to change.
            _image.SetVerticesDirty();
        }

        protected override void SetStateHighlighted()
        {
            if (_image == null) return;

            _image.color = _hoverColor;
            // An unassigned hover sprite falls back to the normal sprite instead of clearing the
            // image. The pressed and disabled states below do the same.
            _image.sprite = _hoverSprite ?? _sprite;
            _currentOutlineColor = _outlineHoverColor;
            _image.SetVerticesDirty();
        }

        protected override void SetStatePressed()
        {
            if (_image == null) return;

            _image.color = _pressedColor;
            _image.sprite = _pressedSprite ?? _sprite;
            _currentOutlineColor= _outlinePressedColor;
            _image.SetVerticesDirty();
        }

        protected override void SetStateDisabled()
        {
            if (_image == null) return;

            _image.color = _disableColor;
            _image.sprite = _disableSprite ?? _sprite;
            _currentOutlineColor= _outlineDisableColor;
            _image.SetVerticesDirty();
        }
        
        /// <summary>
        /// Called by the Image while it generates its mesh, using this object's RectTransform rect.
        /// When the component is inactive or disabled, the Image's default mesh is left as it is.
        /// </summary>
        public void ModifyMesh(VertexHelper vh)
        {
            if (!isActiveAndEnabled) return;
            
            ViewUtils.BuildRoundedImageMesh( vh, ((RectTransform)transform).rect, _effectSlot, _borderType, _cornerRadius, _roundTL, _roundTR, _roundBR, _roundBL,
                _outlineEnabled, _outlineWidth, _currentOutlineColor, _effect);
        }

        /// <summary>
        /// Only the VertexHelper overload does the work. This one exists for the interface and does
        /// nothing.
        /// </summary>
        public void ModifyMesh(Mesh mesh) { }

        protected override void OnDisableImpl()
        {
            base.OnDisableImpl();
            // Base cleanup runs first, then the effect slot is released.
            _effectSlot.Release();
        }

        private void AssignMaterial()
        {
            if (_image == null) 
                return;
            
            // Loaded from a Resources folder on every call. If the asset is absent, the Image
            // keeps its current material, and an equal material is not reassigned.
            Material material = Resources.Load<Material>(k_MaterialPath);
            if (material != null && _image.material != material)
            {
                _image.material = material;
            }
        }
    }
}
