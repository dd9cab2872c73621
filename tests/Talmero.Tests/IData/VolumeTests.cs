/*
 * Each test writes a small DICOM series byte by byte into a temporary folder, or fills a native
 * block, then reads it back through VolumeReader, VolumeWriter or VolumeSliceExtractor and
 * compares dimensions, spacing and voxels. The points tests write a file and read it back, once
 * more under a culture that uses a comma as its decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NUnit.Framework;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.Tests.IData
{
    /// <summary>
    /// Part 001's volume and point files: a DICOM series, NIfTI written and read back, points files.
    /// </summary>
    public class VolumeTests : TempFolderFixture
    {
        public VolumeTests() : base("talmero-volume-") { }

        /// <summary>
        /// Two 3x2 slices of signed 16-bit voxels, 5 mm apart, written in reverse order of position.
        /// Voxel values are slice * 100 + index.
        /// </summary>
        private string WriteSeries()
        {
            var series = Path.Combine(Dir, "series");
            Directory.CreateDirectory(series);
            // The file named first holds the slice at z = 5, so file-name order is the reverse of
            // position order.
            WriteSlice(Path.Combine(series, "a.dcm"), 5.0, 1);
            WriteSlice(Path.Combine(series, "b.dcm"), 0.0, 0);
            return series;
        }

        private static void WriteSlice(string path, double z, int slice)
        {
            using var writer = new BinaryWriter(File.Create(path));
            // A DICOM file opens with a 128-byte preamble followed by the four characters DICM.
            writer.Write(new byte[128]);
            writer.Write(Encoding.ASCII.GetBytes("DICM"));
            // Writes one explicit-VR element in little-endian order: group, element, the two VR
            // letters, then a two-byte length, or for OW two reserved zero bytes and a four-byte
            // length.
            void Element(ushort group, ushort element, string vr, byte[] value)
            {
                writer.Write(group);
                writer.Write(element);
                writer.Write(Encoding.ASCII.GetBytes(vr));
                if (vr == "OW") { writer.Write((ushort)0); writer.Write(value.Length); }
                else writer.Write((ushort)value.Length);
                writer.Write(value);
            }
            // DICOM values must have even length, so odd strings take a trailing space.
            byte[] Text(string s) => Encoding.ASCII.GetBytes(s.Length % 2 == 0 ? s : s + " ");
            byte[] Short(ushort v) => BitConverter.GetBytes(v);
            // The transfer syntax UID is padded to even length with a NUL, the padding DICOM uses
            // for UI values.
            Element(0x0002, 0x0010, "UI", Encoding.ASCII.GetBytes("1.2.840.10008.1.2.1\0"));
            Element(0x0020, 0x000E, "UI", Text("1.2.3"));
            // The slice's position; only z differs between the two files.
            Element(0x0020, 0x0032, "DS", Text($"0\\0\\{z}"));
            Element(0x0020, 0x0037, "DS", Text("1\\0\\0\\0\\1\\0"));
            // Rows 2 and columns 3 make a slice 3 voxels wide and 2 tall.
            Element(0x0028, 0x0010, "US", Short(2));
            Element(0x0028, 0x0011, "US", Short(3));
            Element(0x0028, 0x0030, "DS", Text("0.5\\0.5"));
            Element(0x0028, 0x0100, "US", Short(16));
            // Bits allocated 16 and pixel representation 1 mark the voxels as signed 16-bit.
            Element(0x0028, 0x0103, "US", Short(1));
            var pixels = new byte[12];
            // Each voxel is stored as slice × 100 + i in two little-endian bytes, 12 bytes for the
            // 6 voxels.
            for (int i = 0; i < 6; i++) BitConverter.GetBytes((short)(slice * 100 + i)).CopyTo(pixels, i * 2);
            Element(0x7FE0, 0x0010, "OW", pixels);
        }

        private static short[] Voxels(IVolume volume)
        {
            var voxels = new short[volume.VoxelCount];
            volume.CopyVoxelsTo(voxels);
            return voxels;
        }

        [Test]
        public void DicomSeriesIsReadInPositionOrder()
        {
            using var volume = VolumeReader.ReadVolume(WriteSeries());

            // x is the 3 columns, y the 2 rows and z the 2 files; the z spacing of 5 comes from
            // the positions 0 and 5.
            Assert.That(volume.Dimension, Is.EqualTo(new Vector3i(3, 2, 2)));
            Assert.That(volume.Space, Is.EqualTo(new Vector3d(0.5, 0.5, 5)));
            Assert.That(volume.VoxelType, Is.EqualTo(VoxelType.Int16));
            // Slice 0's values come first although its file was written second.
            Assert.That(Voxels(volume), Is.EqualTo(new short[] { 0, 1, 2, 3, 4, 5, 100, 101, 102, 103, 104, 105 }));
        }

        [Test]
        public void NiftiVolumeIsWrittenAndReadBack()
        {
            using var volume = VolumeReader.ReadVolume(WriteSeries());
            var path = Path.Combine(Dir, "volume.nii.gz");
            VolumeWriter.WriteVolume(path, volume);

            using var read = VolumeReader.ReadVolume(path);
            Assert.That(read.Dimension, Is.EqualTo(volume.Dimension));
            Assert.That(read.Space, Is.EqualTo(volume.Space));
            Assert.That(read.Origin, Is.EqualTo(volume.Origin));
            // The voxels must match exactly after the compressed NIfTI round trip.
            Assert.That(Voxels(read), Is.EqualTo(Voxels(volume)));
        }

        /// <summary>
        /// Signed 16-bit voxels in a native block the test owns.
        /// </summary>
        private sealed class NativeVolume : IVolume
        {
            /// <summary>
            /// Wraps a raw pointer; CopyVoxelsTo throws, so the voxels are reachable only through
            /// RawBuffer.
            /// </summary>
            public NativeVolume(Vector3i dimension, IntPtr buffer) => (Dimension, RawBuffer) = (dimension, buffer);
            public VoxelType VoxelType => VoxelType.Int16;
            public Vector3i Dimension { get; }
            public Vector3d Space => Vector3d.One;
            public Vector3d Scale => Vector3d.One;
            public Vector3d Origin => Vector3d.Zero;
            public Matrix3d Direction => default;
            /// <summary>
            /// Casting the first factor to long keeps the product from overflowing int; here it is
            /// 2 × (2^30 + 1).
            /// </summary>
            public long VoxelCount => (long)Dimension.x * Dimension.y * Dimension.z;
            public long BufferByteLength => VoxelCount * 2;
            public IntPtr RawBuffer { get; }
            public void CopyVoxelsTo(Array destination) => throw new NotSupportedException();
            public void Dispose() { }
        }

        [Test]
        public void ASliceOfAVolumePastTwoGigabytesShowsItsOwnVoxels()
        {
            // Two voxels a row and 2^30 + 1 layers: the last layer starts at byte 2^32. Only the
            // pages written or read are ever touched.
            long last = 1L << 31;
            // The block is 2 × (2^31 + 2) bytes, just over 4 GiB.
            var buffer = Marshal.AllocHGlobal((nint)(2 * (last + 2)));
            try
            {
                // Layer 0 holds 0 and 0, and the last layer holds 0 and 1000. An offset cut to 32
                // bits would land on layer 0 and give 0, 0.
                foreach (var (index, value) in new[] { (0L, 0), (1L, 0), (last, 0), (last + 1, 1000) })
                    Marshal.WriteInt16((nint)(buffer + index * 2), (short)value);
                var volume = new NativeVolume(new Vector3i(2, 1, (1 << 30) + 1), buffer);
                // With the window from 0 to 1000, the value 0 maps to 0 and 1000 maps to 255, so
                // the result 0, 255 shows the last layer was read.
                var pixels = VolumeSliceExtractor.ExtractSlice(volume, VolumeSliceAxis.Axial, 1 << 30, 0, 1000);
                Assert.That(pixels.Select(p => p.r), Is.EqualTo(new byte[] { 0, 255 }));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Test]
        public void PointsFileIsWrittenAndReadBack()
        {
            var path = Path.Combine(Dir, "points.txt");
            var points = new List<Vector3d> { new(1, 2, 3), new(-4.5, 0, 6.25) };
            PointsWrite.Write(path, points);
            // A line that is not a point is appended; the expected result shows the reader skips
            // it.
            File.AppendAllText(path, "not a point\n");

            Assert.That(PointsRead.ReadPoints(path), Is.EqualTo(points));

            // A machine whose decimal separator is a comma writes and reads the same points.
            var culture = CultureInfo.CurrentCulture;
            // In de-DE the decimal separator is a comma, so culture-bound formatting would write
            // "-4,5". Matching points show the writer and reader agree under this culture too.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                PointsWrite.Write(path, points);
                Assert.That(PointsRead.ReadPoints(path), Is.EqualTo(points));
            }
            finally
            {
                // The previous culture is restored even if an assertion fails, so later tests run
                // under it.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
