/*
 * Read-only query contract for a mesh addressed by typed vertex, edge, half-edge and face ids. It
 * covers counts, validity and boundary tests, positions and normals, adjacency, iteration,
 * half-edge navigation and raycasts. IMesh extends it with editing, and DeepCopy returns that
 * editable type.
 */
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.IData;

/// <summary>
/// 읽기 전용 메시 인터페이스.
/// 개수/유효성/위상 탐색/레이캐스트 등 쿼리 연산을 제공한다.
/// </summary>
public interface IReadOnlyMesh
{
    /// <summary>
    /// Reports which of the two MeshType values, DMesh or CMesh, backs this mesh.
    /// </summary>
    MeshType MeshType { get; }
    bool Disposed { get; }

    /// <summary>
    /// Returns IMesh rather than IReadOnlyMesh, so a copy taken through a read-only reference can
    /// be edited.
    /// </summary>
    IMesh DeepCopy();
    int GetShapeTime();

    // ── 개수 ───────────────────────────────────────────────────────────────

    bool IsCompact { get; }
    /// <summary>
    /// Raw and Valid counts are declared separately for vertices, edges and faces; IsCompact is a
    /// separate flag from both.
    /// </summary>
    int RawVertexCount { get; }
    int RawEdgeCount { get; }
    int RawFaceCount { get; }
    int ValidVertexCount { get; }
    int ValidEdgeCount { get; }
    int ValidFaceCount { get; }

    MeshSimpleInfo GetMeshInfoSimple();
    MeshInfo GetMeshInfo();

    // ── 유효성 ─────────────────────────────────────────────────────────────

    bool IsValid(VertId vid);
    bool IsValid(EdgeId eid);
    bool IsValid(HEdgeId heid);
    bool IsValid(FaceId fid);
    bool IsInvalid(VertId vid);
    bool IsInvalid(EdgeId eid);
    bool IsInvalid(HEdgeId heid);
    bool IsInvalid(FaceId fid);
    /// <summary>
    /// Boundary tests exist for all four id kinds, matching the IsValid and IsInvalid overload sets
    /// above.
    /// </summary>
    bool IsBoundary(VertId vid);
    bool IsBoundary(EdgeId eid);
    bool IsBoundary(HEdgeId heid);
    bool IsBoundary(FaceId fid);

    // ── 기하 ───────────────────────────────────────────────────────────────

    Vector3d GetVertex(VertId vid);
    Vector3d GetVertexNormal(VertId vid);
    Vector3d GetFaceNormal(FaceId fid);
    Vector3d GetPseudoNormal(FaceId fid, Vector3d pos);
    AxisAlignedBox3d GetBoundingBox();

    // ── 위상 ───────────────────────────────────────────────────────────────

    Index3<VertId> GetFaceVerts(FaceId fid);
    Index3<EdgeId> GetFaceEdges(FaceId fid);
    Index3<HEdgeId> GetFaceHEdges(FaceId fid);
    Index3<FaceId> GetFaceFaces(FaceId fid);
    /// <summary>
    /// An edge yields an Index2 of faces, while a face yields Index3 triples of its vertices,
    /// edges, half-edges and neighbouring faces.
    /// </summary>
    Index2<FaceId> GetEdgeFaces(EdgeId eid);

    IEnumerable<VertId> VertexIter();
    IEnumerable<EdgeId> EdgeIter();
    IEnumerable<HEdgeId> HEdgeIter();
    IEnumerable<FaceId> FaceIter();
    IEnumerable<HEdgeId> VertHEdgeIter(VertId vid);
    IEnumerable<EdgeId> VertEdgeIter(VertId vid);

    /// <summary>
    /// Four ways to obtain a half-edge: origin vertex plus edge, face plus local index, face plus
    /// edge (HalfEege), or origin plus destination vertex.
    /// </summary>
    HEdgeId HalfEdge(VertId org, EdgeId eid);
    HEdgeId HalfEdge(FaceId fid, int localIndex);
    HEdgeId HalfEege(FaceId fid, EdgeId eid);
    HEdgeId HalfEdge(VertId org, VertId dest);

    VertId Org(HEdgeId he);
    Vector3d OrgPos(HEdgeId he);
    VertId Dest(HEdgeId he);
    Vector3d DestPos(HEdgeId he);
    HEdgeId Prev(HEdgeId he);
    HEdgeId Next(HEdgeId he);
    HEdgeId PrevOneRing(HEdgeId he);
    HEdgeId NextOneRing(HEdgeId he);
    FaceId Left(HEdgeId he);
    FaceId Right(HEdgeId he);

    // ── 레이캐스트 ─────────────────────────────────────────────────────────

    bool Raycast(Ray3d ray, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue);
    bool Raycast(Vector3d origin, Vector3d direction, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue);
    /// <summary>
    /// The brute-force variants have the same signatures as Raycast, so either kind of call can
    /// replace the other.
    /// </summary>
    bool RaycastBruteForce(Ray3d ray, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue);
    bool RaycastBruteForce(Vector3d origin, Vector3d direction, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue);
}
