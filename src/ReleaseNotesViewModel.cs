/*
 * Holds the state of a release-notes and update panel as bindable view-model objects: three
 * toggles, six buttons, six text labels and a progress slider. The constructor hides the panel,
 * switches every label to plain-text mode and gives each button a factory delegate rather than a
 * ready command. Every public Select method goes through SetToggles, so the three toggles act as
 * one single-choice group.
 */
using Talmero.App;
using StringTables;
using Cysharp.Threading.Tasks;

public class ReleaseNotesViewModel : TalmeroViewModel {

	public readonly TalmeroToggleVM ToggleOne = new TalmeroToggleVM() { IsOn = false };
	public readonly TalmeroToggleVM ToggleTwo = new TalmeroToggleVM() { IsOn = false };
	public readonly TalmeroToggleVM ToggleThree = new TalmeroToggleVM() { IsOn = false };
	public readonly TalmeroButtonVM ReleaseNotesButton = new TalmeroButtonVM();
	public readonly TalmeroButtonVM ButtonTwo = new TalmeroButtonVM();
	public readonly TalmeroButtonVM ButtonThree = new TalmeroButtonVM();
	public readonly TalmeroButtonVM ButtonFour = new TalmeroButtonVM();
	public readonly TalmeroButtonVM ButtonFive = new TalmeroButtonVM();
	public readonly TalmeroButtonVM ButtonSix = new TalmeroButtonVM();
	public readonly TalmeroTextVM FirstLabelText = new TalmeroTextVM() { Text = StringTable.GetString544() };
	public readonly TalmeroTextVM SecondLabelText = new TalmeroTextVM() { Text = StringTable.GetString544() };
	public readonly TalmeroTextVM ThirdLabelText = new TalmeroTextVM() { Text = StringTable.GetString544() };
	public readonly TalmeroTextVM FourthLabelText = new TalmeroTextVM() { Text = StringTable.GetString167() };
	public readonly TalmeroTextVM FifthLabelText = new TalmeroTextVM() { Text = StringTable.GetString168() };
	public readonly TalmeroTextVM SixthLabelText = new TalmeroTextVM() { Text = StringTable.GetString169() };
	/// <summary>
	/// Float value in the range 0 to 1, starting at 0; a halfway state is 0.5.
	/// </summary>
	public readonly TalmeroSliderVM ProgressSlider = new TalmeroSliderVM() { ValueFormat = NumericType.Float, MaxValue = 1, MinValue = 0, Value = 0 };
	public const string ReleaseNotesUrl = "https://releasenotes.example/release-notes";
	public ReleaseNotesViewModel() {
		// The panel starts hidden.
		Visible = false;
		FirstLabelText.PlainTextMode = true;
		SecondLabelText.PlainTextMode = true;
		ThirdLabelText.PlainTextMode = true;
		FourthLabelText.PlainTextMode = true;
		FifthLabelText.PlainTextMode = true;
		SixthLabelText.PlainTextMode = true;
		// Each call of this factory builds a new ActionCommand, which opens the address stored in
		// string-table entry 543.
		ReleaseNotesButton.clickCommandFunc = () => new ActionCommand(() => TalmeroApplication.OpenURL(StringTable.GetString543())) ;
		ButtonTwo.clickCommandFunc = UpdateCommand.RetrieveUpdateCommand;
		// ButtonThree and ButtonSix share this factory, so both start the same cancel action.
		ButtonThree.clickCommandFunc = UpdateCommand.CancelPendingUpdateCommand;
		ButtonFour.clickCommandFunc = UpdateCommand.AbortDownloadCommand;
		ButtonFive.clickCommandFunc = UpdateCommand.BeginUpdateCommand;
			ButtonSix.clickCommandFunc = UpdateCommand.CancelPendingUpdateCommand;
	}
	/// <summary>
	/// Writes all three flags in one call, so a toggle that was on before is switched off. Exactly
	/// one flag ends up true.
	/// </summary>
	private void SetToggles(bool first, bool second, bool third) {
		ToggleOne.IsOn = first;
		ToggleTwo.IsOn = second;
		ToggleThree.IsOn = third;
	}


	public void SelectThirdToggle() {
		SetToggles(false, false, true);
	}


	public void SelectSecondToggle() {
		SetToggles(false, true, false);
	}

	public void SelectSecondToggleOnly() {
		SetToggles(false, true, false);
	}

	public void SelectSecondToggleAgain() {
		SetToggles(false, true, false);
	}

	public void SelectThirdToggleOnly() {
		SetToggles(false, false, true);
	}


	public void SelectFirstToggle() {
		SetToggles(true, false, false);
	}
}
