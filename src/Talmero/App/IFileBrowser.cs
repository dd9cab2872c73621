/*
 * Declares a file and folder picker with three operations: open files, open folders and save a
 * file. Each has a blocking form that returns the chosen paths and an Async form that passes them
 * to a callback instead. The open calls take a multiselect flag and the save calls an overwrite
 * flag, and extension filters limit which files can be chosen.
 */
namespace Talmero.App
{
    public interface IFileBrowser
    {
        string[] OpenFiles(string title, string dir, string defaultName, string buttonName, bool multiselect, params ExtensionFilter[] extensions);
        void OpenFilesAsync(string title, string dir, string defaultName, string buttonName, bool multiselect, ExtensionFilter[] extensions, System.Action<string[]> action);
        string[] OpenFolders(string title, string dir, string buttonName, bool multiselect);

        void OpenFoldersAsync(string title, string dir, string buttonName, bool multiselect, System.Action<string[]> action);
        string SaveFile(string title, string dir, string defaultName, string buttonName, bool overwrite, params ExtensionFilter[] extensions);
        
        void SaveFileAsync(string title, string dir, string defaultName, string buttonName, bool overwrite, ExtensionFilter[] extensions, System.Action<string> action);
    }
}
