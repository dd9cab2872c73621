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
