/*
 * Command naming the gap-label action to perform; every factory method here builds a Toggle
 * action.
 */
using Talmero.App;
using Talmero.App.Logic;

public class EditIprCommand : ViewCommandBase
{
    public EditIprCommand(EditIPRActionType type)
    {
        ActionType = type;
    }

    public static EditIprCommand CreateToggle()
    {
        return new EditIprCommand(EditIPRActionType.Toggle);
    }

    public static EditIprCommand CreateInitialToggle()
    {
        return new EditIprCommand(EditIPRActionType.Toggle);
    }

    /// <summary>
    /// Set only by the constructor; the handler switches on it.
    /// </summary>
    public EditIPRActionType ActionType { get; private set; }

    public static EditIprCommand CreateToggleFromCurrent()
    {
        return new EditIprCommand(EditIPRActionType.Toggle);
    }
}
