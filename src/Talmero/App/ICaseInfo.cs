/*
 * Read-only view of one case: its organization, patient and case server IDs, a note, the attached
 * file list and nullable treatment, creation and update dates, which callers must check for null.
 */
using System;
using System.Collections.Generic;

namespace Talmero.App
{
    public interface ICaseInfo
    {
        string             OrganizationServerID { get; }
        string             PatientServerID      { get; }
        string             CaseServerID         { get; }
        DateTime?           TreatmentDate        { get; }
        string             Note                 { get; }
        DateTime?           CreatedAt            { get; }
        DateTime?           UpdatedAt            { get; }
        List<IPMSFileInfo> Files                { get; }
    }
}
