// Stand-in for the Unity engine (see README.md): the player's frame loop. The program that plays
// the player's part (stubs/Player, or a test) calls RunFrame once a frame on its main thread, with
// MainThreadContext as that thread's SynchronizationContext, as the engine's own context is.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class FrameLoop
    {
        private static readonly object _lock = new object();
        private static readonly List<Action> _nextFrame = new List<Action>();

        /// <summary>
        /// Work posted to the main thread; RunFrame runs it.
        /// </summary>
        public static MainThreadSynchronizationContext MainThreadContext { get; } = new MainThreadSynchronizationContext();

        /// <summary>
        /// Per-frame work of the engine's own objects (the behaviours' updates), run after the
        /// frame waits.
        /// </summary>
        internal static event Action Updating;

        /// <summary>
        /// The end of the frame, after the posted work: objects given to Destroy go then.
        /// </summary>
        internal static event Action Ending;

        public static bool IsMainThread => SynchronizationContext.Current == MainThreadContext;

        /// <summary>
        /// Runs the action at the start of the next frame, on the main thread.
        /// </summary>
        public static void OnNextFrame(Action action)
        {
            lock (_lock) _nextFrame.Add(action);
        }

        /// <summary>
        /// One frame: the clock and the simulated input advance, the frame waits resume, the
        /// behaviours start and update, the work posted to the main thread runs, and the objects
        /// destroyed in the frame go.
        /// </summary>
        public static void RunFrame()
        {
            Time.Advance();
            Input.Advance();
            Action[] due;
            lock (_lock)
            {
                due = _nextFrame.ToArray();
                _nextFrame.Clear();
            }
            foreach (var action in due)
                Run(action);
            Updating?.Invoke();
            MainThreadContext.RunPending();
            Ending?.Invoke();
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Queues posted work for the frame loop; Send from the main thread runs at once.
    /// </summary>
    public sealed class MainThreadSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback callback, object state)> _queue = new();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue) _queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        /// <summary>
        /// Runs what was posted, including what that work posts in turn.
        /// </summary>
        internal void RunPending()
        {
            while (true)
            {
                (SendOrPostCallback callback, object state) item;
                lock (_queue)
                {
                    if (_queue.Count == 0) return;
                    item = _queue.Dequeue();
                }
                FrameLoop.Run(() => item.callback(item.state));
            }
        }
    }
}
