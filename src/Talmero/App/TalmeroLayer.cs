/*
 * Names Unity layer indices for camera culling; a layer's mask bit is 1 << value, so Screen1 (6)
 * gives 64.
 */
namespace Talmero.App
{
    public enum TalmeroLayer
    {
        // https://docs.unity3d.com/ja/2018.4/Manual/LayerBasedCulling.html
        Default = 0,
        /// <summary>
        /// Indices 1, 2 and 4 have no name here.
        /// </summary>
        Type0 = 3,
        UI = 5,
        Screen1 = 6,
        Screen2 = 7,
        Screen3 = 8,
        Screen4 = 9,
        Screen5 = 10,
        Screen6 = 11,
        Upper = 12,
        Lower = 13,
        Type9 = 14,
        Type10 = 15,
        Type11 = 16,
        Type12 = 17,
        Type13 = 18,
        Type14 = 19,
        Type15 = 20,
        Type16 = 21,
        Type17 = 22,
        Type18 = 23,
        Type19 = 24,
        Preview = 25,
        HUD1 = 26,
        HUD2 = 27,
        HUD3 = 28,
        HUD4 = 29,
        HUD5 = 30,
        /// <summary>
        /// 31 is the highest index a 32-bit mask can hold.
        /// </summary>
        HUD6 = 31,
    }
}
