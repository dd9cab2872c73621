/*
 * Kinds of volume update actions, like MeshActionType but without a vertex update.
 */
namespace Talmero.App
{
    public enum VolumeActionType
    {
        UpdateVolume,
        UpdateVolumeForced,
        UpdateRender,
        Destory
    }
}
