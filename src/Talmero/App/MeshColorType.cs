/*
 * Whether mesh color is per vertex, per face or absent.
 */
namespace Talmero.App
{
    public enum MeshColorType
    {
        None,
        Vertex,
        Face
    }
}
