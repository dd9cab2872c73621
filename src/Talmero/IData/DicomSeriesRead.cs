/*
 * Builds a 3D volume from a directory of DICOM slice files. It first asks GDCM, through SimpleITK,
 * for the series file list. If GDCM returns nothing, it groups the readable files by Series
 * Instance UID itself and keeps the largest group. That group is ordered by each slice's position
 * along the slice normal. The chosen file list goes to ImageSeriesReader, and the resulting image
 * is wrapped as a TalmeroVolume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using itk.simple;
using Talmero.Core;
using Talmero.IData.Volume;

namespace Talmero.IData
{
    /// <summary>
    /// 디렉토리의 DICOM 시리즈(.dcm 계열)를 읽어 3D 볼륨으로 반환한다.
    /// GDCM이 비표준 .dcm 시리즈(단순 경로명/PHANTOM 등)를 인식하지 못하면
    /// Series UID로 자체 그룹화하고 ImagePosition(Patient)으로 정렬한다.
    /// </summary>
    public class DicomSeriesRead
    {
        /// <summary>
        /// Per-file header data gathered by CollectAndSortSlices. SeriesUid stays null when tag
        /// 0020|000e is absent.
        /// </summary>
        private sealed class SliceInfo
        {
            public string Path;
            public string SeriesUid;
            /// <summary>
            /// Signed distance of the slice along its own normal. It stays 0 when position or
            /// orientation tags are missing, so such slices sort together at 0.
            /// </summary>
            public double SortPosition;
        }

        public IVolume ReadDirectory(string directory)
        {
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException("디렉토리를 찾을 수 없습니다: " + directory);
            }

            // GDCM's own series detection is tried first; an empty list triggers the fallback
            // grouping below.
            VectorString names = ImageSeriesReader.GetGDCMSeriesFileNames(directory);
            if (names.Count == 0)
            {
                // GDCM 휴리스틱이 비표준 시리즈/Pixel 누락 슬라이스를 걸러냈을 수 있으므로
                // Series UID 기준 가장 큰 그룹을 위치순으로 다시 구성한다.
                names = new VectorString();
                foreach (string name in CollectAndSortSlices(directory))
                {
                    names.Add(name);
                }
            }

            // The reader is disposed after Execute. The returned TalmeroVolume is built from the
            // Image it produced.
            using (ImageSeriesReader reader = new ImageSeriesReader())
            {
                reader.SetFileNames(names);
                Image image = reader.Execute();
                return new TalmeroVolume(image);
            }
        }

        /// <summary>
        /// Reads only the header of every file in the directory, without recursing into
        /// subdirectories. Any file whose header read or tag parse throws is skipped. Returns the
        /// paths of the largest Series UID group sorted by SortPosition ascending, or throws
        /// InvalidDataException when no file could be read.
        /// </summary>
        private static List<string> CollectAndSortSlices(string directory)
        {
            List<SliceInfo> slices = new List<SliceInfo>();
            using (ImageFileReader reader = new ImageFileReader())
            {
                // One ImageFileReader is reused for all files. SetFileName followed by
                // ReadImageInformation replaces the metadata each time.
                foreach (string file in Directory.EnumerateFiles(directory))
                {
                    try
                    {
                        reader.SetFileName(file);
                        reader.ReadImageInformation();

                        var info = new SliceInfo { Path = file };
                        if (reader.HasMetaDataKey("0020|000e"))
                        {
                            info.SeriesUid = reader.GetMetaData("0020|000e").Trim();
                        }
                        // Both Image Position (Patient) and Image Orientation (Patient) are
                        // needed: position alone cannot be projected without the normal. An
                        // orientation with fewer than six values throws here, and the file is
                        // skipped by the catch.
                        if (reader.HasMetaDataKey("0020|0032") && reader.HasMetaDataKey("0020|0037"))
                        {
                            double[] position = ParseDoubles(reader.GetMetaData("0020|0032"));
                            double[] orientation = ParseDoubles(reader.GetMetaData("0020|0037"));
                            Vector3d row = new Vector3d(orientation[0], orientation[1], orientation[2]);
                            Vector3d col = new Vector3d(orientation[3], orientation[4], orientation[5]);
                            // Cross product of the row and column direction cosines gives the
                            // slice normal.
                            Vector3d normal = new Vector3d(
                                row.y * col.z - row.z * col.y,
                                row.z * col.x - row.x * col.z,
                                row.x * col.y - row.y * col.x);
                            // Dot product of position and normal. Example: orientation 1\0\0\0\1\0
                            // gives normal (0,0,1), so position -100\-100\35 yields SortPosition
                            // 35.
                            info.SortPosition = position[0] * normal.x + position[1] * normal.y + position[2] * normal.z;
                        }
                        slices.Add(info);
                    }
                    catch
                    {
                        // 이미지가 아닌 파일은 건너뛴다.
                    }
                }
            }

            if (slices.Count == 0)
            {
                throw new InvalidDataException("디렉토리에서 DICOM 시리즈를 찾지 못했습니다: " + directory);
            }

            // Files without a Series UID are grouped under the empty string. GroupBy keeps
            // first-appearance order and OrderByDescending is stable, so among equally large
            // groups the one met first in enumeration order wins.
            return slices
                .GroupBy(s => s.SeriesUid ?? "")
                .OrderByDescending(g => g.Count())
                .First()
                .OrderBy(s => s.SortPosition)
                .Select(s => s.Path)
                .ToList();
        }

        /// <summary>
        /// Splits a DICOM multi-valued string on backslashes and parses each value with the
        /// invariant culture. Example: "1\0\0" gives {1,0,0}. A non-numeric value throws
        /// FormatException, which the caller's catch turns into a skipped file.
        /// </summary>
        private static double[] ParseDoubles(string value)
        {
            string[] parts = value.Trim().Split('\\');
            double[] result = new double[parts.Length];
            for (int i = 0; i < parts.Length; ++i)
            {
                result[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            }
            return result;
        }
    }
}
