/*
 * Describes one step inside a staging: its status, labels, IPR entries, per-tooth movement
 * containers, lock flag, export counts and pontic data. The step reaches its mesh set through its
 * parent staging. That staging returns its own meshes or falls back to the treatment's base
 * meshes.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Newtonsoft.Json;
using Talmero.IData;

namespace Talmero.App
{
    [Serializable]    
    public class TreatmentStepInfo
    {
        #region private variable

        [TalmeroIgnore]
        public TreatmentStagingInfo _parent;

        [TalmeroSerializable("stepStatus")]
        public TreatmentStepType stepStatus;
        /// <summary>
        /// Defaults to local time at construction.
        /// </summary>
        [TalmeroSerializable("generationTime")]
        public DateTime generationTime = DateTime.Now;
        [TalmeroSerializable("stepName")]
        public string stepName = "";
        [TalmeroSerializable("labels")]
        public List<TreatmentStepLabelInfo> labels;
        [TalmeroSerializable("step_ipr_data")] 
        public List<TreatmentIPRInfo> iprData = new List<TreatmentIPRInfo>();
        [TalmeroSerializable("infoContainers")]
        public Dictionary<ToothId, TreatmentToothInfo> infoContainers;
        [TalmeroSerializable("stepLock")]
        public bool stepLock;
        [TalmeroSerializable("upperExportCount")]
        public int upperExported;
        [TalmeroSerializable("lowerExportCount")]
        public int lowerExported;
        [TalmeroSerializable("ponticData")]
        public TreatmentPonticData ponticData;

        #endregion private variable

        [TalmeroIgnore]
        public TreatmentStagingInfo Staging { get { return _parent; } }

        /// <summary>
        /// Stays -1 until SetIndex is called.
        /// </summary>
        [TalmeroIgnore]
        public int _index = -1;
        [TalmeroIgnore]
        public int Index { get { return _index; } }

        /// <summary>
        /// Null when no parent staging has been set; otherwise the staging's own meshes or the base
        /// mesh set.
        /// </summary>
        [TalmeroIgnore]
        public TreatmentStagingMeshInfo MeshInfo { get { return Staging?.MeshData; } }

        public void SetParent(TreatmentStagingInfo parent)
        {
            _parent = parent;
        }

        public void SetIndex(int idx)
        {
            _index = idx;
        }
    }
}
