/*
 * Wraps a Unity Camera for the ITalmeroCamera interface. The wrapper also finds an optional HUD
 * camera from the URP camera stack, the CameraOrbitZoom controller on the same object, and child
 * lights. Viewport changes are applied to both the main and HUD cameras. The viewport can track a
 * UI RectTransform when UpdateCameraRect is called, typically every frame. Light culling masks are
 * recomputed from stored per-light masks whenever the camera mask or HUD state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Rendering.Universal;

using Talmero.Core;

namespace Talmero.App
{
    public class TalmeroUnityCamera : ITalmeroCamera
    {
        private string _name;
        private Camera _camera;
        private Camera _hud;
        private CameraOrbitZoom _cameraOrbitZoom;
        private GameObject _lights;
        private RectTransform _renderWindow;
        private Rect _computedRect;
        private bool _modifiedRect;

        #region ITalmeroCamera
        public Camera Camera =>  _camera;
        public CameraOrbitZoom Controller => _cameraOrbitZoom;
        public string Name => _name;
        public CameraProjectionType ProjectionType
        {
            get => _camera.orthographic ? CameraProjectionType.Orthographic : CameraProjectionType.Perspective;
            set => _camera.orthographic = value == CameraProjectionType.Orthographic;
        }
        public float OrthographicSize
        {
            get => _camera.orthographicSize;
            // Both OrthographicSize and FieldOfView route through the controller's zoom. The two
            // true arguments match the (immediately, forced) order used in CameraUtils.Home.
            set => _cameraOrbitZoom.SetCameraZoom(value,true,true);
        }
        public float FieldOfView
        {
            get => _camera.fieldOfView;
            set => _cameraOrbitZoom.SetCameraZoom(value, true, true);
        }
        public float NearClipPlane 
        { 
            get => _camera.nearClipPlane;
            set => _camera.nearClipPlane = value; 
        }
        public float FarClipPlane 
        { 
            get => _camera.farClipPlane;
            set => _camera.farClipPlane = value; 
        }
        public Vector4f Viewport 
        { 
            get
            {
                Rect viewport = _camera.rect;
                return new Vector4f(viewport.x, viewport.y, viewport.width, viewport.height);
            }
            // Vector4f carries x, y, width and height in x, y, z and w. Setting it goes through
            // SetViewPort so the HUD camera gets the same rect.
            set => SetViewPort(new Rect(value.x, value.y, value.z, value.w)); 
        }
        public int CullingMask
        {
            get => _camera.cullingMask;
            set => SetCullingMask(value);
        }
        public bool Enabled
        {
            get => _camera.enabled;
            set => _camera.enabled = value;
        }
        public bool Activated
        {
            get => _camera.gameObject.activeInHierarchy;
            set
            { 
                //current only one level of camera hierarchy
                _camera.transform.parent.gameObject.SetActive(value);
            }
        }

        public bool Locked
        {
            // These accessors tolerate a missing controller. The getter reports unlocked and the
            // setter does nothing.
            get => _cameraOrbitZoom != null && _cameraOrbitZoom.GetLock();
            set 
            { 
                if(_cameraOrbitZoom != null)
                    _cameraOrbitZoom.SetLock(value);
            }
        }
        public bool HUDActivated
        {
            get => _hud != null && _hud.gameObject.activeSelf;
            set 
            {
                if(_hud != null)
                {
                    _hud.gameObject.SetActive(value);
                    // The HUD camera's mask feeds into every light's culling mask, so toggling the
                    // HUD must recompute them.
                    RefreshLightCulling();
                }
            }
        }
        public Vector3d Up => _camera.transform.up.Convert3d();
        public Vector3d Forward => _camera.transform.forward.Convert3d();
        public bool HasRenderWindow => _renderWindow != null;
        #endregion

        public TalmeroUnityCamera(Camera inCamera, string camName)
        {
            if (inCamera == null)
            {
                throw new System.ArgumentNullException(nameof(inCamera));
            }

            _camera = inCamera;
            // Only the first camera in the URP stack is treated as the HUD. Any further stacked
            // cameras are ignored.
            var stack = _camera.GetUniversalAdditionalCameraData().cameraStack;
            if(stack.Count > 0)
            {
                _hud = stack[0];
            }
            _cameraOrbitZoom = inCamera.GetComponent<CameraOrbitZoom>();
            _name = camName;
            // The _cameraLights and _lightCullingMasks field initializers run before this
            // constructor body, so both lists exist here. The masks are recorded once as each
            // light's baseline, index-aligned with _cameraLights.
            _cameraLights = inCamera.GetComponentsInChildren<Light>().ToList();
            foreach(var l in _cameraLights)
            {
                _lightCullingMasks.Add(l.cullingMask);
            }
            // LightEnabled toggles the parent object of the first light found. It is null when the
            // camera has no child lights.
            _lights = _cameraLights.Count > 0 ? _cameraLights[0].transform.parent.gameObject : null;
            RefreshLightCulling();
        }
        public bool LightEnabled
        {
            get => _lights != null && _lights.activeSelf;
            set => SetLightEnabled(value);
        }

        public void PassFrame()
        {
            if (_cameraOrbitZoom != null)
            {
                _cameraOrbitZoom.PassFrame();
            }
        }
        public Ray3d ScreenPointToRay(Vector2i screenPos)
        {
            // The screen position is fed with z = 0, so the ray starts at the near plane.
            return _camera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0)).Convert3d();
        }
        public void SetCameraRotation(CameraRotation rotation)
        {
            if (_cameraOrbitZoom == null)
                return;
            CameraUtils.SetCameraDirection(_cameraOrbitZoom, rotation);
        }
        public void SetRenderWindow(RectTransform renderWindow)
        {
            _renderWindow = renderWindow;
        }

        private void ComputeRect()
        {
            if(_renderWindow == null)
            {
                return;
            }

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Indices 0 and
            // 2 are opposite corners. The null camera means the points are treated as already in
            // screen space.
            var corners = new Vector3[4];
            _renderWindow.GetWorldCorners(corners);

            var bottomLeft = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
            var topRight = RectTransformUtility.WorldToScreenPoint(null, corners[2]);

            // compute a 'normalized-ss' rectangle relative to 'the screen'
            float left = Mathf.Min(bottomLeft.x, topRight.x);
            float bottom = Mathf.Min(bottomLeft.y, topRight.y);
            float right = Mathf.Max(bottomLeft.x, topRight.x);
            float top = Mathf.Max(bottomLeft.y, topRight.y);
            float width = Mathf.Max(0f, right - left);
            float height = Mathf.Max(0f, top - bottom);

            // For example, a window spanning pixels (480,270) to (1440,810) on a 1920x1080 screen
            // gives Rect(0.25, 0.25, 0.5, 0.5). Min, Max and the zero clamps keep width and height
            // non-negative if corners come back flipped.
            var computed = new Rect(
                left / Screen.width,
                bottom / Screen.height,
                width / Screen.width,
                height / Screen.height
            );

            // The dirty flag is set only when the rect actually changes. This lets UpdateRect skip
            // reassigning camera rects on frames where the window has not moved.
            if (_computedRect == computed)
            {
                return;
            }
            _computedRect = computed;
            _modifiedRect = true;
        }
        private void UpdateRect()
        {
            if(_modifiedRect == false)
            {
                return;
            }
            SetViewPort(_computedRect);
            _modifiedRect = false;
        }
        public void UpdateCameraRect()
        {
            if(_renderWindow == null)
            {
                return;
            }
            // Inactive cameras are not resized. Their rect catches up on the first update after
            // reactivation.
            if(Activated == false)
            {
                return;
            }
            ComputeRect();
            UpdateRect();
        }
        private void SetViewPort(Rect rect)
        {
            _camera.rect = rect;
            if (_hud != null)
            {
                _hud.rect = rect;
            }
        }
        private void SetCullingMask(int cull)
        {
            _camera.cullingMask = cull;
            RefreshLightCulling();
        }

        //LightSun dose not work with hud camera. so when HUD enabled, need refresh light culling.
        private List<Light> _cameraLights = new List<Light>();
        private List<int> _lightCullingMasks = new List<int>();
        /// <summary>
        /// Each light keeps the bits of its baseline mask that the camera also renders, plus every
        /// bit of an active HUD camera. For example, camera 0b0110, light baseline 0b0011 and HUD
        /// 0b1000 give 0b1010. With the HUD off, the result is 0b0010.
        /// </summary>
        private void RefreshLightCulling()
        {
            int camCulling = _camera.cullingMask;
            int hudCulling = HUDActivated ? _hud.cullingMask : 0;

            for (int i = 0; i < _cameraLights.Count; i++)
            {
                _cameraLights[i].cullingMask = (camCulling & _lightCullingMasks[i]) | hudCulling;
            }
        }
        private void SetLightEnabled(bool enabled)
        {
            if(_lights != null)
                _lights.SetActive(enabled);
        }
    }

}
