#region

using UnityEngine;

#endregion

namespace Talmero.App.View
{
    /// <summary>
    /// About panel showing app name, version and build date. Visibility follows the view model's
    /// Visible property.
    /// </summary>
    public class AppInfoView : TalmeroView
    {
        [SerializeField] private TalmeroText _appName;
        [SerializeField] private TalmeroText _appVersion;
        [SerializeField] private TalmeroText _appBuildDate;
        [SerializeField] private TalmeroText _modelName;
        [SerializeField] private TalmeroButton _closeButton;
        
        #region MVVM handling

        protected override bool BindImpl(IViewModel viewModel)
        {
            var vm = viewModel as AppInfoViewModel;
            if (vm != null)
            {
                _appName.Bind(vm.AppName);
                _appVersion.Bind(vm.AppVersion);
                _appBuildDate.Bind(vm.AppBuildDate);
                _modelName.Bind(vm.AppName);
                _closeButton.Bind(vm.CloseButton);
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            var vm = viewModel as AppInfoViewModel;
            if (vm != null)
            {
                _appName.Unbind(vm.AppName);
                _appVersion.Unbind(vm.AppVersion);
                _appBuildDate.Unbind(vm.AppBuildDate);
                _modelName.Unbind(vm.AppName);
                _closeButton.Unbind(vm.CloseButton);
            }
        }

        protected override void InitializeViewImpl()
        {
            var vm = GetViewModel<AppInfoViewModel>();
            if (vm == null) return;

            // A null view model leaves the current active state unchanged.
            gameObject.SetActive(vm.Visible);
        }
        
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            var infoVm = vm as AppInfoViewModel;
            if (infoVm == null) return;

            if (name == Visible_PropName)
            {
                gameObject.SetActive(infoVm.Visible);
            }
        }
        #endregion
    }
}
