/*
 * Wraps the Windows common dialogs for opening files, saving a file and picking a folder,
 * returning full paths or null on cancel or error. Open and save fill an OpenFileName structure
 * with a space-padded BSTR buffer and a double-null-terminated filter string, call GetOpenFileName
 * or GetSaveFileName, then cut the buffer at its terminators and rebuild each path through
 * ValidateFile. Folder picking tries the COM IFileOpenDialog first and falls back to
 * SHBrowseForFolder when that throws; the fallback shares the static _initialPath with the
 * onBrowseEvent callback to preselect the start folder. The Async variants run the same code on a
 * new Thread and hand the result to the callback on that thread.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Text;
using System.Threading;


namespace Talmero.App
{
    // Windows用のファイルブラウザの実装クラス
    internal class FileBrowserWindows : IFileBrowser
    {
        public const string PathDelimiterWindows = "\\";
        public const string PathDelimiterUnix = "/";
        const int OFN_EXPLORER = 0x00080000;
        /// <summary>
        /// The open buffer is the larger one because a multiselect result holds the folder and
        /// every chosen name in one string.
        /// </summary>
        const int MAX_OPEN_FILE_LENGTH = 65536;
        const int MAX_SAVE_FILE_LENGTH = 4096;
        const int MAX_PATH_LENGTH = 4096;
        const int WM_USER = 0x0400;
        const int BFFM_INITIALIZED = 1;
        const int BFFM_SELCHANGED = 2;
        /// <summary>
        /// Browse-dialog messages that onBrowseEvent sends to set the initial selection and the
        /// status text.
        /// </summary>
        const int BFFM_SETSELECTIONW = WM_USER + 103;
        const int BFFM_SETSTATUSTEXTW = WM_USER + 104;
        const uint BIF_NEWDIALOGSTYLE = 0x0040;
        const uint BIF_SHAREABLE = 0x00008000;
        /// <summary>
        /// Shared by OpenFoldersOldStyleInternal and onBrowseEvent: set before the old-style dialog
        /// opens and updated to each picked folder, so the next old-style dialog starts there.
        /// </summary>
        static string _initialPath = string.Empty;

        /// <summary>
        /// Captured once at type initialization, so each dialog is owned by the window that was
        /// active then.
        /// </summary>
        static readonly IntPtr currentWindow = NativeMethods.GetActiveWindow();// Windowハンドルの取得
        /// <summary>
        /// A one-element array holding '\0', used as the split separator for multiselect results.
        /// </summary>
        static readonly char[] nullChar = new char[1];

        public FileBrowserWindows()
        {


        }
        /// <summary>
        /// ファイル選択
        /// </summary>
        /// <param name="title"></param>
        /// <param name="directory"></param>
        /// <param name="defaultName"></param>
        /// <param name="buttonName"></param>
        /// <param name="multiselect"></param>
        /// <param name="extensions"></param>
        public string[] OpenFiles(string title, string directory, string defaultName, string buttonName, bool multiselect, params ExtensionFilter[] extensions)
        {
            // buttonName is not passed on.
            return OpenFilesInternal(title, directory, defaultName, multiselect, extensions);
        }
        /// <summary>
        /// ファルダ選択
        /// </summary>
        /// <param name="title"></param>
        /// <param name="directory"></param>
        /// <param name="buttonName"></param>
        /// <param name="multiselect"></param>
        public string[] OpenFolders(string title, string directory, string buttonName, bool multiselect)
        {
            return OpenFoldersInternal(title, directory, multiselect);
        }
        /// <summary>
        /// ファイル保存
        /// </summary>
        /// <param name="title"></param>
        /// <param name="directory"></param>
        /// <param name="defaultName"></param>
        /// <param name="buttonName"></param>
        /// <param name="overwrite"></param>
        /// <param name="extensions"></param>
        public string SaveFile(string title, string directory, string defaultName, string buttonName, bool overwrite, params ExtensionFilter[] extensions)
        {
            return SaveFileInternal(title, directory, defaultName, overwrite, extensions);
        }
        /// <summary>
        /// 非同期でファイル選択
        /// </summary>
        /// <param name="title"></param>
        /// <param name="directory"></param>
        /// <param name="defaultName"></param>
        /// <param name="buttonName"></param>
        /// <param name="multiselect"></param>
        /// <param name="extensions"></param>
        /// <param name="action"></param>
        public void OpenFilesAsync(string title, string directory, string defaultName, string buttonName, bool multiselect, ExtensionFilter[] extensions, Action<string[]> action)
        {
            // Each call starts a new thread that blocks in the dialog; action receives the result
            // on that thread, not on the caller's.
            new Thread(new ThreadStart(
                () =>
                {
                    action(OpenFiles(title, directory, defaultName, buttonName, multiselect, extensions));
                }

                )).Start();

        }
        /// <summary>
        /// 非同期でフォルダ選択
        /// </summary>
        /// <param name="title"></param>
        /// <param name="directory"></param>
        /// <param name="buttonName"></param>
        /// <param name="multiselect"></param>
        public void OpenFoldersAsync(string title, string directory, string buttonName, bool multiselect, Action<string[]> action)
        {
            new Thread(new ThreadStart(
                () =>
                {
                    // Calls the internal method directly to pass isAsync true, which matters only
                    // if the old-style fallback runs, where it leaves out BIF_NEWDIALOGSTYLE.
                    action(OpenFoldersInternal(title, directory, multiselect, true));
                }
                )).Start();
        }
        /// <summary>
        /// 非同期でファイル保存
        /// </summary> 
        /// <param name="title"></param>
        /// <param name="directory"></param>
        /// <param name="defaultName"></param>
        /// <param name="buttonName"></param>
        /// <param name="overwrite"></param>
        /// <param name="extensions"></param>
        /// <param name="action"></param>
        public void SaveFileAsync(string title, string directory, string defaultName, string buttonName, bool overwrite, ExtensionFilter[] extensions, Action<string> action)
        {
            new Thread(new ThreadStart(
                () =>
                {
                    action(SaveFile(title, directory, defaultName, buttonName, overwrite, extensions));
                }
            )).Start();
        }

        public static string ValidatePath(string path, bool addEndDelimiter = true, bool preserveFile = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            // With preserveFile false an existing file path is reduced to its folder; forward
            // slashes become backslashes, e.g. "C:/data/a" becomes "C:\data\a\" with the default
            // trailing delimiter.
            string validPath = (!preserveFile && File.Exists(path.Trim()) ? Path.GetDirectoryName(path.Trim()) : path.Trim()).Replace('/', '\\');
            if (addEndDelimiter && !validPath.EndsWith("\\"))
            {
                validPath += "\\";
            }
            // Splitting on invalid path characters and joining with nothing removes them.
            return string.Join(string.Empty, validPath.Split(Path.GetInvalidPathChars()));
        }

        public static string ValidateFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            // ValidatePath appends a backslash that is stripped again below so the last segment
            // reads as the file name, e.g. "C:/m/x.stl" becomes "C:\m\x.stl\" and then
            // "C:\m\x.stl".
            string validPath = ValidatePath(path);
            if (validPath.EndsWith("\\") || validPath.EndsWith("/"))
            {
                validPath = validPath.Substring(0, validPath.Length - 1);
            }
            string fileName = validPath.Substring(validPath.LastIndexOf("\\") + 1);
            // Invalid file-name characters are removed only from the last segment; the folder part
            // stays as ValidatePath left it.
            string validfileName = string.Join(string.Empty, fileName.Split(Path.GetInvalidFileNameChars()));
            return validPath.Substring(0, validPath.Length - fileName.Length) + validfileName;
        }


        static string[] OpenFilesInternal(string title, string directory, string defaultName, bool multiselect, params ExtensionFilter[] extensions)
        {
            try
            {

                var ofn = new NativeMethods.OpenFileName();
                // A null default name becomes empty so the padding length below is computed from
                // zero.
                var tempForDialog = defaultName ?? "";
                ofn.dlgOwner = currentWindow;
                ofn.filter = getFilterFromFileExtensionList(extensions);
                // Selects the first entry of the built filter list; this API counts filters from
                // 1.
                ofn.filterIndex = 1;

                if (!string.IsNullOrEmpty(directory))
                {
                    ofn.initialDir = directory;
                }

                // The dialog writes its result into this buffer, so it is padded with spaces to
                // MAX_OPEN_FILE_LENGTH characters and maxFile reports that capacity.
                ofn.file = Marshal.StringToBSTR(tempForDialog + CreateString(" ", MAX_OPEN_FILE_LENGTH - tempForDialog.Length));
                ofn.maxFile = MAX_OPEN_FILE_LENGTH;

                ofn.title = title;
                // The three fixed flag bits apply to every open; multiselect adds OFN_EXPLORER and
                // one more bit.
                ofn.flags = 0x00000008 | 0x00000800 | 0x00001000 | (multiselect ? OFN_EXPLORER | 0x00000200 : 0);
                // structSize is taken from the finished struct just before the native call.
                ofn.structSize = Marshal.SizeOf(ofn);

                // False covers both cancel and failure, and the method then returns null.
                if (NativeMethods.GetOpenFileName(ref ofn))
                {
                    string tempForReturn = Marshal.PtrToStringBSTR(ofn.file);
                    if (string.IsNullOrEmpty(tempForReturn))
                    {
                        return null;
                    }

                    // Multiselect results separate entries with single nulls and end with two,
                    // while a single pick ends at its first null.
                    int resultEnd = multiselect ? tempForReturn.IndexOf("\0\0", StringComparison.Ordinal) : tempForReturn.IndexOf('\0');
                    if (resultEnd >= 0)
                    {
                        tempForReturn = tempForReturn.Substring(0, resultEnd);
                    }

                    if (multiselect)
                    {
                        // The BSTR keeps its full padded length, so it is cut at the dialog's
                        // terminating nulls before splitting.
                        string[] paths = tempForReturn.Split(nullChar, StringSplitOptions.RemoveEmptyEntries);

                        // More than one entry means the folder and at least two names. A single
                        // pick falls through and is read as one full path.
                        if (paths.Length > 1)
                        {
                            List<string> tempPaths = new List<string>();
                            // Skips entry 0, the folder.
                            for (int i = 1; i < paths.Length; i++)
                            {
                                // e.g. folder "C:\m" with names "a.stl" and "b.stl" yields
                                // "C:\m\a.stl" and "C:\m\b.stl".
                                string combinedPath = ValidateFile(paths[0] + "\\" + paths[i]);
                                tempPaths.Add(combinedPath);
                            }
                            return tempPaths.ToArray();
                        }
                    }
                    // The result was cut at its terminating null above, so neither the padding nor
                    // what is left of the default name reaches ValidateFile.
                    return new string[] { ValidateFile(tempForReturn) };
                }
            }
            catch (Exception e)
            {
                // Errors are logged and reach the caller as null, the same as cancel.
                Debug.LogError(string.Format("Open file dialog threw an error: {0}", e));
            }

            return null;
        }

        /// <summary>
        /// Fallback folder picker; it returns at most one path and does not use title or
        /// multiselect.
        /// </summary>
        static string[] OpenFoldersOldStyleInternal(string title, string directory, bool multiselect, bool isAsync)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                _initialPath = directory;
            }

            IntPtr pointer = IntPtr.Zero;
            IntPtr ptrForDialog = IntPtr.Zero;
            string tempForReturn = null;
            try
            {
                var browseInfo = new NativeMethods.BROWSEINFO();
                // Receives the selected path from SHGetPathFromIDList as UTF-16 text; it and the
                // returned item list are freed in finally.
                ptrForDialog = Marshal.AllocHGlobal(MAX_SAVE_FILE_LENGTH);

                browseInfo.dlgOwner = currentWindow;
                browseInfo.pidlRoot = IntPtr.Zero;
                // Async calls omit BIF_NEWDIALOGSTYLE; both cases keep BIF_SHAREABLE.
                if (isAsync)
                {
                    browseInfo.ulFlags = BIF_SHAREABLE;
                }
                else
                {
                    browseInfo.ulFlags = BIF_NEWDIALOGSTYLE | BIF_SHAREABLE;
                }
                // onBrowseEvent preselects _initialPath when the dialog opens and shows the
                // current path as status text.
                browseInfo.lpfn = new NativeMethods.BrowseCallbackProc(onBrowseEvent);
                browseInfo.lParam = IntPtr.Zero;
                browseInfo.iImage = 0;

                pointer = NativeMethods.SHBrowseForFolder(ref browseInfo);

                // When the path lookup fails, tempForReturn stays null and the method returns
                // null.
                if (NativeMethods.SHGetPathFromIDList(pointer, ptrForDialog))
                {
                    tempForReturn = Marshal.PtrToStringUni(ptrForDialog);
                    // Remembered so the next old-style dialog opens at this folder.
                    _initialPath = tempForReturn;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Folder dialog threw an error: {0}", e));
            }
            finally
            {
                if (ptrForDialog != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrForDialog);
                }
                if (pointer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pointer);
                }
            }
            if (string.IsNullOrEmpty(tempForReturn))
            {
                return null;
            }
            return new string[] { tempForReturn };
        }
        static string[] OpenFoldersInternal(string title, string directory, bool multiselect, bool isAsync = false)
        {
            NativeMethodsNew.IFileOpenDialog dialog = null;
            try
            {
                dialog = (NativeMethodsNew.IFileOpenDialog)new NativeMethodsNew.FileOpenDialog(); // ファイル選択ダイアログのインスタンスを作成
                // Only folders with file-system paths can be picked; title, directory and
                // multiselect reach only the fallback.
                dialog.SetOptions(FOS.FOS_PICKFOLDERS | FOS.FOS_FORCEFILESYSTEM); // フォルダ選択モードに設定
                // A zero result means a folder was chosen; any other result falls through to the
                // final return null.
                if (dialog.Show(currentWindow) == 0)// ダイアログを表示
                {
                    dialog.GetResult(out NativeMethodsNew.IShellItem item);
                    item.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out string selectedFolder);
                    if (string.IsNullOrEmpty(selectedFolder))
                    {
                        return null;
                    }
                    return new string[] { selectedFolder };
                }
            }
            catch (Exception e)
            {
                // Any exception from creating the COM object or from the dialog switches to the
                // SHBrowseForFolder version with the same arguments.
                Debug.LogError(string.Format("Folder dialog threw an error: {0}", e));
                // 古いスタイルのフォルダ選択に切り替え
                return OpenFoldersOldStyleInternal(title, directory, multiselect, isAsync); // 古いスタイルのフォルダ選択

            }
            finally
            {
                // ダイアログを閉じる
                if (dialog != null)
                {
                    // This finally block runs after the fallback call has also returned, so the
                    // dialog is released in both cases.
                    Marshal.ReleaseComObject(dialog);
                }
            }
            return null;
        }

        static string SaveFileInternal(string title, string directory, string defaultName, bool overwrite, params ExtensionFilter[] extensions)
        {
            try
            {
                var sfn = new NativeMethods.OpenFileName();
                string defExt = getDefaultExtension(extensions);
                // The buffer starts with the default name plus the first filter's first extension,
                // e.g. "default" and stl give "default.stl"; with no filters only "*" is placed.
                string ext = defExt.Equals("*") ? defExt : defaultName + "." + defExt;

                sfn.dlgOwner = currentWindow;
                sfn.filter = getFilterFromFileExtensionList(extensions);
                sfn.filterIndex = 1;

                if (!string.IsNullOrEmpty(directory))
                {
                    sfn.initialDir = directory;
                }

                sfn.file = Marshal.StringToBSTR(ext + CreateString(" ", MAX_SAVE_FILE_LENGTH - ext.Length));

                sfn.maxFile = MAX_SAVE_FILE_LENGTH;
                sfn.title = title;
                // defExt is also handed to the dialog as its default extension.
                sfn.defExt = defExt;
                // overwrite adds flag bit 2 to the two fixed bits.
                sfn.flags = 0x00000800 | 0x00000008 | (overwrite ? 2 : 0);
                sfn.structSize = Marshal.SizeOf(sfn);

                if (NativeMethods.GetSaveFileName(ref sfn))
                {
                    string tempForReturn = Marshal.PtrToStringBSTR(sfn.file);
                    if (string.IsNullOrEmpty(tempForReturn))
                    {
                        return null;
                    }

                    // The save dialog returns one path, so the buffer is cut at its first null,
                    // which also drops the space padding.
                    int resultEnd = tempForReturn.IndexOf('\0');
                    if (resultEnd >= 0)
                    {
                        tempForReturn = tempForReturn.Substring(0, resultEnd);
                    }

                    string selectedFile = ValidateFile(tempForReturn);
                    return selectedFile.Substring(0, selectedFile.Length);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Save file dialog threw an error: {0}", e));
            }

            return null;
        }

        ///<summary>
        ///フォルダ選択イベント(AOT互換性のため)
        ///</summary> 
        [AOT.MonoPInvokeCallback(typeof(NativeMethods.BrowseCallbackProc))]
        private static int onBrowseEvent(IntPtr hWnd, int msg, IntPtr lp, IntPtr lpData)
        {
            // Static so it can be marshalled as a native callback under AOT; it reads _initialPath
            // because lParam is zero and no per-dialog state is passed.
            switch (msg)
            {
                case BFFM_INITIALIZED:
                    // wParam 1 tells the dialog the selection is given as a path string.
                    NativeMethods.SendMessage(new HandleRef(null, hWnd), BFFM_SETSELECTIONW, 1, _initialPath);
                    break;
                case BFFM_SELCHANGED:
                    // A 260-character buffer for the newly selected item's path, freed right after
                    // the status text is set.
                    IntPtr pointer = Marshal.AllocHGlobal(260 * Marshal.SystemDefaultCharSize);
                    if (NativeMethods.SHGetPathFromIDList(lp, pointer))
                    {
                        NativeMethods.SendMessage(new HandleRef(null, hWnd), BFFM_SETSTATUSTEXTW, 0, pointer);
                    }
                    Marshal.FreeHGlobal(pointer);
                    break;
            }
            // Returns 0 for every message.
            return 0;
        }
        static string getDefaultExtension(ExtensionFilter[] extensions)
        {
            string defExt = "";
            // First extension of the first filter, e.g. "stl" for the default setting; otherwise
            // "*".
            if (extensions != null && extensions.Length > 0 && extensions[0].Extensions.Length > 0)
            {
                defExt = extensions[0].Extensions[0];
            }
            else
            {
                defExt = "*";
            }

            return defExt;
        }

        static string getFilterFromFileExtensionList(ExtensionFilter[] extensions)
        {
            // Each filter becomes its display name and its patterns as two null-terminated
            // strings, and the list ends with an extra null, e.g. "Model(*.stl, *.obj)" with stl
            // and obj gives "Model(*.stl, *.obj)\0*.stl;*.obj\0\0".
            if (extensions != null && extensions.Length > 0)
            {
                StringBuilder filterBuilder = new StringBuilder();

                foreach (var filter in extensions)
                {
                    filterBuilder.Append(filter.Name);
                    filterBuilder.Append("\0");
                    for (int i = 0; i < filter.Extensions.Length; i++)
                    {
                        filterBuilder.Append("*.");
                        filterBuilder.Append(filter.Extensions[i]);
                        if (i + 1 < filter.Extensions.Length)
                        {
                            filterBuilder.Append(";");
                        }
                    }
                    filterBuilder.Append("\0");
                }

                filterBuilder.Append("\0");

                return filterBuilder.ToString();
            }

            // Null or empty filters fall back to a single all-files entry.
            return "All Files\0*.*\0\0";
        }

        /// <summary>
        /// Repeats replaceChars up to stringLength characters, e.g. ("ab", 5) gives "ababa"; null
        /// or empty input gives an empty string.
        /// </summary>
        public static string CreateString(string replaceChars, int stringLength)
        {
            if (replaceChars != null)
            {
                if (replaceChars.Length > 1)
                {
                    char[] chars = new char[stringLength];
                    for (int i = 0; i < stringLength; i++)
                    {
                        chars[i] = (replaceChars[i % replaceChars.Length]);
                    }
                    return new string(chars);
                }
                else if (replaceChars.Length == 1)
                {
                    // Single-character input, such as the space padding for dialog buffers, uses
                    // the repeating string constructor.
                    return new string(replaceChars[0], stringLength);
                }
            }
            return string.Empty;
        }
    }
}
