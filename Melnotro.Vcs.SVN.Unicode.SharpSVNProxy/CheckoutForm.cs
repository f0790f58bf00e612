using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Checks out a repository folder while a small window shows that the work goes on; closes itself when done.
    /// Used by SharpSVNProxy.Checkout when a dialog is wanted.
    /// </summary>
    public class CheckoutForm : Form
    {
        private readonly SharpSvn.SvnClient client;
        private readonly string svnPath;
        private readonly string checkoutTo;
        private bool result;
        private string reply = String.Empty;

        #region Controls
        internal Label pathLabel;
        internal ProgressBar progressBar;
        #endregion

        #region Constructor
        internal CheckoutForm(SharpSvn.SvnClient client, string svnPath, string checkoutTo)
        {
            this.client = client;
            this.svnPath = svnPath;
            this.checkoutTo = checkoutTo;

            Text = "Check out";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false; // it closes itself when the checkout ends
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoScaleMode = AutoScaleMode.None;

            pathLabel = new Label
            {
                Text = "Checking out " + svnPath,
                AutoEllipsis = true,
                Location = new Point(12, 12),
                Size = new Size(396, 20),
            };
            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Location = new Point(12, 40),
                Size = new Size(396, 20),
            };
            ClientSize = new Size(420, 72);
            Controls.AddRange(new Control[] { pathLabel, progressBar });

            // The checkout starts only once the window is shown, so the window has a handle before
            // the worker posts Close back to it.
            Shown += delegate { StartCheckOut(); };
        }
        #endregion

        #region Exposed methods
        /// <summary>
        /// Checks out svnPath (all of it, without externals) into checkoutTo while the window shows; on failure
        /// returns false with the error in reply.
        /// </summary>
        public static bool CheckOut(SharpSvn.SvnClient client, string svnPath, string checkoutTo, out string reply)
        {
            using (CheckoutForm form = new CheckoutForm(client, svnPath, checkoutTo))
            {
                // Blocks until the worker closes the form; result and reply are final by then.
                form.ShowDialog();
                reply = form.reply;
                return form.result;
            }
        }
        #endregion

        #region Support
        /// <summary>
        /// Runs the checkout on a thread of its own (single-threaded apartment, so that a login dialog asked
        /// for on the way can show), and closes the window when it ends.
        /// </summary>
        private void StartCheckOut()
        {
            Thread worker = new Thread(() =>
            {
                try
                {
                    // Uses the same arguments as the no-dialog path in SharpSVNProxy.Checkout;
                    // keep the two in step.
                    result = client.CheckOut(
                        SharpSvn.SvnUriTarget.FromUri(new Uri(svnPath)),
                        checkoutTo,
                        new SharpSvn.SvnCheckOutArgs
                        {
                            Depth = SharpSvn.SvnDepth.Infinity,
                            IgnoreExternals = true,
                        });
                }
                catch (Exception exception)
                {
                    result = false;
                    // On success reply stays empty.
                    reply = exception.Message;
                }
                // Close must run on the UI thread, so it is posted there instead of being called
                // from the worker.
                BeginInvoke(new MethodInvoker(Close));
            });
            // A background thread does not keep the process alive if the application exits during
            // a checkout.
            worker.IsBackground = true;
            // Credential prompts raised by the client run on this thread and show a form, which
            // needs a single-threaded apartment.
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }
        #endregion
    }
}
