/*
 * A button that keeps an on/off state and restyles itself for each state. It stores separate color
 * blocks, sprite states and normal sprites for on and off, and SyncUnityButton pushes the set
 * matching _isOn into the Unity Button. When unbound, a click flips _isOn itself. When bound to a
 * TalmeroToggleVM, a click leaves the state alone and only raises onBtnClicked, and the state
 * arrives through the IsOn property. ApplyThemeImpl rebuilds both sets from theme data before
 * syncing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    [RequireComponent(typeof(Button))]
    [DisallowMultipleComponent]
    public class TalmeroSwitchButton : TalmeroView
    {
        [SerializeField] private Button _button;

        [Header("On Transition Settings")]
        [SerializeField] private Selectable.Transition _transition = Selectable.Transition.ColorTint;
        [SerializeField][HideInInspector] private ColorBlock _colorBlockOn = ColorBlock.defaultColorBlock;
        [Header("Off Transition Settings")]
        [SerializeField][HideInInspector] private ColorBlock _colorBlockOff = ColorBlock.defaultColorBlock;
        [SerializeField] private Navigation _navigation = new Navigation { mode = Navigation.Mode.None };

        [SerializeField] private bool _isOn;
        [SerializeField] private Graphic _targetGraphic;

        [SerializeField, Tooltip("버튼의 interactable과 반대로 활성화 되는 오브젝트입니다.")] private GameObject _interactableWithObject;
        [SerializeField, Tooltip("버튼의 _isOn과 같은 상태로 활성화 되는 오브젝트입니다.")] private GameObject _onoffObject;
        [SerializeField, Tooltip("버튼의 _isOn이 True 인경우 적용되는 Sprite입니다.")] private Sprite _onSprite;
        [SerializeField, Tooltip("버튼의 _isOn이 False 인경우 적용되는 Sprite입니다.")] private Sprite _offSprite;
        [SerializeField, HideInInspector] private SpriteState _spriteStateOn;
        [SerializeField, HideInInspector] private SpriteState _spriteStateOff;

        internal Selectable.Transition Transition => _transition;
        internal Graphic TargetGraphic => _targetGraphic;

        public bool IsOn => _isOn;
        public override bool UseBaseTheme => true;
        
        public event Action<TalmeroSwitchButton> onBtnClicked;

        private TalmeroToggleVM _vm;

        /// <summary>
        /// Changes the state and restyles the button without raising onBtnClicked; view-model IsOn
        /// updates use this path.
        /// </summary>
        public void SetWithoutNotify(bool isOn)
        {
            _isOn = isOn;
            SyncUnityButton();
        }

        protected override void OnValidate()
        {
            base.OnValidate();

            // Runs only on first validation. Both states are seeded from the Button's current
            // colors and sprite state, so on and off look the same until edited or themed.
            if (_button == null)
            {
                _button = GetComponent<Button>();
                _colorBlockOn = _button.colors;
                _colorBlockOff = _button.colors;
                _spriteStateOn = _button.spriteState;
                _spriteStateOff = _button.spriteState;
                _targetGraphic = _button.targetGraphic;
                _navigation = _button.navigation;
            }

            SyncUnityButton();
        }

        /// <summary>
        /// The single place where serialized settings reach the Button, called after every state,
        /// theme or validation change. It returns quietly before the Button is assigned.
        /// </summary>
        private void SyncUnityButton()
        {
            if (_button == null)
            {
                return;
            }

            _button.transition = _transition;

            if (_button.targetGraphic != _targetGraphic)
            {
                _button.targetGraphic = _targetGraphic;
            }

            SetInteractableWithObject();

            SetOnOffObject();

            // The normal sprite is swapped on an Image target whatever the transition mode is.
            if (_targetGraphic is Image targetImage)
                targetImage.sprite = _isOn ? _onSprite : _offSprite;

            _button.navigation = _navigation;

            // Only ColorTint and SpriteSwap have per-state data; other transitions keep whatever
            // the Button already has.
            switch (_transition)
            {
                case Selectable.Transition.ColorTint:
                    _button.colors = _isOn ? _colorBlockOn : _colorBlockOff;
                    break;
                case Selectable.Transition.SpriteSwap:
                    _button.spriteState = _isOn ? _spriteStateOn : _spriteStateOff;
                    break;
                default:
                    break;
            }
        }
        
        private void SetOnOffObject()
        {
            if(_onoffObject != null)
                _onoffObject.SetActive(_isOn);
        }

        /// <summary>
        /// Works as the inverse of interactable: the object is shown while the button cannot be
        /// clicked.
        /// </summary>
        private void SetInteractableWithObject()
        {
            if(_interactableWithObject != null)
                _interactableWithObject.SetActive(!_button.interactable);
        }

        /// <summary>
        /// With a view model bound, _isOn changes only through SetWithoutNotify, for example from
        /// the IsOn property. The event fires in both cases.
        /// </summary>
        private void OnBtnClicked()
        {
            if(_vm == null)
            {
                _isOn = !_isOn;
                SyncUnityButton();
            }

            onBtnClicked?.Invoke(this);
        }

        /// <summary>
        /// When theme data is missing, this logs an error and keeps every current setting. Sprite
        /// states come from the highlighted, pressed and disabled tokens. The normal sprites are
        /// resolved separately and replaced only when found.
        /// </summary>
        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            var themeData = ThemeHelper.GetThemeData<TalmeroToggleButtonThemeData>(theme, _themeGroup, _themeKey);
            if (themeData == null)
            {
                Talmero.Core.TalmeroDebug.LogError($"[TalmeroToggleButtomThemeData] Theme data not found. Path={gameObject.GetHierarchyPath()} ThemeGroup={_themeGroup}, ThemeKey={_themeKey}");
                return;
            }

            _transition = TalmeroButtonTheme.ToUnity(themeData.transition);
            _colorBlockOn = TalmeroButtonTheme.BuildColorBlock(
                theme,
                themeData.onNormal,
                themeData.onHighlighted,
                themeData.onPressed,
                themeData.onDisabled,
                themeData.colorMultiplier,
                themeData.fadeDuration);
            _colorBlockOff = TalmeroButtonTheme.BuildColorBlock(
                theme,
                themeData.offNormal,
                themeData.offHighlighted,
                themeData.offPressed,
                themeData.offDisabled,
                themeData.colorMultiplier,
                themeData.fadeDuration);
            _spriteStateOn = TalmeroButtonTheme.BuildSpriteState(
                theme,
                themeData.onHighlighted,
                themeData.onPressed,
                themeData.onDisabled);
            _spriteStateOff = TalmeroButtonTheme.BuildSpriteState(
                theme,
                themeData.offHighlighted,
                themeData.offPressed,
                themeData.offDisabled);

            var onSprite = TalmeroButtonTheme.ResolveNormalSprite(theme, themeData.onNormal);
            var offSprite = TalmeroButtonTheme.ResolveNormalSprite(theme, themeData.offNormal);
            if (onSprite != null)
            {
                _onSprite = onSprite;
            }

            if (offSprite != null)
            {
                _offSprite = offSprite;
            }

            SyncUnityButton();
        }

        /// <summary>
        /// Registers the click handler and applies the serialized state once, so it expects _button
        /// to be assigned already.
        /// </summary>
        protected override void InitializeComponentImpl()
        {
            _button.onClick.AddListener(OnBtnClicked);
            SyncUnityButton();
        }

        /// <summary>
        /// Looks the view model up rather than using _vm, and changes nothing when none is found.
        /// Interactable is set before SetInteractableWithObject so the inverse object reflects the
        /// new value.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            var toggleVm = this.GetViewModel<TalmeroToggleVM>();
            if (toggleVm != null)
            {
                SetWithoutNotify(toggleVm.IsOn);
                _button.interactable = toggleVm.Interactable;
                SetInteractableWithObject();
                _button.gameObject.SetActive(toggleVm.Visible);
                _button.enabled = toggleVm.Enabled;
            }
        }

        /// <summary>
        /// Stores the toggle view model so that OnBtnClicked stops flipping the state itself. Any
        /// other view model is declined.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroToggleVM toggleVm)
            {
                _vm = toggleVm;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles only a TalmeroToggleVM and ignores unknown property names.
        /// </summary>
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            var toggleVm = vm as TalmeroToggleVM;
            if (toggleVm == null) return;

            switch (name)
            {
                case "IsOn":
                    SetWithoutNotify(toggleVm.IsOn);
                    break;

                case "Interactable":
                    _button.interactable = toggleVm.Interactable;
                    SetInteractableWithObject();
                    break;

                case "Visible":
                    _button.gameObject.SetActive(toggleVm.Visible);
                    break;

                // Enabled toggles only the Button component, while Visible toggles its whole
                // GameObject.
                case "Enabled":
                    _button.enabled = toggleVm.Enabled;
                    break;
            }
        }

        /// <summary>
        /// Clears _vm only for the same instance, which returns clicks to local toggling.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel == _vm)
                _vm = null;
        }
    }
}
