/*
 * Runs the edit commands of the treatment plan list: each command's edit type is routed to
 * starting an edit, switching between movement and attachment editing, accepting, cancelling or
 * deleting a plan. Starting an edit either builds a new child plan from the active plan (Create)
 * or reopens its existing child and keeps its last attach and primary steps (Edit). It then locks
 * the plan list, hooks the selection and jaw-toggle handlers, and applies the view chosen in the
 * view options. The edit mode, type, plan item and saved steps live in this handler's fields
 * between commands, so accept and cancel read the plan saved when the edit started. EditFinish
 * releases the locks and handlers and clears that state.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using StringTables;

public class PlanEditCommandHandler : ICommandHandler<PlanEditCommand>
{
    /// <summary>
    /// Every edit type is refused while the list's interactable toggle is on; the error is logged
    /// and nothing else happens.
    /// </summary>
    public async UniTask Handle( PlanEditCommand command )
    {
        ///----- キャンバスを取得
        TreatmentPlanListViewModel vm = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>();
        if ( vm.InteractableToggle.IsOn )
        {
            TalmeroDebug.LogError( StringTable.GetString206() );
            return;
        }

        ///----- 操作
        switch ( command.EditType )
        {
            case ViewerEditType.EditStart:
                await EditPlan( command.Presenter, command.Plan, vm );
                break;

            // A view switch only takes effect inside a running edit, because EditView returns
            // early when no plan item or edit mode is stored.
            case ViewerEditType.EditChangeMovements:
                await EditView( command.Presenter, EditType.Movements );
                break;

            case ViewerEditType.EditChangeAttachments:
                await EditView( command.Presenter, EditType.Attachments );
                break;

            case ViewerEditType.EditAccept:
                await EditPlanAccept( command.Presenter, vm );
                break;

            case ViewerEditType.EditCancel:
                await EditPlanCancel( command.Presenter, vm );
                break;

            case ViewerEditType.Delete:
                await EditPlanDelete( command.Presenter, vm, command.Plan );
                break;

            // An unknown edit type is logged with its value and otherwise ignored.
            default:
                TalmeroDebug.LogError( string.Format( StringTable.GetString207(), command.EditType ) );
                break;
        }
    }

    /// <summary>
    /// These fields carry one edit session across separate Handle calls. EditStart sets the mode
    /// and plan item, EditView sets the type, and EditFinish resets all five.
    /// </summary>
    private EditMode m_currentEditMode = EditMode.None;
    private EditType m_currentEditType = EditType.None;
    private TreatmentPlanItemViewModel m_currentEditPlanItem = null;
    /// <summary>
    /// Set only on the Edit path of EditPlan; EditPlanCancel writes them back into the plan to undo
    /// the edit's changes.
    /// </summary>
    private TreatmentStepInfo m_currentEditAttachStepInfo = null;
    private TreatmentStepInfo m_currentEditPrimaryStepInfo = null;
    /// <summary>
    /// Both controllers are reused across edits; EditView decides which one accepts input.
    /// </summary>
    private readonly AttachController m_attachController = new AttachController();
    private readonly ToothEditController m_toothEditController = new ToothEditController();

    /// <summary>
    /// Only the plan currently active in the list can be edited; a null item or any other plan is
    /// logged and rejected.
    /// </summary>
    private async UniTask EditPlan( OrthoSession data, TreatmentPlanItemViewModel item, TreatmentPlanListViewModel vm )
    {
        TreatmentPlanItemViewModel activePlan = vm.GetActivePlan();
        if ( item == null || activePlan != item )
        {
            TalmeroDebug.LogError( StringTable.GetString204() );
            return;
        }

        // The progress spinner is only started on the Create path, so runProgress records whether
        // it must be ended.
        EditMode mode = GetEditMode( item, vm );
        bool runProgress = false;
        ProgressOverlay progressVM = SingletonBase<ViewModelManager>.Instance.GetViewModel<ProgressOverlay>();
        TreatmentPlanItemViewModel targetPlanItem;
        if ( mode == EditMode.Create )
        {
            progressVM.BeginBusy( ProgressStyle.Spinner4 );
            runProgress = true;
            TreatmentPlanInfo newPlan = TreatmentPlanHelper.CreateViewerPlan( item.PlanInfo );
            TreatmentPlanHelper.InsertAttachStepSorted( newPlan );
            // The index is set from the count before Add, so with three plans the new plan gets
            // index 3, matching the position Add gives it.
            newPlan.SetIndex( data.TreatmentData.PlanList.Count );
            newPlan.SetParentData( data.TreatmentData );
            data.TreatmentData.PlanList.Add( newPlan );
            // The view manager is reloaded before the list view model inserts the item, so the
            // view never shows a plan whose steps it has not prepared.
            await data.Context.ReloadTreatmentAsync();
            targetPlanItem = vm.InsertPlan( newPlan, item );
        }
        else if ( mode == EditMode.Edit )
        {
            // When the active item is the parent, the edit moves to its child plan; if no child is
            // found the edit does not start.
            if ( !item.HasParent )
            {
                item = vm.FindPlanByParent( item );
            }
            if ( item == null )
            {
                return;
            }
            targetPlanItem = item;
            // Both steps are taken before InsertAttachStepSorted changes the plan, so a cancel can
            // restore the state from before the edit.
            m_currentEditAttachStepInfo = TreatmentPlanHelper.GetLastAttachStep( item.PlanInfo );
            m_currentEditPrimaryStepInfo = TreatmentPlanHelper.GetLastPrimaryStepClone( item.PlanInfo );
            TreatmentPlanHelper.InsertAttachStepSorted( item.PlanInfo );
        }
        else
        {
            // GetEditMode returns only Create or Edit, so this branch only logs and leaves.
            TalmeroDebug.LogError( string.Format( StringTable.GetString205(), mode ) );
            if ( runProgress )
            {
                progressVM.EndBusy();
            }
            return;
        }

        // The order matters: the plan is activated and shown in single view first, then EditStart
        // stores the mode and plan item, and only after that can ApplyCurrentEditType run, since
        // EditView returns early while they are unset.
        await CommandInvoker.InvokeCommand( targetPlanItem.CreateActionCommand() );
        await CommandInvoker.InvokeCommand( new DisplayStateCommand( DisplayStateChangeKind.SingleView ) );
        // This runs before EditStart stores the plan item, so on a fresh edit it notifies with no
        // step.
        UpdateStepSelection( data.Display );
        await EditStart( data, vm, mode, targetPlanItem );
        await ApplyCurrentEditType( data );
        if ( runProgress )
        {
            progressVM.EndBusy();
        }
    }

    /// <summary>
    /// Returns Edit when the item is a child plan or when any plan in the list has it as parent,
    /// and Create otherwise. For a parent A with child B, both A and B give Edit; a lone plan A
    /// gives Create.
    /// </summary>
    private EditMode GetEditMode( TreatmentPlanItemViewModel item, TreatmentPlanListViewModel vm )
    {
        if ( item.HasParent )
        {
            return EditMode.Edit;
        }
        foreach ( TreatmentPlanItemViewModel plan in vm.plans )
        {
            if ( plan.HasParent && plan.ParentPlan == item )
            {
                return EditMode.Edit;
            }
        }
        return EditMode.Create;
    }

    /// <summary>
    /// 編集開始/開始シーケンス
    /// </summary>
    private UniTask EditStart( OrthoSession data, TreatmentPlanListViewModel vm, EditMode mode, TreatmentPlanItemViewModel targetItem )
    {
        //----- 前準備
        vm.ActiveButton = Talmero.App.Logic.ButtonType.Edit;
        // During an edit the list is locked, every plan toggle is turned off and auto-play is
        // disabled; EditFinish reverses each of these.
        vm.InteractableToggle.Interactable = false;

        foreach ( TreatmentPlanItemViewModel item in vm.plans )
        {
            item.PlanToggleButton.IsOn = false;
            item.PlanHeader.AutoPlayToggle.Interactable = false;
        }

        // EditView relies on these two values and returns early while either is unset.
        m_currentEditMode = mode;
        m_currentEditPlanItem = targetItem;
        SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>().Visible = true;

        //----- イベント登録
        TreatmentViewModel treatmentVm = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>();
        treatmentVm.MultiViewToggle.Interactable = false;

        // Removing before adding keeps a second edit start from attaching the handler twice.
        data.Display.SelectionChanged -= OnSelectionChanged;
        data.Display.SelectionChanged += OnSelectionChanged;

        treatmentVm.UpperJawToggle.PropertyChanged -= UpperToggleChanged;
        treatmentVm.UpperJawToggle.PropertyChanged += UpperToggleChanged;
        treatmentVm.LowerJawToggle.PropertyChanged -= LowerToggleChanged;
        treatmentVm.LowerJawToggle.PropertyChanged += LowerToggleChanged;

        // These commands are not awaited; EditStart returns a completed task without waiting for
        // them.
        CommandInvoker.InvokeCommand( new ChangeCanvasCommand( CanvasName.Gizmo, true ) ).Forget();
        CommandInvoker.InvokeCommand( new ChangeCanvasCommand( CanvasName.EditIPR, true ) ).Forget();
        CommandInvoker.InvokeCommand( new EditIprCommand( EditIPRActionType.Toggle ) ).Forget();
        return UniTask.CompletedTask;
    }

    /// <summary>
    /// 編集開始/終了シーケンス
    /// </summary>
    private void EditFinish( OrthoSession data, TreatmentPlanListViewModel vm )
    {
        //----- 後片付け
        vm.ActiveButton = IsAnyItemVisibility( vm ) ? Talmero.App.Logic.ButtonType.SelectWithApprove : Talmero.App.Logic.ButtonType.Select;
        // The active button was just set to SelectWithApprove when any plan in the list still has
        // a parent, and to Select otherwise.
        vm.InteractableToggle.Interactable = true;

        // After this reset, view-switch commands do nothing until the next edit start.
        m_currentEditType = EditType.None;
        m_currentEditMode = EditMode.None;
        m_currentEditPlanItem = null;
        m_currentEditAttachStepInfo = null;
        m_currentEditPrimaryStepInfo = null;

        SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>().Visible = false;

        foreach ( TreatmentPlanItemViewModel item in vm.plans )
        {
            item.PlanHeader.AutoPlayToggle.Interactable = true;
            item.PlanToggleButton.IsOn = true;
        }

        //----- イベント登録削除
        TreatmentViewModel treatmentVm = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>();
        treatmentVm.MultiViewToggle.Interactable = true;
        treatmentVm.DualViewToggle.Interactable = true;

        // From here on, selection changes in the display no longer reach this handler.
        data.Display.SelectionChanged -= OnSelectionChanged;
        data.Display.ResetAndDeactivate();

        treatmentVm.UpperJawToggle.PropertyChanged -= UpperToggleChanged;
        treatmentVm.LowerJawToggle.PropertyChanged -= LowerToggleChanged;

        CommandInvoker.InvokeCommand( new ChangeCanvasCommand( CanvasName.Gizmo, false ) ).Forget();
        CommandInvoker.InvokeCommand( new EditIprCommand( EditIPRActionType.Clear ) ).Forget();
        CommandInvoker.InvokeCommand( new ChangeCanvasCommand( CanvasName.EditIPR, false ) ).Forget();
        // The attachment edits' history ends with the edit, so an undo never reaches into the next one.
        AttachmentListViewModel attachments = SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>().AttachmentSettings;
        CommandInvoker.InvokeCommand( attachments.WithUndoRedoButtons( new UndoRedoCommand( AttachmentListViewModel.UndoRedoCommandID, UndoRedoCommand.Type.ClearStack ) ) ).Forget();
    }

    /// <summary>
    /// Returns true at the first plan that has a parent; an empty list gives false.
    /// </summary>
    private bool IsAnyItemVisibility( TreatmentPlanListViewModel vm )
    {
        foreach ( TreatmentPlanItemViewModel item in vm.plans )
        {
            if ( item.HasParent )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The new toggle state is read from the sender, and the selector is taken from the first
    /// session rather than from the edit's session.
    /// </summary>
    private void UpperToggleChanged( object sender, string e )
    {
        ToothGizmoViewModel2 toothGizmo = SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothGizmoViewModel2>();
        AttachGizmo attachGizmo = SingletonBase<ViewModelManager>.Instance.GetViewModel<AttachGizmo>();
        bool flag = ( sender as TalmeroToggleVM ).IsOn;
        ToothSelector selection = SingletonBase<OrthoSessionManager>.Instance.GetFirst().Display;
        UpdateToothFocus( toothGizmo, selection, ModelType.Upper, flag );
        UpdateAttachFocus( attachGizmo, selection, ModelType.Upper, flag );
    }

    private void LowerToggleChanged( object sender, string e )
    {
        ToothGizmoViewModel2 toothGizmo = SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothGizmoViewModel2>();
        AttachGizmo attachGizmo = SingletonBase<ViewModelManager>.Instance.GetViewModel<AttachGizmo>();
        bool flag = ( sender as TalmeroToggleVM ).IsOn;
        ToothSelector selection = SingletonBase<OrthoSessionManager>.Instance.GetFirst().Display;
        UpdateToothFocus( toothGizmo, selection, ModelType.Lower, flag );
        UpdateAttachFocus( attachGizmo, selection, ModelType.Lower, flag );
    }

    /// <summary>
    /// Acts only when exactly one tooth is selected and it belongs to the toggled jaw. Turning the
    /// jaw on refreshes the step selection; turning it off applies the selection copy with null.
    /// For example, a selected lower tooth ignores changes to the upper toggle.
    /// </summary>
    private void UpdateToothFocus( ToothGizmoViewModel2 gizmo, ToothSelector selection, ModelType type, bool on )
    {
        if ( gizmo.SelectedTeeth.Count != 1 ) return;
        if ( gizmo.SelectedTeeth[0].Jaw != type ) return;
        if ( on )
        {
            UpdateStepSelection( selection );
            return;
        }
        gizmo.ApplyToothSelectionCopy( selection, null );
    }

    /// <summary>
    /// Same rule for attachments: only the current attach source's tooth in the toggled jaw is
    /// affected, and nothing happens without an attach source.
    /// </summary>
    private void UpdateAttachFocus( AttachGizmo gizmo, ToothSelector selection, ModelType type, bool on )
    {
        if ( gizmo.CurrentAttachSource == null || gizmo.CurrentAttachSource.SelectedTooth.Jaw != type ) return;
        if ( on )
        {
            UpdateStepSelection( selection );
            return;
        }
        gizmo.ShowForSelection( selection, null );
    }

    /// <summary>
    /// 編集モード終了のシーケンス
    /// </summary>
    private async UniTask EditPlanAccept( OrthoSession data, TreatmentPlanListViewModel vm )
    {
        // The plan item is read before EditFinish clears the field, so the final action command
        // still has the plan to show.
        TreatmentPlanItemViewModel planItem = m_currentEditPlanItem;
        // Removes the empty attach step at the end of the plan, such as one inserted when the edit
        // started.
        TreatmentPlanHelper.RemoveEmptyAttachStepLast( planItem.PlanInfo );
        EditFinish( data, vm );
        await CommandInvoker.InvokeCommand( planItem.CreateActionCommand() );
    }

    /// <summary>
    /// 編集モード終了のシーケンス
    /// </summary>
    private async UniTask EditPlanCancel( OrthoSession data, TreatmentPlanListViewModel vm )
    {
        // Read before EditFinish clears the field, for the same reason as in accept.
        TreatmentPlanItemViewModel planItem = m_currentEditPlanItem;
        // A cancelled Create deletes the new child plan. A cancelled Edit writes the saved primary
        // and attach steps back into the plan, drops the trailing empty attach step, and shows the
        // plan at its last step. EditFinish runs in both cases.
        if ( m_currentEditMode == EditMode.Create )
        {
            await DeletePlan( data, vm, planItem );
        }
        else if ( m_currentEditMode == EditMode.Edit )
        {
            TreatmentPlanHelper.CopyStepDataToStatusSteps( planItem.PlanInfo, m_currentEditPrimaryStepInfo, m_currentEditAttachStepInfo );
            TreatmentPlanHelper.RemoveEmptyAttachStepLast( planItem.PlanInfo );
            await CommandInvoker.InvokeCommand( planItem.CreateActionCommand() );
            await CommandInvoker.InvokeCommand( planItem.PlanHeader.Steps.Last().CreateStepAction() );
        }
        EditFinish( data, vm );
    }

    /// <summary>
    /// The first view toggle takes priority over the second; with neither on, the type is None and
    /// both inputs are turned off.
    /// </summary>
    private async UniTask ApplyCurrentEditType( OrthoSession data )
    {
        ViewOptionsViewModel options = SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>();
        EditType type = EditType.None;
        if ( options.FirstViewToggle.IsOn )
        {
            type = EditType.Movements;
        }
        else if ( options.SecondViewToggle.IsOn )
        {
            type = EditType.Attachments;
        }
        await EditView( data, type );
    }

    /// <summary>
    /// 編集モードの移動量/アタッチメント変更シーケンス
    /// </summary>
    private async UniTask EditView( OrthoSession data, EditType type )
    {
        // Asking again for the type already active does nothing, as does any call outside an edit.
        if ( m_currentEditType == type || m_currentEditPlanItem == null || m_currentEditMode == EditMode.None )
        {
            return;
        }

        data.Display.ResetAndDeactivate();

        // Before selection begins, the display moves to the plan's last Transform step, found by
        // scanning from the end.
        await CommandInvoker.InvokeCommand( FindLastStep( m_currentEditPlanItem, TreatmentStepType.Transform ).CreateStepAction() );

        ViewOptionsViewModel options = SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>();
        // The view option toggles are set from the type, so they match it even when the change
        // came from a command.
        options.FirstViewToggle.IsOn = type == EditType.Movements;
        options.SecondViewToggle.IsOn = type == EditType.Attachments;

        // Movements turns tooth input on and attachment move input off, Attachments does the
        // reverse, and None turns both off.
        if ( type == EditType.Movements )
        {
            data.Display.BeginToothSelect( m_currentEditPlanItem.PlanHeader.SelectedStepIndex );
            // ToothSelector has no measurement-text, movement-text or warp display, and nothing in
            // this program draws them, so these three calls are left out.
            // data.Display.ShowMeasurementText( true );
            // data.Display.ShowMovementText( true );
            // data.Display.ShowWarpAction( true );
            m_toothEditController.SetMovementSettingsSource( options.MovementSettings );
            m_toothEditController.ActivateToothInput( m_currentEditPlanItem.PlanHeader.SelectedStepIndex );
            m_attachController.DisableMoveInput();
        }
        else if ( type == EditType.Attachments )
        {
            data.Display.BeginAttachSelect( m_currentEditPlanItem.PlanHeader.SelectedStepIndex );
            // ToothSelector has no measurement-text, movement-text or warp display, and nothing in
            // this program draws them, so these three calls are left out.
            // data.Display.ShowMeasurementText( true );
            // data.Display.ShowMovementText( false );
            // data.Display.ShowWarpAction( false );
            m_attachController.SetViewModel( options.AttachmentSettings );
            m_toothEditController.DeactivateToothInput();
            m_attachController.EnableMoveInput();
        }
        else
        {
            data.Display.ResetAndDeactivate();
            m_toothEditController.DeactivateToothInput();
            m_attachController.DisableMoveInput();
        }
        UpdateSelectionPreview( data.Display );
        // The type is stored only at the end, and the guard at the top compares against it.
        m_currentEditType = type;
    }

    /// <summary>
    /// Scans from the last step back. With step statuses [Transform, Attach, Transform, Attach], it
    /// returns the step at index 2. It returns null when no step matches.
    /// </summary>
    private TreatmentStepViewModel FindLastStep( TreatmentPlanItemViewModel item, TreatmentStepType type )
    {
        for ( int i = item.PlanHeader.Steps.Count - 1; i >= 0; i-- )
        {
            TreatmentStepViewModel step = item.PlanHeader.Steps[i];
            if ( step.StepInfo.stepStatus == type )
            {
                return step;
            }
        }
        return null;
    }

    /// <summary>
    /// Logs the first selected tooth or attachment, then refreshes the preview, the tooth chart and
    /// the step selection in that order.
    /// </summary>
    private void OnSelectionChanged( ToothSelector selection )
    {
        if ( selection.Mode == ToothSelector.SelectMode.Tooth )
        {
            TalmeroDebug.Log( string.Format( StringTable.GetString210(), selection.SelectedTeeth.FirstOrDefault() ) );
        }
        else if ( selection.Mode == ToothSelector.SelectMode.Attach )
        {
            TalmeroDebug.Log( string.Format( StringTable.GetString211(), selection.SelectedAttachments.FirstOrDefault() ) );
        }
        UpdateSelectionPreview( selection );
        UpdateToothChartSelection( selection );
        UpdateStepSelection( selection );
    }

    /// <summary>
    /// In tooth mode the preview uses the step of the plan's selected row. In attach mode it uses
    /// only the first selected attachment, or null when none is selected. Any other mode changes
    /// nothing.
    /// </summary>
    private void UpdateSelectionPreview( ToothSelector selection )
    {
        ViewOptionsViewModel options = SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>();
        if ( options == null )
        {
            TalmeroDebug.LogWarning( StringTable.GetString208() );
            return;
        }

        if ( selection.Mode == ToothSelector.SelectMode.Tooth )
        {
            List<ToothId> teeth = selection.SelectedTeeth.ToList();
            TreatmentStepViewModel step = m_currentEditPlanItem.FindSelectedRow();
            TreatmentPlanHelper.ShowToothSelectionPreview( options.MovementSettings, step.StepInfo, teeth );
            return;
        }
        if ( selection.Mode == ToothSelector.SelectMode.Attach )
        {
            List<ToothRenderData> attachments = selection.SelectedAttachments.ToList();
            TreatmentPlanHelper.UpdateAttachFieldState( options.AttachmentSettings, attachments.FirstOrDefault() );
        }
    }

    /// <summary>
    /// Every chart toggle is cleared first, then only the selected teeth are set. Ids with no view
    /// model in the chart are skipped.
    /// </summary>
    private void UpdateToothChartSelection( ToothSelector selection )
    {
        ToothChartViewModel chart = SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothChartViewModel>();
        if ( chart == null )
        {
            TalmeroDebug.LogWarning( StringTable.GetString214() );
            return;
        }

        foreach ( KeyValuePair<ToothId, ToothViewModel> pair in chart.ToothViewModels )
        {
            pair.Value.SelectionToggle.IsOn = false;
        }
        foreach ( ToothId id in selection.SelectedTeeth )
        {
            ToothViewModel tooth = chart.GetToothViewModel( id );
            if ( tooth != null )
            {
                tooth.SelectionToggle.IsOn = true;
            }
        }
    }

    /// <summary>
    /// Without a plan in edit, listeners are notified with a null step.
    /// </summary>
    private void UpdateStepSelection( ToothSelector selection )
    {
        if ( m_currentEditPlanItem == null )
        {
            TreatmentPlanHelper.NotifyStepRefreshed( selection, null );
            return;
        }
        TreatmentStepViewModel step = m_currentEditPlanItem.FindSelectedRow();
        TreatmentPlanHelper.NotifyStepRefreshed( selection, step.StepInfo );
    }

    /// <summary>
    /// 編集モードの削除シーケンス
    /// </summary>
    private async UniTask EditPlanDelete( OrthoSession data, TreatmentPlanListViewModel vm, TreatmentPlanItemViewModel item )
    {
        // The plan is deleted only when the message box returns 1; any other result leaves it in
        // place.
        ResultMessageBox messageBox = MessageBoxFactory.CreateResultMessageBox();
        messageBox.SetInformation( StringTable.GetString144(), StringTable.GetString202() );
        messageBox.SetButtonText( 1, StringTable.GetString144(), StringTable.GetString151() );
        messageBox.SetButtonText( 2, StringTable.GetString144(), StringTable.GetString203() );
        int result = await messageBox.WaitForResult();
        if ( result == 1 )
        {
            await DeletePlan( data, vm, item );
        }
    }

    /// <summary>
    /// Only child plans can be deleted; a plan without a parent is logged and kept.
    /// </summary>
    private async UniTask DeletePlan( OrthoSession data, TreatmentPlanListViewModel vm, TreatmentPlanItemViewModel item )
    {
        if ( !item.HasParent || item.ParentPlan == null )
        {
            TalmeroDebug.LogError( StringTable.GetString201() );
            return;
        }
        // If the plan being removed is the selected one, the parent plan's action command runs
        // first, before the removal.
        if ( item.IsSelected )
        {
            await CommandInvoker.InvokeCommand( item.ParentPlan.CreateActionCommand() );
        }
        vm.RemovePlan( item.PlanInfo );
        data.TreatmentData.PlanList.Remove( item.PlanInfo );
        // The plan is removed from both the view model and the patient list before it is disposed,
        // and only then is the view manager reloaded.
        item.PlanInfo.Dispose();
        // Unlike the Create path, this reload is synchronous and is not awaited.
        data.Context.ReloadTreatment();
        // The button is recomputed after removal: if that plan was the only child, it falls back
        // to Select.
        vm.ActiveButton = IsAnyItemVisibility( vm ) ? Talmero.App.Logic.ButtonType.SelectWithApprove : Talmero.App.Logic.ButtonType.Select;
    }

    /// <summary>
    /// None means no edit session is in progress; Create and Edit decide what cancel does.
    /// </summary>
    private enum EditMode
    {
        None = 0,
        Create = 1,
        Edit = 2,
    }

    /// <summary>
    /// None means neither tooth editing nor attachment editing accepts input.
    /// </summary>
    private enum EditType
    {
        None = 0,
        Movements = 1,
        Attachments = 2,
    }
}
