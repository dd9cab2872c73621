using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// Passed to IView.ApplyTheme.
    /// </summary>
    public enum TalmeroTheme
    {
        Dark, Light,
        /// <summary>
        /// No theme applied yet.
        /// </summary>
        None
    }
}
