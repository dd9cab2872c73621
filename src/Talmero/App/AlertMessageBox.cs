/*
 * Alert message box with exactly one button, built on MessageBoxBase.
 */
namespace Talmero.App
{
    public class AlertMessageBox : MessageBoxBase
    {
        public AlertMessageBox(MessageBoxItemVM vm) : base(vm, 1)
        {

        }
    }
}
