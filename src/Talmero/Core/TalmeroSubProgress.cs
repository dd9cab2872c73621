using System;

namespace Talmero.Core
{
    /// <summary>
    /// A child talmeroProgress that maps progress into a main talmeroProgress.
    /// It preserves the default message if not provided.
    /// </summary>
    public class TalmeroSubProgress : ITalmeroProgress<float>
    {
        private readonly float _start;
        private readonly float _end;
        private readonly ITalmeroProgress<float> _main;

        /// <summary>
        /// Initializes a new child talmeroProgress that maps to a specific range of the main talmeroProgress.
        /// </summary>
        /// <param name="start">Start of the range in main progress (0-1).</param>
        /// <param name="end">End of the range in main progress (0-1).</param>
        /// <param name="main">The main thread-safe talmeroProgress reporter.</param>
        public TalmeroSubProgress(float start, float end, ITalmeroProgress<float> main)
        {
            // No check that the bounds lie within 0..1 or that start is below end; a reversed
            // range makes progress run backwards.
            _start = start;
            _end = end;
            _main = main;
        }

        /// <inheritdoc />
        public bool Cancel => _main.Cancel;

        /// <summary>
        /// progress message
        /// </summary>
        /// <param name="message"></param>
        public void Report(string message)=> Report(0, message);
        /// <inheritdoc />
        public void Report(float value, string message = null)
        {
            // Example: a range of 0.2..0.6 with value 0.5 reports 0.2 + 0.4 × 0.5 = 0.4 to the
            // parent. Nesting composes these mappings.
            float mapped = _start + (_end - _start) * value;
            _main.Report(mapped, message);
        }

        void IProgress<float>.Report(float value) => Report(value, null);

        /// <inheritdoc />
        public void CancelProgress() => _main.CancelProgress();

        /// <inheritdoc />
        public ITalmeroProgress<float> SubProgress(float start, float end)
            => new TalmeroSubProgress(start, end, this);
    }
}
