namespace Talmero.Core
{
    /// <summary>
    /// Which jaw a model or tooth belongs to.
    /// </summary>
    public enum ModelType
    {
        Unknown,
        Upper,
        Lower,
    }

    public enum ToothNumberingType
    {
        FDI,
        Universal,
        Palmer,
    }
}
