using System;

namespace Talmero.Core
{
    /// <summary>
    /// Triangle utilities that operate directly on (v0,v1,v2) ref args, for efficiency
    /// </summary>
    public static class Triangle3
    {
        /// <summary>
        /// Compute area of triangle
        /// </summary>
        public static double Area(ref Vector3d v1, ref Vector3d v2, ref Vector3d v3)
        {
            // 0.5f is exact in double. Example: (0,0,0), (2,0,0), (0,2,0) gives cross length 4 and
            // area 2. Collinear points give 0.
            const double factorHalf = (0.5f);
            Vector3d bc = v2 - v1;
            Vector3d bd = v3 - v1;
            Vector3d cross = bc.Cross(bd);
            return factorHalf * (cross).Length;
        }

        /// <summary>
        /// Compute area of triangle
        /// </summary>
        public static double Area(Vector3d v1, Vector3d v2, Vector3d v3)
        {
            const double factorHalf = (0.5f);
            Vector3d bc = v2 - v1;
            Vector3d bd = v3 - v1;
            Vector3d cross = bc.Cross(bd);
            return factorHalf * (cross).Length;
        }

        /// <summary>
        /// compute 'triangle aspect ratio' of triangle
        /// </summary>
        public static double AspectRatio(ref Vector3d v1, ref Vector3d v2, ref Vector3d v3)
        {
            // abc / (8(s-a)(s-b)(s-c)) with s the half-perimeter. Equilateral gives 1: sides 1,1,1
            // give 1/(8·0.125) = 1. Thinner triangles give larger values, and the denominator
            // reaches 0 for collinear points.
            double d1 = v1.Distance(v2);
            double d2 = v2.Distance(v3);
            double d3 = v3.Distance(v1);
            double s = (d1 + d2 + d3) / 2;
            return d1 * d2 * d3 / (8 * ((s - d1) * (s - d2) * (s - d3)));
        }


        public static double AspectRatio(Vector3d v1, Vector3d v2, Vector3d v3)
            => AspectRatio(ref v1, ref v2, ref v3);


        /// <summary>
        /// Compute normal vector of triangle
        /// </summary>
        public static Vector3d Normal(ref Vector3d v1, ref Vector3d v2, ref Vector3d v3)
        {
            // (v2-v1)×(v3-v2) equals (v2-v1)×(v3-v1), so the result is the right-hand normal of
            // the winding v1→v2→v3.
            Vector3d A = v2 - v1;
            Vector3d B = v3 - v2;
            return A.Cross(B).Normalized;
        }




        /// <summary>
        /// Normal of triangle defined by abc
        /// </summary>
        public static Vector3d Normal(Vector3d v1, Vector3d v2, Vector3d v3)
            => Normal(ref v1, ref v2, ref v3);




        /// <summary>
        /// Compute barycentric coordinates of point vP inside the triangle defined by vertices V0,V1,V2
        /// </summary>
        public static Vector3d BarycentricCoords(ref Vector3d vPoint, ref Vector3d V0, ref Vector3d V1, ref Vector3d V2)
        {
            // a weights V0, b weights V1 and c = 1 - a - b weights V2, the same order PointAt
            // uses. A point equal to V0 gives (1,0,0). All three are in [0,1] only inside the
            // triangle. A degenerate triangle makes the denominator 0.
            Vector3d v0 = V0 - V2, v1 = V1 - V2, v2 = vPoint - V2;

            double dot00 = v0.Dot(v0);
            double dot01 = v0.Dot(v1);
            double dot11 = v1.Dot(v1);
            double dot20 = v0.Dot(v2);
            double dot21 = v1.Dot(v2);

            double invDenom = 1.0f / (dot00 * dot11 - dot01 * dot01);
            double a = (dot11 * dot20 - dot01 * dot21) * invDenom;
            double b = (dot00 * dot21 - dot01 * dot20) * invDenom;
            double c = 1.0f - a - b;
            return new Vector3d(a, b, c);
        }




        /// <summary>
        /// Compute barycentric coordinates of point vP inside the triangle defined by vertices V0,V1,V2
        /// </summary>
        public static Vector3d BarycentricCoords(Vector3d vPoint, Vector3d V0, Vector3d V1, Vector3d V2)
        {
            return BarycentricCoords(ref vPoint, ref V0, ref V1, ref V2);
        }



        /// <summary>
        /// Compute barycentric coordinates of 2D point vP inside the triangle defined by vertices V0,V1,V2
        /// Returned as Vector3 because there are 3 coordinates
        /// </summary>
        public static Vector3d BarycentricCoords(Vector2d vPoint, Vector2d V0, Vector2d V1, Vector2d V2)
        {
            // Same solve as the 3D version, with the same weight order.
            Vector2d v0 = V0 - V2, v1 = V1 - V2, v2 = vPoint - V2;

            double dot00 = v0.Dot(v0);
            double dot01 = v0.Dot(v1);
            double dot11 = v1.Dot(v1);
            double dot20 = v0.Dot(v2);
            double dot21 = v1.Dot(v2);

            double invDenom = 1.0f / (dot00 * dot11 - dot01 * dot01);
            double a = (dot11 * dot20 - dot01 * dot21) * invDenom;
            double b = (dot00 * dot21 - dot01 * dot20) * invDenom;
            double c = 1.0f - a - b;
            return new Vector3d(a, b, c);
        }

    }





    /// <summary>
    /// A Vector3 triangle
    /// </summary>
    public struct Triangle3d
    {
        public Vector3d v1, v2, v3;

        public Triangle3d(Vector3d _v1, Vector3d _v2, Vector3d _v3)
        {
            v1 = _v1; v2 = _v2; v3 = _v3;
        }


        /// <summary>
        /// Triangle vertex by index
        /// </summary>
        public Vector3d this[int key]
        {
            get { return (key == 0) ? v1 : ((key == 1) ? v2 : v3); }
            set {
                if (key == 0) v1 = value;
                else if (key == 1) v2 = value;
                else v3 = value;
            }
        }


        /// <summary>
        /// Normal vector of triangle
        /// </summary>
        public Vector3d Normal {
            get { return Triangle3.Normal(ref v1, ref v2, ref v3); }
        }


        /// <summary>
        /// compute triangle area (0.5*cross)
        /// </summary>
        public double Area {
            get { return Triangle3.Area(ref v1, ref v2, ref v3); }
        }


        /// <summary>
        /// compute 'triangle aspect ratio' of triangle
        /// </summary>
        public double AspectRatio {
            get { return Triangle3.AspectRatio(ref v1, ref v2, ref v3); }
        }


        /// <summary>
        /// Center of mass of triangle
        /// </summary>
        public Vector3d Center {
            // Average of the vertices, e.g. (0,0,0), (3,0,0), (0,3,0) gives (1,1,0).
            get { return (v1 + v2 + v3) / 3; }
        }




        /// <summary>
        /// Get position defined by barycentric coordinates bary0/bary1/bary2
        /// </summary>
        /// <returns></returns>
        public Vector3d PointAt(double bary0, double bary1, double bary2)
        {
            // Weights are not normalized; if they do not sum to 1, the result is scaled about the
            // origin.
            return (bary0 * v1) + (bary1 * v2) + (bary2 * v3);
        }


        /// <summary>
        /// Get position defined by barycentric coordinates bary.x/bary.y/bary.z
        /// </summary>
        public Vector3d PointAt(Vector3d bary)
        {
            return (bary.x * v1) + (bary.y * v2) + (bary.z * v3);
        }



        /// <summary>
        /// given cartesian point in plane of triangle, return barycentric coords wrt triangle
        /// </summary>
        public Vector3d BarycentricCoords(Vector3d point)
        {
            return Triangle3.BarycentricCoords(point, v1, v2, v3);
        }



        /// <summary>
        /// get angle in degrees at v_nth, where nth=0,1,2. If invalid nth, 0 is returned
        /// </summary>
        public double GetAngleDegree(int nth)
        {
            // Any nth other than 1 or 2 measures the angle at v1.
            Vector3d a, b;
            if (nth == 1) {
                a = v3 - v2;
                b = v1 - v2;
            } else if (nth == 2) {
                a = v1 - v3;
                b = v2 - v3;
            } else {
                a = v2 - v1;
                b = v3 - v1;
            }
            a.Normalize();
            b.Normalize();
            return Vector3d.AngleDegree(a, b);
        }





        public AxisAlignedBox3d GetBoundary()
        {
            // Filled one axis at a time from the per-axis min and max of the three vertices.
            AxisAlignedBox3d box = new AxisAlignedBox3d();
            TalmeroMath.MinMax(v1.x, v2.x, v3.x, out box.Min.x, out box.Max.x);
            TalmeroMath.MinMax(v1.y, v2.y, v3.y, out box.Min.y, out box.Max.y);
            TalmeroMath.MinMax(v1.z, v2.z, v3.z, out box.Min.z, out box.Max.z);
            return box;
        }




        /* conversions */
        public static implicit operator Triangle3d(Triangle3f v)
        {
            return new Triangle3d((Vector3d)v.v1, (Vector3d)v.v2, (Vector3d)v.v3);
        }
        public static explicit operator Triangle3f(Triangle3d v)
        {
            return new Triangle3f((Vector3f)v.v1, (Vector3f)v.v2, (Vector3f)v.v3);
        }
    }
}
