/*
 * Single-precision counterpart of Vector3d with a smaller set of members: length, normalisation,
 * distance, interpolation and exact equality. Conversions to and from the double type are defined
 * on Vector3d.
 */
using System;

namespace Talmero.Core
{
    /// <summary>
    /// 3D float vector, the native engine's render-buffer element.
    /// </summary>
    [Serializable]
    public struct Vector3f : IEquatable<Vector3f>
    {
        public float x;
        public float y;
        public float z;

        public Vector3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float Length => MathF.Sqrt(x * x + y * y + z * z);

        public Vector3f Normalized
        {
            get
            {
                float length = Length;
                // The threshold is 1e-6f, coarser than Vector3d's 1e-12; shorter vectors give all
                // zeros instead of NaN or oversized components.
                return length > 1e-6f ? new Vector3f(x / length, y / length, z / length) : new Vector3f(0, 0, 0);
            }
        }

        public float Distance(ref Vector3f v) => (this - v).Length;

        /// <summary>
        /// Not clamped: t of 0.5 between (0, 0, 0) and (2, 4, 6) gives (1, 2, 3), and t outside
        /// 0..1 extrapolates.
        /// </summary>
        public static Vector3f Lerp(Vector3f a, Vector3f b, float t) => a + (b - a) * t;

        public static Vector3f operator +(Vector3f a, Vector3f b) => new Vector3f(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3f operator -(Vector3f a, Vector3f b) => new Vector3f(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3f operator *(Vector3f a, float f) => new Vector3f(a.x * f, a.y * f, a.z * f);
        public static Vector3f operator *(float f, Vector3f a) => new Vector3f(a.x * f, a.y * f, a.z * f);

        /// <summary>
        /// Exact float comparison with no tolerance.
        /// </summary>
        public static bool operator ==(Vector3f a, Vector3f b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3f a, Vector3f b) => !(a == b);

        public bool Equals(Vector3f other) => this == other;
        public override bool Equals(object obj) => obj is Vector3f other && this == other;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"{x} {y} {z}";
    }
}
