/*
 * Read-only contracts for PMS data: an organization's ID and name, and a file's organization,
 * patient and case IDs plus its name, type string, hash, revision and nullable timestamps.
 */
using Talmero.Core;
using Newtonsoft.Json;
using System;

namespace Talmero.App
{
    public interface IPMSOrganizationInfo
    {
        string OrganizationServerID { get; }
        string OrganizationName     { get; }
    }

    public interface IPMSFileInfo
    {
        string    OrganizationServerID { get; }
        string    PatientServerID      { get; }
        string    CaseServerID         { get; }
        string    FileName             { get; }
        string    FileType             { get; }
        string    FileHash             { get; }
        int       Revision             { get; }
        DateTime? CreatedAt            { get; }
        DateTime? UpdatedAt            { get; }
    }
}
