/*
 * Draws a Unity UI Image as a rounded shape that can have an outline and extra effects, and lets
 * theme tokens drive its color, outline color, sprite and effect colors. Serialized fields hold
 * the look. Applying a theme resolves tokens into those fields, and Sync copies them to the Image
 * and marks its vertices dirty, so Unity UI calls ModifyMesh, which replaces the mesh with rounded
 * geometry. A bound TalmeroImageVM only switches the Image's enabled state and its GameObject's
 * active state. When a TalmeroButton or TalmeroToggleButton is on the same object, the image is
 * externally controlled: it exposes no theme slots and never writes its own sprite to the Image.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    [ExecuteAlways]
    [RequireComponent(typeof(Image))]
    public class TalmeroImage : TalmeroView, IMeshModifier
    {
        /// <summary>
        /// Loaded from a Resources folder by this relative path. Each call to AssignSharedMaterial
        /// loads it again and assigns it to the Image.
        /// </summary>
        private const string k_MaterialPath = "Materials/UI/TalmeroRoundedImage";

        [SerializeField] private Image _image;
        [SerializeField] private Color _color            = Color.white;
        [SerializeField] private Sprite _sprite;
        [SerializeField] private BorderType _borderType;
        [SerializeField] private float _cornerRadius     = 8f;
        [SerializeField] private bool _roundTL           = true;
        [SerializeField] private bool _roundTR           = true;
        [SerializeField] private bool _roundBR           = true;
        [SerializeField] private bool _roundBL           = true;
        [SerializeField] private bool _outlineEnabled;
        [SerializeField] private float _outlineWidth;
        [SerializeField] private Color _outlineColor     = Color.black;
        /// <summary>
        /// This object is serialized and exposed through Effect. Its token fields appear in the
        /// slot table as paths prefixed with "_effect.".
        /// </summary>
        [SerializeField] private TalmeroUIEffectSettings _effect = new TalmeroUIEffectSettings();
        /// <summary>
        /// Not serialized. It is passed to every mesh build and released on disable.
        /// </summary>
        private readonly UIEffectSlot _effectSlot = new UIEffectSlot();
        /// <summary>
        /// Set by InitImage when a button or toggle component is found. It turns off the theme
        /// slots, HasTheme and sprite syncing.
        /// </summary>
        [SerializeField] private bool _externallyControlled;
        [SerializeField] private string _spriteGroup  = string.Empty;
        [SerializeField] private string _spriteKey    = string.Empty;
        [SerializeField] private string _colorGroup   = string.Empty;
        [SerializeField] private string _colorKey     = string.Empty;
        [SerializeField] private string _outlineGroup = string.Empty;
        [SerializeField] private string _outlineKey   = string.Empty;

        /// <summary>
        /// Shared table that pairs a display label with the serialized field names holding each
        /// token's group and key. The effect entries reach into the nested _effect object by a
        /// dotted path.
        /// </summary>
        private static readonly ThemeTokenSlot[] s_slots = new[]
        {
            new ThemeTokenSlot("Color",            nameof(_colorGroup),                         nameof(_colorKey)),
            new ThemeTokenSlot("Outline",          nameof(_outlineGroup),                       nameof(_outlineKey)),
            new ThemeTokenSlot("Sprite",           nameof(_spriteGroup),                        nameof(_spriteKey)),
            new ThemeTokenSlot("Effect/Gradient A", "_effect." + nameof(TalmeroUIEffectSettings.gradientColorAGroup), "_effect." + nameof(TalmeroUIEffectSettings.gradientColorAKey)),
            new ThemeTokenSlot("Effect/Gradient B", "_effect." + nameof(TalmeroUIEffectSettings.gradientColorBGroup), "_effect." + nameof(TalmeroUIEffectSettings.gradientColorBKey)),
            new ThemeTokenSlot("Effect/Drop Shadow", "_effect." + nameof(TalmeroUIEffectSettings.dropShadowColorGroup), "_effect." + nameof(TalmeroUIEffectSettings.dropShadowColorKey)),
            new ThemeTokenSlot("Effect/Inner Shadow", "_effect." + nameof(TalmeroUIEffectSettings.innerShadowColorGroup), "_effect." + nameof(TalmeroUIEffectSettings.innerShadowColorKey)),
        };

        public override IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots
            => _externallyControlled ? Array.Empty<ThemeTokenSlot>() : s_slots;

        /// <summary>
        /// True only when the image is not externally controlled and at least one slot has both a
        /// group and a key. An empty group or key makes that slot count as unset.
        /// </summary>
        protected override bool HasTheme => !_externallyControlled &&
            (HasToken(_spriteGroup, _spriteKey) || HasToken(_colorGroup, _colorKey) ||
             HasToken(_outlineGroup, _outlineKey) || _effect.HasAnyToken);

        private static bool HasToken(string group, string key)
        {
            return !string.IsNullOrEmpty(group) && !string.IsNullOrEmpty(key);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Other view model types are ignored. Only Enabled and Visible are handled, and any
            // other property name does nothing.
            if (vm is not TalmeroImageVM model) return;
            switch (name)
            {
                case nameof(TalmeroViewModel.Enabled):
                    // Enabled only toggles the Image component, so the GameObject and its children
                    // stay active.
                    _image.enabled = model.Enabled;
                    break;
                case nameof(TalmeroViewModel.Visible):
                    _image.gameObject.SetActive(model.Visible);
                    break;
            }
        }

        /// <summary>
        /// Each setter stores the new group and key, then re-resolves them at once against the
        /// current theme with forced set. An empty group or key makes the field keep its present
        /// value.
        /// </summary>
        public void SetColorThemeKey(string group, string key) { _colorGroup = group; _colorKey = key; ApplyTheme(_currentTheme, forced: true); }
        public void SetOutlineThemeKey(string group, string key) { _outlineGroup = group; _outlineKey = key; ApplyTheme(_currentTheme, forced: true); }
        public void SetSpriteThemeKey(string group, string key) { _spriteGroup = group; _spriteKey = key; ApplyTheme(_currentTheme, forced: true); }
        public void SetBorderType(BorderType borderType)
        {
            // An unchanged value returns early, so no mesh rebuild is queued.
            if (_borderType == borderType) return;
            _borderType = borderType;
            // InitImage only acts while _image is null, so here it just makes sure the reference
            // exists before the vertices are marked dirty.
            InitImage();
            if (_image != null) _image.SetVerticesDirty();
        }

        /// <summary>
        /// Returns the live settings object. Changes made through it show up only after
        /// ApplyEffectChanges or another vertex rebuild.
        /// </summary>
        public TalmeroUIEffectSettings Effect => _effect;

        public void ApplyEffectChanges()
        {
            if (_image != null) _image.SetVerticesDirty();
        }

        protected override void InitializeComponentImpl()
        {
            InitImage();
            AssignSharedMaterial();
        }

        protected override void OnEnableImpl()
        {
            // Enabling repeats the initialization setup, then Sync pushes the stored color and
            // sprite to the Image.
            InitImage();
            AssignSharedMaterial();
            Sync();
        }

        protected override void OnDisableImpl()
        {
            // Frees what the effect slot holds. ModifyMesh hands the slot to the mesh builder
            // again on the next rebuild.
            _effectSlot.Release();
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            // With ExecuteAlways, inspector edits reach the Image immediately, even in edit mode.
            InitImage();
            AssignSharedMaterial();
            Sync();
        }

        private void OnRectTransformDimensionsChange()
        {
            // The rounded corners and outline depend on the rect size, so a resize must rebuild
            // the mesh. The null check covers calls that arrive before _image is set.
            _image?.SetVerticesDirty();
        }

        public void ModifyMesh(VertexHelper vh)
        {
            // When the component is disabled or inactive, the mesh Unity produced is left
            // untouched.
            if (!isActiveAndEnabled) return;
            // Replaces the vertices in vh with geometry built from the current rect, border type,
            // corner radius, per-corner flags, outline settings and effect settings.
            ViewUtils.BuildRoundedImageMesh(vh, ((RectTransform)transform).rect,
                _effectSlot, _borderType, _cornerRadius,
                _roundTL, _roundTR, _roundBR, _roundBL,
                _outlineEnabled, _outlineWidth, _outlineColor, _effect);
        }

        /// <summary>
        /// The Mesh overload does nothing. Geometry is built only through the VertexHelper
        /// overload.
        /// </summary>
        public void ModifyMesh(Mesh mesh) { }

        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            // Each resolve falls back to the field's current value, so a missing or unset token
            // leaves the last color, outline color or sprite in place. Sync then writes them to
            // the Image.
            _color        = ResolveColor(theme, _colorGroup, _colorKey, _color);
            _outlineColor = ResolveColor(theme, _outlineGroup, _outlineKey, _outlineColor);
            _sprite       = ResolveSprite(theme, _spriteGroup, _spriteKey, _sprite);
            _effect.ResolveTheme(theme);
            Sync();
        }

        private static Color ResolveColor(TalmeroTheme theme, string group, string key, Color fallback)
        {
            if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(key)) return fallback;
            var data = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, group, key);
            return data != null ? data.color : fallback;
        }

        private static Sprite ResolveSprite(TalmeroTheme theme, string group, string key, Sprite fallback)
        {
            if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(key)) return fallback;
            var data = ThemeHelper.GetThemeData<TalmeroImageSpriteThemeData>(theme, group, key);
            // A theme entry whose sprite is null also falls back instead of clearing the sprite.
            return (data != null && data.sprite != null) ? data.sprite : fallback;
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            // Only TalmeroImageVM is accepted. No events are subscribed here.
            if (viewModel is not TalmeroImageVM) return false;

            return true;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
        }

        protected override void InitializeViewImpl()
        {
            var model = GetViewModel<TalmeroImageVM>();
            // Without a bound TalmeroImageVM, the Image keeps its current enabled and active
            // state.
            if (model == null) return;

            _image.enabled = model.Enabled;
            _image.gameObject.SetActive(model.Visible);
        }

        private void AssignSharedMaterial()
        {
            var mat = Resources.Load<Material>(k_MaterialPath);
            // If the material asset is missing, an error is logged and the Image keeps whatever
            // material it has.
            if (mat == null)
            {
                TalmeroDebug.LogError("[TalmeroImage] Material not found at Resources/" + k_MaterialPath);
                return;
            }
            if (_image != null) _image.material = mat;
        }

        private void InitImage()
        {
            // The body runs only while _image is null. On that first run it adopts the Image's
            // existing color, and its sprite unless externally controlled, as the stored values,
            // so attaching this component does not replace them with the field defaults.
            if (_image == null)
            {
                _image = GetComponent<Image>();
                _color = _image.color;

                // Button detection happens only here, so adding a button component after _image is
                // set does not change the flag.
                if (GetComponent<TalmeroButton>() != null || GetComponent<TalmeroToggleButton>() != null)
                    _externallyControlled = true;

                if (!_externallyControlled)
                    _sprite = _image.sprite;
            }
        }

        private void Sync()
        {
            if (_image == null) return;
            _image.color = _color;
            // Color is always written. The sprite is left to the button or toggle when the image
            // is externally controlled.
            if (!_externallyControlled) _image.sprite = _sprite;
            _image.SetVerticesDirty();
        }
    }
}
