/*
 * Read-only view of a patient record keyed by organization and patient server IDs; birth date and
 * timestamps are nullable, and gender is a string.
 */
using System;

namespace Talmero.App
{
    public interface IPatientInfo
    {
        string     OrganizationServerID { get; }
        string     PatientServerID      { get; }
        string     SerialNumber         { get; }
        string     Name                 { get; }
        DateTime?   BirthDate            { get; }
        string     Gender               { get; }
        string     Note                 { get; }
        DateTime?   CreatedAt            { get; }
        DateTime?   UpdatedAt            { get; }
    }
}
