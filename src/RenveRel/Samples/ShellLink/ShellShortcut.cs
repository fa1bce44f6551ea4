/*
 * Opens a .lnk file read-only through the shell's ShellLink COM class and reads its target path
 * and icon location. The constructor creates the COM object, casts it to IShellLinkW and loads the
 * file through its IPersistFile interface. The properties then call IShellLinkW methods into
 * MAX_PATH-character buffers. Dispose releases the COM object, and no property may be used after
 * that.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RenveRel.Samples.ShellLink
{
    /// <summary>
    /// Reads a shell shortcut (.lnk) through the Windows shell's ShellLink COM object
    /// </summary>
    public class ShellShortcut : IDisposable
    {
        /// <summary>
        /// MAX_PATH sets the buffer size in characters for every string read back. STGM_READ, 0, is
        /// the read-only access mode passed to Load.
        /// </summary>
        private const int MAX_PATH = 260;
        private const int STGM_READ = 0;

        /// <summary>
        /// The CLSID lets new ShellLink() create the shell's link object through COM; the class
        /// body is empty because the runtime supplies the object.
        /// </summary>
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        /// <summary>
        /// This matches the native WIN32_FIND_DATAW layout, with the two names as inline UTF-16
        /// arrays of MAX_PATH and 14 characters. GetPath requires it, but the result is discarded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WIN32_FIND_DATAW
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// IShellLinkW, its methods in their own order up to the last one used
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            /// <summary>
            /// COM calls go by slot position, so removing or reordering any entry, even an unused
            /// setter, would make later calls reach the wrong native method.
            /// </summary>
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out WIN32_FIND_DATAW pfd, SLGP_FLAGS fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
        }

        private IShellLinkW _link;

        /// <summary>
        /// Open a shortcut, read-only
        /// </summary>
        /// <param name="linkPath">Path of the .lnk file</param>
        public ShellShortcut(string linkPath)
        {
            // The cast performs a QueryInterface for IShellLinkW. A failing Load HRESULT, such as
            // for an unreadable file, surfaces here as an exception.
            _link = (IShellLinkW)new ShellLink();
            ((IPersistFile)_link).Load(linkPath, STGM_READ);
        }

        /// <summary>
        /// Target of the shortcut
        /// </summary>
        public string Path
        {
            get
            {
                StringBuilder path = new StringBuilder(MAX_PATH);
                WIN32_FIND_DATAW findData;
                // SLGP_UNCPRIORITY asks for the UNC form of the target.
                _link.GetPath(path, path.Capacity, out findData, SLGP_FLAGS.SLGP_UNCPRIORITY);
                return path.ToString();
            }
        }

        /// <summary>
        /// File holding the shortcut's icon
        /// </summary>
        public string IconPath
        {
            get
            {
                // IconPath and IconIndex each make their own GetIconLocation call, so reading both
                // costs two calls.
                int index;
                return GetIconLocation(out index);
            }
        }

        /// <summary>
        /// Index of the shortcut's icon in IconPath
        /// </summary>
        public int IconIndex
        {
            get
            {
                int index;
                GetIconLocation(out index);
                return index;
            }
        }

        private string GetIconLocation(out int index)
        {
            StringBuilder path = new StringBuilder(MAX_PATH);
            _link.GetIconLocation(path, path.Capacity, out index);
            return path.ToString();
        }

        /// <summary>
        /// Release the ShellLink object
        /// </summary>
        public void Dispose()
        {
            // This releases the runtime wrapper's reference, so _link must not be used afterwards.
            Marshal.ReleaseComObject(_link);
        }
    }
}
