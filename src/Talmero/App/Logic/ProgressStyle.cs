/*
 * Progress indicator styles: one bar and four numbered spinners, with the bar as default.
 */
namespace Talmero.App.Logic
{
    public enum ProgressStyle
    {
        ProgressBar,
        Spinner1,
        Spinner2,
        Spinner3,
        Spinner4
    }
}
