using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Binds each header control to the matching member of a HeaderVM; any other view model is
    /// refused and nothing is bound.
    /// </summary>
    public class HeaderView : TalmeroView
    {
        [SerializeField]
        private TalmeroToggleButton _maxToggle;

        [SerializeField]
        private TalmeroToggleButton _manToggle;

        [SerializeField]
        private TalmeroButton _maxOccToggle;

        [SerializeField]
        private TalmeroButton _rightToggle;

        [SerializeField]
        private TalmeroButton _frontToggle;

        [SerializeField]
        private TalmeroButton _backToggle;

        [SerializeField]
        private TalmeroButton _leftToggle;

        [SerializeField]
        private TalmeroButton _manOccToggle;

        [SerializeField]
        private TalmeroToggleButton _multiViewToggle;

        [SerializeField]
        private TalmeroToggleButton _dualViewToggle;

        [SerializeField]
        private TalmeroDropdown _modelViewDropdown;

        [SerializeField]
        private TalmeroToggleButton _iprToggle;

        [SerializeField]
        private TalmeroToggleButton _attachmentToggle;

        [SerializeField]
        private TalmeroToggleButton _teethMovementToggle;

        [SerializeField]
        private TalmeroToggleButton _ponticToggle;

        [SerializeField]
        private TalmeroToggleButton _occlusionToggle;

        [SerializeField]
        private TalmeroToggleButton _uneruptedToggle;

        [SerializeField]
        private TalmeroButton _settings;

        [SerializeField]
        private TalmeroToggleUI _settingsView;

        [SerializeField]
        private TalmeroButton _appInfo;

        [SerializeField]
        private TalmeroButton _appSetting;

        /// <summary>
        /// Returns false without touching any control when the view model is not a HeaderVM, so a
        /// wrong type leaves the header unbound.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is HeaderVM headerVm)
            {
                _maxToggle.Bind(headerVm.Max);
                _manToggle.Bind(headerVm.Man);
                _maxOccToggle.Bind(headerVm.MaxOcc);
                _rightToggle.Bind(headerVm.Right);
                _frontToggle.Bind(headerVm.Front);
                _backToggle.Bind(headerVm.Back);
                _leftToggle.Bind(headerVm.Left);
                _manOccToggle.Bind(headerVm.ManOcc);
                _multiViewToggle.Bind(headerVm.Multi);
                _dualViewToggle.Bind(headerVm.Dual);
                _modelViewDropdown.Bind(headerVm.ViewMode);
                _iprToggle.Bind(headerVm.IPR);
                _attachmentToggle.Bind(headerVm.Attachment);
                _teethMovementToggle.Bind(headerVm.TeethMovement);
                _ponticToggle.Bind(headerVm.Pontic);
                _occlusionToggle.Bind(headerVm.Occlusion);
                _uneruptedToggle.Bind(headerVm.Unerupted);
                _settings.Bind(headerVm.Settings);
                _settingsView.Bind(headerVm.SettingsView);
                _appInfo.Bind(headerVm.AppInfo);
                _appSetting.Bind(headerVm.AppSetting);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The view mode is applied only while the object is active in the hierarchy; an inactive
        /// header gets it later from OnEnableImpl instead.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            if (GetViewModel<HeaderVM>() is { } headerVm && gameObject.activeInHierarchy)
            {
                headerVm.ApplyViewMode();
            }
        }

        /// <summary>
        /// Must release exactly the members bound in BindImpl, one for one, or a control keeps
        /// reacting to a view model that is gone.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is HeaderVM headerVm)
            {
                _maxToggle.Unbind(headerVm.Max);
                _manToggle.Unbind(headerVm.Man);
                _maxOccToggle.Unbind(headerVm.MaxOcc);
                _rightToggle.Unbind(headerVm.Right);
                _frontToggle.Unbind(headerVm.Front);
                _backToggle.Unbind(headerVm.Back);
                _leftToggle.Unbind(headerVm.Left);
                _manOccToggle.Unbind(headerVm.ManOcc);
                _multiViewToggle.Unbind(headerVm.Multi);
                _dualViewToggle.Unbind(headerVm.Dual);
                _modelViewDropdown.Unbind(headerVm.ViewMode);
                _iprToggle.Unbind(headerVm.IPR);
                _attachmentToggle.Unbind(headerVm.Attachment);
                _teethMovementToggle.Unbind(headerVm.TeethMovement);
                _ponticToggle.Unbind(headerVm.Pontic);
                _occlusionToggle.Unbind(headerVm.Occlusion);
                _uneruptedToggle.Unbind(headerVm.Unerupted);
                _settings.Unbind(headerVm.Settings);
                _settingsView.Unbind(headerVm.SettingsView);
                _appInfo.Unbind(headerVm.AppInfo);
                _appSetting.Unbind(headerVm.AppSetting);
                
                // Besides the controls, the view model's own model event handlers are detached so
                // that an unbound header stops receiving model updates.
                headerVm.UnbindModelEventHandler();
            }
        }

        #region Monobehaviour Callback Methods

        /// <summary>
        /// Model handlers are detached on disable and the view mode is reapplied on enable, so a
        /// hidden header does not follow model events.
        /// </summary>
        protected override void OnDisableImpl()
        {
            if (GetViewModel<HeaderVM>() is { } headerVm)
            {
                headerVm.UnbindModelEventHandler();
            }
        }
        
        /// <summary>
        /// Reapplies the view mode on re-enable, because changes made while the header was disabled
        /// were not observed.
        /// </summary>
        protected override void OnEnableImpl()
        {
            if (GetViewModel<HeaderVM>() is { } headerVm)
            {
                headerVm.ApplyViewMode();
            }
        }

        #endregion
        
    }
}
