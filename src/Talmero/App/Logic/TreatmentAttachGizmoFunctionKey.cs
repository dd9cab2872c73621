/*
 * Single-member key enum; LeftMouse is zero, the enum's default value.
 */
namespace Talmero.App.Logic {
    public enum TreatmentAttachGizmoFunctionKey {
        LeftMouse = 0,
    }
}
