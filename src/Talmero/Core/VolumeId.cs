/*
 * Wraps a 64-bit index in a value type whose sign decides validity: non-negative ids are valid,
 * including default(VolumeId) with id 0, and InvalidId is -1. Equality, ordering and arithmetic
 * act on the raw long, and implicit conversions expose it as a long or as a validity bool. For
 * IIndexable, the long is returned unchanged as the 64-bit index but narrowed for the 32-bit one,
 * so only ids within int range round-trip through the 32-bit members.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    [JsonConverter(typeof(VolumeIdConverter))]
    public readonly struct VolumeId : IEquatable<VolumeId>, IComparable<VolumeId>, IIndexable
    {
        /// <summary>
        /// Stored as a long, so ids beyond int.MaxValue can be held; only ToIndex32 narrows them.
        /// </summary>
        internal readonly long _id;

        /// <summary>
        /// Wraps the given raw id.
        /// </summary>
        /// <param name="id"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public VolumeId(long id)
        {
            this._id = id;
        }

        /// <summary>
        /// The int overload widens its argument to long without changing the value, e.g. new
        /// VolumeId(-1) equals InvalidId.
        /// </summary>
        public VolumeId(int id)
        {
            this._id = id;
        }

        /// <summary>
        ///  Returns raw integer id.
        /// </summary>
        public long Id
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return _id; }
        }

        /// <summary>
        /// Invalid element is an element that has negative id.
        /// </summary>
        public bool Invalid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return _id < 0; }
        }

        /// <summary>
        /// Valid element is an element that has non-negative id.
        /// </summary>
        public bool Valid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return _id >= 0; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(VolumeId other) => _id == other._id;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) =>
            obj is VolumeId valueId && Equals(valueId);

        /// <summary>
        /// Hashes through long.GetHashCode, which folds the upper 32 bits into the result instead
        /// of dropping them, so ids differing only above bit 31 usually hash differently.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() =>
            _id.GetHashCode();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VolumeId operator ++(VolumeId id) =>
            new VolumeId(id._id + 1);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VolumeId operator --(VolumeId id) =>
            new VolumeId(id._id - 1);

        /// <summary>
        /// The int offset is widened before adding, so the sum is computed in 64 bits. For example,
        /// id 5 plus 3 gives 8, and InvalidId + 1 gives the valid id 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VolumeId operator +(VolumeId id, int offset) =>
            new VolumeId(id._id + offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VolumeId operator -(VolumeId id, int offset) =>
            new VolumeId(id._id - offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(VolumeId a, VolumeId b) =>
            a._id == b._id;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(VolumeId a, VolumeId b) => !(a._id == b._id);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(VolumeId a, VolumeId b)
        {
            return a._id < b._id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(VolumeId a, VolumeId b)
        {
            return a._id > b._id;
        }

        /// <summary>
        /// Compares raw values, so invalid (negative) ids sort before valid ones, consistent with
        /// &lt; and &gt;.
        /// </summary>
        public int CompareTo(VolumeId other)
        {
            return _id.CompareTo(other._id);
        }

        /// <summary>
        /// Only a long conversion is implicit; an int needs ToIndex32 or an explicit cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator long(VolumeId id) => id._id;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator bool(VolumeId id) => id._id >= 0L;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString() => _id.ToString();

        public static readonly VolumeId InvalidId = new VolumeId(-1);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ToIndex32()
        {
            // Explicit narrowing: ids above int.MaxValue do not come back as the same number, so
            // CreateFromIndex32(ToIndex32()) restores the original only for ids within int range.
            return (int)_id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long ToIndex64()
        {
            return _id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IIndexable CreateFromIndex32(int index)
        {
            // Ignores this instance and builds an id from the int index, widened to long.
            return new VolumeId(index);
        }
    }
}
