/*
 * Per-tooth move record holding new and old float values alongside a translation and a rotation.
 */
using Talmero.Core;

namespace Talmero.App.Logic
{
    public struct ToothMoveInfo
    {
        public ToothId tNum;
        public float newValue;
        public float oldValue;

        public Vector3d translation;
        public Quaterniond rotation;
    }
}
