using UnityEngine;

using Talmero.Core;

namespace Talmero.App
{
    public class TalmeroUnityCameraComponent : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private CameraOrbitZoom _controller;
        [SerializeField] private string _backgroundGroup = "";
        [SerializeField] private string _backgroundKey = "";
        [SerializeField] private Material _backgroundMaterial;
        [SerializeField] private bool _useTokenAlpha;
        [SerializeField] private Vector3 _backgroundCompensationDark = Vector3.zero;
        [SerializeField] private Vector3 _backgroundCompensationLight = Vector3.zero;
        
        public Camera Camera => _camera;
        public CameraOrbitZoom Controller => _controller;
#if UNITY_EDITOR
        private void OnValidate()
        {
            if(_controller == null)
            {
                _controller = GetComponentInChildren<CameraOrbitZoom>();
            }
            if(_camera == null && _controller != null)
            {
                _camera = _controller.Camera;
            }
        }
#endif
        public TalmeroUnityCamera CreateTalmeroCamera()
        {
            return new TalmeroUnityCamera(_camera, _camera.transform.parent.name);
        }

        public void UpdateTheme(TalmeroTheme theme)
        {
            if (string.IsNullOrEmpty(_backgroundGroup) || string.IsNullOrEmpty(_backgroundKey) )
                return;

            if(ThemeHelper.Initialized() == false)
            {
                //In editor mode, the ThemeHelper may not be initialized, so we need to initialize it manually.
                if(Application.isEditor == true && Application.isPlaying == false)
                {
                    ThemeHelper.InitThemeLocale();
                }
                else
                {
                    return; //Not initialized, return early.
                }
            }

            var colorData = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, _backgroundGroup, _backgroundKey);
            if (colorData == null)
            {
                TalmeroDebug.LogWarning($"[TalmeroUnityCameraComponent] Theme color not found. Path={gameObject.name} Group={_backgroundGroup}, Key={_backgroundKey}", this);
                return;
            }

            Color outColor = ApplyBackgroundCompensation(colorData.color, theme);
            if (_backgroundMaterial != null)
            {
                string colorProperty = _backgroundMaterial.HasProperty("_Color") ? "_Color"
                                       : _backgroundMaterial.HasProperty("_Tint") ? "_Tint"
                                       : null;

                if (colorProperty == null)
                {
                    TalmeroDebug.LogWarning($"[TalmeroUnityCameraComponent] Background material '{_backgroundMaterial.name}' has no color property (_Color/_Tint). Path={gameObject.name}", this);
                    return;
                }

                if (_useTokenAlpha == false)
                {
                    outColor.a = _backgroundMaterial.GetColor(colorProperty).a;
                }
                _backgroundMaterial.SetColor(colorProperty, outColor);
            }
            else if (_camera != null)
            {
                if (_useTokenAlpha == false)
                {
                    outColor.a = _camera.backgroundColor.a;
                }
                _camera.backgroundColor = outColor;
            }
        }
        private Color ApplyBackgroundCompensation(Color color, TalmeroTheme theme)
        {
            Vector3 comp = (theme == TalmeroTheme.Light ? _backgroundCompensationLight : _backgroundCompensationDark) / 255.0f;
            color.r = Mathf.Max(0f, color.r + comp.x);
            color.g = Mathf.Max(0f, color.g + comp.y);
            color.b = Mathf.Max(0f, color.b + comp.z);
            return color;
        }

    }


}
