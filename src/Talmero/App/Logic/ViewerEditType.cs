/*
 * Viewer edit events: start, movement and attachment changes, then accept, cancel or delete.
 */
namespace Talmero.App.Logic
{
    public enum ViewerEditType
    {
        None,
        EditStart,
        EditChangeMovements,
        EditChangeAttachments,
        EditAccept,
        EditCancel,
        Delete,
    }
}
