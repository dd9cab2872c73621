using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using StringTables;

/// <summary>
/// Plan copying and edit-session step handling, plus the panel refreshes that follow a selection
/// or step change.
/// </summary>
public static class TreatmentPlanHelper
{
    /// <summary>
    /// Copies the plan as one made in the viewer. Steps and stage meshes are deep copies, so edits
    /// leave the source alone and disposing the copy when it is deleted frees only its own meshes.
    /// </summary>
    public static TreatmentPlanInfo CreateViewerPlan(TreatmentPlanInfo source)
    {
        var plan = new TreatmentPlanInfo
        {
            name = source.name,
            description = source.description,
            viewer = true,
            createTime = DateTime.Now,
            stageList = new List<TreatmentStagingInfo>(),
        };
        foreach (TreatmentStagingInfo stage in source.stageList)
        {
            var copy = new TreatmentStagingInfo
            {
                meshData = CloneMeshes(stage.meshData),
                stepList = new List<TreatmentStepInfo>(),
                iprData = new List<TreatmentIPRInfo>(stage.iprData),
                stagingName = stage.stagingName,
                genType = stage.genType,
            };
            copy.SetParent(plan);
            copy.SetIndex(plan.stageList.Count);
            plan.stageList.Add(copy);
            foreach (TreatmentStepInfo step in stage.stepList)
            {
                TreatmentStepInfo stepCopy = CloneStep(step);
                stepCopy.SetParent(copy);
                copy.stepList.Add(stepCopy);
            }
            Renumber(copy.stepList);
        }
        return plan;
    }

    /// <summary>
    /// The last Attachment step of the list, or null when it has none.
    /// </summary>
    public static TreatmentStepInfo FindAttachStep(List<TreatmentStepInfo> steps)
    {
        return steps.LastOrDefault(s => s.stepStatus == TreatmentStepType.Attachment);
    }

    /// <summary>
    /// The step itself, not a copy: edits go to the attach step InsertAttachStepSorted adds, so this
    /// one keeps the attachments as they were.
    /// </summary>
    public static TreatmentStepInfo GetLastAttachStep(TreatmentPlanInfo plan)
    {
        return FindAttachStep(LastPrimaryStep(plan).Staging.stepList);
    }

    public static TreatmentStepInfo GetLastPrimaryStepClone(TreatmentPlanInfo plan)
    {
        return CloneStep(LastPrimaryStep(plan));
    }

    /// <summary>
    /// Adds the attach step that receives this session's edits: a copy of the stage's last attach
    /// step, or of the last primary step without attachments when there is none. It goes just
    /// before the last primary step, so it is the attach step shown there, and the stage's step
    /// indices are renumbered. It holds no IPR: that stays with the step it was copied from.
    /// </summary>
    public static void InsertAttachStepSorted(TreatmentPlanInfo plan)
    {
        TreatmentStepInfo primary = LastPrimaryStep(plan);
        List<TreatmentStepInfo> steps = primary.Staging.stepList;
        TreatmentStepInfo lastAttach = FindAttachStep(steps);
        TreatmentStepInfo attach = CloneStep(lastAttach ?? primary);
        if (lastAttach == null)
        {
            foreach (TreatmentToothInfo tooth in attach.infoContainers.Values)
            {
                tooth.attachInfos = null;
            }
        }
        attach.stepStatus = TreatmentStepType.Attachment;
        attach.iprData.Clear();
        attach.SetParent(primary.Staging);
        steps.Insert(steps.IndexOf(primary), attach);
        Renumber(steps);
    }

    /// <summary>
    /// Removes the stage's last attach step when no tooth in it has an attachment.
    /// </summary>
    public static void RemoveEmptyAttachStepLast(TreatmentPlanInfo plan)
    {
        List<TreatmentStepInfo> steps = LastPrimaryStep(plan).Staging.stepList;
        TreatmentStepInfo attach = FindAttachStep(steps);
        if (attach == null || attach.infoContainers.Values.Any(t => t.attachInfos != null && t.attachInfos.Count > 0))
        {
            return;
        }
        steps.Remove(attach);
        Renumber(steps);
    }

    /// <summary>
    /// Puts the saved teeth back into the last primary step, and the saved attachments into the
    /// last attach step; with no saved attach step that step loses its attachments, so
    /// RemoveEmptyAttachStepLast drops it.
    /// </summary>
    public static void CopyStepDataToStatusSteps(TreatmentPlanInfo plan, TreatmentStepInfo primaryStep, TreatmentStepInfo attachStep)
    {
        TreatmentStepInfo primary = LastPrimaryStep(plan);
        primary.infoContainers = primaryStep.infoContainers;
        TreatmentStepInfo attach = FindAttachStep(primary.Staging.stepList);
        foreach (KeyValuePair<ToothId, TreatmentToothInfo> pair in attach.infoContainers)
        {
            pair.Value.attachInfos = attachStep != null && attachStep.infoContainers.TryGetValue(pair.Key, out TreatmentToothInfo saved)
                ? CloneTooth(saved).attachInfos
                : null;
        }
    }

    /// <summary>
    /// With one tooth the movement fields show its values; with several they start from zero,
    /// because edits then add the change from the shown value to every tooth.
    /// </summary>
    public static void ShowToothSelectionPreview(MovementSettingsViewModel vm, TreatmentStepInfo step, List<ToothId> teeth)
    {
        if (teeth.Count == 1)
        {
            UpdateToothFields(vm, step, teeth[0]);
            return;
        }
        SetMovementFields(vm, Vector3d.Zero, Vector3d.Zero);
    }

    /// <summary>
    /// Shows the tooth's translation (mm) and rotation (degrees) in the step about the same centre
    /// the movement edits use, laid out as the panel expects: MD, BL and IE in the X, Y and Z
    /// translation fields, ROT, TOR and TIP in the X, Y and Z rotation fields.
    /// </summary>
    public static void UpdateToothFields(MovementSettingsViewModel vm, TreatmentStepInfo step, ToothId tooth)
    {
        (Vector3d translation, Vector3d rotation) = UIMovement(step.infoContainers[tooth]);
        SetMovementFields(vm, translation, rotation);
    }

    /// <summary>
    /// The size and offset fields and the apply (remove) button are usable only while an
    /// attachment is selected. Sizes are mesh extents times scale, and the offset is the z delta
    /// translation, the same quantities the field edits write back.
    /// </summary>
    public static void UpdateAttachFieldState(AttachmentListViewModel vm, ToothRenderData attachment)
    {
        bool selected = attachment != null;
        vm.FirstRangeNumeric.Interactable = selected;
        vm.SecondRangeNumeric.Interactable = selected;
        vm.ThirdRangeNumeric.Interactable = selected;
        vm.OffsetNumeric.Interactable = selected;
        vm.ApplyButton.Interactable = selected;
        if (!selected)
        {
            return;
        }
        TreatmentToothAttachInfo info = attachment.AttachmentRecord;
        Vector3d size = SingletonBase<AttachManager>.Instance.GetMesh(info, false).GetBoundingBox().Diagonal;
        vm.FirstRangeNumeric.ValueFloat = (float)(size.x * info.attachLocalScale.x);
        vm.SecondRangeNumeric.ValueFloat = (float)(size.y * info.attachLocalScale.y);
        vm.ThirdRangeNumeric.ValueFloat = (float)(size.z * info.attachLocalScale.z);
        vm.OffsetNumeric.ValueFloat = (float)info.attachDeltaTranslate.z;
    }

    public static void NotifyStepRefreshed(ToothSelector selection, TreatmentStepInfo step)
    {
        SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothGizmoViewModel2>().ApplyToothSelection(selection, step);
        SingletonBase<ViewModelManager>.Instance.GetViewModel<AttachGizmo>().ShowForSelection(selection, step);
    }

    /// <summary>
    /// The plan's name, for the list (true) and the title (false) alike: nothing in the program
    /// says what the list would add to it.
    /// </summary>
    public static string FormatStageLabel(TreatmentPlanInfo plan, bool markViewerPlan)
    {
        return plan.name;
    }

    public static void ApplyItemSelection(TreatmentPlanItemViewModel item)
    {
        CommandInvoker.InvokeCommand(item.CreateActionCommand()).Forget();
    }

    /// <summary>
    /// Writes every tooth's movement at the active step: the first mode from the start of the plan,
    /// the second since the previous step. Teeth missing from the step, or all teeth when no step
    /// is active, get the placeholder.
    /// </summary>
    public static void RefreshToothViews()
    {
        ToothChartViewModel chart = SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothChartViewModel>();
        TreatmentPlanItemViewModel plan = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActivePlan();
        TreatmentStepViewModel row = plan?.FindSelectedRow();
        TreatmentStepInfo previous = null;
        if (row != null && chart.ModeDropdown.SelectedIndex == 1)
        {
            foreach (TreatmentStepViewModel step in plan.PlanHeader.Steps.TakeWhile(s => s != row))
            {
                previous = step.StepInfo;
            }
        }
        foreach (KeyValuePair<ToothId, ToothViewModel> pair in chart.ToothViewModels)
        {
            if (row == null || !row.StepInfo.infoContainers.TryGetValue(pair.Key, out TreatmentToothInfo tooth))
            {
                pair.Value.ClearLabels();
                continue;
            }
            (Vector3d translation, Vector3d rotation) = UIMovement(tooth);
            if (previous != null && previous.infoContainers.TryGetValue(pair.Key, out TreatmentToothInfo before))
            {
                (Vector3d t, Vector3d r) = UIMovement(before);
                translation -= t;
                rotation -= r;
            }
            pair.Value.ShowZeroMeasures(translation, rotation);
        }
    }

    private static void SetMovementFields(MovementSettingsViewModel vm, Vector3d translation, Vector3d rotation)
    {
        vm.TranslationXNumeric.ValueFloat = (float)translation.x;
        vm.TranslationYNumeric.ValueFloat = (float)translation.z;
        vm.TranslationZNumeric.ValueFloat = (float)translation.y;
        vm.RotationXNumeric.ValueFloat = (float)rotation.y;
        vm.RotationYNumeric.ValueFloat = (float)rotation.x;
        vm.RotationZNumeric.ValueFloat = (float)rotation.z;
    }

    private static (Vector3d translation, Vector3d rotation) UIMovement(TreatmentToothInfo tooth)
    {
        return TreatmentTransformUtils.GetUIRepresentationTransform(tooth, StringTable.GetString72());
    }

    private static TreatmentStepInfo LastPrimaryStep(TreatmentPlanInfo plan)
    {
        return plan.stageList.SelectMany(s => s.stepList).Last(s => s.stepStatus == TreatmentStepType.Transform);
    }

    private static void Renumber(List<TreatmentStepInfo> steps)
    {
        for (int i = 0; i < steps.Count; i++)
        {
            steps[i].SetIndex(i);
        }
    }

    /// <summary>
    /// The copy keeps no parent or index; labels and IPR entries are shared, teeth and attachments
    /// are copied.
    /// </summary>
    private static TreatmentStepInfo CloneStep(TreatmentStepInfo step)
    {
        return new TreatmentStepInfo
        {
            stepStatus = step.stepStatus,
            generationTime = step.generationTime,
            stepName = step.stepName,
            labels = step.labels,
            iprData = new List<TreatmentIPRInfo>(step.iprData),
            infoContainers = step.infoContainers.ToDictionary(p => p.Key, p => CloneTooth(p.Value)),
            stepLock = step.stepLock,
            upperExported = step.upperExported,
            lowerExported = step.lowerExported,
            ponticData = step.ponticData?.Copy(),
        };
    }

    private static TreatmentStagingMeshInfo CloneMeshes(TreatmentStagingMeshInfo meshes)
    {
        return meshes == null ? null : new TreatmentStagingMeshInfo
        {
            gingivaUpper = meshes.gingivaUpper?.DeepCopy(),
            gingivaLower = meshes.gingivaLower?.DeepCopy(),
            teethData = meshes.teethData.ToDictionary(p => p.Key, p => p.Value?.DeepCopy()),
            toothBoundary = new Dictionary<ToothId, VertId[]>(meshes.toothBoundary),
            gingivaBoundary = new Dictionary<ToothId, VertId[]>(meshes.gingivaBoundary),
            teethAxis = new Dictionary<ToothId, Matrix4x4d>(meshes.teethAxis),
        };
    }

    private static TreatmentToothInfo CloneTooth(TreatmentToothInfo tooth)
    {
        return new TreatmentToothInfo
        {
            toothNumber = tooth.toothNumber,
            toothAxis = tooth.toothAxis,
            translation = tooth.translation,
            rotation = tooth.rotation,
            rotCenterKey = tooth.rotCenterKey,
            rotCenterDict = new Dictionary<string, double>(tooth.rotCenterDict),
            attachInfos = tooth.attachInfos?.Select(a => CopyAttach(a, new TreatmentToothAttachInfo())).ToList(),
        };
    }

    /// <summary>
    /// Writes every value of the attachment into another one, and returns that one.
    /// </summary>
    internal static TreatmentToothAttachInfo CopyAttach(TreatmentToothAttachInfo from, TreatmentToothAttachInfo to)
    {
        to.attachType = from.attachType;
        to.attachLocalPosition = from.attachLocalPosition;
        to.attachLocalRotation = from.attachLocalRotation;
        to.attachLocalScale = from.attachLocalScale;
        to.attachDeltaRotate = from.attachDeltaRotate;
        to.attachDeltaTranslate = from.attachDeltaTranslate;
        to.attachName = from.attachName;
        to.fileHash = from.fileHash;
        return to;
    }
}
