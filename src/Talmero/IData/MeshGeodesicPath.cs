/*
 * Holds a native geodesic path object together with the raw CMesh it was built from. Callers give
 * either face points directly or plain Vector3d points, which are snapped onto the surface with
 * two CMeshQuery calls each. Callers also set options such as loop, endpoint exclusion, reduction
 * iterations and search method, call ComputePath, then read the path points or the inside and
 * outside pieces of the cut. The cut pieces come back wrapped as new CMeshData objects. The
 * wrapper forwards calls without enforcing any order between them. Being disposed depends only on
 * _geodesicPath being null.
 */
using System;
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
    /// <summary>
    /// Wraps a CMeshGeodesicPath. It also keeps the raw CMesh so that Vector3d points can be
    /// snapped onto the surface before they are passed to the native side.
    /// </summary>
    public class MeshGeodesicPath : IDisposable
    {
        private CMeshGeodesicPath _geodesicPath;
        /// <summary>
        /// Used only by the Vector3d overloads of SetPoints for projection and closest-face
        /// queries. Dispose does not clear it.
        /// </summary>
        private Talmero.CMesh.CMesh _mesh;

        public bool Disposed
        {
            get { return _geodesicPath == null; }
        }

        public MeshGeodesicPath(IMesh mesh)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh), "Mesh cannot be null.");
            }

            // DMesh is rejected before the type check, so it gets NotImplementedException rather
            // than NotSupportedException.
            if (mesh.MeshType == MeshType.DMesh)
            {
                throw new NotImplementedException("Geodesic path calculation is not implemented for Mesh3D type.");
            }

            if (mesh is CMeshData cMeshWrapper)
            {
                // Both fields come from the same CMeshData, so the snapped points always refer to
                // the mesh the path object was built on.
                _geodesicPath = new CMeshGeodesicPath(cMeshWrapper.Mesh);
                _mesh = cMeshWrapper.Mesh;
            }
            else
            {
                throw new NotSupportedException("Unsupported mesh type for GeodesicPath.");
            }
        }

        public bool ComputePath()
        {
            DisposeException();
            return _geodesicPath.ComputePath();
        }

        /// <summary>
        /// Start and end are passed through unchecked, unlike the array and list overloads.
        /// </summary>
        public bool SetPoints(MeshFacePoint start, MeshFacePoint end)
        {
            DisposeException();
            return _geodesicPath.SetStartEnd(start, end);
        }

        public bool SetPoints(MeshFacePoint[] points)
        {
            DisposeException();
            // The disposal check runs first, so a disposed instance given a null array throws
            // ObjectDisposedException rather than ArgumentException.
            if (points is null || points.Length == 0)
            {
                throw new ArgumentException("Points cannot be null or empty.", nameof(points));
            }

            return _geodesicPath.SetPoints(points);
        }

        public bool SetPoints(Vector3d[] points)
        {
            DisposeException();
            if (points is null || points.Length == 0)
            {
                throw new ArgumentException("Points cannot be null or empty.", nameof(points));
            }

            // Each point is mapped to its projection on the surface and to the nearest face. The
            // two are separate queries, and both use the original point.
            MeshFacePoint[] meshFacePoint = new MeshFacePoint[points.Length];
            // For three input points this builds three face points with six queries: a projection
            // and a closest-face lookup per point.
            for (int i = 0; i < points.Length; i++)
            {
                meshFacePoint[i].position = CMeshQuery.ProjectedPoint(_mesh,points[i]);
                meshFacePoint[i].id = CMeshQuery.ClosestFaceId(_mesh, points[i]);
            }

            return _geodesicPath.SetPoints(meshFacePoint);
        }
        /// <summary>
        /// Same checks and snapping as the Vector3d array overload, working on Count instead of
        /// Length.
        /// </summary>
        public bool SetPoints(System.Collections.Generic.List<Vector3d> points)
        {
            DisposeException();
            if (points is null || points.Count == 0)
            {
                throw new ArgumentException("Points cannot be null or empty.", nameof(points));
            }

            MeshFacePoint[] meshFacePoint = new MeshFacePoint[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                meshFacePoint[i].position = CMeshQuery.ProjectedPoint(_mesh, points[i]);
                meshFacePoint[i].id = CMeshQuery.ClosestFaceId(_mesh, points[i]);
            }
            return _geodesicPath.SetPoints(meshFacePoint);

        }

        public void SetExcludeStart(bool set)
        {
            DisposeException();
            _geodesicPath.SetExcludeStart(set);
        }

        public void SetExcludeEnd(bool set)
        {
            DisposeException();
            _geodesicPath.SetExcludeEnd(set);
        }

        public void SetLoop(bool set)
        {
            DisposeException();
            _geodesicPath.SetLoop(set);
        }

        public void SetReduceIter(int iter)
        {
            DisposeException();
            // The iteration count is forwarded without any range check.
            _geodesicPath.SetReduceIter(iter);
        }

        public void SetPathFindMethod(PathFindMethod method)
        {
            DisposeException();
            // The numeric values of PathFindMethod are passed to the native side as they are, so
            // changing them changes which method is used.
            _geodesicPath.SetPathFindMethod((int)method);
        }

        public Vector3d[] GetPathPoints()
        {
            DisposeException();
            // Whatever array the native side returns is handed back directly.
            return _geodesicPath.GetPathPoints();
        }

        /// <summary>
        /// Returns null when the native cut returns no mesh.
        /// </summary>
        public IMesh GetOutsideCuttingMesh(bool fillHole)
        {
            DisposeException();
            // fillHole is passed straight through. Each call asks the native side for a new cut
            // and wraps its result in a new CMeshData.
            Talmero.CMesh.CMesh outsideMesh = _geodesicPath.GetOutsideCuttingMesh(fillHole);
            if (outsideMesh is null)
            {
                return null;
            }
            return new CMeshData(outsideMesh);
        }

        public IMesh GetInsideCuttingMesh(bool fillHole)
        {
            DisposeException();
            // Handles a null result the same way as the outside piece: it returns null instead of
            // wrapping it.
            Talmero.CMesh.CMesh insideMesh = _geodesicPath.GetInsideCuttingMesh(fillHole);
            if (insideMesh is null)
            {
                return null;
            }
            return new CMeshData(insideMesh);
        }

        private void DisposeException()
        {
            if (_geodesicPath is null)
            {
                throw new ObjectDisposedException(nameof(MeshGeodesicPath), "GeodesicPath has already been disposed.");
            }
        }

        public void Dispose()
        {
            // Calling Dispose a second time throws ObjectDisposedException, because the check
            // comes before the native Dispose.
            DisposeException();
            _geodesicPath.Dispose();
            _geodesicPath = null;
        }

        /// <summary>
        /// Converted to int in SetPathFindMethod, so these numbers form the contract with the
        /// native side.
        /// </summary>
        public enum PathFindMethod
        {
            DijkstraBiDir = 0,
            DijkstraAStar = 1,
            FastMarching = 2
        }
    }
}
