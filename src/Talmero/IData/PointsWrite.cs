using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Talmero.Core;

namespace Talmero.IData
{
    /// <summary>
    /// Utility class for writing points to text file. Format of each line is 'x y z'
    /// </summary>
    public static class PointsWrite
    {
        /// <summary>
        /// Writes the specified collection of 3D points to the provided <see
        /// cref="StreamWriter"/>.
        /// </summary>
        /// <remarks>The method writes each point as a line of the form 'x y z' using invariant-culture
        /// <see cref="double"/> formatting. If <paramref name="points"/> is null, the
        /// method returns without writing anything.</remarks>
        /// <param name="writer">The stream writer to which the points will be written. Must not be null.</param>
        /// <param name="points">The collection of 3D points to write. If null, no data is written.</param>
        public static void Write(StreamWriter writer, IEnumerable<Vector3d> points)
        {
            // A null point collection writes nothing and logs nothing. The writer is not
            // null-checked.
            if (points == null)
            {
                return;
            }

            foreach (var p in points)
            {
                // Each value uses the invariant culture, so the decimal separator is always a
                // period regardless of the current culture.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", p.x, p.y, p.z));
            }
        }

        /// <summary>
        /// Writes the given collection of 3D points to a file at the specified path.
        /// </summary>
        /// <remarks>If points is null, a warning is logged and no file is written. Each point is
        /// written on a separate line in the file.</remarks>
        /// <param name="path">The full path to the file where the points will be written. Must be a valid file path and accessible for
        /// writing.</param>
        /// <param name="points">The collection of 3D points to write to the file. If null, nothing is written.</param>
        public static void Write(string path, IEnumerable<Vector3d> points)
        {
            // The null check comes before the StreamWriter is created, so a null collection leaves
            // any existing file untouched.
            if (points == null)
            {
                TalmeroDebug.LogWarning("PointsWrite: points is null.");
                return;
            }

            // StreamWriter creates the file or replaces it. Disposing it flushes and closes the
            // file.
            using (var writer = new StreamWriter(path))
            {
                Write(writer, points);
            }
        }

        /// <summary>
        /// Writes the specified collection of 3D points to the provided <see cref="StreamWriter"/>, including
        /// optional header and footer text.
        /// </summary>
        /// <remarks>Header and footer lines are written before and after the points, respectively. If
        /// either <paramref name="heads"/> or <paramref name="tails"/> contains null elements, those entries are
        /// skipped. The method does not flush or close the <paramref name="writer"/>.</remarks>
        /// <param name="writer">The <see cref="StreamWriter"/> to which the 3D points and optional header/footer lines will be written. Cannot
        /// be null.</param>
        /// <param name="points">The collection of 3D points to write. If null, no data is written.</param>
        /// <param name="heads">An optional array of strings to write as header lines before the points. Null array is allowed and ignored.</param>
        /// <param name="tails">An optional array of strings to write as footer lines after the points. Null array is allowed and ignored.</param>
        public static void WriteWithText(StreamWriter writer, IEnumerable<Vector3d> points, string[] heads, string[] tails)
        {
            // A null writer returns silently, unlike Write(StreamWriter, ...), which would throw
            // on the first point.
            if (writer == null)
            {
                return;
            }

            // A null point collection suppresses the header and footer as well. An empty
            // collection still writes both.
            if (points == null)
            {
                return;
            }

            if (heads != null)
            {
                foreach (var h in heads)
                {
                    // Individual null header lines are skipped, so no blank line is written in
                    // their place.
                    if (h == null) continue;
                    writer.WriteLine(h);
                }
            }

            // The order is header lines, then points, then footer lines. Readers of these files
            // rely on that order.
            Write(writer, points);

            if (tails != null)
            {
                foreach (var t in tails)
                {
                    // Individual null footer lines are skipped.
                    if (t == null) continue;
                    writer.WriteLine(t);
                }
            }
        }

        /// <summary>
        /// Writes the specified collection of 3D points to a file at the given path, including optional header and
        /// footer lines.
        /// </summary>
        /// <remarks>If points is null, the method logs a warning and does not write to the file. Header
        /// and footer lines are written before and after the points, respectively.</remarks>
        /// <param name="path">The full path of the file to which the points will be written. Cannot be null or empty.</param>
        /// <param name="points">The collection of 3D points to write to the file. If null, a warning is logged and no data is written.</param>
        /// <param name="heads">An array of strings to write as header lines before the points. Can be null or empty if no header is required.</param>
        /// <param name="tails">An array of strings to write as footer lines after the points. Can be null or empty if no footer is required.</param>
        public static void WriteWithText(string path, IEnumerable<Vector3d> points, string[] heads, string[] tails)
        {
            // The null check comes before the file is opened, so no file is created or replaced.
            if (points == null)
            {
                TalmeroDebug.LogWarning("PointsWrite: points is null.");
                return;
            }

            using (var writer = new StreamWriter(path))
            {
                WriteWithText(writer, points, heads, tails);
            }
        }

        /// <summary>
        /// Writes the specified collection of 3D points to a file at the given path, including a header and footer
        /// string.
        /// </summary>
        /// <remarks>If the points collection is null, the method logs a warning and does not write to
        /// the file. The header and footer strings are written immediately before and after the points,
        /// respectively.</remarks>
        /// <param name="path">The file system path where the point data will be written. Must not be null or empty.</param>
        /// <param name="points">The collection of 3D points to write to the file. If null, a warning is logged and no data is written.</param>
        /// <param name="head">An optional string to write at the beginning of the file, immediately before the points.</param>
        /// <param name="tail">An optional string to write at the end of the file, immediately after the points.</param>
        public static void WriteWithText(string path, IEnumerable<Vector3d> points, string head, string tail)
        {
            // A null head or tail becomes a one-element array holding null, which the inner method
            // skips. Passing null therefore writes no header or footer line.
            WriteWithText(path, points, new string[] { head }, new string[] { tail });
        }
    }
}
