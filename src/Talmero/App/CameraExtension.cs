/*
 * Copies a camera's projection type, orthographic size, field of view, clip planes, viewport rect
 * and culling mask into a CameraStatus value, and writes such a value back onto a camera. The two
 * methods handle the same fields, so a status read from one camera can restore it later or be
 * applied to another.
 */
using UnityEngine;

namespace Talmero.App {

    public static class CameraExtension {
        /// <summary>
        /// カメラ情報を取得する
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public static CameraStatus GetCameraStatus(this Camera camera) {

            var stattus = new CameraStatus {
                viewType = camera.orthographic ? CameraStatus.ViewType.Orthographic : CameraStatus.ViewType.Perspective,
                orthographicSize = camera.orthographicSize,
                fieldOfView = camera.fieldOfView,
                clipPlaneFar = camera.farClipPlane,
                clipPlaneNear = camera.nearClipPlane,
            };

            // The viewport rect is kept as four separate floats (x, y, width, height) and rebuilt
            // into a Rect when set.
            var r = camera.rect;
            stattus.rectX = r.x; stattus.rectY = r.y;
            stattus.rectWidth = r.width; stattus.rectHeight = r.height;

            stattus.cullingMask = camera.cullingMask;
            return stattus;
        }

        /// <summary>
        /// カメラ情報を設定する
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="status"></param>
        public static void SetCameraStatus(this Camera camera, CameraStatus status) {
            // Both orthographicSize and fieldOfView are written whatever viewType says, so
            // switching projection later keeps the other mode's value.
            camera.orthographic = status.viewType == CameraStatus.ViewType.Orthographic;
            camera.orthographicSize = status.orthographicSize;
            camera.fieldOfView = status.fieldOfView;
            camera.farClipPlane = status.clipPlaneFar;
            camera.nearClipPlane = status.clipPlaneNear;
            camera.rect = new Rect(status.rectX, status.rectY, status.rectWidth, status.rectHeight);

            camera.cullingMask = status.cullingMask;
        }

    }
}
