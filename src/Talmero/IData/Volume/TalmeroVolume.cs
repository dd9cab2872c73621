/*
 * Wraps a three-dimensional, single-component SimpleITK image as an IVolume. Voxel type, size,
 * spacing, origin and direction are read once through SitkBridge at construction and stay cached.
 * FromArray builds the image from a managed array. Raw access and copying go through the live
 * image. Dispose releases the image, after which SitkImage throws ObjectDisposedException, while
 * the cached metadata stay readable.
 */
using Talmero.Core;

using System;
using System.Runtime.InteropServices;

using sitk = itk.simple;

namespace Talmero.IData.Volume
{
    internal sealed class TalmeroVolume : IVolume
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null to mark the volume released.
        /// </summary>
        private sitk.Image _image;

        private readonly VoxelType _voxelType;

        private readonly Vector3i _dimension;

        private readonly Vector3d _space;

        private readonly Vector3d _origin;

        private readonly Matrix3d _direction;


        internal TalmeroVolume(sitk.Image image)
        {
            _image = image ?? throw new ArgumentNullException(nameof(image));

            // Rejects images that are not 3D or have more than one component per pixel before any
            // metadata is read.
            if (image.GetDimension() != 3)
            {
                throw new NotSupportedException("3D 볼륨만 지원합니다. (입력: " + image.GetDimension() + "D)");
            }
            if (image.GetNumberOfComponentsPerPixel() != 1)
            {
                throw new NotSupportedException("스칼라(단일 성분) 복셀만 지원합니다.");
            }

            _voxelType = SitkBridge.ToVoxelType(image.GetPixelID());
            _dimension = SitkBridge.GetDimension(image);
            _space     = SitkBridge.GetSpace(image);
            _origin    = SitkBridge.GetOrigin(image);
            _direction = SitkBridge.GetDirection(image);
        }

        internal static TalmeroVolume FromArray(Array voxels, VoxelType type, Vector3i dimension, Vector3d space, Vector3d origin, Matrix3d direction)
        {
            var img = SitkBridge.CreateImage(voxels, type, dimension, space, origin, direction);
            return new TalmeroVolume(img);
        }

        internal sitk.Image SitkImage => _image ?? throw new ObjectDisposedException(nameof(TalmeroVolume));


        public VoxelType VoxelType => _voxelType;

        public Vector3i Dimension => _dimension;

        public Vector3d Space => _space;

        /// <summary>
        /// Physical extent per axis is voxel count times spacing; 512 voxels at 0.5 spacing give
        /// 256.
        /// </summary>
        public Vector3d Scale => new Vector3d(_dimension.x * _space.x, _dimension.y * _space.y, _dimension.z * _space.z);

        public Vector3d Origin => _origin;

        public Matrix3d Direction => _direction;

        /// <summary>
        /// Casting to long before multiplying prevents int overflow; 2048³ does not fit in an int.
        /// </summary>
        public long VoxelCount => (long)_dimension.x * _dimension.y * _dimension.z;

        public long BufferByteLength => VoxelCount * _voxelType.ByteSize();

        public IntPtr RawBuffer => SitkBridge.GetBuffer(SitkImage, _voxelType);


        public unsafe void CopyVoxelsTo(Array destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            Type expected = SitkBridge.ToElementType(_voxelType);
            Type elementType = destination.GetType().GetElementType();
            // The element type must match exactly; a wider or signed/unsigned variant is rejected.
            if (elementType != expected)
            {
                throw new ArgumentException($"대상 배열의 원소 타입({elementType})이 VoxelType({_voxelType} → {expected})과 일치하지 않습니다.", nameof(destination));
            }
            if (destination.LongLength < VoxelCount)
            {
                throw new ArgumentException($"대상 배열 길이({destination.LongLength})가 복셀 개수({VoxelCount})보다 작습니다.", nameof(destination));
            }

            IntPtr src = RawBuffer;
            // The array is pinned so the garbage collector cannot move it during the raw copy. The
            // byte count is passed as both the capacity and the size, which is safe because the
            // length check above ensures the array is large enough.
            GCHandle handle = GCHandle.Alloc(destination, GCHandleType.Pinned);
            try
            {
                long bytes = BufferByteLength;
                Buffer.MemoryCopy((void*)src, (void*)handle.AddrOfPinnedObject(), bytes, bytes);
            }
            finally
            {
                handle.Free();
            }
        }

        public void Dispose()
        {
            // Calling Dispose again does nothing, because the field is already null.
            _image?.Dispose();
            _image = null;
        }
    }
}
