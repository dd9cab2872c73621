/*
 * Two move modes, Add and Set; Add is the zero default.
 */
namespace Talmero.App.Logic
{
    public enum TreatmentMoveMode
    {
        Add,
        Set,
    }
}
