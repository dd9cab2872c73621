/*
 * Reads a stream into a new XxHash32 or XxHash64 hasher and returns the digest as an unsigned
 * integer.
 */
using System.IO;
using System.IO.Hashing;

namespace Talmero.Core
{
    /// <summary>
    /// xxHash of a stream, with seed 0, through System.IO.Hashing.
    /// </summary>
    public static class XXHash
    {
        public static uint Hash32(Stream stream)
        {
            var hash = new XxHash32();
            // Reads from the stream's current position to its end, so rewind the stream first to
            // hash all of it.
            hash.Append(stream);
            return hash.GetCurrentHashAsUInt32();
        }

        public static ulong Hash64(Stream stream)
        {
            var hash = new XxHash64();
            hash.Append(stream);
            return hash.GetCurrentHashAsUInt64();
        }
    }
}
