/*
 * Holds one ToothColorizer per ToothScene, each built from the SellafenOrthoData passed to the
 * constructor and owned by the cache. Only AddEntryIfAbsent creates entries; the lookups return
 * null for unknown scenes. The rate methods set MaxColorDistance only on colorizers present at
 * call time. Disposal runs per entry in RemoveEntry and for all entries in Dispose.
 */
using System;
using System.Collections.Generic;
using Talmero.App;

public class ResourceCache : IDisposable
{
    private SellafenOrthoData sellafenOrthoData;

    /// <summary>
    /// Keys are matched by ToothScene equality.
    /// </summary>
    private Dictionary<ToothScene, ToothColorizer> colorizers = new Dictionary<ToothScene, ToothColorizer>();

    public ResourceCache(SellafenOrthoData p_sellafenOrthoData)
    {
        sellafenOrthoData = p_sellafenOrthoData;
    }

    public ToothColorizer GetEntry(ToothScene p_scene)
    {
        if (colorizers.ContainsKey(p_scene))
        {
            return colorizers[p_scene];
        }

        return null;
    }

    public void SetAllRates(double p_value)
    {
        foreach (ToothColorizer colorizer in colorizers.Values)
        {
            colorizer.MaxColorDistance = p_value;
        }
    }

    /// <summary>
    /// A scene already present keeps its existing colorizer, so repeated calls never rebuild or
    /// replace it.
    /// </summary>
    public void AddEntryIfAbsent(ToothScene p_scene)
    {
        if (!colorizers.ContainsKey(p_scene))
        {
            colorizers.Add(p_scene, new ToothColorizer(p_scene, sellafenOrthoData));
        }
    }

    public ToothColorizer FindEntry(ToothScene p_scene)
    {
        if (colorizers.ContainsKey(p_scene))
        {
            return colorizers[p_scene];
        }

        return null;
    }

    /// <summary>
    /// The lookup result is discarded, so no entry is created or changed.
    /// </summary>
    public void TouchEntry(ToothScene p_scene)
    {
        FindEntry(p_scene);
    }

    public void ApplyRateToAll(double p_value)
    {
        foreach (ToothColorizer colorizer in colorizers.Values)
        {
            colorizer.MaxColorDistance = p_value;
        }
    }

    public void PrefetchEntry(ToothScene p_scene)
    {
        FindEntry(p_scene);
    }

    public void Dispose()
    {
        foreach (ToothColorizer colorizer in colorizers.Values)
        {
            colorizer.Dispose();
        }

        // Clearing after disposal makes later lookups return null instead of disposed colorizers.
        colorizers.Clear();
    }

    public void RemoveEntry(ToothScene p_scene)
    {
        if (colorizers.ContainsKey(p_scene))
        {
            // Disposed before removal, since the map holds the cache's only reference to it.
            colorizers[p_scene].Dispose();
            colorizers.Remove(p_scene);
        }
    }

    public ToothColorizer LookupEntry(ToothScene p_scene)
    {
        if (colorizers.ContainsKey(p_scene))
        {
            return colorizers[p_scene];
        }

        return null;
    }

    public void UpdateAllRates(double p_value)
    {
        foreach (ToothColorizer colorizer in colorizers.Values)
        {
            colorizer.MaxColorDistance = p_value;
        }
    }

    public void ProbeEntry(ToothScene p_scene)
    {
        FindEntry(p_scene);
    }
}
