/*
 * Changes how the treatment view is shown: which jaws are visible, the camera angle, and whether
 * the layout is single, dual or multi view. A DisplayStateCommand carries either a jaw flag set
 * (ModelOnOff) or another change kind. Its handler fetches the shared TreatmentViewModel and
 * TreatmentPlanListViewModel from ViewModelManager and dispatches on that kind. Layout changes
 * write the view model toggles first, then push the screen layer, model type and view flags to the
 * presenter's context. They reset camera rotation and zoom only when the layout actually changes.
 */
using System;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using Talmero.App;
using Talmero.App.Logic;
using StringTables;

public class DisplayStateCommand : ViewCommandBase
{
    public ModelType ModelTypes { get; private set; }
    public DisplayStateChangeKind ChangeKind { get; private set; }
    
    /// <summary>
    /// Always produces a ModelOnOff command; modelTypes is a flag set, so Upper | Lower shows both
    /// jaws.
    /// </summary>
    public DisplayStateCommand(ModelType modelTypes)
    {
        ModelTypes = modelTypes;
        ChangeKind = DisplayStateChangeKind.ModelOnOff;
    }
    
    /// <summary>
    /// Used for every kind except ModelOnOff, which is rejected because it needs the jaw flags from
    /// the other constructor; ModelTypes keeps its default here.
    /// </summary>
    public DisplayStateCommand(DisplayStateChangeKind kind)
    {
        if (kind == DisplayStateChangeKind.ModelOnOff)
            throw new System.Exception(StringTable.GetString79());

        ChangeKind = kind;
    }
}

public class DisplayStateCommandHandler : ICommandHandler<DisplayStateCommand>
{
    /// <summary>
    /// Mirrors the flags onto the two jaw toggles before telling the context, so UI and render
    /// agree; e.g. ModelType.Upper turns the upper toggle on and the lower one off.
    /// </summary>
    private void SetModelState(DisplayStateCommand command, TreatmentViewModel treatmentViewModel)
    {
        treatmentViewModel.UpperJawToggle.IsOn = command.ModelTypes.HasFlag(ModelType.Upper);
        treatmentViewModel.LowerJawToggle.IsOn = command.ModelTypes.HasFlag(ModelType.Lower);

        command.Presenter.Context.SetModelType(command.ModelTypes);
    }
    
    private void SetCameraRotation(DisplayStateCommand command, TreatmentViewModel treatmentViewModel)
    {
        // In multi view the cameras keep the separate angles ShowMultiView gave them, so
        // view-direction commands are ignored.
        if (treatmentViewModel.MultiViewToggle.IsOn) return;
    
        CameraRotation r;
        switch (command.ChangeKind)
        {
            case DisplayStateChangeKind.ViewRight:
                r = CameraRotation.Right;
                break;
            case DisplayStateChangeKind.ViewFront:
                r = CameraRotation.Front;
                break;
            case DisplayStateChangeKind.ViewBack:
                r = CameraRotation.Back;
                break;
            case DisplayStateChangeKind.ViewLeft:
                r = CameraRotation.Left;
                break;
            case DisplayStateChangeKind.ViewBottom:
                r = CameraRotation.Bottom;
                break;
            case DisplayStateChangeKind.ViewTop:
                r = CameraRotation.Top;
                break;
            // Handle routes only the six view kinds here, so this is reached only if that routing
            // and this switch disagree.
            default:
                throw new Exception(string.Format(StringTable.GetString82(), command.ChangeKind));
        }
    
        foreach (var i in SingletonBase<TalmeroCameraManager>.Instance.AllCameraIter())
        {
            // Inactive cameras keep their previous rotation.
            if (i.Activated)
                i.SetCameraRotation(r);
        }
    }
    
    private void ShowSingleView(DisplayStateCommand command, TreatmentViewModel treatmentViewModel, TreatmentPlanListViewModel planListViewModel)
    {
        // The three layout methods share these guards: no change while the plan list is
        // interactable, or unless exactly one plan header is loaded.
        if (planListViewModel.InteractableToggle.IsOn)
        {
            TalmeroDebug.LogWarning(StringTable.GetString100());
            return;
        }

        if (planListViewModel.planHeaders.Count != 1)
        {
            TalmeroDebug.LogWarning(StringTable.GetString101());
            return;
        }

        // True only when neither dual nor multi view is on, that is, already in single view, so
        // rotation and zoom are reset only when switching in from dual or multi view.
        var isMulti = !(treatmentViewModel.DualViewToggle.IsOn || treatmentViewModel.MultiViewToggle.IsOn);

        treatmentViewModel.DualViewToggle.IsOn = false;
        treatmentViewModel.MultiViewToggle.IsOn = false;
        // Re-enables the view buttons and jaw toggles that multi view disables.
        UpdateEditButtons(treatmentViewModel, true);
        
        var modelState = planListViewModel.planHeaders[0];
        modelState.ScreenMode = SimulationViewModel.ScreenType.SingleView;
        command.Presenter.Context.SetScreenLayer(modelState.SelectedStepIndex);
        // Jaw visibility is rebuilt from the toggles, undoing the Upper | Lower that multi view
        // forces.
        command.Presenter.Context.SetModelType(GetModelOnOffState(treatmentViewModel));
        var renderTarget = command.Presenter.Context;
        var viewType = TreatmentHelpers.GetViewFlags(treatmentViewModel);
        renderTarget.ApplyStepToSlot(null, 1, viewType);
        
        // Only camera 0 is reset, to the front angle with the single-view zoom.
        if(!isMulti)
            SetRotationAndZoom(0, CameraRotation.Front,
                SingletonBase<CameraZoomController>.Instance.ResolveZoomForView(CameraZoomView.Single));
    }
    
    private void SetDualView(DisplayStateCommand command, TreatmentViewModel treatmentViewModel, TreatmentPlanListViewModel planListViewModel)
    {
        if (planListViewModel.InteractableToggle.IsOn)
        {
            TalmeroDebug.LogWarning(StringTable.GetString92());
            return;
        }

        if (planListViewModel.planHeaders.Count != 1)
        {
            TalmeroDebug.LogWarning(StringTable.GetString93());
            return;
        }

        var modelState = planListViewModel.planHeaders[0];

        // Dual view is refused unless the first step (index 0) is selected.
        if (modelState.SelectedStepIndex != 0)
        {
            TalmeroDebug.LogWarning(StringTable.GetString94());
            return;
        }

        // Captured before the toggle is forced on, so sending DualView again while already in dual
        // view keeps the current camera angle and zoom.
        var isDual = treatmentViewModel.DualViewToggle.IsOn;

        treatmentViewModel.DualViewToggle.IsOn = true;
        treatmentViewModel.MultiViewToggle.IsOn = false;
        UpdateEditButtons(treatmentViewModel, true);
        
        modelState.ScreenMode = SimulationViewModel.ScreenType.DualView;
        command.Presenter.Context.SetScreenLayer(modelState.SelectedStepIndex);
        command.Presenter.Context.SetModelType(GetModelOnOffState(treatmentViewModel));
        var renderTarget = command.Presenter.Context;

        // The Collision flag is cleared in dual view, whatever the model's toggles say.
        var viewType = TreatmentHelpers.GetViewFlags(treatmentViewModel) & (~ViewType.Collision);
        // Slot 1 gets the first step's info; with an empty step list it gets null, as in single
        // view.
        TreatmentStepInfo stepInfo = modelState.Steps.Count > 0 ? modelState.Steps[0].StepInfo : null;
        renderTarget.ApplyStepToSlot(stepInfo, 1, viewType);
        if(!isDual)
            SetRotationAndZoom(0, CameraRotation.Front,
                SingletonBase<CameraZoomController>.Instance.ResolveZoomForView(CameraZoomView.Dual));
    }
    
    private ModelType GetModelOnOffState(TreatmentViewModel treatmentViewModel)
    {
        // Starts empty and ORs in each jaw whose toggle is on: both on gives Upper | Lower,
        // neither leaves Unknown.
        ModelType type = ModelType.Unknown;

        if (treatmentViewModel.UpperJawToggle.IsOn)
        {
            type |= ModelType.Upper;
        }
    
        if (treatmentViewModel.LowerJawToggle.IsOn)
        {
            type |= ModelType.Lower;
        }
        
        return type;
    }
    
    private void ShowMultiView(DisplayStateCommand command, TreatmentViewModel treatmentViewModel, TreatmentPlanListViewModel planListViewModel)
    {
        if (planListViewModel.InteractableToggle.IsOn)
        {
            TalmeroDebug.LogWarning(StringTable.GetString103());
            return;
        }

        if (planListViewModel.planHeaders.Count != 1)
        {
            TalmeroDebug.LogWarning(StringTable.GetString104());
            return;
        }

        // Multi view is also refused while the Edit button is active.
        if (planListViewModel.ActiveButton == ButtonType.Edit)
        {
            TalmeroDebug.LogWarning(StringTable.GetString105());
            return;
        }

        var isMulti = treatmentViewModel.MultiViewToggle.IsOn;

        treatmentViewModel.DualViewToggle.IsOn = false;
        treatmentViewModel.MultiViewToggle.IsOn = true;
        // View buttons and jaw toggles are disabled in multi view; single and dual view turn them
        // back on.
        UpdateEditButtons(treatmentViewModel, false);
        
        var modelState = planListViewModel.planHeaders[0];
        modelState.ScreenMode = SimulationViewModel.ScreenType.MultiView;
        var renderTarget = command.Presenter.Context;
        var viewType = TreatmentHelpers.GetViewFlags(treatmentViewModel);
        renderTarget.ApplyStepToSlot(null, 1, viewType);
        // Uses SetJawLayer where single and dual view use SetScreenLayer.
        command.Presenter.Context.SetJawLayer(modelState.SelectedStepIndex);
        // Both jaws are forced visible in the context without touching the jaw toggles, which
        // single or dual view later read back.
        command.Presenter.Context.SetModelType(ModelType.Upper | ModelType.Lower);
        if (!isMulti)
        {
            // One zoom is shared by cameras 0 to 4, which get left, front, right, bottom and top
            // views; any index the manager lacks is skipped.
            var zoom = SingletonBase<CameraZoomController>.Instance.ResolveZoomForView(CameraZoomView.Multi);
            SetRotationAndZoom(0, CameraRotation.Left, zoom);
            SetRotationAndZoom(1, CameraRotation.Front, zoom);
            SetRotationAndZoom(2, CameraRotation.Right, zoom);
            SetRotationAndZoom(3, CameraRotation.Bottom, zoom);
            SetRotationAndZoom(4, CameraRotation.Top, zoom);
        }
    }

    private void UpdateEditButtons(TreatmentViewModel treatmentViewModel, bool interactable)
    {
        treatmentViewModel.BottomViewButton.Interactable = interactable;
        treatmentViewModel.TopViewButton.Interactable = interactable;
        treatmentViewModel.FrontViewButton.Interactable = interactable;
        treatmentViewModel.BackViewButton.Interactable = interactable;
        treatmentViewModel.RightViewButton.Interactable = interactable;
        treatmentViewModel.LeftViewButton.Interactable = interactable;
        treatmentViewModel.UpperJawToggle.Interactable = interactable;
        treatmentViewModel.LowerJawToggle.Interactable = interactable;
    }

    private void SetRotationAndZoom(int cameraIndex, CameraRotation rotation, float zoom)
    {
        ITalmeroCamera camera = SingletonBase<TalmeroCameraManager>.Instance.GetCamera(cameraIndex);
        // A missing camera index is skipped silently rather than throwing.
        if (camera == null)
            return;

        camera.OrthographicSize = zoom;
        camera.SetCameraRotation(rotation);
    }

    public UniTask Handle(DisplayStateCommand command)
    {
        var treatmentVM = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>();
        var planListVM = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>();

        // Unknown kinds only log a warning; nothing is thrown and no state changes.
        switch (command.ChangeKind)
        {
            case DisplayStateChangeKind.ModelOnOff:
                SetModelState(command, treatmentVM);
                break;
            case DisplayStateChangeKind.ViewRight:
            case DisplayStateChangeKind.ViewFront:
            case DisplayStateChangeKind.ViewBack:
            case DisplayStateChangeKind.ViewLeft:
            case DisplayStateChangeKind.ViewBottom:
            case DisplayStateChangeKind.ViewTop:
                SetCameraRotation(command, treatmentVM);
                break;
            case DisplayStateChangeKind.SingleView:
                ShowSingleView(command, treatmentVM, planListVM);
                break;
            case DisplayStateChangeKind.DualView:
                SetDualView(command, treatmentVM, planListVM);
                break;
            case DisplayStateChangeKind.MultiView:
                ShowMultiView(command, treatmentVM, planListVM);
                break;
            default:
                TalmeroDebug.LogWarning(string.Format(StringTable.GetString102(), command.ChangeKind));
                break;
        }

        // All branches run synchronously, so an already completed task is returned.
        return UniTask.CompletedTask;
    }
}
