using Talmero.App;

/// <summary>
/// Unity layer numbers and ray-cast masks for the treatment scenes; TalmeroLayer values are the
/// layer numbers themselves.
/// </summary>
public static class LayerUtility
{
    public static int GetLayer(TalmeroLayer layer)
    {
        return (int)layer;
    }

    /// <summary>
    /// The layers that hold view objects (gizmo handles and other overlays): the six HUD layers,
    /// plus the UI layer when includeUI is set.
    /// </summary>
    public static int GetViewLayerMask(bool includeUI)
    {
        int mask = 0;
        for (var layer = TalmeroLayer.HUD1; layer <= TalmeroLayer.HUD6; layer++)
        {
            mask |= 1 << GetLayer(layer);
        }
        return includeUI ? mask | 1 << GetLayer(TalmeroLayer.UI) : mask;
    }

    /// <summary>
    /// The layers of the labels drawn for one viewport slot (IPR and gap labels, whose Step is the
    /// slot): the slot's own screen layer, which only the camera showing that slot renders. Slots
    /// run 0 to 5, Screen1 to Screen6.
    /// </summary>
    public static int GetArrowCanvasLayer(this int viewport)
    {
        return GetLayer(TalmeroLayer.Screen1 + viewport);
    }

    public static int GetArrowLineLayer(this int viewport)
    {
        return GetLayer(TalmeroLayer.Screen1 + viewport);
    }
}
