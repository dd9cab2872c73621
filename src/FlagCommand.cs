using Talmero.App;
using StringTables;

/// <summary>
/// Carries whether the import shows its busy spinner; defaults to true and is never logged.
/// </summary>
public class FlagCommand : ICommand
{
    public string Log => StringTable.GetString30();
    public bool Logging => false;

    public bool ShowProgress { get; private set; } = true;

    public FlagCommand(bool showProgress = true)
    {
        ShowProgress = showProgress;
    }
}
