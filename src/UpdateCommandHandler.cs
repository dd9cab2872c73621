/*
 * Checks for a new app version, downloads it and runs the installer, showing each step in the
 * release-notes view model. Handle routes each command type to one private method. The busy flags
 * stop a second check or download from starting while one is running. The cancellation source
 * exists only while a download runs, and both CancelDownload and HideUpdateModel cancel it. The
 * stopwatch and speed fields are reset when a download starts and read by each progress callback.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.Core;
using Talmero.Render;
using StringTables;

// "앱 업데이트"(AppUpdator) 체크 및 다운로드, 적용.

public class UpdateCommandHandler : ICommandHandler<UpdateCommand>
{
    private const string IconsLibrary = "Icons";
    private const string UpdateRequiredIconIcon = "general2/error-filled";
    private const string UpdateRequiredIconColor = "Color";
    private const string UpdateRequiredIconColorRef = "Semantic/error";

    /// <summary>
    /// Set only inside CheckUpdate and cleared in its finally block, so an exception still lets a
    /// later check run.
    /// </summary>
    private bool _isChecking;
    private bool _isDownloading;
    /// <summary>
    /// Linked to the application lifetime token, so shutting the app down also cancels the
    /// download. It is null except while DownloadUpdate is running.
    /// </summary>
    private CancellationTokenSource _downloadCts;
    /// <summary>
    /// These three fields hold the previous speed sample; the first progress callback after a reset
    /// only records this baseline.
    /// </summary>
    private bool _hasSpeedMeasurement;
    private double _lastSpeedMeasureTime;
    private long _lastSpeedMeasureBytes;

    public async UniTask Handle(UpdateCommand command)
    {
        // Command types not listed here do nothing; CancelDownload and CancelUpdate finish without
        // awaiting.
        switch (command.CommandType)
        {
            case UpdateCommand.UpdateCommandType.CheckUpdate:
                await CheckUpdate();
                break;
            case UpdateCommand.UpdateCommandType.DownloadUpdate:
                await DownloadUpdate();
                break;
            case UpdateCommand.UpdateCommandType.CancelDownload:
                CancelDownload();
                break;
            case UpdateCommand.UpdateCommandType.StartUpdate:
                await StartUpdate();
                break;
            case UpdateCommand.UpdateCommandType.CancelUpdate:
                HideUpdateModel();
                break;
        }
    }

    private async UniTask CheckUpdate()
    {
        if (_isChecking)
        {
            return;
        }

        _isChecking = true;
        try
        {
            var token = TalmeroApplication.LifetimeToken;
            var channel = ApiSettings.IsExperimental() ? AppUpdateChannel.Beta : AppUpdateChannel.Release;
            // InitializeUpdator is called only on this path, with the Beta channel when the
            // experimental setting is on.
            AppUpdator.Instance.InitializeUpdator(SellafenProduct.Ortho, channel);

            var result = await AppUpdator.Instance.CheckUpdateAsync(token);
            // If the app lifetime ended during the check, the view is left alone.
            if (token.IsCancellationRequested)
            {
                return;
            }

            var model = Model();
            if (model == null)
            {
                return;
            }

            // Any other check result leaves the view model unchanged, so no dialog is shown.
            switch (result)
            {
                case UpdateCheckResult.UpdateAvailable:
                    ApplyCheckSuccessCommon(model);
                    model.SelectFirstToggle();
                    model.Visible = true;
                    break;
                case UpdateCheckResult.Ready:
                    ApplyCheckSuccessCommon(model);
                    model.SelectThirdToggleOnly();
                    model.Visible = true;
                    break;
            }
        }
        finally
        {
            _isChecking = false;
        }
    }

    private async UniTask DownloadUpdate()
    {
        if (_isDownloading)
        {
            return;
        }

        // A missing view model means the download never starts and the busy flag is never set.
        var model = Model();
        if (model == null)
        {
            return;
        }

        _isDownloading = true;
        // A new source for each download, disposed and cleared in the finally block below.
        _downloadCts = CancellationTokenSource.CreateLinkedTokenSource(TalmeroApplication.LifetimeToken);
        try
        {
            ResetDownloadProgress(model);
            model.SelectSecondToggle();

            // Progress<float> reports through the synchronization context that is current when it
            // is created.
            var progress = new Progress<float>(OnDownloadProgress);
            var status = await AppUpdator.Instance.DownloadUpdateAsync(progress, _downloadCts.Token);
            // Only the app lifetime token is tested, so a user cancel still reaches the switch and
            // the dialog is hidden through DownloadCanceled.
            if (TalmeroApplication.LifetimeToken.IsCancellationRequested)
            {
                return;
            }

            // A finished download of all the installer files is Ready (DownloadSuccess is each
            // file's own result inside the updater).
            switch (status)
            {
                case UpdateStatus.Ready:
                    model.SelectThirdToggleOnly();
                    break;
                case UpdateStatus.DownloadCanceled:
                    model.Visible = false;
                    break;
                case UpdateStatus.InsufficientSpace:
                    model.Visible = false;
                    await ShowDiskSpaceAlert();
                    break;
                default:
                    model.Visible = false;
                    await ShowErrorAlert();
                    break;
            }
        }
        finally
        {
            // Cleanup runs on every exit path, including an early return or an exception, so the
            // next download starts from idle.
            _downloadStopwatch.Reset();
            _downloadCts?.Dispose();
            _downloadCts = null;
            _isDownloading = false;
        }
    }

    private void CancelDownload()
    {
        _downloadCts?.Cancel();
    }

    private async UniTask StartUpdate()
    {
        // Disk space is checked before RunUpdate; a false result from RunUpdate shows the generic
        // error alert.
        if (!AppUpdator.Instance.HasEnoughDiskSpace())
        {
            await ShowDiskSpaceAlert();
            return;
        }

        if (!AppUpdator.Instance.RunUpdate())
        {
            await ShowErrorAlert();
        }
    }

    private static async UniTask ShowErrorAlert()
    {
        var messageBox = MessageBoxFactory.CreateAlertMessageBox();
        messageBox.SetTitle(StringTable.GetString144(), StringTable.GetString145());
        messageBox.SetTitleIcon(StringTable.GetString146(), StringTable.GetString147());
        messageBox.SetTitleIconColor(StringTable.GetString148(), StringTable.GetString149());
        messageBox.SetInformation(StringTable.GetString144(), StringTable.GetString150());
        messageBox.SetButtonText(1, StringTable.GetString144(), StringTable.GetString151());
        await messageBox.Wait();
    }

    private static async UniTask ShowDiskSpaceAlert()
    {
        var messageBox = MessageBoxFactory.CreateAlertMessageBox();
        messageBox.SetTitle(StringTable.GetString144(), StringTable.GetString152());
        messageBox.SetTitleIcon(StringTable.GetString146(), StringTable.GetString147());
        messageBox.SetTitleIconColor(StringTable.GetString148(), StringTable.GetString149());
        messageBox.SetInformation(StringTable.GetString144(), StringTable.GetString153());
        messageBox.SetButtonText(1, StringTable.GetString144(), StringTable.GetString151());
        await messageBox.Wait();
    }

    /// <summary>
    /// Clears the slider and the three status labels, then restarts the stopwatch that timestamps
    /// the speed samples.
    /// </summary>
    private void ResetDownloadProgress(ReleaseNotesViewModel model)
    {
        model.ProgressSlider.Value = 0f;
        model.FourthLabelText.Text = StringTable.GetString167();
        model.FifthLabelText.Text = StringTable.GetString168();
        model.SixthLabelText.Text = StringTable.GetString169();
        _downloadStopwatch.Restart();
        _hasSpeedMeasurement = false;
        _lastSpeedMeasureTime = 0d;
        _lastSpeedMeasureBytes = 0L;
    }

    private void OnDownloadProgress(float progress)
    {
        UpdateDownloadProgress(progress);
    }

    private void UpdateDownloadProgress(float progress)
    {
        var vm = Model();
        if (vm == null)
        {
            return;
        }
        
        vm.ProgressSlider.Value = progress;
        // progress is a fraction; 0.25 is shown as 25 through the format string.
        vm.FourthLabelText.Text = string.Format(StringTable.GetString158(), progress * 100f);
        
        var totalBytes = AppUpdator.Instance.TotalDownloadBytes;
        // When the total size is unknown, only the percentage and slider are updated.
        if (totalBytes <= 0) return;

        // Example: progress 0.25 of 209715200 total bytes gives 52428800 bytes, shown as 50 of 200
        // MB.
        var downloadedBytes = (long)(progress * totalBytes);
        vm.FifthLabelText.Text = string.Format(StringTable.GetString159(), BytesToMB(downloadedBytes),
            BytesToMB(totalBytes));

        var currentTime = _downloadStopwatch.Elapsed.TotalSeconds;
        // The first sample cannot produce a rate, so it only stores the time and byte count.
        if (!_hasSpeedMeasurement)
        {
            _hasSpeedMeasurement = true;
            _lastSpeedMeasureTime = currentTime;
            _lastSpeedMeasureBytes = downloadedBytes;
            return;
        }

        var timeDelta = currentTime - _lastSpeedMeasureTime;
        // The speed label is refreshed at most about every half second. Example: 10485760 bytes
        // over 0.8 s gives 12.5 MB/s. A NaN delta also returns here.
        if (!(timeDelta >= 0.5)) return;

        var bytesDelta = downloadedBytes - _lastSpeedMeasureBytes;
        var bytesPerSec = bytesDelta / timeDelta;
        vm.SixthLabelText.Text = string.Format(StringTable.GetString160(), BytesToMB(bytesPerSec));

        // The baseline moves only when a rate has been shown, so callbacks that come faster than
        // 0.5 s build up into one sample.
        _lastSpeedMeasureTime = currentTime;
        _lastSpeedMeasureBytes = downloadedBytes;
    }

    private static ReleaseNotesViewModel Model()
    {
        // Every caller treats a null result as no view and stops.
        return SingletonBase<ViewModelManager>.Instance.GetViewModel<ReleaseNotesViewModel>();
    }

    private void ApplyCheckSuccessCommon(ReleaseNotesViewModel model)
    {
        // All three labels share the same prefix string; the first shows the running version and
        // the other two show the latest version.
        var latestVersion = AppUpdator.Instance.LatestVersion;

        model.FirstLabelText.Text = StringTable.GetString157() + TalmeroAppInfo.Version;
        model.SecondLabelText.Text = StringTable.GetString157() + latestVersion;
        model.ThirdLabelText.Text = StringTable.GetString157() + latestVersion;
    }

    private static double BytesToMB(double bytes)
    {
        // Divides by 1024*1024, so 5242880 bytes becomes 5.
        return bytes / 1048576d;
    }

    private void HideUpdateModel()
    {
        // Cancelling ends a running download through its token; DownloadUpdate's finally block
        // then disposes the source.
        _downloadCts?.Cancel();
        var model = Model();
        if (model != null)
        {
            model.Visible = false;
        }
    }

    /// <summary>
    /// Measures the time since the current download started, for the speed samples.
    /// </summary>
    private readonly Stopwatch _downloadStopwatch = new();
}
