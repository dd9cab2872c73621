/*
 * Declares P/Invoke bindings into the native CMesh.dll for querying a mesh that lives on the
 * native side and is reached through an IntPtr handle. Every function uses the Cdecl calling
 * convention and takes that handle as its first argument, with vertex, edge, half-edge and face
 * ids passed as plain ints. Results come back by value as structs such as Vector3d, Index3,
 * AxisAlignedBox3d and the typed id structs, so each of those managed types must keep the same
 * size and field order as its native counterpart. Boolean results are marshaled as single bytes.
 * The class keeps no state of its own, so each call reflects the native mesh at that moment.
 */
using System;
using System.Runtime.InteropServices;

using Talmero.Core;

namespace Talmero.CMesh
{
    /// <summary>
    /// Being internal, these raw bindings are visible only inside this assembly. No EntryPoint is
    /// given, so each method name must match the exported native symbol exactly; renaming a method
    /// breaks the lookup at its first call.
    /// </summary>
    internal static class CMeshQueryMethod
    {
        /// <summary>
        /// Returns the whole CMeshInfo struct by value, and Talmero_MeshInfoSimple below returns a
        /// MeshSimpleInfo the same way; both layouts must match the native structs byte for byte.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshInfo Talmero_MeshInfo(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern MeshSimpleInfo Talmero_MeshInfoSimple(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_ShapeTime(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern AxisAlignedBox3d Talmero_GetBounds(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_GetVertexPos(IntPtr mesh_ptr, int vid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_GetVertexNormal(IntPtr mesh_ptr, int vid, bool cached);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_GetFaceNormal(IntPtr mesh_ptr, int fid);

        /// <summary>
        /// Unlike Talmero_GetFaceNormal, this also takes a point by value, so the native side
        /// receives a position as well as the face id.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_GetPseudoNormal(IntPtr mesh_ptr, int fid, Vector3d point);

        /// <summary>
        /// The three ids of a face come back packed in one Index3 struct; the edge, half-edge and
        /// neighbouring-face calls below return their ids in the same shape.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Index3<VertId> Talmero_GetFaceVerts(IntPtr mesh_ptr, int fid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Index3<EdgeId> Talmero_GetFaceEdges(IntPtr mesh_ptr, int fid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Index3<HEdgeId> Talmero_GetFaceHEdges(IntPtr mesh_ptr, int fid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Index3<FaceId> Talmero_GetFaceNeigborFaces(IntPtr mesh_ptr, int fid);

        /// <summary>
        /// An edge's faces come back as an Index2 pair rather than an Index3.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Index2<FaceId> Talmero_GetEdgeFaces(IntPtr mesh_ptr, int eid);

        /// <summary>
        /// Gives the number of edges at a vertex; Talmero_GetVertEdgeWithIdx takes the same vertex
        /// id plus an index, so the two are used together to walk a vertex's edges.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_GetVertEdgeCount(IntPtr mesh_ptr, int vid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern EdgeId Talmero_GetVertEdgeWithIdx(IntPtr mesh_ptr, int vid, int idx);

        /// <summary>
        /// The four HalfEdgeFrom* calls reach a half-edge id from different inputs: origin vertex
        /// and edge, face and local index, face and edge, or origin and destination vertices.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HalfEdgeFromOrgEdge(IntPtr mesh_ptr, int vid, int eid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HalfEdgeFromFace(IntPtr mesh_ptr, int fid, int local_idx);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HalfEdgeFromFaceEdge(IntPtr mesh_ptr, int fid, int eid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HalfEdgeFromOrgDest(IntPtr mesh_ptr, int vid1, int vid2);

        /// <summary>
        /// The HE* calls below all take a half-edge id as an int and return its endpoint ids,
        /// endpoint positions, neighbouring half-edges, or the faces on either side, so they can be
        /// chained to walk the mesh without leaving native code.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern VertId Talmero_HEOrg(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern VertId Talmero_HEDest(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_HEOrgPos(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_HEDestPos(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HEPrev(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HENext(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HEPrevOneRing(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern HEdgeId Talmero_HENextOneRing(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern FaceId Talmero_HELeft(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern FaceId Talmero_HERight(IntPtr mesh_ptr, int he);

        /// <summary>
        /// Without MarshalAs(I1) a bool return would be read as a four-byte Win32 BOOL; I1 reads
        /// one byte, which has to match the native return type. Every bool-returning binding below
        /// carries the same attribute for that reason.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsValidVertex(IntPtr mesh_ptr, int vid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsValidEdge(IntPtr mesh_ptr, int eid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsValidHEdge(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsValidFace(IntPtr mesh_ptr, int fid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsBoundaryVertex(IntPtr mesh_ptr, int vid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsBoundaryEdge(IntPtr mesh_ptr, int eid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsBoundaryHEdge(IntPtr mesh_ptr, int he);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsBoundaryFace(IntPtr mesh_ptr, int fid);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_IsCompact(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_RawVertexCount(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_RawEdgeCount(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_RawFaceCount(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_ValidVertexCount(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_ValidEdgeCount(IntPtr mesh_ptr);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_ValidFaceCount(IntPtr mesh_ptr);

        /// <summary>
        /// The MeshHEdgePoint struct is passed by value and a Vector3d position is returned, so its
        /// layout must match the native struct as well.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_MeshHEdgePoint(IntPtr mesh_ptr, MeshHEdgePoint point);

        /// <summary>
        /// The half-edge list comes back as a TalmeroVectorArray struct returned by value;
        /// leftBoundary is passed through to choose which side counts as the boundary.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroVectorArray<HEdgeId> Talmero_GetBoundaryLoop(IntPtr mesh_ptr, int he, bool leftBoundary);

        /// <summary>
        /// Same as Talmero_GetBoundaryLoop but for all loops at once, returned as a two-dimensional
        /// TalmeroVectorArray2D.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroVectorArray2D<HEdgeId> Talmero_GetBoundaryLoops(IntPtr mesh_ptr, bool leftBoundary);

        /// <summary>
        /// The three closest-point queries take the query point by value and return a face id, a
        /// projected position or a vertex id respectively.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern FaceId Talmero_ClosestFace(IntPtr mesh_ptr, Vector3d point);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector3d Talmero_ProjectedPoint(IntPtr mesh_ptr, Vector3d point);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern VertId Talmero_ClosestVertex(IntPtr mesh_ptr, Vector3d point);

        /// <summary>
        /// hit_info is passed by ref, so the caller's CRaycastHit is marshaled in and copied back
        /// out; C# also requires it to be assigned before the call. maxDist is handed to native
        /// unchanged.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_Raycast(IntPtr mesh_ptr, Ray3d ray, ref CRaycastHit hit_info, double maxDist);

        /// <summary>
        /// Has exactly the same signature as Talmero_Raycast, so a caller can switch between the
        /// two without changing arguments.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_RaycastBruteForce(IntPtr mesh_ptr, Ray3d ray, ref CRaycastHit hit_info, double maxDist);

        /// <summary>
        /// CMeshRenderingData is passed by value, so changes the native side makes to the struct's
        /// own fields are not copied back to the caller's copy. Its field order is fixed by the
        /// sequential layout declared on the struct.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_FillRenderMeshData(IntPtr mesh_ptr, CMeshRenderingData mesh_data, int type, bool leftCoordinate);

        /// <summary>
        /// Start and end are vertex ids as ints; the path comes back as a TalmeroVectorArray of
        /// half-edge ids.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroVectorArray<HEdgeId> Talmero_FindDijkstraPath(IntPtr mesh_ptr, int startVert, int endVert);
    }

}
