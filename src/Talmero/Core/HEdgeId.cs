using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Talmero.Core
{
    /// <summary>
    /// Represents a typed identifier for a half-edge (directed edge on a face).
    /// </summary>
    [JsonConverter(typeof(HEdgeIdConverter))]
    public readonly struct HEdgeId : IEquatable<HEdgeId>, IComparable<HEdgeId>, IIndexable
    {
        /// <summary>
        /// Half-edges come in pairs sharing an edge: ids 2k and 2k+1 both map to edge k and are
        /// each other's Sym().
        /// </summary>
        internal readonly int _id;

        /// <summary>
        /// Invalid half-edge ID constant (-1).
        /// </summary>
        public static readonly HEdgeId InvalidId = new HEdgeId(-1);

        /// <summary>
        /// Creates a new half-edge ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HEdgeId(int id)
        {
            // No range check; the pairing rule assumes the ids of a pair are allocated together as
            // an even/odd couple.
            _id = id;
        }

        /// <summary>
        /// Gets the raw integer index value.
        /// </summary>
        public int Id { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _id; }

        /// <summary>
        /// Gets whether this ID is invalid (negative).
        /// </summary>
        public bool Invalid { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _id < 0; }

        /// <summary>
        /// Gets whether this ID is valid (non-negative).
        /// </summary>
        public bool Valid { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _id >= 0; }

        /// <summary>
        /// Gets the edge ID for this half-edge.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EdgeId Eid()
        {
            // Negative ids map to the invalid edge instead of shifting, because -3 >> 1 would give
            // -2, not -1.
            if (_id < 0) return new EdgeId(-1);
            // Edge index is half-edge index divided by 2
            return new EdgeId(_id >> 1);
        }

        /// <summary>
        /// Gets the symmetric (opposite) half-edge.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HEdgeId Sym()
        {
            // Negative ids stay invalid; without the guard -1 ^ 1 would give -2. For valid ids, 6
            // maps to 7 and 7 maps back to 6.
            if (_id < 0) return new HEdgeId(-1);
            // Symmetric half-edge is obtained by flipping the least significant bit
            return new HEdgeId(_id ^ 1);
        }

        /// <summary>
        /// Checks equality with another half-edge ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(HEdgeId other) => _id == other._id;

        /// <summary>
        /// Checks equality with another object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is HEdgeId other && Equals(other);

        /// <summary>
        /// Gets hash code for this half-edge ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => _id;

        /// <summary>
        /// Equality operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(HEdgeId a, HEdgeId b) => a._id == b._id;

        /// <summary>
        /// Inequality operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(HEdgeId a, HEdgeId b) => a._id != b._id;

        /// <summary>
        /// Less-than operator for sorting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(HEdgeId a, HEdgeId b) => a._id < b._id;

        /// <summary>
        /// Greater-than operator for sorting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(HEdgeId a, HEdgeId b) => a._id > b._id;

        /// <summary>
        /// Compares with another half-edge ID for sorting.
        /// </summary>
        public int CompareTo(HEdgeId other) => _id.CompareTo(other._id);

        /// <summary>
        /// Implicit conversion to int.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int(HEdgeId id) => id._id;

        /// <summary>
        /// Implicit conversion to bool (valid if non-negative).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator bool(HEdgeId id) => id._id >= 0;

        /// <summary>
        /// Gets string representation.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString() => _id.ToString();

        // IIndexable implementation
        /// <summary>
        /// Converts to int index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ToIndex32() => _id;

        /// <summary>
        /// Converts to long index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long ToIndex64() => _id;

        /// <summary>
        /// Creates an ID from an int index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IIndexable CreateFromIndex32(int index) => new HEdgeId(index);
    }
} 
