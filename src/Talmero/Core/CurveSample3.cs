/*
 * Value type holding one point on a curve: position, tangent, parameter t and cumulative distance
 * from the start.
 */
namespace Talmero.Core {
    // Sample result.
    public struct CurveSample3 {
        public readonly Vector3f position;
        public readonly Vector3f tangent;
        public readonly float t;
        public readonly float distanceInCurve;

        /// <summary>
        /// The -1 defaults mark a parameter or distance the caller did not supply.
        /// </summary>
        public CurveSample3(Vector3f position, Vector3f tangent, float t = -1, float distanceInCurve = -1) {
            this.position = position;
            this.tangent = tangent;
            this.t = t;
            this.distanceInCurve = distanceInCurve;
        }

        public CurveSample3 Lerp(CurveSample3 other, float t) {
            return Lerp(this, other, t);
        }
        /// <summary>
        /// Blends every field linearly, so an interpolated tangent is not renormalized;
        /// BezierCurve3 uses this between table entries.
        /// </summary>
        public static CurveSample3 Lerp(CurveSample3 a, CurveSample3 b, float t) {
            return new CurveSample3(
                Vector3f.Lerp(a.position, b.position, t),
                Vector3f.Lerp(a.tangent, b.tangent, t),
                TalmeroMath.Lerp(a.t, b.t, t),
                TalmeroMath.Lerp(a.distanceInCurve, b.distanceInCurve, t)
                );
        }
    }
}
