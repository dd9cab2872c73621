namespace Talmero.App
{
    /// <summary>
    /// Marks a theme asset (TalmeroThemeDatabase and its kinds).
    /// </summary>
    public interface IThemeData
    {
    }
}
