/*
 * Names UI canvases, with None as the zero default meaning no canvas.
 */
namespace Talmero.App
{
    public enum CanvasName
    {
        None,
        Progress,
        MessageBox,
        Tooltip,
        Gizmo,
        IPR,
        EditIPR,
        RightClickMenu,
        Empty,
        MainFrame,
    }
}
