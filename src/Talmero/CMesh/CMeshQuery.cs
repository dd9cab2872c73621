/*
 * Exposes read-only queries on a CMesh as static methods; most forward to a single
 * CMeshQueryMethod native entry point, passing the mesh's Handle. Every method that takes a mesh
 * directly first rejects a null or disposed mesh, so the handle is only passed on while the mesh
 * is live. The origin-and-direction Raycast and RaycastBruteForce overloads rely on the Ray3d
 * overload they call for that check. Typed ids such as VertId, EdgeId, HEdgeId and FaceId are cast
 * to int at the boundary. Results come back as plain values, as structs copied field by field, or
 * as native buffers that are copied into managed arrays and then released.
 */
using Talmero.Core;
using System;
using System.Runtime.CompilerServices;

namespace Talmero.CMesh
{
    public static class CMeshQuery
    {
        #region MeshQuery

        /// <summary>
        /// Makes one native call and repacks its result. The six counts pass through unchanged,
        /// while isClosed and isCompact arrive as integers and become true for any nonzero value.
        /// Reading all counts here costs one native call, where the separate RawVertexCount to
        /// ValidFaceCount methods cost one call each.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MeshInfo MeshInfo(CMesh mesh)
        {
            // A disposed mesh is reported with the same ArgumentNullException as a null one; this
            // guard is repeated in each method so that Handle is not read from a released mesh.
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            // The native counts come back as int, the same type as the MeshInfo fields, so they
            // are copied across as they are.
            var result = CMeshQueryMethod.Talmero_MeshInfo(mesh.Handle);
            return new MeshInfo
            {
                rawVertexCount = result.rawVertexCount,
                rawEdgeCount = result.rawEdgeCount,
                rawFaceCount = result.rawFaceCount,
                validVertexCount = result.validVertexCount,
                validEdgeCount = result.validEdgeCount,
                validFaceCount = result.validFaceCount,
                isClosed = result.isClosed != 0,
                isCompact = result.isCompact != 0
            };
        }

        /// <summary>
        /// Unlike MeshInfo, the native struct is returned as is, with no field conversion.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MeshSimpleInfo MeshInfoSimple(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_MeshInfoSimple(mesh.Handle);
        }

        /// <summary>
        /// The int comes straight from Talmero_ShapeTime; nothing is cached here, so each call
        /// crosses into native code.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int MeshTimeStamp(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_ShapeTime(mesh.Handle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AxisAlignedBox3d GetBounds(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetBounds(mesh.Handle);
        }

        /// <summary>
        /// The VertId is narrowed to its int index with no managed range check; Valid(mesh, VertId)
        /// can be called first when the id may be stale.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d GetVertex(CMesh mesh, VertId vid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetVertexPos(mesh.Handle, (int)vid);
        }

        /// <summary>
        /// The cached flag defaults to true and is forwarded unchanged with the vertex index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d GetVertexNormal(CMesh mesh, VertId vid, bool cached = true)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetVertexNormal(mesh.Handle, (int)vid, cached);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d GetFaceNormal(CMesh mesh, FaceId fid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetFaceNormal(mesh.Handle, (int)fid);
        }

        /// <summary>
        /// The point is sent together with the face index in the same native call, and the returned
        /// vector is passed back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d GetPseudoNormal(CMesh mesh, FaceId fid, Vector3d point)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetPseudoNormal(mesh.Handle, (int)fid, point);
        }

        /// <summary>
        /// GetFaceVerts, GetFaceEdges, GetFaceHEdges and GetFaceFaces each return a fixed triple
        /// for one face, each from its own native call, so fetching several of them for the same
        /// face means several crossings.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Index3<VertId> GetFaceVerts(CMesh mesh, FaceId tid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetFaceVerts(mesh.Handle, (int)tid);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Index3<EdgeId> GetFaceEdges(CMesh mesh, FaceId tid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetFaceEdges(mesh.Handle, (int)tid);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Index3<HEdgeId> GetFaceHEdges(CMesh mesh, FaceId tid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetFaceHEdges(mesh.Handle, (int)tid);
        }

        /// <summary>
        /// Maps to the native neighbor-faces entry point and returns three FaceIds for the given
        /// face.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Index3<FaceId> GetFaceFaces(CMesh mesh, FaceId tid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetFaceNeigborFaces(mesh.Handle, (int)tid);
        }

        /// <summary>
        /// An edge yields a pair of FaceIds through Index2, unlike the face queries above, which
        /// yield triples.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Index2<FaceId> GetEdgeFaces(CMesh mesh, EdgeId eid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetEdgeFaces(mesh.Handle, (int)eid);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetVertEdgeCount(CMesh mesh, VertId vid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetVertEdgeCount(mesh.Handle, (int)vid);
        }

        /// <summary>
        /// The idx is passed to native code unchecked; GetVertEdgeCount supplies the count to
        /// iterate against.
        /// </summary>
        public static EdgeId GetVertEdgeWithIdx(CMesh mesh, VertId vid, int idx)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_GetVertEdgeWithIdx(mesh.Handle, (int)vid, idx);
        }
        #endregion

        #region HalfEdgeQuery
        /// <summary>
        /// The four HalfEdge overloads pick a native lookup by argument types: origin and
        /// destination vertices, a face and local index, a face and an edge, or an origin vertex
        /// and an edge. This one takes two VertIds, so order matters: swapping org and dest sends
        /// the reversed pair.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId HalfEdge(CMesh mesh, VertId org, VertId dest)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HalfEdgeFromOrgDest(mesh.Handle, (int)org, (int)dest);
        }

        /// <summary>
        /// localIndex defaults to 0, so HalfEdge(mesh, fid) resolves to this overload and asks for
        /// local index 0 of the face.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId HalfEdge(CMesh mesh, FaceId fid, int localIndex = 0)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HalfEdgeFromFace(mesh.Handle, (int)fid, localIndex);
        }

        /// <summary>
        /// A FaceId and an EdgeId select this overload; both are cast to int for
        /// Talmero_HalfEdgeFromFaceEdge.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId HalfEdge(CMesh mesh, FaceId fid, EdgeId eid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HalfEdgeFromFaceEdge(mesh.Handle, (int)fid, (int)eid);
        }

        /// <summary>
        /// A VertId and an EdgeId select this overload, which forwards to
        /// Talmero_HalfEdgeFromOrgEdge.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId HalfEdge(CMesh mesh, VertId org, EdgeId eid)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HalfEdgeFromOrgEdge(mesh.Handle, (int)org, (int)eid);
        }

        /// <summary>
        /// Org and Dest return vertex ids; OrgPos and DestPos below return positions in one call,
        /// where Org followed by GetVertex would take two.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VertId Org(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HEOrg(mesh.Handle, (int)he);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VertId Dest(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HEDest(mesh.Handle, (int)he);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d OrgPos(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HEOrgPos(mesh.Handle, (int)he);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d DestPos(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HEDestPos(mesh.Handle, (int)he);
        }

        /// <summary>
        /// Prev and Next use Talmero_HEPrev and Talmero_HENext; the OneRing pair below uses
        /// separate native entry points, so the two pairs are not interchangeable.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId Prev(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HEPrev(mesh.Handle, (int)he);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId Next(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HENext(mesh.Handle, (int)he);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId PrevOneRing(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HEPrevOneRing(mesh.Handle, (int)he);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId NextOneRing(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HENextOneRing(mesh.Handle, (int)he);
        }

        /// <summary>
        /// Left and Right each map to a distinct native call and return a FaceId for the given
        /// half-edge.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static FaceId Left(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HELeft(mesh.Handle, (int)he);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static FaceId Right(CMesh mesh, HEdgeId he)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_HERight(mesh.Handle, (int)he);
        }
        #endregion

        #region TriangleQuery
        /// <summary>
        /// The Valid overloads, like the IsBoundary ones below, are chosen by the static id type,
        /// so a value must carry the right wrapper type to reach the matching native check.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Valid(CMesh mesh, VertId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsValidVertex(mesh.Handle, (int)id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Valid(CMesh mesh, EdgeId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsValidEdge(mesh.Handle, (int)id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Valid(CMesh mesh, HEdgeId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsValidHEdge(mesh.Handle, (int)id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Valid(CMesh mesh, FaceId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsValidFace(mesh.Handle, (int)id);
        }

        /// <summary>
        /// The vertex overload calls Talmero_IsBoundaryVertex; the edge, half-edge and face
        /// overloads each call their own native function.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsBoundary(CMesh mesh, VertId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsBoundaryVertex(mesh.Handle, (int)id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsBoundary(CMesh mesh, EdgeId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsBoundaryEdge(mesh.Handle, (int)id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsBoundary(CMesh mesh, HEdgeId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsBoundaryHEdge(mesh.Handle, (int)id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsBoundary(CMesh mesh, FaceId id)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsBoundaryFace(mesh.Handle, (int)id);
        }

        /// <summary>
        /// Fetches only the compactness flag, already as bool, where MeshInfo returns a flag
        /// alongside all the counts.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsCompact(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_IsCompact(mesh.Handle);
        }

        /// <summary>
        /// Each count method is a separate native call; use MeshInfo when several counts are needed
        /// together.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int RawVertexCount(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_RawVertexCount(mesh.Handle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int RawEdgeCount(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_RawEdgeCount(mesh.Handle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int RawFaceCount(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_RawFaceCount(mesh.Handle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ValidVertexCount(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_ValidVertexCount(mesh.Handle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ValidEdgeCount(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_ValidEdgeCount(mesh.Handle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ValidFaceCount(CMesh mesh)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_ValidFaceCount(mesh.Handle);
        }
        #endregion

        #region GeodesicQuery
        /// <summary>
        /// The MeshHEdgePoint is passed by value to native code, and the returned position is
        /// handed back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d MeshEdgePoint(CMesh mesh, MeshHEdgePoint point)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_MeshHEdgePoint(mesh.Handle, point);
        }
        #endregion

        #region GeodesicQuery
        /// <summary>
        /// The parameter named vid is an HEdgeId and is cast to int. ToArray copies the native
        /// buffer before the using scope releases it, so the returned array stays valid afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId[] GetBoundaryLoop(CMesh mesh, HEdgeId vid, bool leftBoundary)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            using var output = CMeshQueryMethod.Talmero_GetBoundaryLoop(mesh.Handle, (int)vid, leftBoundary);
            return output.ToArray();
        }

        /// <summary>
        /// leftBoundary is forwarded unchanged. The nested arrays are copied inside the using
        /// scope, so they outlive the native memory that is released when the method returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId[][] GetBoundaryLoops(CMesh mesh, bool leftBoundary)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            using var output = CMeshQueryMethod.Talmero_GetBoundaryLoops(mesh.Handle, leftBoundary);
            return output.ToArray();

        }

        /// <summary>
        /// ClosestFaceId, ClosestVertId and ProjectedPoint each make an independent native call
        /// with the same point, so getting both a face and a projected point takes two calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static FaceId ClosestFaceId(CMesh mesh, Vector3d point)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_ClosestFace(mesh.Handle, point);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VertId ClosestVertId(CMesh mesh, Vector3d point)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_ClosestVertex(mesh.Handle, point);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3d ProjectedPoint(CMesh mesh, Vector3d point)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_ProjectedPoint(mesh.Handle, point);
        }
        #endregion

        #region CollisionQuery

        /// <summary>
        /// hitInfo is reset to default before the call, so a miss yields false and a zeroed struct.
        /// On a hit, each field is copied from the native CRaycastHit. backface is true only when
        /// hitBackFace is exactly 1, unlike MeshInfo's flags, which accept any nonzero value.
        /// maxDist defaults to double.MaxValue and is forwarded unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Raycast(CMesh mesh, Ray3d ray, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            // The native call fills t through ref; its fields are read only when the call returns
            // true.
            CRaycastHit t = default;
            hitInfo = default;
            if (CMeshQueryMethod.Talmero_Raycast(mesh.Handle, ray, ref t, maxDist))
            {
                hitInfo.distance = t.hitDistance;
                hitInfo.hit = t.hitPoint;
                // The raw face index is wrapped in a FaceId so callers can pass it straight to the
                // face queries above.
                hitInfo.id = new FaceId(t.hitFaceIndex);
                hitInfo.baryCoord = t.hitBarycentric;
                hitInfo.normal = t.hitNormal;
                hitInfo.backface = t.hitBackFace == 1;
                return true;
            }
            return false;

        }

        /// <summary>
        /// Builds a Ray3d from origin and direction, with false as its third argument, and defers
        /// to the overload above, which does the mesh check; for example, ori (0,0,0) and dir
        /// (0,0,1) cast along +z.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Raycast(CMesh mesh, Vector3d ori, Vector3d dir, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue)
        {
            return Raycast(mesh, new Ray3d(ori, dir, false), out hitInfo, maxDist);
        }

        /// <summary>
        /// Uses the same result mapping as Raycast, but through Talmero_RaycastBruteForce. The
        /// field copying is written out in both methods, so a change to MeshRaycastInfo has to be
        /// made in both places.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool RaycastBruteForce(CMesh mesh, Ray3d ray, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            CRaycastHit t = default;
            hitInfo = default;
            if (CMeshQueryMethod.Talmero_RaycastBruteForce(mesh.Handle, ray, ref t, maxDist))
            {
                hitInfo.distance = t.hitDistance;
                hitInfo.hit = t.hitPoint;
                hitInfo.id = new FaceId(t.hitFaceIndex);
                hitInfo.baryCoord = t.hitBarycentric;
                hitInfo.normal = t.hitNormal;
                hitInfo.backface = t.hitBackFace == 1;
                return true;
            }
            return false;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool RaycastBruteForce(CMesh mesh, Vector3d ori, Vector3d dir, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue)
        {
            // Builds the Ray3d the same way as the Raycast convenience overload and relies on the
            // Ray3d overload for the mesh check.
            return RaycastBruteForce(mesh, new Ray3d(ori, dir, false), out hitInfo, maxDist);
        }
        #endregion

        #region FillMeshData
        /// <summary>
        /// renderData is taken with in, so it arrives by readonly reference and this method cannot
        /// reassign it. type and leftCoord, which defaults to true, go to native code unchanged,
        /// and the bool result is returned as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool FillRenderData(CMesh mesh, in CMeshRenderingData renderData, int type, bool leftCoord = true)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            return CMeshQueryMethod.Talmero_FillRenderMeshData(mesh.Handle, renderData, type, leftCoord);
        }
        #endregion

        #region Pathing
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HEdgeId[] FindDijkstraPath(CMesh mesh, VertId start, VertId end)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));

            // The native result is copied into a managed HEdgeId array before the using
            // declaration disposes it at the end of the method.
            using var result = CMeshQueryMethod.Talmero_FindDijkstraPath(mesh.Handle, (int)start, (int)end);
            return result.ToArray();
        }
        #endregion
    }



}
