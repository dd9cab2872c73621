/*
 * Drives a Unity Button as an on/off toggle: pointer state from the base selectable view and the
 * _isOn value together pick which colour block, sprite state and base sprite are shown. There are
 * two rendering paths. When the target graphic carries a TalmeroToggleImage, that image is
 * registered as a child and draws the state itself, while the Button's own transition is switched
 * off. Otherwise this class draws ColorTint and SpriteSwap through the base helpers, and any other
 * transition is handed back to the Button. ApplyThemeImpl fills the on and off sets from theme
 * data and then calls Sync, and clicks go through OnBtnClicked.
 */
using System;
using Talmero.Core;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
namespace Talmero.App
{
    /// <summary>
    /// Toggle rendered on a Unity Button, with separate colour and sprite sets for the on and off
    /// states.
    /// </summary>
    [RequireComponent(typeof(Button))]
    [DisallowMultipleComponent]
    public class TalmeroToggleButton : TalmeroToggleView
    {
        /// <summary>
        /// Looked up on the same GameObject in OnValidate only while still unset. That first lookup
        /// also seeds the colour blocks, sprite states, target graphic and interactable flag from
        /// the Button.
        /// </summary>
        [SerializeField] private Button _button;
        /// <summary>
        /// If this graphic's GameObject has a TalmeroToggleImage, this class leaves all state
        /// visuals to that component.
        /// </summary>
        [SerializeField] private Graphic _targetGraphic;
        /// <summary>
        /// Only applies when no toggle view model is bound. When one is bound, a click runs its
        /// ClickedCommand instead.
        /// </summary>
        [SerializeField] private bool _isOnChangeByClick = true;

        /// <summary>
        /// ColorTint and SpriteSwap are drawn by SetChilds, with the Button's own transition forced
        /// to None. Any other value, such as Animation, is given to the Button unchanged.
        /// </summary>
        [SerializeField] private Selectable.Transition _transition = Selectable.Transition.ColorTint;
        /// <summary>
        /// Each block is filled either from the Button's colours on first validation or from theme
        /// data.
        /// </summary>
        [SerializeField][HideInInspector] private ColorBlock _colorBlockOn = ColorBlock.defaultColorBlock;
        [SerializeField][HideInInspector] private ColorBlock _colorBlockOff = ColorBlock.defaultColorBlock;
        [Tooltip("버튼의 _isOn이 True 인경우 적용되는 Sprite입니다.")]
        [SerializeField] private Sprite _onSprite = null;
        [Tooltip("버튼의 _isOn이 False 인경우 적용되는 Sprite입니다.")]
        [SerializeField] private Sprite _offSprite = null;
        /// <summary>
        /// The Normal state has no sprite here, because ApplySpriteSwap clears overrideSprite for
        /// Normal and the base sprite comes from _onSprite or _offSprite.
        /// </summary>
        [SerializeField][HideInInspector] private SpriteState _spriteStateOn = new SpriteState();
        [SerializeField][HideInInspector] private SpriteState _spriteStateOff = new SpriteState();
        /// <summary>
        /// Copied to the Button on every SyncImpl; applying a theme resets only its mode.
        /// </summary>
        [SerializeField] private Navigation _navigation = new Navigation() { mode = TalmeroButtonTheme.BaseNavigation };

        public override bool UseBaseTheme => true;
        public event Action<TalmeroToggleButton> onBtnClicked;

        /// <summary>
        /// The Button values are captured before base.OnValidate, because that call runs Sync,
        /// which reads them.
        /// </summary>
        protected override void OnValidate()
        {
            // Seeding happens once, so later inspector edits to these fields are not overwritten
            // by the Button's values.
            if (_button == null)
            {
                _button = GetComponent<Button>();

                _colorBlockOn = _button.colors;
                _colorBlockOff = _button.colors;

                _spriteStateOn = _button.spriteState;
                _spriteStateOff = _button.spriteState;

                _targetGraphic = _button.targetGraphic;

                _interactable = _button.interactable;
            }

            // AddChild ignores a child that is already listed, so repeated validation adds the
            // image at most once.
            RegisterDelegatedImageAsChild();
            base.OnValidate();
        }

        private void RegisterDelegatedImageAsChild()
        {
            if (_targetGraphic == null)
                return;

            // Only the target graphic's own GameObject is checked, not its children.
            var delegatedChild = _targetGraphic.GetComponent<TalmeroToggleImage>();

            if (delegatedChild != null)
                AddChild(delegatedChild);
        }

        /// <summary>
        /// Mirrors TalmeroButton.SyncComponent, but chooses the on or off set from _isOn.
        /// </summary>
        protected override void SyncImpl() // SetValue 후 View 갱신
        {
            if (_button == null)
                return;

            // Checked on every call, so adding or removing a TalmeroToggleImage switches the
            // rendering path at the next sync.
            var delegatedImage = _targetGraphic != null
                && _targetGraphic.GetComponent<TalmeroToggleImage>() != null;

            // Button 자체 Transition이나 SpriteState만 쓰는 방식이라면 delegated Image가 있을 때만 하위 View 방식으로 넘김
            if (delegatedImage || _transition == Selectable.Transition.ColorTint || _transition == Selectable.Transition.SpriteSwap)
            {
                // With transition None and no target graphic, the Button draws no state of its
                // own, so only SetChilds or the delegated image change the graphic.
                _button.transition = Selectable.Transition.None;
                _button.targetGraphic = null;
            }
            else
            {
                _button.transition = _transition;
                _button.targetGraphic = _targetGraphic;
            }

            _button.navigation = _navigation;
            _button.interactable = _interactable;

            if (delegatedImage)
            {
                // Duration 0 makes the reset to white instant, clearing any tint left from an
                // earlier ColorTint path so the delegated image's colours show unmultiplied.
                _targetGraphic.CrossFadeColor(Color.white, 0, true, true);
                return;
            }

            // Assigned before the transition is reapplied so that the sprite matches the current
            // on/off state.
            if (_targetGraphic is Image image)
                image.sprite = _isOn ? _onSprite : _offSprite;

            // The Button's colours and sprite states only matter when _transition is handed to it;
            // for ColorTint and SpriteSwap, SetChilds reads the same on/off sets directly.
            _button.colors = _isOn ? _colorBlockOn : _colorBlockOff;
            _button.spriteState = _isOn ? _spriteStateOn : _spriteStateOff;

            // Clears a tint left over from ColorTint when the transition has been changed to
            // something else.
            if (_transition != Selectable.Transition.ColorTint && _targetGraphic != null)
                _targetGraphic.CrossFadeColor(Color.white, 0, true, true);

            // Draws the current pointer state straight away, so a change of _isOn shows without
            // waiting for a pointer event.
            SetChilds();
        }

        protected override void SetChilds()
        {
            // Pushes the state to listed children first, including a registered delegated image.
            base.SetChilds();

            // 최종 View가 담당하는 곳도 전체 상황 판단
            if (_targetGraphic != null &&
                _targetGraphic.GetComponent<TalmeroToggleImage>() != null)
            {
                return;
            }

            // Example: _isOn false with the pointer held down gives Pressed, so ColorTint uses
            // _colorBlockOff.pressedColor times its colorMultiplier. None and Animation do nothing
            // here.
            switch (_transition)
            {
                case Selectable.Transition.ColorTint:
                    ApplyColorTint(_targetGraphic, _isOn ? _colorBlockOn : _colorBlockOff);
                    break;

                case Selectable.Transition.SpriteSwap:
                    // For a graphic that is not an Image the cast gives null, and ApplySpriteSwap
                    // returns without change.
                    ApplySpriteSwap(_targetGraphic as Image, _isOn ? _spriteStateOn : _spriteStateOff);
                    break;
            }
        }

        /// <summary>
        /// Without a view model, the state flips locally. With one, _isOn changes only if the view
        /// model reports IsOn.
        /// </summary>
        private async void OnBtnClicked()
        {
            // In both branches onBtnClicked fires afterwards; with a view model it fires only
            // after the awaited command completes.
            if (_toggleVM == null)
            {
                // With this flag off and no view model, a click leaves _isOn unchanged but still
                // raises onBtnClicked.
                if (_isOnChangeByClick)
                    SetOnOff(!_isOn);
            }
            else
            {
                ICommand command = _toggleVM.ClickedCommand;

                if (command != null)
                    await CommandInvoker.InvokeCommand(command);
            }

            onBtnClicked?.Invoke(this);
        }

        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            TalmeroThemeDatabase themeData = ThemeHelper.GetThemeData<TalmeroThemeDatabase>(theme, _themeGroup, _themeKey);

            if (themeData == null)
            {
                TalmeroDebug.LogError($"[TalmeroToggleButton] Theme data not found. " +
                       $"Path={gameObject.GetHierarchyPath()} " +
                       $"ThemeGroup={_themeGroup}, ThemeKey={_themeKey}", this);
                return;
            }

            // Image theme data is not read here; it is passed on to the delegated image under the
            // same group and key.
            if (themeData is TalmeroToggleImageThemeData imageThemeData)
            {
                TalmeroToggleImage delegatedImage =
                    _targetGraphic != null ? _targetGraphic.GetComponent<TalmeroToggleImage>() : null;

                if (delegatedImage != null)
                {
                    // Image View가 이미지 상태 연출 담당
                    delegatedImage.SetSingleThemeData(theme, _themeGroup, _themeKey);

                    // Button은 Transition 안 함
                    _navigation.mode = TalmeroButtonTheme.BaseNavigation;

                    Sync();
                    return;
                }

                TalmeroDebug.LogError("[TalmeroToggleButton] TalmeroToggleImageThemeData는 TargetGraphic에 TalmeroToggleImage가 있어야 사용할 수 있습니다.", this);
                return;
            }

            TalmeroToggleButtonThemeData data = themeData as TalmeroToggleButtonThemeData;

            if (data == null)
            {
                TalmeroDebug.LogError($"[TalmeroToggleButton] 지원하지 않는 ThemeData 타입: {themeData.GetType().Name}", this);
                return;
            }

            // Both colour blocks share colorMultiplier and fadeDuration; only the four per-state
            // entries differ between on and off.
            _transition = TalmeroButtonTheme.ToUnity(data.transition);

            _colorBlockOn = TalmeroButtonTheme.BuildColorBlock(theme,
                                   data.onNormal,
                                   data.onHighlighted,
                                   data.onPressed,
                                   data.onDisabled,
                                   data.colorMultiplier,
                                   data.fadeDuration);

            _colorBlockOff = TalmeroButtonTheme.BuildColorBlock(theme,
                                     data.offNormal,
                                     data.offHighlighted,
                                     data.offPressed,
                                     data.offDisabled,
                                     data.colorMultiplier,
                                     data.fadeDuration);

            // Built from the same per-state entries as the colour blocks, without the normal
            // entry, which feeds the base sprite below.
            _spriteStateOn = TalmeroButtonTheme.BuildSpriteState(theme,
                                          data.onHighlighted,
                                          data.onPressed,
                                          data.onDisabled);

            _spriteStateOff = TalmeroButtonTheme.BuildSpriteState(theme,
                                           data.offHighlighted,
                                           data.offPressed,
                                           data.offDisabled);

            // Example: if onSpriteKey resolves to sprite A and onNormal resolves to B, _onSprite
            // ends as B. If both resolve to null, the serialized sprite stays.
            Sprite onSpriteDefault = TalmeroButtonTheme.ResolveSprite(theme, data.onSpriteGroup, data.onSpriteKey);
            Sprite offSpriteDefault = TalmeroButtonTheme.ResolveSprite(theme, data.offSpriteGroup, data.offSpriteKey);

            if (onSpriteDefault != null) _onSprite = onSpriteDefault;
            if (offSpriteDefault != null) _offSprite = offSpriteDefault;

            // The normal-state sprites override the default sprites; a null result keeps the
            // previous value.
            Sprite onSpriteNormal = TalmeroButtonTheme.ResolveNormalSprite(theme, data.onNormal);
            Sprite offSpriteNormal = TalmeroButtonTheme.ResolveNormalSprite(theme, data.offNormal);

            if (onSpriteNormal != null) _onSprite = onSpriteNormal;
            if (offSpriteNormal != null) _offSprite = offSpriteNormal;

            _navigation.mode = TalmeroButtonTheme.BaseNavigation;

            // Applies the new sets, sprites and navigation to the Button and redraws the current
            // state.
            Sync();
        }

        protected override void InitializeComponentImpl()
        {
            // AddChild ignores duplicates, so registering here as well as in OnValidate adds the
            // image at most once.
            RegisterDelegatedImageAsChild();
            // Base Sync runs after the delegated image has been registered, so that image receives
            // the initial state.
            base.InitializeComponentImpl();
            // Throws if _button was never assigned, because this method does not look it up.
            _button.onClick.AddListener(OnBtnClicked);
        }

        protected override void InitializeViewImpl()
        {
            base.InitializeViewImpl();

            // Without a view model, the Button keeps its serialized interactable, active and
            // enabled values.
            if (_toggleVM != null)
            {
                _button.interactable = _toggleVM.Interactable;
                _button.gameObject.SetActive(_toggleVM.Visible);
                _button.enabled = _toggleVM.Enabled;
            }
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            base.OnPropertyChangedImpl(vm, name);

            // The base class already handles IsOn and Interactable. This method dereferences
            // _toggleVM without checking for null.
            switch (name)
            {
                // Visible and Enabled are reapplied on change in the same way InitializeViewImpl
                // sets them at start.
                case "Visible":
                    _button.gameObject.SetActive(_toggleVM.Visible);
                    break;

                case "Enabled":
                    _button.enabled = _toggleVM.Enabled;
                    break;
            }
        }
    }
}
