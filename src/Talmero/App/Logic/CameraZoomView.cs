/*
 * Five camera view layouts, from Single to Multi; Single is the zero default.
 */
namespace Talmero.App.Logic
{
    public enum CameraZoomView
    {
        Single,
        Dual,
        Compare2,
        Compare3,
        Multi
    }
}
