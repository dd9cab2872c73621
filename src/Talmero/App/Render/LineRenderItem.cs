/*
 * Mirrors a LineRenderObject's point list and its width, loop and world-space flags onto a Unity
 * LineRenderer. The constructor runs Init, which finds or adds the LineRenderer, subscribes to the
 * point list and the three property callbacks, and then copies every current point and setting so
 * the renderer starts in step. After that, OnPointsChanged applies each list change in place where
 * it can (an append, removal of the last point, or one point changed) and otherwise copies the
 * whole list again through SetFromList. OnDestroyItem removes the subscriptions again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Talmero.Core;
using Talmero.Render;

namespace Talmero.App.Render
{
    public partial class LineRenderItem : RenderItemBase
    {
        /// <summary>
        /// Found or added by Init. Every setter below throws while it is still null, so none of
        /// them may run before Init.
        /// </summary>
        private LineRenderer _lineRenderer;
        /// <summary>
        /// Kept typed so the point list and the line callbacks can be reached without casting
        /// _renderObj. It is set only after the base constructor has already wired the common
        /// callbacks.
        /// </summary>
        private LineRenderObject _lineRenderObject;
        public LineRenderItem(LineRenderObject obj, GameObject unityObj = null) :
            base(obj, unityObj)
        {
            _lineRenderObject = obj;

            // Init must run after _lineRenderObject is assigned, because it reads the points and
            // properties from it.
            Init();
        }

        protected override GameObject CreateBaseObject()
        {
            return new GameObject("LineRenderItem");
        }

        /// <summary>
        /// Gives the base material handling this LineRenderer. Until Init has run it is null, and
        /// material changes are then skipped.
        /// </summary>
        protected override Renderer GetRender() => _lineRenderer;

        protected override void OnDestroyItem()
        {
            // Without the typed render object there are no subscriptions of this class to remove.
            if (_lineRenderObject == null)
                return;
            ClearCB();
        }

        private void Init()
        {
            // Reuses a LineRenderer already on the game object, for example one passed to the
            // constructor, before adding a new one.
            if (_lineRenderer == null)
            {
                _lineRenderer = _gameObject.GetComponent<LineRenderer>();
                if (_lineRenderer == null)
                {
                    _lineRenderer = _gameObject.AddComponent<LineRenderer>();
                }
            }
            TalmeroObservableList<Vector3d> points = _lineRenderObject.Points;



            // Removing before adding keeps exactly one subscription per handler if Init runs again
            // on the same object.
            points.CollectionChanged -= OnPointsChanged;
            points.CollectionChanged += OnPointsChanged;

            _lineRenderObject.lineWidthCB -= SetWidth;
            _lineRenderObject.lineWidthCB += SetWidth;
            _lineRenderObject.lineCloseCB -= SetClose;
            _lineRenderObject.lineCloseCB += SetClose;
            _lineRenderObject.lineViewWorldCB -= SetViewWorld;
            _lineRenderObject.lineViewWorldCB += SetViewWorld;

            // flush
            _lineRenderer.positionCount = points.Count;
            // Copies the points already in the list, so a line created with points draws them
            // without waiting for a change event.
            for (int i = 0; i < points.Count; i++)
            {
                _lineRenderer.SetPosition(i, points[i].Convert());
            }

            // Pushes the current width, loop and world-space settings once. Later changes arrive
            // through the callbacks subscribed above.
            SetWidth(_lineRenderObject.LineWith);
            SetClose(_lineRenderObject.LineClose);
            SetViewWorld(_lineRenderObject.LineViewWorld);

        }
        /// <summary>
        /// Undoes every subscription made in Init, so the render object no longer calls into this
        /// item after it is torn down.
        /// </summary>
        private void ClearCB()
        {
            _lineRenderObject.Points.CollectionChanged -= OnPointsChanged;
            _lineRenderObject.lineWidthCB -= SetWidth;
            _lineRenderObject.lineCloseCB -= SetClose;
            _lineRenderObject.lineViewWorldCB -= SetViewWorld;
        }

        /// <summary>
        /// The same width goes to both ends, giving a line of constant width. The double is
        /// narrowed to float.
        /// </summary>
        private void SetWidth(double width)
        {
            if (_lineRenderer == null)
                throw new NullReferenceException("LineRenderer is not initialized.");

            _lineRenderer.startWidth = (float)width;
            _lineRenderer.endWidth = (float)width;
        }

        private void SetClose(bool close)
        {
            if (_lineRenderer == null)
                throw new NullReferenceException("LineRenderer is not initialized.");

            _lineRenderer.loop = close;
        }

        private void SetViewWorld(bool viewWorld)
        {
            if (_lineRenderer == null)
                throw new NullReferenceException("LineRenderer is not initialized.");

            // When false, positions are taken relative to the game object's transform rather than
            // in world space.
            _lineRenderer.useWorldSpace = viewWorld;
        }

        /// <summary>
        /// Chooses the cheapest update for each kind of change. Change kinds that match no branch
        /// below leave the renderer as it is.
        /// </summary>
        private void OnPointsChanged(object sender, CollectionChangedEventArgs<Vector3d> e)
        {
            if (_lineRenderer == null)
                throw new NullReferenceException("LineRenderer is not initialized.");
            // The sender is the point list itself. The full-copy branches read their points from
            // it.
            TalmeroObservableList<Vector3d> list = sender as TalmeroObservableList<Vector3d>;
            if (e.Action == CollectionChangeType.Clear)
            {
                // A clear empties the renderer; no point is left in the list to re-read.
                _lineRenderer.positionCount = 0;
            }
            else if (e.Action == CollectionChangeType.Replace)
            {
                // A replace is handled by copying the whole list again.
                SetFromList(_lineRenderer, list);
            }
            else if (e.Action == CollectionChangeType.ItemChanged)
            {
                // A point changed in place is written into its existing slot.
                _lineRenderer.SetPosition(e.Indices[0], e.NewItems[0].Convert());
            }
            else if (e.Action == CollectionChangeType.Add)
            {
                bool needRebuild = false;
                // Inserted items whose index falls inside the current positions shift the
                // later points, so the whole list is copied again.
                if (e.NewItems.Count >= 1 )
                {
                    // Example: the renderer holds 4 positions. An item added at index 4 or later
                    // needs no rebuild, while an insert at index 1 shifts points 1 to 3, so the
                    // list is copied again.
                    foreach (int index in e.Indices)
                    {
                        if (index < _lineRenderer.positionCount)
                        {
                            needRebuild = true;
                            break;
                        }
                    }
                }
                if (needRebuild)
                {
                    SetFromList(_lineRenderer,list);
                }
                else
                {
                    // Appended items follow the current last position. With 4 positions and 2 new
                    // items, the count becomes 6 and the new items fill slots 4 and 5 in the order
                    // of NewItems.
                    int start = _lineRenderer.positionCount;
                    _lineRenderer.positionCount += e.NewItems.Count;
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        _lineRenderer.SetPosition(start + i, e.NewItems[i].Convert());
                    }
                }
            }
            else if (e.Action == CollectionChangeType.Replace)
            {
                _lineRenderer.SetPosition(e.Indices[0], e.NewItems[0].Convert());
            }
            else if (e.Action == CollectionChangeType.Remove)
            {
                // Removing only the last point just shortens the renderer: with 5 positions,
                // removing index 4 drops the count to 4. Any other removal shifts later points, so
                // the list is copied again.
                if (e.OldItems.Count == 1 && e.Indices[0] == _lineRenderer.positionCount - 1)
                {
                    _lineRenderer.positionCount--;
                }
                else
                {
                    SetFromList(_lineRenderer, list);
                }
            }
        }

        /// <summary>
        /// Resizes the renderer to the list's count and rewrites every slot. An empty list leaves
        /// zero positions.
        /// </summary>
        private void SetFromList(LineRenderer lineRender, TalmeroObservableList<Vector3d> container)
        {
            _lineRenderer.positionCount = container.Count;
            for (int i = 0; i < container.Count; i++)
            {
                _lineRenderer.SetPosition(i, container[i].Convert());
            }
        }
    }
}
