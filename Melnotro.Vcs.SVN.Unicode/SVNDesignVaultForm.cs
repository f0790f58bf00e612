/*
 * Edits an SVNDesignVault's name, repository root, user name and password in a modal dialog. The
 * constructor fills the edits from the vault, with nulls shown as empty. The OK button runs
 * Accept, which refuses a blank name or one matching an entry in existingNames, and only then
 * writes into the vault; Cancel leaves the vault unchanged. createNew chooses the title and
 * decides whether the vault's current name may be kept.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Edits a design vault: name, repository root, user name and password. Used by SVNDesignVault.RunPropertiesFormImpl.
    /// </summary>
    public class SVNDesignVaultForm : Form
    {
        private readonly SVNDesignVault vault;
        /// <summary>
        /// May be null, in which case only a blank name is refused.
        /// </summary>
        private readonly DXP.IVcsFileNames existingNames;
        /// <summary>
        /// False means an existing vault is being edited, so its current name does not count as
        /// taken.
        /// </summary>
        private readonly bool createNew;

        #region Controls
        internal TextBox nameEdit;
        internal TextBox rootEdit;
        internal TextBox userNameEdit;
        internal TextBox passwordEdit;
        internal Label errorLabel;
        internal Button okButton;
        internal Button cancelButton;
        #endregion

        #region Constructor
        internal SVNDesignVaultForm(SVNDesignVault vault, DXP.IVcsFileNames existingNames, bool createNew)
        {
            this.vault = vault;
            this.existingNames = existingNames;
            this.createNew = createNew;

            Text = createNew ? "New design vault" : "Design vault properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;

            // The edits' right edge is 115 + 333 = 448, the same as the Cancel button's right edge
            // (373 + 75).
            const int labelX = 12, labelW = 100, editX = 115, editW = 333, rowH = 28;
            int y = 12;

            Label nameLabel = NewLabel("Name:", labelX, y, labelW);
            nameEdit = new TextBox { Location = new Point(editX, y), Size = new Size(editW, 20) };
            y += rowH;

            Label rootLabel = NewLabel("Repository root:", labelX, y, labelW);
            rootEdit = new TextBox { Location = new Point(editX, y), Size = new Size(editW, 20) };
            y += rowH;

            Label userNameLabel = NewLabel("User name:", labelX, y, labelW);
            userNameEdit = new TextBox { Location = new Point(editX, y), Size = new Size(180, 20) };
            y += rowH;

            Label passwordLabel = NewLabel("Password:", labelX, y, labelW);
            passwordEdit = new TextBox { Location = new Point(editX, y), Size = new Size(180, 20), UseSystemPasswordChar = true };
            y += rowH + 4;

            // Spans the label column to the edits' right edge: 115 + 333 - 12 = 436 pixels.
            errorLabel = new Label { Text = String.Empty, ForeColor = Color.Red, Location = new Point(labelX, y), Size = new Size(editX + editW - labelX, 20) };
            y += 28;

            okButton = new Button { Text = "OK", Location = new Point(292, y), Size = new Size(75, 26) };
            okButton.Click += delegate { Accept(); };
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(373, y), Size = new Size(75, 26) };
            // Height is y plus 26 for the buttons and a 12-pixel margin.
            ClientSize = new Size(460, y + 38);

            Controls.AddRange(new Control[] {
                nameLabel, nameEdit, rootLabel, rootEdit, userNameLabel, userNameEdit, passwordLabel, passwordEdit,
                errorLabel, okButton, cancelButton });
            // Enter runs Accept through OK; Escape cancels without writing.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            nameEdit.Text = vault.GetName() ?? String.Empty;
            rootEdit.Text = vault.Root ?? String.Empty;
            userNameEdit.Text = vault.UserName ?? String.Empty;
            passwordEdit.Text = vault.Password ?? String.Empty;

            nameEdit.TextChanged += delegate { errorLabel.Text = String.Empty; };
        }
        #endregion

        #region Exposed methods
        /// <summary>
        /// Shows the vault's properties; on OK writes them into the vault and returns true.
        /// </summary>
        public static bool Run(SVNDesignVault vault, DXP.IVcsFileNames existingNames, bool createNew)
        {
            using (SVNDesignVaultForm form = new SVNDesignVaultForm(vault, existingNames, createNew))
            {
                return form.ShowDialog() == DialogResult.OK;
            }
        }
        #endregion

        #region Support
        /// <summary>
        /// Refuses an empty name or the name of another vault (the form stays open); otherwise writes the fields
        /// into the vault and closes the form with OK.
        /// </summary>
        internal bool Accept()
        {
            // Trimmed before both checks and before it is stored.
            string name = nameEdit.Text.Trim();
            if (String.IsNullOrEmpty(name))
            {
                errorLabel.Text = "Please enter a name for the design vault.";
                nameEdit.Focus();
                return false;
            }

            if (NameIsTaken(name))
            {
                errorLabel.Text = "A design vault named \"" + name + "\" already exists.";
                nameEdit.Focus();
                return false;
            }

            errorLabel.Text = String.Empty;
            // The name is written first, then the root, then the optional credentials; this order
            // is kept so the root goes in before the credentials.
            vault.SetName(name);
            // the root may carry a user name and password of its own: set it first, then the fields that are filled in
            vault.Root = rootEdit.Text.Trim();
            // A blank user name leaves the vault's current user name untouched rather than
            // clearing it.
            if (!String.IsNullOrEmpty(userNameEdit.Text.Trim()))
                vault.UserName = userNameEdit.Text.Trim();
            // Checked and written untrimmed, so a password of only spaces is still stored; an
            // empty one keeps the vault's current password.
            if (!String.IsNullOrEmpty(passwordEdit.Text))
                vault.Password = passwordEdit.Text;
            DialogResult = DialogResult.OK;
            return true;
        }

        private bool NameIsTaken(string name)
        {
            // a vault being edited keeps its own name
            if (!createNew && SVNUtil.SameText(name, (vault.GetName() ?? String.Empty).Trim()))
                return false;

            // With no list there is nothing else to clash with.
            if (existingNames == null)
                return false;

            // Each existing name is trimmed and a null one is treated as empty before
            // SVNUtil.SameText compares it. For example, a stored " Main " is compared as "Main".
            for (int i = 0; i < existingNames.GetCount(); i++)
                if (SVNUtil.SameText(name, (existingNames.GetItems(i) ?? String.Empty).Trim()))
                    return true;
            return false;
        }

        private static Label NewLabel(string text, int x, int y, int width)
        {
            // The 3-pixel drop lines the label text up with the edit box on the same row.
            return new Label { Text = text, Location = new Point(x, y + 3), Size = new Size(width, 20) };
        }
        #endregion
    }
}
