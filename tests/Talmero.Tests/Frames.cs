using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Talmero.Tests
{
    /// <summary>
    /// Plays the player's part for a test: runs the work on this thread as the main thread and
    /// runs frames until it ends.
    /// </summary>
    public static class Frames
    {
        public static T Run<T>(Func<Task<T>> work, int maxFrames = 2000)
        {
            T result = default;
            Run(async () => { result = await work(); }, maxFrames);
            return result;
        }

        public static void Run(Func<Task> work, int maxFrames = 2000)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(FrameLoop.MainThreadContext);
            try
            {
                var done = false;
                Exception error = null;
                FrameLoop.MainThreadContext.Post(async _ =>
                {
                    try { await work(); }
                    catch (Exception e) { error = e; }
                    finally { done = true; }
                }, null);
                for (int i = 0; !done && i < maxFrames; i++)
                {
                    FrameLoop.RunFrame();
                    if (!done) Thread.Sleep(1);
                }
                if (error != null) throw error;
                if (!done) throw new TimeoutException($"Not done after {maxFrames} frames.");
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Runs the given number of frames on this thread as the main thread.
        /// </summary>
        public static void Step(int count = 1)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(FrameLoop.MainThreadContext);
            for (int i = 0; i < count; i++) FrameLoop.RunFrame();
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }
}
