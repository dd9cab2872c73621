using Talmero.Render;
using UnityEngine;
using Talmero.Core;

namespace Talmero.App.Render
{
    public partial class BoxRenderItem : RenderItemBase
    {
        /// <summary>
        /// A null game object makes the base class build one with CreateBaseObject.
        /// </summary>
        public BoxRenderItem(Talmero.Render.RenderObject obj) : base(obj, (GameObject)null)
        {
        }

        public BoxRenderItem(Talmero.Render.RenderObject obj, GameObject unityObj)
            : base(obj, unityObj) { }

        protected override GameObject CreateBaseObject()
        {
            // 큐브 게임오브젝트를 생성
            // BoxCollider가 기본 추가됨.
            GameObject boxItem = GameObject.CreatePrimitive(PrimitiveType.Cube);
            boxItem.name = "BoxRenderItem";
            return boxItem;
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
