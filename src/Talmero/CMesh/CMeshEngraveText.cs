using Talmero.Core;
using System;

namespace Talmero.CMesh
{
    /// <summary>
    /// A class for engraving text on a mesh.
    /// </summary>
    public class CMeshEngraveText : IDisposable
    {
        private IntPtr _handle;

        /// <summary>
        /// Constructs a <see cref="CMeshEngraveText"/> instance with the specified <see cref="CMesh"/>.
        /// </summary>
        /// <param name="mesh">The input mesh for text engraving.</param>
        public CMeshEngraveText(CMesh mesh)
        {
            // The mesh given here is only the initial target; SetMesh can replace it later.
            if (mesh == null || mesh.Disposed)
            {
                throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            }

            _handle = CMethod.Talmero_CreateCMeshEngraveText(mesh.Handle);
            if (_handle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed to create CMeshEngraveText.");
            }
        }

        /// <summary>
        /// Sets the mesh for engraving text.
        /// </summary>
        /// <param name="mesh">The target mesh.</param>
        public void SetMesh(CMesh mesh)
        {
            DisposeException();
            // The null and disposed check runs after the own-disposal check, so a disposed
            // engraver reports that first.
            if (mesh == null || mesh.Disposed)
            {
                throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            }
            CMethod.Talmero_CMeshEngraveText_SetMesh(_handle, mesh.Handle);
        }

        /// <summary>
        /// Sets the ray used for text placement.
        /// </summary>
        /// <param name="ray">the origin ray of text.</param>
        /// <param name="rightAxis">the right axis of text.</param>
        public void SetRay(Ray3d ray, Vector3d rightAxis)
        {
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_SetRay(_handle, ray, rightAxis);
        }

        /// <summary>
        /// Sets the text to be engraved.
        /// </summary>
        /// <param name="text">The text string.</param>
        public void SetText(string text)
        {
            DisposeException();
            var utf8 = StringUtils.StringToUTF8Bytes(text);
            CMethod.Talmero_CMeshEngraveText_SetText(_handle, utf8);
        }

        /// <summary>
        /// Sets the text size.
        /// </summary>
        /// <param name="size">The text size in millimeters.</param>
        public void SetSize(double size)
        {
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_SetSize(_handle, size);
        }

        /// <summary>
        /// Sets the text thickness.
        /// </summary>
        /// <param name="thick">The thickness value.</param>
        public void SetThickness(double thick)
        {
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_SetThickness(_handle, thick);
        }

        /// <summary>
        /// Sets the engraving depth.
        /// </summary>
        /// <param name="depth">The depth in millimeters.</param>
        public void SetDepth(double depth)
        {
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_SetDepth(_handle, depth);
        }

        /// <summary>
        /// Sets the text placement mode.
        /// </summary>
        /// <param name="mode">The placement mode.</param>
        public void SetPlacementMode(int mode)
        {
            // The mode is passed through to the native side as a raw int without validation.
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_SetPlacementMode(_handle, mode);
        }

        /// <summary>
        /// Sets the maximum penetration depth.
        /// </summary>
        /// <param name="penetration">The maximum penetration depth.</param>
        public void SetMaxPenetration(double penetration)
        {
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_SetMaxPenetration(_handle, penetration);
        }

        /// <summary>
        /// Clears the points used for text path.
        /// </summary>
        public void ClearPoints()
        {
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_ClearPoints(_handle);
        }

        /// <summary>
        /// Sets the start and end points for the text path.
        /// </summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        public void SetStartEndPoints(MLMeshFacePoint start, MLMeshFacePoint end)
        {
            DisposeException();
            CMethod.Talmero_CMeshEngraveText_SetStartEndPoints(_handle, start, end);
        }

        /// <summary>
        /// Gets the start point of the text path.
        /// </summary>
        /// <returns>The start point.</returns>
        public MLMeshFacePoint GetStartPoint()
        {
            DisposeException();
            return CMethod.Talmero_CMeshEngraveText_GetStartPoint(_handle);
        }

        /// <summary>
        /// Gets the end point of the text path.
        /// </summary>
        /// <returns>The end point.</returns>
        public MLMeshFacePoint GetEndPoint()
        {
            DisposeException();
            return CMethod.Talmero_CMeshEngraveText_GetEndPoint(_handle);
        }

        /// <summary>
        /// Loads a font from the specified path.
        /// </summary>
        /// <param name="fontPath">The font file path.</param>
        public void LoadFont(string fontPath)
        {
            DisposeException();
            var utf8 = StringUtils.StringToUTF8Bytes(fontPath);
            CMethod.Talmero_CMeshEngraveText_LoadFont(_handle, utf8);
        }

        /// <summary>
        /// Updates the mesh after making changes.
        /// </summary>
        /// <param name="progress">Optional receiver of progress values.</param>
        /// <returns>True if the mesh was updated successfully, false otherwise.</returns>
        public bool UpdateMesh(IProgress<float> progress = null)
        {
            DisposeException();
            // The lambda wraps an optional progress receiver; when progress is null, reports are
            // simply dropped.
            ProgressCallback callback = value =>
            {
                progress?.Report(value);
            };
            // GC.KeepAlive here guards only up to this line; the callback local stays referenced
            // as an argument through the native call below.
            GC.KeepAlive(callback);
           
            return CMethod.Talmero_CMeshEngraveText_UpdateMesh(_handle, callback);
        }

        /// <summary>
        /// Gets the engraved mesh.
        /// </summary>
        /// <returns>The engraved mesh.</returns>
        public CMesh GetEngravedMesh()
        {
            DisposeException();
            IntPtr res = CMethod.Talmero_CMeshEngraveText_GetEngravedMesh(_handle);
            // The handle is wrapped without a zero check, unlike the getters in CMeshGeodesicPath.
            return new CMesh(res);
        }

        /// <summary>
        /// Gets the merged text mesh.
        /// </summary>
        /// <returns>The text mesh.</returns>
        public CMesh GetTextMesh()
        {
            DisposeException();
            IntPtr res = CMethod.Talmero_CMeshEngraveText_GetTextMesh(_handle);
            return new CMesh(res);
        }

        /// <summary>
        /// Gets a text mesh by index.
        /// </summary>
        /// <param name="index">The index of the text mesh.</param>
        /// <returns>The requested text mesh.</returns>
        public CMesh GetTextMeshByIndex(int index)
        {
            DisposeException();
            // The index is passed through unchecked; the valid range is decided on the native
            // side.
            IntPtr res = CMethod.Talmero_CMeshEngraveText_GetTextMeshByIndex(_handle, index);
            return new CMesh(res);
        }

        /// <summary>
        /// Gets the hit text mesh.
        /// </summary>
        /// <returns>The hit text mesh.</returns>
        public CMesh GetHitTextMesh()
        {
            DisposeException();
            IntPtr res = CMethod.Talmero_CMeshEngraveText_GetHitTextMesh(_handle);
            return new CMesh(res);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the CMeshEngraveText.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose throws ObjectDisposedException.
            DisposeException();
            CMethod.Talmero_DestroyCMeshEngraveText(_handle);
            _handle = IntPtr.Zero;
        }

        private void DisposeException()
        {
            if (_handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(CMeshEngraveText),
                    "The CMeshEngraveText object has already been disposed or was never initialized.");
            }
        }
    }
}
