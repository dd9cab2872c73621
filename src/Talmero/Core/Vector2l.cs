/*
 * Holds a pair of 64-bit integer components with vector arithmetic, component-wise equality,
 * hashing, x-then-y ordering and space-separated text output. Every float and double product or
 * quotient is turned back into whole numbers by the floating-point constructors, which cast each
 * component to long.
 */
using Newtonsoft.Json;

namespace Talmero.Core
{
    public struct Vector2l
    {
        public long x;
        public long y;

        /// <summary>
        /// Only index 0 selects x; every other index, including negative ones such as -1 or 7,
        /// reads or writes y, with no range check.
        /// </summary>
        public long this[int index]
        {
            get
            {
                if (index == 0) return x;
                return y;
            }
            set
            {
                if (index == 0) x = value;
                else y = value;
            }
        }

        public Vector2l(int _a, int _b)
        {
            x = _a;
            y = _b;
        }

        public Vector2l(long _a, long _b)
        {
            x = _a;
            y = _b;
        }

        /// <summary>
        /// Each cast truncates toward zero, so (2.9f, -2.9f) becomes (2, -2).
        /// </summary>
        public Vector2l(float _a, float _b)
        {
            x = (long) _a;
            y = (long) _b;
        }

        public Vector2l(double _a, double _b)
        {
            x = (long) _a;
            y = (long) _b;
        }

        public Vector2l(Vector2l other)
        {
            x = other.x;
            y = other.y;
        }

        public Vector2l(ref Vector2l other)
        {
            x = other.x;
            y = other.y;
        }

        public static Vector2l Zero => new Vector2l(0, 0);

        public static Vector2l One => new Vector2l(1, 1);
        /// <summary>
        /// Both extreme-value properties build a new vector on each access.
        /// </summary>
        public static Vector2l Max => new Vector2l(long.MaxValue, long.MaxValue);
        public static Vector2l Min => new Vector2l(long.MinValue, long.MinValue);

        #region operate

        public static Vector2l operator +(Vector2l a, Vector2l b) { return new Vector2l(a.x + b.x, a.y + b.y); }

        public static Vector2l operator -(Vector2l a) { return new Vector2l(-a.x, -a.y); }

        public static Vector2l operator -(Vector2l a, Vector2l b) { return new Vector2l(a.x - b.x, a.y - b.y); }

        public static Vector2l operator *(int d, Vector2l a) { return new Vector2l(a.x * d, a.y * d); }

        public static Vector2l operator *(Vector2l a, int d) { return new Vector2l(a.x * d, a.y * d); }

        public static Vector2l operator *(long d, Vector2l a) { return new Vector2l(a.x * d, a.y * d); }

        public static Vector2l operator *(Vector2l a, long d) { return new Vector2l(a.x * d, a.y * d); }

        /// <summary>
        /// The long components are converted to float before multiplying, so large values lose
        /// precision; (3, 5) * 0.5f gives (1.5, 2.5), which truncates to (1, 2).
        /// </summary>
        public static Vector2l operator *(float d, Vector2l a) { return new Vector2l(a.x * d, a.y * d); }

        public static Vector2l operator *(Vector2l a, float d) { return new Vector2l(a.x * d, a.y * d); }

        public static Vector2l operator *(double d, Vector2l a) { return new Vector2l(a.x * d, a.y * d); }

        public static Vector2l operator *(Vector2l a, double d) { return new Vector2l(a.x * d, a.y * d); }

        /// <summary>
        /// Integer division truncates toward zero, so (7, -7) / 2 gives (3, -3); a zero divisor
        /// throws DivideByZeroException.
        /// </summary>
        public static Vector2l operator /(Vector2l a, int d) { return new Vector2l(a.x / d, a.y / d); }

        public static Vector2l operator /(Vector2l a, long d) { return new Vector2l(a.x / d, a.y / d); }

        public static Vector2l operator /(Vector2l a, float d) { return new Vector2l(a.x / d, a.y / d); }

        public static Vector2l operator /(Vector2l a, double d) { return new Vector2l(a.x / d, a.y / d); }

        public static bool operator ==(Vector2l lhs, Vector2l rhs) { return (lhs.x == rhs.x) && (lhs.y == rhs.y); }

        public static bool operator !=(Vector2l lhs, Vector2l rhs) { return (lhs.x != rhs.x) || (lhs.y != rhs.y); }

        /// <summary>
        /// Combines x first and then y through a multiply-and-xor chain, so swapping the components
        /// usually gives a different hash; unchecked lets the products wrap and the large constant
        /// convert to int.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = (int) 2166136261;
                hash = (hash * 16777619) ^ x.GetHashCode();
                hash = (hash * 16777619) ^ y.GetHashCode();
                return hash;
            }
        }

        public override bool Equals(object obj) { return obj is Vector2l other && this == other; }

        public bool Equals(Vector2l other) { return (x == other.x) && (y == other.y); }

        /// <summary>
        /// Orders by x first and uses y only to break ties, so (1, 9) sorts before (2, 0) and
        /// yields -1.
        /// </summary>
        public int CompareTo(Vector2l other)
        {
            if (x != other.x)
                return x < other.x ? -1 : 1;
            if (y != other.y)
                return y < other.y ? -1 : 1;
            return 0;
        }

        public override string ToString() { return string.Format("{0} {1}", x, y); }

        /// <summary>
        /// Applies the format to each component separately, so "D3" on (3, 5) gives "003 005".
        /// </summary>
        public string ToString(string fmt) { return string.Format("{0} {1}", x.ToString(fmt), y.ToString(fmt)); }

        #endregion
    }
}
