using System;

namespace Talmero.Core
{
    /// <summary>
    /// Scalar helpers shared by the geometry types.
    /// </summary>
    public static class TalmeroMath
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;

        public static bool EpsilonEqual(double a, double b, double epsilon) => Math.Abs(a - b) <= epsilon;

        public static bool InRange(double value, double min, double max) => value >= min && value <= max;

        public static float Lerp(float a, float b, float t) => a + (b - a) * t;

        /// <summary>
        /// True when (a0, a1) and (b0, b1) hold the same two values in either order.
        /// </summary>
        public static bool SamePairUnordered(int a0, int a1, int b0, int b1)
            => (a0 == b0 && a1 == b1) || (a0 == b1 && a1 == b0);

        public static void MinMax(double a, double b, double c, out double min, out double max)
        {
            min = Math.Min(a, Math.Min(b, c));
            max = Math.Max(a, Math.Max(b, c));
        }
    }
}
