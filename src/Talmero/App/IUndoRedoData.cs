namespace Talmero.App
{
    /// <summary>
    /// What an undo/redo entry keeps to undo or redo its edit; UndoRedoCommand hands it to the
    /// entry's actions unread.
    /// </summary>
    public interface IUndoRedoData
    {
    }
}
