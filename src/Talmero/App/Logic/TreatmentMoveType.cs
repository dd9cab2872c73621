/*
 * Six abbreviated move kinds, followed by Translation, Rotation and All.
 */
namespace Talmero.App.Logic
{
    public enum TreatmentMoveType
    {
        MD,
        BL,
        IE,
        ROT,
        TOR,
        TIP,
        Translation,
        Rotation,
        All
    }
}
