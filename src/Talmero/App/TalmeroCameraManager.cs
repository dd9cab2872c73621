/*
 * Keeps a registry of cameras in registration order and by name, and forwards global lock and
 * pass-frame requests to delegates the host injects. The first registered camera serves as
 * MainCamera. The list and dictionary are created in Initialize, and RegisterCamera keeps them in
 * step.
 */
using System;
using System.Collections.Generic;

using Talmero.Core;

namespace Talmero.App
{
    public class TalmeroCameraManager : SingletonBase<TalmeroCameraManager>
    {
        List<ITalmeroCamera> _cameras;

        Dictionary<string, ITalmeroCamera> _cameraDict;
        #region API

        private System.Action _globalPassFrameAction;
        private Action<bool> _globalLockSetter;
        private Func<bool> _globalLockGetter;

        /// <summary>
        /// Without an injected getter the lock reads false, and without a setter assignments are
        /// ignored.
        /// </summary>
        public bool CameraGlobalLock
        {
            get => _globalLockGetter == null ? false : _globalLockGetter.Invoke();
            set
            {
                if (_globalLockSetter != null)
                    _globalLockSetter(value);
            }
        }

        public int CameraCount => _cameras == null ? 0 : _cameras.Count;

        /// <summary>
        /// MainCamera is the main camera in the scene.
        /// </summary>
        public ITalmeroCamera MainCamera
        {
            get => _cameras != null && _cameras.Count > 0 ? _cameras[0] : null;
        }

        protected override void Initialize()
        {
            _cameraDict = new Dictionary<string, ITalmeroCamera>();
            _cameras = new List<ITalmeroCamera>();
        }

        private TalmeroCameraManager()
        {
        }


        public void InjectGlobalLockAction(Action<bool> action)
        {
            _globalLockSetter = action;
        }

        public void InjectGlobalPassFrameAction(System.Action action)
        {
            _globalPassFrameAction = action;
        }
        public void InjectGlobalLockGetFunc(Func<bool> func)
        {
            _globalLockGetter = func;
        }

        /// <summary>
        /// Does nothing until InjectGlobalPassFrameAction has supplied an action.
        /// </summary>
        public void GlobalPassFrame()
        {
            if (_globalPassFrameAction != null)
                _globalPassFrameAction();
        }

        /// <summary>
        /// Throws on null; returns false without change if the same instance or another camera with
        /// the same Name is already registered, so names stay unique.
        /// </summary>
        public bool RegisterCamera(ITalmeroCamera camera)
        {
            if (camera == null)
                throw new ArgumentNullException(nameof(camera));

            if (!_cameras.Contains(camera) && !_cameraDict.ContainsKey(camera.Name))
            {
                _cameras.Add(camera);
                _cameraDict.Add(camera.Name, camera);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Out-of-range indexes return null instead of throwing.
        /// </summary>
        public ITalmeroCamera GetCamera(int index)
        {
            if (index >= 0 && index < _cameras.Count)
            {
                return _cameras[index];
            }
            return null;
        }

        public ITalmeroCamera GetCamera(string name)
        {
            if (_cameraDict.TryGetValue(name, out var camera))
            {
                return camera;
            }
            return null;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so registering a camera while enumerating
        /// makes the enumeration throw.
        /// </summary>
        public IEnumerable<ITalmeroCamera> AllCameraIter()
        {
            return _cameras;
        }
        #endregion
    }
}
