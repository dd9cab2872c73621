/*
 * File record from the server: its owning organization, patient and case ids, name, type, hash,
 * revision, size and timestamps.
 */
using System;

namespace Talmero.App
{
    public class PMSWebFileInfo : IPMSFileInfo
    {
        public string OrganizationServerID { get; set; }
        public string PatientServerID { get; set; }
        public string CaseServerID { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string FileHash { get; set; }
        /// <summary>
        /// Revision starts at 0 and the timestamps start null until set.
        /// </summary>
        public int Revision { get; set; } = 0;
        public DateTime? CreatedAt { get; set; } = null;
        public DateTime? UpdatedAt { get; set; } = null;
        public string FileServerID { get; set; }
        /// <summary>
        /// A long, so sizes past the int range fit.
        /// </summary>
        public long FileSize { get; set; }
    }
}
