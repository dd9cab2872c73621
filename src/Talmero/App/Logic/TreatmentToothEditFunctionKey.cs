/*
 * Numbers Escape, four arrow keys and two left modifiers from zero.
 */
namespace Talmero.App.Logic {
    public enum TreatmentToothEditFunctionKey {
        Escape = 0,
        UpArrow = 1,
        DownArrow = 2,
        LeftArrow = 3,
        RightArrow = 4,
        LeftCtrl = 5,
        LeftAlt = 6,
    }
}
