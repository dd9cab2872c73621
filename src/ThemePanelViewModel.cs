/*
 * Backs a panel, hidden by default, for choosing the display language and a dark or light theme.
 * ShowPanel loads the current choices from the app config into the dropdown and toggles. Confirm
 * builds a ThemeLocaleCommand from them and then hides the panel, while Close hides it without
 * applying anything.
 */
using System;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using static StringTables.StringTable;

public class ThemePanelViewModel : TalmeroViewModel
{
	#region [Fields]

	// 1st
	public readonly TalmeroDropdownVM LocaleDropdown = new();
	public readonly TalmeroToggleVM DarkThemeToggle = new();
	public readonly TalmeroToggleVM LightThemeToggle = new();

	// 2nd
	public readonly TalmeroButtonVM ConfirmButton = new();
	public readonly TalmeroButtonVM CloseButton = new();

	#endregion //Fields

	#region [Properties]

	/// <summary>
	/// Each pair holds a display key and a locale value. Dropdown items are added in this order, so
	/// a dropdown index is also an index into this array.
	/// </summary>
	private static readonly (string localeKey, string locale)[] SupportedLanguages = new[]
	{
		(GetString416(), GetString272()),
		(GetString417(), GetString274()),
		(GetString418(), GetString419()),
		(GetString420(), GetString421())
	};

	private string SelectedLocale
	{
		get
		{
			// An out-of-range index, such as -1 for no selection, falls back to the first
			// language.
			int selectedIdx = LocaleDropdown.SelectedIndex;
			if (selectedIdx < 0 || selectedIdx >= SupportedLanguages.Length)
			{
				selectedIdx = 0;
			}
			return SupportedLanguages[selectedIdx].locale;
		}
	}

	private TalmeroTheme SelectedTheme
	{
		// Dark only when the dark toggle is on, so both toggles off yields Light.
		get { return DarkThemeToggle.IsOn ? TalmeroTheme.Dark : TalmeroTheme.Light; }
	}

	#endregion //Properties

	#region [Constructor]

	public ThemePanelViewModel()
	{
		Visible = false;

		foreach (var (localeKey, _) in SupportedLanguages)
		{
			var item = LocaleDropdown.AddItem();
			item.textVM.LocaleGroup = GetString422();
			item.textVM.LocaleKey = localeKey;
			item.textVM.PlainTextMode = false;
			item.textVM.LocaleOverride = true;
		}

		LocaleDropdown.SetSelectedItem(0);

		DarkThemeToggle.clickCommandFunc = ClickDarkThemeCommand;
		LightThemeToggle.clickCommandFunc = ClickLightThemeCommand;
		ConfirmButton.clickCommandFunc = ClickConfirmCommand;
		CloseButton.clickCommandFunc = ClickCloseCommand;
	}

	#endregion //Constructor

	#region [Methods]

	public void ShowPanel()
	{
		var curConfig = SingletonBase<AppData>.Instance.Config;

		// A config locale that is not in the list makes FindIndex return -1, and the first
		// language is selected.
		var languageDDIdx = Array.FindIndex(SupportedLanguages, l => l.locale == curConfig.locale);
		LocaleDropdown.SetSelectedItem(languageDDIdx < 0 ? 0 : languageDDIdx);

		SetTheme(curConfig.theme);

		Visible = true;
	}

	public void ReloadPanel()
	{
		ShowPanel();
	}
	
	#region CommandHelper

	private ICommand ClickConfirmCommand()
	{
		var applyCmd = new ThemeLocaleCommand(SelectedLocale, SelectedTheme);
		var hideCmd = new ActionCommand(() => { Visible = false; });

		// The settings are applied before the panel is hidden.
		return new CommandSequence(new ICommand[] { applyCmd, hideCmd });
	}

	private ICommand ClickCloseCommand()
	{
		// Unconfirmed edits stay in the controls, but the next ShowPanel overwrites them from
		// config.
		return new ActionCommand(() => { Visible = false; });
	}

	#endregion //CommandHelper

	#region Theme

	private void SetTheme(TalmeroTheme setTheme)
	{
		// Both toggles are set together, so for Light or Dark exactly one of them is on.
		LightThemeToggle.IsOn = setTheme == TalmeroTheme.Light;
		DarkThemeToggle.IsOn = setTheme == TalmeroTheme.Dark;
	}

	private ICommand ClickLightThemeCommand()
	{
		return ClickThemeCommand(TalmeroTheme.Light);
	}

	private ICommand ClickDarkThemeCommand()
	{
		return ClickThemeCommand(TalmeroTheme.Dark);
	}

	private ICommand ClickThemeCommand(TalmeroTheme theme)
	{
		return new ActionCommand(() => { SetTheme(theme); });
	}

	#endregion //Theme
	#endregion //Methods
}
