/*
 * Wraps a single int as an index value that mixes freely with plain ints. Implicit conversions run
 * both ways without loss. Comparison, equality, hashing, arithmetic, formatting and IConvertible
 * members all read the wrapped int or build a new wrapper from it, so an IndexId behaves in
 * expressions, sorts and hash tables as its number does. As a readonly struct, every operator
 * returns a new value instead of changing one. JSON handling goes through the IndexIdConverter
 * named in the attribute.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Talmero.Core
{
    /// <summary>
    /// Strongly-typed index wrapper that mimics C++ IndexType.
    /// Provides implicit conversion to/from int for seamless usage.
    /// </summary>
    [JsonConverter(typeof(IndexIdConverter))]
    public readonly struct IndexId : IComparable, IComparable<int>, IComparable<IndexId>, IConvertible, IEquatable<int>, IEquatable<IndexId>, IFormattable, IIndexable
    {
        /// <summary>
        /// The only state. default(IndexId) and any unassigned array slot hold 0, not a negative
        /// sentinel such as the -1 InvalidId that the edge, face and half-edge ids define.
        /// </summary>
        private readonly int _int;

        /// <summary>
        /// Initializes a new index from an integer value.
        /// </summary>
        /// <param name="value">The integer value</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IndexId(int value) => _int = value;

        /// <summary>
        /// Converts to int index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ToIndex32() => _int;

        /// <summary>
        /// Converts to long index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long ToIndex64() => _int;

        /// <summary>
        /// Creates an index from an int index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IIndexable CreateFromIndex32(int index) => new IndexId(index);

        #region IComparable and IEquatable Implementation

        /// <summary>
        /// Non-generic comparison for untyped sorting. A null argument returns 1, so any index
        /// sorts after null. A boxed IndexId or boxed int compares by value. Any other type,
        /// including a boxed long, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is IndexId index) return _int.CompareTo(index._int);
            if (obj is int intValue) return _int.CompareTo(intValue);
            throw new ArgumentException("Object must be of type IntId or Int32");
        }

        /// <summary>
        /// Compares or matches against a raw int without converting it first; for example, new
        /// IndexId(3).CompareTo(5) gives a negative number and Equals(3) gives true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(int other) => _int.CompareTo(other);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(int other) => _int == other;

        public int CompareTo(IndexId other) => _int.CompareTo(other._int);

        public bool Equals(IndexId other) => _int == other._int;

        #endregion

        #region Object Overrides

        /// <summary>
        /// A boxed int with the same value counts as equal, so new IndexId(4).Equals((object)4) is
        /// true. Null and every other type give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IndexId index) return _int == index._int;
            if (obj is int intValue) return _int == intValue;
            return false;
        }

        /// <summary>
        /// Uses the int's own hash, which is the value itself, so an IndexId and an equal int fall
        /// into the same bucket, consistent with the Equals overloads that accept int.
        /// </summary>
        public override int GetHashCode() => _int.GetHashCode();

        /// <summary>
        /// Prints only the number, for example 42, with no type prefix. The format overloads below
        /// pass format strings and providers straight to int.
        /// </summary>
        public override string ToString() => _int.ToString();

        #endregion

        #region IConvertible Implementation

        /// <summary>
        /// Reports TypeCode.Int32, so Convert-based code treats the value as a plain int.
        /// </summary>
        public TypeCode GetTypeCode() => _int.GetTypeCode();
        /// <summary>
        /// Each member hands the int to int's own IConvertible implementation, so int's rules apply
        /// unchanged. ToBoolean gives true for any nonzero value. ToByte on 300 or ToUInt32 on -1
        /// throws OverflowException. ToDateTime throws InvalidCastException.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider) => ((IConvertible)_int).ToBoolean(provider);
        public byte ToByte(IFormatProvider provider) => ((IConvertible)_int).ToByte(provider);
        public char ToChar(IFormatProvider provider) => ((IConvertible)_int).ToChar(provider);
        public DateTime ToDateTime(IFormatProvider provider) => ((IConvertible)_int).ToDateTime(provider);
        public decimal ToDecimal(IFormatProvider provider) => ((IConvertible)_int).ToDecimal(provider);
        public double ToDouble(IFormatProvider provider) => ((IConvertible)_int).ToDouble(provider);
        public short ToInt16(IFormatProvider provider) => ((IConvertible)_int).ToInt16(provider);
        /// <summary>
        /// Returns the wrapped value directly, because no conversion is needed.
        /// </summary>
        public int ToInt32(IFormatProvider provider) => _int;
        public long ToInt64(IFormatProvider provider) => ((IConvertible)_int).ToInt64(provider);
        public sbyte ToSByte(IFormatProvider provider) => ((IConvertible)_int).ToSByte(provider);
        public float ToSingle(IFormatProvider provider) => ((IConvertible)_int).ToSingle(provider);
        public string ToString(string format, IFormatProvider formatProvider) => _int.ToString(format, formatProvider);
        public string ToString(IFormatProvider provider) => _int.ToString(provider);
        public object ToType(Type conversionType, IFormatProvider provider) => ((IConvertible)_int).ToType(conversionType, provider);
        public ushort ToUInt16(IFormatProvider provider) => ((IConvertible)_int).ToUInt16(provider);
        public uint ToUInt32(IFormatProvider provider) => ((IConvertible)_int).ToUInt32(provider);
        public ulong ToUInt64(IFormatProvider provider) => ((IConvertible)_int).ToUInt64(provider);

        #endregion

        #region Implicit Conversions

        /// <summary>
        /// Conversion to int loses nothing, so it is implicit. This lets an IndexId index arrays
        /// and lists, or be passed to int parameters, without a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int(IndexId id) => id._int;

        /// <summary>
        /// The reverse conversion is also implicit, so a literal such as 5 can be passed wherever
        /// an IndexId is expected.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator IndexId(int value) => new IndexId(value);

        #endregion

        #region Comparison Operators

        /// <summary>
        /// Same-type comparisons act on the wrapped values. Unlike the edge and face ids, &lt;= and
        /// &gt;= are also defined here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(IndexId a, IndexId b) => a._int == b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(IndexId a, IndexId b) => a._int != b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(IndexId a, IndexId b) => a._int < b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(IndexId a, IndexId b) => a._int > b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <=(IndexId a, IndexId b) => a._int <= b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >=(IndexId a, IndexId b) => a._int >= b._int;

        #endregion

        #region Arithmetic Operators

        /// <summary>
        /// Builds a new value one higher. At int.MaxValue it wraps to int.MinValue in the default
        /// unchecked context, and --, +, - and * wrap the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator ++(IndexId id) => new IndexId(id._int + 1);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator --(IndexId id) => new IndexId(id._int - 1);

        /// <summary>
        /// Arithmetic follows int rules on the wrapped values, and the result is wrapped again as
        /// an IndexId. Both division and remainder by zero throw DivideByZeroException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator +(IndexId a, IndexId b) => new IndexId(a._int + b._int);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator -(IndexId a, IndexId b) => new IndexId(a._int - b._int);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator *(IndexId a, IndexId b) => new IndexId(a._int * b._int);

        /// <summary>
        /// Division truncates toward zero; for example, 7 / 2 gives 3 and -7 / 2 gives -3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator /(IndexId a, IndexId b) => new IndexId(a._int / b._int);

        /// <summary>
        /// The int can stand on either side and the result stays an IndexId; for example, new
        /// IndexId(3) + 2 and 2 + new IndexId(3) both give IndexId 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator +(IndexId a, int b) => new IndexId(a._int + b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator +(int a, IndexId b) => new IndexId(a + b._int);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator -(IndexId a, int b) => new IndexId(a._int - b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator -(int a, IndexId b) => new IndexId(a - b._int);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator *(IndexId a, int b) => new IndexId(a._int * b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator *(int a, IndexId b) => new IndexId(a * b._int);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator /(IndexId a, int b) => new IndexId(a._int / b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator /(int a, IndexId b) => new IndexId(a / b._int);

        /// <summary>
        /// The remainder takes the sign of the left operand; for example, -7 % 3 gives -1, so it
        /// does not by itself map a negative index into the range 0 to b-1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator %(IndexId a, int b) => new IndexId(a._int % b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IndexId operator %(int a, IndexId b) => new IndexId(a % b._int);

        #endregion

        #region Mixed-Type Comparison Operators

        /// <summary>
        /// These overloads take an exact int on either side, so a raw int is compared directly
        /// without first being wrapped. For example, new IndexId(7) == 7 is true and 5 &lt; new
        /// IndexId(7) is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(IndexId a, int b) => a._int == b;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(int a, IndexId b) => a == b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(IndexId a, int b) => a._int != b;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(int a, IndexId b) => a != b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(IndexId a, int b) => a._int < b;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(int a, IndexId b) => a < b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(IndexId a, int b) => a._int > b;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(int a, IndexId b) => a > b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <=(IndexId a, int b) => a._int <= b;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <=(int a, IndexId b) => a <= b._int;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >=(IndexId a, int b) => a._int >= b;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >=(int a, IndexId b) => a >= b._int;

        #endregion
    }
} 
