/*
 * Models a treatment as a tree: TreatmentData holds plans, each plan holds stagings, and each
 * staging holds steps, IPR entries and an optional mesh set, with a base mesh set at the top.
 * Children keep back-references to their parents, set through SetParentData and SetParent. These
 * links let a staging without its own meshes fall back to the treatment's base meshes. Dispose
 * walks down the tree, disposing and clearing children. Pontic data supports deep copies through
 * Copy, which clones every dictionary entry and list item into new TreatmentPonticInfo objects.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.IData;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    [Serializable]
    public class TreatmentData : IDisposable
    {
        /// <summary>
        /// Shared mesh set used by any staging whose own meshData is null.
        /// </summary>
        public TreatmentStagingMeshInfo baseMeshInfo;

        [TalmeroIgnore]
        public JObject JObjectOriginal { set; get; }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it affect this treatment.
        /// </summary>
        public List<TreatmentPlanInfo> PlanList { get { return _planList; } }
        
        public int PlanCount { get { return _planList.Count; } }
        public TreatmentPlanInfo FirstPlan { get { return GetPlanInfo(0); } }
        /// <summary>
        /// With no plans, Count - 1 is -1 and GetPlanInfo returns null instead of throwing;
        /// FirstPlan likewise returns null on an empty list.
        /// </summary>
        public TreatmentPlanInfo LastPlan { get { return GetPlanInfo(_planList.Count - 1); } }

        #region private variable
        private List<TreatmentPlanInfo> _planList = new List<TreatmentPlanInfo>();
        #endregion

        /// <summary>
        /// Replaces the plan list and points each new plan back to this treatment. A null or empty
        /// argument is ignored, so the old plans stay in place.
        /// </summary>
        public void SetPlanData(List<TreatmentPlanInfo> data)
        {
            if (data == null || data.Count == 0)
                return;

            // Old plans are disposed before the swap, which clears their stage lists and drops
            // their parent link.
            if (_planList != null)
            {
                foreach (TreatmentPlanInfo plan in _planList)
                {
                    plan.Dispose();
                }
                _planList.Clear();
            }

            // The caller's list object becomes the internal list, so later edits to it by the
            // caller change the plans seen here.
            _planList = data;

            foreach (TreatmentPlanInfo plan in _planList)
            {
                plan.SetParentData(this);
            }
        }

        /// <summary>
        /// Out-of-range indices, negatives included, give null instead of an exception.
        /// </summary>
        public TreatmentPlanInfo GetPlanInfo(int idx)
        {
            if (idx < 0 || idx >= _planList.Count)
                return null;

            return _planList[idx];
        }

        /// <summary>
        /// Returns -1 for null or for a plan not found in this treatment's list.
        /// </summary>
        public int GetPlanIndex(TreatmentPlanInfo plan)
        {
            if (plan == null)
                return -1;

            return _planList.IndexOf(plan);
        }

        /// <summary>
        /// Disposes the base meshes and every plan, then clears the list; the list object stays, so
        /// PlanCount reads zero afterward.
        /// </summary>
        public void Dispose()
        {
            baseMeshInfo?.Dispose();
            baseMeshInfo = null;

            if (_planList != null)
            {
                foreach (TreatmentPlanInfo plan in _planList)
                {
                    plan.Dispose();
                }
                _planList.Clear();
            }
        }
    }

    [Serializable]
    public class TreatmentPlanInfo : IDisposable
    {
        /// <summary>
        /// Back-reference set by SetParentData and cleared on Dispose.
        /// </summary>
        [TalmeroIgnore]
        private TreatmentData _parentData;

        /// <summary>
        /// Stays -1 until SetIndex is called.
        /// </summary>
        [TalmeroIgnore]
        private int _index = -1;


        [TalmeroSerializable("treatemnt_plan_name")]
        public string name = string.Empty;
        [TalmeroSerializable("treatemnt_plan_memo")]
        public string description = string.Empty;
        [TalmeroSerializable("treatemnt_plan_by_viewer")]
        public bool viewer;
        [TalmeroSerializable("treatemnt_plan_create_time")]
        public DateTime createTime;
        [TalmeroSerializable("treatment_layer_list")]
        public List<TreatmentStagingInfo> stageList;

        [TalmeroIgnore]
        public int Index { get { return _index; } }

        [TalmeroIgnore]    
        public TreatmentData TreatmentData { get { return _parentData; } }

        public void SetParentData(TreatmentData data)
        {
            _parentData = data;
        }

        public void SetIndex(int idx)
        {
            _index = idx;
        }

        /// <summary>
        /// Disposes each staging and empties the stage list, then drops the parent link; name,
        /// description and the other values are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (stageList != null)
            {
                foreach (TreatmentStagingInfo staging in stageList)
                {
                    staging.Dispose();
                }
                stageList.Clear();
            }

            _parentData = null;
        }
    }


    [Serializable]
    public class TreatmentStagingInfo : IDisposable
    {
        /// <summary>
        /// Public field that Plan also exposes; set by SetParent.
        /// </summary>
        [TalmeroIgnore]
        public TreatmentPlanInfo _parent;

        /// <summary>
        /// May be null; MeshData then falls back to the plan's treatment base meshes.
        /// </summary>
        [TalmeroSerializable]
        public TreatmentStagingMeshInfo meshData;

        [TalmeroSerializable]
        public List<TreatmentStepInfo> stepList;

        [TalmeroSerializable]
        public List<TreatmentIPRInfo> iprData = new List<TreatmentIPRInfo>();

        [TalmeroSerializable]
        public string stagingName;
        [TalmeroSerializable]
        public string genType;

        [TalmeroIgnore]
        public int _index = -1;

        [TalmeroIgnore]
        public int Index { get { return _index; } }
        
        [TalmeroIgnore]
        public TreatmentPlanInfo Plan { get { return _parent; } }

        [TalmeroIgnore]
        public TreatmentStagingMeshInfo MeshData { get { return GetMeshInfo(); } }

        public void SetParent(TreatmentPlanInfo parent)
        {
            _parent = parent;
        }

        public void SetIndex(int idx)
        {
            _index = idx;
        }

        // 개별 stage에 meshData가 있으면, 그 meshData, 없으면, treatment에 있는 baseMeshData를 가져온다.
        private TreatmentStagingMeshInfo GetMeshInfo()
        {
            // Each missing link in the chain, plan or treatment, yields null rather than throwing.
            if (meshData != null)
                return meshData;

            if (Plan == null)
                return null;

            if (Plan.TreatmentData == null)
                return null;

            return Plan.TreatmentData.baseMeshInfo;
        }

        /// <summary>
        /// Only this staging's own meshData is disposed; when it is null, the shared base mesh is
        /// left alone. Steps and IPR entries are only removed from their lists.
        /// </summary>
        public void Dispose()
        {
            meshData?.Dispose();
            stepList?.Clear();
            iprData?.Clear();
        }
    }

    [Serializable]
    public class TreatmentIPRInfo
    {
        public ToothId tNum1;
        public ToothId tNum2;

        /// <summary>
        /// Stored as a count of units; lengths are derived from IPR_UNIT.
        /// </summary>
        [TalmeroSerializable("iprCount")]
        private int _iprCount;

        [TalmeroIgnore]
        public static readonly double IPR_UNIT = 0.1;

        [TalmeroIgnore]
        public int IPRCount { get { return _iprCount; } }

        /// <summary>
        /// Example: a count of 3 gives 3 × 0.1 = 0.3, converted to float.
        /// </summary>
        [TalmeroIgnore]
        public float IPRLength { get { return (float)(_iprCount * IPR_UNIT); } }

        /// <summary>
        /// Each tooth takes half the total, so a count of 3 gives 0.15 for both teeth.
        /// </summary>
        [TalmeroIgnore]
        public float Tooth1IPRLength { get { return IPRLength / 2; } }

        [TalmeroIgnore]
        public float Tooth2IPRLength { get { return IPRLength / 2; } }
    }

    [Serializable]
    public class TreatmentPonticData
    {
        /// <summary>
        /// Keyed by string; Copy keeps the same keys.
        /// </summary>
        [TalmeroSerializable("ponticInfos")]
        public Dictionary<string, TreatmentPonticInfo> ponticDictionary = new Dictionary<string, TreatmentPonticInfo>();
        [TalmeroSerializable("newPonticInfos")]
        public List<TreatmentPonticInfo> ponticList = new List<TreatmentPonticInfo>();

        /// <summary>
        /// Deep copy: each pontic is cloned through TreatmentPonticInfo.Copy, so edits to the
        /// copy's entries leave this instance's entries unchanged.
        /// </summary>
        public TreatmentPonticData Copy()
        {
            TreatmentPonticData copied = new TreatmentPonticData();

            foreach (var kp in ponticDictionary)
            {
                copied.ponticDictionary[kp.Key] = kp.Value.Copy();
            }

            foreach (var p in ponticList)
            {
                copied.ponticList.Add(p.Copy());
            }

            return copied;
        }
    }

    [Serializable]
    public class TreatmentPonticInfo
    {
        [TalmeroSerializable("ponticName")]
        public string ponticName;
        [TalmeroSerializable("ponticToothCenter")]
        public Vector3d ponticToothCenter = Vector3d.Zero;
        [TalmeroSerializable("ponticRelativeMove")]
        public Vector3d ponticRelativeMove = Vector3d.Zero;
        [TalmeroSerializable("ponticLocalRotation")]
        public Quaterniond ponticLocalRotation = Quaterniond.Identity;
        [TalmeroSerializable("ponticLocalScale")]
        public Vector3d ponticLocalScale = Vector3d.One;
        [TalmeroSerializable("ponticDeltaRotate")]
        public Vector3d ponticDeltaRotate = Vector3d.Zero;
        [TalmeroSerializable("ponticDeltaTranslate")]
        public Vector3d ponticDeltaTranslate = Vector3d.Zero;
        [TalmeroSerializable("deletedInThisStep")]
        public bool deletedInThisStep;
        [TalmeroSerializable("ponticId")]
        public string ponticId = "";
        [TalmeroSerializable("toothNum1")]
        public ToothId toothNum1 = ToothId.InvalidID;
        [TalmeroSerializable("toothNum2")]
        public ToothId toothNum2 = ToothId.InvalidID;
        [TalmeroSerializable("isCustom")]
        public bool isCustom;
        [TalmeroSerializable("modelLocation")]
        public ModelType modelLocation;

        /// <summary>
        /// Copies all thirteen declared fields into a new instance.
        /// </summary>
        public TreatmentPonticInfo Copy()
        {
            return new TreatmentPonticInfo
            {
                ponticName = ponticName,
                ponticToothCenter = ponticToothCenter,
                ponticRelativeMove = ponticRelativeMove,
                ponticLocalRotation = ponticLocalRotation,
                ponticLocalScale = ponticLocalScale,
                ponticDeltaRotate = ponticDeltaRotate,
                ponticDeltaTranslate = ponticDeltaTranslate,
                deletedInThisStep = deletedInThisStep,
                ponticId = ponticId,
                isCustom = isCustom,
                toothNum1 = toothNum1,
                toothNum2 = toothNum2,
                modelLocation = modelLocation
            };
        }
    }
}
