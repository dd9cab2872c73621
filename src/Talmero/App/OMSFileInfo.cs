using System;

namespace Talmero.App
{
	/// <summary>
	/// YYYY/MM/DD | pms web -> oms web 호환성 관리를 위한 OMSFileInfo 클래스 정의
	/// * PMSLocalFileInfo 와 유사한 목적
	/// * +FileSize 추가
	/// </summary>
	public class OMSFileInfo
	{
		public string OrganizationServerID { get; set; }
		public string PatientServerID      { get; set; }
		public string CaseServerID         { get; set; }
		public string FileName             { get; set; }
		public           string FileType             { get; set; }
		public string FileHash             { get; set; }
		public           int    Revision             { get; set; }
		public           DateTime? CreatedAt          { get; set; }
		public           DateTime? UpdatedAt          { get; set; }
		/// <summary>
		/// FileServerID and FileSize exist only here and have no counterpart in the local file
		/// record.
		/// </summary>
		public           string FileServerID          { get; set; }
		public           long   FileSize              { get; set; }
	}
}
