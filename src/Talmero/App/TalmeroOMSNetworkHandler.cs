/*
 * Wraps the shared TalmeroNetworking request call for the OMS server and turns each reply into an
 * OMSRestResult paired with a JObject that describes it. Most endpoint methods only pick a log
 * prefix and token, then go through Post, Get or Patch into SendAsync, which builds headers,
 * sends, maps the status through TalmeroOMSNetworkUtils.HandleRequestState and shapes the JSON.
 * Upload, download and login build their own TalmeroRequest, so their result shapes differ from
 * SendAsync's. Callers pass complete URLs; the only value shared across calls is _timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    public class TalmeroOMSNetworkHandler : SingletonBase<TalmeroOMSNetworkHandler>
    {
        /// <summary>
        /// Copied into the Tiemout field of every request built here, so changing it changes the
        /// limit for all calls at once.
        /// </summary>
        private int _timeout = 30;

        /// <summary>
        /// Nothing to set up: the handler holds no per-call state, and _timeout already has its
        /// value from the field initializer.
        /// </summary>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Common path for JSON endpoints: a cancelled request always yields CANCELLED, a success
        /// yields the parsed body (or a rawText wrapper) plus statusCode and contentType, and any
        /// other status yields a RequestError object that carries the mapped OMSRestResult.
        /// </summary>
        private async UniTask<(OMSRestResult, JObject)> SendAsync(string url, string method,
            string logPrefix = null, string token = null, JObject data = null, CancellationToken ct = default)
        {
            var headers = new Dictionary<string, string>();
            // Content-Type is only set when there is a body, so GET and DELETE calls send none.
            if (data != null) headers["Content-Type"] = "application/json";
            // A null, empty or whitespace-only token sends no Authorization header rather than an
            // empty "Bearer ".
            if (!string.IsNullOrWhiteSpace(token)) headers["Authorization"] = $"Bearer {token}";

            var request = new TalmeroRequest
            {
                Url = url,
                Headers = headers,
                Tiemout = _timeout,
                Method = method,
                Cancellation = ct,
                JsonBody = data,
                LogPrefix = logPrefix
            };

            var res = await TalmeroNetworking.RequestAsync(request);
            // Mapped before the cancellation check so HandleRequestState still logs the outcome;
            // for a cancelled request this value is then discarded.
            var restResult = TalmeroOMSNetworkUtils.HandleRequestState(res);
            // Cancellation takes priority over any status mapping and gets its own minimal reply
            // object.
            if (res.Status == TalmeroRequestStatus.Cancelled)
            {
                return (OMSRestResult.CANCELLED, new JObject { ["status"] = "Canceled" });
            }

            try
            {
                var raw = res.RawText ?? string.Empty;
                var contentType = string.Empty;
                if (res.ResponseHeaders?.ContainsKey("Content-Type") == true)
                {
                    contentType = res.ResponseHeaders["Content-Type"];
                }

                if (res.Status == TalmeroRequestStatus.Success)
                {
                    JObject body = null;
                    // IndexOf instead of equality lets values such as "application/json;
                    // charset=utf-8" match; any other content type, or an empty body, skips
                    // parsing.
                    if (!string.IsNullOrEmpty(raw) &&
                        contentType.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // A body that fails to parse is not an error here: body stays null and the
                        // raw text is wrapped below.
                        try
                        {
                            body = SerializeObject.Deserialize(raw);
                        }
                        catch
                        {
                        }
                    }

                    if (body == null)
                    {
                        // Non-JSON or unparsable success replies keep their text under "rawText",
                        // so callers always get an object back.
                        body = new JObject { ["rawText"] = raw };
                    }
                    // Written after parsing, so these two keys overwrite any same-named fields the
                    // server returned.
                    body["statusCode"] = res.StatusCode;
                    body["contentType"] = contentType;
                    return (restResult, body);
                }
                else
                {
                    // Error shape shared with UploadPresignedURL; "error" falls back to "Unknown"
                    // when the networking layer gave no message.
                    var errorJson = new JObject
                    {
                        ["status"] = "RequestError",
                        ["statusCode"] = res.StatusCode,
                        ["contentType"] = contentType,
                        ["error"] = res.ErrorMessage ?? "Unknown",
                        ["rawText"] = raw
                    };
                    return (restResult, errorJson);
                }
            }
            catch (Exception ex)
            {
                // Only reached if shaping the reply throws; the mapped result is then replaced by
                // REQUEST_ERROR.
                return (OMSRestResult.REQUEST_ERROR,
                    new JObject { ["status"] = "RequestError", ["error"] = ex.Message });
            }
        }
        /// <summary>
        /// Post, Get, Patch and Delete differ only in verb; Get and Delete pass a null body, which
        /// also suppresses the Content-Type header in SendAsync.
        /// </summary>
        private async UniTask<(OMSRestResult, JObject)> Post(string url, string logPrefix = null, string token = null, JObject data = null, CancellationToken ct = default)
        {
            return await SendAsync(url, "POST", logPrefix, token, data, ct);
        }
        private async UniTask<(OMSRestResult, JObject)> Get(string url, string logPrefix = null, string token = null, CancellationToken ct = default)
        {
            return await SendAsync(url, "GET", logPrefix, token, null, ct);
        }
        private async UniTask<(OMSRestResult, JObject)> Patch(string url, string logPrefix = null, string token = null, JObject data = null, CancellationToken ct = default)
        {
            return await SendAsync(url, "PATCH", logPrefix, token, data, ct);
        }
        private async UniTask<(OMSRestResult, JObject)> Delete(string url, string logPrefix = null, string token = null, CancellationToken ct = default)
        {
            return await SendAsync(url, "DELETE", logPrefix, token, null, ct);
        }
        /// <summary>
        /// Sends the raw bytes with PUT and no headers at all, not even Authorization, since the
        /// URL itself authorizes the upload. On success the reply text is ignored and only the
        /// ETag, status code and content type are returned.
        /// </summary>
        public async UniTask<(OMSRestResult,JObject)> UploadPresignedURL(string url, byte[] data, IProgress<float> progress = null, CancellationToken ct = default)
        {
            var request = new TalmeroRequest
            {
                Tiemout = _timeout,
                Url = url,
                Cancellation = ct,
                UploadBytes = data,
                LogPrefix = "UploadPresigned",
                Progress = progress,
                Method = "PUT"
            };

            var res = await TalmeroNetworking.RequestAsync(request);
            var restResult = TalmeroOMSNetworkUtils.HandleRequestState(res);
            if (res.Status == TalmeroRequestStatus.Cancelled)
            {
                return (OMSRestResult.CANCELLED, new JObject { ["status"] = "Canceled" });
            }

            try
            {
                var headerMap = res.ResponseHeaders;
                string contentType = headerMap != null && headerMap.TryGetValue("Content-Type", out var ct0) ? ct0 : string.Empty;
                if (res.Status == TalmeroRequestStatus.Success)
                {
                    // Extract ETag
                    string eTag = "";
                    // A missing ETag or a null header map both leave eTag as "", so the "ETag" key
                    // is always present on success.
                    if ((headerMap != null && !headerMap.TryGetValue("ETag", out eTag)))
                        eTag = "";

                    JObject body = new JObject { ["ETag"] = eTag };
                    body["statusCode"] = res.StatusCode;
                    body["contentType"] = contentType;
                    return (restResult, body);
                }
                else
                {
                    var errorJson = new JObject
                    {
                        ["status"] = "RequestError",
                        ["statusCode"] = res.StatusCode,
                        ["contentType"] = contentType,
                        ["error"] = res.ErrorMessage ?? "Unknown",
                        ["rawText"] = res.RawText
                    };
                    return (restResult, errorJson);
                }
            }
            catch (Exception ex)
            {
                return (OMSRestResult.REQUEST_ERROR,
                    new JObject { ["status"] = "RequestError", ["error"] = ex.Message });
            }
        }
        /// <summary>
        /// Streams the response into the caller's stream and reduces the outcome to a bool;
        /// cancellation, HTTP and network errors all log the same message and return false. The
        /// stream is neither created nor disposed here.
        /// </summary>
        public async UniTask<bool> DownloadFileAsync(string url, Stream outStream, IProgress<float> progress = null, CancellationToken ct = default)
        {
            var request = new TalmeroRequest
            {
                Tiemout = _timeout,
                Url = url,
                Cancellation = ct,
                DownloadFile = true,
                DownloadStream = outStream,
                Method = "GET",
                LogPrefix = "DownloadFile",
                Progress = progress
            };
            var res = await TalmeroNetworking.RequestAsync(request);
            if (res.Status != TalmeroRequestStatus.Success)
            {
                TalmeroDebug.LogError("Failed to download file: " + url);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns null text on any non-success status, including cancellation, together with the
        /// mapped result; a cancelled request maps to REQUEST_UNHANDLED_STATE because
        /// HandleRequestState has no cancelled case.
        /// </summary>
        public async UniTask<(string,OMSRestResult)> DownloadTextAsync(string url, IProgress<float> progress = null, CancellationToken ct = default)
        {
            var request = new TalmeroRequest
            {
                Tiemout = _timeout,
                Url = url,
                Cancellation = ct,
                Progress = progress,
                Method = "GET",
                LogPrefix = "DownloadText"
            };
            var res = await TalmeroNetworking.RequestAsync(request);
            var restResult = TalmeroOMSNetworkUtils.HandleRequestState(res);
            if (res.Status != TalmeroRequestStatus.Success)
            {
                TalmeroDebug.LogError("Failed to download file: " + url);
                return (null,restResult);
            }
            var text = res.RawText ?? string.Empty;
            // Strips a leading byte order mark so JSON parsers downstream see the text from its
            // first real character; TrimStart removes repeated marks too.
            if (!string.IsNullOrEmpty(text) && text[0] == 0xFEFF)
            {
                text = text.TrimStart('\uFEFF');
            }
            return (text,restResult);
        }

        /// <summary>
        /// Exchanges a one-time code for tokens with a hand-built POST that carries only
        /// {"exchangeCode": ...}. Unlike SendAsync it has no cancelled branch, so cancellation
        /// falls into the failure branch with REQUEST_UNHANDLED_STATE.
        /// </summary>
        public async UniTask<(OMSRestResult, JObject)> LoginAsync(string url, string exchangeCode, CancellationToken ct = default)
        {
            // --- 變數初始化與驗證 ---
            if (string.IsNullOrEmpty(TalmeroNetworkUtils.GetValidMacAddress()))
            {
                // Only logged: the login still proceeds, and the MAC address is not part of the
                // request.
                TalmeroDebug.LogError("Failed to retrieve a valid MAC address.");
            }

            var loginData = new Dictionary<string, string>
            {
                ["exchangeCode"] = exchangeCode,
            };
            TalmeroDebug.Log("Login request start.");

            // 1. 透過 TalmeroNetworking 發起請求
            var req = new TalmeroRequest
            {
                Headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } },
                Tiemout = _timeout,
                Url = url,
                Method = "POST",
                JsonBody = SerializeObject.SerializeJObject(loginData, false),
                Cancellation = ct
            };

            var res = await TalmeroNetworking.RequestAsync(req);

            var restResult = TalmeroOMSNetworkUtils.HandleRequestState(res);
            var token = new JObject();

            // 2. 判斷 Request 是否成功
            if (res.Status == TalmeroRequestStatus.Success)
            {
                // Reads result.accessToken and result.refreshToken from the parsed res.Body; a
                // missing field becomes "" rather than null, so success can carry empty tokens.
                token["accessToken"] = (string)res.Body?["result"]?["accessToken"] ?? "";
                token["refreshToken"] = (string)res.Body?["result"]?["refreshToken"] ?? "";
                TalmeroDebug.Log("Login Success", Colorf.lime);
                return (restResult, token);
            }

            // 3. Request 失敗 -> 填入錯誤資訊
            token["status"] = "RequestError";
            // The failure object uses "httpCode" as a string and "body" for the raw text, unlike
            // the "statusCode"/"rawText" keys produced by SendAsync.
            token["httpCode"] = res.StatusCode.ToString();
            token["error"] = res.ErrorMessage ?? "Unknown";
            token["body"] = res.RawText;

            TalmeroDebug.Log($"exchange token failed", Colorf.red);
            return (restResult, token);
        }

        public async UniTask<(OMSRestResult,JObject)> RefreshAccessTokenAsync(string url, string refreshToken, JObject bodyData, CancellationToken ct = default)
        {
            
            // The refresh token, not an access token, goes into the Bearer header, while bodyData
            // is sent as the JSON body.
            return await Post(url, "RefreshAccessToken", refreshToken , bodyData, ct);
        }
        #region Get

        /// <summary>
        /// Plain GET with the access token as Bearer; the reply is the shape ConvertToPatient
        /// expects.
        /// </summary>
        public async UniTask<(OMSRestResult, JObject)> GetPatientAsync(string url, string accessToken, CancellationToken ct = default)
        {
            return await Get(url, "GetPatient", accessToken, ct);
        }

        #endregion // Get

        #region Patch
        /// <summary>
        /// 更新檔案狀態
        /// </summary>
        public async UniTask<(OMSRestResult, JObject)> PatchWorkingFileUpdateAsync(string url, string accessToken, JObject data, CancellationToken ct = default)
        {
            return await Patch(url, "PatchWorkingFileUpdateAsync", accessToken, data, ct);
        }
        #endregion // Patch


        #region Presigned URL: download
        public async UniTask<(OMSRestResult, JObject)> GetDownloadPresignedUrlAsync(string url, string accessToken, CancellationToken ct = default)
        {
            return await Get(url, "GetDownloadPresignedUrl", accessToken, ct);
        }
        #endregion // Presigned URL: download

        #region Presigned URL: upload
        public async UniTask<(OMSRestResult, JObject)> PostUploadInitializeAsync(string url, string accessToken, JObject data, CancellationToken ct = default)
        {
            return await Post(url, "PostUploadInitial", accessToken, data, ct);
        }
        public async UniTask<(OMSRestResult, JObject)> PostUploadFinishAsync(string url, string accessToken, JObject data, CancellationToken ct = default)
        {
            return await Post(url, "PostUploadFinish", accessToken, data, ct);
        }
        public async UniTask<(OMSRestResult, JObject)> GetUploadPresignedUrlAsync(string url, string accessToken, CancellationToken ct = default)
        {
            return await Get(url, "GetUploadPresignedUrl", accessToken, ct);
        }
        #endregion // Presigned URL: upload


        /// <summary>
        /// Creates the target file and downloads into it. The directory must already exist; a bare
        /// file name has an empty directory and skips the check. Exceptions from deleting or
        /// opening the file are outside the try and reach the caller.
        /// </summary>
        public async UniTask<OMSRestResult> DownloadFile(string url, string filePath, IProgress<float> progress = null)
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                return OMSRestResult.DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND;
            }

            if (File.Exists(filePath))
            {
                // Deleting first means an existing file is gone even if the download then fails.
                File.Delete(filePath);
            }
            // The using block closes the stream on every return path, including the failure ones
            // inside the try.
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                try
                {
                    var success = await DownloadFileAsync(url, fs, progress);
                    if (!success)
                    {
                        return OMSRestResult.DOWNLOAD_FILE_FAILED;
                    }
                    return OMSRestResult.Success;
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"Download file failed: {ex}");
                    return OMSRestResult.DOWNLOAD_FILE_FAILED;
                }
            }
        }
    }
}
