namespace Talmero.App.Render
{
    /// <summary>
    /// Declared with no members here.
    /// </summary>
    public partial class TalmeroPhysicsInjector
    {
    }
}
