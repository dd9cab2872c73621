/*
 * Approximates a Bezier curve of two to four nodes by a table of samples taken at evenly spaced
 * parameter values, so callers can look up positions by distance along the curve. Subclasses
 * supply the point and derivative formulas, and ComputeSamples calls them. It adds up the
 * straight-line gaps between consecutive samples to give each sample a cumulative distance and the
 * curve a total length. The first read of CurveSamples, CurveLength or GetSampleAtDistance builds
 * the table. SetNode discards it, so the next read rebuilds it from the changed nodes.
 */
using System.Linq;

namespace Talmero.Core {
    public abstract class BezierCurve3 : ICurve3 {
        const int BASIC_SAMPLE_COUNT = 30;
        const int MAXIMUM_SAMPLE_COUNT = 200;
        const int MINIMUM_SAMPLE_COUNT = 2;
        /// <summary>
        /// One entry per control point; the array length fixes the degree, e.g. four nodes for a
        /// cubic.
        /// </summary>
        protected Vector3f[] nodes;
        /// <summary>
        /// Stays -1 until ComputeSamples runs, then holds the polyline length through the sampled
        /// points, which is at most the true arc length.
        /// </summary>
        protected float curveLength = -1;
        protected int sampleCount = BASIC_SAMPLE_COUNT;
        /// <summary>
        /// Null means not yet built or discarded; every reader here tests this field, not
        /// isSamplesComputed, before using the table.
        /// </summary>
        protected CurveSample3[] curveSamples = null;
        protected bool computeSamplesFail = false;
        protected bool isSamplesComputed = false;

        public abstract Vector3f GetCurvePoint(float t, IProjection? projection = null);
        public abstract Vector3f GetCurveTangent(float t, IProjection? projection = null);
        public CurveSample3[] CurveSamples {
            get {
                if (curveSamples == null) {
                    ComputeSamples();
                }
                return curveSamples!;
            }
        }
        public bool ComputeSamplesFailed => computeSamplesFail;
        public bool IsSamplesComputed => isSamplesComputed;
        public float CurveLength {
            get {
                if(curveSamples == null) {
                    ComputeSamples();
                }
                return curveLength;
            }
        }
        public int CurveDimension => nodes.Length;
        public int SampleCount {
            get => sampleCount;
            // Clamped to 2..200, so 1 becomes 2 and 500 becomes 200; at least two samples keep the
            // step count in ComputeSamples above zero.
            set => sampleCount = TalmeroMath.Clamp(value, MINIMUM_SAMPLE_COUNT, MAXIMUM_SAMPLE_COUNT);
        }
        public int MaxNodeCount => nodes.Length;


        public BezierCurve3(int nth) {
            // The lower bound reuses the minimum sample count of 2, so a request for 1 or 7 nodes
            // becomes 2 or 4, linear through cubic.
            nth = TalmeroMath.Clamp(nth, MINIMUM_SAMPLE_COUNT, 4);
            nodes = new Vector3f[nth];
            curveSamples = null;
        }

        public CurveSample3 GetSampleAtDistance(float d, IProjection? projection = null) {
            if (curveSamples == null) {
                ComputeSamples();
            }

            // Exact endpoints return the first or last sample directly, so the searches below only
            // see interior distances.
            var dist_clamped = TalmeroMath.Clamp(d, 0, curveLength);
            if (dist_clamped == curveLength) {
                return curveSamples!.Last();
            } else if (dist_clamped == 0) {
                return curveSamples!.First();
            }

            // For an interior distance both searches return the sample at or before it, leaving
            // index + 1 inside the table.
            int index_left = SampleCount > 15 ?
                BinarySearchAtDistance(curveSamples, dist_clamped, 0, curveSamples!.Length - 1) :
                LinearSearchAtDistance(curveSamples, dist_clamped);
            var prev_sample = curveSamples![index_left];
            var next_sample = curveSamples![index_left + 1];

            // Fraction of the way between the two samples, e.g. distances 2 and 4 with d = 3 give
            // 0.5; a zero-length gap uses 0 to avoid dividing by zero.
            var r = prev_sample.distanceInCurve == next_sample.distanceInCurve ?
                0 : (d - prev_sample.distanceInCurve) / (next_sample.distanceInCurve - prev_sample.distanceInCurve);
            var curve_sample = CurveSample3.Lerp(prev_sample, next_sample, r);

            // Only the position is projected; tangent, parameter and distance stay in curve space.
            if (projection != null) {
                return new CurveSample3(
                    (Vector3f)projection.Project(curve_sample.position),
                    curve_sample.tangent,
                    curve_sample.t,
                    curve_sample.distanceInCurve
                    );
            } else {
                return curve_sample;
            }
        }

        public void SetNode(int index, Vector3f point) {
            if (index < 0 || index >= nodes.Length) {
                TalmeroDebug.LogError($"current curve does not support node{index}");
                return;
            }
            nodes[index] = point;
            // Clearing the table makes the next read rebuild samples and length from the new node.
            curveSamples = null;
            isSamplesComputed = false;
        }

        void ComputeSamples() {
            // n samples span n - 1 equal parameter steps; with the default 30 the step is 1/29.
            int sample_TID = SampleCount - 1; // sample_id = 0, 1, ... n-1
            float sample_dt = 1f / sample_TID;

            curveLength = 0;
            curveSamples = new CurveSample3[SampleCount];

            // Starting from the t = 0 point makes the first gap zero, so sample 0 has distance 0,
            // which the linear search relies on.
            var prev_P = GetCurvePoint(0f);
            for (int k = 0; k < sample_TID; k++) {
                float t = sample_dt * k;
                Vector3f P = GetCurvePoint(t);
                Vector3f V = GetCurveTangent(t);
                curveLength += P.Distance(ref prev_P);
                curveSamples[k] = new CurveSample3(P, V, t, distanceInCurve: curveLength);
                prev_P = P;
            }
            // The last sample is evaluated at exactly t = 1 rather than k * dt, so it lands on the
            // end node without rounding drift.
            Vector3f S = GetCurvePoint(1f);
            Vector3f T = GetCurveTangent(1f);
            curveLength += S.Distance(ref prev_P);
            curveSamples[sample_TID] = new CurveSample3(S, T, 1, curveLength);
            isSamplesComputed = true;
        }

        /// <summary>
        /// Keeps the target between samples s and e and halves the range until they are adjacent;
        /// with 30 samples the first split is at 14. An exact hit returns mid, which lies below e
        /// and so still has a right neighbour.
        /// </summary>
        int BinarySearchAtDistance(CurveSample3[] samples, float d, int s, int e) {
            if (e - s <= 1) {
                return s;
            }

            int mid = (e + s)/2;
            var mid_sample = samples[mid];
            if (mid_sample.distanceInCurve > d) {
                return BinarySearchAtDistance(samples, d, s, mid);
            } else if (mid_sample.distanceInCurve < d) {
                return BinarySearchAtDistance(samples, d, mid, e);
            } else {
                return mid;
            }
        }

        /// <summary>
        /// Returns the sample before the first one beyond d; the final return falls back to the
        /// last pair when no sample exceeds d.
        /// </summary>
        int LinearSearchAtDistance(CurveSample3[] samples, float d) {
            for (int i=0; i<samples.Length; i++) {
                if (samples[i].distanceInCurve > d) {
                    return (i-1);
                }
            }
            return samples.Length - 2;
        }
    }
}
