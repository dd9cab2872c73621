// A small replacement for the SimpleITK C# wrapper (namespace itk.simple), which no registry here
// serves: only the members the project calls, written from its callers. Images keep their voxels
// in pinned managed memory, so the buffer pointers stay valid while the image lives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace itk.simple
{
    public enum PixelIDValueEnum
    {
        sitkUInt8,
        sitkInt16,
        sitkUInt16,
        sitkFloat32,
    }

    public class VectorString : IEnumerable<string>
    {
        private readonly List<string> _items = new List<string>();

        public int Count => _items.Count;
        public void Add(string item) => _items.Add(item);
        public IEnumerator<string> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class VectorDouble
    {
        private readonly double[] _items;

        public VectorDouble(double[] items) { _items = (double[])items.Clone(); }
        public double this[int index] => _items[index];
    }

    public class VectorUInt32
    {
        internal readonly uint[] Items;

        public VectorUInt32(uint[] items) { Items = (uint[])items.Clone(); }
    }

    /// <summary>
    /// A 3D scalar image: x varies fastest in the buffer.
    /// </summary>
    public class Image : IDisposable
    {
        internal readonly uint[] Size;
        internal readonly double[] Spacing;
        internal readonly double[] Origin;
        internal readonly double[] Direction;
        internal readonly PixelIDValueEnum PixelID;
        internal Array Voxels;

        internal Image(uint[] size, double[] spacing, double[] origin, double[] direction, PixelIDValueEnum pixelID, Array voxels)
        {
            Size = size;
            Spacing = spacing;
            Origin = origin;
            Direction = direction;
            PixelID = pixelID;
            Voxels = voxels;
        }

        /// <summary>
        /// Unlike SimpleITK, which also handles 2D images, this stub works only with three sizes
        /// here, so every image it builds is treated as 3D.
        /// </summary>
        internal long VoxelCount => (long)Size[0] * Size[1] * Size[2];

        /// <summary>
        /// The count is cast to int, so one buffer holds at most int.MaxValue voxels, a limit that
        /// SimpleITK's native allocation does not have.
        /// </summary>
        internal static Array Allocate(PixelIDValueEnum pixelID, long count) => pixelID switch
        {
            PixelIDValueEnum.sitkUInt8 => GC.AllocateArray<byte>((int)count, pinned: true),
            PixelIDValueEnum.sitkInt16 => GC.AllocateArray<short>((int)count, pinned: true),
            PixelIDValueEnum.sitkUInt16 => GC.AllocateArray<ushort>((int)count, pinned: true),
            _ => GC.AllocateArray<float>((int)count, pinned: true),
        };

        public uint GetDimension() => (uint)Size.Length;
        public uint GetNumberOfComponentsPerPixel() => 1;
        public PixelIDValueEnum GetPixelID() => PixelID;
        public uint GetWidth() => Size[0];
        public uint GetHeight() => Size[1];
        public uint GetDepth() => Size[2];
        public VectorDouble GetSpacing() => new VectorDouble(Spacing);
        public VectorDouble GetOrigin() => new VectorDouble(Origin);
        public VectorDouble GetDirection() => new VectorDouble(Direction);

        public IntPtr GetBufferAsUInt8() => Buffer(PixelIDValueEnum.sitkUInt8);
        public IntPtr GetBufferAsInt16() => Buffer(PixelIDValueEnum.sitkInt16);
        public IntPtr GetBufferAsUInt16() => Buffer(PixelIDValueEnum.sitkUInt16);
        public IntPtr GetBufferAsFloat() => Buffer(PixelIDValueEnum.sitkFloat32);

        private IntPtr Buffer(PixelIDValueEnum asType)
        {
            if (Voxels == null) throw new ObjectDisposedException(nameof(Image));
            if (asType != PixelID) throw new InvalidOperationException($"The image holds {PixelID}, not {asType}.");
            return Marshal.UnsafeAddrOfPinnedArrayElement(Voxels, 0);
        }

        /// <summary>
        /// In this stub, Dispose only drops the managed voxel array, so any later buffer request
        /// throws ObjectDisposedException; SimpleITK instead releases a native image here.
        /// </summary>
        public void Dispose() => Voxels = null;
    }

    /// <summary>
    /// Copies a caller's buffer into a new image.
    /// </summary>
    public class ImportImageFilter : IDisposable
    {
        private uint[] _size = { 1, 1, 1 };
        private double[] _spacing = { 1, 1, 1 };
        private double[] _origin = { 0, 0, 0 };
        private double[] _direction = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        private IntPtr _buffer;
        private PixelIDValueEnum _pixelID;

        public void SetSize(VectorUInt32 size) => _size = size.Items;
        public void SetSpacing(VectorDouble spacing) => _spacing = new[] { spacing[0], spacing[1], spacing[2] };
        public void SetOrigin(VectorDouble origin) => _origin = new[] { origin[0], origin[1], origin[2] };
        public void SetDirection(VectorDouble d) => _direction = new[] { d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7], d[8] };
        public void SetBufferAsUInt8(IntPtr buffer) => SetBuffer(buffer, PixelIDValueEnum.sitkUInt8);
        public void SetBufferAsInt16(IntPtr buffer) => SetBuffer(buffer, PixelIDValueEnum.sitkInt16);
        public void SetBufferAsUInt16(IntPtr buffer) => SetBuffer(buffer, PixelIDValueEnum.sitkUInt16);
        public void SetBufferAsFloat(IntPtr buffer) => SetBuffer(buffer, PixelIDValueEnum.sitkFloat32);

        private void SetBuffer(IntPtr buffer, PixelIDValueEnum pixelID)
        {
            _buffer = buffer;
            _pixelID = pixelID;
        }

        public unsafe Image Execute()
        {
            if (_buffer == IntPtr.Zero) throw new InvalidOperationException("No buffer was set.");
            var image = new Image((uint[])_size.Clone(), _spacing, _origin, _direction, _pixelID, null);
            image.Voxels = Image.Allocate(_pixelID, image.VoxelCount);
            long bytes = image.VoxelCount * Marshal.SizeOf(image.Voxels.GetType().GetElementType());
            System.Buffer.MemoryCopy((void*)_buffer, (void*)Marshal.UnsafeAddrOfPinnedArrayElement(image.Voxels, 0), bytes, bytes);
            return image;
        }

        public void Dispose() { }
    }

    public static class SimpleITK
    {
        /// <summary>
        /// A new image with a copy of the voxels. Only a cast to the image's own pixel type is
        /// served (the only one the project asks for); any other pixel type throws
        /// NotSupportedException.
        /// </summary>
        public static Image Cast(Image image, PixelIDValueEnum pixelID)
        {
            if (pixelID != image.PixelID)
                throw new NotSupportedException($"The SimpleITK stand-in casts only to the image's own pixel type ({image.PixelID}), not to {pixelID}.");
            var voxels = Image.Allocate(pixelID, image.VoxelCount);
            Array.Copy(image.Voxels, voxels, image.VoxelCount);
            return new Image((uint[])image.Size.Clone(), image.Spacing, image.Origin, image.Direction, pixelID, voxels);
        }
    }
}
