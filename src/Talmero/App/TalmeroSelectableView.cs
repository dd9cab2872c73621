/*
 * Receives pointer enter, exit, down and up from Unity's EventSystem, records them in flags and
 * derives one SelectionState from those flags and _interactable. After each change, SetChilds
 * pushes that state to every registered child view. Subclasses extend SetChilds to draw tints or
 * sprites through ApplyColorTint and ApplySpriteSwap. Each handler then raises its C# event and,
 * when a TalmeroSelectableCommandVM is bound, starts the matching command without waiting for it.
 * Command view models are kept here, and any other view model goes to the subclass through
 * BindImplChild.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// Tracks pointer state, derives a SelectionState from it, pushes that state to the child views
    /// and fires the per-state commands from TalmeroSelectableCommandVM.
    /// </summary>
    public abstract class TalmeroSelectableView : TalmeroView, IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler
    {
        #region --- Field Declarations ---

        /// <summary>
        /// When false, CurrentSelectionState is Disabled and all four pointer handlers return
        /// early, leaving the flags as they were.
        /// </summary>
        [SerializeField] protected bool _interactable = true;
        /// <summary>
        /// Set by OnPointerEnter, cleared by OnPointerExit and on disable.
        /// </summary>
        [ReadOnly][SerializeField] protected bool _isPointerInside;

        [ReadOnly][SerializeField] protected bool _isPointerDown;

        /// <summary>
        /// 마우스를 뗐을 때 Highlighted 상태를 잠시 막기 위한 플래그
        /// 버튼처럼 Click 후 다시 Normal/Highlighted가 섞이는 문제 방지
        /// </summary>
        [SerializeField] [ReadOnly] protected bool _suppressHighlight;

        /// <summary>
        /// Children receive the state through SetChilds, which skips null entries; AddChild rejects
        /// duplicates.
        /// </summary>
        [SerializeField] protected List<TalmeroSelectableChildView> _childs = new List<TalmeroSelectableChildView>();

        /// <summary>
        /// The bound command VM; while it is null, the pointer handlers start no commands.
        /// </summary>
        private TalmeroSelectableCommandVM _selectableCommandVM = null;

        #endregion



        #region --- Events (Event) ---

        /// <summary>
        /// Pointer Enter 발생 시 호출되는 이벤트
        /// </summary>
        public event Action<TalmeroSelectableView> onPointerEnter;

        /// <summary>
        /// Pointer Exit 발생 시 호출되는 이벤트
        /// </summary>
        public event Action<TalmeroSelectableView> onPointerExit;

        /// <summary>
        /// Pointer Down 발생 시 호출되는 이벤트
        /// </summary>
        public event Action<TalmeroSelectableView> onPointerDown;

        /// <summary>
        /// Pointer Up 발생 시 호출되는 이벤트
        /// </summary>
        public event Action<TalmeroSelectableView> onPointerUp;

        public bool Interactable => _interactable;

        /// <summary>
        /// Priority is Disabled, then Pressed, then Highlighted, then Normal. Example: an
        /// interactable view with the pointer inside and held down gives Pressed. After release
        /// inside, _suppressHighlight is true, so the state is Normal until the pointer leaves.
        /// </summary>
        public SelectionState CurrentSelectionState
        {
            get
            {
                if (!Interactable)
                    return SelectionState.Disabled;

                if (_isPointerDown)
                    return SelectionState.Pressed;

                if (_isPointerInside && !_suppressHighlight)
                    return SelectionState.Highlighted;

                return SelectionState.Normal;
            }
        }

        #endregion

        /// <summary>
        /// Picks the ColorBlock color for the current state, with Normal and any other value
        /// falling back to normalColor. The color is scaled by colorMultiplier and cross-faded,
        /// alpha included, over fadeDuration without regard to time scale.
        /// </summary>
        protected void ApplyColorTint(Graphic graphic, ColorBlock colors)
        {
            if (graphic == null)
                return;

            SelectionState state = CurrentSelectionState;

            Color targetColor;

            switch (state)
            {
                case SelectionState.Disabled:
                    targetColor = colors.disabledColor;
                    break;

                case SelectionState.Pressed:
                    targetColor = colors.pressedColor;
                    break;

                case SelectionState.Highlighted:
                    targetColor = colors.highlightedColor;
                    break;

                case SelectionState.Normal:
                default:
                    targetColor = colors.normalColor;
                    break;
            }

            graphic.CrossFadeColor(targetColor * colors.colorMultiplier, colors.fadeDuration, true, true);
        }

        /// <summary>
        /// Normal, and any null sprite in the SpriteState, leaves overrideSprite null, so the Image
        /// falls back to its own sprite.
        /// </summary>
        protected void ApplySpriteSwap(Image image, SpriteState sprites)
        {
            if (image == null)
                return;

            SelectionState state = CurrentSelectionState;

            Sprite targetSprite;

            switch (state)
            {
                case SelectionState.Disabled:
                    targetSprite = sprites.disabledSprite;
                    break;

                case SelectionState.Pressed:
                    targetSprite = sprites.pressedSprite;
                    break;

                case SelectionState.Highlighted:
                    targetSprite = sprites.highlightedSprite;
                    break;

                case SelectionState.Normal:
                default:
                    targetSprite = null;
                    break;
            }

            image.overrideSprite = targetSprite;
        }

        /// <summary>
        /// Returns false for null or duplicate children. A successful add immediately pushes the
        /// current state to all children, including the new one.
        /// </summary>
        public bool AddChild(TalmeroSelectableChildView child)
        {
            if (child == null)
                return false;

            if (_childs.Contains(child))
                return false;

            _childs.Add(child);
            SetChilds();
            return true;
        }

        /// <summary>
        /// The removed child gets no further state and keeps whatever it last received.
        /// </summary>
        public bool RemoveChild(TalmeroSelectableChildView child)
        {
            if (child == null)
                return false;

            if (!_childs.Contains(child))
                return false;

            _childs.Remove(child);
            return true;
        }

        /// <summary>
        /// Runs on disable, so a re-enabled view starts from Normal instead of keeping an earlier
        /// hover or press.
        /// </summary>
        private void ClearInstantState()
        {
            _isPointerInside = false;
            _isPointerDown = false;
            _suppressHighlight = false;
        }

        protected override void OnEnableImpl()
        {
            SetChilds();
        }

        protected override void OnDisableImpl()
        {
            ClearInstantState();
            SetChilds();
        }

        /// <summary>
        /// A command VM is kept here and never reaches BindImplChild; binding a newer one replaces
        /// the old one.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            TalmeroSelectableCommandVM commandVM = viewModel as TalmeroSelectableCommandVM;

            if (commandVM != null)
            {
                _selectableCommandVM = commandVM;
                return true;
            }

            return BindImplChild(viewModel);
        }

        /// <summary>
        /// Any TalmeroSelectableCommandVM instance clears the stored command VM, whether or not it
        /// is the one bound.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroSelectableCommandVM)
            {
                _selectableCommandVM = null;
                return;
            }

            UnbindImplChild(viewModel);
        }

        /// <summary>
        /// By default no other view model is accepted.
        /// </summary>
        protected virtual bool BindImplChild(IViewModel viewModle)
        {
            return false;
        }

        protected virtual void UnbindImplChild(IViewModel viewModel)
        {
        }

        #region --- Visual Hook (View) ---

        protected virtual void SetChilds()
        {
            foreach (var child in _childs)
            {
                if (child == null)
                    continue;

                child.SetStatus(CurrentSelectionState);
            }
        }

        #endregion

        #region --- Event Handling (Event) ---

        /// <summary>
        /// 포인터가 UI 요소에 진입했을 때 호출되는 이벤트 핸들러
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Events that arrive while the view is inactive or not interactable change no flags
            // and fire nothing.
            if (!IsActivate || !Interactable)
                return;

            _isPointerInside = true;

            SetChilds();
            onPointerEnter?.Invoke(this);

            ICommand command =
         _selectableCommandVM?.GetCommand(TalmeroSelectableCommandVM.SelectionState.Enter);

            // The command is started fire-and-forget, after the children and the C# event have
            // already seen the new state.
            if (command != null)
                CommandInvoker.InvokeCommand(command).Forget();
        }

        /// <summary>
        /// 포인터가 UI 요소에서 벗어났을 때 호출되는 이벤트 핸들러
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!IsActivate || !Interactable)
                return;

            _isPointerInside = false;

            // 마우스가 나간 상태에서는 Highlight 억제 플래그 해제
            _suppressHighlight = false;

            SetChilds();
            onPointerExit?.Invoke(this);

            ICommand command =
             _selectableCommandVM?.GetCommand(TalmeroSelectableCommandVM.SelectionState.Exit);

            if (command != null)
                CommandInvoker.InvokeCommand(command).Forget();
        }

        /// <summary>
        /// 포인터 버튼이 눌렸을 때 호출되는 이벤트 핸들러
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActivate || !Interactable)
                return;

            // Pressed outranks Highlighted, so the pointer-inside flag does not need to change
            // here.
            _isPointerDown = true;

            SetChilds();
            onPointerDown?.Invoke(this);

            ICommand command =
                _selectableCommandVM?.GetCommand(TalmeroSelectableCommandVM.SelectionState.Down);

            if (command != null)
                CommandInvoker.InvokeCommand(command).Forget();
        }

        /// <summary>
        /// 포인터 버튼이 해제되었을 때 호출되는 이벤트 핸들러
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsActivate || !Interactable)
                return;

            _isPointerDown = false;

            // Releasing inside sets suppression, so the state becomes Normal instead of
            // Highlighted until the pointer exits. Releasing outside leaves it unset.
            if (_isPointerInside)
                _suppressHighlight = true;

            SetChilds();
            onPointerUp?.Invoke(this);

            ICommand command =
             _selectableCommandVM?.GetCommand(TalmeroSelectableCommandVM.SelectionState.Up);

            if (command != null)
                CommandInvoker.InvokeCommand(command).Forget();
        }

        #endregion
    }
}
