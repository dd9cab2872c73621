/*
 * Possible outcomes of changing the canvas; Success is value 0.
 */
namespace Talmero.App
{
    public enum CanvasChangeResult
    {
        Success,
        Failed,
        Same,
        InProgress,
        InvalidCanvas,
        InitializeFailed
    }
}
