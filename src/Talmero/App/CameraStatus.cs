/*
 * Holds a plain snapshot of camera settings (projection kind, size or field of view, clip planes,
 * viewport rectangle and culling mask) that can be copied by value. CopyFrom copies every field
 * and the copy constructor and Copy build on it, so a new field must be added to CopyFrom to
 * survive copies.
 */
namespace Talmero.App
{
    public class CameraStatus
    {
        public enum ViewType
        {
            Orthographic,
            Perspective
        }

        public ViewType viewType;
        public float orthographicSize;
        public float fieldOfView;
        public float clipPlaneNear;
        public float clipPlaneFar;
        public float rectX;
        public float rectY;
        public float rectWidth;
        public float rectHeight;
        public int cullingMask;

        public CameraStatus()
        {
        }

        public CameraStatus(CameraStatus copy)
        {
            CopyFrom(copy);
        }

        public void CopyFrom(CameraStatus copy)
        {
            viewType = copy.viewType;
            orthographicSize = copy.orthographicSize;
            fieldOfView = copy.fieldOfView;
            clipPlaneNear = copy.clipPlaneNear;
            clipPlaneFar = copy.clipPlaneFar;
            rectX = copy.rectX;
            rectY = copy.rectY;
            rectWidth = copy.rectWidth;
            rectHeight = copy.rectHeight;
            cullingMask = copy.cullingMask;
        }

        public CameraStatus Copy()
        {
            return new CameraStatus(this);
        }
    }
}
