using System;

namespace Talmero.Core
{
    /// <summary>
    /// Axis-aligned box between two corners. Sequential: the native engine returns it by value.
    /// </summary>
    [Serializable]
    public struct AxisAlignedBox3d
    {
        public Vector3d Min;
        public Vector3d Max;

        public AxisAlignedBox3d(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax)
        {
            Min = new Vector3d(xmin, ymin, zmin);
            Max = new Vector3d(xmax, ymax, zmax);
        }

        public AxisAlignedBox3d(Vector3d min, Vector3d max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// The box of a single point.
        /// </summary>
        public AxisAlignedBox3d(Vector3d point) : this(point, point) { }

        /// <summary>
        /// Min above Max on every axis, so the first Contain makes it the box of that point.
        /// </summary>
        public static AxisAlignedBox3d Empty => new AxisAlignedBox3d(Vector3d.Max, -Vector3d.Max);

        public double Width => Max.x - Min.x;
        public double Height => Max.y - Min.y;
        public double Depth => Max.z - Min.z;

        /// <summary>
        /// Corner i takes Max on x for bit 1, on y for bit 2 and on z for bit 4, else Min.
        /// </summary>
        public Vector3d Corner(int i)
            => new Vector3d((i & 1) != 0 ? Max.x : Min.x, (i & 2) != 0 ? Max.y : Min.y, (i & 4) != 0 ? Max.z : Min.z);

        /// <summary>
        /// Grows the box to hold the point.
        /// </summary>
        public void Contain(ref Vector3d v)
        {
            Min = new Vector3d(Math.Min(Min.x, v.x), Math.Min(Min.y, v.y), Math.Min(Min.z, v.z));
            Max = new Vector3d(Math.Max(Max.x, v.x), Math.Max(Max.y, v.y), Math.Max(Max.z, v.z));
        }

        public Vector3d Diagonal => Max - Min;
        public Vector3d Extents => (Max - Min) * 0.5;
        public Vector3d Center => (Min + Max) * 0.5;

        /// <summary>
        /// The longest side.
        /// </summary>
        public double MaxDim => Math.Max(Max.x - Min.x, Math.Max(Max.y - Min.y, Max.z - Min.z));

        public override string ToString() => $"[{Min}] - [{Max}]";
    }
}
