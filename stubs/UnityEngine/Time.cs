// Stand-in for the Unity engine (see README.md): the frame clock, advanced by FrameLoop.RunFrame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Advance()
        {
            float now = (float)_clock.Elapsed.TotalSeconds;
            deltaTime = frameCount == 0 ? 0f : now - time;
            time = now;
            frameCount++;
        }
    }
}
