/*
 * Abstracts a render camera: projection type with its orthographic size or field of view, clip
 * planes, a Vector4f viewport, a culling mask and several on/off flags. ScreenPointToRay turns
 * integer screen coordinates into a 3D ray, and Up and Forward are read-only direction vectors.
 */
using Talmero.Core;

namespace Talmero.App
{
    public interface ITalmeroCamera
    {
        string                Name             { get; }
        CameraProjectionType  ProjectionType   { get; set; }
        float                 OrthographicSize { get; set; }
        float                 FieldOfView      { get; set; }
        float                 NearClipPlane    { get; set; }
        float                 FarClipPlane     { get; set; }
        Vector4f              Viewport         { get; set; }

        Vector3d Up      { get; }
        Vector3d Forward { get; }

        int CullingMask { get; set; }

        bool Enabled   { get; set; }
        bool Activated { get; set; }
        bool Locked    { get; set; }

        bool HUDActivated { get; set; }

        Ray3d ScreenPointToRay(Vector2i screenPos);

        void PassFrame();

        void SetCameraRotation(CameraRotation rotation);

        bool HasRenderWindow { get; }
        bool LightEnabled    { get; set; }
    }
}
