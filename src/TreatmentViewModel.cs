/*
 * Backs the treatment screen's controls. Each button, toggle and the model-view dropdown is given
 * a factory that builds a display, function or action command for it. Toggle factories negate the
 * toggle's current IsOn, so the command carries the opposite of the state read when it is built.
 * Header keys reach the same factories through OnButtonClicked, which acts only while the matching
 * control is interactable. OnNavigationKeyClicked moves the shown step across stages and plans.
 * The Activate and Deactivate methods register and switch handlers on named input entries, and the
 * constructor activates the header and navigation entries straight away.
 */
using System.Linq;
using Cysharp.Threading.Tasks;

using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

using StringTables;

public class TreatmentViewModel : TalmeroViewModel
{
    /// <summary>
    /// Both jaw toggles start on, and each jaw factory reads both toggles, so these starting values
    /// decide the first ModelType a jaw click sends.
    /// </summary>
    public readonly TalmeroToggleVM UpperJawToggle = new TalmeroToggleVM
    {
        IsOn = true
    };
    public readonly TalmeroToggleVM LowerJawToggle = new TalmeroToggleVM
    {
        IsOn = true
    };
    /** <summary> Viewport 보기 : Bottom </summary> */
    public readonly TalmeroButtonVM BottomViewButton = new TalmeroButtonVM
    {
    };
    /** <summary> Viewport 보기 : Top </summary> */
    public readonly TalmeroButtonVM TopViewButton = new TalmeroButtonVM
    {
    };
    /** <summary> Viewport 보기 : Right </summary> */
    public readonly TalmeroButtonVM RightViewButton = new TalmeroButtonVM
    {
    };
    /** <summary> Viewport 보기 : Front </summary> */
    public readonly TalmeroButtonVM FrontViewButton = new TalmeroButtonVM
    {
    };
    /** <summary> Viewport 보기 : Back </summary> */
    public readonly TalmeroButtonVM BackViewButton = new TalmeroButtonVM
    {
    };
    /** <summary> Viewport 보기 : Left </summary> */
    public readonly TalmeroButtonVM LeftViewButton = new TalmeroButtonVM
    {
    };
    public readonly TalmeroToggleVM MultiViewToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroToggleVM DualViewToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroToggleVM IprToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroToggleVM AttachmentToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroToggleVM TeethMovementToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroToggleVM PonticToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroToggleVM OcclusionToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroToggleVM UneruptedToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroDropdownVM ModelViewDropdown = new TalmeroDropdownVM
    {
    };
    public readonly TalmeroButtonVM SettingsButton = new TalmeroButtonVM
    {
    };
    public readonly TalmeroToggleVM SettingsPanelToggle = new TalmeroToggleVM
    {
    };
    public readonly TalmeroButtonVM AppInfoButton = new TalmeroButtonVM
    {
    };
    public readonly TalmeroButtonVM ThemePanelButton = new TalmeroButtonVM
    {
    };
    public TreatmentViewModel()
    {
        // Each control gets the factory that builds its command, and OnButtonClicked reuses the
        // same factories so keys and clicks produce identical commands.
        UpperJawToggle.clickCommandFunc = UpperJawToggleClickCommand;
        LowerJawToggle.clickCommandFunc = LowerJawToggleClickCommand;
        BottomViewButton.clickCommandFunc = BottomViewButtonClickCommand;
        TopViewButton.clickCommandFunc = TopViewButtonClickCommand;
        RightViewButton.clickCommandFunc = RightViewButtonClickCommand;
        FrontViewButton.clickCommandFunc = FrontViewButtonClickCommand;
        BackViewButton.clickCommandFunc = BackViewButtonClickCommand;
        LeftViewButton.clickCommandFunc = LeftViewButtonClickCommand;
        MultiViewToggle.clickCommandFunc = MultiViewToggleClickCommand;
        DualViewToggle.clickCommandFunc = DualViewToggleClickCommand;
        IprToggle.clickCommandFunc = IprToggleClickCommand;
        AttachmentToggle.clickCommandFunc = AttachmentToggleClickCommand;
        TeethMovementToggle.clickCommandFunc = TeethMovementToggleClickCommand;
        PonticToggle.clickCommandFunc = PonticToggleClickCommand;
        OcclusionToggle.clickCommandFunc = OcclusionToggleClickCommand;
        UneruptedToggle.clickCommandFunc = UneruptedToggleClickCommand;
        SettingsButton.clickCommandFunc = SettingsButtonClickCommand;
        AppInfoButton.clickCommandFunc = AppInfoButtonClickCommand;
        ThemePanelButton.clickCommandFunc = ThemePanelButtonClickCommand;
        // Item 0 is selected before itemClickedCommand is attached, so the initial pick is made
        // while no click handler is set.
        TreatmentHelpers.PopulateStandardItems(ModelViewDropdown);
        ModelViewDropdown.SetSelectedItem(0);
        ModelViewDropdown.itemClickedCommand = GetDropdownClickedCommand;
        // The header's function keys reach OnButtonClicked from the start; the key mapper's
        // handler is registered under this entry.
        ActivateFifthInput();
        ActivateNavigationInput();
    }

    /// <summary>
    /// Starts at ModelType.Unknown with no bits set and ORs in the jaws to show. Lower stays while
    /// its toggle is on, and Upper is added only while its own toggle is off, because the click
    /// inverts it. For example, with both on, clicking upper gives Lower alone; with both off, it
    /// gives Upper alone.
    /// </summary>
    ICommand UpperJawToggleClickCommand()
    {
        ModelType modelType = ModelType.Unknown;
        if (LowerJawToggle.IsOn)
        {
            modelType |= ModelType.Lower;
        }
        if (UpperJawToggle.IsOn == false)
        {
            modelType |= ModelType.Upper;
        }
        return new DisplayStateCommand(modelType);
    }

    /// <summary>
    /// Mirror of the upper-jaw factory. With both on, clicking lower gives Upper alone. With upper
    /// off and lower on, neither bit is added and ModelType.Unknown is sent.
    /// </summary>
    ICommand LowerJawToggleClickCommand()
    {
        ModelType modelType = ModelType.Unknown;
        if (UpperJawToggle.IsOn)
        {
            modelType |= ModelType.Upper;
        }
        if (LowerJawToggle.IsOn == false)
        {
            modelType |= ModelType.Lower;
        }
        return new DisplayStateCommand(modelType);
    }

    /// <summary>
    /// Bottom View
    /// </summary>
    /// <returns></returns>
    ICommand BottomViewButtonClickCommand()
    {
        // The model selection is placed ahead of the camera change in the sequence: the model is
        // narrowed to ModelType.Upper, then the camera moves to ViewBottom.
        return new CommandSequence(
            new DisplayStateCommand(ModelType.Upper),
            new DisplayStateCommand(DisplayStateChangeKind.ViewBottom)
        );
    }

    /// <summary>
    /// Top View
    /// </summary>
    /// <returns></returns>
    ICommand TopViewButtonClickCommand()
    {
        // Pairs the top view with ModelType.Lower, the reverse of the bottom-view pairing.
        return new CommandSequence(
            new DisplayStateCommand(ModelType.Lower),
            new DisplayStateCommand(DisplayStateChangeKind.ViewTop)
            );
    }

    ICommand RightViewButtonClickCommand()
    {
        // All four side views first select ModelType.Both and only then change the camera.
        return new CommandSequence(
            new DisplayStateCommand(ModelType.Both),
            new DisplayStateCommand(DisplayStateChangeKind.ViewRight)
        );
    }

    ICommand FrontViewButtonClickCommand()
    {
        return new CommandSequence(
            new DisplayStateCommand(ModelType.Both),
            new DisplayStateCommand(DisplayStateChangeKind.ViewFront)
        );
    }

    ICommand BackViewButtonClickCommand()
    {
        return new CommandSequence(
            new DisplayStateCommand(ModelType.Both),
            new DisplayStateCommand(DisplayStateChangeKind.ViewBack)
        );
    }

    ICommand LeftViewButtonClickCommand()
    {
        return new CommandSequence(
            new DisplayStateCommand(ModelType.Both),
            new DisplayStateCommand(DisplayStateChangeKind.ViewLeft)
        );
    }

    ICommand MultiViewToggleClickCommand()
    {
        // IsOn true sends SingleView and false sends MultiView, so each click asks for the
        // opposite of the state read here.
        return new DisplayStateCommand(MultiViewToggle.IsOn ? DisplayStateChangeKind.SingleView : DisplayStateChangeKind.MultiView);
    }

    ICommand DualViewToggleClickCommand()
    {
        // Same inversion as the multi-view toggle, with DualView as the alternate state.
        return new DisplayStateCommand(DualViewToggle.IsOn ? DisplayStateChangeKind.SingleView : DisplayStateChangeKind.DualView);
    }

    /// <summary>
    /// IPR : 치아 표면 모델 색상 Edit 기능 활성화
    /// </summary>
    /// <returns></returns>
    ICommand IprToggleClickCommand()
    {
        // The negated IsOn is the enabled flag passed along with this view model. The other
        // function toggles below follow the same rule.
        bool iprEnabled = !IprToggle.IsOn;
        return new ToggleFunctionCommand(this, FunctionType.IPR, iprEnabled);
    }

    ICommand AttachmentToggleClickCommand()
    {
        return new ToggleFunctionCommand(this, FunctionType.Attachment, !AttachmentToggle.IsOn);
    }

    ICommand TeethMovementToggleClickCommand()
    {
        return new ToggleFunctionCommand(this, FunctionType.TeethMovement, !TeethMovementToggle.IsOn);
    }

    ICommand PonticToggleClickCommand()
    {
        bool ponticEnabled = !PonticToggle.IsOn;
        return new ToggleFunctionCommand(this, FunctionType.Pontic, ponticEnabled);
    }

    ICommand OcclusionToggleClickCommand()
    {
        return new ToggleFunctionCommand(this, FunctionType.Occlusion, !OcclusionToggle.IsOn);
    }

    ICommand UneruptedToggleClickCommand()
    {
        bool uneruptedEnabled = !UneruptedToggle.IsOn;
        return new ToggleFunctionCommand(this, FunctionType.Unerupted, uneruptedEnabled);
    }

    ICommand SettingsButtonClickCommand()
    {
        // The method itself is wrapped, so the panel is flipped by the command's action rather
        // than while the command is built.
        return new ActionCommand(TogglePanelOpen);
    }

    ICommand AppInfoButtonClickCommand()
    {
        return new ActionCommand(ShowAppInfo);
    }

    ICommand ThemePanelButtonClickCommand()
    {
        return new ActionCommand(ReloadThemePanel);
    }

    void TogglePanelOpen()
    {
        // Flips the settings panel, so repeated clicks alternate between open and closed.
        SettingsPanelToggle.IsOn = !SettingsPanelToggle.IsOn;
    }

    void ShowAppInfo()
    {
        // The settings panel is closed before the dialog is made visible. The theme reload below
        // closes it the same way.
        SettingsPanelToggle.IsOn = false;
        SingletonBase<ViewModelManager>.Instance.GetViewModel<MessageDialogVM>().Visible = true;
    }

    void ReloadThemePanel()
    {
        SettingsPanelToggle.IsOn = false;
        SingletonBase<ViewModelManager>.Instance.GetViewModel<ThemePanelViewModel>().ReloadPanel();
    }

    ICommand GetDropdownClickedCommand(TalmeroDropdownVM self, TalmeroDropdownItemVM item)
    {
        // The clicked item is selected before the command is built, so the view mode applied is
        // the one just clicked.
        self.SetSelectedItem(item);
        return new ModelViewCommand(this);
    }

    /// <summary>
    /// Applies the dropdown's current view mode to the open case, as a dropdown click does; with
    /// no case open there is nothing to apply it to.
    /// </summary>
    public void ApplyViewMode()
    {
        // Returns quietly when the session manager has no first entry, so no command is created or
        // invoked.
        if (SingletonBase<OrthoSessionManager>.Instance.GetFirst() == null)
        {
            return;
        }
        // Forget starts the command without awaiting it, so this method returns before the command
        // finishes.
        CommandInvoker.InvokeCommand(new ModelViewCommand(this)).Forget();
    }

    void OnButtonClicked(int key, TalmeroInputStatus status)
    {
        HeaderFunctionKey functionKey = (HeaderFunctionKey)key;
        // Only the Down status acts; other statuses return before any control is checked.
        if (status != TalmeroInputStatus.Down)
        {
            return;
        }
        ICommand command = null;
        // Only the first matching branch runs. A key whose control is not interactable, or that no
        // branch names, leaves command null, so nothing is invoked.
        if (functionKey == HeaderFunctionKey.UpperOnOff && UpperJawToggle.Interactable)
        {
            command = UpperJawToggleClickCommand();
        }
        else if (functionKey == HeaderFunctionKey.UpperBottomView && BottomViewButton.Interactable)
        {
            command = BottomViewButtonClickCommand();
        }
        else if (functionKey == HeaderFunctionKey.LowerOnOff && LowerJawToggle.Interactable)
        {
            command = LowerJawToggleClickCommand();
        }
        else if (functionKey == HeaderFunctionKey.LowerTopView && TopViewButton.Interactable)
        {
            command = TopViewButtonClickCommand();
        }
        else if (functionKey == HeaderFunctionKey.Right && RightViewButton.Interactable)
        {
            command = RightViewButtonClickCommand();
        }
        else if (functionKey == HeaderFunctionKey.Front && FrontViewButton.Interactable)
        {
            command = FrontViewButtonClickCommand();
        }
        else if (functionKey == HeaderFunctionKey.Back && BackViewButton.Interactable)
        {
            command = BackViewButtonClickCommand();
        }
        else if (functionKey == HeaderFunctionKey.Left && LeftViewButton.Interactable)
        {
            command = LeftViewButtonClickCommand();
        }
        if (command != null)
        {
            CommandInvoker.InvokeCommand(command).Forget();
        }
    }

    /// <summary>
    /// Handles the step, stage and plan keys: the TreatmentHelpers function a key names moves the
    /// active plan's shown step, which is shown by the command its row sends, after the plan row's
    /// command when it lies in another plan.
    /// </summary>
    void OnNavigationKeyClicked(int key, TalmeroInputStatus status)
    {
        TreatmentPlanListViewModel planList = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>();
        TreatmentPlanItemViewModel active = planList.GetActivePlan();
        // With no active plan, ?. makes row null, so the guard below also covers that case.
        TreatmentStepViewModel row = active?.FindSelectedRow();
        if (status != TalmeroInputStatus.Down || row == null)
        {
            return;
        }
        // Any key value other than the five named ones falls to the default arm and moves to the
        // next plan. The plan moves look the step up in its own plan's TreatmentData.
        System.Func<TreatmentStepInfo, TreatmentStepInfo> move = (TestFunctionKey)key switch
        {
            TestFunctionKey.PrevStep => TreatmentHelpers.PreviousStepInStage,
            TestFunctionKey.NextStep => TreatmentHelpers.NextStepInStage,
            TestFunctionKey.PrevStage => TreatmentHelpers.PreviousStageStep,
            TestFunctionKey.NextStage => TreatmentHelpers.NextStageStep,
            TestFunctionKey.PrevPlan => step => TreatmentHelpers.PreviousPlanStep(step.Staging.Plan.TreatmentData, step),
            _ => step => TreatmentHelpers.NextPlanStep(step.Staging.Plan.TreatmentData, step),
        };
        // Steps without a row are passed over as the player buttons pass over them; a stage's
        // first step, which has a row only in the first stage, shows the stage's first row.
        TreatmentStepInfo target = move(row.StepInfo);
        // The walk stops at a stage's first step (Index 0) or at a step that has a row in the
        // active plan. It also stops when a further move returns target unchanged, which ends the
        // walk at the edge instead of repeating. Rows are only looked for in the active plan here.
        while (target.Index > 0 && active.PlanHeader.Steps.All(s => s.StepInfo != target) && move(target) != target)
        {
            target = move(target);
        }
        // First throws InvalidOperationException if no listed plan's PlanInfo is the target's
        // plan.
        TreatmentPlanItemViewModel plan = planList.Plans.First(p => p.PlanInfo == target.Staging.Plan);
        // && binds tighter than ||. A row matches on its own step or, when target is a stage's
        // first step, on any step in the same stage, and the first such row in list order is
        // taken. FirstOrDefault gives null when none matches.
        TreatmentStepViewModel targetRow = plan.PlanHeader.Steps.FirstOrDefault(s => s.StepInfo == target || target.Index == 0 && s.StepInfo.Staging == target.Staging);
        // A plan select is added only when the target lies outside the active plan, and it goes
        // ahead of the step command. Either element may be null.
        CommandInvoker.InvokeCommand(new CommandSequence(plan != active ? PlanCommand.CreateItemSelect(plan) : null, targetRow?.CreateStepCommand())).Forget();
    }

    public void DeactivateOcclusionInput()
    {
        TalmeroInput.DeactivateInputHandler(StringTable.GetString403());
    }
    public void DeactivateSecondaryInput()
    {
        TalmeroInput.DeactivateInputHandler(StringTable.GetString404());
    }
    public void ActivateFirstInput()
    {
        // Registers OnButtonClicked under one entry and activates a different entry, as the second
        // to fourth Activate methods also do.
        TalmeroInput.SetInputActions(StringTable.GetString405(), OnButtonClicked, null, null, null);
        TalmeroInput.ActivateInputHandler(StringTable.GetString406());
    }
    public void DeactivateThirdInput()
    {
        TalmeroInput.DeactivateInputHandler(StringTable.GetString407());
    }
    public void DeactivatePsInput()
    {
        TalmeroInput.DeactivateInputHandler(StringTable.GetString408());
    }
    public void ActivateSecondInput()
    {
        TalmeroInput.SetInputActions(StringTable.GetString409(), OnButtonClicked, null, null, null);
        TalmeroInput.ActivateInputHandler(StringTable.GetString410());
    }
    public void ActivateThirdInput()
    {
        TalmeroInput.SetInputActions(StringTable.GetString411(), OnButtonClicked, null, null, null);
        TalmeroInput.ActivateInputHandler(StringTable.GetString412());
    }
    public void ActivateFourthInput()
    {
        TalmeroInput.SetInputActions(StringTable.GetString413(), OnButtonClicked, null, null, null);
        TalmeroInput.ActivateInputHandler(StringTable.GetString414());
    }
    public void ActivateFifthInput()
    {
        // Registers and activates the same entry that DeactivatePsInput switches off, so those two
        // calls pair up.
        TalmeroInput.SetInputActions(StringTable.GetString408(), OnButtonClicked, null, null, null);
        TalmeroInput.ActivateInputHandler(StringTable.GetString408());
    }
    public void ActivateNavigationInput()
    {
        // Navigation keys go to OnNavigationKeyClicked under a single entry used both to register
        // and to activate.
        TalmeroInput.SetInputActions(LazyStringTable.GetLiteral45(), OnNavigationKeyClicked, null, null, null);
        TalmeroInput.ActivateInputHandler(LazyStringTable.GetLiteral45());
    }
    public void DeactivateInputPz()
    {
        TalmeroInput.DeactivateInputHandler(StringTable.GetString415());
    }
}
