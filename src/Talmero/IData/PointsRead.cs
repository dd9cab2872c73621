using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Talmero.Core;

namespace Talmero.IData
{
    /// <summary>
    /// Utility class for reading points from text file. Format of each line should be 'x y z'
    /// </summary>
    public static class PointsRead
    {
        /// <summary>
        /// Reads points from a text file where each line represents a 3D point (x, y, z).
        /// The file should have one point per line, with each component separated by whitespace, commas, or tabs.
        /// Lines that are empty or cannot be parsed as valid numbers will be skipped.
        /// </summary>
        /// <param name="filePath">The path to the text file containing the points. Cannot be null or empty.</param>
        /// <returns>A list of 3D points read from the file. Returns an empty list if the file contains no valid points or all lines fail to parse.</returns>
        /// <exception cref="ArgumentException">Thrown when filePath is null or empty.</exception>
        /// <exception cref="IOException">Thrown when the file cannot be found or read due to file system errors.</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown when the file cannot be accessed due to permission restrictions.</exception>
        /// <remarks>
        /// The method is tolerant of malformed lines - if a line cannot be parsed as valid 3D coordinates, 
        /// a warning is logged, the line is skipped and processing continues with the next line.
        /// Supports multiple delimiter types: spaces, commas, and tabs.
        /// </remarks>
        public static List<Vector3d> ReadPoints(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path cannot be null or empty.", nameof(filePath));
            }

            // The whole file is loaded into memory at once. The list is sized to the line count,
            // which is the upper bound on how many points can be read.
            var lines = File.ReadAllLines(filePath);
            List<Vector3d> points = new List<Vector3d>(lines.Length);

            for (int i = 0; i < lines.Length; i++)
            {
                // Runs of delimiters collapse because empty entries are removed. For example, "1,
                // 2\t3" yields three words, and a blank line yields zero words and is skipped.
                string[] words = lines[i].Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly three components are required. A line with a fourth value such as "1 2 3
                // 4" is rejected, not truncated.
                if (words.Length != 3)
                {
                    TalmeroDebug.LogWarning("Skipping invalid line (does not have 3 components): " + lines[i]);
                    continue;
                }

                // Values are parsed with the invariant culture, as PointsWrite writes them, so the
                // decimal separator is always a period regardless of the current culture.
                if (double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y) && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
                {
                    points.Add(new Vector3d(x, y, z));
                }
                else
                {
                    TalmeroDebug.LogWarning("Skipping invalid line (non-numeric values): " + lines[i]);
                }
            }

            return points;
        }
    }
}
