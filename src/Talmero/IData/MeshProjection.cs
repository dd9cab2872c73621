/*
 * MeshProjection checks that the mesh is a CMeshData and delegates every query to the internal
 * CMeshProjection. CMeshProjection answers each query from CMeshQuery calls on the raw mesh: the
 * projected point, the closest face and its normal, barycentric coordinates on that face, a
 * half-edge based face point, and the closest vertex. Neither class holds any state beyond the
 * mesh reference, and neither needs disposal.
 */
using System;
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
    /// <summary>
    /// Facade over CMeshProjection. It accepts only CMeshData meshes.
    /// </summary>
    public class MeshProjection : IMeshProjection
    {
        /// <summary>
        /// Assigned only in the constructor, which otherwise throws, so the null checks below guard
        /// against a state the constructor never produces.
        /// </summary>
        private IMeshProjection _projection;

        public MeshProjection(IMesh mesh)
        {
            if (mesh == null)
                throw new ArgumentNullException(nameof(mesh));

            if (mesh is CMeshData cMeshWrapper)
            {
                // The inner object keeps only the wrapper's Mesh, not the wrapper itself.
                _projection = new CMeshProjection(cMeshWrapper);
            }
            else
            {
                throw new ArgumentException("Unsupported mesh type", nameof(mesh));
            }
        }

        public Vector3d Project(Vector3d vPoint)
        {
            if (_projection == null)
                throw new InvalidOperationException("Projection not initialized.");

            return _projection.Project(vPoint);
        }

        public Vector3d Project(Vector3d vPoint, ref Vector3d normal)
        {
            if (_projection == null)
                throw new InvalidOperationException("Projection not initialized.");

            return _projection.Project(vPoint, ref normal);
        }

        public MLMeshFacePoint ProjectToFace(Vector3d point)
        {
            if (_projection == null)
                throw new InvalidOperationException("Projection not initialized.");

            return _projection.ProjectToFace(point);
        }

        public MeshTrianglePoint ProjectToTriangle(Vector3d point)
        {
            if (_projection == null)
                throw new InvalidOperationException("Projection not initialized.");

            return _projection.ProjectToTriangle(point);
        }

        public VertId ProjectToVertex(Vector3d point)
        {
            if (_projection == null)
                throw new InvalidOperationException("Projection not initialized.");

            return _projection.ProjectToVertex(point);
        }
    }

    internal class CMeshProjection : IMeshProjection
    {
        private Talmero.CMesh.CMesh _mesh;

        public CMeshProjection(CMeshData cwrapper)
        {
            _mesh = cwrapper.Mesh;
        }

        public Vector3d Project(Vector3d vPoint)
        {
            return CMeshQuery.ProjectedPoint(_mesh, vPoint);
        }

        public Vector3d Project(Vector3d vPoint, ref Vector3d normal)
        {
            // The normal comes from the closest face, which is found in a separate query from the
            // projected point.
            FaceId faceId = CMeshQuery.ClosestFaceId(_mesh, vPoint);
            normal = CMeshQuery.GetFaceNormal(_mesh, faceId);
            return CMeshQuery.ProjectedPoint(_mesh, vPoint);
        }

        public MeshTrianglePoint ProjectToTriangle(Vector3d point)
        {
            // Three queries are made: the closest face, the projected point and the face's vertex
            // ids.
            MeshTrianglePoint mmp = new MeshTrianglePoint();
            mmp.id = CMeshQuery.ClosestFaceId(_mesh, point);
            mmp.position = CMeshQuery.ProjectedPoint(_mesh, point);
            Index3<VertId> vertices = CMeshQuery.GetFaceVerts(_mesh, mmp.id);
            // The barycentric coordinates are taken relative to the face's vertices in
            // GetFaceVerts order 0, 1 and 2.
            mmp.bary = Triangle3.BarycentricCoords(mmp.position, CMeshQuery.GetVertex(_mesh, vertices[0]), CMeshQuery.GetVertex(_mesh, vertices[1]), CMeshQuery.GetVertex(_mesh, vertices[2]));
            return mmp;
        }

        public MLMeshFacePoint ProjectToFace(Vector3d point)
        {
            // Reuses ProjectToTriangle, so this costs the same queries plus one half-edge lookup.
            MeshTrianglePoint mmp = ProjectToTriangle(point);
            // MLMeshFacePoint is built from the face's half-edge 0 together with bary.y and
            // bary.z. This assumes that half-edge lines up with the vertex order used above for
            // the barycentric coordinates.
            HEdgeId heid = CMeshQuery.HalfEdge(_mesh, mmp.id, 0);
            // bary.x is dropped because barycentric coordinates sum to one. For example, bary
            // (0.2, 0.5, 0.3) becomes MLMeshFacePoint(heid, 0.5, 0.3), and 0.2 can be recovered as
            // 1 - 0.5 - 0.3.
            return new MLMeshFacePoint(heid, mmp.bary.y, mmp.bary.z);
        }

        public VertId ProjectToVertex(Vector3d point)
        {
            // A single nearest-vertex query, with no projection onto the surface first.
            return CMeshQuery.ClosestVertId(_mesh, point);

        }
    }
}
