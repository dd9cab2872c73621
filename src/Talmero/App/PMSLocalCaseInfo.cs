using System;
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{
	/// <summary>
	/// 로컬 케이스 정보 SQLITE3 애셋 클래스
	/// </summary>
	[SQLite3Table("case_info", 0)]
	public class PMSLocalCaseInfo : SQLite3Instance, ICaseInfo
	{
		[SQLite3Element("id", Constraints = SQLite3Constraint.PrimaryKey | SQLite3Constraint.AutoIncrement)]
		public long ID { get; set; }                  = -1;
		[SQLite3Element("org_server_id")]
		public string OrganizationServerID { get; set; }
		[SQLite3Element("patient_id")]
		public long PatientID { get; set; } = -1;
		[SQLite3Element("patient_server_id")]
		public string PatientServerID { get; set; }
		[SQLite3Element("case_server_id")]
		public string CaseServerID { get; set; }
		[SQLite3Element("treatment_date", Constraints = SQLite3Constraint.Nullable)]
		public DateTime? TreatmentDate { get; set; }
		[SQLite3Element("note")]
		public string Note { get; set; }
		[SQLite3Element("created_at")]
		public DateTime? CreatedAt { get; set; }
		[SQLite3Element("updated_at")]
		public DateTime? UpdatedAt { get; set; }
		[SQLite3Element("created_at_local")]
		public DateTime? CreatedAtLocal { get; set; }
		[SQLite3Element("updated_at_local")]
		public DateTime? UpdatedAtLocal { get; set; }

		
		/// <summary>
		/// Files has no column attribute, so it is not persisted and must be reloaded with
		/// FillFilesFromDB.
		/// </summary>
		public List<IPMSFileInfo> Files { get; set; }

		/// <summary>
		/// 현재 케이스의 첨부파일 리스트 정보를 구하기
		/// — 주의: 동기화된 Database 인스턴스를 통해 호출해야하는 기능입니다.
		/// </summary>
		/// <returns></returns>
		public List<PMSLocalFileInfo> GetFileList()
		{
			// Returns null, not an empty list, when unlinked, so callers must tell "no database"
			// from "no files".
			if (!IsLinked)
			{
				TalmeroDebug.LogError("This functionality is only available with a synchronized Database instance.");
				return null;
			}
			
			// The query links files by the local case_id, not CaseServerID, so files must be
			// stored with this case's ID.
			return Database.Reads<PMSLocalFileInfo>($"case_id=={ID}");
		}

		/// <summary>
		/// 현재 케이스의 첨부파일 정보를 Database 로부터 로드
		/// </summary>
		public void FillFilesFromDB()
		{
			var files = GetFileList();
			// When the read fails the existing Files list is left untouched.
			if (files == null)
				return;

			if (Files == null)
			{
				Files = new List<IPMSFileInfo>(files.Count);
			}
			else
			{
				// The existing list is cleared and reused so holders of the same reference see the
				// reloaded files.
				Files.Clear();
			}
			
			foreach (var file in files)
				Files.Add(file);
		}


		/// <summary>
		/// 로컬 정보를 다른 로컬 정보 기반으로 복사
		/// </summary>
		/// <param name="other"></param>
		/// <param name="copyDatabase">true 인 경우, other 가 연동하는 Database 인스턴스 역시 함께 복사</param>
		/// <returns></returns>
		public PMSLocalCaseInfo Copy(PMSLocalCaseInfo other, bool copyDatabase = false)
		{
			var ret = new PMSLocalCaseInfo()
			{
				ID                       = other.ID,
				PatientID                = other.PatientID,
				OrganizationServerID     = other.OrganizationServerID,
				PatientServerID          = other.PatientServerID,
				CaseServerID             = other.CaseServerID,
				TreatmentDate            = other.TreatmentDate,
				Note                     = other.Note,
				CreatedAt                = other.CreatedAt,
				UpdatedAt                = other.UpdatedAt,
				CreatedAtLocal           = other.CreatedAtLocal,
				UpdatedAtLocal           = other.UpdatedAtLocal,
				Files                    = other.Files != null ? new List<IPMSFileInfo>(other.Files) : null
			};

			if (copyDatabase)
				ret.CopyDatabaseParam(other);
			
			return ret;
		}

		/// <summary>
		/// 현재 로컬 정보를 복사
		/// </summary>
		/// <param name="copyDatabase">true 인 경우, 연동하는 Database 인스턴스 역시 함께 복사</param>
		/// <returns></returns>
		public PMSLocalCaseInfo Copy(bool copyDatabase = false)
		{
			return Copy(this, copyDatabase);
		}

		/// <summary>
		/// 로컬 정보를 다른 로컬 정보 기반으로 복사
		/// </summary>
		/// <param name="other"></param>
		/// <param name="copyDatabase">true 인 경우, other 가 연동하는 Database 인스턴스 역시 함께 복사</param>
		public void CopyFrom(PMSLocalCaseInfo other, bool copyDatabase = false)
		{
			ID                       = other.ID;
			PatientID                = other.PatientID;
			OrganizationServerID     = other.OrganizationServerID;
			PatientServerID          = other.PatientServerID;
			CaseServerID             = other.CaseServerID;
			TreatmentDate            = other.TreatmentDate;
			Note                     = other.Note;
			CreatedAt                = other.CreatedAt;
			UpdatedAt                = other.UpdatedAt;
			CreatedAtLocal           = other.CreatedAtLocal;
			UpdatedAtLocal           = other.UpdatedAtLocal;
			Files                    = other.Files != null ? new List<IPMSFileInfo>(other.Files) : null;

			if (copyDatabase)
				CopyDatabaseParam(other);
		}

		public void CopyFrom(ICaseInfo other)
		{
			OrganizationServerID  = other.OrganizationServerID;
			PatientServerID       = other.PatientServerID;
			CaseServerID          = other.CaseServerID;
			TreatmentDate         = other.TreatmentDate;
			Note                  = other.Note;
			CreatedAt             = other.CreatedAt;
			UpdatedAt             = other.UpdatedAt;
			// Unlike the other CopyFrom, this shares the caller's Files list rather than copying
			// it, and leaves ID, PatientID and the local timestamps unchanged.
			Files                 = other.Files;
		}

		/// <summary>
		/// PMSWeb 서버 엔티티를 기반으로 현재 로컬 엔티티 필드를 업데이트 (테이블 병합)
		/// * 필드: CreatedAtLocal, UpdatedAtLocal 은 서버 엔티티의 생성/갱신 시각으로 설정됨.
		/// </summary>
		/// <param name="other"></param>
		public void UpdateFromServer(ICaseInfo other)
		{
			CopyFrom(other);
			// The local timestamps are set to the server's own times, so the row matches the
			// server's current state.
			CreatedAtLocal = other.CreatedAt;
			UpdatedAtLocal = other.UpdatedAt;
		}
	}
}
