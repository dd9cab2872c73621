/*
 * Lists product editions; Ortho, value 0, is the default.
 */
namespace Talmero.App
{
    public enum SellafenProduct
    {
        Ortho,
        Ortho_Plus,
        Ortho_OMS,
        Viewer,
        ApplianceCreator,
    }
}
