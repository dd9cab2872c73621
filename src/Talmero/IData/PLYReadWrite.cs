/*
 * PLY reading and writing for CMesh-backed meshes, delegating to CMeshReader and CMeshWriter with
 * the PLY file type. Only the path-based single-mesh operations do work.
 */
using System;
using System.IO;
using Talmero.Core;

namespace Talmero.IData
{
    public class PLYRead : IMeshRead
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
        /// Any exception from the native reader is logged with its full text and turned into a null
        /// result. Callers must check for null rather than catch.
        /// </summary>
        IMesh ReadCMesh(string path)
        {
            try
            {
                var cmesh = Talmero.CMesh.CMeshReader.ReadMesh(path, CMesh.CMeshReader.MeshFileType.PLY);
                return new CMeshData(cmesh);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// PLY cannot be read from a stream; every call throws.
        /// </summary>
        public IMesh Read(Stream stream, MeshType type = MeshType.CMesh)
        {
            throw new NotImplementedException($"Mesh type {type} is not supported.");
        }
    }

    /// <summary>
    /// Writes PLY files to a path. The stream and multi-mesh overloads are not available.
    /// </summary>
    public class PLYWrite : IMeshWrite
    {
        /// <summary>
        /// Only CMeshData is accepted. The bool returned by CMeshWriter, including its handling of
        /// overwrite, is passed through unchanged.
        /// </summary>
        public bool Write(string path, IMesh mesh, bool overwrite)
        {
            if (mesh is CMeshData cmesh)
            {
                return CMesh.CMeshWriter.WriteMesh(cmesh.Mesh, path, CMesh.CMeshReader.MeshFileType.PLY, overwrite);
            }

            throw new NotSupportedException("Mesh type is not supported for PLY writing.");
        }

        /// <summary>
        /// Stream output and the multi-mesh Writes overloads throw NotImplementedException.
        /// </summary>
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
    }
}
