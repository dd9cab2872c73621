/*
 * Saves the treatment plan of the first session to disk, zips it and uploads it while a spinner
 * covers the screen. Handle wraps SaveData, which builds every path under one working folder and
 * takes a lock file. It zips the work folder once, lets the saver rewrite that folder, and zips it
 * again into the upload archive. Both zip helpers move to the task pool for file I/O and return to
 * the main thread in finally. After a successful upload the archive is moved to a second name and
 * its SHA-256 hash is written beside it.
 */
using Cysharp.Threading.Tasks;
using System;
using System.IO;

using Talmero.Core;
using Talmero.IData;
using Talmero.Render;

using Talmero.App;
using Talmero.App.Logic;

using StringTables;

/// <summary>
/// 治療データの保存
/// </summary>
public class ProgressCommandHandler : CaseFileBase,
    ICommandHandler<SilentCommand>
{

    // ========================================================
    #region 治療データの保存

    /// <summary>
    ///    治療データの保存
    /// </summary>
    public async UniTask Handle(SilentCommand command)
    {
        // Spinner表示
        ProgressOverlay progress =
            ViewModelManager.Instance.GetViewModel<ProgressOverlay>();
        // BeginBusy here pairs with EndBusy after the try/catch. Every exception from SaveData is
        // logged and swallowed, so EndBusy is reached on success and on failure alike.
        progress.BeginBusy(ProgressStyle.Spinner4);

        try
        {
            // 治療データの保存
            await SaveData();
        }
        catch (Exception ex)
        {
            TalmeroDebug.LogError($"Exception in DataSaving:{ex}");
        }

        // Spinner非表示
        progress.EndBusy();
    }

    #endregion // 治療データの保存


    #region WKファイル保存010

    /// <summary>
    /// WKファイルを保存
    /// </summary>
    /// <param name="dataDir">ファイルの保存先ディレクトリ</param>
    /// <param name="outputPath">出力するファイルの先</param>
    /// <returns>ファイルを出力完了したかどうか</returns>
    private async UniTask<bool> SaveAndCreateWKFile(string dataDir, string outputPath)
    {
        // File deletion and zipping run off the main thread. The finally below brings execution
        // back, so the caller resumes on the main thread whether the zip succeeded or not.
        await TalmeroTask.SwitchToTaskPool();

        try
        {
            // 保存先のファイルが既にあるなら削除
            if (File.Exists(outputPath))
            {
                // Deleting an existing archive first means the zip is written to a fresh file
                // rather than into one left by an earlier save.
                File.Delete(outputPath);
            }

            // Zip生成
            IOUtils.CreateZip(dataDir, outputPath);
        }
        catch (Exception)
        {
            MessageBox(StringTable.GetString121());
            return false;
        }
        finally
        {
            await TalmeroTask.SwitchToMainThread();
        }

        return true;
    }

    #endregion // WKファイル保存010


    #region 治療データを保存020

    /// <summary>
    /// 治療データを保存
    /// </summary>
    /// <param name="data">治療計画</param>
    /// <param name="dataDir">ファイルの保存先ディレクトリ</param>
    /// <param name="wkFilePath">WK.zipのパス</param>
    /// <returns>成功したかどうか</returns>
    private async UniTask<bool> SaveSellafenData(
        SellafenOrthoData data,
        string dataDir,
        string wkFilePath)
    {
        await TalmeroTask.SwitchToTaskPool();

        try
        {
            // データの保存
            var saver = new SellafenOrthoDataSaver();
            // The saver writes the plan into dataDir, which SaveData passes as the work folder, so
            // the zip made next contains the freshly saved files.
            saver.SaveData(data, dataDir, true);

            // 保存先のファイルが既にあるなら削除
            if (File.Exists(wkFilePath))
            {
                File.Delete(wkFilePath);
            }

            // Zip生成
            IOUtils.CreateZip(dataDir, wkFilePath);

            // 成功
            return true;
        }
        catch (Exception)
        {
            // Any failure in saving, deleting or zipping collapses to false, and SaveData then
            // shows the save-failed message.
            return false;
        }
        finally
        {
            // This runs after the return value is chosen, so both true and false reach the caller
            // on the main thread.
            await TalmeroTask.SwitchToMainThread();
        }
    }

    #endregion // 治療データを保存020


    #region 治療データの保存010

    /// <summary>
    /// 治療データの保存
    /// </summary>
    private async UniTask SaveData()
    {
        // 接続先の取得
        OrthoSession session = SingletonBase<OrthoSessionManager>.Instance.GetFirst();

        // オーダ中の治療計画を取得
        SellafenOrthoData sellafenData = session.Data;

        // An empty path from the session falls back to a fixed folder name, so dataDir is never
        // built from an empty segment.
        string orderDir =
            ApiNames.SelectApiPath(session);

        if (string.IsNullOrEmpty(orderDir))
        {
            orderDir = StringTable.GetString107();
        }

        // dataDir is created up front so the lock file, the hash file and both archives below can
        // all be placed in it.
        string dataDir = GetWorkFilePath(orderDir);

        if (!Directory.Exists(dataDir))
        {
            Directory.CreateDirectory(dataDir);
        }

        string workDir =
            Path.Combine(dataDir, StringTable.GetString108());

        string lockFilePath =
            Path.Combine(dataDir, StringTable.GetString110());

        string wkHashFilePath =
            Path.Combine(dataDir, StringTable.GetString109());

        string workZipFilePath =
            Path.Combine(dataDir, StringTable.GetString123());

        // 作業ファイルを確保できなければ終了
        if (!TryLockWorkFile(lockFilePath))
        {
            // A false from TryLockWorkFile ends the save here, before either archive is written
            // and without a message from this method.
            return;
        }

        // This first archive packs the work folder as it stands, before the plan is saved into it.
        bool zipCreated =
            await SaveAndCreateWKFile(workDir, workZipFilePath);

        if (!zipCreated)
        {
            return;
        }

        string wktmpZipFilePath =
            Path.Combine(dataDir, StringTable.GetString32());

        string wkZipFilePath =
            Path.Combine(dataDir, StringTable.GetString124());

        // 治療データの保存
        bool saveResult =
            await SaveSellafenData(sellafenData, workDir, wkZipFilePath);

        if (!saveResult)
        {
            MessageBox(StringTable.GetString125());
            return;
        }

        // A true result from SaveSellafenData is not taken as proof on its own; the upload needs
        // the archive to exist on disk.
        if (!File.Exists(wkZipFilePath))
        {
            TalmeroDebug.LogError
              ("WK Data File is not exists.");
            MessageBox(StringTable.GetString125());
            return;
        }

        // In mock mode the archive is built and checked, but nothing is uploaded, moved or hashed.
        if (ApiSettings.IsMock())
        {
            TalmeroDebug.Log
                ("IsMock is true.");

            return;
        }

        // ファイルアップロード
        bool fileResult = false;
        // Only the PMS and OMS variants upload; any other variant leaves fileResult false and is
        // reported as an upload failure.
        if (ApiSettings.ApiVariant() == ApiVariant.PMS)
        {
            fileResult =
                await UploadPmsFile(
                    wkZipFilePath,
                    session.Name,
                    session.Code);
        }
        else if (ApiSettings.ApiVariant() == ApiVariant.OMS)
        {
            fileResult =
                await UploadOmsFile(
                    wkZipFilePath,
                    session.Key);
        }

        if (!fileResult)
        {
            MessageBox(
                MessageBoxType.UploadFailed,
                StringTable.GetString30());
            return;
        }

        // The archive is renamed to the second path only after a successful upload, overwriting
        // any earlier copy, with a retry count of 5 and 50 ms pauses.
        var moveResult = IOUtils.MoveFileRetry(
            soureFile: wkZipFilePath,
            destinationFile: wktmpZipFilePath,
            retryCount: 5,
            sleepTimeMS: 50,
            overwrite: true
            );
        if(moveResult != IOResult.Success)
        {
            TalmeroDebug.LogError($"移動に失敗しました。errorCode:{moveResult}");
            return;
        }
        // The hash is taken from the moved file, so the stored text matches the archive at its
        // final path.
        var wkzipHash = IOUtils.GetFileHash(wktmpZipFilePath, HashType.SHA256);
        File.WriteAllText(wkHashFilePath, wkzipHash);//ハッシュファイルの保存
    }

    #endregion // 治療データの保存010

}
