/*
 * Writes an in-memory treatment record back to disk as TreatmentData.json, with mesh files for
 * each layer in folders beside it. SaveData wraps SaveDataInternal, which takes the JObject kept
 * from the loaded file, rebuilds its plan container with SaveTreatmentPlanListToJArray and writes
 * the whole object out. Plans contain layers, layers contain a mesh block and steps, and steps
 * contain labels, per-tooth info, IPR and pontic data; a static method builds each level and calls
 * the next level down. List indexes also name the mesh folders (PlanN/LayerN), and vectors and
 * quaternions are mirrored on their way into JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    /// <summary>
    /// Ortho data persistence: treatment plans, staging layers, meshes, tooth/attatch info.
    /// </summary>
    public class SellafenOrthoDataSaver
    {
        #region Save
        /// <summary>
        /// Save ortho data to disk. Logs an error on malformed/null entries and throws it on.
        /// </summary>
        public void SaveData(SellafenOrthoData orthoData, string path, bool includeMesh = true, IProgress<float> progress = null)
        {
            // Every exception from the save is logged and thrown on, so the caller learns that the
            // save failed. A failure partway through can leave some mesh files rewritten while
            // TreatmentData.json keeps its previous content.
            try
            {
                SaveDataInternal(orthoData, path, includeMesh, progress);
            }
            catch (Exception ex)
            {
                // ex is interpolated in full, so the log gets the exception's ToString text with
                // its message and stack trace.
                TalmeroDebug.LogError(
                    $"SellafenOrthoDataSaver: Exception during SaveData: {ex}");
                // A bare throw rethrows the same exception object and keeps its original stack
                // trace, so callers still see where inside the nested builders the save failed.
                throw;
            }
        }

        private void SaveDataInternal(SellafenOrthoData orthoData, string path, bool includeMesh = true, IProgress<float> progress = null)
        {
            // These checks run before any directory or file is touched, so a null record or a
            // missing loaded JObject fails with nothing changed on disk.
            if (orthoData == null)
            {
                throw new ArgumentNullException(nameof(orthoData));
            }

            if (orthoData.treatmentData.JObjectOriginal == null)
            {
                throw new InvalidOperationException("JObjectOriginal is null.");
            }

            // The loaded JObject is changed in place rather than copied, so after a save the
            // in-memory JObjectOriginal holds the new plan container, and the next save clones its
            // plans and layers from that result.
            JObject jObjectOriginal = orthoData.treatmentData.JObjectOriginal;
            // planBaseName is a folder, not a file: with path "out", layer meshes go to
            // out/TreatmentData/Plan0/Layer0 while the JSON goes to out/TreatmentData.json.
            string planBaseName = Path.Combine(path, "TreatmentData");
            string pathOrthoData = Path.Combine(path, $"TreatmentData.json");

            // If the key is missing or is not an array, the empty fallback means every plan is
            // built from a new JObject with no earlier keys to keep.
            JArray originPlanArray = jObjectOriginal["AS_treatment_plan_container"] as JArray ?? new JArray();
            // The whole plan tree, including every mesh write, is built before the JSON is written
            // below, so an exception anywhere in it stops the save before TreatmentData.json is
            // replaced.
            jObjectOriginal["AS_treatment_plan_container"] = SaveTreatmentPlanListToJArray(orthoData.treatmentData.PlanList, originPlanArray, planBaseName, includeMesh);

            // File.WriteAllText creates the file or overwrites an existing one with the serialized
            // text.
            File.WriteAllText(pathOrthoData, SerializeObject.Serialize(jObjectOriginal, true, false));
        }

        /// <summary>
        /// Serialize plan list. Null entries cause InvalidDataException (caught upstream).
        /// </summary>
        public static JArray SaveTreatmentPlanListToJArray(
            List<TreatmentPlanInfo> planList,
            JArray originArray,
            string parentPath,
            bool includeMesh = true)
        {
            // The result is always a new array; a null planList returns it empty, so the saved
            // container ends up with no plans.
            JArray outputArray = new JArray();

            if (planList == null)
            {
                return outputArray;
            }

            for (int index = 0; index < planList.Count; index++)
            {
                TreatmentPlanInfo plan = planList[index];

                // Earlier plans in the loop may already have written their mesh files when this
                // throws.
                if (plan == null)
                {
                    throw new InvalidDataException(
                        $"SaveTreatmentPlanListToJArray: planList[{index}] is null. Null plan entries are not allowed.");
                }

                JObject originPlanObject = null;
                // Plans match original JSON objects by position only: the plan at index 1 merges
                // into whatever object was at index 1, and a plan past the end of originArray, or
                // an element that is not a JObject, starts from an empty object.
                if (originArray != null && index < originArray.Count)
                {
                    originPlanObject = originArray[index] as JObject;
                }

                // When the original JSON already has an object at this plan index, that object is
                // cloned so keys this saver does not know about are kept. Name, memo, viewer,
                // create time and stages from the in-memory plan are then written over it.
                JObject planObject = originPlanObject != null
                    ? originPlanObject.DeepClone() as JObject
                    : new JObject();
                // These key names are written with exactly this spelling, so renaming them changes
                // the file format.
                planObject["treatemnt_plan_name"] = JToken.FromObject(plan.name ?? string.Empty);
                planObject["treatemnt_plan_memo"] = JToken.FromObject(plan.description ?? string.Empty);
                // viewer and createTime go through JToken.FromObject, so their JSON shape is
                // whatever Newtonsoft's default serializer produces for their types.
                planObject["treatemnt_plan_by_viewer"] = JToken.FromObject(plan.viewer);
                planObject["treatemnt_plan_create_time"] = JToken.FromObject(plan.createTime);

                // Staging list must be replaced by the owned stageList.
                JArray originStagingArray = planObject["treatment_layer_list"] as JArray;
                // Each plan gets its own folder named by index, e.g. index 2 under parentPath
                // "out/TreatmentData" gives "out/TreatmentData/Plan2".
                string planPath = Path.Combine(parentPath, $"Plan{index}");
                planObject["treatment_layer_list"] = SaveStagingListToJArray(plan.stageList, originStagingArray, planPath, includeMesh);

                outputArray.Add(planObject);
            }

            return outputArray;
        }

        /// <summary>
        /// Serialize staging list. Null entries cause InvalidDataException (caught upstream).
        /// </summary>
        public static JArray SaveStagingListToJArray(
            List<TreatmentStagingInfo> stagingList,
            JArray originalArray,
            string layerPath,
            bool includeMesh = true)
        {
            // A null stagingList returns an empty array, so the plan's layer list is cleared in
            // the saved JSON.
            JArray outputArray = new JArray();

            if (stagingList == null)
            {
                return outputArray;
            }

            for (int index = 0; index < stagingList.Count; index++)
            {
                TreatmentStagingInfo stage = stagingList[index];

                if (stage == null)
                {
                    throw new InvalidDataException(
                        $"SaveStagingListToJArray: stagingList[{index}] is null. Null staging entries are not allowed.");
                }

                // Layers match the original array by index in the same way as plans, and a cloned
                // layer keeps any keys not overwritten below.
                JObject originStageObject = null;
                if (originalArray != null && index < originalArray.Count)
                {
                    originStageObject = originalArray[index] as JObject;
                }

                JObject stageObject = originStageObject != null
                    ? originStageObject.DeepClone() as JObject
                    : new JObject();

                stageObject["treatemnt_layer_name"] = JToken.FromObject(stage.stagingName ?? string.Empty);
                stageObject["treatment_layer_gen_type"] = JToken.FromObject(stage.genType ?? string.Empty);

                // Layer folders nest inside the plan folder, e.g. layer 1 of plan 0 gives
                // ".../TreatmentData/Plan0/Layer1".
                string layerDir = Path.Combine(layerPath, $"Layer{index}");
                // The mesh block is built before the step list, so mesh files for this layer are
                // written even if a step entry later throws.
                stageObject["treatment_teeth_data"] = SaveStagingMeshInfo(layerDir, stage.meshData, includeMesh);
                // Steps are rebuilt from scratch without reading the original step array, so keys
                // in an old step object that this method does not write are not carried over.
                stageObject["treatment_step_list"] = SaveStepListToJArray(stage.stepList);

                outputArray.Add(stageObject);
            }

            return outputArray;
        }

        /// <summary>
        /// Serialize step list. Null entries cause InvalidDataException (caught upstream).
        /// </summary>
        public static JArray SaveStepListToJArray(List<TreatmentStepInfo> stepList)
        {
            // Unlike plans and layers, steps take no original array, and each step object is
            // always new.
            JArray outputArray = new JArray();

            if (stepList == null)
            {
                return outputArray;
            }

            // This flag is set on the first Pontic step and never cleared, so it stays true for
            // every later step in this layer.
            bool hasPonticOnPreviousStep = false;
            for (int index = 0; index < stepList.Count; index++)
            {
                TreatmentStepInfo step = stepList[index];
                if (step == null)
                {
                    throw new InvalidDataException(
                        $"SaveStepListToJArray: stepList[{index}] is null. Null step entries are not allowed.");
                }

                // A null iprData is written as an empty list, so step_ipr_data is present on every
                // step.
                JObject stepObject = new JObject
                {
                    ["stepStatus"] = JToken.FromObject(step.stepStatus),
                    ["stepName"] = JToken.FromObject(step.stepName ?? string.Empty),
                    ["stepLock"] = JToken.FromObject(step.stepLock),
                    ["upperExportCount"] = JToken.FromObject(step.upperExported),
                    ["lowerExportCount"] = JToken.FromObject(step.lowerExported),
                    ["generationTime"] = JToken.FromObject(step.generationTime),
                    ["labels"] = SaveStepLabels(step.labels),
                    ["infoContainers"] = SaveInfoContainersToJObject(step.infoContainers),
                    ["step_ipr_data"] = SerializeObject.SerializeJArray(step.iprData ?? new List<TreatmentIPRInfo>()),
                };

                if (step.stepStatus == TreatmentStepType.Pontic)
                {
                    hasPonticOnPreviousStep = true;
                }

                // Example with statuses Transform, Pontic, Transform: the first Transform gets no
                // ponticData, the Pontic step does, and the last Transform does because a Pontic
                // came before it; other statuses never get it.
                bool shouldWritePonticData =
                    step.stepStatus == TreatmentStepType.Pontic ||
                    (step.stepStatus == TreatmentStepType.Transform && hasPonticOnPreviousStep);

                if (shouldWritePonticData)
                {
                    // SavePonticDataToJObject reads ponticData and its dictionary without a null
                    // check, so both must be set on any step that reaches this line.
                    stepObject["ponticData"] = SavePonticDataToJObject(step.ponticData);
                }

                outputArray.Add(stepObject);
            }

            return outputArray;
        }

        /// <summary>
        /// Serialize step labels. Null entries cause InvalidDataException (caught upstream).
        /// </summary>
        public static JArray SaveStepLabels(List<TreatmentStepLabelInfo> labels)
        {
            JArray outputArray = new JArray();

            if (labels == null)
            {
                return outputArray;
            }

            for (int index = 0; index < labels.Count; index++)
            {
                TreatmentStepLabelInfo label = labels[index];

                if (label == null)
                {
                    throw new InvalidDataException(
                        $"SaveStepLabels: labels[{index}] is null. Null label entries are not allowed.");
                }

                // position is written with its z negated, while scale passes false and keeps z as
                // is; rotation uses the quaternion mirror.
                JObject labelObject = new JObject
                {
                    ["position"] = ConvertVector3dToJObject(label.position),
                    ["rotation"] = ConvertQuaterniondToJObject(label.rotation),
                    ["scale"] = ConvertVector3dToJObject(label.scale, false),
                    ["fontSize"] = JToken.FromObject(label.fontSize),
                    ["thickness"] = JToken.FromObject(label.thickness),
                    ["text"] = JToken.FromObject(label.text ?? string.Empty),
                    ["method"] = JToken.FromObject(label.method),
                    ["modelType"] = JToken.FromObject(label.modelLocation),
                    ["alignType"] = JToken.FromObject(label.alignType),
                    ["alignLabelType"] = JToken.FromObject(label.alignLabelType)
                };

                outputArray.Add(labelObject);
            }

            return outputArray;
        }

        /// <summary>
        /// Serialize tooth info container map. Null/empty toothId or null info cause InvalidDataException.
        /// </summary>
        public static JObject SaveInfoContainersToJObject(Dictionary<ToothId, TreatmentToothInfo> infoContainers)
        {
            JObject outputObject = new JObject();
            if (infoContainers == null)
            {
                return outputObject;
            }

            // JSON key order follows the dictionary's enumeration order, and the value is checked
            // for null before the key text is looked at.
            foreach (KeyValuePair<ToothId, TreatmentToothInfo> kv in infoContainers)
            {
                ToothId toothId = kv.Key;
                TreatmentToothInfo info = kv.Value;

                if (info == null)
                {
                    throw new InvalidDataException(
                        $"SaveInfoContainersToJObject: infoContainers[{toothId}] is null.");
                }

                // Keys come from ToothId.ToString(); two ids with the same text would share one
                // key, and the later one overwrites the earlier entry at the assignment below.
                string toothKey = toothId.ToString();
                if (string.IsNullOrWhiteSpace(toothKey))
                {
                    throw new InvalidDataException(
                        "SaveInfoContainersToJObject: toothId.ToString() returned null or empty.");
                }

                JObject infoObject = new JObject
                {
                    ["translation"] = ConvertVector3dToJObject(info.translation),
                    ["rotation"] = ConvertQuaterniondToJObject(info.rotation),
                    ["rotation_dist_dict"] = SaveRotationDistDict(info.rotCenterDict),
                    ["rotation_dist_key"] = JToken.FromObject(info.rotCenterKey ?? string.Empty),
                    ["attachInfos"] = SaveAttachInfosToJArray(info.attachInfos)
                };

                outputObject[toothKey] = infoObject;
            }

            return outputObject;
        }

        /// <summary>
        /// Serialize rotation distance dictionary. Null/empty key causes InvalidDataException.
        /// </summary>
        private static JObject SaveRotationDistDict(Dictionary<string, double> rotCenterDict)
        {
            JObject outputObject = new JObject();

            if (rotCenterDict == null)
            {
                return outputObject;
            }

            foreach (KeyValuePair<string, double> kv in rotCenterDict)
            {
                // Only keys are checked; each double value is written as a plain JSON number.
                if (string.IsNullOrWhiteSpace(kv.Key))
                {
                    throw new InvalidDataException(
                        "SaveRotationDistDict: rotation_dist_dict contains null or empty key.");
                }

                outputObject[kv.Key] = kv.Value;
            }

            return outputObject;
        }

        /// <summary>
        /// Serialize attach info list. Null entries cause InvalidDataException (caught upstream).
        /// </summary>
        public static JArray SaveAttachInfosToJArray(List<TreatmentToothAttachInfo> attachInfos)
        {
            JArray outputArray = new JArray();
            if (attachInfos == null)
            {
                return outputArray;
            }

            // Attachments keep their list order in the array.
            for (int index = 0; index < attachInfos.Count; index++)
            {
                TreatmentToothAttachInfo attach = attachInfos[index];

                if (attach == null)
                {
                    throw new InvalidDataException(
                        $"SaveAttachInfosToJArray: attachInfos[{index}] is null. Null attachment entries are not allowed.");
                }

                JObject attachObject = new JObject
                {
                    ["attachType"] = JToken.FromObject(attach.attachType),
                    ["attachName"] = JToken.FromObject(attach.attachName ?? string.Empty),
                    ["fileHash"] = JToken.FromObject(attach.fileHash ?? string.Empty),
                    ["attachLocalPosition"] = ConvertVector3dToJObject(attach.attachLocalPosition),
                    ["attachLocalRotation"] = ConvertQuaterniondToJObject(attach.attachLocalRotation),
                    ["attachLocalScale"] = ConvertVector3dToJObject(attach.attachLocalScale, false),
                    // Euler angles mirror as the loader reads them: x and y negated, z kept.
                    ["attachDeltaRotate"] = ConvertVector3dToJObject(new Vector3d(-attach.attachDeltaRotate.x, -attach.attachDeltaRotate.y, attach.attachDeltaRotate.z), false),
                    ["attachDeltaTranslate"] = ConvertVector3dToJObject(attach.attachDeltaTranslate)
                };

                outputArray.Add(attachObject);
            }

            return outputArray;
        }

        /// <summary>
        /// Serialize pontic data container.
        /// </summary>
        public static JObject SavePonticDataToJObject(TreatmentPonticData ponticInfos)
        {
            // Only one of the two keys is written: a non-empty dictionary gives {"ponticInfos":
            // {...}}, while an empty one gives {"newPonticInfos": [...]}, which is an empty array
            // when ponticList is null.
            if (ponticInfos.ponticDictionary.Count > 0)
            {
                return new JObject
                {
                    ["ponticInfos"] = SavePonticInfosToJObject(ponticInfos.ponticDictionary)
                };
            }

            return new JObject
            {
                ["newPonticInfos"] = SavePonticInfosToJObject(ponticInfos.ponticList)
            };
        }

        /// <summary>
        /// Serialize pontic info map. Null/empty keys or null entries cause InvalidDataException (caught upstream).
        /// </summary>
        public static JObject SavePonticInfosToJObject(Dictionary<string, TreatmentPonticInfo> ponticInfos)
        {
            JObject outputObject = new JObject();

            if (ponticInfos == null)
            {
                return outputObject;
            }

            // The key is checked before the value, so an entry with both a blank key and a null
            // value reports the key.
            foreach (KeyValuePair<string, TreatmentPonticInfo> kv in ponticInfos)
            {
                string ponticKey = kv.Key;
                TreatmentPonticInfo info = kv.Value;

                if (string.IsNullOrWhiteSpace(ponticKey))
                {
                    throw new InvalidDataException(
                        "SavePonticInfosToJObject: ponticInfos contains null or empty key.");
                }

                if (info == null)
                {
                    throw new InvalidDataException(
                        $"SavePonticInfosToJObject: ponticInfos[{ponticKey}] is null.");
                }

                // This dictionary form writes eight fields; the list overload below writes the
                // same eight plus ponticId, isCustom, both tooth numbers and modelLocation.
                JObject infoObject = new JObject
                {
                    ["ponticName"] = JToken.FromObject(info.ponticName ?? string.Empty),
                    ["ponticPos"] = ConvertVector3dToJObject(info.ponticToothCenter),
                    ["ponticRelativePos"] = ConvertVector3dToJObject(info.ponticRelativeMove),
                    ["ponticRot"] = ConvertQuaterniondToJObject(info.ponticLocalRotation),
                    ["ponticScale"] = ConvertVector3dToJObject(info.ponticLocalScale, false),
                    ["ponticDeltaRot"] = ConvertVector3dToJObject(info.ponticDeltaRotate),
                    ["ponticDeltaTrans"] = ConvertVector3dToJObject(info.ponticDeltaTranslate),
                    ["deletedInThisStep"] = JToken.FromObject(info.deletedInThisStep)
                };

                outputObject[ponticKey] = infoObject;
            }

            return outputObject;
        }

        /// <summary>
        /// Serialize new pontic info list.
        /// </summary>
        public static JArray SavePonticInfosToJObject(List<TreatmentPonticInfo> ponticInfos)
        {
            // This overload shares its name with the dictionary version and returns a JArray, so
            // overload resolution picks it from the argument type.
            JArray outputArray = new JArray();

            if (ponticInfos == null)
            {
                return outputArray;
            }

            // Entries are read in list order with no null check, so the array keeps that order.
            foreach (TreatmentPonticInfo info in ponticInfos)
            {
                JObject infoObject = new JObject
                {
                    ["ponticName"] = JToken.FromObject(info.ponticName ?? string.Empty),
                    ["ponticPos"] = ConvertVector3dToJObject(info.ponticToothCenter),
                    ["ponticRelativePos"] = ConvertVector3dToJObject(info.ponticRelativeMove),
                    ["ponticRot"] = ConvertQuaterniondToJObject(info.ponticLocalRotation),
                    ["ponticScale"] = ConvertVector3dToJObject(info.ponticLocalScale, false),
                    ["ponticDeltaRot"] = ConvertVector3dToJObject(info.ponticDeltaRotate),
                    ["ponticDeltaTrans"] = ConvertVector3dToJObject(info.ponticDeltaTranslate),
                    ["deletedInThisStep"] = JToken.FromObject(info.deletedInThisStep),
                    ["ponticId"] = JToken.FromObject(info.ponticId ?? string.Empty),
                    ["isCustom"] = JToken.FromObject(info.isCustom),
                    ["toothNum1"] = JToken.FromObject(info.toothNum1),
                    ["toothNum2"] = JToken.FromObject(info.toothNum2),
                    ["modelLocation"] = JToken.FromObject(info.modelLocation)
                };

                outputArray.Add(infoObject);
            }

            return outputArray;
        }

        /// <summary>
        /// Save staging mesh info. Null/missing boundaries or null mesh when includeMesh=true cause InvalidDataException;
        /// a mesh file that cannot be written causes IOException.
        /// </summary>
        public static JObject SaveStagingMeshInfo(string layerDir, TreatmentStagingMeshInfo meshInfo, bool includeMesh = true)
        {
            // With includeMesh false a null meshInfo yields an empty treatment_teeth_data object
            // and no files are touched.
            if (meshInfo == null)
            {
                if (includeMesh)
                {
                    throw new InvalidDataException(
                        "SaveStagingMeshInfo: meshInfo is null while includeMesh is true.");
                }

                return new JObject();
            }

            if (includeMesh)
            {
                // CreateDirectory also creates the missing PlanN and TreatmentData parent folders
                // and does nothing if the folder already exists.
                Directory.CreateDirectory(layerDir);

                if (meshInfo.gingivaUpper == null)
                {
                    throw new InvalidDataException("SaveStagingMeshInfo: meshInfo.gingivaUpper is null.");
                }
                if (meshInfo.gingivaLower == null)
                {
                    throw new InvalidDataException("SaveStagingMeshInfo: meshInfo.gingivaLower is null.");
                }

                // Gum meshes are written before any tooth is validated. If a tooth check below
                // throws, these files are already replaced on disk. A file that cannot be written
                // fails the save.
                if (!MeshWriter.WriteMesh(meshInfo.gingivaUpper, Path.Combine(layerDir, "gingivaUpper.vtm"), true))
                {
                    throw new IOException("SaveStagingMeshInfo: gingivaUpper.vtm could not be written.");
                }
                if (!MeshWriter.WriteMesh(meshInfo.gingivaLower, Path.Combine(layerDir, "gingivaLower.vtm"), true))
                {
                    throw new IOException("SaveStagingMeshInfo: gingivaLower.vtm could not be written.");
                }
            }

            // Every tooth named in any of the three dictionaries must appear, with a non-null
            // value, in all of them; e.g. a tooth present in teethData but not in toothBoundary
            // fails with "toothBoundary missing".
            HashSet<ToothId> toothBoundaryKeys = meshInfo.toothBoundary != null ? new HashSet<ToothId>(meshInfo.toothBoundary.Keys) : new HashSet<ToothId>();
            HashSet<ToothId> gingivaBoundaryKeys = meshInfo.gingivaBoundary != null ? new HashSet<ToothId>(meshInfo.gingivaBoundary.Keys) : new HashSet<ToothId>();
            HashSet<ToothId> teethDataKeys = meshInfo.teethData != null ? new HashSet<ToothId>(meshInfo.teethData.Keys) : new HashSet<ToothId>();
            
            var union1 = new HashSet<ToothId>(toothBoundaryKeys);
            union1.UnionWith(gingivaBoundaryKeys);
            union1.UnionWith(teethDataKeys);

            JObject outputObject = new JObject();
            HashSet<string> validToothFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Sorting by ordinal string order makes the write order and JSON key order independent
            // of dictionary order; under ordinal comparison "A10" sorts before "A9".
            foreach (ToothId toothId in union1.OrderBy(t => t.ToString(), StringComparer.Ordinal))
            {
                if (meshInfo.toothBoundary == null || !meshInfo.toothBoundary.TryGetValue(toothId, out VertId[] matchedToothBoundary))
                {
                    throw new InvalidDataException($"SaveStagingMeshInfo: toothBoundary missing for tooth {toothId}.");
                }
                if (meshInfo.gingivaBoundary == null || !meshInfo.gingivaBoundary.TryGetValue(toothId, out VertId[] matchedGingivaBoundary))
                {
                    throw new InvalidDataException($"SaveStagingMeshInfo: gingivaBoundary missing for tooth {toothId}.");
                }
                // TryGetValue succeeds for a key stored with a null value, so the value itself is
                // checked separately.
                if (matchedToothBoundary == null)
                {
                    throw new InvalidDataException($"SaveStagingMeshInfo: toothBoundary[{toothId}] is null.");
                }
                if (matchedGingivaBoundary == null)
                {
                    throw new InvalidDataException($"SaveStagingMeshInfo: gingivaBoundary[{toothId}] is null.");
                }
                // The two boundary arrays are paired by position, so their lengths must match; 40
                // tooth vertices against 38 gingiva vertices throws.
                if (matchedToothBoundary.Length != matchedGingivaBoundary.Length)
                {
                    throw new InvalidDataException(
                        $"SaveStagingMeshInfo: Tooth/Gingiva boundary count mismatch for tooth {toothId}. tooth={matchedToothBoundary.Length}, gingiva={matchedGingivaBoundary.Length}");
                }

                // The tooth mesh is required even when includeMesh is false and nothing is
                // written, so the same data rules apply to both modes.
                if (meshInfo.teethData == null || !meshInfo.teethData.TryGetValue(toothId, out IMesh toothLocal))
                {
                    throw new InvalidDataException($"SaveStagingMeshInfo: teethData missing for tooth {toothId}.");
                }
                if (toothLocal == null)
                {
                    throw new InvalidDataException($"SaveStagingMeshInfo: teethData[{toothId}] is null.");
                }

                string toothKey = toothId.ToString();
                string toothFileName = $"tooth{toothKey}.vtm";
                // The name set ignores case, so an existing "ToothX.vtm" counts as the current
                // "toothX.vtm" and is kept during cleanup.
                validToothFileNames.Add(toothFileName);

                JObject toothEntryObject;
                if (includeMesh)
                {
                    string toothFilePath = Path.Combine(layerDir, toothFileName);
                    // An earlier tooth's file may already be rewritten when this throws, and
                    // cleanup below is then skipped.
                    if (!MeshWriter.WriteMesh(toothLocal, toothFilePath, true))
                    {
                        throw new IOException($"SaveStagingMeshInfo: {toothFileName} could not be written.");
                    }
                }

                // The JSON entry holds only the two boundary index arrays; the mesh itself is
                // referenced only through the tooth file name.
                toothEntryObject = new JObject
                {
                    ["matched_tooth_boundary"] = JArray.FromObject(matchedToothBoundary),
                    ["matched_gingiva_boundary"] = JArray.FromObject(matchedGingivaBoundary),
                };

                outputObject[toothKey] = toothEntryObject;
            }

            // Cleanup runs only when meshes were written, since otherwise the folder's tooth files
            // were not refreshed and the name set does not describe it.
            if (includeMesh)
            {
                CleanupStaleToothMeshFiles(layerDir, validToothFileNames);
            }

            return outputObject;
        }

        /// <summary>
        /// Cleanup stale tooth mesh files.
        /// </summary>
        private static void CleanupStaleToothMeshFiles(string layerDir, HashSet<string> validToothFileNames)
        {
            // A missing folder means there are no tooth files to delete.
            if (!Directory.Exists(layerDir))
            {
                return;
            }

            // The pattern matches only names starting with "tooth", so gingivaUpper.vtm and
            // gingivaLower.vtm are never deleted here; e.g. a layer that held toothA.vtm and
            // toothB.vtm and now has only tooth A loses toothB.vtm.
            string[] existingFiles = Directory.GetFiles(layerDir, "tooth*.vtm");
            foreach (string existingFile in existingFiles)
            {
                string fileName = Path.GetFileName(existingFile);
                if (!validToothFileNames.Contains(fileName))
                {
                    File.Delete(existingFile);
                }
            }
        }

        /// <summary>
        /// With the default, (1, 2, 3) becomes {x:1, y:2, z:-3}; passing false, as the callers do
        /// for scales, keeps z as 3.
        /// </summary>
        public static JObject ConvertVector3dToJObject(Vector3d v, bool coordinateChange = true)
        {
            return new JObject { ["x"] = v.x, ["y"] = v.y, ["z"] = coordinateChange ? -v.z : v.z };
        }

        /// <summary>
        /// Negating x and y is the reflection that matches negating z on points: (0.1, 0.2, 0.3,
        /// 0.9) is written as (-0.1, -0.2, 0.3, 0.9).
        /// </summary>
        public static JObject ConvertQuaterniondToJObject(Quaterniond q)
        {
            return new JObject { ["x"] = -q.x, ["y"] = -q.y, ["z"] = q.z, ["w"] = q.w };
        }
        #endregion
    }
}
