/*
 * Wraps a Unity Button so that selection visuals come from this view rather than from the Button's
 * own transition. Settings live in serialized fields: OnValidate first copies them from the
 * Button, and themes later rewrite them. SyncComponent then pushes them back to the Button. It
 * turns the Button's transition off whenever this view, or a TalmeroSelectableImage on the target
 * graphic, renders the states. Each state change reaches SetChilds, which hands the state to
 * children and, when there is no delegated image, tints the graphic or swaps its sprite. A click
 * raises the prev event, awaits the view-model command and then raises the post event.
 */
using System;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// Button view that drives its own visual states (tint, sprite swap, or a delegated
    /// TalmeroSelectableImage) instead of the Unity Button transition, and runs the bound
    /// view-model click command.
    /// </summary>
    public class TalmeroButton : TalmeroSelectableView
    {
        /// <summary>
        /// The Button that receives clicks and the synced settings; when it is null, OnValidate and
        /// InitializeComponentImpl look it up on this GameObject.
        /// </summary>
        [SerializeField] private Button _button = null;
        /// <summary>
        /// Graphic that shows the states. SyncComponent clears the Button's own target while this
        /// view or a delegated image renders them, so the Button does not tint the graphic as well.
        /// </summary>
        [SerializeField] private Graphic _targetGraphic = null;

        /// <summary>
        /// Colors used by ApplyColorTint when _transition is ColorTint; SyncComponent also copies
        /// them into Button.colors when no delegated image is present.
        /// </summary>
        [SerializeField] private ColorBlock _colorBlock = ColorBlock.defaultColorBlock;
        /// <summary>
        /// Normal sprite that SyncComponent writes to the target Image; ApplySpriteSwap only sets
        /// overrideSprite, so this sprite remains what shows in the Normal state.
        /// </summary>
        [SerializeField] private Sprite _sprite = null;
        /// <summary>
        /// The transition this view performs: ColorTint and SpriteSwap are rendered here, while
        /// None and Animation are handed to the Button unchanged.
        /// </summary>
        [SerializeField] private Selectable.Transition _transition = Selectable.Transition.None;
        [SerializeField] private SpriteState _spriteState = new SpriteState();
        /// <summary>
        /// Navigation mode is reset to TalmeroButtonTheme.BaseNavigation whenever a theme is
        /// applied.
        /// </summary>
        [SerializeField] private Navigation _navigation = new Navigation() { mode = TalmeroButtonTheme.BaseNavigation };

        /// <summary>
        /// Raised after the bound command has finished, or right after onBtnClickedPrev when there
        /// is no command.
        /// </summary>
        public event Action<TalmeroButton> onBtnClickedPost;
        /// <summary>
        /// Raised before the view model is asked for its click command.
        /// </summary>
        public event Action<TalmeroButton> onBtnClickedPrev;

        /// <summary>
        /// The bound TalmeroButtonVM. While it is set, SetInteractable is ignored and each click
        /// asks it for a command.
        /// </summary>
        private TalmeroButtonVM _vm = null;

        public override bool UseBaseTheme => true;

        /// <summary>
        /// Ignored while a TalmeroButtonVM is bound, because the view model's Interactable property
        /// owns the state then.
        /// </summary>
        public void SetInteractable(bool set)
        {
            if (_vm != null)
                return;

            // The field, the Button and the children are all updated, so the Disabled state shows
            // at once.
            _interactable = set;
            _button.interactable = _interactable;
            SetChilds();
        }

        protected override void OnValidate()
        {
            base.OnValidate();

            // The Button's settings are copied in only on the first validation, when no Button is
            // set yet. After that these fields are the source, and SyncComponent overwrites the
            // Button with them.
            if (_button == null)
            {
                _button = GetComponent<Button>();

                _transition = _button.transition;
                _colorBlock = _button.colors;
                _spriteState = _button.spriteState;
                _targetGraphic = _button.targetGraphic;

                if (_targetGraphic != null)
                    _sprite = (_targetGraphic as Image).sprite;

                _interactable = _button.interactable;
            }

            // Registering first puts the delegated image in the child list before SetChilds pushes
            // the current state.
            RegisterDelegatedImageAsChild();

            SyncComponent();
            SetChilds();
        }

        /// <summary>
        /// A TalmeroSelectableImage on the target graphic is added as a child so that it receives
        /// selection states; AddChild ignores duplicates, so repeated calls are harmless.
        /// </summary>
        private void RegisterDelegatedImageAsChild()
        {
            if (_targetGraphic == null)
                return;

            var delegatedChild = _targetGraphic.GetComponent<TalmeroSelectableImage>();

            if (delegatedChild != null)
                AddChild(delegatedChild);
        }

        private void SyncComponent()
        {
            if (_button == null)
                return;

            // Example: transition None with a TalmeroSelectableImage on the target graphic still
            // takes the first branch. The Button then neither tints nor animates, and the image
            // child renders every state.
            var delegatedImage = _targetGraphic != null
                && _targetGraphic.GetComponent<TalmeroSelectableImage>() != null;

            // Button 자체 Transition이나 SpriteState만 쓰는 방식이라면 delegated Image가 있을 때만 하위 View 방식으로 넘김
            if (delegatedImage || _transition == Selectable.Transition.ColorTint || _transition == Selectable.Transition.SpriteSwap)
            {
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

            // With a delegated image, the graphic's renderer color is reset to white instantly.
            // The colors, sprites and SetChilds below are skipped, so the image child does all
            // state rendering.
            if (delegatedImage)
            {
                _targetGraphic.CrossFadeColor(Color.white, 0, true, true);
                return;
            }

            _button.colors = _colorBlock;
            _button.spriteState = _spriteState;

            // Writing the stored sprite restores the Normal look; a graphic that is not an Image
            // keeps its content.
            if (_targetGraphic is Image image)
                image.sprite = _sprite;

            // Outside ColorTint, the graphic fades to white with zero duration, so no earlier tint
            // stays on it.
            if (_transition != Selectable.Transition.ColorTint && _targetGraphic != null)
                _targetGraphic.CrossFadeColor(Color.white, 0, true, true);

            SetChilds();
        }

        protected override void SetChilds()
        {
            // Children get the state first; the checks below decide whether this view also draws
            // it.
            base.SetChilds();

            // 최종 View가 담당하는 곳도 전체 상황 판단
            if (_targetGraphic != null &&
                _targetGraphic.GetComponent<TalmeroSelectableImage>() != null)
            {
                return;
            }

            // Only ColorTint and SpriteSwap are drawn here; None and Animation leave the graphic
            // to the Button.
            switch (_transition)
            {
                case Selectable.Transition.ColorTint:
                    ApplyColorTint(_targetGraphic, _colorBlock);
                    break;

                case Selectable.Transition.SpriteSwap:
                    ApplySpriteSwap(_targetGraphic as Image, _spriteState);
                    break;
            }
        }

        protected override void InitializeComponentImpl()
        {
            if (_button == null)
                _button = GetComponent<Button>();

            if (_button == null)
                Debug.LogError("TalmeroButton requires a Button component.");

            RegisterDelegatedImageAsChild();

            _button.onClick.AddListener(OnButtonClicked);
        }

        /// <summary>
        /// Because this is async void, the Button's onClick returns at the first await, and a
        /// second click during a running command starts another run.
        /// </summary>
        protected async void OnButtonClicked()
        {
            ICommand command = null;

            onBtnClickedPrev?.Invoke(this);

            if (_vm != null)
                command = _vm.ButtonClickedCommand();

            if (command != null)
                await CommandInvoker.InvokeCommand(command);

            onBtnClickedPost?.Invoke(this);
        }
        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            // The lookup uses this view's group and key; null data leaves every stored setting
            // unchanged.
            TalmeroThemeDatabase themeData = ThemeHelper.GetThemeData<TalmeroThemeDatabase>(theme, _themeGroup, _themeKey);

            if (themeData == null)
            {
                TalmeroDebug.LogError($"[TalmeroButton] Theme data not found. " +
                       $"Path={gameObject.GetHierarchyPath()} " +
                       $"ThemeGroup={_themeGroup}, ThemeKey={_themeKey}", this);
                return;
            }

            // Image theme data is only accepted when the target graphic carries a
            // TalmeroSelectableImage to hand it to.
            if (themeData is TalmeroSelectableImageThemeData imageThemeData)
            {
                TalmeroSelectableImage delegatedImage =
                    _targetGraphic != null ? _targetGraphic.GetComponent<TalmeroSelectableImage>() : null;

                if (delegatedImage != null)
                {
                    // Image View가 이미지 상태 연출 담당
                    delegatedImage.SetSingleThemeData(theme, _themeGroup, _themeKey);

                    // Button은 Transition 안 함
                    _navigation.mode = TalmeroButtonTheme.BaseNavigation;

                    // On this path only navigation changes. Transition, colors and sprites keep
                    // their earlier values, and the delegated branch of SyncComponent turns the
                    // Button transition off anyway.
                    SyncComponent();
                    return;
                }

                TalmeroDebug.LogError("[TalmeroButton] TalmeroSelectableImageThemeData는 TargetGraphic에 TalmeroSelectableImage가 있어야 사용할 수 있습니다.", this);
                return;
            }

            TalmeroButtonThemeData data = themeData as TalmeroButtonThemeData;

            if (data != null)
            {
                // The theme's transition is converted to Unity's enum and replaces the one copied
                // from the Button.
                _transition = TalmeroButtonTheme.ToUnity(data.transition);

                _colorBlock = TalmeroButtonTheme.BuildColorBlock(theme, data.normal, data.highlighted, data.pressed,
                             data.disabled, data.colorMultiplier, data.fadeDuration);

                _spriteState = TalmeroButtonTheme.BuildSpriteState(theme, data.highlighted, data.pressed, data.disabled);

                // The group/key sprite is taken first, and the normal-state sprite below overrides
                // it when it resolves. When neither resolves, _sprite keeps its previous value.
                Sprite spriteDefault = TalmeroButtonTheme.ResolveSprite(theme, data.spriteGroup, data.spriteKey);
                if (spriteDefault != null) _sprite = spriteDefault;

                Sprite spriteNormal = TalmeroButtonTheme.ResolveNormalSprite(theme, data.normal);
                if (spriteNormal != null) _sprite = spriteNormal;

                // Only the navigation mode is forced on each theme; the other Navigation fields
                // stay as serialized.
                _navigation.mode = TalmeroButtonTheme.BaseNavigation;

                SyncComponent();
                return;
            }

            // An unknown data type is only logged; nothing is changed.
            TalmeroDebug.LogError($"[TalmeroButton] 지원하지 않는 ThemeData 타입: {themeData.GetType().Name}", this);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Notifications from other view models, such as a command VM, are ignored here.
            TalmeroButtonVM talmeroButtonVM = vm as TalmeroButtonVM;

            if (talmeroButtonVM == null)
                return;

            switch (name)
            {
                case "Interactable":
                    _interactable = talmeroButtonVM.Interactable;
                    _button.interactable = _interactable;
                    SetChilds();
                    break;

                case "Visible":
                    // This deactivates the Button's GameObject, which is this view's own when the
                    // Button was found with GetComponent. A hidden button therefore also gets no
                    // pointer events.
                    _button.gameObject.SetActive(talmeroButtonVM.Visible);
                    break;

                case "Enabled":
                    // Turning off only the Button component stops its clicks; _interactable, and
                    // so CurrentSelectionState, stay as they are.
                    _button.enabled = talmeroButtonVM.Enabled;
                    SetChilds();
                    break;
            }
        }

        protected override bool BindImplChild(IViewModel viewModel)
        {
            TalmeroButtonVM talmeroButtonVM = viewModel as TalmeroButtonVM;

            if (talmeroButtonVM == null)
                return false;

            // The newest TalmeroButtonVM replaces any earlier one without unbinding it.
            _vm = talmeroButtonVM;
            return true;
        }
        protected override void UnbindImplChild(IViewModel viewModel)
        {
            // Unbinding a different VM instance leaves the current one bound.
            if (viewModel == _vm)
                _vm = null;
        }
        protected override void InitializeViewImpl()
        {
            // Initial values come from the VM when one is found; without a VM the serialized state
            // is drawn as is.
            TalmeroButtonVM talmeroButtonVM = this.GetViewModel<TalmeroButtonVM>();

            if (talmeroButtonVM != null)
            {
                _interactable = talmeroButtonVM.Interactable;
                _button.interactable = _interactable;
                _button.gameObject.SetActive(talmeroButtonVM.Visible);
                _button.enabled = talmeroButtonVM.Enabled;
            }

            SetChilds();
        }
    }
}
