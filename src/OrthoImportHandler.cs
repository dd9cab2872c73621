/*
 * Handles a FlagCommand by fetching a zipped work file for the current PMS or OMS variant,
 * unpacking it into a per-API work folder and parsing it into SellafenOrthoData. Handle wraps
 * LoadWkFileAsync with an optional busy overlay and logs any exception. LoadWkFileAsync runs in
 * order: download, extraction, parsing, session creation, slot setup, treatment loading,
 * view-model binding and the patient-header refresh. Extraction and parsing run on the task pool
 * and everything after them on the main thread. A SHA256 of the downloaded file, stored beside the
 * extracted folder, lets an unchanged download reuse the earlier extraction.
 */
using System;
using System.IO;

using Cysharp.Threading.Tasks;

using Talmero.Core;

using Talmero.App;
using Talmero.App.Logic;

using StringTables;

/// <summary>
/// Calls GetWorkFilePath, TryLockWorkFile, DownloadPmsFile, DownloadOmsFile and MessageBox without
/// defining them, so it depends on CaseFileBase for them.
/// </summary>
public class OrthoImportHandler : CaseFileBase, ICommandHandler<FlagCommand>
{
    /// <summary>
    /// Any exception thrown while loading the work file is caught and logged rather than
    /// propagated, so the awaiting caller sees Handle complete normally.
    /// </summary>
    public async UniTask Handle(FlagCommand command)
    {
        var progress = SingletonBase<ViewModelManager>.Instance.GetViewModel<ProgressOverlay>();

        if (command.ShowProgress)
        {
            progress.BeginBusy(ProgressStyle.Spinner4);
        }

        try
        {
            await LoadWkFileAsync();
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError(string.Format(StringTable.GetString106(), e));
        }

        // The busy overlay is ended on every path, even when ShowProgress was false and it was
        // never begun.
        progress.EndBusy();
    }

    async UniTask LoadWkFileAsync()
    {
        // 0. Resolve directory
        var apiName = ApiNames.CurrentApiName;
        // With no current API name a fixed fallback name from the string table is used, so the
        // work folder path is never built from an empty name.
        if (string.IsNullOrEmpty(apiName))
        {
            apiName = StringTable.GetString107();
        }

        var downloadDirPath = GetWorkFilePath(apiName);
        if (!Directory.Exists(downloadDirPath))
        {
            Directory.CreateDirectory(downloadDirPath);
        }

        var ptInfoReaderDir = Path.Combine(downloadDirPath, StringTable.GetString108());
        var wkCachePath = Path.Combine(downloadDirPath, StringTable.GetString109());
        var lockFilePath = Path.Combine(downloadDirPath, StringTable.GetString110());
        var tmpDownloadFile = Path.Combine(downloadDirPath, StringTable.GetString32());

        // When the lock cannot be taken the load stops silently, with no message box and no log
        // entry.
        if (!TryLockWorkFile(lockFilePath))
        {
            return;
        }

        // 0.1. Download
        var downloaded = await DownloadWkFileAsync(tmpDownloadFile);

        // 임시파일 경로 수동 지정
        if (!downloaded &&
            ApiSettings.UseManualTargetFile() &&
            File.Exists(ApiSettings.ManualTargetFile()))
        {
            // The manually configured file replaces the download only when the download failed,
            // manual targeting is on and that file exists. It then goes through extraction and
            // parsing exactly like a downloaded file.
            tmpDownloadFile = ApiSettings.ManualTargetFile();
            downloaded = true;
        }

        if (!downloaded)
        {
            MessageBox(MessageBoxType.DownloadFailed, StringTable.GetString30());

            return;
        }

        // Also reached when a download reported success but left no file at the temp path.
        if (string.IsNullOrEmpty(tmpDownloadFile) || !File.Exists(tmpDownloadFile))
        {
            TalmeroDebug.LogError(StringTable.GetString111());

            MessageBox(MessageBoxType.DownloadFailed, StringTable.GetString30());

            return;
        }

        // 0.2. Processing. 다운로드된 zip 파일에서 wk 파일을 추출하고 파싱
        SellafenOrthoData wkData = null;

        // Extraction and parsing are blocking file work, so they run off the main thread.
        await TalmeroTask.SwitchToTaskPool();
        try
        {
            try
            {
                this.ExtractWkFiles(tmpDownloadFile, ptInfoReaderDir, wkCachePath);

                // 0.2.1. Parsing data
                var dataLoader = new SellafenOrthoDataLoader();
                wkData = dataLoader.LoadData(ptInfoReaderDir, true, StringTable.GetString30(), null);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError(string.Format(StringTable.GetString112(), e));
                // This return still passes through the outer finally, so the method is back on the
                // main thread before leaving.
                return;
            }
        }
        finally
        {
            // Runs on every exit from the block, including the early return, so the session and
            // view-model calls below happen on the main thread.
            await TalmeroTask.SwitchToMainThread();
        }

        // A null result from LoadData is logged here and nothing is applied to sessions or views.
        if (wkData == null)
        {
            TalmeroDebug.LogError(StringTable.GetString113());

            return;
        }

        // Only the PMS and OMS variants can apply data; any other variant logs and stops before
        // the view is touched.
        if (ApiSettings.ApiVariant() == ApiVariant.PMS)
        {
            SingletonBase<OrthoSessionManager>.Instance.TryAddPmsSession(wkData, ApiSettings.PatientId(), ApiSettings.AlternateApiName());
        }
        else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
        {
            SingletonBase<OrthoSessionManager>.Instance.TryAddOmsSession(wkData, ApiSettings.StandardApiName());
        }
        else
        {
            TalmeroDebug.LogError(StringTable.GetString114());
            return;
        }

        // 그림이 저장되는 폴더를 조정하기 위해서 여기에 둔다.
        SingletonBase<AttachManager>.Instance.SetCustomAttachDirectory(wkData.CustomAttachDirectory);

        // The session shown is whatever GetFirst returns, read after the add above.
        var session = SingletonBase<OrthoSessionManager>.Instance.GetFirst();
        // A session needs no preparation of its own; its view manager is set up below.
        // session.Prepare();
        // The five display slots must exist before LoadTreatmentAsync, and view models are bound
        // only after it completes.
        session.Context.AddSlots(5);

        await session.Context.LoadTreatmentAsync();

        // 데이터 전달
        SingletonBase<ViewModelManager>.Instance.GetViewModel<ScreenLayerViewModel>().BindController(session.Context);
        SingletonBase<ViewModelManager>.Instance.GetViewModel<InterproximalGapViewModel>().BindController(session.Context);

        var treatmentPlanModel = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>();
        // Each parsed plan is inserted into the plan list in the order PlanList yields it.
        foreach (var treatmentPlanInfo in wkData.treatmentData.PlanList)
        {
            treatmentPlanModel.InsertPlan(treatmentPlanInfo, null);
        }

        // Runs last, after the plan list is filled. A failed patient lookup still leaves
        // placeholder text in the header.
        await UpdatePatientHeaderAsync();
    }

    private void ExtractWkFiles(string tmpDownloadFile, string ptInfoReaderDir, string wkCachePath)
    {
        // Holds the stored hash of the last extracted file. With no cache file, a string-table
        // value is used in its place.
        var state = File.Exists(wkCachePath) ? File.ReadAllText(wkCachePath) : StringTable.GetString30();
        var hash = IOUtils.GetFileHash(tmpDownloadFile, HashType.SHA256);
        var dirExists = Directory.Exists(ptInfoReaderDir);

        // Example: when the same zip is downloaded twice, the second run finds the folder and a
        // matching hash and returns without touching the disk. If the folder was deleted by hand,
        // dirExists is false and the zip is extracted again even though the hash matches.
        if (dirExists && hash == state)
        {
            TalmeroDebug.Log(StringTable.GetString117(), Colorf.lime);
            return;
        }

        if (dirExists)
        {
            // The old folder is removed first so files from an older archive do not remain beside
            // the new ones. If deletion fails for any reason other than the folder already being
            // gone, extraction is skipped and the cache file is left unchanged.
            var result = IOUtils.DeleteFolderRetry(ptInfoReaderDir, 5, 50, false);
            if (result != IOResult.Success && result != IOResult.NotExist)
            {
                TalmeroDebug.LogError(string.Format(StringTable.GetString116(), result));

                return;
            }
        }

        IOUtils.ExtractZip(tmpDownloadFile, ptInfoReaderDir, null);

        // The hash is written only after ExtractZip returns. An extraction that throws therefore
        // leaves the old record, and the next run extracts again.
        File.WriteAllText(wkCachePath, hash);
    }

    /// <summary>
    /// Picks the download helper by API variant and passes the temp path through. True means the
    /// helper reported success.
    /// </summary>
    async UniTask<bool> DownloadWkFileAsync(string wkFilePath)
    {
        if (ApiSettings.ApiVariant() == ApiVariant.PMS)
        {
            return await DownloadPmsFile(wkFilePath, ApiSettings.PatientId(), ApiSettings.AlternateApiName());
        }

        if (ApiSettings.ApiVariant() == ApiVariant.OMS)
        {
            return await DownloadOmsFile(wkFilePath, ApiSettings.StandardApiName());
        }

        // Variants other than PMS and OMS never download, so the caller reports a failed download.
        return false;
    }

    /// <summary>
    /// 서버에서 환자 정보를 조회하여 치료계획 목록의 환자 정보를 갱신한다.
    /// </summary>
    static async UniTask UpdatePatientHeaderAsync()
    {
        // On a failed lookup, all three header fields get the same placeholder string. A variant
        // other than OMS or PMS leaves the header untouched.
        var treatmentPlanModel = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>();

        if (ApiSettings.ApiVariant() == ApiVariant.OMS)
        {
            // The third tuple element is discarded; only the result code and the patient info are
            // used.
            var (result, patientInfo, _) = await SingletonBase<TalmeroOMSApiManager>.Instance.GetCaseDetailAsync(ApiSettings.StandardApiName());
            if (result == OMSRestResult.Success)
            {
                treatmentPlanModel.ShowOmsPatientSummary(patientInfo);
            }
            else
            {
                treatmentPlanModel.SetPatientHeader(StringTable.GetString115(), StringTable.GetString115(), StringTable.GetString115());
            }
        }
        else if (ApiSettings.ApiVariant() == ApiVariant.PMS)
        {
            var (result, patientInfo) = await SingletonBase<TalmeroPMSApiManager>.Instance.GetPatientAsync(ApiSettings.PatientId());
            if (result == PMSRestResult.Success)
            {
                treatmentPlanModel.ShowPmsPatientDetails(patientInfo);
            }
            else
            {
                treatmentPlanModel.SetPatientHeader(StringTable.GetString115(), StringTable.GetString115(), StringTable.GetString115());
            }
        }
    }
}

/// <summary>
/// A command that reports Logging as false, with its Log text taken from the string table.
/// </summary>
public class SilentCommand : ICommand
{
    public bool Logging => false;

    public string Log => StringTable.GetString30();
}
