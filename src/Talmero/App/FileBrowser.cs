/*
 * Runs one OS file or folder dialog at a time and reports the result through two events. StartUp
 * takes the given BrowserSetting (or a new default one), marks the browser as running and picks
 * SelectFile, SelectDirectory or SaveFile from the pick mode and the Load/Save flag; each of those
 * calls FileBrowserWindows and raises OnOkClicked with the chosen paths or OnCancelClicked on a
 * null result. EndBrowser runs after each result and after any exception caught here, clearing
 * both events and the running flag, so callers subscribe before each StartUp. With setting.async
 * the events fire on the worker thread that FileBrowserWindows starts, and WaitForBrowserEnd lets
 * a caller await completion frame by frame.
 */
using System;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Talmero.Core;

/// <summary>
/// OSのファイル・フォルダ選択機能を呼び出す
/// </summary>
namespace Talmero.App
{
    /// <summary>
    /// FileBrowser Core Class for Opening/Saving Files/Folders
    /// </summary>
    public class FileBrowser : SingletonBase<FileBrowser>
    {
        /// <summary>
        /// Setting of the current or last run; replaced on each BrowserStart.
        /// </summary>
        BrowserSetting setting;
        FileBrowser() { }
        protected override void Initialize()
        {
        }
        /// <summary>
        /// ファイル選択ダイアログが実行中
        /// </summary>

        public bool IsRunnig { get; private set; }



        /// <summary>
        /// キャンセルされたイベント。連続的に呼ばれる可能性あり
        /// </summary>
        public event Action OnCancelClicked;
        /// <summary>
        /// OKボタン押されたイベント
        /// </summary>
        public event Action<string[]> OnOkClicked;

        /// <summary>
        /// 終了
        /// </summary>
        void EndBrowser()
        {
            // Removing all subscribers means a handler attached for one dialog is not called for a
            // later one.
            OnCancelClicked = null;
            OnOkClicked = null;
            IsRunnig = false;
        }

        // ファイルスタート
        void BrowserStart(BrowserSetting settingIn)
        {
            if (settingIn != null)
            {
                setting = settingIn;
            }
            else
            {
                setting = new BrowserSetting();
            }
            // Set before dispatch so a second StartUp during the dialog is ignored; synchronous
            // runs clear it again before BrowserStart returns, async runs clear it from the
            // worker-thread callback.
            IsRunnig = true; // ファイルブラウザが実行中であることを示す
            // When loading, File and Files open files and Folder and Folders open folders; when
            // saving, Folder opens the folder picker with multiselect on and any other mode shows
            // the save dialog.
            if (setting.SelectMode == BrowserSetting.PickMode.File && setting.Load)
            {
                SelectFile(false);
                return;
            }
            if (setting.SelectMode == BrowserSetting.PickMode.Files && setting.Load)
            {
                SelectFile(true);
                return;
            }
            if (setting.SelectMode == BrowserSetting.PickMode.Folder && setting.Load)
            {
                SelectDirectory(false);
                return;
            }
            if (setting.SelectMode == BrowserSetting.PickMode.Folders && setting.Load)
            {
                SelectDirectory(true);
                return;
            }
            if (setting.SelectMode == BrowserSetting.PickMode.Folder && setting.Save)
            {
                SelectDirectory(true);
                return;
            }
            if (setting.Save)
            {
                SaveFile();
                return;
            }
            // Reached only when neither Load nor Save is set.
            IsRunnig = false;
        }

        // Select File
        void SelectFile(bool multiSelect)
        {
            var title = setting.title;
            var buttonText = setting.buttonText;
            var filters = setting.GetFilters();
            var brw = new FileBrowserWindows();
            try
            {
                // The async call returns at once and its callback runs on another thread, so
                // IsRunnig stays true until that callback finishes.
                if (setting.async)
                {
                    brw.OpenFilesAsync(title, setting.BasePath, "", buttonText, multiSelect, filters, (string[] path) =>
                    {
                        // A null array is how FileBrowserWindows reports cancel and also its own
                        // caught errors, so both raise OnCancelClicked.
                        if (path == null)
                        {
                            OnCancelClicked?.Invoke();
                        }
                        else
                        {
                            OnOkClicked?.Invoke(path);
                        }
                        EndBrowser();
                    });
                }
                else
                {
                    var path = brw.OpenFiles(title, setting.BasePath, "", buttonText, multiSelect, filters);
                    if (path == null)
                    {
                        OnCancelClicked?.Invoke();
                    }
                    else
                    {
                        OnOkClicked(path);
                    }
                    EndBrowser();
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown here are logged and the run ends without raising either event.
                Debug.Log(string.Format("file browser error :{0}", e));
                EndBrowser();
            }
        }

        // Select Directory
        void SelectDirectory(bool multiSelect)
        {
            var title = setting.title;
            var buttonText = setting.buttonText;
            IFileBrowser brw = new FileBrowserWindows();
            try
            {

                if (setting.async)
                {
                    // Folder results arrive as an array although the Windows implementation
                    // returns at most one path.
                    brw.OpenFoldersAsync(title, setting.BasePath, buttonText, multiSelect, (string[] path) =>
                    {
                        if (path == null)
                        {
                            OnCancelClicked?.Invoke();
                        }
                        else
                        {
                            OnOkClicked?.Invoke(path);
                        }
                        EndBrowser();
                    });
                }
                else
                {
                    var folPath = brw.OpenFolders(title, setting.BasePath, buttonText, multiSelect);
                    if (folPath == null)
                    {
                        OnCancelClicked?.Invoke();
                    }
                    else
                    {
                        OnOkClicked(folPath);
                    }
                    EndBrowser();
                }
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("file browser error :{0}", e));
                EndBrowser();
            }
        }

        //save file 
        void SaveFile()
        {
            var title = setting.title;
            var buttonText = setting.buttonText;
            var extension = setting.GetFilters();
            string defaultSaveName = setting.defaultSaveName; // デフォルトの保存名
            var brw = new FileBrowserWindows();
            try
            {

                if (setting.async)
                {
                    // Save passes true for overwrite and wraps the single returned path in a
                    // one-element array so both events share the string[] shape.
                    brw.SaveFileAsync(title, setting.BasePath, defaultSaveName, buttonText, true, extension, (string path) =>
                    {
                        if (path == null)
                        {
                            OnCancelClicked?.Invoke();
                        }
                        else
                        {
                            OnOkClicked?.Invoke(new string[] { path });
                        }
                        EndBrowser();
                    });
                }
                else
                {
                    var path = brw.SaveFile(title, setting.BasePath, defaultSaveName, buttonText, true, extension);
                    if (path == null)
                    {
                        OnCancelClicked?.Invoke();
                    }
                    else
                    {
                        OnOkClicked(new string[] { path });
                    }
                    EndBrowser();

                }
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("file browser error :{0}", e));
                EndBrowser();
            }
        }


        /// <summary>
        /// Wait until close action
        /// </summary>
        public async UniTask WaitForBrowserEnd()
        {
            // Checks once per frame and completes only after EndBrowser clears the flag; it
            // returns at once if no dialog is running.
            while (IsRunnig)
            {
                await UniTask.NextFrame();
            }
        }

        /// <summary>
        /// ファイルブラウザを起動する
        /// </summary>
        /// <param name="settingIn"></param>
        public void StartUp(BrowserSetting settingIn = null)
        {
            // ファイルブラウザが起動中でないことを確認
            if (!IsRunnig)
            {
                // ファイルブラウザを開く
                BrowserStart(settingIn);
            }
        }
    }
}
