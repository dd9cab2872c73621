/*
 * Keeps a set of lights switched on only while one of the chosen cameras renders, using the render
 * pipeline's per-camera begin and end events. Awake gathers cameras and lights from this object's
 * children, including inactive ones. Enabling subscribes to both events and switches the lights
 * off. A target camera's begin turns every light on and its end turns them off again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Talmero.App
{
    /// <summary>
    /// 카메라를 기준으로 갇히는 라이트 그룹
    /// </summary>
    public class CameraLightGroup : MonoBehaviour
    {
        [Tooltip("이 카메라가 렌더될 때만 켜질 라이트들")]
        [SerializeField] private Light[] _lights;
        [Tooltip("목표하는 카메라들")]
        [SerializeField] private Camera[] _cameras;


        public void RefreshDatas()
        {
            // Replaces any cameras or lights assigned in the Inspector with the children found
            // here.
            _cameras = GetComponentsInChildren<Camera>(true);
            _lights = GetComponentsInChildren<Light>(true);
        }

        private void Awake()
        {
            RefreshDatas();
        }

        private void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += OnBeginCamera;
            RenderPipelineManager.endCameraRendering += OnEndCamera;

            // Starts dark so lights show only between a target camera's begin and end events.
            SetLightsEnabled(false);
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= OnBeginCamera;
            RenderPipelineManager.endCameraRendering -= OnEndCamera;

            SetLightsEnabled(false);
        }

        void OnBeginCamera(ScriptableRenderContext ctx, Camera cam)
        {
            if (IsOneOfTargetCamera(cam))
            {
                SetLightsEnabled(true);
            }
        }

        void OnEndCamera(ScriptableRenderContext ctx, Camera cam)
        {
            if (IsOneOfTargetCamera(cam))
            {
                SetLightsEnabled(false);
            }
        }

        bool IsOneOfTargetCamera(Camera cam)
        {
            if (_cameras == null) return false;

            return _cameras.Contains(cam);
        }

        void SetLightsEnabled(bool on)
        {
            if (_lights == null || _lights.Length == 0) return;
            foreach (var l in _lights)
            {
                // Destroyed or empty entries are skipped so the rest still switch.
                if (l == null) continue;
                l.enabled = on;
            }
        }
    }
}
