/*
 * Defines a 4x4 double-precision matrix stored as sixteen fields mRC, read row R and column C, and
 * used with column vectors. Translate puts the offset in the fourth column, and Multiply3x4 and
 * Multiply treat a point as the column (x, y, z, 1). The factory methods build translation,
 * rotation and scale matrices, and TRS chains them with the matrix product so that a point is
 * scaled, then rotated, then moved. Invert works in place from cofactors and leaves the matrix
 * untouched when the determinant is zero, while Invert(in) and Inverse run it on a copy. The
 * Extract methods read those pieces back out, and equality, hashing and formatting cover all
 * sixteen entries.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Talmero.Core
{
    /// <summary>
    /// Sequential layout keeps the fields in memory in declaration order, row by row from m11 to
    /// m44. As a struct, every assignment or by-value argument copies all sixteen doubles, and the
    /// in parameters pass them by read-only reference instead.
    /// </summary>
    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix4x4d : IEquatable<Matrix4x4d>, IFormattable
    {
        // Data
        public double m11;
        public double m12;
        public double m13;
        public double m14;
        public double m21;
        public double m22;
        public double m23;
        public double m24;
        public double m31;
        public double m32;
        public double m33;
        public double m34;
        public double m41;
        public double m42;
        public double m43;
        public double m44;

        /// <summary>
        /// The float literals convert exactly to the doubles 1 and 0, so Identity and Zero are
        /// exact.
        /// </summary>
        public static readonly Matrix4x4d Identity = new Matrix4x4d(1.0f, 0.0f, 0.0f, 0.0f,
                                                                0.0f, 1.0f, 0.0f, 0.0f,
                                                                0.0f, 0.0f, 1.0f, 0.0f,
                                                                0.0f, 0.0f, 0.0f, 1.0f);

        public static readonly Matrix4x4d Zero = new Matrix4x4d(0.0f, 0.0f, 0.0f, 0.0f,
                                                            0.0f, 0.0f, 0.0f, 0.0f,
                                                            0.0f, 0.0f, 0.0f, 0.0f,
                                                            0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Arguments come in row-major reading order, so M12 is row 1, column 2, and a call laid
        /// out as four lines of four reads like the matrix itself.
        /// </summary>
        public Matrix4x4d(double M11, double M12, double M13, double M14,
                        double M21, double M22, double M23, double M24,
                        double M31, double M32, double M33, double M34,
                        double M41, double M42, double M43, double M44)
        {
            m11 = M11; m12 = M12; m13 = M13; m14 = M14;
            m21 = M21; m22 = M22; m23 = M23; m24 = M24;
            m31 = M31; m32 = M32; m33 = M33; m34 = M34;
            m41 = M41; m42 = M42; m43 = M43; m44 = M44;
        }

        /// <summary>
        /// Builds the standard rotation matrix of a quaternion. The result is a pure rotation only
        /// for a unit quaternion, because any other length feeds its square into every entry.
        /// </summary>
        public static Matrix4x4d Rotate(in Quaterniond quaternion)
        {

            // Doubling x, y and z once here folds the formula's factor of two into each product
            // below. For a 90 degree turn about z, (0, 0, 0.7071, 0.7071), z becomes 1.4142, so zz
            // = 1 and wz = 1.
            var x = quaternion.x * 2.0f;
            var y = quaternion.y * 2.0f;
            var z = quaternion.z * 2.0f;
            var xx = quaternion.x * x;
            var yy = quaternion.y * y;
            var zz = quaternion.z * z;
            var xy = quaternion.x * y;
            var xz = quaternion.x * z;
            var yz = quaternion.y * z;
            var wx = quaternion.w * x;
            var wy = quaternion.w * y;
            var wz = quaternion.w * z;

            var res = new Matrix4x4d();
            // With zz = 1 and wz = 1, m11 = 0, m21 = 1, m12 = -1 and m22 = 0, so the first column
            // sends the x axis to the y axis, as the column-vector convention requires.
            res.m11 = 1.0f - (yy + zz);
            res.m21 = xy + wz;
            res.m31 = xz - wy;
            res.m41 = 0.0f;

            res.m12 = xy - wz;
            res.m22 = 1.0f - (xx + zz);
            res.m32 = yz + wx;
            res.m42 = 0.0f;

            res.m13 = xz + wy;
            res.m23 = yz - wx;
            res.m33 = 1.0f - (xx + yy);
            res.m43 = 0.0f;

            res.m14 = 0.0f;
            res.m24 = 0.0f;
            res.m34 = 0.0f;
            res.m44 = 1.0f;
            return res;
        }

        /// <summary>
        /// Places the offset in the fourth column, which Multiply3x4 and Multiply add to every
        /// point. For example, transforming the origin returns v itself.
        /// </summary>
        public static Matrix4x4d Translate(in Vector3d v) => new Matrix4x4d()
        {
            m11 = 1.0f,
            m12 = 0.0f,
            m13 = 0.0f,
            m14 = v.x,

            m21 = 0.0f,
            m22 = 1.0f,
            m23 = 0.0f,
            m24 = v.y,

            m31 = 0.0f,
            m32 = 0.0f,
            m33 = 1.0f,
            m34 = v.z,

            m41 = 0.0f,
            m42 = 0.0f,
            m43 = 0.0f,
            m44 = 1.0f
        };


        /// <summary>
        /// Puts the factors on the diagonal. A zero factor collapses that axis and makes the
        /// determinant zero, so Invert then leaves the matrix as it is.
        /// </summary>
        public static Matrix4x4d Scale(in Vector3d s) => new Matrix4x4d()
        {
            m11 = s.x,
            m12 = 0.0f,
            m13 = 0.0f,
            m14 = 0.0f,

            m21 = 0.0f,
            m22 = s.y,
            m23 = 0.0f,
            m24 = 0.0f,

            m31 = 0.0f,
            m32 = 0.0f,
            m33 = s.z,
            m34 = 0.0f,

            m41 = 0.0f,
            m42 = 0.0f,
            m43 = 0.0f,
            m44 = 1.0f
        };

        public static Matrix4x4d TRS(in Vector3d translate, in Quaterniond rotation, in Vector3d scale)
        {
            // Because the product is applied to column vectors, the rightmost factor acts first.
            // For example, with scale (2, 2, 2), identity rotation and translate (5, 0, 0), the
            // point (1, 0, 0) becomes (2, 0, 0) and then (7, 0, 0).
            return Translate(translate) * Rotate(rotation) * Scale(scale);
        }

        public static Matrix4x4d Invert(in Matrix4x4d matrix)
        {
            // The copy is what gets inverted, so the argument stays unchanged, and a singular
            // input comes back as it went in.
            var output = matrix;
            output.Invert();
            return output;
        }

        /// <summary>
        /// Each read runs the full cofactor inversion on a copy, so a caller using it repeatedly
        /// pays that cost every time.
        /// </summary>
        public Matrix4x4d Inverse
        {
            get
            {
                var temp = this;
                temp.Invert();
                return temp;
            }
        }

        /// <summary>
        /// Swaps rows and columns. For a pure rotation this equals the inverse and avoids the
        /// division by the determinant.
        /// </summary>
        public Matrix4x4d Transpose => new Matrix4x4d(
           m11, m21, m31, m41,
           m12, m22, m32, m42,
           m13, m23, m33, m43,
           m14, m24, m34, m44
       );

        /// <summary>
        /// Keeps the upper-left 3x3 block as it is, including any scale, and resets the fourth row
        /// and column to those of Identity.
        /// </summary>
        public Matrix4x4d Rotation => new Matrix4x4d(
            m11, m12, m13, 0,
            m21, m22, m23, 0,
            m31, m32, m33, 0,
            0, 0, 0, 1);

        /// <summary>
        /// Expands along the first row. num13 to num18 are the six 2x2 minors of rows three and
        /// four, and each bracket is the 3x3 minor of a, b, c or d. For Identity, num18 = 1 and the
        /// other minors that matter are 0, so the result is a * f * 1 = 1.
        /// </summary>
        public double Determinent
        {
            get
            {
                var a = m11;
                var b = m12;
                var c = m13;
                var d = m14;
                var e = m21;
                var f = m22;
                var g = m23;
                var h = m24;
                var i = m31;
                var j = m32;
                var k = m33;
                var l = m34;
                var m = m41;
                var n = m42;
                var o = m43;
                var p = m44;
                var num18 = k * p - l * o;
                var num17 = j * p - l * n;
                var num16 = j * o - k * n;
                var num15 = i * p - l * m;
                var num14 = i * o - k * m;
                var num13 = i * n - j * m;
                return a * (f * num18 - g * num17 + h * num16) - b * (e * num18 - g * num15 + h * num14) + c * (e * num17 - f * num15 + h * num13) - d * (e * num16 - f * num14 + g * num13);
            }
        }

        /// <summary>
        /// Recovers a quaternion from the upper 3x3 block. The formulas hold for a pure rotation,
        /// and any scale left in those entries flows straight into the result.
        /// </summary>
        public Quaterniond ExtractRotation()
        {
            double x = 0;
            double y = 0;
            double z = 0;
            double w = 0;

            // A positive trace means w is the largest component, so the square root is taken for
            // w. For Identity, T = 3 and S = 4, giving w = 1 and x = y = z = 0.
            double T = m11 + m22 + m33;
            if (T > 0)
            {
                double S = Math.Sqrt(T + 1) * 2;
                w = 0.25 * S;
                x = (m32 - m23) / S;
                y = (m13 - m31) / S;
                z = (m21 - m12) / S;
            }
            else if (m11 > m22 && m11 > m33)
            {
                // When the trace is not positive, the branch follows the largest diagonal entry,
                // so the value under the root is the biggest one available and S stays away from
                // zero. For a 180 degree turn about x, with diagonal (1, -1, -1), T = -1, S = 4, x
                // = 1 and w = 0.
                double S = Math.Sqrt(1.0 + m11 - m22 - m33) * 2;
                w = (m32 - m23) / S;
                x = 0.25 * S;
                y = (m12 + m21) / S;
                z = (m13 + m31) / S;
            }
            else if (m22 > m33)
            {
                double S = Math.Sqrt(1.0 + m22 - m11 - m33) * 2;
                w = (m13 - m31) / S;
                x = (m12 + m21) / S;
                y = 0.25 * S;
                z = (m23 + m32) / S;
            }
            else
            {
                double S = Math.Sqrt(1.0 + m33 - m11 - m22) * 2;
                w = (m21 - m12) / S;
                x = (m13 + m31) / S;
                y = (m23 + m32) / S;
                z = 0.25 * S;
            }
            return new Quaterniond(x, y, z, w);
        }

        /// <summary>
        /// Reads the fourth column, where Translate stores the offset. For a TRS matrix, R times S
        /// has (0, 0, 0, 1) as its fourth column, so this returns the translation exactly.
        /// </summary>
        public Vector3d ExtractPosition() => new Vector3d(
             m14,
             m24,
             m34);

        public Vector3d ExtractScale()
        {
            // For a TRS matrix each column is a rotated axis times its factor, so the rotation
            // cancels out of the length. A negative scale therefore comes back positive.
            Vector3d scale;
            // These are the lengths of the columns: a uniform scale of 2 reports
            // 2 on each axis. The fourth component is included, which is zero for any affine
            // matrix.
            scale.x = Math.Sqrt(new Vector4d(m11, m21, m31, m41).LengthSquared);
            scale.y = Math.Sqrt(new Vector4d(m12, m22, m32, m42).LengthSquared);
            scale.z = Math.Sqrt(new Vector4d(m13, m23, m33, m43).LengthSquared);
            return scale;
        }


        /// <summary>
        /// Computes the inverse as the adjugate divided by the determinant and writes it over this
        /// matrix.
        /// </summary>
        public void Invert()
        {
            // Every original entry is copied into a local first because the fields are overwritten
            // below. Reading fields instead would mix inverted values into later cofactors.
            var a = m11;
            var b = m12;
            var c = m13;
            var d = m14;
            var e = m21;
            var f = m22;
            var g = m23;
            var h = m24;
            var i = m31;
            var j = m32;
            var k = m33;
            var l = m34;
            var m = m41;
            var n = m42;
            var o = m43;
            var p = m44;
            var num18 = k * p - l * o;
            var num17 = j * p - l * n;
            var num16 = j * o - k * n;
            var num15 = i * p - l * m;
            var num14 = i * o - k * m;
            var num13 = i * n - j * m;
            // num12 to num9 are the signed cofactors of a, b, c and d, so num8 is the determinant
            // by first-row expansion, as in Determinent.
            var num12 = (f * num18 - g * num17 + h * num16);
            var num11 = -(e * num18 - g * num15 + h * num14);
            var num10 = (e * num17 - f * num15 + h * num13);
            var num9 = -(e * num16 - f * num14 + g * num13);
            var num8 = a * num12 + b * num11 + c * num10 + d * num9;

            // double.Epsilon is the smallest positive subnormal, so only an exactly zero or
            // vanishingly small determinant is rejected. Near-singular matrices still go on to
            // divide.
            if (Math.Abs(num8) < double.Epsilon)
            {
                TalmeroDebug.Log("Invert fail... determinent is zero.");
                return;
            }

            // The float literal becomes a double, so the reciprocal is computed in double
            // precision.
            var num7 = 1.0f / num8;
            // The inverse is the transposed cofactor matrix, so the first column of the result
            // comes from cofactors of the original first row, and the other columns follow row by
            // row.
            m11 = num12 * num7;
            m21 = num11 * num7;
            m31 = num10 * num7;
            m41 = num9 * num7;
            m12 = -(b * num18 - c * num17 + d * num16) * num7;
            m22 = (a * num18 - c * num15 + d * num14) * num7;
            m32 = -(a * num17 - b * num15 + d * num13) * num7;
            m42 = (a * num16 - b * num14 + c * num13) * num7;
            // The minors are rebuilt from rows two and four for the third column, and below from
            // rows two and three for the fourth.
            var num6 = g * p - h * o;
            var num5 = f * p - h * n;
            var num4 = f * o - g * n;
            var num3 = e * p - h * m;
            var num2 = e * o - g * m;
            var num = e * n - f * m;
            m13 = (b * num6 - c * num5 + d * num4) * num7;
            m23 = -(a * num6 - c * num3 + d * num2) * num7;
            m33 = (a * num5 - b * num3 + d * num) * num7;
            m43 = -(a * num4 - b * num2 + c * num) * num7;
            var num24 = g * l - h * k;
            var num23 = f * l - h * j;
            var num22 = f * k - g * j;
            var num21 = e * l - h * i;
            var num20 = e * k - g * i;
            var num19 = e * j - f * i;
            m14 = -(b * num24 - c * num23 + d * num22) * num7;
            m24 = (a * num24 - c * num21 + d * num20) * num7;
            m34 = -(a * num23 - b * num21 + d * num19) * num7;
            m44 = (a * num22 - b * num20 + c * num19) * num7;
        }


        /// <summary>
        /// Treats the input as the point (x, y, z, 1) and ignores the fourth row, so there is no
        /// perspective divide. This is only correct for affine matrices.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3d Multiply3x4(double x, double y, double z)
        {
            double _x = m11 * x + m12 * y + m13 * z + m14;
            double _y = m21 * x + m22 * y + m23 * z + m24;
            double _z = m31 * x + m32 * y + m33 * z + m34;
            return new Vector3d(_x, _y, _z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Multiply3x4(ref double x, ref double y, ref double z)
        {
            // The results go into temporaries first. Assigning x directly would feed the new x
            // into the y and z rows.
            double _x = m11 * x + m12 * y + m13 * z + m14;
            double _y = m21 * x + m22 * y + m23 * z + m24;
            double _z = m31 * x + m32 * y + m33 * z + m34;
            x = _x;
            y = _y;
            z = _z;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3d Multiply3x4(in Vector3d point)
        {
            double _x = m11 * point.x + m12 * point.y + m13 * point.z + m14;
            double _y = m21 * point.x + m22 * point.y + m23 * point.z + m24;
            double _z = m31 * point.x + m32 * point.y + m33 * point.z + m34;
            return new Vector3d(_x, _y, _z);
        }


        /// <summary>
        /// Uses the full fourth row and divides by the resulting w. With an affine matrix w is 1,
        /// and a w of zero gives IEEE infinities or NaN rather than throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3d Multiply(double x, double y, double z)
        {
            double _x = m11 * x + m12 * y + m13 * z + m14;
            double _y = m21 * x + m22 * y + m23 * z + m24;
            double _z = m31 * x + m32 * y + m33 * z + m34;
            double _w = m41 * x + m42 * y + m43 * z + m44;
            return new Vector3d(_x / _w, _y / _w, _z / _w);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3d Multiply(in Vector3d point)
        {
            double _x = m11 * point.x + m12 * point.y + m13 * point.z + m14;
            double _y = m21 * point.x + m22 * point.y + m23 * point.z + m24;
            double _z = m31 * point.x + m32 * point.y + m33 * point.z + m34;
            double _w = m41 * point.x + m42 * point.y + m43 * point.z + m44;
            return new Vector3d(_x / _w, _y / _w, _z / _w);
        }

        /// <summary>
        /// Multiplies all four components and returns w without dividing, so the caller decides on
        /// any perspective divide.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector4d Multiply(in Vector4d point)
        {
            double _x = m11 * point.x + m12 * point.y + m13 * point.z + m14 * point.w;
            double _y = m21 * point.x + m22 * point.y + m23 * point.z + m24 * point.w;
            double _z = m31 * point.x + m32 * point.y + m33 * point.z + m34 * point.w;
            double _w = m41 * point.x + m42 * point.y + m43 * point.z + m44 * point.w;
            return new Vector4d(_x, _y, _z, _w);
        }

        /// <summary>
        /// Leaves out the fourth column, so the translation has no effect. It suits directions and
        /// offsets rather than positions.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3d MultiplyVector(in Vector3d point)
        {
            double _x = m11 * point.x + m12 * point.y + m13 * point.z;
            double _y = m21 * point.x + m22 * point.y + m23 * point.z;
            double _z = m31 * point.x + m32 * point.y + m33 * point.z;
            return new Vector3d(_x, _y, _z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            // An empty format falls through to the N5 default in ToString(string,
            // IFormatProvider).
            return ToString("");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Matrix4x4d other)
        {
            // Compares exactly with double ==, so a matrix holding NaN is not equal even to
            // itself, and 0.0 equals -0.0.
            return m11 == other.m11 && m12 == other.m12 && m13 == other.m13 && m14 == other.m14 &&
                   m21 == other.m21 && m22 == other.m22 && m23 == other.m23 && m24 == other.m24 &&
                   m31 == other.m31 && m32 == other.m32 && m33 == other.m33 && m34 == other.m34 &&
                   m41 == other.m41 && m42 == other.m42 && m43 == other.m43 && m44 == other.m44;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of another type gives false.
            return obj is Matrix4x4d other && Equals(other);
        }

        /// <summary>
        /// The default tolerance is the single-precision machine epsilon, 2^-23. Per-element rules
        /// come from TalmeroMath.EpsilonEqual.
        /// </summary>
        public bool EpslionEquals(Matrix4x4d m, double e = 1.1920928955078125e-07)
        {
            return
                TalmeroMath.EpsilonEqual(m11, m.m11, e) &&
                TalmeroMath.EpsilonEqual(m12, m.m12, e) &&
                TalmeroMath.EpsilonEqual(m13, m.m13, e) &&
                TalmeroMath.EpsilonEqual(m14, m.m14, e) &&
                TalmeroMath.EpsilonEqual(m21, m.m21, e) &&
                TalmeroMath.EpsilonEqual(m22, m.m22, e) &&
                TalmeroMath.EpsilonEqual(m23, m.m23, e) &&
                TalmeroMath.EpsilonEqual(m24, m.m24, e) &&
                TalmeroMath.EpsilonEqual(m31, m.m31, e) &&
                TalmeroMath.EpsilonEqual(m32, m.m32, e) &&
                TalmeroMath.EpsilonEqual(m33, m.m33, e) &&
                TalmeroMath.EpsilonEqual(m34, m.m34, e) &&
                TalmeroMath.EpsilonEqual(m41, m.m41, e) &&
                TalmeroMath.EpsilonEqual(m42, m.m42, e) &&
                TalmeroMath.EpsilonEqual(m43, m.m43, e) &&
                TalmeroMath.EpsilonEqual(m44, m.m44, e);
        }

        public override int GetHashCode()
        {
            // Adds all sixteen entries in the same order Equals compares them.
            HashCode hashCode = new HashCode();
            hashCode.Add(m11);
            hashCode.Add(m12);
            hashCode.Add(m13);
            hashCode.Add(m14);
            hashCode.Add(m21);
            hashCode.Add(m22);
            hashCode.Add(m23);
            hashCode.Add(m24);
            hashCode.Add(m31);
            hashCode.Add(m32);
            hashCode.Add(m33);
            hashCode.Add(m34);
            hashCode.Add(m41);
            hashCode.Add(m42);
            hashCode.Add(m43);
            hashCode.Add(m44);
            return hashCode.ToHashCode();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string ToString(string format)
        {
            return ToString(format, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string ToString(string f, IFormatProvider fp)
        {
            // The defaults give five decimals with the invariant culture's group separator: 1234.5
            // prints as "1,234.50000". Entries are separated by two spaces, and every row,
            // including the last, ends in "\n".
            if (string.IsNullOrEmpty(f))
            {
                f = "N5";
            }
            if (fp == null)
            {
                fp = CultureInfo.InvariantCulture.NumberFormat;
            }

            return m11.ToString(f, fp) + "  " + m12.ToString(f, fp) + "  " + m13.ToString(f, fp) + "  " + m14.ToString(f, fp) + "\n" +
                    m21.ToString(f, fp) + "  " + m22.ToString(f, fp) + "  " + m23.ToString(f, fp) + "  " + m24.ToString(f, fp) + "\n" +
                    m31.ToString(f, fp) + "  " + m32.ToString(f, fp) + "  " + m33.ToString(f, fp) + "  " + m34.ToString(f, fp) + "\n" +
                    m41.ToString(f, fp) + "  " + m42.ToString(f, fp) + "  " + m43.ToString(f, fp) + "  " + m44.ToString(f, fp) + "\n";
        }

        /// <summary>
        /// Each result entry is the dot product of a row of lhs with a column of rhs, so lhs * rhs
        /// applied to a column vector runs rhs first.
        /// </summary>
        public static Matrix4x4d operator *(Matrix4x4d lhs, Matrix4x4d rhs)
        {
            Matrix4x4d result;
            result.m11 = lhs.m11 * rhs.m11 + lhs.m12 * rhs.m21 + lhs.m13 * rhs.m31 + lhs.m14 * rhs.m41;
            result.m12 = lhs.m11 * rhs.m12 + lhs.m12 * rhs.m22 + lhs.m13 * rhs.m32 + lhs.m14 * rhs.m42;
            result.m13 = lhs.m11 * rhs.m13 + lhs.m12 * rhs.m23 + lhs.m13 * rhs.m33 + lhs.m14 * rhs.m43;
            result.m14 = lhs.m11 * rhs.m14 + lhs.m12 * rhs.m24 + lhs.m13 * rhs.m34 + lhs.m14 * rhs.m44;

            result.m21 = lhs.m21 * rhs.m11 + lhs.m22 * rhs.m21 + lhs.m23 * rhs.m31 + lhs.m24 * rhs.m41;
            result.m22 = lhs.m21 * rhs.m12 + lhs.m22 * rhs.m22 + lhs.m23 * rhs.m32 + lhs.m24 * rhs.m42;
            result.m23 = lhs.m21 * rhs.m13 + lhs.m22 * rhs.m23 + lhs.m23 * rhs.m33 + lhs.m24 * rhs.m43;
            result.m24 = lhs.m21 * rhs.m14 + lhs.m22 * rhs.m24 + lhs.m23 * rhs.m34 + lhs.m24 * rhs.m44;

            result.m31 = lhs.m31 * rhs.m11 + lhs.m32 * rhs.m21 + lhs.m33 * rhs.m31 + lhs.m34 * rhs.m41;
            result.m32 = lhs.m31 * rhs.m12 + lhs.m32 * rhs.m22 + lhs.m33 * rhs.m32 + lhs.m34 * rhs.m42;
            result.m33 = lhs.m31 * rhs.m13 + lhs.m32 * rhs.m23 + lhs.m33 * rhs.m33 + lhs.m34 * rhs.m43;
            result.m34 = lhs.m31 * rhs.m14 + lhs.m32 * rhs.m24 + lhs.m33 * rhs.m34 + lhs.m34 * rhs.m44;

            result.m41 = lhs.m41 * rhs.m11 + lhs.m42 * rhs.m21 + lhs.m43 * rhs.m31 + lhs.m44 * rhs.m41;
            result.m42 = lhs.m41 * rhs.m12 + lhs.m42 * rhs.m22 + lhs.m43 * rhs.m32 + lhs.m44 * rhs.m42;
            result.m43 = lhs.m41 * rhs.m13 + lhs.m42 * rhs.m23 + lhs.m43 * rhs.m33 + lhs.m44 * rhs.m43;
            result.m44 = lhs.m41 * rhs.m14 + lhs.m42 * rhs.m24 + lhs.m43 * rhs.m34 + lhs.m44 * rhs.m44;
            return result;
        }

        /// <summary>
        /// Scales all sixteen entries, m44 included. Multiply on the result therefore returns the
        /// same point as on lhs for any nonzero factor, because _w scales along with x, y and z.
        /// </summary>
        public static Matrix4x4d operator *(Matrix4x4d lhs, double rhs)
        {
            Matrix4x4d result;
            result.m11 = lhs.m11 * rhs;
            result.m12 = lhs.m12 * rhs;
            result.m13 = lhs.m13 * rhs;
            result.m14 = lhs.m14 * rhs;
            result.m21 = lhs.m21 * rhs;
            result.m22 = lhs.m22 * rhs;
            result.m23 = lhs.m23 * rhs;
            result.m24 = lhs.m24 * rhs;
            result.m31 = lhs.m31 * rhs;
            result.m32 = lhs.m32 * rhs;
            result.m33 = lhs.m33 * rhs;
            result.m34 = lhs.m34 * rhs;
            result.m41 = lhs.m41 * rhs;
            result.m42 = lhs.m42 * rhs;
            result.m43 = lhs.m43 * rhs;
            result.m44 = lhs.m44 * rhs;
            return result;
        }


        public static bool operator ==(Matrix4x4d lhs, Matrix4x4d rhs)
        {
            // Checks the same exact per-entry comparison as Equals, so the operators and Equals
            // always agree.
            return 
                lhs.m11 == rhs.m11 && lhs.m12 == rhs.m12 && lhs.m13 == rhs.m13 && lhs.m14 == rhs.m14 &&
                   lhs.m21 == rhs.m21 && lhs.m22 == rhs.m22 && lhs.m23 == rhs.m23 && lhs.m24 == rhs.m24 &&
                   lhs.m31 == rhs.m31 && lhs.m32 == rhs.m32 && lhs.m33 == rhs.m33 && lhs.m34 == rhs.m34 &&
                   lhs.m41 == rhs.m41 && lhs.m42 == rhs.m42 && lhs.m43 == rhs.m43 && lhs.m44 == rhs.m44;
        }

        public static bool operator !=(Matrix4x4d lhs, Matrix4x4d rhs)
        {
            return !(lhs == rhs);
        }


        /// <summary>
        /// Groups three Vector3d rows as named fields of a by-value struct.
        /// </summary>
        private struct CanonicalBasis
        {
            public Vector3d Row0;
            public Vector3d Row1;
            public Vector3d Row2;
        }

        /// <summary>
        /// Holds three unmanaged pointers to Vector3d, so it can only be used in unsafe code, and
        /// the values it points to must stay fixed in memory for as long as the pointers are read.
        /// </summary>
        [SecuritySafeCritical]
        private struct VectorBasis
        {
            public unsafe Vector3d* Element0;
            public unsafe Vector3d* Element1;
            public unsafe Vector3d* Element2;
        }
    }
}
