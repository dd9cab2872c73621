/*
 * Fixes the generic canvas manager's key type to CanvasName.
 */
namespace Talmero.App
{
    public class CanvasManager : CanvasManager<CanvasName>
    {
    }
}
