/*
 * Exercises the provider's repository operations against real svn repositories in each test's own
 * temporary folder: creating repositories, checking them locally and over svnserve, browsing and
 * selecting modules, checking out, importing, exporting and downloading. Each dialog the provider
 * opens is answered through Answer<T>, which has to be set up before the call that shows the
 * dialog, because its timer does the answering from inside that dialog's modal loop. Calls that
 * return text give "" on success, and the integer calls give 0.
 */
using System.IO;
using System.Windows.Forms;
using DXP;
using Xunit;

namespace Melnotro.Vcs.SVN.Unicode.Tests
{
    public class RepositoryTests : TestHost
    {
        [Fact]
        public void CreateRepository_SilentlyByDialogAndByVault()
        {
            // CreateRepository makes "repo" with CreateRepositorySilently. The "format" file that
            // svnadmin writes in a repository's root is the proof that a repository exists.
            string url = CreateRepository();
            Assert.True(File.Exists(Path.Combine(Folder, "repo", "format")));
            Assert.True(Provider.CheckRepository(ref url));
            // The test folder itself holds no repository, so CheckRepository has to refuse its
            // file URL.
            string notARepository = "file://" + Folder;
            Assert.False(Provider.CheckRepository(ref notARepository));

            Answer<SVNCreateRepositoryForm>(f => { f.folderEdit.Text = P("byDialog"); f.Accept(); });
            string address = "";
            Assert.Equal((int)DialogResult.Yes, Provider.CreateRepository(ref address));
            Assert.Equal("file://" + P("byDialog"), address);
            Assert.True(File.Exists(P("byDialog", "format")));

            Assert.Equal("", Vault("new", "file://" + P("byVault")).CommitCreation());
            Assert.True(File.Exists(P("byVault", "format")));
        }

        [Fact]
        public void CheckRepository_OverSvnServe_AtTheAddressBrowsedTo()
        {
            CreateRepository();
            // anon-access = read lets svnserve serve without credentials. svnserve is rooted at
            // Folder, so the repository is reached as /repo.
            File.WriteAllText(P("repo", "conf", "svnserve.conf"), "[general]\nanon-access = read\n");
            using (SvnServe server = new SvnServe(Folder))
            {
                Answer<SVNConnectionSetupForm>(f =>
                {
                    f.methodCombo.SelectedItem = "svn";
                    f.serverEdit.Text = "127.0.0.1";
                    f.portEdit.Text = server.Port.ToString();
                    f.subFolderEdit.Text = "/repo";
                    f.Accept();
                });
                string address = "";
                Assert.True(Provider.BrowseRepository(ref address));
                string expected = "svn://127.0.0.1:" + server.Port + "/repo";
                Assert.Equal(expected, address);
                // CheckRepository takes the address by ref, and the next assert requires it to
                // come back unchanged.
                Assert.True(Provider.CheckRepository(ref address));
                Assert.Equal(expected, address);
                Assert.True(Provider.RepositoryPathExists(address, ""));
                Assert.False(Provider.RepositoryPathExists(address, "missing"));
            }
        }

        [Fact]
        public void Browse_ListsTheRepositoryAndSelectsAFolder()
        {
            WorkingCopy("top.txt", "lib/part.txt");
            // A non-recursive listing gives only direct children, with folders marked by a
            // trailing '/'. List sorts them, so part.txt shows only under "lib".
            Assert.Equal(new[] { "lib/", "top.txt" }, List(""));
            Assert.Equal(new[] { "part.txt" }, List("lib"));
            IVcsFileNames listed = new VcsFileNames();
            // A project loaded from a working-copy file lists a folder's entries as full local
            // paths.
            Project(P("wc", "top.txt")).List(P("wc", "lib"), listed);
            Assert.Equal(new[] { P("wc", "lib", "part.txt") }, Items(listed));

            // Nodes[0] is the tree's root, and its first child is "lib", the only folder. The
            // selection comes back with a leading '/'.
            Answer<SVNModuleSelectForm>(f => { f.folderTree.SelectedNode = f.folderTree.Nodes[0].Nodes[0]; f.Accept(); });
            string module = "";
            Assert.True(Provider.SelectModule(Url, ref module));
            Assert.Equal("/lib", module);

            ISVNVcsProvider hooks = (ISVNVcsProvider)Provider;
            ISVNConnectionString connectionString = (ISVNConnectionString)hooks.Internal_CreateSVNConnectionString();
            connectionString.SetState_AsURL(Url + "/lib");
            // The tree is rooted at the connection string's URL, so picking the root gives an
            // empty folder, and the connection string still points at /lib.
            Answer<SVNModuleSelectForm>(f => { f.folderTree.SelectedNode = f.folderTree.Nodes[0]; f.Accept(); });
            string folder = null;
            Assert.True(hooks.RunModuleSelectForm(connectionString, ref folder));
            Assert.Equal("", folder);
            Assert.Equal(Url + "/lib", connectionString.GetState_AsURL());
        }

        [Fact]
        public void CheckOut_PlainShallowWithProgressAndSilently()
        {
            WorkingCopy("a.txt");
            // Each file committed by WorkingCopy holds its own relative name, so a.txt reads
            // "a.txt".
            Assert.Equal(0, Provider.ShallowCheckOut(Url, "", P("shallow")));
            Assert.Equal("a.txt", File.ReadAllText(P("shallow", "a.txt")));
            Project(null).CheckoutProject(Vault("v", Url), "", P("progress"), "");
            Assert.Equal("a.txt", File.ReadAllText(P("progress", "a.txt")));
            // A silent checkout takes the repository URL and the target folder from AuxProj and
            // LocalProj, so both are set before the call.
            IVcsProject silent = Project(null);
            silent.SetAuxProj(Url);
            silent.SetLocalProj(P("silent"));
            silent.CheckoutProjectSilently();
            Assert.Equal("a.txt", File.ReadAllText(P("silent", "a.txt")));
            // A module that does not exist makes CheckOut return -15 rather than throw.
            Assert.Equal(-15, Provider.CheckOut(Url, "missing", P("none")));
        }

        [Fact]
        public void ImportExportDownload_MoveFilesInAndOut()
        {
            CreateRepository();
            // Import puts the contents of the "in" folder, not the folder itself, under
            // "imported".
            string source = Path.GetDirectoryName(Write(P("src", "in", "x.txt"), "x"));
            Assert.Equal("", Provider.Import(Url, "imported", source, "import"));
            Assert.Equal(new[] { "imported/", "imported/x.txt" }, List("", true));

            Assert.Equal("", Provider.Export(Url, "imported", P("out")));
            Assert.Equal("x", File.ReadAllText(P("out", "x.txt")));
            // Download writes the single file into the target folder, and a missing file gives -15
            // as CheckOut does.
            Assert.Equal(0, Provider.Download(Url, "imported/x.txt", P("down")));
            Assert.Equal("x", File.ReadAllText(P("down", "x.txt")));
            Assert.Equal(-15, Provider.Download(Url, "imported/missing.txt", P("down")));
            Assert.Equal("", Project(P("src", "in", "x.txt")).Export(P("src", "in", "x.txt"), P("file")));
            Assert.Equal("x", File.ReadAllText(P("file", "x.txt")));

            string y = Write(P("vsrc", "y.txt"), "y");
            Assert.Equal("", Vault("v", Url).Import(Project(y), "byVault", P("vsrc"), Names(y), "import"));
            Assert.Equal(new[] { "y.txt" }, List("byVault"));

            // The hook refuses any commit that adds a *.bak file. Its stderr text comes back from
            // Import, and byVault still holds only y.txt, so nothing of the refused import was
            // committed.
            RefuseBakFiles();
            string bak = Write(P("bsrc", "y.bak"), "y");
            Assert.Contains("No .bak files", Vault("v", Url).Import(Project(bak), "byVault", P("bsrc"), Names(bak), "import"));
            Assert.Equal(new[] { "y.txt" }, List("byVault"));
        }
    }
}
