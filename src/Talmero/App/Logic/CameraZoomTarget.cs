/*
 * Two camera zoom targets, Dental and WithCbct, with Dental as the zero default.
 */
namespace Talmero.App.Logic
{
    public enum CameraZoomTarget
    {
        Dental,
        WithCbct,
    }
}
