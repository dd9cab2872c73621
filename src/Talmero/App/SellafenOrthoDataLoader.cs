/*
 * Builds one SellafenOrthoData object from a saved project directory by reading its JSON files and
 * VTM/STL meshes. LoadData creates the object with LoadBaseData and then fills each section in a
 * fixed order. Any exception from any section is caught there, logged, and turns the whole result
 * into null. The treatment section loads per-tooth axes from ModelRoot first, then walks
 * TreatmentData.json through plans, stagings and steps. Each step gets labels, per-tooth movements
 * and pontic data, and a final pass copies pontic data onto attachment steps that lack it. The
 * includeMesh flag only controls the staging gingiva and tooth meshes; tooth, CBCT and fixture
 * files are read whenever they exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talmero.Core;
using Talmero.IData;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    /// <summary>
    /// Has no fields, so each call depends only on its arguments and the files under the given
    /// directory, and calls don't affect one another.
    /// </summary>
    public class SellafenOrthoDataLoader
    {
        /// <summary>
        /// Returns either a fully built object or null, never a partly filled one. LoadBaseData
        /// must run first because it creates the object that the later calls fill in. The progress
        /// reporter is only passed along to the section loaders.
        /// </summary>
        public SellafenOrthoData LoadData(string path, bool includeMesh = true, string wkHash = "", IProgress<float> progress = null)
        {
            try
            {
                SellafenOrthoData p = LoadBaseData(path, wkHash);
                p.upperFixtureData = LoadFixtureData(path, ModelType.Upper);
                p.lowerFixtureData = LoadFixtureData(path, ModelType.Lower);
                p.cbctData = LoadCBCTData(path);
                p.genericData = LoadGenericData(path, includeMesh, progress);
                p.prepareData = LoadPrepareData(path, includeMesh, progress);
                p.segmentationData = LoadSegmentationData(path, includeMesh, progress);
                p.analysisData = LoadAnalysisData(path, includeMesh, progress);
                p.treatmentData = LoadTreatmentData(path, includeMesh, progress);
                return p;
            }
            catch (Exception ex)
            {
                // Every failure below ends here: a missing TreatmentData.json, a missing required
                // JSON key, a tooth mesh that can't be read or a boundary count mismatch. Each is
                // logged with the full exception and the partial data is dropped, so callers must
                // check for null.
                TalmeroDebug.LogError($"SellafenOrthoLoader: Exception during LoadData: {ex}");
                return null;
            }

        }

        /// <summary>
        /// Records the directory and hash as given. ProjectData.json is optional: when it is
        /// absent, dataVersion keeps whatever the new object starts with. When the file exists but
        /// has no savedVersion key, or the value is null, dataVersion becomes an empty string.
        /// </summary>
        private SellafenOrthoData LoadBaseData(string path, string fileHash)
        {
            var data = new SellafenOrthoData();
            data.loadDirectory = path;
            data.loadWkHash = fileHash;
            var jsonfilePath = Path.Combine(path, "ProjectData.json");
            if (File.Exists(jsonfilePath))
            {
                var jsonObjects = SerializeObject.Deserialize(File.ReadAllText(jsonfilePath));
                data.dataVersion = jsonObjects["savedVersion"]?.ToObject<string>() ?? "";
            }
            return data;
        }

        /// <summary>
        /// TreatmentData.json is required, because File.ReadAllText throws when it is missing and
        /// LoadData then returns null. The tooth axes are loaded before the JSON because staging
        /// mesh info and per-step tooth containers both look them up.
        /// </summary>
        private TreatmentData LoadTreatmentData(string path, bool includeMesh = true, IProgress<float> progress = null)
        {
            var data = new TreatmentData();
            var teeths = LoadTeethData(path);
            var jsonfilePath = Path.Combine(path, "TreatmentData.json");
            var treatmentDataPath = Path.Combine(path, "TreatmentData");
            var baseMeashPath = Path.Combine(treatmentDataPath, "BaseMesh");
            var jsonObjects = SerializeObject.Deserialize(File.ReadAllText(jsonfilePath));
            // Keeps the parsed JSON object on the result alongside the typed data built from it.
            data.JObjectOriginal = jsonObjects;
            // Keys are handled in the order they appear in the JSON, and unknown keys are ignored.
            // SetPlanData is called once for each plan container key that is present.
            foreach (var pair in jsonObjects)
            {
                var key = pair.Key;
                switch (key)
                {
                    case "AS_treatment_original_teeth_data":
                        // The unstaged base meshes live under TreatmentData/BaseMesh, separate
                        // from the per-plan layer folders.
                        data.baseMeshInfo = LoadStagingMeshInfo(baseMeashPath, pair.Value as JObject, teeths, includeMesh);
                        break;
                    case "AS_treatment_layer_conatainer":
                        // The older layer list has its layer meshes under TreatmentData/LayerMesh,
                        // while the plan container below keeps each plan under
                        // TreatmentData/Plan{n}.
                        data.SetPlanData(LoadTreatmentPlaningV1(treatmentDataPath, pair.Value as JArray, teeths, includeMesh));
                        break;
                    case "AS_treatment_plan_container":
                        data.SetPlanData(LoadTreatmentPlaningV2(treatmentDataPath, pair.Value as JArray, teeths, includeMesh));
                        break;
                    case "savedVersion":
                        TalmeroDebug.Log($"SellafenOrthoLoader: Found savedVersion: {pair.Value}");
                        break;
                }
            }
            TalmeroDebug.Log($"SellafenOrthoLoader: Data loading completed. Plans loaded: {data.PlanCount}", Colorf.skyBlue);
            foreach (var plan in data.PlanList)
            {
                TalmeroDebug.Log($"SellafenOrthoLoader: Plan '{plan.name}' with {plan.stageList.Count} stages loaded.", Colorf.skyBlue);
                foreach (var stage in plan.stageList)
                {
                    TalmeroDebug.Log($"SellafenOrthoLoader: Stage '{stage.stagingName}' with {stage.stepList.Count} steps loaded.", Colorf.lightSkyBlue);
                }
            }
            // Has to run after every plan is loaded, because it compares steps across a whole
            // staging.
            FixAttachStepMissingPonticData(data);
            return data;
        }

        private GenericData LoadGenericData(string path, bool includeMesh = true, IProgress<float> progress = null)
        {
            return null;
        }

        private PrepareData LoadPrepareData(string path, bool includeMesh = true, IProgress<float> progress = null)
        {
            return null;
        }

        private SegmentationData LoadSegmentationData(string path, bool includeMesh = true, IProgress<float> progress = null)
        {
            return null;
        }

        private AnalysisData LoadAnalysisData(string path, bool includeMesh = true, IProgress<float> progress = null)
        {
            return null;
        }
        /// <summary>
        /// Within each staging, the last Pontic step and the last Attachment step are remembered,
        /// so later ones replace earlier ones. When both exist and the attachment step has no
        /// pontic data, it gets a copy of the pontic step's data. Example: steps [Pontic,
        /// Transform, Attachment] make the Attachment step receive a copy of step 0's pontic data.
        /// A staging with no Pontic step is left unchanged.
        /// </summary>
        private void FixAttachStepMissingPonticData(TreatmentData data)
        {
            foreach (var plan in data.PlanList)
            {
                foreach (var staging in plan.stageList)
                {
                    TreatmentStepInfo ponticStep = null;
                    TreatmentStepInfo attachStep = null;
                    foreach (var step in staging.stepList)
                    {
                        if (step.stepStatus == TreatmentStepType.Pontic)
                            ponticStep = step;
                        if (step.stepStatus == TreatmentStepType.Attachment)
                            attachStep = step;
                    }
                    if (ponticStep != null && attachStep != null)
                    {
                        if (attachStep.ponticData == null || attachStep.ponticData == null)
                            attachStep.ponticData = ponticStep.ponticData.Copy();
                    }
                }
            }
        }
        #region TreatmentData

        private IMesh LoadOriginMesh(string path, ModelType where)
        {
            var modelPath = Path.Combine(path, "ModelRoot");
            string filePath = "";
            if (where == ModelType.Upper)
            {
                filePath = Path.Combine(modelPath, "Upper", "Original.vtm");
            }
            else if (where == ModelType.Lower)
            {
                filePath = Path.Combine(modelPath, "Lower", "Original.vtm");
            }
            else
            {
                throw new InvalidDataException($"SellafenOrthoLoader: Invalid ModelType for LoadOriginMesh: {where}");
            }
            return MeshReader.ReadMesh(filePath, MeshType.CMesh);
        }

        private IMesh LoadPrepareMesh(string path, ModelType where)
        {
            var modelPath = Path.Combine(path, "ModelRoot");
            string filePath = "";
            if (where == ModelType.Upper)
            {
                filePath = Path.Combine(modelPath, "Upper", "Prepare.vtm");
            }
            else if (where == ModelType.Lower)
            {
                filePath = Path.Combine(modelPath, "Lower", "Prepare.vtm");
            }
            else
            {
                throw new InvalidDataException($"SellafenOrthoLoader: Invalid ModelType for LoadPrepareMesh: {where}");
            }
            return MeshReader.ReadMesh(filePath, MeshType.CMesh);
        }

        /// <summary>
        /// Gives one map of tooth info for both jaws, looked up later by tooth id for axes. Each
        /// tooth with a .meta file must also have a readable OriginalModel.vtm, so this step can
        /// fail even when includeMesh is false.
        /// </summary>
        private Dictionary<ToothId, ToothInfo> LoadTeethData(string path)
        {
            var modelPath = Path.Combine(path, "ModelRoot");
            var upperPath = Path.Combine(modelPath, "Upper");
            var lowerPath = Path.Combine(modelPath, "Lower");
            var upperTeethData = LoadTeethDataImpl(upperPath);
            var lowerTeethData = LoadTeethDataImpl(lowerPath);
            // Starts from a new dictionary holding the upper entries, so upperTeethData itself is
            // never changed by the merge.
            Dictionary<ToothId, ToothInfo> allTeethData = new Dictionary<ToothId, ToothInfo>(upperTeethData);

            // key = ToothId, value = ToothInfo 형태인 lowerTeethData를 allTeethData에 합친다.
            // 키가 겹칠 경우, lowerTeethData의 값이 allTeethData를 덮어씌운다.
            foreach (var kvp in lowerTeethData)
            {
                allTeethData[kvp.Key] = kvp.Value;
            }
            return allTeethData;
        }

        /// <summary>
        /// A tooth is considered only if its Tooth{id}.meta file exists. Its merged root mesh is
        /// then taken from CBCTRootMerged.vtm, or from CBCTRootMerged.stl when the VTM is missing.
        /// Example: with Tooth11.meta and only Tooth11/CBCTRootMerged.stl on disk, the STL is read.
        /// A tooth with neither file is skipped silently, and a read that returns null is logged
        /// and skipped, so the map can hold fewer teeth than there are .meta files.
        /// </summary>
        private Dictionary<ToothId, IMesh> LoadCBCTTeeth(string path)
        {
            var teethPath = Path.Combine(path, "Teeth");
            var mergedMesh = new Dictionary<ToothId, IMesh>();
            foreach (var toothId in ToothId.mixedToothIdOrderedList)
            {
                if (File.Exists(Path.Combine(teethPath, $"Tooth{toothId}.meta")))
                {
                    string meshFilePath = Path.Combine(teethPath, $"Tooth{toothId}", "CBCTRootMerged.vtm");
                    if (!File.Exists(meshFilePath))
                    {
                        meshFilePath = Path.Combine(teethPath, $"Tooth{toothId}", "CBCTRootMerged.stl");
                        if (!File.Exists(meshFilePath))
                        {
                            continue;
                        }
                    }
                    var mesh = MeshReader.ReadMesh(meshFilePath, MeshType.CMesh);
                    if (mesh == null)
                    {
                        TalmeroDebug.LogError($"SellafenOrthoLoader: Failed to read tooth mesh: {meshFilePath}");
                        continue;
                    }
                    mergedMesh[toothId] = mesh;
                }
            }
            return mergedMesh;
        }

        /// <summary>
        /// Returns null both when Unerupted.vtm is absent and when it exists but reading gives
        /// null; only the second case is logged.
        /// </summary>
        private IMesh LoadUneruptedTeeth(string path)
        {
            var unerruptedPath = Path.Combine(path, "Unerupted.vtm");
            if (File.Exists(unerruptedPath))
            {
                var unerruptedMesh = MeshReader.ReadMesh(unerruptedPath, MeshType.CMesh);
                if (unerruptedMesh == null)
                {
                    TalmeroDebug.LogError($"SellafenOrthoLoader: Failed to read unerupted mesh: {unerruptedPath}");
                }
                return unerruptedMesh;
            }
            return null;
        }

        /// <summary>
        /// Same contract as LoadUneruptedTeeth but for Bone.vtm: null when missing, and null with
        /// an error log when the read fails.
        /// </summary>
        private IMesh LoadCBCTBone(string path)
        {
            var bonePath = Path.Combine(path, "Bone.vtm");
            if (File.Exists(bonePath))
            {
                var boneMesh = MeshReader.ReadMesh(bonePath, MeshType.CMesh);
                if (boneMesh == null)
                {
                    TalmeroDebug.LogError($"SellafenOrthoLoader: Failed to read bone mesh: {bonePath}");
                }
                return boneMesh;
            }
            return null;
        }
        
        private CBCTInfo LoadCBCTData(string path)
        {
            // CBCT가 있는지 찾아본다.
            // Upper : Root(Crown) || Bone  || CBCT_data.json
            // Lower : Root(Crown) || Bone)
            var cbctDataFinder = Path.Combine(path, "CBCT_data.json");
            // Both jaws are read the same way from ModelRoot/Upper and ModelRoot/Lower. The
            // presence check further down then decides whether anything was found at all.
            var modelPath = Path.Combine(path, "ModelRoot");
            var upperModelPath = Path.Combine(modelPath, "Upper");
            var lowerModelPath = Path.Combine(modelPath, "Lower");
            var upperTeeth = LoadCBCTTeeth(upperModelPath);
            var lowerTeeth = LoadCBCTTeeth(lowerModelPath);
            foreach (var kvp in lowerTeeth)
            {
                upperTeeth[kvp.Key] = kvp.Value; // lower teeth can override upper teeth if they have the same tooth number
            }
            var mergedMeshes = upperTeeth;
            var upperBone = LoadCBCTBone(upperModelPath);
            var lowerBone = LoadCBCTBone(lowerModelPath);
            var upperUneruptedTeeth = LoadUneruptedTeeth(upperModelPath);
            var lowerUneruptedTeeth = LoadUneruptedTeeth(lowerModelPath);
            // Counted after the merge, so teeth from either jaw make this true.
            bool hasTeeth = mergedMeshes.Count > 0;
            JObject cbctData = null;
            if (File.Exists(cbctDataFinder))
            {
                cbctData = SerializeObject.Deserialize(File.ReadAllText(cbctDataFinder));
            }
            // Unerupted meshes are not part of this check. A project whose only CBCT files are
            // Unerupted.vtm therefore still gets null.
            if (!(hasTeeth || cbctData != null || upperBone != null || lowerBone != null))
            {
                // No CBCT data at all.
                return null;
            }
            CBCTInfo cbctInfo = new CBCTInfo();
            cbctInfo.upperUneruptedTeeth = upperUneruptedTeeth;
            cbctInfo.lowerUneruptedTeeth = lowerUneruptedTeeth;
            if (upperBone != null)
            {
                cbctInfo.upperBone = upperBone;
                // The loaded bone is kept as it is. Only a deep copy is reduced toward 150000
                // faces for rendering, so the full-resolution mesh stays available to other code.
                cbctInfo.upperRenderBone = upperBone.DeepCopy();
                MeshAPI.DecimationMesh(cbctInfo.upperRenderBone, DecimationMode.TargetFaceCount, 150000, true, true, null);
            }
            if (lowerBone != null)
            {
                cbctInfo.lowerBone = lowerBone;
                cbctInfo.lowerRenderBone = lowerBone.DeepCopy();
                MeshAPI.DecimationMesh(cbctInfo.lowerRenderBone, DecimationMode.TargetFaceCount, 150000, true, true, null);
            }
            cbctInfo.mergedToothMeshes = mergedMeshes;
            // Position, rotation, scale and the two registration matrices are set only when
            // CBCT_data.json exists. Without it they keep the defaults of a new CBCTInfo. Each
            // matrix is built with TRS from the jaw's stored translation, rotation and scale.
            if (cbctData != null)
            {
                cbctInfo.upperPosition = LoaderHelper.ConvertVector3d(cbctData["upperLocalPos"] as JObject, true);
                cbctInfo.upperRotation = LoaderHelper.ConvertQuaterniond(cbctData["upperLocalRot"] as JObject);
                cbctInfo.upperScale = LoaderHelper.ConvertVector3d(cbctData["upperLocalScale"] as JObject, false);
                cbctInfo.lowerPosition = LoaderHelper.ConvertVector3d(cbctData["lowerLocalPos"] as JObject, true);
                cbctInfo.lowerRotation = LoaderHelper.ConvertQuaterniond(cbctData["lowerLocalRot"] as JObject);
                cbctInfo.lowerScale = LoaderHelper.ConvertVector3d(cbctData["lowerLocalScale"] as JObject, false);
                cbctInfo.upperRegistration = Matrix4x4d.TRS(ref cbctInfo.upperPosition, ref cbctInfo.upperRotation, ref cbctInfo.upperScale);
                cbctInfo.lowerRegistration = Matrix4x4d.TRS(ref cbctInfo.lowerPosition, ref cbctInfo.lowerRotation, ref cbctInfo.lowerScale);
            }
            return cbctInfo;
        }

        /// <summary>
        /// Any ModelType other than Upper reads the Lower folder. A missing Fixture.meta means no
        /// fixture and gives null. Only position and rotation come from the file, and the scale is
        /// fixed at one.
        /// </summary>
        private FixtureData LoadFixtureData(string path, ModelType type)
        {
            var modelPath = Path.Combine(path, "ModelRoot");
            var fixturePath = Path.Combine(modelPath, type == ModelType.Upper ? "Upper" : "Lower", "Fixture.meta");
            if (!File.Exists(fixturePath))
            {
                return null;
            }
            var fixtureData = new FixtureData();
            var jsonfilePath = Path.Combine(fixturePath);
            var jsonObjects = SerializeObject.Deserialize(File.ReadAllText(jsonfilePath));
            Vector3d pos = LoaderHelper.ConvertVector3d(jsonObjects["transform"]["position"] as JObject, true);
            Quaterniond rot = LoaderHelper.ConvertQuaterniond(jsonObjects["transform"]["rotation"] as JObject);
            Vector3d scale = Vector3d.One;
            fixtureData.transform = Matrix4x4d.TRS(ref pos, ref rot, ref scale);
            // A transform equal to identity within tolerance counts as no fixture. Example:
            // position (0,0,0) with an identity rotation gives TRS = identity, so null is returned
            // and a warning is logged.
            if (fixtureData.transform.EpslionEquals(Matrix4x4d.Identity))
            {
                TalmeroDebug.LogWarning($"SellafenOrthoLoader: Fixture transform is identity matrix for {type} jaw, this fixture will be ignored.");
                return null; // Ignore fixture with identity transform
            }
            return fixtureData;
        }

        /// <summary>
        /// Goes through the mixed tooth id list and loads only teeth whose Tooth{id}.meta exists.
        /// Each of those needs an OriginalModel.vtm that reads without returning null, or an
        /// InvalidDataException stops the whole load. Missing metaData keys fail the same way
        /// through a null dereference.
        /// </summary>
        private Dictionary<ToothId, ToothInfo> LoadTeethDataImpl(string path)
        {
            var teethPath = Path.Combine(path, "Teeth");
            var teethData = new Dictionary<ToothId, ToothInfo>();
            foreach(var toothId in ToothId.mixedToothIdOrderedList)
            {
                var jsonfilePath = Path.Combine(teethPath, $"Tooth{toothId}.meta");
                if (File.Exists(jsonfilePath))
                {
                    ToothInfo toothInfo = new ToothInfo();
                    // The entry is added before its fields are parsed. If parsing fails, the
                    // exception aborts the whole load, so a half-filled entry is never returned.
                    teethData[toothId] = toothInfo;
                    
                    var meshFilePath = Path.Combine(teethPath, $"Tooth{toothId}", "OriginalModel.vtm");
                    if (!File.Exists(meshFilePath))
                    {
                        throw new InvalidDataException($"SellafenOrthoLoader: Tooth mesh file not found: {meshFilePath}");
                    }

                    var jsonObjects = SerializeObject.Deserialize(File.ReadAllText(jsonfilePath));
                    var mesh= MeshReader.ReadMesh(meshFilePath, MeshType.CMesh);
                    if (mesh == null)
                    {
                        throw new InvalidDataException($"SellafenOrthoLoader: Failed to read tooth mesh: {meshFilePath}");
                    }
                    Matrix4x4d axis = LoaderHelper.ConvertMatrix4x4d(jsonObjects["metaData"]["axis"]["matrix"] as JObject);
                    Vector3d localPos = LoaderHelper.ConvertVector3d(jsonObjects["metaData"]["axis"]["localPos"] as JObject, true);
                    Quaterniond localRot = LoaderHelper.ConvertQuaterniond(jsonObjects["metaData"]["axis"]["localRot"] as JObject);
                    toothInfo.axis = axis;
                    toothInfo.landmarks = new Dictionary<Landmark, ToothLandmark>();
                    var landmarks = toothInfo.landmarks;
                    JObject landmarkData = jsonObjects["metaData"]["landmark"] as JObject;
                    JToken positionContainer = landmarkData["positionContainer"];
                    JToken positionModified = landmarkData["positionModified"];
                    // Only names that parse as a Landmark enum value are kept, and unknown names
                    // are skipped without error.
                    foreach (JProperty property in positionContainer)
                    {
                        if (Enum.TryParse(property.Name, out Landmark landmark))
                        {
                            var toothLandmark = new ToothLandmark();
                            landmarks[landmark] = toothLandmark;
                            toothLandmark.position = LoaderHelper.ConvertVector3d(property.Value as JObject, true);
                        }
                    }
                    // A modified flag is applied only to a landmark that already has a position.
                    // Flags for landmarks missing from positionContainer are dropped.
                    foreach (JProperty property in positionModified)
                    {
                        if (Enum.TryParse(property.Name, out Landmark landmark) && landmarks.ContainsKey(landmark))
                        {
                            landmarks[landmark].modified = property.Value.ToObject<bool>();
                        }
                    }
                    // Both features are required: a missing key makes ToObject run on null and
                    // aborts the load.
                    toothInfo.mdLength = jsonObjects["metaData"]["feature"]["MDLength"].ToObject<double>();
                    toothInfo.facc = jsonObjects["metaData"]["feature"]["facialAxisClinicalCrown"].ToObject<double>();
                }
            }
            return teethData;
        }

        /// <summary>
        /// The older layer list has no plan level, so every layer goes into a single plan at index
        /// 0 named Plan0. Its creation time is the load time, not a value from the file. An empty
        /// or missing array gives null, and that null is passed to SetPlanData.
        /// </summary>
        private List<TreatmentPlanInfo> LoadTreatmentPlaningV1(string parentPath, JArray array, Dictionary<ToothId, ToothInfo> teethInfo, bool includeMesh = true)
        {
            if (array == null || array.Count == 0)
            {
                return null;
            }
            var layerPath = Path.Combine(parentPath, "LayerMesh");
            List<TreatmentPlanInfo> stepList = new List<TreatmentPlanInfo>();
            // V1 means "plan : stagins" is 1:1 relation. so create new plan and assign stagings.
            TreatmentPlanInfo planInfo = new TreatmentPlanInfo();

            planInfo.SetIndex(0);
            planInfo.name = $"Plan0";
            planInfo.description = "auto migrated from layer list";
            planInfo.createTime = DateTime.UtcNow;
            planInfo.viewer = false;
            planInfo.stageList = LoadTreatmentStaging(layerPath, array, teethInfo, planInfo, includeMesh);
            stepList.Add(planInfo);
            return stepList;
        }
        /// <summary>
        /// Each array element becomes one plan. Its index follows array order, and its layer meshes
        /// are read from Plan{index} under the treatment folder. Example: the third element gets
        /// index 2 and reads TreatmentData/Plan2. Name, memo and viewer flag are required, while
        /// the create time is optional. The JSON key spellings must match the saved files exactly
        /// as written.
        /// </summary>
        private List<TreatmentPlanInfo> LoadTreatmentPlaningV2(string parentPath, JArray array, Dictionary<ToothId, ToothInfo> teethInfo, bool includeMesh = true)
        {
            if (array == null || array.Count == 0)
            {
                return null;
            }
            int planIndex = 0;
            List<TreatmentPlanInfo> stepList = new List<TreatmentPlanInfo>();
            foreach (JObject jsonData in array)
            {
                var planInfo = new TreatmentPlanInfo();
                stepList.Add(planInfo);
                planInfo.SetIndex(planIndex);
                planInfo.name = jsonData["treatemnt_plan_name"].ToObject<string>();
                planInfo.description = jsonData["treatemnt_plan_memo"].ToObject<string>();
                planInfo.viewer = jsonData["treatemnt_plan_by_viewer"].ToObject<bool>();
                if (jsonData.ContainsKey("treatemnt_plan_create_time"))
                {
                    planInfo.createTime = jsonData["treatemnt_plan_create_time"].ToObject<DateTime>();
                }
                var layerPath = Path.Combine(parentPath, $"Plan{planIndex}");
                planInfo.stageList = LoadTreatmentStaging(layerPath, jsonData["treatment_layer_list"] as JArray, teethInfo, planInfo, includeMesh);
                planIndex++;
            }
            return stepList;
        }

        /// <summary>
        /// Parses a key of the form "a,b" into two tooth ids. Anything that doesn't split into
        /// exactly two parts gives a pair of default ids. A part that isn't an integer, or is
        /// negative, becomes ToothId.InvalidID. The pair is swapped only when CompareTo on the
        /// first returns exactly 1. Example: "12,abc" builds (ToothId(12), InvalidID) before that
        /// ordering check, while "11,12,13" returns defaults.
        /// </summary>
        public (ToothId, ToothId) GetSideToothIds(string key)
        {
            var array = key.Split(",");
            if (array.Length != 2)
            {
                return (default, default);
            }
            if (!int.TryParse(array[0], out int id))
            {
                id = -1;
            }
            if (!int.TryParse(array[1], out int id2))
            {
                id2 = -1;
            }
            var l = id < 0 ? ToothId.InvalidID : new ToothId(id);
            var r = id2 < 0 ? ToothId.InvalidID : new ToothId(id2);
            if (l.CompareTo(r) == 1)
            {
                return (r, l);
            }
            return (l, r);
        }

        /// <summary>
        /// Only Pontic and Transform steps get pontic data, and only once a Pontic step has been
        /// seen earlier in the same staging. For a Pontic step, ponticStep is the step itself,
        /// because LoadTreatmentStaging records it before calling here. The fresh object created
        /// next is what gets filled from either the newer list format or the older keyed format.
        /// </summary>
        void LoadPonticData(TreatmentStepInfo stepInfo, JObject stepData, TreatmentStepInfo ponticStep)
        {
            if (ponticStep == null)
                return;
            if (stepInfo.stepStatus != TreatmentStepType.Pontic && stepInfo.stepStatus != TreatmentStepType.Transform)
                return;
            stepInfo.ponticData = new TreatmentPonticData();
            var pontic = stepInfo.ponticData;
            JObject ponticData = stepData["ponticData"] as JObject;
            // A step without a ponticData object takes a copy of the remembered pontic step's data
            // instead, logged as an error.
            if (ponticData == null)
            {
                if (ponticStep.ponticData != null)
                {
                    stepInfo.ponticData = ponticStep.ponticData.Copy();
                    TalmeroDebug.LogError("Step has no pontic object, origin pontic data copied");
                    return;
                }
                else
                {
                    throw new InvalidDataException($"SellafenOrthoLoader: Pontic step found but ponticData is null");
                }
            }
            var newPonticInfos = ponticData["newPonticInfos"];
            var oldponticInfos = ponticData["ponticInfos"];
            // At least one of the two formats must be present. A ponticData object with neither
            // key aborts the load.
            if (newPonticInfos == null && oldponticInfos == null)
            {
                throw new InvalidDataException($"SellafenOrthoLoader: Pontic step found but newPonticInfos or ponticInfos is null");
            }
            var newPonticInfosArray = newPonticInfos == null ? null : newPonticInfos as JArray;
            var ponticInfosArray = oldponticInfos == null ? null : oldponticInfos as JObject;

            // If both formats are present, only the newer array is read and the keyed object is
            // ignored.
            if (newPonticInfosArray != null)
            {
                foreach (JObject jPonticStep in newPonticInfosArray)
                {
                    var info = new TreatmentPonticInfo();
                    pontic.ponticList.Add(info);
                    info.ponticName = jPonticStep["ponticName"].ToObject<string>();
                    info.ponticToothCenter = LoaderHelper.ConvertVector3d(jPonticStep["ponticPos"] as JObject, true);
                    info.ponticRelativeMove = LoaderHelper.ConvertVector3d(jPonticStep["ponticRelativePos"] as JObject, true);
                    info.ponticLocalRotation = LoaderHelper.ConvertQuaterniond(jPonticStep["ponticRot"] as JObject);
                    info.ponticLocalScale = LoaderHelper.ConvertVector3d(jPonticStep["ponticScale"] as JObject, false);
                    info.ponticDeltaRotate = LoaderHelper.ConvertVector3d(jPonticStep["ponticDeltaRot"] as JObject, true);
                    info.ponticDeltaTranslate = LoaderHelper.ConvertVector3d(jPonticStep["ponticDeltaTrans"] as JObject, true);
                    info.deletedInThisStep = jPonticStep["deletedInThisStep"].ToObject<bool>();
                    info.isCustom = jPonticStep["isCustom"].ToObject<bool>();
                    info.ponticId = jPonticStep["ponticId"].ToObject<string>();
                    info.toothNum1 = jPonticStep["toothNum1"].ToObject<ToothId>();
                    info.toothNum2 = jPonticStep["toothNum2"].ToObject<ToothId>();
                    info.modelLocation = jPonticStep["modelLocation"].ToObject<ModelType>();
                }
            }
            else if (ponticInfosArray != null)
            {
                // In the older format, each key is a "tooth,tooth" pair string. The entry is
                // stored in ponticDictionary under that key, and a copy is also added to
                // ponticList so both collections are filled from the same data.
                foreach (var kvp in ponticInfosArray)
                {
                    var key = kvp.Key;
                    var value = kvp.Value;
                    var ponticInfo = new TreatmentPonticInfo();
                    pontic.ponticDictionary[key] = ponticInfo;
                    ponticInfo.ponticName = value["ponticName"].ToObject<string>();
                    ponticInfo.ponticToothCenter = LoaderHelper.ConvertVector3d(value["ponticPos"] as JObject, true);
                    ponticInfo.ponticRelativeMove = LoaderHelper.ConvertVector3d(value["ponticRelativePos"] as JObject, true);
                    ponticInfo.ponticLocalRotation = LoaderHelper.ConvertQuaterniond(value["ponticRot"] as JObject);
                    ponticInfo.ponticLocalScale = LoaderHelper.ConvertVector3d(value["ponticScale"] as JObject, false);
                    ponticInfo.ponticDeltaRotate = LoaderHelper.ConvertVector3d(value["ponticDeltaRot"] as JObject, true);
                    ponticInfo.ponticDeltaTranslate = LoaderHelper.ConvertVector3d(value["ponticDeltaTrans"] as JObject, true);
                    ponticInfo.deletedInThisStep = value["deletedInThisStep"].ToObject<bool>();

                    // The id, custom flag, tooth numbers and jaw below are set only on the object
                    // Copy returns. The dictionary entry doesn't get these fields.
                    var info = ponticInfo.Copy();
                    pontic.ponticList.Add(info);
                    info.ponticId = key;
                    info.isCustom = false;
                    (info.toothNum1, info.toothNum2) = GetSideToothIds(key);
                    // The jaw is taken from the lower-ordered tooth of the pair. A malformed key
                    // therefore takes it from a default or invalid id.
                    info.modelLocation = info.toothNum1.Jaw;
                }
            }
        }
        /// <summary>
        /// Always replaces the step's labels with a new list. A missing or non-array "labels" value
        /// leaves that list empty, but every field of a label that is present is required.
        /// </summary>
        void LoadLabel(TreatmentStepInfo stepInfo, JObject stepData)
        {
            stepInfo.labels = new List<TreatmentStepLabelInfo>();

            var labelGroup = stepInfo.labels;

            JArray labelArray = stepData["labels"] as JArray;
            if (labelArray != null)
            {
                foreach (JObject jLabel in labelArray)
                {
                    var label = new TreatmentStepLabelInfo();
                    labelGroup.Add(label);
                    label.position = LoaderHelper.ConvertVector3d(jLabel["position"] as JObject, true);
                    label.rotation = LoaderHelper.ConvertQuaterniond(jLabel["rotation"] as JObject);
                    label.scale = LoaderHelper.ConvertVector3d(jLabel["scale"] as JObject, false);
                    label.fontSize = jLabel["fontSize"].ToObject<float>();
                    label.thickness = jLabel["thickness"].ToObject<float>();
                    label.text = jLabel["text"].ToObject<string>();
                    label.method = jLabel["method"].ToObject<TreatmentStepLabelInfo.Method>();
                    label.modelLocation = jLabel["modelType"].ToObject<ModelType>();
                    label.alignType = jLabel["alignType"].ToObject<TreatmentStepLabelInfo.AlignType>();
                    label.alignLabelType = jLabel["alignLabelType"].ToObject<TreatmentStepLabelInfo.AlignLabelType>();
                }
            }
        }
        /// <summary>
        /// The infoContainers object is required, and each key must parse as a tooth id or the load
        /// fails. Each tooth must also exist in the map built from ModelRoot, because the indexer
        /// throws for an unknown tooth when copying its axis.
        /// </summary>
        void LoadInfoContainer(TreatmentStepInfo stepInfo, JObject stepData, Dictionary<ToothId, ToothInfo> teethInfo)
        {
            stepInfo.infoContainers = new Dictionary<ToothId, TreatmentToothInfo>();

            var infoContainers = stepInfo.infoContainers;

            JObject infoContainer = stepData["infoContainers"] as JObject;
            foreach (var kvp in infoContainer)
            {
                var key = kvp.Key;
                var jToothData = kvp.Value as JObject;
                if (!ToothId.TryParse(key, out ToothId toothId))
                {
                    throw new InvalidDataException($"SellafenOrthoLoader: Invalid tooth key in step infoContainers: {key}");
                }
                var toothData = new TreatmentToothInfo();
                infoContainers[toothId] = toothData;
                toothData.translation = LoaderHelper.ConvertVector3d(jToothData["translation"] as JObject, true);
                toothData.rotation = LoaderHelper.ConvertQuaterniond(jToothData["rotation"] as JObject);
                toothData.rotCenterDict = jToothData["rotation_dist_dict"].ToObject<Dictionary<string, double>>();
                toothData.rotCenterKey = jToothData["rotation_dist_key"].ToObject<string>();
                toothData.toothNumber = toothId;
                toothData.toothAxis = teethInfo[toothId].axis;
                var attachInfos = new List<TreatmentToothAttachInfo>();
                toothData.attachInfos = attachInfos;
                // Attachments are optional per tooth. A missing fileHash becomes an empty string
                // instead of failing.
                var attachArray = jToothData["attachInfos"] as JArray;
                if (attachArray != null)
                {
                    foreach (var attachData in attachArray)
                    {
                        var attachInfo = new TreatmentToothAttachInfo();
                        attachInfos.Add(attachInfo);
                        attachInfo.attachType = LoaderHelper.ReadEnum<AttachSource>(attachData["attachType"]);
                        attachInfo.attachName = attachData["attachName"].ToObject<string>();
                        attachInfo.fileHash = attachData["fileHash"]?.ToObject<string>() ?? string.Empty;
                        attachInfo.attachLocalPosition = LoaderHelper.ConvertVector3d(attachData["attachLocalPosition"] as JObject, true);
                        attachInfo.attachLocalRotation = LoaderHelper.ConvertQuaterniond(attachData["attachLocalRotation"] as JObject);
                        attachInfo.attachLocalScale = LoaderHelper.ConvertVector3d(attachData["attachLocalScale"] as JObject, false);
                        attachInfo.attachDeltaRotate = LoaderHelper.ConvertVector3dEuler(attachData["attachDeltaRotate"] as JObject);
                        attachInfo.attachDeltaTranslate = LoaderHelper.ConvertVector3d(attachData["attachDeltaTranslate"] as JObject, true);
                    }
                }
            }
        }

        /// <summary>
        /// Each array element becomes one staging, indexed in array order, with meshes read from
        /// Layer{index} under layerPath. Steps keep their array order and indexes. For each step,
        /// the status is set first, then labels, per-tooth containers and pontic data are loaded.
        /// The treatment_step_list array is required.
        /// </summary>
        List<TreatmentStagingInfo> LoadTreatmentStaging(string layerPath, JArray array, Dictionary<ToothId, ToothInfo> teethInfo, TreatmentPlanInfo parent, bool includeMesh = true)
        {
            int index = 0;
            List<TreatmentStagingInfo> stagingList = new List<TreatmentStagingInfo>();
            foreach (JObject jsonData in array)
            {
                TreatmentStagingInfo stagingInfo = new TreatmentStagingInfo();
                stagingInfo.SetIndex(index);
                stagingInfo.SetParent(parent);
                stagingList.Add(stagingInfo);
                stagingInfo.stagingName = jsonData["treatemnt_layer_name"].ToObject<string>();
                stagingInfo.genType = jsonData["treatment_layer_gen_type"].ToObject<string>();
                JObject body = jsonData["treatment_teeth_data"] as JObject;
                var meshInfo = LoadStagingMeshInfo(Path.Combine(layerPath, $"Layer{index}"), body, teethInfo, includeMesh);
                stagingInfo.meshData = meshInfo;
                stagingInfo.stepList = new List<TreatmentStepInfo>();
                JArray stepArray = jsonData["treatment_step_list"] as JArray;
                var stepCount = stepArray.Count;
                // Reset for each staging, so a Pontic step never supplies pontic data to steps of
                // another staging.
                TreatmentStepInfo ponticStep = null;
                for (int i = 0; i < stepCount; i++)
                {
                    JObject stepData = stepArray[i] as JObject;
                    TreatmentStepInfo stepInfo=new TreatmentStepInfo();
                    stepInfo.SetParent(stagingInfo);
                    stepInfo.SetIndex(i);
                    stagingInfo.stepList.Add(stepInfo);
                    stepInfo.stepStatus = LoaderHelper.ReadEnum<TreatmentStepType>(stepData["stepStatus"]);
                    stepInfo.stepName = stepData["stepName"].ToObject<string>();
                    stepInfo.stepLock = stepData["stepLock"].ToObject<bool>();
                    stepInfo.upperExported = stepData["upperExportCount"].ToObject<int>();
                    stepInfo.lowerExported = stepData["lowerExportCount"].ToObject<int>();
                    stepInfo.generationTime = stepData["generationTime"].ToObject<DateTime>();
                    // When the IPR token gives null, the step gets an empty list, so later code
                    // can iterate it without a null check.
                    stepInfo.iprData = SerializeObject.ToObject<List<TreatmentIPRInfo>>(stepData["step_ipr_data"]) ?? new List<TreatmentIPRInfo>();
                    if (stepInfo.stepStatus == TreatmentStepType.Pontic)
                    {
                        // Must happen before LoadPonticData below, so a Pontic step can use itself
                        // as the source step.
                        ponticStep = stepInfo;
                    }
                    LoadLabel(stepInfo, stepData);
                    LoadInfoContainer(stepInfo, stepData, teethInfo);
                    LoadPonticData(stepInfo, stepData, ponticStep);
                }
                index++;
            }
            return stagingList;
        }

        /// <summary>
        /// The axis map covers every loaded tooth, not only the teeth listed in body. With
        /// includeMesh true, both gingiva meshes and every listed tooth mesh must exist or the load
        /// fails. Boundary vertex ids are read whether or not meshes are loaded.
        /// </summary>
        private TreatmentStagingMeshInfo LoadStagingMeshInfo(string layerDir, JObject body, Dictionary<ToothId, ToothInfo> teethInfos, bool includeMesh = true)
        {
            TreatmentStagingMeshInfo stagingMeshInfo = new TreatmentStagingMeshInfo();
            stagingMeshInfo.teethAxis = teethInfos.ToDictionary(item => item.Key, item => item.Value.axis);
            var gingivaUpperPath = Path.Combine(layerDir, "gingivaUpper.vtm");
            var gingivaLowerPath = Path.Combine(layerDir, "gingivaLower.vtm");
            if (includeMesh)
            {
                if (!File.Exists(gingivaUpperPath))
                {
                    throw new InvalidDataException($"SellafenOrthoLoader: Gingiva Upper mesh file not found: {gingivaUpperPath}");
                }
                if (!File.Exists(gingivaLowerPath))
                {
                    throw new InvalidDataException($"SellafenOrthoLoader: Gingiva Lower mesh file not found: {gingivaLowerPath}");
                }
                stagingMeshInfo.gingivaUpper = MeshReader.ReadMesh(gingivaUpperPath, MeshType.CMesh);
                stagingMeshInfo.gingivaLower = MeshReader.ReadMesh(gingivaLowerPath, MeshType.CMesh);
            }
            // These three dictionaries come from the new TreatmentStagingMeshInfo and are filled
            // in place by tooth id.
            var teethData = stagingMeshInfo.teethData;
            var toothBoundary = stagingMeshInfo.toothBoundary;
            var gingivaBoundary = stagingMeshInfo.gingivaBoundary;
            foreach (var kvp in body)
            {
                var toothPath = Path.Combine(layerDir, $"tooth{kvp.Key}.vtm");
                if (!ToothId.TryParse(kvp.Key, out ToothId toothId))
                {
                    throw new InvalidDataException($"SellafenOrthoLoader: Invalid tooth key: {kvp.Key}");
                }
                if (includeMesh)
                {
                    if (!File.Exists(toothPath))
                    {
                        throw new InvalidDataException($"SellafenOrthoLoader: Tooth mesh file not found: {toothPath}");
                    }
                    teethData[toothId] = MeshReader.ReadMesh(toothPath, MeshType.CMesh);
                }
                var jToothData = kvp.Value;
                JArray toothBoundaryArray = jToothData["matched_tooth_boundary"] as JArray;
                JArray gingivaBoundaryrray = jToothData["matched_gingiva_boundary"] as JArray;
                // The two arrays are paired by index, so the i-th tooth vertex is matched with the
                // i-th gingiva vertex. Example: 40 and 40 entries pass, while 40 and 41 abort the
                // load.
                if (toothBoundaryArray.Count != gingivaBoundaryrray.Count)
                {
                    throw new InvalidDataException($"SellafenOrthoLoader: Tooth and Gingiva boundary count mismatch for tooth {toothId}");
                }
                toothBoundary[toothId] = toothBoundaryArray.ToObject<VertId[]>();
                gingivaBoundary[toothId] = gingivaBoundaryrray.ToObject<VertId[]>();
                if (includeMesh)
                {
                    // Debug teeth and gingiva boundary vertex position
                    var gingivaMesh = stagingMeshInfo.gingivaUpper;
                    // Lower teeth are checked against the lower gingiva, and every other tooth
                    // against the upper one.
                    if (toothId.IsLower)
                    {
                        gingivaMesh = stagingMeshInfo.gingivaLower;
                    }
                    VertId[] toothVertIds = toothBoundary[toothId];
                    VertId[] gingivaVertIds = gingivaBoundary[toothId];
                    var count = toothBoundaryArray.Count;
                    for (var i = 0; i < count; i++)
                    {
                        var toothVertId = toothVertIds[i];
                        var gingivaVertId = gingivaVertIds[i];
                        Vector3d toothVertPos = teethData[toothId].GetVertex(toothVertId);
                        Vector3d gingivaVertPos = gingivaMesh.GetVertex(gingivaVertId);
                        // Paired vertices are expected to sit at the same position. A difference
                        // found with != is only logged as a warning and never stops the load.
                        if (toothVertPos != gingivaVertPos)
                        {
                            TalmeroDebug.LogWarning($"SellafenOrthoLoader: Tooth and Gingiva boundary vertex position mismatch for tooth {toothId} at index {i}: {toothVertPos}/{gingivaVertPos}");
                        }
                    }
                }
            }
            return stagingMeshInfo;
        }
        #endregion
    }
}
