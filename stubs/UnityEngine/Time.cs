// Stand-in for the Unity engine (see README.md): the frame clock, advanced by FrameLoop.RunFrame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        public static int frameCount { get; private set; }

        /// <summary>
        /// Seconds since start, at the beginning of this frame.
        /// </summary>
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => deltaTime;

        /// <summary>
        /// Seconds since start, now (it moves within a frame).
        /// </summary>
        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            float now = (float)_clock.Elapsed.TotalSeconds;
            deltaTime = frameCount == 0 ? 0f : now - time;
            time = now;
            frameCount++;
        }
    }
}
