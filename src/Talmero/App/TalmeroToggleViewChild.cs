/*
 * Toggle-aware base for child views: it keeps the serialized on/off flag and re-applies the
 * current visual state whenever the flag, validation or initialization changes it.
 */
using UnityEngine;

namespace Talmero.App
{
    [DisallowMultipleComponent]
    public abstract class TalmeroToggleViewChild : TalmeroSelectableChildView
    {
        [SerializeField, ReadOnly]
        protected bool _isOn;

        protected override void OnValidate()
        {
            base.OnValidate();

            ApplyState();
        }

        public void Set(bool @set)
        {
            _isOn = @set;
            ApplyState();
        }

        /// <summary>
        /// Sets the flag and switches the state together, leaving SetStatus to apply the new
        /// visuals.
        /// </summary>
        public void Set(bool isOn, SelectionState state)
        {
            _isOn = isOn;
            SetStatus(state);
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            return false;
        }

        protected override void InitializeComponentImpl()
        {
            ApplyState();
        }

        protected override void InitializeViewImpl()
        {
            ApplyState();
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
        }
    }
}
