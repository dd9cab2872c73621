namespace Talmero.IData
{
    /// <summary>
    /// Options of MeshAPI.MeshRemesh, which refuses every mesh, so it carries no fields.
    /// </summary>
    public struct RemeshOption
    {
    }

    /// <summary>
    /// Options of MeshAPI.CleanMesh, which does not pass them on, so it carries no fields.
    /// </summary>
    public struct CleanMeshOption
    {
    }

    /// <summary>
    /// A mesh on the DMesh engine. No such engine is in the program (part 005's DMesh holds fields
    /// only), so nothing creates one; MeshAPI refuses it where it checks for it.
    /// </summary>
    public class DMeshData
    {
    }

    /// <summary>
    /// Projection of points onto a mesh surface.
    /// </summary>
    public interface IMeshProjection : Talmero.Core.IProjection
    {
        Talmero.Core.Vector3d Project(Talmero.Core.Vector3d point, ref Talmero.Core.Vector3d normal);
        Talmero.Core.MLMeshFacePoint ProjectToFace(Talmero.Core.Vector3d point);
        Talmero.Core.MeshTrianglePoint ProjectToTriangle(Talmero.Core.Vector3d point);
        Talmero.Core.VertId ProjectToVertex(Talmero.Core.Vector3d point);
    }
}
