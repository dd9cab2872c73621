/*
 * Selects the backend API kind; Unknown, value 0, is the default.
 */
namespace Talmero.App
{
    public enum ApiVariant
    {
        Unknown = 0,
        PMS = 1,
        OMS = 2,
    }
}
