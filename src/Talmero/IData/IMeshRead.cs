/*
 * Reads a mesh from a path or a stream; both overloads default to MeshType.CMesh when no type is
 * given.
 */
using System.IO;

namespace Talmero.IData;

public interface IMeshRead
{
    IMesh Read(string path, MeshType type = MeshType.CMesh);
    IMesh Read(Stream stream, MeshType type = MeshType.CMesh);
}
