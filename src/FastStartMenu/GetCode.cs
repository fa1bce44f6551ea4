using System.Drawing;
using System.Windows.Forms;

namespace FastStartMenu
{
    /// <summary>
    /// Dialog asking for an activation code
    /// </summary>
    class GetCode : Form
    {
        /// <summary>
        /// Check a typed code
        /// </summary>
        /// <param name="sender">Dialog asking for the code</param>
        /// <param name="newCode">Typed code</param>
        /// <returns>true if the code is accepted</returns>
        public delegate bool CheckCodeHandler(GetCode sender, string newCode);

        /// <summary>
        /// Called with the typed code when OK is pressed
        /// </summary>
        public CheckCodeHandler CheckCode;

        private TextBox _codeBox;

        /// <summary>
        /// Create the dialog
        /// </summary>
        public GetCode()
        {
            Text = "Activate StartMenuSearch";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(330, 105);

            Label label = new Label();
            label.Text = "Please type your activation code:";
            label.SetBounds(10, 10, 310, 20);
            _codeBox = new TextBox();
            _codeBox.SetBounds(10, 35, 310, 20);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.SetBounds(164, 70, 75, 25);
            okButton.Click += delegate
            {
                // OK has no DialogResult of its own, so the dialog stays open when the code is
                // rejected. CheckCode must be assigned before OK is pressed.
                if (CheckCode(this, _codeBox.Text))
                    DialogResult = DialogResult.OK;
            };
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(245, 70, 75, 25);

            Controls.AddRange(new Control[] { label, _codeBox, okButton, cancelButton });
            // Enter runs the same check as clicking OK.
            AcceptButton = okButton;
            // Escape closes with Cancel without calling CheckCode.
            CancelButton = cancelButton;
        }
    }
}
