using System;
using System.Runtime.InteropServices;

namespace Talmero.App
{
    /// <summary>
    /// The Windows dialog calls FileBrowserWindows makes. Unlike the window calls, no non-Windows
    /// path avoids them: FileBrowser always uses FileBrowserWindows.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// OPENFILENAMEW, field for field in the Win32 order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OpenFileName
        {
            public int structSize;
            public IntPtr dlgOwner;
            public IntPtr instance;
            public string filter;
            public IntPtr customFilter;
            public int maxCustFilter;
            public int filterIndex;
            /// <summary>
            /// The caller's own buffer of maxFile characters, which the dialog writes the result
            /// into.
            /// </summary>
            public IntPtr file;
            public int maxFile;
            public IntPtr fileTitle;
            public int maxFileTitle;
            public string initialDir;
            public string title;
            public int flags;
            public ushort fileOffset;
            public ushort fileExtension;
            public string defExt;
            public IntPtr custData;
            public IntPtr hook;
            public string templateName;
            public IntPtr reservedPtr;
            public int reservedInt;
            public int flagsEx;
        }

        /// <summary>
        /// BROWSEINFOW, field for field in the Win32 order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct BROWSEINFO
        {
            public IntPtr dlgOwner;
            public IntPtr pidlRoot;
            public IntPtr displayName;
            public string title;
            public uint ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        /// <summary>
        /// The folder dialog's event callback.
        /// </summary>
        public delegate int BrowseCallbackProc(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData);

        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetOpenFileName(ref OpenFileName ofn);

        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetSaveFileName(ref OpenFileName ofn);

        /// <summary>
        /// Returns the chosen item list, zero on cancel; the caller frees it with FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        /// <summary>
        /// Writes the path as UTF-16 into pszPath, which must hold at least 260 characters.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        /// <summary>
        /// wParam is nint because WPARAM is pointer-sized; the int the callers pass converts to it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, nint wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, nint wParam, IntPtr lParam);
    }

    /// <summary>
    /// The Windows COM folder dialog FileBrowserWindows opens; when it throws, the caller falls
    /// back to SHBrowseForFolder.
    /// </summary>
    internal static class NativeMethodsNew
    {
        /// <summary>
        /// IFileOpenDialog, with its IModalWindow and IFileDialog methods in vtable order up to
        /// GetResult, the last one called.
        /// </summary>
        [ComImport]
        [Guid("d57c7288-d4ad-4768-be02-9d969532d960")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IFileOpenDialog
        {
            /// <summary>
            /// Returns the HRESULT: zero when an item was chosen, ERROR_CANCELLED as an HRESULT on
            /// cancel.
            /// </summary>
            [PreserveSig]
            int Show(IntPtr parent);
            void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);
            void SetFileTypeIndex(uint iFileType);
            void GetFileTypeIndex(out uint piFileType);
            void Advise(IntPtr pfde, out uint pdwCookie);
            void Unadvise(uint dwCookie);
            void SetOptions(FOS fos);
            void GetOptions(out FOS pfos);
            void SetDefaultFolder(IShellItem psi);
            void SetFolder(IShellItem psi);
            void GetFolder(out IShellItem ppsi);
            void GetCurrentSelection(out IShellItem ppsi);
            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            void GetResult(out IShellItem ppsi);
        }

        /// <summary>
        /// IShellItem, in vtable order up to GetDisplayName, the last one called.
        /// </summary>
        [ComImport]
        [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellItem
        {
            void BindToHandler(IntPtr pbc, [In] ref Guid bhid, [In] ref Guid riid, out IntPtr ppv);
            void GetParent(out IShellItem ppsi);
            void GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        }

        /// <summary>
        /// The FileOpenDialog coclass (CLSID_FileOpenDialog).
        /// </summary>
        [ComImport]
        [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        public class FileOpenDialog
        {
        }
    }

    /// <summary>
    /// FILEOPENDIALOGOPTIONS, the members the folder dialog sets.
    /// </summary>
    [Flags]
    internal enum FOS : uint
    {
        FOS_PICKFOLDERS = 0x00000020,
        FOS_FORCEFILESYSTEM = 0x00000040,
    }

    /// <summary>
    /// The form IShellItem.GetDisplayName returns a name in.
    /// </summary>
    internal enum SIGDN : uint
    {
        SIGDN_FILESYSPATH = 0x80058000,
    }
}
