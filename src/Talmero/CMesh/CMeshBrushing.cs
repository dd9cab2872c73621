using Talmero.Core;
using System;

namespace Talmero.CMesh
{
    /// <summary>
    /// Owns one native brushing object bound to the mesh's handle; every public member throws
    /// ObjectDisposedException once Dispose has run.
    /// </summary>
    public class CMeshBrushing : IDisposable
    {
        private IntPtr _handle;

        /// <summary>
        /// Constructs a <see cref="CMeshBrushing"/> instance with the specified <see cref="CMesh"/>.
        /// </summary>
        /// <param name="mesh">The input mesh for brushing operations.</param>
        /// <exception cref="ArgumentNullException">Thrown when mesh is null or disposed.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the creation of the <see cref="CMeshBrushing"/> handle fails.</exception>
        public CMeshBrushing(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed)
            {
                throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            }

            // A zero handle means native creation failed; throwing here keeps the zero handle from
            // being used later.
            _handle = CMethod.Talmero_CreateCMeshBrushing(mesh.Handle);
            if (_handle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed to create CMeshBrushing.");
            }
        }

        /// <summary>
        /// Sets the brush direction for the brushing operation.
        /// </summary>
        /// <param name="ray">The ray representing the brush direction.</param>
        public void SetRay(Ray3d ray)
        {
            DisposeException();
            CMethod.Talmero_CMeshBrushing_SetRay(_handle, ray);
        }

        /// <summary>
        /// Sets the brush radius for the brushing operation.
        /// </summary>
        /// <param name="radius">The brush radius.</param>
        public void SetBrushRadius(double radius)
        {
            DisposeException();
            CMethod.Talmero_CMeshBrushing_SetBrushRadius(_handle, radius);
        }

        /// <summary>
        /// Sets the brush power for the brushing operation.
        /// </summary>
        /// <param name="power">The brush power.</param>
        public void SetBrushPower(double power)
        {
            DisposeException();
            CMethod.Talmero_CMeshBrushing_SetBrushPower(_handle, power);
        }

        /// <summary>
        /// Sets the brush mode for the brushing operation.
        /// </summary>
        /// <param name="mode">The brush mode.</param>
        public void SetBrushMode(CBrushMode mode)
        {
            DisposeException();
            CMethod.Talmero_CMeshBrushing_SetBrushMode(_handle, mode);
        }

        /// <summary>
        /// Gets the brush radius for the brushing operation.
        /// </summary>
        /// <returns>The brush radius.</returns>
        public double GetBrushRadius()
        {
            DisposeException();
            return CMethod.Talmero_CMeshBrushing_GetBrushRadius(_handle);
        }

        /// <summary>
        /// Gets the brush power for the brushing operation.
        /// </summary>
        /// <returns>The brush power.</returns>
        public double GetBrushPower()
        {
            DisposeException();
            return CMethod.Talmero_CMeshBrushing_GetBrushPower(_handle);
        }

        /// <summary>
        /// Gets the brush mode for the brushing operation.
        /// </summary>
        /// <returns>The brush mode.</returns>
        public CBrushMode GetBrushMode()
        {
            DisposeException();
            return CMethod.Talmero_CMeshBrushing_GetBrushMode(_handle);
        }
        
        /// <summary>
        /// Executes the brush operation.
        /// </summary>
        public bool RunBrush()
        {
            // RunBrush applies one step using the ray, radius, power and mode set beforehand, so
            // set those first.
            DisposeException();
            return CMethod.Talmero_CMeshBrushing_RunBrush(_handle);
        }

        /// <summary>
        /// Starts the brush operation.
        /// </summary>
        public void StartBrush()
        {
            DisposeException();
            CMethod.Talmero_CMeshBrushing_StartBrush(_handle);
        }

        /// <summary>
        /// Stops the brush operation.
        /// </summary>
        public void StopBrush()
        {
            DisposeException();
            CMethod.Talmero_CMeshBrushing_StopBrush(_handle);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the CMeshBrushing.
        /// </summary>
        public void Dispose()
        {
            // Dispose throws on a second call instead of doing nothing, so callers must not
            // dispose twice, and using blocks must not be combined with a manual Dispose.
            DisposeException();
            CMethod.Talmero_DestroyCMeshBrushing(_handle);
            // Zeroing the handle is what makes later calls fail through DisposeException instead
            // of reaching freed native memory.
            _handle = IntPtr.Zero;
        }

        private void DisposeException()
        {
            // A zero handle covers both the disposed state and a constructor that never finished.
            if (_handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(CMeshBrushing),
                    "The CMeshBrushing object has already been disposed or was never initialized.");
            }
        }
    }
}
