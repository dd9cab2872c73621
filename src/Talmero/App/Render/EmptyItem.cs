using Talmero.Core;
using Talmero.Render;
using UnityEngine;

namespace Talmero.App.Render
{
    public class EmptyItem : RenderItemBase
    {
        // 엠티는 렌더오브젝트 생성시에만 생성됨.
        internal EmptyItem(EmptyObject obj) :
            base(obj, new GameObject("EmptyItem"))
        {
        }

        // 생성자에서 항상 게임오브젝트를 넘기므로 호출되지 않음.
        protected override GameObject CreateBaseObject()
        {
            return new GameObject("EmptyItem");
        }

        protected override void OnDestroyItem()
        {
            // RenderItemBase에서 RenderObject, GameObject를 자동 파괴함.
        }

        protected override void OnMaterialChanged(object sender, CollectionChangedEventArgs<MaterialObject> e)
        {
            // The empty object has no renderer, so there is nothing to update.
            return;     // 의도적 오버라이드. 머티리얼 변경 시 아무 일도 일어나지 않음.
        }
    }
}
