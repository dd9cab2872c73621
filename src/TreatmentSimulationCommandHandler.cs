/*
 * Handles simulation commands for a list of treatment steps. Navigation and step selection first
 * stop any running playback for that list, then move the single toggled step and refresh the
 * buttons, the label and the tooth views. Play starts or stops a TreatmentSimulation, and one
 * simulation is kept per SimulationViewModel in mSimulations. The position of the toggled step in
 * Steps is the state shared across these paths: GetTargetStep and CreateSimulation derive the next
 * steps from it, and SyncCommandViewModel writes it and then reads it back. A simulation leaves
 * mSimulations before it is awaited and disposed, and it receives SyncCommandViewModel as its step
 * callback.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Talmero.App.Logic;

public class TreatmentSimulationCommandHandler : Talmero.App.ICommandHandler<SimulationCommand>
{
    /// <summary>
    /// Applies step to viewManager, makes step the only toggled step, then derives button states
    /// and the step label from that toggle. It is also the callback a running simulation invokes
    /// for each step it reaches.
    /// </summary>
    private void SyncCommandViewModel(TreatmentViewManager viewManager, Talmero.App.TreatmentStepInfo step, SimulationViewModel simulationVm)
    {
        var type = TreatmentHelpers.GetViewFlags(Talmero.Core.SingletonBase<Talmero.App.ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>());

        // The slot is applied before any toggle changes, using simulationVm.SelectedStepIndex,
        // which is a separate value from the toggle index computed below.
        viewManager.ApplyStepToSlot(step, simulationVm.SelectedStepIndex, type);

        // When step is not among simulationVm.Steps the toggles stay as they were, so the index
        // below still reflects the previous selection.
        var view_model = FindStepViewModel(simulationVm, step);
        if (view_model != null)
        {
            // This toggle is turned on and every other one off, so only one step stays toggled and
            // GetTreatmentScheduleViewIndex finds that one.
            view_model.EnableToggle.IsOn = true;

            foreach (var vm in simulationVm.Steps)
            {
                if (vm != view_model)
                {
                    vm.EnableToggle.IsOn = false;
                }
            }
        }

        // The index is read back from the toggles rather than taken from step, so buttons and
        // label match what the user sees; -1 means no step is toggled.
        var current_index = GetTreatmentScheduleViewIndex(simulationVm);

        // With 5 steps at index 2, Reset, StepBack, StepForward and Last are all interactable. At
        // index 4, StepForward and Last turn off. At -1, all four are off.
        simulationVm.ResetButton.Interactable = current_index > 0;
        simulationVm.StepBackButton.Interactable = current_index > 0;
        // Play depends only on there being at least two steps, not on the current index.
        simulationVm.PlayButton.Interactable = simulationVm.Steps.Count > 1;
        simulationVm.StepForwardButton.Interactable = current_index >= 0 && current_index < simulationVm.Steps.Count - 1;
        simulationVm.LastButton.Interactable = current_index < simulationVm.Steps.Count - 1 && current_index >= 0;

        // With no steps, Count - 1 is -1, so an index of -1 comes here and takes the second locale
        // branch. With a single step, index 0 is both first and last and takes the first branch.
        if (current_index == 0 || current_index == simulationVm.Steps.Count - 1)
        {
            simulationVm.TimeText.PlainTextMode = false;
            simulationVm.TimeText.LocaleOverride = true;

            if (current_index == 0)
            {
                simulationVm.TimeText.SetLocale(StringTables.StringTable.GetString12(), StringTables.StringTable.GetString141());
            }
            else
            {
                simulationVm.TimeText.SetLocale(StringTables.StringTable.GetString12(), StringTables.StringTable.GetString142());
            }
        }
        else
        {
            // Middle steps show the index as a number through the format string, so index 2 is
            // formatted with 2.
            simulationVm.TimeText.PlainTextMode = true;
            simulationVm.TimeText.LocaleOverride = false;
            simulationVm.TimeText.Text = string.Format(StringTables.StringTable.GetString143(), current_index);
        }

        TreatmentPlanHelper.RefreshToothViews();
    }

    /// <summary>
    /// Returns the first entry whose StepInfo equals step by the == operator of TreatmentStepInfo,
    /// or null when none matches.
    /// </summary>
    private TreatmentStepViewModel FindStepViewModel(SimulationViewModel simulationVm, Talmero.App.TreatmentStepInfo step)
    {
        foreach (var view_model in simulationVm.Steps)
        {
            if (view_model.StepInfo == step)
            {
                return view_model;
            }
        }

        return null;
    }

    public async global::Cysharp.Threading.Tasks.UniTask Handle(SimulationCommand command)
    {
        // All navigation types and SelectStep go through TakeStep, which stops playback first.
        // Unknown types are only logged as a warning.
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
                await TogglePlayback(command);
                break;
            case SimulationCommand.SimulationCommandType.ChangeSpeed:
                ChangeSpeed(command);
                break;
            case SimulationCommand.SimulationCommandType.StopAllAnimations:
                await StopAllSimulations();
                break;
            default:
                Talmero.Core.TalmeroDebug.LogWarning(string.Format(StringTables.StringTable.GetString130(), command.CommandType));
                break;
        }
    }

    /// <summary>
    /// Returns the position of the first toggled step, or -1 when none is on or Steps is empty.
    /// </summary>
    private int GetTreatmentScheduleViewIndex(SimulationViewModel simulationVm)
    {
        for (int i = 0; i < simulationVm.Steps.Count; i++)
        {
            if (simulationVm.Steps[i].EnableToggle.IsOn)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Holds at most one simulation per SimulationViewModel. An entry is removed before its
    /// simulation is awaited and disposed, so a stopping simulation can't be found through this
    /// map.
    /// </summary>
    Dictionary<SimulationViewModel, TreatmentSimulation> mSimulations
        = new Dictionary<SimulationViewModel, TreatmentSimulation>();

    private void ChangeSpeed(SimulationCommand command)
    {
        // Only changes a simulation that is already in the map; a new one takes its speed from the
        // Play command's Speed instead.
        if (mSimulations.TryGetValue(command.Target, out var simulation))
        {
            simulation.SpeedMultiplier = command.Speed;
        }
    }

    private async global::Cysharp.Threading.Tasks.UniTask StopAllSimulations()
    {
        // The map is copied and cleared before awaiting, so commands handled during the wait find
        // no entries. All simulations stop together through WhenAll and are disposed only after
        // every one has stopped.
        var list = new System.Collections.Generic.List<TreatmentSimulation>(mSimulations.Values);
        mSimulations.Clear();

        await Cysharp.Threading.Tasks.UniTask.WhenAll(list.Select(x => x.WaitForStop()));

        foreach (var item in list)
        {
            item.Dispose();
        }
    }

    private async global::Cysharp.Threading.Tasks.UniTask TogglePlayback(SimulationCommand command)
    {
        // A second Play on the same target stops its live simulation. An entry that is already
        // disposed is replaced below without another Dispose.
        if (mSimulations.TryGetValue(command.Target, out var existing) && !existing.IsDisposed)
        {
            await RemoveSimulation(command.Target);
            return;
        }

        var simulation = CreateSimulation(command);
        simulation.SpeedMultiplier = command.Speed;
        simulation.Start();
        mSimulations[command.Target] = simulation;
    }

    private TreatmentSimulation CreateSimulation(SimulationCommand command)
    {
        var steps = new System.Collections.Generic.List<Talmero.App.TreatmentStepInfo>();
        var currentIndex = GetTreatmentScheduleViewIndex(command.Target);
        // At the last step, playback restarts from step 0; otherwise it plays the steps after the
        // current one, e.g. with 5 steps at index 1 it plays steps 2, 3 and 4. With nothing
        // toggled, index -1 gives all steps; with no steps, -1 equals Count - 1 and the list stays
        // empty.
        if (currentIndex == command.Target.Steps.Count - 1)
        {
            for (int i = 0; i < command.Target.Steps.Count; i++)
            {
                steps.Add(command.Target.Steps[i].StepInfo);
            }
        }
        else
        {
            for (int i = currentIndex + 1; i < command.Target.Steps.Count; i++)
            {
                steps.Add(command.Target.Steps[i].StepInfo);
            }
        }

        // SyncCommandViewModel is passed as the callback, so simulated steps go through the same
        // sync as manual navigation.
        return new TreatmentSimulation(command.Target, command.Presenter.Context, steps, SyncCommandViewModel);
    }

    private async global::Cysharp.Threading.Tasks.UniTask TakeStep(SimulationCommand command)
    {
        // Any running playback for this target is stopped first so it cannot overwrite the manual
        // move.
        await RemoveSimulation(command.Target);

        if (command.CommandType == SimulationCommand.SimulationCommandType.SelectStep)
        {
            // SelectStep uses command.Step directly, without the bounds checks in GetTargetStep.
            SyncCommandViewModel(command.Presenter.Context, command.Step, command.Target);
        }
        else
        {
            var target = GetTargetStep(command);
            // Null means no move is possible, such as Forward at the last step, and then nothing
            // is refreshed, including the buttons and the label.
            if (target != null)
            {
                SyncCommandViewModel(command.Presenter.Context, target, command.Target);
            }
        }
    }

    private global::Talmero.App.TreatmentStepInfo GetTargetStep(SimulationCommand command)
    {
        int index = GetTreatmentScheduleViewIndex(command.Target);
        // With nothing toggled, even Initial and Final return null.
        if (index == -1)
        {
            return null;
        }

        int targetIndex = -1;
        if (command.CommandType == SimulationCommand.SimulationCommandType.Initial)
        {
            targetIndex = 0;
        }
        else if (command.CommandType == SimulationCommand.SimulationCommandType.Forward)
        {
            targetIndex = index < command.Target.Steps.Count - 1 ? index + 1 : -1;
        }
        else if (command.CommandType == SimulationCommand.SimulationCommandType.Final)
        {
            targetIndex = command.Target.Steps.Count - 1;
        }
        else if (command.CommandType == SimulationCommand.SimulationCommandType.Backward)
        {
            targetIndex = index > 0 ? index - 1 : -1;
        }

        // SelectStep and any other type keep -1 and return null here.
        if (targetIndex == -1)
        {
            return null;
        }

        return command.Target.Steps[targetIndex].StepInfo;
    }

    private async global::Cysharp.Threading.Tasks.UniTask RemoveSimulation(SimulationViewModel vm)
    {
        // Dictionary lookups throw on a null key, so a null target is treated as having no
        // simulation.
        if (vm == null)
        {
            return;
        }

        // The entry is removed before awaiting, so a Play command arriving during the wait starts
        // a new simulation rather than stopping this one.
        if (mSimulations.TryGetValue(vm, out var simulation))
        {
            mSimulations.Remove(vm);
            await simulation.WaitForStop();
            simulation.Dispose();
        }
    }
}
