/*
 * Four-float value with public fields and a space-separated ToString; it has no arithmetic, so
 * callers read and write x, y, z and w directly.
 */
using System;

namespace Talmero.Core
{
    /// <summary>
    /// 4D float vector: camera viewports.
    /// </summary>
    [Serializable]
    public struct Vector4f
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4f(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public override string ToString() => $"{x} {y} {z} {w}";
    }
}
