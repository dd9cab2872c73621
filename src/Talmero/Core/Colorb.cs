using System;

namespace Talmero.Core
{
    /// <summary>
    /// RGBA colour, one byte a channel.
    /// </summary>
    [Serializable]
    public struct Colorb
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Colorb(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// A grey: the three colour channels take the same value.
        /// </summary>
        public Colorb(byte gray, byte a) : this(gray, gray, gray, a) { }

        public override string ToString() => $"{r} {g} {b} {a}";
    }
}
