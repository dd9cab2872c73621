/*
 * Four button kinds: Select, SelectWithApprove, Edit and Compare, with Select as the zero default.
 */
namespace Talmero.App.Logic
{
    public enum ButtonType
    {
        Select,
        SelectWithApprove,
        Edit,
        Compare,
    }
}
