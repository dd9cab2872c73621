/*
 * Checks a server for a newer Windows build of the chosen product, downloads its installer files
 * into a per-version folder on a local fixed drive, checks them against hashes from a manifest,
 * and launches the installer. InitializeUpdator must run first to pick the product, channel and
 * cache folder. CheckUpdateAsync then fetches latest.json and manifest.json into two shared
 * fields, which DownloadUpdateAsync, CheckSetupFile and RunUpdate all read. The installer path
 * that RunUpdate needs is set either by a check that finds valid cached files or by a completed
 * download. Hashing and folder work run on the task pool, and the async methods switch back to the
 * main thread before returning from that work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Talmero.Core;

namespace Talmero.App
{
    public class AppUpdator : SingletonBase<AppUpdator>
    {
        private const string cdnBaseUrl = "cdn.vendor.example";

        /// <summary>
        /// Shape of latest.json on the channel path. GetServerInfo rejects it when installerFiles
        /// is null or empty, or when any entry resolves outside the version folder.
        /// </summary>
        [Serializable]
        private class UpdateInfo
        {
            /// <summary>
            /// Parsed with System.Version, so a malformed value makes CheckUpdateAsync return
            /// Failed. It also names the v&lt;version&gt; cache folder and the
            /// releases/&lt;version&gt;/ URL segment.
            /// </summary>
            public string applicationVersion;
            /// <summary>
            /// File names that are relative both to the version cache folder and to the release
            /// URL. The first one ending in .exe, ignoring case, is the one RunUpdate launches.
            /// </summary>
            public string[] installerFiles;
            /// <summary>
            /// Optional. When it is set and the running version is lower, ForceUpdate is true.
            /// </summary>
            public string minimumVersion;
        }

        /// <summary>
        /// Shape of manifest.json under releases/&lt;version&gt;/windows/x64/; CheckHash reads it
        /// to verify each installer file.
        /// </summary>
        [Serializable]
        private class AppBuildInfo
        {
            public string applicationVersion;
            /// <summary>
            /// Expected hash for each installer, keyed by the bare file name, not by a path.
            /// </summary>
            public Dictionary<string, string> applicationSetupHash;
            /// <summary>
            /// Matched without regard to case against xxhash64, xxhash32, sha256 and md5; any other
            /// value fails every hash check.
            /// </summary>
            public string hashType;
        }

        /// <summary>
        /// Free space in GB needed on the target drive, per product. CheckDriveSpace falls back to
        /// 10 for a product not in the table.
        /// </summary>
        private readonly Dictionary<SellafenProduct, double> _productRequiredSpaces;
        private SellafenProduct _product;
        private AppUpdateChannel _channel;
        private string _downloadCacheDir;
        /// <summary>
        /// Set only when InitializeUpdator resolves a cache folder. CheckUpdateAsync,
        /// DownloadUpdateAsync and HasEnoughDiskSpace refuse to work while it is false.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Filled by GetServerInfo after latest.json. DownloadUpdateAsync refuses to run while this
        /// field or _latestUpdateInfo is null.
        /// </summary>
        private AppBuildInfo _latestBuildInfo;
        /// <summary>
        /// LatestVersion gives null and ForceUpdate gives false while this is null.
        /// </summary>
        private UpdateInfo _latestUpdateInfo;
        /// <summary>
        /// Full path of the .exe to launch. It stays empty until CheckSetupFile finds valid cached
        /// files or DownloadInstallerAsync finishes.
        /// </summary>
        private string _readyInstallerPath;

        public string LatestVersion => _latestUpdateInfo?.applicationVersion;
        public string InstallerPath => _readyInstallerPath;
        public bool ForceUpdate => IsForceUpdate();
        /// <summary>
        /// Sum of the known sizes of all installer files in the current download, cached ones
        /// included. Sizes of non-cached files are probed only when a progress callback is given,
        /// so without one this counts cached files only.
        /// </summary>
        public long TotalDownloadBytes { get; private set; }

        /// <summary>
        /// Per-product path segment ending in a slash, used both in the server URL and as the cache
        /// subfolder. An undefined product gives an empty segment.
        /// </summary>
        private string ProductMiddleware
        {
            get
            {
                switch (_product)
                {
                    case SellafenProduct.Viewer:          return "sellafen-viewer/";
                    case SellafenProduct.ApplianceCreator: return "sellafen-appliance-creator/";
                    case SellafenProduct.Ortho:           return "sellafen-ortho/";
                    case SellafenProduct.Ortho_Plus:      return "sellafen-ortho-plus/";
                    case SellafenProduct.Ortho_OMS:       return "sellafen-ortho-oms/";
                    default:                          return "";
                }
            }
        }

        /// <summary>
        /// Only Beta maps to the beta path; every other channel, Release included, uses stable/.
        /// </summary>
        private string ChannelPath => _channel == AppUpdateChannel.Beta ? "beta/" : "stable/";
        /// <summary>
        /// The serverBase setting, when set, takes the place of the CDN's address.
        /// </summary>
        private string ProductBase => (string.IsNullOrEmpty(ApiSettings.ServerBase()) ? "https://" + cdnBaseUrl : ApiSettings.ServerBase()) + "/products/" + ProductMiddleware;
        private string LatestUrl => ProductBase + "channels/" + ChannelPath + "windows/x64/latest.json";
        private string DownloadCacheDir => _downloadCacheDir;

        protected override void Initialize() { }

        public AppUpdator()
        {
            // Values are in GB, matching the ByteUnit.GB read in CheckDriveSpace.
            _productRequiredSpaces = new Dictionary<SellafenProduct, double>
            {
                { SellafenProduct.Viewer, 1 },
                { SellafenProduct.ApplianceCreator, 2 },
                { SellafenProduct.Ortho, 10 },
                { SellafenProduct.Ortho_Plus, 10 },
                { SellafenProduct.Ortho_OMS, 10 }
            };
            // Empty strings rather than null, so the IsNullOrEmpty checks in RunUpdate and
            // CleanupDownloadCache treat the updater as not ready before InitializeUpdator runs.
            _downloadCacheDir = "";
            _readyInstallerPath = "";
        }

        /// <summary>
        /// Runs once; a second call only logs a warning. The updater stays uninitialized, and the
        /// method may be called again, when the product is not a defined enum member or no fixed
        /// drive is found.
        /// </summary>
        public void InitializeUpdator(SellafenProduct product, AppUpdateChannel channel = AppUpdateChannel.Release)
        {
            if (_initialized)
            {
                TalmeroDebug.LogWarning("[AppUpdator] Already initialized.");
                return;
            }

            if (!Enum.IsDefined(typeof(SellafenProduct), product))
                return;

            _product = product;
            _channel = channel;
            // Must follow the _product assignment, because ProductMiddleware reads it to name the
            // cache subfolder.
            _downloadCacheDir = ResolveDownloadDir(ProductMiddleware);

            if (string.IsNullOrEmpty(DownloadCacheDir))
                return;

            TalmeroDebug.Log("[AppUpdator]: initialize updator: " + product + " (" + channel + ")");
            TalmeroDebug.Log("[AppUpdator]: product base URL: " + ProductBase);
            TalmeroDebug.Log("[AppUpdator]: download cache dir: " + DownloadCacheDir);
            _initialized = true;
        }

        /// <summary>
        /// Returns NotInitialized, Failed, UpToDate, Ready or UpdateAvailable. Ready means every
        /// listed installer file is already cached with a matching hash and InstallerPath is set,
        /// so no download is needed.
        /// </summary>
        public async UniTask<UpdateCheckResult> CheckUpdateAsync(CancellationToken ct = default)
        {
            if (!_initialized)
                return UpdateCheckResult.NotInitialized;

            var infoResult = await GetServerInfo(ct);
            if (!infoResult)
                return UpdateCheckResult.Failed;

            TalmeroDebug.Log("[AppUpdator] Got server info. Latest version: " + _latestUpdateInfo.applicationVersion);

            // Version parsing, cache deletion and file hashing run off the main thread, and each
            // later return switches back first.
            await TalmeroTask.SwitchToTaskPool();

            bool upToDate;
            try
            {
                // Example: a latest version of 1.2 against a running 1.2.0 counts as different,
                // because System.Version keeps 1.2 and 1.2.0 apart, so the check goes on to the
                // cache.
                upToDate = UpToDate();
            }
            catch (Exception ex)
            {
                // A version string that System.Version cannot parse lands here.
                TalmeroDebug.LogError("[AppUpdator] Failed to compare versions: " + ex.Message);
                await TalmeroTask.SwitchToMainThread();
                return UpdateCheckResult.Failed;
            }

            if (upToDate)
            {
                // When the running build already matches, every cached download for this product
                // is removed.
                CleanupDownloadCache();
                await TalmeroTask.SwitchToMainThread();
                return UpdateCheckResult.UpToDate;
            }

            if (CheckSetupFile())
            {
                await TalmeroTask.SwitchToMainThread();
                return UpdateCheckResult.Ready;
            }

            await TalmeroTask.SwitchToMainThread();
            return UpdateCheckResult.UpdateAvailable;
        }

        /// <summary>
        /// Needs an earlier successful CheckUpdateAsync, since it relies on both fetched documents.
        /// The finally switches back to the main thread on every exit, so callers continue there
        /// even when an exception escapes from a task-pool section.
        /// </summary>
        public async UniTask<UpdateStatus> DownloadUpdateAsync(IProgress<float> progress = null, CancellationToken ct = default)
        {
            try
            {
                if (!_initialized)
                {
                    TalmeroDebug.LogError("[AppUpdator] Not initialized.");
                    return UpdateStatus.Failed;
                }

                if (_latestUpdateInfo == null || _latestBuildInfo == null)
                {
                    TalmeroDebug.LogError("[AppUpdator] CheckUpdateAsync must be called before DownloadUpdateAsync.");
                    return UpdateStatus.Failed;
                }

                return await DownloadInstallerAsync(progress, ct);
            }
            finally
            {
                await TalmeroTask.SwitchToMainThread();
            }
        }

        /// <summary>
        /// Checks the drive that holds the cache folder against the product's required GB; it
        /// returns false before initialization.
        /// </summary>
        public bool HasEnoughDiskSpace()
        {
            if (!_initialized || string.IsNullOrEmpty(DownloadCacheDir))
                return false;

            return CheckDriveSpace(DownloadCacheDir, _product);
        }

        /// <summary>
        /// Needs InstallerPath, set by a check or a download. Just before launch it checks drive
        /// space again and re-hashes the installer against the manifest. It then starts the
        /// installer through the shell with /LOG and quits the application. Any failed check or
        /// launch exception returns false without launching.
        /// </summary>
        public bool RunUpdate()
        {
            if (string.IsNullOrEmpty(_readyInstallerPath) || !File.Exists(_readyInstallerPath))
            {
                TalmeroDebug.LogError("[AppUpdator] Installer file not found.");
                return false;
            }

            if (!CheckDriveSpace(_readyInstallerPath, _product))
            {
                TalmeroDebug.LogError("[AppUpdator] Not enough free space to install.");
                return false;
            }

            // Final hash verification for installer
            string installerName = Path.GetFileName(_readyInstallerPath);
            // Only the .exe is re-hashed here; the other installer files were checked when they
            // were found in the cache or downloaded.
            if (!CheckHash(_readyInstallerPath, _latestBuildInfo, installerName))
            {
                TalmeroDebug.LogError("[AppUpdator] Installer file hash mismatch. Update aborted.");
                return false;
            }

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = _readyInstallerPath,
                    Arguments = "/LOG",
                    UseShellExecute = true
                });

                TalmeroApplication.ForceQuit();
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError("[AppUpdator] Failed to launch installer: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fetches latest.json, validates its file list, then fetches the matching manifest.json,
        /// and returns true only when both parse. On failure it leaves _latestUpdateInfo null in
        /// every branch except cancellation, and _latestBuildInfo is set only on success.
        /// </summary>
        private async UniTask<bool> GetServerInfo(CancellationToken ct)
        {
            // Clearing first means a failed refresh cannot leave the previous check's data in
            // place for a download.
            _latestUpdateInfo = null;
            _latestBuildInfo = null;

            try
            {
                TalmeroResponse resp = await TalmeroNetworking.RequestAsync(new TalmeroRequest
                {
                    Url = LatestUrl,
                    Method = "GET",
                    LogPrefix = "AppUpdator",
                    Cancellation = ct
                });

                if (resp.Status != TalmeroRequestStatus.Success)
                {
                    TalmeroDebug.LogError("[AppUpdator] Failed to fetch latest.json: " + resp.ErrorMessage);
                    return false;
                }

                _latestUpdateInfo = SerializeObject.Deserialize<UpdateInfo>(resp.RawText);
                
                if (_latestUpdateInfo == null)
                {
                    TalmeroDebug.LogError("[AppUpdator] Failed to parse latest.json.");
                    return false;
                }

                if (_latestUpdateInfo.installerFiles == null || _latestUpdateInfo.installerFiles.Length == 0)
                {
                    TalmeroDebug.LogError("[AppUpdator] latest.json contains no installer files.");
                    _latestUpdateInfo = null;
                    return false;
                }

                // Both checks run before any of these paths is used: the version folder and each
                // file must resolve inside their parent folder. Example: a version of 1/../../x, a
                // file name of ..\a.exe, a rooted file path or an empty name each reject the whole
                // response.
                string versionDir = Path.Combine(DownloadCacheDir, "v" + _latestUpdateInfo.applicationVersion);
                if (!IsPathInside(DownloadCacheDir, versionDir)
                    || Array.Exists(_latestUpdateInfo.installerFiles,
                        (f) => string.IsNullOrEmpty(f) || !IsPathInside(versionDir, Path.Combine(versionDir, f))))
                {
                    TalmeroDebug.LogError("[AppUpdator] latest.json contains an invalid version or installer file name.");
                    _latestUpdateInfo = null;
                    return false;
                }

                // The manifest comes from the release folder of the version just read, so its
                // hashes belong to that version's file list.
                TalmeroResponse manifestResp = await TalmeroNetworking.RequestAsync(new TalmeroRequest
                {
                    Url = ProductBase + "releases/" + _latestUpdateInfo.applicationVersion + "/windows/x64/manifest.json",
                    Method = "GET",
                    LogPrefix = "AppUpdator",
                    Cancellation = ct
                });

                if (manifestResp.Status != TalmeroRequestStatus.Success)
                {
                    TalmeroDebug.LogError("[AppUpdator] Failed to fetch manifest.json: " + manifestResp.ErrorMessage);
                    _latestUpdateInfo = null;
                    return false;
                }

                _latestBuildInfo = SerializeObject.Deserialize<AppBuildInfo>(manifestResp.RawText);
                
                if (_latestBuildInfo == null)
                {
                    TalmeroDebug.LogError("[AppUpdator] Failed to parse manifest.json.");
                    _latestUpdateInfo = null;
                    return false;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns false without logging.
                return false;
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError("[AppUpdator] Error while fetching server info: " + ex.Message + "\n Detail: " + ex);
                _latestUpdateInfo = null;
                _latestBuildInfo = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when path lies strictly below baseDir once both are made absolute, ignoring
        /// case. The base gets one trailing separator, so a sibling such as C:\a\bc is not taken as
        /// inside C:\a\b. A path equal to the base is rejected because it lacks that separator.
        /// </summary>
        private static bool IsPathInside(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                              + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes the whole product cache folder, not only old versions.
        /// </summary>
        private void CleanupDownloadCache()
        {
            if (string.IsNullOrEmpty(DownloadCacheDir) || !Directory.Exists(DownloadCacheDir))
                return;

            IOUtils.DeleteFolder(DownloadCacheDir, true);
            TalmeroDebug.Log("[AppUpdator] Cleaned up download cache (up to date).");
        }

        /// <summary>
        /// Removes every subfolder of the cache except the one being downloaded into, so only one
        /// version's files are kept. The match is a case-insensitive comparison of the path strings
        /// as built, not of resolved full paths.
        /// </summary>
        private void CleanupStaleVersions(string currentVersionDir)
        {
            if (!Directory.Exists(DownloadCacheDir))
                return;

            string[] versionDirs = Directory.GetDirectories(DownloadCacheDir);
            foreach (string dir in versionDirs)
            {
                if (string.Equals(dir, currentVersionDir, StringComparison.OrdinalIgnoreCase))
                    continue;

                IOUtils.DeleteFolder(dir, true);
            }
        }

        /// <summary>
        /// Treats missing server info as up to date. It throws when either version string cannot be
        /// parsed, and CheckUpdateAsync catches that.
        /// </summary>
        private bool UpToDate()
        {
            if (_latestUpdateInfo == null)
                return true;

            return new Version(_latestUpdateInfo.applicationVersion) == new Version(TalmeroAppInfo.Version);
        }

        /// <summary>
        /// Returns false without logging when the file is missing, the manifest has no entry or an
        /// empty hash for installerName, or the algorithm is unknown. Otherwise it hashes the file
        /// and compares the two hash strings ignoring case, logging both on a mismatch.
        /// </summary>
        private bool CheckHash(string filePath, AppBuildInfo buildInfo, string installerName)
        {
            if (!File.Exists(filePath))
                return false;

            if (buildInfo == null)
                return false;

            string expectedHash;
            if (buildInfo.applicationSetupHash == null || !buildInfo.applicationSetupHash.TryGetValue(installerName, out expectedHash))
                return false;

            if (string.IsNullOrEmpty(expectedHash) || string.IsNullOrEmpty(buildInfo.hashType))
                return false;

            HashType? hashType;
            switch (buildInfo.hashType.ToLowerInvariant())
            {
                case "xxhash64": hashType = HashType.XXHash64; break;
                case "xxhash32": hashType = HashType.XXHash32; break;
                case "sha256":   hashType = HashType.SHA256; break;
                case "md5":      hashType = HashType.MD5; break;
                default:         hashType = null; break;
            }

            if (!hashType.HasValue)
                return false;

            string actualHash = IOUtils.GetFileHash(filePath, hashType.Value);
            bool matched = string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase);
            
            if (!matched)
            {
                TalmeroDebug.LogWarning("[AppUpdator] Hash mismatch for " + installerName + ". Expected: " + expectedHash + ", Actual: " + actualHash);
            }

            return matched;
        }

        /// <summary>
        /// Example: running 1.4.0 with a minimumVersion of 1.5.0 gives true; an empty
        /// minimumVersion gives false.
        /// </summary>
        private bool IsForceUpdate()
        {
            if (_latestUpdateInfo == null || string.IsNullOrEmpty(_latestUpdateInfo.minimumVersion))
                return false;

            return new Version(TalmeroAppInfo.Version) < new Version(_latestUpdateInfo.minimumVersion);
        }

        /// <summary>
        /// Requires _latestUpdateInfo to be set. Every listed file must exist with a matching hash,
        /// and one must end in .exe, before InstallerPath is set; the first failing file ends the
        /// scan.
        /// </summary>
        private bool CheckSetupFile()
        {
            string versionDir = Path.Combine(DownloadCacheDir, "v" + _latestUpdateInfo.applicationVersion);

            foreach (string installerFile in _latestUpdateInfo.installerFiles)
            {
                string filePath = Path.Combine(versionDir, installerFile);
                if (!CheckHash(filePath, _latestBuildInfo, installerFile))
                    return false;
            }

            string exeFile = Array.Find(_latestUpdateInfo.installerFiles,
                (f) => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));

            if (exeFile == null)
                return false;

            _readyInstallerPath = Path.Combine(versionDir, exeFile);
            return true;
        }

        /// <summary>
        /// Downloads every listed installer file that is not already cached with a valid hash, then
        /// sets InstallerPath to the .exe. It works from local references to the two fetched
        /// documents, so a later GetServerInfo call replacing the fields does not change which
        /// files or hashes this run uses. Returns InsufficientSpace, DownloadCanceled, a failure
        /// status from DownloadSingleFileAsync, Failed or Ready.
        /// </summary>
        private async UniTask<UpdateStatus> DownloadInstallerAsync(IProgress<float> progress, CancellationToken ct)
        {
            UpdateInfo updateInfo = _latestUpdateInfo;
            AppBuildInfo buildInfo = _latestBuildInfo;
            string versionDir = Path.Combine(DownloadCacheDir, "v" + updateInfo.applicationVersion);

            TotalDownloadBytes = 0;

            // Checked before any folder is created or any old version is deleted.
            if (!CheckDriveSpace(DownloadCacheDir, _product))
            {
                TalmeroDebug.LogError("[AppUpdator] Not enough free space to download installer.");
                return UpdateStatus.InsufficientSpace;
            }

            await TalmeroTask.SwitchToTaskPool();
            // The current version's folder is created, then every other version folder under the
            // cache is deleted, along with its .part files.
            Directory.CreateDirectory(versionDir);
            CleanupStaleVersions(versionDir);
            await TalmeroTask.SwitchToMainThread();

            // Resolve URLs and local paths
            int fileCount = updateInfo.installerFiles.Length;
            string[] filePaths = new string[fileCount];
            string[] fileUrls = new string[fileCount];
            bool[] isCached = new bool[fileCount];
            long[] serverSizes = new long[fileCount];

            // Example: version 2.1 and file Setup.exe give <cache>/v2.1/Setup.exe locally and
            // <base>releases/2.1/windows/x64/Setup.exe remotely.
            for (int i = 0; i < fileCount; i++)
            {
                filePaths[i] = Path.Combine(versionDir, updateInfo.installerFiles[i]);
                fileUrls[i] = ProductBase + "releases/" + updateInfo.applicationVersion
                              + "/windows/x64/" + updateInfo.installerFiles[i];
            }

            // Check cached files and get their sizes in background
            await TalmeroTask.SwitchToTaskPool();
            for (int i = 0; i < fileCount; i++)
            {
                // A cached file counts only if its hash matches, and its local length stands in
                // for the server size.
                if (File.Exists(filePaths[i]) && CheckHash(filePaths[i], buildInfo, updateInfo.installerFiles[i]))
                {
                    isCached[i] = true;
                    serverSizes[i] = new FileInfo(filePaths[i]).Length;
                }
            }
            await TalmeroTask.SwitchToMainThread();

            // Pre-fetch server sizes for non-cached files with Range request (main thread)
            if (progress != null)
            {
                // Sizes are probed only for progress reporting; without a callback, sizes of
                // non-cached files stay 0.
                for (int i = 0; i < fileCount; i++)
                {
                    if (isCached[i]) continue;
                    try
                    {
                        // A request for bytes 0-0 gets a one-byte body whose Content-Range header
                        // carries the full size. Example: bytes 0-0/52428800 gives 52428800, while
                        // a header with no number after the slash leaves the size at 0.
                        TalmeroResponse probe = await TalmeroNetworking.RequestAsync(new TalmeroRequest
                        {
                            Url = fileUrls[i],
                            Method = "GET",
                            LogPrefix = "AppUpdator",
                            Cancellation = ct,
                            DownloadFile = true,
                            Tiemout = 10,
                            Headers = new Dictionary<string, string>
                            {
                                { "Range", "bytes=0-0" }
                            }
                        });

                        if (probe.ResponseHeaders?.TryGetValue("Content-Range", out var cr) == true)
                        {
                            int slash = cr.LastIndexOf('/');
                            if (slash >= 0 && long.TryParse(cr.Substring(slash + 1), out long size))
                                serverSizes[i] = size;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation while probing ends the whole download; other probe errors
                        // are ignored.
                        return UpdateStatus.DownloadCanceled;
                    }
                    catch
                    {
                        // Size probe failed; the size of this file stays unknown
                    }
                }
            }

            // Calculate total bytes for All Progress accuracy
            long totalAllBytes = 0;
            foreach (long sz in serverSizes) totalAllBytes += sz;
            TotalDownloadBytes = totalAllBytes;

            // Calculate initial completed bytes (cached files + existing partial sizes)
            long[] partSizes = new long[fileCount];
            // Progress starts from the bytes already on disk. Example: a cached file A of 100
            // bytes plus a file B of 300 bytes with a 120-byte .part gives 220 of 400, so the
            // first report is 0.55.
            long completedBytes = 0;
            for (int i = 0; i < fileCount; i++)
            {
                if (isCached[i])
                {
                    completedBytes += serverSizes[i];
                    continue;
                }

                string partPath = filePaths[i] + ".part";
                if (File.Exists(partPath))
                {
                    partSizes[i] = new FileInfo(partPath).Length;
                    completedBytes += partSizes[i];
                }
            }

            // Report initial progress (cached + resumable partials)
            if (totalAllBytes > 0)
            {
                progress?.Report((float)completedBytes / totalAllBytes);
            }

            // Files are fetched one after another in list order. The first result other than
            // success is returned, and later files are not attempted.
            for (int i = 0; i < fileCount; i++)
            {
                string currentFileName = updateInfo.installerFiles[i];

                if (isCached[i])
                {
                    TalmeroDebug.Log("[AppUpdator] [" + currentFileName + "] Valid cached file found. Skipping download.");
                    continue;
                }

                // Delete corrupt-but-existing file to avoid resume mismatch
                if (File.Exists(filePaths[i]))
                {
                    await TalmeroTask.SwitchToTaskPool();
                    IOUtils.DeleteFile(filePaths[i], true);
                    await TalmeroTask.SwitchToMainThread();
                }

                // Bytes done before this file: the running total minus this file's own partial,
                // which DownloadSingleFileAsync adds back as it resumes. Continuing the example, B
                // gets a base of 100, and once it completes the total becomes 100 + 300 = 400.
                long baseBytes = completedBytes - partSizes[i];
                UpdateStatus fileResult = await DownloadSingleFileAsync(
                    currentFileName, filePaths[i], fileUrls[i],
                    buildInfo,
                    baseBytes, serverSizes[i], totalAllBytes,
                    progress, ct
                );

                if (fileResult != UpdateStatus.DownloadSuccess)
                    return fileResult;

                completedBytes = baseBytes + serverSizes[i];
                TalmeroDebug.Log("[AppUpdator] [" + currentFileName + "] Download completed.");
            }

            // The first .exe in list order becomes the installer. With none, the downloaded files
            // stay on disk but the result is Failed.
            string exeFile = Array.Find(updateInfo.installerFiles,
                (f) => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));

            if (exeFile == null)
            {
                TalmeroDebug.LogError("[AppUpdator] No .exe installer found in installerFiles.");
                return UpdateStatus.Failed;
            }

            _readyInstallerPath = Path.Combine(versionDir, exeFile);

            // Checked again after the downloads, since they used space on the same drive.
            if (!CheckDriveSpace(DownloadCacheDir, _product))
            {
                TalmeroDebug.LogError("[AppUpdator] Not enough free space to install.");
                return UpdateStatus.InsufficientSpace;
            }

            TalmeroDebug.Log("[AppUpdator] All installer files downloaded.");
            return UpdateStatus.Ready;
        }

        /// <summary>
        /// Downloads one file into a .part beside its target and resumes an existing .part when the
        /// server answers a range probe with 206. It then verifies the hash and moves the file into
        /// place. Returns DownloadSuccess, DownloadCanceled, DownloadFailed, or Failed on a hash or
        /// move error. A canceled transfer keeps the .part for a later resume, while other failures
        /// delete it.
        /// </summary>
        private async UniTask<UpdateStatus> DownloadSingleFileAsync(
            string fileName,
            string filePath,
            string fileUrl,
            AppBuildInfo buildInfo,
            long completedBytesBase,
            long fileSize,
            long totalAllBytes,
            IProgress<float> progress,
            CancellationToken ct)
        {
            // .part file is stored in the same folder as the target file
            string partPath = filePath + ".part";

            // Check for existing partial download
            long existingSize = File.Exists(partPath) ? new FileInfo(partPath).Length : 0;
            // Full size read from the resume probe's Content-Range; it stays 0 when there is no
            // resumable .part.
            long totalBytes = 0;
            bool useResume = false;

            if (existingSize > 0)
            {
                TalmeroDebug.Log("[AppUpdator] [" + fileName + "] Found partial download (" + existingSize + " bytes). Checking range support...");

                try
                {
                    TalmeroResponse probeResp = await TalmeroNetworking.RequestAsync(new TalmeroRequest
                    {
                        Url = fileUrl,
                        Method = "GET",
                        LogPrefix = "AppUpdator",
                        Cancellation = ct,
                        DownloadFile = true,
                        Tiemout = 10,
                        Headers = new Dictionary<string, string>
                        {
                            { "Range", "bytes=0-0" }
                        }
                    });

                    // 206 Partial Content means the server honoured the Range header, so the
                    // download can append from the current .part length. Any other status means a
                    // fresh download.
                    if (probeResp.StatusCode == 206)
                    {
                        useResume = true;

                        string contentRange = null;
                        if (probeResp.ResponseHeaders?.TryGetValue("Content-Range", out contentRange) == true)
                        {
                            int lastSlash = contentRange.LastIndexOf('/');
                            if (lastSlash >= 0 && long.TryParse(contentRange.Substring(lastSlash + 1), out long parsedSize))
                                totalBytes = parsedSize;
                        }

                        TalmeroDebug.Log("[AppUpdator] [" + fileName + "] Resuming from " + existingSize + " / " + totalBytes + " bytes.");
                    }
                    else
                    {
                        TalmeroDebug.Log("[AppUpdator] [" + fileName + "] Server does not support Range. Starting fresh download.");
                        IOUtils.DeleteFile(partPath, true);
                        existingSize = 0;
                    }
                }
                catch (OperationCanceledException)
                {
                    return UpdateStatus.DownloadCanceled;
                }
                catch (Exception ex)
                {
                    TalmeroDebug.Log("[AppUpdator] [" + fileName + "] Range probe failed (" + ex.Message + "). Starting fresh download.");
                    IOUtils.DeleteFile(partPath, true);
                    existingSize = 0;
                }
            }

            // Discard a partial file that is not smaller than the full file
            long effectiveSize = fileSize > 0 ? fileSize : totalBytes;
            // effectiveSize prefers the size passed in from the caller's probe or cache check,
            // then the resume probe's size. When both are 0 this check is skipped and the .part is
            // resumed as it is.
            if (useResume && effectiveSize > 0 && existingSize >= effectiveSize)
            {
                TalmeroDebug.Log("[AppUpdator] [" + fileName + "] Partial file too large (" + existingSize + " >= " + effectiveSize + "). Starting fresh download.");
                IOUtils.DeleteFile(partPath, true);
                existingSize = 0;
                useResume = false;
            }

            // Append continues the .part after the range bytes=N-, where N is its current length;
            // Create truncates it for a full download.
            FileMode openMode = useResume ? FileMode.Append : FileMode.Create;
            Dictionary<string, string> headers = !useResume ? new Dictionary<string, string>()
                : new Dictionary<string, string> { { "Range", "bytes=" + existingSize + "-" } };

            long resumeStart = useResume && existingSize > 0 ? existingSize : 0;

            // Maps this request's fraction p onto the overall fraction across all files. Example:
            // base 100, file size 1000, resuming from 400, total 1400; p = 0.5 gives 400 + 300 =
            // 700 file bytes and reports 800/1400 ≈ 0.571. No callback is passed when the total or
            // this file's size is unknown.
            IProgress<float> downProgress = progress != null && totalAllBytes > 0 && effectiveSize > 0
                ? new Progress<float>((float p) =>
                {
                    long currentFileBytes = resumeStart + (long)(p * (effectiveSize - resumeStart));
                    progress.Report((float)(completedBytesBase + currentFileBytes) / totalAllBytes);
                })
                : null;

            TalmeroResponse downloadResp;
            try
            {
                // FileShare.None blocks other opens of the .part during the transfer, and the
                // using block closes the stream before the hash is read.
                using (FileStream fileStream = new FileStream(partPath, openMode, FileAccess.Write, FileShare.None))
                {
                    downloadResp = await TalmeroNetworking.RequestAsync(new TalmeroRequest
                    {
                        Url = fileUrl,
                        Method = "GET",
                        LogPrefix = "AppUpdator",
                        DownloadFile = true,
                        DownloadStream = fileStream,
                        Cancellation = ct,
                        Headers = headers,
                        Progress = downProgress,
                        Tiemout = -1
                    });
                }
            }
            catch (OperationCanceledException)
            {
                // The .part stays on disk so the next attempt can resume from it.
                return UpdateStatus.DownloadCanceled;
            }
            catch (Exception ex)
            {
                IOUtils.DeleteFile(partPath, true);
                TalmeroDebug.LogError("[AppUpdator] [" + fileName + "] Error while downloading: " + ex.Message);
                return UpdateStatus.DownloadFailed;
            }

            if (downloadResp.Status != TalmeroRequestStatus.Success)
            {
                IOUtils.DeleteFile(partPath, true);
                TalmeroDebug.LogError("[AppUpdator] [" + fileName + "] Download failed: " + downloadResp.ErrorMessage);
                return UpdateStatus.DownloadFailed;
            }

            // Verify hash before accepting the file
            await TalmeroTask.SwitchToTaskPool();

            // The .part is hashed against the manifest entry for the final file name, so the final
            // file appears only after it has been verified.
            if (!CheckHash(partPath, buildInfo, fileName))
            {
                IOUtils.DeleteFile(partPath, true);
                await TalmeroTask.SwitchToMainThread();
                return UpdateStatus.Failed;
            }

            // Move .part to the final file
            IOResult moveResult = IOUtils.MoveFile(partPath, filePath, createDirectoryIfNotExist: true, overwrite: true);
            if (moveResult != IOResult.Success)
            {
                IOUtils.DeleteFile(partPath, true);
                await TalmeroTask.SwitchToMainThread();
                TalmeroDebug.LogError("[AppUpdator] Failed to finalize " + fileName + ".");
                return UpdateStatus.Failed;
            }

            await TalmeroTask.SwitchToMainThread();
            return UpdateStatus.DownloadSuccess;
        }

        /// <summary>
        /// Picks drive C when it is a ready fixed drive, otherwise the first ready fixed drive in
        /// GetDrives order. It returns an empty string when there is none, which keeps
        /// InitializeUpdator from marking the updater initialized.
        /// </summary>
        private static string ResolveDownloadDir(string middleware)
        {
            string rootPath = null;

            DriveInfo cDrive = new DriveInfo("C");
            if (cDrive.IsReady && cDrive.DriveType == DriveType.Fixed)
            {
                rootPath = cDrive.RootDirectory.FullName;
            }
            else
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                    {
                        rootPath = drive.RootDirectory.FullName;
                        break;
                    }
                }
            }

            if (rootPath == null)
            {
                TalmeroDebug.LogError("[AppUpdator] No fixed drive found.");
                return "";
            }

            // The middleware segment ends in "/", so the result ends with a separator. An empty
            // segment gives the shared Sellafen temp folder.
            return Path.Combine(rootPath, "Temp\\Sellafen\\", middleware);
        }

        /// <summary>
        /// Compares the free GB on the drive of path with the product's requirement. Example: the
        /// Viewer needs 1, so 0.8 GB free fails, and a drive whose space cannot be read fails too.
        /// Only the root matters, so checking the cache folder or the installer path checks the
        /// same drive.
        /// </summary>
        private bool CheckDriveSpace(string path, SellafenProduct product)
        {
            string root = Path.GetPathRoot(path);
            DriveSpaceInfo spaceInfo = IOUtils.GetDriveSpace(root, ByteUnit.GB);

            double requiredSpace;
            if (!_productRequiredSpaces.TryGetValue(product, out requiredSpace))
                requiredSpace = 10;

            if (!spaceInfo.IsValid || spaceInfo.FreeSpace < requiredSpace)
            {
                TalmeroDebug.LogError("[AppUpdator] Not enough free space on " + root
                                   + " (" + spaceInfo.FreeSpace.ToString("F1")
                                   + "GB free, " + requiredSpace + "GB required).");
                return false;
            }

            return true;
        }
    }
}
