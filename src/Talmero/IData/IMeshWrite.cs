/*
 * Declares writer interfaces for one mesh or many meshes, each taking either a path with an
 * overwrite flag or a stream. Also declares the voxel element type enum and a volume reader
 * interface.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Talmero.IData;

public enum VoxelType
{
    /// <summary>
    /// UInt8 is 0, so a default VoxelType is UInt8.
    /// </summary>
    UInt8 = 0,     // byte
    Int16,         // short
    UInt16,        // ushort
    Float32,       // float
}

public interface IMeshWrite
{
    bool Write(string path, IMesh mesh, bool overwrite);
    bool Write(Stream stream, IMesh mesh);
    bool Writes(string path, IEnumerable<IMesh> meshes, bool overwrite);
    bool Writes(Stream stream, IEnumerable<IMesh> meshes);
}

public interface IVolumeRead
{
    IVolume Read(string path);
}
