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

        /// <summary>
        /// Alpha defaults to 1, so every named colour below is opaque.
        /// </summary>
        public Colorf(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// green is half intensity (0.5); lime is the full-intensity green.
        /// </summary>
        public static Colorf green => new Colorf(0f, 0.5f, 0f);
        public static Colorf lime => new Colorf(0f, 1f, 0f);
        public static Colorf red => new Colorf(1f, 0f, 0f);
        /// <summary>
        /// skyBlue and lightSkyBlue differ only in the blue channel.
        /// </summary>
        public static Colorf skyBlue => new Colorf(0.529f, 0.808f, 0.922f);
        public static Colorf lightSkyBlue => new Colorf(0.529f, 0.808f, 0.98f);
        public static Colorf orangeRed => new Colorf(1f, 0.271f, 0f);

        public override string ToString() => $"{r} {g} {b} {a}";
    }
}
