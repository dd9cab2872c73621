// A small replacement for the SimpleITK C# wrapper (namespace itk.simple): its DICOM readers.
// They read uncompressed little-endian DICOM (explicit or implicit VR) and sort a series by the
// slices' position along their normal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace itk.simple
{
    /// <summary>
    /// One DICOM file: its data elements by "gggg|eeee" key, and its pixel bytes.
    /// </summary>
    internal class DicomFile
    {
        private const string ExplicitLittle = "1.2.840.10008.1.2.1";
        private const string ImplicitLittle = "1.2.840.10008.1.2";

        public readonly Dictionary<string, string> Tags = new Dictionary<string, string>();
        public byte[] Pixels;

        public static DicomFile Read(string path)
        {
            var data = File.ReadAllBytes(path);
            // A file must carry the 128-byte preamble and the "DICM" marker, or it is rejected
            // with InvalidDataException. SimpleITK, which reads through GDCM, also accepts files
            // that have no preamble.
            if (data.Length < 132 || Encoding.ASCII.GetString(data, 128, 4) != "DICM")
                throw new InvalidDataException($"Not a DICOM file: {path}");

            var file = new DicomFile();
            int pos = 132;
            bool? explicitVr = null;
            while (pos + 8 <= data.Length)
            {
                ushort group = BitConverter.ToUInt16(data, pos);
                // The file meta group is always explicit; the rest follows the transfer syntax.
                if (group != 0x0002 && explicitVr == null)
                {
                    string syntax = file.Get("0002|0010");
                    // Any other syntax makes Read throw NotSupportedException, including big
                    // endian, deflated and JPEG-compressed data. SimpleITK decodes those through
                    // GDCM. GetGDCMSeriesFileNames catches this exception, so such files drop out
                    // of the series without notice.
                    if (syntax == ExplicitLittle) explicitVr = true;
                    else if (syntax == ImplicitLittle) explicitVr = false;
                    else throw new NotSupportedException($"Transfer syntax {syntax} is not read: only uncompressed little endian.");
                }
                pos = file.ReadElement(data, pos, group == 0x0002 || explicitVr == true);
            }
            return file;
        }

        public string Get(string key) => Tags.TryGetValue(key, out var value) ? value : null;

        public double[] GetDoubles(string key)
            => Get(key)?.Split('\\').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

        private int ReadElement(byte[] data, int pos, bool explicitVr)
        {
            ushort group = BitConverter.ToUInt16(data, pos);
            ushort element = BitConverter.ToUInt16(data, pos + 2);
            pos += 4;
            string vr = null;
            long length;
            if (explicitVr)
            {
                vr = Encoding.ASCII.GetString(data, pos, 2);
                if (vr is "OB" or "OW" or "OF" or "SQ" or "UT" or "UN")
                {
                    length = BitConverter.ToUInt32(data, pos + 4);
                    pos += 8;
                }
                else
                {
                    length = BitConverter.ToUInt16(data, pos + 2);
                    pos += 4;
                }
            }
            else
            {
                length = BitConverter.ToUInt32(data, pos);
                pos += 4;
            }

            if (length == 0xFFFFFFFF)
            {
                // A sequence of undefined length: skip to its delimiter (FFFE,E0DD).
                while (pos + 8 <= data.Length && !(BitConverter.ToUInt16(data, pos) == 0xFFFE && BitConverter.ToUInt16(data, pos + 2) == 0xE0DD))
                    pos += 2;
                return pos + 8;
            }

            length = Math.Min(length, data.Length - pos);
            string key = $"{group:x4}|{element:x4}";
            if (group == 0x7FE0 && element == 0x0010)
                Pixels = data.AsSpan(pos, (int)length).ToArray();
            else if (vr == "US" || (vr == null && length == 2 && group == 0x0028))
                Tags[key] = BitConverter.ToUInt16(data, pos).ToString(CultureInfo.InvariantCulture);
            else if (vr != "SQ" && vr != "OB" && vr != "OW" && vr != "UN")
                Tags[key] = Encoding.ASCII.GetString(data, pos, (int)length).TrimEnd('\0', ' ');
            return pos + (int)length;
        }
    }

    /// <summary>
    /// Reads the header of one file.
    /// </summary>
    public class ImageFileReader : IDisposable
    {
        private string _fileName;
        private DicomFile _file;

        public void SetFileName(string fileName) => _fileName = fileName;
        public void ReadImageInformation() => _file = DicomFile.Read(_fileName);
        public bool HasMetaDataKey(string key) => _file?.Get(key) != null;
        public string GetMetaData(string key) => _file?.Get(key) ?? throw new KeyNotFoundException(key);
        /// <summary>
        /// Does nothing in this stub. In SimpleITK, Dispose releases the native object behind the
        /// reader.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>
    /// Stacks the slices of a series into one image.
    /// </summary>
    public class ImageSeriesReader : IDisposable
    {
        private List<string> _fileNames = new List<string>();

        /// <summary>
        /// The files of the directory's largest series, sorted by their position along the slice
        /// normal; empty when no file in it is a readable DICOM image.
        /// </summary>
        public static VectorString GetGDCMSeriesFileNames(string directory)
        {
            var slices = new List<(string path, string series, double position)>();
            foreach (var path in Directory.EnumerateFiles(directory))
            {
                try
                {
                    var file = DicomFile.Read(path);
                    if (file.Pixels == null) continue;
                    slices.Add((path, file.Get("0020|000e") ?? "", SlicePosition(file)));
                }
                catch (Exception e) when (e is InvalidDataException or NotSupportedException or FormatException)
                {
                }
            }

            var names = new VectorString();
            var series = slices.GroupBy(s => s.series).OrderByDescending(g => g.Count()).FirstOrDefault();
            foreach (var slice in series?.OrderBy(s => s.position) ?? Enumerable.Empty<(string path, string series, double position)>())
                names.Add(slice.path);
            return names;
        }

        private static double SlicePosition(DicomFile file)
        {
            var position = file.GetDoubles("0020|0032");
            var normal = Normal(file);
            return position == null ? 0 : position[0] * normal[0] + position[1] * normal[1] + position[2] * normal[2];
        }

        /// <summary>
        /// Row direction, column direction and their cross product, the slice normal.
        /// </summary>
        private static double[] Normal(DicomFile file) => Axes(file)[2];

        private static double[][] Axes(DicomFile file)
        {
            var o = file.GetDoubles("0020|0037") ?? new double[] { 1, 0, 0, 0, 1, 0 };
            double[] r = { o[0], o[1], o[2] }, c = { o[3], o[4], o[5] };
            double[] n = { r[1] * c[2] - r[2] * c[1], r[2] * c[0] - r[0] * c[2], r[0] * c[1] - r[1] * c[0] };
            return new[] { r, c, n };
        }

        public void SetFileNames(VectorString fileNames) => _fileNames = fileNames.ToList();

        /// <summary>
        /// Slices must share size and pixel format. Stored values pass through the rescale slope
        /// and intercept; the image is float when they are not 1 and 0.
        /// </summary>
        public Image Execute()
        {
            if (_fileNames.Count == 0) throw new InvalidOperationException("No files were set.");
            var files = _fileNames.Select(DicomFile.Read).ToList();
            var first = files[0];
            uint columns = uint.Parse(first.Get("0028|0011")), rows = uint.Parse(first.Get("0028|0010"));
            int bits = int.Parse(first.Get("0028|0100") ?? "16");
            bool signed = first.Get("0028|0103") == "1";
            double slope = first.GetDoubles("0028|1053")?[0] ?? 1, intercept = first.GetDoubles("0028|1052")?[0] ?? 0;
            var stored = bits == 8 ? PixelIDValueEnum.sitkUInt8 : signed ? PixelIDValueEnum.sitkInt16 : PixelIDValueEnum.sitkUInt16;
            var pixelID = slope == 1 && intercept == 0 ? stored : PixelIDValueEnum.sitkFloat32;

            long sliceSize = (long)columns * rows;
            var voxels = Image.Allocate(pixelID, sliceSize * files.Count);
            for (int z = 0; z < files.Count; z++)
            {
                var pixels = files[z].Pixels ?? throw new InvalidDataException($"No pixel data: {_fileNames[z]}");
                for (long i = 0; i < sliceSize; i++)
                {
                    double value = stored switch
                    {
                        PixelIDValueEnum.sitkUInt8 => pixels[i],
                        PixelIDValueEnum.sitkInt16 => BitConverter.ToInt16(pixels, (int)(i * 2)),
                        _ => BitConverter.ToUInt16(pixels, (int)(i * 2)),
                    };
                    long index = z * sliceSize + i;
                    switch (pixelID)
                    {
                        case PixelIDValueEnum.sitkUInt8: ((byte[])voxels)[index] = (byte)value; break;
                        case PixelIDValueEnum.sitkInt16: ((short[])voxels)[index] = (short)value; break;
                        case PixelIDValueEnum.sitkUInt16: ((ushort[])voxels)[index] = (ushort)value; break;
                        default: ((float[])voxels)[index] = (float)(value * slope + intercept); break;
                    }
                }
            }

            var spacing = first.GetDoubles("0028|0030") ?? new double[] { 1, 1 };
            var origin = first.GetDoubles("0020|0032") ?? new double[] { 0, 0, 0 };
            double zSpacing = files.Count > 1
                ? Math.Abs(SlicePosition(files[1]) - SlicePosition(first))
                : first.GetDoubles("0018|0050")?[0] ?? 1;
            var axes = Axes(first);
            // Row-major, with the row, column and normal directions as the columns.
            var direction = new[]
            {
                axes[0][0], axes[1][0], axes[2][0],
                axes[0][1], axes[1][1], axes[2][1],
                axes[0][2], axes[1][2], axes[2][2],
            };
            // Pixel spacing is (row spacing, column spacing): x steps along a row by the second.
            return new Image(new[] { columns, rows, (uint)files.Count }, new[] { spacing[1], spacing[0], zSpacing }, origin, direction, pixelID, voxels);
        }

        /// <summary>
        /// Does nothing in this stub. In SimpleITK, Dispose releases the native object behind the
        /// series reader.
        /// </summary>
        public void Dispose() { }
    }
}
