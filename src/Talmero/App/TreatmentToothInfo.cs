/*
 * Holds one tooth's movement within a step: translation and rotation that start at no motion,
 * named rotation-center distances, attachments and an occlusion distance cache.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.IData;
using Newtonsoft.Json;

namespace Talmero.App
{
    [Serializable]
    public class TreatmentToothInfo
    {
        public ToothId toothNumber;

        public Matrix4x4d toothAxis;

        public Vector3d translation = Vector3d.Zero;
        public Quaterniond rotation = Quaterniond.Identity;

        public string rotCenterKey;
        public Dictionary<string, double> rotCenterDict = new Dictionary<string, double>(10);

        public List<TreatmentToothAttachInfo> attachInfos;
        
        [TalmeroIgnore]
        public Dictionary<object, OcclusionCacheEntry> occlusionDistCache;       
        /// <summary>
        /// Throws if rotCenterKey is null or is not a key in rotCenterDict.
        /// </summary>
        public double RotationCenterDist { get { return rotCenterDict[rotCenterKey]; } }
        public void ClearOcclusionCache() { occlusionDistCache?.Clear(); }
    }
}
