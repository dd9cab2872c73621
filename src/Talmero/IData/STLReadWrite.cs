/*
 * STL reading and writing for CMesh-backed meshes, delegating to CMeshReader and CMeshWriter with
 * the STL file type. Only the path-based single-mesh operations do work.
 */
using System;
using System.IO;
using Talmero.Core;
using Talmero.CMesh;

namespace Talmero.IData
{
    public class STLRead : IMeshRead
    {
        /// <summary>
        /// Any type other than MeshType.CMesh throws before the file is opened.
        /// </summary>
        public IMesh Read(string path, MeshType type = MeshType.CMesh)
        {
            if (type == MeshType.CMesh)
            {
                return ReadCMesh(path);
            }

            throw new NotImplementedException($"Mesh type {type} is not supported.");
        }

        /// <summary>
        /// Read failures are logged and turned into a null result instead of an exception, so
        /// callers must check for null.
        /// </summary>
        IMesh ReadCMesh(string path)
        {
            try
            {
                var cmesh = CMeshReader.ReadMesh(path, CMeshReader.MeshFileType.STL);
                return new CMeshData(cmesh);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// STL cannot be read from a stream; every call throws.
        /// </summary>
        public IMesh Read(Stream stream, MeshType type = MeshType.CMesh)
        {
            throw new NotImplementedException($"Mesh type {type} is not supported.");
        }
    }

    /// <summary>
    /// STL writer for CMeshData. Stream output and the multi-mesh Writes overloads throw
    /// NotImplementedException.
    /// </summary>
    public class STLWrite : IMeshWrite
    {
        /// <summary>
        /// Dispatches on the runtime type, so a non-CMeshData mesh, or null, throws
        /// NotSupportedException.
        /// </summary>
        public bool Write(string path, IMesh mesh, bool overwrite)
        {
            if (mesh is CMeshData cmesh)
            {
                return WriteCMesh(path, cmesh, overwrite);
            }

            throw new NotSupportedException("Mesh type is not supported for STL writing.");
        }

        public bool Write(Stream stream, IMesh mesh)
        {
            throw new NotImplementedException();
        }

        public bool Writes(string path, System.Collections.Generic.IEnumerable<IMesh> meshes, bool overwrite)
        {
            throw new NotImplementedException();
        }

        public bool Writes(Stream stream, System.Collections.Generic.IEnumerable<IMesh> meshes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The file type is fixed to STL, so the path's extension does not affect the format
        /// written. The overwrite flag and the result pass straight through.
        /// </summary>
        bool WriteCMesh(string path, CMeshData cmesh, bool overwrite)
        {
            return CMeshWriter.WriteMesh(cmesh.Mesh, path, CMesh.CMeshReader.MeshFileType.STL, overwrite);
        }
    }
}
