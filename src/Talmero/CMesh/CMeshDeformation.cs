using Talmero.Core;
using System;
using System.Collections.Generic;

namespace Talmero.CMesh
{
    /// <summary>
    /// Represents a deformation operation on a mesh.
    /// </summary>
    public class CMeshDeformation : IDisposable
    {
        private IntPtr _handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="CMeshDeformation"/> class with the specified mesh.
        /// </summary>
        /// <param name="mesh">The mesh to be deformed.</param>
        public CMeshDeformation(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed)
            {
                throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            }
            // The native object is created from the mesh's handle, so the mesh should outlive this
            // instance.
            _handle = CMethod.Talmero_CreateCMeshDeformation(mesh.Handle);
            if (_handle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed to create CMeshDeformation.");
            }
        }

        /// <summary>
        /// Updates the mesh geometry based on the current control vertices.
        /// Recomputes normals and adjusts vertex positions according to the deformation setup.
        /// </summary>
        /// <returns>True if the mesh was updated successfully, otherwise false.</returns>
        public bool UpdateMesh()
        {
            DisposeException();
            return CMethod.Talmero_CMeshDeformation_UpdateMesh(_handle);
        }

        /// <summary>
        /// Updates the mesh vertices using the specified array of new vertex positions.
        /// </summary>
        /// <param name="vertices">A single-precision float array containing the new vertex positions.</param>
        /// <returns>True if the update was successful, otherwise false.</returns>
        public bool UpdateVertices(Vector3f[] vertices)
        {
            DisposeException();
            // The array stays pinned only for the duration of this call, and the using releases
            // the pin afterwards.
            using var pinnedArr = new TalmeroPinnedArray<Vector3f>(vertices);
            return CMethod.Talmero_CMeshDeformation_UpdateVerticesF(_handle, pinnedArr.ToWrapper());
        }

        /// <summary>
        /// Updates the mesh vertices using the specified array of new vertex positions.
        /// </summary>
        /// <param name="vertices">A double-precision array containing the new vertex positions.</param>
        /// <returns>True if the update was successful, otherwise false.</returns>
        public bool UpdateVertices(Vector3d[] vertices)
        {
            DisposeException();
            using var pinnedArr = new TalmeroPinnedArray<Vector3d>(vertices);
            return CMethod.Talmero_CMeshDeformation_UpdateVerticesD(_handle, pinnedArr.ToWrapper());
        }

        /// <summary>
        /// Updates the mesh vertices using a pre-wrapped float array of new vertex positions.
        /// </summary>
        /// <param name="vertices">A wrapped float array of vertex positions.</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        public bool UpdateVertices(TalmeroNativeArrayWrapper<Vector3f> vertices)
        {
            DisposeException();
            return CMethod.Talmero_CMeshDeformation_UpdateVerticesF(_handle, vertices);
        }

        /// <summary>
        /// Updates the mesh vertices using a pre-wrapped double array of new vertex positions.
        /// </summary>
        /// <param name="vertices">A wrapped double array of vertex positions.</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        public bool UpdateVertices(TalmeroNativeArrayWrapper<Vector3d> vertices)
        {
            DisposeException();
            return CMethod.Talmero_CMeshDeformation_UpdateVerticesD(_handle, vertices);
        }

        /// <summary>
        /// Pre-compute the deformation setup.
        /// </summary>
        public bool Precompute()
        {
            DisposeException();
            return CMethod.Talmero_CMeshDeformation_Precompute(_handle);
        }

        /// <summary>
        /// Preps the internal deformation mesh by performing optional cleanup and duplicating vertex data to a new buffer.
        /// </summary>
        /// <returns>True if preparation succeeded, false otherwise.</returns>
        public bool PrepareMesh()
        {
            DisposeException();
            return CMethod.Talmero_CMeshDeformation_PrepareMesh(_handle);
        }

        /// <summary>
        /// Resets the mesh vertices to their positions at the time of Precompute.
        /// </summary>
        public void ResetPosition()
        {
            // Returns vertices to where they were when Precompute ran, so Precompute must come
            // first.
            DisposeException();
            CMethod.Talmero_CMeshDeformation_ResetPosition(_handle);
        }

        /// <summary>
        /// Sets the indices of the control vertices used for deformation.
        /// </summary>
        /// <param name="vertexIndices">An array of vertex indices.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        public bool SetControlVertexIndex(VertId[] vertexIndices)
        {
            DisposeException();
            // An empty list is rejected on the managed side, so the native setter always receives
            // at least one index.
            if (vertexIndices == null || vertexIndices.Length == 0)
            {
                throw new ArgumentException("Array cannot be null or empty.", nameof(vertexIndices));
            }

            // The indices are pinned only during this call.
            using var pinnedArr = new TalmeroPinnedArray<VertId>(vertexIndices);
            return CMethod.Talmero_CMeshDeformation_SetControlVertexIndex(_handle, pinnedArr.ToWrapper());
        }

        /// <summary>
        /// Sets the indices of the control vertices used for deformation.
        /// </summary>
        /// <param name="vertexIndices">An collection of vertex indices.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        public bool SetControlVertexIndex(List<VertId> vertexIndices)
        {
            DisposeException();
            if (vertexIndices == null || vertexIndices.Count == 0)
            {
                throw new ArgumentException("Array cannot be null or empty.", nameof(vertexIndices));
            }

            // The list is pinned through the TalmeroPinnedArray wrapper for this call only.
            using var pinnedArr = new TalmeroPinnedArray<VertId>(vertexIndices);
            return CMethod.Talmero_CMeshDeformation_SetControlVertexIndex(_handle, pinnedArr.ToWrapper());
        }

        /// <summary>
        /// Sets the move deltas for control vertices during deformation.
        /// </summary>
        /// <param name="vertexPositions">An array of vertex position deltas.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        public bool SetControlVertexMove(Vector3d[] vertexPositions)
        {
            // The deltas are passed in the same order as the indices given to
            // SetControlVertexIndex, and the two arrays are expected to be the same length.
            DisposeException();
            if (vertexPositions == null || vertexPositions.Length == 0)
            {
                throw new ArgumentException("Array cannot be null or empty.", nameof(vertexPositions));
            }

            using var pinnedArr = new TalmeroPinnedArray<Vector3d>(vertexPositions);
            return CMethod.Talmero_CMeshDeformation_SetControlVertexMove(_handle, pinnedArr.ToWrapper());
        }
        

        /// <summary>
        /// Sets the target positions for control vertices.
        /// </summary>
        /// <param name="vertexPositions">An array of target vertex positions.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        public bool SetControlVertexPosition(Vector3d[] vertexPositions)
        {
            // Absolute target positions, unlike the deltas in SetControlVertexMove; they use the
            // same order as the control indices.
            DisposeException();
            if (vertexPositions == null || vertexPositions.Length == 0)
            {
                throw new ArgumentException("Array cannot be null or empty.", nameof(vertexPositions));
            }

            using var pinnedArr = new TalmeroPinnedArray<Vector3d>(vertexPositions);
            return CMethod.Talmero_CMeshDeformation_SetControlVertexPosition(_handle, pinnedArr.ToWrapper());
        }

        /// <summary>
        /// Configures whether degenerate faces should be ignored during deformation calculations.
        /// </summary>
        /// <param name="ignore">True to ignore degenerate faces, false to process them.</param>
        public void SetIgnoreDegenerateFaces(bool ignore)
        {
            DisposeException();
            CMethod.Talmero_CMeshDeformation_SetIgnoreDegenerateFaces(_handle, ignore);
        }

        /// <summary>
        /// Checks whether the current mesh has degenerate faces after the last prepare operation.
        /// </summary>
        /// <returns>True if there are degenerate faces, otherwise false.</returns>
        public bool HasDegenerateFaces()
        {
            DisposeException();
            return CMethod.Talmero_CMeshDeformation_HasDegenerateFaces(_handle);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the CMeshDeformation.
        /// </summary>
        public void Dispose()
        {
            // Throws on a second call; the handle is zeroed so any later use fails fast.
            DisposeException();
            CMethod.Talmero_DestroyCMeshDeformation(_handle);
            _handle = IntPtr.Zero;
        }

        private void DisposeException()
        {
            if (_handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(CMeshDeformation),
                    "The CMeshDeformation object has already been disposed or was never initialized.");
            }
        }
    }
}
