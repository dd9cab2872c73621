/*
 * Applies a requested move to a tooth attachment. It acts only in attach selection mode and only
 * when the depth offset is between -4 and 4; otherwise it just logs a warning and refreshes the
 * views. For an accepted move it snapshots the attachment list for undo, then writes the new
 * position, rotation, clamped scale and deltas into the attachment record. It places the mesh
 * through the tooth axis, refreshes the step view and attach settings, and pushes the undo entry.
 */
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;
using StringTables;

public class AttachMoveCommandHandler : ICommandHandler<AttachMoveCommand>
{
    /// <summary>
    /// Works per axis: the unscaled mesh extent times the requested factor gives a length; if that
    /// length falls outside 1 to 8, the factor becomes the clamped length divided by the extent.
    /// For example, a width of 2 and scale.x of 5 gives 10, which yields 8 / 2 = 4.
    /// </summary>
    private Vector3d ClampScale(Vector3d scale, TreatmentToothAttachInfo attachInfo)
    {
        const double minLength = 1;
        const double maxLength = 8;

        var rawBounds = AttachManager.Instance.GetMesh(attachInfo, false).GetBoundingBox();
        var clamped = scale;

        var lengthX = rawBounds.Width * scale.x;
        var lengthY = rawBounds.Height * scale.y;
        var lengthZ = rawBounds.Depth * scale.z;

        if (TalmeroMath.InRange(lengthX, minLength, maxLength))
        {
            clamped.x = scale.x;
        }
        else
        {
            clamped.x = TalmeroMath.Clamp(lengthX, minLength, maxLength) / rawBounds.Width;
        }

        if (TalmeroMath.InRange(lengthY, minLength, maxLength))
        {
            clamped.y = scale.y;
        }
        else
        {
            clamped.y = TalmeroMath.Clamp(lengthY, minLength, maxLength) / rawBounds.Height;
        }

        if (TalmeroMath.InRange(lengthZ, minLength, maxLength))
        {
            clamped.z = scale.z;
        }
        else
        {
            clamped.z = TalmeroMath.Clamp(lengthZ, minLength, maxLength) / rawBounds.Depth;
        }

        return clamped;
    }

    public UniTask Handle(AttachMoveCommand command)
    {
        var viewOptions = ViewModelManager.Instance.GetViewModel<ViewOptionsViewModel>();
        var activeStep = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActiveRow();

        // Any other select mode leaves the record and the mesh unchanged.
        if (command.Presenter.Display.Mode != ToothSelector.SelectMode.Attach)
        {
            return UniTask.CompletedTask;
        }

        var moveInfo = command.MoveInfo;
        var renderInfo = command.MoveInfo.attachRenderInfo;
        var attachInfo = command.MoveInfo.attachRenderInfo.AttachmentRecord;
        var renderObject = command.MoveInfo.attachRenderInfo.Mesh;
        
        // A rejected move writes nothing to the record, but the views are still refreshed against
        // the stored values.
        if (moveInfo.newDeltaTranslate.z is < -4 or > 4)
        {
            TalmeroDebug.LogWarning(string.Format(StringTable.GetString185(), moveInfo.newDeltaTranslate.z));

            TreatmentPlanHelper.NotifyStepRefreshed(command.Presenter.Display, activeStep.StepInfo);
            TreatmentPlanHelper.UpdateAttachFieldState(viewOptions.AttachmentSettings, renderInfo);

            return UniTask.CompletedTask;
        }

        // The snapshot must come before the assignments below, or undo would capture the new
        // values instead of the old ones.
        var before = AttachUndoData.Copy(renderInfo.ToothRecord.attachInfos, attachInfo);
        attachInfo.attachLocalPosition = moveInfo.newLocalPosition;
        attachInfo.attachLocalRotation = moveInfo.newLocalRotation;
        attachInfo.attachLocalScale = ClampScale(moveInfo.newScale, attachInfo);
        attachInfo.attachDeltaRotate = moveInfo.newDeltaRotate;
        attachInfo.attachDeltaTranslate = moveInfo.newDeltaTranslate;

        // Unit scale keeps the matrix to position and rotation only; the clamped scale is set
        // directly on the mesh afterwards.
        var unitScale = Vector3d.One;
        var localMatrix = Matrix4x4d.TRS(ref attachInfo.attachLocalPosition, ref attachInfo.attachLocalRotation, ref unitScale);
        // The local transform is expressed in the tooth's axis frame.
        var worldMatrix = renderInfo.ToothRecord.toothAxis * localMatrix;

        renderObject.SetLocalPositionAndRotation(worldMatrix.ExtractPosition(), worldMatrix.ExtractRotation());
        renderObject.LocalScale = attachInfo.attachLocalScale;

        TreatmentPlanHelper.NotifyStepRefreshed(command.Presenter.Display, activeStep.StepInfo);
        TreatmentPlanHelper.UpdateAttachFieldState(viewOptions.AttachmentSettings, renderInfo);

        // The undo entry receives both the earlier snapshot and the updated record.
        return AttachUndoData.Push(renderInfo.ToothRecord.attachInfos, attachInfo, before);
    }
}
