/*
 * Asks, in a modal dialog, for the folder of a new repository and whether it is BDB, and exchanges
 * these with a CreateRepositorySettings. The form never reads or writes the settings by itself:
 * SetStateControls copies them into the controls, and GetStateControls copies the controls back.
 * Accept keeps the dialog open while the folder is blank. Browse opens a folder picker at the
 * current text and copies back the chosen path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Asks for the folder of a new local repository (and its type). Used by SVNProxy.CreateRepository:
    /// SetStateControls, ShowDialog, and GetStateControls when the result is OK.
    /// </summary>
    public class SVNCreateRepositoryForm : Form
    {
        #region Controls
        internal TextBox folderEdit;
        internal CheckBox typeIsBDBCheck;
        internal Label errorLabel;
        internal Button browseButton;
        internal Button okButton;
        internal Button cancelButton;
        #endregion

        #region Constructor
        public SVNCreateRepositoryForm()
        {
            Text = "Create SVN repository";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;
            // Fixed 460 × 150 client area; every control below uses absolute positions within it.
            ClientSize = new Size(460, 150);

            Label folderLabel = new Label { Text = "Repository folder:", Location = new Point(12, 15), Size = new Size(120, 20) };
            folderEdit = new TextBox { Location = new Point(135, 12), Size = new Size(230, 20) };
            browseButton = new Button { Text = "Browse...", Location = new Point(373, 10), Size = new Size(75, 24) };
            browseButton.Click += BrowseButton_Click;

            typeIsBDBCheck = new CheckBox { Text = "Berkeley DB (BDB) repository instead of FSFS", Location = new Point(135, 42), Size = new Size(313, 22) };

            errorLabel = new Label { Text = String.Empty, ForeColor = Color.Red, Location = new Point(12, 78), Size = new Size(436, 20) };

            okButton = new Button { Text = "OK", Location = new Point(292, 112), Size = new Size(75, 26) };
            okButton.Click += delegate { Accept(); };
            // Only Cancel carries a DialogResult. OK closes the dialog only through Accept.
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(373, 112), Size = new Size(75, 26) };

            Controls.AddRange(new Control[] { folderLabel, folderEdit, browseButton, typeIsBDBCheck, errorLabel, okButton, cancelButton });
            // Enter runs Accept through OK; Escape cancels.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Any change to the folder, typed or set by Browse, clears the last error.
            folderEdit.TextChanged += delegate { errorLabel.Text = String.Empty; };
        }
        #endregion

        #region Exposed methods
        public void SetStateControls(CreateRepositorySettings settings)
        {
            // A null folder shows as empty. The error is cleared so that a form reused for another
            // call starts without a stale message.
            folderEdit.Text = settings.Folder ?? String.Empty;
            typeIsBDBCheck.Checked = settings.TypeIsBDB;
            errorLabel.Text = String.Empty;
        }

        public void GetStateControls(CreateRepositorySettings settings)
        {
            // Copies the trimmed folder regardless of how the dialog ended; whether to use it is
            // left to the caller.
            settings.Folder = folderEdit.Text.Trim();
            settings.TypeIsBDB = typeIsBDBCheck.Checked;
        }
        #endregion

        #region Support
        /// <summary>
        /// Refuses an empty folder (the form stays open); otherwise closes the form with OK.
        /// </summary>
        internal bool Accept()
        {
            // Trimmed, so a folder of only spaces is refused.
            if (String.IsNullOrEmpty(folderEdit.Text.Trim()))
            {
                errorLabel.Text = "Please enter the folder of the new repository.";
                folderEdit.Focus();
                return false;
            }

            errorLabel.Text = String.Empty;
            DialogResult = DialogResult.OK;
            return true;
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Folder of the new repository";
                // The picker starts at whatever folder is typed, trimmed.
                dialog.SelectedPath = folderEdit.Text.Trim();
                // The text changes only when the picker returns OK, and the TextChanged handler
                // then clears any error.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    folderEdit.Text = dialog.SelectedPath;
            }
        }
        #endregion
    }
}
