/*
 * Chooses orthographic or perspective projection for ITalmeroCamera.ProjectionType.
 */
namespace Talmero.App
{
    public enum CameraProjectionType
    {
        Orthographic,
        Perspective
    }
}
