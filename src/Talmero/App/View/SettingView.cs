/*
 * Binds five settings controls to a ThemePanelViewModel and drives the panel's own active state
 * from its Visible flag. BindImpl and UnbindImpl pair each control with the same view model
 * member, InitializeViewImpl sets the starting visibility, and OnPropertyChangedImpl reapplies it
 * whenever Visible is reported as changed.
 */
using Talmero.App.Logic;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Settings panel; its visibility follows ThemePanelViewModel.Visible both at init and on every
    /// change.
    /// </summary>
    public class SettingView : TalmeroView
    {
        [SerializeField]
        private TalmeroDropdown _languageDropdown;

        [SerializeField]
        private TalmeroToggleButton _lightTheme;

        [SerializeField]
        private TalmeroToggleButton _darkTheme;

        [SerializeField]
        private TalmeroButton _okButton;

        [SerializeField]
        private TalmeroButton _cancelButton;
        
        #region Overrides of TalmeroView

        /// <summary>
        /// Any view model other than a ThemePanelViewModel returns false and leaves all five
        /// controls unbound.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is ThemePanelViewModel settingVm)
            {
                _languageDropdown.Bind(settingVm.LocaleDropdown);
                _lightTheme.Bind(settingVm.LightThemeToggle);
                _darkTheme.Bind(settingVm.DarkThemeToggle);
                _okButton.Bind(settingVm.ConfirmButton);
                _cancelButton.Bind(settingVm.CloseButton);
                
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Releases the same five members BindImpl bound, one for one; a pair left out here would
        /// keep that control tied to the old view model.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is ThemePanelViewModel settingVm)
            {
                _languageDropdown.Unbind(settingVm.LocaleDropdown);
                _lightTheme.Unbind(settingVm.LightThemeToggle);
                _darkTheme.Unbind(settingVm.DarkThemeToggle);
                _okButton.Unbind(settingVm.ConfirmButton);
                _cancelButton.Unbind(settingVm.CloseButton);
            }
        }

        /// <summary>
        /// Without a ThemePanelViewModel the active state is left untouched.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            var vm = GetViewModel<ThemePanelViewModel>();
            if (vm == null) return;

            // Visibility is applied to this object itself, so hiding the panel deactivates the
            // whole panel rather than any one control.
            gameObject.SetActive(vm.Visible);
        }

        /// <summary>
        /// Only the Visible property is handled; other property changes from the view model are
        /// ignored here.
        /// </summary>
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm is not ThemePanelViewModel settingVm)
                return;

            // nameof yields the plain string "Visible", so this only matches when the view model
            // raises that exact property name.
            if (name == nameof(settingVm.Visible))
            {
                gameObject.SetActive(settingVm.Visible);
            }
        }

        #endregion
    }
}
