/*
 * Wraps a single CMesh handle and exposes it through the IMesh interface, forwarding each edit to
 * CMeshEdit and each query to CMeshQuery with that handle as the first argument. The wrapper holds
 * no state besides the handle, so Disposed, Dispose, Mesh and the implicit conversion all reach
 * the same object. The iterators walk raw index ranges and yield only indices that CMeshQuery
 * reports as valid. They are lazy: nothing runs until enumeration starts.
 */
using Talmero.Core;
using CMeshMarshal = Talmero.CMesh.CMesh;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Talmero.CMesh;

namespace Talmero.IData
{
  internal class CMeshData : IMesh
  {
    /// <summary>
    /// Assigned once in the constructor and never reassigned here. Every forwarding member reads
    /// it, and Mesh and the implicit conversion hand it out directly.
    /// </summary>
    CMeshMarshal _mesh;

    public bool Disposed => _mesh.Disposed;

    public CMeshMarshal Mesh => _mesh;

    internal CMeshData(CMeshMarshal mesh)
    {
      // Rejecting null here is what lets every forwarding member below dereference _mesh without
      // its own check.
      if (mesh is null)
        throw new ArgumentNullException("mesh_ptr must not be null");
      _mesh = mesh;
    }

    /// <summary>
    /// Each of these wrappers passes _mesh through unchanged and adds no validation of ids or state
    /// of its own.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VertId AddVertex(Vector3d pos) => CMeshEdit.AddVertex(_mesh, pos);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public FaceId AddFace(VertId v0, VertId v1, VertId v2) => CMeshEdit.AddFace(_mesh, v0, v1, v2);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetVertexPosition(VertId vid, in Vector3d pos) => CMeshEdit.SetVertexPosition(_mesh, vid, in pos);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool RemoveVertex(VertId vid) => CMeshEdit.RemoveVertex(_mesh, vid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int RemoveEdge(EdgeId eid, bool remainVertex = false) => CMeshEdit.RemoveEdge(_mesh, eid, remainVertex);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool RemoveFace(FaceId fid, bool remainVertex = false) => CMeshEdit.RemoveFace(_mesh, fid, remainVertex);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int RemoveFaces(FaceId[] fids, bool remainVertex = false) => CMeshEdit.RemoveFaces(_mesh, fids, remainVertex);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void TransformMesh(in Matrix4x4d mat) => CMeshEdit.Transform(_mesh, in mat);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Compact() => CMeshEdit.Compact(_mesh);

    /// <summary>
    /// Constant for this wrapper, whatever the state of the handle, even after Dispose.
    /// </summary>
    public MeshType MeshType => MeshType.CMesh;

    public bool IsCompact => CMeshQuery.IsCompact(_mesh);

    /// <summary>
    /// The raw counts are the exclusive upper bounds that the iterators below loop to. The valid
    /// counts are separate queries and are not used by the iterators.
    /// </summary>
    public int RawVertexCount => CMeshQuery.RawVertexCount(_mesh);

    public int RawEdgeCount => CMeshQuery.RawEdgeCount(_mesh);

    public int RawFaceCount => CMeshQuery.RawFaceCount(_mesh);

    public int ValidVertexCount => CMeshQuery.ValidVertexCount(_mesh);

    public int ValidEdgeCount => CMeshQuery.ValidEdgeCount(_mesh);

    public int ValidFaceCount => CMeshQuery.ValidFaceCount(_mesh);

    /// <summary>
    /// Returns a new wrapper around the result of the handle's own DeepCopy. The caller owns that
    /// new wrapper, including calling its Dispose.
    /// </summary>
    public IMesh DeepCopy() => new CMeshData(_mesh.DeepCopy());

    /// <summary>
    /// The Ray3d overloads only split the ray into origin and direction. The default maxDist of
    /// double.MaxValue sets no practical distance limit.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public bool Raycast (Ray3d r, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue) => Raycast(r.origin, r.direction, out hitInfo, maxDist);

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public bool Raycast (Vector3d origin, Vector3d direction, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue) => CMeshQuery.Raycast(_mesh, origin, direction, out hitInfo, maxDist);

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public bool RaycastBruteForce(Ray3d r, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue) => RaycastBruteForce(r.origin, r.direction, out hitInfo, maxDist);

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public bool RaycastBruteForce(Vector3d origin, Vector3d direction, out MeshRaycastInfo hitInfo, double maxDist = double.MaxValue) => CMeshQuery.RaycastBruteForce(_mesh, origin, direction, out hitInfo, maxDist);

    /// <summary>
    /// Disposes the wrapped handle but keeps the reference, so Disposed can still be read
    /// afterwards.
    /// </summary>
    public void Dispose() => _mesh.Dispose();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public MeshSimpleInfo GetMeshInfoSimple() => CMeshQuery.MeshInfoSimple(_mesh);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public MeshInfo GetMeshInfo() => CMeshQuery.MeshInfo(_mesh);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetShapeTime() => CMeshQuery.MeshTimeStamp(_mesh);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public AxisAlignedBox3d GetBoundingBox() => CMeshQuery.GetBounds(_mesh);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3d GetVertex(VertId vid) => CMeshQuery.GetVertex(_mesh, vid);

    /// <summary>
    /// Always passes true as the third argument to CMeshQuery.GetVertexNormal. Callers of this
    /// wrapper cannot choose another value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3d GetVertexNormal(VertId vid) => CMeshQuery.GetVertexNormal(_mesh, vid, true);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3d GetFaceNormal(FaceId fid) => CMeshQuery.GetFaceNormal(_mesh, fid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3d GetPseudoNormal(FaceId fid, Vector3d pos) => CMeshQuery.GetPseudoNormal(_mesh, fid, pos);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Index3<FaceId> GetFaceFaces(FaceId fid) => CMeshQuery.GetFaceFaces(_mesh, fid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Index2<FaceId> GetEdgeFaces(EdgeId eid) => CMeshQuery.GetEdgeFaces(_mesh, eid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsValid(VertId vid) => CMeshQuery.Valid(_mesh, vid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsValid(EdgeId eid) => CMeshQuery.Valid(_mesh, eid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsValid(HEdgeId heid) => CMeshQuery.Valid(_mesh, heid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsValid(FaceId fid) => CMeshQuery.Valid(_mesh, fid);

    /// <summary>
    /// Each IsInvalid overload is exactly the negation of the matching IsValid overload, so both
    /// always agree.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsInvalid(VertId vid) => !IsValid(vid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsInvalid(EdgeId eid) => !IsValid(eid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsInvalid(HEdgeId heid) => !IsValid(heid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsInvalid(FaceId fid) => !IsValid(fid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsBoundary(VertId vid) => CMeshQuery.IsBoundary(_mesh, vid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsBoundary(EdgeId eid) => CMeshQuery.IsBoundary(_mesh, eid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsBoundary(HEdgeId he) => CMeshQuery.IsBoundary(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsBoundary(FaceId fid) => CMeshQuery.IsBoundary(_mesh, fid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Index3<EdgeId> GetFaceEdges(FaceId fid) => CMeshQuery.GetFaceEdges(_mesh, fid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Index3<VertId> GetFaceVerts(FaceId fid) => CMeshQuery.GetFaceVerts(_mesh, fid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Index3<HEdgeId> GetFaceHEdges(FaceId fid) => CMeshQuery.GetFaceHEdges(_mesh, fid);
    
    /// <summary>
    /// RawVertexCount is read once, when enumeration begins, so vertices added later during the
    /// same enumeration are not visited. For example, with a raw count of 5 and index 2 not valid,
    /// this yields 0, 1, 3 and 4.
    /// </summary>
    public IEnumerable<VertId> VertexIter()
    {
      var size = RawVertexCount;
      for (int i = 0; i < size; i++)
      {
        var vid = new VertId(i);
        if (IsValid(vid))
          yield return vid;
      }
    }

    public IEnumerable<EdgeId> EdgeIter()
    {
      var size = RawEdgeCount;
      for (int i = 0; i < size; i++)
      {
        var eid = new EdgeId(i);
        if (IsValid(eid))
          yield return eid;
      }
    }

    /// <summary>
    /// Half-edge ids come from edge indices: edge i owns half-edges 2i and 2i+1, so valid edge 3
    /// yields 6 and then 7. Validity is checked per edge only, so both half-edges of a valid edge
    /// are always yielded together.
    /// </summary>
    public IEnumerable<HEdgeId> HEdgeIter()
    {
      var size = RawEdgeCount;
      for (int i = 0; i < size; i++)
      {
        var eid = new EdgeId(i);
        if (IsValid(eid))
        {
          yield return new HEdgeId(i * 2);
          yield return new HEdgeId(i * 2 + 1);
        }

      }
    }

    /// <summary>
    /// Same pattern as VertexIter, bounded by RawFaceCount read once at the start.
    /// </summary>
    public IEnumerable<FaceId> FaceIter()
    {
      var size = RawFaceCount;
      for (int i = 0; i < size; i++)
      {
        var fid = new FaceId(i);
        if (IsValid(fid))
          yield return fid;
      }
    }


    /// <summary>
    /// Maps each edge around vid to the half-edge that HalfEdge(vid, eid) returns with vid as its
    /// origin. The result therefore follows the order of VertEdgeIter.
    /// </summary>
    public IEnumerable<HEdgeId> VertHEdgeIter(VertId vid)
    {
      foreach (var eid in VertEdgeIter(vid))
      {
        yield return HalfEdge(vid, eid);
      }
    }

    public IEnumerable<EdgeId> VertEdgeIter(VertId vid)
    {
      // The edge count is taken once, before the first edge is fetched. Edges are then read by
      // position from 0 to count-1, so the count does not follow changes made to this vertex
      // during enumeration.
      var count = CMeshQuery.GetVertEdgeCount(_mesh, vid);
      for (int i = 0; i < count; i++)
      {
        yield return CMeshQuery.GetVertEdgeWithIdx(_mesh, vid, i);
      }
    }

    /// <summary>
    /// The HalfEdge overloads pick the CMeshQuery.HalfEdge variant by argument types: origin and
    /// edge, face and local index (0 by default), or origin and destination vertex.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId  HalfEdge(VertId org, EdgeId eid) => CMeshQuery.HalfEdge(_mesh, org, eid);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId HalfEdge(FaceId fid, int localIndex = 0)  => CMeshQuery.HalfEdge(_mesh, fid, localIndex);

    /// <summary>
    /// Forwards to the face-and-edge variant of CMeshQuery.HalfEdge.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId HalfEege(FaceId fid, EdgeId eid) => CMeshQuery.HalfEdge(_mesh, fid, eid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId HalfEdge(VertId org, VertId dest) => CMeshQuery.HalfEdge(_mesh, org, dest);
    

    /// <summary>
    /// Org, Dest, Prev, Next, the one-ring steps, Left and Right each take a half-edge id and
    /// return what CMeshQuery reports for it. Calls can be chained, for example Dest(Next(he)).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VertId Org(HEdgeId he) => CMeshQuery.Org(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3d OrgPos(HEdgeId he) => CMeshQuery.OrgPos(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VertId Dest(HEdgeId he) => CMeshQuery.Dest(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3d DestPos(HEdgeId he) => CMeshQuery.DestPos(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId Prev(HEdgeId he) => CMeshQuery.Prev(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId Next(HEdgeId he) => CMeshQuery.Next(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId PrevOneRing(HEdgeId he) => CMeshQuery.PrevOneRing(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HEdgeId NextOneRing(HEdgeId he) => CMeshQuery.NextOneRing(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public FaceId Left(HEdgeId he) => CMeshQuery.Left(_mesh, he);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public FaceId Right(HEdgeId he) => CMeshQuery.Right(_mesh, he);

    /// <summary>
    /// Returns the wrapped _mesh itself, the same object as Mesh, not a copy. Disposing through
    /// either path affects both.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator CMeshMarshal(CMeshData mesh) => mesh._mesh;

    /// <summary>
    /// Both explicit interface members forward to the public methods of the same name, so IMesh
    /// callers and direct callers reach the same CMeshEdit calls.
    /// </summary>
    void IMesh.SetVertexPosition(VertId vid, in Vector3d pos) => SetVertexPosition(vid, pos);
    void IMesh.TransformMesh(in Matrix4x4d mat) => TransformMesh(in mat);
  }
}
