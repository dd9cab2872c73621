// A small replacement for Cysharp.Threading.Tasks (UniTask), which no registry here serves: only the
// members the project calls, written from its callers. A UniTask hands on to a
// System.Threading.Tasks.Task; frame waits resume on the engine stand-in's frame loop
// (UnityEngine.FrameLoop), on the main thread, as the engine's player loop does.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        private readonly Task _task;

        internal UniTask(Task task) { _task = task; }

        internal Task AsTask() => _task ?? Task.CompletedTask;

        /// <summary>
        /// A UniTask here is backed by a Task, so it can be awaited more than once and its
        /// continuations resume on the captured SynchronizationContext. The library's UniTask
        /// allows only one await and captures no SynchronizationContext.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter(AsTask().GetAwaiter());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter _awaiter;

            internal Awaiter(TaskAwaiter awaiter) { _awaiter = awaiter; }

            public bool IsCompleted => _awaiter.IsCompleted;
            public void GetResult() => _awaiter.GetResult();
            public void OnCompleted(Action continuation) => _awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => _awaiter.UnsafeOnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;

        internal UniTask(Task<T> task) { _task = task; }

        internal Task<T> AsTask() => _task ?? Task.FromResult(default(T));

        public Awaiter GetAwaiter() => new Awaiter(AsTask().GetAwaiter());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter<T> _awaiter;

            internal Awaiter(TaskAwaiter<T> awaiter) { _awaiter = awaiter; }

            public bool IsCompleted => _awaiter.IsCompleted;
            public T GetResult() => _awaiter.GetResult();
            public void OnCompleted(Action continuation) => _awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => _awaiter.UnsafeOnCompleted(continuation);
        }
    }

    /// <summary>
    /// The result of a fire-and-forget async method; its exceptions are logged.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(_builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void SetResult() => _builder.SetResult();
        public void SetException(Exception exception) => _builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> _builder;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { _builder = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(_builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void SetResult(T result) => _builder.SetResult(result);
        public void SetException(Exception exception) => _builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void SetResult() { }
        public void SetException(Exception exception)
        {
            if (exception is not OperationCanceledException)
                UnityEngine.Debug.LogException(exception);
        }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public static class UniTaskExtensions
    {
        /// <summary>
        /// Lets the task run on; an exception it ends with is logged, a cancellation is not.
        /// </summary>
        public static void Forget(this UniTask task) => Observe(task.AsTask());

        public static void Forget<T>(this UniTask<T> task) => Observe(task.AsTask());

        private static void Observe(Task task)
        {
            task.ContinueWith(t =>
            {
                if (t.Exception?.InnerException is { } e && e is not OperationCanceledException)
                    UnityEngine.Debug.LogException(e);
            }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
