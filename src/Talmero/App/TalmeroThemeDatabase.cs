using UnityEngine;

namespace Talmero.App
{
    /// <summary>
    /// 컴포넌트별 테마가 상속하는 최상위 ScriptableObject.
    /// </summary>
    public class TalmeroThemeDatabase : ScriptableObject, IThemeData
    {
        /// <summary>
        /// Editor-only foldout state, hidden from the inspector.
        /// </summary>
        [SerializeField, HideInInspector] private bool _editorFoldoutChilds = true;
    }
}
