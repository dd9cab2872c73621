namespace Talmero.Core
{
    /// <summary>
    /// Marks the growable arrays (BlockArray, IndexedList). Nothing is called through it.
    /// </summary>
    public interface IDynamicArray<T>
    {
    }
}
