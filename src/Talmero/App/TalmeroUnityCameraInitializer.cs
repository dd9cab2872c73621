/*
 * Runs as a scene component that turns its configured camera components into TalmeroUnityCamera
 * wrappers. Each wrapper is registered with TalmeroCameraManager, and only the accepted ones are
 * kept. The initializer also injects CameraOrbitZoom's static global lock and pass-frame
 * operations into that manager. Once initialized, it refreshes every kept camera's viewport from
 * its render window each frame.
 */
using System.Collections.Generic;
using UnityEngine;

using Talmero.Core;

namespace Talmero.App
{
    public class TalmeroUnityCameraInitializer : MonoBehaviour
    {
        [SerializeField] private bool _initialized = false; // Flag to check if initialization is done
        [SerializeField] private List<TalmeroUnityCameraComponent> _cameras = new List<TalmeroUnityCameraComponent>();
        private List<TalmeroUnityCamera> _cameraList = new List<TalmeroUnityCamera>();
        [SerializeField] private TalmeroTheme _targetTheme;
        public IReadOnlyList<TalmeroUnityCamera> CameraList => _cameraList;

        /// <summary>
        /// Awake calls this, and TalmeroUnityCameraManager.SetInitializer calls it too. The flag
        /// makes any call after the first a no-op.
        /// </summary>
        public void Initialize()
        {
            if(_initialized == true)
                return;

            foreach(var camera in _cameras)
            {
                var talmeroCam = camera.CreateTalmeroCamera();
                // A camera that the manager refuses is dropped, so indices in CameraList count
                // only accepted cameras.
                if(SingletonBase<TalmeroCameraManager>.Instance.RegisterCamera(talmeroCam))
                {
                    _cameraList.Add(talmeroCam);
                }
            }
            SingletonBase<TalmeroCameraManager>.Instance.InjectGlobalLockAction(SetGlobalLock);
            SingletonBase<TalmeroCameraManager>.Instance.InjectGlobalPassFrameAction(SetGlobalPassFrame);
            SingletonBase<TalmeroCameraManager>.Instance.InjectGlobalLockGetFunc(GetGlobalLock);

            _initialized = true;
        }

        public void SetTheme(TalmeroTheme theme)
        {
            // The theme is stored and pushed to every configured component, including ones whose
            // camera was not accepted at registration.
            _targetTheme = theme;
            foreach (var cam in _cameras)
            {
                cam.UpdateTheme(theme);
            }
        }

        private void SetGlobalLock(bool set)
        {
            CameraOrbitZoom.SetGlobalLock(set);
        }
        private bool GetGlobalLock()
        {
           return CameraOrbitZoom.IsGlobalLocked;
        }
        private void SetGlobalPassFrame()
        {
             CameraOrbitZoom.PassFrameGlobal();
        }
        private void Awake()
        {
            Initialize();
        }
        private void Update()
        {
            foreach(var c in _cameraList)
            {
                c.UpdateCameraRect();
            }
        }

    }

}
