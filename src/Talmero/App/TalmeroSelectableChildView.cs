/*
 * Base for parts that draw one of four selection states pushed from a TalmeroSelectableView.
 * SetStatus stores the state before dispatching to the matching abstract setter, so subclasses can
 * read CurrentState there. ApplyState can be called again to redraw the stored state.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Talmero.App
{
    public abstract class TalmeroSelectableChildView : TalmeroView
    {
        [SerializeField] private SelectionState _state;
        protected SelectionState CurrentState => _state;

        public void SetStatus(SelectionState state)
        {
            _state = state;
            ApplyState();
        }

        protected void ApplyState()
        {
            // A state outside these four cases calls no setter.
            switch (CurrentState)
            {
                case SelectionState.Normal:
                    SetStateNormal();
                    break;

                case SelectionState.Highlighted:
                    SetStateHighlighted();
                    break;

                case SelectionState.Pressed:
                    SetStatePressed();
                    break;

                case SelectionState.Disabled:
                    SetStateDisabled();
                    break;
            }
        }

        protected abstract void SetStateNormal();
        protected abstract void SetStateHighlighted();
        protected abstract void SetStatePressed();
        protected abstract void SetStateDisabled();
    }
}
