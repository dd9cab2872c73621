/*
 * Shows a Unity sphere primitive for a render object and starts its MeshRenderer with no
 * materials, so the slots come only from the render object's material list.
 */
using Talmero.Render;
using UnityEngine;

namespace Talmero.App.Render
{
    public partial class SphereRenderItem : RenderItemBase
    {
        [SerializeField]
        private MeshRenderer _renderer;
        public SphereRenderItem(RenderObject obj) : base(obj, (GameObject)null)
        { }
        public SphereRenderItem(RenderObject obj, GameObject unityObj) : base(obj, unityObj)
        { }

        protected override GameObject CreateBaseObject()
        {
            GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            obj.name = "SphereRenderItem";
            // This runs inside the base constructor. With an adopted game object it is skipped,
            // _renderer stays null, and material changes are then ignored.
            _renderer = obj.GetComponent<MeshRenderer>();
            if (_renderer != null)
            {
                _renderer.sharedMaterials = new Material[0];
            }
            return obj;
        }

        protected override Renderer GetRender() => _renderer;

        protected override void OnDestroyItem() { }
    }
}
