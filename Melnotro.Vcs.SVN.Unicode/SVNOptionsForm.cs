/*
 * A modal dialog with two check boxes that edits the DebugToOutput and DontShowSvnVersionWarning
 * values of the SVNPreferences singleton. The constructor loads the check boxes from those values.
 * OK runs Accept, which writes the values back, calls SaveToIni and sets the form's DialogResult.
 * Cancel closes the form without writing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// The provider's options page (SVNProvider.GetOptionPageImpl wraps it in an OptionsPage): the two SVNPreferences options.
    /// </summary>
    public class SVNOptionsForm : Form
    {
        #region Controls
        internal CheckBox debugToOutputCheck;
        internal CheckBox dontShowSvnVersionWarningCheck;
        internal Button okButton;
        internal Button cancelButton;
        #endregion

        #region Constructor
        public SVNOptionsForm()
        {
            Text = "SVN options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // With no auto-scaling, the fixed pixel positions and sizes below are used exactly as
            // given, whatever the system font or DPI.
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(380, 120);

            debugToOutputCheck = new CheckBox { Text = "Write Subversion debug information to the output", Location = new Point(12, 12), Size = new Size(356, 22) };
            dontShowSvnVersionWarningCheck = new CheckBox { Text = "Don't show the Subversion version warning", Location = new Point(12, 40), Size = new Size(356, 22) };

            okButton = new Button { Text = "OK", Location = new Point(212, 82), Size = new Size(75, 26) };
            // The OK button has no DialogResult of its own, so the form closes only because Accept
            // sets one. Accept's return value is ignored here.
            okButton.Click += delegate { Accept(); };
            // A button with a DialogResult closes a modally shown form by itself, so Cancel leaves
            // SVNPreferences untouched.
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(293, 82), Size = new Size(75, 26) };

            Controls.AddRange(new Control[] { debugToOutputCheck, dontShowSvnVersionWarningCheck, okButton, cancelButton });
            // Enter clicks OK, which runs Accept, and Escape clicks Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // The boxes start from the current values, so pressing OK without changing anything
            // writes back and saves the same values.
            SVNPreferences preferences = SVNPreferences.GetInstance();
            debugToOutputCheck.Checked = preferences.DebugToOutput;
            dontShowSvnVersionWarningCheck.Checked = preferences.DontShowSvnVersionWarning;
        }
        #endregion

        #region Support
        /// <summary>
        /// Writes the options into SVNPreferences, saves them and closes the form with OK (nothing can be wrong here).
        /// </summary>
        internal bool Accept()
        {
            SVNPreferences preferences = SVNPreferences.GetInstance();
            preferences.DebugToOutput = debugToOutputCheck.Checked;
            preferences.DontShowSvnVersionWarning = dontShowSvnVersionWarningCheck.Checked;
            // Both fields are set before the save, so the two values are stored together.
            preferences.SaveToIni();
            // This closes a form shown with ShowDialog. Accept always returns true.
            DialogResult = DialogResult.OK;
            return true;
        }
        #endregion
    }
}
