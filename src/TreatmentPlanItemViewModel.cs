/*
 * Wraps one treatment plan for the plan list: its info, a SimulationViewModel header loaded from
 * that info, and toggle and button view models whose clicks build commands. Clicking
 * PlanToggleButton leads to TreatmentPlanHelper.ApplyItemSelection. The header's auto-play toggle
 * and the factory-based Create…Command methods all ask the externally set CommandFactory and
 * return null when it is unset. A plan counts as selected when the header's auto-play toggle is
 * on. Its selected row is the first step whose enable toggle is on.
 */
using System;
using Talmero.App;
using Talmero.App.Logic;
using StringTables;


/// <summary>
/// 制作表中每一条治疗方案的vm
/// </summary>
public class TreatmentPlanItemViewModel : TalmeroViewModel
{

    public readonly TalmeroToggleVM PlanToggleButton = new TalmeroToggleVM();

    public readonly TalmeroTextVM PlanNameText = new TalmeroTextVM();

    public readonly TalmeroTextVM PlanDateText = new TalmeroTextVM();

    public readonly TalmeroButtonVM PlanActionButton = new TalmeroButtonVM();

    public readonly SimulationViewModel PlanHeader = new SimulationViewModel();

    public readonly TreatmentPlanInfo PlanInfo;

    /// <summary>
    /// The owning list sets this factory. It is cleared on dispose or detach, after which every
    /// factory-based command method returns null.
    /// </summary>
    public Func<TreatmentPlanItemViewModel, ICommand> CommandFactory;

    public ICommand CreateFactoryCommand()
    {
        return CommandFactory?.Invoke(this);
    }

    bool hasParent;

    TreatmentPlanItemViewModel parentPlan;

    public TreatmentPlanItemViewModel(TreatmentPlanInfo info, TreatmentPlanItemViewModel parent)
    {
        // The parent is checked before the info, so when both are null the exception uses the
        // parent's message.
        if (parent == null)
        {
            throw new ArgumentNullException(StringTable.GetString519());
        }

        if (info == null)
        {
            throw new ArgumentNullException(StringTable.GetString520());
        }

        PlanInfo = info;

        PlanHeader.PlanNameText.Text = info.name;

        PlanHeader.LoadTreatmentPlan(info);

        PlanHeader.AutoPlayToggle.clickCommandFunc = CreateActionCommand;

        // Only this constructor sets hasParent and wires PlanActionButton to a delete command; the
        // parentless constructor leaves both unset.
        hasParent = true;
        parentPlan = parent;

        PlanToggleButton.clickCommandFunc = CreateSelectCommand;

        PlanActionButton.clickCommandFunc = CreateDeleteCommand;
    }


    public TreatmentPlanItemViewModel(TreatmentPlanInfo info)
    {
        if (info == null)
        {
            throw new ArgumentNullException(StringTable.GetString520());
        }

        PlanInfo = info;

        PlanHeader.PlanNameText.Text = info.name;

        PlanHeader.LoadTreatmentPlan(info);

        PlanHeader.AutoPlayToggle.clickCommandFunc = CreateActionCommand;

        PlanToggleButton.clickCommandFunc = CreateSelectCommand;
    }

    /// <summary>
    /// Clears the factory first so later clicks produce no command, then disposes the two text view
    /// models and the header.
    /// </summary>
    protected override void DisposeImpl()
    {
        CommandFactory = null;

        PlanNameText.Dispose();
        PlanDateText.Dispose();
        PlanHeader.Dispose();
    }

    ICommand CreateSelectCommand()
    {
        return new ActionCommand(() =>
        {
            SelectItem();
        });
    }

    public TreatmentPlanItemViewModel ParentPlan
    {
        get { return parentPlan; }
    }

    public ICommand CreateDeleteCommandAlt()
    {
        return new PlanEditCommand(ViewerEditType.Delete, this);
    }

    public ICommand CreateDeleteCommandBeta()
    {
        return new PlanEditCommand(ViewerEditType.Delete, this);
    }

    public ICommand CreateDeleteCommand()
    {
        return new PlanEditCommand(ViewerEditType.Delete, this);
    }

    public ICommand CreateDeleteCommandGamma()
    {
        return new PlanEditCommand(ViewerEditType.Delete, this);
    }

    public ICommand CreateDeleteCommandDelta()
    {
        return new PlanEditCommand(ViewerEditType.Delete, this);
    }

    public ICommand CreateFactoryCommandAlt()
    {
        return CommandFactory?.Invoke(this);
    }

    public ICommand CreateItemCommand()
    {
        return CommandFactory?.Invoke(this);
    }

    public ICommand CreateDefaultCommand()
    {
        return CommandFactory?.Invoke(this);
    }

    public TreatmentStepViewModel FindSelectedRow()
    {
        // Steps are scanned in order, so the first one with EnableToggle on wins; if none is on,
        // the result is null.
        foreach (var item in PlanHeader.Steps)
        {
            if (item.EnableToggle.IsOn == true)
            {
                return item;
            }
        }

        return null;
    }

    public ICommand CreateActionCommand()
    {
        return CommandFactory?.Invoke(this);
    }

    void SelectItem()
    {
        TreatmentPlanHelper.ApplyItemSelection(this);
    }

    /// <summary>
    /// Selection is read from the header's auto-play toggle, not from PlanToggleButton.
    /// </summary>
    public bool IsSelected
    {
        get { return PlanHeader.AutoPlayToggle.IsOn; }
    }

    public bool HasParent
    {
        get { return hasParent; }
    }
}
