using UnityEngine;

namespace Talmero.App
{
    /// <summary>
    /// canvas manager inspector 에서 필요한 정보를 가지고 있는 카드
    /// 제네릭으로 처리하면 커스텀에디터에서 괴롭히더라(...) 
    /// </summary>
    public abstract class CanvasManagerEditorHook : MonoBehaviour
    {

    }
}
