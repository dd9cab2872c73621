using System;
using System.Runtime.CompilerServices;
using Talmero.Core;
using Newtonsoft.Json;

namespace Talmero.Core
{
    /// <summary>
    /// Represents a typed identifier for an edge (undirected edge connecting two vertices).
    /// </summary>
    [JsonConverter(typeof(EdgeIdConverter))]
    public readonly struct EdgeId : IEquatable<EdgeId>, IComparable<EdgeId>, IIndexable
    {
        /// <summary>
        /// The raw index backs equality, hashing, ordering and the int conversions, so any value
        /// below zero counts as invalid, not just -1.
        /// </summary>
        internal readonly int _id;

        /// <summary>
        /// Invalid edge ID constant (-1).
        /// </summary>
        public static readonly EdgeId InvalidId = new EdgeId(-1);

        /// <summary>
        /// Creates a new edge ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EdgeId(int id)
        {
            // No range check: any int, including negatives and values past the mesh size, is
            // accepted and kept as is.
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
        /// Checks equality with another edge ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(EdgeId other) => _id == other._id;

        /// <summary>
        /// Checks equality with another object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is EdgeId other && Equals(other);

        /// <summary>
        /// Gets hash code for this edge ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => _id;

        /// <summary>
        /// Increment operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static EdgeId operator ++(EdgeId id) => new EdgeId(id._id + 1);

        /// <summary>
        /// Decrement operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static EdgeId operator --(EdgeId id) => new EdgeId(id._id - 1);

        /// <summary>
        /// Adds offset to ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static EdgeId operator +(EdgeId id, int offset) => new EdgeId(id._id + offset);

        /// <summary>
        /// Subtracts offset from ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static EdgeId operator -(EdgeId id, int offset) => new EdgeId(id._id - offset);

        /// <summary>
        /// Equality operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(EdgeId a, EdgeId b) => a._id == b._id;

        /// <summary>
        /// Inequality operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(EdgeId a, EdgeId b) => a._id != b._id;

        /// <summary>
        /// Less-than operator for sorting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(EdgeId a, EdgeId b) => a._id < b._id;

        /// <summary>
        /// Greater-than operator for sorting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(EdgeId a, EdgeId b) => a._id > b._id;

        /// <summary>
        /// Compares with another edge ID for sorting.
        /// </summary>
        public int CompareTo(EdgeId other) => _id.CompareTo(other._id);

        /// <summary>
        /// Implicit conversion to int.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int(EdgeId id) => id._id;

        /// <summary>
        /// Implicit conversion to bool (valid if non-negative).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator bool(EdgeId id) => id._id >= 0;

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
        public IIndexable CreateFromIndex32(int index) => new EdgeId(index);
    }
} 
