/*
 * Value struct that pairs a tooth's render data with a new local position, rotation and scale,
 * plus rotate and translate deltas.
 */
using Talmero.Core;

namespace Talmero.App.Logic
{
    public struct AttachMoveInfo
    {
        public ToothRenderData attachRenderInfo;
        public Vector3d newLocalPosition;
        public Quaterniond newLocalRotation;
        public Vector3d newScale;
        public Vector3d newDeltaRotate;
        public Vector3d newDeltaTranslate;
    }
}
