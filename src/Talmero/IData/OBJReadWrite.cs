/*
 * OBJ reading and writing for CMesh-backed meshes, delegating to CMeshReader and CMeshWriter with
 * the OBJ file type. Only the path-based single-mesh operations do work.
 */
using System;
using System.IO;
using Talmero.Core;

namespace Talmero.IData
{
    public class OBJRead : IMeshRead
    {
        /// <summary>
        /// Only MeshType.CMesh is handled. Unlike the PLY, STL and VTM readers, read errors from
        /// CMeshReader are not caught here and reach the caller.
        /// </summary>
        public IMesh Read(string path, MeshType type = MeshType.CMesh)
        {
            if (type == MeshType.CMesh)
            {
                return ReadCMesh(path);
            }
            else
            {
                throw new NotImplementedException("this type is not supported");
            }
        }

        IMesh ReadCMesh(string path)
        {
            // Times the native read and prints the elapsed time once the mesh has loaded.
            var snapshot = new SnapShotTime("ReadMesh3D");
            var cmesh = Talmero.CMesh.CMeshReader.ReadMesh(path, CMesh.CMeshReader.MeshFileType.OBJ);
            snapshot.Print();

            return new CMeshData(cmesh);
        }

        /// <summary>
        /// Stream input is not available for OBJ and always throws.
        /// </summary>
        public IMesh Read(Stream stream, MeshType type = MeshType.CMesh)
        {
            throw new NotImplementedException($"Mesh type {type} is not supported.");
        }
    }

    /// <summary>
    /// Writes OBJ files to a path. The stream and multi-mesh overloads are not available.
    /// </summary>
    public class OBJWrite : IMeshWrite
    {
        /// <summary>
        /// Pattern-matches on the runtime type, so only CMeshData is written. Any other mesh,
        /// including null, throws NotSupportedException.
        /// </summary>
        public bool Write(string path, IMesh mesh, bool overwrite)
        {
            if (mesh is CMeshData cmesh)
            {
                return CMesh.CMeshWriter.WriteMesh(cmesh.Mesh, path, CMesh.CMeshReader.MeshFileType.OBJ, overwrite);
            }

            throw new NotSupportedException("Mesh type is not supported for OBJ writing.");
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
