using System;
using System.IO;

namespace Talmero.IData
{
    /// <summary>
    /// 볼륨 파일 또는 DICOM 시리즈 읽기를 제공하는 정적 진입점입니다.
    /// </summary>
    public static class VolumeReader
    {
        /// <summary>
        /// 경로의 형식(파일 확장자 또는 디렉토리)을 보고 적절한 리더를 선택하여 볼륨을 불러옵니다.
        /// 지원 하는 형식은 Nifti 형식 또는 Dicom 형식 이며 경로가 디렉토리인 경우에 Dicom입니다.
        /// </summary>
        public static IVolume ReadVolume(string path)
        {
            // A directory is always treated as a DICOM series, whatever its name.
            if (Directory.Exists(path))
                return ReadDicomSeries(path);

            // The check is case-insensitive. Any other extension, including a bare ".gz", is
            // rejected.
            if (path.EndsWith(".nii", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".nii.gz", StringComparison.OrdinalIgnoreCase))
            {
                return new NiftiRead().Read(path);
            }

            throw new NotSupportedException($"지원하지 않는 볼륨 형식입니다: {path}");
        }

        /// <summary>
        /// DICOM 폴더 경로로부터 볼륨을 읽습니다.
        /// </summary>
        public static IVolume ReadDicomSeries(string directory)
        {
            return new DicomSeriesRead().ReadDirectory(directory);
        }
    }
}
