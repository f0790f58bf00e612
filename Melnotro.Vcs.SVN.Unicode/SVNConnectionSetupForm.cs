/*
 * Edits an SVNConnectionString in place through a modal dialog. The constructor builds the rows
 * top to bottom and loads every field from the connection string. Only then does it attach the
 * change handlers and set which fields are enabled for the chosen method. Accept requires just the
 * field the method uses: location for "file", server for the rest. Only after that check does
 * SaveToConnectionString write every field back, so Cancel or a refused OK leaves the connection
 * string unchanged. Switching the method re-enables fields and clears the error; editing server or
 * location also clears it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Edits the parts of a connection string: method, server and port (network methods), location (file method),
    /// sub-folder in the repository, user name and password. Used by SVNProvider.BrowseRepository.
    /// </summary>
    public class SVNConnectionSetupForm : Form
    {
        /// <summary>
        /// The position in this array is the combo index. Index 0, "file", is what
        /// LoadFromConnectionString falls back to when the stored method matches none of them.
        /// </summary>
        internal static readonly string[] Methods = new string[] { "file", "svn", "svn+ssh", "http", "https" };

        private readonly SVNConnectionString connectionString;
        /// <summary>
        /// When true, the sub-folder row is hidden and takes no height, and
        /// SubDirectoryInRepository is left as it was.
        /// </summary>
        private readonly bool hideSubFolder;

        #region Controls
        internal ComboBox methodCombo;
        internal TextBox serverEdit;
        internal TextBox portEdit;
        internal TextBox locationEdit;
        internal TextBox subFolderEdit;
        internal TextBox userNameEdit;
        internal TextBox passwordEdit;
        internal Label subFolderLabel;
        internal Label errorLabel;
        internal Button okButton;
        internal Button cancelButton;
        #endregion

        #region Constructor
        internal SVNConnectionSetupForm(SVNConnectionString connectionString, bool hideSubFolder)
        {
            this.connectionString = connectionString;
            this.hideSubFolder = hideSubFolder;

            Text = "SVN repository connection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;

            // The edits' right edge is 155 + 293 = 448, the same as the Cancel button's right edge
            // (373 + 75).
            const int labelX = 12, labelW = 140, editX = 155, editW = 293, rowH = 28;
            int y = 12;

            Label methodLabel = NewLabel("Method:", labelX, y, labelW);
            methodCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(editX, y), Size = new Size(120, 21) };
            methodCombo.Items.AddRange(Methods);
            y += rowH;

            Label serverLabel = NewLabel("Server:", labelX, y, labelW);
            serverEdit = new TextBox { Location = new Point(editX, y), Size = new Size(editW, 20) };
            y += rowH;

            Label portLabel = NewLabel("Port:", labelX, y, labelW);
            portEdit = new TextBox { Location = new Point(editX, y), Size = new Size(80, 20) };
            y += rowH;

            Label locationLabel = NewLabel("Repository location:", labelX, y, labelW);
            locationEdit = new TextBox { Location = new Point(editX, y), Size = new Size(editW, 20) };
            y += rowH;

            subFolderLabel = NewLabel("Sub-folder in repository:", labelX, y, labelW);
            subFolderEdit = new TextBox { Location = new Point(editX, y), Size = new Size(editW, 20) };
            // A hidden row does not advance y, so the user-name row moves up into its place and
            // the dialog is 28 pixels shorter.
            if (hideSubFolder)
            {
                subFolderLabel.Visible = false;
                subFolderEdit.Visible = false;
            }
            else
                y += rowH;

            Label userNameLabel = NewLabel("User name:", labelX, y, labelW);
            userNameEdit = new TextBox { Location = new Point(editX, y), Size = new Size(180, 20) };
            y += rowH;

            Label passwordLabel = NewLabel("Password:", labelX, y, labelW);
            passwordEdit = new TextBox { Location = new Point(editX, y), Size = new Size(180, 20), UseSystemPasswordChar = true };
            y += rowH + 4;

            // Spans the label column to the edits' right edge: 155 + 293 - 12 = 436 pixels wide.
            errorLabel = new Label { Text = String.Empty, ForeColor = Color.Red, Location = new Point(labelX, y), Size = new Size(editX + editW - labelX, 20) };
            y += 28;

            okButton = new Button { Text = "OK", Location = new Point(292, y), Size = new Size(75, 26) };
            okButton.Click += delegate { Accept(); };
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(373, y), Size = new Size(75, 26) };
            // Height is y plus 26 for the buttons and a 12-pixel margin.
            ClientSize = new Size(460, y + 38);

            Controls.AddRange(new Control[] {
                methodLabel, methodCombo, serverLabel, serverEdit, portLabel, portEdit, locationLabel, locationEdit,
                subFolderLabel, subFolderEdit, userNameLabel, userNameEdit, passwordLabel, passwordEdit,
                errorLabel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Runs before the handlers below are attached, so setting SelectedIndex here does not
            // fire them.
            LoadFromConnectionString();

            methodCombo.SelectedIndexChanged += delegate { UpdateEnabledFields(); errorLabel.Text = String.Empty; };
            serverEdit.TextChanged += delegate { errorLabel.Text = String.Empty; };
            locationEdit.TextChanged += delegate { errorLabel.Text = String.Empty; };
            // Called directly because the SelectedIndexChanged handler missed the initial
            // selection.
            UpdateEnabledFields();
        }
        #endregion

        #region Exposed methods
        /// <summary>
        /// Shows the form filled from connectionString; on OK writes the fields back into it and returns true.
        /// </summary>
        public static bool Run(SVNConnectionString connectionString, bool hideSubFolder)
        {
            using (SVNConnectionSetupForm form = new SVNConnectionSetupForm(connectionString, hideSubFolder))
            {
                return form.ShowDialog() == DialogResult.OK;
            }
        }
        #endregion

        #region Support
        internal string SelectedMethod
        {
            // The fallback "file" is used only when nothing is selected. After loading, an item is
            // always selected, because the index defaults to 0.
            get { return methodCombo.SelectedItem as string ?? "file"; }
        }

        internal bool IsFileMethod
        {
            get { return SVNUtil.SameText(SelectedMethod, "file"); }
        }

        /// <summary>
        /// Refuses a network method without a server, or the file method without a location (the form stays open);
        /// otherwise writes the fields into the connection string and closes the form with OK.
        /// </summary>
        internal bool Accept()
        {
            // Only the field the chosen method uses is checked. For example, "svn" with an empty
            // server is refused even when a location is filled in.
            if (IsFileMethod)
            {
                // Trimmed, so a location of only spaces counts as empty.
                if (String.IsNullOrEmpty(locationEdit.Text.Trim()))
                {
                    errorLabel.Text = "Please enter the location of the repository.";
                    locationEdit.Focus();
                    return false;
                }
            }
            else if (String.IsNullOrEmpty(serverEdit.Text.Trim()))
            {
                errorLabel.Text = "Please enter the server of the repository.";
                serverEdit.Focus();
                return false;
            }

            errorLabel.Text = String.Empty;
            // Runs only after validation has passed.
            SaveToConnectionString();
            DialogResult = DialogResult.OK;
            return true;
        }

        private void LoadFromConnectionString()
        {
            // If several entries match, the last one wins. With no match the index stays 0. For
            // example, Method "https" gives index 4, and an unknown method shows "file".
            int index = 0;
            for (int i = 0; i < Methods.Length; i++)
                if (SVNUtil.SameText(Methods[i], connectionString.Method))
                    index = i;
            methodCombo.SelectedIndex = index;

            // Null properties show as empty text.
            serverEdit.Text = connectionString.NetworkRepositoryServer ?? String.Empty;
            portEdit.Text = connectionString.NetworkRepositoryPort ?? String.Empty;
            locationEdit.Text = connectionString.FileRepositoryLocation ?? String.Empty;
            subFolderEdit.Text = connectionString.SubDirectoryInRepository ?? String.Empty;
            userNameEdit.Text = connectionString.UserName ?? String.Empty;
            passwordEdit.Text = connectionString.Password ?? String.Empty;
        }

        private void SaveToConnectionString()
        {
            // Method first: the server setter looks at it
            connectionString.Method = SelectedMethod;
            // Every field is written whatever the method, including the current text of disabled
            // ones, all trimmed except the password.
            connectionString.NetworkRepositoryServer = serverEdit.Text.Trim();
            connectionString.NetworkRepositoryPort = portEdit.Text.Trim();
            connectionString.FileRepositoryLocation = locationEdit.Text.Trim();
            if (!hideSubFolder)
                connectionString.SubDirectoryInRepository = subFolderEdit.Text.Trim();
            connectionString.UserName = userNameEdit.Text.Trim();
            connectionString.Password = passwordEdit.Text;
        }

        private void UpdateEnabledFields()
        {
            // "file" enables only the location. Network methods enable server, port, user name and
            // password. The sub-folder edit is never disabled here.
            bool isFile = IsFileMethod;
            serverEdit.Enabled = !isFile;
            portEdit.Enabled = !isFile;
            locationEdit.Enabled = isFile;
            userNameEdit.Enabled = !isFile;
            passwordEdit.Enabled = !isFile;
        }

        private static Label NewLabel(string text, int x, int y, int width)
        {
            return new Label { Text = text, Location = new Point(x, y + 3), Size = new Size(width, 20) };
        }
        #endregion
    }
}
