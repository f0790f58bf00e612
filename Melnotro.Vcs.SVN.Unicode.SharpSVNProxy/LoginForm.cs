/*
 * Shows a modal dialog that asks for a user name and password for a repository URI and passes the
 * answer back through SharpSvn's SvnUserNamePasswordEventArgs. Login pre-fills both edits and
 * shows the dialog. On OK it copies the trimmed user name and the untrimmed password into the
 * args; on any other result it sets Cancel. The OK button runs Accept, which keeps the dialog open
 * while the user name is blank. Typing in the user-name box clears the red message that Accept
 * left.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Asks for a user name and password when Subversion wants credentials for a repository.
    /// Used by the UserNamePasswordHandlers of SharpSVNProxy.Checkout and CheckRepository.
    /// </summary>
    public class LoginForm : Form
    {
        #region Controls
        /// <summary>
        /// Internal so that code in this assembly can fill or read the edits directly, as Login
        /// does before and after ShowDialog.
        /// </summary>
        internal TextBox userNameEdit;
        internal TextBox passwordEdit;
        internal Label errorLabel;
        internal Button okButton;
        internal Button cancelButton;
        #endregion

        #region Constructor
        internal LoginForm(string uri)
        {
            Text = "Subversion login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoScaleMode = AutoScaleMode.None;

            // Each row sits rowH = 28 pixels below the last. The edits start at x = 95 and are 253
            // wide, so their right edge is at 348, which lines up with the right edge of the
            // Cancel button.
            const int labelX = 12, labelW = 80, editX = 95, editW = 253, rowH = 28;
            int y = 12;

            // Spans from the label column to the edits' right edge: 95 + 253 - 12 = 336 pixels. A
            // null uri leaves just "Credentials for ".
            Label uriLabel = new Label
            {
                Text = "Credentials for " + (uri ?? String.Empty),
                AutoEllipsis = true,
                Location = new Point(labelX, y),
                Size = new Size(editX + editW - labelX, 20),
            };
            y += rowH;

            Label userNameLabel = NewLabel("User name:", labelX, y, labelW);
            userNameEdit = new TextBox { Location = new Point(editX, y), Size = new Size(editW, 20) };
            y += rowH;

            Label passwordLabel = NewLabel("Password:", labelX, y, labelW);
            passwordEdit = new TextBox { Location = new Point(editX, y), Size = new Size(editW, 20), UseSystemPasswordChar = true };
            y += rowH + 4;

            errorLabel = new Label { Text = String.Empty, ForeColor = Color.Red, Location = new Point(labelX, y), Size = new Size(editX + editW - labelX, 20) };
            y += 28;

            // OK sits 156 pixels left of the right edge (75 for Cancel, a 6-pixel gap, then its
            // own 75): 348 - 156 = 192. Cancel sits at 348 - 75 = 273.
            okButton = new Button { Text = "OK", Location = new Point(editX + editW - 156, y), Size = new Size(75, 26) };
            okButton.Click += delegate { Accept(); };
            // Only Cancel carries a DialogResult, so it closes the dialog by itself. OK closes it
            // only when Accept sets DialogResult.
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(editX + editW - 75, y), Size = new Size(75, 26) };
            // Width is the edits' right edge plus a 12-pixel margin: 348 + 12 = 360. Height is the
            // button row plus 26 for the buttons and 12 margin.
            ClientSize = new Size(editX + editW + 12, y + 38);

            Controls.AddRange(new Control[] {
                uriLabel, userNameLabel, userNameEdit, passwordLabel, passwordEdit, errorLabel, okButton, cancelButton });
            // Enter clicks OK and so goes through Accept. Escape acts as Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            userNameEdit.TextChanged += delegate { errorLabel.Text = String.Empty; };
        }
        #endregion

        #region Properties
        internal string UserName
        {
            // Trimmed, so a user name of only spaces reads as empty. Password is returned as
            // typed, spaces included.
            get { return userNameEdit.Text.Trim(); }
        }

        internal string Password
        {
            get { return passwordEdit.Text; }
        }
        #endregion

        #region Exposed methods
        /// <summary>
        /// Gives Subversion what the user types in the dialog, which shows the given user name and password (they were
        /// refused or are missing); Cancel in the dialog cancels the request.
        /// </summary>
        public static void Login(SharpSvn.SvnUserNamePasswordEventArgs args, string userName, string password, string uri)
        {
            using (LoginForm form = new LoginForm(uri))
            {
                form.userNameEdit.Text = userName;
                form.passwordEdit.Text = password;
                // Cancel, Escape and closing the window all count as not OK and set args.Cancel.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    args.UserName = form.UserName;
                    args.Password = form.Password;
                }
                else
                {
                    args.Cancel = true;
                }
            }
        }
        #endregion

        #region Support
        /// <summary>
        /// Refuses an empty user name (the form stays open, with the reason shown); otherwise closes the form with OK.
        /// </summary>
        internal bool Accept()
        {
            // Relies on UserName trimming, so "   " is refused as well as "".
            if (String.IsNullOrEmpty(UserName))
            {
                errorLabel.Text = "Please enter a user name.";
                userNameEdit.Focus();
                return false;
            }

            errorLabel.Text = String.Empty;
            // Setting DialogResult on a modal form closes it, and ShowDialog in Login returns OK.
            DialogResult = DialogResult.OK;
            return true;
        }

        private static Label NewLabel(string text, int x, int y, int width)
        {
            // The 3-pixel drop lines the label text up with the edit box on the same row.
            return new Label { Text = text, Location = new Point(x, y + 3), Size = new Size(width, 20) };
        }
        #endregion
    }
}
