namespace Talmero.App
{
    public enum BorderType
    { 
        None,
        Round,
        Circle,
        /// <summary>
        /// The jaw borders of the step timeline's images: the radius rounds only the outer side,
        /// the top corners for the maxilla and the bottom corners for the mandible.
        /// </summary>
        Maxilla,
        Mandible,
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
