using System;

namespace Talmero.Core
{
    /// <summary>
    /// RGBA colour, each channel 0..1.
    /// </summary>
    [Serializable]
    public struct Colorf
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Colorf(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Colorf green => new Colorf(0f, 0.5f, 0f);

        public override string ToString() => $"{r} {g} {b} {a}";
    }
}
