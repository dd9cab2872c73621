/*
 * Reads a single-file NIfTI-1 volume, gzip-compressed or plain, into a TalmeroVolume without going
 * through ITK's file IO. Read opens the file and wraps it in a GZipStream when the gzip signature
 * is present. Parse then decodes the 348-byte header, builds spacing, origin and direction from
 * the sform, qform or pixdim, and converts RAS to LPS. It skips to vox_offset and reads the voxel
 * block, rescaling to float when scl_slope or scl_inter asks for it. ReadExact and SkipExact only
 * read forward, so the plain and compressed streams are handled the same way.
 */
using System;
using System.IO;
using itk.simple;
using Talmero.Core;
using Talmero.IData.Volume;

namespace Talmero.IData
{
    /// <summary>
    /// NIfTI-1 단일 파일(.nii/.nii.gz, magic "n+1")을 읽는 경량 리더.
    /// 비표준 좌표계(PHANTOM 스캐너 등)나 Pixel Representation이 맞지 않는 등
    /// GDCM/ITK IO가 처리하지 못하는 볼륨을 범용으로 다루기 위해 사용한다.
    /// sform(srow) 또는 qform(quaternion) 중 유효한 쪽으로 방향을 구성한다.
    /// </summary>
    public class NiftiRead : IVolumeRead
    {
        public IVolume Read(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                Stream stream = fileStream;
                // Peeks at the first two bytes, then rewinds the file. 0x1F 0x8B is the gzip
                // signature.
                int b0 = fileStream.ReadByte();
                int b1 = fileStream.ReadByte();
                fileStream.Position = 0;
                if (b0 == 0x1F && b1 == 0x8B)
                {
                    stream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Decompress);
                }

                // using accepts null, so only the GZipStream is disposed here; the FileStream is
                // disposed by the outer using.
                using (stream == fileStream ? null : stream)
                {
                    byte[] header = ReadExact(stream, 348);
                    return Parse(header, stream, path);
                }
            }
        }

        private IVolume Parse(byte[] h, Stream stream, string path)
        {
            // BitConverter reads with host byte order, so on a little-endian host a big-endian
            // file shows a value other than 348 and is rejected.
            int sizeof_hdr = BitConverter.ToInt32(h, 0);
            if (sizeof_hdr != 348)
            {
                throw new NotSupportedException(
                    $"NIfTI-1 헤더가 아니거나 빅엔디언 파일입니다 (sizeof_hdr={sizeof_hdr}): {path}");
            }

            // Offset 344 holds the magic. Only "n+1" (header and data in one file) is accepted;
            // the paired-file "ni1" form is rejected.
            string magic = System.Text.Encoding.ASCII.GetString(h, 344, 3);
            if (magic != "n+1")
            {
                throw new NotSupportedException("단일 파일 NIfTI(n+1)만 지원합니다 (magic='" + magic + "'): " + path);
            }

            short[] dim = new short[8];
            for (int i = 0; i < 8; ++i)
            {
                dim[i] = BitConverter.ToInt16(h, 40 + i * 2);
            }
            if (dim[0] < 3)
            {
                throw new NotSupportedException($"3차원 이상 볼륨만 지원합니다 (dim[0]={dim[0]}): {path}");
            }
            // dims 4 up to dim[0] may exist but must be 1. Example: dim[0]=4 with dim[4]=1 is
            // accepted as 3D; dim[4]=10 throws.
            for (int i = 4; i <= dim[0] && i < 8; ++i)
            {
                if (dim[i] > 1)
                {
                    throw new NotSupportedException($"4차원 이상 데이터는 지원하지 않습니다 (dim[{i}]={dim[i]}): {path}");
                }
            }

            // Little-endian field offsets from the NIfTI-1 header: datatype 70, pixdim 76,
            // vox_offset 108, scl_slope 112, scl_inter 116, qform_code 252, sform_code 254.
            short datatype = BitConverter.ToInt16(h, 70);
            float[] pixdim = new float[8];
            for (int i = 0; i < 8; ++i)
            {
                pixdim[i] = BitConverter.ToSingle(h, 76 + i * 4);
            }
            float voxOffset = BitConverter.ToSingle(h, 108);
            float sclSlope = BitConverter.ToSingle(h, 112);
            float sclInter = BitConverter.ToSingle(h, 116);
            short qformCode = BitConverter.ToInt16(h, 252);
            short sformCode = BitConverter.ToInt16(h, 254);

            Vector3i size = new Vector3i(dim[1], dim[2], dim[3]);
            // The product is taken in long so three large short dims do not overflow int. A zero
            // or negative dim is caught just below.
            long voxelCount = (long)dim[1] * dim[2] * dim[3];
            if (voxelCount <= 0)
            {
                throw new InvalidDataException($"볼륨 차원이 유효하지 않습니다 ({dim[1]}x{dim[2]}x{dim[3]}): {path}");
            }

            // Voxel→World 방향(열벡터) 구성
            double[,] directions = new double[3, 3];
            double[] translation = new double[3];
            // The sform has priority. srow_x, srow_y and srow_z start at offsets 280, 296 and 312;
            // each holds three matrix entries, already scaled by spacing, followed by the
            // translation.
            if (sformCode > 0)
            {
                for (int row = 0; row < 3; ++row)
                {
                    int offset = 280 + row * 16;
                    directions[row, 0] = BitConverter.ToSingle(h, offset);
                    directions[row, 1] = BitConverter.ToSingle(h, offset + 4);
                    directions[row, 2] = BitConverter.ToSingle(h, offset + 8);
                    translation[row] = BitConverter.ToSingle(h, offset + 12);
                }
            }
            else if (qformCode > 0)
            {
                // Only quaternion b, c and d are stored. a is rebuilt as sqrt(1-b²-c²-d²), clamped
                // at 0 for rounding that pushes the sum slightly above 1.
                double qb = BitConverter.ToSingle(h, 256);
                double qc = BitConverter.ToSingle(h, 260);
                double qd = BitConverter.ToSingle(h, 264);
                double qa = Math.Sqrt(Math.Max(0, 1 - (qb * qb + qc * qc + qd * qd)));
                // pixdim[0] holds qfac (±1), which flips the third axis. A stored 0 is treated as
                // 1.
                double qfac = pixdim[0] == 0 ? 1 : pixdim[0];
                double[,] rotation =
                {
                    { qa * qa + qb * qb - qc * qc - qd * qd, 2 * qb * qc - 2 * qa * qd, 2 * qb * qd + 2 * qa * qc },
                    { 2 * qb * qc + 2 * qa * qd, qa * qa + qc * qc - qb * qb - qd * qd, 2 * qc * qd - 2 * qa * qb },
                    { 2 * qb * qd - 2 * qa * qc, 2 * qc * qd + 2 * qa * qb, qa * qa + qd * qd - qb * qb - qc * qc }
                };
                for (int row = 0; row < 3; ++row)
                {
                    // Each rotation column is scaled by its voxel size, so the columns carry
                    // spacing just like the sform.
                    directions[row, 0] = rotation[row, 0] * pixdim[1];
                    directions[row, 1] = rotation[row, 1] * pixdim[2];
                    directions[row, 2] = rotation[row, 2] * pixdim[3] * qfac;
                }
                // qoffset_x, qoffset_y and qoffset_z give the world position of voxel (0,0,0).
                translation[0] = BitConverter.ToSingle(h, 268);
                translation[1] = BitConverter.ToSingle(h, 272);
                translation[2] = BitConverter.ToSingle(h, 276);
            }
            else
            {
                // With neither form set, the axes are the identity scaled by pixdim and the origin
                // is zero.
                directions[0, 0] = pixdim[1];
                directions[1, 1] = pixdim[2];
                directions[2, 2] = pixdim[3];
            }

            // NIfTI는 RAS 좌표계(x=오른쪽, y=전면, z=상단)를 사용한다.
            // 프로젝트의 볼륨/표면 좌표계는 LPS(x=좌측, y=후면, z=상단)이므로
            // x, y 축의 부호를 뒤집어 LPS로 변환한다.
            for (int i = 0; i < 3; ++i)
            {
                directions[0, i] = -directions[0, i];
                directions[1, i] = -directions[1, i];
            }
            translation[0] = -translation[0];
            translation[1] = -translation[1];

            // Spacing is each column's length and the orientation is the column divided by it.
            // Example: column (-0.5, 0, 0) gives spacing 0.5 and axis (-1, 0, 0). A zero-length
            // column throws.
            Vector3d spacing = new Vector3d();
            double[,] axes = new double[3, 3]; // 열별 단위 벡터
            for (int col = 0; col < 3; ++col)
            {
                double length = Math.Sqrt(
                    directions[0, col] * directions[0, col] +
                    directions[1, col] * directions[1, col] +
                    directions[2, col] * directions[2, col]);
                if (length <= 0)
                {
                    throw new InvalidDataException($"복셀 간격이 유효하지 않습니다 (axis {col}): {path}");
                }
                if (col == 0) spacing.x = length;
                else if (col == 1) spacing.y = length;
                else spacing.z = length;

                for (int row = 0; row < 3; ++row)
                {
                    axes[row, col] = directions[row, col] / length;
                }
            }

            // The matrix is given row by row; each column is one voxel axis in LPS world space.
            Matrix3d orientation = new Matrix3d(new double[]
            {
                axes[0, 0], axes[0, 1], axes[0, 2],
                axes[1, 0], axes[1, 1], axes[1, 2],
                axes[2, 0], axes[2, 1], axes[2, 2]
            });
            Vector3d origin = new Vector3d(translation[0], translation[1], translation[2]);

            // The header has already been consumed, so only the gap up to vox_offset is skipped.
            // Example: vox_offset 352 skips 4 bytes of extension flags.
            long dataOffset = (long)voxOffset - 348;
            if (dataOffset < 0)
            {
                throw new InvalidDataException($"vox_offset({voxOffset})이 헤더보다 작습니다: {path}");
            }
            SkipExact(stream, dataOffset);

            VoxelType voxelType;
            // NIfTI datatype codes: 2 is uint8, 4 is int16, 512 is uint16, 16 is float32. Any
            // other code throws.
            switch (datatype)
            {
                case 2: voxelType = VoxelType.UInt8; break;
                case 4: voxelType = VoxelType.Int16; break;
                case 512: voxelType = VoxelType.UInt16; break;
                case 16: voxelType = VoxelType.Float32; break;
                default:
                    throw new NotSupportedException($"지원하지 않는 NIfTI datatype({datatype})입니다: {path}");
            }

            // The raw block is read into a single byte array, so its size must fit in int.
            long totalBytes = voxelCount * voxelType.ByteSize();
            if (totalBytes > int.MaxValue)
            {
                throw new NotSupportedException($"2GB를 넘는 볼륨은 지원하지 않습니다 ({totalBytes} bytes): {path}");
            }
            byte[] raw = ReadExact(stream, (int)totalBytes);

            Array typed;
            // scl_slope/scl_inter를 적용해 실수 값을 얻는다.
            if (sclSlope != 0f && sclSlope != 1f || sclInter != 0f)
            {
                float[] scaled = new float[voxelCount];
                // A zero slope with a nonzero intercept uses slope 1. Example: raw 100, slope 0,
                // intercept 5 gives 105.
                double slope = sclSlope == 0f ? 1 : sclSlope;
                for (long i = 0; i < voxelCount; ++i)
                {
                    scaled[i] = (float)(ReadValue(raw, i, voxelType) * slope + sclInter);
                }
                typed = scaled;
                // After rescaling, the volume is always float32, whatever the stored datatype.
                voxelType = VoxelType.Float32;
            }
            else
            {
                // Without scaling, the bytes are copied unchanged into an array of the matching
                // element type, in host byte order.
                typed = Array.CreateInstance(SitkBridge.ToElementType(voxelType), voxelCount);
                Buffer.BlockCopy(raw, 0, typed, 0, (int)totalBytes);
            }

            return TalmeroVolume.FromArray(typed, voxelType, size, spacing, origin, orientation);
        }

        /// <summary>
        /// Reads the element at index i from the raw bytes, using 2 bytes per value for 16-bit
        /// types and 4 for float.
        /// </summary>
        private static double ReadValue(byte[] raw, long index, VoxelType type)
        {
            switch (type)
            {
                case VoxelType.UInt8: return raw[index];
                case VoxelType.Int16: return BitConverter.ToInt16(raw, (int)(index * 2));
                case VoxelType.UInt16: return BitConverter.ToUInt16(raw, (int)(index * 2));
                case VoxelType.Float32: return BitConverter.ToSingle(raw, (int)(index * 4));
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        /// <summary>
        /// Loops because Stream.Read, and GZipStream in particular, may return fewer bytes than
        /// requested. It throws if the stream ends before length bytes have arrived.
        /// </summary>
        private static byte[] ReadExact(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            int total = 0;
            while (total < length)
            {
                int read = stream.Read(buffer, total, length - total);
                if (read <= 0)
                {
                    throw new EndOfStreamException($"파일이 예상보다 짧습니다 ({total}/{length} bytes).");
                }
                total += read;
            }
            return buffer;
        }

        /// <summary>
        /// Skips by reading into a 4 KB scratch buffer rather than seeking, because a GZipStream
        /// cannot seek.
        /// </summary>
        private static void SkipExact(Stream stream, long length)
        {
            byte[] buffer = new byte[4096];
            while (length > 0)
            {
                int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                if (read <= 0)
                {
                    throw new EndOfStreamException("vox_offset 위치까지 도달하기 전에 파일이 끝났습니다.");
                }
                length -= read;
            }
        }
    }
}
