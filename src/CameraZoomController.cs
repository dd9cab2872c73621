using System;
using Talmero.App.Logic;
using Talmero.Core;

/// <summary>
/// Keeps the orthographic zoom that fits the loaded case. The fit function turns a bounding box
/// into the half-height that shows it whole in the scene camera; the dental box gives the closest
/// zoom and the box with CBCT the widest.
/// </summary>
public class CameraZoomController : SingletonBase<CameraZoomController>
{
    private Func<AxisAlignedBox3d, float> _fitDistance;
    private float _dentalZoom;
    private float _withCbctZoom;

    private CameraZoomController()
    {
    }

    protected override void Initialize()
    {
    }

    public void UpdateUnityCameraPositionToFit(Func<AxisAlignedBox3d, float> fitDistance)
    {
        _fitDistance = fitDistance;
    }

    /// <summary>
    /// Without a fit function the zooms stay 0 and IsValid is false.
    /// </summary>
    public void SetFitBounds(AxisAlignedBox3d dental, AxisAlignedBox3d withCbct)
    {
        _dentalZoom = _fitDistance?.Invoke(dental) ?? 0f;
        _withCbctZoom = _fitDistance?.Invoke(withCbct) ?? 0f;
    }

    public void ResetZoom()
    {
        _dentalZoom = 0f;
        _withCbctZoom = 0f;
    }

    public bool IsValid()
    {
        return _dentalZoom > 0f && _withCbctZoom > 0f;
    }

    public float GetMinZoom()
    {
        return Math.Min(_dentalZoom, _withCbctZoom);
    }

    public float GetMaxZoom()
    {
        return Math.Max(_dentalZoom, _withCbctZoom);
    }

    public float GetDefaultZoom()
    {
        return _dentalZoom;
    }

    /// <summary>
    /// A camera that shares the window with others gets a narrower share of it, so the default
    /// zoom is widened by the number of cameras side by side in that layout.
    /// </summary>
    public float ResolveZoomForView(CameraZoomView view)
    {
        switch (view)
        {
            case CameraZoomView.Dual:
            case CameraZoomView.Compare2:
                return GetDefaultZoom() * 2f;
            case CameraZoomView.Compare3:
            case CameraZoomView.Multi:
                return GetDefaultZoom() * 3f;
            default:
                return GetDefaultZoom();
        }
    }
}
