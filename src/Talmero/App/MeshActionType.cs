/*
 * Kinds of mesh update actions; UpdateMesh is the default value.
 */
namespace Talmero.App
{
    public enum MeshActionType
    {
        UpdateMesh,
        UpdateMeshForced,
        UpdateRender,
        UpdateVertex,
        Destory
    }
}
