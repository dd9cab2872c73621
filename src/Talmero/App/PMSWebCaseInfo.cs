/*
 * Case data from the server, carrying the organization, patient and case server ids, the treatment
 * date, a note, timestamps and a file list.
 */
using System;
using System.Collections.Generic;

namespace Talmero.App
{
    public class PMSWebCaseInfo : ICaseInfo
    {
        public string OrganizationServerID { get; set; }
        public string PatientServerID { get; set; }
        public string CaseServerID { get; set; }
        public DateTime? TreatmentDate { get; set; }
        public string Note { get; set; }
        public DateTime? CreatedAt { get; set; } = null;
        public DateTime? UpdatedAt { get; set; } = null;

        /// <summary>
        /// Starts as an empty, non-null list with room for 20 entries.
        /// </summary>
        public List<IPMSFileInfo> Files { get; set; } = new(20);
    }
}
