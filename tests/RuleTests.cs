/*
 * Checks rules of the plug-in that need no server: parsing and rebuilding connection strings and
 * repository info, path and URL helpers, and Delphi color values. It also checks, against real
 * working copies from TestHost, how svn's status becomes TVCSStatus sets, how file-name lists keep
 * their values, that failures come back as svn's text, and that dialogs refuse bad input. Theories
 * feed many cases through one assertion. In PathRules, a rule name picks the helper to call, and
 * its result is compared as a string.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DXP;
using Melnotro.SDK;
using Xunit;
using static DXP.TVCSStatus;

namespace Melnotro.Vcs.SVN.Unicode.Tests
{
    public class RuleTests : TestHost
    {
        /// <summary>
        /// Without a root, the whole URL path is the repository and the subdirectory stays empty.
        /// With a root, the subdirectory is what follows it ("sub/"). A password containing '@'
        /// stays whole. svn item URLs drop the credentials, while svn+ssh URLs keep the user.
        /// </summary>
        [Theory]
        [InlineData("file:///srv/repo/sub", "", "file||||", "file:///srv/repo/sub/x.txt", "file:///srv/repo/sub", "file:///srv/repo/sub")]
        [InlineData("file:///srv/repo/sub/", "file:///srv/repo/", "file||||sub/", "file:///srv/repo/sub/x.txt", "file:///srv/repo/sub", "file:///srv/repo/sub")]
        [InlineData("svn://bob:p@ss@10.0.0.1:3690/repo/sub", "", "svn|bob|p@ss|3690|/repo/sub", "svn://10.0.0.1:3690/repo/sub/x.txt", "svn://bob:p@ss@10.0.0.1:3690/repo/sub", "svn://bob@10.0.0.1:3690/repo/sub")]
        [InlineData("svn+ssh://bob@host.example/repo", "", "svn+ssh|bob|||/repo", "svn+ssh://bob@host.example/repo/x.txt", "svn+ssh://bob@host.example/repo", "svn+ssh://bob@host.example/repo")]
        public void ConnectionString_ImportsAndExportsEachMethod(string full, string root, string parts, string itemUrl, string withPassword, string withoutPassword)
        {
            SVNConnectionString connectionString = new SVNConnectionString();
            connectionString.ImportFrom_FullConnectionString(full, root);
            // The parts are joined in the order Method|UserName|Password|Port|SubDirectory, so an
            // empty part shows as two '|' in a row.
            Assert.Equal(parts, string.Join("|", connectionString.Method, connectionString.UserName, connectionString.Password,
                connectionString.NetworkRepositoryPort, connectionString.SubDirectoryInRepository));
            Assert.Equal(itemUrl, connectionString.ExportTo_URL("x.txt"));
            // With false, only the password is dropped and the user stays, as in the svn row.
            Assert.Equal(withPassword, connectionString.ExportTo_FullConnectionString(true));
            Assert.Equal(withoutPassword, connectionString.ExportTo_FullConnectionString(false));
        }

        /// <summary>
        /// The decoded path puts the host first and joins the URL's folders with backslashes, for
        /// example "host\svn\repo". An empty info decodes to method "file" with all else empty and
        /// encodes back to "". Encoding each row rebuilds the URL it came from.
        /// </summary>
        [Theory]
        [InlineData("file:///srv/repo", "file", "", "", "", "\\srv\\repo", "file:///srv/repo")]
        [InlineData("", "file", "", "", "", "", "")]
        [InlineData("svn://bob:pw@10.0.0.1:3690/repo", "svn", "bob", "pw", "3690", "10.0.0.1\\repo", "svn://bob:pw@10.0.0.1:3690/repo")]
        [InlineData("svn+ssh://bob@host/repo", "svn+ssh", "bob", "", "", "host\\repo", "svn+ssh://bob@host/repo")]
        [InlineData("https://host:8443/svn/repo", "https", "", "", "8443", "host\\svn\\repo", "https://host:8443/svn/repo")]
        public void RepositoryInfo_DecodesAndEncodesBack(string info, string method, string user, string password, string port, string path, string encoded)
        {
            SVNProxy proxy = SVNProxy.GetInstance(null);
            string m = null, u = null, w = null, p = null, f = null;
            Assert.True(proxy.DecodeRepositoryInfo(info, ref m, ref u, ref w, ref p, ref f));
            Assert.Equal(new[] { method, user, password, port, path }, new[] { m, u, w, p, f });
            Assert.Equal(encoded, proxy.EncodeRepositoryInfo(m, u, w, p, f));
        }

        /// <summary>
        /// Append trims the separators at the joint and at the end, turns the other slash kind into
        /// the chosen one ("\r" + "sub/x" gives "\r\sub\x") and leaves a unchanged when b is empty.
        /// A relative path keeps b's trailing '/'. StartsURL ignores case for file URLs but not for
        /// svn URLs, needs a match that ends at a folder boundary ("r" does not start "r2/x") and
        /// decodes %20 before comparing.
        /// </summary>
        [Theory]
        [InlineData("append /", "a/b/", "/c/d/", "a/b/c/d")]
        [InlineData("append \\", "\\r", "sub/x", "\\r\\sub\\x")]
        [InlineData("append /", "r", "", "r")]
        [InlineData("trailing", "/a", "", "/a/")]
        [InlineData("trailing", "/a/", "", "/a/")]
        [InlineData("trailing", "", "", "/")]
        [InlineData("relative", "/w/", "/w/a/b/", "a/b/")]
        [InlineData("relative", "/w/", "/w/", "")]
        [InlineData("starts", "file:///R", "file:///r/x", "True")]
        [InlineData("starts", "svn://h/R", "svn://h/r/x", "False")]
        [InlineData("starts", "svn://h/r", "svn://h/r2/x", "False")]
        [InlineData("starts", "svn://h/a%20b", "svn://h/a b/c", "True")]
        public void PathRules(string rule, string a, string b, string expected)
        {
            string result = rule == "append /" ? SVNUtil.AppendSubDirectory(a, b, '/')
                : rule == "append \\" ? SVNUtil.AppendSubDirectory(a, b, '\\')
                : rule == "trailing" ? SVNUtil.IncludeTrailingPathDelimiter(a)
                : rule == "relative" ? SVNUtil.ExtractRelativePath(a, b)
                : SVNUtil.StartsURL(a, b).ToString();
            Assert.Equal(expected, result);
        }

        [Fact]
        public void Status_ConvertsWhatSvnSaysOfEachFile()
        {
            string[] files = WorkingCopy("normal.txt", "modified.txt", "missing.txt", "stale.txt");
            // modified.txt is changed and missing.txt deleted without telling svn. added.txt is
            // scheduled with no add flags (mask 0), and loose.txt is never added.
            File.AppendAllText(files[1], "more");
            File.Delete(files[2]);
            string added = Write(P("wc", "added.txt"), "added"), loose = Write(P("wc", "loose.txt"), "loose");
            Project(added).Add(Names(added), "", new TransportSet(0));
            // A second checkout commits a newer stale.txt and adds fresh.txt in new folders, so
            // "wc" lags behind the repository for both.
            string stale = Write(P(CheckOut("other"), "stale.txt"), "newer"), fresh = Write(P("other", "new", "deep", "fresh.txt"), "fresh");
            Provider.Commit(Url, P("other"), "newer", Names(stale));
            Provider.AddFiles(Url, P("other"), "fresh", Names(fresh), true);

            Assert.Equal(Set(VCS_REPOSITORY), Status(files[0]));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_MODIFIED), Status(files[1]));
            // A file deleted locally is also reported as out of date. fresh.txt, which "wc" has
            // never had, gets the same three statuses.
            Assert.Equal(Set(VCS_REPOSITORY, VCS_MISSING, VCS_OUTOFDATE), Status(files[2]));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_OUTOFDATE), Status(files[3]));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_ADDED), Status(added));
            // An unversioned file gives an empty set.
            Assert.Empty(Status(loose));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_MISSING, VCS_OUTOFDATE), Status(P("wc", "new", "deep", "fresh.txt")));
        }

        [Fact]
        public void FileNames_KeepTheValueOfEachName()
        {
            IVcsFileNames names = Names("a");
            names.AddValue("b", 7);
            // Deleting index 0 removes "a" and moves "b" to index 0 with its value. AddStrings
            // copies the values as well, so 7 survives.
            names.Delete(0);
            IVcsFileNames copy = Names();
            copy.AddStrings(names);
            Assert.Equal(new[] { "b" }, Items(copy));
            Assert.Equal(7, copy.GetValues(0));
        }

        [Fact]
        public void DelphiColors_SystemColorsByTheirWindowsIndex()
        {
            // The high bit marks a system color whose low bits are its Windows index (0x0F gives
            // Control and 0x08 gives WindowText). Any other value is read as 0x00BBGGRR, so
            // 0x00FF8040 gives red 0x40, green 0x80 and blue 0xFF.
            Assert.Equal(Color.FromKnownColor(KnownColor.Control), SVNUtil.DelphiColorToColor(0x8000000F));
            Assert.Equal(Color.FromKnownColor(KnownColor.WindowText), SVNUtil.DelphiColorToColor(0x80000008));
            Assert.Equal(Color.FromArgb(0x40, 0x80, 0xFF), SVNUtil.DelphiColorToColor(0x00FF8040));
        }

        [Fact]
        public void ErrorPaths_ReturnSvnsText()
        {
            WorkingCopy();
            // A failure comes back as svn's message text, with its error code in it.
            Assert.Contains("E170000", Provider.Export(Url, "missing", P("out")));
            Assert.Contains("E180001", Vault("gone", Url + "-gone").Status());
            string loose = Write(P("wc", "loose.txt"), "loose");
            Assert.Contains("is not under version control", Provider.Commit(Url, P("wc"), "nothing", Names(loose)));
            // An empty name list is refused with the provider's own fixed text.
            Assert.Equal("No files specified", Provider.DeleteInRepository(Url, "nothing", Names()));
        }

        [Fact]
        public void Dialogs_RefuseAnEmptyRequiredFieldOrATakenName()
        {
            CreateRepository();
            SVNConnectionString repository = new SVNConnectionString();
            repository.ImportFrom_FullConnectionString(Url);
            SVNDesignVault vault = new SVNDesignVault();
            using (SVNCreateRepositoryForm create = new SVNCreateRepositoryForm())
            using (SVNConnectionSetupForm setup = new SVNConnectionSetupForm(repository, false))
            using (SVNModuleSelectForm select = new SVNModuleSelectForm(repository, ""))
            using (SVNDesignVaultForm edit = new SVNDesignVaultForm(vault, Names("other", "Taken"), true))
            using (LoginForm login = new LoginForm(Url))
            {
                // The forms are used without being shown, so Accept runs only its checks. Choosing
                // "svn" with no server leaves the setup form with an empty required field.
                setup.methodCombo.SelectedItem = "svn";
                // The name is compared after trimming and without regard to case, so " taken "
                // clashes with "Taken".
                edit.nameEdit.Text = " taken ";
                Assert.Equal(new[] { false, false, false, false, false }, new[] { create.Accept(), setup.Accept(), select.Accept(), edit.Accept(), login.Accept() });
                foreach (Label error in new[] { create.errorLabel, setup.errorLabel, select.errorLabel, edit.errorLabel, login.errorLabel })
                    Assert.NotEqual("", error.Text);
                // A refused Accept writes nothing back, so the method stays "file" and the vault
                // stays unnamed.
                Assert.Equal("file", repository.Method);
                Assert.Null(vault.GetName());

                edit.nameEdit.Text = "fresh";
                Assert.True(edit.Accept());
                // An accepted edit closes the dialog with OK and only then stores the name in the
                // vault.
                Assert.Equal(DialogResult.OK, edit.DialogResult);
                Assert.Equal("fresh", vault.GetName());
            }
        }
    }
}
