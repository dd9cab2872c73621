using System;
using System.Collections.Generic;
using Talmero.Core;
namespace Talmero.Render;
/// <summary>
/// Singleton handler for managing material objects and their lifecycles.
/// </summary>
public class MaterialHandler : SingletonBase<MaterialHandler>
{
    /// <summary>
    /// Event triggered when a new material is created.
    /// </summary>
    public event Action<MaterialObject>? OnMaterialCreated;
    /// <summary>
    /// Event triggered when a material is destroyed.
    /// </summary>
    public event Action<MaterialObject>? OnMaterialDestroyed;
    
    #region Singleton MaterialHandler
    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialHandler"/> class.
    /// </summary>
    private MaterialHandler() : base() { }
    /// <summary>
    /// Initializes the singleton instance of the MaterialHandler.
    /// </summary>
    protected override void Initialize()
    {
    }
    #endregion
    
    /// <summary>
    /// Dictionary containing material instances keyed by material name and instance ID.
    /// </summary>
    private readonly Dictionary<(string MaterialName, int InstanceId), MaterialObject> _materialContainer = new();
    /// <summary>
    /// Dictionary containing unique material instances keyed by material name and instance ID.
    /// </summary>
    private readonly Dictionary<(string MaterialName, int InstanceId), List<MaterialObject>> _uniqueMaterial = new();
    
    /// <summary>
    /// Finds unique materials by material name.
    /// </summary>
    /// <param name="materialName">Material name to search for.</param>
    /// <returns>List of matching materials.</returns>
    public List<MaterialObject> FindUniqueMaterials(string materialName)
    {
        // Unique instances are always stored under instance ID -1, so this lookup returns every
        // live unique instance of the name. The empty list returned on a miss is a fresh list that
        // is not stored in the handler.
        return _uniqueMaterial.TryGetValue((materialName, -1), out var list) ? list : [];
    }
    /// <summary>
    /// Finds a material instance by name and instance ID.
    /// </summary>
    /// <param name="materialName">Material name.</param>
    /// <param name="instanceId">Instance ID.</param>
    /// <returns>Material instance or null if not found.</returns>
    public MaterialObject? FindMaterial(string materialName, int instanceId)
    {
        var materialKey = (materialName, instanceId);
        return _materialContainer.TryGetValue(materialKey, out var materialObject)
            ? materialObject
            : null;
    }

    /// <summary>
    /// Creates or finds an existing material instance.
    /// </summary>
    /// <param name="materialName">Material name.</param>
    /// <param name="instanceId">Instance ID (-1 for unique instances).</param>
    /// <returns>Material instance.</returns>
    public MaterialObject CreateOrFindMaterial(string materialName, int instanceId = -1)
    {
        // Any negative ID means a unique instance and is keyed as -1, the ID the object reports.
        var materialKey = (materialName, instanceId < 0 ? -1 : instanceId);
        MaterialObject? materialObject = null;
        
        // Handle unique instances (instanceId = -1)
        if (instanceId < 0)
        {
            if (!_uniqueMaterial.TryGetValue(materialKey, out var lst))
            {
                lst = [];
                _uniqueMaterial[materialKey] = lst;
            }
            // A unique request always builds a new object, even if others with the same name
            // exist. Any negative ID is normalised to -1 by the constructor, which matches the key
            // stored for the list.
            materialObject = new(materialName, instanceId) { Handler = this };
            lst.Add(materialObject);
            EventDispatcher.InvokeAction(OnMaterialCreated, materialObject);
            return materialObject!;
        }

        // Shared instances are created at most once per name and ID pair. Later calls return the
        // same object and do not raise OnMaterialCreated again.
        if (!_materialContainer.TryGetValue(materialKey, out materialObject))
        {
            materialObject = new(materialName, instanceId) { Handler = this };
            _materialContainer[materialKey] = materialObject;
            EventDispatcher.InvokeAction(OnMaterialCreated, materialObject);
        }
        return materialObject!;
    }
    /// <summary>
    /// Destroys a material instance and triggers the OnMaterialDestroyed event.
    /// </summary>
    /// <param name="materialObject">Material object to destroy.</param>
    internal void DestroyMaterial(MaterialObject materialObject)
    {
        if (materialObject == null) return;

        var materialKey = (materialObject.MaterialName, materialObject.InstanceId);

        // Shared materials are checked first. A shared and a unique entry can never share a key,
        // because shared IDs are never negative.
        if (_materialContainer.ContainsKey(materialKey))
        {
            _materialContainer.Remove(materialKey);
            EventDispatcher.InvokeAction(OnMaterialDestroyed, materialObject);
        }
        // Check in _uniqueMaterial for unique materials
        else if (_uniqueMaterial.TryGetValue(materialKey, out var lst))
        {
            // Removing the last unique instance drops the list entry, so FindUniqueMaterials then
            // returns an empty list.
            if (lst.Contains(materialObject)) lst.Remove(materialObject);
            if (lst.Count == 0)
            {
                _uniqueMaterial.Remove(materialKey);
            }
            EventDispatcher.InvokeAction(OnMaterialDestroyed, materialObject);
        }
        else
        {
            TalmeroDebug.LogError($"Material '{materialObject.MaterialName}' with InstanceId {materialObject.InstanceId} not found for destruction.");
        }
        // The handler link is cleared even when the material was not found. Calling Destroy on it
        // again then fails on the null Handler.
        materialObject.Handler = null;
    }
}

/// <summary>
/// Represents a material object with hardware/API layer interface callbacks.
/// </summary>
public class MaterialObject : IDisposable
{
    #region Set Prop Callbacks
    /// <summary>
    /// Callback for setting boolean properties.
    /// </summary>
    public Action<string, bool>? setPropBoolCb;
    /// <summary>
    /// Callback for setting integer properties.
    /// </summary>
    public Action<string, int>? setPropIntCb;
    /// <summary>
    /// Callback for setting float properties.
    /// </summary>
    public Action<string, float>? setPropFloatCb;
    /// <summary>
    /// Callback for setting double properties.
    /// </summary>
    public Action<string, double>? setPropDoubleCb;
    /// <summary>
    /// Callback for setting Vector4d properties.
    /// </summary>
    public Action<string, Vector4d>? setPropVecCb;
    /// <summary>
    /// Callback for setting color properties.
    /// </summary>
    public Action<string, Colorf>? setPropColorCb;
    #endregion
    
    #region Get Prop Callbacks
    /// <summary>
    /// Callback for getting boolean properties.
    /// </summary>
    public Func<string, bool>? getPropBoolCb;
    /// <summary>
    /// Callback for getting integer properties.
    /// </summary>
    public Func<string, int>? getPropIntCb;
    /// <summary>
    /// Callback for getting float properties.
    /// </summary>
    public Func<string, float>? getPropFloatCb;
    /// <summary>
    /// Callback for getting double properties.
    /// </summary>
    public Func<string, double>? getPropDoubleCb;
    /// <summary>
    /// Callback for getting Vector4d properties.
    /// </summary>
    public Func<string, Vector4d>? getPropVecCb;
    /// <summary>
    /// Callback for getting color properties.
    /// </summary>
    public Func<string, Colorf>? getPropColorCb;
    #endregion
    
    /// <summary>
    /// Name of the material.
    /// </summary>
    public string MaterialName { get; }
    /// <summary>
    /// Instance ID of the material (-1 for unique instances).
    /// </summary>
    public int InstanceId { get; } = -1;
    /// <summary>
    /// Returns true if this is a unique instance (InstanceId = -1).
    /// </summary>
    public bool IsUniqueInstance => InstanceId < 0;
    /// <summary>
    /// The material handler that owns this material object.
    /// </summary>
    internal MaterialHandler? Handler { get; set; }
    /// <summary>
    /// Creates a new material object with the specified name.
    /// </summary>
    /// <param name="materialName">Material name.</param>
    internal MaterialObject(string materialName)
    {
        MaterialName = materialName;
    }
    /// <summary>
    /// Creates a new material object with specified name and instance ID.
    /// </summary>
    /// <param name="materialName">Material name.</param>
    /// <param name="instanceId">Instance ID (use -1 for unique instances).</param>
    internal MaterialObject(string materialName, int instanceId)
    {
        MaterialName = materialName;
        // Every negative ID collapses to -1, which is the value IsUniqueInstance and
        // DestroyIfUnique treat as unique.
        InstanceId = instanceId < 0 ? -1 : instanceId;
    }
    /// <summary>
    /// Sets an integer property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <param name="value">Property value.</param>
    public void SetInt(string propertyName, int value)
    {
        // The setter is routed through EventDispatcher, so the backend callback runs wherever the
        // dispatcher runs it. If no callback is set, the value is dropped silently.
        EventDispatcher.InvokeAction(SetIntImpl, propertyName, value);
    }
    private void SetIntImpl(string propertyName, int value)
    {
        setPropIntCb?.Invoke(propertyName, value);
    }
    /// <summary>
    /// Sets a boolean property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <param name="value">Property value.</param>
    public void SetBool(string propertyName, bool value)
    {
        EventDispatcher.InvokeAction(SetBoolImpl, propertyName, value);
    }
    private void SetBoolImpl(string propertyName, bool value)
    {
        setPropBoolCb?.Invoke(propertyName, value);
    }
    /// <summary>
    /// Sets a float property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <param name="value">Property value.</param>
    public void SetFloat(string propertyName, float value)
    {
        EventDispatcher.InvokeAction(SetFloatImpl, propertyName, value);
    }
    private void SetFloatImpl(string propertyName, float value)
    {
        setPropFloatCb?.Invoke(propertyName, value);
    }
    /// <summary>
    /// Sets a double property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <param name="value">Property value.</param>
    public void SetDouble(string propertyName, double value)
    {
        EventDispatcher.InvokeAction(SetDoubleImpl, propertyName, value);
    }
    private void SetDoubleImpl(string propertyName, double value)
    {
        setPropDoubleCb?.Invoke(propertyName, value);
    }
    /// <summary>
    /// Sets a Vector4d property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <param name="value">Property value.</param>
    public void SetVector(string propertyName, Vector4d value)
    {
        EventDispatcher.InvokeAction(SetVectorImpl, propertyName, value);
    }
    private void SetVectorImpl(string propertyName, Vector4d value)
    {
        setPropVecCb?.Invoke(propertyName, value);
    }
    /// <summary>
    /// Sets a Vector3d property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <param name="value">Property value.</param>
    public void SetVector3d(string propertyName, Vector3d value)
    {
        EventDispatcher.InvokeAction(SetVector3dImpl, propertyName, value);
    }
    private void SetVector3dImpl(string propertyName, Vector3d value)
    {
        // A 3-component vector goes through the same Vec callback, widened to a Vector4d.
        setPropVecCb?.Invoke(propertyName, new Vector4d(value));
    }        
    /// <summary>
    /// Sets a color property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <param name="value">Property value.</param>
    public void SetColorf(string propertyName, Colorf value)
    {
        EventDispatcher.InvokeAction(SetColorfImpl, propertyName, value);
    }
    private void SetColorfImpl(string propertyName, Colorf value)
    {
        setPropColorCb?.Invoke(propertyName, value);
    }
    #region Get Properties
    /// <summary>
    /// Gets an integer property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public int GetInt(string propertyName) => EventDispatcher.InvokeFunc(GetIntImpl, propertyName);
    private int GetIntImpl(string propertyName)
    {
        // Getters, unlike setters, throw when no backend callback is attached, because there is no
        // value to return.
        return getPropIntCb == null ? throw new NullReferenceException("get int call back is null") : getPropIntCb(propertyName);
    }
    /// <summary>
    /// Gets a boolean property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public bool GetBool(string propertyName) => EventDispatcher.InvokeFunc(GetBoolImpl, propertyName); 
    private bool GetBoolImpl(string propertyName)
    {
        return getPropBoolCb == null ? throw new NullReferenceException("get bool call back is null") : getPropBoolCb(propertyName); 
    }
    /// <summary>
    /// Gets a float property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public float GetFloat(string propertyName) => EventDispatcher.InvokeFunc(GetFloatImpl, propertyName);
    private float GetFloatImpl(string propertyName)
    {
        return getPropFloatCb == null ? throw new NullReferenceException("get float call back is null") : getPropFloatCb(propertyName);
    }
    /// <summary>
    /// Gets a double property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public double GetDouble(string propertyName) => EventDispatcher.InvokeFunc(GetDoubleImpl, propertyName);
    private double GetDoubleImpl(string propertyName)
    {
        return getPropDoubleCb == null ? throw new NullReferenceException("get double call back is null") : getPropDoubleCb(propertyName);
    }
    /// <summary>
    /// Gets a Vector4d property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public Vector4d GetVector(string propertyName) => EventDispatcher.InvokeFunc(GetVectorImpl, propertyName);
    private Vector4d GetVectorImpl(string propertyName)
    {
        return getPropVecCb == null ? throw new NullReferenceException("get vector call back is null") : getPropVecCb(propertyName);
    }
    /// <summary>
    /// Gets a Vector3d property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public Vector3d GetVector3d(string propertyName)
    {
        var v = EventDispatcher.InvokeFunc(GetVector3dImpl, propertyName);
        // The result is copied component by component into a new Vector3d.
        return new(v.x, v.y, v.z);
    }
    private Vector3d GetVector3dImpl(string propertyName)
    {
        // The callback is invoked three times, once for each of x, y and z. A backend that is slow
        // or has side effects on reads is hit three times for each call.
        return getPropVecCb == null ? throw new NullReferenceException("get vector call back is null") : new(getPropVecCb(propertyName).x, getPropVecCb(propertyName).y, getPropVecCb(propertyName).z);
    }
    /// <summary>
    /// Gets a color property value.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <returns>Property value.</returns>
    public Colorf GetColor(string propertyName) => EventDispatcher.InvokeFunc(GetColorImpl, propertyName);
    private Colorf GetColorImpl(string propertyName)
    {
        return getPropColorCb == null ? throw new NullReferenceException("get color call back is null") : getPropColorCb(propertyName);
    }
    #endregion
    /// <summary>
    /// Clears all property setter and getter callbacks.
    /// </summary>
    public void ClearCallbacks()
    {
        setPropBoolCb = null;
        setPropIntCb = null;
        setPropFloatCb = null;
        setPropDoubleCb = null;
        setPropVecCb = null;
        setPropColorCb = null;
        getPropBoolCb = null;
        getPropIntCb = null;
        getPropFloatCb = null;
        getPropDoubleCb = null;
        getPropVecCb = null;
        getPropColorCb = null;
    }
    /// <summary>
    /// Destroys this material and removes it from its handler.
    /// </summary>
    internal void Destroy()
    {
        // The callbacks are cleared only after the handler removes the object and raises
        // OnMaterialDestroyed. Subscribers can therefore still reach the backend callbacks during
        // that event. Handler must be non-null here, so a second Destroy or Dispose throws.
        this.Handler!.DestroyMaterial(this);
        this.ClearCallbacks();
    }
    /// <summary>
    /// Destroys this instance only if it is a unique instance.
    /// </summary>
    internal void DestroyIfUnique()
    {
        // Shared instances, with IDs of 0 or more, are kept alive here, because other users may
        // hold the same object.
        if (InstanceId >= 0) return;
        Destroy();
    }
    /// <summary>
    /// Implements IDisposable to properly dispose the material object.
    /// </summary>
    public void Dispose()
    {
        // Disposing destroys the material even if it is shared, which removes it for every holder.
        Destroy();
    }
}
