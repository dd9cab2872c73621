using System;
using Talmero.Core;

namespace Talmero.IData
{
    /// <summary>
    /// 레이블맵(볼륨) 쓰기 인터페이스.
    /// </summary>
    public interface IVolumeWrite
    {
        /// <summary>볼륨을 파일로 기록한다.</summary>
        void Write(string path, IVolume volume);
    }

    /// <summary>
    /// 복셀 볼륨 인터페이스
    /// Direction: 3x3 방향 행렬
    /// </summary>
    public interface IVolume : IDisposable
    {
        // 메타 정보 (모두 SimpleITK에서 읽었던 값)
        VoxelType VoxelType { get; }
        /// <summary>
        /// Voxel counts along x, y and z.
        /// </summary>
        Vector3i Dimension { get; }
        Vector3d Space { get; }               // 물리적 voxel 크기 (mm)
        Vector3d Scale { get; }
        Vector3d Origin { get; }
        Matrix3d Direction { get; }

        /// <summary>
        /// Expected to equal the product of the three Dimension values.
        /// </summary>
        long VoxelCount { get; }

        // Raw buffer 접근 (P/Invoke 용)
        long BufferByteLength { get; }// 바이트 단위 길이
        /// <summary>
        /// The pointer is valid only until Dispose.
        /// </summary>
        IntPtr RawBuffer { get; }     // 관리 메모리에 고정된 핀 핸들 포인터

        // 관리 배열로 복사 받기
        void CopyVoxelsTo(Array destination);
    }
}
