/*
 * Pairs one toggle with one text control for a single option.
 */
using Talmero.App;

public class OptionsViewModel : TalmeroViewModel
{
	public readonly TalmeroToggleVM OptionToggle = new TalmeroToggleVM();

	public readonly TalmeroTextVM OptionText = new TalmeroTextVM();
}
