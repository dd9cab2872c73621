/*
 * Turns a raw voxel buffer into 8-bit grayscale slices. ComputeValueBounds scans all voxels once
 * for the clamped min and max, and ExtractSlice maps each voxel of one axis-aligned layer linearly
 * between such bounds onto 0-255. Both read through ReadVoxel, which interprets the unmanaged
 * buffer by VoxelType, and both clamp to the HU range first. The buffer is laid out x-fastest,
 * then y, then z.
 */
using Talmero.Core;
using Talmero.IData;

namespace Talmero.App
{
    public static class VolumeSliceExtractor
    {
        /// <summary>
        /// ClampHu pins every read value to this range before bounds or gray levels are computed.
        /// </summary>
        public const double HuClampMin = -1024.0;
        public const double HuClampMax = 3071.0;

        public static (double valueMin, double valueMax) ComputeValueBounds(IVolume volume)
        {
            long count = volume.VoxelCount;
            nint buffer = volume.RawBuffer;
            VoxelType type = volume.VoxelType;
            double min = double.MaxValue;
            double max = double.MinValue;

            for (long i = 0; i < count; ++i)
            {
                double v = ClampHu(ReadVoxel(buffer, type, i));
                if (v < min) min = v;
                if (v > max) max = v;
            }

            // True when no voxel updated the bounds, as with a zero count; the full HU range is
            // returned instead.
            if (min > max)
            {
                min = HuClampMin;
                max = HuClampMax;
            }

            return (min, max);
        }

        /// <summary>
        /// Layers step along z for axial, y for coronal and x otherwise; GetSliceSize returns the
        /// other two axes.
        /// </summary>
        public static int GetLayerCount(IVolume volume, VolumeSliceAxis axis) => axis switch
        {
            VolumeSliceAxis.Axial => volume.Dimension.z,
            VolumeSliceAxis.Coronal => volume.Dimension.y,
            _ => volume.Dimension.x,
        };

        public static (int width, int height) GetSliceSize(IVolume volume, VolumeSliceAxis axis)
        {
            Vector3i dim = volume.Dimension;
            return axis switch
            {
                VolumeSliceAxis.Axial => (dim.x, dim.y),
                VolumeSliceAxis.Coronal => (dim.x, dim.z),
                _ => (dim.y, dim.z),
            };
        }

        public static Colorb[] ExtractSlice(IVolume volume, VolumeSliceAxis axis,
                                            int layer, double valueMin, double valueMax)
        {
            Vector3i dim = volume.Dimension;
            nint buffer = volume.RawBuffer;
            VoxelType type = volume.VoxelType;

            (int width, int height) = GetSliceSize(volume, axis);
            // The 1e-6 floor avoids division by zero when both bounds are equal, as in a uniform
            // volume.
            double range = System.Math.Max(1e-6, valueMax - valueMin);
            int layerCount = GetLayerCount(volume, axis);
            // Out-of-range layers are clamped, e.g. layer 300 in a volume with 256 layers reads
            // layer 255.
            layer = TalmeroMath.Clamp(layer, 0, layerCount - 1);

            var pixels = new Colorb[width * height];
            long strideX = dim.x;
            long strideXY = (long)dim.x * dim.y;

            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // Example: coronal, dim 512x512x400, pixel (10,3) at layer 7 reads index
                    // 3*262144 + 7*512 + 10 = 790026.
                    long index = axis switch
                    {
                        VolumeSliceAxis.Axial => layer * strideXY + y * strideX + x,
                        VolumeSliceAxis.Coronal => y * strideXY + layer * strideX + x,
                        _ => y * strideXY + x * strideX + layer,
                    };

                    double value = ClampHu(ReadVoxel(buffer, type, index));
                    // With bounds -1024..3071, value 1000 gives 2024/4095*255 ≈ 126; values
                    // outside the bounds end up at 0 or 255.
                    byte gray = (byte)TalmeroMath.Clamp((int)((value - valueMin) / range * 255.0), 0, 255);
                    pixels[y * width + x] = new Colorb(gray, byte.MaxValue);
                }
            }

            return pixels;
        }

        /// <summary>
        /// NaN passes through unchanged, since both comparisons are false.
        /// </summary>
        static double ClampHu(double value)
        {
            if (value < HuClampMin) return HuClampMin;
            if (value > HuClampMax) return HuClampMax;
            return value;
        }

        /// <summary>
        /// The byte offset is added to the pointer as a long, so volumes past int.MaxValue bytes
        /// are read in place. Uint16 reinterprets the signed read so values above 32767 stay
        /// positive.
        /// </summary>
        static double ReadVoxel(nint buffer, VoxelType type, long index) => type switch
        {
            VoxelType.Int16 => System.Runtime.InteropServices.Marshal.ReadInt16((nint)(buffer + index * 2)),
            VoxelType.UInt16 => (ushort)System.Runtime.InteropServices.Marshal.ReadInt16((nint)(buffer + index * 2)),
            VoxelType.UInt8 => System.Runtime.InteropServices.Marshal.ReadByte((nint)(buffer + index)),
            VoxelType.Float32 => System.BitConverter.Int32BitsToSingle(
                System.Runtime.InteropServices.Marshal.ReadInt32((nint)(buffer + index * 4))),
            _ => throw new System.NotSupportedException($"지원하지 않는 VoxelType입니다: {type}"),
        };
    }
}
