/*
 * Loads shell icons for a list of file paths on one background thread and delivers each
 * small/large pair to a WinForms control's thread through events. Load and Stop replace a single
 * pending array under a lock and set a ManualResetEvent, which also tells a running batch to stop
 * early. The worker takes the pending array, resolves each path (a shortcut's own icon or its
 * target, a ClickOnce application reference's icon file, or the shell's icon) and marshals
 * IconLoaded and then Finished through BeginInvoke. Native icon handles are copied into managed
 * Icon objects and destroyed at once. Dispose sets an exit flag and wakes the worker so it
 * returns.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FastStartMenu
{
    public class IconLoader : IDisposable
    {
        public delegate void IconLoadedEventHandler(object sender, IconLoadedEventArgs args);

        /// <summary>
        /// Raised on the UI thread of the control given to the constructor, once per file that
        /// yields at least one icon; either image may still be null.
        /// </summary>
        public event IconLoadedEventHandler IconLoaded;
        /// <summary>
        /// Raised on the UI thread after a batch ends, whether it ran to the end or broke off
        /// because of a new request; not raised when the worker wakes to find no pending array.
        /// </summary>
        public event EventHandler Finished;

        public class IconLoadedEventArgs : EventArgs
        {
            public string FileName;
            public Icon SmallImage;
            public Icon LargeImage;
        }

        private abstract class NativeMethods
        {
            public const uint SHGFI_ICON = 0x000000100;     // get icon
            /// <summary>
            /// Zero, so large icons are what SHGetFileInfo returns when only SHGFI_ICON is passed.
            /// </summary>
            public const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
            public const uint SHGFI_SMALLICON = 0x000000001;    // get small icon

            [DllImport("shell32.dll")]
            public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

            [StructLayout(LayoutKind.Sequential)]
            public struct SHFILEINFO
            {
                public IntPtr hIcon;
                public IntPtr iIcon;
                public uint dwAttributes;
                /// <summary>
                /// Fixed-size inline buffers (260 and 80 characters) so the struct's marshaled size
                /// matches what SHGetFileInfo expects in cbSizeFileInfo.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string szDisplayName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szTypeName;
            }

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int DestroyIcon(IntPtr hIcon);

            [DllImport("shell32.dll", CharSet = CharSet.Auto)]
            public static extern uint ExtractIconEx(string szFileName, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);
        }

        private Thread _loader;
        /// <summary>
        /// Shared signal for new work, Stop and Dispose; LoadInternal polls it without resetting
        /// it, so a request that arrives mid-batch both ends that batch and wakes the next wait at
        /// once.
        /// </summary>
        private ManualResetEvent _notifyLoader;
        /// <summary>
        /// Used only for BeginInvoke, so its handle must exist and must stay alive while icons are
        /// being loaded.
        /// </summary>
        private Control _targetInvoker;

        /// <summary>
        /// Starts the worker thread immediately; it sleeps on the event until Load, Stop or Dispose
        /// is called.
        /// </summary>
        public IconLoader(Control targetThread)
        {
            _targetInvoker = targetThread;
            _notifyLoader = new ManualResetEvent(false);
            _loader = new Thread(ThreadProc);
            _loader.Start();
        }

        /// <summary>
        /// Holds only the latest request: a Load made before the worker picks up the previous one
        /// replaces it rather than queuing behind it.
        /// </summary>
        private string[] _toLoad;
        private object _toLoadLock = new object();
        /// <summary>
        /// Drops any pending request and signals the event, so a batch in progress breaks at its
        /// next file and the worker then finds null and goes back to waiting without raising
        /// Finished.
        /// </summary>
        public void Stop()
        {
            lock (_toLoadLock)
            {
                _toLoad = null;
            }
            _notifyLoader.Set();
        }
        public void Load(string[] files)
        {
            lock(_toLoadLock)
            {
                _toLoad = files;
            }
            _notifyLoader.Set();
        }

        private bool _exit;
        /// <summary>
        /// Resets the event before taking the array, so a Load arriving after the reset sets the
        /// event again and is seen either by the loop inside LoadInternal or by the next WaitOne.
        /// The array is set to null inside the lock so each request is processed once. The exit
        /// check comes after the wake-up, because Dispose only sets the flag and the event.
        /// </summary>
        private void ThreadProc()
        {
            while (true)
            {
                _notifyLoader.WaitOne();
                _notifyLoader.Reset();

                string[] toLoad;
                lock (_toLoadLock)
                {
                    toLoad = _toLoad;
                    _toLoad = null;
                }
                if (_exit)
                    return;

                if (toLoad != null)
                {
                    LoadInternal(toLoad);
                    LoadFinishedInternal();
                }
            }
        }

        private void LoadInternal(string[] files)
        {
            foreach (string file in files)
            {
                // A zero-timeout wait that reports the event as set without blocking or resetting
                // it; a newer Load, Stop or Dispose thus cuts the current batch short after the
                // current file.
                if (_notifyLoader.WaitOne(0, false))
                    break;
                LoadIconFor(file);
            }
        }
        private void LoadFinishedInternal()
        {
            OnFinished();
        }

        protected virtual void OnFinished()
        {
            // BeginInvoke queues the call and returns at once, so the worker never blocks on the
            // UI thread; the null check on the handler runs later, on that thread.
            _targetInvoker.BeginInvoke(new EventHandler(delegate(object sender, EventArgs e)
            {
                if (Finished != null)
                    Finished(this, EventArgs.Empty);
            }));
        }
        protected virtual void OnIconLoaded(IconLoadedEventArgs args)
        {
            // The same args object is handed to the UI thread; the worker keeps no reference to it
            // after this.
            _targetInvoker.BeginInvoke(new EventHandler(delegate(object sender, EventArgs e)
            {
                if (IconLoaded != null)
                    IconLoaded(this, args);
            }));
        }

        private static Icon GetFileIconInternal(string name, uint flags)
        {
            NativeMethods.SHFILEINFO info = new NativeMethods.SHFILEINFO();
            // The return value is not checked; on failure hIcon stays zero and HandleToIcon turns
            // that into null.
            NativeMethods.SHGetFileInfo(name, 0, ref info, (uint)Marshal.SizeOf(info),
                NativeMethods.SHGFI_ICON | flags);
            return HandleToIcon(info.hIcon);
        }

        /// <summary>
        /// Load icon for file or folder
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void LoadIconFor(string filename)
        {
            // Index 0 is the small icon and index 1 the large one, for every branch of
            // GetFileIcon.
            Icon[] icons = GetFileIcon(filename);
            if (icons == null)
                return;
            if (icons[0] == null && icons[1] == null)
                return;

            IconLoadedEventArgs args = new IconLoadedEventArgs();
            args.FileName = filename;
            args.SmallImage = icons[0];
            args.LargeImage = icons[1];
            OnIconLoaded(args);
        }

        /// <summary>
        /// Picks the source by extension, compared without regard to case. Any exception from any
        /// branch, such as an unreadable shortcut or application reference, gives null, so one bad
        /// file does not stop the batch.
        /// </summary>
        private Icon[] GetFileIcon(string name)
        {
            try
            {
                string extension = Path.GetExtension(name);
                if (String.Compare(".LNK", extension, true) == 0)
                {
                    return GetIconForShortcut(name);
                }
                else if (String.Compare(".APPREF-MS", extension, true) == 0)
                {
                    return GetIconForApplicationReference(name);
                }
                return UseShellToGetIcon(name);
            }
            catch
            {
                return null;
            }
        }

        private static Icon[] UseShellToGetIcon(string name)
        {
            return new Icon[] { GetFileIconInternal(name, NativeMethods.SHGFI_SMALLICON), GetFileIconInternal(name, NativeMethods.SHGFI_LARGEICON) };
        }

        /// <summary>
        /// Uses the shortcut's icon location when it is set and points to an existing file after
        /// environment variables are expanded; otherwise it goes back through GetFileIcon with the
        /// target path, so a shortcut whose target is itself a shortcut is resolved again.
        /// </summary>
        private Icon[] GetIconForShortcut(string name)
        {
            using (RenveRel.Samples.ShellLink.ShellShortcut shortcut = new RenveRel.Samples.ShellLink.ShellShortcut(name))
            {
                if (!String.IsNullOrEmpty(shortcut.IconPath))
                {
                    string iconlocation = Environment.ExpandEnvironmentVariables(shortcut.IconPath);
                    if (File.Exists(iconlocation))
                        return UseExtractIcon(iconlocation, shortcut.IconIndex);
                }
                return GetFileIcon(shortcut.Path);
            }
        }

        private static Icon[] GetIconForApplicationReference(string name)
        {
            // The value must hold at least 22 characters; they are laid out as 8 + "." + 3 + "\" +
            // 8 + "." + 3, taking characters 0–7, 8–10, 11–18 and 19–21, to give the name of the
            // per-user store folder.
            string randomString = (string)Registry.GetValue(@"HKEY_CLASSES_ROOT\Software\Microsoft\Windows\CurrentVersion\Deployment\SideBySide\2.0", "ComponentStore_RandomString", null);
            if (randomString == null)
                return null;
            if (randomString.Length < 22)
                return null;
            string localRandomString = randomString.Substring(0, 8) + "." + randomString.Substring(8, 3)
                + @"\" + randomString.Substring(11, 8) + @"." + randomString.Substring(19, 3);

            // This is *REALLY* ugly! but location of folder other than local appdata !
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Drops the last path segment of the local application data folder to get its parent,
            // under which "Apps\2.0" is looked up.
            string[] pieces = localAppData.Split('\\');
            string localAppDataParent = string.Join(@"\", pieces, 0, pieces.Length - 1);

            string winfxDir = Path.Combine(Path.Combine(localAppDataParent, @"Apps\2.0"), localRandomString);
            if (!Directory.Exists(winfxDir))
                return null;

            string appReference = File.ReadAllText(name);

            // Captures the text between the first '#' and the next comma as the application name,
            // and the text after "PublicKeyToken=" up to the next comma as the token.
            Regex regex = new Regex(@".*#(?<name>.*?),.*PublicKeyToken=(?<tok>.*?),.*");
            Match match = regex.Match(appReference);
            if (match.Groups.Count != 3)
                return null;

            string appName = match.Groups[1].Captures[0].Value;
            string token = match.Groups[2].Captures[0].Value;
            // Requires a name at least four characters long, or Substring throws and GetFileIcon
            // returns null. The first matching folder that contains any .ico file supplies the
            // icon at index 0.
            string appFolderPattern = appName.Substring(0, 4) + @"..tion_" + token + @"*";
            foreach (string dir in Directory.GetDirectories(winfxDir, appFolderPattern))
            {
                string[] files = Directory.GetFiles(dir, "*.ico");
                if (files.Length > 0)
                    return UseExtractIcon(files[0], 0);
            }
            return null;
        }

        private static Icon[] UseExtractIcon(string iconFile, int iconIndex)
        {
            IntPtr[] smallIcons = new IntPtr[1];
            IntPtr[] largeIcons = new IntPtr[1];
            // The native order is large array first, then small; the result is reordered to small,
            // large to match the rest of the class.
            NativeMethods.ExtractIconEx(iconFile, iconIndex, largeIcons, smallIcons, 1);
            return new Icon[] { HandleToIcon(smallIcons[0]), HandleToIcon(largeIcons[0]) };
        }

        /// <summary>
        /// Icon.FromHandle does not take ownership of the handle, so an independent clone is made
        /// before DestroyIcon frees the native icon. A zero handle gives null.
        /// </summary>
        private static Icon HandleToIcon(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            Icon clone = (Icon)Icon.FromHandle(handle).Clone();
            NativeMethods.DestroyIcon(handle);
            return clone;
        }

        #region IDisposable Members

        /// <summary>
        /// Does not wait for the worker: the worker stops at its next wake-up, and a batch in
        /// progress breaks after the current file because the event is set.
        /// </summary>
        public void Dispose()
        {
            _exit = true;
            _notifyLoader.Set();
        }

        #endregion
    }
}
