using Talmero.Core;
using System;
using System.IO;
using static Talmero.CMesh.CMeshReader;

namespace Talmero.CMesh
{
    /// <summary>
    /// The <c>CMeshWriter</c> class provides functionality to write meshes to different file formats.
    /// </summary>
    public class CMeshWriter
    {
        /// <summary>
        /// Writes the given mesh to a file at the specified path.
        /// </summary>
        /// <param name="mesh">The mesh to write.</param>
        /// <param name="path">The file path to which the mesh should be written.</param>
        /// <param name="fileType">The format in which to write the mesh.</param>
        /// <param name="overwrite">A value indicating whether to overwrite an existing file.</param>
        /// <exception cref="ArgumentException">Thrown when the provided path is null or empty.</exception>
        /// <exception cref="DirectoryNotFoundException">Thrown when the directory of the provided path does not exist.</exception>
        /// <exception cref="ArgumentNullException">Thrown when the mesh is null or disposed.</exception>
        /// <exception cref="NotImplementedException">Thrown when the specified file type is not supported.</exception>
        public static bool WriteMesh(CMesh mesh, string path, MeshFileType fileType = MeshFileType.Auto, bool overwrite = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path cannot be null or empty.", nameof(path));
            }

            // A bare file name yields an empty directory name, meaning the current directory.
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("parent directory not exist");
            }

            // Checked before any native call, so a disposed mesh handle never reaches the writers.
            if (mesh == null || mesh.Disposed)
            {
                throw new ArgumentNullException(nameof(mesh), "Mesh cannot be null or disposed.");
            }

            byte[] body = StringUtils.StringToUTF8Bytes(path);

            // The bool from the native writer is returned as is; with overwrite false an existing
            // file may make it return false.
            switch (fileType)
            {
                case MeshFileType.STL:
                    return CMethod.Talmero_WriteSTL(mesh.Handle, body, overwrite);
                case MeshFileType.OBJ:
                    return CMethod.Talmero_WriteOBJ(mesh.Handle, body, overwrite);
                case MeshFileType.PLY:
                    return CMethod.Talmero_WritePLY(mesh.Handle, body, overwrite);
                case MeshFileType.VTM:
                    return CMethod.Talmero_WriteVTM(mesh.Handle, body, overwrite);
                case MeshFileType.Auto:
                    return CMethod.Talmero_WriteMesh(mesh.Handle, body, overwrite);
                default:
                    throw new NotImplementedException($"File type {fileType} is not supported.");
            }
        }
    }
}
