/*
 * Maps the treatment screen's controls to view settings and moves between treatment steps.
 * GetViewFlags combines the model-view dropdown choice, which GetViewTypeForDropdownIndex turns
 * into base flags, with one flag for each enabled toggle, and GetCameraZoomTarget reads those
 * combined flags to pick a camera framing. The step helpers walk the plan, stage and step lists
 * and return the given step unchanged at either end instead of throwing.
 */
using Talmero.App;
using Talmero.App.Logic;
using Talmero.IData;
using System;

public static class TreatmentHelpers
{
    /// <summary>
    /// Item order here fixes the indices that GetViewTypeForDropdownIndex maps, so reordering these
    /// calls changes what each choice shows.
    /// </summary>
    public static void PopulateStandardItems(TalmeroDropdownVM dropdown)
    {
        // Clearing first lets this be called again without duplicating entries.
        dropdown.ClearItems();
        Action<string, string> add = (group, key) =>
        {
            var vm = dropdown.AddItem();
            vm.textVM.LocaleGroup = group;
            vm.textVM.LocaleKey = key;
            // Each entry is shown through its locale group and key rather than as plain text.
            vm.textVM.PlainTextMode = false;
            vm.textVM.LocaleOverride = true;
        };
        add(nameof(Translation), nameof(Translation.button_all));
        add(nameof(Translation), nameof(Translation.button_coarse));
        add(nameof(Translation), nameof(Translation.button_lower));
        add(nameof(Translation), nameof(Translation.button_upper));
        add(nameof(Translation), nameof(Translation.button_hide));
    }
    public static ViewType GetViewFlags(TreatmentViewModel treatmentVm)
    {
        // When the dropdown is not interactable its selection is ignored and index 1, the Simple
        // view, is used.
        var selectedIndex = 1;

        if (treatmentVm.ModelViewDropdown.Interactable)
        {
            selectedIndex = treatmentVm.ModelViewDropdown.SelectedIndex;
        }

        var type = GetViewTypeForDropdownIndex(selectedIndex);

        // Toggles only add flags on top of the dropdown's base view; for example, index 2 with the
        // attachment and IPR toggles on gives Tooth | Attach | IPR.
        if (treatmentVm.AttachmentToggle.IsOn)
        {
            type |= ViewType.Attach;
        }

        if (treatmentVm.PonticToggle.IsOn)
        {
            type |= ViewType.Pontic;
        }

        if (treatmentVm.IprToggle.IsOn)
        {
            type |= ViewType.IPR;
        }

        if (treatmentVm.OcclusionToggle.IsOn)
        {
            type |= ViewType.Collision;
        }

        if (treatmentVm.UneruptedToggle.IsOn)
        {
            type |= ViewType.UneruptedTeeth;
        }

        return type;
    }

    private static ViewType GetViewTypeForDropdownIndex(int index)
    {
        switch (index)
        {
            case 0:
                return ViewType.Tooth | ViewType.Gingiva | ViewType.Bone;

            case 1:
                return ViewType.Simple;

            case 2:
                return ViewType.Tooth;

            case 3:
                return ViewType.Tooth | ViewType.TrsBone;

            case 4:
                return ViewType.Tooth | ViewType.TrsGingiva;

            // Any index outside 0 to 4, including a negative one, falls back to Simple.
            default:
                return ViewType.Simple;
        }
    }
    public static TreatmentStepInfo PreviousStepInStage(TreatmentStepInfo step)
    {
        var staging = step.Staging;
        var index = step.Index;
        // Assumes step.Index is the step's position in its stage's stepList; the first step
        // returns itself.
        if (index <= 0) return step;

        return staging.stepList[index - 1];
    }
    public static TreatmentStepInfo PreviousPlanStep(TreatmentData data, TreatmentStepInfo step)
    {
        var stage = step.Staging;
        var plan = stage.Plan;
        var index = plan.Index;
        if (index <= 0) return step;

        // Jumps to the first step of the first stage of the previous plan, which must have at
        // least one stage with at least one step or the indexing throws.
        return data.PlanList[index - 1].stageList[0].stepList[0];
    }
    public static TreatmentStepInfo NextPlanStep(TreatmentData data, TreatmentStepInfo step)
    {
        var stage = step.Staging;
        var plan = stage.Plan;
        var index = plan.Index;
        if (index >= data.PlanList.Count - 1) return step;

        return data.PlanList[index + 1].stageList[0].stepList[0];
    }
    public static TreatmentStepInfo PreviousStageStep(TreatmentStepInfo step)
    {
        var plan = step.Staging.Plan;
        var stage = step.Staging;
        // IndexOf returns -1 when the stage is not in its plan's list, and this check treats that
        // like the first stage.
        var index = plan.stageList.IndexOf(stage);
        if (index <= 0) return step;

        return plan.stageList[index - 1].stepList[0];
    }
    public static TreatmentStepInfo NextStageStep(TreatmentStepInfo step)
    {
        var plan = step.Staging.Plan;
        var stage = step.Staging;
        var index = plan.stageList.IndexOf(stage);
        // On the last stage the step returns itself; otherwise it moves to the first step of the
        // following stage.
        if (index >= plan.stageList.Count - 1) return step;

        return plan.stageList[index + 1].stepList[0];
    }
    public static TreatmentStepInfo NextStepInStage(TreatmentStepInfo step)
    {
        var stage = step.Staging;
        var index = step.Index;
        if (index >= stage.stepList.Count - 1) return step;

        return stage.stepList[index + 1];
    }
    /// <summary>
    /// Any of the bone, translucent bone or unerupted-teeth flags makes the camera frame the wider
    /// CBCT view.
    /// </summary>
    public static CameraZoomTarget GetCameraZoomTarget(TreatmentViewModel treatmentVm)
    {
        var viewType = GetViewFlags(treatmentVm);

        if ((viewType & (ViewType.TrsBone | ViewType.Bone | ViewType.UneruptedTeeth)) != 0)
        {
            return CameraZoomTarget.WithCbct;
        }

        return CameraZoomTarget.Dental;
    }
}
