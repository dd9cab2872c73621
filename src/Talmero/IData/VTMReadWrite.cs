/*
 * VTM reading and writing for CMesh-backed meshes, delegating to CMeshReader and CMeshWriter with
 * the VTM file type. Only the path-based single-mesh operations do work.
 */
using System;
using System.IO;
using Talmero.Core;

namespace Talmero.IData
{
    public class VTMRead : IMeshRead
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
                var cmesh = Talmero.CMesh.CMeshReader.ReadMesh(path, CMesh.CMeshReader.MeshFileType.VTM);
                return new CMeshData(cmesh);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// VTM cannot be read from a stream; every call throws.
        /// </summary>
        public IMesh Read(Stream stream, MeshType type = MeshType.CMesh)
        {
            throw new NotImplementedException($"Mesh type {type} is not supported.");
        }
    }

    public class VTMWrite : IMeshWrite
    {
        /// <summary>
        /// Unlike the other writers, this one chooses the path from the mesh's MeshType property
        /// rather than its runtime type. The cast to CMeshData then uses as, which gives null
        /// instead of throwing.
        /// </summary>
        public bool Write(string path, IMesh mesh, bool overwrite)
        {
            switch (mesh.MeshType)
            {
                case MeshType.CMesh:
                    var data = mesh as CMeshData;
                    return WriteCMesh(path, data, overwrite);
                default:
                    throw new NotSupportedException("Mesh type is not supported for VTM writing.");
            }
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

        /// <summary>
        /// The format is fixed to VTM whatever the path's extension, and the overwrite flag is
        /// passed to CMeshWriter unchanged.
        /// </summary>
        bool WriteCMesh(string path, CMeshData cmesh, bool overwrite)
        {
            return CMesh.CMeshWriter.WriteMesh(cmesh.Mesh, path, CMesh.CMeshReader.MeshFileType.VTM, overwrite);
        }
    }
}
