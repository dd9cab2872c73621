/*
 * Shows one treatment plan entry. Its toggle is bound to the plan's PlanToggleButton, and its
 * label is filled once from a string table format with the plan number.
 */
using Talmero.App.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Talmero.Core.StringTable;

namespace Talmero.App.View
{
    public class SetupItemView : TalmeroView
    {
        [SerializeField]
        private TalmeroToggleButton _toggleButton;

        [SerializeField]
        private TalmeroToggleText _setupNameText;

        private void InitializeSetupItemView(TreatmentPlanItemViewModel itemVM)
        {
            // Index is zero-based, so Index 0 is shown as 1. The text is set only at bind time and
            // is not refreshed if PlanInfo changes later.
            _setupNameText.UnityText.text = string.Format(GetString(StringCode.Patient_Detail_Param_Info3), itemVM.PlanInfo.Index + 1);
        }
        
        
        #region Overrides of TalmeroView

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanItemViewModel itemVm)
            {
                _toggleButton.Bind(itemVm.PlanToggleButton);
                InitializeSetupItemView(itemVm);

                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanItemViewModel itemVm)
            {
                _toggleButton.Unbind(itemVm.PlanToggleButton);
            }
        }

        #endregion
    }
}
