/*
 * Renders one entry of a message box: an optional title row with an icon, a message text and three
 * buttons. Binding a MessageBoxItemVM stores it and hands its sub-models to the child views, and
 * each button view receives both a button model and a text model. InitializeViewImpl then applies
 * visibility, button themes and title state. Later property changes from the same model re-run
 * only the part they affect. Unbinding releases every child binding and clears the stored model,
 * after which the update helpers return early.
 */
using UnityEngine;

namespace Talmero.App
{
    public class MessageBoxItemView : TalmeroView
    {
        [SerializeField] private GameObject _titleRow;
        [SerializeField] private TalmeroImage _titleIcon;
        [SerializeField] private TalmeroText _titleText;
        [SerializeField] private TalmeroText _messageText;

        [SerializeField] private MessageBoxItemButtonView _button1;
        [SerializeField] private MessageBoxItemButtonView _button2;
        [SerializeField] private MessageBoxItemButtonView _button3;

        private MessageBoxItemVM _vm;

        /// <summary>
        /// Tolerates an unassigned button slot, so the theme update skips a missing button instead
        /// of failing.
        /// </summary>
        private void UpdateButtonType(MessageBoxItemButtonView btn, MessageBoxButtonType theme)
        {
            if (btn == null)
            {
                return;
            }

            btn.SetTheme(theme);
        }

        /// <summary>
        /// Reapplies all three button themes from the stored model, and returns early when no model
        /// is bound.
        /// </summary>
        private void UpdateButtonType()
        {
            if (_vm == null)
            {
                return;
            }

            UpdateButtonType(_button1, _vm.ButtonTheme1);
            UpdateButtonType(_button2, _vm.ButtonTheme2);
            UpdateButtonType(_button3, _vm.ButtonTheme3);
        }

        private void UpdateTitle()
        {
            if (_vm == null)
            {
                return;
            }

            bool visible = _vm.TitleVisible;
            // The icon shows only when the title is visible and an icon key is set. For example,
            // TitleVisible true with an empty TitleIconKey shows the title row but hides the icon.
            bool hasIcon = visible && !string.IsNullOrEmpty(_vm.TitleIconKey);

            if (_titleRow != null)
            {
                _titleRow.SetActive(visible);
            }

            if (_titleIcon != null)
            {
                _titleIcon.gameObject.SetActive(hasIcon);
                if (hasIcon)
                {
                    _titleIcon.SetSpriteThemeKey(_vm.TitleIconGroup, _vm.TitleIconKey);
                    // Without a color key the icon's color theme is not touched and keeps whatever
                    // it had before.
                    if (!string.IsNullOrEmpty(_vm.TitleIconColorKey))
                    {
                        _titleIcon.SetColorThemeKey(_vm.TitleIconColorGroup, _vm.TitleIconColorKey);
                    }
                }
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is MessageBoxItemVM vm)
            {
                _vm = vm;

                // The title text view is optional, while the message text and the three button
                // views are used without a null check and must be assigned.
                if (_titleText != null)
                {
                    _titleText.Bind(vm.titleText);
                }
                _messageText.Bind(vm.messageText);
                _button1.Bind(vm.button1);
                // Each button view takes two binds, first its button model and then its label
                // model, and routes each to both of its variants.
                _button1.Bind(vm.buttonText1);
                _button2.Bind(vm.button2);
                _button2.Bind(vm.buttonText2);
                _button3.Bind(vm.button3);
                _button3.Bind(vm.buttonText3);

                return true;
            }
            return false;
        }

        protected override void InitializeViewImpl()
        {
            // Relies on a MessageBoxItemVM having been bound first, since _vm is read here without
            // a check.
            gameObject.SetActive(_vm.Visible);
            UpdateButtonType();
            UpdateTitle();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Ignores notifications from any model other than the stored one, including the child
            // models.
            if (_vm != vm)
            {
                return;
            }

            switch (name)
            {
                case nameof(MessageBoxItemVM.ButtonTheme1):
                    UpdateButtonType(_button1, _vm.ButtonTheme1);
                    break;
                case nameof(MessageBoxItemVM.ButtonTheme2):
                    UpdateButtonType(_button2, _vm.ButtonTheme2);
                    break;
                case nameof(MessageBoxItemVM.ButtonTheme3):
                    UpdateButtonType(_button3, _vm.ButtonTheme3);
                    break;
                // All five title fields share one handler because the icon's state depends on
                // several of them together.
                case nameof(MessageBoxItemVM.TitleVisible):
                case nameof(MessageBoxItemVM.TitleIconGroup):
                case nameof(MessageBoxItemVM.TitleIconKey):
                case nameof(MessageBoxItemVM.TitleIconColorGroup):
                case nameof(MessageBoxItemVM.TitleIconColorKey):
                    UpdateTitle();
                    break;
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Only the currently stored model is released; a call with any other model leaves the
            // bindings intact.
            if (_vm == viewModel)
            {
                if (_titleText != null)
                {
                    _titleText.Unbind(_vm.titleText);
                }
                _messageText.Unbind(_vm.messageText);
                _button1.Unbind(_vm.button1);
                _button1.Unbind(_vm.buttonText1);
                _button2.Unbind(_vm.button2);
                _button2.Unbind(_vm.buttonText2);
                _button3.Unbind(_vm.button3);
                _button3.Unbind(_vm.buttonText3);

                // Cleared last, because the child unbinds above still read the sub-models through
                // it.
                _vm = null;
            }
        }
    }

}
