using System;

namespace Talmero.Core
{
    /// <summary>
    /// Progress with a message, a cancel request, and sub-ranges for nested work.
    /// </summary>
    public interface ITalmeroProgress<T> : IProgress<T>
    {
        bool Cancel { get; }
        void Report(T value, string message);
        void CancelProgress();
        ITalmeroProgress<float> SubProgress(float start, float end);
    }
}
