/*
 * Applies tooth-move edits from a TreatmentMoveCommand to the active treatment step, then
 * refreshes the step, the movement fields and IPR. Handle only runs in tooth select mode, and it
 * sends each ToothMoveInfo to a "set" or "add" transform that changes the tooth's stored
 * translation and rotation in place. Whole-transform move types work on the internal values
 * directly. Per-axis types go through the UI representation: they edit one component, convert it
 * back, and rebuild the rotation around a stored rotation center. The movement fields are updated
 * only after every tooth has changed, so they show the new values.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using StringTables;

public class EditToothMoveCommandHandler : ICommandHandler<TreatmentMoveCommand>
{
    /// <summary>
    /// The order matters: tooth data changes first, then the step action is invoked, then step
    /// listeners are notified, and the IPR refresh runs last so it sees the updated step.
    /// </summary>
    public async UniTask Handle(TreatmentMoveCommand command)
    {
        var editVM = ViewModelManager.Instance.GetViewModel<ViewOptionsViewModel>();
        var stageVM = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>();
        var step = stageVM.GetActiveRow();

        // In any other select mode nothing is changed or refreshed.
        if (command.Presenter.Display.Mode != ToothSelector.SelectMode.Tooth)
            return;

        foreach (var toothMoveInfo in command.ToothMoves)
        {
            // A move mode that is neither Set nor Add skips every tooth, but the refresh steps
            // below still run.
            if (command.MoveMode == TreatmentMoveMode.Set)
            {
                PerformTransformForSetting(command.MoveType, step.StepInfo, toothMoveInfo);
            }
            else if (command.MoveMode == TreatmentMoveMode.Add)
            {
                PerformTransformForTranslationAndRotation(command.MoveType, step.StepInfo, toothMoveInfo);
            }
        }

        PerformTransformForValueChanging(editVM, step.StepInfo, command);

        await CommandInvoker.InvokeCommand(step.CreateStepAction());

        TreatmentPlanHelper.NotifyStepRefreshed(command.Presenter.Display, step.StepInfo);

        await CommandInvoker.InvokeCommand(new EditIprCommand(EditIPRActionType.Refresh));
    }

    /// <summary>
    /// Adds a relative move to one tooth. A tooth number that has no entry in infoContainers is
    /// skipped without notice.
    /// </summary>
    void PerformTransformForTranslationAndRotation(TreatmentMoveType moveType, TreatmentStepInfo stepContainer, ToothMoveInfo toothMoveInfo)
    {
        if (!stepContainer.infoContainers.TryGetValue(toothMoveInfo.tNum, out var treatmentToothInfo))
        {
            return;
        }

        if (moveType == TreatmentMoveType.Translation)
        {
            treatmentToothInfo.translation += toothMoveInfo.translation;
        }
        else if (moveType == TreatmentMoveType.Rotation)
        {
            // The incoming rotation is multiplied on the left of the stored one. Quaternion
            // products do not commute, so swapping the operands would change the result.
            treatmentToothInfo.rotation = toothMoveInfo.rotation * treatmentToothInfo.rotation;
        }
        else if (moveType == TreatmentMoveType.All)
        {
            treatmentToothInfo.translation += toothMoveInfo.translation;
            treatmentToothInfo.rotation = toothMoveInfo.rotation * treatmentToothInfo.rotation;
        }
        else
        {
            (Vector3d translation, Vector3d rotation) = TreatmentTransformUtils.GetUIRepresentationTransform(treatmentToothInfo, StringTable.GetString72());

            switch (moveType)
            {
                case TreatmentMoveType.MD:
                    // The axis gets the difference, not the new value. For example, oldValue 1.0
                    // and newValue 1.5 shift translation.x by 0.5.
                    translation.x += toothMoveInfo.newValue - toothMoveInfo.oldValue;
                    break;
                case TreatmentMoveType.IE:
                    translation.y += toothMoveInfo.newValue - toothMoveInfo.oldValue;
                    break;
                case TreatmentMoveType.BL:
                    translation.z += toothMoveInfo.newValue - toothMoveInfo.oldValue;
                    break;
                case TreatmentMoveType.TOR:
                    rotation.x += toothMoveInfo.newValue - toothMoveInfo.oldValue;
                    break;
                case TreatmentMoveType.ROT:
                    rotation.y += toothMoveInfo.newValue - toothMoveInfo.oldValue;
                    break;
                case TreatmentMoveType.TIP:
                    rotation.z += toothMoveInfo.newValue - toothMoveInfo.oldValue;
                    break;
            }

            (translation, rotation) = TreatmentTransformUtils.ConvertInternalAndUIPresent(translation, rotation, toothMoveInfo.tNum);

            var treatmentQuaterniond = Quaterniond.EulerAngles(rotation);

            var newCenter = treatmentToothInfo.rotCenterDict[StringTable.GetString72()];

            (translation , treatmentQuaterniond) = TreatmentTransformUtils.ChangeRotationCenter(treatmentToothInfo.toothAxis, translation, treatmentQuaterniond, newCenter, 0);

            treatmentToothInfo.translation = translation;
            treatmentToothInfo.rotation = treatmentQuaterniond;
        }
    }

    /// <summary>
    /// Overwrites a tooth's transform with absolute values, in the same way as the add variant.
    /// Per-axis types take newValue directly, and oldValue is ignored.
    /// </summary>
    void PerformTransformForSetting(TreatmentMoveType moveType, TreatmentStepInfo stepContainer, ToothMoveInfo toothMoveInfo)
    {
        if (!stepContainer.infoContainers.TryGetValue(toothMoveInfo.tNum, out var treatmentToothInfo))
        {
            return;
        }

        if (moveType == TreatmentMoveType.Translation)
        {
            treatmentToothInfo.translation = toothMoveInfo.translation;
        }
        else if (moveType == TreatmentMoveType.Rotation)
        {
            treatmentToothInfo.rotation = toothMoveInfo.rotation;
        }
        else if (moveType == TreatmentMoveType.All)
        {
            treatmentToothInfo.translation = toothMoveInfo.translation;
            treatmentToothInfo.rotation = toothMoveInfo.rotation;
        }
        else
        {
            (Vector3d translation, Vector3d rotation) = TreatmentTransformUtils.GetUIRepresentationTransform(treatmentToothInfo, StringTable.GetString72());

            switch (moveType)
            {
                case TreatmentMoveType.MD:
                    translation.x = toothMoveInfo.newValue;
                    break;
                case TreatmentMoveType.IE:
                    translation.y = toothMoveInfo.newValue;
                    break;
                case TreatmentMoveType.BL:
                    translation.z = toothMoveInfo.newValue;
                    break;
                case TreatmentMoveType.TOR:
                    rotation.x = toothMoveInfo.newValue;
                    break;
                case TreatmentMoveType.ROT:
                    rotation.y = toothMoveInfo.newValue;
                    break;
                case TreatmentMoveType.TIP:
                    rotation.z = toothMoveInfo.newValue;
                    break;
            }
            (translation, rotation) = TreatmentTransformUtils.ConvertInternalAndUIPresent(translation, rotation, toothMoveInfo.tNum);

            var treatmentQuaterniond = Quaterniond.EulerAngles(rotation);

            var newCenter = treatmentToothInfo.rotCenterDict[StringTable.GetString72()];
            (translation , treatmentQuaterniond) = TreatmentTransformUtils.ChangeRotationCenter(treatmentToothInfo.toothAxis, translation, treatmentQuaterniond, newCenter, 0);

            treatmentToothInfo.translation = translation;
            treatmentToothInfo.rotation = treatmentQuaterniond;
        }
    }

    /// <summary>
    /// Syncs the movement-settings fields after all teeth have changed.
    /// </summary>
    void PerformTransformForValueChanging(ViewOptionsViewModel editVM, TreatmentStepInfo stepContainer, TreatmentMoveCommand command)
    {
        var selectedTNums = command.ToothMoves.Select(info => info.tNum).ToList();

        // With exactly one tooth, every field is reloaded from that tooth's stored step data.
        if (selectedTNums.Count == 1)
        {
            TreatmentPlanHelper.UpdateToothFields(editVM.MovementSettings, stepContainer, selectedTNums[0]);
            return;
        }

        // With several teeth, the whole-transform types have no single number to show, so the
        // fields are left as they are.
        if (command.MoveType == TreatmentMoveType.Translation ||
            command.MoveType == TreatmentMoveType.Rotation ||
            command.MoveType == TreatmentMoveType.All)
        {
            return;
        }

        var tform = editVM.MovementSettings;
        // With several teeth, the first move's newValue is written to the matching field. In Add
        // mode this is that move's newValue, not the tooth's summed result.
        var value = command.ToothMoves[0].newValue;
        switch (command.MoveType)
        {
            case TreatmentMoveType.MD:
                tform.TranslationXNumeric.ValueFloat = (float)value;
                break;
            case TreatmentMoveType.IE:
                tform.TranslationZNumeric.ValueFloat = (float)value;
                break;
            case TreatmentMoveType.BL:
                tform.TranslationYNumeric.ValueFloat = (float)value;
                break;
            case TreatmentMoveType.TOR:
                tform.RotationYNumeric.ValueFloat = (float)value;
                break;
            case TreatmentMoveType.ROT:
                tform.RotationXNumeric.ValueFloat = (float)value;
                break;
            case TreatmentMoveType.TIP:
                tform.RotationZNumeric.ValueFloat = (float)value;
                break;
            default:
                TalmeroDebug.LogError($"A projection na tendência: [{command.MoveType}] é inválida");
                break;
        }
    }
}
