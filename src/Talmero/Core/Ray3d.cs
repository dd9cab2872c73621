using System;

namespace Talmero.Core
{
    /// <summary>
    /// Ray from origin along direction. Sequential: the native engine takes it by value.
    /// </summary>
    [Serializable]
    public struct Ray3d
    {
        public Vector3d origin;
        public Vector3d direction;

        /// <summary>
        /// The direction is normalised unless normalize is false.
        /// </summary>
        public Ray3d(Vector3d origin, Vector3d direction, bool normalize = true)
        {
            this.origin = origin;
            this.direction = normalize ? direction.Normalized : direction;
        }

        /// <summary>
        /// The ray in the matrix's target space, its direction normalised.
        /// </summary>
        public Ray3d Transform(Matrix4x4d matrix)
            => new Ray3d(matrix.Multiply3x4(origin), matrix.MultiplyVector(direction));

        public Vector3d PointAt(double t) => origin + direction * t;

        public static explicit operator Ray3d(Ray3f ray)
            => new Ray3d(ray.origin, ray.direction, false);
    }
}
