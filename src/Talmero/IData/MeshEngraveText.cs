/*
 * Configures a CMeshEngraveText operation on a CMeshData mesh. Callers set the source mesh, ray
 * and right axis, text, font, size, thickness, depth, placement mode, penetration limit and
 * start/end points, then call UpdateMesh and read back the engraved mesh or the text meshes. Each
 * call is forwarded to the inner object after a check that throws ObjectDisposedException once
 * Dispose has cleared it. Mesh results arrive as inner meshes and are wrapped in a new CMeshData
 * on every call, with a null result passed through as null. LastMesh tracks the wrapper most
 * recently given to the constructor or SetMesh.
 */
using System;
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
    public class MeshEngraveText : IDisposable
    {
        private CMeshEngraveText _engraveText;
        private IMesh _lastMesh;

        /// <summary>
        /// Returns the most recently configured source mesh.
        /// </summary>
        public IMesh LastMesh => _lastMesh;

        public MeshEngraveText(IMesh mesh)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh), "Mesh cannot be null.");
            }

            if (mesh is CMeshData cMeshWrapper)
            {
                _engraveText = new CMeshEngraveText(cMeshWrapper.Mesh);
                // The caller's wrapper, not its inner mesh, is stored so LastMesh hands back the
                // same object the caller passed in.
                _lastMesh = cMeshWrapper;
            }
            else
            {
                throw new NotSupportedException("Unsupported mesh type for EngraveText.");
            }
        }

        /// <summary>
        /// Replaces the source mesh used for engraving.
        /// </summary>
        public void SetMesh(IMesh mesh)
        {
            // The disposed check comes before argument validation, so a disposed instance throws
            // ObjectDisposedException even when the mesh is null.
            DisposeException();

            if (mesh == null)
                throw new ArgumentNullException(nameof(mesh), "Mesh cannot be null.");

            if (mesh is CMeshData cMeshWrapper)
            {
                _engraveText.SetMesh(cMeshWrapper.Mesh);
                // Set only after the inner SetMesh returns, so if that call throws, LastMesh still
                // reports the previous mesh.
                _lastMesh = cMeshWrapper;
            }
            else
            {
                throw new NotSupportedException("Unsupported mesh type for EngraveText.");
            }
        }

        public void SetRay(Ray3d ray, Vector3d rightAxis)
        {
            DisposeException();
            _engraveText.SetRay(ray, rightAxis);
        }

        public void SetText(string text)
        {
            DisposeException();
            _engraveText.SetText(text);
        }

        public void SetSize(double size)
        {
            DisposeException();
            _engraveText.SetSize(size);
        }

        public void SetThickness(double thick)
        {
            DisposeException();
            _engraveText.SetThickness(thick);
        }
        public void SetDepth(double depth)
        {
            DisposeException();
            _engraveText.SetDepth(depth);
        }

        public void SetPlacementMode(TextPlacementMode mode)
        {
            DisposeException();
            // Passed to the inner object as the enum's underlying int value.
            _engraveText.SetPlacementMode((int)mode);
        }
        public void SetMaxPenetration(double penetration)
        {
            DisposeException();
            _engraveText.SetMaxPenetration(penetration);
        }

        public void ClearPoints()
        {
            DisposeException();
            _engraveText.ClearPoints();
        }

        public void SetStartEndPoints(MLMeshFacePoint start, MLMeshFacePoint end)
        {
            DisposeException();
            _engraveText.SetStartEndPoints(start, end);
        }

        public MLMeshFacePoint GetStartPoint()
        {
            DisposeException();
            return _engraveText.GetStartPoint();
        }

        public MLMeshFacePoint GetEndPoint()
        {
            DisposeException();
            return _engraveText.GetEndPoint();
        }

        public void LoadFont(string fontPath)
        {
            DisposeException();
            _engraveText.LoadFont(fontPath);
        }

        public bool UpdateMesh(IProgress<float> progress = null)
        {
            DisposeException();
            // The optional progress reporter is forwarded as is; null is passed through when the
            // caller supplies none.
            return _engraveText.UpdateMesh(progress);
        }

        public IMesh GetEngravedMesh()
        {
            DisposeException();

            // Each call builds a fresh CMeshData around the returned mesh, so two calls give two
            // distinct wrapper objects.
            var cMesh = _engraveText.GetEngravedMesh();
            if (cMesh == null)
                return null;

            return new CMeshData(cMesh);
        }
        public IMesh GetTextMesh()
        {
            DisposeException();

            var cMesh = _engraveText.GetTextMesh();
            if (cMesh == null)
                return null;

            return new CMeshData(cMesh);
        }

        /// <summary>
        /// Returns the text mesh for the character at <paramref name="index"/>, or <see langword="null"/> if there is none.
        /// </summary>
        public IMesh GetTextMeshByIndex(int index)
        {
            DisposeException();
            var cMesh = _engraveText.GetTextMeshByIndex(index);
            if (cMesh == null) return null;
            return new CMeshData(cMesh);
        }

        /// <summary>
        /// Returns the hit text mesh, or <see langword="null"/> if there is none.
        /// </summary>
        public IMesh GetHitTextMesh()
        {
            DisposeException();
            var cMesh = _engraveText.GetHitTextMesh();
            if (cMesh == null) return null;
            return new CMeshData(cMesh);
        }

        private void DisposeException()
        {
            if (_engraveText == null)
            {
                // The constructor either sets the inner object or throws, so in practice this
                // fires only after Dispose.
                throw new ObjectDisposedException(nameof(MeshEngraveText), "The EngraveText object has already been disposed or was never initialized.");
            }
        }

        public void Dispose()
        {
            // A second Dispose throws ObjectDisposedException here rather than doing nothing.
            DisposeException();
            _engraveText.Dispose();
            _engraveText = null;
        }
    }
}
