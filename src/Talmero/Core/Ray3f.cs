using System;

namespace Talmero.Core
{
    /// <summary>
    /// Float ray from origin along direction.
    /// </summary>
    [Serializable]
    public struct Ray3f
    {
        public Vector3f origin;
        public Vector3f direction;

        /// <summary>
        /// The direction is normalised unless normalize is false.
        /// </summary>
        public Ray3f(Vector3f origin, Vector3f direction, bool normalize = true)
        {
            this.origin = origin;
            this.direction = normalize ? direction.Normalized : direction;
        }

        public static explicit operator Ray3f(Ray3d ray)
            => new Ray3f((Vector3f)ray.origin, (Vector3f)ray.direction, false);
    }
}
