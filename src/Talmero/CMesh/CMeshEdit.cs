/*
 * Static editing operations on a CMesh. Each one first checks that the mesh is non-null and not
 * disposed, throwing ArgumentNullException otherwise. It then forwards the raw handle and its
 * arguments to a matching native call in CMeshEditMethod and returns that call's result unchanged.
 * The batch face-removal overloads pin the managed ID collection for the length of the native
 * call. CompactWithMap copies the native old-to-new ID tables into managed vectors before it
 * releases the native buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Talmero.Core;

namespace Talmero.CMesh
{
	public static class CMeshEdit
	{
		/// <summary>添加一个顶点, 返回顶点ID</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static VertId AddVertex(CMesh mesh, Vector3d pos) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_AddVertex(mesh.Handle, pos);
		}

		/// <summary>添加一个面, v0, v1, v2 为面上顶点ID, 返回面ID</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static FaceId AddFace(CMesh mesh, VertId v0, VertId v1, VertId v2) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_AddFace(mesh.Handle, v0, v1, v2);
		}

		/// <summary>设置顶点位置, vid 为顶点ID, pos 为目标位置</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void SetVertexPosition(CMesh mesh, VertId vid, in Vector3d pos) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			CMeshEditMethod.Talmero_SetVertexPosition(mesh.Handle, vid, pos);
		}

		/// <summary>移除顶点, vid 为顶点ID</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool RemoveVertex(CMesh mesh, VertId vid) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_DeleteVertex(mesh.Handle, vid);
		}

		/// <summary>移除边, eid 为边ID, remainVertex 决定是否保留顶点</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int RemoveEdge(CMesh mesh, EdgeId eid, bool remainVertex = false) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// remainVertex defaults to false, and the int returned by the native call is passed
			// through without interpretation here.
			return CMeshEditMethod.Talmero_DeleteEdge(mesh.Handle, eid, remainVertex);
		}

		/// <summary>移除面, fid 为面ID, remainVertex 决定是否保留顶点</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool RemoveFace(CMesh mesh, FaceId fid, bool remainVertex = false) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_DeleteFace(mesh.Handle, fid, remainVertex);
		}

		/// <summary>
		/// 批量移除面
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int RemoveFaces(CMesh mesh, FaceId[] fids, bool remainVertex = false) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// A null or empty collection returns 0 straight away, so no pinning happens and the
			// native side is not called.
			if (fids == null || fids.Length == 0) return 0;

			// Pins fids so its memory stays fixed while the native call reads it. The using
			// declaration releases the pin when the method returns, which is after the native call
			// has finished.
			using var span = new TalmeroPinnedArray<FaceId>(fids);
			return CMeshEditMethod.Talmero_DeleteFaces(mesh.Handle, span, remainVertex);
		}

		/// <summary>
		/// 批量移除面
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int RemoveFaces(CMesh mesh, List<FaceId> fids, bool remainVertex = false) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			if (fids == null || fids.Count == 0) return 0;

			// Same flow as the array overload, but it pins the list's contents instead.
			using var span = new TalmeroPinnedArray<FaceId>(fids);
			return CMeshEditMethod.Talmero_DeleteFaces(mesh.Handle, span, remainVertex);
		}

		/// <summary>网格压缩整理</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Compact(CMesh mesh) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// Use CompactWithMap instead when the caller still holds old VertId or FaceId values
			// that must be translated afterwards.
			CMeshEditMethod.Talmero_Compact(mesh.Handle);
		}

		/// <summary>变换矩阵作用到所有顶点</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Transform(CMesh mesh, in Matrix4x4d matrix) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// The matrix arrives as an in parameter, so the 4x4 struct is passed by readonly
			// reference rather than copied at this call.
			CMeshEditMethod.Talmero_Transform(mesh.Handle, matrix);
		}

		/// <summary>将网格中的所有面反转法线</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReverseFaceNormal(CMesh mesh) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			CMeshEditMethod.Talmero_ReverseFaceNormal(mesh.Handle);
		}

		/// <summary>翻转边, eid 为边ID</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static CFlipEdgeInfo FlipEdge(CMesh mesh, EdgeId eid) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_FlipEdge(mesh.Handle, eid);
		}

		/// <summary>分割边, eid 为边ID</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static CSplitEdgeInfo SplitEdge(CMesh mesh, EdgeId eid) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_SplitEdge(mesh.Handle, eid);
		}

		/// <summary>折叠边, eid 为边ID</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static CCollapseEdgeInfo CollapseEdge(CMesh mesh, EdgeId eid) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_CollapseEdge(mesh.Handle, eid);
		}

		/// <summary>分割面, fid 为面ID</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static CDivideFaceInfo DivideFace(CMesh mesh, FaceId fid) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// This overload lets the native side choose the split; the overload below also
			// supplies the position of the new vertex.
			return CMeshEditMethod.Talmero_SplitFace(mesh.Handle, fid);
		}

		/// <summary>
		/// 在面上添加一个顶点，进行分割, fid 为面ID, pos 为顶点位置
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static CDivideFaceInfo DivideFace(CMesh mesh, FaceId fid, Vector3d pos) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			return CMeshEditMethod.Talmero_SplitFaceWithPosition(mesh.Handle, fid, pos);
		}

		/// <summary>网格压缩整理, 返回新旧ID映射表</summary>
		/// <returns>通过 out 参数返回两个映射表</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void CompactWithMap(CMesh mesh,
			out TalmeroVector<VertId, VertId> oldToNewVertexMap,
			out TalmeroVector<FaceId, FaceId> oldToNewFaceMap) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// Both native arrays start empty and are filled by the native call through ref, which
			// is why they are locals passed by reference.
			var oldToNewVertexNative = new TalmeroNativeArray<VertId>();
			var oldToNewFaceNative = new TalmeroNativeArray<FaceId>();
			CMeshEditMethod.Talmero_CompactWithMap(mesh.Handle, ref oldToNewVertexNative, ref oldToNewFaceNative);

			// ToArray copies the contents into managed memory, so the returned vectors stay valid
			// after the native buffers are disposed below.
			oldToNewVertexMap = new TalmeroVector<VertId, VertId>(oldToNewVertexNative.ToArray());
			oldToNewFaceMap = new TalmeroVector<FaceId, FaceId>(oldToNewFaceNative.ToArray());

			// Disposal comes only after both managed copies exist, because the vectors are built
			// from the native contents.
			oldToNewVertexNative.Dispose();
			oldToNewFaceNative.Dispose();
		}

		/// <summary>移除重复顶点, threshold 为容差阈值</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void RemoveDuplicateVertices(CMesh mesh, double threshold = 1e-6) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// threshold defaults to 1e-6 and is forwarded unchanged to the native call.
			CMeshEditMethod.Talmero_RemoveDuplicateVertices(mesh.Handle, threshold);
		}

		/// <summary>翻转网格表面方向</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void FlipMesh(CMesh mesh) {
			if (mesh == null || mesh.Disposed) throw new ArgumentNullException("mesh must not be null or disposed");
			// This is a separate native entry point from ReverseFaceNormal, and the wrapper adds
			// nothing beyond the mesh check.
			CMeshEditMethod.Talmero_FlipMesh(mesh.Handle);
		}
	}
}
