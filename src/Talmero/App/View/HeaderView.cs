/*
 * Connects the treatment screen's header controls to one TreatmentViewModel and reapplies its view
 * mode when the header is shown. BindImpl gives each serialized control its matching view model
 * member, and UnbindImpl detaches the same pairs in the same order. InitializeViewImpl and
 * OnEnableImpl both call ApplyViewMode on the bound model. InitializeViewImpl does so only while
 * the object is active in the hierarchy, so the mode is applied again each time the header becomes
 * visible. Every serialized reference must be assigned in the scene, because the bind and unbind
 * paths call each one without a null check.
 */
using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Binds each header control to the matching member of a TreatmentViewModel; any other view
    /// model is refused and nothing is bound.
    /// </summary>
    public class HeaderView : TalmeroView
    {
        /// <summary>
        /// The upper and lower jaw controls are two-state toggles bound to UpperJawToggle and
        /// LowerJawToggle, unlike the plain view buttons that follow.
        /// </summary>
        [SerializeField]
        private TalmeroToggleButton _maxToggle;

        [SerializeField]
        private TalmeroToggleButton _manToggle;

        /// <summary>
        /// A plain TalmeroButton bound to BottomViewButton, while _manOccToggle below is bound to
        /// TopViewButton.
        /// </summary>
        [SerializeField]
        private TalmeroButton _maxOccToggle;

        /// <summary>
        /// The right, front, back and left buttons are plain buttons, each bound to the view button
        /// of the same direction.
        /// </summary>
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

        /// <summary>
        /// The only dropdown in the header, bound to ModelViewDropdown.
        /// </summary>
        [SerializeField]
        private TalmeroDropdown _modelViewDropdown;

        /// <summary>
        /// Each toggle from here to _uneruptedToggle binds to the view model toggle with the same
        /// stem name.
        /// </summary>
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

        /// <summary>
        /// _settings is the button; _settingsView is a TalmeroToggleUI bound to SettingsPanelToggle
        /// rather than to a button.
        /// </summary>
        [SerializeField]
        private TalmeroButton _settings;

        [SerializeField]
        private TalmeroToggleUI _settingsView;

        [SerializeField]
        private TalmeroButton _appInfo;

        /// <summary>
        /// Bound to ThemePanelButton, not to a member named after the field.
        /// </summary>
        [SerializeField]
        private TalmeroButton _appSetting;

        /// <summary>
        /// Returns false without touching any control when the view model is not a
        /// TreatmentViewModel, so a wrong type leaves the header unbound.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentViewModel headerVm)
            {
                _maxToggle.Bind(headerVm.UpperJawToggle);
                _manToggle.Bind(headerVm.LowerJawToggle);
                _maxOccToggle.Bind(headerVm.BottomViewButton);
                _rightToggle.Bind(headerVm.RightViewButton);
                _frontToggle.Bind(headerVm.FrontViewButton);
                _backToggle.Bind(headerVm.BackViewButton);
                _leftToggle.Bind(headerVm.LeftViewButton);
                _manOccToggle.Bind(headerVm.TopViewButton);
                _multiViewToggle.Bind(headerVm.MultiViewToggle);
                _dualViewToggle.Bind(headerVm.DualViewToggle);
                _modelViewDropdown.Bind(headerVm.ModelViewDropdown);
                _iprToggle.Bind(headerVm.IprToggle);
                _attachmentToggle.Bind(headerVm.AttachmentToggle);
                _teethMovementToggle.Bind(headerVm.TeethMovementToggle);
                _ponticToggle.Bind(headerVm.PonticToggle);
                _occlusionToggle.Bind(headerVm.OcclusionToggle);
                _uneruptedToggle.Bind(headerVm.UneruptedToggle);
                _settings.Bind(headerVm.SettingsButton);
                _settingsView.Bind(headerVm.SettingsPanelToggle);
                _appInfo.Bind(headerVm.AppInfoButton);
                _appSetting.Bind(headerVm.ThemePanelButton);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Skips ApplyViewMode while the header is inactive in the hierarchy, so an inactive header
        /// gets its view mode from OnEnableImpl instead.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            // The empty property pattern skips the call when GetViewModel yields null.
            if (GetViewModel<TreatmentViewModel>() is { } headerVm && gameObject.activeInHierarchy)
            {
                headerVm.ApplyViewMode();
            }
        }

        /// <summary>
        /// Detaches exactly the pairs BindImpl attached. A control added to one method must also be
        /// added to the other, or it stays bound to the old model.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentViewModel headerVm)
            {
                _maxToggle.Unbind(headerVm.UpperJawToggle);
                _manToggle.Unbind(headerVm.LowerJawToggle);
                _maxOccToggle.Unbind(headerVm.BottomViewButton);
                _rightToggle.Unbind(headerVm.RightViewButton);
                _frontToggle.Unbind(headerVm.FrontViewButton);
                _backToggle.Unbind(headerVm.BackViewButton);
                _leftToggle.Unbind(headerVm.LeftViewButton);
                _manOccToggle.Unbind(headerVm.TopViewButton);
                _multiViewToggle.Unbind(headerVm.MultiViewToggle);
                _dualViewToggle.Unbind(headerVm.DualViewToggle);
                _modelViewDropdown.Unbind(headerVm.ModelViewDropdown);
                _iprToggle.Unbind(headerVm.IprToggle);
                _attachmentToggle.Unbind(headerVm.AttachmentToggle);
                _teethMovementToggle.Unbind(headerVm.TeethMovementToggle);
                _ponticToggle.Unbind(headerVm.PonticToggle);
                _occlusionToggle.Unbind(headerVm.OcclusionToggle);
                _uneruptedToggle.Unbind(headerVm.UneruptedToggle);
                _settings.Unbind(headerVm.SettingsButton);
                _settingsView.Unbind(headerVm.SettingsPanelToggle);
                _appInfo.Unbind(headerVm.AppInfoButton);
                _appSetting.Unbind(headerVm.ThemePanelButton);
                
                // TreatmentViewModel subscribes to no model events, so unlike the controls there
                // are no model event handlers to detach here.
            }
        }

        #region Monobehaviour Callback Methods

        protected override void OnDisableImpl()
        {
            // TreatmentViewModel subscribes to no model events, so there are no handlers to detach.
        }
        
        /// <summary>
        /// Reapplies the view mode on each enable and does nothing when no TreatmentViewModel is
        /// bound.
        /// </summary>
        protected override void OnEnableImpl()
        {
            if (GetViewModel<TreatmentViewModel>() is { } headerVm)
            {
                headerVm.ApplyViewMode();
            }
        }

        #endregion
        
    }
}
