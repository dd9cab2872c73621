using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.Render;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// Serializable pairing of a string key to a Unity material, used by <see cref="MaterialProvider"/>
    /// so the base-material dictionary can be edited in the Unity inspector.
    /// </summary>
    [Serializable]
    public class MaterialEntry
    {
        public string name;
        public Material material;
    }

    /// <summary>
    /// Component that provides base materials. Materials are assigned via the inspector; this
    /// component creates instances of those materials and binds them to Talmero materials via
    /// <see cref="MaterialBinder"/>.
    /// </summary>
    [DisallowMultipleComponent]
    public partial class MaterialProvider : MonoBehaviour
    {
        /// <summary>
        /// Outside the editor this is forced off, so every material gets its own instance there.
        /// </summary>
        [SerializeField] private bool _useDefaultMaterialZeroInstance = true;
        [SerializeField] private List<MaterialEntry> _materialList = new List<MaterialEntry>();

        private Dictionary<string, Material> _defaultMaterial = new Dictionary<string, Material>();
        private Dictionary<MaterialObject, MaterialBinder> _materialCache = new Dictionary<MaterialObject, MaterialBinder>();

        /// <summary>
        /// Populates the base material dictionary and subscribes to <see cref="MaterialHandler"/>
        /// creation/destruction so Unity material instances track Talmero material lifetime.
        /// </summary>
        public void Initialize()
        {
            if (_defaultMaterial == null)
            {
                _defaultMaterial = new Dictionary<string, Material>();
            }

            if (_materialCache == null)
            {
                _materialCache = new Dictionary<MaterialObject, MaterialBinder>();
            }

            if (!Application.isEditor)
            {
                _useDefaultMaterialZeroInstance = false;
            }

            // Entries with no material or a repeated name are skipped; the first entry for a name
            // wins.
            foreach (var mat in _materialList)
            {
                if (mat.material == null)
                {
                    Debug.LogError($"Material '{mat.name}' is null. Please assign a valid material.");
                    continue;
                }
                if (_defaultMaterial.ContainsKey(mat.name))
                {
                    Debug.LogWarning($"Material '{mat.name}' already exists in the dictionary. Skipping duplicate.");
                    continue;
                }
                _defaultMaterial[mat.name] = mat.material;
            }

            MaterialHandler.Instance.OnMaterialCreated += OnMaterialCreated;
            MaterialHandler.Instance.OnMaterialDestroyed += OnMaterialDestroyed;
        }

        private void OnMaterialDestroyed(MaterialObject mobj)
        {
            if (_materialCache.TryGetValue(mobj, out var binder))
            {
                _materialCache.Remove(mobj);
                binder.Clear();
            }
        }

        private void OnMaterialCreated(MaterialObject mobj)
        {
            // The Talmero material's name selects the base material, so it must match an inspector
            // entry name exactly.
            _defaultMaterial.TryGetValue(mobj.MaterialName, out var mat);
            if (mat == null)
            {
                TalmeroDebug.LogError($"Base material '{mobj.MaterialName}' not found. Please ensure it is initialized.");
                return;
            }
            // A second creation event for the same material is ignored so its existing binder and
            // instance are kept.
            if (_materialCache.ContainsKey(mobj))
            {
                return;
            }

            // In the editor, instance 0 uses the base material directly and is never destroyed, so
            // edits to it touch the shared material asset; all other instances get a destroyable
            // copy.
            bool canDestroy = !_useDefaultMaterialZeroInstance || mobj.InstanceId != 0;
            var mInstance = canDestroy ? Instantiate(mat) : mat;
            _materialCache[mobj] = new MaterialBinder(mobj, mInstance, canDestroy);
        }

        /// <summary>Returns the <see cref="MaterialBinder"/> that mirrors the given Talmero material, or null.</summary>
        public MaterialBinder FindMaterial(MaterialObject mobj)
        {
            return _materialCache.TryGetValue(mobj, out var mat) ? mat : null;
        }

        public void DebugInfo()
        {

        }

        private void OnDestroy()
        {
            MaterialHandler.Instance.OnMaterialCreated -= OnMaterialCreated;
            MaterialHandler.Instance.OnMaterialDestroyed -= OnMaterialDestroyed;

            // Binders are cleared before the cache so owned instances are destroyed and callbacks
            // dropped.
            _defaultMaterial.Clear();

            if (_materialCache == null)
            {
                return;
            }

            foreach (var pair in _materialCache)
            {
                pair.Value.Clear();
            }
            _materialCache.Clear();
        }
    }
}
