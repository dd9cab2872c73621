using System;

namespace Talmero.IData
{
    /// <summary>
    /// 볼륨 저장을 제공하는 정적 진입점입니다.
    /// </summary>
    public static class VolumeWriter
    {
        /// <summary>
        /// path 확장자를 보고 적절한 writer를 선택합니다.
        /// 현재는 .nii / .nii.gz 만 지원합니다.
        /// </summary>
        public static void WriteVolume(string path, IVolume volume)
        {
            // The NIfTI writer decides on compression from the ".gz" suffix, so ".nii.gz" gets
            // compressed and ".nii" does not.
            if (path.EndsWith(".nii", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".nii.gz", StringComparison.OrdinalIgnoreCase))
            {
                new NiftiWrite().Write(path, volume);
                return;
            }

            throw new NotSupportedException($"지원하지 않는 볼륨 저장 형식입니다: {path}");
        }
    }
}
