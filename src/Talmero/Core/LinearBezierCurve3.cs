/*
 * Straight segment between two nodes: points come from a clamped linear interpolation, and the
 * tangent is the constant unit direction from the first node to the second, independent of t and
 * of the projection.
 */
namespace Talmero.Core {
    public class LinearBezierCurve3 : BezierCurve3 {
        public LinearBezierCurve3() : base(2) { }
        public override Vector3f GetCurvePoint(float t, IProjection? projection = null) {
            t = TalmeroMath.Clamp(t, 0f, 1f);
            if(projection != null) {
                return (Vector3f)projection.Project(Vector3f.Lerp(nodes[0], nodes[1], t));
            } else {
                return Vector3f.Lerp(nodes[0], nodes[1], t);
            }
        }
        public override Vector3f GetCurveTangent(float t, IProjection? projection = null) {
            return (nodes[1] - nodes[0]).Normalized;
        }
    }
}
