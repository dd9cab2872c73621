/*
 * Three IPR edit actions, Toggle, Refresh and Clear; Toggle is the zero default.
 */
namespace Talmero.App.Logic
{
    public enum EditIPRActionType
    {
        Toggle,
        Refresh,
        Clear
    }
}
