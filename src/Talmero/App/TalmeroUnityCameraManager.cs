using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{


    /// <summary>
    /// Exposes the cameras created by a TalmeroUnityCameraInitializer by index. It also manages up
    /// to _maxGroups sync groups into which cameras can be enrolled by index. SetInitializer must
    /// be called before any lookup, because GetCamera reads the initializer's list directly.
    /// </summary>
    public class TalmeroUnityCameraManager : SingletonBase<TalmeroUnityCameraManager>
    {
        private TalmeroUnityCameraInitializer _initializer;
        protected override void Initialize()
        { 
        }
        /// <summary>
        /// Index 0 is the first camera the initializer accepted. The result is null if none were
        /// accepted.
        /// </summary>
        public TalmeroUnityCamera MainCamera => GetCamera(0);

        public void SetInitializer(TalmeroUnityCameraInitializer initializer)
        {
            _initializer = initializer;
            // Initialize is idempotent, so calling it here is harmless when the initializer's
            // Awake has already run.
            _initializer.Initialize();
        }

        public TalmeroUnityCamera GetCamera(int index)
        {
            IReadOnlyList<TalmeroUnityCamera> cameraList = _initializer.CameraList;
            // Out-of-range indices return null rather than throwing. Callers below treat null as a
            // silent no-op.
            if (index < 0 || index >= cameraList.Count)
            {
                return null;
            }
            return cameraList[index];
        }

        private int _maxGroups = 3;
        private List<TalmeroUnityCameraGroup> _cameraGroups = new List<TalmeroUnityCameraGroup>();
        public void EnrollCameraGroup(int groupIndex, int cameraIndex)
        {
            TalmeroUnityCamera talmeroUnityCamera = GetCamera(cameraIndex);
            if (talmeroUnityCamera is null)
            {
                return;
            }

            // Valid group indices are 0 to _maxGroups - 1, which is 0 to 2 with the default.
            if (groupIndex < 0 || groupIndex >= _maxGroups)
            {
                TalmeroDebug.LogWarning($"Group index {groupIndex} is out of range. Max groups: {_maxGroups}");
                return;
            }

            // Groups are created lazily up to the requested index. For example, enrolling into
            // group 2 when none exist creates groups 0, 1 and 2.
            while (_cameraGroups.Count <= groupIndex)
            {
                _cameraGroups.Add(new TalmeroUnityCameraGroup());
            }
            _cameraGroups[groupIndex].AddCamera(talmeroUnityCamera);
        }
        public void RemoveCameraFromGroup(int groupIndex, int cameraIndex)
        {
            // This is checked against groups created so far, so removing from a group that was
            // never enrolled into does nothing.
            if (groupIndex < 0 || groupIndex >= _cameraGroups.Count)
            {
                return;
            }
            TalmeroUnityCamera talmeroUnityCamera = GetCamera(cameraIndex);
            if (talmeroUnityCamera is null)
            {
                return;
            }
            _cameraGroups[groupIndex].RemoveCamera(talmeroUnityCamera);
        }

     


    }
}
