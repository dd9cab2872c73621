/*
 * Keeps the state of a line to be drawn: an observable point list, a width, a closed flag and a
 * world-view flag. Each scalar setter stores its value and then reports it through
 * EventDispatcher.InvokeAction to its delegate. Point edits go straight to the observable list and
 * use no delegate. Disposal empties the point list.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// 基本線條渲染用物件
    /// 只作為渲染屬性的保存
    /// </summary>
    public class LineRenderObject : Talmero.Render.RenderObject
    {
        /// <summary>
        /// The list object is created once and never replaced, so holders of Points keep seeing
        /// later edits.
        /// </summary>
        private readonly TalmeroObservableList<Vector3d> _points = new();
        public TalmeroObservableList<Vector3d> Points => _points;

        private bool _lineClose = false;

        /// <summary>
        /// Default width is 0.5 until SetLineWidth is called.
        /// </summary>
        private double _lineWith = 0.5;

        private bool _lineViewWorld = true;

        public Action<double> lineWidthCB;
        public Action<bool> lineCloseCB;
        public Action<bool> lineViewWorldCB;

        public double LineWith => _lineWith;

        public bool LineClose => _lineClose;

        public bool LineViewWorld => _lineViewWorld;

        protected override void DisposeImpl()
        {
            _points.Clear();
        }

        #region Private

        /// <summary>
        /// 直接覆寫目前的點列表
        /// </summary>
        public void SetPoints(IEnumerable<Vector3d> newPoints)
        {
            // Clearing before appending leaves the list holding exactly the new sequence, in its
            // order.
            _points.Clear();
            _points.AddRange(newPoints);
        }

        /// <summary>
        /// 直接將點序列附加到點列表上
        /// </summary>
        public void AddPoints(IEnumerable<Vector3d> newPoints)
        {
            // Appends after the existing points and keeps them.
            _points.AddRange(newPoints);
        }

        /// <summary>
        /// 清除所有點
        /// </summary>
        public void ClearPoints()
        {
            _points.Clear();
        }

        /// <summary>
        /// 增加一個點在點列表末端上
        /// </summary>
        public void AddPoint(Vector3d point)
        {
            _points.Add(point);
        }

        /// <summary>
        /// 設定線條寬度
        /// </summary>
        public void SetLineWidth(double width, bool withCB = true)
        {
            // Width is clamped to at least 0.01, so 0 or -3 becomes 0.01 and 2.5 stays 2.5. There
            // is no equality check, so every call notifies the listener, even when the value is
            // unchanged.
            _lineWith = Math.Max(width, 0.01);

            if(withCB) EventDispatcher.InvokeAction(lineWidthCB ,_lineWith);
        }

        /// <summary>
        /// 設定線條是否封閉
        /// </summary>
        public void SetLineClose(bool close, bool withCB = true)
        {
            // Unlike the mesh and primitive setters, this stores and notifies even when the value
            // is the same.
            _lineClose = close;
            
            if(withCB) EventDispatcher.InvokeAction(lineCloseCB ,_lineClose);
        }

        /// <summary>
        /// 設定線條高度資料是否依賴世界坐標系
        /// </summary>
        public void SetLineViewWorld(bool viewWorld, bool withCB = true)
        {
            // Also notifies on every call, changed or not.
            _lineViewWorld = viewWorld;

            if(withCB) EventDispatcher.InvokeAction(lineViewWorldCB ,_lineViewWorld);
        }

        #endregion

    }
}
