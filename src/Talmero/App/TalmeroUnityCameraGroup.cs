/*
 * Keeps a set of wrapped cameras whose controllers mirror each other's focal position, focal
 * rotation and zoom. Joining the group subscribes to the controller's modification events. A newly
 * added camera is immediately synced to the first member. Whenever any member's controller reports
 * a change, every other member copies that value from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talmero.App
{
    //A group of cameras that can every camera can sync to another
    public class TalmeroUnityCameraGroup
    {
        private List<TalmeroUnityCamera> _groups = new List<TalmeroUnityCamera>();

        public void AddCamera(TalmeroUnityCamera cam)
        {
            // Null and already-present cameras are ignored, so each camera appears once.
            if (cam == null || _groups.Contains(cam))
                return;

            // The current first member is captured before adding so it can act as the sync source.
            // The very first camera added has no source and keeps its own state.
            TalmeroUnityCamera srcCamera = null;
            if (_groups.Count > 0)
                srcCamera = _groups[0];

            _groups.Add(cam);
            var con = cam.Controller;
            // Removing before adding ensures each handler is attached to a controller only once,
            // even if it was subscribed earlier.
            con.onCameraFocalPositionModified -= OnCameraFocalPositionModified;
            con.onCameraFocalPositionModified += OnCameraFocalPositionModified;
            
            con.onCameraFocalRotationModified -= OnCameraFocalRotationModified;
            con.onCameraFocalRotationModified += OnCameraFocalRotationModified;
            
            con.onCameraZoomModified -= OnCameraZoomModified;
            con.onCameraZoomModified += OnCameraZoomModified;
            if (srcCamera != null)
            {
                cam.Controller.SyncFocalPosition(srcCamera.Controller, false);
                cam.Controller.SyncFocalRotation(srcCamera.Controller, false);
                cam.Controller.SyncZoom(srcCamera.Controller, false);
            }
        }

        public void RemoveCamera(TalmeroUnityCamera cam)
        {           
            if (cam == null || _groups.Contains(cam) == false)
                return;

            // Removing detaches all three handlers. The camera keeps its last synced state but
            // stops following or driving the group.
            _groups.Remove(cam);
            var con = cam.Controller;
            con.onCameraFocalPositionModified -= OnCameraFocalPositionModified;
            con.onCameraFocalRotationModified -= OnCameraFocalRotationModified;
            con.onCameraZoomModified -= OnCameraZoomModified;
        }

        /// <summary>
        /// The controller that raised the event is skipped and serves as the source. Every other
        /// member copies from it.
        /// </summary>
        private void OnCameraFocalPositionModified(CameraOrbitZoom controller)
        {
            foreach(var g in _groups)
            {
                if(g.Controller != controller)
                {
                    g.Controller.SyncFocalPosition(controller, false);
                }
            }
        }
        private void OnCameraFocalRotationModified(CameraOrbitZoom controller)
        {
            foreach (var g in _groups)
            {
                if (g.Controller != controller)
                {
                    g.Controller.SyncFocalRotation(controller, false);
                }
            }
        }
        private void OnCameraZoomModified(CameraOrbitZoom controller)
        {
            foreach (var g in _groups)
            {
                if (g.Controller != controller)
                {
                    g.Controller.SyncZoom(controller, false);
                }
            }
        }
    }

}
