/*
 * Converts vectors, quaternions, matrices, colours, rays, boxes and planes between UnityEngine
 * types and the Talmero.Core double- and float-precision types. Most pairs copy fields one for
 * one, and changeCoordinate defaults to true. Rays, bounds and planes are converted by passing
 * their parts through the vector overloads, so all of them mirror in the same way. C# cannot
 * overload on return type alone, so Vector3 and Ray sources use Convert3d or Convert3f, and
 * Vector2 sources use Convert2d or Convert2f, to pick the target type.
 */
using Talmero.Core;
using UnityEngine;

namespace Talmero.App {

    /// <summary>
    /// Converts between engine math types and Talmero.Core types. With changeCoordinate set, the Z
    /// axis is mirrored to switch handedness. Applying the same conversion twice gives back the
    /// original value.
    /// </summary>
    public static class MathExtension {
        /// <summary>
        /// Double components are narrowed to float, so digits beyond float precision are lost; for
        /// example, 1.0000000001 becomes 1f.
        /// </summary>
        public static Vector4 Convert(this Vector4d v, bool changeCoordinate = true) {
            if(changeCoordinate) {
                // Mirroring negates only z: (1, 2, 3, 4) becomes (1, 2, -3, 4).
                return new Vector4((float)v.x, (float)v.y, (float)-v.z, (float)v.w);
            }
            return new Vector4((float)v.x, (float)v.y, (float)v.z, (float)v.w);
        }
        public static Vector4 Convert(this Vector4f v, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Vector4(v.x, v.y, -v.z, v.w);
            }
            return new Vector4(v.x, v.y, v.z, v.w);
        }

        public static Vector4d Convert(this Vector4 v, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Vector4d(v.x, v.y, -v.z, v.w);
            }
            return new Vector4d(v.x, v.y, v.z, v.w);
        }

        public static Vector3 Convert(this Vector3d v, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Vector3((float)v.x, (float)v.y, (float)-v.z);
            }
            return new Vector3((float)v.x, (float)v.y, (float)v.z);
        }

        public static Vector3 Convert(this Vector3f v, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Vector3(v.x, v.y, -v.z);
            }
            return new Vector3(v.x, v.y, v.z);
        }

        public static Vector3d Convert3d(this Vector3 v, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Vector3d(v.x, v.y, -v.z);
            }
            return new Vector3d(v.x, v.y, v.z);
        }
        public static Vector3f Convert3f(this Vector3 v, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Vector3f(v.x, v.y, -v.z);
            }
            return new Vector3f(v.x, v.y, v.z);
        }

        /// <summary>
        /// The two-dimensional overloads take no changeCoordinate flag, since there is no Z to
        /// mirror; x and y are copied unchanged.
        /// </summary>
        public static Vector2 Convert(this Vector2d v) {
            return new Vector2((float)v.x, (float)v.y);
        }
        public static Vector2 Convert(this Vector2f v) {
            return new Vector2(v.x, v.y);
        }
        public static Vector2d Convert2d(this Vector2 v) {
            return new Vector2d(v.x, v.y);
        }
        public static Vector2f Convert2f(this Vector2 v) {
            return new Vector2f(v.x, v.y);
        }

        /// <summary>
        /// Under a Z mirror a rotation turns the opposite way about the mirrored axis, which works
        /// out to negating x and y while keeping z and w; for example, (0.5, 0.5, 0.5, 0.5) becomes
        /// (-0.5, -0.5, 0.5, 0.5).
        /// </summary>
        public static Quaternion Convert(this Quaterniond q, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Quaternion((float)-q.x, (float)-q.y, (float)q.z, (float)q.w);
            }
            return new Quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w);
        }
        public static Quaterniond Convert(this Quaternion q, bool changeCoordinate = true) {
            if(changeCoordinate) {
                return new Quaterniond(-q.x, -q.y, q.z, q.w);
            }
            return new Quaterniond(q.x, q.y, q.z, q.w);
        }

        /// <summary>
        /// Core elements are named m11..m44 and engine elements m00..m33, so each index shifts by
        /// one. Mirroring computes S·M·S with S = diag(1, 1, -1, 1): an element is negated exactly
        /// when one of its two indices is the Z row or column, and m22 (both Z) keeps its sign. For
        /// example, a translation (1, 2, 3) in the last column becomes (1, 2, -3).
        /// </summary>
        public static Matrix4x4 Convert(this Matrix4x4d m, bool changeCoordinate = true) {
            Matrix4x4 mat = new();
            if(changeCoordinate) {
                mat.m00 = (float)m.m11;
                mat.m01 = (float)m.m12;
                mat.m02 = (float)-m.m13;
                mat.m03 = (float)m.m14;
                mat.m10 = (float)m.m21;
                mat.m11 = (float)m.m22;
                mat.m12 = (float)-m.m23;
                mat.m13 = (float)m.m24;
                mat.m20 = (float)-m.m31;
                mat.m21 = (float)-m.m32;
                mat.m22 = (float)m.m33;
                mat.m23 = (float)-m.m34;
                mat.m30 = (float)m.m41;
                mat.m31 = (float)m.m42;
                mat.m32 = (float)-m.m43;
                mat.m33 = (float)m.m44;
            } else {
                mat.m00 = (float)m.m11;
                mat.m01 = (float)m.m12;
                mat.m02 = (float)m.m13;
                mat.m03 = (float)m.m14;
                mat.m10 = (float)m.m21;
                mat.m11 = (float)m.m22;
                mat.m12 = (float)m.m23;
                mat.m13 = (float)m.m24;
                mat.m20 = (float)m.m31;
                mat.m21 = (float)m.m32;
                mat.m22 = (float)m.m33;
                mat.m23 = (float)m.m34;
                mat.m30 = (float)m.m41;
                mat.m31 = (float)m.m42;
                mat.m32 = (float)m.m43;
                mat.m33 = (float)m.m44;
            }
            return mat;
        }
        /// <summary>
        /// Uses the same index shift and sign pattern as the overload above, read in the other
        /// direction.
        /// </summary>
        public static Matrix4x4d Convert(this Matrix4x4 m, bool changeCoordinate = true) {
            Matrix4x4d mat = new();
            if(changeCoordinate) {
                mat.m11 = m.m00;
                mat.m12 = m.m01;
                mat.m13 = -m.m02;
                mat.m14 = m.m03;
                mat.m21 = m.m10;
                mat.m22 = m.m11;
                mat.m23 = -m.m12;
                mat.m24 = m.m13;
                mat.m31 = -m.m20;
                mat.m32 = -m.m21;
                mat.m33 = m.m22;
                mat.m34 = -m.m23;
                mat.m41 = m.m30;
                mat.m42 = m.m31;
                mat.m43 = -m.m32;
                mat.m44 = m.m33;
            } else {
                mat.m11 = m.m00;
                mat.m12 = m.m01;
                mat.m13 = m.m02;
                mat.m14 = m.m03;
                mat.m21 = m.m10;
                mat.m22 = m.m11;
                mat.m23 = m.m12;
                mat.m24 = m.m13;
                mat.m31 = m.m20;
                mat.m32 = m.m21;
                mat.m33 = m.m22;
                mat.m34 = m.m23;
                mat.m41 = m.m30;
                mat.m42 = m.m31;
                mat.m43 = m.m32;
                mat.m44 = m.m33;
            }
            return mat;
        }

        /// <summary>
        /// Colour channels are copied unchanged and take no coordinate flag; Colorf pairs with the
        /// float Color, and Colorb pairs with Color32.
        /// </summary>
        public static Color Convert(this Colorf c) {
            return new Color(c.r, c.g, c.b, c.a);
        }
        public static Color32 Convert(this Colorb c) {
            return new Color32(c.r, c.g, c.b, c.a);
        }
        public static Colorf Convert(this Color c) {
            return new Colorf(c.r, c.g, c.b, c.a);
        }
        public static Colorb Convert(this Color32 c) {
            return new Colorb(c.r, c.g, c.b, c.a);
        }
        /// <summary>
        /// Origin and direction go separately through the Vector3 overloads, so both are mirrored
        /// with the same flag.
        /// </summary>
        public static Ray3d Convert3d(this Ray r, bool changeCoordinate = true) {
            var origin = r.origin.Convert3d(changeCoordinate);
            var direction = r.direction.Convert3d(changeCoordinate);
            return new Ray3d(origin, direction);
        }
        /// <summary>
        /// Both parts are converted to double-precision vectors first and then cast to Vector3f.
        /// </summary>
        public static Ray3f Convert3f(this Ray r, bool changeCoordinate = true) {
            var origin = r.origin.Convert3d(changeCoordinate);
            var direction = r.direction.Convert3d(changeCoordinate);
            return new Ray3f((Vector3f)origin, (Vector3f)direction);
        }
        /// <summary>
        /// The matrix is applied in engine space before any mirroring. The origin is transformed as
        /// a point, so it picks up translation. The direction is transformed as a vector, which
        /// ignores translation, and is then normalised so that scale in the matrix does not change
        /// its length.
        /// </summary>
        public static Ray3d Convert3d(this Ray r, in Matrix4x4 m, bool changeCoordinate = true) {
            var origin = m.MultiplyPoint(r.origin).Convert3d(changeCoordinate);
            var direction = m.MultiplyVector(r.direction).normalized.Convert3d(changeCoordinate);
            return new Ray3d(origin, direction, false);
        }
        public static Ray3f Convert3f(this Ray r, in Matrix4x4 m, bool changeCoordinate = true) {
            var origin = m.MultiplyPoint(r.origin).Convert3d(changeCoordinate);
            var direction = m.MultiplyVector(r.direction).normalized.Convert3d(changeCoordinate);
            return new Ray3f((Vector3f)origin, (Vector3f)direction, false);
        }
        /// <summary>
        /// Core rays come back through the core-to-engine vector overloads with the same flag.
        /// </summary>
        public static Ray Convert(this Ray3d r, bool changeCoordinate = true) {
            var origin = r.origin.Convert(changeCoordinate);
            var direction = r.direction.Convert(changeCoordinate);
            return new Ray(origin, direction);
        }
        public static Ray Convert(this Ray3f r, bool changeCoordinate = true) {
            var origin = r.origin.Convert(changeCoordinate);
            var direction = r.direction.Convert(changeCoordinate);
            return new Ray(origin, direction);
        }
        public static Bounds Convert(this AxisAlignedBox3d b, bool changeCoordinate = true) {
            // Bounds is built from a centre and a size. The size is the box's own diagonal, not
            // mirrored: mirroring swaps the Z ends but keeps the lengths.
            return new Bounds(center: b.Center.Convert(changeCoordinate), size: b.Diagonal.Convert(false));
        }
        public static AxisAlignedBox3d Convert(this Bounds b, bool changeCoordinate = true) {
            // Mirroring swaps the Z ends, so the box's Z min comes from the engine max and its Z
            // max from the engine min.
            var min = new Vector3(b.min.x, b.min.y, changeCoordinate ? b.max.z : b.min.z).Convert3d(changeCoordinate);
            // Worked example with mirroring: a Bounds spanning z 1 to 3 takes min z from max.z
            // (3), which mirrors to -3. It takes max z from min.z (1), which mirrors to -1. The
            // box then spans -3 to -1, with min still below max.
            var max = new Vector3(b.max.x, b.max.y, changeCoordinate ? b.min.z : b.max.z).Convert3d(changeCoordinate);
            return new AxisAlignedBox3d(min, max);
        }
        /// <summary>
        /// Rects and 2D boxes take no coordinate flag; a Rect is read by its min and max corners.
        /// </summary>
        public static AxisAlignedBox2d Convert(this Rect r) {
            return new AxisAlignedBox2d(r.min.Convert2d(), r.max.Convert2d());
        }
        /// <summary>
        /// The Rect is rebuilt from the box's Min corner plus its Width and Height; for example,
        /// Min (1, 2), Width 3 and Height 4 give Rect(1, 2, 3, 4).
        /// </summary>
        public static Rect Convert(this AxisAlignedBox2d b) {
            return new Rect(b.Min.Convert(), new Vector2((float)b.Width, (float)b.Height));
        }
        public static Rect Convert(this AxisAlignedBox2f b) {
            return new Rect(b.Min.Convert(), new Vector2(b.Width, b.Height));
        }
        public static Plane Convert(this Plane3d p, bool changeCoordinate = true) {
            var normal = p.normal.Convert(changeCoordinate);
            // The normal is mirrored with the flag, and the core constant carries the opposite
            // sign to the engine's distance, so a constant of 5 becomes a distance of -5.
            var distance = -(float)p.constant;
            return new Plane(normal, distance);
        }
        public static Plane3d Convert(this Plane p, bool changeCoordinate = true) {
            var normal = p.normal.Convert3d(changeCoordinate);
            var distance = -p.distance;
            return new Plane3d(normal, distance);
        }
    }
}
