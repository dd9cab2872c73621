/*
 * Select message box with three buttons, built on MessageBoxBase.
 */
namespace Talmero.App
{
    public class SelectMessageBox : MessageBoxBase
    {
        public SelectMessageBox(MessageBoxItemVM vm) : base(vm, 3)
        {
        }
    }
}
