/*
 * Adapts the host's abstract version-control project to Subversion. Each overridden member
 * forwards to the SVNProxy singleton with the project's single SVNConnectionString and turns the
 * outcome into the host's return codes. That connection string is shared state, filled by
 * LoadFromFileImpl, SetLocalProjImpl, SetAuxProjImpl or CheckoutProjectImpl, so it must hold the
 * working-copy folder and repository URL before commands use it. Status and revision queries use a
 * proxy obtained for the given background thread. Some folder-level operations build a temporary
 * connection string from just a folder path.
 */
using System;
using System.Collections.Generic;

using DXP;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melnotro.Vcs.SVN.Unicode
{
    public class SVNVcsProject : AbstractVcsProject, ISVNUnicodeProject
    {
        /// <summary>
        /// Set in the constructor and never changed in this class, so GetConnectedImpl always
        /// reports true.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Only stored and returned by the user-name accessors. It is separate from the credentials
        /// in connectionString, which LoadFromFileImpl copies from the design vault.
        /// </summary>
        private string userName;
        private string projectName;
        /// <summary>
        /// Holds the working-copy folder, repository URL and credentials. It is changed in place,
        /// and ConnectionString and GetConnectionString return this same instance, so changes made
        /// through either reach every later command.
        /// </summary>
        private SVNConnectionString connectionString;
        private IDXPProject project;

        #region Private 

        /// <summary>
        /// Creates the working-copy folder if it is missing and runs the checkout with that folder
        /// as the current directory. The current directory is process-wide, so finally restores the
        /// old one even if Checkout throws. The method always returns an empty string.
        /// </summary>
        private string DoCheckoutProject(bool logError, bool showDialog)
        {
            Directory.CreateDirectory(connectionString.WorkingCopyFullPath);
            string oldDirectory = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(connectionString.WorkingCopyFullPath);

                SVNProxy.GetInstance().Checkout(connectionString, logError, showDialog);
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDirectory);
            }

            return String.Empty;
        }

        #endregion

        public SVNVcsProject()
        {
            connected = true;
            userName = String.Empty;
            projectName = String.Empty;
            connectionString = new SVNConnectionString();
            project = null;
        }

        #region Protected implementation

        /// <summary>
        /// The working copy is the folder that holds the project file. Only when that folder or a
        /// parent has a .svn folder is the URL read from the working copy. This must come before
        /// DesignVault, which finds the vault by that URL and supplies the user name and password.
        /// </summary>
        protected override void LoadFromFileImpl(string fileName)
        {
            connectionString.WorkingCopyFullPath = Path.GetDirectoryName(fileName);
            if (SVNUtil.CheckIfDirIsSVN(connectionString.WorkingCopyFullPath))
            {
                SVNProxy.GetInstance().GetInfoOnWorkingCopy(connectionString);

                IVcsDesignVault vault = DesignVault();
                if (vault != null)
                {
                    connectionString.UserName = vault.GetUserName();
                    connectionString.Password = vault.GetPassword();
                }
            }
        }

        /// <summary>
        /// Nothing is written here; LoadFromFileImpl rebuilds the state from the working copy.
        /// </summary>
        protected override void SaveToFileImpl(string fileName)
        {
        }

        /// <summary>
        /// Returns -3 whatever vault is passed.
        /// </summary>
        protected override int GetProjPathImpl(IVcsDesignVault designVault)
        {
            return -3;
        }

        protected override int OpenProjectImpl()
        {
            return 0;
        }

        protected override int CloseProjectImpl()
        {
            SVNProxy.GetInstance().CloseProject(connectionString);
            return 0;
        }

        /// <summary>
        /// Maps the proxy's success flag to 0 and failure to -15, in the same way as RemoveImpl and
        /// GetRevisionImpl.
        /// </summary>
        protected override int RemoveProjectImpl(IVcsFileNames fileNames, String comment)
        {
            if (SVNProxy.GetInstance().Remove(connectionString,comment, fileNames))
                return 0;
            else
                return -15;
        }

        protected override int RunVcsImpl(IVcsFileNames fileNames)
        {
            return 0;
        }

        /// <summary>
        /// Uses the proxy instance for the given background thread rather than the shared one;
        /// GetStatusWithPrefetch does the same.
        /// </summary>
        protected override TVCSStatusSet GetStatus(string fileName, IVcsBackgroundThread thread)
        {

            return SVNProxy.GetInstance(thread).GetStatus(connectionString, fileName, thread, this);
        }

        protected override int PropertiesImpl(string fileName)
        {
            SVNPropertiesForm.Run(connectionString, fileName);
            return 0;
        }

        protected override int DiffImpl(String fileName)
        {
            return 0;
        }

        protected override TVCSStatusSet GetStatusWithPrefetch(string fileName, IVcsBackgroundThread thread)
        {
            return SVNProxy.GetInstance(thread).GetStatusWithPrefetch(connectionString, fileName, thread, this);
        }

        /// <summary>
        /// The recursive option is taken from the flag set, and the proxy's string result is
        /// returned unchanged.
        /// </summary>
        protected override String AddImpl(IVcsFileNames fileNames, String comment, TVcsAddFlagSet flags)
        {
            return SVNProxy.GetInstance().AddFiles(connectionString, comment, fileNames,
                                flags.Contains(TVcsAddFlag.TVCS_ADD_RECURSIVE));
        }

        protected override int CheckInImpl(IVcsFileNames fileNames, String comment)
        {
            return 0;
        }

        /// <summary>
        /// Delegates to CheckInImpl, which returns 0 without calling the proxy.
        /// </summary>
        protected override int CheckInKeepImpl(IVcsFileNames fileNames, String comment)
        {
            return CheckInImpl(fileNames, comment);
        }

        protected override int LockImpl(IVcsFileNames fileNames, String comment)
        {
            SVNProxy.GetInstance().Lock(connectionString, fileNames, comment);
            return 0;
        }

        protected override int RemoveImpl(IVcsFileNames fileNames, String comment)
        {
            if (SVNProxy.GetInstance().Remove(connectionString, comment, fileNames))
                return 0;
            else
                return -15;
        }

        protected override int UnlockImpl(IVcsFileNames fileNames)
        {
            SVNProxy.GetInstance().Unlock(connectionString, fileNames);
            return 0;
        }

        protected override int GetImpl(IVcsFileNames fileNames)
        {
            return 0;
        }

        protected override int HistoryImpl(IVcsFileNames fileNames)
        {
            return 0;
        }

        /// <summary>
        /// As with Lock, Unlock, Commit and Resolve, the proxy call's outcome is not checked, and 0
        /// is returned once the call comes back.
        /// </summary>
        protected override int UpdateImpl(IVcsFileNames fileNames, bool force)
        {
            SVNProxy.GetInstance().Update(connectionString, fileNames, force, true);
            return 0;
        }

        protected override int CommitImpl(IVcsFileNames fileNames, String comment)
        {
            SVNProxy.GetInstance().Commit(connectionString, comment, fileNames, true);
            return 0;
        }

        protected override int ResolveImpl(IVcsFileNames fileNames)
        {
            SVNProxy.GetInstance().Resolve(connectionString, fileNames);
            return 0;
        }

        /// <summary>
        /// Builds the revision list for one file from the Subversion log. Info supplies the
        /// repository location and the working revision. If Info fails, the location is rebuilt
        /// from the VCS manager's location of the parent folder plus the file name, and
        /// activeRevision stays 0.
        /// </summary>
        protected override IVcsRevisions GetRevisions(string fileName, IVcsBackgroundThread thread)
        {
            String location;
            String root;
            String uuid;
            String revision;
            int activeRevision = 0;
            if (SVNProxy.GetInstance(thread).Info(connectionString, fileName, thread, out location, out root, out uuid, out revision))
            {
                // if file doesn't exist this might be new file that wasn't yet added/committed
                if (File.Exists(fileName))
                    activeRevision = SVNUtil.StrToIntDef(revision, 0);
            }
            else
            {
                IVcsManager vcsManager = null;
                SVNUtil.GetVcsManager(ref vcsManager);
                location = vcsManager.GetLocationInRepository(this, Path.GetDirectoryName(fileName)) + '/' + Path.GetFileName(fileName);
            }

            // Stays empty when Log fails or returns no list.
            IVcsRevisions result = new VCSRevisions();
            Collection<LogItem> revisions = null;
            if (SVNProxy.GetInstance(thread).Log(connectionString, location, thread, out revisions) && revisions != null)
            {
                bool isCurrentRevision;
                // Each log entry becomes one VcsRevisionInfo, and the first entry whose revision
                // is at or below the working revision is flagged current. Example with the log
                // newest first: working revision 9 and log 12, 8, 5 flag 8. activeRevision then
                // becomes 0, so 5 is not flagged.
                foreach (LogItem logItem in revisions)
                {
                    isCurrentRevision = false;
                    if (logItem.Revision <= activeRevision)
                    {
                        isCurrentRevision = true;
                        activeRevision = 0;  // once found, stop searching
                    }
                    result.Add(new VcsRevisionInfo(
                        logItem.Revision.ToString(), logItem.Author, logItem.LogMessage,
                        logItem.Time, isCurrentRevision, String.Empty));
                }
            }

            return result;
        }

        protected override int GetRevisionImpl(string fileName, String revision, String revisionFileName)
        {
            if (SVNProxy.GetInstance().ExtractRevision(connectionString, fileName, revision, revisionFileName, this))
                return 0;
            else
                return -15;
        }

        /// <summary>
        /// Move returns an empty string on success. Any other text counts as failure and gives -15.
        /// </summary>
        protected override int RenameImpl(string oldName, string newName)
        {
            if (SVNProxy.GetInstance().Move(connectionString, oldName, newName,true) == String.Empty)
                return 0;
            else
                return -15;
        }

        protected override int GetCommandOptionsImpl(TVcsCommand command)
        {
            return 0;
        }

        /// <summary>
        /// The two lists differ only in Commit. Commit is offered only when the path resolves to a
        /// project in the host workspace.
        /// </summary>
        protected override bool SupportsCommandImpl(TVcsCommand command, String fileName)
        {
            if (IDXPWorkSpaceHelper.DM_GetProjectFromPath(IClientHelper.GetDXPWorkspace(GlobalVars.Client), fileName) != null)
            {
                switch (command)
                {
                    case TVcsCommand.TVCSC_Add:
                    case TVcsCommand.TVCSC_Remove:
                    case TVcsCommand.TVCSC_Get:
                    case TVcsCommand.TVCSC_Update:
                    case TVcsCommand.TVCSC_Commit:
                    case TVcsCommand.TVCSC_GetStatus:
                    case TVcsCommand.TVCSC_GetStatusWithPrefetch:
                    case TVcsCommand.TVCSC_GetRevision:
                    case TVcsCommand.TVCSC_GetRevisions:
                    case TVcsCommand.TVCSC_Properties:
                    case TVcsCommand.TVCSC_Resolve:
                    case TVcsCommand.TVCSC_Delete:
                    case TVcsCommand.TVCSC_Revert:
                    case TVcsCommand.TVCSC_Import:
                    case TVcsCommand.TVCSC_Export:
                    case TVcsCommand.TVCSC_CleanUp:
                    case TVcsCommand.TVCSC_Lock:
                    case TVcsCommand.TVCSC_Unlock:
                    case TVcsCommand.TVCSC_Rename:
                    case TVcsCommand.TVCSC_List:
                        return true;
                    default:
                        return false;
                }
            }
            else
            {
                switch (command)
                {
                    case TVcsCommand.TVCSC_Add:
                    case TVcsCommand.TVCSC_Remove:
                    case TVcsCommand.TVCSC_Get:
                    case TVcsCommand.TVCSC_Update:
                    case TVcsCommand.TVCSC_GetStatus:
                    case TVcsCommand.TVCSC_GetStatusWithPrefetch:
                    case TVcsCommand.TVCSC_GetRevision:
                    case TVcsCommand.TVCSC_GetRevisions:
                    case TVcsCommand.TVCSC_Properties:
                    case TVcsCommand.TVCSC_Resolve:
                    case TVcsCommand.TVCSC_Delete:
                    case TVcsCommand.TVCSC_Revert:
                    case TVcsCommand.TVCSC_Import:
                    case TVcsCommand.TVCSC_Export:
                    case TVcsCommand.TVCSC_CleanUp:
                    case TVcsCommand.TVCSC_Lock:
                    case TVcsCommand.TVCSC_Unlock:
                    case TVcsCommand.TVCSC_Rename:
                    case TVcsCommand.TVCSC_List:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #region VCS Properties

        protected override bool GetConnectedImpl()
        {
            return connected;
        }

        protected override bool GetUseCommitImpl()
        {
            return true;
        }

        protected override string GetUserNameImpl()
        {
            return userName;
        }

        protected override string GetProjectNameImpl()
        {
            return projectName;
        }

        protected override string GetLocalProjImpl()
        {
            return connectionString.WorkingCopyFullPath;
        }

        /// <summary>
        /// Exports the full connection string; SetAuxProjImpl parses this form back with
        /// ImportFrom_FullConnectionString.
        /// </summary>
        protected override string GetAuxProjImpl()
        {
            return connectionString.ExportTo_FullConnectionString(true);
        }
        protected override bool GetCanCacheImpl()
        {
            return true;
        }

        protected override void SetUserNameImpl(string value)
        {
            userName = value;
        }

        protected override void SetProjectNameImpl(string value)
        {
            projectName = value;
        }

        /// <summary>
        /// Changes only the working-copy folder; the URL and credentials stay as they were.
        /// </summary>
        protected override void SetLocalProjImpl(string value)
        {
            connectionString.WorkingCopyFullPath = value;
        }

        protected override void SetAuxProjImpl(string value)
        {
            connectionString.ImportFrom_FullConnectionString(value,"");
        }
        #endregion

        /// <summary>
        /// Joins the vault address and the requested path with exactly one slash. For example,
        /// svn/repo/ and /proj give svn/repo/proj, and a null path gives the address plus a
        /// trailing slash. The checkout logs errors and may show a dialog, unlike
        /// CheckoutProjectSilentlyImpl.
        /// </summary>
        protected override string CheckoutProjectImpl(IVcsDesignVault designVault, string path, string localPath, string relPath)
        {
            if (path == null)
                path = String.Empty;
            connectionString.WorkingCopyFullPath = localPath;
            connectionString.ImportFrom_FullConnectionString(designVault.GetRepositoryAddress().TrimEnd('/') + "/" + path.TrimStart('/'),"");
            return DoCheckoutProject(true, true);
        }


        protected override void InitializeAndAddFilesImpl(IVCSAddFilesSettings settings)
        {
        }

        protected override void LinkLocalFolderImpl(string localFolderFullPath)
        {
            SVNProxy.GetInstance().LinkLocalFolder(connectionString, localFolderFullPath);
        }

        /// <summary>
        /// Uses a new connection string that carries only the folder path, so the project's URL and
        /// credentials are not passed.
        /// </summary>
        protected override void BringToDateImpl(string localFolderFullPath)
        {
            SVNConnectionString connString = new SVNConnectionString();
            connString.WorkingCopyFullPath = localFolderFullPath;
            SVNProxy.GetInstance().BringToDate(connString);
        }

        /// <summary>
        /// Reads the URL of the working copy at fullPath into a new connection string, so the
        /// project's own connection string is left unchanged.
        /// </summary>
        protected override string GetLocationInRepositoryImpl(string fullPath)
        {
            SVNConnectionString connString = new SVNConnectionString();
            connString.WorkingCopyFullPath = fullPath;
            SVNProxy.GetInstance().GetInfoOnWorkingCopy(connString);
            return connString.ExportTo_URL(String.Empty);
        }

        protected override bool CanGetLocationInRepositoryImpl()
        {
            return true;
        }

        protected override String CheckoutProjectSilentlyImpl()
        {
            return DoCheckoutProject(false, false);
        }

        /// <summary>
        /// Lists the repository folder that the VCS manager maps to the local folder and adds a
        /// local path for each file entry. Entries ending in a slash are folders in svn list output
        /// and are skipped. An empty location adds nothing.
        /// </summary>
        protected override void ListImpl(string localFolderFullPath, IVcsFileNames fileNames)
        {
            SVNConnectionString connString = new SVNConnectionString();
            connString.WorkingCopyFullPath = localFolderFullPath;
            IVcsManager vcsManager = null;
            SVNUtil.GetVcsManager(ref vcsManager);
            String location = vcsManager.GetLocationInRepository(this, localFolderFullPath);
            if (location == String.Empty)
                return;

            List<String> listEntries = new List<String>();
            SVNProxy.GetInstance().List(connString, location, listEntries, false);
            foreach (String item in listEntries)
            {
                if (!String.IsNullOrEmpty(item) && (!item.EndsWith("/")))
                    fileNames.Add(Path.Combine(localFolderFullPath, item));
            }
        }

        protected override int CleanUpImpl(IVcsFileNames folders)
        {
            SVNProxy.GetInstance().CleanUp(connectionString, folders);
            return 0;
        }

        protected override IDXPProject GetProjectImpl()
        {
            return project;
        }

        protected override void SetProjectImpl(IDXPProject value)
        {
            project = value;
        }

        /// <summary>
        /// Creates the target folder first, then returns the proxy's export result.
        /// </summary>
        protected override string ExportImpl(string fileName, string localDirectory)
        {
            Directory.CreateDirectory(localDirectory);
            return SVNProxy.GetInstance().Export(connectionString, fileName, localDirectory);
        }

        /// <summary>
        /// The vault is found by the URL now in connectionString. The vault's own address is
        /// returned, or an empty string if no vault matches.
        /// </summary>
        protected override string GetRepositoryRootImpl()
        {
            string url = connectionString.ExportTo_URL(String.Empty);
            IVcsDesignVault designVault = SVNPreferences.GetInstance().GetDesignVaultForURL(url);
            if (designVault != null)
                return designVault.GetRepositoryAddress();
            else
                return String.Empty;
        }

        /// <summary>
        /// Replaces the repository root in the file's URL with the repository UUID, so the ID does
        /// not depend on the server address. Example: root svn/repo, location svn/repo/trunk/a.txt
        /// and UUID U give U/trunk/a.txt. The result is empty if Info fails.
        /// </summary>
        protected override string GetFilenameUniqueIDForRepositoryImpl(string filename)
        {
            String location;
            String root;
            String uuid;
            String revision;

            if (!SVNProxy.GetInstance().Info(connectionString, filename, null, out location, out root, out uuid, out revision))
                return String.Empty;

            return location.Replace(root, uuid);
        }

        /// <summary>
        /// Same lookup as GetRepositoryRootImpl, so the result depends on the URL already set in
        /// connectionString.
        /// </summary>
        protected override IVcsDesignVault DesignVault()
        {
            string url = connectionString.ExportTo_URL(String.Empty);
            return SVNPreferences.GetInstance().GetDesignVaultForURL(url);
        }

        protected override TProviderType ProviderType()
        {
            return TProviderType.PROVIDER_TYPE_REMOTE;
        }

        protected override bool IsThreadSafeImpl()
        {
            return true;
        }

        /// <summary>
        /// Delete and Revert both return the proxy's text unchanged.
        /// </summary>
        protected override String DeleteImpl(IVcsFileNames fileNames)
        {
            return SVNProxy.GetInstance().Delete(connectionString, fileNames);
        }

        protected override String RevertImpl(IVcsFileNames fileNames)
        {
            return SVNProxy.GetInstance().Revert(connectionString, fileNames);
        }

        #endregion

        /// <summary>
        /// Returns the same instance as GetConnectionString, not a copy.
        /// </summary>
        public SVNConnectionString ConnectionString
        {
            get { return connectionString; }
        }

        public SVNConnectionString GetConnectionString()
        {
            return connectionString;
        }
    }
}
