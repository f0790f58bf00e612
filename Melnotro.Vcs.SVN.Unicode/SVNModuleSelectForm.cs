using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Shows the folders of a repository as a tree (each folder listed when it is first expanded) and returns the
    /// chosen folder's path below the connection string's URL: "/a/b", or "" for the top folder.
    /// Used by SVNProxy.SelectModule and SVNProvider.RunModuleSelectForm.
    /// </summary>
    public class SVNModuleSelectForm : Form
    {
        // Child of a folder node that has not been listed yet (so that the node can be expanded)
        private const string NotListedTag = "\0not listed";
        /// <summary>
        /// AfterSelect compares this text by value to tell it apart from a listing error.
        /// </summary>
        private const string ChooseMessage = "Please choose a folder.";

        private readonly SVNConnectionString connectionString;

        #region Controls
        internal TreeView folderTree;
        internal Label errorLabel;
        internal Button okButton;
        internal Button cancelButton;
        #endregion

        /// <summary>The chosen folder, set by Accept: "/a/b", or "" for the top folder.</summary>
        internal string SelectedModule { get; private set; }

        #region Constructor
        internal SVNModuleSelectForm(SVNConnectionString connectionString, string module)
        {
            this.connectionString = connectionString;
            // Only Accept changes SelectedModule, and Run reads it only after OK.
            SelectedModule = module;

            Text = "Select folder in repository";
            // The form is sizable. The anchors make the tree grow and keep the buttons at the
            // bottom right.
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(420, 400);
            MinimumSize = new Size(300, 250);

            folderTree = new TreeView
            {
                Location = new Point(12, 12),
                Size = new Size(396, 300),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                HideSelection = false,
            };
            folderTree.BeforeExpand += FolderTree_BeforeExpand;
            // a choice answers "please choose a folder", but leaves a listing error in view
            folderTree.AfterSelect += delegate { if (errorLabel.Text == ChooseMessage) errorLabel.Text = String.Empty; };

            errorLabel = new Label
            {
                Text = String.Empty,
                ForeColor = Color.Red,
                Location = new Point(12, 320),
                Size = new Size(396, 34),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            };

            okButton = new Button { Text = "OK", Location = new Point(252, 362), Size = new Size(75, 26), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            okButton.Click += delegate { Accept(); };
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 362), Size = new Size(75, 26), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

            Controls.AddRange(new Control[] { folderTree, errorLabel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // FillTree comes last because ListFolder writes to errorLabel, which must exist by
            // then.
            FillTree(module);
        }
        #endregion

        #region Exposed methods
        /// <summary>
        /// Shows the folders of the repository; on OK sets module to the chosen folder ("/a/b", or "" for the top) and returns true.
        /// </summary>
        public static bool Run(SVNConnectionString connectionString, ref string module)
        {
            using (SVNModuleSelectForm form = new SVNModuleSelectForm(connectionString, module))
            {
                if (form.ShowDialog() != DialogResult.OK)
                    return false;
                module = form.SelectedModule;
                return true;
            }
        }
        #endregion

        #region Support
        /// <summary>
        /// Refuses when no folder is chosen (the form stays open); otherwise sets SelectedModule and closes the form with OK.
        /// </summary>
        internal bool Accept()
        {
            TreeNode node = folderTree.SelectedNode;
            if (node == null)
            {
                errorLabel.Text = ChooseMessage;
                folderTree.Focus();
                return false;
            }

            errorLabel.Text = String.Empty;
            // Placeholder children are removed in BeforeExpand before a node opens, so the chosen
            // node is a folder node whose Tag is its path.
            SelectedModule = (string)node.Tag;
            DialogResult = DialogResult.OK;
            return true;
        }

        /// <summary>
        /// Lists the sub-folders of node (once); returns false, with the reason shown on the form, when the repository can't be listed.
        /// </summary>
        internal bool ListFolder(TreeNode node)
        {
            // Only a node whose sole child is the placeholder is unlisted. A failed listing also
            // removes the placeholder, so it is not tried again.
            if (!(node.Nodes.Count == 1 && NotListedTag.Equals(node.Nodes[0].Tag)))
                return true;

            string modulePath = (string)node.Tag;
            DXP.IVcsFileNames names = null;
            string error = String.Empty;
            try
            {
                // Either an exception or a null list counts as a failure.
                names = SVNProxy.GetInstance(null).GetModuleList(connectionString, modulePath);
            }
            catch (Exception exception)
            {
                error = exception.Message;
            }

            // EndUpdate sits in finally so the tree redraws even after the early return.
            folderTree.BeginUpdate();
            try
            {
                node.Nodes.Clear();
                if (names == null)
                {
                    // For example, the URL followed by "/a", then ": " and the message if there is
                    // one.
                    errorLabel.Text = "Could not list " + connectionString.ExportTo_URL("") + modulePath
                        + (String.IsNullOrEmpty(error) ? String.Empty : ": " + error);
                    return false;
                }

                for (int i = 0; i < names.GetCount(); i++)
                {
                    string name = names.GetItems(i);
                    // Only entries ending in "/" are folders.
                    if (String.IsNullOrEmpty(name) || !name.EndsWith("/"))
                        continue; // a file
                    name = name.TrimEnd('/');
                    if (name.Length == 0)
                        continue;
                    // the list is of the folder's children; keep the last part should a full path come back
                    int slash = name.LastIndexOf('/');
                    if (slash >= 0)
                        name = name.Substring(slash + 1);
                    // For example, parent "/a" and entry "b/" give node "b" with path "/a/b";
                    // under the top folder (path "") it would be "/b".
                    node.Nodes.Add(NewFolderNode(name, modulePath + "/" + name));
                }
            }
            finally
            {
                folderTree.EndUpdate();
            }
            return true;
        }

        private void FillTree(string module)
        {
            string rootText = connectionString.ExportTo_URL("");
            // An empty URL shows as "/" at the top.
            if (String.IsNullOrEmpty(rootText))
                rootText = "/";
            TreeNode root = NewFolderNode(rootText, String.Empty);
            folderTree.Nodes.Add(root);

            // open the tree down to the module given, as far as it exists; choose nothing when none is given
            TreeNode selected = root;
            bool moduleGiven = !String.IsNullOrEmpty(module);
            if (ListFolder(root))
            {
                root.Expand();
                // Empty parts are dropped, so "/a/b/" and "a//b" both walk a, then b.
                string[] parts = SVNUtil.BackSlashesToSlashes(module ?? String.Empty).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string part in parts)
                {
                    TreeNode child = null;
                    foreach (TreeNode candidate in selected.Nodes)
                        if (SVNUtil.SameText(candidate.Text, part))
                        {
                            child = candidate;
                            break;
                        }
                    // The walk stops at the first part not found. For "/a/x" with no x, "/a" is
                    // selected.
                    if (child == null)
                        break;
                    selected = child;
                    if (!ListFolder(selected))
                        break;
                    selected.Expand();
                }
            }
            // With no module given nothing is selected, so OK asks for a choice instead of
            // returning the top.
            if (moduleGiven)
                folderTree.SelectedNode = selected;
        }

        private static TreeNode NewFolderNode(string text, string modulePath)
        {
            TreeNode node = new TreeNode(text);
            node.Tag = modulePath;
            // The placeholder gives the node an expand box before it is listed.
            node.Nodes.Add(new TreeNode(String.Empty) { Tag = NotListedTag });
            return node;
        }

        private void FolderTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // A failure shows on errorLabel, and the node opens empty.
            ListFolder(e.Node);
        }
        #endregion
    }
}
