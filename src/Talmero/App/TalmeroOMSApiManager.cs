/*
 * Wraps the OMS REST endpoints for login, case detail lookup, and claim file download and
 * multipart upload, sending each request through TalmeroOMSNetworkHandler with retries and
 * automatic token recovery. Configuration and login state are not stored here. They are read
 * through getters set by InjectAPIConfigFunc and InjectLoginInfoFunc, and both must be injected
 * before any API call because every method dereferences them. Each authenticated request runs the
 * same loop: send, parse the body on success, and on failure call AutoTokenRefresh, then either
 * resend while ApiRetryCount lasts or stop when recovery ends in Fail or Cancel. An upload chains
 * four steps in order: init, a presigned URL and PUT for each part, completion with the collected
 * ETags, and a prescription update.
 */
#nullable enable

using Talmero.Core;
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    /// <summary>
    /// Singleton access point. Initialize does nothing, so the instance holds no usable state until
    /// both getters are injected.
    /// </summary>
    public class TalmeroOMSApiManager : SingletonBase<TalmeroOMSApiManager>
    {
        /// <summary>
        /// 로그인 정보를 불러오지 못했을 때 리턴
        /// </summary>
        public Func<UniTask<bool>>? requestLoginFunc;

        /// <summary>
        /// Auto refresh token 실패시 처리할 내용.
        /// </summary>
        private enum AutoRefreshState
        {
            /// <summary>
            /// Refersh token 성공
            /// </summary>
            Success,

            /// <summary>
            /// Refresh token 갱신시 Retry count 만큼 retry 후 서버에러로 실패
            /// </summary>
            ServerError,

            /// <summary>
            /// Refresh token 갱신 실패. RE-return API Call이 불가능한 상태.
            /// </summary>
            Fail,

            /// <summary>
            /// Refersh token 갱신 실패. 사용자에게 재로그인 요청.
            /// </summary>
            Cancel,
        }

        /// <summary>
        /// Get api config using injected function.
        /// </summary>
        private Func<TalmeroOMSApiConfig>? _getAPIConfigFunc;
        /// <summary>
        /// Invokes the injected getter on every access, so the next request sees a changed config.
        /// The value is null when nothing was injected.
        /// </summary>
        private TalmeroOMSApiConfig? APIConfig { get { return _getAPIConfigFunc?.Invoke(); } }

        /// <summary>
        /// Get login info using injected function.
        /// </summary>
        private Func<TalmeroOMSLoginInfo?>? _getLoginInfoFunc;
        /// <summary>
        /// Also re-read on every access. Token writes in AutoTokenRefresh and LoginAsync go to
        /// whatever object the getter returns, so later requests only see new tokens if the getter
        /// returns that same instance again.
        /// </summary>
        private TalmeroOMSLoginInfo? LoginInfo { get { return _getLoginInfoFunc?.Invoke(); } }

        /// <summary>
        /// Implement SingletonBase method.
        /// </summary>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Inject API config getter method.
        /// </summary>
        /// <param name="func"></param>
        public void InjectAPIConfigFunc(Func<TalmeroOMSApiConfig> func)
        {
            _getAPIConfigFunc = func;
        }

        /// <summary>
        /// Inject Login info getter method.
        /// </summary>
        /// <param name="func"></param>
        public void InjectLoginInfoFunc(Func<TalmeroOMSLoginInfo?> func)
        {
            _getLoginInfoFunc = func;
        }

        /// <summary>
        /// Token이 잘못되었는지 여부. WWW_AUTHENTICATE 값은 항상 Header에 존재하기 때문에 사용하지 않는다. HEADER_NOT_FOUND는 추가한다
        /// </summary>
        private bool IsTokenError(OMSRestResult result)
        {
            // 백엔드, 프론트의 token error 타입을 확인했으나 Expired token, Invalid token, Invalid token type, Authorization header not found만 체크한다.
            return result == OMSRestResult.EXPIRED_TOKEN ||
                result == OMSRestResult.INVALID_TOKEN ||
                result == OMSRestResult.INVALID_TOKEN_TYPE ||
                result == OMSRestResult.AUTHORIZATION_HEADER_NOT_FOUND ||
                result == OMSRestResult.HEADER_NOT_FOUND;
        }


        /// <summary>
        /// Refersh token 갱신 실패 경우 중에 리턴값으로 종료처리 할까?.
        /// Success, ServerError는 false로 리턴하여 재시도하고, Fail, Cancel은 true로 리턴하여 종료한다.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private bool BreakToAutoRefresh(AutoRefreshState state)
        {
            // Success keeps the caller looping: the failed request is resent with the new token,
            // and that attempt still counts against the caller's retry budget.
            if (state == AutoRefreshState.Success)
            {
                return false;
            }

            // Logged for every state other than Success, including ServerError, which still lets
            // the caller continue.
            TalmeroDebug.LogError($"Auto token refresh failed: {state}");

            if (state == AutoRefreshState.ServerError)
                return false;

            // Fail and Cancel end the caller's loop at once, and the caller returns the error of
            // the request that triggered the refresh.
            return true;
        }

        /// <summary>
        /// Automatically refresh access token using refresh token.
        /// If refresh token is invalid and requestLoginFunc is not set, try to login using exchange code.
        /// Otherwise, call requestLoginFunc defined by developer.
        /// 1. Token이 만료 or 유효하지 않음 -> Refresh 
        ///   1.1 Refresh token 제대로 왔음
        ///   1.2. Refresh token 유효하지 않음     
        ///     1.2.1 requestLoginFunc 없음 -> Exchange code로 로그인 시도 (Exchange code 없으면 Cancel)
        ///         로그인 성공 -> Success
        ///         로그인 실패 -> Fail
        ///     1.2.2 requestLoginFunc 있음 -> requestLoginFunc 호출해서 로그인 처리 요청.
        ///       요청 성공 -> Success
        ///       요청 실패 -> Cancel
        /// </summary>
        /// <param name="lastError"></param>
        /// <returns></returns>
        private async UniTask<AutoRefreshState> AutoTokenRefresh(OMSRestResult lastError)
        {
            TalmeroDebug.Log($"AutoTokenRefresh called with error: {lastError}");
            // With a stored refresh token, renewal is tried first; with none, control goes
            // straight to the login fallback below. This runs for any failed request, not only
            // token errors, and lastError is only logged.
            if (!string.IsNullOrEmpty(LoginInfo.refreshToken))
            {
                string url = APIConfig.RefreshTokenEndPoint; 
                // Uses AutoLoginRetryCount, which is separate from ApiRetryCount. Each non-token
                // error uses one try, while a token error stops at once. Example: a count of 3 and
                // three network errors give three refresh calls, then control falls through to
                // login instead of returning.
                int retry = APIConfig.AutoLoginRetryCount;
                JObject bodyData = new JObject
                {
                    ["refreshToken"] = LoginInfo.refreshToken
                };
                // --- refreshToken으로 토큰 재발급
                while (retry > 0)
                {
                    // The refresh token goes both as an argument and inside bodyData. bodyData
                    // keeps the value read before the loop.
                    var (error, body) = await TalmeroOMSNetworkHandler.Instance.RefreshAccessTokenAsync(url, LoginInfo.refreshToken, bodyData);
                    if (error == OMSRestResult.Success)
                    {
                        // Both new tokens are read from the nested result object and replace the
                        // stored pair, so the next request and any later refresh use them.
                        string newAccessToken = body!["result"]["accessToken"]!.ToString();
                        string newRefreshToken = body!["result"]["refreshToken"]!.ToString();

                        LoginInfo.accessToken = newAccessToken;
                        LoginInfo.refreshToken = newRefreshToken;

                        // Success
                        return AutoRefreshState.Success;
                    }
                    else if (IsTokenError(error))
                    {
                        // refreshToken도 만료 → 다음 단계로 (Login이나 지연 처리)
                        TalmeroDebug.LogWarning("Refresh token is expired or invalid.");
                        // A rejected refresh token is not retried; leaving the loop here sends
                        // control to the login fallback.
                        break;
                    }
                    else
                    {
                        retry--;
                    }
                }
            }

            // Reached after a rejected refresh token, after exhausted refresh tries, or when no
            // refresh token exists. Without requestLoginFunc, the stored exchange code is the only
            // way back in.
            if (requestLoginFunc == null)
            // --- refreshToken도 유효하지 않으면 저장된 code로 로그인 시도.
            {
                // With no exchange code, login cannot proceed without user input, so Cancel makes
                // the caller stop.
                if (string.IsNullOrEmpty(LoginInfo.exchangeCode))
                {
                    // --- 사용자의 로그인 요청 취소 (UI 가 없는 앱 등에서 작동)
                    return AutoRefreshState.Cancel;
                }

                // 로그인 시도
                OMSRestResult loginResult = await LoginAsync();
                // LoginAsync has already stored the new tokens in LoginInfo, so Success lets the
                // caller resend its request with them.
                if (loginResult == OMSRestResult.Success)
                {
                    return AutoRefreshState.Success;
                }
                else
                {
                    TalmeroDebug.LogError($"Auto login failed: {loginResult}");
                    return AutoRefreshState.Fail;
                }
            }
            else
            // --- requestLoginFunc가 있을 경우 사용자에게 로그인 요청
            {
                // Hands login to the host app, whose bool maps true to Success and false to
                // Cancel. Nothing here stores tokens after this call, so the resent request uses
                // whatever LoginInfo holds by then.
                bool requestLoginResult = await requestLoginFunc();
                if (!requestLoginResult)
                    return AutoRefreshState.Cancel;
                else
                    return AutoRefreshState.Success;
            }

        }


        /// <summary>
        /// 보건소 교환코드 정보로 login api 요청.
        /// 로그인 정보는 user data 에서 불러옴. 
        /// </summary>
        /// <returns></returns>
        public async UniTask<OMSRestResult> LoginAsync()
        {
            // Exchanges the stored code for tokens. Unlike the other API methods, it does not call
            // AutoTokenRefresh on failure, so a failed login cannot start another login through
            // the refresh path. Each non-Success result just uses one ApiRetryCount attempt.
            string exchangeCode = LoginInfo.exchangeCode;
            int retry = APIConfig.ApiRetryCount;
            // Checked before any request is made: an empty code returns INVALID_EXCHANGE_TOKEN
            // without contacting the server.
            if (string.IsNullOrEmpty(exchangeCode))
            {
                return OMSRestResult.INVALID_EXCHANGE_TOKEN;
            }

            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.LoginAsync(APIConfig.ExchangeTokenEndPoint, exchangeCode);
                lastResult = result;
                // Any non-Success result, token-related or not, is retried the same way until the
                // count runs out.
                if (result == OMSRestResult.Success)
                {
                    try
                    {
                        // 로그인 정보 저장
                        LoginInfo.refreshToken = body!["refreshToken"]!.ToString();
                        // Tokens sit at the top level of this response, not under result as in the
                        // refresh response. The exchange code is consumed only after both tokens
                        // are stored; a missing field throws first and leaves the code available
                        // for a later attempt.
                        LoginInfo.accessToken = body!["accessToken"]!.ToString();
                        // 교환코드 삭제
                        LoginInfo.ConsumeExchangeCode();
                        return result;
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Login response parsing error: {ex}");
                        // A malformed success body is not retried; PARSE_ERROR is returned at
                        // once.
                        return OMSRestResult.PARSE_ERROR;
                    }
                }
                retry--;
            }
            // Returns the last server result once all attempts fail. UNKNOWN_ERROR appears only
            // when ApiRetryCount is zero or less and no request was sent.
            return lastResult;
        }

        /// <summary>
        /// S3 등의 presigned url에 파일 전송을 요청하는 함수.
        /// </summary>
        /// <param name="uploadURL"></param>
        /// <param name="data"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        private async UniTask<(OMSRestResult, JObject?)> UploadPresignedURLAsync(string uploadURL, byte[] data, IProgress<float>? progress = null)
        {
            // PUTs raw bytes to a presigned storage URL. It uses the same retry loop as the other
            // calls, so a failed PUT still goes through AutoTokenRefresh even though no access
            // token is passed to this request.
            int retry = APIConfig.ApiRetryCount;
            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            JObject? lastBody = null;

            while (retry > 0)
            {
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.UploadPresignedURL(uploadURL, data, progress);
                lastResult = result;
                lastBody = body;
                if (result == OMSRestResult.Success)
                {
                    return (result, body);
                }
                else
                {
                    // Every failed PUT triggers token recovery. Success or ServerError use one
                    // attempt and resend the same bytes; Fail or Cancel stop the loop.
                    AutoRefreshState autoRefreshState = await AutoTokenRefresh(result);
                    if (BreakToAutoRefresh(autoRefreshState))
                    {
                        // Fail, Cancel
                        break;
                    }
                    else
                    {
                        // Success, ServerError
                        retry--;
                    }
                }
            }
            // The last body is returned with a failure too, but UploadCaseFileAsync reads ETag
            // from it only on Success.
            return (lastResult, lastBody);
        }


        /// <summary>
        /// 특정 증례의 상세정보를 받아오는 API.
        /// </summary>
        /// <param name="prescriptionId"></param>
        /// <returns></returns>
        public async UniTask<(OMSRestResult, OMSPatientInfo?, OMSCaseInfo?)> GetCaseDetailAsync(string prescriptionId)
        {
            // prescriptionId is concatenated into the path without escaping.
            string url = APIConfig.ApiBase + "/prescriptions/" + prescriptionId + "/application-detail";
            int retry = APIConfig.ApiRetryCount;
            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.GetPatientAsync(url, LoginInfo.accessToken);
                lastResult = result;
                if (result == OMSRestResult.Success)
                {
                    try
                    {
                        // Turning the body into patient and case objects is delegated. Any
                        // exception it throws becomes PARSE_ERROR without a retry, and the raw
                        // body is logged.
                        var (patientInfo, caseInfo) = TalmeroOMSNetworkUtils.ConvertToPatient(body!);
                        return (result, patientInfo, caseInfo);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get pateint info response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (OMSRestResult.PARSE_ERROR, null, null);
                    }
                }
                else
                {
                    // Example: with ApiRetryCount 3, a request that keeps failing while refresh
                    // keeps succeeding is sent three times, AutoTokenRefresh runs three times, and
                    // then the last error is returned.
                    AutoRefreshState autoRefreshState = await AutoTokenRefresh(result);
                    if (BreakToAutoRefresh(autoRefreshState))
                    {
                        break;
                    }
                    else
                    {
                        retry--;
                    }
                }
            }
            // Reached when retries run out or token recovery ends in Fail or Cancel; both info
            // objects are then null.
            return (lastResult, null, null);
        }

        /// <summary>
        /// 건강보험청구파일(.wk) 다운로드하는 함수.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="downloadPath"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public async UniTask<OMSRestResult> DownloadCaseFileAsync(OMSFileInfo fileInfo,
            string downloadPath,
            IProgress<float>? progress = null)
        {
            // Any existing file at the target is deleted before anything else, so a failed
            // download afterwards leaves no old copy. If the delete fails, no request is made.
            if (File.Exists(downloadPath))
            {
                try
                { File.Delete(downloadPath); }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[DownloadCaseFilesAsync] file already exsist, but remove file failed: {ex}");
                    return OMSRestResult.DOWNLOAD_FILE_FAILED;
                }
            }
            // Only CaseServerID is validated here; the presigned URL lookup builds its query from
            // FileServerID.
            if (string.IsNullOrEmpty(fileInfo.CaseServerID))
            {
                TalmeroDebug.LogError($"[DownloadCaseFilesAsync] fileInfo.PatientServerID or fileInfo.CaseServerID is null or empty.");
                return OMSRestResult.INVALID_PARAMETER;
            }

            // 1. request download presigned url
            (OMSRestResult getPresignedUrlReuslt, string? downloadUrl) = await GetDownloadPresignedUrlAsync(fileInfo, downloadPath);
            // A PARSE_ERROR or exhausted retries from the URL request are passed through
            // unchanged.
            if (getPresignedUrlReuslt != OMSRestResult.Success)
            {
                TalmeroDebug.LogError($"[DownloadCaseFilesAsync] GetDownloadPresignedUrlAsync failed: {getPresignedUrlReuslt}");
                return getPresignedUrlReuslt;
            }

            // 2. downloadPath에 경로가 존재하는지 확인
            string? dirPath = System.IO.Path.GetDirectoryName(downloadPath);
            // Missing parent folders are created. A creation failure returns
            // DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND rather than throwing.
            if (!Directory.Exists(dirPath))
            {
                try
                {
                    Directory.CreateDirectory(dirPath!);
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[DownloadCaseFilesAsync] Create directory failed: {ex}");
                    return OMSRestResult.DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND;
                }
            }
            // The download itself is not wrapped in the retry or token recovery loop here; its
            // result is returned directly.
            return await TalmeroOMSNetworkHandler.Instance.DownloadFile(downloadUrl!, downloadPath, progress);
        }

        /// <summary>
        /// 다운로드 presigned url 요청.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="downloadPath"></param>
        /// <returns></returns>
        private async UniTask<(OMSRestResult, string?)> GetDownloadPresignedUrlAsync(OMSFileInfo fileInfo, string downloadPath)
        {
            // The file is selected by FileServerID in the query string.
            string url = APIConfig.ApiBase + "/files/download?fileId=" + fileInfo.FileServerID;
            int retry = APIConfig.ApiRetryCount;
            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.GetDownloadPresignedUrlAsync(url, LoginInfo.accessToken);
                lastResult = result;
                if (result == OMSRestResult.Success)
                {
                    // 성공 시 presigned url 반환
                    try
                    {
                        // result must be a JSON array, or the cast throws and becomes PARSE_ERROR.
                        // Only the first element's downloadUrl is returned.
                        foreach (var content in (JArray)body!["result"])
                        {
                            string downloadUrl = content!["downloadUrl"]!.ToString();
                            return (result, downloadUrl);
                        }

                        // An empty result array still reports Success, with a null URL.
                        return (result, null);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (OMSRestResult.PARSE_ERROR, null);
                    }
                }
                else
                {
                    // 에러 처리
                    AutoRefreshState autoRefreshState = await AutoTokenRefresh(result);
                    if (BreakToAutoRefresh(autoRefreshState))
                    {
                        break;
                    }
                    else
                    {
                        // Success
                        retry--;
                    }
                }
            }
            return (lastResult, null);
        }

        /// <summary>
        /// 청구파일 업로드 함수
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="filePath"></param>
        /// <param name="prescriptionId"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public async UniTask<(OMSRestResult, OMSFileInfo?)> UploadCaseFileAsync(OMSFileInfo fileInfo,
            string filePath,
            string prescriptionId,
            IProgress<float>? progress = null)
        {
            // 1. Initial
            (OMSRestResult initResult,
                string? uploadId,
                string? objectKey,
                string? fileId)
                = await PostFileUploadInitializeAsync(fileInfo, filePath);
            // An init failure aborts before the file is read. uploadId, objectKey and fileId from
            // init are passed to every later step.
            if (initResult != OMSRestResult.Success)
            {
                TalmeroDebug.LogError($"[UploadCaseFileAsync] PostFileUploadInitialAsync failed: {initResult}");
                return (initResult, null);
            }
            // 1048576 bytes is 1024 × 1024, so the threshold passed to SplitFile is 20 × 1048576 =
            // 20971520 bytes.
            int MB = 1048576;
            int multipartThreshold = 20 * MB;
            // SplitFile returns every part as a byte array, so the whole file is in memory before
            // the first part is sent.
            List<byte[]> filePartDatas = TalmeroNetworkUtils.SplitFile(filePath, multipartThreshold);
            List<KeyValuePair<int, string>> eTagList = new List<KeyValuePair<int, string>>();
            // Parts are handled one at a time in order, and each gets its own presigned URL just
            // before its PUT.
            for (int i = 0; i < filePartDatas.Count; i++)
            {
                // Part numbers start at 1. The same number is used in the presigned URL request
                // and as the ETag key sent on completion.
                int part_id = i + 1;
                byte[] data = filePartDatas[i];

                // 2. Get upload presigned URLs
                var (preSignedUrlResult, uploadPresignedUrl)
                    = await GetUploadPresignedURLAsync(fileInfo, uploadId!, part_id, objectKey!, fileId!);
                if (preSignedUrlResult != OMSRestResult.Success)
                {
                    TalmeroDebug.LogError($"[UploadCaseFileAsync] GetUploadPresignedURLAsync failed: {preSignedUrlResult}");
                    return (preSignedUrlResult, null);
                }

                // 3. Upload file
                IProgress<float>? partProgress = progress == null ? null : new Progress<float>((float p) =>
                {
                    // part_id is declared inside the loop, so each callback sees its own part.
                    // Each part covers an equal share of the range: with 3 parts, part 2 at p =
                    // 0.5 reports 1/3 + 0.5/3 = 0.5.
                    float overallProgress = (float)(part_id - 1) / filePartDatas.Count;
                    progress.Report(overallProgress + p / filePartDatas.Count);
                });
                if (preSignedUrlResult == OMSRestResult.Success)
                {
                    var (putResult, body) = await UploadPresignedURLAsync(uploadPresignedUrl!, data, partProgress);
                    if (putResult == OMSRestResult.Success)
                    {
                        try
                        {
                            // The ETag comes from the PUT response body. If it is missing,
                            // ToString throws and the upload returns PARSE_ERROR.
                            var eTag = body?["ETag"];
                            eTagList.Add(new KeyValuePair<int, string>(part_id, eTag!.ToString()));
                        }
                        catch
                        {
                            TalmeroDebug.LogError($"[UploadCaseFileAsync] Get ETag from upload response failed. Response: {body}");
                            return (OMSRestResult.PARSE_ERROR, null);
                        }
                    }
                }
            }
            // A failed PUT adds no ETag but does not stop the loop, so the remaining parts are
            // still uploaded. The count mismatch then returns PUT_FILE_FAILED; for example, 3
            // parts with part 2 failing leave 2 ETags.
            if (eTagList.Count != filePartDatas.Count)
            {
                return (OMSRestResult.PUT_FILE_FAILED, null);
            }
            // 4. Request each file ETag for upload verification.
            var (finishResult, fInfo) = await PostFileUploadFinishAsync(fileInfo, uploadId!, filePath, eTagList, objectKey!, fileId!);
            if (finishResult != OMSRestResult.Success)
            {
                TalmeroDebug.LogError($"[UploadCaseFileAsync] PostFileUploadFinishAsync failed: {finishResult}");
                return (finishResult, null);
            }
            // The completion step returns only the server file id, so the caller's metadata is
            // copied onto the new object.
            fInfo!.OrganizationServerID = fileInfo.OrganizationServerID;
            fInfo.PatientServerID = fileInfo.PatientServerID;
            fInfo.CaseServerID = fileInfo.CaseServerID;
            fInfo.FileName = fileInfo.FileName;
            fInfo.FileType = fileInfo.FileType;
            fInfo.FileHash = fileInfo.FileHash;
            string newFileId = fInfo!.FileServerID!;

            // update server file version info for the specific prescription
            var workingFileUpdateResult = await WorkingFileUpdateToPrescription(prescriptionId, newFileId);
            // The upload is reported as failed if the prescription cannot be pointed at the new
            // file, even though completion already succeeded on the server.
            if (workingFileUpdateResult != OMSRestResult.Success)
            {
                TalmeroDebug.LogError($"[UploadCaseFileAsync] WorkingFileUpdateToPrescription failed: {workingFileUpdateResult}");
                return (workingFileUpdateResult, null);
            }

            return (OMSRestResult.Success, fInfo);


        }

        /// <summary>
        /// 특정 증례 청구파일 버전 정보를 갱신하는 API.
        /// </summary>
        /// <param name="prescriptionId"></param>
        /// <param name="newFileId"></param>
        /// <returns></returns>
        private async UniTask<OMSRestResult> WorkingFileUpdateToPrescription(string prescriptionId, string newFileId)
        {
            // The PATCH body carries only the new fileId, and the response body is not read on
            // success.
            string url = APIConfig.ApiBase + "/prescriptions/" + prescriptionId + "/file-working";
            int retry = APIConfig.ApiRetryCount;
            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            var fileData = new JObject
            {
                ["fileId"] = newFileId
            };
            while (retry > 0)
            {
                // Failures follow the shared loop: token recovery, then either a resend or a stop
                // on Fail or Cancel.
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.PatchWorkingFileUpdateAsync(url, LoginInfo.accessToken, fileData);
                lastResult = result;
                if (result == OMSRestResult.Success)
                {
                    try
                    {
                        return result;
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return OMSRestResult.PARSE_ERROR;
                    }
                }
                else
                {
                    AutoRefreshState autoRefreshState = await AutoTokenRefresh(result);
                    if (BreakToAutoRefresh(autoRefreshState))
                    {
                        break;
                    }
                    else
                    {
                        retry--;
                    }
                }
            }
            return lastResult;
        }

        /// <summary>
        /// Upload 작업을 초기화하는 함수. (POST /files/uploads/init)
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private async UniTask<(OMSRestResult, string?, string?, string?)> PostFileUploadInitializeAsync(OMSFileInfo fileInfo, string filepath)
        {
            // Starts a multipart upload. The MIME type is fixed to application/wk, and the name
            // comes from fileInfo.FileName.
            string url = APIConfig.ApiBase + "/files/uploads/init";
            int retry = APIConfig.ApiRetryCount;
            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            var fileData = new JObject
            {
                ["name"] = fileInfo.FileName,
                ["mimeType"] = "application/wk"
            };
            while (retry > 0)
            {
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.PostUploadInitializeAsync(url, LoginInfo.accessToken, fileData);
                lastResult = result;
                if (result == OMSRestResult.Success)
                {
                    try
                    {
                        // All three ids are read from result. If any is missing, ToString throws
                        // and the whole init returns PARSE_ERROR without a retry.
                        var uploadId = body["result"]["uploadId"]!.ToString();
                        var objectKey = body["result"]["objectKey"]!.ToString();
                        var fileId = body["result"]["fileId"]!.ToString();
                        return (lastResult, uploadId, objectKey, fileId);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (OMSRestResult.PARSE_ERROR, null, null, null);
                    }
                }
                else
                {
                    AutoRefreshState autoRefreshState = await AutoTokenRefresh(result);
                    if (BreakToAutoRefresh(autoRefreshState))
                    {
                        break;
                    }
                    else
                    {
                        retry--;
                    }
                }
            }

            // Reached after exhausted retries or a Fail or Cancel from token recovery; all three
            // ids are then null.
            return (lastResult, null, null, null);
        }


        /// <summary>
        /// Upload 작업이 잘 되었는가. 서버에 ETag 파일을 하나씩 같이 보낸다.
        /// 이때 ETag 는 파일을 보낼 때 받은 S3 Response의 ETag 그대로다.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="uploadId"></param>
        /// <param name="filepath"></param>
        /// <param name="partList"></param>
        /// <param name="objectKey"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>

        private async UniTask<(OMSRestResult, OMSFileInfo?)> PostFileUploadFinishAsync(OMSFileInfo fileInfo, string uploadId, string filepath,
            List<KeyValuePair<int, string>> partList, string objectKey, string fileId)
        {
            // The fileId from init forms part of the path, while uploadId goes in the body.
            string url = APIConfig.ApiBase + "/files/" + fileId + "/uploads/complete";
            int retry = APIConfig.ApiRetryCount;
            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            var parts = new JArray();
            // parts keep the order of partList, which UploadCaseFileAsync fills in ascending part
            // number.
            foreach (var pair in partList)
            {
                var part = new JObject
                {
                    ["partNumber"] = pair.Key,
                    ["eTag"] = pair.Value
                };
                parts.Add(part);
            }
            // size is read from the file on disk at completion time, and hash is taken from
            // fileInfo as the caller supplied it.
            var fileData = new JObject
            {
                ["uploadId"] = uploadId,
                ["size"] = TalmeroNetworkUtils.GetFileSize(filepath),
                ["hash"] = fileInfo.FileHash, // "string", 청구파일 파일 해시 sha256
                ["parts"] = parts
            };
            while (retry > 0)
            {
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.PostUploadFinishAsync(url, LoginInfo.accessToken, fileData);
                lastResult = result;
                if (result == OMSRestResult.Success)
                {
                    try
                    {
                        OMSFileInfo fInfo = new OMSFileInfo();
                        // The returned object carries only FileServerID, set from the fileId
                        // argument rather than from the response body.
                        fInfo.FileServerID = fileId;
                        return (result, fInfo);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (OMSRestResult.PARSE_ERROR, null);
                    }
                }
                else
                {
                    AutoRefreshState autoRefreshState = await AutoTokenRefresh(result);
                    if (BreakToAutoRefresh(autoRefreshState))
                    {
                        break;
                    }
                    else
                    {
                        retry--;
                    }
                }
            }
            return (lastResult, null);
        }

        /// <summary>
        /// PostFileUploadInitializeAsync 의 리턴인 uploadID와 fileId, partNum을 서버에 보내서 S3 업로드에 들어갈 presignedURL을 받는다.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="uploadId"></param>
        /// <param name="partNum"></param>
        /// <param name="objectKey"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        private async UniTask<(OMSRestResult, string?)> GetUploadPresignedURLAsync(OMSFileInfo fileInfo, 
            string uploadId,
            int partNum,
            string objectKey,
            string fileId)
        {
            // uploadId and partNum go into the query string unescaped, and fileId selects the file
            // in the path.
            string url = $"{APIConfig.ApiBase}/files/{fileId}/uploads?uploadId={uploadId}&partNumber={partNum}";

            int retry = APIConfig.ApiRetryCount;
            OMSRestResult lastResult = OMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (result, body) = await TalmeroOMSNetworkHandler.Instance.GetUploadPresignedUrlAsync(url, LoginInfo.accessToken);
                lastResult = result;
                if (result == OMSRestResult.Success)
                {
                    try
                    {
                        // On success, presignedUrl is read from result. A missing field throws and
                        // becomes PARSE_ERROR without a retry.
                        var uploadPresignedUrl = body["result"]["presignedUrl"]!.ToString();
                        return (result, uploadPresignedUrl);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (OMSRestResult.PARSE_ERROR, null);
                    }
                }
                else
                {
                    AutoRefreshState autoRefreshState = await AutoTokenRefresh(result);
                    if (BreakToAutoRefresh(autoRefreshState))
                    {
                        break;
                    }
                    else
                    {
                        retry--;
                    }
                }
            }

            // Reached when retries run out or token recovery ends in Fail or Cancel;
            // UploadCaseFileAsync then aborts the whole upload.
            return (lastResult, null);
        }
    }
}
