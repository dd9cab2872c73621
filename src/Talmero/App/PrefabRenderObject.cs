/*
 * Render object that names a prefab to draw and whether a new instance of it is wanted. It keeps
 * both values from construction and has nothing to release on disposal.
 */
using Talmero.Core;
using Talmero.Render;
using Talmero.IData;

namespace Talmero.App
{
    /// <summary>
    /// Prefab渲染用物件
    /// 作為渲染的相關定義
    /// </summary>
    public class PrefabRenderObject : RenderObject
    {
        private string _prefabPath = string.Empty;
        public string PrefabPath => _prefabPath;

        private bool _newInstance;
        public bool NewInstance => _newInstance;


        /// <summary>
        /// The name argument becomes PrefabPath; neither value can change afterwards.
        /// </summary>
        public PrefabRenderObject(string name, bool newInstance = false)
        {
            _prefabPath = name;
            _newInstance = newInstance;
        }
        protected override void DisposeImpl()
        {

        }
    }
}
