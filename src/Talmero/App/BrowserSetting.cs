/*
 * Holds the options a caller passes to FileBrowser.StartUp: whether to pick files or folders, one
 * or many, whether the dialog opens or saves, the start folder, the extension filters, dialog
 * texts, a default save name and whether the dialog runs on a worker thread. The setters keep two
 * rules: BasePath is either an existing directory or empty, and Load and Save stay opposite.
 * Filters are held as an ExtensionFilter array that FileBrowser reads through GetFilters and hands
 * to the Windows dialog code.
 */
using System;
using System.IO;
using Talmero.Core;
/// <summary>
/// ファイル選択ダイアログの設定クラス
/// </summary>
namespace Talmero.App
{
    public class BrowserSetting
    {
        ///<summary>
        /// ファイル・フォルダ設定
        ///</summary>
        public enum PickMode
        {
            /// <summary>
            /// 単一ファイル選択モード
            /// </summary>
            File,
            /// <summary>
            /// 複数ファイル選択モード
            /// </summary>
            Files,
            /// <summary>
            /// フォルダ選択モード（単一）
            /// </summary>
            Folder,
            /// <summary>
            /// フォルダ選択モード（複数）
            /// </summary>
            Folders
        }
        /// <summary>
        /// Starts as File, the first enum member, because an unassigned enum field is zero.
        /// </summary>
        PickMode _pickMode;
        /// <summary>
        /// Empty means no start folder; the dialog code then leaves the initial directory unset.
        /// </summary>
        string basePath = "";
        /// <summary>
        /// ファイルの選択は単一選択か複数選択か
        /// </summary>
        public PickMode SelectMode { get => _pickMode; set => _pickMode = value; }

        /// <summary>
        /// ファイルダイアログの初期フォルダ
        /// </summary>
        /// <value>The base path.</value>
        public string BasePath
        {
            get { return basePath; }
            set
            {

                try
                {
                    // A path that is not an existing directory, including null or empty, is stored
                    // as empty instead, so the dialog is not given a missing folder.
                    if (!Directory.Exists(value))
                    {
                        basePath = "";
                        return;
                    }
                    basePath = value;
                }
                catch (Exception e)
                {
                    // An exception also falls back to an empty path rather than keeping the
                    // previous value.
                    TalmeroDebug.LogError("Error setting BasePath: " + e.Message);
                    basePath = "";
                }
            }
        }

        /// <summary>
        /// Defaults to a single filter named "stl" for the stl extension; each setter below
        /// replaces the whole array.
        /// </summary>
        ExtensionFilter[] extensionFilters = new ExtensionFilter[] { new ExtensionFilter("stl", "stl") };
        /// <summary>
        /// ファイルダイアログで表示するファイルの拡張子
        /// </summary>
        /// <value>The extension.</value>
        public string[] Extension
        {
            get
            {
                // Only the first filter is read, so after SetExtensionsFilters with several groups
                // this returns just the first group's extensions; with no filters it returns an
                // empty array.
                return extensionFilters.Length > 0 ? extensionFilters[0].Extensions : new string[0]; // 最初のフィルターの拡張子を返す
            }
            set
            {
                // nullチェック
                if (value == null || value.Length == 0)
                {
                    // An empty filter array makes getFilterFromFileExtensionList fall back to its
                    // all-files entry later.
                    extensionFilters = new ExtensionFilter[0]; // フィルターをクリア
                    return;
                }

                // 新しいフィルターを作成
                extensionFilters = new ExtensionFilter[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    // Each extension becomes its own filter whose display name is the bare
                    // extension, e.g. {"stl","obj"} gives two filters, "stl" and "obj".
                    extensionFilters[i] = new ExtensionFilter(value[i], value[i]);
                }
            }
        }

        /// <summary>
        /// ExtensionFilterの取得
        /// </summary>
        public ExtensionFilter[] GetFilters()
        {
            // Returns the held array itself, so a caller that replaces its elements changes this
            // setting.
            return extensionFilters;
        }
        public void SetExtensionsFilters(string[] names, string[][] extFilters)
        {
            // Null or mismatched inputs leave the current filters unchanged; each name pairs with
            // the extension list at the same index.
            if (names == null || extFilters == null)
            {
                return; // nullチェック
            }
            if (names.Length != extFilters.Length)
            {
                return; // 長さが一致しない場合は何もしない
            }

            extensionFilters = new ExtensionFilter[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // e.g. name "Model" with {"stl","obj"} becomes "Model(*.stl, *.obj)".
                var name = names[i] + "(*." + string.Join(", *.", extFilters[i]) + ")"; // 名前に拡張子を追加
                extensionFilters[i] = new ExtensionFilter(name, extFilters[i]);
            }
        }

        bool save = false;

        /// <summary>
        /// ファイルを保存するダイアログを開く
        /// </summary>
        public bool Save
        {
            get { return save; }
            set
            {
                save = value;
                // Save and Load are kept as opposites, so setting either one also fixes the other
                // and the last assignment wins.
                load = !value;
            }
        }


        bool load = true;
        /// <summary>
        /// ファイル・フォルダ選択ダイアログを開く
        /// </summary>
        public bool Load
        {
            get { return load; }
            set
            {
                load = value;
                save = !value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is asynchronous.
        /// </summary>
        /// <value><c>true</c> if this instance is asynchronous; otherwise, <c>false</c>.</value>
        public bool async = false;

        /// <summary>
        /// タイトル
        /// </summary>
        public string title = "Load";
        /// <summary>
        /// ボタンのテキスト。デフォルトはタイトルと同じ
        /// </summary>
        public string buttonText = "Load";
        /// <summary>
        /// デフォルトの保存名
        /// </summary>
        public string defaultSaveName = "default";

    }
}
