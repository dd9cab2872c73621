using System;

namespace Talmero.Core
{
    /// <summary>
    /// 2D float vector: mouse wheel deltas.
    /// </summary>
    [Serializable]
    public struct Vector2f
    {
        public float x;
        public float y;

        public Vector2f(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => $"{x} {y}";
    }
}
