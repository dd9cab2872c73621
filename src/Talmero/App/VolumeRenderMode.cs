/*
 * Volume display mode: direct rendering, maximum intensity projection, or isosurface.
 */
namespace Talmero.App
{
    public enum VolumeRenderMode
    {
        DirectVolumeRendering,
        MaximumIntensityProjection,
        IsosurfaceRendering
    }
}
