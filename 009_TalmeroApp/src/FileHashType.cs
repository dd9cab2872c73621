namespace Talmero.App
{
    public enum BorderType
    { 
        None,
        Round,
        Circle,
    }
    /// <summary>
    /// Selects the hashing algorithm used for file hashes.
    /// </summary>
    public enum FileHashType
    {
        MD5,
        XXHash,
    }
}
