/*
 * Wraps an int index in a value type whose sign decides validity: any non-negative id is valid,
 * including default(VertId) with id 0, and InvalidId is -1. Equality, hashing, ordering and the
 * arithmetic operators all act on the raw int. Implicit conversions to int and bool let an id
 * serve directly as an array index or as a validity test. The IIndexable members expose the same
 * int as 32- and 64-bit indexes.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    ///   Unique vert id that wraps the vert index into a vert object.
    /// </summary>
    [JsonConverter(typeof(VertIdConverter))]
    public readonly struct VertId : IEquatable<VertId>, IComparable<VertId>, IIndexable
    {
        /// <summary>
        /// Raw index. A negative value means invalid, and no member clamps or checks it.
        /// </summary>
        internal readonly int _id;

        /// <summary>
        /// Wraps the given raw id.
        /// </summary>
        /// <param name="id"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public VertId(int id)
        {
            // Accepts any int, so a negative argument simply produces an invalid id.
            this._id = id;
        }

        /// <summary>
        ///  Returns raw integer id.
        /// </summary>
        public int Id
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
        public bool Equals(VertId other) => _id == other._id;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) =>
            obj is VertId valueId && Equals(valueId);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() =>
            _id;

        /// <summary>
        /// The arithmetic operators neither check nor keep validity: InvalidId + 1 yields id 0,
        /// which is valid.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VertId operator ++(VertId id) =>
            new VertId(id._id + 1);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VertId operator --(VertId id) =>
            new VertId(id._id - 1);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VertId operator +(VertId id, int offset) =>
            new VertId(id._id + offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static VertId operator -(VertId id, int offset) =>
            new VertId(id._id - offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(VertId a, VertId b) =>
            a._id == b._id;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(VertId a, VertId b) => !(a._id == b._id);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(VertId a, VertId b)
        {
            return a._id < b._id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(VertId a, VertId b)
        {
            return a._id > b._id;
        }

        /// <summary>
        /// Orders by raw index, matching &lt; and &gt;, so invalid (negative) ids sort before valid
        /// ones.
        /// </summary>
        public int CompareTo(VertId other)
        {
            return _id.CompareTo(other._id);
        }

        /// <summary>
        /// Lets an id be passed wherever an int is expected, such as an array subscript, without
        /// calling Id.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int(VertId id) => id._id;

        /// <summary>
        /// Same test as Valid, so if (v) is false only for negative ids.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator bool(VertId id) => id._id >= 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString() => _id.ToString();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ToIndex32()
        {
            return _id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long ToIndex64()
        {
            return _id;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IIndexable CreateFromIndex32(int index)
        {
            return new VertId(index);
        }

        /// <summary>
        /// Uses -1 as the invalid value; default(VertId) is not invalid, because it holds 0.
        /// </summary>
        public static readonly VertId InvalidId = new VertId(-1);

    }
}
