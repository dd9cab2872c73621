/*
 * Drives one message-box item view model with a fixed count of one to three buttons. The
 * constructor shows the used buttons and gives them default themes. The setters write text, locale
 * keys, themes, actions and commands into the view model. Button indices run from 1, and any index
 * above the button count is silently ignored. WaitForResult wraps the current button actions so
 * that a press records its index, then waits for the view model to close.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Talmero.App
{
    public abstract class MessageBoxBase : IMessageBox
    {
        protected readonly MessageBoxItemVM _vm;
        /// <summary>
        /// Fixed at construction within 1 to 3. IsValidButtonIndex uses it to bound every
        /// index-taking setter.
        /// </summary>
        private readonly int _buttonCount;

        protected MessageBoxBase(MessageBoxItemVM vm, int buttonCount)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));
            // A count of 0 or 4 throws before the view model is touched.
            if (buttonCount < 1 || buttonCount > 3) throw new ArgumentOutOfRangeException(nameof(buttonCount));

            _vm = vm;
            _buttonCount = buttonCount;

            // With a count of 2, buttons 1 and 2 are shown and button 3 is hidden.
            _vm.button1.Visible = true;
            _vm.button2.Visible = buttonCount >= 2;
            _vm.button3.Visible = buttonCount >= 3;

            //Default button style
            _vm.ButtonTheme1 = MessageBoxButtonType.Type1;
            // Button 1 gets Type1 and the others get Type2; themes of unused buttons are left as
            // they were.
            if (buttonCount >= 2) _vm.ButtonTheme2 = MessageBoxButtonType.Type2;
            if (buttonCount >= 3) _vm.ButtonTheme3 = MessageBoxButtonType.Type2;
        }

        public UniTask Wait()
        {
            return _vm.Wait();
        }

        /// <summary>
        /// Returns the index of the last wrapped button whose action ran, or 0 if the view model
        /// finishes waiting without any. Actions are captured when this is called, so
        /// SetButtonAction must come first; a later call replaces the wrapper and that press would
        /// not be recorded.
        /// </summary>
        public virtual async UniTask<int> WaitForResult()
        {
            int result = 0;

            // The old action is captured before it is replaced so the wrapper can still run it
            // after recording the index.
            var prevAction1 = _vm.btnAction1;
            _vm.btnAction1 = async () =>
            {
                result = 1;
                if (prevAction1 != null)
                {
                    await prevAction1();
                }
            };

            if (_buttonCount >= 2)
            {
                var prevAction2 = _vm.btnAction2;
                _vm.btnAction2 = async () =>
                {
                    result = 2;
                    if (prevAction2 != null)
                    {
                        await prevAction2();
                    }
                };
            }

            if (_buttonCount >= 3)
            {
                var prevAction3 = _vm.btnAction3;
                _vm.btnAction3 = async () =>
                {
                    result = 3;
                    if (prevAction3 != null)
                    {
                        await prevAction3();
                    }
                };
            }

            // The result is read only after the view model's wait completes, so it reflects the
            // presses made up to then.
            await _vm.Wait();
            return result;
        }

        /// <summary>
        /// Plain text replaces any locale binding, and the title is made visible.
        /// </summary>
        public void SetTitle(string planeText)
        {
            _vm.titleText.PlainTextMode = true;
            _vm.titleText.Text = planeText;
            _vm.TitleVisible = true;
        }

        /// <summary>
        /// LocaleOverride and SmartStrings are set before SetLocale, so they are already in place
        /// when the key is applied.
        /// </summary>
        public void SetTitle(string group, string key, params string[] smartStrings)
        {
            _vm.titleText.PlainTextMode = false;
            _vm.titleText.LocaleOverride = true;
            _vm.titleText.SmartStrings = smartStrings;
            _vm.titleText.SetLocale(group, key);
            _vm.TitleVisible = true;
        }

        /// <summary>
        /// Changes only the icon keys, not whether the title is shown.
        /// </summary>
        public void SetTitleIcon(string group, string key)
        {
            _vm.TitleIconGroup = group;
            _vm.TitleIconKey = key;
        }

        public void SetTitleIconColor(string group, string key)
        {
            _vm.TitleIconColorGroup = group;
            _vm.TitleIconColorKey = key;
        }

        /// <summary>
        /// Unlike SetTitle, this leaves visibility alone.
        /// </summary>
        public void SetInformation(string planeText)
        {
            _vm.messageText.PlainTextMode = true;
            _vm.messageText.Text = planeText;
        }

        public void SetInformation(string group, string key, params string[] smartStrings)
        {
            _vm.messageText.PlainTextMode = false;
            _vm.messageText.LocaleOverride = true;
            _vm.messageText.SmartStrings = smartStrings;
            _vm.messageText.SetLocale(group, key);
        }

        /// <summary>
        /// An out-of-range index does nothing. For example, index 3 on a two-button box is ignored.
        /// </summary>
        public void SetButtonTheme(int buttonIndex, MessageBoxButtonType theme)
        {
            if (!IsValidButtonIndex(buttonIndex)) return;

            switch (buttonIndex)
            {
                case 1: _vm.ButtonTheme1 = theme; break;
                case 2: _vm.ButtonTheme2 = theme; break;
                case 3: _vm.ButtonTheme3 = theme; break;
            }
        }

        public void SetButtonText(int buttonIndex, string planeText)
        {
            var textVM = GetButtonTextVM(buttonIndex);
            if (textVM == null) return;

            textVM.PlainTextMode = true;
            textVM.Text = planeText;
        }

        public void SetButtonText(int buttonIndex, string group, string key, params string[] smartStrings)
        {
            var textVM = GetButtonTextVM(buttonIndex);
            if (textVM == null) return;

            textVM.PlainTextMode = false;
            textVM.LocaleOverride = true;
            textVM.SmartStrings = smartStrings;
            textVM.SetLocale(group, key);
        }

        /// <summary>
        /// Replaces the action outright. Null is accepted, and the WaitForResult wrapper skips a
        /// null previous action.
        /// </summary>
        public void SetButtonAction(int buttonIndex, Func<UniTask> action)
        {
            if (!IsValidButtonIndex(buttonIndex)) return;

            switch (buttonIndex)
            {
                case 1: _vm.btnAction1 = action; break;
                case 2: _vm.btnAction2 = action; break;
                case 3: _vm.btnAction3 = action; break;
            }
        }

        /// <summary>
        /// Commands are stored apart from actions, and WaitForResult wraps only the actions.
        /// </summary>
        public void SetButtonCommand(int buttonIndex, Func<ICommand> commandFunc)
        {
            if (!IsValidButtonIndex(buttonIndex)) return;

            switch (buttonIndex)
            {
                case 1: _vm.btnFunc1 = commandFunc; break;
                case 2: _vm.btnFunc2 = commandFunc; break;
                case 3: _vm.btnFunc3 = commandFunc; break;
            }
        }

        /// <summary>
        /// The valid range is 1 to the button count, with no zero-based index.
        /// </summary>
        private bool IsValidButtonIndex(int buttonIndex)
        {
            return buttonIndex >= 1 && buttonIndex <= _buttonCount;
        }

        private TalmeroTextVM GetButtonTextVM(int buttonIndex)
        {
            if (!IsValidButtonIndex(buttonIndex)) return null;

            return buttonIndex switch
            {
                1 => _vm.buttonText1,
                2 => _vm.buttonText2,
                3 => _vm.buttonText3,
                _ => null
            };
        }
    }
}
