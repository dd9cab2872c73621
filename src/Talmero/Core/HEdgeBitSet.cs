using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// A strongly-typed bitset for half-edge selection.
    /// </summary>
    public class HEdgeBitSet : TalmeroBitSet<HEdgeId>
    {
        /// <summary>
        /// Initializes a new half-edge bitset.
        /// </summary>
        /// <param name="size">Initial size in half-edges</param>
        public HEdgeBitSet(int size) : base(size) { }

        /// <summary>
        /// Initializes a new half-edge bitset with initial value.
        /// </summary>
        /// <param name="size">Initial size in half-edges</param>
        /// <param name="value">Initial value for all bits</param>
        public HEdgeBitSet(int size, bool value) : base(size, value) { }

        /// <summary>
        /// Creates a copy of another half-edge bitset.
        /// </summary>
        /// <param name="other">Half-edge bitset to copy</param>
        public HEdgeBitSet(HEdgeBitSet other) : base(other) { }

        /// <summary>
        /// Creates a half-edge bitset from raw bit data.
        /// Used for deserialization.
        /// </summary>
        /// <param name="bits">Raw bit data</param>
        /// <param name="size">Logical size</param>
        public HEdgeBitSet(long[] bits, int size) : base(bits, size) { }
    }
} 
