namespace Talmero.Core
{
    /// <summary>
    /// Where TalmeroDebug's messages go. The context is the object the message is about.
    /// </summary>
    public interface ITalmeroLogger
    {
        void Log(string message);
        void Log(string message, object context);
        void Log(string message, Colorf color);
        void Log(string message, Colorf color, object context);
        void LogError(string message);
        void LogError(string message, object context);
        void LogWarning(string message);
        void LogWarning(string message, object context);
    }

    /// <summary>
    /// A log line from the native engine: its level and text.
    /// </summary>
    public delegate void TalmeroLogCallback(int level, string message);
}
