// Stand-in for the Unity engine (see README.md): the Unity.Mathematics vector and functions the
// code calls, computed for real, component by component.
using System;
using System.Globalization;

#pragma warning disable CS8981 // math is the engine package's name.

namespace Unity.Mathematics
{
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(float v) => new float3(v, v, v);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

        public bool Equals(float3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        public override bool Equals(object obj) => obj is float3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
    }

    public static class math
    {
        public static float min(float a, float b) => Math.Min(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));

        /// <summary>
        /// The largest and the smallest component.
        /// </summary>
        public static float cmax(float3 v) => max(max(v.x, v.y), v.z);
        public static float cmin(float3 v) => min(min(v.x, v.y), v.z);

        public static float3 clamp(float3 v, float3 a, float3 b) => max(a, min(b, v));
        public static float saturate(float v) => Math.Clamp(v, 0f, 1f);
        public static float3 floor(float3 v) => new float3(MathF.Floor(v.x), MathF.Floor(v.y), MathF.Floor(v.z));
        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float length(float3 v) => MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
    }
}
