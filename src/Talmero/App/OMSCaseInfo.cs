/*
 * Holds one case's server IDs, treatment date, note, timestamps and attached file list, with no
 * logic of its own.
 */
using System;
using System.Collections.Generic;

namespace Talmero.App
{
	public class OMSCaseInfo
	{
		public string     OrganizationServerID { get; set; }
		public string     PatientServerID      { get; set; }
		public string     CaseServerID         { get; set; }
		public           DateTime?  TreatmentDate        { get; set; }
		public           string     Note                 { get; set; }
		public           DateTime?  CreatedAt            { get; set; }
		public           DateTime?  UpdatedAt            { get; set; }
		/// <summary>
		/// Starts empty rather than null, so files can be added straight away.
		/// </summary>
		public           List<OMSFileInfo> Files             { get; set; } = new List<OMSFileInfo>(20);
	}
}
