/*
 * Fills caller-supplied native buffers with render data for a mesh, passing them to the CMesh
 * query layer. Only CMeshData meshes are handled.
 */
using Talmero.CMesh;
using Talmero.Core;

namespace Talmero.IData
{
    public static class MeshRenderUtil
    {
        /// <summary>
        /// Packs the buffers into a CMeshRenderingData and lets CMeshQuery.FillRenderData write
        /// into them. The returned bool comes straight from that call. The int face buffer is
        /// reinterpreted as Vector3i, so it is consumed three ints per element.
        /// </summary>
        static bool FillUnityCMeshComponent(CMesh.CMesh mesh, TalmeroNativeArrayWrapper<Vector3f> vertices, TalmeroNativeArrayWrapper<Vector3f> normals, TalmeroNativeArrayWrapper<int> faces, TalmeroNativeArrayWrapper<int> fMapCtoU, TalmeroNativeArrayWrapper<int> fMapUtoC, RenderingMeshType type)
        {
            CMeshRenderingData renderData = new CMeshRenderingData();
            renderData.vertices = vertices;
            renderData.faces = faces.Reinterpret<Vector3i>();
            renderData.normals = normals;
            // The two face maps are passed in opposite directions: fMapCtoU fills fMapMtoR and
            // fMapUtoC fills fMapRtoM.
            renderData.fMapMtoR = fMapCtoU;
            renderData.fMapRtoM = fMapUtoC;
            // The rendering type is passed as its integer enum value.
            return CMeshQuery.FillRenderData(mesh, ref renderData, (int)type);
        }

        public static bool FillUnityMeshComponent(IReadOnlyMesh mesh, TalmeroNativeArrayWrapper<Vector3f> vertices, TalmeroNativeArrayWrapper<Vector3f> normals, TalmeroNativeArrayWrapper<int> faces, TalmeroNativeArrayWrapper<int> fMapMToR, TalmeroNativeArrayWrapper<int> fMapRToM, RenderingMeshType type)
        {
            // Only CMeshData is supported. Any other IReadOnlyMesh implementation, including null,
            // throws.
            if (mesh is CMeshData)
            {
                return FillUnityCMeshComponent((mesh as CMeshData).Mesh, vertices, normals, faces, fMapMToR, fMapRToM, type);
            }
            else
                throw new System.Exception("Invalid mesh type");
        }
    }
}
