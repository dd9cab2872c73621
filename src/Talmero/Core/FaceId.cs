using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Talmero.Core
{
    /// <summary>
    /// Represents a typed identifier for a face (triangle in a triangle mesh).
    /// </summary>
    [JsonConverter(typeof(FaceIdConverter))]
    public readonly struct FaceId : IEquatable<FaceId>, IComparable<FaceId>, IIndexable
    {
        /// <summary>
        /// The raw index backs equality, hashing, ordering and the int conversions; every negative
        /// value reads as invalid, not only -1.
        /// </summary>
        internal readonly int _id;

        /// <summary>
        /// Invalid face ID constant (-1).
        /// </summary>
        public static readonly FaceId InvalidId = new FaceId(-1);

        /// <summary>
        /// Creates a new face ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public FaceId(int id)
        {
            // Any int is accepted unchecked, so a negative argument silently yields an invalid
            // face id.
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
        /// Checks equality with another face ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(FaceId other) => _id == other._id;

        /// <summary>
        /// Checks equality with another object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is FaceId other && Equals(other);

        /// <summary>
        /// Gets hash code for this face ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => _id;

        /// <summary>
        /// Increment operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static FaceId operator ++(FaceId id) => new FaceId(id._id + 1);

        /// <summary>
        /// Decrement operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static FaceId operator --(FaceId id) => new FaceId(id._id - 1);

        /// <summary>
        /// Adds offset to ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static FaceId operator +(FaceId id, int offset) => new FaceId(id._id + offset);

        /// <summary>
        /// Subtracts offset from ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static FaceId operator -(FaceId id, int offset) => new FaceId(id._id - offset);

        /// <summary>
        /// Equality operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(FaceId a, FaceId b) => a._id == b._id;

        /// <summary>
        /// Inequality operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(FaceId a, FaceId b) => a._id != b._id;

        /// <summary>
        /// Less-than operator for sorting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(FaceId a, FaceId b) => a._id < b._id;

        /// <summary>
        /// Greater-than operator for sorting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(FaceId a, FaceId b) => a._id > b._id;

        /// <summary>
        /// Compares with another face ID for sorting.
        /// </summary>
        public int CompareTo(FaceId other) => _id.CompareTo(other._id);

        /// <summary>
        /// Implicit conversion to int.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int(FaceId id) => id._id;

        /// <summary>
        /// Implicit conversion to bool (valid if non-negative).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator bool(FaceId id) => id._id >= 0;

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
        public IIndexable CreateFromIndex32(int index) => new FaceId(index);
    }
} 
