/*
 * Converts between VoxelType and SimpleITK pixel ids and element types, and builds SimpleITK
 * images from managed voxel arrays. It also reads the buffer pointer, size, spacing, origin and
 * direction back out of an image. CreateImage is the main path: it validates the array, configures
 * an ImportImageFilter with the geometry, pins the array only around the import, and returns the
 * Cast result. The getters hand back Talmero vectors and matrices, so callers need no SimpleITK
 * geometry types. Each type mapping throws for values outside the four supported voxel types.
 */
using System;
using System.Runtime.InteropServices;
using Talmero.Core;
using itk.simple;

namespace Talmero.IData.Volume
{
    /// <summary>
    /// Talmero 도메인 타입과 SimpleITK 하위 타입 사이의 변환을 담당하는 내부 브리지 (단방향 1-way 의존).
    /// Talmero.IData.Volume 내부 전용.
    /// </summary>
    internal static class SitkBridge
    {
        /// <summary>
        /// Maps each of the four VoxelType values to its SimpleITK pixel id; any other integer cast
        /// to VoxelType throws ArgumentOutOfRangeException.
        /// </summary>
        internal static PixelIDValueEnum ToPixelID(VoxelType type) => type switch
        {
            VoxelType.UInt8   => PixelIDValueEnum.sitkUInt8,
            VoxelType.Int16   => PixelIDValueEnum.sitkInt16,
            VoxelType.UInt16  => PixelIDValueEnum.sitkUInt16,
            VoxelType.Float32 => PixelIDValueEnum.sitkFloat32,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        /// <summary>
        /// Reverse of ToPixelID. An unsupported pixel id, such as sitkFloat64, throws
        /// NotSupportedException rather than ArgumentOutOfRangeException.
        /// </summary>
        internal static VoxelType ToVoxelType(PixelIDValueEnum pixelID)
        {
            if (pixelID == PixelIDValueEnum.sitkUInt8)   return VoxelType.UInt8;
            if (pixelID == PixelIDValueEnum.sitkInt16)   return VoxelType.Int16;
            if (pixelID == PixelIDValueEnum.sitkUInt16)  return VoxelType.UInt16;
            if (pixelID == PixelIDValueEnum.sitkFloat32) return VoxelType.Float32;
            throw new NotSupportedException($"지원하지 않는 픽셀 타입입니다: {pixelID}");
        }

        /// <summary>
        /// Gives the CLR element type expected for each VoxelType. ValidateVoxelArray compares it
        /// with the array's real element type, so a float[] passed as UInt8 is rejected before any
        /// pinning happens.
        /// </summary>
        internal static Type ToElementType(VoxelType type) => type switch
        {
            VoxelType.UInt8   => typeof(byte),
            VoxelType.Int16   => typeof(short),
            VoxelType.UInt16  => typeof(ushort),
            VoxelType.Float32 => typeof(float),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        /// <summary>
        /// 관리 배열에서 SimpleITK Image를 생성하는 헬퍼.
        /// 배열을 GCHandle로 고정한 뒤 ImportImageFilter에 버퍼로 전달하고,
        /// 가져온 이미지를 VoxelType에 해당하는 픽셀 타입으로 Cast한 결과를 반환한다.
        /// </summary>
        internal static Image CreateImage(
            Array voxels, VoxelType type,
            Vector3i dimension, Vector3d space, Vector3d origin, Matrix3d direction)
        {
            // Null is rejected here, before ValidateVoxelArray calls voxels.GetType().
            if (voxels == null)
                throw new ArgumentNullException(nameof(voxels));

            // Validation runs before the filter is created and before the array is pinned, so a
            // bad array throws without allocating either.
            ValidateVoxelArray(voxels, type, dimension);

            using var filter = new ImportImageFilter();
            // Each dimension is cast to uint; ValidateVoxelArray has already required each to be
            // positive, so no negative value can wrap to a huge size.
            filter.SetSize(new VectorUInt32(new[]
            {
                (uint)dimension.x, (uint)dimension.y, (uint)dimension.z
            }));
            filter.SetSpacing(new VectorDouble(new[] { space.x, space.y, space.z }));
            filter.SetOrigin(new VectorDouble(new[] { origin.x, origin.y, origin.z }));
            // The direction matrix is flattened row by row, Row0 then Row1 then Row2. GetDirection
            // passes the nine values back to Matrix3d in this same order.
            filter.SetDirection(new VectorDouble(new[]
            {
                direction.Row0.x, direction.Row0.y, direction.Row0.z,
                direction.Row1.x, direction.Row1.y, direction.Row1.z,
                direction.Row2.x, direction.Row2.y, direction.Row2.z
            }));

            // Pinning stops the GC from moving the array while SimpleITK reads from its address.
            GCHandle handle = GCHandle.Alloc(voxels, GCHandleType.Pinned);
            try
            {
                IntPtr ptr = handle.AddrOfPinnedObject();
                // The buffer setter must match the element type checked earlier, since the filter
                // reads the raw pointer with that pixel width.
                switch (type)
                {
                    case VoxelType.UInt8:   filter.SetBufferAsUInt8(ptr); break;
                    case VoxelType.Int16:   filter.SetBufferAsInt16(ptr); break;
                    case VoxelType.UInt16:  filter.SetBufferAsUInt16(ptr); break;
                    case VoxelType.Float32: filter.SetBufferAsFloat(ptr); break;
                    default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }

                // Execute runs while the array is still pinned; the using disposes the imported
                // image when the method exits.
                using var imported = filter.Execute();
                // The caller receives the Cast result, not imported, which the using statement
                // disposes.
                return SimpleITK.Cast(imported, ToPixelID(type));
            }
            finally
            {
                // Runs on success and on any throw from the setters, Execute or Cast, so the
                // pinned handle is released on every path out of the try.
                handle.Free();
            }
        }

        /// <summary>
        /// Returns the image's native buffer pointer as read for the given type; type is expected
        /// to be the image's pixel type, as set by CreateImage's Cast.
        /// </summary>
        internal static IntPtr GetBuffer(Image image, VoxelType type) => type switch
        {
            VoxelType.UInt8   => image.GetBufferAsUInt8(),
            VoxelType.Int16   => image.GetBufferAsInt16(),
            VoxelType.UInt16  => image.GetBufferAsUInt16(),
            VoxelType.Float32 => image.GetBufferAsFloat(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        /// <summary>
        /// Casts SimpleITK's unsigned width, height and depth to int, mirroring the uint casts in
        /// CreateImage.
        /// </summary>
        internal static Vector3i GetDimension(Image image)
            => new Vector3i((int)image.GetWidth(), (int)image.GetHeight(), (int)image.GetDepth());

        /// <summary>
        /// Takes spacing entries 0 to 2 as x, y and z, the order CreateImage passed to SetSpacing.
        /// </summary>
        internal static Vector3d GetSpace(Image image)
        {
            VectorDouble v = image.GetSpacing();
            return new Vector3d(v[0], v[1], v[2]);
        }

        internal static Vector3d GetOrigin(Image image)
        {
            VectorDouble v = image.GetOrigin();
            return new Vector3d(v[0], v[1], v[2]);
        }

        /// <summary>
        /// Passes all nine direction entries to Matrix3d in the same order CreateImage flattened
        /// them from Row0, Row1 and Row2.
        /// </summary>
        internal static Matrix3d GetDirection(Image image)
        {
            VectorDouble v = image.GetDirection();
            return new Matrix3d(new[] { v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8] });
        }

        /// <summary>
        /// Runs three checks in order: element type, positive dimensions, then length. Each failure
        /// throws ArgumentException naming the parameter at fault.
        /// </summary>
        private static void ValidateVoxelArray(Array voxels, VoxelType type, Vector3i dimension)
        {
            Type expected = ToElementType(type);
            Type actual = voxels.GetType().GetElementType();
            if (actual != expected)
                throw new ArgumentException(
                    $"복셀 배열의 원소 타입({actual})이 VoxelType({type} → {expected})과 일치하지 않습니다.",
                    nameof(voxels));

            // The product is computed in long. For example, 2000x2000x1000 gives 4,000,000,000,
            // which would overflow int.
            long count = (long)dimension.x * dimension.y * dimension.z;
            // Any zero or negative axis is rejected; for example, 512x512x0 throws here.
            if (dimension.x <= 0 || dimension.y <= 0 || dimension.z <= 0)
                throw new ArgumentException(
                    $"볼륨 차원이 유효하지 않습니다: {dimension.x}x{dimension.y}x{dimension.z}",
                    nameof(dimension));

            // Only a shorter array is rejected. For example, a 4x4x4 volume needs 64 elements: a
            // 63-element array throws, while a 100-element array passes.
            if (voxels.LongLength < count)
                throw new ArgumentException(
                    $"복셀 배열 길이({voxels.LongLength})가 차원({dimension.x}x{dimension.y}x{dimension.z}={count})보다 작습니다.",
                    nameof(voxels));
        }
    }
}
