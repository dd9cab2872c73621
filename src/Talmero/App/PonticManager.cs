/*
 * Loads pontic meshes by name from a "mesh" subfolder of a configured directory and caches them
 * per name. It also publishes fixed name lists grouped by type and by jaw. SetPonticDirectory must
 * run before GetMesh or ValidateName, since both build file paths from the mesh folder it sets.
 * GetMesh fills the dictionary on first request, ValidateName checks it before touching the disk,
 * and Dispose releases every cached mesh and empties it. The static name lists do not depend on
 * the cache or the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.App
{
	public enum PonticType
	{
		Block,
		Teeth,
		All,
		None
	}

	public class PonticManager : SingletonBase<PonticManager>, IDisposable
	{
		protected override void Initialize()
		{

		}



		/// <summary>
		/// One cache entry; mesh and filePath stay null when neither file existed or reading threw.
		/// </summary>
		private class PonticData
		{
			public string name;
			public string filePath;
			public IMesh mesh;
		}

		private Dictionary<string, PonticData> _dataDict = new();
		private string _directory;
		private string _meshDirectory;

		private PonticManager() { }


		public void SetPonticDirectory(string directory)
		{
			_directory = directory;
			_meshDirectory = Path.Combine(_directory, "mesh");
		}

		/// <summary>
		/// When newInstance is true the caller gets a DeepCopy that it owns; otherwise the shared
		/// cached mesh is returned, and Dispose later releases that one.
		/// </summary>
		public IMesh GetMesh(string name, bool newInstance = false)
		{


			if (!_dataDict.TryGetValue(name, out var data))
			{
				data = new PonticData {
					name = name
				};


				var stlPath = Path.Combine(_meshDirectory, name + ".stl");
				var vtmPath = Path.Combine(_meshDirectory, name + ".vtm");


				try
				{
					// The .stl file is tried before the .vtm file, so when both exist the .stl one
					// is loaded.
					if (File.Exists(stlPath))
					{
						data.mesh = MeshReader.ReadMesh(stlPath, MeshType.CMesh);
						data.filePath = stlPath;
					} else if (File.Exists(vtmPath))
					{
						data.mesh = MeshReader.ReadMesh(vtmPath, MeshType.CMesh);
						data.filePath = vtmPath;
					}

				}
				catch (Exception ex)
				{
					TalmeroDebug.LogError(
						$"[{nameof(PonticManager)}] {nameof(GetMesh)}: Failed to read mesh for {name}. Exception: {ex}");
				}

				// The entry is stored even with a null mesh, so a missing or unreadable file is
				// not read again on later calls for the same name.
				_dataDict[name] = data; // 에러가 났더라도 null 데이터는 캐싱됨 (메기 주의: 계속 실패하면 null 반환)
			}

			// 인스턴스 반환 처리
			if (newInstance)
			{
				return data.mesh?.DeepCopy();
			}

			return data.mesh;
		}

		public bool ValidateName(string name)
		{
			// A name already in the cache counts as valid without checking the disk; otherwise a
			// file with either extension is enough.
			if (!_dataDict.TryGetValue(name, out _))
			{
				var filePath = Path.Combine(_meshDirectory, name + ".stl");
				var filePath2 = Path.Combine(_meshDirectory, name + ".vtm");
				if (File.Exists(filePath) || File.Exists(filePath2))
				{
					return true;
				}

				return false;
			}

			return true;
		}

		public void Dispose()
		{
			// Mesh 객체가 IDisposable을 구현한다면 해제 (IMesh 구현에 따름, 보통 C++ Interop이라 필요할 수 있음)
			foreach (var item in _dataDict.Values)
			{
				(item.mesh as IDisposable)?.Dispose();
			}
			_dataDict.Clear();
		}

	 
		private static List<string> _teethUpperNames = new()
		{
			"UL_1"    ,  "UL_2"    ,  "UL_3"    ,  "UL_4"    ,  "UL_5"    ,  "UL_6"    ,  "UL_7"    ,  "UL_8"    , 
			"UR_1"    ,  "UR_2"    ,  "UR_3"    ,  "UR_4"    ,  "UR_5"    ,  "UR_6"    ,  "UR_7"    ,  "UR_8"    , 
			"UR_1_2"  ,  "UR_1_2_3",  "UR_2_3"  ,  "UR_2_3_4",  "UR_3_4"  ,  "UR_3_4_5",  "UR_4_5"  ,           
			"UL_1_2"  ,  "UL_1_2_3",  "UL_2_3"  ,  "UL_2_3_4",  "UL_3_4"  ,  "UL_3_4_5",  "UL_4_5"              
		};


		private static List<string> _teethLowerNames = new ()
		{
			"LL_1"    , "LL_2"    , "LL_3"    , "LL_4"    , "LL_5"    , "LL_6"    , "LL_7"    , "LL_8"    ,
			"LR_1"    , "LR_2"    , "LR_3"    , "LR_4"    , "LR_5"    , "LR_6"    , "LR_7"    , "LR_8"    ,
			"LL_1_2"  , "LL_1_2_3", "LL_2_3"  , "LL_2_3_4", "LL_3_4"  , "LL_3_4_5", "LL_4_5"  ,
			"LR_1_2"  , "LR_1_2_3", "LR_2_3"  , "LR_2_3_4", "LR_3_4"  , "LR_3_4_5", "LR_4_5"
		};


		/// <summary>
		/// Static initializers run in textual order, so this must stay below the upper and lower
		/// lists it concatenates. The result holds the 30 upper names followed by the 30 lower
		/// ones.
		/// </summary>
		private static List<string> _teethNames = _teethUpperNames.Concat(_teethLowerNames).ToList();

		private static List<string> _blockNames = new()
		{
			"Block", "Block_S", "L_Half_Round", "L_Round", "U_Half_Round", "U_Round"
		};

		private static List<string> _ponticNames = _teethNames.Concat(_blockNames).ToList();

		public static IReadOnlyList<string> GetPonticNames(PonticType type)
		{
			// PonticType.None has no list and throws ArgumentOutOfRangeException.
			return type switch {
				PonticType.Block => _blockNames,
				PonticType.Teeth => _teethNames,
				PonticType.All => _ponticNames,
				_ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
			};
		}


		public static PonticType GetPonticType(string blockName)
		{
			// Block names are checked first, and a name in neither list yields None.
			return _blockNames.Contains(blockName) ? PonticType.Block :
				_teethNames.Contains(blockName) ? PonticType.Teeth : PonticType.None;
		}

		public static IReadOnlyList<string> GetPonticNames(ModelType where)
		{
			return where switch
			{
				 ModelType.Upper => _teethUpperNames,
				 ModelType.Lower => _teethLowerNames,
				 ModelType.Both     => _teethNames,
				 _ => throw new ArgumentOutOfRangeException(nameof(where), where, null)
			};
		}
	}
}
