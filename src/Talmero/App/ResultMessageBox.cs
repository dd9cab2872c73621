/*
 * Result message box with two buttons, built on MessageBoxBase.
 */
namespace Talmero.App
{
    public class ResultMessageBox : MessageBoxBase
    {
        public ResultMessageBox(MessageBoxItemVM vm) : base(vm, 2)
        {
        }
    }
}
