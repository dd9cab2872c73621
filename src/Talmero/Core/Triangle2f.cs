/*
 * Plain 2D single-precision triangle holding three corner points.
 */
namespace Talmero.Core
{
    public struct Triangle2f
    {
        public Vector2f v1, v2, v3;

        /// <summary>
        /// Indices other than 0 and 1 read and write v3.
        /// </summary>
        public Vector2f this[int index] {
            get { return (index == 0) ? v1 : ((index == 1) ? v2 : v3); }
            set {
                if (index == 0) v1 = value;
                else if (index == 1) v2 = value;
                else v3 = value;
            }
        }

        public Triangle2f(Vector2f _v1, Vector2f _v2, Vector2f _v3)
        {
            v1 = _v1; v2 = _v2; v3 = _v3;
        }
    }
}
