/*
 * Contract for a modal message box: callers set the title, information text and buttons, then
 * await it. Text comes either as a plain string or as a group and key plus smart-string arguments.
 * Buttons are addressed by integer index, and each can run an async action or a command built on
 * demand by a factory function.
 */
using Cysharp.Threading.Tasks;
using System;

namespace Talmero.App
{
    public interface IMessageBox
    {
        //please call only once
        UniTask Wait();

        UniTask<int> WaitForResult();

        #region SetInformation

        void SetInformation(string planeText);

        void SetInformation(string group, string key, params string[] smartStrings);
        #endregion

        #region SetTitle

        void SetTitle(string planeText);

        void SetTitle(string group, string key, params string[] smartStrings);

        void SetTitleIcon(string group, string key);

        void SetTitleIconColor(string group, string key);

        #endregion

        #region SetButton

        void SetButtonTheme(int buttonIndex, MessageBoxButtonType theme);

        void SetButtonText(int buttonIndex, string planeText);

        void SetButtonText(int buttonIndex, string group, string key, params string[] smartStrings);

        void SetButtonAction(int buttonIndex, Func<UniTask> action);

        void SetButtonCommand(int buttonIndex, Func<ICommand> commandFunc);
        #endregion
    }
}
