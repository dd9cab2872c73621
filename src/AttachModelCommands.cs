/*
 * Builds and runs attachment add and remove commands for the treatment step that carries
 * attachments, and records each edit for undo and redo. An edit command comes either from the one
 * selected attachment (a remove) or from add information (an add). The handler finds the active
 * plan row's attachment step, looks up the tooth's attachment list by tooth id, changes it,
 * redraws every occupied view slot and then pushes an AttachUndoData entry. That entry snapshots
 * the attachment's values when it is built, so it must be pushed after the list has changed.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using StringTables;

/// <summary>
/// 付加物の追加/削除コマンド
/// </summary>
public class AttachEditCommand : ViewCommandBase
{
    /// <summary>
    /// Returns null after a warning unless exactly one attachment is selected in the first session;
    /// a single selection gives a remove command for it.
    /// </summary>
    public static AttachEditCommand CreateFromSelection()
    {
        // 選択中の付加物を取得
        var result = SingletonBase<OrthoSessionManager>.Instance.GetFirst().Display.SelectedAttachments;
        if (result.Count == 0)
        {
            TalmeroDebug.LogWarning(StringTable.GetString173());
            return null;
        }
        if (result.Count > 1)
        {
            TalmeroDebug.LogWarning(StringTable.GetString174());
            return null;
        }

        return new AttachEditCommand(result[0]);
    }

    /// <summary>
    /// Set only by the constructors: the ToothRenderData constructor gives Remove and leaves
    /// AddInfo null, and the AttachAddInfo constructor gives Add and leaves Attach null.
    /// </summary>
    public EditAction Action { get; private set; }

    public ToothRenderData Attach { get; private set; }

    public AttachAddInfo AddInfo { get; private set; }

    public AttachEditCommand(ToothRenderData attach)
    {
        this.Attach = attach;
        Action = EditAction.Remove;
    }

    public AttachEditCommand(AttachAddInfo addInfo)
    {
        this.AddInfo = addInfo;
        Action = EditAction.Add;
    }

    public enum EditAction
    {
        Add,
        Remove
    }
}

/// <summary>
/// 付加物の追加/削除の実処理ハンドラ
/// </summary>
public class AttachEditCommandHandler : ICommandHandler<AttachEditCommand>
{
    /// <summary>
    /// Any action other than Add is handled as a remove, so Attach must be set for those commands.
    /// </summary>
    public UniTask Handle(AttachEditCommand command)
    {
        if (command.Action == AttachEditCommand.EditAction.Add)
        {
            return AttachAdd(command);
        }
        return AttachRemove(command);
    }

    private UniTask AttachRemove(AttachEditCommand command)
    {
        var currentStepInfo = GetCurrentStepInfo();
        if (currentStepInfo == null)
        {
            return UniTask.CompletedTask;
        }

        // 選択を解除
        if (command.Presenter.Display.SelectedAttachments.Count > 0)
        {
            command.Presenter.Display.NotifyClearSelection();
        }

        var point = command.Attach;
        if (!currentStepInfo.infoContainers.TryGetValue(point.SelectedTooth, out var toothInfo))
        {
            TalmeroDebug.LogError(string.Format(StringTable.GetString178(), point.SelectedTooth));
            return UniTask.CompletedTask;
        }
        // The snapshot is taken before the removal so that undo can put these values back. The
        // entry's after-state is null because the record is no longer in the list, so redo removes
        // it again.
        var before = AttachUndoData.Copy(toothInfo.attachInfos, point.AttachmentRecord);
        toothInfo.attachInfos.Remove(point.AttachmentRecord);

        // 表示を更新
        RefreshViews(command.Presenter);

        return AttachUndoData.Push(toothInfo.attachInfos, point.AttachmentRecord, before);
    }

    /// <summary>
    /// Reapplies each slot's own step in its current view so the changed attachment list is drawn;
    /// slots with no info or no step are skipped.
    /// </summary>
    internal static void RefreshViews(OrthoSession presenter)
    {
        var renderTarget = presenter.Context;
        for (int i = 0; i < renderTarget.SlotCount; i++)
        {
            var viewInfo = renderTarget.GetSlot(i);
            if (viewInfo?.stepInfo != null)
            {
                renderTarget.ApplyStepToSlot(viewInfo.stepInfo, i, viewInfo.CurrentView);
            }
        }
    }

    /// <summary>
    /// Both failures are logged and give null, and the callers then return without changing
    /// anything.
    /// </summary>
    private TreatmentStepInfo GetCurrentStepInfo()
    {
        var stepVM = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActiveRow();
        if (stepVM == null)
        {
            TalmeroDebug.LogError(StringTable.GetString176());
            return null;
        }

        var currentStepInfo = TreatmentPlanHelper.FindAttachStep(stepVM.StepInfo.Staging.stepList);
        if (currentStepInfo == null)
        {
            TalmeroDebug.LogError(StringTable.GetString177());
            return null;
        }
        return currentStepInfo;
    }

    private UniTask AttachAdd(AttachEditCommand command)
    {
        var currentStepInfo = GetCurrentStepInfo();
        if (currentStepInfo == null)
        {
            return UniTask.CompletedTask;
        }

        var adds = command.AddInfo;
        if (!currentStepInfo.infoContainers.TryGetValue(adds.toothId, out var toothInfo))
        {
            TalmeroDebug.LogError(string.Format(StringTable.GetString178(), adds.toothId));
            return UniTask.CompletedTask;
        }

        // A tooth may have no list yet; creating it here lets the add work, and the undo entry
        // then holds this same list object.
        if (toothInfo.attachInfos == null)
        {
            toothInfo.attachInfos = new List<TreatmentToothAttachInfo>();
        }

        // A new attachment starts with an empty file hash and zero delta rotation and translation;
        // its position, rotation and scale come from the add info.
        toothInfo.attachInfos.Add(
            new TreatmentToothAttachInfo()
            {
                attachType = adds.attachSource,
                attachName = adds.attachName,
                fileHash = string.Empty,
                attachLocalPosition = adds.localPosition,
                attachLocalRotation = adds.localRotation,
                attachLocalScale = adds.localScale,
                attachDeltaRotate = Vector3d.Zero,
                attachDeltaTranslate = Vector3d.Zero,
            });

        // 表示を更新
        RefreshViews(command.Presenter);

        // The new entry is the list's last element. With before set to null, undo removes it and
        // redo adds it back with the values captured now.
        return AttachUndoData.Push(toothInfo.attachInfos, toothInfo.attachInfos[^1], null);
    }
}

/// <summary>
/// One attachment edit on the attachment edits' undo/redo history: the tooth's attachment list, the
/// attachment, and copies of its values before and after the edit (null while it is not in the
/// list). Undo and redo put those values back on the same attachment, so the entries around it
/// still find it.
/// </summary>
public class AttachUndoData : IUndoRedoData
{
    private readonly List<TreatmentToothAttachInfo> _list;
    private readonly TreatmentToothAttachInfo _attach;
    private readonly TreatmentToothAttachInfo _before;
    private readonly TreatmentToothAttachInfo _after;

    /// <summary>
    /// _after is copied from the list as it is at this moment, so the entry must be built after the
    /// edit has been applied.
    /// </summary>
    private AttachUndoData(List<TreatmentToothAttachInfo> list, TreatmentToothAttachInfo attach, TreatmentToothAttachInfo before)
    {
        _list = list;
        _attach = attach;
        _before = before;
        _after = Copy(list, attach);
    }

    /// <summary>
    /// The attachment's values as they are now, or null when it is not in the list.
    /// </summary>
    public static TreatmentToothAttachInfo Copy(List<TreatmentToothAttachInfo> list, TreatmentToothAttachInfo attach)
    {
        return list.Contains(attach) ? TreatmentPlanHelper.CopyAttach(attach, new TreatmentToothAttachInfo()) : null;
    }

    /// <summary>
    /// Puts the edit on the history, with the attachment's values now as its after-edit state.
    /// </summary>
    public static UniTask Push(List<TreatmentToothAttachInfo> list, TreatmentToothAttachInfo attach, TreatmentToothAttachInfo before)
    {
        var data = new AttachUndoData(list, attach, before);
        var settings = ViewModelManager.Instance.GetViewModel<ViewOptionsViewModel>().AttachmentSettings;
        // Undo restores the before-edit values and redo restores the after-edit values on the same
        // object. The entry is filed under the attachment list's undo/redo id and goes through the
        // attachment settings' WithUndoRedoButtons.
        return CommandInvoker.InvokeCommand(settings.WithUndoRedoButtons(new UndoRedoCommand(
            AttachmentListViewModel.UndoRedoCommandID, data, _ => data.Restore(data._before), _ => data.Restore(data._after))));
    }

    /// <summary>
    /// Like a remove, the selection is cleared before the views are redrawn.
    /// </summary>
    private UniTask Restore(TreatmentToothAttachInfo values)
    {
        // Null means the attachment was absent in that state, so it is taken out. Otherwise its
        // values are copied back into the same object and it is appended if missing, which puts a
        // re-added attachment at the end of the list.
        if (values == null)
        {
            _list.Remove(_attach);
        }
        else
        {
            TreatmentPlanHelper.CopyAttach(values, _attach);
            if (!_list.Contains(_attach))
            {
                _list.Add(_attach);
            }
        }

        // Uses the first session here, because undo and redo have no command presenter to draw on.
        var presenter = SingletonBase<OrthoSessionManager>.Instance.GetFirst();
        if (presenter.Display.SelectedAttachments.Count > 0)
        {
            presenter.Display.NotifyClearSelection();
        }
        AttachEditCommandHandler.RefreshViews(presenter);
        return UniTask.CompletedTask;
    }
}

/// <summary>
/// 位置編集に入ったときのコマンド
/// </summary>
public class AttachMoveCommand : ViewCommandBase
{
    public AttachMoveInfo MoveInfo { get; private set; }

    public AttachMoveCommand(AttachMoveInfo adds)
    {
        MoveInfo = adds;
    }
}
