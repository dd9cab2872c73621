/*
 * Names CMesh as the library's basic mesh type constant.
 */
namespace Talmero.IData
{
    public class Constant
    {
        public const MeshType BasicMesh = MeshType.CMesh;
    }
}
