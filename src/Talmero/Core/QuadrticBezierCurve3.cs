/*
 * Quadratic Bezier segment with three nodes, evaluated in Bernstein form, with the end nodes
 * returned exactly at t = 0 and t = 1.
 */
namespace Talmero.Core {
    public class QuadrticBezierCurve3 : BezierCurve3 {
        public QuadrticBezierCurve3() : base(3) { }
        public override Vector3f GetCurvePoint(float t, IProjection? projection = null) {
            t = TalmeroMath.Clamp(t, 0f, 1f);
            Vector3f point;
            float u = 1 - t;
            if (t == 0) {
                point = nodes[0];
            } else if (t == 1) {
                point = nodes[2];
            } else {
                // At t = 0.5 the weights are 0.25, 0.5 and 0.25.
                point = u*u*nodes[0] + 2*u*t*nodes[1] + t*t*nodes[2];
            }
            if(projection != null) {
                return (Vector3f)projection.Project(point);
            } else {
                return point;
            }
        }
        /// <summary>
        /// Unnormalized derivative; at t = 0.5 it equals nodes[2] - nodes[0]. The projection
        /// argument is not used.
        /// </summary>
        public override Vector3f GetCurveTangent(float t, IProjection? projection = null) {
            t = TalmeroMath.Clamp(t, 0f, 1f);
            float u = 1 - t;
            return   2*u*(nodes[1]-nodes[0]) + 
                     2*t*(nodes[2]-nodes[1]);
        }
    }
}
