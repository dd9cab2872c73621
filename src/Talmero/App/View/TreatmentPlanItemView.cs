/*
 * Shows one treatment plan row and decides whether its delete button appears. The row is bound to
 * two models: its TreatmentPlanItemViewModel supplies the toggle, texts and delete action, and the
 * shared TreatmentPlanListViewModel supplies compare state and button mode. The delete button's
 * visibility is recomputed at initialization, whenever the compare toggle's IsOn changes, and when
 * the list model reports the matching property change.
 */
using Talmero.App.Logic;
using UnityEngine;

namespace Talmero.App.View
{
    public class TreatmentPlanItemView : TalmeroView
    {
        [SerializeField] private TalmeroToggleButton _itemToggle;
        [SerializeField] private TalmeroToggleText _treatmentPlanText;
        [SerializeField] private TalmeroToggleText _treatmentDateTimeText;
        [SerializeField] private TalmeroToggleUI _toggleUI;
        [SerializeField] private TalmeroButton _deleteBtn;

        /// <summary>
        /// Set by the item bind; null until then and after the item unbind.
        /// </summary>
        private TreatmentPlanItemViewModel _viewModel;
        /// <summary>
        /// Set by the list bind. The history view binds the same list model to every row.
        /// </summary>
        private TreatmentPlanListViewModel _parentViewModel;

        private void UpdateDeleteButton()
        {
            // Until both models are bound the button stays hidden, so the order of the two binds
            // does not matter.
            if (_parentViewModel == null || _viewModel == null)
            {
                _deleteBtn.gameObject.SetActive(false);
                return;
            }

            var isSim = _viewModel.HasParent;
            // Delete shows only for a simulation plan, outside compare mode, and while ActiveButton
            // is Select or SelectWithApprove.
            isSim = isSim && !_parentViewModel.InteractableToggle.IsOn;
            // Example: a simulation plan (HasParent true) with compare off but ActiveButton set to
            // Edit gives false here, so the button hides.
            var isButtonTypeValid = _parentViewModel.ActiveButton == ButtonType.Select ||
                                    _parentViewModel.ActiveButton == ButtonType.SelectWithApprove;
            isSim &= isButtonTypeValid;
            _deleteBtn.gameObject.SetActive(isSim);
        }

        /// <summary>
        /// Handles notifications from the compare toggle view model and reacts to its IsOn, which
        /// the delete button depends on.
        /// </summary>
        private void CompareToggle_PropertyChanged(object sender, string e)
        {
            if (e == nameof(TalmeroToggleVM.IsOn))
            {
                UpdateDeleteButton();
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanItemViewModel itemViewModel)
            {
                _itemToggle.Bind(itemViewModel.PlanHeader.AutoPlayToggle);
                _treatmentPlanText.Bind(itemViewModel.PlanNameText);
                _treatmentDateTimeText.Bind(itemViewModel.PlanDateText);
                _deleteBtn.Bind(itemViewModel.PlanActionButton);
                _viewModel = itemViewModel;
                return true;
            }

            if (viewModel is TreatmentPlanListViewModel parentViewModel)
            {
                _toggleUI.Bind(parentViewModel.InteractableToggle);
                // The handler is removed before being added, so rebinding the same list does not
                // register it twice.
                parentViewModel.InteractableToggle.PropertyChanged -= CompareToggle_PropertyChanged;
                parentViewModel.InteractableToggle.PropertyChanged += CompareToggle_PropertyChanged;
                _parentViewModel = parentViewModel;
                return true;
            }
            
            // Any other model type is rejected, and no field changes.
            return false;
        }

        protected override void InitializeViewImpl()
        {
            UpdateDeleteButton();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // ActiveButton changes on the parent also refresh the delete button through the base
            // notification path.
            if (vm == _parentViewModel && name == StringTables.StringTable.GetString537())
            {
                UpdateDeleteButton();
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // These are two separate checks rather than else-if. A given model matches at most one
            // of them, and only that side's bindings, fields and subscription are released.
            if (viewModel is TreatmentPlanItemViewModel itemViewModel)
            {
                _itemToggle.Unbind(itemViewModel.PlanHeader.AutoPlayToggle);
                _treatmentPlanText.Unbind(itemViewModel.PlanNameText);
                _treatmentDateTimeText.Unbind(itemViewModel.PlanDateText);
                _deleteBtn.Unbind(itemViewModel.PlanActionButton);
                _viewModel = null;
            }

            if (viewModel is TreatmentPlanListViewModel parentViewModel)
            {
                _toggleUI.Unbind(parentViewModel.InteractableToggle);
                // Detaching the handler stops a destroyed row from reacting to later compare
                // toggle changes.
                parentViewModel.InteractableToggle.PropertyChanged -= CompareToggle_PropertyChanged;
                _parentViewModel = null;
            }
        }
    }
}
