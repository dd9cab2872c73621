/*
 * Holds the render settings of a triangle mesh and relays them to listener delegates. The
 * listeners are a command channel carrying MeshActionType values, one delegate per boolean
 * setting, and a set of color delegates. The boolean setters store a flag and notify only when it
 * changes. Wireframe is the exception: it has no delegate and works by adding or removing the
 * "MeshWireframe" material. The color methods keep no state and only forward their arguments.
 * Disposal sends Destory on the command channel first and only then clears every delegate, so the
 * listener still receives that last command.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.Render;
using Talmero.IData;

namespace Talmero.App
{
    /// <summary>
    /// 三角網格渲染用物件
    /// 作為渲染的相關定義
    /// </summary>
    public class MeshRenderObject : Talmero.Render.RenderObject
    {
        /// <summary>
        /// Starts null. It is replaced only through SetMesh.
        /// </summary>
        private IMesh _mesh;
        public IMesh Mesh => _mesh;


        /// <summary>
        /// Defaults to solid mode. Changes show up as a material, not as a callback.
        /// </summary>
        private bool _wireframe = false;
        /// <summary>
        /// 屬性Wireframe的取值和設置。
        ///此屬性控制物體是以線框模式（Wireframe）還是實體模式（Solid）呈現。
        /// 當物體處於線框模式（Wireframe）時，它會以線框模式呈現，意思是只顯示物體的邊緣線條，而物體內部是透明的。
        ///當物體處於實體模式（Solid）時，它會以實體模式呈現，意思是物體以實心形式顯示，其內部也會被填滿而不是透明。
        ///通過設置這個屬性的值為true或false，可以切換物體在實體模式和線框模式之間的切換。
        ///在實體模式下，物體會以實體形式呈現，而在線框模式下，物體會以透明線框形式呈現。
        /// </summary>
        // wireframe
        public bool Wireframe => _wireframe;

        // flatShading
        private bool _flatShading = true;
        public bool FlatShading => _flatShading;

        // colliderAutoUpdate
        private bool _colliderAutoUpdate = true;
        public bool ColliderAutoUpdate => _colliderAutoUpdate;

        /// <summary>
        /// Unlike the box, cylinder and sphere objects, the collider is on by default here.
        /// </summary>
        private bool _useCollider = true;
        public bool UseCollider => _useCollider;

        private bool _useRender = true;
        public bool UseRender => _useRender;


        /// <summary>
        /// Command channel. It receives UpdateMesh, UpdateRender, UpdateMeshForced and Destory from
        /// the methods below.
        /// </summary>
        public Action<MeshActionType> action;

        // ColliderAutoUpdate
        public Action<bool> colliderAutoUpdate;

        // FlatShading
        public Action<bool> flatShadingCb;

        // UseCollider
        public Action<bool> useColliderCb;

        // UseRender
        public Action<bool> useRenderCb;

        /// <summary>
        /// The color delegates take no stored values. Each receives only the arguments of its
        /// matching method: colorActionCb for ColorAction, setColorCb1 to setColorCb3 for the three
        /// SetColors overloads, then addColorCb and removeColorCb.
        /// </summary>
        public Action<MeshColorAction, MeshColorType> colorActionCb;
        public Action<Colorf, MeshColorType> setColorCb1;
        public Action<Colorf[], MeshColorType> setColorCb2;
        public Action<IEnumerable<int>, Colorf, MeshColorType> setColorCb3;
        public Action<IEnumerable<int>, Colorf, MeshColorType> addColorCb;
        public Action<IEnumerable<int>, MeshColorType> removeColorCb;


        /// <summary>
        /// An unnamed mesh object gets the name "Default".
        /// </summary>
        public MeshRenderObject() : this("Default") { }

        public MeshRenderObject(string name) : base(name) { }


        #region Private


        public void ColorAction(MeshColorAction action, MeshColorType type)
        {
            EventDispatcher.InvokeAction(colorActionCb, action, type);
        }


        /// <summary>
        /// 更新網格渲染設定
        /// </summary>
        public void MeshUpdate(bool updateRender = true)
        {
            // UpdateMesh is always sent first. UpdateRender follows only when updateRender is
            // true, so MeshUpdate(false) sends a single command.
            EventDispatcher.InvokeAction(action, MeshActionType.UpdateMesh);
            if(updateRender) EventDispatcher.InvokeAction(action, MeshActionType.UpdateRender);
        }

        /// <summary>
        /// 設定使用的網格
        /// 只有在更換的網格不一樣時才觸發渲染更新
        /// </summary>
        public void SetMesh(IMesh mesh, bool withCB = true)
        {
            // IMesh is an interface, so this is a reference comparison. Passing the same instance
            // after editing it sends nothing; use MeshUpdate to push such edits.
            if (mesh == _mesh) return;
            _mesh = mesh;

            // A new mesh sends UpdateMeshForced, not the UpdateMesh that MeshUpdate uses.
            if(withCB) EventDispatcher.InvokeAction(action, MeshActionType.UpdateMeshForced);
        }

        /// <summary>
        /// 設定是否開啟線框模式
        /// </summary>
        public void SetWireframe(bool wireframe)
        {
            // The early return stops the wireframe material from being added twice or removed when
            // it is absent.
            if (_wireframe == wireframe) return;
            _wireframe = wireframe;
            if (_wireframe)
            {
                // Looked up or created by the name "MeshWireframe"; the removal below relies on
                // that same name.
                AddMaterial(MaterialHandler.Instance.CreateOrFindMaterial("MeshWireframe", 0));
            }
            else
            {
                RemoveMaterial("MeshWireframe");
            }
        }

        /// <summary>
        /// 設定是否開啟平面著色模式
        /// </summary>
        public void SetFlatShading(bool flatShading, bool withCB = true)
        {
            // Only a real change is stored and reported.
            if (_flatShading == flatShading) return;
            _flatShading = flatShading;

            if(withCB) EventDispatcher.InvokeAction(flatShadingCb, _flatShading);
        }

        /// <summary>
        /// 設定是否啟動渲染時同步更新碰撞組件
        /// 指handler實現上提供的功能，不代表物體一定有碰撞組件
        /// </summary>
        public void SetColliderAutoUpdate(bool autoUpdate, bool withCB = true)
        {
            if (_colliderAutoUpdate == autoUpdate) return;
            _colliderAutoUpdate = autoUpdate;

            if(withCB) EventDispatcher.InvokeAction(colliderAutoUpdate, _colliderAutoUpdate);
        }

        /// <summary>
        /// 設定是否使用碰撞組件
        /// </summary>
        public void SetUseCollider(bool useCollider, bool withCB = true)
        {
            if (_useCollider == useCollider) return;
            _useCollider = useCollider;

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


        /// <summary>
        /// Pure pass-through: the color is not kept, so this object cannot report current mesh
        /// colors.
        /// </summary>
        public void SetColors(Colorf color, MeshColorType type)
        {
            EventDispatcher.InvokeAction(setColorCb1, color, type);
        }

        public void SetColors(Colorf[] colors, MeshColorType type)
        {
            EventDispatcher.InvokeAction(setColorCb2, colors, type);
        }

        /// <summary>
        /// Applies one color to the listed ids, and the listener decides what the ids index. A null
        /// or empty list is forwarded unchanged.
        /// </summary>
        public void SetColors(IEnumerable<int> idList, Colorf setColor, MeshColorType type)
        {
            EventDispatcher.InvokeAction(setColorCb3, idList, setColor, type);
        }

        public void AddColors(IEnumerable<int> idList, Colorf color, MeshColorType type)
        {
            EventDispatcher.InvokeAction(addColorCb, idList, color, type);
        }

        public void RemoveColors(IEnumerable<int> idList, MeshColorType type)
        {
            EventDispatcher.InvokeAction(removeColorCb, idList, type);
        }

        /// <summary>
        /// Nulls all eleven delegate fields, cutting this object off from its listeners.
        /// </summary>
        public void ClearRenderObjectCB()
        {
            action = null;
            flatShadingCb = null;
            colliderAutoUpdate = null;
            useColliderCb = null;
            useRenderCb = null;

            colorActionCb = null;
            setColorCb1 = null;
            setColorCb2 = null;
            setColorCb3 = null;
            addColorCb = null;
            removeColorCb = null;
        }

        #endregion


        protected override void DisposeImpl()
        {
            // Destory must be sent before ClearRenderObjectCB, or the command delegate would
            // already be null.
            EventDispatcher.InvokeAction(action, MeshActionType.Destory);
            ClearRenderObjectCB();
        }

    }
}
