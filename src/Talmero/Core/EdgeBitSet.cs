using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// A strongly-typed bitset for edge selection.
    /// </summary>
    public class EdgeBitSet : TalmeroBitSet<EdgeId>
    {
        /// <summary>
        /// Initializes a new edge bitset.
        /// </summary>
        /// <param name="size">Initial size in edges</param>
        public EdgeBitSet(int size) : base(size) { }

        /// <summary>
        /// Initializes a new edge bitset with initial value.
        /// </summary>
        /// <param name="size">Initial size in edges</param>
        /// <param name="value">Initial value for all bits</param>
        public EdgeBitSet(int size, bool value) : base(size, value) { }

        /// <summary>
        /// Creates a copy of another edge bitset.
        /// </summary>
        /// <param name="other">Edge bitset to copy</param>
        public EdgeBitSet(EdgeBitSet other) : base(other) { }

        /// <summary>
        /// Creates an edge bitset from raw bit data.
        /// Used for deserialization.
        /// </summary>
        /// <param name="bits">Raw bit data</param>
        /// <param name="size">Logical size</param>
        public EdgeBitSet(long[] bits, int size) : base(bits, size) { }
    }
} 
