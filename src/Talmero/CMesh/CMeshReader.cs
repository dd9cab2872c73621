using Talmero.Core;
using System;

namespace Talmero.CMesh
{
    /// <summary>
    /// Static entry point for loading meshes; each format maps to its own native reader, and Auto
    /// defers the choice to the native side.
    /// </summary>
    public static class CMeshReader
    {
        /// <summary>
        /// Defines the types of mesh file formats supported.
        /// </summary>
        public enum MeshFileType
        {
            STL,
            OBJ,
            PLY,
            VTM,
            Auto,
        }

        /// <summary>
        /// Read a mesh from a file, with automatic file type detection.
        /// </summary>
        /// <param name="path"> The path of the file. </param>
        /// <param name="type"> The file type of the file </param>
        public static CMesh ReadMesh(string path, MeshFileType type = MeshFileType.Auto)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path cannot be null or empty.", nameof(path));
            }
            if (!System.IO.File.Exists(path))
            {
                throw new System.IO.FileNotFoundException("File not found: " + path);
            }

            // Stays zero unless the switch assigns it, so a zero after the switch means the native
            // reader produced no mesh.
            IntPtr ptr = IntPtr.Zero;
            // The native readers take the path as UTF-8 bytes, so non-ASCII paths pass through
            // unchanged.
            byte[] body = StringUtils.StringToUTF8Bytes(path);

            switch (type)
            {
                case MeshFileType.STL:
                    ptr = CMethod.Talmero_ReadSTL(body);
                    break;
                case MeshFileType.OBJ:
                    ptr = CMethod.Talmero_ReadOBJ(body);
                    break;
                case MeshFileType.PLY:
                    ptr = CMethod.Talmero_ReadPLY(body);
                    break;
                case MeshFileType.VTM:
                    ptr = CMethod.Talmero_ReadVTM(body);
                    break;
                case MeshFileType.Auto:
                    ptr = CMethod.Talmero_ReadMesh(body);
                    break;
                default:
                    throw new NotImplementedException($"File type {type} is not supported.");
            }

            // A failed native read is reported as null rather than an exception, so callers must
            // check the result.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new CMesh(ptr);
        }
    }
}
