/*
 * Numbers three inputs from zero: left Shift, left Ctrl, left mouse.
 */
namespace Talmero.App.Logic {
    public enum ModelSelectFunctionKey {
        LeftShift = 0,
        LeftCtrl = 1,
        LeftMouse = 2,
    }
}
