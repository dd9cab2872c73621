/*
 * Creates message boxes. Each call asks the MessageBoxVM held by the ViewModelManager singleton
 * for a fresh box item and wraps it as a two-button result box, a one-button alert or a
 * three-button select box.
 */
using Talmero.Core;

namespace Talmero.App
{
    public static class MessageBoxFactory
    {
        private static MessageBoxVM GetVM()
        {
            return SingletonBase<ViewModelManager>.Instance.GetViewModel<MessageBoxVM>();
        }

        public static ResultMessageBox CreateResultMessageBox()
        {
            // Each call creates a new item, so two calls give two independent boxes.
            return new ResultMessageBox(GetVM().CreateBoxItem());
        }

        public static AlertMessageBox CreateAlertMessageBox()
        {
            return new AlertMessageBox(GetVM().CreateBoxItem());
        }

        public static SelectMessageBox CreateSelectMessageBox()
        {
            return new SelectMessageBox(GetVM().CreateBoxItem());
        }
    }
}
