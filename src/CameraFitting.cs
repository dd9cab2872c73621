/*
 * Computes a camera-space size that lets a bounding box fit the scene camera's view, and hands
 * that computation to the zoom controller as a callback. ComputeFitDistance takes camera 0 from
 * the camera manager and maps the box's eight corners into that camera's local frame. It sizes the
 * result from the widest horizontal and vertical extent, corrected for aspect ratio and padding.
 * GetCameraAspectOrZero reads the same camera's aspect.
 */
using Talmero.App;
using Talmero.Core;
using UnityEngine;

/// <summary>
/// 3D视图相机自动移动的方法
/// </summary>
public static class CameraFitting
{
    /// <summary>
    /// Fractional margin on the fitted size: 0.12 makes the result 12% larger than the tightest
    /// fit.
    /// </summary>
    private const float FitPadding = 0.12f;
    private const int SceneCameraIndex = 0;

    /// <summary>
    /// 让相机根据当前视角的宽高比调整位置以适应包围盒
    /// 使得场景包围盒正好在视图范围内（考虑宽高比）
    /// </summary>
    public static void RegisterFitDistanceUpdate()
    {
        // Only the method is handed over here as a delegate; no distance is computed at
        // registration time.
        SingletonBase<CameraZoomController>.Instance.UpdateUnityCameraPositionToFit(ComputeFitDistance);
    }

    /// <summary>
    /// 根据场景包围盒计算相机距离，使得包围盒正好适合视窗
    /// 考虑视窗宽高比
    /// </summary>
    public static float ComputeFitDistance(AxisAlignedBox3d boundingBox)
    {
        TalmeroUnityCamera camera = SingletonBase<TalmeroUnityCameraManager>.Instance.GetCamera(SceneCameraIndex);
        if (camera == null || camera.Camera == null)
        {
            return 0;
        }

        // A box whose Min exceeds Max on any axis counts as empty and yields 0, the same value as
        // a missing camera or a non-positive aspect.
        if (boundingBox.Min.x > boundingBox.Max.x ||
            boundingBox.Min.y > boundingBox.Max.y ||
            boundingBox.Min.z > boundingBox.Max.z)
        {
            return 0;
        }

        float aspectRatio = camera.Camera.aspect;
        if (aspectRatio <= 0)
        {
            return 0;
        }

        Transform cameraTransform = camera.Camera.transform;
        float maxHalfWidth = 0f;
        float maxHalfHeight = 0f;

        for (int i = 0; i < 8; i++)
        {
            // Absolute local x and y are kept, so the extent is measured around the camera's own
            // axis rather than around the box centre.
            Vector3 cornerLocal = cameraTransform.InverseTransformPoint(boundingBox.Corner(i).Convert(true));
            maxHalfWidth = Mathf.Max(maxHalfWidth, Mathf.Abs(cornerLocal.x));
            maxHalfHeight = Mathf.Max(maxHalfHeight, Mathf.Abs(cornerLocal.y));
        }

        // Width becomes an equivalent half-height by dividing by aspect: with |x| up to 4, |y| up
        // to 1 and aspect 2, this gives max(1, 2) = 2, padded to 2.24.
        float halfHeightRequired = Mathf.Max(maxHalfHeight, maxHalfWidth / aspectRatio);
        return halfHeightRequired * (1f + FitPadding);
    }

    /// <summary>
    /// 获取场景相机的宽高比，相机不可用时返回0
    /// </summary>
    public static float GetCameraAspectOrZero()
    {
        TalmeroUnityCamera camera = SingletonBase<TalmeroUnityCameraManager>.Instance.GetCamera(SceneCameraIndex);
        if (camera == null || camera.Camera == null)
        {
            return 0f;
        }

        return camera.Camera.aspect;
    }
}
