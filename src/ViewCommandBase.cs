/*
 * Base for view commands, which are never logged and bind to the first session's presenter when
 * constructed.
 */
using Talmero.App;
using Talmero.Core;
using StringTables;

public class ViewCommandBase : ICommand
{
    public string Log => StringTable.GetString30();
    public bool Logging => false;
    public OrthoSession Presenter { get; protected set; }
    
    public ViewCommandBase()
    {
        Presenter = SingletonBase<OrthoSessionManager>.Instance.GetFirst();
    }
}
