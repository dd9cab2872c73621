/*
 * Carries a viewer edit phase together with the treatment plan it applies to.
 */
using Talmero.App;
using Talmero.App.Logic;

public class PlanEditCommand : ViewCommandBase
{
    public ViewerEditType EditType { get; private set; }

    public TreatmentPlanItemViewModel Plan { get; private set; }

    /// <summary>
    /// Both values are fixed at construction, because their setters are private.
    /// </summary>
    public PlanEditCommand(ViewerEditType editType, TreatmentPlanItemViewModel plan)
    {
        EditType = editType;
        Plan = plan;
    }

    /// <summary>
    /// Each factory reads the active plan from TreatmentPlanListViewModel when it is called. The
    /// command therefore holds the plan that was active when it was created, even if the active
    /// plan changes before the command is handled.
    /// </summary>
    public static PlanEditCommand CreateEditStart()
    {
        var plan = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActivePlan();
        return new PlanEditCommand(ViewerEditType.EditStart, plan);
    }

    public static PlanEditCommand CreateChangeMovements()
    {
        var plan = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActivePlan();
        return new PlanEditCommand(ViewerEditType.EditChangeMovements, plan);
    }

    public static PlanEditCommand CreateChangeAttachments()
    {
        var plan = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActivePlan();
        return new PlanEditCommand(ViewerEditType.EditChangeAttachments, plan);
    }

    public static PlanEditCommand CreateEditAccept()
    {
        var plan = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActivePlan();
        return new PlanEditCommand(ViewerEditType.EditAccept, plan);
    }

    public static PlanEditCommand CreateEditCancel()
    {
        var plan = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActivePlan();
        return new PlanEditCommand(ViewerEditType.EditCancel, plan);
    }
}
