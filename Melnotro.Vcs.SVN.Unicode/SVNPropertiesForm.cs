/*
 * A read-only, resizable dialog that lists the status lines SVNProxy.GetStatusString returns for
 * one file. Run builds the form, shows it modally and disposes it. The constructor fills the text
 * box through GetLines, which turns a thrown exception, a null result or an empty result into a
 * two-line message headed by the file name, so the box is never left empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Shows what Subversion knows of a file (the lines of SVNProxy.GetStatusString). Used by SVNVcsProject.PropertiesImpl.
    /// </summary>
    public class SVNPropertiesForm : Form
    {
        #region Controls
        internal TextBox linesEdit;
        internal Button closeButton;
        #endregion

        #region Constructor
        internal SVNPropertiesForm(SVNConnectionString connectionString, string fileName)
        {
            // A null fileName gives a title that ends with "SVN properties - " and nothing after
            // it.
            Text = "SVN properties - " + System.IO.Path.GetFileName(fileName ?? String.Empty);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(560, 300);
            // The anchors keep the text box filling the window and the Close button in the
            // bottom-right corner as the form is resized. MinimumSize limits how far the form can
            // shrink.
            MinimumSize = new Size(300, 200);

            // A read-only TextBox normally takes the control colour. Setting the window colour
            // keeps it looking like an ordinary text area.
            linesEdit = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                BackColor = SystemColors.Window,
                Location = new Point(12, 12),
                Size = new Size(536, 238),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            };

            closeButton = new Button
            {
                Text = "Close",
                DialogResult = DialogResult.Cancel,
                Location = new Point(473, 262),
                Size = new Size(75, 26),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };

            Controls.AddRange(new Control[] { linesEdit, closeButton });
            // Close is both the accept and the cancel button, so Enter and Escape both close the
            // dialog through its Cancel DialogResult.
            AcceptButton = closeButton;
            CancelButton = closeButton;

            // The status query runs here, synchronously, so the dialog appears only after it
            // returns or throws.
            linesEdit.Lines = GetLines(connectionString, fileName);
            // Places the caret at the start with no text selected.
            linesEdit.Select(0, 0);
        }
        #endregion

        #region Exposed methods
        public static void Run(SVNConnectionString connectionString, string fileName)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // disposes it after ShowDialog returns.
            using (SVNPropertiesForm form = new SVNPropertiesForm(connectionString, fileName))
            {
                form.ShowDialog();
            }
        }
        #endregion

        #region Support
        private static string[] GetLines(SVNConnectionString connectionString, string fileName)
        {
            string[] lines;
            try
            {
                // Any exception from getting the proxy or from the query is caught below and shown
                // instead of status lines.
                lines = SVNProxy.GetInstance(null).GetStatusString(connectionString, fileName);
            }
            catch (Exception exception)
            {
                // For example, a failure gives two lines: the file name, then the exception
                // message.
                return new string[] { fileName, exception.Message };
            }

            // A null result and an empty array both get the same fallback message.
            if (lines == null || lines.Length == 0)
                return new string[] { fileName, "No Subversion information for this file." };
            return lines;
        }
        #endregion
    }
}
