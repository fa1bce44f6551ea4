/*
 * Builds a searchable list of the files under two Start Menu folder trees and keeps it current.
 * Index first walks both trees, the current user's and the one whose path shell32 writes into
 * allUsersPath, and adds one entry per non-hidden file. It then starts a watcher on each root so
 * that later creates, deletes and renames update the same list. Find matches search words against
 * each entry's upper-cased name. Entries is shared by the indexing thread, the watcher callbacks
 * and Find, so every access locks on it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
namespace FastStartMenu
{
    class StartMenuIndexer
    {
        /// <summary>
        /// Flat list of indexed items in the order they were added; Find scans it front to back.
        /// </summary>
        List<StartMenuItem> Entries = new List<StartMenuItem>();
        /// <summary>
        /// Maps each watcher to the length of its root path, so a callback can give new items the
        /// same StartOfRelativePath as the ones indexed at startup.
        /// </summary>
        Dictionary<object, int> StartOfFullPath = new Dictionary<object, int>();
        private static class NativeMethods
        {
            [DllImport("shell32.dll")]
            public static extern int SHGetSpecialFolderPath(IntPtr hwndOwner,
                                                            StringBuilder lpszPath,
                                                            int nFolder,
                                                            int fCreate);
        }
        
        public void Index(Action<double> progressReport)
        {
            // Fixed 2048-character buffer that the native call fills with the second root folder's
            // path.
            var allUsersPath = new StringBuilder(2048);
            NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, allUsersPath, 0x16, 0);
            string allUsersPathStr = allUsersPath.ToString();
            string thisUserPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            var folders = new List<KeyValuePair<string, int>>();
            // The user's folders are queued first, so their entries come first in Entries and win
            // when Find stops at maxResults.
            PrepareToIndex(thisUserPath, thisUserPath.Length, folders);
            PrepareToIndex(allUsersPathStr, allUsersPathStr.Length, folders);
            for (int i = 0; i < folders.Count; i++)
            {
                IndexPath(folders[i].Key, folders[i].Value);
                // Reported after each folder as i/count, so with 3 folders the values are 0, 1/3
                // and 2/3.
                if(progressReport!=null)
                    progressReport(i / (double)folders.Count);
            }
            
            UserMenuWatcher = new FileSystemWatcher();
            UserMenuWatcher.Path = thisUserPath;
            UserMenuWatcher.IncludeSubdirectories = true;
            UserMenuWatcher.Created += FileSystemWatcher_Change;
            UserMenuWatcher.Deleted += FileSystemWatcher_Change;
            UserMenuWatcher.Renamed += FileSystemWatcher_Change;
            // The root length is stored before events are enabled, because the handler looks up
            // StartOfFullPath[sender].
            StartOfFullPath.Add(UserMenuWatcher, thisUserPath.Length);
            UserMenuWatcher.EnableRaisingEvents = true ;

            AllUsersMenuWatcher = new FileSystemWatcher();
            AllUsersMenuWatcher.Path = allUsersPathStr;
            AllUsersMenuWatcher.IncludeSubdirectories = true;
            AllUsersMenuWatcher.Created += FileSystemWatcher_Change;
            AllUsersMenuWatcher.Deleted += FileSystemWatcher_Change;
            AllUsersMenuWatcher.Renamed += FileSystemWatcher_Change;
            StartOfFullPath.Add(AllUsersMenuWatcher, allUsersPathStr.Length);
            AllUsersMenuWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Watcher events arrive on another thread, which is why the methods called here lock
        /// Entries.
        /// </summary>
        void FileSystemWatcher_Change(object sender, FileSystemEventArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    CreateStartMenuItemFor(e.FullPath, StartOfFullPath[sender]);
                    break;
                case WatcherChangeTypes.Deleted:
                    DeleteStartMenuItem(e.FullPath);
                    break;
                case WatcherChangeTypes.Renamed:
                    RenameStartMenuItem(((RenamedEventArgs)e).OldFullPath, e.FullPath, StartOfFullPath[sender]);
                    break;
            }
        }

        /// <summary>
        /// Renaming removes the old entry and adds a new one at the end of Entries, so its position
        /// in Find results can change.
        /// </summary>
        private void RenameStartMenuItem(string oldPath, string newPath, int startOfPath)
        {
            DeleteStartMenuItem(oldPath);
            CreateStartMenuItemFor(newPath, startOfPath);
        }

        private void DeleteStartMenuItem(string fullPath)
        {
            lock (Entries)
            for (int i = 0; i < Entries.Count; i++)
            {
                // Exact, case-sensitive path comparison; only the first matching entry is removed.
                if (Entries[i].FullPath == fullPath)
                {
                    Entries.RemoveAt(i);
                    break;
                }
            }
        }

        private void CreateStartMenuItemFor(string fullPath, int startOfPath)
        {
            var item = new StartMenuItem();
            item.FullPath = fullPath;
            // The name is normalized to FormC, as are the search words in Find, so composed and
            // decomposed accented letters compare equal.
            item.Name = Path.GetFileNameWithoutExtension(fullPath).Normalize(NormalizationForm.FormC);
            item.Key = ToKey(item.Name);
            item.StartOfRelativePath = startOfPath;
            lock (Entries)
                Entries.Add(item);
        }

        private FileSystemWatcher UserMenuWatcher;
        private FileSystemWatcher AllUsersMenuWatcher;

        public IList<StartMenuItem> Find(string[] words, int maxResults)
        {
            var normalized = new string[words.Length];
            var results = new List<StartMenuItem>();
            for (var i = 0; i < words.Length; i++)
            {
                normalized[i] = ToKey(words[i].Normalize(NormalizationForm.FormC));
            }
            lock (Entries)
            foreach (var item in Entries)
            {
                var found = true;
                // Each scanned item's ranges are overwritten, including items that fail to match.
                item.SearchTermsRanges = new CharacterRange[normalized.Length];
                for (var i = 0; i < normalized.Length; i++)
                {
                    // Substring match with no word boundaries: in the key "VISUAL STUDIO", the
                    // word "stu" becomes "STU" at index 7, giving the range (7, 3).
                    var index = item.Key.IndexOf(normalized[i]);
                    if (index == -1)
                    {
                        found = false;
                        break;
                    }
                    item.SearchTermsRanges[i] = new CharacterRange(index, normalized[i].Length);
                }
                if (found)
                {
                    results.Add(item);
                    // With maxResults of 0 or less, the first match is still returned. With no
                    // words, every item matches, so the first maxResults entries come back.
                    if (results.Count >= maxResults)
                    {
                        return results;
                    }
                }
            }
            return results;
        }

        private static string ToKey(string name)
        {
            return name.ToUpper();
        }

        private void PrepareToIndex(string path, int startOfRelativePath, List<KeyValuePair<string, int>> folders)
        {
            folders.Add(new KeyValuePair<string, int>(path, startOfRelativePath));
            // Depth-first and pre-order: each folder is queued before its subfolders, and all of
            // them keep the root's length.
            foreach (var subDir in Directory.GetDirectories(path))
            {
                PrepareToIndex(subDir, startOfRelativePath, folders);    
            }
        }

        private void IndexPath(string path, int startOfRelativePath)
        {
            foreach (var file in Directory.GetFiles(path))
            {
                if ((File.GetAttributes(file) & FileAttributes.Hidden) != 0)
                    continue;// hidden
                CreateStartMenuItemFor(file, startOfRelativePath);
            }
        }
    }
}
