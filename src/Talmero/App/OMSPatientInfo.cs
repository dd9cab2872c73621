using System;
using System.Collections.Generic;

namespace Talmero.App
{
	/// <summary>
	/// YYYY/MM/DD | pms web -> oms web 호환성 관리를 위한 OMSPatientInfo 클래스 정의
	/// * PMSLocalPatientInfo 와 유사한 목적
	/// </summary>
	public class OMSPatientInfo
	{
		public string          OrganizationServerID { get; set; }
		public string          PatientServerID      { get; set; }
		public string          SerialNumber         { get; set; }
		public           string          Name                 { get; set; }
		public           DateTime?       BirthDate            { get; set; }
		public           string          Gender               { get; set; }
		public           string          Note                 { get; set; }
		public           DateTime?       CreatedAt            { get; set; }
		public           DateTime?       UpdatedAt            { get; set; }
		/// <summary>
		/// Unlike OMSCaseInfo.Files, Cases has no initializer and stays null until assigned.
		/// </summary>
		public           List<OMSCaseInfo> Cases                { get; set; }
	}
}
