/*
 * Drives the plan playback panel: each transport button and the speed dropdown turn a click into a
 * SimulationCommand. LoadTreatmentPlan turns a plan into an ordered list of step view models. It
 * filters and numbers the steps and marks the first and last. It then compares neighbouring steps
 * tooth by tooth through HasToothChanges and IsToothMoved to record which jaws move at each step
 * and which jaws stay displayed toward the end. The selected step is the first one whose enable
 * toggle is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.App;
using Talmero.Core;
using static StringTables.StringTable;

public class SimulationViewModel : TalmeroViewModel
{
	public readonly TalmeroToggleVM AutoPlayToggle = new TalmeroToggleVM();

	public readonly TalmeroButtonVM ResetButton = new TalmeroButtonVM();

	public readonly TalmeroButtonVM StepBackButton = new TalmeroButtonVM();

	public readonly TalmeroToggleVM PlayButton = new TalmeroToggleVM();

	public readonly TalmeroButtonVM StepForwardButton = new TalmeroButtonVM();
	public readonly TalmeroButtonVM LastButton = new TalmeroButtonVM();

	public readonly TalmeroToggleVM FirstToggle = new TalmeroToggleVM();

	public readonly TalmeroToggleVM SecondToggle = new TalmeroToggleVM();
	public readonly TalmeroToggleVM ThirdToggle = new TalmeroToggleVM();

	public readonly TalmeroTextVM PlanNameText = new TalmeroTextVM();

	public readonly TalmeroDropdownVM SpeedDropdown = new TalmeroDropdownVM();

	public readonly TalmeroToggleVM LoopToggle = new TalmeroToggleVM()
	{
		IsOn = true,
	};

	public readonly TalmeroTextVM TimeText = new TalmeroTextVM();

	/// <summary>
	/// Starts as SingleView; ScreenMode and SelectedStepIndex both report changes through
	/// SetProperty.
	/// </summary>
	private ScreenType _screenType = ScreenType.SingleView;

	private readonly TalmeroObservableList<TreatmentStepViewModel> _steps = new TalmeroObservableList<TreatmentStepViewModel>();

	private int _selectedStepIndex;

	public ScreenType ScreenMode
	{
		set { SetProperty(ref _screenType, value, GetString430(), true); }
		get { return _screenType; }
	}

	public int SelectedStepIndex
	{
		set { SetProperty(ref _selectedStepIndex, value, GetString362(), true); }
		get { return _selectedStepIndex; }
	}

	public IReadOnlyList<TreatmentStepViewModel> Steps => _steps;

	public event EventHandler<CollectionChangedEventArgs<TreatmentStepViewModel>> StepsChanged
	{
		add => _steps.CollectionChanged += value;
		remove => _steps.CollectionChanged -= value;
	}

	public SimulationViewModel()
	{
		// Items 0 and 1 map to speeds 1 and 2 in GetSpeed, so their order here must match that
		// mapping.
		SpeedDropdown.AddItem().textVM.Text = GetString428();
		SpeedDropdown.AddItem().textVM.Text = GetString429();

		SpeedDropdown.SetSelectedItem(0);

		SpeedDropdown.itemClickedCommand = ClickSpeedItemCommand;
		ResetButton.clickCommandFunc = ClickResetCommand;
		StepBackButton.clickCommandFunc = ClickStepBackCommand;
		PlayButton.clickCommandFunc = ClickPlayCommand;
		StepForwardButton.clickCommandFunc = ClickStepForwardCommand;
		LastButton.clickCommandFunc = ClickLastCommand;
	}

	/// <summary>
	/// Scans in list order and returns the first step whose EnableToggle is on. Returns null when
	/// none is on or the list is empty. FindSelectedStep and FindActiveStep give the same result.
	/// </summary>
	public TreatmentStepViewModel GetSelectedStep()
	{
		foreach (TreatmentStepViewModel step in _steps)
		{
			if (step.EnableToggle.IsOn)
			{
				return step;
			}
		}
		return null;
	}

	public TreatmentStepViewModel FindSelectedStep()
	{
		return GetSelectedStep();
	}

	public TreatmentStepViewModel FindActiveStep()
	{
		return GetSelectedStep();
	}

	/// <summary>
	/// Rebuilds the step list from scratch. Across all stages in order, it keeps Transform steps
	/// and only the very first Origin step, and skips every other status.
	/// </summary>
	public void LoadTreatmentPlan(TreatmentPlanInfo plan)
	{
		int stepIdx = 0;
		_steps.Clear();
		bool isFirstInitialStep = true;

		for (int stageIdx = 0; stageIdx < plan.stageList.Count; stageIdx++)
		{
			TreatmentStagingInfo stage = plan.stageList[stageIdx];
			for (int i = 0; i < stage.stepList.Count; i++)
			{
				TreatmentStepInfo step = stage.stepList[i];
				bool isInitial = step.stepStatus == TreatmentStepType.Origin;
				bool isNormal = step.stepStatus == TreatmentStepType.Transform;
				if (!isInitial && !isNormal)
				{
					continue;
				}

				if (isInitial)
				{
					if (!isFirstInitialStep)
					{
						continue;
					}
					isFirstInitialStep = false;
				}

				var stepVM = new TreatmentStepViewModel(this, step);
				_steps.Add(stepVM);
				// Indexes count only kept steps. With stages [Origin, Transform] and [Origin,
				// Transform], the result is Origin 0, Transform 1, Transform 2.
				stepVM.Index = stepIdx;
				// Defaults are no jaw changed and both jaws displayed; the passes below narrow
				// these.
				stepVM.ChangedJaws = ModelType.Unknown;
				stepVM.DisplayJaws = ModelType.Upper | ModelType.Lower;
				stepIdx++;
			}
		}

		// With a single kept step, that step is both first and last.
		if (_steps.Count != 0)
		{
			_steps.Last().IsLast = true;
			_steps.First().IsFirst = true;
		}

		// Each step from the second on records which jaws differ from the step before; the first
		// step keeps Unknown.
		for (int i = 1; i < _steps.Count; i++)
		{
			TreatmentStepInfo prevStep = _steps[i - 1].StepInfo;
			TreatmentStepInfo curStep = _steps[i].StepInfo;

			ModelType changedJaws = ModelType.Unknown;
			if (HasToothChanges(prevStep, curStep, ModelType.Upper))
			{
				changedJaws |= ModelType.Upper;
			}
			if (HasToothChanges(prevStep, curStep, ModelType.Lower))
			{
				changedJaws |= ModelType.Lower;
			}
			_steps[i].ChangedJaws = changedJaws;
		}

		// Walks back from the last step and drops Upper from display until it reaches the last
		// step where the upper jaw changed. With five steps and the last upper change at step 2,
		// steps 3 and 4 stop showing Upper. Step 0 is never cleared, so if the jaw never changes
		// only step 0 keeps it.
		for (int i = _steps.Count - 1; i >= 1; i--)
		{
			if (HasToothChanges(_steps[i - 1].StepInfo, _steps[i].StepInfo, ModelType.Upper))
			{
				break;
			}
			_steps[i].DisplayJaws &= ~ModelType.Upper;
		}

		// The same trailing pass for the lower jaw, independent of the upper result.
		for (int i = _steps.Count - 1; i >= 1; i--)
		{
			if (HasToothChanges(_steps[i - 1].StepInfo, _steps[i].StepInfo, ModelType.Lower))
			{
				break;
			}
			_steps[i].DisplayJaws &= ~ModelType.Lower;
		}
	}

	/// <summary>
	/// True if any tooth of the given jaw in the current step is missing from the previous step or
	/// has moved. Teeth present only in the previous step are not checked, and a null step counts
	/// as no change.
	/// </summary>
	private bool HasToothChanges(TreatmentStepInfo prevStep, TreatmentStepInfo curStep, ModelType jaw)
	{
		if (prevStep is null || curStep is null)
		{
			return false;
		}

		foreach (KeyValuePair<ToothId, TreatmentToothInfo> entry in curStep.infoContainers)
		{
			if (!jaw.HasFlag(entry.Key.Jaw))
			{
				continue;
			}

			if (!prevStep.infoContainers.TryGetValue(entry.Key, out TreatmentToothInfo prevTooth))
			{
				return true;
			}

			if (IsToothMoved(prevTooth, entry.Value))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Translation and rotation are each compared with a tolerance of 1e-08, so smaller differences
	/// do not count as movement.
	/// </summary>
	private bool IsToothMoved(TreatmentToothInfo prevTooth, TreatmentToothInfo curTooth)
	{
		if (!prevTooth.translation.EpsilonEqual(curTooth.translation, 1e-08))
		{
			return true;
		}
		if (!prevTooth.rotation.EpsilonEqual(curTooth.rotation, 1e-08))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps dropdown index 0 to speed 1 and index 1 to speed 2. Any other index, including a
	/// negative one, falls back to 1.
	/// </summary>
	private float GetSpeed(int speedIdx)
	{
		if (speedIdx == 0)
		{
			return 1f;
		}
		if (speedIdx == 1)
		{
			return 2f;
		}
		return 1f;
	}

	private float GetSelectedSpeed()
	{
		return GetSpeed(SpeedDropdown.SelectedIndex);
	}

	/// <summary>
	/// The dropdown selection changes at once, before the returned command runs. The speed comes
	/// from the clicked item's index, not from the previous selection.
	/// </summary>
	private ICommand ClickSpeedItemCommand(TalmeroDropdownVM dropdown, TalmeroDropdownItemVM item)
	{
		int itemIdx = dropdown.GetItemIndex(item);
		dropdown.SetSelectedItem(item);
		return SimulationCommand.CreateSpeedChange(this, GetSpeed(itemIdx));
	}

	private ICommand ClickResetCommand()
	{
		// Every transport button except Play passes an offset of 1; Play passes the currently
		// selected speed instead.
		return SimulationCommand.CreateWithOffset(this, SimulationCommand.SimulationCommandType.Initial, 1f);
	}

	private ICommand ClickStepBackCommand()
	{
		return SimulationCommand.CreateWithOffset(this, SimulationCommand.SimulationCommandType.Backward, 1f);
	}

	private ICommand ClickPlayCommand()
	{
		return SimulationCommand.CreateWithOffset(this, SimulationCommand.SimulationCommandType.Play, GetSelectedSpeed());
	}

	private ICommand ClickStepForwardCommand()
	{
		return SimulationCommand.CreateWithOffset(this, SimulationCommand.SimulationCommandType.Forward, 1f);
	}

	private ICommand ClickLastCommand()
	{
		return SimulationCommand.CreateWithOffset(this, SimulationCommand.SimulationCommandType.Final, 1f);
	}

	public enum ScreenType
	{
		None = 0,
		SingleView = 1,
		SingleCompareView = 2,
		DualView = 3,
		MultiView = 4,
	}
}
