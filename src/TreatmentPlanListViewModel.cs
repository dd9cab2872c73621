/*
 * Holds the list of treatment plans together with the patient's serial number and name line, plus
 * buttons wired to plan commands. Plans enter through the Add, Insert, Append, Register and Create
 * variants, which all go through AddPlanItem. They leave through the Remove variants, which match
 * by PlanInfo, or the Detach variants, which match by item. PlansChanged and HeadersChanged
 * forward subscriptions to the two lists' CollectionChanged events. Selection lookups treat a plan
 * as active only when exactly one item reports IsSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using StringTables;


/// <summary>
/// 治疗方案列表及患者信息的vm
/// </summary>
public class TreatmentPlanListViewModel : TalmeroViewModel
{
    public readonly TalmeroToggleVM InteractableToggle = new TalmeroToggleVM();

    public readonly TalmeroTextVM TitleText = new TalmeroTextVM();

    public readonly TalmeroTextVM SubtitleText = new TalmeroTextVM();

    public readonly TalmeroTextVM FooterText = new TalmeroTextVM();

    public readonly TalmeroButtonVM NewPlanButton = new TalmeroButtonVM();

    public readonly TalmeroButtonVM DeletePlanButton = new TalmeroButtonVM();

    public readonly TalmeroButtonVM EditPlanButton = new TalmeroButtonVM();

    public readonly TalmeroButtonVM CloseButton = new TalmeroButtonVM();

    public readonly TalmeroButtonVM PrintPlanButton = new TalmeroButtonVM();

    public readonly TalmeroButtonVM SharePlanButton = new TalmeroButtonVM();

    public readonly TalmeroTextVM PatientSerialText = new TalmeroTextVM();

    public readonly TalmeroTextVM PatientNameText = new TalmeroTextVM();

    /// <summary>
    /// This list is exposed read-only through PlanHeaders; nothing in this class adds to it.
    /// </summary>
    internal readonly TalmeroObservableList<SimulationViewModel> planHeaders = new TalmeroObservableList<SimulationViewModel>();

    internal readonly TalmeroObservableList<TreatmentPlanItemViewModel> plans = new TalmeroObservableList<TreatmentPlanItemViewModel>();

    ButtonType activeButton;

    TreatmentPlanItemViewModel selectedPlan;

    public TreatmentPlanListViewModel()
    {
        // Each click builds a compare-toggle command with the opposite of the toggle's current
        // state.
        InteractableToggle.clickCommandFunc = CompareToggleClickCommandFunc;
        // Returning a plan to the lab has no command, handler or server call in this program, so
        // that button stays without a command. Confirming the edited plans saves and uploads them.
        // NewPlanButton.clickCommandFunc = ReviewCommand.CreateReturnLab;
        EditPlanButton.clickCommandFunc = () => new SilentCommand();
        // Plan editing is started from the delete button, cancelled from the print button and
        // accepted from the share button.
        DeletePlanButton.clickCommandFunc = PlanEditCommand.CreateEditStart;
        PrintPlanButton.clickCommandFunc = PlanEditCommand.CreateEditCancel;
        SharePlanButton.clickCommandFunc = PlanEditCommand.CreateEditAccept;
        // Closing always requests compare mode off.
        CloseButton.clickCommandFunc = CloseClickCommandFunc;
    }

    public IReadOnlyList<TreatmentPlanItemViewModel> Plans
    {
        get { return plans; }
    }

    public IReadOnlyList<SimulationViewModel> PlanHeaders
    {
        get { return planHeaders; }
    }

    public event EventHandler<CollectionChangedEventArgs<TreatmentPlanItemViewModel>> PlansChanged
    {
        add { plans.CollectionChanged += value; }
        remove { plans.CollectionChanged -= value; }
    }

    public event EventHandler<CollectionChangedEventArgs<SimulationViewModel>> HeadersChanged
    {
        add { planHeaders.CollectionChanged += value; }
        remove { planHeaders.CollectionChanged -= value; }
    }

    public TreatmentPlanItemViewModel SelectedPlan
    {
        get { return selectedPlan; }
        // SetProperty gets the property name from the string table plus an extra flag.
        set { SetProperty(ref selectedPlan, value, StringTable.GetString542(), true); }
    }

    public ButtonType ActiveButton
    {
        get { return activeButton; }
        set { SetProperty(ref activeButton, value, StringTable.GetString537(), true); }
    }

    ICommand CompareToggleClickCommandFunc()
    {
        return PlanCommand.CreateCompareToggle(!InteractableToggle.IsOn);
    }

    ICommand CloseClickCommandFunc()
    {
        return PlanCommand.CreateCompareToggle(false);
    }

    ICommand ItemClickCommandFunc(TreatmentPlanItemViewModel item)
    {
        return PlanCommand.CreateItemSelect(item);
    }

    TreatmentPlanItemViewModel AddPlanItem(TreatmentPlanInfo info, TreatmentPlanItemViewModel parentPlan)
    {
        // Passing a parent picks the constructor that also wires the item's delete button and sets
        // HasParent.
        var item = parentPlan == null ? new TreatmentPlanItemViewModel(info) : new TreatmentPlanItemViewModel(info, parentPlan);
        // Clicks on the item's header auto-play toggle then become PlanCommand.CreateItemSelect
        // for this item.
        item.CommandFactory = ItemClickCommandFunc;
        item.PlanNameText.Text = TreatmentPlanHelper.FormatStageLabel(info, true);
        item.PlanDateText.PlainTextMode = false;
        item.PlanDateText.SmartStrings = new object[] { info.createTime };
        // While compare mode is on, the new item's auto-play toggle is not interactable; items
        // already in the list keep whatever they had.
        item.PlanHeader.AutoPlayToggle.Interactable = !InteractableToggle.IsOn;
        // The last step becomes the selected row. LINQ's Last throws InvalidOperationException
        // when there are no steps, and that happens before the item is added.
        item.PlanHeader.Steps.Last().EnableToggle.IsOn = true;
        plans.Add(item);
        return item;
    }

    public TreatmentPlanItemViewModel AddPlan(TreatmentPlanInfo info, TreatmentPlanItemViewModel parentPlan = null)
    {
        return AddPlanItem(info, parentPlan);
    }

    /// <summary>
    /// Like every add variant, this one appends through plans.Add and takes no position.
    /// </summary>
    public TreatmentPlanItemViewModel InsertPlan(TreatmentPlanInfo info, TreatmentPlanItemViewModel parentPlan = null)
    {
        return AddPlanItem(info, parentPlan);
    }

    public TreatmentPlanItemViewModel AppendPlan(TreatmentPlanInfo info, TreatmentPlanItemViewModel parentPlan = null)
    {
        return AddPlanItem(info, parentPlan);
    }

    public TreatmentPlanItemViewModel RegisterPlan(TreatmentPlanInfo info, TreatmentPlanItemViewModel parentPlan = null)
    {
        return AddPlanItem(info, parentPlan);
    }

    public TreatmentPlanItemViewModel CreatePlan(TreatmentPlanInfo info, TreatmentPlanItemViewModel parentPlan = null)
    {
        return AddPlanItem(info, parentPlan);
    }

    void RemovePlanItem(TreatmentPlanInfo info)
    {
        // Only the first item whose PlanInfo equals info is removed. No match does nothing, and a
        // removed item keeps its CommandFactory.
        var item = plans.Find(p => p.PlanInfo == info);
        if (item != null)
        {
            plans.Remove(item);
        }
    }

    public void RemovePlan(TreatmentPlanInfo info)
    {
        RemovePlanItem(info);
    }

    public void RemovePlanByInfo(TreatmentPlanInfo info)
    {
        RemovePlanItem(info);
    }

    public void RemoveMatchingPlan(TreatmentPlanInfo info)
    {
        RemovePlanItem(info);
    }

    public void DiscardPlan(TreatmentPlanInfo info)
    {
        RemovePlanItem(info);
    }

    void DetachPlanItem(TreatmentPlanItemViewModel item)
    {
        // Items not in the list are left untouched, including their factory.
        if (plans.Contains(item))
        {
            plans.Remove(item);
            // Clearing the factory makes the detached item's command methods return null.
            item.CommandFactory = null;
        }
    }

    public void DetachPlan(TreatmentPlanItemViewModel item)
    {
        DetachPlanItem(item);
    }

    public void DetachPlanAlt(TreatmentPlanItemViewModel item)
    {
        DetachPlanItem(item);
    }

    public void DetachPlanBeta(TreatmentPlanItemViewModel item)
    {
        DetachPlanItem(item);
    }

    public TreatmentPlanItemViewModel FindSelectedPlan()
    {
        // All selected items are counted so an ambiguous selection can be rejected. Zero selected
        // gives null, one gives that item, and two or more log an error and give null.
        int count = 0;
        TreatmentPlanItemViewModel result = null;
        foreach (var item in plans)
        {
            if (item.IsSelected)
            {
                count++;
                result = item;
            }
        }

        if (count > 1)
        {
            TalmeroDebug.LogError(StringTable.GetString521());
            return null;
        }

        return result;
    }

    public TreatmentPlanItemViewModel GetActivePlan()
    {
        int count = 0;
        TreatmentPlanItemViewModel result = null;
        foreach (var item in plans)
        {
            if (item.IsSelected)
            {
                count++;
                result = item;
            }
        }

        if (count > 1)
        {
            TalmeroDebug.LogError(StringTable.GetString530());
            return null;
        }

        return result;
    }

    public TreatmentStepViewModel GetActiveRow()
    {
        // Returns null when zero or several plans are selected; otherwise it returns that plan's
        // first step with its enable toggle on, which may also be null.
        var plan = GetActivePlan();
        if (plan == null)
        {
            return null;
        }

        return plan.FindSelectedRow();
    }

    public TreatmentStepViewModel GetSelectedRow()
    {
        var plan = GetActivePlan();
        if (plan == null)
        {
            return null;
        }

        return plan.FindSelectedRow();
    }

    public TreatmentPlanItemViewModel FindPlanByParent(TreatmentPlanItemViewModel parentPlan)
    {
        // Passing null returns the first plan that was built without a parent, since that
        // constructor leaves ParentPlan null.
        foreach (var item in plans)
        {
            if (item.ParentPlan == parentPlan)
            {
                return item;
            }
        }

        return null;
    }

    public void ShowPmsPatient(PMSWebPatientInfo info)
    {
        PatientSerialText.Text = info.SerialNumber;
        // The name line is the name, a string-table separator, the gender and a closing string.
        // These methods differ only in which string pair surrounds the gender.
        PatientNameText.Text = info.Name + StringTable.GetString522() + info.Gender + StringTable.GetString523();
    }

    public void ShowPmsPatientDetails(PMSWebPatientInfo info)
    {
        PatientSerialText.Text = info.SerialNumber;
        PatientNameText.Text = info.Name + StringTable.GetString524() + info.Gender + StringTable.GetString525();
    }

    public void ShowPmsPatientSummary(PMSWebPatientInfo info)
    {
        PatientSerialText.Text = info.SerialNumber;
        PatientNameText.Text = info.Name + StringTable.GetString540() + info.Gender + StringTable.GetString541();
    }

    public void ShowOmsPatient(OMSPatientInfo info)
    {
        PatientSerialText.Text = info.SerialNumber;
        PatientNameText.Text = info.Name + StringTable.GetString526() + info.Gender + StringTable.GetString527();
    }

    public void ShowOmsPatientDetails(OMSPatientInfo info)
    {
        PatientSerialText.Text = info.SerialNumber;
        PatientNameText.Text = info.Name + StringTable.GetString528() + info.Gender + StringTable.GetString529();
    }

    public void ShowOmsPatientSummary(OMSPatientInfo info)
    {
        PatientSerialText.Text = info.SerialNumber;
        // Uses the same string pair as ShowPmsPatientDetails and SetPatientHeader.
        PatientNameText.Text = info.Name + StringTable.GetString524() + info.Gender + StringTable.GetString525();
    }

    public void SetPatientHeader(string serialNumber, string name, string gender)
    {
        PatientSerialText.Text = serialNumber;
        // Takes the values directly instead of from a PMS or OMS patient record.
        PatientNameText.Text = name + StringTable.GetString524() + gender + StringTable.GetString525();
    }

    public void SetPatientHeaderAlt(string serialNumber, string name, string gender)
    {
        PatientSerialText.Text = serialNumber;
        PatientNameText.Text = name + StringTable.GetString531() + gender + StringTable.GetString532();
    }

    public void SetPatientHeaderBeta(string serialNumber, string name, string gender)
    {
        PatientSerialText.Text = serialNumber;
        PatientNameText.Text = name + StringTable.GetString533() + gender + StringTable.GetString534();
    }

    public void SetPatientHeaderDelta(string serialNumber, string name, string gender)
    {
        PatientSerialText.Text = serialNumber;
        PatientNameText.Text = name + StringTable.GetString535() + gender + StringTable.GetString536();
    }

    public void SetPatientHeaderGamma(string serialNumber, string name, string gender)
    {
        PatientSerialText.Text = serialNumber;
        PatientNameText.Text = name + StringTable.GetString538() + gender + StringTable.GetString539();
    }
}
