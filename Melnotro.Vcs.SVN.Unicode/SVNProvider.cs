/*
 * Connects an SVN backend to the provider base class. Most overridden Impl methods build an
 * SVNConnectionString from a repository address and an optional working folder, then hand the work
 * to the shared SVNProxy instance; where an int is expected, proxy success becomes 0 and failure
 * becomes -15. Option storage and the design vault registry go to the SVNPreferences singleton.
 * The DispId hooks let outside callers create connection strings, run the module selection dialog
 * and, for a given file, choose between a full checkout, a confirmed single-file update or a
 * directory update. Several methods import into and reuse one mutable connection string field, so
 * values it holds can carry from one call into the next.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DXP;
using System.IO;

namespace Melnotro.Vcs.SVN.Unicode
{
    public class SVNProvider : AbstractVcsProvider, ISVNVcsProvider
    {
        /// <summary>
        /// Created in the constructor and mutated by SelectModuleImpl, DownloadImpl, ResolveImpl
        /// and BrowseRepository; ResolveImpl sets only the working copy path, so the repository
        /// settings from whichever call last imported into it remain.
        /// </summary>
        private SVNConnectionString dummyConnectionString;

        #region Local functions

        /// <summary>
        /// Splits searchDirectories on ';' and maps each entry, with repositoryURL, to a working
        /// subfolder name through the manager, prefixed with the manager's working folder root. The
        /// first entry whose full path is a prefix of fileName wins, and both ref outputs are set
        /// from it. Returns false with both outputs empty when no entry matches.
        /// </summary>
        private bool GetSVNDirectoriesForFile(IVcsManager vcsManager, string fileName, string searchDirectories, string repositoryURL, ref string baseWorkingDirectory, ref string repositoryDirectory)
        {
            // search subdirectories to find the one that contains the filename.
            // the subdirectory will be the directory under the working copy directory where
            // the working copy of the repository and the file is
            bool wasFound = false;
            // Cleared up front so a caller that ignores the return value still gets empty strings
            // on failure.
            baseWorkingDirectory = string.Empty;
            repositoryDirectory = string.Empty;

            // Split keeps empty segments, so a trailing ';' yields an empty directory that is
            // still passed to the manager.
            string[] directories = searchDirectories.Split(new char[] { ';' });
            foreach (string directory in directories)
            {
                string workingDirSubName = vcsManager.GetSVNDblibWorkingDirectoryNameFromRepositoryPath(directory, repositoryURL);
                workingDirSubName = vcsManager.GetState_SVNDbLibRepositoryWorkingFolder() + workingDirSubName;
                // IndexOf equal to 0 means workingDirSubName is a prefix of fileName;
                // string.IndexOf(string) uses a culture-sensitive comparison.
                if (fileName.IndexOf(workingDirSubName) == 0)
                {
                    baseWorkingDirectory = workingDirSubName;
                    repositoryDirectory = directory;
                    wasFound = true;
                    break;
                }
            }

            return wasFound;
        }

        /// <summary>
        /// Asks the user first and returns false on No without touching the disk. The wait cursor
        /// is restored in finally, so an exception from the checkout propagates to the caller with
        /// the cursor reset.
        /// </summary>
        private bool CheckoutBaseWorkingDirectory(string workingDirectory, string repositoryDirectory)
        {
            bool wasUpdated = false;
            if (!Utils.ConfirmNoYes("This will checkout the repository contents in your working folders.\n" +
                                    "Do you wish to continue?"))
            {
                return wasUpdated;
            }

            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // A fresh project is pointed at the local working folder and the repository
                // directory before the silent checkout runs.
                IVcsProject vcsProject = CreateProjectImpl();
                vcsProject.SetLocalProj(workingDirectory);
                vcsProject.SetAuxProj(repositoryDirectory);
                vcsProject.CheckoutProjectSilently();
                wasUpdated = true;
            }
            finally
            {
                Cursor.Current = cursor;
            }

            return wasUpdated;
        }

        /// <summary>
        /// The return value means "the caller may go on", not "a file was written". It is true
        /// after Yes or No, and also when the only status is checked in locally; it is false after
        /// Cancel or for any other status set. Locally modified is tested before out of date, so
        /// {ModifiedLocally, OutOfDate} triggers the lose-changes prompt.
        /// </summary>
        private bool UpdateIfNecessary_WorkingFile(IVcsManager vcsManager, string workingFile, string baseWorkingDirectory, string repositoryDirectory)
        {
            bool wasUpdated = false;
            bool isDoUpdate = false;

            HashSet<TVCSStatus> fileStatus = IVcsManagerHelper.GetDocumentStatus(vcsManager, workingFile);
            if (fileStatus.Contains(TVCSStatus.eStatus_ModifiedLocally))
            {
                // ask user for cancel
                DialogResult dialogResult = SVNUtil.ConfirmNoYesCancel(workingFile + "\nis modified locally.\nWould you like to update it from the repository and lose your local changes?");
                // Yes asks for the update, No keeps the local file but still reports success, and
                // Cancel reports failure; any other DialogResult leaves both flags false.
                switch (dialogResult)
                {
                    case DialogResult.Yes:
                        isDoUpdate = true;
                        wasUpdated = true;
                        break;
                    case DialogResult.No:
                        isDoUpdate = false;
                        wasUpdated = true;
                        break;
                    case DialogResult.Cancel:
                        isDoUpdate = false;
                        wasUpdated = false;
                        break;
                }
            }
            else if (fileStatus.Contains(TVCSStatus.eStatus_OutOfDate))
            {
                // ask user for cancel
                DialogResult dialogResult = SVNUtil.ConfirmNoYesCancel(workingFile + "\nis out of date.\nWould you like to update it from the repository?");
                switch (dialogResult)
                {
                    case DialogResult.Yes:
                        isDoUpdate = true;
                        wasUpdated = true;
                        break;
                    case DialogResult.No:
                        isDoUpdate = false;
                        wasUpdated = true;
                        break;
                    case DialogResult.Cancel:
                        isDoUpdate = false;
                        wasUpdated = false;
                        break;
                }
            }
            else if(fileStatus.Count == 1 && fileStatus.Contains(TVCSStatus.eStatus_CheckedInLocally))
            {
                // no updates needed
                isDoUpdate = false;
                wasUpdated = true;
            }

            // The update runs only after a Yes answer, on a project rooted at the base working
            // directory with the repository directory as auxiliary.
            if (wasUpdated && isDoUpdate)
            {
                IVcsFileNames filesToUpdate = new VcsFileNames();
                filesToUpdate.Add(workingFile);
                IVcsProject vcsProject = CreateProjectImpl();
                vcsProject.SetLocalProj(baseWorkingDirectory);
                vcsProject.SetAuxProj(repositoryDirectory);
                vcsProject.Update(filesToUpdate, true);
            }

            return wasUpdated;
        }

        /// <summary>
        /// Updates the given path within the working copy rooted at baseWorkingDirectory and
        /// reports true whatever the outcome; only an exception stops that.
        /// </summary>
        private bool UpdateIfNecessary_WorkingDirectory(string workingDirectory, string baseWorkingDirectory, string repositoryDirectory)
        {
            IVcsFileNames filesToUpdate = new VcsFileNames();
            filesToUpdate.Add(workingDirectory);
            IVcsProject vcsProject = CreateProjectImpl();
            vcsProject.SetLocalProj(baseWorkingDirectory);
            vcsProject.SetAuxProj(repositoryDirectory);
            vcsProject.Update(filesToUpdate, true);
            
            return true;
        }

        #endregion

        #region Local/helper functions

        #region Paths

        /// <summary>
        /// Joins an address and a relative path with forward slashes; backslashes in the relative
        /// path are turned into '/', so "lib\\parts" becomes "lib/parts". A null or empty relative
        /// path returns only the Utils.AddSlash result for the address.
        /// </summary>
        private string GetFullRepositoryPath(string repositoryAddress, string relativePath)
        {
            if (String.IsNullOrEmpty(relativePath))
            {
                return Utils.AddSlash(repositoryAddress, '/');
            }
            return Utils.AddSlash(repositoryAddress, '/') + relativePath.Replace('\\', '/');
        }

        #endregion

        #region Creation

        /// <summary>
        /// Imports the address with an empty second argument, then sets the working copy path;
        /// repository-only operations leave the default "".
        /// </summary>
        private SVNConnectionString CreateConnectionString(string repositoryAddress, string workingFolder = "")
        {
            SVNConnectionString connectionObject = new SVNConnectionString();
            connectionObject.ImportFrom_FullConnectionString(repositoryAddress, "");
            connectionObject.WorkingCopyFullPath = workingFolder;
            return connectionObject;
        }

        #endregion

        #endregion

        #region Provider implementation

        #region Service functions

        protected override bool GetValidImpl()
        {
            return true;
        }

        protected override IVcsProject CreateProjectImpl()
        {
            return new SVNVcsProject();
        }

        protected override string GetNameImpl()
        {
            return "SVN";
        }

        /// <summary>
        /// Each call builds a new options page around a new SVNOptionsForm.
        /// </summary>
        protected override IOptionsPage GetOptionPageImpl()
        {
            return new OptionsPage(new SVNOptionsForm());
        }

        protected override bool GetAutoConnectImpl()
        {
            return false;
        }

        #endregion

        #region Repository functions

        protected override int CreateRepositoryImpl(ref string repositoryAddress)
        {
            // The address is passed by ref, so the proxy may rewrite it for the caller.
            return SVNProxy.GetInstance(null).CreateRepository(ref repositoryAddress);
        }

        protected override bool CreateRepositorySilentlyImpl(ref string repositoryAddress, bool data)
        {
            // Success is an empty result string from the proxy; any other string is treated as
            // failure.
            return SVNProxy.GetInstance(null).CreateRepositorySilently(repositoryAddress, data) == string.Empty;

        }

        /// <summary>
        /// The address is written back in the form exported by ExportTo_FullConnectionString(true),
        /// whether or not the check passed.
        /// </summary>
        protected override bool CheckRepositoryImpl(ref string repositoryAddress)
        {
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, "");
            bool result = SVNProxy.GetInstance(null).CheckRepository(connectionString, new SvnRunFlags());
            repositoryAddress = connectionString.ExportTo_FullConnectionString(true);
            return result;
        }

        protected override bool SelectModuleImpl(string auxProject, ref string module)
        {
            // Imports into the shared field, which overwrites what an earlier call left there.
            dummyConnectionString.ImportFrom_FullConnectionString(auxProject, "");
            return SVNProxy.GetInstance(null).SelectModule(dummyConnectionString, ref module);
        }

        protected override bool BrowseRepositoryImpl(ref string repositoryAddress)
        {
            // Works on a copy so the caller's address changes only when the dialog is confirmed.
            string connectionString = repositoryAddress;
            bool result = BrowseRepository(ref connectionString, false);
            if (result)
            {
                repositoryAddress = connectionString;
            }
            return result;
        }

        protected override IVcsFileNames ListRepositoryImpl(string repositoryAddress, string path, bool recursive)
        {
            IVcsFileNames results = new VcsFileNames();
            // The address is first extended by the relative path, then replaced by the URL
            // exported from the parsed connection string, and both are passed to the proxy.
            repositoryAddress = GetFullRepositoryPath(repositoryAddress, path);
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, "");
            repositoryAddress = connectionString.ExportTo_URL("");

            // Convert WCS list to our format
            List<string> resultsLocal = new List<string>();
            SVNProxy.GetInstance(null).List(connectionString, repositoryAddress, resultsLocal, recursive);
            foreach (string file in resultsLocal)
            {
                // Empty names in the proxy's list are dropped and never reach the caller.
                if (!string.IsNullOrEmpty(file))
                {
                    results.Add(file);
                }
            }

            return results;
        }

        protected override int DownloadImpl(string repositoryAddress, string fileName, string localDirectory)
        {
            // -15 marks failure and 0 success, matching the other int-returning operations.
            int status = -15;
            fileName = fileName.Replace('\\', '/');
            dummyConnectionString.ImportFrom_FullConnectionString(repositoryAddress, "");
            dummyConnectionString.WorkingCopyFullPath = localDirectory;
            // Directory.CreateDirectory does nothing if the folder already exists, so the download
            // target is guaranteed to be present beforehand.
            System.IO.Directory.CreateDirectory(localDirectory);
            if (SVNProxy.GetInstance(null).Download(dummyConnectionString, fileName)) { status = 0; }
            return status;
        }

        protected override int ShallowCheckOutImpl(string repositoryAddress, string path, string localDirectory)
        {
            int status = -15;
            // The connection points at the repository subpath, with localDirectory as the working
            // copy.
            SVNConnectionString connectionString = CreateConnectionString(GetFullRepositoryPath(repositoryAddress, path), localDirectory);

            System.IO.Directory.CreateDirectory(localDirectory);
            if (SVNProxy.GetInstance(null).ShallowCheckOut(connectionString)) { status = 0; }

            return status;
        }

        protected override string CommitImpl(string repositoryAddress, string localDirectory, string comment, IVcsFileNames fileNames)
        {
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, localDirectory);
            return SVNProxy.GetInstance(null).Commit(connectionString, comment, fileNames, false);
        }

        protected override int ResolveImpl(string localDirectory, IVcsFileNames fileNames)
        {
            // Only the working copy path is set on the shared field; the proxy result is not
            // checked and 0 is always returned.
            dummyConnectionString.WorkingCopyFullPath = localDirectory;
            SVNProxy.GetInstance(null).Resolve(dummyConnectionString, fileNames);
            return 0;
        }

        protected override int UpdateImpl(string repositoryAddress, string localDirectory)
        {
            int status = -15;
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, localDirectory);

            // BringToDate updates the working copy; its boolean result maps to 0 or -15.
            if (SVNProxy.GetInstance(null).BringToDate(connectionString)) { status = 0; }
            
            return status;
        }

        protected override string ImportImpl(string repositoryAddress, string path, string localDirectory, string comment)
        {
            // localDirectory serves as both the working copy path and the source folder passed to
            // the import.
            SVNConnectionString connectionString = CreateConnectionString(GetFullRepositoryPath(repositoryAddress, path), localDirectory);
            
            return SVNProxy.GetInstance(null).Import(connectionString, localDirectory, comment);
        }

        protected override string ExportImpl(string repositoryAddress, string path, string localDirectory)
        {
            // No working folder is set because the export target is given separately as
            // localDirectory.
            SVNConnectionString connectionString = CreateConnectionString(GetFullRepositoryPath(repositoryAddress, path), "");
            
            SvnRunFlags flags = new SvnRunFlags();
            // The ShowDialog flag lets the proxy display its UI during the export.
            flags.Add(SvnRunFlag.eSvnRun_ShowDialog);
            
            return SVNProxy.GetInstance(null).ExportFolder(connectionString, localDirectory, false, flags);
        }

        protected override bool RepositoryPathExistsImpl(string repositoryAddress, string path)
        {
            // The full path is checked through CheckRepository; any rewritten address lands in
            // this local and is discarded.
            string repositoryPath = GetFullRepositoryPath(repositoryAddress, path);
            return CheckRepository(ref repositoryPath);
        }

        #endregion

        #region Item functions

        protected override int CheckOutImpl(string repositoryAddress, string path, string localDirectory)
        {
            int status = -15;
            SVNConnectionString connectionString = CreateConnectionString(GetFullRepositoryPath(repositoryAddress, path), localDirectory);

            // The local folder is created before the checkout; a failed checkout still leaves the
            // folder behind.
            System.IO.Directory.CreateDirectory(localDirectory);
            // Check out
            if (SVNProxy.GetInstance(null).Checkout(connectionString, false, false)) { status = 0; } 
            

            return status;
        }

        protected override string AddFilesImpl(string repositoryAddress, string localDirectory, string comment, IVcsFileNames localFilePaths, bool commit)
        {
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, localDirectory);

            return SVNProxy.GetInstance(null).AddFiles(connectionString, comment, localFilePaths, commit);
        }

        protected override string DeleteInRepositoryImpl(string repositoryAddress, string comment, IVcsFileNames repositoryPaths)
        {
            // An empty list returns this message without contacting the repository.
            if (repositoryPaths.GetCount() == 0) { return "No files specified"; }

            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, "");
            List<string> delPaths = new List<string>();
            // Each repository-relative path is made absolute against the same address before the
            // delete.
            for (int i = 0, c = repositoryPaths.GetCount(); i < c; i++) { delPaths.Add(GetFullRepositoryPath(repositoryAddress, repositoryPaths.GetItems(i))); }

            return SVNProxy.GetInstance(null).DeleteInRepository(connectionString, delPaths, comment);
        }

        protected override string DeleteImpl(string repositoryAddress, IVcsFileNames localPaths)
        {
            // No working folder is set; the local paths are passed as given.
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, "");
            return SVNProxy.GetInstance(null).Delete(connectionString, localPaths);
        }

        protected override string RevertImpl(string repositoryAddress, IVcsFileNames localPaths)
        {
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, "");
            return SVNProxy.GetInstance(null).Revert(connectionString, localPaths);
        }

        protected override string MoveImpl(string repositoryAddress, string srcPath, string destPath)
        {
            SVNConnectionString connectionString = CreateConnectionString(repositoryAddress, "");
            return SVNProxy.GetInstance(null).Move(connectionString, srcPath, destPath, false);
        }

        protected override bool IsUnderVersionControlImpl(string projectFullPath)
        {
            return SVNUtil.CheckIfDirIsSVN(projectFullPath);
        }

        #endregion

        #region Storage functions

        protected override void ReloadOptionsImpl()
        {
            SVNPreferences.GetInstance().LoadFromIni();
        }

        protected override void SaveOptionsImpl()
        {
            SVNPreferences.GetInstance().SaveToIni();
        }

        protected override void LoadDesignVaultsFromIniImpl(IOptionsReader reader, string sectionName)
        {
            SVNPreferences.GetInstance().LoadFromIni_DesignVaults(reader, sectionName);
        }

        protected override bool CanCreateDesignVaultImpl()
        {
            return true;
        }

        protected override IVcsDesignVault CreateDesignVaultImpl()
        {
            return new SVNDesignVault();
        }

        protected override IVcsDesignVault AddRegisteredDesignVaultImpl()
        {
            return SVNPreferences.GetInstance().AddDesignVault();
        }

        protected override void ClearRegisteredDesignVaultsImpl()
        {
            SVNPreferences.GetInstance().ClearDesignVaults();
        }

        protected override IVcsDesignVault GetRegisteredDesignVaultImpl(int i)
        {
            // The index is not range-checked here and goes straight to the preferences collection.
            return SVNPreferences.GetInstance().DesignVault[i];
        }

        protected override int RegisteredDesignVaultCountImpl()
        {
            return SVNPreferences.GetInstance().DesignVaultCount();
        }

        /// <summary>
        /// A fresh connection string gets only the folder; GetInfoOnWorkingCopy is expected to fill
        /// in its repository details so the exported URL can be looked up among the registered
        /// vaults.
        /// </summary>
        protected override IVcsDesignVault DesignVaultForFolderImpl(string directory)
        {
            SVNConnectionString connectionString = new SVNConnectionString();
            connectionString.WorkingCopyFullPath = directory;
            SVNProxy.GetInstance(null).GetInfoOnWorkingCopy(connectionString, null);
            string url = connectionString.ExportTo_URL("");
            return SVNPreferences.GetInstance().GetDesignVaultForURL(url);
        }

        #endregion

        #endregion

        #region Hooks

        /// <summary>
        /// The fixed DispId values expose these hooks to late-bound callers; the result is typed as
        /// object so callers need not know the concrete class.
        /// </summary>
        [DispId(1184)]
        public object Internal_CreateSVNConnectionString()
        {
            return new SVNConnectionString();
        }

        /// <summary>
        /// Copies the caller's fields into a local object, checks the repository with error
        /// reporting, runs the selection form, then copies the fields back even when nothing was
        /// selected, so edits made during the check or the dialog reach the caller. An argument
        /// that does not implement ISVNConnectionString becomes null after the as cast, and the
        /// field copy then throws.
        /// </summary>
        [DispId(1185)]
        public bool RunModuleSelectForm(object svnConnectionString, ref string directoryInRepository)
        {
            bool wasSelected = false;
            // Cleared first so a failed check or a cancelled dialog returns an empty directory.
            directoryInRepository = string.Empty;

            SVNConnectionString connectionString = new SVNConnectionString();
        
            CopyConnectionStringFields(svnConnectionString as ISVNConnectionString, connectionString);

            if (SVNProxy.GetInstance(null).CheckRepositoryShowError(connectionString,null))
            {
                string dirInRepo = string.Empty;
                wasSelected = SVNModuleSelectForm.Run(connectionString, ref dirInRepo);
                if (wasSelected) { directoryInRepository = dirInRepo; }
            }

            CopyConnectionStringFields(connectionString, svnConnectionString as ISVNConnectionString);

            return wasSelected;
        }

        /// <summary>
        /// Returns false when no manager is available or no search directory covers the file.
        /// Otherwise a missing base working directory leads to a full checkout, a file found in its
        /// folder branch goes through the confirmed single-file update under its stored name, and
        /// any other case updates the path as a directory entry.
        /// </summary>
        [DispId(1186)]
        public bool UpdateWorkingCopyIfNecessary(string fileName, string searchDirectories, string repositoryURL)
        {
            IVcsManager vcsManager = null;
            if(!SVNUtil.GetVcsManager(ref vcsManager)) { return false; }

            string baseWorkingDirectory = string.Empty;
            string repositoryDirectory = string.Empty;
            if (!GetSVNDirectoriesForFile(vcsManager, fileName, searchDirectories, repositoryURL, ref baseWorkingDirectory, ref repositoryDirectory)) { return false; }

            // update if out of date
            string matchFileName = string.Empty;
            if (!Directory.Exists(baseWorkingDirectory))
            {
                return CheckoutBaseWorkingDirectory(baseWorkingDirectory, repositoryDirectory);
            }
            else if (SVNUtil.FindFileInFolderBranch_ReturnStoredName(Path.GetFileName(fileName), Path.GetDirectoryName(fileName), ref matchFileName))
            {
                // update the working copy
                return UpdateIfNecessary_WorkingFile(vcsManager, matchFileName, baseWorkingDirectory, repositoryDirectory);
            }
            else
            {
                // The file was not found locally, so an update of its path is requested so that it
                // can be fetched from the repository.
                return UpdateIfNecessary_WorkingDirectory(fileName, baseWorkingDirectory, repositoryDirectory);
            }
        }

        #endregion

        #region  SVN wrapper specific methods

        /// <summary>
        /// Copies all eight fields, credentials included; both arguments must be non-null.
        /// </summary>
        protected void CopyConnectionStringFields(ISVNConnectionString source, ISVNConnectionString target)
        {
            target.SetState_UserName(source.GetState_UserName());
            target.SetState_Password(source.GetState_Password());
            target.SetState_Method(source.GetState_Method());
            target.SetState_NetworkRepository_Server(source.GetState_NetworkRepository_Server());
            target.SetState_NetworkRepository_Port(source.GetState_NetworkRepository_Port());
            target.SetState_FileRepository_Location(source.GetState_FileRepository_Location());
            target.SetState_SubDirectoryInRepository(source.GetState_SubDirectoryInRepository());
            target.SetState_WorkingCopyFullPath(source.GetState_WorkingCopyFullPath());
        }

        #endregion

        #region Non IVcsProvider members

        protected override bool SupportsServiceImpl(string argServiceName)
        {
            // The base answer is kept, and the exact, case-sensitive name "SVNVcsProvider" is
            // added.
            return base.SupportsServiceImpl(argServiceName) || (argServiceName == "SVNVcsProvider");
        }

        #endregion
        #region  SVN wrapper specific methods

        public SVNProvider()
        {
            // Must run before any method that uses the shared connection string.
            dummyConnectionString = new SVNConnectionString();
        }

        /// <summary>
        /// This function displays a GUI to allow the user to enter connection information for a repository
        /// </summary>
        /// <param name="repositoryAddress">[IN/OUT] repository URL with any interpretable data about user or protocol</param>
        /// <param name="hideSubFolder">[IN] do not show the "single folder" option on the connection dialog</param>
        public bool BrowseRepository(ref string repositoryAddress, bool hideSubFolder)
        {
            // Importing into the shared field means values entered in the dialog stay there for
            // later calls; on cancel the address is left unchanged.
            dummyConnectionString.ImportFrom_FullConnectionString(repositoryAddress, "");            
            bool result = SVNConnectionSetupForm.Run(dummyConnectionString, hideSubFolder);
            if (result)
            {
                // Exports with ExportTo_URL, unlike CheckRepositoryImpl, which writes back
                // ExportTo_FullConnectionString(true).
                repositoryAddress = dummyConnectionString.ExportTo_URL("");
            }
            return result;
        }

        /// <summary>
        /// Commits the creation of a design vault only after all files have been added
        /// </summary>
        public string CommitCreationOfDesignVault(string repositoryAddress)
        {
            // Returns the proxy string unchanged, with data set to false;
            // CreateRepositorySilentlyImpl treats an empty string from the same call as success.
            return SVNProxy.GetInstance(null).CreateRepositorySilently(repositoryAddress, false);
        }

        #endregion
    }

}
