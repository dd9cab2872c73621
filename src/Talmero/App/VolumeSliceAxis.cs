/*
 * Slice plane; VolumeSliceExtractor maps Axial to z, Coronal to y, otherwise x.
 */
namespace Talmero.App
{
    public enum VolumeSliceAxis
    {
        Axial,
        Coronal,
        Sagittal
    }
}
