/*
 * Plain 2D double vector with a dot product and component-wise subtraction; the fields are public
 * and the operator returns a new value.
 */
using System;

namespace Talmero.Core
{
    /// <summary>
    /// 2D double vector.
    /// </summary>
    [Serializable]
    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double Dot(Vector2d v) => x * v.x + y * v.y;

        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.x - b.x, a.y - b.y);

        public override string ToString() => $"{x} {y}";
    }
}
