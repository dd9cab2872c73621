using Talmero.App;
using StringTables;

/// <summary>
/// Carries a single flag that defaults to true and is never logged.
/// </summary>
public class FlagCommand : ICommand
{
    public string Log => StringTable.GetString30();
    public bool Logging => false;

    public bool Flag { get; private set; } = true;

    public FlagCommand(bool flag = true)
    {
        Flag = flag;
    }
}
