/*
 * Visual theme for a message box button, used by SetButtonTheme.
 */
using Cysharp.Threading.Tasks;

namespace Talmero.App
{
    public enum MessageBoxButtonType { Type1, Type2 }
}
