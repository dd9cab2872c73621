/*
 * Single-member key enum; LeftMouse is zero, equal to its default.
 */
namespace Talmero.App.Logic {
    public enum TreatmentToothGizmoFunctionKey {
        LeftMouse = 0,
    }
}
