using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Three panels for the update flow: update available, download progress, and install, each
    /// driven by its own toggle view model.
    /// </summary>
    public class UpdateView : TalmeroView
    {
        [SerializeField] private TalmeroToggleUI _availablePanel;
        [SerializeField] private TalmeroText _currentVersion1;
        [SerializeField] private TalmeroText _latestVersion1;
        [SerializeField] private TalmeroButton _releaseNoteBtn1;
        [SerializeField] private TalmeroButton _downloadStartBtn;
        [SerializeField] private TalmeroButton _downloadNoBtn;
        [SerializeField] private TalmeroToggleUI _downloadingPanel;
        [SerializeField] private TalmeroText _downloadVersion;
        [SerializeField] private TalmeroText _downloadPercent;
        [SerializeField] private TalmeroText _downloadSize;
        [SerializeField] private TalmeroText _downloadSpeed;
        [SerializeField] private TalmeroSlider _downloadProgress;
        [SerializeField] private TalmeroButton _downloadCancelBtn;
        [SerializeField] private TalmeroToggleUI _updatePanel;
        [SerializeField] private TalmeroText _currentVersion2;
        [SerializeField] private TalmeroText _latestVersion2;
        [SerializeField] private TalmeroButton _releaseNoteBtn2;
        [SerializeField] private TalmeroButton _updateStartBtn;
        [SerializeField] private TalmeroButton _updateCancelBtn;

        private UpdateViewModel _viewModel;

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is not UpdateViewModel vm)
            {
                return false;
            }

            _viewModel = vm;
            _availablePanel.Bind(vm.AvailablePanelToggleViewModel);
            // Current and latest version texts and the release note button are bound twice because
            // the available and install panels each show their own copy of the same view models.
            _currentVersion1.Bind(vm.CurrentVersion);
            _latestVersion1.Bind(vm.LatestVersion);
            _releaseNoteBtn1.Bind(vm.ReleaseNoteBtnVm);
            _downloadStartBtn.Bind(vm.DownloadStartBtnVm);
            _downloadNoBtn.Bind(vm.DownloadNoBtnVm);
            _downloadingPanel.Bind(vm.DownloadingPanelToggleViewModel);
            _downloadVersion.Bind(vm.DownloadVersionText);
            _downloadPercent.Bind(vm.DownloadPercentText);
            _downloadSize.Bind(vm.DownloadSizeText);
            _downloadSpeed.Bind(vm.DownloadSpeedText);
            _downloadProgress.Bind(vm.DownloadSliderVm);
            _downloadCancelBtn.Bind(vm.DownloadCancelBtnVm);
            _updatePanel.Bind(vm.UpdatePanelToggleViewModel);
            _currentVersion2.Bind(vm.CurrentVersion);
            _latestVersion2.Bind(vm.LatestVersion);
            _releaseNoteBtn2.Bind(vm.ReleaseNoteBtnVm);
            _updateStartBtn.Bind(vm.UpdateStartBtnVm);
            _updateCancelBtn.Bind(vm.UpdateCancelBtnVm);
            return true;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Ignores any view model other than the bound one, so a stray unbind cannot detach the
            // active bindings.
            if (_viewModel != viewModel)
            {
                return;
            }
            
            // Unbinds the same set bound in BindImpl, including both copies of the shared version
            // texts and release note button.
            _availablePanel.Unbind(_viewModel.AvailablePanelToggleViewModel);
            _currentVersion1.Unbind(_viewModel.CurrentVersion);
            _latestVersion1.Unbind(_viewModel.LatestVersion);
            _releaseNoteBtn1.Unbind(_viewModel.ReleaseNoteBtnVm);
            _downloadStartBtn.Unbind(_viewModel.DownloadStartBtnVm);
            _downloadNoBtn.Unbind(_viewModel.DownloadNoBtnVm);
            _downloadingPanel.Unbind(_viewModel.DownloadingPanelToggleViewModel);
            _downloadVersion.Unbind(_viewModel.DownloadVersionText);
            _downloadPercent.Unbind(_viewModel.DownloadPercentText);
            _downloadSize.Unbind(_viewModel.DownloadSizeText);
            _downloadSpeed.Unbind(_viewModel.DownloadSpeedText);
            _downloadProgress.Unbind(_viewModel.DownloadSliderVm);
            _downloadCancelBtn.Unbind(_viewModel.DownloadCancelBtnVm);
            _updatePanel.Unbind(_viewModel.UpdatePanelToggleViewModel);
            _currentVersion2.Unbind(_viewModel.CurrentVersion);
            _latestVersion2.Unbind(_viewModel.LatestVersion);
            _releaseNoteBtn2.Unbind(_viewModel.ReleaseNoteBtnVm);
            _updateStartBtn.Unbind(_viewModel.UpdateStartBtnVm);
            _updateCancelBtn.Unbind(_viewModel.UpdateCancelBtnVm);
            // Cleared after the unbinds, which still read the child view models through it.
            _viewModel = null;
        }

        protected override void InitializeViewImpl()
        {
            var viewModel = GetViewModel<UpdateViewModel>();
            if (viewModel == null)
            {
                return;
            }
            // Sets the initial visibility; later changes come through the Visible property
            // notification.
            gameObject.SetActive(viewModel.Visible);
        }
        
        protected override void OnPropertyChangedImpl(IViewModel viewModel, string name)
        {
            if (viewModel is not UpdateViewModel vm)
            {
                return;
            }
            
            if (name == nameof(vm.Visible))
            {
                gameObject.SetActive(vm.Visible);
            }
        }
    }
}
