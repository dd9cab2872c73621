namespace Talmero.Core
{
    /// <summary>
    /// Which jaws a model or tooth belongs to; Both is the two jaws together.
    /// </summary>
    [System.Flags]
    public enum ModelType
    {
        Unknown = 0,
        Upper = 1 << 0,
        Lower = 1 << 1,
        Both = Upper | Lower,
    }

    public enum ToothNumberingType
    {
        FDI,
        Universal,
        Palmer,
    }
}
