using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// A strongly-typed bitset for volume selection.
    /// </summary>
    public class VolumeBitSet : TalmeroBitSet<VolumeId>
    {
        /// <summary>
        /// Initializes a new volume bitset.
        /// </summary>
        /// <param name="size">Initial size in volumes</param>
        public VolumeBitSet(int size) : base(size) { }

        /// <summary>
        /// Initializes a new volume bitset with initial value.
        /// </summary>
        /// <param name="size">Initial size in volumes</param>
        /// <param name="value">Initial value for all bits</param>
        public VolumeBitSet(int size, bool value) : base(size, value) { }

        /// <summary>
        /// Creates a copy of another volume bitset.
        /// </summary>
        /// <param name="other">Volume bitset to copy</param>
        public VolumeBitSet(VolumeBitSet other) : base(other) { }

        /// <summary>
        /// Creates a volume bitset from raw bit data.
        /// Used for deserialization.
        /// </summary>
        /// <param name="bits">Raw bit data</param>
        /// <param name="size">Logical size</param>
        public VolumeBitSet(long[] bits, int size) : base(bits, size) { }
    }
} 
