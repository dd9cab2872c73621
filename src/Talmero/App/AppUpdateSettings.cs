namespace Talmero.App
{
    public enum AppUpdateMode { AutoDownload, Manual }
    public enum AppUpdateChannel { Release, Beta }
    /// <summary>
    /// Outcomes of a download attempt, which is separate from UpdateCheckResult.
    /// </summary>
    public enum UpdateStatus
    {
        DownloadCanceled,
        DownloadFailed,
        DownloadSuccess,
        Ready,
        Failed,
        InsufficientSpace
    }

    /// <summary>
    /// 앱 업데이트 확인 결과
    /// </summary>
    public enum UpdateCheckResult
    {
        NotInitialized,
        Failed,
        UpToDate,
        UpdateAvailable,
        Ready  // 다운로드 완료, 재시작 가능
    }
}
