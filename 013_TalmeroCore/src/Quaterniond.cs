using System;

namespace Talmero.Core
{
    /// <summary>
    /// Rotation as a unit quaternion (x, y, z, w).
    /// </summary>
    [Serializable]
    public struct Quaterniond
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Quaterniond(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public override string ToString() => $"{x} {y} {z} {w}";
    }
}
