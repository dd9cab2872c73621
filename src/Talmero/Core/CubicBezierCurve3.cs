/*
 * Cubic Bezier segment defined by four nodes, two endpoints and two handles. GetCurvePoint
 * evaluates the Bernstein form and returns the end nodes exactly at t = 0 and t = 1, which lets
 * CurveUtils detect closed chains by comparing endpoints.
 */
using System;

namespace Talmero.Core {
    public class CubicBezierCurve3 : BezierCurve3 {
        public CubicBezierCurve3() : base(4) { }
        public CubicBezierCurve3(Vector3f[] inputNodes) : base(4) {
            // Any other length throws instead of being clamped, unlike the base constructor.
            if (inputNodes.Length != 4) {
                throw new System.ArgumentException("CubicBezierCurve3 must have exactly 4 nodes.");
            }
            for (int i=0; i<4; i++) {
                nodes[i] = inputNodes[i];
            }
        }
        public CubicBezierCurve3(Vector3f p1, Vector3f p2, Vector3f p3, Vector3f p4) : base(4) {
            nodes[0] = p1;
            nodes[1] = p2;
            nodes[2] = p3;
            nodes[3] = p4;
        }

        public override Vector3f GetCurvePoint(float t, IProjection? projection = null) {
            Vector3f point;
            if (t == 0) {
                point = nodes[0];
            } else if (t == 1) {
                point = nodes[3];
            } else {
                t = TalmeroMath.Clamp(t, 0f, 1f);
                float u = 1 - t;
                point = u*u*u*nodes[0] + 3*u*u*t*nodes[1] + 3*u*t*t*nodes[2] + t*t*t*nodes[3];
            }
            
            if(projection != null) {
                return (Vector3f)projection.Project(point);
            } else {
                return point;
            }
        }
        /// <summary>
        /// Returns the unnormalized derivative, so its length varies along the curve; at t = 0 it
        /// is three times the offset of the first handle. The projection argument is not used.
        /// </summary>
        public override Vector3f GetCurveTangent(float t, IProjection? projection = null) {
            t = TalmeroMath.Clamp(t, 0f, 1f);
            float u = 1 - t;
            return 3*u*u    *(nodes[1]-nodes[0]) + 
                   6*u*t    *(nodes[2]-nodes[1]) +
                   3*t*t    *(nodes[3]-nodes[2]);
        }
    }
}
