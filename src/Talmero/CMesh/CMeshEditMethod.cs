/*
 * Declares CMesh.dll entry points that act on the native mesh behind a pointer: adding and moving
 * vertices, deleting elements, transforming, compacting, reversing and flipping, and local
 * topology operations such as edge flip, split and collapse and face split. The topology
 * operations return info structs listing the elements they touched. Element ids go in as raw Int32
 * values, while new ids come back as VertId or FaceId.
 */
using System;
using System.Runtime.InteropServices;

using Talmero.Core;

namespace Talmero.CMesh
{
    internal static class CMeshEditMethod
    {
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern VertId Talmero_AddVertex(IntPtr mesh_ptr, Vector3d pos);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern FaceId Talmero_AddFace(IntPtr mesh_ptr, Int32 v1, Int32 v2, Int32 v3);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_SetVertexPosition(IntPtr mesh_ptr, Int32 vid, Vector3d pos);

        /// <summary>
        /// The bool return is marshaled as one byte to match a native bool; without it the runtime
        /// reads a 4-byte value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_DeleteVertex(IntPtr mesh_ptr, Int32 vid);

        /// <summary>
        /// Unlike DeleteVertex and DeleteFace, edge deletion returns an Int32 rather than a bool.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Talmero_DeleteEdge(IntPtr mesh_ptr, Int32 eid, bool remainVertex);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_DeleteFace(IntPtr mesh_ptr, Int32 fid, bool remainVertex);

        /// <summary>
        /// The batch delete takes a wrapped FaceId array and returns a single Int32, not one flag
        /// per face.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 Talmero_DeleteFaces(IntPtr mesh_ptr, TalmeroNativeArrayWrapper<FaceId> faces, bool remainVertex);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_Transform(IntPtr mesh_ptr, Matrix4x4d transform);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_Compact(IntPtr mesh_ptr);

        /// <summary>
        /// Both maps are passed by ref, so native code can write into the caller's
        /// TalmeroNativeArray structs; read them only after the call returns.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CompactWithMap(IntPtr mesh_ptr, ref TalmeroNativeArray<VertId> oldToNewVertexMap, ref TalmeroNativeArray<FaceId> oldToNewFaceMap);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_ReverseFaceNormal(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_RemoveDuplicateVertices(IntPtr mesh_ptr, double eps);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CFlipEdgeInfo Talmero_FlipEdge(IntPtr mesh_ptr, Int32 eid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CSplitEdgeInfo Talmero_SplitEdge(IntPtr mesh_ptr, Int32 eid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CCollapseEdgeInfo Talmero_CollapseEdge(IntPtr mesh_ptr, Int32 eid);

        /// <summary>
        /// SplitFace and SplitFaceWithPosition both return CDivideFaceInfo; the second also passes
        /// a Vector3d pos to native code.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CDivideFaceInfo Talmero_SplitFace(IntPtr mesh_ptr, Int32 fid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CDivideFaceInfo Talmero_SplitFaceWithPosition(IntPtr mesh_ptr, Int32 fid, Vector3d pos);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_FlipMesh(IntPtr mesh_ptr);
    }
}
