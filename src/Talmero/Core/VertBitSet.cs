using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// A strongly-typed bitset for vertex selection.
    /// </summary>
    public class VertBitSet : TalmeroBitSet<VertId>
    {
        /// <summary>
        /// Initializes a new vertex bitset.
        /// </summary>
        /// <param name="size">Initial size in vertices</param>
        public VertBitSet(int size) : base(size) { }

        /// <summary>
        /// Initializes a new vertex bitset with initial value.
        /// </summary>
        /// <param name="size">Initial size in vertices</param>
        /// <param name="value">Initial value for all bits</param>
        public VertBitSet(int size, bool value) : base(size, value) { }

        /// <summary>
        /// Creates a copy of another vertex bitset.
        /// </summary>
        /// <param name="other">Vertex bitset to copy</param>
        public VertBitSet(VertBitSet other) : base(other) { }

        /// <summary>
        /// Creates a vertex bitset from raw bit data.
        /// Used for deserialization.
        /// </summary>
        /// <param name="bits">Raw bit data</param>
        /// <param name="size">Logical size</param>
        public VertBitSet(long[] bits, int size) : base(bits, size) { }
    }
} 
