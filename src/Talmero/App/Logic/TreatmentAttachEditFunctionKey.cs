/*
 * Zero is reserved for Empty, so LeftMouse takes the value one.
 */
namespace Talmero.App.Logic {
    public enum TreatmentAttachEditFunctionKey {
        Empty = 0,
        LeftMouse = 1,
    }
}
