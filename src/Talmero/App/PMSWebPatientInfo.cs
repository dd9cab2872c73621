/*
 * Patient data from the server implementing IPatientInfo, the shape PMSLocalPatientInfo.CopyFrom
 * and UpdateFromServerInfo read from.
 */
using System;
using System.Collections.Generic;

namespace Talmero.App
{
    public class PMSWebPatientInfo : IPatientInfo
    {
        public string OrganizationServerID { get; set; }
        public string PatientServerID { get; set; }
        public string SerialNumber { get; set; }
        public string Name { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Gender { get; set; }
        public string Note { get; set; }
        public DateTime? CreatedAt { get; set; } = null;
        public DateTime? UpdatedAt { get; set; } = null;
        /// <summary>
        /// Not initialized, so it stays null until assigned, unlike the pre-built Files list of
        /// PMSWebCaseInfo.
        /// </summary>
        public List<ICaseInfo> Cases { get; set; }
    }
}
