using System;
using System.Threading;

namespace Talmero.Core
{
    /// <summary>
    /// The float progress type that most callers create; its SubProgress maps 0..1 onto a slice of
    /// this reporter.
    /// </summary>
    public class TalmeroProgress : TalmeroProgressSimple<float>
    {
        public TalmeroProgress(Action<float, string> handler = null)
            : base(handler) { }

        /// <summary>
        /// Hides the base method and skips its runtime type check, since this type is always float.
        /// </summary>
        public new ITalmeroProgress<float> SubProgress(float start, float end)
        {
            return new TalmeroSubProgress(start, end, this);
        }
    }

    /// <summary>
    /// A thread-safe talmeroProgress reporter that supports cancellation and UI context synchronization.
    /// </summary>
    /// <typeparam name="T">The type of progress value.</typeparam>
    public class TalmeroProgressSimple<T> : ITalmeroProgress<T>
    {
        private readonly SynchronizationContext _context;
        private readonly Action<T, string> _handler;
        private readonly SendOrPostCallback _invokeHandlers;
        private readonly object _lock = new object();

        private bool _cancel;

        public event EventHandler<(T value, string message)> ProgressChanged;

        public bool Cancel => _cancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="TalmeroProgressSimple{T}"/> class.
        /// </summary>
        /// <param name="handler">Optional callback to be invoked on progress changes (executed on captured context).</param>
        public TalmeroProgressSimple(Action<T, string> handler = null)
        {
            // Captures the context of the creating thread, such as the UI thread. Handlers run
            // there by Post when one exists, and synchronously on the reporting thread when none
            // does.
            _context = SynchronizationContext.Current;
            _handler = handler;
            // Cached as a delegate once so that Report does not allocate a new one on every call.
            _invokeHandlers = InvokeHandlers;
        }

        /// <summary>
        /// Reports a new progress value with an optional message.
        /// </summary>
        public void Report(T value, string message)
        {
            if (_context == null)
            {
                _invokeHandlers?.Invoke((value, message));
            }
            else
            {
                // Post is asynchronous, so handlers may run after Report returns, and values can
                // still be pending after CancelProgress has been called.
                _context.Post(_invokeHandlers!, (value, message));
            }
        }

        void IProgress<T>.Report(T value) => Report(value, null);

        /// <summary>
        /// Invokes the registered handler and event delegate.
        /// </summary>
        private void InvokeHandlers(object state)
        {
            // The state is always the (value, message) tuple boxed by Report.
            var (value, message) = ((T, string))state;
            _handler?.Invoke(value, message);
            ProgressChanged?.Invoke(this, (value, message));
        }

        /// <summary>
        /// Signals that the operation should be cancelled.
        /// </summary>
        public void CancelProgress()
        {
            // Cancellation only sets a flag. Work stops only where it polls Cancel, and nothing
            // clears the flag once it is set.
            lock (_lock)
            {
                _cancel = true;
            }
        }

        /// <inheritdoc/>
        public ITalmeroProgress<float> SubProgress(float start, float end)
        {
            // Throws NotSupportedException for any T other than float, because sub-ranges are
            // float fractions.
            if (this is ITalmeroProgress<float> main)
                return new TalmeroSubProgress(start, end, main);
            throw new NotSupportedException("Sub progress requires a float progress.");
        }
    }
}
