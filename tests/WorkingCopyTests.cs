/*
 * Each test runs one version-control operation against a real repository and working copy, mostly
 * through both the project object and the provider. Results are checked by status sets, repository
 * listings and file contents. Files made by WorkingCopy hold their own relative path as their
 * text, which later asserts rely on to tell versions apart. Project methods report success as 0 or
 * an empty string, and provider methods as an empty string. Prompts are answered ahead of time
 * through Answers or Answer, and their text is read back from Output.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DXP;
using Melnotro.SDK;
using Xunit;
using static DXP.TVCSStatus;

namespace Melnotro.Vcs.SVN.Unicode.Tests
{
    public class WorkingCopyTests : TestHost
    {
        [Fact]
        public void Add_FilesNewFoldersAndALinkedFolder()
        {
            WorkingCopy();
            string a = Write(P("wc", "a.txt"), "a");
            // Adding through the project only schedules the file, so its status is repository plus
            // added until a commit.
            Assert.Equal("", Project(a).Add(Names(a), "add", new TransportSet(0)));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_ADDED), Status(a));
            string b = Write(P("wc", "sub", "deep", "b.txt"), "b");
            // The provider's AddFiles with true leaves b.txt with only the repository status, so
            // it has been committed. The listing below also shows its new parent folders; a.txt is
            // absent from it because it was never committed.
            Assert.Equal("", Provider.AddFiles(Url, P("wc"), "add", Names(b), true));
            Assert.Equal(Set(VCS_REPOSITORY), Status(b));
            // A linked local folder shows up in the repository listing as the folder entry
            // "linked/".
            Project(a).LinkLocalFolder(Directory.CreateDirectory(P("wc", "linked")).FullName);
            Assert.Equal(new[] { "linked/", "sub/", "sub/deep/", "sub/deep/b.txt" }, List("", true));

            RefuseBakFiles();
            string bak = Write(P("wc", "notes.bak"), "notes");
            // The refusal comes back as the result string, and the .bak file is left with no
            // status at all.
            Assert.Contains("No .bak files", Provider.AddFiles(Url, P("wc"), "add", Names(bak), true));
            Assert.Empty(Status(bak));
        }

        [Fact]
        public void Commit_ByProjectAndByProvider()
        {
            WorkingCopy();
            string a = Write(P("wc", "a.txt"), "1");
            Project(a).Add(Names(a), "add", new TransportSet(0));
            Assert.Equal(0, Project(a).Commit(Names(a), "first"));
            Assert.Equal(Set(VCS_REPOSITORY), Status(a));
            File.WriteAllText(a, "2");
            Assert.Equal("", Provider.Commit(Url, P("wc"), "second", Names(a)));
            Assert.Equal(Set(VCS_REPOSITORY), Status(a));
            // A fresh checkout is read to prove the second commit reached the repository and not
            // just the local copy.
            Assert.Equal("2", File.ReadAllText(P(CheckOut("other"), "a.txt")));
        }

        [Fact]
        public void Update_ByProjectProviderBringToDateAndTheHook()
        {
            string a = WorkingCopy("lib/a.txt")[0];
            string other = CheckOut("other"), b = P("other", "lib", "a.txt");
            // BringToDate is called on a project opened from a path inside the other copy and
            // brings that copy up to the repository's head.
            Project(P("other", "x")).BringToDate(other);
            Assert.Equal("lib/a.txt", File.ReadAllText(b));
            File.WriteAllText(a, "2");
            Provider.Commit(Url, P("wc"), "2", Names(a));
            Assert.Equal(0, Project(b).Update(Names(b), false));
            Assert.Equal("2", File.ReadAllText(b));
            File.WriteAllText(a, "3");
            Provider.Commit(Url, P("wc"), "3", Names(a));
            Assert.Equal(0, Provider.Update(Url, other));
            Assert.Equal("3", File.ReadAllText(b));

            ISVNVcsProvider hooks = (ISVNVcsProvider)Provider;
            string library = P("dblib", "lib", "a.txt");
            // "y" answers the prompt that UpdateWorkingCopyIfNecessary raises before it fetches
            // the library folder.
            Answers("y\n");
            // The second argument holds several repository URLs separated by semicolons; the file
            // must come from the one under /lib, so it ends up with the latest text "3".
            Assert.True(hooks.UpdateWorkingCopyIfNecessary(library, Url + "/other;" + Url + "/lib", Url));
            Assert.Equal("3", File.ReadAllText(library));
            // With the library copy already in place, the call still returns true without another
            // answer being queued.
            Assert.True(hooks.UpdateWorkingCopyIfNecessary(library, Url + "/lib", Url));
        }

        [Fact]
        public void Status_PrefetchReportsTheFolderAndPropertiesShowTheFile()
        {
            string a = WorkingCopy("a.txt")[0];
            File.AppendAllText(a, "more");
            string b = Write(P("wc", "b.txt"), "b");
            Project(b).Add(Names(b), "", new TransportSet(0));
            VcsBackgroundThread thread = new VcsBackgroundThread();
            // Asking for one file's status with a background thread fills the thread's cache for
            // the whole folder. That cache includes the added sibling and the folder itself, whose
            // key ends in "/".
            Assert.Equal(Set(VCS_REPOSITORY, VCS_MODIFIED), Set(Project(a).Internal_GetStatusWithPrefetch(a, thread)));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_ADDED), Set(thread.Statuses[b].ToArray()));
            Assert.Equal(Set(VCS_REPOSITORY), Set(thread.Statuses[P("wc") + "/"].ToArray()));
            string loose = Write(P("plain", "c.txt"), "c");
            // A file outside any working copy gets an empty status, and an empty entry is cached
            // for it too.
            Assert.Empty(Set(Project(loose).Internal_GetStatusWithPrefetch(loose, thread)));
            Assert.Empty(thread.Statuses[loose]);

            string[] lines = null;
            Answer<SVNPropertiesForm>(f => lines = f.linesEdit.Lines);
            Assert.Equal(0, Project(a).Properties(a));
            Assert.Contains("URL: " + Url + "/a.txt", lines);
            // A path that does not exist yet counts as versioned when it lies under the working
            // copy, but the test root outside it does not.
            Assert.True(Provider.IsUnderVersionControl(P("wc", "not", "made")));
            Assert.False(Provider.IsUnderVersionControl(Folder));
        }

        [Fact]
        public void LockAndUnlock_WithTheirForcePrompts()
        {
            string a = WorkingCopy("a.txt")[0];
            string b = P(CheckOut("other"), "a.txt");
            Assert.Equal(0, Project(a).Lock(Names(a), "mine"));
            // The copy that took the lock sees it as checked out, while the other copy only sees
            // that a lock exists.
            Assert.Equal(Set(VCS_REPOSITORY, VCS_LOCKED, VCS_CHECKEDOUT), Status(a));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_LOCKED), Status(b));

            Answers("y\n");
            // Locking a file locked elsewhere asks "Force the lock?", and the queued "y" steals
            // the lock, so the two statuses swap.
            Project(b).Lock(Names(b), "stolen");
            Assert.Contains("Force the lock?", Output.ToString());
            Assert.Equal(Set(VCS_REPOSITORY, VCS_LOCKED, VCS_CHECKEDOUT), Status(b));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_LOCKED), Status(a));

            Answers("y\n");
            // Unlocking from the copy that lost the lock asks to force it, and afterwards neither
            // copy shows a lock.
            Project(a).Unlock(Names(a));
            Assert.Contains("Force the unlock?", Output.ToString());
            Assert.Equal(Set(VCS_REPOSITORY), Status(b));
        }

        [Fact]
        public void RemoveDeleteRevert_InTheWorkingCopyAndTheRepository()
        {
            string[] files = WorkingCopy("a.txt", "b.txt", "c.txt", "old/x.txt", "d.txt");
            string a = files[0], b = files[1], c = files[2];
            // Remove schedules a deletion but keeps the file on disk, and Revert undoes the
            // schedule.
            Assert.Equal(0, Project(a).Remove(Names(a), "remove"));
            Assert.True(File.Exists(a));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_DELETED), Status(a));
            Assert.Equal("", Provider.Revert(Url, Names(a)));
            Assert.Equal(Set(VCS_REPOSITORY), Status(a));

            Assert.Equal("", Project(b).Delete(Names(b)));
            Assert.False(File.Exists(b));
            // After Delete removes the file, Revert restores it from the working copy with its
            // committed text.
            Assert.Equal("", Project(b).Revert(Names(b)));
            Assert.Equal("b.txt", File.ReadAllText(b));
            Assert.Equal("", Provider.Delete(Url, Names(c)));
            Assert.False(File.Exists(c));

            // a file that cannot be moved aside (here: a file of the name it is moved to is there) is not removed
            string d = files[4];
            Write(d + ".$$$", "");
            Project(d).Remove(Names(d), "remove");
            Assert.Contains("could not be removed", Output.ToString());
            // The failed removal leaves the file with only the repository status, and the failure
            // is reported through Output, not by the return value.
            Assert.Equal(Set(VCS_REPOSITORY), Status(d));

            Assert.Equal("", Provider.DeleteInRepository(Url, "gone", Names("old")));
            // DeleteInRepository removed the old folder from the repository, while c.txt is still
            // listed because Provider.Delete only deleted it in the working copy.
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt", "d.txt" }, List(""));
        }

        [Fact]
        public void RenameAndMove_KeepTheFileUnderVersionControl()
        {
            string a = WorkingCopy("a.txt")[0];
            string b = P("wc", "b.txt"), c = P("wc", "sub", "c.txt");
            Assert.Equal(0, Project(a).Rename(a, b));
            Assert.False(File.Exists(a));
            // A rename shows the new name as added; Move on the next line carries that state and
            // the text to the new place.
            Assert.Equal(Set(VCS_REPOSITORY, VCS_ADDED), Status(b));
            Assert.Equal("", Provider.Move(Url, b, c));
            Assert.Equal("a.txt", File.ReadAllText(c));
            Assert.Equal(Set(VCS_REPOSITORY, VCS_ADDED), Status(c));
        }

        [Fact]
        public void History_RevisionsAnOldRevisionAndTheUniqueId()
        {
            string a = WorkingCopy("a.txt")[0];
            File.WriteAllText(a, "two");
            Provider.Commit(Url, P("wc"), "second", Names(a));
            IVcsRevisions revisions = (IVcsRevisions)Project(a).Internal_GetRevisions(a, null);
            // Revisions are listed newest first, and only the revision the working copy holds is
            // marked as checked out.
            Assert.Equal(new[] { "2 second True", "1 added False" }, Enumerable.Range(0, revisions.GetCount())
                .Select(i => revisions.GetItem(i)).Select(r => r.GetRevision() + " " + r.GetComment() + " " + r.GetCheckedOut()));

            Assert.Equal(0, Project(a).GetRevision(a, "1", P("first.txt")));
            Assert.Equal("a.txt", File.ReadAllText(P("first.txt")));
            // The unique ID is the first line of the repository's db/uuid file followed by the
            // file's path relative to the repository root.
            Assert.Equal(File.ReadAllLines(P("repo", "db", "uuid"))[0] + "a.txt", Project(a).GetFilenameUniqueIDForRepository(a));
        }

        [Fact]
        public void Resolve_AConflictByProjectAndByProvider()
        {
            string[] files = WorkingCopy("a.txt", "b.txt");
            string other = CheckOut("other");
            foreach (string file in files)
                File.WriteAllText(file, "theirs");
            Provider.Commit(Url, P("wc"), "theirs", Names(files));
            string a = P("other", "a.txt"), b = P("other", "b.txt");
            File.WriteAllText(a, "mine");
            File.WriteAllText(b, "mine");
            // Both files were changed in both copies, so the update leaves them conflicted.
            Project(a).Update(Names(a, b), false);
            // svn puts two ".r" files, one per revision, beside each conflicted file, which gives
            // 4 for the two files.
            Assert.Equal(4, Directory.GetFiles(other, "*.r*").Length);

            Assert.Equal(0, Project(a).Resolve(Names(a)));
            Assert.Equal(0, Provider.Resolve(other, Names(b)));
            Assert.Empty(Directory.GetFiles(other, "*.r*"));
            // Resolving keeps the working copy's file, so a stays modified against the new
            // revision.
            Assert.Equal(Set(VCS_REPOSITORY, VCS_MODIFIED), Status(a));
            Assert.Contains("theirs", File.ReadAllText(b));
        }

        [Fact]
        public void CleanUp_CleansTheFolderThatHoldsThePath()
        {
            string a = WorkingCopy("a.txt")[0];
            // the working-copy lock an svn killed mid-way leaves behind
            Type sqlite = Type.GetType("Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756", true);
            using (IDbConnection db = (IDbConnection)Activator.CreateInstance(sqlite, "Data Source=" + P("wc", ".svn", "wc.db")))
            using (IDbCommand command = db.CreateCommand())
            {
                db.Open();
                command.CommandText = "INSERT INTO wc_lock VALUES (1, '', -1)";
                command.ExecuteNonQuery();
            }
            // The inserted wc_lock row makes the working-copy folder report a changed lock.
            Assert.Contains(VCS_LOCKCHANGED, Status(P("wc")));
            // CleanUp given a file cleans the folder that holds it, which clears the stale lock
            // without an SVN error.
            Assert.Equal(0, Project(a).CleanUp(Names(a)));
            Assert.Equal(Set(VCS_REPOSITORY), Status(P("wc")));
            Assert.DoesNotContain("SVN Error", Output.ToString());
            // Given the wc folder itself, CleanUp works on the folder above it, which is not a
            // working copy, so an SVN error is printed.
            Project(a).CleanUp(Names(P("wc")));
            Assert.Contains("SVN Error", Output.ToString());
        }

        [Fact]
        public void LoadFromFile_LinksTheProjectToWhereTheFileIs()
        {
            string a = WorkingCopy("sub/a.txt")[0];
            IVcsProject project = Project(a);
            // The project's local folder is the folder holding the file, and its aux project is
            // the matching repository URL.
            Assert.Equal(P("wc", "sub"), project.GetLocalProj());
            Assert.Equal(Url + "/sub", project.GetAuxProj());
            Assert.Equal(Url + "/sub", Client.VersionControl.GetLocationInRepository(project, P("wc", "sub")));
            Assert.Equal(Url, project.GetLocationInRepository(P("wc")));
            // These five commands are exactly the ones the project reports as unsupported for this
            // file.
            Assert.Equal(new[] { TVcsCommand.TVCSC_Commit, TVcsCommand.TVCSC_CheckIn, TVcsCommand.TVCSC_History, TVcsCommand.TVCSC_Diff, TVcsCommand.TVCSC_RunVcs },
                Enum.GetValues(typeof(TVcsCommand)).Cast<TVcsCommand>().Where(c => !project.SupportsCommand((int)c, a)).ToArray());
            // A file outside any working copy gets an empty aux project.
            Assert.Equal("", Project(P("elsewhere.txt")).GetAuxProj());
        }
    }
}
