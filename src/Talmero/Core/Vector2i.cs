/*
 * Stores a pair of ints compared by value: == checks both fields, != negates it, and both Equals
 * overloads route through ==.
 */
using System;

namespace Talmero.Core
{
    /// <summary>
    /// 2D int vector: screen positions and (before, after) counts.
    /// </summary>
    [Serializable]
    public struct Vector2i : IEquatable<Vector2i>
    {
        public int x;
        public int y;

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Fractions are truncated toward zero: 2.9 becomes 2.
        /// </summary>
        public Vector2i(float x, float y)
        {
            // For -2.9 the cast gives -2, not -3.
            this.x = (int)x;
            this.y = (int)y;
        }

        public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);

        public bool Equals(Vector2i other) => this == other;
        /// <summary>
        /// Null or any other type fails the pattern and returns false.
        /// </summary>
        public override bool Equals(object obj) => obj is Vector2i other && this == other;
        /// <summary>
        /// Hashes the same two fields that == compares, so equal values hash alike, as dictionary
        /// keys require.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"{x} {y}";
    }
}
