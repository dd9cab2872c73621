/*
 * Explicitly numbered attachment gizmo parts: three translate axes, six scale handles (two per
 * axis) and three rotate axes.
 */
namespace Talmero.App.Logic
{
    public enum TreatmentAttachGizmoComponentType
    {
        None = 0,
        TrsAxisX = 1,
        TrsAxisY = 2,
        TrsAxisZ = 3,
        SclAxisXLeft = 4,
        SclAxisXRight = 5,
        SclAxisYTop = 6,
        SclAxisYBottom = 7,
        SclAxisZFront = 8,
        SclAxisZBack = 9,
        RotAxisX = 10,
        RotAxisY = 11,
        RotAxisZ = 12,
    }
}
