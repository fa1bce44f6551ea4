/*
 * Shows a fixed-size dialog for editing the global hotkey and the automatic update settings. The
 * constructor reads the stored hotkey through SearchForm.ParseHotKey into _keyCode and _modifiers.
 * The key handler and the Win check box then change those two fields, and ShowHotKey renders them
 * into the read-only box. Nothing is written to ApplicationData until the OK button's Click
 * handler runs, so Cancel leaves every setting as it was. GetModifierName and GetKeyName are
 * static and use no dialog state.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace FastStartMenu
{
    /// <summary>
    /// Settings dialog: the hotkey and automatic updates
    /// </summary>
    class ConfigForm : Form
    {
        private TextBox _hotKeyBox = new TextBox();
        private CheckBox _winCheck = new CheckBox();
        private CheckBox _autoUpdateCheck = new CheckBox();
        private NumericUpDown _updateFreq = new NumericUpDown();
        /// <summary>
        /// These two fields are the hotkey being edited, held apart from ApplicationData until OK.
        /// _keyCode holds a Keys value as an int, and _modifiers holds MOD_ flags.
        /// </summary>
        private int _keyCode;
        private int _modifiers;

        /// <summary>
        /// Create the dialog with the current settings
        /// </summary>
        public ConfigForm()
        {
            Text = "StartMenuSearch Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(330, 135);

            // ParseHotKey falls back to Win+Space when the stored text is not two integers, so the
            // dialog always starts with some hotkey.
            SearchForm.ParseHotKey(ApplicationData.HotKey, out _keyCode, out _modifiers);
            Label hotKeyLabel = new Label();
            hotKeyLabel.Text = "Hotkey:";
            hotKeyLabel.SetBounds(10, 13, 60, 20);
            // ReadOnly keeps typed characters out of the box while KeyDown still fires, so the
            // text comes from ShowHotKey.
            _hotKeyBox.ReadOnly = true;
            _hotKeyBox.SetBounds(70, 10, 180, 20);
            _hotKeyBox.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                _keyCode = (int)e.KeyCode;
                // KeyEventArgs reports only Ctrl, Alt and Shift, so the MOD_WIN bit is kept from
                // the check box and the other three bits are taken from the key press. For
                // example, with Win checked, Ctrl+F gives 8 | 2 = 10 and Keys.F.
                _modifiers = (_modifiers & SearchForm.MOD_WIN) | (e.Control ? SearchForm.MOD_CONTROL : 0) | (e.Alt ? SearchForm.MOD_ALT : 0) | (e.Shift ? SearchForm.MOD_SHIFT : 0);
                // This stops the key press from also reaching the text box as a character.
                e.SuppressKeyPress = true;
                ShowHotKey();
            };
            _winCheck.Text = "Win";
            // Checked is set before the handler below is attached, so this initialisation does not
            // flip the MOD_WIN bit a second time.
            _winCheck.Checked = (_modifiers & SearchForm.MOD_WIN) != 0;
            _winCheck.SetBounds(260, 10, 60, 20);
            // XOR flips the bit on every change, which keeps it in step with the check box.
            _winCheck.CheckedChanged += delegate
            {
                _modifiers ^= SearchForm.MOD_WIN;
                ShowHotKey();
            };
            ShowHotKey();

            _autoUpdateCheck.Text = "Check for updates automatically";
            _autoUpdateCheck.Checked = ApplicationData.AutoUpdateEnabled;
            _autoUpdateCheck.SetBounds(10, 40, 310, 20);
            Label everyLabel = new Label();
            everyLabel.Text = "every";
            everyLabel.SetBounds(27, 68, 40, 20);
            _updateFreq.Minimum = 1;
            _updateFreq.Maximum = 365;
            // The spin box accepts 1 to 365, and NumericUpDown throws if the stored UpdateFreq is
            // outside that range.
            _updateFreq.Value = ApplicationData.UpdateFreq;
            _updateFreq.SetBounds(70, 65, 60, 20);
            Label daysLabel = new Label();
            daysLabel.Text = "days";
            daysLabel.SetBounds(135, 68, 40, 20);

            Button okButton = new Button();
            okButton.Text = "OK";
            // The Click handler still runs before ShowDialog returns OK, so the caller sees the
            // saved values.
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(164, 100, 75, 25);
            okButton.Click += delegate
            {
                // The hotkey is stored as "modifiers,keyCode" in invariant culture, the form
                // ParseHotKey reads back; for example, Win+Space is "8,32".
                ApplicationData.HotKey = _modifiers.ToString(CultureInfo.InvariantCulture) + "," + _keyCode.ToString(CultureInfo.InvariantCulture);
                ApplicationData.AutoUpdateEnabled = _autoUpdateCheck.Checked;
                ApplicationData.UpdateFreq = (int)_updateFreq.Value;
            };
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(245, 100, 75, 25);

            Controls.AddRange(new Control[] { hotKeyLabel, _hotKeyBox, _winCheck, _autoUpdateCheck, everyLabel, _updateFreq, daysLabel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Names of the modifier keys of a hotkey
        /// </summary>
        /// <param name="modifiers">MOD_ flags</param>
        /// <returns>Each set modifier followed by "+", such as "Ctrl+Win+"</returns>
        public static string GetModifierName(int modifiers)
        {
            // Modifiers always come out in the order Ctrl, Alt, Shift, Win, whatever the bit
            // order. For example, 10 gives "Ctrl+Win+", and 0 gives an empty string.
            string name = string.Empty;
            if ((modifiers & SearchForm.MOD_CONTROL) != 0)
                name += "Ctrl+";
            if ((modifiers & SearchForm.MOD_ALT) != 0)
                name += "Alt+";
            if ((modifiers & SearchForm.MOD_SHIFT) != 0)
                name += "Shift+";
            if ((modifiers & SearchForm.MOD_WIN) != 0)
                name += "Win+";
            return name;
        }

        /// <summary>
        /// Name of a key
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Name of the key</returns>
        public static string GetKeyName(Keys key)
        {
            // This is the Keys enum name, such as "Space" or "D1".
            return key.ToString();
        }

        private void ShowHotKey()
        {
            // For example, modifiers 8 with Keys.Space shows "Win+Space".
            _hotKeyBox.Text = GetModifierName(_modifiers) + GetKeyName((Keys)_keyCode);
        }
    }
}
