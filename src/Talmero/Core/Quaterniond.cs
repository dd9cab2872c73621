using System;

namespace Talmero.Core
{
    /// <summary>
    /// Rotation as a unit quaternion (x, y, z, w).
    /// </summary>
    [Serializable]
    public struct Quaterniond
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Quaterniond(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaterniond Identity => new Quaterniond(0, 0, 0, 1);

        /// <summary>
        /// The rotated x, y and z axes.
        /// </summary>
        public Vector3d AxisX => this * Vector3d.AxisX;
        public Vector3d AxisY => this * Vector3d.AxisY;
        public Vector3d AxisZ => this * Vector3d.AxisZ;

        /// <summary>
        /// The opposite rotation of a unit quaternion.
        /// </summary>
        public static Quaterniond Inverse(Quaterniond q) => new Quaterniond(-q.x, -q.y, -q.z, q.w);

        /// <summary>
        /// Rotation by angle radians about the axis.
        /// </summary>
        public static Quaterniond AxisAngleR(Vector3d axis, double angle)
        {
            Vector3d n = axis.Normalized * Math.Sin(angle / 2);
            return new Quaterniond(n.x, n.y, n.z, Math.Cos(angle / 2));
        }

        /// <summary>
        /// Rotation by angle degrees about the axis.
        /// </summary>
        public static Quaterniond AxisAngleD(Vector3d axis, double angle) => AxisAngleR(axis, angle * Math.PI / 180.0);

        /// <summary>
        /// The shortest rotation that turns direction from into direction to.
        /// </summary>
        public static Quaterniond FromToRotation(Vector3d from, Vector3d to)
        {
            Vector3d a = from.Normalized, b = to.Normalized;
            double dot = Vector3d.Dot(a, b);
            if (dot < -0.999999)
            {
                // Opposite directions: half a turn about any axis perpendicular to from.
                Vector3d axis = Math.Abs(a.x) < 0.9 ? new Vector3d(0, a.z, -a.y) : new Vector3d(-a.z, 0, a.x);
                return AxisAngleR(axis, Math.PI);
            }
            Vector3d cross = Vector3d.Cross(a, b);
            return new Quaterniond(cross.x, cross.y, cross.z, 1 + dot).Normalized();
        }

        public bool EpsilonEqual(Quaterniond q, double epsilon)
            => Math.Abs(x - q.x) <= epsilon && Math.Abs(y - q.y) <= epsilon && Math.Abs(z - q.z) <= epsilon && Math.Abs(w - q.w) <= epsilon;

        /// <summary>
        /// Rotation by the angles in degrees: about z first, then x, then y.
        /// </summary>
        public static Quaterniond EulerAngles(Vector3d degrees)
            => AxisAngleD(Vector3d.AxisY, degrees.y) * AxisAngleD(Vector3d.AxisX, degrees.x) * AxisAngleD(Vector3d.AxisZ, degrees.z);

        /// <summary>
        /// The rotation t of the way from a to b along the shorter arc.
        /// </summary>
        public static Quaterniond Slerp(Quaterniond a, Quaterniond b, float t)
        {
            double cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (cos < 0)
            {
                b = new Quaterniond(-b.x, -b.y, -b.z, -b.w);
                cos = -cos;
            }
            double wa = 1 - t, wb = t;
            if (cos < 0.9995)
            {
                double angle = Math.Acos(cos), sin = Math.Sin(angle);
                wa = Math.Sin((1 - t) * angle) / sin;
                wb = Math.Sin(t * angle) / sin;
            }
            return new Quaterniond(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w).Normalized();
        }

        /// <summary>
        /// This quaternion divided by its length.
        /// </summary>
        private Quaterniond Normalized()
        {
            double length = Math.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaterniond(x / length, y / length, z / length, w / length);
        }

        /// <summary>
        /// The angles in degrees, each in (-180, 180], that EulerAngles turns back into this rotation.
        /// </summary>
        public Vector3d GetEuler()
        {
            // Entries of the rotation matrix R = Ry * Rx * Rz that the angles are read from.
            double m02 = 2 * (x * z + w * y), m12 = 2 * (y * z - w * x), m22 = 1 - 2 * (x * x + y * y);
            double m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
            double m00 = 1 - 2 * (y * y + z * z), m20 = 2 * (x * z - w * y);
            double ax = Math.Asin(Math.Clamp(-m12, -1.0, 1.0)), ay, az;
            if (Math.Abs(m12) < 0.999999)
            {
                ay = Math.Atan2(m02, m22);
                az = Math.Atan2(m10, m11);
            }
            else
            {
                ay = Math.Atan2(-m20, m00);
                az = 0;
            }
            static double Degrees(double r) => r <= -Math.PI ? 180.0 : r * 180.0 / Math.PI;
            return new Vector3d(Degrees(ax), Degrees(ay), Degrees(az));
        }

        /// <summary>
        /// a after b: the rotation b, then a.
        /// </summary>
        public static Quaterniond operator *(Quaterniond a, Quaterniond b) => new Quaterniond(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>
        /// The rotation that turns the z axis to forward and the y axis as near to up as it can.
        /// </summary>
        public static Quaterniond LookRotation(Vector3d forward, Vector3d up)
        {
            Vector3d z = forward.Normalized;
            Vector3d x = Vector3d.Cross(up, z).Normalized;
            Vector3d y = Vector3d.Cross(z, x);
            // The matrix whose columns are the axes x, y and z.
            var axes = new Matrix4x4d(x.x, y.x, z.x, 0,
                                      x.y, y.y, z.y, 0,
                                      x.z, y.z, z.z, 0,
                                      0, 0, 0, 1);
            return axes.ExtractRotation();
        }

        /// <summary>
        /// Rotates the vector.
        /// </summary>
        public static Vector3d operator *(Quaterniond q, Vector3d v)
        {
            // v + 2w(u x v) + 2u x (u x v), with u the vector part.
            var u = new Vector3d(q.x, q.y, q.z);
            var t = Vector3d.Cross(u, v) * 2;
            return v + t * q.w + Vector3d.Cross(u, t);
        }

        public override string ToString() => $"{x} {y} {z} {w}";
    }
}
