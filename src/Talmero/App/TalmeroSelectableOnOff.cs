/*
 * Shows or hides its own GameObject according to the interaction state, using one serialized flag
 * per state. True keeps the object active in that state and false deactivates it. It accepts no
 * view model, so BindImpl returns false and UnbindImpl does nothing.
 */
using UnityEngine;

namespace Talmero.App
{
    public class TalmeroSelectableOnOff : TalmeroSelectableChildView
    {
        [SerializeField] private bool _normalState;
        [SerializeField] private bool _highlightedState;
        [SerializeField] private bool _pressedState;
        [SerializeField] private bool _disabledState;
        
        protected override bool BindImpl(IViewModel viewModel)
        {
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel) { }

        protected override void SetStateNormal()
        {
            gameObject.SetActive(_normalState);
        }

        protected override void SetStateHighlighted()
        {
            gameObject.SetActive(_highlightedState);
        }

        protected override void SetStatePressed()
        {
            gameObject.SetActive(_pressedState);
        }

        protected override void SetStateDisabled()
        {
            gameObject.SetActive(_disabledState);
        }
    }
}
