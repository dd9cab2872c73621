using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// RenderItemBase를 Unity 게임오브젝트에 연결하는 컴포넌트입니다.
    /// </summary>
    [DisallowMultipleComponent]
    public partial class RenderItemComponent : MonoBehaviour
    {
        private RenderItemBase _item;

        public RenderItemBase Item
        {
            get { return _item; }
        }

        internal void SetItem(RenderItemBase item)
        {
            if (_item != null)
            {
                Debug.LogWarning("RenderItemComponent already has an item assigned.");
                return;
            }
            _item = item;
        }

        /// <summary>
        /// Detaches without destroying, so a later OnDestroy of this object does not tear down the
        /// former item.
        /// </summary>
        internal void ClearOwnerShip()
        {
            _item = null;
        }

        private void Start()
        {
            // Start의 호출 시점: GameObject가 Unity에 Instantiate된 직후 1프레임 내에 호출
            _item?.Start();
        }

        private void Update()
        {
            _item?.Update();
        }

        private void LateUpdate()
        {
            _item?.LateUpdate();
        }

        // Unity.OnDestroy() 에 호출 -> 데이터 저장소에서 제거 시 Unity에도 반영되는 코드
        private void OnDestroy()
        {
            // Cleared after the call so a repeated OnDestroy cannot reach the item again.
            _item?.OnDestroyCallback();
            _item = null;
        }
    }
}
