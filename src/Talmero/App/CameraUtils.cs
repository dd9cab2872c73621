/*
 * Provides static camera helpers. One checks whether a pixel position falls inside a camera's
 * viewport. The others push directions, focal points and zoom into a CameraOrbitZoom controller.
 * Every named direction is turned into a quaternion by GetRotation, and SetCameraDirection and
 * Home both go through it.
 */
using UnityEngine;
using Talmero.Core;

namespace Talmero.App
{
    public static class CameraUtils
    {
        /// <summary>
        /// Converts the normalized viewport rect into pixel bounds and tests both axes inclusively.
        /// For example, with rect.x 0.5, width 0.5 and a 1920-pixel-wide screen, mouse.x must lie
        /// between 960 and 1920.
        /// </summary>
        public static bool IsMouseOnCameraArea(Camera camera, Vector2i mouse)
        {
            var rect = camera.rect;

            bool isInXRange = mouse.x >= rect.x * Screen.width && mouse.x <= (rect.x + rect.width) * Screen.width;
            bool isInYRange = mouse.y >= rect.y * Screen.height && mouse.y <= (rect.y + rect.height) * Screen.height;

            return isInXRange && isInYRange;
        }

        public static void SetCameraDirection(CameraOrbitZoom ctrl, CameraRotation dir, bool immediately = false, bool forced = false)
        {
            // The quaternion is built here and passed by readonly reference. The last argument is
            // always true for direction changes.
            Quaternion rotation = GetRotation(dir);
            ctrl.SetCameraRotation(in rotation, immediately, forced, true);
        }
        public static void SetCameraTargetPos(CameraOrbitZoom ctrl, Vector3d center, bool immediately = false, bool forced = false)
        {
            // This overload converts the double-precision vector to a Unity Vector3 before
            // delegating. The Vector3 overload below passes the point straight through.
            ctrl.SetCameraFocalPoint(center.Convert(), immediately, forced);
        }
        public static void SetCameraTargetPos(CameraOrbitZoom ctrl, Vector3 center, bool immediately = false, bool forced = false)
        {
            ctrl.SetCameraFocalPoint(center, immediately, forced);
        }
        public static void Home(CameraOrbitZoom ctrl, bool immediately = false, bool forced = false)
        {
            // Home resets orientation to the Front direction first, then the zoom. Front maps to
            // the identity rotation.
            SetCameraDirection(ctrl, CameraRotation.Front, immediately, forced);

            if (ctrl.Camera.orthographic == true)
            {
                ctrl.SetCameraZoom(53.0f, immediately, forced);
            }
            else
            {
                ctrl.SetCameraZoom(53.0f, immediately, forced);
            }
        }

        private static Quaternion GetRotation(float x, float y, float z)
        {
            // Returns the inverse of the Euler rotation, so each table entry below is the opposite
            // of the angles written. For example, (0, -90, 0) yields the same rotation as Euler(0,
            // 90, 0).
            return Quaternion.Inverse(Quaternion.Euler(new Vector3(x, y, z)));
        }
        public static Quaternion GetRotation(CameraRotation dir)
        {
            // The _LH and _RH pairs mostly differ only in the sign of the yaw or pitch angle.
            // LeftTop_Left_LH and LeftTop_Left_RH are the exceptions: they use pitch 225 against
            // 135.
            switch (dir)
            {
                case CameraRotation.Top_LH: 
                    return GetRotation(-45.0f, -45.0f, 0.0f);
                case CameraRotation.Top_RH: //右手 相机旋转
                    return GetRotation(-45.0f, 45.0f, 0.0f);
                case CameraRotation.Bottom_LH:
                    return GetRotation(45.0f, -45.0f, 0.0f);
                case CameraRotation.Bottom_RH: //右手 相机旋转
                    return GetRotation(45.0f, 45.0f, 0);
                case CameraRotation.LeftBottom_LH:
                    return GetRotation(45.0f, -135.0f, 0.0f);
                case CameraRotation.LeftBottom_RH:
                    return GetRotation(45.0f, 135.0f, 0.0f);
                case CameraRotation.LeftTop_LH:
                    return GetRotation(-45.0f, -135.0f, 0.0f);
                case CameraRotation.LeftTop_RH:
                    return GetRotation(-45.0f, 135.0f, 0.0f);
                case CameraRotation.Left_LH:
                    return GetRotation(0, 45.0f, 0);
                case CameraRotation.Left_RH: //右手 相机旋转
                    return GetRotation(0, -45.0f, 0);
                case CameraRotation.Top_Front:
                    return GetRotation(-45.0f, 0.0f, 0.0f);
                case CameraRotation.Bottom_Front:
                    return GetRotation(45.0f, 0.0f, 0.0f);
                case CameraRotation.LeftBottom_Left_LH:
                    return GetRotation(0, -135.0f, 0.0f);
                case CameraRotation.LeftBottom_Left_RH:
                    return GetRotation(0, 135.0f, 0.0f);
                case CameraRotation.LeftTop_Left_LH:
                    return GetRotation(225.0f, 0.0f, 0.0f); 
                case CameraRotation.LeftTop_Left_RH:
                    return GetRotation(135.0f, 0.0f, 0.0f);
                case CameraRotation.LeftBottom:
                    return GetRotation(0, -90.0f, 45.0f);
                case CameraRotation.LeftTop:
                    return GetRotation(0, -90.0f, -45.0f);
                case CameraRotation.RightBottom:
                    return GetRotation(0, 90.0f, -45.0f);
                case CameraRotation.RightTop:
                    return GetRotation(0, 90.0f, 45.0f);
                case CameraRotation.Front:
                    return GetRotation(0, 0, 0);
                case CameraRotation.Left:
                    return GetRotation(0, -90.0f, 0);
                case CameraRotation.Right:
                    return GetRotation(0, 90.0f, 0);
                case CameraRotation.Top:
                    return GetRotation(-90.0f, 0, 0);
                case CameraRotation.Bottom:
                    return GetRotation(90.0f, 0, 0);
                case CameraRotation.Back:
                    return GetRotation(0, 180.0f, 0);
                // Any enum value not listed here falls back to the identity rotation, the same
                // result as Front, instead of throwing.
                default:
                    return Quaternion.identity;
            }
        }
    }
}
