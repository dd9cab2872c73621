/*
 * Thin wrappers over CMeshEdit that run local topology edits on an IMesh and report what changed.
 * Each edit casts the IMesh to CMeshData with as, calls the matching CMeshEdit method and copies
 * the fields of the native result into a public info struct. It then returns the native success
 * flag, and info is filled whether or not the edit succeeded. PackMesh, FlipMesh and
 * RemoveDuplicateVertex instead return early when the mesh is not a CMeshData.
 */
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
    public static class MeshEdit
    {
        /// <summary> 
        /// 交换edge的相邻的点 
        /// </summary> 
        public static bool FlipEdge(IMesh imesh, EdgeId eid, out FlipEdgeInfo info)
        {
            var msh = imesh as CMeshData;
            // Copies seven ids from the native result: the edge, v1 and v2, ov1 and ov2, t1 and
            // t2.
            var ret = CMeshEdit.FlipEdge(msh, eid);

            info = new FlipEdgeInfo()
            {
                eid = ret.eid,
                v1 = ret.v1,
                v2 = ret.v2,
                ov1 = ret.ov1,
                ov2 = ret.ov2,
                t1 = ret.t1,
                t2 = ret.t2
            };
            return ret.success;
        }

        /// <summary> 
        /// 分割边为两条边，他们有共同的中点 
        /// </summary> 
        public static bool SplitEdge(IMesh imesh, EdgeId eid, out SplitEdgeInfo info)
        {
            var msh = imesh as CMeshData;
            // Copies the new vertex newV, the old and new triangle pairs, and the four edges eas
            // to eds from ret.
            var ret = CMeshEdit.SplitEdge(msh, eid);

            info = new SplitEdgeInfo()
            {
                oldT1 = ret.oldT1,
                oldT2 = ret.oldT2,
                newT1 = ret.newT1,
                newT2 = ret.newT2,

                eas = ret.eas,
                ebs = ret.ebs,
                ecs = ret.ecs,
                eds = ret.eds,

                newV = ret.newV,
            };
            return ret.success;
        }

        /// <summary> 
        /// 将所给的边收缩到端点上去，不会产生新点 
        /// </summary> 
        public static bool CollapseEdge(IMesh imesh, EdgeId eid, out CollapseEdgeInfo info)
        {
            var msh = imesh as CMeshData;
            // Copies the kept and removed vertex, the two removed triangles, and the removed and
            // kept edge pairs.
            var ret = CMeshEdit.CollapseEdge(msh, eid);

            info = new CollapseEdgeInfo()
            {
                collapseE = ret.collapseE,
                keepV = ret.keepV,
                removeV = ret.removeV,
                removeT1 = ret.removeT1,
                removeT2 = ret.removeT2,
                removeE1 = ret.removeE1,
                removeE2 = ret.removeE2,
                keepE1 = ret.keepE1,
                keepE2 = ret.keepE2,
            };
            return ret.success;

        }

        /// <summary>
        /// 将所给的面片分割为三个面片
        /// </summary>
        public static bool DivideFace(IMesh imesh, FaceId fid, out DivideFaceInfo info)
        {
            var msh = imesh as CMeshData;
            // No position is passed here, so CMeshEdit places newV itself. The next overload
            // supplies newPos instead.
            var ret = CMeshEdit.DivideFace(msh, fid);

            info = new DivideFaceInfo()
            {
                newV = ret.newV,
                oldT = ret.oldT,
                newT1 = ret.newT1,
                newT2 = ret.newT2,
                newE1 = ret.newE1,
                newE2 = ret.newE2,
                newE3 = ret.newE3,
            };
            return ret.success;

        }

        /// <summary>
        /// 将所给的面片插入一个新点，并分割为三个面片
        /// </summary>
        public static bool DivideFace(IMesh imesh, FaceId fid, Vector3d newPos, out DivideFaceInfo info)
        {
            var msh = imesh as CMeshData;
            var ret = CMeshEdit.DivideFace(msh, fid, newPos);

            info = new DivideFaceInfo()
            {
                newV = ret.newV,
                oldT = ret.oldT,
                newT1 = ret.newT1,
                newT2 = ret.newT2,
                newE1 = ret.newE1,
                newE2 = ret.newE2,
                newE3 = ret.newE3,
            };
            return ret.success;
        }

        public static void PackMesh(IMesh imesh, out TalmeroVector<VertId, VertId> oldToNewVertMap, out TalmeroVector<FaceId, FaceId> oldToNewFaceMap)
        {
            var msh = imesh as CMeshData;
            // A non-CMeshData yields two empty maps instead of an exception.
            if (msh == null)
            {
                oldToNewVertMap = new TalmeroVector<VertId, VertId>();
                oldToNewFaceMap = new TalmeroVector<FaceId, FaceId>();
                return;
            }
       
            // Old-to-new vertex and face maps come from CompactWithMap, so callers can renumber
            // ids they held before packing.
            CMeshEdit.CompactWithMap(msh, out oldToNewVertMap, out oldToNewFaceMap);
        }

        public static void FlipMesh(IMesh mesh)
        {
            var msh = mesh as CMeshData;
            if (msh == null)
            {
                // Returns silently when the mesh is not a CMeshData.
                return;
            }
            CMeshEdit.FlipMesh(msh);
        }

        public static void RemoveDuplicateVertex(IMesh imesh)
        {
            var msh = imesh as CMeshData;
            if (msh == null)
            {
                return;
            }
            // The value 1e-06 is fixed here and passed to RemoveDuplicateVertices, so callers
            // cannot change it.
            CMeshEdit.RemoveDuplicateVertices(msh, 1e-06);
        }
    }
}
