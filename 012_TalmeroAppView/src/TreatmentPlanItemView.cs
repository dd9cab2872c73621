using Talmero.App.Logic;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// One plan row; it binds to both its own item view model and the parent history view model.
    /// </summary>
    public class TreatmentPlanItemView : TalmeroView
    {
        [SerializeField] private TalmeroToggleButton _itemToggle;
        [SerializeField] private TalmeroToggleText _treatmentPlanText;
        [SerializeField] private TalmeroToggleText _treatmentDateTimeText;
        [SerializeField] private TalmeroToggleUI _toggleUI;
        [SerializeField] private TalmeroButton _deleteBtn;

        private TreatmentPlanItemViewModel _viewModel;
        private TreatmentPlanHistoryViewModel _parentViewModel;

        private void UpdateDeleteButton()
        {
            // Until both view models are bound the delete button stays hidden.
            if (_parentViewModel == null || _viewModel == null)
            {
                _deleteBtn.gameObject.SetActive(false);
                return;
            }

            var isSim = _viewModel.IsSimulation();
            // Delete shows only for a simulation plan, outside compare mode, and while ButtonEnum
            // is Sim or SimConfirmed.
            isSim = isSim && !_parentViewModel.ToggleCompareButtonViewModel.IsOn;
            var isButtonTypeValid = _parentViewModel.ButtonEnum == ButtonType.Sim ||
                                    _parentViewModel.ButtonEnum == ButtonType.SimConfirmed;
            isSim &= isButtonTypeValid;
            _deleteBtn.gameObject.SetActive(isSim);
        }

        /// <summary>
        /// Handles notifications from the compare toggle view model, but reacts only to a
        /// ButtonEnum name.
        /// </summary>
        private void CompareToggle_PropertyChanged(object sender, string e)
        {
            if (e == nameof(TreatmentPlanHistoryViewModel.ButtonEnum))
            {
                UpdateDeleteButton();
            }
        }

        /// <summary>
        /// Returns after the first match, so each view model type is bound in its own call.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanItemViewModel itemViewModel)
            {
                _itemToggle.Bind(itemViewModel.ToggleUIViewModel.ToggleButtonViewModel);
                _treatmentPlanText.Bind(itemViewModel.TreatmentPlanText);
                _treatmentDateTimeText.Bind(itemViewModel.TreatmentDateTime);
                _deleteBtn.Bind(itemViewModel.DeleteButtonVM);
                _viewModel = itemViewModel;
                return true;
            }

            if (viewModel is TreatmentPlanHistoryViewModel parentViewModel)
            {
                _toggleUI.Bind(parentViewModel.ToggleCompareButtonViewModel);
                // Unsubscribe first so binding the same parent twice leaves a single handler.
                parentViewModel.ToggleCompareButtonViewModel.PropertyChanged -= CompareToggle_PropertyChanged;
                parentViewModel.ToggleCompareButtonViewModel.PropertyChanged += CompareToggle_PropertyChanged;
                _parentViewModel = parentViewModel;
                return true;
            }
            
            return false;
        }

        protected override void InitializeViewImpl()
        {
            UpdateDeleteButton();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // ButtonEnum changes on the parent also refresh the delete button through the base
            // notification path.
            if (vm == _parentViewModel && name == nameof(TreatmentPlanHistoryViewModel.ButtonEnum))
            {
                UpdateDeleteButton();
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Two independent checks, because either bound view model may be passed in separately.
            if (viewModel is TreatmentPlanItemViewModel itemViewModel)
            {
                _itemToggle.Unbind(itemViewModel.ToggleUIViewModel.ToggleButtonViewModel);
                _treatmentPlanText.Unbind(itemViewModel.TreatmentPlanText);
                _treatmentDateTimeText.Unbind(itemViewModel.TreatmentDateTime);
                _deleteBtn.Unbind(itemViewModel.DeleteButtonVM);
                _viewModel = null;
            }

            if (viewModel is TreatmentPlanHistoryViewModel parentViewModel)
            {
                _toggleUI.Unbind(parentViewModel.ToggleCompareButtonViewModel);
                parentViewModel.ToggleCompareButtonViewModel.PropertyChanged -= CompareToggle_PropertyChanged;
                _parentViewModel = null;
            }
        }
    }
}
