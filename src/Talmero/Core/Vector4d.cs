using System;

namespace Talmero.Core
{
    /// <summary>
    /// 4D double vector: homogeneous points and material vectors.
    /// </summary>
    [Serializable]
    public struct Vector4d
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Vector4d(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// w is 0: a direction, not a point.
        /// </summary>
        public Vector4d(Vector3d v) : this(v.x, v.y, v.z, 0) { }

        public double LengthSquared => x * x + y * y + z * z + w * w;

        public override string ToString() => $"{x} {y} {z} {w}";
    }
}
