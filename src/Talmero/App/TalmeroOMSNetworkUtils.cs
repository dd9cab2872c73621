/*
 * Converts OMS server replies into app data: ConvertToPatient maps a case reply into patient, case
 * and file records, HandleRequestState reduces a TalmeroResponse to an OMSRestResult, and two
 * helpers convert times between local and server form. TalmeroOMSNetworkHandler calls
 * HandleRequestState after each request; the other helpers have no shared state and may be called
 * in any order.
 */
using System;
using System.Net.NetworkInformation;
using Talmero.Core;
using Talmero.Render;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    public static class TalmeroOMSNetworkUtils
    {

        /// <summary>
        /// Expects a case object under "result" with a nested "patient"; patient IDs are copied
        /// into the case and every file record so each carries its full ownership chain.
        /// </summary>
        public static (OMSPatientInfo, OMSCaseInfo) ConvertToPatient(JObject responseJson)
        {
            var patient = new OMSPatientInfo();
            var cinfo = new OMSCaseInfo();

            // Only a missing "result" throws; a missing "patient" or field leaves the matching
            // properties null.
            var result = responseJson?["result"] ?? throw new InvalidOperationException("Response does not contain result.");
            var resultData = result["patient"];
            patient.OrganizationServerID = resultData?["organizationId"]?.Value<string>();
            patient.PatientServerID = resultData?["id"]?.Value<string>();
            patient.SerialNumber = resultData?["chartNumber"]?.Value<string>();
            patient.Name = resultData?["name"]?.Value<string>();
            patient.Gender = resultData?["gender"]?.Value<string>();
            // The birth date is converted with local = false, unlike the timestamps below.
            patient.BirthDate = ConvertToLocalTime(resultData?["birthDate"]?.Value<string>(), false);

            cinfo.OrganizationServerID = patient.OrganizationServerID;
            cinfo.PatientServerID = patient.PatientServerID;
            cinfo.CaseServerID = result["id"]?.Value<string>();
            cinfo.Note = result["clinicalNote"]?.Value<string>();
            // Treatment date is taken from the case's createdAt, so it always equals CreatedAt.
            cinfo.TreatmentDate = ConvertToLocalTime(result["createdAt"]?.Value<string>());
            cinfo.CreatedAt = ConvertToLocalTime(result["createdAt"]?.Value<string>());
            cinfo.UpdatedAt = ConvertToLocalTime(result["updatedAt"]?.Value<string>());

            // A missing or non-array "files" leaves the case's file list untouched.
            if (result["files"] is JArray files)
            {
                foreach (var file in files)
                {
                    if (file == null)
                        continue;

                    var fileInfo = new OMSFileInfo
                    {
                        OrganizationServerID = patient.OrganizationServerID,
                        PatientServerID = patient.PatientServerID,
                        CaseServerID = cinfo.CaseServerID,
                        FileServerID = file["id"]?.Value<string>(),
                        FileName = file["name"]?.Value<string>(),
                        FileSize = file["size"]?.Value<long>() ?? 0,
                        FileHash = file["hash"]?.Value<string>(),
                        FileType = file["fileType"]?.Value<string>(),
                        CreatedAt = !string.IsNullOrEmpty(file["createdAt"]?.Value<string>())
                            ? ConvertToLocalTime(file["createdAt"]?.Value<string>())
                            : null,
                        UpdatedAt = !string.IsNullOrEmpty(file["updatedAt"]?.Value<string>())
                            ? ConvertToLocalTime(file["updatedAt"]?.Value<string>())
                            : null
                    };

                    cinfo.Files.Add(fileInfo);
                }
            }

            return (patient, cinfo);
        }

        /// <summary>
        /// Logs and classifies a response. HttpError below 500 tries the server's "errorCode" text
        /// as an enum name; a 5xx, an unreadable body or an unknown code falls out of the switch to
        /// UNKNOWN_ERROR. Cancelled and any other unlisted status hit the default case.
        /// </summary>
        public static OMSRestResult HandleRequestState(TalmeroResponse res)
        {
            long statusCode = res.StatusCode;
            var message = res.ErrorMessage ?? string.Empty;

            switch (res.Status)
            {
                case TalmeroRequestStatus.Success:
                    TalmeroDebug.Log($"Request success \n Status code : {statusCode}");
                    return OMSRestResult.Success;

                // Case: Remote Server Error
                case TalmeroRequestStatus.HttpError:
                    TalmeroDebug.LogError($"Request failed \n Status code : {statusCode}");
                    // 只有在伺服器返回 HTTP 錯誤碼時才有意義
                    if (statusCode >= 500) break;
                    try
                    {
                        // For example a 400 reply {"errorCode":"PARSE_ERROR"} returns
                        // OMSRestResult.PARSE_ERROR; Enum.TryParse is case-sensitive here and also
                        // accepts numeric strings.
                        var errorCodeStr =
                            (string)SerializeObject.Deserialize(res.RawText ?? string.Empty)["errorCode"];
                        if (!string.IsNullOrEmpty(errorCodeStr) &&
                            Enum.TryParse(errorCodeStr, out OMSRestResult resState))
                        {
                            return resState;
                        }
                    }
                    catch (Exception e)
                    {
                        TalmeroDebug.LogError($"Error parsing error response: {e}");
                    }

                    break;

                // Case: Local Network Error (DNS fail, No internet, Connection reset)
                case TalmeroRequestStatus.NetworkError:
                    // Classified by substring of the lowercased message: "abort" is checked first,
                    // then "timed" or "timeout", else REQUEST_ERROR.
                    var lowerError = message.ToLowerInvariant();
                    TalmeroDebug.LogError("Request failed with Connection Error: " + lowerError);
                    // The most common is Aborted and Timeout
                    if (lowerError.Contains("abort")) return OMSRestResult.REQUEST_ABORTED;
                    if (lowerError.Contains("timed") || lowerError.Contains("timeout"))
                        return OMSRestResult.REQUEST_CONNECTION_TIMEDOUT;
                    return OMSRestResult.REQUEST_ERROR;

                // Case: Local JSON Parsing error (from TalmeroNetworking)
                case TalmeroRequestStatus.DecodeError:
                    TalmeroDebug.LogError("Data processing error: " + message);
                    return OMSRestResult.PARSE_ERROR;

                default:
                    TalmeroDebug.LogError($"Unhandled request state: {res.Status} (HTTP {statusCode}) {message}");
                    return OMSRestResult.REQUEST_UNHANDLED_STATE;
            }

            // Reached only by the HttpError breaks above.
            return OMSRestResult.UNKNOWN_ERROR;
        }

        /// <summary>
        /// Returns "" for null. With utc true the value is shifted to UTC, so local 10:00 at +08:00
        /// becomes 02:00 with "+00:00"; with utc false the local offset is kept, giving 10:00 with
        /// "+08:00".
        /// </summary>
        public static string ConvertToServerTime(DateTime? dateTime, bool utc = true)
        {
            if (!dateTime.HasValue) return "";

            if (utc)
            {
                // The cast treats Utc-kind values as offset zero and other kinds as local time.
                var localTime = (DateTimeOffset)dateTime.Value;
                var utcTimeZone = TimeZoneInfo.Utc;
                var utcTime = TimeZoneInfo.ConvertTime(localTime, utcTimeZone);
                return utcTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
            }

            return ((DateTimeOffset)dateTime.Value).ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        /// <summary>
        /// Thin pass-through so callers in this namespace use one conversion; local = false is how
        /// ConvertToPatient reads birth dates.
        /// </summary>
        public static DateTime? ConvertToLocalTime(string utcString, bool local = true)
        {
            return TalmeroNetworkUtils.ConvertToLocalTime(utcString, local);
        }
    }
}
