/*
 * Stores one attachment on a tooth: its source type, local pose and scale, rotate and translate
 * deltas, a name and a file hash.
 */
using System;
using Talmero.Core;

namespace Talmero.App
{
    [Serializable]
    public class TreatmentToothAttachInfo
    {
        public AttachSource attachType;

        public Vector3d attachLocalPosition;
        public Quaterniond attachLocalRotation;
        public Vector3d attachLocalScale;
        
        public Vector3d attachDeltaRotate;
        public Vector3d attachDeltaTranslate;
        public string attachName = "";
        public string fileHash = "";
    }
}
