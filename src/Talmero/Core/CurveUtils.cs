/*
 * Turns a run of control points into a chain of cubic Bezier segments through every point, and
 * samples such a chain back into a point array. ComputeCubicBezier computes a handle vector at
 * each point in parallel. It then joins each neighbouring pair with a cubic whose inner nodes are
 * the points pushed forward and back along those handles. A chain whose first and last points are
 * equal is treated as a loop.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talmero.Core
{
    public class CurveUtils {
        public static List<CubicBezierCurve3> ComputeCubicBezier(IReadOnlyList<Vector3d> controlPoints, double smooth) {
            return ComputeCubicBezier(controlPoints, smooth, 0, controlPoints.Count);
        }
        public static List<CubicBezierCurve3> ComputeCubicBezier(
            IReadOnlyList<Vector3d> controlPoints, 
            double smooth, 
            int startIdx,
            int count
            ) {
            if (controlPoints == null || controlPoints.Count < 2) {
                TalmeroDebug.LogError("controlPoints is null or has less than 2 points");
                return new List<CubicBezierCurve3>();
            }

            if (count < 2) {
                TalmeroDebug.LogError("count must be 2 or more");
                return new List<CubicBezierCurve3>();
            }

            // Exact equality of first and last point marks a loop, which needs the repeated point
            // plus at least three others.
            bool closed = controlPoints.First() == controlPoints.Last();
            if (closed && controlPoints.Count < 4) {
                TalmeroDebug.LogError("controlPoints must be 4 or more for closed curve");
                return new List<CubicBezierCurve3>();
            }

            if (startIdx < 0 || startIdx + count > controlPoints.Count) {
                TalmeroDebug.LogError("startIdx or count is out of range");
                return new List<CubicBezierCurve3>();
            }

            List<CubicBezierCurve3> curves 
                = new List<CubicBezierCurve3>(count - 1);
            int iend = startIdx + count;
            int size = controlPoints.Count;
            int lastIdx = size - 1;
            var tangents = new Vector3d[count];
            // Clamped to 0..1 and halved, so smooth 1 gives handles half the summed length of the
            // neighbouring segments.
            smooth = TalmeroMath.Clamp(smooth, 0, 1) * 0.5;

            // Compute tangents at each control point
            Parallel.For(startIdx, iend, i => {
                // Each iteration writes only its own tangents slot; neighbours outside the range
                // are still read, so a sub-range gets the same handles as the full chain.
                int nextIdx = (i + 1) % size;
                int prevIdx = (i - 1 + size) % size;

                // On a loop the end points coincide, so index 0 takes size - 2 as predecessor and
                // the last index takes 1 as successor, skipping the duplicate.
                if (closed && i == 0) {
                    prevIdx = size - 2;
                } else if (closed && i == lastIdx) {
                    nextIdx = 1;
                }

                var vec_l = controlPoints[i] - controlPoints[prevIdx];
                var vec_r = controlPoints[nextIdx] - controlPoints[i];
                Vector3d tan;
                double dist;
                // Open ends use their single segment; interior points use the bisector of both
                // unit directions scaled by both lengths, e.g. lengths 1 and 3 with smooth 1 give
                // a handle of length 0.5 * 4 = 2.
                if (!closed && i == 0) {
                    tan = vec_r.Normalized;
                    dist = vec_r.Length;
                } else if (!closed && i == size - 1) {
                    tan = vec_l.Normalized;
                    dist = vec_l.Length;
                } else {
                    tan = (vec_l.Normalized + vec_r.Normalized).Normalized;
                    dist = vec_l.Length + vec_r.Length;
                }
                tangents[i - startIdx] = tan * smooth * dist;
            });

            // Stopping one short yields count - 1 segments, each from point i to i + 1.
            iend--;
            for (int i = startIdx; i < iend; i++) {
                int i0 = i - startIdx;
                int i1 = i0 + 1;
                curves.Add(new CubicBezierCurve3(
                    (Vector3f)controlPoints[i],
                    (Vector3f)(controlPoints[i] + tangents[i0]),
                    (Vector3f)(controlPoints[i + 1] - tangents[i1]),
                    (Vector3f)controlPoints[i + 1]
                ));
            }
            return curves;
        }

        public static Vector3d[]? ComputeBezierCurvePoints(IReadOnlyList<CubicBezierCurve3> curves, int segments, IProjection? projector = null) {
            return ComputeBezierCurvePoints(curves, segments, 0, curves.Count, projector);
        }
        public static Vector3d[]? ComputeBezierCurvePoints(IReadOnlyList<CubicBezierCurve3> curves, int segments, int startIdx, int count, IProjection? projector = null) {
            if (curves == null || curves.Count == 0) {
                return null;
            }

            int N = curves.Count;
            if (startIdx + count > N) {
                return null;
            }

            // Cubic segments return their end nodes exactly, so this equality is exact; the output
            // counts as closed only when the whole chain is sampled.
            bool closed = curves.First().GetCurvePoint(0) == curves.Last().GetCurvePoint(1);
            if (closed) {
                closed = startIdx == 0 && count == N;
            }
            // Each segment gives S points at t = k / S, never reaching t = 1, which starts the
            // next segment; segments 3 gives t = 0, 0.25, 0.5, 0.75.
            int S = segments + 1;
            // An open chain needs one extra slot for the final end point; a closed one omits it as
            // it equals the first point.
            int point_count = closed ? S * count : S * count + 1;
            var points = new Vector3d[point_count];
            int iend = startIdx + count;

            Parallel.For(startIdx, iend, (i) => {
                var curve = curves[i];
                // Segment blocks do not overlap, so parallel iterations write disjoint slots.
                int offset = (i - startIdx) * S;
                float dt = 1.0f / S;
                for (int k = 0, S_ = segments + 1; k < S_; k++) {
                    float t = k * dt;
                    int pointIdx = offset + k;
                    if (projector == null) {
                        points[pointIdx] = (Vector3d)curve.GetCurvePoint(t);
                    } else {
                        points[pointIdx] = projector.Project(
                            (Vector3d)curve.GetCurvePoint(t)
                        );
                    }

                }
            });
            if (!closed) {
                points[point_count - 1] = (Vector3d)curves[iend - 1].GetCurvePoint(1);
            }
            return points;
        }
    }
}
