namespace Talmero.Core
{
    /// <summary>
    /// A Vector3 triangle
    /// </summary>
    public struct Triangle3f
    {
        public Vector3f v1, v2, v3;

        public Triangle3f(Vector3f _v1, Vector3f _v2, Vector3f _v3)
        {
            v1 = _v1; v2 = _v2; v3 = _v3;
        }


        /// <summary>
        /// Triangle vertex by index
        /// </summary>
        public Vector3f this[int key] {
            // 0 and 1 pick v1 and v2. Any other key maps to v3.
            get { return (key == 0) ? v1 : ((key == 1) ? v2 : v3); }
            set {
                if (key == 0) v1 = value;
                else if (key == 1) v2 = value;
                else v3 = value;
            }
        }

        /// <summary>
        /// Get position defined by barycentric coordinates bary0/bary1/bary2
        /// </summary>
        /// <returns></returns>
        public Vector3f PointAt(float bary0, float bary1, float bary2)
        {
            // Weights are not normalized; if they do not sum to 1, the result is scaled about the
            // origin.
            return (bary0 * v1) + (bary1 * v2) + (bary2 * v3);
        }

        /// <summary>
        /// Get position defined by barycentric coordinates bary.x/bary.y/bary.z
        /// </summary>
        public Vector3f PointAt(Vector3f bary)
        {
            return (bary.x * v1) + (bary.y * v2) + (bary.z * v3);
        }

        /// <summary>
        /// given cartesian point in plane of triangle, return barycentric coords wrt triangle
        /// </summary>
        public Vector3f BarycentricCoords(Vector3f point)
        {
            // Solved in double through Triangle3, then narrowed to float, so the coordinates carry
            // float rounding.
            return (Vector3f)Triangle3.BarycentricCoords((Vector3d)point, (Vector3d)v1, (Vector3d)v2, (Vector3d)v3);
        }
    }
}
