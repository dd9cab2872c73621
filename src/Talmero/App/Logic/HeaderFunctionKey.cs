/*
 * Numbers two on/off toggles, then six view keys, counting up from zero.
 */
namespace Talmero.App.Logic {
    public enum HeaderFunctionKey {
        UpperOnOff = 0,
        LowerOnOff = 1,
        UpperBottomView = 2,
        Right = 3,
        Front = 4,
        Back = 5,
        Left = 6,
        LowerTopView = 7,
    }
}
