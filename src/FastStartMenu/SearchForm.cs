/*
 * Runs a borderless, topmost window that finds Start Menu programs by typed words and starts the
 * chosen one. On load it measures the bottom panel, shapes the window and starts a
 * BackgroundWorker that indexes the Start Menu, showing progress in the header hint. Each text
 * change asks the indexer for as many matches as fit, and IconLoader fills _icons for paths not
 * yet seen. The window appears on a left click of the notification icon or on the registered
 * global hotkey. It hides when it loses focus, on Escape, or after starting a program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace FastStartMenu
{
    /// <summary>
    /// Start Menu search window, opened from the notification area or the global hotkey
    /// </summary>
    class SearchForm : Form
    {
        /// <summary>
        /// These are the modifier values RegisterHotKey takes, and also the numbers stored in the
        /// hotkey setting, so changing them changes how saved hotkeys are read.
        /// </summary>
        public const int MOD_ALT = 1;
        public const int MOD_CONTROL = 2;
        public const int MOD_SHIFT = 4;
        public const int MOD_WIN = 8;

        /// <summary>
        /// HotKeyId ties RegisterHotKey and UnregisterHotKey to the same registration on this
        /// window.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        private const int HotKeyId = 1;
        /// <summary>
        /// Layout values in pixels: the header band, the default bottom band (replaced in OnLoad),
        /// one result row, and the width of the result column that RowAt hit-tests.
        /// </summary>
        private const int HeaderHeight = 50;
        private const int BottomHeight = 40;
        private const int RowHeight = 22;
        private const int MenuWidth = 300;
        private const int IconSize = 16;

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

            [DllImport("user32.dll")]
            public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        }

        private StartMenuIndexer _indexer = new StartMenuIndexer();
        private BackgroundWorker _indexWorker = new BackgroundWorker();
        /// <summary>
        /// This flag stays false until RunWorkerCompleted, so Search never queries a half-built
        /// index. It is set even when indexing failed.
        /// </summary>
        private bool _indexed;
        private string _hint = "Indexing the Start Menu... 0%";
        /// <summary>
        /// _selected indexes _results. It equals Count only when there are no results, which is why
        /// OnPaint and StartItem compare it against Count.
        /// </summary>
        private IList<StartMenuItem> _results = new List<StartMenuItem>();
        private int _selected;
        /// <summary>
        /// Small icons are cached by full path. A path appears here only after IconLoader reports
        /// it, and until then its row is drawn with a null icon.
        /// </summary>
        private Dictionary<string, Icon> _icons = new Dictionary<string, Icon>();
        private IconLoader _iconLoader;
        private ImageList _imageList16 = new ImageList();
        private ImageList _imageList32 = new ImageList();
        /// <summary>
        /// A 5x5 bitmap with a 4x4 dot in the menu text colour is drawn once in the constructor and
        /// reused as the details-panel bullet.
        /// </summary>
        private Bitmap _bullet = new Bitmap(5, 5);
        private TextBox _searchBox = new TextBox();
        private NotifyIcon _notifyIcon = new NotifyIcon();
        /// <summary>
        /// This starts at BottomHeight and is replaced in OnLoad by the painter's measured height.
        /// MenuHeight and the search box position both depend on it.
        /// </summary>
        private int _bottomHeight = BottomHeight;

        /// <summary>
        /// Create the window, its notification-area icon, and start indexing when it loads
        /// </summary>
        public SearchForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(500, 480);

            _imageList16.ColorDepth = ColorDepth.Depth32Bit;
            _imageList32.ColorDepth = ColorDepth.Depth32Bit;
            _imageList32.ImageSize = new Size(32, 32);
            using (Graphics graphics = Graphics.FromImage(_bullet))
                graphics.FillEllipse(SystemBrushes.MenuText, 0, 0, 4, 4);

            _searchBox.SetBounds(5, 0, 290, 20);
            _searchBox.TextChanged += delegate { Search(); };
            _searchBox.KeyDown += SearchBox_KeyDown;
            Controls.Add(_searchBox);

            _iconLoader = new IconLoader(this);
            _iconLoader.IconLoaded += delegate(object sender, IconLoader.IconLoadedEventArgs args)
            {
                _icons[args.FileName] = args.SmallImage;
                Invalidate();
            };

            _indexWorker.WorkerReportsProgress = true;
            // This runs on the worker thread. Progress is treated as a fraction and scaled to a
            // percentage, so 0.42 becomes 42, and ReportProgress raises ProgressChanged back on
            // the UI thread.
            _indexWorker.DoWork += delegate { _indexer.Index(delegate(double progress) { _indexWorker.ReportProgress((int)(progress * 100)); }); };
            _indexWorker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                _hint = "Indexing the Start Menu... " + e.ProgressPercentage + "%";
                Invalidate();
            };
            _indexWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                // An exception from Index arrives as e.Error and its message becomes the hint, yet
                // searching is enabled anyway. Search runs at once so that words typed during
                // indexing are matched.
                _hint = e.Error != null ? e.Error.Message : "Type the name of a program";
                _indexed = true;
                Search();
            };

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Settings...", null, delegate { ShowSettings(); });
            ToolStripItem activateItem = menu.Items.Add("Activate...", null, delegate { ApplicationData.RequestActivationCode(this); });
            menu.Items.Add("Exit", null, delegate { Close(); });
            // The Activate item is shown only while the licence is a trial, and this is checked
            // each time the menu opens.
            menu.Opening += delegate { activateItem.Visible = ApplicationData.IsTrial; };
            _notifyIcon.ContextMenuStrip = menu;
            _notifyIcon.Icon = Icon;
            _notifyIcon.Text = "StartMenuSearch " + ApplicationData.VersionName + (ApplicationData.IsTrial ? ", " + ApplicationData.DaysLeft + " days left" : string.Empty);
            _notifyIcon.MouseClick += delegate(object sender, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                    ShowMenu();
            };
            _notifyIcon.Visible = true;
        }

        /// <summary>
        /// Read a hotkey stored as "modifiers,keyCode"
        /// </summary>
        /// <param name="hotKey">Stored hotkey, Windows key + Space when empty or unreadable</param>
        /// <param name="keyCode">Key, a Keys value</param>
        /// <param name="modifiers">MOD_ flags</param>
        public static void ParseHotKey(string hotKey, out int keyCode, out int modifiers)
        {
            keyCode = (int)Keys.Space;
            modifiers = MOD_WIN;
            // Anything other than exactly two comma-separated integers keeps the Win+Space
            // default. For example, "10,70" gives Ctrl+Win with Keys.F, while "", "8" or "a,b"
            // give Win+Space.
            string[] parts = hotKey.Split(',');
            int parsedModifiers, parsedKeyCode;
            if (parts.Length == 2
                && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedModifiers)
                && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedKeyCode))
            {
                keyCode = parsedKeyCode;
                modifiers = parsedModifiers;
            }
        }

        private int MenuHeight
        {
            // These are the pixels left for result rows. With the default sizes, 480 - 50 - 40 =
            // 390, and Search divides that by RowHeight to get 17 rows.
            get { return ClientSize.Height - HeaderHeight - _bottomHeight; }
        }

        private StartMenuPainter CreatePainter(Graphics graphics)
        {
            // Windows major version 6 or later is passed to the painter as its extended flag.
            bool extended = Environment.OSVersion.Version.Major >= 6;
            // The visual-styles painter is used only when themes are supported and the Start panel
            // user pane is defined; otherwise the classic painter draws the same parts.
            if (VisualStyleRenderer.IsSupported && VisualStyleRenderer.IsElementDefined(VisualStyleElement.StartPanel.UserPane.Normal))
                return new VisualStylesStartMenuPainter(graphics, HeaderHeight, BottomHeight, IconSize, extended, ClientRectangle, _imageList16, _imageList32);
            return new NonVisualStyleStartMenuPainter(graphics, HeaderHeight, BottomHeight, IconSize, extended, ClientRectangle, _imageList16, _imageList32);
        }

        private void RegisterHotKey()
        {
            int keyCode, modifiers;
            ParseHotKey(ApplicationData.HotKey, out keyCode, out modifiers);
            // This registers against Handle, so it must run after the handle exists.
            NativeMethods.RegisterHotKey(Handle, HotKeyId, modifiers, keyCode);
        }

        private void ShowSettings()
        {
            // ConfigForm saves the settings itself on OK, so re-registration happens only then,
            // and Cancel keeps the current hotkey.
            using (ConfigForm config = new ConfigForm())
            {
                if (config.ShowDialog() != DialogResult.OK)
                    return;
            }
            // The old registration is removed first; otherwise RegisterHotKey with the same window
            // and id would leave the old combination active alongside the new one.
            NativeMethods.UnregisterHotKey(Handle, HotKeyId);
            RegisterHotKey();
        }

        private void ShowMenu()
        {
            // Each time the window is shown, its bottom-left corner is placed at the bottom-left
            // of the primary screen's working area.
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(workingArea.Left, workingArea.Bottom - Height);
            Show();
            // Activating the window and focusing the box send typing straight into the search box.
            // Hiding in OnDeactivate also depends on the window having been activated.
            Activate();
            _searchBox.Focus();
        }

        private void Search()
        {
            if (!_indexed)
                return;
            // Text is split on spaces with empty entries dropped, so blank text clears the results
            // without querying. MenuHeight / RowHeight is the number of rows that fit.
            string[] words = _searchBox.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            _results = words.Length == 0 ? new List<StartMenuItem>() : _indexer.Find(words, MenuHeight / RowHeight);
            _selected = 0;
            Invalidate();
            // Only paths with no cached icon are sent to the loader.
            List<string> toLoad = new List<string>();
            foreach (StartMenuItem item in _results)
            {
                if (!_icons.ContainsKey(item.FullPath))
                    toLoad.Add(item.FullPath);
            }
            _iconLoader.Load(toLoad.ToArray());
        }

        private void StartItem(int index)
        {
            // An index past the results does nothing, for example Enter when nothing matched.
            if (index >= _results.Count)
                return;
            Process.Start(_results[index].FullPath);
            Hide();
            // Clearing the text fires TextChanged, so Search runs and empties the results for the
            // next showing.
            _searchBox.Text = string.Empty;
        }

        private int RowAt(Point point)
        {
            // Points right of the result column or inside the header miss. Otherwise the row is
            // the offset below the header divided by RowHeight; for example, y = 95 gives (95 -
            // 50) / 22 = 2, which is valid only if at least three results exist.
            if (point.X >= MenuWidth || point.Y < HeaderHeight)
                return -1;
            int row = (point.Y - HeaderHeight) / RowHeight;
            return row < _results.Count ? row : -1;
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down stop at the ends without wrapping. Unlisted keys return early so the
            // text box handles them normally, while handled keys are suppressed.
            switch (e.KeyCode)
            {
                case Keys.Up:
                    if (_selected > 0)
                        _selected--;
                    break;
                case Keys.Down:
                    if (_selected < _results.Count - 1)
                        _selected++;
                    break;
                case Keys.Enter:
                    StartItem(_selected);
                    break;
                case Keys.Escape:
                    Hide();
                    break;
                default:
                    return;
            }
            e.SuppressKeyPress = true;
            Invalidate();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            using (Graphics graphics = CreateGraphics())
            using (StartMenuPainter painter = CreatePainter(graphics))
            {
                // The painter supplies the real bottom panel height and shapes the window. The
                // search box is then centred in that panel; for example, 480 - 40 + (40 - 20) / 2
                // = 450.
                _bottomHeight = painter.GetBottomPanelHeight();
                painter.UpdateRegion(this);
            }
            _searchBox.Top = ClientSize.Height - _bottomHeight + (_bottomHeight - _searchBox.Height) / 2;
            // OnLoad runs once, so indexing starts only once.
            _indexWorker.RunWorkerAsync();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The first showing after Application.Run is positioned and focused by ShowMenu, the
            // same as later showings.
            ShowMenu();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // The window hides whenever another window takes focus.
            Hide();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The hotkey belongs to the handle, so it is registered each time a handle is created.
            RegisterHotKey();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unregistration comes before the base call, while Handle still refers to the
            // registered window.
            NativeMethods.UnregisterHotKey(Handle, HotKeyId);
            base.OnHandleDestroyed(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Exit closes this main form, which ends Application.Run. Disposing the NotifyIcon
            // removes it from the notification area.
            _iconLoader.Dispose();
            _notifyIcon.Dispose();
            base.OnFormClosed(e);
        }

        protected override void WndProc(ref Message m)
        {
            // The message id is not checked, because HotKeyId is the only hotkey registered. Base
            // processing still runs.
            if (m.Msg == WM_HOTKEY)
                ShowMenu();
            base.WndProc(ref m);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int row = RowAt(e.Location);
            // Hovering selects only real rows and repaints only when the selection changes.
            if (row >= 0 && row != _selected)
            {
                _selected = row;
                Invalidate();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int row = RowAt(e.Location);
            if (row >= 0)
                StartItem(row);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A painter is created over each paint's Graphics and disposed afterwards. Rows start
            // at HeaderHeight + row * RowHeight, so row 2 starts at 94.
            using (StartMenuPainter painter = CreatePainter(e.Graphics))
            {
                painter.DrawHeader(Icon, Environment.UserName, _hint);
                painter.DrawMenuBackground();
                for (int row = 0; row < _results.Count; row++)
                {
                    StartMenuItem item = _results[row];
                    Icon icon;
                    _icons.TryGetValue(item.FullPath, out icon);
                    painter.DrawMenuItem(icon, item.Name, new Rectangle(0, HeaderHeight + row * RowHeight, MenuWidth, RowHeight), item.SearchTermsRanges, row == _selected);
                }
                // The selected item's folder is shown relative to its Start Menu root. For
                // example, with StartOfRelativePath 7, "C:\Menu\Tools\x.lnk" gives "\Tools", then
                // "Tools" after trimming. The panel is drawn only if its height fits in
                // MenuHeight.
                if (_selected < _results.Count)
                {
                    StartMenuItem item = _results[_selected];
                    string[] details = { Path.GetDirectoryName(item.FullPath).Substring(item.StartOfRelativePath).TrimStart(Path.DirectorySeparatorChar) };
                    if (painter.GetDetailsHeight(item.Name, details, _bullet) <= MenuHeight)
                        painter.DrawDetailsPanel(item.Name, details, _bullet);
                }
                painter.DrawBottomPanelBackground();
            }
        }
    }
}
