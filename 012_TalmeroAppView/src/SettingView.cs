using Talmero.App.Logic;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Settings panel; its visibility follows SettingVM.Visible both at init and on every change.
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

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is SettingVM settingVm)
            {
                _languageDropdown.Bind(settingVm.Language);
                _lightTheme.Bind(settingVm.LightTheme);
                _darkTheme.Bind(settingVm.DarkTheme);
                _okButton.Bind(settingVm.OkButton);
                _cancelButton.Bind(settingVm.CancelButton);
                
                return true;
            }
            
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is SettingVM settingVm)
            {
                _languageDropdown.Unbind(settingVm.Language);
                _lightTheme.Unbind(settingVm.LightTheme);
                _darkTheme.Unbind(settingVm.DarkTheme);
                _okButton.Unbind(settingVm.OkButton);
                _cancelButton.Unbind(settingVm.CancelButton);
            }
        }

        /// <summary>
        /// Without a SettingVM the active state is left untouched.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            var vm = GetViewModel<SettingVM>();
            if (vm == null) return;

            gameObject.SetActive(vm.Visible);
        }

        /// <summary>
        /// Only the Visible property is handled; other property changes from the view model are
        /// ignored here.
        /// </summary>
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm is not SettingVM settingVm)
                return;

            if (name == nameof(settingVm.Visible))
            {
                gameObject.SetActive(settingVm.Visible);
            }
        }

        #endregion
    }
}
