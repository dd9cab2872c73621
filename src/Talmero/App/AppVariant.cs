/*
 * Names the application variants; Unknown comes first, so it is the zero default.
 */
namespace Talmero.App
{
    public enum AppVariant
    {
        Unknown,
        SellafenViewer,
        DioViewer,
        Standard,
        Extended,
        Sales,
    }
}
