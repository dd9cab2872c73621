/*
 * Holds the state of a sphere render object. Collider and render flags are stored and each real
 * change is reported to its delegate through EventDispatcher.InvokeAction. The radius is set
 * through LocalScale. The collider flag starts off and the render flag starts on. Disposal nulls
 * both delegates.
 */
using System;
using Talmero.Core;
using Talmero.Render;

namespace Talmero.App
{
    public class SphereRenderObject : RenderObject
    {
        private bool _useCollider = false;
        public bool UseCollider => _useCollider;

        private bool _useRender = true;
        public bool UseRender => _useRender;

        public void SetRadius(double radius)
        {
            // Builds the scale from the single radius value, so a radius of 3 gives Vector3d(3).
            // This reports to no callback.
            LocalScale = new Vector3d(radius);
        }

        // 0: SetUseCollider(bool useCollider)
        public Action<bool> useColliderCb;
        // 5: SetUseRender()
        public Action<bool> useRenderCb;



        #region Private

        /// <summary>
        /// 設定是否使用碰撞組件
        /// </summary>
        public void SetUseCollider(bool useCollider, bool withCB = true)
        {
            // A repeated value returns early, so listeners hear only real changes.
            if (_useCollider == useCollider) return;
            _useCollider = useCollider;

            // With withCB false the flag changes silently.
            if(withCB) EventDispatcher.InvokeAction(useColliderCb, _useCollider);
        }

        /// <summary>
        /// 設定是否開啟渲染模式
        /// </summary>
        public void SetUseRender(bool useRender, bool withCB = true)
        {
            if (_useRender == useRender) return;
            _useRender = useRender;

            if(withCB) EventDispatcher.InvokeAction(useRenderCb, _useRender);
        }

        public void PrimitiveClearCallbacks()
        {
            useColliderCb = null;
            useRenderCb = null;
        }

        #endregion

        protected override void DisposeImpl()
        {
            // Clears both delegates so a disposed sphere stops notifying.
            PrimitiveClearCallbacks();
        }
    }
}
