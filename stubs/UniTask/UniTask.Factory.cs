// A small replacement for Cysharp.Threading.Tasks (UniTask): the factory members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Where in the engine's frame a wait resumes. The stand-in's frame has one such point, so every
    /// timing resumes at the start of the next frame.
    /// </summary>
    public enum PlayerLoopTiming
    {
        Initialization,
        EarlyUpdate,
        Update,
        LastPostLateUpdate,
    }

    public enum DelayType
    {
        DeltaTime,
        UnscaledDeltaTime,
    }

    public readonly partial struct UniTask
    {
        public static UniTask CompletedTask => default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        /// <summary>
        /// Resumes on the main thread at the next frame.
        /// </summary>
        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource();
            var registration = cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
            FrameLoop.OnNextFrame(() =>
            {
                registration.Dispose();
                source.TrySetResult();
            });
            return new UniTask(source.Task);
        }

        public static UniTask Yield() => NextFrame();
        public static UniTask Yield(CancellationToken cancellationToken) => NextFrame(PlayerLoopTiming.Update, cancellationToken);
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default) => NextFrame(timing, cancellationToken);

        public static async UniTask DelayFrame(int frames, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            for (int i = 0; i < frames; i++)
                await NextFrame(timing, cancellationToken);
        }

        /// <summary>
        /// Resumes on the main thread at the first frame after the time has passed.
        /// </summary>
        public static UniTask Delay(TimeSpan delay, bool ignoreTimeScale = false, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource();
            Task.Delay(delay, cancellationToken).ContinueWith(t =>
            {
                if (t.IsCanceled) source.TrySetCanceled(cancellationToken);
                else FrameLoop.OnNextFrame(() => source.TrySetResult());
            }, TaskScheduler.Default);
            return new UniTask(source.Task);
        }

        public static UniTask Delay(TimeSpan delay, DelayType delayType, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(delay, false, timing, cancellationToken);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static SwitchToMainThreadAwaitable SwitchToMainThread() => default;
        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => default;
        public static SwitchToTaskPoolAwaitable SwitchToTaskPool() => default;
    }

    /// <summary>
    /// Continues on the main thread: at once when already there, else at the next frame.
    /// </summary>
    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => FrameLoop.IsMainThread;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => FrameLoop.MainThreadContext.Post(_ => continuation(), null);
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>
    /// Continues on a thread-pool thread.
    /// </summary>
    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());
            public void UnsafeOnCompleted(Action continuation) => ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
        }
    }

    /// <summary>
    /// Continues on a task-pool thread.
    /// </summary>
    public readonly struct SwitchToTaskPoolAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => Task.Run(continuation);
            public void UnsafeOnCompleted(Action continuation) => Task.Run(continuation);
        }
    }
}

namespace Cysharp.Threading.Tasks.Linq
{
    /// <summary>
    /// The async LINQ operators; a file names the namespace but calls none of them.
    /// </summary>
    internal static class UniTaskAsyncEnumerable
    {
    }
}
