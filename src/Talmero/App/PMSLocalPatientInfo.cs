/*
 * Local patient record stored in the SQLite table "patient_info", with each property mapped to a
 * column by its attribute. It also implements IPatientInfo so it can take data from server-side
 * patient objects. Copy and CopyFrom(PMSLocalPatientInfo) move every mapped property, including ID
 * and OrgID, and move the database parameters only when asked. CopyFrom(IPatientInfo) moves only
 * the interface fields. UpdateFromServerInfo also sets the local timestamps from the server ones.
 */
using System;
using Talmero.Core;

namespace Talmero.App
{

    [SQLite3Table("patient_info", 0)]
    public class PMSLocalPatientInfo : SQLite3Instance, IPatientInfo
    {
        [SQLite3Element("org_server_id")] public string OrganizationServerID { get; set; } = default;
        [SQLite3Element("patient_server_id")] public string PatientServerID { get; set; } = default;
        /// <summary>
        /// Serial number, name and birth date are the columns declared NotNull.
        /// </summary>
        [SQLite3Element("serial_number", Constraints = SQLite3Constraint.NotNull)] public string SerialNumber { get; set; } = default;
        [SQLite3Element("name", Constraints = SQLite3Constraint.NotNull)] public string Name { get; set; } = default;

        [SQLite3Element("birthdate", Constraints = SQLite3Constraint.NotNull)] public DateTime? BirthDate { get; set; } = default;

        [SQLite3Element("gender")] public string Gender { get; set; } = default;
        [SQLite3Element("note")] public string Note { get; set; } = default;

        // 其他時間屬性由上層處理
        [SQLite3Element("created_at")] public DateTime? CreatedAt { get; set; } = default;
        [SQLite3Element("updated_at")] public DateTime? UpdatedAt { get; set; } = default;
        [SQLite3Element("created_at_local")] public DateTime? CreatedAtLocal { get; set; } = default;
        [SQLite3Element("updated_at_local")] public DateTime? UpdatedAtLocal { get; set; } = default;

        /// <summary>
        /// Copies this instance into a new object.
        /// </summary>
        public PMSLocalPatientInfo Copy(bool copyDatabase = false)
        {
            return Copy(this, copyDatabase);
        }

        /// <summary>
        /// Builds the result from other alone; the instance it is called on is neither read nor
        /// changed.
        /// </summary>
        public PMSLocalPatientInfo Copy(PMSLocalPatientInfo other, bool copyDatabase = false)
        {
            var c = new PMSLocalPatientInfo
            {
                ID = other.ID,
                OrgID = other.OrgID,

                //Server Use
                OrganizationServerID = other.OrganizationServerID,
                PatientServerID = other.PatientServerID,
                SerialNumber = other.SerialNumber,
                Name = other.Name,
                BirthDate = other.BirthDate,
                Gender = other.Gender,
                Note = other.Note,
                CreatedAt = other.CreatedAt,
                UpdatedAt = other.UpdatedAt,

                CreatedAtLocal = other.CreatedAtLocal,
                UpdatedAtLocal = other.UpdatedAtLocal,
            };

            // By default the copy carries only the mapped properties; CopyDatabaseParam runs only
            // when copyDatabase is true.
            if (copyDatabase)
            {
                c.CopyDatabaseParam(other);
            }

            return c;
        }

        /// <summary>
        /// Overwrites this instance in place with the same fields that Copy sets.
        /// </summary>
        public void CopyFrom(PMSLocalPatientInfo other, bool copyDatabase = false)
        {
            ID = other.ID;
            OrgID = other.OrgID;

            //Server Use
            OrganizationServerID = other.OrganizationServerID;
            PatientServerID = other.PatientServerID;
            SerialNumber = other.SerialNumber;
            Name = other.Name;
            BirthDate = other.BirthDate;
            Gender = other.Gender;
            Note = other.Note;
            CreatedAt = other.CreatedAt;
            UpdatedAt = other.UpdatedAt;

            CreatedAtLocal = other.CreatedAtLocal;
            UpdatedAtLocal = other.UpdatedAtLocal;

            if (copyDatabase)
            {
                CopyDatabaseParam(other);
            }
        }

        /// <summary>
        /// Leaves ID, OrgID and the two local timestamps unchanged, since IPatientInfo is not used
        /// to supply them.
        /// </summary>
        public void CopyFrom(IPatientInfo other)
        {
            OrganizationServerID = other.OrganizationServerID;
            PatientServerID = other.PatientServerID;
            SerialNumber = other.SerialNumber;
            Name = other.Name;
            BirthDate = other.BirthDate;
            Gender = other.Gender;
            Note = other.Note;
            CreatedAt = other.CreatedAt;
            UpdatedAt = other.UpdatedAt;
        }

        /// <summary>
        /// Used for server data: after this call CreatedAtLocal equals CreatedAt and UpdatedAtLocal
        /// equals UpdatedAt, both taken from the server record.
        /// </summary>
        public void UpdateFromServerInfo(IPatientInfo other)
        {
            CopyFrom(other);

            //Server id, 與目錄本身時間
            CreatedAtLocal = other.CreatedAt;
            UpdatedAtLocal = other.UpdatedAt;
        }

        /// <summary>
        /// Auto-increment primary key column id, set to -1 until assigned.
        /// </summary>
        [SQLite3Element("id", Constraints = SQLite3Constraint.PrimaryKey | SQLite3Constraint.AutoIncrement)] public long ID { get; set; } = -1L;
        /// <summary>
        /// Starts at -1 like ID.
        /// </summary>
        [SQLite3Element("org_id")] public long OrgID { get; set; } = -1L;
    }

}
