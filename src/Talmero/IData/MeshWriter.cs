/*
 * Writes an IMesh to disk by mapping a MeshFileType, given directly or taken from the path
 * extension, to one of four IMeshWrite implementations. The chosen writer's bool result is
 * returned.
 */
using System;
using Talmero.Core;

namespace Talmero.IData
{
	public static class MeshWriter
	{
		/// <summary>
		/// The extension is resolved before any argument checks. A null or extensionless path
		/// therefore throws NotSupportedException here rather than the ArgumentException in the
		/// overload below.
		/// </summary>
		public static bool WriteMesh(IMesh mesh, string path, bool overwrite)
		{
			MeshFileType meshType = ExtractMeshTypeFromPath(path);
			return WriteMesh(mesh, path, meshType, overwrite);
		}

		/// <summary>
		/// Path and mesh are validated before a writer is created. The overwrite flag is passed
		/// through unchanged.
		/// </summary>
		public static bool WriteMesh(IMesh mesh, string path, MeshFileType meshType, bool overwrite)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("Path cannot be null or empty", "path");
			}

			if (mesh == null)
			{
				throw new ArgumentNullException("mesh", "Mesh cannot be null");
			}

			IMeshWrite meshWriter = null;

			switch (meshType)
			{
				case MeshFileType.OBJ:
					meshWriter = new OBJWrite();
					break;
				case MeshFileType.STL:
					meshWriter = new STLWrite();
					break;
				case MeshFileType.PLY:
					meshWriter = new PLYWrite();
					break;
				case MeshFileType.VTM:
					meshWriter = new VTMWrite();
					break;
				default:
					throw new NotSupportedException($"Mesh type {meshType} is not supported");
			}

			return meshWriter.Write(path, mesh, overwrite);
		}

		/// <summary>
		/// Lower-cases the extension so matching ignores case. Example: "Scan.STL" gives ".STL",
		/// then ".stl", then STL. A path without an extension, such as "mesh", throws.
		/// </summary>
		private static MeshFileType ExtractMeshTypeFromPath(string path)
		{
			string extension = System.IO.Path.GetExtension(path);
			if (string.IsNullOrEmpty(extension))
			{
				throw new NotSupportedException("File extension is not specified");
			}

			switch (extension.ToLower())
			{
				case ".obj":
					return MeshFileType.OBJ;
				case ".stl":
					return MeshFileType.STL;
				case ".ply":
					return MeshFileType.PLY;
				case ".vtm":
					return MeshFileType.VTM;
				default:
					throw new NotSupportedException($"File type {extension} is not supported");
			}
		}
	}
}
