namespace Talmero.Core
{
    /// <summary>
    /// What changed in a TalmeroObservableDictionary.
    /// </summary>
    public enum DictionaryChangeType
    {
        Add,
        Remove,
        Replace,
        Clear,
        Reset,
        ItemChanged,
    }
}
