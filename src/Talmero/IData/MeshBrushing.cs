/*
 * Wraps a native brushing object that is built from the raw CMesh inside a CMeshData, and forwards
 * every setting, query and brush call to it. The wrapper keeps only one piece of state, the
 * _brushing reference. Every method checks that reference through DisposeException before
 * forwarding. Dispose releases the native object and clears the reference, after which every
 * method throws.
 */
using System;
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
    /// <summary>
    /// Wraps a CMeshBrushing for a CMeshData mesh. Every call throws ObjectDisposedException once
    /// the object has been disposed.
    /// </summary>
    public class MeshBrushing : IDisposable
    {
        /// <summary>
        /// Null here is the only disposed marker: Disposed reads it, DisposeException tests it, and
        /// Dispose sets it.
        /// </summary>
        private CMeshBrushing _brushing;

        /// <summary>
        /// Unlike the methods, this property never throws, so callers can check it after Dispose.
        /// </summary>
        public bool Disposed
        {
            get { return _brushing == null; }
        }

        public MeshBrushing(IMesh mesh)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh), "Mesh cannot be null.");
            }

            // Only CMeshData is accepted, because the native brushing object needs the underlying
            // CMesh.
            if (mesh is CMeshData cMeshWrapper)
            {
                // The constructor either assigns this field or throws, so a constructed instance
                // always starts out not disposed.
                _brushing = new CMeshBrushing(cMeshWrapper.Mesh);
            }
            else
            {
                throw new NotSupportedException("Unsupported mesh type for MeshBrushing.");
            }
        }

        public void SetRay(Ray3d ray)
        {
            DisposeException();
            _brushing.SetRay(ray);
        }

        public void SetBrushRadius(double radius)
        {
            DisposeException();
            _brushing.SetBrushRadius(radius);
        }

        public void SetBrushPower(double power)
        {
            DisposeException();
            _brushing.SetBrushPower(power);
        }

        public void SetBrushMode(BrushMode mode)
        {
            DisposeException();
            // The cast is numeric, so each BrushMode value must have the same number as its
            // CBrushMode counterpart.
            _brushing.SetBrushMode((CBrushMode)mode);
        }

        public double GetBrushRadius()
        {
            DisposeException();
            return _brushing.GetBrushRadius();
        }

        public double GetBrushPower()
        {
            DisposeException();
            return _brushing.GetBrushPower();
        }

        public BrushMode GetBrushMode()
        {
            DisposeException();
            return (BrushMode)_brushing.GetBrushMode();
        }

        public bool RunBrush()
        {
            DisposeException();
            // The native bool result is returned unchanged, with no interpretation here.
            return _brushing.RunBrush();
        }

        public void StartBrush()
        {
            DisposeException();
            _brushing.StartBrush();
        }
        public void StopBrush()
        {
            DisposeException();
            _brushing.StopBrush();
        }

        /// <summary>
        /// Calling Dispose a second time throws ObjectDisposedException instead of being ignored.
        /// </summary>
        public void Dispose()
        {
            DisposeException();
            // The native object is disposed before the reference is cleared, so an exception from
            // the native Dispose leaves the wrapper still marked live.
            _brushing.Dispose();
            _brushing = null;
        }

        private void DisposeException()
        {
            if (_brushing == null)
            {
                throw new ObjectDisposedException(nameof(MeshBrushing), "MeshBrushing has already been disposed or was never initialized.");
            }
        }
    }
}
