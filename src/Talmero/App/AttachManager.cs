/*
 * Loads attachment meshes from disk on demand and caches them, keyed by source and name. Built-in
 * attachment types map to fixed file base names through the two conversion switches, and any name
 * outside that table counts as a custom attachment. GetMesh picks the basic mesh folder or the
 * custom folder by source, reads name.stl or else name.vtm, records the file path and SHA-256
 * hash, and stores the entry for later calls. The directories must be set before the first lookup,
 * and Dispose releases every cached mesh.
 */
using System;
using System.Collections.Generic;

using Talmero.Core;
using Talmero.IData;

namespace Talmero.App
{
    public class AttachManager : SingletonBase<AttachManager>, IDisposable
    {
        Dictionary<AttachKey, AttachData> _dataDict = new();

        private string _directory;
        private string _meshDirectory;
        private string _meshCustomDirectory;


        /// <summary>
        /// Maps a built-in type to the base name of its mesh file; ConvertAttachType is the exact
        /// inverse for every non-Custom type, so the two switches must be edited together. Names
        /// match case-sensitively, so spellings such as "rectangular_4x2" must match the files on
        /// disk.
        /// </summary>
        public static string ConvertAttachName(AttachType attachType)
        {
            switch (attachType)
            {
                case AttachType.BeveledLowProfile:
                    return "Beveled low profile";
                case AttachType.Beveled:
                    return "Beveled";
                case AttachType.HalfRound3x3:
                    return "Half Round 3x3";
                case AttachType.Oval:
                    return "Oval";
                case AttachType.PlatDimple:
                    return "Dimple_Plat";
                case AttachType.Rectangle1:
                    return "Rectangle_1";
                case AttachType.Rectangle2:
                    return "Rectangle_2";
                case AttachType.Rectangle3:
                    return "Rectangle_3";
                case AttachType.Rectangular4x2:
                    return "rectangular_4x2";
                case AttachType.Round3x3:
                    return "Round 3x3";
                case AttachType.RoundWedge:
                    return "Round wedge";
                case AttachType.RoundWedge1:
                    return "Round Wedge_1";
                case AttachType.RoundDimple:
                    return "Dimple_Round";
                case AttachType.Slice:
                    return "Slice";
                case AttachType.Triangular:
                    return "Triangular";
                case AttachType.Wedge1:
                    return "Wedge_1";
                case AttachType.Wedge2:
                    return "Wedge_2";
                default:
                    return "Custom";
            }
        }

        /// <summary>
        /// Any string not in the table, including "Custom" and differently cased names, maps to
        /// AttachType.Custom.
        /// </summary>
        public static AttachType ConvertAttachType(string attachName)
        {
            switch (attachName)
            {
                case "Beveled low profile":
                    return AttachType.BeveledLowProfile;
                case "Beveled":
                    return AttachType.Beveled;
                case "Half Round 3x3":
                    return AttachType.HalfRound3x3;
                case "Oval":
                    return AttachType.Oval;
                case "Dimple_Plat":
                    return AttachType.PlatDimple;
                case "Rectangle_1":
                    return AttachType.Rectangle1;
                case "Rectangle_2":
                    return AttachType.Rectangle2;
                case "Rectangle_3":
                    return AttachType.Rectangle3;
                case "rectangular_4x2":
                    return AttachType.Rectangular4x2;
                case "Round 3x3":
                    return AttachType.Round3x3;
                case "Round wedge":
                    return AttachType.RoundWedge;
                case "Round Wedge_1":
                    return AttachType.RoundWedge1;
                case "Dimple_Round":
                    return AttachType.RoundDimple;
                case "Slice":
                    return AttachType.Slice;
                case "Triangular":
                    return AttachType.Triangular;
                case "Wedge_1":
                    return AttachType.Wedge1;
                case "Wedge_2":
                    return AttachType.Wedge2;
                default:
                    return AttachType.Custom;
            }
        }

        public static AttachSource ConvertAttachSource(string attachName)
        {
            return ConvertAttachSource(ConvertAttachType(attachName));
        }
        /// <summary>
        /// Only Custom is custom-sourced; every built-in type loads from the basic mesh folder.
        /// </summary>
        public static AttachSource ConvertAttachSource(AttachType attachType)
        {
            if (attachType == AttachType.Custom)
                return AttachSource.Custom;
            return AttachSource.Basic;
        }

        public static bool IsDimple(AttachType attachType)
        {
            return attachType == AttachType.PlatDimple || attachType == AttachType.RoundDimple;
        }
        public static bool IsDimple(string attachName)
        {
            return IsDimple(ConvertAttachType(attachName));
        }

        /// <summary>
        /// Value-equality key, so the same name under basic and custom sources is cached
        /// separately; names compare ordinally and case-sensitively.
        /// </summary>
        class AttachKey
        {
            public AttachSource source;
            public string name;

            public override bool Equals(object obj)
            {
                if (obj is not AttachKey other) return false;
                return source == other.source && name == other.name;
            }

            public override int GetHashCode()
            {
                return System.HashCode.Combine(source, name);
            }
        }
        /// <summary>
        /// Cache entry for one key; filePath and sha256Hash are set only when a mesh file was
        /// found.
        /// </summary>
        class AttachData
        {
            public string name;
            public string filePath;
            public string sha256Hash;
            public AttachType type;
            public AttachSource source;
            public IMesh mesh;
        }

        private AttachManager()
        {
        }

        protected override void Initialize()
        {
        }

        /// <summary>
        /// Basic meshes are read from the "mesh" subfolder of directory, while the folder given to
        /// SetCustomAttachDirectory is used as is.
        /// </summary>
        public void SetAttachDirectory(string directory)
        {
            _directory = directory;
            _meshDirectory = System.IO.Path.Combine(_directory, "mesh");
        }

        public void SetCustomAttachDirectory(string directory)
        {
            _meshCustomDirectory = directory;
        }

        public IMesh GetMesh(string name, AttachSource source, bool newInstance = false)
        {
            AttachKey attachKey = new()
            {
                source = source,
                name = name
            };
            // Basic uses the mesh subfolder; every other source uses the custom folder.
            string directory = source == AttachSource.Basic ? _meshDirectory : _meshCustomDirectory;

            if (string.IsNullOrEmpty(directory))
            {
                TalmeroDebug.LogError("[AttachManager] GetMesh: Mesh directory is not set. Please set the attach directory first.");
                return null;
            }

            // On a cache miss the entry is built and stored even if loading fails, so later calls
            // for the same key return a null mesh without reading the disk or logging again until
            // Dispose clears the cache.
            if (!_dataDict.TryGetValue(attachKey, out AttachData attachData))
            {
                attachData = new AttachData()
                {
                    name = name
                };
                string stlPath = System.IO.Path.Combine(directory, name + ".stl");
                string vtmPath = System.IO.Path.Combine(directory, name + ".vtm");
                try
                {
                    // An .stl file takes precedence over a .vtm file of the same name.
                    if (System.IO.File.Exists(stlPath))
                    {
                        attachData.mesh = MeshReader.ReadMesh(stlPath);
                        attachData.filePath = stlPath;
                        attachData.sha256Hash = IOUtils.GetFileHash(stlPath, HashType.SHA256);
                    }
                    else if (System.IO.File.Exists(vtmPath))
                    {
                        attachData.mesh = MeshReader.ReadMesh(vtmPath);
                        attachData.filePath = vtmPath;
                        attachData.sha256Hash = IOUtils.GetFileHash(vtmPath, HashType.SHA256);
                    }
                    // Custom meshes have duplicate vertices merged once at load time, so the
                    // cached mesh is the merged one.
                    if (source == AttachSource.Custom)
                    {
                        MeshEdit.RemoveDuplicateVertex(attachData.mesh);
                    }

                    if (attachData.mesh == null)
                    {
                        TalmeroDebug.LogError($"[PonticManager] GetMesh: Mesh file not found for {name}. source:{source} Searched paths: {stlPath}, {vtmPath}");
                    }
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[PonticManager] GetMesh: Failed to read mesh for {name}. Exception: {ex}");
                }
                _dataDict[attachKey] = attachData;
            }

            // With newInstance the caller gets a deep copy it can edit or dispose; otherwise it
            // gets the shared cached mesh, which Dispose later disposes.
            if (newInstance)
            {
                if (attachData.mesh != null)
                    return attachData.mesh.DeepCopy();
                else
                    return null;
            }
            return attachData.mesh;
        }

        /// <summary>
        /// Infers the source from the name: table names load as basic, any other name as custom.
        /// </summary>
        public IMesh GetMesh(string name, bool newInstance = false)
        {
            return GetMesh(name, ConvertAttachSource(name), newInstance);
        }

        /// <summary>
        /// Passes attachInfo.attachType as the source argument of the main overload.
        /// </summary>
        public IMesh GetMesh(TreatmentToothAttachInfo attachInfo, bool newInstance = false)
        {
            return GetMesh(attachInfo.attachName, attachInfo.attachType, newInstance);
        }

        /// <summary>
        /// Custom has no file name of its own, so it is rejected with an error and null.
        /// </summary>
        public IMesh GetMesh(AttachType attachType, bool newInstance = false)
        {
            if (attachType == AttachType.Custom)
            {
                TalmeroDebug.LogError("[AttachManager] GetMesh: AttachType is Custom. Please use GetMesh with name parameter for custom attach.");
                return null;
            }
            return GetMesh(ConvertAttachName(attachType), AttachSource.Basic, newInstance);
        }

        /// <summary>
        /// Disposes only the cached meshes, not copies handed out with newInstance; after clearing,
        /// the next GetMesh reads from disk again.
        /// </summary>
        public void Dispose()
        {
            foreach (var data in _dataDict.Values)
            {
                data.mesh?.Dispose();
            }
            _dataDict.Clear();
        }
    }
}
