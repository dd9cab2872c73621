using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// A strongly-typed bitset for face selection.
    /// </summary>
    public class FaceBitSet : TalmeroBitSet<FaceId>
    {
        /// <summary>
        /// Initializes a new face bitset.
        /// </summary>
        /// <param name="size">Initial size in faces</param>
        public FaceBitSet(int size) : base(size) { }

        /// <summary>
        /// Initializes a new face bitset with initial value.
        /// </summary>
        /// <param name="size">Initial size in faces</param>
        /// <param name="value">Initial value for all bits</param>
        public FaceBitSet(int size, bool value) : base(size, value) { }

        /// <summary>
        /// Creates a copy of another face bitset.
        /// </summary>
        /// <param name="other">Face bitset to copy</param>
        public FaceBitSet(FaceBitSet other) : base(other) { }

        /// <summary>
        /// Creates a face bitset from raw bit data.
        /// Used for deserialization.
        /// </summary>
        /// <param name="bits">Raw bit data</param>
        /// <param name="size">Logical size</param>
        public FaceBitSet(long[] bits, int size) : base(bits, size) { }
    }
} 
