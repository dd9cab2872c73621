namespace Talmero.App
{
    /// <summary>
    /// None means no weight is given.
    /// </summary>
    public enum FontTypes
    {
        None,
        Bold,
        SemiBold,
        Medium,
        Regular,
        Light,
        ExtraBold,
    }
}
