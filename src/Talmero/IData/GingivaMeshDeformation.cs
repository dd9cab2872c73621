/*
 * Deforms a gingiva mesh so that it follows per-tooth rigid transforms. Callers first call
 * SetDeformationInfo, giving the border vertex loops and the fixed vertices. That call builds the
 * control vertex list: each tooth's border plus the vertices of the face region enclosed by it,
 * followed by the fixed vertices. After that, SetToothTransform records transforms and UpdateMesh
 * turns them into per-control-vertex displacements from snapshot positions for the underlying
 * MeshDeformation. SetToothTransform and UpdateMesh read state that SetDeformationInfo fills, so
 * that call must come first, and every public call after Dispose throws ObjectDisposedException.
 */
using Talmero.Core;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Talmero.IData
{
public class GingivaMeshDeformation : System.IDisposable
{
    private MeshDeformation _meshDeformation;
    /// <summary>
    /// Holds transforms only for teeth present in the border info, because SetToothTransform
    /// filters on that.
    /// </summary>
    private Dictionary<ToothId, Matrix4x4d> _teethTasnsform;
    private Dictionary<ToothId, VertId[]> _teethBorderInfos;
    private Dictionary<ToothId, VertId[]> _teethMoveInfos;
    private VertId[] _fixedVerts;
    /// <summary>
    /// A snapshot of vertex positions taken right after PrepareMesh. Displacements are always
    /// computed from these and not from the current, possibly deformed, positions.
    /// </summary>
    private VertFlag<Vector3d> _originPosition;
    private Vector3d[] _movements;
    /// <summary>
    /// Maps a vertex id to its slot in the control list and in _movements, with -1 meaning the
    /// vertex is not a control vertex. It also serves to detect duplicates.
    /// </summary>
    private VertFlag<int> _vertIndexMap;
    private IMesh _sourceMesh;

    public IMesh SourceMesh => _sourceMesh;
    public GingivaMeshDeformation(IMesh gingiva)
    {
        if(gingiva == null)
            throw new System.ArgumentNullException("Gingiva mesh is null");

        _sourceMesh = gingiva;
        _meshDeformation = new MeshDeformation(gingiva);
        _teethTasnsform = new Dictionary<ToothId, Matrix4x4d>();
    }

    public void SetDeformationInfo(Dictionary<ToothId, VertId[]> teethInfo, VertId[] fixedVerts)
    {
        _teethBorderInfos = teethInfo;
        _fixedVerts = fixedVerts;
        ComputeControlVerts();
    }

    private void ComputeControlVerts()
    {
        DisposeException();

        // Counts and positions are read from _meshDeformation.Mesh after PrepareMesh, not from the
        // mesh reference given to the constructor.
        _meshDeformation.PrepareMesh();
        IMesh mesh = _meshDeformation.Mesh;

        _originPosition = new VertFlag<Vector3d>(mesh.RawVertexCount, Vector3d.Zero);
        foreach (var vId in mesh.VertexIter())
            _originPosition[vId] = mesh.GetVertex(vId);

        _vertIndexMap = new VertFlag<int>(mesh.RawVertexCount, -1);
        _teethMoveInfos = new Dictionary<ToothId, VertId[]>();

        List<VertId> verts = new List<VertId>(mesh.RawVertexCount);

        // To reduce the search range, ignore the face whose edge is boundary.
        FaceFlag<bool> noSelect = new FaceFlag<bool>(mesh.RawFaceCount, false); 

        foreach (var vertBorder in _teethBorderInfos)
        {
            VertId[] border = vertBorder.Value;
            List<VertId> moveVerts = new List<VertId>(border.Length);

            // Store border verts as moving control verts
            foreach (var vId in border)
            {
                // A vertex shared by two borders stays with the tooth that listed it first, and
                // the later occurrence is logged and skipped.
                if (_vertIndexMap[vId] != -1)
                {
                    TalmeroDebug.LogWarning($"[GingivaMeshDeformation] Control vertex duplicated1: {vId}");
                    continue;
                }

                _vertIndexMap[vId] = verts.Count;
                verts.Add(vId);
                moveVerts.Add(vId);
            }
            
            if (border.Length > 1)
            {
                // After the loop, borderHe holds the closing edge from the last border vertex back
                // to the first, which is the edge the boundary test and the flood seed use.
                HEdgeId borderHe = mesh.HalfEdge(border[0], border[1]);
                for (int i = 0; i < border.Length; i++)
                {
                    borderHe = mesh.HalfEdge(border[i], border[(i + 1) % border.Length]);
                    // Faces on the right of the border act as walls for the flood fill. Because
                    // noSelect is never cleared between teeth, walls from earlier teeth also block
                    // later floods.
                    var f = mesh.Right(borderHe);
                    if (f)
                    {
                        noSelect[f] = true;
                    }
                }

                if (!mesh.IsBoundary(borderHe))
                {
                    MeshFaceSelection fSelect = new MeshFaceSelection(mesh);
                    fSelect.Select(mesh.Left(borderHe));
                    // The region grows from the face left of the closing edge across neighbouring
                    // faces until it meets a wall face, and all its vertices join this tooth's
                    // moving set.
                    fSelect.ExpandFaceWithEdge(-1, (imesh, next) =>
                    {
                        if (noSelect[next])
                            return false;

                        return true;
                    });

                    foreach (var vId in new MeshVertSelection(fSelect))
                    {
                        if (_vertIndexMap[vId] == -1)
                        {
                            _vertIndexMap[vId] = verts.Count;
                            verts.Add(vId);
                            moveVerts.Add(vId);
                        }
                    }
                }
            }
            _teethMoveInfos[vertBorder.Key] = moveVerts.ToArray();
        }

        // Fixed vertices are appended after all moving ones and never enter _teethMoveInfos, so
        // their movement is always zero.
        foreach (var vId in _fixedVerts)
        {
            if (_vertIndexMap[vId] != -1)
            {
                TalmeroDebug.LogWarning($"[GingivaMeshDeformation] Control vertex duplicated2: {vId}");
                continue;
            }

            _vertIndexMap[vId] = verts.Count;
            verts.Add(vId);
        }
        _movements = new Vector3d[verts.Count];
        _meshDeformation.SetControlVertexIndex(verts);
    }

    public void SetToothTransform(ToothId toothId, Matrix4x4d transform)
    {
        DisposeException();
        // A transform for a tooth without border info is ignored without any error.
        if (_teethBorderInfos.ContainsKey(toothId))
        {
            _teethTasnsform[toothId] = transform;
        }
    }

    public void ClearToothTransform()
    {
        DisposeException();
        _teethTasnsform.Clear();
    }

    public bool UpdateMesh()
    {
        DisposeException();
        // Reset the movement vectors of the control vertices
        Array.Fill(_movements, Vector3d.Zero);

        // Compute the movement vector of the teeth
        foreach (var teethMoveKV in _teethMoveInfos)
        {
            ToothId toothId = teethMoveKV.Key;
            VertId[] verts = teethMoveKV.Value;

            // A tooth with no recorded transform keeps zero movement, so its control vertices hold
            // still.
            if (_teethTasnsform.TryGetValue(toothId, out Matrix4x4d transform))
            {
                // Apply the movement to the control vertices
                foreach (var v in verts)
                {
                    // In order to reduce the error, we need to multiply the starting coordinates.
                    var p = _originPosition[v];
                    // For example, an origin of (1,0,0) under a translation of +2 in x gives a
                    // movement of (2,0,0).
                    _movements[_vertIndexMap[v]] = transform.Multiply3x4(ref p) - p;
                }
            }
        }

        _meshDeformation.SetControlVertexMove(_movements);
        // Impliment the movement on the gingiva
        return _meshDeformation.UpdateMesh();
    }

    public void ResetPositions()
    {
        DisposeException();
        // Only the mesh positions are reset, and the recorded tooth transforms are kept. Clearing
        // them is done separately by ClearToothTransform.
        _meshDeformation.ResetPosition();
    }
    private void DisposeException()
    {
        if (_meshDeformation == null)
            throw new System.ObjectDisposedException("MeshDeformation object has been disposed.");

    }
    /// <summary>
    /// A second call does nothing. The source mesh reference is dropped but not disposed, since
    /// only the MeshDeformation created here is disposed.
    /// </summary>
    public void Dispose()
    {
        if (_meshDeformation != null)
        {
            _meshDeformation.Dispose();
            _meshDeformation = null;
        }
        _sourceMesh = null;
    }
}
}
