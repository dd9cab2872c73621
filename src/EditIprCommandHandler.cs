/*
 * Shows, refreshes or clears interproximal gap labels. Toggle takes visibility from the third-view
 * toggle and rebuilds the labels when they become shown. Refresh rebuilds only while the labels
 * are visible. Clear drops the calculator caches and the labels, then hides them. Rebuilding
 * computes gaps for the active step and passes them, with the selected step index, to the view
 * model.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

public class EditIprCommandHandler : ICommandHandler<EditIprCommand>
{
    private void RefreshIpr(EditIprCommand command, InterproximalGapViewModel gapViewModel)
    {
        var planList = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>();
        var activePlan = planList?.GetActivePlan();
        var activeStep = planList?.GetActiveRow();

        // Without an active plan and step, the existing labels are left as they are.
        if (activePlan == null || activeStep == null) return;

        // With no presenter context, the model kind keeps its previous value.
        if (command.Presenter?.Context != null)
        {
            gapViewModel.ActiveModelKind = command.Presenter.Context.CurrentModelType;
        }

        List<InterproximalGapInfo> result = m_gapCalculator.GetInterproximalGaps(activeStep.StepInfo);
        gapViewModel.BuildGapLabels(activePlan.PlanHeader.SelectedStepIndex, activeStep.StepInfo, result);
    }

    public UniTask Handle(EditIprCommand command)
    {
        var viewOptions = ViewModelManager.Instance.GetViewModel<ViewOptionsViewModel>();
        var gapViewModel = ViewModelManager.Instance.GetViewModel<InterproximalGapViewModel>();
        // If either view model is missing, the command does nothing.
        if (viewOptions == null || gapViewModel == null) return UniTask.CompletedTask;

        switch (command.ActionType)
        {
            case EditIPRActionType.Toggle:
                gapViewModel.Visible = viewOptions.ThirdViewToggle.IsOn;
                if (gapViewModel.Visible)
                {
                    RefreshIpr(command, gapViewModel);
                }

                break;
            case EditIPRActionType.Refresh:
                if (gapViewModel.Visible)
                {
                    RefreshIpr(command, gapViewModel);
                }

                break;
            case EditIPRActionType.Clear:
                m_gapCalculator.ClearCaches();
                gapViewModel.ClearLabels();
                gapViewModel.Visible = false;
                break;
        }

        return UniTask.CompletedTask;
    }

    /// <summary>
    /// Each handler instance owns its calculator, so the caches persist across commands until a
    /// Clear action.
    /// </summary>
    private readonly InterproximalGapCalculator m_gapCalculator = new InterproximalGapCalculator();
}
