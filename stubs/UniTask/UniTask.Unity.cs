// A small replacement for Cysharp.Threading.Tasks (UniTask): the extension members that await the
// engine stand-in's operations (web requests, scene loads, localization start-up), and the token a
// component's destruction cancels. They resume on the main thread's frame loop
// (UnityEngine.FrameLoop), as the engine's player loop does.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// A web request that did not succeed (connection, HTTP or data error).
    /// </summary>
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest) : base(unityWebRequest.error)
        {
        }
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>
        /// Completes at the first frame at which the request is done, reporting its progress once a
        /// frame before that. Throws UnityWebRequestException (message: the request's error) when
        /// the request did not succeed. On cancellation the request is aborted at once and the task
        /// throws OperationCanceledException at the next frame.
        /// </summary>
        public static UniTask ToUniTask(this UnityWebRequestAsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var request = asyncOperation.webRequest;
            var source = new TaskCompletionSource();
            var registration = cancellationToken.Register(request.Abort);

            void Poll()
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    registration.Dispose();
                    source.TrySetCanceled(cancellationToken);
                    return;
                }
                if (!asyncOperation.isDone)
                {
                    progress?.Report(asyncOperation.progress);
                    FrameLoop.OnNextFrame(Poll);
                    return;
                }
                registration.Dispose();
                if (request.result == UnityWebRequest.Result.Success) source.TrySetResult();
                else source.TrySetException(new UnityWebRequestException(request));
            }

            FrameLoop.OnNextFrame(Poll);
            return new UniTask(source.Task);
        }

        /// <summary>
        /// Resumes at the first frame at which the operation is done (at once if it already is).
        /// </summary>
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            if (asyncOperation.isDone) return UniTask.CompletedTask.GetAwaiter();

            var source = new TaskCompletionSource();
            void Poll()
            {
                if (asyncOperation.isDone) source.TrySetResult();
                else FrameLoop.OnNextFrame(Poll);
            }
            FrameLoop.OnNextFrame(Poll);
            return new UniTask(source.Task).GetAwaiter();
        }

        /// <summary>
        /// The stand-in's loading operations are complete from the start.
        /// </summary>
        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle)
            => UniTask.FromResult(handle.Result).GetAwaiter();
    }
}

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskCancellationExtensions
    {
        /// <summary>
        /// A token cancelled when the component's game object is destroyed; already cancelled when
        /// it is gone.
        /// </summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null || component.gameObject == null)
            {
                return new CancellationToken(true);
            }
            var trigger = component.GetComponent<Triggers.AsyncDestroyTrigger>();
            if (trigger == null)
            {
                trigger = component.gameObject.AddComponent<Triggers.AsyncDestroyTrigger>();
            }
            return trigger.CancellationToken;
        }
    }
}

namespace Cysharp.Threading.Tasks.Triggers
{
    /// <summary>
    /// Cancels its token when its game object is destroyed (the engine sends OnDestroy to a
    /// behaviour that has woken).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();

        public CancellationToken CancellationToken => _source.Token;

        private void OnDestroy()
        {
            _source.Cancel();
        }
    }
}
