namespace Talmero.App
{
    /// <summary>
    /// None means no font is given (or none matched).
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
        Thin,
        Text,
        English,
        KRText,
        FOT_M,
    }
}
