/*
 * Saves an IVolume as a single-file NIfTI-1 image: a 352-byte header built from the volume's
 * dimensions, voxel type, spacing, direction and origin, followed directly by the raw voxel bytes
 * copied out of the volume's unmanaged buffer. The header is built before the file is opened, so
 * an unsupported voxel type fails without creating or truncating the file. Paths ending in any .gz
 * suffix are written through a GZipStream, all others uncompressed, and an existing file is
 * overwritten.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using Talmero.Core;

namespace Talmero.IData
{
    /// <summary>
    /// Nifti-1 형식 볼륨 저장기입니다.
    /// .nii.gz 경로는 GZip으로 압축하여 저장합니다.
    /// <see cref="VoxelType.Float32"/> 볼륨은 Nifti float32로 저장합니다.
    /// </summary>
    public class NiftiWrite : IVolumeWrite
    {
        public void Write(string path, IVolume volume)
        {
            if (volume == null)
                throw new ArgumentNullException(nameof(volume));

            // Buffers over int.MaxValue bytes are refused because the managed copy array and
            // Marshal.Copy are indexed by int.
            if (volume.BufferByteLength > int.MaxValue)
                throw new NotSupportedException($"2GB를 넘는 볼륨은 지원하지 않습니다 ({volume.BufferByteLength} bytes).");

            byte[] header = BuildHeader(volume);
            byte[] voxels = new byte[volume.BufferByteLength];
            // The buffer is copied in its stored order with no byte swapping, matching the
            // host-order header fields.
            Marshal.Copy(volume.RawBuffer, voxels, 0, voxels.Length);

            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                bool gzip = path.EndsWith(".gz", StringComparison.OrdinalIgnoreCase);
                using (Stream output = gzip
                    ? new GZipStream(fs, CompressionLevel.Optimal)
                    : fs)
                {
                    output.Write(header, 0, header.Length);
                    output.Write(voxels, 0, voxels.Length);
                }
            }
        }

        /// <summary>
        /// IVolume 정보로 348바이트 Nifti-1 헤더와 4바이트 확장 영역을 생성합니다.
        /// </summary>
        private static byte[] BuildHeader(IVolume volume)
        {
            // 348 header bytes plus a 4-byte extension block left all zero, meaning no extensions;
            // vox_offset below is 352 so voxel data starts right after.
            byte[] h = new byte[352];

            // ---------------------------------------------------------------
            // sizeof_hdr
            // ---------------------------------------------------------------
            WriteInt32(h, 0, 348);

            // ---------------------------------------------------------------
            // Dimension / 크기
            // ---------------------------------------------------------------
            WriteInt16(h, 40, 3);
            // Each size is narrowed to the 16-bit field NIfTI-1 defines; dim[0] above holds the
            // rank 3 and dim[4..7] are set to 1.
            WriteInt16(h, 42, (short)volume.Dimension.x);
            WriteInt16(h, 44, (short)volume.Dimension.y);
            WriteInt16(h, 46, (short)volume.Dimension.z);
            for (int i = 4; i < 8; i++)
                WriteInt16(h, 40 + i * 2, 1);

            // ---------------------------------------------------------------
            // datatype / bitpix
            // ---------------------------------------------------------------
            short datatype;
            short bitpix;
            switch (volume.VoxelType)
            {
                case VoxelType.UInt8:
                    // NIfTI datatype codes: 2 unsigned 8-bit, 4 signed 16-bit, 512 unsigned
                    // 16-bit, 16 32-bit float; bitpix is the matching bit width.
                    datatype = 2;
                    bitpix = 8;
                    break;
                case VoxelType.Int16:
                    datatype = 4;
                    bitpix = 16;
                    break;
                case VoxelType.UInt16:
                    datatype = 512;
                    bitpix = 16;
                    break;
                case VoxelType.Float32:
                    datatype = 16;
                    bitpix = 32;
                    break;
                default:
                    throw new NotSupportedException($"지원하지 않는 VoxelType입니다: {volume.VoxelType}");
            }

            WriteInt16(h, 70, datatype);
            WriteInt16(h, 72, bitpix);

            // ---------------------------------------------------------------
            // pixdim
            // pixdim[0]는 qfac입니다. 1을 사용합니다.
            // ---------------------------------------------------------------
            WriteSingle(h, 76, 1.0f);
            // pixdim[1..3] hold the voxel spacing narrowed to float; the unused pixdim[4..7] are
            // set to 1.
            WriteSingle(h, 80, (float)volume.Space.x);
            WriteSingle(h, 84, (float)volume.Space.y);
            WriteSingle(h, 88, (float)volume.Space.z);
            for (int i = 4; i < 8; i++)
                WriteSingle(h, 76 + i * 4, 1.0f);

            // ---------------------------------------------------------------
            // vox_offset / scl_slope / scl_inter
            // ---------------------------------------------------------------
            WriteSingle(h, 108, 352f);
            // Slope 1 and intercept 0 tell readers to use stored values as they are, without
            // rescaling.
            WriteSingle(h, 112, 1f);
            WriteSingle(h, 116, 0f);

            // ---------------------------------------------------------------
            // xyzt_units (mm) / qform_code / sform_code
            // ---------------------------------------------------------------
            h[123] = 2;

            // qform_code 0 and sform_code 1 make readers take orientation from the srow affine
            // written below rather than quaternion fields.
            WriteInt16(h, 252, 0);
            WriteInt16(h, 254, 1);

            // ---------------------------------------------------------------
            // sform
            // 방향 행렬에 간격을 곱하고 원점을 붙인 affine 행을 만든 뒤,
            // X/Y 행(translation 포함)을 부호 반전합니다.
            // ---------------------------------------------------------------
            Matrix3d direction = volume.Direction;
            Vector3d space = volume.Space;
            Vector3d origin = volume.Origin;

            double[][] lps = new double[][]
            {
                new double[] {  direction.Row0.x * space.x, direction.Row0.y * space.y, direction.Row0.z * space.z, origin.x },
                new double[] {  direction.Row1.x * space.x, direction.Row1.y * space.y, direction.Row1.z * space.z, origin.y },
                new double[] {  direction.Row2.x * space.x, direction.Row2.y * space.y, direction.Row2.z * space.z, origin.z },
            };

            // Negating the X and Y rows, translation included, converts LPS coordinates to the RAS
            // convention NIfTI uses; for example identity direction, spacing (0.5, 0.5, 1) and
            // origin (10, 20, 30) give srow_x (-0.5, 0, 0, -10), srow_y (0, -0.5, 0, -20) and
            // srow_z (0, 0, 1, 30).
            for (int col = 0; col < 4; col++)
            {
                lps[0][col] = -lps[0][col];
                lps[1][col] = -lps[1][col];
            }

            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 4; col++)
                    WriteSingle(h, 280 + row * 16 + col * 4, (float)lps[row][col]);
            }

            // descrip
            var descrip = Encoding.ASCII.GetBytes("Talmero.IData NiftiWrite");
            // descrip is an 80-byte field; copying at most 79 bytes keeps a terminating zero.
            Array.Copy(descrip, 0, h, 148, Math.Min(descrip.Length, 79));

            // magic "n+1\0"
            h[344] = 0x6E;     // 'n'
            h[345] = 0x2B; // '+'
            h[346] = 0x31; // '1'
            h[347] = 0x00;

            return h;
        }

        /// <summary>
        /// BitConverter writes in host byte order, so on little-endian machines the header is
        /// little-endian; readers detect the order from sizeof_hdr.
        /// </summary>
        private static void WriteInt32(byte[] h, int offset, int value)
            => Array.Copy(BitConverter.GetBytes(value), 0, h, offset, 4);

        private static void WriteInt16(byte[] h, int offset, short value)
            => Array.Copy(BitConverter.GetBytes(value), 0, h, offset, 2);

        private static void WriteSingle(byte[] h, int offset, float value)
            => Array.Copy(BitConverter.GetBytes(value), 0, h, offset, 4);
    }
}
