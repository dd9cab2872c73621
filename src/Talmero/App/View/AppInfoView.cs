/*
 * Binds an about panel's text fields and close button to a MessageDialogVM and shows or hides the
 * panel's game object from the model's Visible flag. Visibility is set once when the view
 * initializes and again on each Visible change. The panel reuses the dialog model's title, message
 * and footer values for name, version and build date.
 */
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
            // Any other view model type makes BindImpl return false, and nothing is bound.
            var vm = viewModel as MessageDialogVM;
            if (vm != null)
            {
                _appName.Bind(vm.TitleVM);
                _appVersion.Bind(vm.MessageVM);
                _appBuildDate.Bind(vm.FooterVM);
                _modelName.Bind(vm.TitleVM);
                _closeButton.Bind(vm.ConfirmButton);
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Unbind mirrors BindImpl member for member, so a field added to one must be added to
            // the other.
            var vm = viewModel as MessageDialogVM;
            if (vm != null)
            {
                _appName.Unbind(vm.TitleVM);
                _appVersion.Unbind(vm.MessageVM);
                _appBuildDate.Unbind(vm.FooterVM);
                _modelName.Unbind(vm.TitleVM);
                _closeButton.Unbind(vm.ConfirmButton);
            }
        }

        protected override void InitializeViewImpl()
        {
            var vm = GetViewModel<MessageDialogVM>();
            if (vm == null) return;

            // A null view model leaves the current active state unchanged.
            gameObject.SetActive(vm.Visible);
        }
        
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            var infoVm = vm as MessageDialogVM;
            if (infoVm == null) return;

            // Only Visible is handled here, and any other property name is ignored.
            if (name == nameof(infoVm.Visible))
            {
                gameObject.SetActive(infoVm.Visible);
            }
        }
        #endregion
    }
}
