// Stand-in for the Unity engine (see README.md): the members the project calls, computed for real.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Max(float a, float b) => a > b ? a : b;

        /// <summary>
        /// Halves round to the even neighbour, as in the engine.
        /// </summary>
        public static float Round(float f) => (float)Math.Round(f);
    }
}
