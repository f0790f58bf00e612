/*
 * Wraps version-specific SharpSvn proxy objects behind one set of Subversion operations for the
 * version-control host: add, commit, revert, lock, update, remove, log, status and repository
 * creation. A static constructor hooks assembly resolution, then loads one proxy for each client
 * line (1.7, 1.8, 1.9) from architecture-specific DLLs next to this assembly. Each operation then
 * calls the proxy carried by the SVNConnectionString it receives. Many public methods turn the
 * proxy's bool-plus-reply result into a bool, or into a reply string that is empty on success, and
 * show the reply in an error box on failure. Adding files first links parent folders into version
 * control and collects commit and revert lists, so that everything scheduled can be reverted if
 * any step fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Instances come only from GetInstance because the constructor is protected; the static
    /// proxies below are shared by both instances.
    /// </summary>
    internal class SVNProxy
    {
        /// <summary>
        /// Instance handed out when GetInstance receives no background thread.
        /// </summary>
        static private SVNProxy instance;
        /// <summary>
        /// Separate instance handed to every caller that passes a background thread, so
        /// per-instance state such as the re-entrancy flag is not shared with the foreground
        /// instance.
        /// </summary>
        static private SVNProxy backgroundInstance;

        /// <summary>
        /// One proxy per SharpSvn client line, created once in the static constructor; operations
        /// go through connectionString.SharpSVNProxy, while DoCreateRepository uses the 1.8 proxy
        /// directly.
        /// </summary>
        static private ISharpSVNProxy sharpSVNProxy17;
        static private ISharpSVNProxy sharpSVNProxy18;
        static private ISharpSVNProxy sharpSVNProxy19;

        static public ISharpSVNProxy SharpSVNProxy17 { get { return sharpSVNProxy17; } }
        static public ISharpSVNProxy SharpSVNProxy18 { get { return sharpSVNProxy18; } }
        static public ISharpSVNProxy SharpSVNProxy19 { get { return sharpSVNProxy19; } }

        /// <summary>
        /// Only stored and returned through SvnVersionChecked; nothing in this class reads it.
        /// </summary>
        bool svnVersionChecked;

        /// <summary>
        /// Per instance, so the foreground and background instances guard their own re-entrancy
        /// independently.
        /// </summary>
        bool gettingInfoLoopDetect = false;
        Dictionary<string, ICredentialsHolder> cachedCredentials = new Dictionary<string, ICredentialsHolder>();

        /// <summary>
        /// AssemblyResolve is hooked before the proxies load because each proxy DLL references
        /// SharpSvn, which is not beside this assembly and must be found by LoadFromSVNFolder. If a
        /// proxy DLL is missing, loading throws inside the type initializer and SVNProxy cannot be
        /// used afterwards.
        /// </summary>
        static SVNProxy()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.AssemblyResolve += new ResolveEventHandler(LoadFromSVNFolder);

            sharpSVNProxy17 = GetSharpSVNProxy("1.7");
            sharpSVNProxy18 = GetSharpSVNProxy("1.8");
            sharpSVNProxy19 = GetSharpSVNProxy("1.9");
        }
        static Assembly LoadFromSVNFolder(object sender, ResolveEventArgs args)
        {
            // Cheap substring test on the full display name; the exact simple-name check below
            // confirms the match.
            if (args.Name.IndexOf("SharpSvn,") >= 0 || args.Name.IndexOf("SharpSvn.UI,") >= 0)
            {
                AssemblyName asmName = new AssemblyName(args.Name);
                if (asmName.Name == "SharpSvn" || asmName.Name == "SharpSvn.UI")
                {
                    // 32bit: "x86"; 64bit: "x64"
                    string bitness = IntPtr.Size == 4 ? "x86" : "x64";
                    string svnVersion = string.Empty;
                    // The specific version string would be something like: 'Version=1.8.5.9'
                    if (args.Name.IndexOf("Version=1.7") >= 0)
                        svnVersion = "1.7." + bitness;
                    else if (args.Name.IndexOf("Version=1.8") >= 0)
                        svnVersion = "1.8." + bitness;
                    else if (args.Name.IndexOf("Version=1.9") >= 0)
                        svnVersion = "1.9." + bitness;

                    string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Subfolder name is '<major.minor>.<bitness>', for example '1.7.x86', holding
                    // the SharpSvn DLLs for that client line.
                    string fileName = Path.Combine(folder, svnVersion + "\\" + asmName.Name + ".dll");
                    if (File.Exists(fileName))
                        return Assembly.LoadFile(fileName);
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the proxy DLL whose name ends in '.&lt;version&gt;.&lt;bitness&gt;.dll', for
        /// example '.1.9.x86.dll' in a 32-bit process, and creates its SharpSVNProxy type through
        /// the parameterless constructor. The 'as' cast yields null if the type does not implement
        /// ISharpSVNProxy; a missing file or type throws.
        /// </summary>
        static ISharpSVNProxy GetSharpSVNProxy(string sharpSvnVersion)
        {
            // We load the SharpSVN dll(s) from a subfolder (containing the version of SVN clients as part of subfolder's name).
            // After that, we load another dll (based on the CPU architecture - 32/64 bit) for Proxy, which resolves the issue
            // that there will be many reference assembly loadings in MelnotroLocal.dll if SharpSVN.dll is referenced from main dll
            // which is used to run on background thread. This may cause the GUI breakdown/malfunction with a short delay.
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // For Melnotro.Vcs.SVN.Unicode.SharpSVNProxy.1.7.dll file (32bit): SharpSVNProxy.1.7.x86.dll; 64bit: SharpSVNProxy.1.7.x64.dll
            string proxyBitness = IntPtr.Size == 4 ? "x86" : "x64";
            string proxyDllPath = Path.Combine(folder, "Melnotro.Vcs.SVN.Unicode.SharpSVNProxy." + sharpSvnVersion + "." + proxyBitness + ".dll");
            Assembly dll = Assembly.LoadFrom(proxyDllPath);
            Type type = dll.GetType("Melnotro.Vcs.SVN.Unicode.SharpSVNProxy");
            return type.GetConstructor(Type.EmptyTypes).Invoke(null) as ISharpSVNProxy;
        }

        /// <summary>
        /// Read from preferences on every call, so a changed setting takes effect at once.
        /// </summary>
        bool GetDebugToOutput()
        {
            return SVNPreferences.GetInstance().DebugToOutput;
        }

        /// <summary>
        /// Walks relativePath one segment at a time, extending both the local working-copy path and
        /// the repository subdirectory, and handles each folder not yet under version control. For
        /// such a folder it first tries a checkout of the matching repository folder; only if that
        /// fails does it add the folder and record it in both lists. Stops at the first failed add,
        /// and any exception also yields false. Example: 'a/b' checks '&lt;root&gt;\a' and then
        /// '&lt;root&gt;\a\b'.
        /// </summary>
        bool AddAllDirectories(SVNConnectionString connectionString, string relativePath, List<string> filesAndDirectoriesToCommit, List<string> directoriesToRevert)
        {
            bool result = true;

            // May fill in the connection details from the working copy first, because the
            // per-folder URLs below are built from them.
            GetInfoOnWorkingCopyIfNeeded(connectionString);

            SVNConnectionString connectionStringForDirectory = new SVNConnectionString();
            // Works on a copy so the caller's connection string keeps its original paths while
            // this one is extended segment by segment.
            connectionStringForDirectory.ImportFrom_Copy(connectionString);

            try
            {
                // Normalises to back slashes so both slash styles split into the same segments.
                string[] relativePathParts = SVNUtil.SlashesToBackSlashes(relativePath).Split('\\');

                foreach (string relativePathPart in relativePathParts)
                {
                    connectionStringForDirectory.WorkingCopyFullPath = SVNUtil.AppendSubDirectory(connectionStringForDirectory.WorkingCopyFullPath, relativePathPart, '\\');
                    connectionStringForDirectory.SubDirectoryInRepository = SVNUtil.AppendSubDirectory(connectionStringForDirectory.SubDirectoryInRepository, relativePathPart, '/');
                    if (!IsInRepository(connectionStringForDirectory, connectionStringForDirectory.WorkingCopyFullPath))
                    {
                        // A successful checkout means the folder already exists in the repository
                        // and is now a working copy, so it needs no add or commit; errors are not
                        // shown because a failure here just leads to the add.
                        if (Checkout(connectionStringForDirectory, false, false))
                            continue;

                        result = connectionString.SharpSVNProxy.Add(connectionStringForDirectory.WorkingCopyFullPath, true, false, out _);
                        if (result)
                        {
                            // The folder is also recorded for revert so callers can remove its
                            // administrative folder if a later step fails.
                            filesAndDirectoriesToCommit.Add(connectionStringForDirectory.WorkingCopyFullPath);
                            directoriesToRevert.Add(connectionStringForDirectory.WorkingCopyFullPath);
                        }
                        else
                            break;
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates the repository at settings.Folder through the 1.8 proxy, whichever client line a
        /// connection uses; returns '' on success or the proxy's reply.
        /// </summary>
        string DoCreateRepository(CreateRepositorySettings settings)
        {
            string reply;
            // Create repository; no user name, password is required in case of local folder
            bool result = sharpSVNProxy18.CreateRepository(settings.Folder, out reply);
            if (!result) return reply;
            return string.Empty;
        }

        /// <summary>
        /// Schedules one file for addition and records it for the later commit; on failure it shows
        /// the reply and returns afrFailed, the only other result it produces.
        /// </summary>
        AddedFileReturn AddFile(SVNConnectionString connectionString, string fileName, List<string> filesAndDirectoriesToCommit, out string reply)
        {
            AddedFileReturn result = AddedFileReturn.afrFailed;
            if (connectionString.SharpSVNProxy.Add(fileName, false, true, out reply))
            {
                result = AddedFileReturn.afrSuccess;
                filesAndDirectoriesToCommit.Add(fileName);
            }
            else
                Utils.ShowError(reply, "SVN Error");

            return result;
        }

        /// <summary>
        /// Makes sure localFolderFullPath is a working copy by adding every missing folder from the
        /// working-copy root down to it, but commits nothing; added paths go into the caller's
        /// lists. Returns true at once when the folder is already under version control.
        /// </summary>
        bool LinkLocalFolderNoCommit(SVNConnectionString connectionString, string localFolderFullPath, List<string> filesAndDirectoriesToCommit, List<string> directoriesToRevert)
        {
            bool result = IsInRepository(connectionString, localFolderFullPath);
            if (!result)
            {
                // Before Melnotro 13.3, the path came from VCS manager as back slashes, and 
                // the old code worked. The old code attempted to subtract the paths and 
                // that ended up returning empty, however, it ended up working because the 
                // old code (of this function) used to transformed the path to a relative path and
                // then use the private overload to recursively add the folders and map the 
                // folders hierarchy to the repository.
                // Starting with 13.3 though, we get the paths from the VCS manager as forward 
                // slashes. This means that subtracting the paths does not yield empty anymore.
                // Instead, we get the relative path itself, which using the old code, would 
                // then result in adding dual/dual/dual_copy_4 ... The path with the back 
                // slashes does not yield the same result and mishandles the "ProjectA\Project_Root"
                // logic. We deal with that by converting the path to that format first and 
                // recursion is used to ensure the local folder is mapped in the repository, 
                // but the folder structure is not duplicated as in 'dual/dual/dual_copy_4'.
                string relativePath = SVNUtil.BackSlashesToSlashes(SVNUtil.ExtractRelativePath(SVNUtil.IncludeTrailingPathDelimiter(connectionString.WorkingCopyFullPath),
                    SVNUtil.IncludeTrailingPathDelimiter(localFolderFullPath)));

                string url = connectionString.ExportTo_URL(""); // do not include credentials
                string decodedUrl = SVNUtil.URLDecode(url);
                SVNUtil.AppendSubDirectory(decodedUrl, relativePath, '/');
                // relativePath uses forward slashes here; AddAllDirectories converts them back
                // before splitting.
                result = AddAllDirectories(connectionString, relativePath, filesAndDirectoriesToCommit, directoriesToRevert);
            }
            return result;
        }

        /// <summary>
        /// Adds the folders lying between the working-copy root and directoryFullPath. Returns true
        /// without doing anything when the directory is the root itself, and false when the
        /// relative path contains '..'.
        /// </summary>
        bool AddSubDirectory(SVNConnectionString connectionString, string directoryFullPath, List<string> filesAndDirectoriesToCommit, List<string> directoriesToRevert)
        {
            string relativePath = SVNUtil.ExtractRelativePath(SVNUtil.IncludeTrailingPathDelimiter(connectionString.WorkingCopyFullPath), SVNUtil.IncludeTrailingPathDelimiter(directoryFullPath));

            // Ignore the case when the directoryFullPath=/ALT_Working_Copy (noting it was missing the config.vcs vault folder)
            if (relativePath == string.Empty || SVNUtil.SameText(SVNUtil.IncludeTrailingPathDelimiter(connectionString.WorkingCopyFullPath), SVNUtil.IncludeTrailingPathDelimiter(directoryFullPath)))
                return true;

            if (relativePath.IndexOf("..") >= 0) // AD15 addsubdirectory sends redunant +'..'?        
                return false;

            return AddAllDirectories(connectionString, relativePath, filesAndDirectoriesToCommit, directoriesToRevert);
        }

        /// <summary>
        /// Commits exactly the listed paths with the connection's credentials; Commit shows any
        /// error, and success means it returned an empty reply.
        /// </summary>
        bool CommitAdded(SVNConnectionString connectionString, string comment, List<string> filesAndDirectoriesToCommit, out string reply)
        {
            IVcsFileNames fileNames = new VcsFileNames();
            foreach (string fileName in filesAndDirectoriesToCommit)
                fileNames.Add(fileName);
            reply = Commit(connectionString, comment, fileNames, true);
            return reply == string.Empty;
        }

        /// <summary>
        /// Reverts the listed paths, which undoes their scheduled add; returns true only when
        /// Revert returned an empty reply, and Revert shows any error itself.
        /// </summary>
        bool RevertAdded(SVNConnectionString connectionString, string comment, List<string> filesAndDirectoriesToCommit)
        {
            IVcsFileNames fileNames = new VcsFileNames();
            foreach (string fileName in filesAndDirectoriesToCommit)
                fileNames.Add(fileName);
            return Revert(connectionString, fileNames) == string.Empty;
        }

        /// <summary>
        /// Protected so that instances are created only through GetInstance.
        /// </summary>
        protected SVNProxy()
        {
        }

        /// <summary>
        /// Lazily creates the instance for the requested slot. Every non-null thread shares the
        /// single background instance; the thread object itself is not stored.
        /// </summary>
        public static SVNProxy GetInstance(IVcsBackgroundThread thread = null)
        {
            SVNProxy inst = (thread == null) ? instance : backgroundInstance;
            if (inst == null)
            {
                inst = new SVNProxy();
                if (thread == null)
                    instance = inst;
                else
                    backgroundInstance = inst;
            }

            return inst;
        }
        /// <summary>
        /// Delegates to the proxy that the connection string selects.
        /// </summary>
        public bool IsInRepository(SVNConnectionString connectionString, string localFolderFullPath)
        {
            return connectionString.SharpSVNProxy.IsInRepository(localFolderFullPath);
        }

        /// <summary>
        /// A successful listing of the connection's URL counts as proof that the repository is
        /// reachable.
        /// </summary>
        public bool CheckRepository(SVNConnectionString connectionString, SvnRunFlags flags)
        {
            return connectionString.SharpSVNProxy.GetList(connectionString.ExportTo_URL(""), false, out _) != null;
        }

        /// <summary>
        /// Tries a listing first, then falls back to the proxy's CheckRepository with the stored
        /// user name and password; reply holds the message from the last attempt made.
        /// </summary>
        public bool CheckRepositoryWithReply(SVNConnectionString connectionString, SvnRunFlags flags, out string reply)
        {
            return connectionString.SharpSVNProxy.GetList(connectionString.ExportTo_URL(""), false, out reply) != null ||
                   connectionString.SharpSVNProxy.CheckRepository(connectionString.UserName,
                                                                  connectionString.Password,
                                                                  connectionString.ExportTo_URL(""),
                                                                  out reply);
        }

        /// <summary>
        /// Same two-step check as CheckRepositoryWithReply, but it shows the last reply in an error
        /// box when both attempts fail.
        /// </summary>
        public bool CheckRepositoryShowError(SVNConnectionString connectionString, ErrorSet errorIgnore = null)
        {
            string reply;
            bool result = connectionString.SharpSVNProxy.GetList(connectionString.ExportTo_URL(""), false, out reply) != null;
            if (!result)
                result = connectionString.SharpSVNProxy.CheckRepository(connectionString.UserName, connectionString.Password, connectionString.ExportTo_URL(""), out reply);

            if (!result)
                Utils.ShowError(reply, "SVN Error");

            return result;
        }

        /// <summary>
        /// Always reports false; no project is opened here.
        /// </summary>
        public bool OpenProject(SVNConnectionString connectionString)
        {
            return false;
        }

        public void CloseProject(SVNConnectionString connectionString)
        {
        }

        /// <summary>
        /// Checks out the connection's repository into its working-copy path; showDialog is passed
        /// through to the proxy, and errors are shown only when logError is set.
        /// </summary>
        public bool Checkout(SVNConnectionString connectionString, bool logError, bool showDialog)
        {
            string reply;
            bool bSuccess = connectionString.SharpSVNProxy.Checkout(connectionString.ExportTo_FullConnectionString(false), connectionString.WorkingCopyFullPath, showDialog, out reply);
            if (logError && !bSuccess)
                Utils.ShowError(reply, "SVN Error");
            return bSuccess;
        }

        /// <summary>
        /// Exports one file's repository URL into the working-copy folder and shows any error.
        /// </summary>
        public bool Download(SVNConnectionString connectionString, string fileName)
        {
            string reply;
            bool bSuccess = connectionString.SharpSVNProxy.Export(connectionString.ExportTo_URL(fileName), connectionString.WorkingCopyFullPath, out reply);
            if (!bSuccess)
                Utils.ShowError(reply, "SVN Error");
            return bSuccess;
        }
        /// <summary>
        /// Checkout with errors shown and no dialog.
        /// </summary>
        public bool ShallowCheckOut(SVNConnectionString connectionString)
        {
            return Checkout(connectionString, true, false);
        }

        /// <summary>
        /// Creates the connection's repository folder, then adds and commits every file found
        /// recursively under directory through AddFiles. Returns '' on success, or the reply of the
        /// first failing step.
        /// </summary>
        public string Import(SVNConnectionString connectionString, string directory, string comment)
        {
            string reply;
            if (!connectionString.SharpSVNProxy.CreateDirectory(connectionString.ExportTo_URL(""), comment, out reply))
                return reply;

            IVcsFileNames fileNames = new VcsFileNames();
            foreach (string fileName in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                fileNames.Add(fileName);
            return AddFiles(connectionString, comment, fileNames, true);
        }

        /// <summary>
        /// fileName is passed to the proxy unchanged as the export source, unlike Download, which
        /// builds the URL from the connection.
        /// </summary>
        public string Export(SVNConnectionString connectionString, string fileName, string directory)
        {
            string reply;
            bool bSuccess = connectionString.SharpSVNProxy.Export(fileName, directory, out reply);
            if (!bSuccess)
                return reply;

            return string.Empty;
        }

        /// <summary>
        /// Exports the connection's whole URL into directory; returns '' on success, otherwise the
        /// reply, which is shown only when logError is set.
        /// </summary>
        public string ExportFolder(SVNConnectionString connectionString, string directory, bool logError, SvnRunFlags flags)
        {
            string reply;
            bool bSuccess = connectionString.SharpSVNProxy.Export(connectionString.ExportTo_URL(""), directory, out reply);
            if (logError && !bSuccess)
                Utils.ShowError(reply, "SVN Error");
            return bSuccess ? string.Empty : reply;
        }

        /// <summary>
        /// Removes each repository path in order and stops at the first failure, returning the
        /// reply from the last call made; paths removed before the failure stay removed, and an
        /// empty list returns ''.
        /// </summary>
        public string DeleteInRepository(SVNConnectionString connectionString, List<string> repositoryFullPaths, string comment)
        {
            string reply = string.Empty;
            foreach (string repositoryFullPath in repositoryFullPaths)
                if (!connectionString.SharpSVNProxy.RemoveDirectory(repositoryFullPath, comment, out reply))
                    break;
            return reply;
        }

        /// <summary>
        /// Links the working-copy root and each file's folder into version control, schedules each
        /// file for addition, then, if commit is set, commits the new folders and files together.
        /// On any failure everything scheduled is reverted, and the administrative folders created
        /// for linked folders are deleted. Returns the reply from the last proxy step.
        /// </summary>
        public string AddFiles(SVNConnectionString connectionString, string comment, IVcsFileNames fileNames, bool commit = true)
        {
            string reply = string.Empty;
            bool failed = false;
            List<string> filesAndDirectoriesToCommit = new List<string>();
            List<string> filesAndDirectoriesToRevert = new List<string>();
            List<string> folderLinksCreated = new List<string>();

            // The root is linked first so the per-file folder links below start from a working
            // copy.
            failed = !LinkLocalFolderNoCommit(connectionString, connectionString.WorkingCopyFullPath, filesAndDirectoriesToCommit, folderLinksCreated);

            if (!failed)
            {
                for (int fileIndex = 0; fileIndex < fileNames.GetCount(); fileIndex++)
                {
                    string fileName = fileNames.GetItems(fileIndex);
                    failed = !LinkLocalFolderNoCommit(connectionString, Path.GetDirectoryName(fileName), filesAndDirectoriesToCommit, folderLinksCreated);
                    if (failed)
                        break;
                    // AddFile shows its own error, so the loop only needs to stop here.
                    failed = AddFile(connectionString, fileName, filesAndDirectoriesToCommit, out reply) == AddedFileReturn.afrFailed;
                    if (failed)
                        break;
                }
            }

            // Snapshot taken before the commit step, so a revert targets only the paths this call
            // scheduled.
            filesAndDirectoriesToRevert.AddRange(filesAndDirectoriesToCommit);

            if (commit && !failed)
            {
                // Add the validated files to the list to commit
                for (int fileIndex = 0; fileIndex < fileNames.GetCount(); fileIndex++)
                {
                    string fileName = fileNames.GetItems(fileIndex);
                    if (!filesAndDirectoriesToCommit.Contains(fileName))
                        filesAndDirectoriesToCommit.Add(fileName);
                }
                // A single commit carries the new folders and the files, so they reach the
                // repository together.
                failed = !CommitAdded(connectionString, comment, filesAndDirectoriesToCommit, out reply);
            }

            if (failed)
            {
                // Runs whether the add or the commit failed; revert errors are shown by Revert but
                // do not change the returned reply.
                RevertAdded(connectionString, comment, filesAndDirectoriesToRevert);
                RevertFolderLinks(folderLinksCreated);
            }

            return reply;
        }

        /// <summary>
        /// Deletes the '.svn' or '_svn' administrative folder inside each listed folder;
        /// Directory.Delete without recursion throws if such a folder is not empty.
        /// </summary>
        public void RevertFolderLinks(List<string> folderLinks)
        {
            foreach (string folder in folderLinks)
            {
                string dir = Utils.AddSlash(folder, '\\');
                if (System.IO.Directory.Exists(dir + ".svn"))
                    System.IO.Directory.Delete(dir + ".svn");
                if (System.IO.Directory.Exists(dir + "_svn"))
                    System.IO.Directory.Delete(dir + "_svn");
            }
        }

        /// <summary>
        /// Removes files from version control. Each file is first renamed to '&lt;name&gt;.$$$' to
        /// test whether another process holds it; files that cannot be renamed are dropped from
        /// fileNames and reported together. Files locked by you and out of date are updated first,
        /// and skipped if the file is missing afterwards. The finally block renames every remaining
        /// '.$$$' file back and shows the in-use and SVN errors. An empty list returns true.
        /// </summary>
        public bool Remove(SVNConnectionString connectionString, string comment, IVcsFileNames fileNames)
        {
            if (fileNames.GetCount() < 1) return true;

            bool result = false;
            string reply = string.Empty;
            List<string> alreadyInUse = new List<string>();

            IVcsFileNames newFileNames = new VcsFileNames();
            try
            {
                // Runs backwards so that fileNames.Delete(i) does not shift the indexes still to
                // be visited.
                for (int i = fileNames.GetCount() - 1; i >= 0; i--)
                {
                    string fileName = fileNames.GetItems(i);

                    IVcsManager vcsManager = null;
                    // Without a manager the status set is empty, so the update branch below is
                    // skipped.
                    TVCSStatusSet dms;
                    if (SVNUtil.GetVcsManager(ref vcsManager))
                        dms = vcsManager.GetDocumentStatus(fileName);
                    else
                        dms = new TVCSStatusSet();
                    string fileInUse;

                    if (File.Exists(fileName))
                    {
                        fileInUse = fileName + ".$$$";
                        try
                        {
                            // The rename fails while another process keeps the file open, which
                            // serves as the in-use test.
                            File.Move(fileName, fileInUse);
                        }
                        catch
                        {
                            alreadyInUse.Add(fileName);
                            // Removed from the caller's list so the finally block does not look
                            // for a '.$$$' copy of it.
                            fileNames.Delete(i);
                            continue;
                        }
                    }

                    bool addToRemoveSet = true;
                    if (dms.Contains(TVCSStatus.dms_Locked_By_You) && dms.Contains(TVCSStatus.dms_OutOfDateWithRespect))
                    {
                        IVcsFileNames removedFile = new VcsFileNames();
                        removedFile.Add(fileName);
                        // Forced update, so no confirmation prompt appears even for an edited
                        // file.
                        Update(connectionString, removedFile, true);
                        // If the file is missing after the update, it is taken as deleted in the
                        // repository and left out of the delete.
                        if (!File.Exists(fileName))
                        {
                            Utils.ShowInfo(fileName + " was already removed remotely.");
                            addToRemoveSet = false;
                        }
                    }
                    if (addToRemoveSet)
                        newFileNames.Add(fileName);
                }
                // When nothing is left to delete, result stays false with an empty reply, so no
                // SVN error is shown.
                if (newFileNames.GetCount() > 0)
                    result = connectionString.SharpSVNProxy.Delete(newFileNames, out reply);
            }
            finally
            {
                // Put all files back that we were trying to force-remove
                for (int i = 0, count = fileNames.GetCount(); i < count; i++)
                {
                    string fileName = fileNames.GetItems(i);
                    string fileInUse = fileName + ".$$$";
                    if (File.Exists(fileInUse))
                        File.Move(fileInUse, fileName);
                }
                if (alreadyInUse.Count == 1)
                    Utils.ShowError(alreadyInUse[0] + " could not be removed because it is currently in use.");
                else if (alreadyInUse.Count > 1)
                    Utils.ShowError("The following files could not be removed because they are currently in use:\n\n" + string.Join(", ", alreadyInUse));

                if (!result && reply != string.Empty)
                    Utils.ShowError(reply, "SVN Error");
            }

            return result;
        }

        // localFolderFullPath must be relative to the parent of the road map
        // localFolderFullPath = the folder linked as a road map
        public bool LinkLocalFolder(SVNConnectionString connectionString, string localFolderFullPath)
        {
            // Links and then commits in one step; if linking or the commit fails, the scheduled
            // paths are reverted and false is returned.
            List<string> folderLinksCreated = new List<string>();
            List<string> filesAndDirectoriesToCommit = new List<string>();
            bool result = LinkLocalFolderNoCommit(connectionString, localFolderFullPath, filesAndDirectoriesToCommit, folderLinksCreated);

            // The commit runs only when linking succeeded; Commit shows its own errors.
            if (!(result && CommitAdded(connectionString, string.Empty, filesAndDirectoriesToCommit, out _)))
            {
                RevertAdded(connectionString, string.Empty, filesAndDirectoriesToCommit);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns '' on success, or else the proxy's reply, which is shown first unless showError
        /// is false.
        /// </summary>
        public string Commit(SVNConnectionString connectionString, string comment, IVcsFileNames fileNames, bool showError = true)
        {
            string reply = string.Empty;
            bool result = connectionString.SharpSVNProxy.Commit(fileNames, comment, connectionString.UserName, connectionString.Password, out reply);
            if (!result)
            {
                if (showError)
                    Utils.ShowError(reply, "SVN Error");
                return reply;
            }

            return String.Empty;
        }

        /// <summary>
        /// Before updating, asks about each file that you have locked and edited: Yes deletes the
        /// local copy so the update fetches the repository version, No drops the file from
        /// fileNames, and Cancel returns false without touching anything. force answers Yes for
        /// every such file. Files without a version-control manager get an empty status and are
        /// updated as they are.
        /// </summary>
        public bool Update(SVNConnectionString connectionString, IVcsFileNames fileNames, bool force, bool showError = true)
        {
            List<string> fileNamesToDelete = new List<string>();
            // Runs backwards so that fileNames.Delete(i) keeps the remaining indexes valid.
            for (int i = fileNames.GetCount() - 1; i >= 0; i--)
            {
                string fileName = fileNames.GetItems(i);

                IVcsManager vcsManager = null;
                TVCSStatusSet dms;
                if (SVNUtil.GetVcsManager(ref vcsManager))
                    dms = vcsManager.GetDocumentStatus(fileName);
                else
                    dms = new TVCSStatusSet();

                if (dms.Contains(TVCSStatus.dms_Locked_By_You) && dms.Contains(TVCSStatus.dms_Edited))
                {
                    DialogResult dialogResult;
                    if (force)
                        dialogResult = DialogResult.Yes;
                    else
                        dialogResult = SVNUtil.ConfirmNoYesCancel("File: " + fileName + " has changed.\nContinuing with the checkout may result in loss of changes.\n\nCheck this file out anyway?");
                    switch (dialogResult)
                    {
                        case DialogResult.Yes:
                            fileNamesToDelete.Add(fileName);
                            break;
                        case DialogResult.No:
                            fileNames.Delete(i);
                            break;
                        case DialogResult.Cancel:
                            return false;
                    }
                }
            }
            // Deletions wait until every file has been answered, so a Cancel leaves all files
            // intact.
            foreach (string fileName in fileNamesToDelete)
                File.Delete(fileName);
            string reply;
            bool result = connectionString.SharpSVNProxy.Update(fileNames, out reply);
            if (!result)
            {
                if (showError)
                    Utils.ShowError(reply, "SVN Error");
            }
            return result;
        }

        /// <summary>
        /// Updates the files first, then marks each one resolved in order, stopping and showing the
        /// error at the first failure.
        /// </summary>
        public bool Resolve(SVNConnectionString connectionString, IVcsFileNames fileNames)
        {
            string reply;
            bool result;
            result = connectionString.SharpSVNProxy.Update(fileNames, out reply);
            if (!result)
            {
                Utils.ShowError(reply, "SVN Error");
                return result;
            }
            for (int i = 0, count = fileNames.GetCount(); i < count; i++)
            {
                result = connectionString.SharpSVNProxy.Resolve(fileNames.GetItems(i), out reply);
                if (!result)
                {
                    Utils.ShowError(reply, "SVN Error");
                    break;
                }
            }

            return result;
        }

        public string Move(SVNConnectionString connectionString, string source, string destination, bool showError = true)
        {
            string reply;
            bool result = connectionString.SharpSVNProxy.Move(source, destination, out reply);
            if (result)
                return string.Empty;

            if (showError)
                Utils.ShowError(reply, "SVN Error");
            return reply;
        }

        /// <summary>
        /// Updates the whole working copy in one call and shows any error.
        /// </summary>
        public bool BringToDate(SVNConnectionString connectionString)
        {
            string reply;
            if (!connectionString.SharpSVNProxy.Update(connectionString.WorkingCopyFullPath, out reply))
            {
                Utils.ShowError(reply, "SVN Error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the proxy's info for fileName; its reply is discarded and no error is shown.
        /// </summary>
        public bool Info(SVNConnectionString connectionString, string fileName, IVcsBackgroundThread thread, out string uri, out string repositoryRoot, out string repositoryGuid, out string revision)
        {
            return connectionString.SharpSVNProxy.GetInfo(fileName, out uri, out repositoryRoot, out repositoryGuid, out revision, out _);
        }

        /// <summary>
        /// Returns only the proxy's reply; callers treat a non-empty reply as a failed lock.
        /// </summary>
        private string DoLock(SVNConnectionString connectionString, IVcsFileNames fileNames, string comment, bool forceLock = false)
        {
            string reply;
            connectionString.SharpSVNProxy.Lock(fileNames, comment, forceLock, out reply);

            return reply;
        }

        /// <summary>
        /// After the host refreshes its statuses, collects the files marked out of date, updates
        /// them with prompting, and locks just those files again. Returns the original reply
        /// unchanged when there is no manager, no out-of-date file, or the update fails; otherwise
        /// it returns the new lock reply, shown when it is not empty.
        /// </summary>
        private string HandleOutOfDateFiles(SVNConnectionString connectionString, IVcsFileNames fileNames, string comment, string reply)
        {
            string result = reply;

            IVcsManager vcsManager = null;
            if (!SVNUtil.GetVcsManager(ref vcsManager))
                return result;

            vcsManager.Refresh(fileNames);

            IVcsFileNames outOfDateFiles = new VcsFileNames();
            for (int i = 0, count = fileNames.GetCount(); i < count; i++)
            {
                TVCSStatusSet statusSet = vcsManager.GetDocumentStatus(fileNames.GetItems(i));
                if (statusSet.Contains(TVCSStatus.dms_OutOfDateWithRespect))
                    outOfDateFiles.Add(fileNames.GetItems(i));
            }

            if (outOfDateFiles.GetCount() == 0)
                return result;

            if (!Update(connectionString, outOfDateFiles, false))
                return result;

            result = DoLock(connectionString, outOfDateFiles, comment);

            if (result != string.Empty)
                Utils.ShowError(result, "SVN Error");

            return result;
        }

        /// <summary>
        /// Tries a normal lock first. A reply containing 'Lock failed: newer version of' offers an
        /// update and retry; any other non-empty reply offers to force the lock. Declining keeps
        /// the first reply, so callers still see a failure.
        /// </summary>
        public string Lock(SVNConnectionString connectionString, IVcsFileNames fileNames, string comment)
        {
            string reply = DoLock(connectionString, fileNames, comment, false);

            if (reply != string.Empty)
            {
                if (reply.IndexOf("Lock failed: newer version of") >= 0)
                {
                    if (Utils.ConfirmNoYes(reply + "\nWould you like to perform an update and try again?"))
                        reply = HandleOutOfDateFiles(connectionString, fileNames, comment, reply);
                }
                else
                {
                    if (Utils.ConfirmNoYes(reply + "\nForce the lock?"))
                    {
                        reply = DoLock(connectionString, fileNames, comment, true);
                        if (reply != string.Empty)
                            Utils.ShowError(reply, "SVN Error");
                    }
                }
            }

            return reply;
        }

        /// <summary>
        /// Unlocks normally; a failure, or a success whose reply contains 'warning', offers a
        /// forced unlock. A success with only a warning still returns '' if the user declines.
        /// </summary>
        public string Unlock(SVNConnectionString connectionString, IVcsFileNames fileNames)
        {
            string result = string.Empty;
            string reply;
            bool bShowError = false;
            if (connectionString.SharpSVNProxy.Unlock(fileNames, false, out reply))
            {
                if (reply.IndexOf("warning") >= 0)
                    bShowError = true;
                result = string.Empty;
            }
            else
            {
                result = reply;
                bShowError = true;
            }

            if (bShowError && Utils.ConfirmNoYes(reply + "\nForce the unlock?"))
            {
                if (connectionString.SharpSVNProxy.Unlock(fileNames, true, out reply))
                    result = string.Empty;
                else
                {
                    result = reply;
                    Utils.ShowError(reply, "SVN Error");
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false, with logItems possibly still null, when url is not a valid absolute URI
        /// or the proxy throws.
        /// </summary>
        public bool Log(SVNConnectionString connectionString, string url, IVcsBackgroundThread thread, out Collection<LogItem> logItems)
        {
            logItems = null;
            try
            {
                return connectionString.SharpSVNProxy.GetLog(new Uri(url), out logItems, out _);
            }
            catch
            {
                return false;
            }
        }

        public TVCSStatusSet GetStatus(SVNConnectionString connectionString, string fileName, IVcsBackgroundThread thread, IVcsProject vcsProject)
        {
            return connectionString.SharpSVNProxy.GetStatus(fileName);
        }

        /// <summary>
        /// Reports an empty status for the directory and for each file directly inside it to the
        /// background thread, without asking the proxy file by file. Does nothing without a thread
        /// or when the directory is missing.
        /// </summary>
        void NegativelyCacheAllFilesInDirectory(string fileDirectory, IVcsBackgroundThread thread, IVcsProject vcsProject)
        {
            if (!Directory.Exists(fileDirectory))
                return;

            if (thread == null)
                return;

            thread.ReportStatus(vcsProject, fileDirectory, new TVCSStatusSet());

            fileDirectory = Utils.AddSlash(fileDirectory, Path.DirectorySeparatorChar);
            // GetFiles lists files only, not subfolders, so the name filters below skip only files
            // with those names.
            string[] files = System.IO.Directory.GetFiles(fileDirectory);

            foreach (string filePathName in files)
            {
                string fileName = Path.GetFileName(filePathName);
                if (fileName != ".." &&
                    fileName != "." &&
                    fileName != ".svn" &&
                    fileName != "_svn")
                {
                    thread.ReportStatus(vcsProject, fileDirectory + fileName, new TVCSStatusSet());
                }
            }
        }

        /// <summary>
        /// Returns an empty set for a bare file name, and for a file whose folder is not a working
        /// copy, after reporting that folder's files as empty. Otherwise the proxy fetches the
        /// status and can report through the given thread and project.
        /// </summary>
        public TVCSStatusSet GetStatusWithPrefetch(SVNConnectionString connectionString, string fileName, IVcsBackgroundThread thread, IVcsProject vcsProject)
        {
            TVCSStatusSet statusSet = new TVCSStatusSet();

            string pathToFile = Path.GetDirectoryName(fileName);
            if (pathToFile == string.Empty)
                return statusSet;

            if (!IsInRepository(connectionString, pathToFile))
            {
                NegativelyCacheAllFilesInDirectory(pathToFile, thread, vcsProject);
                return statusSet;
            }

            statusSet = connectionString.SharpSVNProxy.GetStatusWithPrefetch(thread, vcsProject, fileName);
            return statusSet;
        }

        public string[] GetStatusString(SVNConnectionString connectionString, string fileName)
        {
            return connectionString.SharpSVNProxy.GetStatusString(fileName);
        }

        /// <summary>
        /// Builds the file's repository location from the host's mapping of its folder plus the
        /// file name, then writes that revision to revisionFileName. Int32.Parse throws for a
        /// non-numeric revision such as 'HEAD'.
        /// </summary>
        public bool ExtractRevision(SVNConnectionString connectionString, string fileName, string revision, string revisionFileName, IVcsProject vcsProject)
        {
            IVcsManager vcsManager = null;
            if (!SVNUtil.GetVcsManager(ref vcsManager))
                return false;
            string repositoryLocation = vcsManager.GetLocationInRepository(vcsProject, Path.GetDirectoryName(fileName)) + '/' + Path.GetFileName(fileName);

            return connectionString.SharpSVNProxy.ExtractRevision(repositoryLocation, Int32.Parse(revision), revisionFileName);
        }

        /// <summary>
        /// Creates the connection's URL as a repository folder with a fixed log message; returns ''
        /// or the reply.
        /// </summary>
        public string CreateModule(SVNConnectionString connectionString)
        {
            string reply;
            bool result = connectionString.SharpSVNProxy.CreateDirectory(connectionString.ExportTo_URL(""), "Folder created", out reply);
            if (!result)
                return reply;

            return string.Empty;
        }

        /// <summary>
        /// Removes the connection's URL folder with a fixed log message; returns '' or the reply.
        /// </summary>
        public string DeleteModule(SVNConnectionString connectionString)
        {
            string reply;
            bool result = connectionString.SharpSVNProxy.RemoveDirectory(connectionString.ExportTo_URL(""), "Folder deleted", out reply);
            if (!result)
                return reply;

            return string.Empty;
        }

        /// <summary>
        /// modulePath is appended to the URL as it is; the result is the proxy's listing.
        /// </summary>
        public IVcsFileNames GetModuleList(SVNConnectionString connectionString, string modulePath)
        {
            return connectionString.SharpSVNProxy.GetList(connectionString.ExportTo_URL("") + modulePath, false, out _);
        }

        public bool DecodeRepositoryInfo(string info, ref string method, ref string userName, ref string password, ref string port, ref string path)
        {
            method = "file";
            path = string.Empty;
            userName = string.Empty;
            password = string.Empty;
            port = string.Empty;

            if (string.IsNullOrEmpty(info))
                return true;

            int p = info.IndexOf(':');
            if (p < 0)
            {
                path = info;
                return true;
            }

            method = info.Substring(0, p);

            if (SVNUtil.SameText(method, "file"))
            {
                path = info.Substring(p + 1);

                // Added For AD09->AD06
                if (path.StartsWith("///"))
                    path = path.Substring(Path.DirectorySeparatorChar == '/' ? 2 : 3);
            }
            else
            {
                // Skips the '://' that follows the method.
                path = info.Substring(p + 3);

                // The last '@' is used, so an '@' inside the password stays in the id part.
                p = path.LastIndexOf("@");
                if (p >= 0)
                {
                    string id = path.Substring(0, p);
                    path = path.Substring(p + 1);

                    p = id.IndexOf(':');
                    // Empty strings are valid data (e.g. svn+ssh, when running a tunnel with SSH)
                    if (p >= 0)
                    {
                        userName = id.Substring(0, p);
                        password = id.Substring(p + 1);
                    }
                    else
                    {
                        userName = id;
                        password = string.Empty;
                    }
                }

                p = path.IndexOf(':');
                int p2 = path.IndexOf('/');
                // A port is taken only when a ':' comes before the first '/'; with no '/' (p2 is
                // -1), no port is parsed.
                if (p > 0 && p < p2)
                {
                    port = path.Substring(p + 1, p2 - p - 1);
                    path = path.Substring(0, p) + path.Substring(p2);
                }
            }

            path = SVNUtil.SlashesToBackSlashes(path);

            return true;
        }

        public string EncodeRepositoryInfo(string method, string userName, string password, string port, string path)
        {
            if (SVNUtil.SameText(method, "file"))
            {
                if (string.IsNullOrEmpty(path))
                    return string.Empty;

                // New Condition fixes Limited CD Open Local Folder Project
                if (path.StartsWith("\\"))
                    return "file:" + (Path.DirectorySeparatorChar == '/' ? "//" : "") + SVNUtil.BackSlashesToSlashes(path);
                else
                    return "file:///" + SVNUtil.BackSlashesToSlashes(path);
            }
            else
            {
                if (!string.IsNullOrEmpty(method))
                {
                    string result = SVNUtil.BackSlashesToSlashes(path);

                    if (!string.IsNullOrEmpty(port))
                    {
                        // The port goes after the host, before the first '/'; a path with no '/'
                        // gets the port appended at the end.
                        int p = result.IndexOf('/');
                        if (p > 0)
                            result = result.Substring(0, p) + ":" + port + result.Substring(p);
                        else
                            result += ':' + port;
                    }

                    if (!string.IsNullOrEmpty(userName))
                    {
                        if (!string.IsNullOrEmpty(password))
                            result = string.Format("{0}:{1}@{2}", userName, password, result);
                        else
                            result = string.Format("{0}@{1}", userName, result);
                    }

                    result = method + "://" + result;

                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Shows the create-repository form, preset to the address's local repository folder.
        /// Returns (int)DialogResult: Cancel when the form is dismissed, Yes after a successful
        /// creation (repositoryAddress is then rewritten to the chosen folder), or No when creation
        /// fails.
        /// </summary>
        public int CreateRepository(ref string repositoryAddress)
        {
            DialogResult result = DialogResult.Cancel;

            SVNConnectionString connectionString = new SVNConnectionString();
            connectionString.ImportFrom_FullConnectionString(repositoryAddress, "");

            CreateRepositorySettings settings = new CreateRepositorySettings();
            settings.Folder = connectionString.FileRepositoryLocation;
            settings.TypeIsBDB = false;

            SVNCreateRepositoryForm form = new SVNCreateRepositoryForm();
            form.SetStateControls(settings);
            if (form.ShowDialog() == DialogResult.OK)
            {
                form.GetStateControls(settings);
                if (DoCreateRepository(settings) == string.Empty)
                {
                    result = DialogResult.Yes;
                    connectionString.FileRepositoryLocation = settings.Folder;

                    // repository changed, remove username and password
                    repositoryAddress = connectionString.ExportTo_FullConnectionString(false);
                }
                else
                    result = DialogResult.No;
            }

            return (int)result;
        }

        /// <summary>
        /// Same creation without the form; returns '' on success or the error reply.
        /// </summary>
        public string CreateRepositorySilently(string repositoryAddress, bool typeIsBDB)
        {
            SVNConnectionString connectionString = new SVNConnectionString();
            connectionString.ImportFrom_FullConnectionString(repositoryAddress, "");

            CreateRepositorySettings settings = new CreateRepositorySettings();
            settings.Folder = connectionString.FileRepositoryLocation;
            settings.TypeIsBDB = typeIsBDB;

            return DoCreateRepository(settings);
        }

        public bool SelectModule(SVNConnectionString connectionString, ref string module)
        {
            return SVNModuleSelectForm.Run(connectionString, ref module);
        }

        string EscapePlusSigns(string url)
        {
            string svnSsh = string.Empty;
            if (url.StartsWith("svn+ssh:", StringComparison.OrdinalIgnoreCase))
            {
                svnSsh = "svn+ssh:";
                url = url.Substring(8);
            }

            return svnSsh + url.Replace("+", "%2b");
        }

        /// <summary>
        /// When the working-copy root is under version control, reads its URL and repository root
        /// into the connection string after escaping '+'. Shows the reply if the info call fails;
        /// also returns false when the root is not a working copy.
        /// </summary>
        public bool GetInfoOnWorkingCopy(SVNConnectionString connectionString, IVcsBackgroundThread thread = null)
        {
            bool result = false;
            if (IsInRepository(connectionString, SVNUtil.RemoveSlash(connectionString.WorkingCopyFullPath)))
            {
                string uriString;
                string repositoryRoot;
                string repositoryGuid;
                string revision;
                string reply;
                result = connectionString.SharpSVNProxy.GetInfo(connectionString.WorkingCopyFullPath, out uriString, out repositoryRoot, out repositoryGuid, out revision, out reply);
                if (result)
                {
                    uriString = EscapePlusSigns(uriString);
                    repositoryRoot = EscapePlusSigns(repositoryRoot);
                    connectionString.ImportFrom_FullConnectionString(uriString, repositoryRoot);
                }
                else
                    Utils.ShowError(reply, "SVN Error");
            }

            return result;
        }

        // Breaks the recursive loop with a one-way bool, so that re-entrant calls return at once
        public bool GetInfoOnWorkingCopyIfNeeded(SVNConnectionString connectionString)
        {
            bool result = false;
            if (gettingInfoLoopDetect)
                return result;

            gettingInfoLoopDetect = true;

            // Info is looked up only when the connection string lacks it; the result is false when
            // nothing was looked up, even if the connection is already usable.
            if (!connectionString.HasConnectionInfo())
                result = GetInfoOnWorkingCopy(connectionString);

            gettingInfoLoopDetect = false;
            return result;
        }

        /// <summary>
        /// Appends the listed entries to files, which is not cleared first; returns false and adds
        /// nothing when the listing fails.
        /// </summary>
        public bool List(SVNConnectionString connectionString, string repositoryFullPath, List<string> files, bool recursive = false)
        {
            string reply;
            IVcsFileNames tempFiles = connectionString.SharpSVNProxy.GetList(repositoryFullPath, recursive, out reply);
            if (tempFiles != null)
            {
                for (int i = 0, count = tempFiles.GetCount(); i < count; i++)
                    files.Add(tempFiles.GetItems(i));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Cleans each folder in order, stopping and showing the error at the first failure; an
        /// empty list returns true.
        /// </summary>
        public bool CleanUp(SVNConnectionString connectionString, IVcsFileNames folders)
        {
            bool result = true;
            string reply = string.Empty;
            for (int i = 0, count = folders.GetCount(); i < count; i++)
            {
                result = connectionString.SharpSVNProxy.CleanUp(folders.GetItems(i), out reply);
                if (!result)
                {
                    Utils.ShowError(reply, "SVN Error");
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns '' on success, otherwise shows and returns the reply.
        /// </summary>
        public string Delete(SVNConnectionString connectionString, IVcsFileNames fileNames)
        {
            string reply;
            if (connectionString.SharpSVNProxy.Delete(fileNames, out reply))
                return string.Empty;

            Utils.ShowError(reply, "SVN Error");
            return reply;
        }

        /// <summary>
        /// Returns '' on success, otherwise shows and returns the reply; the add-undo paths in this
        /// class rely on this.
        /// </summary>
        public string Revert(SVNConnectionString connectionString, IVcsFileNames fileNames)
        {
            string reply;
            if (connectionString.SharpSVNProxy.Revert(fileNames, out reply))
                return string.Empty;
            
            Utils.ShowError(reply, "SVN Error");
            
            return reply;
        }

        /// <summary>
        /// Kept for callers; this class only stores the value.
        /// </summary>
        public bool SvnVersionChecked
        {
            get { return svnVersionChecked; }
            set { svnVersionChecked = value; }
        }

        /// <summary>
        /// Read again from preferences on each access.
        /// </summary>
        public bool DebugToOutput { get { return GetDebugToOutput(); } }
    }
}
