/*
 * Integer 3D vector with indexed component access, scaling and exact equality. Equals and
 * GetHashCode both use all three components, so it can serve as a dictionary or hash-set key.
 */
using System;

namespace Talmero.Core
{
    /// <summary>
    /// 3D int vector: grid cells and face vertex triples.
    /// </summary>
    [Serializable]
    public struct Vector3i : IEquatable<Vector3i>
    {
        public int x;
        public int y;
        public int z;

        public Vector3i(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3i One => new Vector3i(1, 1, 1);

        /// <summary>
        /// 0 is x, 1 is y, any other index is z.
        /// </summary>
        public int this[int index]
        {
            get => index == 0 ? x : index == 1 ? y : z;
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else z = value;
            }
        }

        /// <summary>
        /// Scales each component by the same factor; One times 3 gives (3, 3, 3).
        /// </summary>
        public static Vector3i operator *(Vector3i a, int d) => new Vector3i(a.x * d, a.y * d, a.z * d);

        public static bool operator ==(Vector3i a, Vector3i b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3i a, Vector3i b) => !(a == b);

        public bool Equals(Vector3i other) => this == other;
        public override bool Equals(object obj) => obj is Vector3i other && this == other;
        /// <summary>
        /// Combines the same three components that == compares, so equal vectors hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"{x} {y} {z}";
    }
}
