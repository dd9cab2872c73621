/*
 * Value-type 3D double vector with the arithmetic, products, distances and normalisation the
 * geometry code uses. Normalize and the indexer setter change the vector in place, while the other
 * members return new values. EpsilonEqual is the tolerant comparison, and == is exact.
 */
using System;

namespace Talmero.Core
{
    /// <summary>
    /// 3D double vector. Sequential and blittable: it crosses the native boundary by value.
    /// </summary>
    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Lengths at or below this count as zero in Normalized and Normalize, so neither divides
        /// by a near-zero length.
        /// </summary>
        private const double Epsilon = 1e-12;

        /// <summary>
        /// All three components take the value.
        /// </summary>
        public Vector3d(double value) : this(value, value, value) { }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        /// <summary>
        /// Squaring double.MaxValue overflows, so this vector's Length and LengthSquared are
        /// positive infinity, and narrowing it to Vector3f gives infinite components.
        /// </summary>
        public static Vector3d Max => new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
        public static Vector3d One => new Vector3d(1, 1, 1);
        public static Vector3d AxisX => new Vector3d(1, 0, 0);
        public static Vector3d AxisY => new Vector3d(0, 1, 0);
        public static Vector3d AxisZ => new Vector3d(0, 0, 1);
        public static Vector3d AxisYm => new Vector3d(0, -1, 0);
        public static Vector3d AxisZm => new Vector3d(0, 0, -1);

        /// <summary>
        /// The tolerance is absolute and per component, so the accepted region is a box: a
        /// difference of epsilon on all three axes passes although its distance is epsilon times
        /// the square root of three.
        /// </summary>
        public bool EpsilonEqual(Vector3d v, double epsilon)
            => Math.Abs(x - v.x) <= epsilon && Math.Abs(y - v.y) <= epsilon && Math.Abs(z - v.z) <= epsilon;

        /// <summary>
        /// 0 is x, 1 is y, any other index is z.
        /// </summary>
        public double this[int index]
        {
            get => index == 0 ? x : index == 1 ? y : z;
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else z = value;
            }
        }

        public double Length => Math.Sqrt(x * x + y * y + z * z);
        public double LengthSquared => x * x + y * y + z * z;

        /// <summary>
        /// A vector shorter than the epsilon normalises to zero instead of to NaN.
        /// </summary>
        public Vector3d Normalized
        {
            get
            {
                double length = Length;
                return length > Epsilon ? new Vector3d(x / length, y / length, z / length) : Zero;
            }
        }

        /// <summary>
        /// Changes the vector itself and returns the length it had before. For example, (3, 4, 0)
        /// becomes (0.6, 0.8, 0) and returns 5, while a vector under the threshold becomes Zero but
        /// still reports its tiny length.
        /// </summary>
        public double Normalize()
        {
            double length = Length;
            this = length > Epsilon ? new Vector3d(x / length, y / length, z / length) : Zero;
            return length;
        }

        public double Dot(Vector3d v) => x * v.x + y * v.y + z * v.z;
        public double Dot(ref Vector3d v) => x * v.x + y * v.y + z * v.z;
        public static double Dot(Vector3d a, Vector3d b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static double Dot(ref Vector3d a, ref Vector3d b) => a.x * b.x + a.y * b.y + a.z * b.z;

        /// <summary>
        /// Right-handed component formula: AxisX crossed with AxisY gives (0*0 - 0*1, 0*0 - 1*0,
        /// 1*1 - 0*0) = AxisZ. Swapping the operands negates the result.
        /// </summary>
        public Vector3d Cross(Vector3d v) => Cross(ref this, ref v);
        public static Vector3d Cross(Vector3d a, Vector3d b) => Cross(ref a, ref b);
        public static Vector3d Cross(ref Vector3d a, ref Vector3d b)
            => new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>
        /// Parallel or zero inputs have a zero cross product, which Normalized turns into Zero
        /// instead of NaN.
        /// </summary>
        public Vector3d UnitCross(Vector3d v) => Cross(v).Normalized;

        public double Distance(Vector3d v) => (this - v).Length;
        public double Distance(ref Vector3d v) => (this - v).Length;
        public double DistanceSquared(in Vector3d v) => (this - v).LengthSquared;

        /// <summary>
        /// Angle between two vectors in degrees, 0..180.
        /// </summary>
        public static double AngleDegree(Vector3d a, Vector3d b)
        {
            double cos = Dot(a.Normalized, b.Normalized);
            // Both inputs are normalised first, so their lengths do not matter. Rounding can push
            // the cosine just past ±1, where Math.Acos gives NaN, so it is clamped. AxisX and
            // AxisY give acos(0) = 90 degrees, and so does a zero input.
            return Math.Acos(Math.Clamp(cos, -1.0, 1.0)) * (180.0 / Math.PI);
        }

        /// <summary>
        /// t is not clamped: 0 gives a, 1 gives b, 0.5 gives the midpoint, and values outside 0..1
        /// extrapolate along the line.
        /// </summary>
        public static Vector3d Lerp(in Vector3d a, in Vector3d b, double t) => a + (b - a) * t;

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.x, -a.y, -a.z);
        public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a.x * d, a.y * d, a.z * d);
        public static Vector3d operator *(double d, Vector3d a) => new Vector3d(a.x * d, a.y * d, a.z * d);
        public static Vector3d operator /(Vector3d a, double d) => new Vector3d(a.x / d, a.y / d, a.z / d);

        public static bool operator ==(Vector3d a, Vector3d b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.x, v.y, v.z);
        /// <summary>
        /// Explicit because each component is rounded to float; magnitudes beyond float range
        /// become infinity.
        /// </summary>
        public static explicit operator Vector3f(Vector3d v) => new Vector3f((float)v.x, (float)v.y, (float)v.z);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d other && this == other;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"{x} {y} {z}";
    }
}
