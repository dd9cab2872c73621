/*
 * Most helpers here turn file-system outcomes into IOResult values or empty strings instead of
 * throwing. Cross-process file locks work by keeping one exclusive FileStream open per normalized
 * path in a shared dictionary guarded by one gate object, so LockFile, UnlockFile, UnlockAll,
 * GetLockState and LockedFileList all see the same state. The directory and file operations follow
 * one pattern: validate paths, check existence, act, then log any exception through TalmeroDebug
 * unless silenced. Their Retry variants loop over them with a sleep between attempts. Zip, hash
 * and drive-space helpers wrap System.IO.Compression, System.Security.Cryptography and DriveInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;
using System.Security;


namespace Talmero.Core
{

    /// <summary>
    /// A IO utilities class
    /// </summary>

    public static class IOUtils
    {

        #region  Locks

        /// <summary>
        /// LockedByCurrentProcess is decided from the in-memory table alone; LockedByOtherProcess
        /// means an exclusive open attempt failed with an IOException.
        /// </summary>
        public enum FileLockState { Unlocked, LockedByCurrentProcess, LockedByOtherProcess }

        /// <summary>
        /// Every read and write of _locks happens inside lock(_gate), so the table and the open
        /// streams stay consistent across threads of this process.
        /// </summary>
        static readonly object _gate = new();
        /// <summary>
        /// Keys are full paths from Path.GetFullPath compared case-insensitively, so "a\x.lock" and
        /// "A\X.LOCK" from the same working directory map to one entry. Each value is the open
        /// stream that keeps the OS-level lock alive; disposing it releases the lock.
        /// </summary>
        static readonly Dictionary<string, FileStream> _locks = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns true when the lock is acquired or already held here, and false when the
        /// exclusive open fails with IOException. Locking an already-held path is not counted, so
        /// one UnlockFile releases it. Exceptions other than IOException, such as access denial,
        /// propagate to the caller.
        /// </summary>
        public static bool LockFile(string lockFilePath)
        {

            // Check and add happen under one gate, so two threads of this process cannot race to
            // open the same path, where the loser would see its own process's stream as a foreign
            // lock.
            lock (_gate)
            {
                var full = Path.GetFullPath(lockFilePath);

                // 本进程已锁
                if (_locks.ContainsKey(full)) return true;

                // 跨进程尝试加锁：OpenOrCreate + ShareNone
                var dir = Path.GetDirectoryName(full);
                // Parent folders are created so the lock file can be made on first use; a path
                // with no directory part skips this.
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

                try
                {
                    // FileShare.None makes any other open of this file fail, from this process or
                    // another, until the stream is disposed; OpenOrCreate keeps any existing
                    // content.
                    var fs = new FileStream(
                        full,
                        FileMode.OpenOrCreate,
                        FileAccess.ReadWrite,
                        FileShare.None
                    );

                    // The stream stays open after return because it is the lock itself; only
                    // UnlockFile or UnlockAll dispose it.
                    _locks.Add(full, fs);
                    return true;
                }
                catch (IOException)
                {
                    // 被其他进程锁住
                    return false;
                }
            }
        }

        /// <summary>
        /// Releases a lock only if this process holds it and returns false otherwise; deleteFile
        /// removes the lock file after closing.
        /// </summary>
        public static bool UnlockFile(string lockFilePath, bool deleteFile = true)
        {
            lock (_gate)
            {
                var full = Path.GetFullPath(lockFilePath);
                if (!_locks.TryGetValue(full, out var fs)) return false; // 本进程未持有

                // The entry is removed before disposing, so a throwing Dispose still leaves the
                // path marked unlocked in the table.
                _locks.Remove(full);

                try { fs.Dispose(); } catch { /* ignore */ }

                // Deletion must come after Dispose, because while the stream is open with
                // FileShare.None the delete fails. TryDeleteFile swallows errors, so the return
                // value does not say whether the file was removed.
                if (deleteFile)
                    TryDeleteFile(full);

                return true;
            }
        }

        /// <summary>
        /// Returns how many streams were disposed without throwing; deletion is attempted for every
        /// entry even when its Dispose threw. An empty table returns 0 at once.
        /// </summary>
        public static int UnlockAll(bool deleteFiles = true)
        {
            lock (_gate)
            {
                if (_locks.Count == 0) return 0;

                // 拷贝一份再操作，防止遍历时修改
                var snapshot = new List<KeyValuePair<string, FileStream>>(_locks);
                // Cleared up front, so the table is already empty even if a later step throws out
                // of the loop.
                _locks.Clear();

                int unlocked = 0;
                foreach (var kv in snapshot)
                {
                    try
                    {
                        kv.Value.Dispose();
                        unlocked++;
                    }
                    catch { /* ignore */ }

                    if (deleteFiles)
                        TryDeleteFile(kv.Key);
                }

                return unlocked;
            }
        }

        /// <summary>
        /// Best-effort delete: a missing file is skipped and any failure is ignored, so callers get
        /// no signal either way.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
                // ignore
            }
        }


        /// <summary>
        /// Any state other than Unlocked counts, including a lock held by this process.
        /// </summary>
        public static bool IsLocked(string lockFilePath)
        {
            return GetLockState(lockFilePath) != FileLockState.Unlocked;
        }

        public static bool IsLockedByCurrentProcess(string lockFilePath)
        {
            return GetLockState(lockFilePath) == FileLockState.LockedByCurrentProcess;
        }

        public static bool IsLockedByOtherProcess(string lockFilePath)
        {
            return GetLockState(lockFilePath) == FileLockState.LockedByOtherProcess;
        }

        /// <summary>
        /// Only the in-memory check runs under the gate; the file probe runs outside it, so the
        /// answer reflects just the moment each check ran.
        /// </summary>
        public static FileLockState GetLockState(string lockFilePath)
        {
            var full = Path.GetFullPath(lockFilePath);

            // 1) 本进程持有（无论文件是否存在，都算 current）
            lock (_gate)
            {
                if (_locks.ContainsKey(full))
                    return FileLockState.LockedByCurrentProcess;
            }

            // 2) 文件不存在，自然没锁
            if (!File.Exists(full))
                return FileLockState.Unlocked;

            // 3) 试探独占打开：能独占 => 没锁；失败 => 被别的进程锁定
            try
            {
                // The probe stream is closed on return, releasing the brief exclusive handle. The
                // open needs read-write access; an UnauthorizedAccessException is not an
                // IOException and propagates.
                using var _ = new FileStream(full, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return FileLockState.Unlocked; // 能拿到就视为没锁
            }
            catch (IOException)
            {
                // Every IOException lands here, including a file that is merely held open by some
                // other program without using this lock scheme.
                return FileLockState.LockedByOtherProcess;
            }
        }

        /// <summary>获取所有被当前进程锁定的文件路径（内部持有的锁）。</summary>
        public static List<string> LockedFileList()
        {
            // A copy is returned so callers can iterate without holding the gate; later lock
            // changes do not alter it.
            var list = new List<string>();
            lock (_gate)
            {
                foreach (var kv in _locks)
                    list.Add(kv.Key);
            }
            return list;
        }

        #endregion


        #region Directory operations


        /// <summary>
        /// Copies the files first, then recurses into subdirectories. It returns at the first file
        /// that already exists while overwrite is false, or at the first failing subdirectory, and
        /// leaves the files copied so far in place. Any exception is logged and reported as
        /// Unknown; this method has no silence option.
        /// </summary>
        public static IOResult CopyDirectory(string sourceDir, string destinationDir, bool overwrite = false)
        {

            if (string.IsNullOrEmpty(sourceDir) || string.IsNullOrEmpty(destinationDir))
            {
                return IOResult.InvalidPath;
            }

            if (!Directory.Exists(sourceDir))
            {
                return IOResult.NotExist;
            }

            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(sourceDir);
                // Subdirectories are listed before the destination is created, so a destination
                // placed inside the source does not show up in this level's list.
                DirectoryInfo[] dirInfos = dirInfo.GetDirectories();

                Directory.CreateDirectory(destinationDir);

                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    string destinationFile = Path.Combine(destinationDir, file.Name);
                    // Example: with overwrite false and dest\a.txt present, the method returns
                    // Exist before copying a.txt or any later file.
                    if (!overwrite && File.Exists(destinationFile))
                    {
                        return IOResult.Exist;
                    }

                    file.CopyTo(destinationFile, overwrite);
                }

                foreach (DirectoryInfo subDirInfo in dirInfos)
                {
                    string subDir = Path.Combine(destinationDir, subDirInfo.Name);
                    // The recursion passes overwrite on, and a nested Exist or Unknown reaches the
                    // top caller unchanged.
                    IOResult ret = CopyDirectory(subDirInfo.FullName, subDir, overwrite);
                    if (ret != IOResult.Success)
                    {
                        return ret;
                    }
                }
                return IOResult.Success;
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"IOUtils[CopyDirectory]: copy directory failed, see: {e}");
                return IOResult.Unknown;
            }
        }

        /// <summary>
        /// A path counts as local when its root matches a drive whose type is not Network. A UNC
        /// root, which starts with two backslashes, or a root that matches no drive gives false.
        /// Example: "C:\data\x" has root "C:\", which equals the drive name "C:\", so a Fixed drive
        /// gives true.
        /// </summary>
        public static bool IsLocalDirectory(string path)
        {
            DirectoryInfo d = new DirectoryInfo(path);
            if (d.Root.FullName.StartsWith(@"\\")) return false;  // is a UNC path instead.

            DriveInfo[] di = DriveInfo.GetDrives();
            for (int i = 0; i < di.Length; i++)
            {
                if (string.Compare(d.Root.FullName, di[i].Name, StringComparison.OrdinalIgnoreCase) == 0)
                    return (di[i].DriveType != DriveType.Network);
            }
            return false;
        }

        /// <summary>
        /// Applies the IsLocalDirectory test to the folder that contains the file.
        /// </summary>
        public static bool IsLocalFile(string file)
        {
            DirectoryInfo d = new DirectoryInfo(Path.GetDirectoryName(file));
            if (d.Root.FullName.StartsWith(@"\\")) return false;  // is a UNC path instead.

            DriveInfo[] di = DriveInfo.GetDrives();
            for (int i = 0; i < di.Length; i++)
            {
                if (string.Compare(d.Root.FullName, di[i].Name, StringComparison.OrdinalIgnoreCase) == 0)
                    return (di[i].DriveType != DriveType.Network);
            }
            return false;
        }

        /// <summary>
        /// Lazily yields each directory with its subdirectories and files, depth-first, with a
        /// directory produced before any of its descendants. Each level is read only when the
        /// iterator reaches it, so file-system exceptions surface during enumeration, not at the
        /// call. With recursive false only root is produced.
        /// </summary>
        public static IEnumerable<(string currDir, string[] subDirs, string[] newFiles)>
        DirectoryTraversal(string root, bool recursive)
        {
            string[] dirs = Directory.GetDirectories(root);
            string[] files = Directory.GetFiles(root);
            yield return (root, dirs, files);
            if (recursive)
                foreach (string d in dirs)
                    foreach (var t in DirectoryTraversal(d, recursive))
                        yield return t;
        }



        /// <summary>
        /// Create the folder 
        /// </summary>
        /// <param name="path">Folder path</param>
        ///<returns>Is successful to Create or notq</returns>
        public static IOResult CreateFolder(string path, bool silence = false)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return IOResult.InvalidPath;
                }

                // An existing folder reports Exist rather than Success, so a caller that only
                // needs the folder present must accept both.
                if (Directory.Exists(path))
                {
                    return IOResult.Exist;
                }

                DirectoryInfo di = Directory.CreateDirectory(path);
                if (di == null || !di.Exists)
                {
                    return IOResult.Unknown;
                }
                return IOResult.Success;
            }
            catch (Exception e)
            {
                // silence suppresses only the log line; the result is Unknown either way.
                if (!silence) TalmeroDebug.LogError($"Create folder failed: {e}");
                return IOResult.Unknown;
            }
        }

        /// <summary>
        /// Delete the folder
        /// </summary>
        /// <param name="path">Folder path</param>
        /// <returns>Is successful to Remove or not</returns>
        public static IOResult DeleteFolder(string path, bool silence = false)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return IOResult.InvalidPath;
                }

                if (!Directory.Exists(path))
                {
                    return IOResult.NotExist;
                }

                // The recursive delete removes all contents. Open handles or access errors make it
                // throw, which is reported as Unknown.
                Directory.Delete(path, true);
                return IOResult.Success;
            }
            catch (Exception e)
            {
                if (!silence) TalmeroDebug.LogError($"IOUtils[DeleteFile]: remove folder failed[{e.Message}] see: {e}");
                return IOResult.Unknown;
            }
        }

        /// <summary>
        /// Calls DeleteFolder up to retryCount times, with values below 1 raised to 1, and stops on
        /// Success or NotExist. Every other result, InvalidPath included, is retried. Sleeps happen
        /// only between attempts: the defaults give 5 tries and at most 4 × 50 = 200 ms of
        /// sleeping. Returns the last attempt's result.
        /// </summary>
        public static IOResult DeleteFolderRetry(string path, int retryCount = 5, int sleepTimeMs = 50, bool silence = false)
        {
            IOResult ret = IOResult.Unknown;
            retryCount = Math.Max(1, retryCount);

            for (int i = 0; i < retryCount; i++)
            {
                ret = DeleteFolder(path, silence);
                if (ret == IOResult.Success || ret == IOResult.NotExist) return ret;

                if (i < retryCount - 1)
                {
                    Thread.Sleep(sleepTimeMs);
                }
            }

            return ret;
        }

        /// <summary>
        /// Each folder is deleted independently and one failure does not stop the rest; results are
        /// index-aligned with folders. silence comes before the params array, so it must be passed
        /// ahead of the paths. Null or empty input returns an empty list.
        /// </summary>
        public static List<IOResult> DeleteFolders(bool silence = false, params string[] folders)
        {
            if (folders == null || folders.Length == 0) return new List<IOResult>(0);

            List<IOResult> ret = new List<IOResult>(folders.Length);

            foreach (var folder in folders)
            {
                IOResult item = DeleteFolder(folder, silence);
                ret.Add(item);
            }
            return ret;
        }

        /// <summary>
        /// Works like DeleteFolders, but each entry goes through DeleteFolderRetry, so the sleep
        /// time adds up across failing folders.
        /// </summary>
        public static List<IOResult> DeleteFoldersRetry(int retryCount = 5, int sleepTimeMS = 50, bool silence = false, params string[] folders)
        {
            if (folders == null || folders.Length == 0) return new List<IOResult>(0);

            List<IOResult> ret = new List<IOResult>(folders.Length);

            foreach (var folder in folders)
            {
                IOResult item = DeleteFolderRetry(folder, retryCount, sleepTimeMS, silence);
                ret.Add(item);
            }
            return ret;
        }

        /// <summary>
        /// When overwrite is true, an existing destination is deleted recursively first, and that
        /// deletion is not undone if the move then fails.
        /// </summary>
        public static IOResult MoveFolder(string sourceDir, string destinationDir, bool overwrite = false, bool silence = false)
        {
            try
            {
                if (string.IsNullOrEmpty(sourceDir) || string.IsNullOrEmpty(destinationDir))
                {
                    return IOResult.InvalidPath;
                }

                if (!Directory.Exists(sourceDir))
                {
                    return IOResult.NotExist;
                }

                if (Directory.Exists(destinationDir))
                {
                    if (!overwrite) return IOResult.Exist;

                    Directory.Delete(destinationDir, true);
                }

                // Directory.Move needs a destination that does not exist, which the step above
                // ensures; a move across volumes throws and is reported as Unknown.
                Directory.Move(sourceDir, destinationDir);
                return IOResult.Success;
            }
            catch (Exception e)
            {
                if (!silence) TalmeroDebug.LogError($"IOUtils[MoveFolder]: move folder failed, see: {e}");
                return IOResult.Unknown;
            }
        }

        /// <summary>
        /// Retries MoveFolder the same way as DeleteFolderRetry, except that Exist ends the loop at
        /// once because waiting cannot change it. InvalidPath and Unknown are still retried.
        /// </summary>
        public static IOResult MoveFolderRetry(
            string sourceDir,
            string destinationDir,
            int retryCount = 5,
            int sleepTimeMS = 50,
            bool overwrite = false,
            bool silence = false)
        {
            IOResult ret = IOResult.Unknown;
            retryCount = Math.Max(1, retryCount);

            for (int i = 0; i < retryCount; i++)
            {
                ret = MoveFolder(sourceDir, destinationDir, overwrite, silence);
                if (ret == IOResult.Success || ret == IOResult.NotExist) return ret;

                if (ret == IOResult.Exist) break;

                if (i < retryCount - 1)
                {
                    Thread.Sleep(sleepTimeMS);
                }
            }

            return ret;
        }



        #endregion

        #region File operations
        /// <summary>
        /// Delete the file
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>Is successful to delete or not</returns>
        public static IOResult DeleteFile(string path, bool silence = false)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return IOResult.InvalidPath;
                }

                // A path naming a directory is not a file here, so it gives NotExist.
                if (!File.Exists(path))
                {
                    return IOResult.NotExist;
                }

                File.Delete(path);
                return IOResult.Success;
            }
            catch (Exception e)
            {
                if (!silence) TalmeroDebug.LogError($"IOUtils[DeleteFile]: remove file failed, see: {e}");
                return IOResult.Unknown;
            }
        }

        /// <summary>
        /// Same loop as DeleteFolderRetry, except that InvalidPath also stops it at once, since
        /// retrying cannot make the path valid.
        /// </summary>
        public static IOResult DeleteFileRetry(string path, int retryCount = 5, int sleepTimeMS = 50, bool silence = false)
        {

            IOResult ret = IOResult.Unknown;
            retryCount = Math.Max(1, retryCount);

            for (int i = 0; i < retryCount; i++)
            {
                ret = DeleteFile(path, silence);
                if (ret == IOResult.Success || ret == IOResult.NotExist) return ret;
                if (ret == IOResult.InvalidPath) break;

                if (i < retryCount - 1)
                {
                    Thread.Sleep(sleepTimeMS);
                }
            }

            return ret;
        }




        /// <summary>
        /// Each file is deleted independently, with results index-aligned to files; null or empty
        /// input gives an empty list.
        /// </summary>
        public static List<IOResult> DeleteFiles(bool silence = false, params string[] files)
        {
            if (files == null || files.Length == 0) return new List<IOResult>(0);

            List<IOResult> ret = new List<IOResult>(files.Length);

            foreach (var file in files)
            {
                IOResult item = DeleteFile(file, silence);
                ret.Add(item);
            }

            return ret;
        }

        /// <summary>
        /// Every entry goes through DeleteFileRetry, so the delays of several failing files add up.
        /// </summary>
        public static List<IOResult> DeleteFilesRetry(int retryCount = 5, int sleepTimeMS = 50, bool silence = false, params string[] files)
        {
            if (files == null || files.Length == 0) return new List<IOResult>(0);

            List<IOResult> ret = new List<IOResult>(files.Length);

            foreach (var file in files)
            {
                IOResult item = DeleteFileRetry(file, retryCount, sleepTimeMS, silence);
                ret.Add(item);
            }

            return ret;
        }

        /// <summary>
        /// All existence checks run before anything changes, so with overwrite false nothing is
        /// touched when the destination exists.
        /// </summary>
        public static IOResult MoveFile(string soureFile, string destinationFile, bool createDirectoryIfNotExist = true, bool overwrite = false, bool silence = false)
        {
            try
            {
                if (string.IsNullOrEmpty(soureFile) || string.IsNullOrEmpty(destinationFile))
                {
                    return IOResult.InvalidPath;
                }

                if (!File.Exists(soureFile))
                {
                    return IOResult.NotExist;
                }

                if (File.Exists(destinationFile))
                {
                    if (!overwrite) return IOResult.Exist;

                    // The old destination is deleted before the move; if the move then fails, it
                    // stays gone.
                    File.Delete(destinationFile);
                }

                string destinationDir = Path.GetDirectoryName(destinationFile);
                // When createDirectoryIfNotExist is false and the folder is missing, File.Move
                // throws and the result is Unknown. A bare file name has no directory part and
                // lands in the current directory.
                if (createDirectoryIfNotExist && !string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }

                File.Move(soureFile, destinationFile);
                return IOResult.Success;
            }
            catch (Exception e)
            {
                if (!silence) TalmeroDebug.LogError($"IOUtils[MoveFile]: move file failed, see: {e}");
                return IOResult.Unknown;
            }
        }


        /// <summary>
        /// Retry loop over MoveFile: Success and NotExist return, Exist breaks at once, and other
        /// results sleep and try again.
        /// </summary>
        public static IOResult MoveFileRetry(string soureFile, string destinationFile, int retryCount = 5, int sleepTimeMS = 50, bool createDirectoryIfNotExist = true, bool overwrite = false, bool silence = false)
        {

            IOResult ret = IOResult.Unknown;
            retryCount = Math.Max(1, retryCount);

            for (int i = 0; i < retryCount; i++)
            {
                ret = MoveFile(soureFile, destinationFile, createDirectoryIfNotExist, overwrite, silence);
                if (ret == IOResult.Success || ret == IOResult.NotExist) return ret;

                if (ret == IOResult.Exist) break;

                if (i < retryCount - 1)
                {
                    Thread.Sleep(sleepTimeMS);
                }
            }

            return ret;
        }


        /// <summary>
        /// Same steps as MoveFile but copies, so the source is left in place.
        /// </summary>
        public static IOResult CopyFile(string sourceFile, string destinationFile, bool createDirectoryIfNotExist = true, bool overwrite = false, bool silence = false)
        {
            try
            {
                if (string.IsNullOrEmpty(sourceFile) || string.IsNullOrEmpty(destinationFile))
                {
                    return IOResult.InvalidPath;
                }

                if (!File.Exists(sourceFile))
                {
                    return IOResult.NotExist;
                }

                if (File.Exists(destinationFile))
                {
                    if (!overwrite) return IOResult.Exist;

                    File.Delete(destinationFile);
                }

                string destinationDir = Path.GetDirectoryName(destinationFile);
                if (createDirectoryIfNotExist && !string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }

                // Copy is called without overwrite because any existing destination was already
                // removed above.
                File.Copy(sourceFile, destinationFile);
                return IOResult.Success;
            }
            catch (Exception e)
            {
                if (!silence) TalmeroDebug.LogError($"IOUtils[CopyFile]: copy file failed, see: {e}");
                return IOResult.Unknown;
            }

        }

        /// <summary>
        /// Retry loop over CopyFile with the same stop rules as MoveFileRetry.
        /// </summary>
        public static IOResult CopyFileRetry(string sourceFile, string destinationFile, int retryCount = 5, int sleepTimeMS = 50, bool createDirectoryIfNotExist = true, bool overwrite = false, bool silence = false)
        {

            IOResult ret = IOResult.Unknown;
            retryCount = Math.Max(1, retryCount);

            for (int i = 0; i < retryCount; i++)
            {
                ret = CopyFile(sourceFile, destinationFile, createDirectoryIfNotExist, overwrite, silence);
                if (ret == IOResult.Success || ret == IOResult.NotExist) return ret;

                if (ret == IOResult.Exist) break;

                if (i < retryCount - 1)
                {
                    Thread.Sleep(sleepTimeMS);
                }
            }

            return ret;
        }

        /// <summary>
        /// Hashes the stream from its current position to the end. MD5 and SHA256 come out as
        /// lowercase hex without separators: bytes AB 01 become "AB-01" from BitConverter, then
        /// "ab01". XXHash results are decimal integers from ToString, a different text form from
        /// the hex digests. Any other HashType gives an empty string.
        /// </summary>
        private static string FileHash(Stream stream, HashType hashType)
        {
            switch (hashType)
            {
                case HashType.MD5:
                    using (var md5 = MD5.Create())
                    {
                        var hash = md5.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                    }

                case HashType.SHA256:
                    using (var sha256 = SHA256.Create())
                    {
                        var hash = sha256.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                    }

                case HashType.XXHash32:
                    return XXHash.Hash32(stream).ToString();

                case HashType.XXHash64:
                    return XXHash.Hash64(stream).ToString();

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string for an empty path, a missing file, an unlisted hash type or any
        /// exception (which is logged), so an empty result cannot tell these cases apart.
        /// </summary>
        public static string GetFileHash(string path, HashType hashType)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }

                if (!File.Exists(path))
                {
                    return string.Empty;
                }

                // The file is opened read-only and closed when the method returns, after hashing
                // has finished.
                using var stream = File.OpenRead(path);
                return FileHash(stream, hashType);

            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"Get file hash failed: {e}");
                return string.Empty;
            }
        }


        #endregion

        #region Extract and Create ZIP

        /// <summary>
        /// 解压 zip 文件
        /// </summary>
        public static void ExtractZip(string zipPath, string extractPath, IProgress<float>? progress = null)
        {
            // Without a progress sink, extraction goes through ZipFile.ExtractToDirectory, which
            // throws if a target file already exists. With one, entries are written one by one and
            // existing files are overwritten. Both paths throw on failure instead of returning a
            // result.
            if (progress == null)
            {
                ExtractZipWithoutProgress(zipPath, extractPath);
            }
            else
            {
                ExtractZipWithProgress(zipPath, extractPath, progress);
            }
        }

        private static void ExtractZipWithoutProgress(string zipPath, string extractPath)
        {
            ZipFile.ExtractToDirectory(zipPath, extractPath);
        }

        private static void ExtractZipWithProgress(string zipPath, string extractPath, IProgress<float>? progress = null)
        {
            using ZipArchive archive = ZipFile.OpenRead(zipPath);
            // The entry count is taken once and is the denominator for every progress report.
            int totalEntries = archive.Entries.Count;
            int processedEntries = 0;

            // An empty extractPath means the current directory. The trailing separator keeps the
            // prefix test exact: base "C:\out\" rejects "C:\outside\a.txt", which a base of
            // "C:\out" would accept.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(extractPath) ? "." : extractPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            foreach (var entry in archive.Entries)
            {
                string destinationPath = Path.GetFullPath(Path.Combine(basePath, entry.FullName));
                // An entry whose resolved path leaves the base, such as "../x.txt", stops the
                // whole extraction with an IOException, and entries already written stay. Ordinal
                // comparison makes this test case-sensitive.
                if (!destinationPath.StartsWith(basePath, StringComparison.Ordinal))
                {
                    throw new IOException($"Zip entry '{entry.FullName}' is outside the target directory.");
                }
                //Get folder path
                string directoryPath = Path.GetDirectoryName(destinationPath);
                // The parent folder is created for every entry, which covers archives that list
                // files without separate directory entries.
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // Ignore the folder
                if (!string.IsNullOrEmpty(entry.Name))
                {
                    // Directory entries have an empty Name because their FullName ends in a slash;
                    // their folder was already made above, so only file entries are written.
                    entry.ExtractToFile(destinationPath, true);
                }

                processedEntries++;
                // Progress counts entries, not bytes: 3 of 4 entries gives 0.75. An empty archive
                // never enters the loop, so nothing is divided by zero and nothing is reported.
                progress.Report((float)processedEntries / totalEntries);
            }
        }

        /// <summary>
        /// 创建 zip 压缩包
        /// </summary>
        public static void CreateZip(string sourceDir, string zipPath, IProgress<float>? progress = null)
        {
            // Same split as ExtractZip: CreateFromDirectory when there is no progress sink, one
            // entry at a time when there is one. Both throw on failure.
            if (progress == null)
            {
                CreateZipWithoutProgress(sourceDir, zipPath);
            }
            else
            {
                CreateZipWithProgress(sourceDir, zipPath, progress);
            }
        }

        private static void CreateZipWithoutProgress(string sourceDir, string zipPath)
        {
            // includeBaseDirectory false names entries relative to sourceDir, matching the names
            // built in the progress variant.
            ZipFile.CreateFromDirectory(sourceDir, zipPath, CompressionLevel.Optimal, false);
        }

        private static void CreateZipWithProgress(string sourceDir, string zipPath, IProgress<float> progress)
        {
            // Only files are listed, so empty directories are left out of an archive built with
            // progress.
            string[] files = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
            int totalFiles = files.Length;
            int processedFiles = 0;
            using ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
            foreach (var file in files)
            {
                // Entry names come from GetRelativePath and use the platform separator, for
                // example "sub\a.txt" on Windows.
                string entryName = Path.GetRelativePath(sourceDir, file);
                archive.CreateEntryFromFile(file, entryName, CompressionLevel.Optimal);
                processedFiles++;
                // Reports once per file: 2 of 8 files gives 0.25, and no files means no report.
                progress.Report((float)processedFiles / totalFiles);
            }
        }
        #endregion


        #region Drive space

        /// <summary>
        /// Resolves path to its volume root, reads the sizes from DriveInfo and divides them by the
        /// unit. It returns Invalid for an empty path, a missing root, a drive that is not ready,
        /// or any exception, which is logged. Relative paths resolve against the current directory.
        /// </summary>
        public static DriveSpaceInfo GetDriveSpace(string path, ByteUnit unit = ByteUnit.GB)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return DriveSpaceInfo.Invalid;

                string fullPath = Path.GetFullPath(path);
                string? root = Path.GetPathRoot(fullPath);

                if (string.IsNullOrEmpty(root))
                    return DriveSpaceInfo.Invalid;

                DriveInfo drive = new DriveInfo(root);

                // 驱动器不 Ready（没插盘 / 卷不可用）
                if (!drive.IsReady)
                    return DriveSpaceInfo.Invalid;

                // 转换为指定单位
                double divisor = UnitDivisor(unit);

                double total = drive.TotalSize / divisor;
                // AvailableFreeSpace is the space open to the current user and can be below the
                // drive's total free space, so used also counts space this user cannot use.
                // Example in GB: 500 GiB total and 120 GiB available gives 380 used.
                double free = drive.AvailableFreeSpace / divisor;
                double used = total - free;

                return new DriveSpaceInfo
                {
                    IsValid = true,
                    Unit = unit,
                    TotalSpace = total,
                    FreeSpace = free,
                    UsedSpace = used
                };
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"IOUtils[GetDriveSpace]: failed, see: {e}");
                return DriveSpaceInfo.Invalid;
            }
        }

        /// <summary>
        /// Binary multiples: KB 1024, MB 1024², GB 1024³, TB 1024⁴. An unlisted unit falls back to
        /// bytes, while the returned Unit still names the requested unit.
        /// </summary>
        private static double UnitDivisor(ByteUnit unit)
        {
            return unit switch
            {
                ByteUnit.Bytes => 1.0,
                ByteUnit.KB => 1024.0,
                ByteUnit.MB => 1024.0 * 1024.0,
                ByteUnit.GB => 1024.0 * 1024.0 * 1024.0,
                ByteUnit.TB => 1024.0 * 1024.0 * 1024.0 * 1024.0,
                _ => 1.0
            };
        }

        #endregion
    }


}
