/*
 * Exposes dental model operations on the generic IMesh interface. Almost every method checks that
 * its input is non-null (most also reject disposed meshes) and of the CMesh kind. It then forwards
 * the work to CMeshDentalModelAPI and wraps a returned native mesh in a new CMeshData, passing a
 * null result through as null. FindInnerDentalModelBoundaryFlags is the exception: it does its
 * work here, marking a closed boundary loop on an inner mesh by projecting tooth border vertices
 * onto it and joining the projected points along mesh paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
public static class DentalModelAPI
{
    /// <summary>
    /// The FindModelBase enum goes to the native call as its int value. A mesh that is not a
    /// CMeshData throws NotSupportedException rather than returning an empty array.
    /// </summary>
    public static FaceId[] FindModelBaseFaces(IMesh mesh, double minBottomArea = 10.0, FindModelBase find = FindModelBase.BottomOnly)
    {
        if (mesh == null)
            throw new System.ArgumentNullException("mesh");

        var cMeshData = mesh as CMeshData;
        if (cMeshData != null)
        {
            return CMeshDentalModelAPI.FindModelBaseFaces(cMeshData, minBottomArea, (int)find);
        }
        else
        {
            throw new System.NotSupportedException("FindBaseBotoms is only supported for CMesh type.");
        }
    }

    /// <summary>
    /// Same dispatch as FindModelBaseFaces, but the native call returns vertex ids instead of face
    /// ids.
    /// </summary>
    public static VertId[] FindModelBaseVerts(IMesh mesh, double minBottomArea = 10.0, FindModelBase find = FindModelBase.BottomOnly)
    {
        if (mesh == null)
            throw new System.ArgumentNullException("mesh");

        var cMeshData = mesh as CMeshData;
        if (cMeshData != null)
        {
            return CMeshDentalModelAPI.FindModelBaseVerts(cMeshData, minBottomArea, (int)find);
        }
        else
        {
            throw new System.NotSupportedException("FindBaseBotoms is only supported for CMesh type.");
        }
    }

    /// <summary>
    /// Hollows out the bottom of the teeth model.
    /// </summary>
    public static IMesh HollowTeethModelBase(IMesh model,double thickness, IProgress<float> progress = null)
    {
        // A disposed model is rejected with the same ArgumentNullException as a null one.
        if(model == null || model.Disposed)
            throw new System.ArgumentNullException("model");

        var cMeshData = model as CMeshData;
        if (cMeshData != null)
        {
            var result = CMeshDentalModelAPI.HollowTeethModelBase(cMeshData, thickness, progress);

            // A null native result stays null; any other result gets a fresh CMeshData wrapper.
            return result == null ? null : new CMeshData(result);
        }
        else
        {
            throw new System.NotSupportedException("HollowBase is only supported for CMesh type.");
        }
    }

    public static IMesh CreateWaterTightDentalModel(IMesh mesh, TalmeroVector<FaceId, int> flags, out TalmeroVector<FaceId, int> newFlags, IProgress<float> progress = null)
    {
        // newFlags is given an empty vector before the guards, and the native call's out value
        // then replaces it.
        newFlags = new TalmeroVector<FaceId, int>();

        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if(mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("CreateWaterTightDentalModel is only supported for CMesh type.");

        var result = CMeshDentalModelAPI.CreateWaterTightDentalMesh(mesh as CMeshData, flags, out newFlags, progress);
        return result == null ? null : new CMeshData(result);
    }

    public static IMesh GenerateInnerDentalModel(IMesh mesh, double expand, double shrink, double cellSize, bool removeBottom = true, IProgress<float> progress = null)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("GenerateInnerDentalModel is only supported for CMesh type.");

        var result = CMeshDentalModelAPI.GenerateInnerDentalMesh(mesh as CMeshData, expand, shrink, cellSize, removeBottom, progress);
        return result == null ? null : new CMeshData(result);
    }

    /// <summary>
    /// Builds a flag per inner-mesh vertex: 0 means unmarked. Each tooth's border vertices are
    /// projected onto the inner mesh, and each projection snaps to its triangle's nearest vertex.
    /// Consecutive snapped vertices are then joined as a closed loop. Picks and short joins are
    /// flagged 1, and vertices on joining paths longer than five vertices are flagged 2.
    /// </summary>
    public static TalmeroVector<VertId, int> FindInnerDentalModelBoundaryFlags(IMesh mesh, IMesh innerMesh, double findThreshold, Dictionary<ToothId, VertId[]> borders)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (innerMesh == null || innerMesh.Disposed)
            throw new System.ArgumentNullException("innerMesh");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("GenerateInnerDentalModel is only supported for CMesh type.");

        if (innerMesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("GenerateInnerDentalModel is only supported for CMesh type.");

        // The vector is sized by innerMesh.RawVertexCount, so it is indexed by inner-mesh vertex
        // ids and not by ids of the outer mesh.
        TalmeroVector<VertId, int> innerMeshVertFlags = new TalmeroVector<VertId, int>(innerMesh.RawVertexCount, 0);

        // One projection structure is built once and reused for every border vertex of every
        // tooth.
        MeshProjection innerMeshProjection = new MeshProjection(innerMesh);

        foreach (var bKV in borders)
        {
            var toothId = bKV.Key;
            var verts = bKV.Value;

            List<VertId> pickedVerts = new List<VertId>();
            // 1. 투영을 통해서 표시할 점 선택
            foreach (var ov in verts)
            {
                Vector3d ovp = mesh.GetVertex(ov);
                var tp = innerMeshProjection.ProjectToTriangle(ovp);
                // A border vertex farther than findThreshold from the inner surface is dropped.
                // For example, with a threshold of 0.5, a vertex 0.7 away is skipped, and the
                // neighbours on either side of it become consecutive picks.
                if (ovp.Distance(ref tp.position) > findThreshold)
                    continue;

                // 2. 페이스의 버텍스 중에서 투영점에 가장 가까운 버텍스 선택
                var fv = innerMesh.GetFaceVerts(tp.id);

                double distMin = double.MaxValue;
                // Starting from fv[0] means every projection that passes the threshold yields
                // exactly one picked vertex.
                VertId nearVert = fv[0];
                foreach (var vId in fv)
                {
                    var p = innerMesh.GetVertex(vId);
                    if (distMin > ovp.Distance(ref p))
                    {
                        p = innerMesh.GetVertex(vId);
                        distMin = ovp.Distance(ref p);
                        nearVert = vId;
                    }
                }
                // 3. 선택된 버텍스를 표시
                pickedVerts.Add(nearVert);
            }

            // 3. 점들을 선으로 연결
            for (int j = 0; j < pickedVerts.Count; j++)
            {
                VertId v1 = pickedVerts[j];
                VertId v2 = pickedVerts[(j + 1) % pickedVerts.Count];

                HEdgeId he = innerMesh.HalfEdge(v1, v2);

                // v1 is flagged even when no path to v2 is found, so every pick is marked at least
                // once.
                innerMeshVertFlags[v1] = 1;

                // 두 개의 버텍스 간 선분을 표시
                if (he.Invalid)
                {
                    var line = MeshUtils.FindDijkstarVertPath(innerMesh, v1, v2);
                    // If no path is found, only v1 stays marked for this pair.
                    if (line == null || line.Length == 0)
                        continue;

                    // from and to trim off the endpoints so only interior path vertices are
                    // recolored. For the path [v1, a, b, v2], from = 1 and to = 3, which flags a
                    // and b.
                    int from = (line[0] == v1) ? 1 : 0;
                    int to = (line[line.Length - 1] == v2) ? line.Length - 1 : line.Length;
                    int color = 1;
                    // The colour depends on the full path length, endpoints included. A path of 6
                    // or more vertices gets colour 2, so [v1, a, b, c, d, e, v2] marks its five
                    // interior vertices with 2.
                    if (line.Length > 5)
                    {
                        color = 2;
                    }

                    // Color the line vertices
                    for (int e = from; e < to; e++)
                    {
                        var ll = line[e];
                        innerMeshVertFlags[ll] = color;
                    }
                }
            }
        }

        return innerMeshVertFlags;
    }

    /// <summary>
    /// The vertex arrays and both factors are passed to the native call unchecked, and only the
    /// mesh itself is validated.
    /// </summary>
    public static IMesh AutoWaxupInnerMesh(IMesh innerMesh, VertId[] gingivaVerts, VertId[] proxymalVerts, double gFactor, double iFactor, IProgress<float> progress = null)
    {
        if(innerMesh == null || innerMesh.Disposed)
            throw new System.ArgumentNullException("innerMesh");

        var cInnerMesh = innerMesh as CMeshData;
        if(cInnerMesh != null)
        {
            var result = CMeshDentalModelAPI.AutoWaxupInnerMesh(cInnerMesh, gingivaVerts, proxymalVerts, gFactor, iFactor, progress);

            return result == null ? null : new CMeshData(result);
        }
        else
        {
            throw new System.NotSupportedException("AutoWaxupInnerMesh is only supported for CMesh type.");
        }
    }

    /// <summary>
    /// Defaults to an expand/shrink of 0.5 and a cell size of 0.2, both forwarded unchanged.
    /// </summary>
    public static IMesh AutoWaxUp(IMesh model, double expandShrink = 0.5, double cellSize = 0.2, IProgress<float> progress = null)
    {
        if(model == null || model.Disposed)
            throw new System.ArgumentNullException("model");

        var cModel = model as CMeshData;
        if(cModel != null)
        {
            var result = CMeshDentalModelAPI.AutoWaxUp(cModel, expandShrink, cellSize, progress);

            return result == null ? null : new CMeshData(result);
        }
        else
        {
            throw new System.NotSupportedException("AutoWaxUp is only supported for CMesh type.");
        }
    }

    /// <summary>
    /// One empty list is passed as both the before and the after block lists, so this overload
    /// blocks out the mesh with no extra blocks.
    /// </summary>
    public static IMesh BlockOut(IMesh mesh, double expandShrink, double cellSize, IProgress<float> cb = null)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("FindDentalModelCuttingLine is only supported for CMesh type.");

        System.Collections.Generic.List<Talmero.CMesh.CMesh> beforeMeshes = new System.Collections.Generic.List<Talmero.CMesh.CMesh>();

        var blockMesh = CMeshDentalModelAPI.BlockOutMesh(mesh as CMeshData, beforeMeshes, beforeMeshes, expandShrink, cellSize, cb);

        return blockMesh == null ? null : new CMeshData(blockMesh);
    }

    /// <summary>
    /// Each IMesh in the block lists is reduced to its underlying CMesh through CMeshData.Mesh. An
    /// entry that is not a CMeshData makes the `as` cast yield null, and reading Mesh from it then
    /// throws a NullReferenceException.
    /// </summary>
    public static IMesh BlockOut(IMesh mesh, List<IMesh> beforeBlocks, List<IMesh> afterBlocks, double expandShrink, double cellSize, IProgress<float> cb = null)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("FindDentalModelCuttingLine is only supported for CMesh type.");

        // Before
        var beforeMeshes = beforeBlocks.Select(m => (m as CMeshData).Mesh).ToList();
        // After
        var afterMeshes = afterBlocks.Select(m => (m as CMeshData).Mesh).ToList();
        var blockMesh = CMeshDentalModelAPI.BlockOutMesh(mesh as CMeshData, beforeMeshes, afterMeshes, expandShrink, cellSize, cb);

        return blockMesh == null ? null : new CMeshData(blockMesh);
    }

    /// <summary>
    /// 덴탈 모델에서 치간 삭제를 위한 선을 찾는다
    /// </summary>
    public static List<Talmero.Core.MeshTrianglePoint> FindDentalModelCuttingLine(IMesh mesh, List<VertId> teethBoundaries, double dist)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("FindDentalModelCuttingLine is only supported for CMesh type.");

        // The native result is returned as is, since it is a list of surface points and not a mesh
        // needing a wrapper.
        return CMeshDentalModelAPI.FindDentalModelCuttingLine(mesh as CMeshData, teethBoundaries, dist);
    }

    public static List<Vector3d> FindDentalModelTrimline(IMesh mesh, int[] vertFlags, int[] faceFlags, double bOffset = 1.0, double lOffset = 1.0, double bWaveOffset = 0.0, double lWaveOffset = 0.0, double lastRatio = 1.0, double pathWidth = 4.0, int smoothIter = 5, double smoothFactor = 0.2)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("FindDentalModelTrimline is only supported for CMesh type.");

        // All trimline tuning values go through in declaration order with no range checks at this
        // layer.
        return CMeshDentalModelAPI.FindDentalModelTrimline(mesh as CMeshData, vertFlags, faceFlags, bOffset, lOffset, bWaveOffset, lWaveOffset, lastRatio, pathWidth, smoothIter, smoothFactor);
    }

    public static IMesh GenerateShellFromDentalModel(IMesh mesh, IEnumerable<Vector3d> cutPoints, double thickness, double gap, double cellSize, Vector3d modelDir, double boundaryGap = 0.1, double radiusRatio = 1.0, double innerChamfer = 0.1, double outerChamfer = 0.1, IProgress<float> progress = null)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("GenerateShellFromDentalModel is only supported for CMesh type.");

        // The native call takes modelDir after the chamfer values, so the argument order here
        // differs from this method's own parameter order.
        var result = CMeshDentalModelAPI.CreateShellFromDentalModel(mesh as CMeshData, cutPoints, thickness, gap, cellSize, boundaryGap, radiusRatio, innerChamfer, outerChamfer, modelDir, progress);
        return result == null ? null : new CMeshData(result);
    }

    /// <summary>
    /// Returns the new mesh together with an integer from the native call. That integer is returned
    /// even when the mesh part is null.
    /// </summary>
    public static (IMesh, int) CreateBasedDentalModel(IMesh mesh, IEnumerable<Vector3d> controlPoints, IEnumerable<Vector3d> curvePoints, IMesh studyModel, Vector3d modelDir, IProgress<float> progress = null)
    {
        if (mesh == null || mesh.Disposed)
            throw new System.ArgumentNullException("mesh");

        if (studyModel == null || studyModel.Disposed)
            throw new System.ArgumentNullException("studyModel");

        // Combined with the check below, this requires both meshes to be of the CMesh kind.
        if (mesh.MeshType != studyModel.MeshType)
            throw new System.ArgumentException("mesh and studyModel should be same MeshType.");

        if (mesh.MeshType != MeshType.CMesh)
            throw new System.NotSupportedException("GenerateShellFromDentalModel is only supported for CMesh type.");

        var cMeshData = mesh as CMeshData;
        var cStudyModel = studyModel as CMeshData;

        var result = CMeshDentalModelAPI.CreateBasedDentalModel(cMeshData, controlPoints, curvePoints, cStudyModel, modelDir, progress);
        return result.Item1 == null ? (null, result.Item2) : (new CMeshData(result.Item1), result.Item2);
    }

    public static IMesh UnionWithBlockout(IMesh mesh, IMesh blockoutMesh, UnionBlockoutOption option, IProgress<float> progress = null)
    {
        // Only null is rejected here, and disposed meshes are not checked before their native
        // meshes are read.
        if (mesh == null || blockoutMesh == null)
        {
            throw new System.ArgumentNullException("Mesh cannot be null");
        }

        if (mesh.MeshType != MeshType.CMesh || blockoutMesh.MeshType != MeshType.CMesh)
        {
            throw new System.NotSupportedException("Only CMesh type is supported for Union With Blockout.");
        }

        var cmesh = (mesh as CMeshData).Mesh;
        var blockoutCMesh = (blockoutMesh as CMeshData).Mesh;

        // Copies every option field one-to-one into the native setting object that the union call
        // consumes.
        var mergeSetting = new Talmero.CMesh.CUnionBlockoutSetting()
        {
            searchDir = option.searchDir,
            smoothIteration = option.smoothIteration,
            smoothFactor = option.smoothFactor,
            smoothExpandRing = option.smoothExpandRing,
            maxRetry = option.maxRetry,
            retryOffset = option.retryOffset
        };

        var result = CMeshDentalModelAPI.UnionWithBlockout(cmesh, blockoutCMesh, mergeSetting, progress);

        return result == null ? null : new CMeshData(result);
    }
}
}
