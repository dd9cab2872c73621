using Talmero.Core;
using System;

namespace Talmero.CMesh
{
    /// <summary>
    /// Represents a geodesic path on a mesh.
    /// </summary>
    public class CMeshGeodesicPath : IDisposable
    {
        private IntPtr _handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="CMeshGeodesicPath"/> class with the specified mesh.
        /// </summary>
        /// <param name="mesh">The mesh to compute the geodesic path on.</param>
        public CMeshGeodesicPath(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed)
            {
                throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            }
            // Bound to the mesh's handle, so the mesh should stay undisposed while this object is
            // in use.
            _handle = CMethod.Talmero_CreateCMeshGeodesicPath(mesh.Handle);
            if (_handle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed to create CMeshGeodesicPath.");
            }
        }

        /// <summary>
        /// Sets the start and end points of the geodesic path.
        /// </summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        public bool SetStartEnd(MeshFacePoint start, MeshFacePoint end)
        {
            DisposeException();
            return CMethod.Talmero_CMeshGeodesicPath_SetStartEnd( _handle, start, end);
        }

        /// <summary>
        /// Sets the points to define the geodesic path.
        /// </summary>
        /// <param name="paths">The points on the path.</param>
        public bool SetPoints(MeshFacePoint[] paths)
        {
            DisposeException();
            // An empty point list is rejected before pinning, so the native setter always receives
            // at least one point.
            if (paths == null || paths.Length == 0)
            {
                throw new ArgumentException("Paths cannot be null or empty.", nameof(paths));
            }

            using var pinnedArr = new TalmeroPinnedArray<MeshFacePoint>(paths);
            return CMethod.Talmero_CMeshGeodesicPath_SetPoints(_handle, pinnedArr.ToWrapper());
        }

        /// <summary>
        /// Sets whether to exclude the start point.
        /// </summary>
        /// <param name="set"><c>true</c> to exclude the start point; otherwise, <c>false</c>.</param>
        public void SetExcludeStart(bool set)
        {
            DisposeException();
            CMethod.Talmero_CMeshGeodesicPath_SetExcludeStart(_handle, set);
        }

        /// <summary>
        /// Sets whether to exclude the end point.
        /// </summary>
        /// <param name="set"><c>true</c> to exclude the end point; otherwise, <c>false</c>.</param>
        public void SetExcludeEnd(bool set)
        {
            DisposeException();
            CMethod.Talmero_CMeshGeodesicPath_SetExcludeEnd(_handle, set);
        }

        /// <summary>
        /// Sets whether the geodesic path is a loop.
        /// </summary>
        /// <param name="set"><c>true</c> if the path is a loop; otherwise, <c>false</c>.</param>
        public void SetLoop(bool set)
        {
            DisposeException();
            CMethod.Talmero_CMeshGeodesicPath_SetLoop(_handle, set);
        }

        /// <summary>
        /// Sets the number of reduce iterations for optimization.
        /// </summary>
        /// <param name="iter">The number of iterations.</param>
        public void SetReduceIter(int iter)
        {
            DisposeException();
            CMethod.Talmero_CMeshGeodesicPath_SetReduceIter(_handle, iter);
        }

        /// <summary>
        /// Sets the method used to find the path. Default is topology method.
        /// Geometry method usually generate more closer to straight path.
        /// Dijkstra method usually generate more shortest path.
        /// </summary>
        /// <param name="method">The path-finding method.</param>
        public void SetPathFindMethod(int method)
        {
            // The method is a raw int; the mapping to the topology, geometry and Dijkstra methods
            // is defined on the native side.
            DisposeException();
            CMethod.Talmero_CMeshGeodesicPath_SetPathFindMethod(_handle, method);
        }

        /// <summary>
        /// Gets the points of the computed geodesic path.
        /// </summary>
        /// <returns>An array of vector3d representing the path points.</returns>
        public Vector3d[] GetPathPoints()
        {
            DisposeException();
            // The returned native array is released by the using after it is copied into a managed
            // array.
            using var pinnedArr = CMethod.Talmero_CMeshGeodesicPath_GetPathPoints(_handle);
            // An invalid native result becomes an empty array, so callers never receive null.
            if (pinnedArr.Invalid)
            {
                return Array.Empty<Vector3d>();
            }
            return pinnedArr.ToArray();
        }

        /// <summary>
        /// Computes the geodesic path.
        /// </summary>
        public bool ComputePath()
        {
            DisposeException();
            return CMethod.Talmero_CMeshGeodesicPath_ComputePath(_handle);
        }

        /// <summary>
        /// Gets the inside cutting mesh of the geodesic path.
        /// </summary>
        /// <param name="closeHole">Whether to close the hole.</param>
        /// <returns>The inside cutting mesh, or null if failed.</returns>
        public CMesh GetInsideCuttingMesh(bool closeHole)
        {
            DisposeException();
            var res = CMethod.Talmero_CMeshGeodesicPath_GetInsideCuttingMesh(_handle, closeHole);
            // A zero handle becomes null, so callers must check for null before using the cut
            // mesh.
            return res == IntPtr.Zero ? null : new CMesh(res);
        }

        /// <summary>
        /// Gets the outside cutting mesh of the geodesic path.
        /// </summary>
        /// <param name="closeHole">Whether to close the hole.</param>
        /// <returns>The outside cutting mesh, or null if failed.</returns>
        public CMesh GetOutsideCuttingMesh(bool closeHole)
        {
            DisposeException();
            var res = CMethod.Talmero_CMeshGeodesicPath_GetOutsideCuttingMesh(_handle, closeHole);
            return res == IntPtr.Zero ? null : new CMesh(res);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the CMeshGeodesicPath.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose throws; zeroing the handle makes any later call fail through
            // DisposeException.
            DisposeException();
            CMethod.Talmero_DestroyCMeshGeodesicPath(_handle);
            _handle = IntPtr.Zero;
        }

        private void DisposeException()
        {
            if (_handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(CMeshGeodesicPath),
                    "The CMeshGeodesicPath object has already been disposed or was never initialized.");
            }
        }
    }
}
