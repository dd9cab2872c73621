using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.Tests
{
    /// <summary>
    /// Writes a small case folder as the loader reads it: teeth 11 and 21 (upper) and 31 (lower),
    /// both gingivae (base meshes and each stage's), and two plans of one stage each. A stage's last step moves tooth 11 by
    /// (1, 0, 0), turns it 10 degrees about z, puts an attachment on it and records an IPR count
    /// of 3 between 11 and 21; a step between the two is, in plan B, an empty attachment step
    /// (plan A has none). Meshes are written through MeshWriter.
    /// </summary>
    public static class SampleCase
    {
        public static readonly int[] Teeth = { 11, 21, 31 };

        public static string Write(string dir)
        {
            Tests.IData.MeshTests.InitializeOnce();
            foreach (var tooth in Teeth)
            {
                var teethDir = Path.Combine(dir, "ModelRoot", tooth < 30 ? "Upper" : "Lower", "Teeth");
                Directory.CreateDirectory(Path.Combine(teethDir, $"Tooth{tooth}"));
                WriteMesh(Tooth(tooth), Path.Combine(teethDir, $"Tooth{tooth}", "OriginalModel.vtm"));
                File.WriteAllText(Path.Combine(teethDir, $"Tooth{tooth}.meta"), Meta(tooth).ToString());
            }

            var plans = new JArray();
            var baseTeethData = Layer(Path.Combine(dir, "TreatmentData", "BaseMesh"));
            foreach (var name in new[] { "Plan A", "Plan B" })
            {
                var teethData = Layer(Path.Combine(dir, "TreatmentData", $"Plan{plans.Count}", "Layer0"));
                plans.Add(new JObject
                {
                    ["treatemnt_plan_name"] = name,
                    ["treatemnt_plan_memo"] = "",
                    ["treatemnt_plan_by_viewer"] = false,
                    ["treatment_layer_list"] = new JArray(new JObject
                    {
                        ["treatemnt_layer_name"] = "Stage 1",
                        ["treatment_layer_gen_type"] = "manual",
                        ["treatment_teeth_data"] = teethData,
                        ["treatment_step_list"] = new JArray(Step("S0", 0, false), Step("SA", plans.Count == 0 ? 1 : 3, false), Step("S1", 1, true)),
                    }),
                });
            }
            File.WriteAllText(Path.Combine(dir, "TreatmentData.json"),
                new JObject { ["AS_treatment_original_teeth_data"] = baseTeethData, ["AS_treatment_plan_container"] = plans }.ToString());
            return dir;
        }

        /// <summary>
        /// Writes the case folder at dir and zips it to the case file (a .wk), replacing any file
        /// there; returns the case file.
        /// </summary>
        public static string WriteFile(string dir, string caseFile)
        {
            Write(dir);
            File.Delete(caseFile);
            ZipFile.CreateFromDirectory(dir, caseFile);
            return caseFile;
        }

        /// <summary>
        /// A mesh folder (the base meshes, or one stage's): both gingivae and the teeth.
        /// </summary>
        private static JObject Layer(string layerDir)
        {
            Directory.CreateDirectory(layerDir);
            WriteMesh(Gingiva(0), Path.Combine(layerDir, "gingivaUpper.vtm"));
            WriteMesh(Gingiva(-20), Path.Combine(layerDir, "gingivaLower.vtm"));
            var teethData = new JObject();
            foreach (var tooth in Teeth)
            {
                WriteMesh(Tooth(tooth), Path.Combine(layerDir, $"tooth{tooth}.vtm"));
                teethData[tooth.ToString()] = new JObject { ["matched_tooth_boundary"] = new JArray(0), ["matched_gingiva_boundary"] = new JArray(0) };
            }
            return teethData;
        }

        private static JObject Step(string name, int status, bool moved)
        {
            var infos = new JObject();
            foreach (var tooth in Teeth)
            {
                var info = new JObject
                {
                    ["translation"] = Vec(moved && tooth == 11 ? 1 : 0, 0, 0),
                    ["rotation"] = moved && tooth == 11 ? Quat(Quaterniond.AxisAngleD(Vector3d.AxisZ, -10)) : Quat(Quaterniond.Identity),
                    // The second centre is the jaw's, under the key the program reads it by.
                    ["rotation_dist_dict"] = new JObject { ["crown"] = 0.0, [StringTables.StringTable.GetString72()] = 5.0 },
                    ["rotation_dist_key"] = "crown",
                };
                if (moved && tooth == 11)
                {
                    info["attachInfos"] = new JArray(new JObject
                    {
                        ["attachType"] = 1,
                        ["attachName"] = "Rect_3x2",
                        ["attachLocalPosition"] = Vec(0, 0.5, 0.2),
                        ["attachLocalRotation"] = Quat(Quaterniond.Identity),
                        ["attachLocalScale"] = Vec(1, 1, 1),
                        ["attachDeltaRotate"] = Vec(5, 10, 15),
                        ["attachDeltaTranslate"] = Vec(0, 0, 0.1),
                    });
                }
                infos[tooth.ToString()] = info;
            }
            var step = new JObject
            {
                ["stepStatus"] = status,
                ["stepName"] = name,
                ["stepLock"] = false,
                ["upperExportCount"] = 0,
                ["lowerExportCount"] = 0,
                ["generationTime"] = "2024-01-01T00:00:00",
                ["infoContainers"] = infos,
            };
            if (moved)
                step["step_ipr_data"] = new JArray(new JObject { ["tNum1"] = 11, ["tNum2"] = 21, ["iprCount"] = 3 });
            return step;
        }

        private static JObject Meta(int tooth)
        {
            var matrix = new JObject();
            for (int r = 1; r <= 4; r++)
                for (int c = 1; c <= 4; c++)
                    matrix[$"m{r}{c}"] = r == c ? 1.0 : c == 4 && r == 1 ? ToothX(tooth) : 0.0;
            return new JObject
            {
                ["metaData"] = new JObject
                {
                    ["axis"] = new JObject { ["matrix"] = matrix, ["localPos"] = Vec(0, 0, 0), ["localRot"] = Quat(Quaterniond.Identity) },
                    ["landmark"] = new JObject { ["positionContainer"] = new JObject(), ["positionModified"] = new JObject() },
                    ["feature"] = new JObject { ["MDLength"] = 8.5, ["facialAxisClinicalCrown"] = 9.0 },
                },
            };
        }

        private static double ToothX(int tooth) => tooth == 11 ? -4 : tooth == 21 ? 4 : 0;

        private static JObject Vec(double x, double y, double z) => new JObject { ["x"] = x, ["y"] = y, ["z"] = z };

        private static JObject Quat(Quaterniond q) => new JObject { ["x"] = q.x, ["y"] = q.y, ["z"] = q.z, ["w"] = q.w };

        /// <summary>
        /// A closed tetrahedron of 4 mm about the tooth's place.
        /// </summary>
        private static IMesh Tooth(int tooth)
        {
            double x = ToothX(tooth), y = tooth < 30 ? 0 : -20;
            return MeshAPI.CreateMesh(
                new[] { new Vector3d(x, y, 0), new Vector3d(x + 4, y, 0), new Vector3d(x, y + 4, 0), new Vector3d(x, y, 4) },
                new[] { new Vector3i(0, 2, 1), new Vector3i(0, 1, 3), new Vector3i(0, 3, 2), new Vector3i(1, 2, 3) });
        }

        /// <summary>
        /// A flat strip of two triangles under the teeth.
        /// </summary>
        private static IMesh Gingiva(double y) => MeshAPI.CreateMesh(
            new[] { new Vector3d(-10, y, -1), new Vector3d(10, y, -1), new Vector3d(10, y + 10, -1), new Vector3d(-10, y + 10, -1) },
            new[] { new Vector3i(0, 1, 2), new Vector3i(0, 2, 3) });

        private static void WriteMesh(IMesh mesh, string path) => MeshWriter.WriteMesh(mesh, path, true);
    }
}
