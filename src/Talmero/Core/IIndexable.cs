namespace Talmero.Core
{
    /// <summary>
    /// An id that maps to and from a dense array index: the key of TalmeroVector and TalmeroBitSet.
    /// </summary>
    public interface IIndexable
    {
        int ToIndex32();
        long ToIndex64();
        IIndexable CreateFromIndex32(int index);
    }
}
