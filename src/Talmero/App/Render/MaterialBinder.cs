using System;
using Talmero.Core;
using Talmero.Render;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// Binds a Talmero material to its Unity material and exposes both read-only.
    /// </summary>
    public class MaterialBinder
    {
        /// <summary>Gets the Talmero material, which the Unity material mirrors via its callbacks.</summary>
        public MaterialObject TalmeroMaterial => _talmeroMaterial;

        /// <summary>Gets the Unity material that the Talmero material's property changes drive.</summary>
        public Material UnityMaterial => _unityMaterial;

        private readonly MaterialObject _talmeroMaterial;
        private readonly Material _unityMaterial;
        private readonly bool _canDestroy = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialBinder"/> class.
        /// </summary>
        /// <param name="talmeroMaterial">The Talmero material to bind to.</param>
        /// <param name="unityMaterial">The Unity material to mirror the Talmero material onto.</param>
        /// <param name="canDestroy">Whether the Unity material is owned by this binder and destroyed on clear.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="talmeroMaterial"/> or <paramref name="unityMaterial"/> is null.</exception>
        public MaterialBinder(MaterialObject talmeroMaterial, Material unityMaterial, bool canDestroy = true)
        {
            // Both materials are required; a binder never exists without a pair to mirror.
            _talmeroMaterial = talmeroMaterial ?? throw new ArgumentNullException(nameof(talmeroMaterial), "Talmero Material cannot be null.");
            _unityMaterial = unityMaterial ?? throw new ArgumentNullException(nameof(unityMaterial), "Unity Material cannot be null.");
            _canDestroy = canDestroy;
            // Installing the callbacks replaces any the Talmero material held before, so the most
            // recent binder for a material wins.
            Init();
        }

        private void Init()
        {
            _talmeroMaterial.setPropBoolCb = SetBool;
            _talmeroMaterial.setPropIntCb = SetInt;
            _talmeroMaterial.setPropFloatCb = SetFloat;
            _talmeroMaterial.setPropDoubleCb = SetDouble;
            _talmeroMaterial.setPropVecCb = SetVector;
            _talmeroMaterial.setPropColorCb = SetColor;

            _talmeroMaterial.getPropBoolCb = GetBool;
            _talmeroMaterial.getPropIntCb = GetInt;
            _talmeroMaterial.getPropFloatCb = GetFloat;
            _talmeroMaterial.getPropDoubleCb = GetDouble;
            _talmeroMaterial.getPropVecCb = GetVector;
            _talmeroMaterial.getPropColorCb = GetColor;
        }

        /// <summary>
        /// A missing property logs a warning and the caller either skips the write or returns a
        /// default value, so absent shader properties never throw.
        /// </summary>
        private bool CheckMaterial(string propertyName)
        {
            if (_unityMaterial == null)
            {
                TalmeroDebug.LogError($"Unity Material is null for '{_talmeroMaterial.MaterialName}'. Cannot access property '{propertyName}'.");
                return false;
            }
            if (!_unityMaterial.HasProperty(propertyName))
            {
                TalmeroDebug.LogWarning($"Property '{propertyName}' not found on material '{_talmeroMaterial.MaterialName}'.");
                return false;
            }
            return true;
        }

        /// <summary>Write-back callback used by the Talmero material to set a boolean property on the Unity material.</summary>
        private void SetBool(string propertyName, bool value)
        {
            // Booleans are stored as float 1 or 0 because the Unity material has no boolean
            // property type.
            if (CheckMaterial(propertyName)) _unityMaterial.SetFloat(propertyName, value ? 1 : 0);
        }
        /// <summary>Write-back callback used by the Talmero material to set an integer property on the Unity material.</summary>
        private void SetInt(string propertyName, int value)
        {
            if (CheckMaterial(propertyName)) _unityMaterial.SetInt(propertyName, value);
        }
        /// <summary>Write-back callback used by the Talmero material to set a float property on the Unity material.</summary>
        private void SetFloat(string propertyName, float value)
        {
            if (CheckMaterial(propertyName)) _unityMaterial.SetFloat(propertyName, value);
        }
        /// <summary>Write-back callback used by the Talmero material to set a double property on the Unity material.</summary>
        private void SetDouble(string propertyName, double value)
        {
            // Doubles are narrowed to float; precision beyond float is lost on the round trip
            // through GetDouble.
            if (CheckMaterial(propertyName)) _unityMaterial.SetFloat(propertyName, (float)value);
        }
        /// <summary>Write-back callback used by the Talmero material to set a vector property on the Unity material.</summary>
        private void SetVector(string propertyName, Talmero.Core.Vector4d value)
        {
            if (CheckMaterial(propertyName)) _unityMaterial.SetVector(propertyName, MathExtension.Convert(value, true));
        }
        /// <summary>Write-back callback used by the Talmero material to set a color property on the Unity material.</summary>
        private void SetColor(string propertyName, Colorf value)
        {
            if (CheckMaterial(propertyName)) _unityMaterial.SetColor(propertyName, MathExtension.Convert(value));
        }

        /// <summary>Callback used by the Talmero material to read a boolean property from the Unity material.</summary>
        private bool GetBool(string propertyName)
        {
            // Reads back as true above 0.5, so a stored 1 gives true and 0 gives false.
            return CheckMaterial(propertyName) && _unityMaterial.GetFloat(propertyName) > 0.5f;
        }
        /// <summary>Callback used by the Talmero material to read an integer property from the Unity material.</summary>
        private int GetInt(string propertyName)
        {
            return CheckMaterial(propertyName) ? _unityMaterial.GetInt(propertyName) : 0;
        }
        /// <summary>Callback used by the Talmero material to read a float property from the Unity material.</summary>
        private float GetFloat(string propertyName)
        {
            return CheckMaterial(propertyName) ? _unityMaterial.GetFloat(propertyName) : 0f;
        }
        /// <summary>Callback used by the Talmero material to read a double property from the Unity material.</summary>
        private double GetDouble(string propertyName)
        {
            return CheckMaterial(propertyName) ? _unityMaterial.GetFloat(propertyName) : 0.0;
        }
        /// <summary>Callback used by the Talmero material to read a vector property from the Unity material.</summary>
        private Talmero.Core.Vector4d GetVector(string propertyName)
        {
            return CheckMaterial(propertyName) ? MathExtension.Convert(_unityMaterial.GetVector(propertyName), true) : default;
        }
        /// <summary>Callback used by the Talmero material to read a color property from the Unity material.</summary>
        private Colorf GetColor(string propertyName)
        {
            return CheckMaterial(propertyName) ? MathExtension.Convert(_unityMaterial.GetColor(propertyName)) : default;
        }

        /// <summary>
        /// A shared base material (canDestroy false) is left alive; only owned instances are
        /// destroyed. Callbacks are cleared either way so the Talmero material stops writing to
        /// this Unity material.
        /// </summary>
        internal void Clear()
        {
            if (_unityMaterial != null && _canDestroy)
            {
                UnityEngine.Object.Destroy(_unityMaterial);
            }
            // Clear the callbacks
            _talmeroMaterial.ClearCallbacks();
        }
    }
}
