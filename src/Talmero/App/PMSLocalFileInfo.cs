/*
 * Maps one row of the SQLite3 file_info table, with each property bound to its column by
 * attribute, and merges server file records into that row. CopyFrom takes the shared fields from
 * any IPMSFileInfo. UpdateFromServer also fills the local timestamps. GetASFileType turns the
 * stored type string into a PMSFileType.
 */
using System;
using Talmero.Core;

namespace Talmero.App
{
	/// <summary>
	/// 로컬 첨부파일 정보 SQLITE3 애셋 클래스
	/// </summary>
	[SQLite3Table("file_info", 0)]
	public class PMSLocalFileInfo : SQLite3Instance, IPMSFileInfo
	{
		/// <summary>
		/// Defaults to -1 until a value is assigned; CopyFrom never overwrites it.
		/// </summary>
		[SQLite3Element("id", Constraints = SQLite3Constraint.PrimaryKey | SQLite3Constraint.AutoIncrement)]
		public long ID { get; set; }                  = -1;
		[SQLite3Element("org_server_id")]
		public string OrganizationServerID { get; set; }
		/// <summary>
		/// Row key of the owning case; PMSLocalCaseInfo.GetFileList selects rows whose case_id
		/// equals that case's ID.
		/// </summary>
		[SQLite3Element("case_id")]
		public long CaseID { get; set; } = -1;
		[SQLite3Element("case_server_id")]
		public string CaseServerID { get; set; }
		[SQLite3Element("patient_server_id")]
		public string PatientServerID { get; set; }
		[SQLite3Element("file_name")]
		public string FileName { get; set; }
		[SQLite3Element("file_type")]
		public string FileType { get; set; }
		[SQLite3Element("file_hash")]
		public string FileHash { get; set; }
		[SQLite3Element("file_revision")]
		public int Revision { get; set; }
		[SQLite3Element("created_at")]
		public DateTime? CreatedAt { get; set; }
		[SQLite3Element("updated_at")]
		public DateTime? UpdatedAt { get; set; }
		[SQLite3Element("created_at_local")]
		public DateTime? CreatedAtLocal { get; set; }
		[SQLite3Element("updated_at_local")]
		public DateTime? UpdatedAtLocal { get; set; }

		public PMSFileType GetASFileType()
		{
			if (string.IsNullOrEmpty(FileType))
				return PMSFileType.Error;

			// Matching ignores case, so strings that differ only in letter case give the same
			// member. Empty or unmatched text gives Error.
			if (Enum.TryParse(FileType, true, out PMSFileType type))
			{
				return type;
			}

			return PMSFileType.Error;
		}

		/// <summary>
		/// Leaves ID, CaseID and both local timestamps as they were, so a merged row keeps its own
		/// key and case link.
		/// </summary>
		public void CopyFrom(IPMSFileInfo other)
		{
			OrganizationServerID     = other.OrganizationServerID;
			PatientServerID          = other.PatientServerID;
			CaseServerID             = other.CaseServerID;
			FileName                 = other.FileName;
			FileType                 = other.FileType;
			FileHash                 = other.FileHash;
			Revision                 = other.Revision;
			CreatedAt                = other.CreatedAt;
			UpdatedAt                = other.UpdatedAt;
		}
		
		/// <summary>
		/// PMSWeb 서버 엔티티를 기반으로 현재 로컬 엔티티 필드를 업데이트 (테이블 병합)
		/// * 필드: CreatedAtLocal, UpdatedAtLocal 은 서버 엔티티의 생성/갱신 시각으로 설정됨.
		/// </summary>
		/// <param name="server"></param>
		public void UpdateFromServer(IPMSFileInfo server)
		{
			CopyFrom(server);
			CreatedAtLocal = server.CreatedAt;
			UpdatedAtLocal = server.UpdatedAt;
		}
	}
}
