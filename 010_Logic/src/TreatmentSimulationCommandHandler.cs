using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Talmero.App.Logic;

/// <summary>
/// Routes simulation commands for each SimulationViewModel and keeps at most one running
/// TreatmentSimulation per view model in mSimulations.
/// </summary>
public class TreatmentSimulationCommandHandler : Talmero.App.ICommandHandler<SimulationCommand>
{
    /// <summary>
    /// Applies step b to render target a, makes b the only toggled step, then derives button states
    /// and the step label from that toggle. It is also the callback a running simulation invokes
    /// for each step it reaches.
    /// </summary>
    private void SyncCommandViewModel(TreatmentViewManager a, Talmero.App.TreatmentStepInfo b, SimulationViewModel c)
    {
        var type = TreatmentHelpers.GetViewFlags(Talmero.Core.SingletonBase<Talmero.App.ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>());

        a.ApplyStepToSlot(b, c.SelectedStepIndex, type);

        // When b is not among c.Steps the toggles stay as they were, so the index below still
        // reflects the previous selection.
        var view_model = FindStepViewModel(c, b);
        if (view_model != null)
        {
            view_model.EnableToggle.IsOn = true;

            foreach (var vm in c.Steps)
            {
                if (vm != view_model)
                {
                    vm.EnableToggle.IsOn = false;
                }
            }
        }

        // The index is read back from the toggles rather than taken from b, so buttons and label
        // match what the user sees; -1 means no step is toggled.
        var current_index = GetTreatmentScheduleViewIndex(c);

        c.ResetButton.Interactable = current_index > 0;
        c.StepBackButton.Interactable = current_index > 0;
        // Play needs at least two steps; with 0 or 1 there is nothing to animate.
        c.PlayButton.Interactable = c.Steps.Count > 1;
        // The >= 0 test keeps forward navigation disabled when no step is toggled, since -1 would
        // otherwise pass the upper bound check.
        c.StepForwardButton.Interactable = current_index >= 0 && current_index < c.Steps.Count - 1;
        c.LastButton.Interactable = current_index < c.Steps.Count - 1 && current_index >= 0;

        // First and last steps show localized labels; steps in between show their index as
        // formatted text, e.g. index 3 of 6 is formatted with 3.
        if (current_index == 0 || current_index == c.Steps.Count - 1)
        {
            c.TimeText.PlainTextMode = false;
            c.TimeText.LocaleOverride = true;

            if (current_index == 0)
            {
                c.TimeText.SetLocale(StringTables.StringTable.GetString12(), StringTables.StringTable.GetString141());
            }
            else
            {
                c.TimeText.SetLocale(StringTables.StringTable.GetString12(), StringTables.StringTable.GetString142());
            }
        }
        else
        {
            c.TimeText.PlainTextMode = true;
            c.TimeText.LocaleOverride = false;
            c.TimeText.Text = string.Format(StringTables.StringTable.GetString143(), current_index);
        }

        TreatmentPlanHelper.RefreshToothViews();
    }

    private TreatmentStepViewModel FindStepViewModel(SimulationViewModel a, Talmero.App.TreatmentStepInfo b)
    {
        foreach (var view_model in a.Steps)
        {
            if (view_model.StepInfo == b)
            {
                return view_model;
            }
        }

        return null;
    }

    public async global::Cysharp.Threading.Tasks.UniTask Handle(SimulationCommand command)
    {
        switch (command.CommandType)
        {
            case SimulationCommand.SimulationCommandType.Initial:
            case SimulationCommand.SimulationCommandType.Backward:
            case SimulationCommand.SimulationCommandType.Forward:
            case SimulationCommand.SimulationCommandType.Final:
            case SimulationCommand.SimulationCommandType.SelectStep:
                await TakeStep(command);
                break;
            case SimulationCommand.SimulationCommandType.Play:
                await StartRiding(command);
                break;
            case SimulationCommand.SimulationCommandType.ChangeSpeed:
                ChangeSpeed(command);
                break;
            case SimulationCommand.SimulationCommandType.StopAllAnimations:
                await StopLife();
                break;
            default:
                // Unknown command types are only logged, so Handle still completes without
                // throwing.
                Talmero.Core.TalmeroDebug.LogWarning(string.Format(StringTables.StringTable.GetString130(), command.CommandType));
                break;
        }
    }

    /// <summary>
    /// Returns the first toggled step, or -1 when none is on or Steps is empty.
    /// </summary>
    private int GetTreatmentScheduleViewIndex(SimulationViewModel a)
    {
        for (int i = 0; i < a.Steps.Count; i++)
        {
            if (a.Steps[i].EnableToggle.IsOn)
            {
                return i;
            }
        }

        return -1;
    }

    Dictionary<SimulationViewModel, TreatmentSimulation> mSimulations
        = new Dictionary<SimulationViewModel, TreatmentSimulation>();

    private void ChangeSpeed(SimulationCommand a)
    {
        if (mSimulations.TryGetValue(a.Target, out var type))
        {
            type.SpeedMultiplier = a.Speed;
        }
    }

    private async global::Cysharp.Threading.Tasks.UniTask StopLife()
    {
        // Copies and clears the map before awaiting, so commands arriving during the wait see no
        // running simulations and do not stop them a second time.
        var list = new System.Collections.Generic.List<TreatmentSimulation>(mSimulations.Values);
        mSimulations.Clear();

        await Cysharp.Threading.Tasks.UniTask.WhenAll(list.Select(x => x.WaitForStop()));

        foreach (var item in list)
        {
            item.Dispose();
        }
    }

    private async global::Cysharp.Threading.Tasks.UniTask StartRiding(SimulationCommand a)
    {
        // Play acts as a toggle: a live simulation for the same target is stopped and nothing new
        // starts.
        if (mSimulations.TryGetValue(a.Target, out var type) && !type.IsDisposed)
        {
            await RemoveSimulation(a.Target);
            return;
        }

        // Reaching here with a disposed entry replaces it, because the indexer overwrites the old
        // value.
        var simulation = CreateSimulation(a);
        simulation.SpeedMultiplier = a.Speed;
        simulation.Start();
        mSimulations[a.Target] = simulation;
    }

    private TreatmentSimulation CreateSimulation(SimulationCommand a)
    {
        var steps = new System.Collections.Generic.List<Talmero.App.TreatmentStepInfo>();
        var currentIndex = GetTreatmentScheduleViewIndex(a.Target);
        // From the last step playback restarts at step 0; otherwise it begins after the current
        // step, e.g. current 2 of 5 plays steps 3 and 4. With no toggled step, -1 + 1 starts at
        // step 0.
        if (currentIndex == a.Target.Steps.Count - 1)
        {
            for (int i = 0; i < a.Target.Steps.Count; i++)
            {
                steps.Add(a.Target.Steps[i].StepInfo);
            }
        }
        else
        {
            for (int i = currentIndex + 1; i < a.Target.Steps.Count; i++)
            {
                steps.Add(a.Target.Steps[i].StepInfo);
            }
        }

        return new TreatmentSimulation(a.Target, a.Presenter.Context, steps, SyncCommandViewModel);
    }

    private async global::Cysharp.Threading.Tasks.UniTask TakeStep(SimulationCommand a)
    {
        // Any running simulation is stopped first so it cannot overwrite the manual step selection
        // with its own callbacks.
        await RemoveSimulation(a.Target);

        if (a.CommandType == SimulationCommand.SimulationCommandType.SelectStep)
        {
            SyncCommandViewModel(a.Presenter.Context, a.Step, a.Target);
        }
        else
        {
            var target = GetTargetStep(a);
            // Null means the move is not possible (already at an end or nothing selected), and the
            // view is left unchanged.
            if (target != null)
            {
                SyncCommandViewModel(a.Presenter.Context, target, a.Target);
            }
        }
    }

    private global::Talmero.App.TreatmentStepInfo GetTargetStep(SimulationCommand a)
    {
        int index = GetTreatmentScheduleViewIndex(a.Target);
        if (index == -1)
        {
            return null;
        }

        // Stays -1 for SelectStep and any other type, which makes the method return null.
        int targetIndex = -1;
        if (a.CommandType == SimulationCommand.SimulationCommandType.Initial)
        {
            targetIndex = 0;
        }
        else if (a.CommandType == SimulationCommand.SimulationCommandType.Forward)
        {
            targetIndex = index < a.Target.Steps.Count - 1 ? index + 1 : -1;
        }
        else if (a.CommandType == SimulationCommand.SimulationCommandType.Final)
        {
            targetIndex = a.Target.Steps.Count - 1;
        }
        else if (a.CommandType == SimulationCommand.SimulationCommandType.Backward)
        {
            targetIndex = index > 0 ? index - 1 : -1;
        }

        if (targetIndex == -1)
        {
            return null;
        }

        return a.Target.Steps[targetIndex].StepInfo;
    }

    private async global::Cysharp.Threading.Tasks.UniTask RemoveSimulation(SimulationViewModel vm)
    {
        if (vm == null)
        {
            return;
        }

        if (mSimulations.TryGetValue(vm, out var type))
        {
            // Removed from the map before awaiting so a concurrent call does not find and dispose
            // the same simulation again.
            mSimulations.Remove(vm);
            await type.WaitForStop();
            type.Dispose();
        }
    }
}
