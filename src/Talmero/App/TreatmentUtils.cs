/*
 * Rebuilds gingiva meshes for treatment staging. AppendTooth welds a tooth mesh onto a gingiva
 * mesh along paired boundary vertex lists, editing the gingiva passed in. GetGingivaMesh
 * deep-copies a jaw's gingiva and closes holes in two passes: first the sockets of teeth that
 * ExtractedTeethList reports as extracted, then each remaining boundary loop that does not touch a
 * tooth boundary. Sockets of teeth still present stay open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.App;

public static class TreatmentUtils
{
    public static (List<VertId> addedVert, List<FaceId> addedFace) 
        AppendTooth(IMesh gingiva, IMesh tooth, VertId[] gingivaBd, VertId[] toothBd)
    {
        if (gingiva == null || tooth == null)
        {
            throw new ArgumentNullException("gingiva or tooth mesh is null");
        }
        
        if (gingiva.MeshType != tooth.MeshType)
        {
            throw new ArgumentException("gingiva and tooth mesh must be of the same MeshType");
        }
        
        // Combined with the check above, this means both meshes must be CMesh.
        if (gingiva.MeshType != MeshType.CMesh)
        {
            throw new NotSupportedException("AppendTooth is only supported for CMesh type.");
        }

        // vertMap translates tooth vertex ids into gingiva ids, and InvalidId marks a tooth vertex
        // not yet copied. Each tooth vertex is therefore added to the gingiva once, even when many
        // faces share it.
        var vertMap = new VertMap(tooth.RawVertexCount, VertId.InvalidId);

        var addedVertices = new List<VertId>(tooth.RawVertexCount);
        var addedFaces = new List<FaceId>(tooth.RawFaceCount);

        // toothBd[i] is welded to gingivaBd[i], so both arrays must be in matching order and
        // gingivaBd must be at least as long as toothBd. These gingiva vertices already exist but
        // are still reported in addedVertices.
        for (var i = 0; i < toothBd.Length; i++)
        {
            vertMap[toothBd[i]] = gingivaBd[i];
            addedVertices.Add(gingivaBd[i]);
        }

        foreach (var fid in tooth.FaceIter())
        {
            var verts = tooth.GetFaceVerts(fid);
            foreach (var vid in verts)
            {
                if (vertMap[vid].Invalid)
                {
                    vertMap[vid] = gingiva.AddVertex(tooth.GetVertex(vid));
                    addedVertices.Add(vertMap[vid]);
                }
            }
            // Only the first three vertices of each face are used, so faces are taken as
            // triangles, with the tooth's vertex order kept.
            var addedFace = gingiva.AddFace(vertMap[verts[0]], vertMap[verts[1]], vertMap[verts[2]]);
            addedFaces.Add(addedFace);
        }

        return (addedVertices, addedFaces);
    }

    public static (List<VertId> addedVert, List<FaceId> addedFace)
        AppendTooth(IMesh gingiva, IMesh tooth, ToothId id, TreatmentStagingMeshInfo info)
    {
        // Boundaries come from info's per-tooth dictionaries, both keyed by id.
        var gingivaBd = info.gingivaBoundary[id];
        var toothBd = info.toothBoundary[id];
        return AppendTooth(gingiva, tooth, gingivaBd, toothBd);
    }

    public static IMesh GetGingivaMesh(TreatmentStagingMeshInfo originData,
        TreatmentStagingInfo info,
        ModelType modelType = ModelType.Upper)
    {
        // Any modelType other than Upper selects the lower gingiva; the deep copy keeps
        // originData's mesh unchanged by the filling below.
        var gingivaMesh = modelType == ModelType.Upper ? originData.gingivaUpper : originData.gingivaLower;
        gingivaMesh = gingivaMesh.DeepCopy();

        // Marks each vertex on a tooth-gingiva boundary of this jaw, so the second pass can
        // recognise loops that belong to tooth sockets.
        var isGingivaFill = new TalmeroVector<VertId, bool>(gingivaMesh.RawVertexCount, false);
        
        foreach (var kv in originData.gingivaBoundary)
        {
            var num = kv.Key;
            if (num.Jaw != modelType)
                continue;
            var boundary = kv.Value;
            foreach (var vid in boundary)
                isGingivaFill[vid] = true;
        }

        var extracted = ExtractedTeethList(originData, info, modelType);
        // With no extracted teeth, the copy is returned before either pass, so no hole is filled
        // at all.
        if (extracted.Count == 0)
        {
            return gingivaMesh;
        }
        
        foreach (var id in extracted)
        {
            // The socket is reached through the last edge that VertEdgeIter yields at the tooth's
            // first gingiva boundary vertex; that edge is passed to a fan fill that minimizes
            // area.
            var vid = originData.gingivaBoundary[id][0];
            var repreE = EdgeId.InvalidId;
            foreach (var eid in gingivaMesh.VertEdgeIter(vid))
            {
                repreE = eid;
            }

            MeshAPI.FillHole(gingivaMesh, repreE, FillHoleMode.Fan, FillHoleMetric.MinArea);
        }

        // Extracted sockets are already closed, so they no longer appear as loops here. Of the
        // loops left, one whose first edge starts on a marked vertex is the socket of a tooth
        // still present and stays open; any other hole is closed with hybrid filling.
        var bdEdges = MeshUtils.GetBoundaryLoops(gingivaMesh, false);
        var ignoreCount = 0;
        foreach (var edges in bdEdges)
        {
            if (isGingivaFill[gingivaMesh.Org(edges[0])])
            {
                continue;
            }
            MeshAPI.FillHole(gingivaMesh, 
                edges[0], FillHoleMode.Hybrid, FillHoleMetric.MinArea);
            ignoreCount++;
        }

        return gingivaMesh;
    }

    /// <summary>
    /// Same two-pass filling as the overload above, but the extracted teeth come from this single
    /// step only.
    /// </summary>
    public static IMesh GetGingivaMesh(TreatmentStagingMeshInfo originData,
        TreatmentStepInfo step,
        ModelType modelType = ModelType.Upper)
    {
        var gingivaMesh = modelType == ModelType.Upper ? originData.gingivaUpper : originData.gingivaLower;
        gingivaMesh = gingivaMesh.DeepCopy();

        var isGingivaFill = new TalmeroVector<VertId, bool>(gingivaMesh.RawVertexCount, false);
        
        foreach (var kv in originData.gingivaBoundary)
        {
            var num = kv.Key;
            if (num.Jaw != modelType)
                continue;
            var boundary = kv.Value;
            foreach (var vid in boundary)
                isGingivaFill[vid] = true;
        }

        var extracted = ExtractedTeethList(originData, step, modelType);
        if (extracted.Count == 0)
        {
            return gingivaMesh;
        }
        
        foreach (var id in extracted)
        {
            var vid = originData.gingivaBoundary[id][0];
            var repreE = EdgeId.InvalidId;
            foreach (var eid in gingivaMesh.VertEdgeIter(vid))
            {
                repreE = eid;
            }

            MeshAPI.FillHole(gingivaMesh, repreE, FillHoleMode.Fan, FillHoleMetric.MinArea);
        }

        var bdEdges = MeshUtils.GetBoundaryLoops(gingivaMesh, false);
        var ignoreCount = 0;
        foreach (var edges in bdEdges)
        {
            if (isGingivaFill[gingivaMesh.Org(edges[0])])
            {
                continue;
            }
            MeshAPI.FillHole(gingivaMesh, 
                edges[0], FillHoleMode.Hybrid, FillHoleMetric.MinArea);
            ignoreCount++;
        }

        return gingivaMesh;
    }

    /// <summary>
    /// Collects, over all steps, teeth of modelType that have mesh data in originData.teethData.
    /// The HashSet drops repeats when several steps omit the same tooth, and the list follows the
    /// set's order, not the step order.
    /// </summary>
    public static List<ToothId> ExtractedTeethList(TreatmentStagingMeshInfo originData,
        TreatmentStagingInfo info, ModelType modelType = ModelType.Upper)
    {
        var extracted = new HashSet<ToothId>();
        
        foreach (var step in info.stepList)
        {
            // In Origin and ExtractionTooth steps, a tooth of this jaw that has mesh data but no
            // entry in the step counts as extracted. Other step types are ignored.
            if (step.stepStatus == TreatmentStepType.Origin)
            {
                // For example, if teethData holds three teeth of this jaw and an Origin step has
                // containers for two of them, the third is added.
                foreach (var kv in originData.teethData)
                {
                    var num = kv.Key;
                    if (step.infoContainers.ContainsKey(num))
                        continue;
                    if (num.Jaw != modelType)
                        continue;
                    extracted.Add(num);
                }
            }

            // This branch applies the same test as the Origin branch.
            if (step.stepStatus == TreatmentStepType.ExtractionTooth)
            {
                foreach (var kv in originData.teethData)
                {
                    var num = kv.Key;
                    if (step.infoContainers.ContainsKey(num))
                        continue;
                    if (num.Jaw != modelType)
                        continue;
                    extracted.Add(num);
                }
            }
        }

        return extracted.ToList();
    }
    
    /// <summary>
    /// Checks only the one step given; any step type other than Origin or ExtractionTooth yields an
    /// empty list.
    /// </summary>
    public static List<ToothId> ExtractedTeethList(TreatmentStagingMeshInfo originData,
        TreatmentStepInfo step, ModelType modelType = ModelType.Upper)
    {
        var extracted = new HashSet<ToothId>();

        if (step.stepStatus == TreatmentStepType.Origin)
        {
            foreach (var kv in originData.teethData)
            {
                var num = kv.Key;
                if (step.infoContainers.ContainsKey(num))
                    continue;
                if (num.Jaw != modelType)
                    continue;
                extracted.Add(num);
            }
        }

        if (step.stepStatus == TreatmentStepType.ExtractionTooth)
        {
            foreach (var kv in originData.teethData)
            {
                var num = kv.Key;
                if (step.infoContainers.ContainsKey(num))
                    continue;
                if (num.Jaw != modelType)
                    continue;
                extracted.Add(num);
            }
        }

        return extracted.ToList();
    }
}
