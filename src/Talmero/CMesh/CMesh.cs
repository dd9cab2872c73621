/*
 * Wraps a native mesh handle. A CMesh is built only from a non-zero pointer. Dispose releases the
 * handle through the native destroy call and then resets it to zero, and Disposed reports that
 * zero state. Members that touch the handle call DisposedException first.
 */
using System;
using System.Runtime.CompilerServices;

namespace Talmero.CMesh
{
	public class CMesh : IDisposable {
		internal nint Handle { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _handle; }
		public bool Disposed { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _handle == IntPtr.Zero; }

		private nint _handle = IntPtr.Zero;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal CMesh(nint meshPtr) {
			if (meshPtr == IntPtr.Zero) throw new ArgumentNullException("mesh_ptr must not be null");
			_handle = meshPtr;
		}

		public CMesh DeepCopy() {
			DisposedException();
			return new(CMethod.Talmero_MeshDeepCopy(_handle));
		}

		public void Dispose() {
			// A second call throws from this check, because the handle is already zero.
			DisposedException();
			if(!CMethod.Talmero_MeshDestroy(_handle)) throw new Exception("Failed to destroy mesh");
			_handle = IntPtr.Zero;
		}

		#region Helper
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void DisposedException() {
			if (_handle == IntPtr.Zero) throw new NullReferenceException("Mesh reference is null");
		}

		public override string ToString() {
			nint ptr = _handle;
			return ptr.ToString();
		}
		#endregion
	}
}
