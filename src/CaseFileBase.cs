/*
 * Shared base class for moving a case's working file between local storage and one of two remote
 * services, chosen at each call by ApiSettings.ApiVariant(). The path getters build folders under
 * the app's base directory for the active variant, and the lock helpers claim a local file for
 * this process. The upload and download methods first look up the remote file record through a
 * singleton API manager, then use its SHA-256 hash to skip or stamp the transfer. Failed lookups
 * are logged through TalmeroDebug.LogError and reported as null or false; only the path getters
 * throw, for an unsupported variant.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using StringTables;

public class CaseFileBase
{
    #region 内部类型声明

    /// <summary>
    /// 提示框类型
    /// </summary>
    protected enum MessageBoxType
    {
        /// <summary>
        /// Each member's name reaches the log text, because the MessageBox helpers pass the enum
        /// value to string.Format. Renaming a member therefore changes the logged output.
        /// </summary>
        LoginFailed,
        GetFileInfoFailed,
        GetPatientListFailed,
        GetPatientInfoFailed,
        GetPrescriptionInfoFailed,
        UploadFailed,
        DownloadFailed,
        WorkingFileNotExist,
        CaseNotExist
    }
    #endregion

    #region 内部成员方法

    /// <summary>
    /// 提示
    /// </summary>
    /// <param name="msg">提示信息</param>
    public void MessageBox(string msg)
    {
        // Only writes an error log; nothing is shown to the user despite the name.
        TalmeroDebug.LogError(msg);        
    }

    /// <summary>
    /// 显示提示框
    /// </summary>
    /// <param name="type">提示类型</param>
    protected void MessageBox(MessageBoxType type, string info = "")
    {
        // A null or empty info selects the one-argument format with just the type. Otherwise type
        // is the first format argument and info the second. The Report* variants below follow the
        // same pattern and differ only in which string-table pair they use.
        if (string.IsNullOrEmpty(info))
            TalmeroDebug.LogError(string.Format(StringTable.GetString57(), type));
        else
            TalmeroDebug.LogError(string.Format(StringTable.GetString58(), type, info));
    }

    /// <summary>
    /// 显示提示框
    /// </summary>
    /// <param name="type">提示类型</param>
    protected void ReportMessageBoxError(MessageBoxType type, string info = "")
    {
        if (string.IsNullOrEmpty(info))
            TalmeroDebug.LogError(string.Format(StringTable.GetString33(), type));
        else
            TalmeroDebug.LogError(string.Format(StringTable.GetString34(), type, info));
    }

    /// <summary>
    /// 显示提示框
    /// </summary>
    /// <param name="type">提示类型</param>
    protected void ReportMessageBoxFailure(MessageBoxType type, string info = "")
    {
        if (string.IsNullOrEmpty(info))
            TalmeroDebug.LogError(string.Format(StringTable.GetString43(), type));
        else
            TalmeroDebug.LogError(string.Format(StringTable.GetString44(), type, info));
    }

    /// <summary>
    /// 显示提示框
    /// </summary>
    /// <param name="type">提示类型</param>
    protected void ReportMessageBoxIssue(MessageBoxType type, string info = "")
    {
        if (string.IsNullOrEmpty(info))
            TalmeroDebug.LogError(string.Format(StringTable.GetString63(), type));
        else
            TalmeroDebug.LogError(string.Format(StringTable.GetString64(), type, info));
    }

    /// <summary>
    /// 显示提示框
    /// </summary>
    /// <param name="type">提示类型</param>
    protected void ReportMessageBoxProblem(MessageBoxType type, string info = "")
    {
        if (string.IsNullOrEmpty(info))
            TalmeroDebug.LogError(string.Format(StringTable.GetString65(), type));
        else
            TalmeroDebug.LogError(string.Format(StringTable.GetString66(), type, info));
    }

    /// <summary>
    /// 检查文件是否被其他程序使用
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns>true 则没被其他程序使用，否则返回 false</returns>
    protected bool TryLockWorkFile(string filePath)
    {
        // Returns false only when another process holds the file. A file already locked by this
        // process falls through and counts as success, so calling this twice on the same path is
        // harmless.
        if (IOUtils.IsLocked(filePath))
        {
            if (IOUtils.IsLockedByOtherProcess(filePath))
            {
                TalmeroDebug.LogWarning(StringTable.GetString45() + filePath);
                return false;
            }
        }
        else
        {
            // The lock is taken only when nobody holds the file. The success log below runs only
            // if the lock is now held by this process, but the method returns true either way.
            IOUtils.LockFile(filePath);
        }

        if (IOUtils.IsLockedByCurrentProcess(filePath))
            TalmeroDebug.Log(StringTable.GetString46() + filePath);

        return true;
    }

    /// <summary>
    /// 检查文件是否被其他程序使用
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns>true 则没被其他程序使用，否则返回 false</returns>
    protected bool TryLockCaseFile(string filePath)
    {
        // Same flow as TryLockWorkFile, differing only in the string-table entries used for the
        // warning and success logs.
        if (IOUtils.IsLocked(filePath))
        {
            if (IOUtils.IsLockedByOtherProcess(filePath))
            {
                TalmeroDebug.LogWarning(StringTable.GetString55() + filePath);
                return false;
            }
        }
        else
        {
            IOUtils.LockFile(filePath);
        }

        if (IOUtils.IsLockedByCurrentProcess(filePath))
            TalmeroDebug.Log(StringTable.GetString56() + filePath);

        return true;
    }

    /// <summary>
    /// 获取下载工作目录（包括子级目录）
    /// </summary>
    /// <param name="subPath">目录名称。若为空则只获取工作目录，不包括工作目录子级目录</param>
    /// <returns>工作目录（包括子级目录）</returns>
    protected string GetDownloadFilePath(string subPath)
    {
        // Every path is rooted at the app's base directory. A rooted subPath would replace it,
        // because Path.Combine discards earlier parts when a later one is rooted.
        string weAppDataPath = AppData.Instance.AppPaths.BaseDirectory;
        // Null or empty subPath yields the variant's default download folder. Any other value is
        // placed directly under the variant's download root, so subPath "A" under PMS gives
        // base/GetString40()/A.
        if (string.IsNullOrEmpty(subPath))
        {
            // The variant is read again on each comparison, and any variant other than PMS or OMS
            // throws instead of returning a path.
            if (ApiSettings.ApiVariant() == ApiVariant.PMS)
                return Path.Combine(weAppDataPath, StringTable.GetString35(), StringTable.GetString36());
            else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
                return Path.Combine(weAppDataPath, StringTable.GetString37(), StringTable.GetString38());
            else
                throw new InvalidOperationException(StringTable.GetString39());
        }
        else
        {
            if (ApiSettings.ApiVariant() == ApiVariant.PMS)
                return Path.Combine(weAppDataPath, StringTable.GetString40(), subPath);
            else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
                return Path.Combine(weAppDataPath, StringTable.GetString41(), subPath);
            else
                throw new InvalidOperationException(StringTable.GetString42());
        }
    }

    /// <summary>
    /// 获取上传工作目录（包括子级目录）
    /// </summary>
    /// <param name="subPath">目录名称。若为空则只获取工作目录，不包括工作目录子级目录</param>
    /// <returns>工作目录（包括子级目录）</returns>
    protected string GetUploadFilePath(string subPath)
    {
        // Mirrors GetDownloadFilePath with the upload entries of the string table; the null, empty
        // and unsupported-variant behaviour is identical.
        string weAppDataPath = AppData.Instance.AppPaths.BaseDirectory;
        if (string.IsNullOrEmpty(subPath))
        {
            if (ApiSettings.ApiVariant() == ApiVariant.PMS)
                return Path.Combine(weAppDataPath, StringTable.GetString47(), StringTable.GetString48());
            else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
                return Path.Combine(weAppDataPath, StringTable.GetString49(), StringTable.GetString50());
            else
                throw new InvalidOperationException(StringTable.GetString51());
        }
        else
        {
            if (ApiSettings.ApiVariant() == ApiVariant.PMS)
                return Path.Combine(weAppDataPath, StringTable.GetString52(), subPath);
            else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
                return Path.Combine(weAppDataPath, StringTable.GetString53(), subPath);
            else
                throw new InvalidOperationException(StringTable.GetString54());
        }
    }

    /// <summary>
    /// 获取工作目录（包括子级目录）
    /// </summary>
    /// <param name="subPath">目录名称。若为空则只获取工作目录，不包括工作目录子级目录</param>
    /// <returns>工作目录（包括子级目录）</returns>
    protected string GetWorkFilePath(string subPath)
    {
        // The root segment for each variant is the same in both branches. With an empty subPath
        // the result therefore equals the result for a subPath equal to GetString60(), for either
        // variant.
        string weAppDataPath = AppData.Instance.AppPaths.BaseDirectory;
        if (string.IsNullOrEmpty(subPath))
        {
            if (ApiSettings.ApiVariant() == ApiVariant.PMS)
                return Path.Combine(weAppDataPath, StringTable.GetString59(), StringTable.GetString60());
            else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
                return Path.Combine(weAppDataPath, StringTable.GetString61(), StringTable.GetString60());
            else
                throw new InvalidOperationException(StringTable.GetString62());
        }
        else
        {
            if (ApiSettings.ApiVariant() == ApiVariant.PMS)
                return Path.Combine(weAppDataPath, StringTable.GetString59(), subPath);
            else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
                return Path.Combine(weAppDataPath, StringTable.GetString61(), subPath);
            else
                throw new InvalidOperationException(StringTable.GetString62());
        }
    }

    /// <summary>
    /// 比较本地文件与哈希值
    /// </summary>
    /// <param name="filePath">本地文件路径</param>
    /// <param name="fileHash">文件哈希值</param>
    /// <returns>文件存在且哈希值相同时返回 true</returns>
    private bool IsSameFile(string filePath, string fileHash)
    {
        // Matches only when the file exists and its SHA-256 string equals fileHash exactly. == is
        // ordinal, so a hash in a different letter case or encoding counts as different and
        // triggers a re-download.
        if (File.Exists(filePath) && IOUtils.GetFileHash(filePath, HashType.SHA256) == fileHash)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 上传 OMS 文件
    /// </summary>
    /// <param name="uploadFile">上传文件路径</param>
    /// <param name="prescriptionId">处方ID</param>
    /// <returns>成功时返回 true，否则返回 false</returns>
    protected async UniTask<bool> UploadOmsFile(string uploadFile, string prescriptionId)
    {
        // The remote record is required. A failed lookup has already been logged, so this returns
        // false without another message.
        var fileInfo = await GetOmsWorkingFileAsync(prescriptionId);
        if (fileInfo is null) return false;

        // The record's hash is overwritten with the local file's SHA-256 before upload, so the
        // server receives the hash of the file actually sent.
        fileInfo.FileHash = IOUtils.GetFileHash(uploadFile, HashType.SHA256);

        var result = await SingletonBase<TalmeroOMSApiManager>.Instance.UploadCaseFileAsync(fileInfo, uploadFile, prescriptionId);

        // Only Item1 of the manager's result decides success; no error is logged here when the
        // upload fails.
        return result.Item1 == OMSRestResult.Success;
    }

    /// <summary>
    /// 获取 OMS 工作文件的信息
    /// </summary>
    /// <param name="prescriptionId">处方ID</param>
    /// <returns>OMS 工作文件的信息</returns>
    private async UniTask<OMSFileInfo> GetOmsWorkingFileAsync(string prescriptionId)
    {
        // The try/catch covers only the network call. Every failure path inside it returns, so
        // caseInfo is always assigned when the file search below runs.
        OMSCaseInfo caseInfo;
        try
        {
            var (result, patient, @case) = await SingletonBase<TalmeroOMSApiManager>.Instance.GetCaseDetailAsync(prescriptionId);
            caseInfo = @case;

            // The service result, the patient and the case must all be valid. The patient is
            // checked but not otherwise used.
            if (result != OMSRestResult.Success || patient is null || @case is null)
            {
                MessageBox(MessageBoxType.GetPrescriptionInfoFailed, StringTable.GetString30());
                return null;
            }
        }
        catch (Exception)
        {
            // Any exception from the lookup is swallowed and reported the same way as a failed
            // result.
            MessageBox(MessageBoxType.GetPrescriptionInfoFailed, StringTable.GetString30());
            return null;
        }

        OMSFileInfo omsFileInfo = null;
        // Takes the first file whose FileType equals the configured type; later matches are
        // ignored. This loop is outside the try, so an exception here reaches the caller.
        foreach (var file in caseInfo.Files)
        {
            if (file.FileType == StringTable.GetString31())
            {
                omsFileInfo = file;
                break;
            }
        }

        if (omsFileInfo == null)
        {
            MessageBox(MessageBoxType.WorkingFileNotExist, StringTable.GetString30());
            return null;
        }

        return omsFileInfo;
    }

    /// <summary>
    /// 下载 OMS 文件
    /// </summary>
    /// <param name="wkFilePath">工作文件路径</param>
    /// <param name="prescriptionId">处方ID</param>
    /// <returns>成功时返回 true，否则返回 false</returns>
    protected async UniTask<bool> DownloadOmsFile(string wkFilePath, string prescriptionId)
    {
        // The remote record must exist before local state is touched, so a failed lookup leaves
        // any existing local file in place.
        var fileInfo = await GetOmsWorkingFileAsync(prescriptionId);

        if (fileInfo is null) return false;

        // 文件已相同，返回
        if (IsSameFile(wkFilePath, fileInfo.FileHash))
            return true;

        // 文件不同，则删除本地文件
        if (File.Exists(wkFilePath))
            IOUtils.DeleteFileRetry(wkFilePath, 5, 50, true);

        var result = await SingletonBase<TalmeroOMSApiManager>.Instance.DownloadCaseFileAsync(fileInfo, wkFilePath);

        return result == OMSRestResult.Success;
    }

    /// <summary>
    /// 上传 PMS 工作文件
    /// </summary>
    /// <param name="uploadFile">上传文件路径</param>
    /// <param name="patientId">患者ID</param>
    /// <param name="caseId">病历ID</param>
    /// <returns>成功时返回 true，否则返回 false</returns>
    protected async UniTask<bool> UploadPmsFile(string uploadFile, string patientId, string caseId)
    {
        // The local file is checked before any network call, unlike UploadOmsFile, which hashes
        // the path without this check.
        if (string.IsNullOrWhiteSpace(uploadFile) || !File.Exists(uploadFile))
        {
            MessageBox(MessageBoxType.WorkingFileNotExist, StringTable.GetString30());
            return false;
        }

        // Looks up the remote record by patient and case.
        var fileInfo = await GetPMSWebWorkingFileAsync(patientId, caseId);
        if (fileInfo is null) return false;

        // As in UploadOmsFile, the fetched record is stamped with the local SHA-256 before it is
        // sent.
        fileInfo.FileHash = IOUtils.GetFileHash(uploadFile, HashType.SHA256);

        var result = await SingletonBase<TalmeroPMSApiManager>.Instance.UploadCaseFileAsync(fileInfo, uploadFile);

        return result.Item1 == PMSRestResult.Success;
    }

    /// <summary>
    /// 获取 PMS Web 工作文件的信息
    /// </summary>
    /// <param name="patientId">患者ID</param>
    /// <param name="caseId">病历ID</param>
    /// <returns>PMS Web 工作文件的信息</returns>
    private async UniTask<PMSWebFileInfo> GetPMSWebWorkingFileAsync(string patientId, string caseId)
    {
        // Only the patient fetch is inside the try. Casts and searches below run after it, so
        // their exceptions propagate to the caller.
        PMSWebPatientInfo patientInfo;
        try
        {
            // 获取病例下所有文件信息
            var (result, patient) = await SingletonBase<TalmeroPMSApiManager>.Instance.GetPatientAsync(patientId);
            patientInfo = patient;

            // A non-success result or a missing patient is logged and returns null.
            if (result != PMSRestResult.Success || patient is null)
            {
                MessageBox(MessageBoxType.GetPatientInfoFailed, StringTable.GetString30());
                return null;
            }
        }
        catch (Exception)
        {
            MessageBox(MessageBoxType.GetPatientInfoFailed, StringTable.GetString30());
            return null;
        }

        PMSWebCaseInfo caseInfo = null;
        // Selects the first case whose CaseServerID equals caseId exactly (ordinal). The explicit
        // cast throws InvalidCastException for any case that is not a PMSWebCaseInfo.
        foreach (var @case in patientInfo.Cases)
        {
            var pmsCaseInfo = (PMSWebCaseInfo)@case;
            if (pmsCaseInfo.CaseServerID == caseId)
            {
                caseInfo = pmsCaseInfo;
                break;
            }
        }

        // Each failure logs a different type with the same info string, so the type is what tells
        // the failures apart in logs.
        if (caseInfo == null)
        {
            MessageBox(MessageBoxType.CaseNotExist, StringTable.GetString30());
            return null;
        }

        // Unlike the OMS search, the working file is matched by FileName rather than FileType; the
        // first match wins.
        PMSWebFileInfo fileInfo = null;
        foreach (var file in caseInfo.Files)
        {
            var webPMSFileInfo = (PMSWebFileInfo)file;
            if (webPMSFileInfo.FileName == StringTable.GetString32())
            {
                fileInfo = webPMSFileInfo;
                break;
            }
        }

        if (fileInfo == null)
        {
            MessageBox(MessageBoxType.WorkingFileNotExist, StringTable.GetString30());
            return null;
        }

        return fileInfo;
    }

    /// <summary>
    /// 下载 PMS 文件
    /// </summary>
    /// <param name="wkFilePath">工作文件路径</param>
    /// <param name="patientId">患者ID</param>
    /// <param name="caseId">病历ID</param>
    /// <returns>成功时返回 true，否则返回 false</returns>
    protected async UniTask<bool> DownloadPmsFile(string wkFilePath, string patientId, string caseId)
    {
        // Same flow as DownloadOmsFile: look up the record, skip on a hash match, otherwise delete
        // the stale file and download.
        var fileInfo = await GetPMSWebWorkingFileAsync(patientId, caseId);

        if (fileInfo is null) return false;

        // 文件已相同，返回
        if (IsSameFile(wkFilePath, fileInfo.FileHash))
            return true;

        // 文件不同，则删除本地文件
        if (File.Exists(wkFilePath))
            IOUtils.DeleteFileRetry(wkFilePath, 5, 50, true);

        // Success is decided by the manager's result alone; nothing is logged here when it fails.
        var result = await SingletonBase<TalmeroPMSApiManager>.Instance.DownloadCaseFileAsync(fileInfo, wkFilePath);

        return result == PMSRestResult.Success;
    }
    #endregion
}
