/*
 * Builds CMesh instances from managed vertex and face buffers and reads mesh data back out. Each
 * Create overload validates its inputs, pins both buffers and packs them into the generation data
 * struct that matches their element types. It then calls the matching native constructor, releases
 * the pins once that call returns, and hands the pointer to the CMesh constructor, which throws on
 * zero. Flat double, float and int arrays must hold a multiple of three values. The extraction
 * methods read the same native mesh data and differ only in returning vectors or flattened
 * scalars; every path disposes the native buffers.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.CMesh
{
	public static class CMeshGeneration
	{
		public static CMesh Create()
		{
			var meshPtr = CMethod.Talmero_CreateEmptyMesh();
			// The empty-mesh path checks for a zero pointer itself, whereas the other overloads
			// rely on the CMesh constructor to throw ArgumentNullException.
			if (meshPtr == IntPtr.Zero) throw new Exception("Failed to create empty mesh.");
			return new(meshPtr);
		}

		public static CMesh Create(Vector3d[] v, Vector3i[] f) {
			// Null and empty inputs throw before any pinning happens, so an empty mesh can only
			// come from the parameterless overload.
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");

			nint meshPtr = IntPtr.Zero;
			// Both pins must outlive the native call, so the call sits inside the using blocks.
			// meshPtr is declared outside them so that the wrapper is created after the pins are
			// released.
			using (var vSpan = new TalmeroPinnedArray<Vector3d>(v))
			using (var fSpan = new TalmeroPinnedArray<Vector3i>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh1(
					new CMeshGenerationDataType1
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			// A zero pointer from the native side surfaces here as an ArgumentNullException from
			// the CMesh constructor.
			return new(meshPtr);
		}

		public static CMesh Create(List<Vector3d> v, List<Vector3i> f) {
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Count == 0 || f.Count == 0) throw new Exception("Vertices and Faces cannot be empty.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<Vector3d>(v))
			using (var fSpan = new TalmeroPinnedArray<Vector3i>(f)) {
				meshPtr = CMethod.Talmero_CreateMesh1(
					new CMeshGenerationDataType1() {
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		public static CMesh Create(Vector3d[] v, int[] f) {
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");
			// Faces are flat index triples, so 12 ints describe 4 faces while 10 ints fail this
			// check.
			if (f.Length % 3 != 0) throw new Exception("Faces array length must be a multiple of 3.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<Vector3d>(v))
			using (var fSpan = new TalmeroPinnedArray<int>(f)) {
				meshPtr = CMethod.Talmero_CreateMesh2(
					new CMeshGenerationDataType2() {
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		public static CMesh Create(List<Vector3d> v, List<int> f) {
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Count == 0 || f.Count == 0) throw new Exception("Vertices and Faces cannot be empty.");
			if (f.Count % 3 != 0) throw new Exception("Faces array length must be a multiple of 3.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<Vector3d>(v))
			using (var fSpan = new TalmeroPinnedArray<int>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh2(
					new CMeshGenerationDataType2()
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		/// <summary>
		/// Single-precision vertices go to their own native entry point rather than being converted
		/// to doubles here.
		/// </summary>
		public static CMesh Create(Vector3f[] v, Vector3i[] f)
		{
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<Vector3f>(v))
			using (var fSpan = new TalmeroPinnedArray<Vector3i>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh3(
					new CMeshGenerationDataType3
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		public static CMesh Create(Vector3f[] v, int[] f)
		{
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");
			if (f.Length % 3 != 0) throw new Exception("Faces array length must be a multiple of 3.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<Vector3f>(v))
			using (var fSpan = new TalmeroPinnedArray<int>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh4(
					new CMeshGenerationDataType4()
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		public static CMesh Create(double[] v, Vector3i[] f)
		{
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");
			// Vertices are flat coordinate triples, so a length of 9 gives 3 vertices and a length
			// of 8 throws.
			if (v.Length % 3 != 0) throw new Exception("Vertices array length must be a multiple of 3.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<double>(v))
			using (var fSpan = new TalmeroPinnedArray<Vector3i>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh5(
					new CMeshGenerationDataType5
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		public static CMesh Create(double[] v, int[] f)
		{
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");
			if (v.Length % 3 != 0) throw new Exception("Vertices array length must be a multiple of 3.");
			// The vertex array is checked first, so input that fails both checks reports the
			// vertex error.
			if (f.Length % 3 != 0) throw new Exception("Faces array length must be a multiple of 3.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<double>(v))
			using (var fSpan = new TalmeroPinnedArray<int>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh6(
					new CMeshGenerationDataType6
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		public static CMesh Create(float[] v, Vector3i[] f)
		{
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");
			if (v.Length % 3 != 0) throw new Exception("Vertices array length must be a multiple of 3.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<float>(v))
			using (var fSpan = new TalmeroPinnedArray<Vector3i>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh7(
					new CMeshGenerationDataType7()
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}

		public static CMesh Create(float[] v, int[] f)
		{
			if (v == null || f == null) throw new Exception("Vertices and Faces cannot be null.");
			if (v.Length == 0 || f.Length == 0) throw new Exception("Vertices and Faces cannot be empty.");
			if (v.Length % 3 != 0) throw new Exception("Vertices array length must be a multiple of 3.");
			if (f.Length % 3 != 0) throw new Exception("Faces array length must be a multiple of 3.");

			nint meshPtr = IntPtr.Zero;
			using (var vSpan = new TalmeroPinnedArray<float>(v))
			using (var fSpan = new TalmeroPinnedArray<int>(f))
			{
				meshPtr = CMethod.Talmero_CreateMesh8(
					new CMeshGenerationDataType8
					{
						vertices = vSpan,
						faces = fSpan
					}
				);
			}

			return new(meshPtr);
		}


		/// <summary>用数据类型1提取网格数据 (Vector3d[], Vector3i[])</summary>
		public static (Vector3d[], Vector3i[]) ExtractionMeshData1(CMesh mesh) {
			if (mesh == null || mesh.Disposed) throw new Exception("Mesh is null or disposed.");

			// The native call returns vertex and face buffers that this method must dispose.
			// ToArray copies them into managed arrays, so the results outlive the finally block.
			var data = CMethod.Talmero_ExtractMeshData(mesh.Handle);
			try
			{
				Vector3d[] vertices = data.vertices.ToArray();
				Vector3i[] faces = data.faces.ToArray();
				return (vertices, faces);
			}
			catch (Exception e)
			{
				// A failure while copying is logged rather than thrown and yields (null, null), so
				// callers must check for null arrays.
				TalmeroDebug.LogError($"Failed to extract mesh data: {e}");
				return (null, null);
			}
			finally
			{
				// Runs on success and on failure, freeing both native buffers after the copies are
				// made.
				data.vertices.Dispose();
				data.faces.Dispose();
			}
		}

		/// <summary>用数据类型2提取网格数据 (Vector3d[], int[])</summary>
		public static (Vector3d[], int[]) ExtractionMeshData2(CMesh mesh) {
			if (mesh == null || mesh.Disposed) throw new Exception("Mesh is null or disposed.");

			var data = CMethod.Talmero_ExtractMeshData(mesh.Handle);
			try
			{
				Vector3d[] vertices = data.vertices.ToArray();
				var faces3i = data.faces.ToWrapper();
				// The face buffer is reinterpreted as ints rather than converted, so 2 faces
				// become 6 indices, with three consecutive indices per face.
				var faces1i = faces3i.Reinterpret<int>();
				int[] faces = faces1i.ToArray();
				return (vertices, faces);
			}
			catch (Exception e)
			{
				TalmeroDebug.LogError($"Failed to extract mesh data: {e}");
				return (null, null);
			}
			finally
			{
				data.vertices.Dispose();
				data.faces.Dispose();
			}
		}

		/// <summary>用数据类型3提取网格数据 (double[], Vector3i[])</summary>
		public static (double[], Vector3i[]) ExtractionMeshData3(CMesh mesh) {
			if (mesh == null || mesh.Disposed) throw new Exception("Mesh is null or disposed.");

			var data = CMethod.Talmero_ExtractMeshData(mesh.Handle);
			try
			{
				var vertices3d = data.vertices.ToWrapper();
				// Vertices are flattened the same way: 2 vertices give 6 doubles, which is the
				// layout Create(double[], ...) accepts.
				var vertices1d = vertices3d.Reinterpret<double>();
				double[] vertices = vertices1d.ToArray();
				Vector3i[] faces = data.faces.ToArray();
				return (vertices, faces);
			}
			catch (Exception e)
			{
				TalmeroDebug.LogError($"Failed to extract mesh data: {e}");
				return (null, null);
			}
			finally
			{
				data.vertices.Dispose();
				data.faces.Dispose();
			}
		}

		/// <summary>用数据类型4提取网格数据 (double[], int[])</summary>
		public static (double[], int[]) ExtractionMeshData4(CMesh mesh) {
			if (mesh == null || mesh.Disposed) throw new Exception("Mesh is null or disposed.");

			var data = CMethod.Talmero_ExtractMeshData(mesh.Handle);
			try
			{
				// Both buffers are flattened here, so the result matches the input shape of
				// Create(double[], int[]).
				var vertices3d = data.vertices.ToWrapper();
				var vertices1d = vertices3d.Reinterpret<double>();
				double[] vertices = vertices1d.ToArray();
				var faces3i = data.faces.ToWrapper();
				var faces1i = faces3i.Reinterpret<int>();
				int[] faces = faces1i.ToArray();
				return (vertices, faces);
			}
			catch (Exception e)
			{
				TalmeroDebug.LogError($"Failed to extract mesh data: {e}");
				return (null, null);
			}
			finally
			{
				data.vertices.Dispose();
				data.faces.Dispose();
			}
		}

		/// <summary>用给定的面索引创建新的网格</summary>
		public static CMesh CreateMeshFromFaces(CMesh mesh, FaceId[] faces) {
			if (mesh == null || mesh.Disposed) throw new Exception("Mesh is null or disposed.");

			// A null or empty face list returns null rather than an empty mesh, and the native
			// call is skipped.
			if (faces == null || faces.Length == 0) return null;

			using var fids = new TalmeroPinnedArray<FaceId>(faces);
			// ToWrapper hands the pinned face IDs to the native side, which builds a new mesh from
			// those faces of the source. The result is a separate CMesh that needs its own
			// Dispose.
			nint meshPtr = CMethod.Talmero_CreateMeshWithFaces(mesh.Handle, fids.ToWrapper());
			// A zero pointer yields null here, instead of the exception that Create overloads
			// raise.
			return meshPtr != IntPtr.Zero ? new CMesh(meshPtr) : null;
		}
	}
}
