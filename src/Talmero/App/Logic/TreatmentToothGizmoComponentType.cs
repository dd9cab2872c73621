/*
 * Tooth gizmo parts: three translate axes, three rotate axes, and left and right rotate handles.
 */
namespace Talmero.App.Logic
{
    public enum TreatmentToothGizmoComponentType
    {
        None,
        TrsAxisX,
        TrsAxisY,
        TrsAxisZ,
        RotAxisX,
        RotAxisY,
        RotAxisZ,
        RotLeft,
        RotRight,
    }
}
