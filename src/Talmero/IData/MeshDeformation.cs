/*
 * Wraps a CMeshDeformation built from a CMeshData mesh and forwards each deformation call to it,
 * rejecting any other IMesh implementation at construction. Every public operation first checks
 * that the inner object still exists and throws ObjectDisposedException otherwise, so the wrapper
 * stays usable only until Dispose. Results from the inner object, mostly success flags, are
 * returned unchanged. The wrapper adds null and validity checks on inputs but does not enforce any
 * order among the setup, precompute and update calls.
 */
using System;
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
    public class MeshDeformation : IDisposable
    {
        /// <summary>
        /// Disposal is tracked only through the inner object: Dispose sets it to null, which also
        /// makes every later call throw.
        /// </summary>
        public bool Disposed { get { return _deformation == null; } }

        public IMesh Mesh
        {
            get { return _mesh; }
        }

        public MeshDeformation(IMesh mesh)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh), "Mesh cannot be null.");
            }
            // Only CMeshData is accepted because the deformation is built from its inner Mesh; the
            // wrapper itself is kept so Mesh returns the caller's own object.
            if (mesh is CMeshData cMeshData)
            {
                _deformation = new CMeshDeformation(cMeshData.Mesh);
                _mesh = cMeshData;
            }
            else
            {
                throw new ArgumentException("Unsupported mesh type.", nameof(mesh));
            }
        }

        public bool SetControlVertexIndex(VertId[] vertexIndices)
        {
            DisposeException();
            return _deformation.SetControlVertexIndex(vertexIndices);
        }
        public bool SetControlVertexIndex(System.Collections.Generic.List<VertId> vertexIndices)
        {
            DisposeException();
            return _deformation.SetControlVertexIndex(vertexIndices);
        }

        public bool SetControlVertexMove(Vector3d[] vertMovements)
        {
            DisposeException();
            return _deformation.SetControlVertexMove(vertMovements);
        }

        public bool SetControlVertexPosition(Vector3d[] vertPosition)
        {
            DisposeException();
            return _deformation.SetControlVertexPosition(vertPosition);
        }

        public bool PrepareMesh()
        {
            DisposeException();
            return _deformation.PrepareMesh();
        }

        public bool Precompute()
        {
            DisposeException();
            return _deformation.Precompute();
        }

        public bool UpdateVertices(TalmeroNativeArrayWrapper<Vector3f> renderVertices)
        {
            DisposeException();
            // Invalid is checked rather than null, and an invalid wrapper is reported as
            // ArgumentNullException before anything reaches the inner object.
            if (renderVertices.Invalid)
            {
                throw new ArgumentNullException(nameof(renderVertices), "Render vertices cannot be null.");
            }
            return _deformation.UpdateVertices(renderVertices);

        }
        public bool UpdateVertices(TalmeroNativeArrayWrapper<Vector3d> renderVertices)
        {
            DisposeException();
            if (renderVertices.Invalid)
            {
                throw new ArgumentNullException(nameof(renderVertices), "Render vertices cannot be null.");
            }
            return _deformation.UpdateVertices(renderVertices);
        }

        /// <summary>
        /// Like the other forwarding members, this still throws ObjectDisposedException after
        /// Dispose, while the Mesh property keeps returning the stored wrapper.
        /// </summary>
        public bool UpdateMesh() { DisposeException(); return _deformation.UpdateMesh(); }

        public void ResetPosition() { DisposeException(); _deformation.ResetPosition(); }

        public void Dispose()
        {
            // A second Dispose throws ObjectDisposedException because of this check, so the
            // null-conditional call below never actually sees null.
            DisposeException();
            _deformation?.Dispose();
            _deformation = null;
        }

        private void DisposeException()
        {
            if (_deformation == null)
            {
                throw new ObjectDisposedException(nameof(MeshDeformation), "This object has already been disposed.");
            }
        }

        private CMeshDeformation _deformation;
        private IMesh _mesh;
    }
}
