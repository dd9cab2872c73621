/*
 * Wraps the PMS REST API for login, user profile, patients, cases and case files, plus ticket
 * creation for customer service, and returns a PMSRestResult with any parsed data. Configuration
 * and credentials are not stored here; they are pulled through two injected functions, which must
 * be set before any request method runs. Most requests run in a loop bounded by ApiRetryCount. On
 * success the JSON body is parsed into model objects. On failure AutoTokenRefresh tries to renew
 * the access token with the refresh token, then with stored credentials or the requestLoginFunc
 * callback, and BreakToAutoRefresh decides whether the loop goes on. Uploads are multipart:
 * initialize, a presigned PUT per part, then finish with the collected ETags, while customer
 * service credentials are cached in fields and refetched when a ticket post reports INVALID_TOKEN.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Cysharp.Threading.Tasks;

using Talmero.Core;


namespace Talmero.App
{
    /// <summary>
    /// Singleton instance; all request methods depend on the two functions injected after creation.
    /// </summary>
    public class TalmeroPMSApiManager : SingletonBase<TalmeroPMSApiManager>
    {
        /// <summary>
        /// When left null, AutoTokenRefresh falls back to LoginAsync with the stored email and
        /// password. When set, it is awaited instead, and a false result is treated as a cancel
        /// that stops the calling request loop.
        /// </summary>
        public Func<UniTask<bool>> requestLoginFunc = null;

        /// <summary>
        /// Supplies endpoints and retry counts. If it was never injected, APIConfig is null and the
        /// first member access in any request method throws NullReferenceException.
        /// </summary>
        private Func<TalmeroPMSApiConfig> _getAPIConfigFunc = null;
        /// <summary>
        /// Supplies the object holding email, password and tokens. Token refresh and login write
        /// new tokens onto whatever object this returns.
        /// </summary>
        private Func<TalmeroPMSLoginInfo> _getLoginInfoFunc = null;

        /// <summary>
        /// Cached customer service credentials, empty until UpdateCsCertification fills them. While
        /// they are empty, the private PostGenerateLinearTicket returns INVALID_TOKEN without
        /// sending, which makes the public overload fetch them.
        /// </summary>
        private string _customerServiceApiKey = "";
        private string _customerServiceTeamId = "";

        /// <summary>
        /// Expression-bodied, so each read invokes the injected function again rather than caching
        /// its result.
        /// </summary>
        TalmeroPMSApiConfig APIConfig => (_getAPIConfigFunc != null) ? _getAPIConfigFunc() : null;
        TalmeroPMSLoginInfo LoginInfo => (_getLoginInfoFunc != null) ? _getLoginInfoFunc() : null;

        /// <summary>
        /// Nothing is prepared here; both injected functions must be supplied through the Inject
        /// methods before any request method runs.
        /// </summary>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Can be called again to swap the config source; passing null makes APIConfig null again.
        /// </summary>
        public void InjectAPIConfigFunc(Func<TalmeroPMSApiConfig> func)
        {
            _getAPIConfigFunc = func;
        }

        /// <summary>
        /// Request loops read LoginInfo.accessToken on every attempt, so tokens written onto the
        /// returned object by refresh or login are sent on the next try.
        /// </summary>
        public void InjectLoginInfoFunc(Func<TalmeroPMSLoginInfo> func)
        {
            _getLoginInfoFunc = func;
        }

        /// <summary>
        /// True for the five results that signal a missing, expired or wrong token or auth header.
        /// Only these make AutoTokenRefresh try to renew credentials; anything else is treated as a
        /// server-side failure.
        /// </summary>
        private bool IsTokenError(PMSRestResult result)
        {
            return result == PMSRestResult.EXPIRED_TOKEN
                 || result == PMSRestResult.INVALID_TOKEN
                 || result == PMSRestResult.INVALID_TOKEN_TYPE
                 || result == PMSRestResult.AUTHORIZATION_HEADER_NOT_FOUND
                 || result == PMSRestResult.HEADER_NOT_FOUND;
        }

        /// <summary>
        /// Outcome of AutoTokenRefresh, read by BreakToAutoRefresh: Success and ServerError let the
        /// caller's retry loop continue, while Fail and Cancel end it.
        /// </summary>
        private enum AutoRefreshState
        {
            Success,
            /// <summary>
            /// Returned when the failing result was not a token error, so no refresh was attempted.
            /// </summary>
            ServerError,
            /// <summary>
            /// Returned when the fallback LoginAsync did not succeed.
            /// </summary>
            Fail,
            /// <summary>
            /// Returned when requestLoginFunc reports false.
            /// </summary>
            Cancel
        }

        /// <summary>
        /// Runs after a failed request. Step one retries the refresh endpoint up to
        /// AutoLoginRetryCount times. Step two logs in again and is reached when there is no
        /// refresh token, when the refresh was rejected as a token error, or when all refresh
        /// attempts failed with other errors. Example: AutoLoginRetryCount 2 and two network errors
        /// on refresh leave retry at 0 and fall through to login.
        /// </summary>
        private async UniTask<AutoRefreshState> AutoTokenRefresh(PMSRestResult lastError)
        {
            // Non-token failures skip all refreshing, and the caller keeps retrying the same
            // request.
            if (!IsTokenError(lastError))
                return AutoRefreshState.ServerError;

            // 1. Refresh access token.
            if (!string.IsNullOrEmpty(LoginInfo.refreshToken))
            {
                string url = APIConfig.RefreshEndPoint;

                // If AutoLoginRetryCount is zero or less, the loop body never runs and control
                // goes straight to the login step.
                int retry = APIConfig.AutoLoginRetryCount;
                while (retry > 0)
                {
                    // The refresh token is read from LoginInfo again on each attempt.
                    var (result, body) = await TalmeroPMSNetworkHandler.Instance.RefreshAccessTokenAsync(url, LoginInfo.refreshToken);
                    if (result == PMSRestResult.Success)
                    {
                        // Only the access token is replaced; the refresh token is kept. This
                        // method has no catch, so an exception while reading result.accessToken
                        // reaches the calling API method.
                        var accessToken = body["result"]["accessToken"].ToString();
                        LoginInfo.accessToken = accessToken;

                        return AutoRefreshState.Success;
                    }
                    else if (IsTokenError(result))
                    {
                        // A rejected refresh token is not retried, so the loop stops and the login
                        // step below runs.
                        TalmeroDebug.LogWarning($"Refresh token is expired or invalid.");
                        break;
                    } 

                    // Other errors, such as network failures, use up one refresh attempt.
                    retry--;
                }
            }

            // 2. Use saved refresh token to login failed, call callback to request user login again.
            if (requestLoginFunc == null)
            {
                // Without a callback, the stored email and password are used, and LoginAsync
                // writes both tokens on success.
                PMSRestResult loginResult = await LoginAsync();
                if (loginResult == PMSRestResult.Success)
                    return AutoRefreshState.Success;
                
                TalmeroDebug.LogError($"Auto login failed: {loginResult}");
                return AutoRefreshState.Fail;
            }
            

            // With a callback set, only the callback decides the outcome. The caller's next
            // attempt reads LoginInfo.accessToken again, so whatever token the callback leaves
            // there is sent.
            var loginSucceess = await requestLoginFunc();
            if (!loginSucceess)
                return AutoRefreshState.Cancel;

            return AutoRefreshState.Success;
        }

        /// <summary>
        /// Logs in with the email and password from LoginInfo, retrying any non-success result up
        /// to ApiRetryCount times with no token refresh. Returns the last request result, or
        /// UNKNOWN_ERROR when ApiRetryCount is zero or less. Also used by AutoTokenRefresh as its
        /// fallback.
        /// </summary>
        public async UniTask<PMSRestResult> LoginAsync()
        {
            // Credentials are read once, before the loop, so all attempts send the same pair.
            string email = LoginInfo.email;
            string password = LoginInfo.password;

            int retry = APIConfig.ApiRetryCount;
            PMSRestResult result = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.LoginAsync(APIConfig.LoginEndPoint, email, password);
                result = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        // Unlike the other endpoints, both tokens are read from the top level of
                        // the body, not under result.
                        LoginInfo.refreshToken = body["refreshToken"].ToString();
                        LoginInfo.accessToken = body["accessToken"].ToString();
                        return result;
                    }
                    catch (Exception ex) 
                    { 
                        TalmeroDebug.LogError($"Login response parsing error: {ex}");
                        return PMSRestResult.PARSE_ERROR;
                    }
                    
                }

                // Any failure, including wrong credentials, consumes an attempt and is retried.
                retry--;
            }

            return result;
        }

        /// <summary>
        /// Decides whether a request loop stops after AutoTokenRefresh, returning true only for
        /// Fail and Cancel. ServerError returns false, so a non-token failure is retried until
        /// ApiRetryCount runs out, and it is still logged. Example: ApiRetryCount 3 with a
        /// non-token error each time gives three requests and three log lines.
        /// </summary>
        private bool BreakToAutoRefresh(AutoRefreshState state)
        {
            if (state == AutoRefreshState.Success)
                return false;

            TalmeroDebug.LogError($"Auto token refresh failed: {state}");

            if (state == AutoRefreshState.ServerError)
                return false;

            return true;
        }

        /// <summary>
        /// Fetches the profile with the current access token. On a token error the token is renewed
        /// and the request repeated, and each renewal also uses up one attempt. Example: with
        /// ApiRetryCount 2, the first call gets EXPIRED_TOKEN, the refresh succeeds, retry drops to
        /// 1, and the second call uses the new token.
        /// </summary>
        public async UniTask<(PMSRestResult, PMSUserInfo)> GetUserProfileAsync()
        {
            int retry = APIConfig.ApiRetryCount;
            // Stays UNKNOWN_ERROR only if the loop never runs. Otherwise it ends as the last
            // request result, including when the loop is left through BreakToAutoRefresh.
            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;

            
            while (retry > 0)
            {
                // LoginInfo.accessToken is read inside the loop, so a token renewed by
                // AutoTokenRefresh is sent on the next attempt.
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.GetUserProfileAsync(APIConfig.ProfileEndPoint, LoginInfo.accessToken);
                lastResult = requestResult;
                if (requestResult == PMSRestResult.Success)
                {

                    var profile = new PMSUserInfo();
                    try
                    {
                        // A missing result object or key makes this indexer chain throw, and the
                        // catch turns that into PARSE_ERROR instead of a retry.
                        profile.email = body["result"]["email"].ToString();
                        profile.userName = body["result"]["name"].ToString();
                        return (requestResult, profile);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get user profile response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                // Runs for every non-success result, not only token errors; AutoTokenRefresh
                // itself returns ServerError for the non-token ones.
                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        /// <summary>
        /// Returns all patients grouped by organization, as pairs of organization info and its
        /// patient list, using the same retry and token refresh pattern as GetUserProfileAsync.
        /// </summary>
        public async UniTask<(PMSRestResult, List<(PMSWebOrganizationInfo, List<PMSWebPatientInfo>)>)> GetPatientsAsync()
        {

            string url = APIConfig.ApiBase + "/patients";
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.GetPatientsAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;


                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        // Any exception from the conversion is reported as PARSE_ERROR with the
                        // raw body logged, and the request is not repeated.
                        List<(PMSWebOrganizationInfo, List<PMSWebPatientInfo>)> organizationPatientInfos = TalmeroPMSNetworkUtils.ConvertToPatientList(body);
                        return (requestResult, organizationPatientInfos);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get patients response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        /// <summary>
        /// Fetches one patient, whose server id is placed into the path as given, with the same
        /// retry and refresh handling.
        /// </summary>
        public async UniTask<(PMSRestResult, PMSWebPatientInfo)> GetPatientAsync(string patientServerId)
        {
            string url = APIConfig.ApiBase + $"/patients/{patientServerId}";
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.GetPatientAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        PMSWebPatientInfo patientInfo = TalmeroPMSNetworkUtils.ConvertToPatient(body);
                        return (requestResult, patientInfo);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get pateint info response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }


        /// <summary>
        /// POST new patient information to server.
        /// </summary>
        /// <param name="patientInfo">
        /// Patient information of IPatientInfo. Must include SN, name, gender, server-type organization ID, and birthdate.
        /// </param>
        /// <returns> Request result, patient data of created patient, created id, createdAt, updatedAt</returns>
        public async UniTask<(PMSRestResult, PMSWebPatientInfo)> PostPatientAsync(IPatientInfo patientInfo)
        {
            // The request body is built once outside the loop and resent unchanged on every
            // attempt.
            string url = APIConfig.ApiBase + $"/patients";
            int retry = APIConfig.ApiRetryCount;

            JObject postData = new JObject();
            postData["serialNumber"] = patientInfo.SerialNumber;
            postData["name"] = patientInfo.Name;
            postData["gender"] = patientInfo.Gender;
            // BirthDate.Value throws InvalidOperationException when the birth date is null. This
            // happens before any request and is not caught here.
            postData["birthdate"] = TalmeroPMSNetworkUtils.ConvertToServerTime(patientInfo.BirthDate.Value, false);
            // The organization is sent in the body here, while PatchPatientAsync sends only name,
            // gender and birthdate.
            postData["organizationId"] = patientInfo.OrganizationServerID;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.PostPatientAsync(url, LoginInfo.accessToken, postData);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        // The result echoes the caller's input except for the server id and the
                        // two timestamps, which come from the response converted to local time; a
                        // missing result object gives PARSE_ERROR.
                        PMSWebPatientInfo patient = new PMSWebPatientInfo();
                        patient.SerialNumber = patientInfo.SerialNumber;
                        patient.Name = patientInfo.Name;
                        patient.Gender = patientInfo.Gender;
                        patient.BirthDate = patientInfo.BirthDate;
                        patient.OrganizationServerID = patientInfo.OrganizationServerID;
                        patient.PatientServerID = (string)body["result"]["id"];
                        patient.CreatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["createdAt"], true);
                        patient.UpdatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["updatedAt"], true);

                        return (requestResult, patient);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Post patient info response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        /// <summary>
        /// Updates name, gender and birthdate of an existing patient. Only a null PatientServerID
        /// is rejected up front, with INVALID_PARAMETER and no request. The returned object keeps
        /// every input field, including CreatedAt, and takes only UpdatedAt from the server.
        /// </summary>
        public async UniTask<(PMSRestResult, PMSWebPatientInfo)> PatchPatientAsync(IPatientInfo patientInfo)
        {
            if (patientInfo.PatientServerID == null)
            {
               return (PMSRestResult.INVALID_PARAMETER, null);
            }

            string url = APIConfig.ApiBase + $"/patients/{patientInfo.PatientServerID}";
            int retry = APIConfig.ApiRetryCount;

            JObject postData = new JObject();
            postData["name"] = patientInfo.Name;
            postData["gender"] = patientInfo.Gender;
            // As in PostPatientAsync, a null BirthDate throws before any request is made.
            postData["birthdate"] = TalmeroPMSNetworkUtils.ConvertToServerTime(patientInfo.BirthDate.Value, false);

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.PatchPatientAsync(url, LoginInfo.accessToken, postData);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        PMSWebPatientInfo patient = new PMSWebPatientInfo();
                        patient.SerialNumber = patientInfo.SerialNumber;
                        patient.Name = patientInfo.Name;
                        patient.Gender = patientInfo.Gender;
                        patient.BirthDate = patientInfo.BirthDate;
                        patient.OrganizationServerID = patientInfo.OrganizationServerID;
                        patient.PatientServerID = patientInfo.PatientServerID;
                        patient.CreatedAt = patientInfo.CreatedAt;
                        // Only updatedAt is read from the response; a missing result object gives
                        // PARSE_ERROR.
                        patient.UpdatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["updatedAt"], true);

                        return (requestResult, patient);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get patients response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        /// <summary>
        /// Deletes by PatientServerID with no local check of the id. Success returns at once; other
        /// results go through the refresh and retry loop, and the last one is returned. The
        /// response body is not read.
        /// </summary>
        public async UniTask<PMSRestResult> DeletePatientAsync(IPatientInfo patientInfo)
        {
            string url = APIConfig.ApiBase + $"/patients/{patientInfo.PatientServerID}";
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.DeletePatientAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                    return requestResult;

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return lastResult;
        }


        /// <summary>
        /// POST new case information to server.
        /// </summary>
        /// <param name="caseInfo">
        /// Case information of ICaseInfo. Must include patient server id, note, organization server id, treatment date.
        /// </param>
        /// <returns> Request result, case data of created case, created id, createdAt, updatedAt</returns>
        public async UniTask<(PMSRestResult, PMSWebCaseInfo)> PostCasesAsync(ICaseInfo caseInfo)
        {
            // The case is created under its patient's path. Only note and treatment date are sent
            // in the body, and the organization server id is kept locally for the returned object.
            string url = APIConfig.ApiBase + $"/patients/{caseInfo.PatientServerID}/cases";

            JObject caseData = new JObject();
            caseData["note"] = caseInfo.Note;
            // TreatmentDate.Value throws InvalidOperationException for a null date before any
            // request is made.
            caseData["treatmentDate"] = TalmeroPMSNetworkUtils.ConvertToServerTime(caseInfo.TreatmentDate.Value, true);


            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.PostCaseAsync(url, LoginInfo.accessToken, caseData);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        PMSWebCaseInfo postCase = new PMSWebCaseInfo();
                        postCase.OrganizationServerID = caseInfo.OrganizationServerID;
                        postCase.PatientServerID = caseInfo.PatientServerID;
                        // Unlike the patient methods, the note and treatment date are read back
                        // from the server response rather than copied from the input.
                        postCase.CaseServerID = (string)body["result"]["id"];
                        postCase.Note = (string)body["result"]["note"];
                        postCase.TreatmentDate = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["treatmentDate"], true);
                        postCase.CreatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["createdAt"], true);
                        postCase.UpdatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["updatedAt"], true);

                        return (requestResult, postCase);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Post case info response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        public async UniTask<(PMSRestResult, PMSWebCaseInfo)> PatchCasesAsync(ICaseInfo caseInfo)
        {
            // Both null and empty case ids are rejected with INVALID_PARAMETER before the URL is
            // built.
            if (string.IsNullOrEmpty(caseInfo.CaseServerID))
            {
                return (PMSRestResult.INVALID_PARAMETER, null);
            }

            string url = APIConfig.ApiBase + $"/patients/{caseInfo.PatientServerID}/cases/{caseInfo.CaseServerID}";

            JObject caseData = new JObject();
            caseData["note"] = caseInfo.Note;
            caseData["treatmentDate"] = TalmeroPMSNetworkUtils.ConvertToServerTime(caseInfo.TreatmentDate.Value, true);

            int retry = APIConfig.ApiRetryCount;
            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.PatchCaseAsync(url, LoginInfo.accessToken, caseData);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        PMSWebCaseInfo patchCase = new PMSWebCaseInfo();
                        patchCase.OrganizationServerID = caseInfo.OrganizationServerID;
                        patchCase.PatientServerID = caseInfo.PatientServerID;
                        patchCase.CaseServerID = caseInfo.CaseServerID;
                        // Note, treatment date, CreatedAt and Files come from the input; only
                        // UpdatedAt is taken from the response.
                        patchCase.Note = caseInfo.Note;
                        patchCase.TreatmentDate = caseInfo.TreatmentDate;
                        patchCase.CreatedAt = caseInfo.CreatedAt;
                        patchCase.UpdatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["updatedAt"], true);
                        patchCase.Files = caseInfo.Files;

                        return (requestResult, patchCase);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Patch case info response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        /// <summary>
        /// Deletes one case. Neither id is checked locally, so the URL is built from whatever
        /// values the case holds.
        /// </summary>
        public async UniTask<PMSRestResult> DeleteCaseAsync(ICaseInfo caseInfo)
        {

            // baseUrl/patients/{patientId}/cases/{caseId}
            string url = APIConfig.ApiBase + $"/patients/{caseInfo.PatientServerID}/cases/{caseInfo.CaseServerID}";

            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.DeleteCaseAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                    return requestResult;

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return lastResult;
        }

        /// <summary>
        /// Order matters. Any existing file at downloadPath is deleted first, then the ids are
        /// checked, then a presigned URL is fetched with the usual token handling. Next the target
        /// directory is created if needed, and finally the handler downloads from the presigned
        /// URL. A file that cannot be deleted ends the method with DOWNLOAD_FILE_FAILED before any
        /// request.
        /// </summary>
        public async UniTask<PMSRestResult> DownloadCaseFileAsync(IPMSFileInfo fileInfo, string downloadPath, IProgress<float> progress = null)
        {
            try
            {
                if (System.IO.File.Exists(downloadPath))
                {
                    System.IO.File.Delete(downloadPath);
                }
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[DownloadCaseFilesAsync] file already exsist, but remove file failed: {ex}");
                return PMSRestResult.DOWNLOAD_FILE_FAILED;
            }

            // Both ids are needed to build the presigned URL path; this check runs after any old
            // file has already been removed.
            if (string.IsNullOrEmpty(fileInfo.PatientServerID) || string.IsNullOrEmpty(fileInfo.CaseServerID))
            {
                TalmeroDebug.LogError("[DownloadCaseFilesAsync] fileInfo.PatientServerID or fileInfo.CaseServerID is null or empty.");
                return PMSRestResult.INVALID_PARAMETER;
            }

            // Token refresh happens inside this call; the download itself goes to the presigned
            // URL, and no access token is passed to the handler.
            var (result, downloadPresignedUrl) = await GetDownloadPresignedUrlAsync(fileInfo, downloadPath);
            if (result != PMSRestResult.Success)
            {
                TalmeroDebug.LogError($"[DownloadCaseFilesAsync] GetDownloadPresignedUrlAsync failed: {result}");
                return result;
            }

            // A failure to create the directory is reported as DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND.
            string directory = System.IO.Path.GetDirectoryName(downloadPath);
            if (!System.IO.Directory.Exists(directory))
            {

                try
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[DownloadCaseFilesAsync] Create directory failed: {ex}");
                    return PMSRestResult.DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND;
                }
            }

            // Progress reporting and the final result come from the handler unchanged.
            return await TalmeroPMSNetworkHandler.Instance.DownloadFile(downloadPresignedUrl, downloadPath, progress);
        }

        /// <summary>
        /// Builds the file path from patient, case, file type and the URL-encoded file name, and
        /// returns the result.url string from the response. DeleteFileAsync uses the same path.
        /// </summary>
        private async UniTask<(PMSRestResult, string)> GetDownloadPresignedUrlAsync(IPMSFileInfo fileInfo, string downloadPath)
        {
            string url = APIConfig.ApiBase + $"/patients/{fileInfo.PatientServerID}/cases/{fileInfo.CaseServerID}/{fileInfo.FileType}/{TalmeroNetworkUtils.URLEncoding(fileInfo.FileName)}";
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.GetDownloadPresignedUrlAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        var downloadPresignedUrl = body["result"]["url"].ToString();
                        return (requestResult, downloadPresignedUrl);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        /// <summary>
        /// Multipart upload in three phases. PostFileUploadInitializeAsync obtains an upload id.
        /// Each chunk is then sent to its own presigned URL and its ETag collected. Finally
        /// PostFileUploadFinishAsync commits the parts, so upload id, part numbers and ETags must
        /// line up across the phases.
        /// </summary>
        public async UniTask<(PMSRestResult, PMSWebFileInfo)> UploadCaseFileAsync(IPMSFileInfo fileInfo, string filePath, IProgress<float> progress = null)
        {
            // Initial upload on server and get upload id.
            var (result, uploadId) = await PostFileUploadInitializeAsync(fileInfo, filePath);
            if (result != PMSRestResult.Success)
            {
                TalmeroDebug.LogError($"[UploadCaseFileAsync] PostFileUploadInitialAsync failed: {result}");
                return (result, null);
            }


            //20MB one part
            int mbtobye = (1024 * 1024);
            // 20 * 1048576 = 20971520 bytes per chunk.
            int splitSize = 20 * mbtobye;
            // The returned list holds every chunk, so the whole file stays in memory for the
            // duration of the upload.
            List<byte[]> filePartDatas = TalmeroNetworkUtils.SplitFile(filePath, splitSize);

            // Pairs of part number and ETag in upload order, sent as partList when finishing.
            List<KeyValuePair<int, string>> eTagList = new List<KeyValuePair<int, string>>();

            for (int i = 0; i < filePartDatas.Count; i++)
            {
                // Part numbers start at 1, matching the partNumber query value and the finish
                // body.
                int part_id = i + 1;
                byte[] data = filePartDatas[i];

                // Get presigned url of part to upload data.
                var (getUploadUrlResult, url) = await GetUploadPresignedURLAsync(fileInfo, uploadId, part_id);
                if (getUploadUrlResult != PMSRestResult.Success)
                {
                    TalmeroDebug.LogError($"[UploadCaseFileAsync] GetUploadPresignedURLAsync failed: {getUploadUrlResult}");
                    return (getUploadUrlResult, null);
                }

                // Maps a part's own 0 to 1 progress into the overall range. Example: with 4 parts
                // and part 3 at 0.5, it reports 2/4 + 0.5 * 1/4 = 0.625. part_id is declared
                // inside the loop, so each closure keeps its own part number.
                var sufSize = progress == null ? null :
                    new Progress<float>(p =>
                    {
                        float prevPartUploadProgress = (float)(part_id - 1) / filePartDatas.Count;
                        progress.Report(prevPartUploadProgress + p * (1f / filePartDatas.Count));
                    });

                // Request PUT data to presigned URL.
                var (uploadResult, uploadResponse) = await UploadPresignedURLAsync(url, data, sufSize);
                // A failed PUT is not returned here. The loop goes on with later parts, and the
                // missing ETag is caught by the count check below.
                if (uploadResult == PMSRestResult.Success)
                {
                    try
                    {
                        // A null response or missing ETag makes this throw, which is reported as
                        // PARSE_ERROR.
                        var eTag = uploadResponse["ETag"];
                        eTagList.Add(new KeyValuePair<int, string>(part_id, eTag.ToString()));
                    }
                    catch
                    {
                        TalmeroDebug.LogError($"[UploadCaseFileAsync] Get ETag from upload response failed. Response: {uploadResponse}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }
            }

            //not all files were Post successful.
            if (eTagList.Count != filePartDatas.Count)
            {
                // Any part without an ETag makes the counts differ. Example: 3 parts with one
                // failed PUT gives 2 ETags and PUT_FILE_FAILED, without calling the finish
                // endpoint.
                return (PMSRestResult.PUT_FILE_FAILED, null);
            }

            // Finish file upload.
            var (finishResult, fileInfoResult) = await PostFileUploadFinishAsync(fileInfo, uploadId, filePath, eTagList);
            if (finishResult != PMSRestResult.Success)
            {
                TalmeroDebug.LogError($"[UploadCaseFileAsync] PostFileUploadFinishAsync failed: {finishResult}");
                return (finishResult, null);
            }

            // The finish response carries only timestamps, so ids, name, type and hash are copied
            // from the caller's file info.
            fileInfoResult.OrganizationServerID = fileInfo.OrganizationServerID;
            fileInfoResult.PatientServerID = fileInfo.PatientServerID;
            fileInfoResult.CaseServerID = fileInfo.CaseServerID;
            fileInfoResult.FileName = fileInfo.FileName;
            fileInfoResult.FileType = fileInfo.FileType;
            fileInfoResult.FileHash = fileInfo.FileHash;

            return (PMSRestResult.Success, fileInfoResult);
        }


        /// <summary>
        /// Opens an upload session and returns result.uploadId. It sends name, type, a MIME type
        /// derived from the file name, and the size of the file at filepath; retries resend the
        /// same body.
        /// </summary>
        private async UniTask<(PMSRestResult, string)> PostFileUploadInitializeAsync(IPMSFileInfo fileInfo, string filepath)
        {
            string url = APIConfig.ApiBase + $"/patients/{fileInfo.PatientServerID}/cases/{fileInfo.CaseServerID}/upload";
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            JObject fileData = new JObject();
            fileData["name"] = fileInfo.FileName;
            fileData["type"] = fileInfo.FileType;
            fileData["mime"] = TalmeroNetworkUtils.GetFileMIME(fileInfo.FileName);
            fileData["size"] = TalmeroNetworkUtils.GetFileSize(filepath);

            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.PostUploadInitializeAsync(url, LoginInfo.accessToken, fileData);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        var upload_id = body["result"]["uploadId"].ToString();
                        return (requestResult, upload_id);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);

        }


        /// <summary>
        /// Commits the upload. Each collected pair becomes a partNumber and eTag object in list
        /// order, sent with name, type and hash. Only createdAt and updatedAt are read back.
        /// </summary>
        private async UniTask<(PMSRestResult, PMSWebFileInfo)> PostFileUploadFinishAsync(IPMSFileInfo fileInfo, string uploadId, string filepath, List<KeyValuePair<int, string>> partList)
        {
            string url = APIConfig.ApiBase + $"/patients/{fileInfo.PatientServerID}/cases/{fileInfo.CaseServerID}/upload/{uploadId}";
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            JArray parts = new JArray();
            foreach (var part in partList)
            {
                JObject pt = new JObject();
                pt["partNumber"] = part.Key;
                pt["eTag"] = part.Value;

                parts.Add(pt);
            }

            JObject fileData = new JObject();
            fileData["name"] = fileInfo.FileName;
            fileData["type"] = fileInfo.FileType;
            fileData["hash"] = fileInfo.FileHash;
            fileData["partList"] = parts;

            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.PostUploadFinishAsync(url, LoginInfo.accessToken, fileData);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        PMSWebFileInfo returnFileInfo = new PMSWebFileInfo();
                        returnFileInfo.CreatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["createdAt"], true);
                        returnFileInfo.UpdatedAt = TalmeroPMSNetworkUtils.ConvertToLocalTime((string)body["result"]["updatedAt"], true);

                        return (requestResult, returnFileInfo);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);

        }


        /// <summary>
        /// Requests the presigned PUT URL for one part. It shares the upload/{uploadId} path with
        /// the finish call and adds name, partNumber and type as query values; the file name is
        /// URL-encoded and the type is not.
        /// </summary>
        private async UniTask<(PMSRestResult, string)> GetUploadPresignedURLAsync(IPMSFileInfo fileInfo, string uploadId, int partNum)
        {
            // fileInfo.FileName is include extension

            string url = APIConfig.ApiBase + $"/patients/{fileInfo.PatientServerID}/cases/{fileInfo.CaseServerID}/upload/{uploadId}";
            url = $"{url}?name={TalmeroNetworkUtils.URLEncoding(fileInfo.FileName)}&partNumber={partNum}&type={fileInfo.FileType}";
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.GetUploadPresignedUrlAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    try
                    {
                        var uploadPresignedUrl = body["result"]["presignedUrl"].ToString();
                        return (requestResult, uploadPresignedUrl);
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"Get download presigned url response parsing error: {ex}");
                        TalmeroDebug.LogError($"Response data: {body}");
                        return (PMSRestResult.PARSE_ERROR, null);
                    }
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, null);
        }

        /// <summary>
        /// PUTs one chunk to a presigned URL through the handler, which is given no access token.
        /// Failed attempts go through the same AutoTokenRefresh and BreakToAutoRefresh handling as
        /// the API calls. The last attempt's body is returned even on failure.
        /// </summary>
        private async UniTask<(PMSRestResult, JObject)> UploadPresignedURLAsync(string uploadURL, byte[] data, IProgress<float> progress = null)
        {
            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            JObject lastBody = null;
            while (retry > 0)
            {
                // The same data array and progress reporter are reused on every attempt.
                var (requestResult, body) = await TalmeroPMSNetworkHandler.Instance.UploadPresignedURL(uploadURL, data, progress);
                lastResult = requestResult;
                lastBody = body;

                if (requestResult == PMSRestResult.Success)
                {
                    return (requestResult, body);
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return (lastResult, lastBody);
        }

        /// <summary>
        /// Deletes one file at the path GetDownloadPresignedUrlAsync reads from. The handler
        /// returns only a result, so success leaves the loop with break and lastResult is returned.
        /// </summary>
        public async UniTask<PMSRestResult> DeleteFileAsync(IPMSFileInfo fileInfo)
        {
            // baseUrl/patients/{patientId}/cases/{caseId}/{fileType}/ {fileName}

            string url = APIConfig.ApiBase + $"/patients/{fileInfo.PatientServerID}/cases/{fileInfo.CaseServerID}/{fileInfo.FileType}/{TalmeroNetworkUtils.URLEncoding(fileInfo.FileName)}";

            int retry = APIConfig.ApiRetryCount;

            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                PMSRestResult requestResult = await TalmeroPMSNetworkHandler.Instance.DeleteFileAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                    break;

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            return lastResult;
        }


        /// <summary>
        /// Post Generate Linear Ticket
        /// </summary>
        /// <param name="description">linear ticket description</param>
        private async UniTask<PMSRestResult> PostGenerateLinearTicket(string apiKey, string teamId, string title, string description)
        {
            // A missing key or team id returns INVALID_TOKEN without sending anything, which the
            // public overload treats as a cue to fetch credentials.
            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(teamId))
            {
                return PMSRestResult.INVALID_TOKEN;
            }

            // The serverBase setting, when set, takes the place of the ticket service's address.
            string url = (string.IsNullOrEmpty(ApiSettings.ServerBase()) ? "https://api.linear.app" : ApiSettings.ServerBase()) + "/graphql";
            // GraphQL mutation creating one issue. The values travel separately in variables, so
            // title and description are never spliced into the query text.
            string graphqlQuery = @"mutation IssueCreate($input: IssueCreateInput!) {
                        issueCreate(input: $input) {
                            success
                            issue {
                                id
                                title
                            }
                        }
                    }";

            JObject variables = new JObject
            {
                ["input"] = new JObject
                {
                    ["title"] = title,
                    ["description"] = description,
                    ["teamId"] = teamId
                }
            };

            JObject jobject = new JObject
            {
                ["query"] = graphqlQuery,
                ["variables"] = variables
            };

            // The key is sent as the Authorization header value as it is, with no scheme prefix.
            var request = new TalmeroRequest
            {
                Url = url,
                JsonBody = jobject,
                Method = "POST",
                Headers = new Dictionary<string, string>
                {
                    { "Authorization", apiKey},
                    { "Content-Type", "application/json" }
                }
            };

            var response = await TalmeroNetworking.RequestAsync(request);
            // A successful transport can still carry GraphQL errors. A null body or an errors key
            // maps to INVALID_TOKEN, so the caller refreshes credentials and tries again.
            if (response.Status == TalmeroRequestStatus.Success)
            {
                var body = response.Body;
                if (body == null || body.ContainsKey("errors"))
                {
                    return PMSRestResult.INVALID_TOKEN;
                }
                else
                {
                    return PMSRestResult.Success;
                }
            }
            else // fail
            {
                // Transport failures map to REQUEST_ERROR, which the public overload returns
                // without retrying. The body is logged only when it is null or holds errors.
                var body = response.Body;
                if (body == null || body.ContainsKey("errors"))
                {
                    TalmeroDebug.LogError($"{body}");
                }
                return PMSRestResult.REQUEST_ERROR;
            }
        }

        /// <summary>
        /// Creates a ticket with the cached customer service credentials. Each INVALID_TOKEN leads
        /// to UpdateCsCertification and another attempt, up to ApiRetryCount attempts in all; any
        /// other result is returned at once. Example: with ApiRetryCount 3 and empty cached keys,
        /// attempt 1 returns INVALID_TOKEN locally, credentials are fetched, and attempt 2 posts
        /// and its result is returned.
        /// </summary>
        public async UniTask<PMSRestResult> PostGenerateLinearTicket(string title, string description)
        {
            int retry = APIConfig.ApiRetryCount;
            
            for (int i = 0; i < retry; i++)
            {
                PMSRestResult request = await PostGenerateLinearTicket(_customerServiceApiKey, _customerServiceTeamId, title, description);
                if (request == PMSRestResult.INVALID_TOKEN)
                {
                    // The update's own result is not checked; the next attempt runs with whatever
                    // values the credential fields hold.
                    await UpdateCsCertification();
                }
                else
                {
                    return request;
                }
            }

            // Reached only when every attempt returned INVALID_TOKEN, or when ApiRetryCount is
            // zero or less.
            return PMSRestResult.UNKNOWN_ERROR;
        }

        /// <summary>
        /// 取得客服系統 Api key and team id. Api key and team id will save in memory of this class.
        /// </summary>
        /// <returns> rest result, INVALID_TOKEN if api key or team id is missing, otherwise the last request result</returns>
        private async UniTask<PMSRestResult> UpdateCsCertification()
        {
            // The credentials come from the PMS API using the user's access token, so this uses
            // the same refresh and retry loop as the other calls.
            string url = APIConfig.CsInfoEndPoint;
            int retry = APIConfig.ApiRetryCount;


            PMSRestResult lastResult = PMSRestResult.UNKNOWN_ERROR;
            while (retry > 0)
            {
                var(requestResult, body) = await TalmeroPMSNetworkHandler.Instance.GetCsInfoAsync(url, LoginInfo.accessToken);
                lastResult = requestResult;

                if (requestResult == PMSRestResult.Success)
                {
                    // Null-conditional access turns a missing result, apiKey or teamId into null
                    // instead of an exception, and the fields are overwritten even then.
                    _customerServiceApiKey = body["result"]?["apiKey"]?.ToString();
                    _customerServiceTeamId = body["result"]?["teamId"]?.ToString();

                    // A successful response with incomplete data returns INVALID_TOKEN without
                    // retrying.
                    if (string.IsNullOrEmpty(_customerServiceApiKey) || string.IsNullOrEmpty(_customerServiceTeamId))
                    {
                        return PMSRestResult.INVALID_TOKEN;
                    }

                    return requestResult;
                }

                var refreshResult = await AutoTokenRefresh(requestResult);
                if (BreakToAutoRefresh(refreshResult))
                    break;

                retry--;
            }

            // Logged on every non-success exit from the loop, whether retries ran out or
            // BreakToAutoRefresh stopped it.
            TalmeroDebug.LogError($"Failed to update CS certification: {lastResult}");
            return lastResult;
        }

    }
}
