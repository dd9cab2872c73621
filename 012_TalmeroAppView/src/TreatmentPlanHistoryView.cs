using System.Collections.Generic;
using Talmero.App.Logic;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Lists treatment plans as cloned item views and switches the action buttons by the view
    /// model's ButtonEnum.
    /// </summary>
    public class TreatmentPlanHistoryView : TalmeroView
    {
        [SerializeField] private TalmeroToggleButton _comparePlansToggle;
        [SerializeField] private TreatmentPlanItemView _treatmentPlanItem;
        [SerializeField] private SimulationGroupView _simulationGroupView;
        [SerializeField] private TalmeroButton _labEditBtn;
        [SerializeField] private TalmeroText _labEditBtnText;
        [SerializeField] private TalmeroButton _clinicEditBtn;
        [SerializeField] private TalmeroText _clinicEditBtnText;
        [SerializeField] private TalmeroButton _confirmEndBtn;
        [SerializeField] private TalmeroText _confirmEndBtnText;
        [SerializeField] private TalmeroButton _exitCompareBtn;
        [SerializeField] private GameObject _editBtnGroup;
        [SerializeField] private TalmeroButton _editCancelBtn;
        [SerializeField] private TalmeroButton _editEndBtn;
        [SerializeField] private TalmeroText _patientId;
        [SerializeField] private TalmeroText _patientName;

        private List<TreatmentPlanItemView> _itemViews = new ();
        private TreatmentPlanHistoryViewModel _viewModel;

        protected override void InitializeComponentImpl()
        {
            // The serialized item is only a template for cloning, so it stays hidden and never
            // shows up as a plan row.
            _treatmentPlanItem.gameObject.SetActive(false);
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanHistoryViewModel vm)
            {
                _viewModel = vm;
                // Removing before adding keeps a repeated bind of the same view model from
                // registering the handler twice.
                _viewModel.PlansChanged -= Plans_CollectionChanged;
                _viewModel.PlansChanged += Plans_CollectionChanged;

                _comparePlansToggle.Bind(_viewModel.ToggleCompareButtonViewModel);
                _labEditBtn.Bind(_viewModel.LabFormEditButtonViewModel);
                _labEditBtnText.Bind(_viewModel.LabFormEditTextViewModel);
                _clinicEditBtn.Bind(_viewModel.ClinicDataEditButtonViewModel);
                _clinicEditBtnText.Bind(_viewModel.ClinicDataEditTextViewModel);
                _confirmEndBtn.Bind(_viewModel.ConfirmEndButtonViewModel);
                _confirmEndBtnText.Bind(_viewModel.ConfirmEndTextViewModel);
                _exitCompareBtn.Bind(_viewModel.ExitCompareButtonViewModel);
                _editCancelBtn.Bind(_viewModel.EditCancelButtonViewModel);
                _editEndBtn.Bind(_viewModel.EditEndButtonViewModel);
                // The simulation group binds to the whole history view model rather than one child
                // view model.
                _simulationGroupView.Bind(_viewModel);
                _patientId.Bind(_viewModel.PatientIdVM);
                _patientName.Bind(_viewModel.PatientNameVM);

                return true;
            }

            return false;
        }

        protected override void InitializeViewImpl()
        {
            UpdateItems();
            // Reads _viewModel directly, so this assumes a TreatmentPlanHistoryViewModel was bound
            // first.
            UpdateButton(_viewModel.ButtonEnum);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm is not TreatmentPlanHistoryViewModel viewModel)
            {
                return;
            }

            if (name == nameof(viewModel.ButtonEnum))
            {
                UpdateButton(viewModel.ButtonEnum);
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Only the bound view model is unbound; any other argument leaves state untouched.
            if (viewModel == _viewModel)
            {
                _viewModel.PlansChanged -= Plans_CollectionChanged;

                _comparePlansToggle.Unbind(_viewModel.ToggleCompareButtonViewModel);
                _labEditBtn.Unbind(_viewModel.LabFormEditButtonViewModel);
                _labEditBtnText.Unbind(_viewModel.LabFormEditTextViewModel);
                _clinicEditBtn.Unbind(_viewModel.ClinicDataEditButtonViewModel);
                _clinicEditBtnText.Unbind(_viewModel.ClinicDataEditTextViewModel);
                _confirmEndBtn.Unbind(_viewModel.ConfirmEndButtonViewModel);
                _confirmEndBtnText.Unbind(_viewModel.ConfirmEndTextViewModel);
                _editCancelBtn.Unbind(_viewModel.EditCancelButtonViewModel);
                _exitCompareBtn.Unbind(_viewModel.ExitCompareButtonViewModel);
                _editEndBtn.Unbind(_viewModel.EditEndButtonViewModel);
                _simulationGroupView.Unbind(_viewModel);
                _patientId.Unbind(_viewModel.PatientIdVM);
                _patientName.Unbind(_viewModel.PatientNameVM);

                // Cleared last because every Unbind call above still reads its child view models
                // from it.
                _viewModel = null;
            }
        }

        /// <summary>
        /// Each branch sets all five controls so no visibility carries over from the previous mode;
        /// a value outside these four changes nothing.
        /// </summary>
        private void UpdateButton(ButtonType buttonType)
        {
            if (buttonType == ButtonType.Sim)
            {
                // In both Sim modes the lab edit button depends on FeatureSettings, while clinic
                // edit is always shown.
                _labEditBtn.gameObject.SetActive(FeatureSettings.IsLabAppeared());
                _clinicEditBtn.gameObject.SetActive(true);
                // Confirm end depends on a feature setting in Sim but is always shown once
                // SimConfirmed.
                _confirmEndBtn.gameObject.SetActive(FeatureSettings.IsConfirmComplete());
                _exitCompareBtn.gameObject.SetActive(false);
                _editBtnGroup.SetActive(false);
            }
            else if (buttonType == ButtonType.SimConfirmed)
            {
                _labEditBtn.gameObject.SetActive(FeatureSettings.IsLabAppeared());
                _clinicEditBtn.gameObject.SetActive(true);
                _confirmEndBtn.gameObject.SetActive(true);
                _exitCompareBtn.gameObject.SetActive(false);
                _editBtnGroup.SetActive(false);
            }
            else if (buttonType == ButtonType.SimLabEdit)
            {
                _labEditBtn.gameObject.SetActive(false);
                _clinicEditBtn.gameObject.SetActive(false);
                _confirmEndBtn.gameObject.SetActive(false);
                _exitCompareBtn.gameObject.SetActive(false);
                // Lab edit mode hides the normal actions and shows only the cancel/end edit group.
                _editBtnGroup.SetActive(true);
            }
            else if (buttonType == ButtonType.Compare)
            {
                _labEditBtn.gameObject.SetActive(false);
                _clinicEditBtn.gameObject.SetActive(false);
                _confirmEndBtn.gameObject.SetActive(false);
                _editBtnGroup.SetActive(false);
                _exitCompareBtn.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Add appends only the new items, while Remove and Reset rebuild the whole list from
        /// PlanViewModels, so removed rows need no index matching.
        /// </summary>
        private void Plans_CollectionChanged(object sender, Talmero.Core.CollectionChangedEventArgs<TreatmentPlanItemViewModel> e)
        {
            switch (e.Action)
            {
                case Talmero.Core.CollectionChangeType.Add:
                    AddItems(e.NewItems);
                    break;
                case Talmero.Core.CollectionChangeType.Remove:
                    UpdateItems();
                    break;
                case Talmero.Core.CollectionChangeType.Clear:
                    ClearItems();
                    break;
                case Talmero.Core.CollectionChangeType.Reset:
                    UpdateItems();
                    break;
            }
        }

        private void AddItems(IReadOnlyList<TreatmentPlanItemViewModel> items)
        {
            foreach (var viewModel in items)
            {
                AddItem(viewModel);
            }
        }

        private void AddItem(TreatmentPlanItemViewModel viewModel)
        {
            // The clone shares the template's parent, so rows appear in the same container.
            var itemView = Instantiate(_treatmentPlanItem, _treatmentPlanItem.transform.parent);
            // The template is inactive, so each clone must be activated explicitly.
            itemView.gameObject.SetActive(true);
            itemView.Bind(viewModel);
            // Binds the parent too, which the row needs to decide whether its delete button shows.
            itemView.Bind(_viewModel);
            _itemViews.Add(itemView);
        }

        private void ClearItems()
        {
            foreach (var itemView in _itemViews)
            {
                // Unbinding before Destroy detaches the row's handlers from the shared view models
                // so they do not call back into destroyed objects.
                itemView.UnbindAll();
                Destroy(itemView.gameObject);
            }

            _itemViews.Clear();
        }

        private void UpdateItems()
        {
            ClearItems();
            AddItems(_viewModel.PlanViewModels);
        }
    }
}
