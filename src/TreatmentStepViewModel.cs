/*
 * One kept step of a loaded plan. SimulationViewModel sets its index, first and last flags and jaw
 * flags while loading. Each of its three command methods asks the parent to select this step
 * through SimulationCommand.
 */
using Talmero.App;
using Talmero.Core;
using static StringTables.StringTable;

public class TreatmentStepViewModel : TalmeroViewModel
{
	private ModelType _changedJaws;
	private ModelType _displayJaws;
	private SimulationViewModel _parentVM;

	private bool _isFirst;
	private bool _isLast;
	private TreatmentStepInfo stepInfo;

	private int _index;

	public ModelType ChangedJaws
	{
		get { return _changedJaws; }
		set { SetProperty(ref _changedJaws, value, GetString425(), true); }
	}

	public bool IsFirst
	{
		get { return _isFirst; }
		internal set { SetProperty(ref _isFirst, value, GetString424(), true); }
	}

	public readonly TalmeroToggleVM EnableToggle = new TalmeroToggleVM();

	public readonly TalmeroTextVM LabelText = new TalmeroTextVM();

	public TreatmentStepViewModel(SimulationViewModel parentVM, TreatmentStepInfo stepInfo)
	{
		this.stepInfo = stepInfo;
		this._parentVM = parentVM;
	}

	public bool IsLast
	{
		internal set { SetProperty(ref _isLast, value, GetString423(), true); }
		get { return _isLast; }
	}

	public ICommand CreateStepCommand()
	{
		return SimulationCommand.CreateSelectStepByName(_parentVM, stepInfo);
	}

	public ICommand CreateStepAction()
	{
		return SimulationCommand.CreateSelectStepByName(_parentVM, stepInfo);
	}

	public ModelType DisplayJaws
	{
		get { return _displayJaws; }
		set { SetProperty(ref _displayJaws, value, GetString427(), true); }
	}

	public int Index
	{
		set
		{
			SetProperty(ref _index, value, GetString426(), true);
			// The label follows the index as plain number text, so index 3 shows 3.
			LabelText.Text = value.ToString();
		}
		get { return _index; }
	}

	internal TreatmentStepInfo StepInfo => stepInfo;

	public ICommand CreateStepClickCommand()
	{
		return SimulationCommand.CreateSelectStepByName(_parentVM, stepInfo);
	}
}
