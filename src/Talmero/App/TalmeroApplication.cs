/*
 * Gives the app one static place for its lifetime cancellation token, quit guard and URL opener,
 * each injected by the host. LifetimeToken is CancellationToken.None until SetLifetimeToken is
 * called.
 */
using System.Threading;
using System;

using Talmero.Core;


namespace Talmero.App
{
    public static class TalmeroApplication
    {
        public static CancellationToken LifetimeToken { get; private set; } = CancellationToken.None;
        private static IQuitGuard _guard;

        public static void SetLifetimeToken(CancellationToken token)
        {
            LifetimeToken = token;
        }

        public static void SetGuard(IQuitGuard guard)
        {
            _guard = guard;
        }

        /// <summary>
        /// Has no effect when no guard is set, so SetGuard must come first; ForceQuit behaves the
        /// same way.
        /// </summary>
        public static void SetProvider(IQuitConfirmationProvider provider)
        {
            _guard?.SetProvider(provider);
        }

        public static void ForceQuit()
        {
            _guard?.ForceQuit();
        }

        private static Action<string> _openUrlHandler;

        public static void SetOpenURLHandler(Action<string> handler)
        {
            _openUrlHandler = handler;
        }

        /// <summary>
        /// Empty URLs are ignored; a missing handler logs a warning and drops the URL.
        /// </summary>
        public static void OpenURL(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            if (_openUrlHandler == null)
            {
                TalmeroDebug.LogWarning("[TalmeroApplication] OpenURL handler is not registered.");
                return;
            }

            _openUrlHandler.Invoke(url);
        }
    }
}
