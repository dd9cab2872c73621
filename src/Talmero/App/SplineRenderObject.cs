/*
 * Keeps the control points and shape settings of a spline and rebuilds its cubic Bezier segments
 * lazily. Changes to the point list, Smooth, Close or the projection settings only mark the curves
 * dirty; UpdateCurves recomputes them, refreshes the mesh projection and then raises
 * splineChangedEvent. Radius, Segment and RadiusSegments raise that event at once without touching
 * the curves. Curves therefore reflects point or shape edits only after UpdateCurves has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talmero.IData;
using Talmero.Render;
using Talmero.Core;

namespace Talmero.App
{
    public class SplineRenderObject : RenderObject
    {
        private bool _close = false;
        private bool _projectionCurve = false;
        private IMesh _projectionMesh;
        private MeshProjection _projection;
        private bool _useCollider = false;

        public Action<bool> useColliderCB;

        public event Action splineChangedEvent;

        private List<CubicBezierCurve3> _curves = new List<CubicBezierCurve3>();
        private bool _curveDirty = true;

        public readonly TalmeroObservableList<Vector3d> controlPoints = new TalmeroObservableList<Vector3d>();
        private double _radius = 0.3;
        private double _smooth = 0.5;
        private int _segment = 8;
        private int _radiusSegment = 6;

        public SplineRenderObject()
        {
            // Removing before adding keeps the handler from being attached twice.
            controlPoints.CollectionChanged -= OnControlPointsChanged;
            controlPoints.CollectionChanged += OnControlPointsChanged;
        }

        public bool UseCollider
        {
            get => _useCollider;
        }

        /// <summary>
        /// useColliderCB fires only on an actual change and only when withCB is true.
        /// </summary>
        public void SetUseCollider(bool use, bool withCB = true)
        {
            if (_useCollider != use)
            {
                _useCollider = use;
                if (withCB)
                    EventDispatcher.InvokeAction(useColliderCB, _useCollider);
            }
        }

        public double Radius
        {
            get => _radius;
            set
            {
                if (_radius != value)
                {
                    _radius = value;
                    EventDispatcher.InvokeAction(splineChangedEvent);
                }
            }
        }
        /// <summary>
        /// A new Smooth value takes effect on the next UpdateCurves; no event is raised here.
        /// </summary>
        public double Smooth
        {
            get => _smooth;
            set
            {
                if (_smooth != value)
                {
                    _smooth = value;
                    _curveDirty = true;
                }
            }
        }
        public int Segment
        {
            get => _segment;
            set
            {
                if (_segment != value)
                {
                    _segment = value;
                    EventDispatcher.InvokeAction(splineChangedEvent);
                }
            }
        }
        public int RadiusSegments
        {
            get => _radiusSegment;
            set
            {
                if (_radiusSegment != value)
                {
                    _radiusSegment = value;
                    EventDispatcher.InvokeAction(splineChangedEvent);
                }
            }
        }
        /// <summary>
        /// With Close set, the first point is repeated at the end of the sample so the last segment
        /// joins back to the start; this needs at least three points.
        /// </summary>
        public bool Close
        {
            get => _close;
            set
            {
                if (_close != value)
                {
                    _close = value;
                    _curveDirty = true;
                }
            }
        }

        /// <summary>
        /// Toggling projection rebuilds the projection at once and also marks the curves dirty.
        /// </summary>
        public bool ProjectionCurve
        {
            get => _projectionCurve;
            set
            {
                if (_projectionCurve != value)
                {
                    _projectionCurve = value;
                    _curveDirty = true;
                    SetProjection();
                }
            }
        }

        public IMesh ProjectionMesh
        {
            get => _projectionMesh;
            set
            {
                if (_projectionMesh != value)
                {
                    _projectionMesh = value;
                    _curveDirty = true;
                    SetProjection();
                }
            }
        }

        public MeshProjection Projection => _projection;

        public IReadOnlyList<CubicBezierCurve3> Curves => _curves;

        private void OnControlPointsChanged(object sender, CollectionChangedEventArgs<Vector3d> e)
        {
            _curveDirty = true;
        }

        /// <summary>
        /// Skips work unless the curves are dirty or forced is true. With fewer than two points the
        /// curve list is emptied; otherwise the points, plus the first point again when closed with
        /// more than two, are fitted with the current Smooth value. The event is raised in both
        /// cases.
        /// </summary>
        public void UpdateCurves(bool forced = false)
        {
            if (!forced && !_curveDirty) return;
            _curveDirty = false;

            if (controlPoints.Count < 2)
            {
                _curves.Clear();
            }
            else
            {
                List<Vector3d> sample = controlPoints.ToList();

                if (_close && controlPoints.Count > 2)
                    sample.Add(controlPoints[0]);

                // A new list replaces _curves, so a list obtained earlier from Curves keeps the
                // old segments.
                _curves = CurveUtils.ComputeCubicBezier(sample, _smooth);
                // Each rebuild creates a fresh MeshProjection from the current mesh.
                SetProjection();
            }

            EventDispatcher.InvokeAction(splineChangedEvent);
        }

        /// <summary>
        /// The projection is null unless projection is on and the mesh is present and not disposed.
        /// </summary>
        private void SetProjection()
        {
            if (!_projectionCurve || _projectionMesh == null || _projectionMesh.Disposed)
            {
                _projection = null;
                return;
            }
            _projection = new MeshProjection(_projectionMesh);
        }

        /// <summary>
        /// Detaches from the point list so its edits no longer mark this object dirty.
        /// </summary>
        protected override void DisposeImpl()
        {
            controlPoints.CollectionChanged -= OnControlPointsChanged;
        }
    }
}
