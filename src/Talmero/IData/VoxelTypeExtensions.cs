/*
 * Gives the byte width of one voxel for each supported VoxelType, matching NiftiWrite's bitpix,
 * and throws ArgumentOutOfRangeException for any other value.
 */
using System;

namespace Talmero.IData
{
    public static class VoxelTypeExtensions
    {
        public static int ByteSize(this VoxelType type)
        {
            switch (type)
            {
                case VoxelType.UInt8: return 1;
                case VoxelType.Int16: return 2;
                case VoxelType.UInt16: return 2;
                case VoxelType.Float32: return 4;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
