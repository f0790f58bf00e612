/*
 * Tests of design vaults that drive the provider and its forms the way a user would, then check
 * what the provider keeps. Form answers are queued with Answer before the call that shows the
 * form. The checks cover how a vault and its link to a working copy survive a save and reload of
 * the options, and the single login prompt svn needs before it remembers a password. They also
 * cover which vault kinds are written to Melnotro.ini under numbered names, and which field
 * changes IsEqual counts.
 */
using System.IO;
using System.Linq;
using DXP;
using Xunit;

namespace Melnotro.Vcs.SVN.Unicode.Tests
{
    public class VaultTests : TestHost
    {
        [Fact]
        public void DesignVaults_LastBetweenRunsAndBelongToTheirWorkingCopies()
        {
            // WorkingCopy returns the paths of the files it creates, so index 0 is a.txt inside
            // the wc folder.
            string a = WorkingCopy("a.txt")[0];
            IVcsDesignVault vault = Vault("main", Url);
            Assert.Equal("", vault.Status());
            // The answer is queued first so that the properties form opened by RunPropertiesForm
            // on the next line is filled in and accepted instead of waiting for input.
            Answer<SVNDesignVaultForm>(f => { f.nameEdit.Text = "renamed"; f.userNameEdit.Text = "bob"; f.Accept(); });
            Assert.True(vault.RunPropertiesForm(Names("other"), false));
            Provider.SaveOptions();
            // Clearing the registered vaults before the reload makes the next checks read only
            // what SaveOptions wrote, not the objects still held in memory.
            Provider.ClearRegisteredDesignVaults();
            Provider.ReloadOptions();

            Assert.Equal(1, Provider.RegisteredDesignVaultCount());
            IVcsDesignVault loaded = (IVcsDesignVault)Provider.Internal_GetRegisteredDesignVault(0);
            Assert.Equal(new[] { "renamed", Url, "bob" }, new[] { loaded.GetName(), loaded.GetRepositoryAddress(), loaded.GetUserName() });
            // The reloaded vault is still the one the provider finds for the wc folder, so the
            // link between vault and working copy is part of what gets saved.
            Assert.Same(loaded, Provider.Internal_DesignVaultForFolder(P("wc")));
            IVcsProject project = Project(a);
            Assert.Same(loaded, project.Internal_DesignVault());
            Assert.Equal(Url, project.GetRepositoryRoot());
            IVcsDesignVault copy = (IVcsDesignVault)Provider.Internal_CreateDesignVault();
            loaded.CopyTo(copy);
            // CopyTo into a freshly created vault must carry every field that IsEqual compares.
            Assert.True(copy.IsEqual(loaded));

            SVNOptionsForm options = (SVNOptionsForm)((IOptionsPage)Provider.Internal_GetOptionPage()).GetForm();
            options.dontShowSvnVersionWarningCheck.Checked = true;
            Assert.True(options.Accept());
            Assert.Contains("DontShowSvnVersionWarning=True", File.ReadAllText(P("Melnotro.ini")));
            // The preference object is shared through GetInstance, so the flag is put back to keep
            // later tests from starting with the warning turned off.
            SVNPreferences.GetInstance().DontShowSvnVersionWarning = false;
        }

        [Fact]
        public void DesignVault_WithoutItsPassword_WorksOnceSvnHasAcceptedTheCredentials()
        {
            CreateRepository("boards");
            // Turning anonymous access off and pointing at the passwd file makes every svnserve
            // request need alice's password.
            File.WriteAllText(P("boards", "conf", "svnserve.conf"), "[general]\nanon-access = none\nauth-access = write\npassword-db = passwd\n");
            File.WriteAllText(P("boards", "conf", "passwd"), "[users]\nalice = s3cret\n");
            using (SvnServe server = new SvnServe(Folder))
            {
                Url = "svn://127.0.0.1:" + server.Port + "/boards";
                IVcsDesignVault vault = Vault("Boards", Url);
                vault.SetUserName("alice");
                // This first login answer accepts nothing, which cancels the prompt, so Status
                // reports the E170001 error instead of an empty string.
                Answer<LoginForm>(f => { });
                Assert.Contains("E170001", vault.Status());
                string shown = null;
                // The second prompt also records the user name the form shows, proving SetUserName
                // prefilled it.
                Answer<LoginForm>(f => { shown = f.userNameEdit.Text; f.passwordEdit.Text = "s3cret"; f.Accept(); });
                Assert.Equal("", vault.Status());
                Assert.Equal("alice", shown);

                bool asked = false;
                string file = Write(P("src", "board.PcbDoc"), "board");
                // After one accepted login, the import must not prompt again; the handler only
                // sets asked, so asked staying false shows svn reused the credentials.
                using (Answer<LoginForm>(f => asked = true, true))
                    Assert.Equal("", vault.Import(Project(file), "", P("src"), Names(file), "import"));
                Assert.False(asked);
                Assert.Equal(new[] { "board.PcbDoc" }, List(""));
            }
        }

        [Theory]
        [InlineData(TCreateKind.ckDefaultWorkingCopy)]
        [InlineData(TCreateKind.ckPersonalDesignVault)]
        public void Preferences_KeepDefaultWorkingCopiesApartFromVaults(TCreateKind kind)
        {
            Vault("shared", "file:///srv/shared");
            IVcsDesignVault personal = Vault("personal", "file:///srv/personal");
            // Both create kinds in the theory are expected to keep this vault out of the numbered
            // vault list.
            personal.SetCreateKindKind(kind);
            personal.SetManagedRepositoryGUID("guid1");
            personal.SetDefaultWorkingCopy("/home/wc");
            Vault("last", "svn://10.0.0.1/last");
            Provider.SaveOptions();
            string ini = File.ReadAllText(P("Melnotro.ini"));
            // The numbering skips the personal vault, so "last" becomes entry 1 rather than 2.
            Assert.Contains("SVNRepoName0=shared", ini);
            Assert.Contains("SVNRepoName1=last", ini);
            Assert.Contains("SVNDefaultWorkingCopyguid1=/home/wc", ini);
            // The only trace of the personal vault is its default working copy, which is keyed by
            // its managed repository GUID and not by its name.
            Assert.DoesNotContain("personal", ini);

            // Writing the personal vault under index 2 by hand checks the reading side as well:
            // loading still registers only shared and last.
            personal.SaveToIni(Client.GetOptionsManager().GetOptionsWriter("VersionControl"), "SVN", "2");
            Provider.LoadDesignVaultsFromIni(Client.GetOptionsManager().GetOptionsReader("VersionControl", ""), "SVN");
            Assert.Equal(new[] { "shared", "last" }, Enumerable.Range(0, Provider.RegisteredDesignVaultCount())
                .Select(i => ((IVcsDesignVault)Provider.Internal_GetRegisteredDesignVault(i)).GetName()));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("name", true)]
        [InlineData("address", false)]
        [InlineData("user", false)]
        [InlineData("deactivated", false)]
        [InlineData("working copy", false)]
        [InlineData("working copy case", true)]
        [InlineData("address, open and created", true)]
        [InlineData("address, both created", true)]
        [InlineData("address, both created, other guid", false)]
        public void IsEqual_ComparesVaultsAsTheirKindSays(string change, bool equal)
        {
            // Both vaults start identical, and each case changes only "other", except "both",
            // which also changes "vault".
            SVNDesignVault vault = new SVNDesignVault(), other = new SVNDesignVault();
            foreach (SVNDesignVault v in new[] { vault, other })
            {
                v.SetName("main");
                v.Root = "file:///srv/repo";
                v.UserName = "bob";
                v.SetDefaultWorkingCopy("/wc");
            }
            // Cases are matched with Contains, so one case string can apply several changes;
            // "address, both created, other guid" applies four.
            if (change.Contains("name")) other.SetName(" MAIN ");
            if (change.Contains("address")) other.RepositoryAddress = "file:///srv/other";
            if (change.Contains("user")) other.UserName = "eve";
            if (change.Contains("deactivated")) other.SetActivated(false);
            // "/WC" still counts as equal, so the default working copy is compared without regard
            // to case, while "/other" is not equal.
            if (change.Contains("working copy")) other.SetDefaultWorkingCopy(change.Contains("case") ? "/WC" : "/other");
            // Once "other" is a created vault, a different address no longer makes the vaults
            // unequal, whether or not "vault" is also created.
            if (change.Contains("created")) other.CreateKind = TCreateKind.eDesignVaultCreate;
            if (change.Contains("both")) vault.CreateKind = TCreateKind.eDesignVaultCreate;
            // With both vaults created, a different managed repository GUID alone makes them
            // unequal.
            if (change.Contains("guid")) other.SetManagedRepositoryGUID("guid");
            Assert.Equal(equal, vault.IsEqual(other));
        }
    }
}
