using System;

namespace Talmero.Core
{
    /// <summary>
    /// Axis-aligned 2D box between two corners.
    /// </summary>
    [Serializable]
    public struct AxisAlignedBox2d
    {
        public Vector2d Min;
        public Vector2d Max;

        public AxisAlignedBox2d(Vector2d min, Vector2d max)
        {
            Min = min;
            Max = max;
        }

        public double Width => Max.x - Min.x;
        public double Height => Max.y - Min.y;
    }

    /// <summary>
    /// Axis-aligned 2D box between two corners, in floats.
    /// </summary>
    [Serializable]
    public struct AxisAlignedBox2f
    {
        public Vector2f Min;
        public Vector2f Max;

        public float Width => Max.x - Min.x;
        public float Height => Max.y - Min.y;
    }
}
