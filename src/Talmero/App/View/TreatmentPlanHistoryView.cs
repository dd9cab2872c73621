/*
 * Mirrors a TreatmentPlanListViewModel's plan collection as clones of one template item view and
 * shows the action buttons that fit its ActiveButton mode. BindImpl stores the model, subscribes
 * to PlansChanged and binds the child controls. InitializeViewImpl then builds the items and sets
 * the buttons from that stored model, so binding must come first. Collection events either append
 * clones one by one or rebuild the whole list from Plans. Each clone is bound both to its own item
 * model and to the shared list model.
 */
using System.Collections.Generic;
using Talmero.App.Logic;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Lists treatment plans as cloned item views and switches the action buttons by the view
    /// model's ActiveButton.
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

        /// <summary>
        /// Holds the clones created by AddItem, in creation order. ClearItems empties it after
        /// destroying them.
        /// </summary>
        private List<TreatmentPlanItemView> _itemViews = new ();
        /// <summary>
        /// The bound list model, or null when unbound. UpdateItems, AddItem and UnbindImpl all read
        /// it.
        /// </summary>
        private TreatmentPlanListViewModel _viewModel;

        protected override void InitializeComponentImpl()
        {
            // The template stays inactive so only its clones show. AddItem copies it and activates
            // each copy.
            _treatmentPlanItem.gameObject.SetActive(false);
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanListViewModel vm)
            {
                _viewModel = vm;
                // Removing the handler before adding it keeps a second bind of the same model from
                // subscribing twice and rebuilding the items twice per event.
                _viewModel.PlansChanged -= Plans_CollectionChanged;
                _viewModel.PlansChanged += Plans_CollectionChanged;

                _comparePlansToggle.Bind(_viewModel.InteractableToggle);
                _labEditBtn.Bind(_viewModel.NewPlanButton);
                _labEditBtnText.Bind(_viewModel.TitleText);
                _clinicEditBtn.Bind(_viewModel.DeletePlanButton);
                _clinicEditBtnText.Bind(_viewModel.SubtitleText);
                _confirmEndBtn.Bind(_viewModel.EditPlanButton);
                _confirmEndBtnText.Bind(_viewModel.FooterText);
                _exitCompareBtn.Bind(_viewModel.CloseButton);
                _editCancelBtn.Bind(_viewModel.PrintPlanButton);
                _editEndBtn.Bind(_viewModel.SharePlanButton);
                // The simulation group gets the whole list model rather than one of its parts.
                _simulationGroupView.Bind(_viewModel);
                _patientId.Bind(_viewModel.PatientSerialText);
                _patientName.Bind(_viewModel.PatientNameText);

                return true;
            }

            return false;
        }

        protected override void InitializeViewImpl()
        {
            UpdateItems();
            // Reads _viewModel directly, so this assumes a TreatmentPlanListViewModel was bound
            // first.
            UpdateButton(_viewModel.ActiveButton);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm is not TreatmentPlanListViewModel viewModel)
            {
                return;
            }

            // Only the notification whose name equals this table string refreshes the buttons;
            // other property names are ignored.
            if (name == StringTables.StringTable.GetString537())
            {
                UpdateButton(viewModel.ActiveButton);
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Reference check: unbinding any model other than the one stored in BindImpl does
            // nothing. The field is cleared only after every child has been released.
            if (viewModel == _viewModel)
            {
                _viewModel.PlansChanged -= Plans_CollectionChanged;

                _comparePlansToggle.Unbind(_viewModel.InteractableToggle);
                _labEditBtn.Unbind(_viewModel.NewPlanButton);
                _labEditBtnText.Unbind(_viewModel.TitleText);
                _clinicEditBtn.Unbind(_viewModel.DeletePlanButton);
                _clinicEditBtnText.Unbind(_viewModel.SubtitleText);
                _confirmEndBtn.Unbind(_viewModel.EditPlanButton);
                _confirmEndBtnText.Unbind(_viewModel.FooterText);
                _editCancelBtn.Unbind(_viewModel.PrintPlanButton);
                _exitCompareBtn.Unbind(_viewModel.CloseButton);
                _editEndBtn.Unbind(_viewModel.SharePlanButton);
                _simulationGroupView.Unbind(_viewModel);
                _patientId.Unbind(_viewModel.PatientSerialText);
                _patientName.Unbind(_viewModel.PatientNameText);

                _viewModel = null;
            }
        }

        private void UpdateButton(ButtonType buttonType)
        {
            // Select and SelectWithApprove differ only in the confirm button: Select shows it only
            // when FeatureSettings.IsConfirmComplete() is true, while SelectWithApprove always
            // shows it. In both modes the lab button depends on IsLabAppeared().
            if (buttonType == ButtonType.Select)
            {
                _labEditBtn.gameObject.SetActive(FeatureSettings.IsLabAppeared());
                _clinicEditBtn.gameObject.SetActive(true);
                _confirmEndBtn.gameObject.SetActive(FeatureSettings.IsConfirmComplete());
                _exitCompareBtn.gameObject.SetActive(false);
                _editBtnGroup.SetActive(false);
            }
            else if (buttonType == ButtonType.SelectWithApprove)
            {
                _labEditBtn.gameObject.SetActive(FeatureSettings.IsLabAppeared());
                _clinicEditBtn.gameObject.SetActive(true);
                _confirmEndBtn.gameObject.SetActive(true);
                _exitCompareBtn.gameObject.SetActive(false);
                _editBtnGroup.SetActive(false);
            }
            else if (buttonType == ButtonType.Edit)
            {
                // In Edit mode only the edit group shows; in Compare mode only the exit-compare
                // button does. A value matching none of the four branches changes nothing.
                _labEditBtn.gameObject.SetActive(false);
                _clinicEditBtn.gameObject.SetActive(false);
                _confirmEndBtn.gameObject.SetActive(false);
                _exitCompareBtn.gameObject.SetActive(false);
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

        private void Plans_CollectionChanged(object sender, Talmero.Core.CollectionChangedEventArgs<TreatmentPlanItemViewModel> e)
        {
            switch (e.Action)
            {
                case Talmero.Core.CollectionChangeType.Add:
                    // Only Add is incremental: each new item model gets its own clone, appended to
                    // _itemViews.
                    AddItems(e.NewItems);
                    break;
                case Talmero.Core.CollectionChangeType.Remove:
                    // Remove and Reset rebuild everything from _viewModel.Plans. For example,
                    // removing one of three plans destroys all three clones and creates two new
                    // ones. Other action values are ignored.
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
            // Instantiate copies the inactive template under the same parent, so the clone must be
            // activated before use.
            var itemView = Instantiate(_treatmentPlanItem, _treatmentPlanItem.transform.parent);
            itemView.gameObject.SetActive(true);
            // The clone is bound twice: to its item model for its own texts and toggle, and to the
            // list model for the compare and button-mode state that decides its delete button.
            itemView.Bind(viewModel);
            itemView.Bind(_viewModel);
            _itemViews.Add(itemView);
        }

        private void ClearItems()
        {
            foreach (var itemView in _itemViews)
            {
                // Each clone is unbound before its GameObject is destroyed, so it no longer reacts
                // to the shared list model. Unity's Destroy takes effect later in the frame.
                itemView.UnbindAll();
                Destroy(itemView.gameObject);
            }

            _itemViews.Clear();
        }

        private void UpdateItems()
        {
            // Clearing first means an empty Plans collection leaves no items. This step requires a
            // bound _viewModel.
            ClearItems();
            AddItems(_viewModel.Plans);
        }
    }
}
