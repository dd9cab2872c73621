using Talmero.Core;
using Talmero.Render;
using UnityEngine;

namespace Talmero.App.Render
{
    public partial class CylinderRenderItem : RenderItemBase
    {
        /// <summary>
        /// A null game object makes the base class build one with CreateBaseObject.
        /// </summary>
        public CylinderRenderItem(Talmero.Render.RenderObject obj) : base(obj, (GameObject)null)
        {
        }

        public CylinderRenderItem(Talmero.Render.RenderObject obj, GameObject unityObj)
            : base(obj, unityObj) { }

        protected override GameObject CreateBaseObject()
        {
            // 원기둥 게임오브젝트를 생성
            // CapsuleCollider가 기본 추가됨.
            GameObject cylItem = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            cylItem.name = "CylinderRenderItem";
            return cylItem;
        }

        protected override void OnDestroyItem()
        {
            // RenderItemBase에서 RenderObject, GameObject를 자동 파괴함.
        }

        protected override void OnMaterialChanged(object sender, CollectionChangedEventArgs<MaterialObject> e)
        {
            // Materials are ignored, so the primitive keeps its default material.
            return;     // 의도적 오버라이드. 머티리얼 변경 시 아무 일도 일어나지 않음.
        }
    }
}
