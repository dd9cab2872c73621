/*
 * Chooses a format-specific IMeshRead from the path's file extension and returns that reader's
 * result for the requested mesh type.
 */
using Talmero.Core;

namespace Talmero.IData
{
    public static class MeshReader
    {
        public static IMesh ReadMesh(string path, MeshType type = MeshType.CMesh)
        {
            IMeshRead meshReader = null;
            var snapshot = new SnapShotTime(nameof(ReadMesh));
            // The extension test is case-sensitive, so "model.OBJ" falls through to
            // NotSupportedException.
            if (path.EndsWith(".obj"))
            {
                meshReader = new OBJRead();
            }
            else if (path.EndsWith(".stl"))
            {
                meshReader = new STLRead();
            }
            else if (path.EndsWith(".ply"))
            {
                meshReader = new PLYRead();
            }
            else if (path.EndsWith(".vtm"))
            {
                meshReader = new VTMRead();
            }
            else
            {
                throw new System.NotSupportedException("this file type is not supported");
            }

            // The result may be null: the STL, PLY and VTM readers log read errors and return null
            // instead of throwing.
            return meshReader.Read(path, type);
        }
    }
}
