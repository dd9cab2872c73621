/*
 * Wraps TalmeroNetworking requests to a PMS REST backend and turns each response into a
 * PMSRestResult paired with a JObject payload, or into a bool or text for downloads. Most public
 * methods are one-line wrappers that pick an HTTP verb and a log prefix and hand off to Post, Get,
 * Patch or Delete, which all funnel into SendAsync. SendAsync adds JSON and bearer headers, checks
 * for cancellation first, and then shapes the success and error bodies. Login, presigned upload,
 * file download and text download build their own requests instead. Every request uses the single
 * _timeout value, and callers pass full URLs and tokens on each call, so the handler keeps no
 * session state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using Newtonsoft.Json.Linq;
using Talmero.Render;
using System.IO;
using Talmero.IData;

namespace Talmero.App
{
    // !! Not handle for special error coded, just handle for read bady and code
    public class TalmeroPMSNetworkHandler : SingletonBase<TalmeroPMSNetworkHandler>
    {
        /// <summary>
        /// The same value is passed unchanged as the request timeout by every method here; no
        /// method changes it at run time.
        /// </summary>
        private int _timeout = 30;

        /// <summary>
        /// Nothing to set up, because the only state is the timeout field, which already has its
        /// value.
        /// </summary>
        protected override void Initialize()
        {
        }

        /* Internal Methods -------------------------------------------------------- */

        private async UniTask<(PMSRestResult, JObject)> SendAsync(
            string url,
            string method,
            string logPrefix = null,
            string token = null,
            JObject data = null,
            CancellationToken ct = default
        )
        {
            // Build headers
            Dictionary<string, string> headers = new();
            // Content-Type is added only when a body exists. So Get and Delete, and Post or Patch
            // called with null data, send no Content-Type header.
            if (data != null)
                headers["Content-Type"] = "application/json";
            // A null, empty or whitespace-only token sends the request with no Authorization
            // header at all, rather than with an empty "Bearer " value.
            if (!string.IsNullOrWhiteSpace(token))
                headers["Authorization"] = "Bearer " + token;

            // Send request
            var response = await TalmeroNetworking.RequestAsync(
                new TalmeroRequest
                {
                    Url = url,
                    Headers = headers,
                    Tiemout = _timeout,
                    Method = method,
                    Cancellation = ct,
                    JsonBody = data,
                    LogPrefix = logPrefix,
                }
            );

            // Check cancellation first
            var pmsRes = TalmeroPMSNetworkUtils.HandleRequestState(response);
            // Cancellation is checked before the body is read, so a cancelled call always yields
            // CANCELLED with a fixed payload, whatever HandleRequestState returned for it.
            if (response.Status == TalmeroRequestStatus.Cancelled)
            {
                return (
                    PMSRestResult.CANCELLED,
                    new()
                    {
                        ["status"] = "Canceled",
                    }
                );
            }

            // Any exception thrown while the payload is being built is turned into REQUEST_ERROR
            // carrying the exception message, so callers always get a result tuple.
            try
            {
                // Prepare text and content type
                string text = response.RawText ?? string.Empty;
                // Stays empty when the response has no headers or no Content-Type header. The JSON
                // test further down then fails, and the body is kept as raw text.
                string contentType = string.Empty;
                if (response.ResponseHeaders?.ContainsKey("Content-Type") == true)
                {
                    contentType = response.ResponseHeaders["Content-Type"];
                }

                // Handle success
                if (response.Status == TalmeroRequestStatus.Success)
                {
                    JObject json = null;
                    // IndexOf is used instead of an equality check so that parameterised types
                    // still count as JSON. For example, "application/json; charset=utf-8" matches
                    // at index 0.
                    if (!string.IsNullOrEmpty(text) && contentType.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        try
                        {
                            // If parsing throws, json stays null and the empty catch lets the
                            // raw-text fallback below take over, instead of reaching the outer
                            // catch.
                            json = SerializeObject.Deserialize(text);
                        }
                        catch { /* fallbackto raw text */ }
                    }
                    // Covers a non-JSON content type, an empty body and a failed parse. In each
                    // case the caller gets {"rawText": text}, which is {"rawText": ""} for an
                    // empty body.
                    if (json == null)
                        json = new() 
                        { 
                            ["rawText"] = text 
                        };

                    // Attach extra meta
                    json["statusCode"] = response.StatusCode;
                    // These meta keys are written after parsing, so a server body that already
                    // holds "statusCode" or "contentType" has those values replaced.
                    json["contentType"] = contentType;
                    // The success path returns the result from HandleRequestState rather than a
                    // fixed success value.
                    return (pmsRes, json);
                }

                // Handle error of status code
                var errPayload = new JObject
                {
                    ["status"] = "RequestError",
                    ["statusCode"] = response.StatusCode,
                    ["contentType"] = contentType,
                    ["error"] = response.ErrorMessage ?? "Unknown",
                    ["rawText"] = text,
                };
                // Non-success, non-cancelled responses keep the status code, the error message (or
                // "Unknown") and the raw text, so callers can inspect the server reply.
                return (pmsRes, errPayload);
            }
            catch (Exception ex)
            {
                return (PMSRestResult.REQUEST_ERROR,
                        new JObject
                        {
                            ["status"] = "RequestError",
                            ["error"] = ex.Message,
                        });
            }
        }

        /// <summary>
        /// Post forwards its optional body; with data left null, no Content-Type header is sent.
        /// </summary>
        private async UniTask<(PMSRestResult, JObject)> Post(
            string url,
            string logPrefix = null,
            string token = null,
            JObject data = null,
            CancellationToken ct = default
        )
            => await SendAsync(url, "POST", logPrefix, token, data, ct);
        /// <summary>
        /// Get always passes a null body to SendAsync.
        /// </summary>
        private async UniTask<(PMSRestResult, JObject)> Get(
            string url,
            string logPrefix = null,
            string token = null,
            CancellationToken ct = default
        )
            => await SendAsync(url, "GET", logPrefix, token, null, ct);
        /// <summary>
        /// Patch uses the same body handling as Post, with the verb changed.
        /// </summary>
        private async UniTask<(PMSRestResult, JObject)> Patch(
            string url,
            string logPrefix = null,
            string token = null,
            JObject data = null,
            CancellationToken ct = default
        )
            => await SendAsync(url, "PATCH", logPrefix, token, data, ct);
        /// <summary>
        /// Delete always passes a null body, like Get.
        /// </summary>
        private async UniTask<(PMSRestResult, JObject)> Delete(
            string url,
            string logPrefix = null,
            string token = null,
            CancellationToken ct = default
        )
            => await SendAsync(url, "DELETE", logPrefix, token, null, ct);

        /// <summary>
        /// Sends the bytes as a PUT with no Authorization header and no Content-Type header. It
        /// reports upload progress through the optional progress callback. On success the payload
        /// carries the ETag response header along with the status code and content type.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> UploadPresignedURL(
            string url,
            byte[] data,
            IProgress<float> progress = null,
            CancellationToken ct = default
        )
        {
            var response = await TalmeroNetworking.RequestAsync(
                new TalmeroRequest
                {
                    Tiemout = _timeout,
                    Url = url,
                    Cancellation = ct,
                    UploadBytes = data,
                    LogPrefix = "UploadPresigned",
                    Progress = progress,
                    Method = "PUT",
                }
            );
            // Computed before the cancellation check. On cancellation it is ignored in favour of
            // CANCELLED, just as in SendAsync.
            PMSRestResult pmsRes = TalmeroPMSNetworkUtils.HandleRequestState(response);

            // Handle cancellation
            if (response.Status == TalmeroRequestStatus.Cancelled)
            {
                return (PMSRestResult.CANCELLED,
                        new()
                        {
                            ["status"] = "Canceled",
                        }
                );
            }

            try
            {
                var headers = response.ResponseHeaders;
                // The out variable is named ct_ because ct is already taken by the
                // CancellationToken parameter.
                string contentType = headers != null && headers.TryGetValue("Content-Type", out var ct_) ? ct_ : string.Empty;
                if (response.Status == TalmeroRequestStatus.Success)
                {
                    string eTag = "";
                    // When headers is null the initial "" is kept. When the lookup fails,
                    // TryGetValue sets eTag to null, so the next line resets it to "". Either way
                    // the payload never holds a null ETag.
                    if (headers != null && !headers.TryGetValue("ETag", out eTag))
                    {
                        eTag = "";
                    }

                    var okPayload = new JObject { ["ETag"] = eTag };
                    okPayload["statusCode"] = response.StatusCode;
                    okPayload["contentType"] = contentType;
                    return (pmsRes, okPayload);
                }
                else
                {
                    // Unlike SendAsync, RawText is not replaced with an empty string here, so
                    // rawText may hold a null token.
                    var errorPayload = new JObject
                    {
                        ["status"] = "RequestError",
                        ["statusCode"] = response.StatusCode,
                        ["contentType"] = contentType,
                        ["error"] = response.ErrorMessage ?? "Unknown",
                        ["rawText"] = response.RawText,
                    };
                    return (pmsRes, errorPayload);
                }
            }
            catch (Exception ex)
            {
                return (PMSRestResult.REQUEST_ERROR,
                        new JObject
                        {
                            ["status"] = "RequestError",
                            ["error"] = ex.Message,
                        });
            }
        }

        /// <summary>
        /// Streams the response body straight into the caller's outStream. The result is reduced to
        /// a bool, so cancellation, timeouts and HTTP errors all look the same here and all return
        /// false after logging the URL.
        /// </summary>
        public async UniTask<bool> DownloadFileAsync(string url, Stream outStream, IProgress<float> progress = null, CancellationToken ct = default)
        {
            var response = await TalmeroNetworking.RequestAsync(
                new TalmeroRequest
                {
                    Tiemout = _timeout,
                    Url = url,
                    Cancellation = ct,
                    DownloadFile = true,
                    DownloadStream = outStream,
                    Method = "GET",
                    LogPrefix = "DownloadFile",
                    Progress = progress,
                }
            );

            // Any status other than Success counts as failure, including Cancelled.
            if (response.Status != TalmeroRequestStatus.Success)
            {
                TalmeroDebug.LogError($"Failed to download file: {url}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the body as text along with the HandleRequestState result. On any non-success
        /// status the text is null, so callers must check for null before using it.
        /// </summary>
        public async UniTask<(string, PMSRestResult)> DownloadTextAsync(string url, IProgress<float> progress = null, CancellationToken ct = default)
        {
            var response = await TalmeroNetworking.RequestAsync(
                new TalmeroRequest
                {
                    Tiemout = _timeout,
                    Url = url,
                    Cancellation = ct,
                    Progress = progress,
                    Method = "GET",
                    LogPrefix = "DownloadText",
                }
            );

            var pmsRes = TalmeroPMSNetworkUtils.HandleRequestState(response);
            if (response.Status != TalmeroRequestStatus.Success)
            {
                TalmeroDebug.LogError($"Failed to download file: {url}");
                return (null, pmsRes);
            }

            // Take response text
            string text = response.RawText ?? string.Empty;

            // Remove BOM
            if (!string.IsNullOrEmpty(text) && text[0] == '\uFEFF')
                text = text.TrimStart('\uFEFF');
            return (text, pmsRes);
        }

        /* Login & Logout ---------------------------------------------------------- */

        public async UniTask<(PMSRestResult, JObject)> LoginAsync(string url, string email, string password, CancellationToken ct = default)
        {
            // Get physical address
            var macAddress = TalmeroNetworkUtils.GetValidMacAddress();
            // When no valid MAC address is found, login still goes ahead, with a fixed placeholder
            // used as the device identifier.
            if (string.IsNullOrEmpty(macAddress))
            {
                TalmeroDebug.LogError("Failed to retrieve a valid MAC address.");
                macAddress = "UNKNOWN_DEVICE";
            }

            // Create payload
            var payload = new Dictionary<string, string>()
            {
                { "deviceId", "ALIGN_STUDIO-" + macAddress },
                { "email", email },
                { "password", password },
            };
            // The log line includes the deviceId and email but leaves the password out.
            TalmeroDebug.Log($"Login request start.\n deviceId : {payload["deviceId"]}\n email : {payload["email"]}");

            // Send request
            var response = await TalmeroNetworking.RequestAsync(
                new TalmeroRequest
                {
                    Headers = new()
                    {
                        { "Content-Type", "application/json" }
                    },
                    Tiemout = _timeout,
                    Url = url,
                    Method = "POST",
                    JsonBody = SerializeObject.SerializeJObject(
                        payload
                    ),
                    Cancellation = ct,
                }
            );

            // Login builds its own request instead of calling SendAsync, so there is no separate
            // cancelled branch. A cancelled login falls through to the error fields below, with
            // whatever result HandleRequestState gives.
            var pmsRes = TalmeroPMSNetworkUtils.HandleRequestState(response);

            // Return access token and refresh token
            var result = new JObject
            {
                ["deviceId"] = payload["deviceId"]
            };
            if (response.Status == TalmeroRequestStatus.Success)
            {
                // Reads result.accessToken from the parsed body, using null-conditional access. A
                // missing body, missing "result" or missing token gives "" rather than an
                // exception.
                result["accessToken"] = (string)response.Body?["result"]?["accessToken"] ?? "";
                // The refresh token is read the same way, and falls back to "" when absent.
                result["refreshToken"] = (string)response.Body?["result"]?["refreshToken"] ?? "";
                return (pmsRes, result);
            }
            // On failure the deviceId stays in the payload, so callers can see which device
            // identifier was sent.
            result["status"] = "RequestError";
            // Unlike the other error payloads, the HTTP code is stored here as a string under
            // "httpCode", and the raw text under "body".
            result["httpCode"] = response.StatusCode.ToString();
            result["error"] = response.ErrorMessage ?? "Unknown";
            result["body"] = response.RawText;

            return (pmsRes, result);
        }
        /// <summary>
        /// Logout posts with no body, so only the bearer header is sent.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> LogoutAsync(string url, string accessToken, CancellationToken ct = default)
            => await Post(url, "Logout", accessToken, null, ct);

        /* User Service ------------------------------------------------------------ */

        public async UniTask<(PMSRestResult, JObject)> GetUserProfileAsync(string url, string accessToken, CancellationToken ct = default)
            => await Get(url, "GetUserProfile", accessToken, ct);
        /// <summary>
        /// The refresh token is sent as the bearer token, in place of an access token, with an
        /// empty POST body.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> RefreshAccessTokenAsync(string url, string refreshToken, CancellationToken ct = default)
            => await Post(url, "RefreshAccessToken", refreshToken, null, ct);

        /* Patient Database Service ------------------------------------------------ */

        public async UniTask<(PMSRestResult, JObject)> GetPatientsAsync(string url, string accessToken, CancellationToken ct = default)
            => await Get(url, "GetPatients", accessToken, ct);
        /// <summary>
        /// Behaves like GetPatientsAsync apart from the log prefix; which patient is fetched
        /// depends entirely on the URL the caller passes.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> GetPatientAsync(string url, string accessToken, CancellationToken ct = default)
            => await Get(url, "GetPatient", accessToken, ct);
        /// <summary>
        /// The patient JObject is sent as the JSON body, which also adds the Content-Type header.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> PostPatientAsync(string url, string accessToken, JObject patientData, CancellationToken ct = default)
            => await Post(url, "PostPatient", accessToken, patientData, ct);
        public async UniTask<(PMSRestResult, JObject)> PatchPatientAsync(string url, string accessToken, JObject patientData, CancellationToken ct = default)
            => await Patch(url, "PatchPatient", accessToken, patientData, ct);
        /// <summary>
        /// Any response body that comes back goes through the same JSON-or-raw-text handling as
        /// other calls.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> DeletePatientAsync(string url, string accessToken, CancellationToken ct = default)
            => await Delete(url, "DeletePatient", accessToken, ct);

        /* Case Database Service --------------------------------------------------- */

        public async UniTask<(PMSRestResult, JObject)> GetOMSCaseAsync(string url, string accessToken, CancellationToken ct = default)
            => await Get(url, "GetOMSCase", accessToken, ct);
        /// <summary>
        /// Create and update of cases follow the same Post and Patch pattern used for patients.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> PostCaseAsync(string url, string accessToken, JObject caseData, CancellationToken ct = default)
            => await Post(url, "PostCase", accessToken, caseData, ct);
        public async UniTask<(PMSRestResult, JObject)> PatchCaseAsync(string url, string accessToken, JObject caseData, CancellationToken ct = default)
            => await Patch(url, "PatchCase", accessToken, caseData, ct);
        public async UniTask<(PMSRestResult, JObject)> DeleteCaseAsync(string url, string accessToken, CancellationToken ct = default)
            => await Delete(url, "DeleteCase", accessToken, ct);

        /* OMSFile Storage Service ------------------------------------------------- */

        public async UniTask<(PMSRestResult, JObject)> GetCsInfoAsync(string url, string accessToken, CancellationToken ct = default)
            => await Get(url, "GetCsInfo", accessToken, ct);
        /// <summary>
        /// Returns the server's JSON as is; this class does not pull out the presigned URL.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> GetDownloadPresignedUrlAsync(string url, string accessToken, CancellationToken ct = default)
            => await Get(url, "GetDownloadPresignedUrl", accessToken, ct);
        /// <summary>
        /// The log prefix is "PostUploadInitial" while the method is named
        /// PostUploadInitializeAsync.
        /// </summary>
        public async UniTask<(PMSRestResult, JObject)> PostUploadInitializeAsync(string url, string accessToken, JObject data, CancellationToken ct = default)
            => await Post(url, "PostUploadInitial", accessToken, data, ct);
        public async UniTask<(PMSRestResult, JObject)> PostUploadFinishAsync(string url, string accessToken, JObject data, CancellationToken ct = default)
            => await Post(url, "PostUploadFinish", accessToken, data, ct);
        public async UniTask<(PMSRestResult, JObject)> GetUploadPresignedUrlAsync(string url, string accessToken, CancellationToken ct = default)
            => await Get(url, "GetUploadPresignedUrl", accessToken, ct);

        /* Wrapping Stream Downloader ---------------------------------------------- */

        public async UniTask<PMSRestResult> DownloadFile(string url, string filePath, IProgress<float> progress = null)
        {
            // A bare file name yields an empty directory name, meaning the current directory; only
            // a path whose folder does not exist ends here with DIR_NOT_FOUND.
            var dir = Path.GetDirectoryName(filePath);
            // Path.GetDirectoryName returns null for a root path. The IsNullOrEmpty check treats
            // that case like a bare file name.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                return PMSRestResult.DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND;
            }
            if (File.Exists(filePath))
            {
                // Any earlier file is deleted before a new one is created, so a failed download
                // never leaves old content mixed with new bytes.
                File.Delete(filePath);
            }

            // The using declaration closes the stream when the method returns, after the awaited
            // download has finished, on both the success and failure paths.
            using var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
            try
            {
                // No cancellation token is passed, so this download can only end by finishing,
                // failing or timing out.
                bool success = await DownloadFileAsync(
                    url,
                    fs,
                    progress
                );
                if (success)
                    return PMSRestResult.Success;
                else
                    return PMSRestResult.DOWNLOAD_FILE_FAILED;
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"Download file failed: {e}");
                // Exceptions from the download are logged and mapped to the same
                // DOWNLOAD_FILE_FAILED code as a non-success response.
                return PMSRestResult.DOWNLOAD_FILE_FAILED;
            }
        }

        /// <summary>
        /// Uses the shared Delete path and discards the JObject payload, returning only the result
        /// code.
        /// </summary>
        public async UniTask<PMSRestResult> DeleteFileAsync(
            string url,
            string accessToken
        )
        {
            (PMSRestResult pmsRes, _) =
                await Delete(
                    url,
                    "DeleteFile",
                    accessToken
                );
            return pmsRes;
        }
    }
}
