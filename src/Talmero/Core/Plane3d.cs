/*
 * Represents a plane as the points p where normal·p equals constant, and answers side, distance,
 * projection and crossing queries against it. The constructors normalize the normal so that
 * Distance returns a true signed distance, and the other queries build on that. The segment
 * queries classify both endpoints with GetSide, then project them onto the plane and interpolate
 * by their distance ratio. The line and ray queries solve normal·(p + t·direction) = constant
 * directly.
 */
using System;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    [Serializable]
    public struct Plane3d
    {
        public Vector3d normal;
        /// <summary>
        /// Signed offset along the unit normal; a point lies on the plane when normal·point equals
        /// constant.
        /// </summary>
        public double constant;

        public static Plane3d Empty {
            get { return new Plane3d(Vector3d.Zero, 0.0); }
        }

        public Plane3d(Vector3d normal, double constant)
        {
            this.normal = normal;
            this.normal.Normalize();
            this.constant = constant;
        }
        /// <summary>
        /// Constant is computed from the already normalized normal, so point lies on the plane
        /// whatever the input length.
        /// </summary>
        public Plane3d(Vector3d normal, Vector3d point)
        {
            this.normal = normal;
            this.normal.Normalize();
            this.constant = this.normal.Dot(point);
        }
        /// <summary>
        /// The normal follows (p2-p1)×(p3-p1), so it points toward the side from which p1,p2,p3
        /// appear counter-clockwise.
        /// </summary>
        public Plane3d(in Vector3d p1, in Vector3d p2, in Vector3d p3)
        {
            Vector3d a = p2 - p1;
            Vector3d b = p3 - p1;
            this.normal = a.UnitCross(b);
            this.constant = this.normal.Dot(p1);
        }

        /// <summary>
        /// Negating both terms keeps the same points on the plane but flips the sign of Distance
        /// and GetSide.
        /// </summary>
        public void Reverse()
        {
            normal = -normal;
            constant = -constant;
        }


        /// <summary>
        /// Positive on the side the normal points to; e.g. normal (0,0,1), constant 2 and point
        /// (0,0,5) give 3.
        /// </summary>
        public double Distance(in Vector3d point)
        {
            return normal.Dot(point) - constant;
        }


        /// <summary>
        /// Points within 1e-6 count as on the plane, and the segment tests below rely on that 0.
        /// </summary>
        public int GetSide(in Vector3d point)
        {
            double d = Distance(point);
            if (d > 1e-6f)
                return 1;
            if (d < -1e-6f)
                return -1;
            else
                return 0;
        }


        /// <summary>
        /// Continuing the Distance example, (0,0,5) moves back by 3 to (0,0,2).
        /// </summary>
        public Vector3d ClosestPoint(in Vector3d point)
        {
            double dist = Distance(point);
            return point - this.normal * dist;
        }



        /// <summary>
        /// A parallel line yields Vector3d.Zero with no failure flag.
        /// </summary>
        public Vector3d IntersectionLine(in Vector3d point1, in Vector3d point2)
        {
            TryIntersectionLine(point1, point2, out Vector3d result);
            return result;
        }

        public bool TryIntersectionLine(in Vector3d p1, in Vector3d p2, out Vector3d intersect)
        {
            Vector3d n = this.normal;
            // The line is infinite; this fails when it is parallel within 1e-6, or when p1 equals
            // p2.
            if (Math.Abs(n.Dot(p1 - p2)) < 1e-6f)
            {
                intersect = Vector3d.Zero;
                return false;
            }
            Vector3d delta = p2 - p1;
            Vector3d diff = this.normal * this.constant;
            // t = (constant - normal·p1)/(normal·delta) may leave [0,1]: plane z=2 with p1 (0,0,0)
            // and p2 (0,0,4) gives t=0.5, and with p2 (0,0,1) it gives t=2; both yield (0,0,2).
            intersect = p1 + delta * ((diff - p1).Dot(normal) / delta.Dot(normal));
            return true;
        }


        public Vector3d IntersectTwoPoint(in Vector3d p1, in Vector3d p2)
        {
            TryIntersectTwoPoint(p1, p2, out Vector3d result, out double ratio);
            return result;
        }

        /// <summary>
        /// Returns double.MaxValue when there is no crossing and also when an endpoint lies on the
        /// plane.
        /// </summary>
        public double IntersectTwoPointLerpRatio(in Vector3d p1, in Vector3d p2)
        {
            TryIntersectTwoPoint(p1, p2, out Vector3d result, out double ratio);
            return ratio;
        }

        public bool TryIntersectTwoPoint(in Vector3d p1, in Vector3d p2, out Vector3d intersect, out double ratio)
        {
            int sign_a = GetSide(p1);
            int sign_b = GetSide(p2);
            // Endpoints on the same side, including both on the plane, count as no crossing.
            if (sign_a == sign_b)
            {
                intersect = Vector3d.Zero;
                ratio = double.MaxValue;
                return false;
            }
            if (sign_a == 0)
            {
                intersect = p1;
                ratio = double.MaxValue;
                return true;
            }
            if (sign_b == 0)
            {
                intersect = p2;
                ratio = double.MaxValue;
                return true;
            }

            double a = Distance(p1);
            Vector3d a_o = p1 - (a * this.normal);
            a = Math.Abs(a);

            double b = Distance(p2);
            Vector3d b_o = p2 - (b * this.normal);
            b = Math.Abs(b);

            // Projection is affine, so lerping the projected endpoints by a/(a+b) gives the true
            // crossing; e.g. distances +1 and -3 give ratio 0.25.
            ratio = a / (a + b);
            intersect = Vector3d.Lerp(a_o, b_o, ratio);
            return true;
        }



        /// <summary>
        /// Unlike TryIntersectTwoPoint, an endpoint on the plane gives ratio 0 or 1, and a segment
        /// lying in the plane succeeds with Vector3d.Max and ratio -1.
        /// </summary>
        public bool TryIntersectionPoint(in Vector3d p1, in Vector3d p2, out Vector3d intersect, out double ratio)
        {
            int sign_a = GetSide(p1);
            int sign_b = GetSide(p2);
            if (sign_a == sign_b)
            {
                if (sign_a == 0)
                {
                    intersect = Vector3d.Max;
                    ratio = -1;
                    return true;
                }
                intersect = Vector3d.Zero;
                ratio = double.MaxValue;
                return false;
            }
            if (sign_a == 0)
            {
                intersect = p1;
                ratio = 0;
                return true;
            }
            if (sign_b == 0)
            {
                intersect = p2;
                ratio = 1;
                return true;
            }

            // find vertices projected to plane
            double a = Distance(p1);
            Vector3d a_o = p1 - (a * this.normal);
            a = Math.Abs(a);

            double b = Distance(p2);
            Vector3d b_o = p2 - (b * this.normal);
            b = Math.Abs(b);

            // interpolate to find [maybe virtual] edge point that on plane
            ratio = a / (a + b);
            intersect = Vector3d.Lerp(a_o, b_o, ratio);
            return true;
        }



        /// <summary>
        /// Ray intersection. Assumes Normal vector is normalized.
        /// </summary>
        public bool Raycast(Ray3d ray, out double dist)
        {
            // Solves t = (constant - normal·origin)/(normal·direction), measured in direction
            // lengths; e.g. origin (0,0,0) with direction (0,0,1) against plane z=2 gives 2.
            double vd = Vector3d.Dot(ray.direction, this.normal);
            double vo = this.constant - Vector3d.Dot(ray.origin, this.normal);

            // if resut is 0, ray is coplanar
            if (TalmeroMath.EpsilonEqual(vd, 0, 2.220446049250313e-16)) {
                dist = 0;
                return false;
            }

            dist = vo / vd;

            // A hit behind the origin or exactly at it returns false, though dist still holds t.
            return (dist > 0);
        }


        /// <summary>
        /// project 3D direction vector into plane
        /// </summary>
        public Vector3d ProjectDirectionVector(in Vector3d dir)
        {
            // Removes the normal component; e.g. (1,0,1) with normal (0,0,1) becomes (1,0,0).
            Vector3d back_to_plane = (Vector3d.Dot(dir, this.normal)) * this.normal;
            return dir - back_to_plane;
        }
    }

}
