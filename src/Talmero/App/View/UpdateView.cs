/*
 * Drives the update dialog from one ReleaseNotesViewModel. Three panels, each tied to its own
 * toggle model, hold texts, buttons and a progress slider that are bound to the model's parts. The
 * whole GameObject's active state follows the model's Visible flag, which is set at initialization
 * and again on each Visible notification. UnbindImpl releases the same children that BindImpl
 * bound, but only for the model stored at bind time.
 */
using UnityEngine;

namespace Talmero.App.View
{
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

        /// <summary>
        /// Kept so UnbindImpl can match the unbinding model and reach its parts; null when unbound.
        /// </summary>
        private ReleaseNotesViewModel _viewModel;

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is not ReleaseNotesViewModel vm)
            {
                // Any other model type returns false before _viewModel is touched, so an earlier
                // binding is kept.
                return false;
            }

            _viewModel = vm;
            // Each panel's visibility comes from its own toggle model rather than being set here,
            // unlike the Visible flag of the whole view.
            _availablePanel.Bind(vm.ToggleOne);
            _currentVersion1.Bind(vm.FirstLabelText);
            _latestVersion1.Bind(vm.SecondLabelText);
            _releaseNoteBtn1.Bind(vm.ReleaseNotesButton);
            _downloadStartBtn.Bind(vm.ButtonTwo);
            _downloadNoBtn.Bind(vm.ButtonThree);
            _downloadingPanel.Bind(vm.ToggleTwo);
            _downloadVersion.Bind(vm.ThirdLabelText);
            _downloadPercent.Bind(vm.FourthLabelText);
            _downloadSize.Bind(vm.FifthLabelText);
            _downloadSpeed.Bind(vm.SixthLabelText);
            _downloadProgress.Bind(vm.ProgressSlider);
            _downloadCancelBtn.Bind(vm.ButtonFour);
            _updatePanel.Bind(vm.ToggleThree);
            // The second pair of version texts and the second release-notes button reuse the same
            // label and button models bound above, so both panels show and act on the same values.
            _currentVersion2.Bind(vm.FirstLabelText);
            _latestVersion2.Bind(vm.SecondLabelText);
            _releaseNoteBtn2.Bind(vm.ReleaseNotesButton);
            _updateStartBtn.Bind(vm.ButtonFive);
            _updateCancelBtn.Bind(vm.ButtonSix);
            return true;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Unbinding a model other than the stored one does nothing.
            if (_viewModel != viewModel)
            {
                return;
            }
            
            _availablePanel.Unbind(_viewModel.ToggleOne);
            _currentVersion1.Unbind(_viewModel.FirstLabelText);
            _latestVersion1.Unbind(_viewModel.SecondLabelText);
            _releaseNoteBtn1.Unbind(_viewModel.ReleaseNotesButton);
            _downloadStartBtn.Unbind(_viewModel.ButtonTwo);
            _downloadNoBtn.Unbind(_viewModel.ButtonThree);
            _downloadingPanel.Unbind(_viewModel.ToggleTwo);
            _downloadVersion.Unbind(_viewModel.ThirdLabelText);
            _downloadPercent.Unbind(_viewModel.FourthLabelText);
            _downloadSize.Unbind(_viewModel.FifthLabelText);
            _downloadSpeed.Unbind(_viewModel.SixthLabelText);
            _downloadProgress.Unbind(_viewModel.ProgressSlider);
            _downloadCancelBtn.Unbind(_viewModel.ButtonFour);
            _updatePanel.Unbind(_viewModel.ToggleThree);
            _currentVersion2.Unbind(_viewModel.FirstLabelText);
            _latestVersion2.Unbind(_viewModel.SecondLabelText);
            _releaseNoteBtn2.Unbind(_viewModel.ReleaseNotesButton);
            _updateStartBtn.Unbind(_viewModel.ButtonFive);
            _updateCancelBtn.Unbind(_viewModel.ButtonSix);
            // Clearing the field after every child is released means a second unbind of the same
            // model returns early.
            _viewModel = null;
        }

        protected override void InitializeViewImpl()
        {
            var viewModel = GetViewModel<ReleaseNotesViewModel>();
            // With no ReleaseNotesViewModel available, the active state is left as it is.
            if (viewModel == null)
            {
                return;
            }
            gameObject.SetActive(viewModel.Visible);
        }
        
        protected override void OnPropertyChangedImpl(IViewModel viewModel, string name)
        {
            if (viewModel is not ReleaseNotesViewModel vm)
            {
                return;
            }
            
            // Only the Visible notification changes activation; other property names are ignored
            // here.
            if (name == nameof(vm.Visible))
            {
                gameObject.SetActive(vm.Visible);
            }
        }
    }
}
