/*
 * Shows the treatment function panel: three toggle buttons and two settings views are bound to
 * parts of one ViewOptionsViewModel. The whole GameObject's active state follows the model's
 * Visible flag, which is set once at initialization and again on each Visible change notification.
 */
using UnityEngine;

namespace Talmero.App.View
{
    public class TreatmentFuncView : TalmeroView
    {
        [SerializeField] private TalmeroToggleButton _teethMovementBtn;
        [SerializeField] private TalmeroToggleButton _attachmentBtn;
        [SerializeField] private TalmeroToggleButton _iprBtn;
        [SerializeField] private TeethEditView _teethMovementView;
        [SerializeField] private AttachmentView _attachmentView;

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is ViewOptionsViewModel vm)
            {
                _teethMovementBtn.Bind(vm.FirstViewToggle);
                _attachmentBtn.Bind(vm.SecondViewToggle);
                // The IPR toggle is optional in the scene. When it is left unassigned, the third
                // toggle model stays unbound both here and in UnbindImpl.
                if (_iprBtn != null)
                {
                    _iprBtn.Bind(vm.ThirdViewToggle);
                }

                _teethMovementView.Bind(vm.MovementSettings);
                _attachmentView.Bind(vm.AttachmentSettings);

                return true;
            }

            // Any other model type returns false, and no child is bound.
            return false;
        }

        protected override void InitializeViewImpl()
        {
            var vm = GetViewModel<ViewOptionsViewModel>();
            if (vm != null)
            {
                // If no ViewOptionsViewModel comes back, the active state is left unchanged.
                gameObject.SetActive(vm.Visible);
            }
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm is not ViewOptionsViewModel viewModel)
            {
                return;
            }

            if (name == nameof(viewModel.Visible))
            {
                gameObject.SetActive(viewModel.Visible);
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is ViewOptionsViewModel vm)
            {
                // Mirrors BindImpl child by child, including the null check on the IPR toggle, so
                // each Bind has a matching Unbind.
                _teethMovementBtn.Unbind(vm.FirstViewToggle);
                _attachmentBtn.Unbind(vm.SecondViewToggle);
                if (_iprBtn != null)
                {
                    _iprBtn.Unbind(vm.ThirdViewToggle);
                }

                _teethMovementView.Unbind(vm.MovementSettings);
                _attachmentView.Unbind(vm.AttachmentSettings);
            }
        }
    }
}
