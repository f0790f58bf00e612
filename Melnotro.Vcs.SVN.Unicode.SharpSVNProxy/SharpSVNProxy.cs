/*
 * Exposes Subversion operations to a COM host by wrapping the SharpSvn library, working on local
 * working-copy paths and repository URLs. Most public methods normalize the path with GetTruePath,
 * create a short-lived SvnClient, show the WinForms wait cursor while it runs and restore the
 * previous cursor in a finally block. Exceptions are caught and turned into a false, 0 or null
 * result, with the message usually returned through an out reply string. Status queries pass
 * SharpSvn status records through ConvertToVcsStatusSet, and GetUri resolves repository URLs even
 * for paths that exist only in the repository. The only state kept between calls is the lazily
 * created ActiveWindow object.
 */
namespace Melnotro.Vcs.SVN.Unicode
{
    #region Using Directive(s)
    using DXP;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    #endregion

    /// <summary>
    /// AutoDual generates a dual COM interface for the class, so COM clients can call its public
    /// methods through early or late binding.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SharpSVNProxy : ISharpSVNProxy
    {
        /// <summary>
        /// Gives an IWin32Window whose handle is whatever window is active when Handle is read, not
        /// a window captured when the object was built.
        /// </summary>
        private class ActiveWindow : IWin32Window
        {
            /// <summary>
            /// Created on the first read of Instance and then reused for the life of the process.
            /// </summary>
            static ActiveWindow instance;

            /// <summary>
            /// Win32 call that returns the active window attached to the calling thread's message
            /// queue, or zero if there is none.
            /// </summary>
            [DllImport("user32.dll")]
            private static extern IntPtr GetActiveWindow();

            /// <summary>
            /// Private so that the only way to get an object is through Instance.
            /// </summary>
            private ActiveWindow()
            {
            }

            public static ActiveWindow Instance
            {
                get
                {
                    // Lazy creation; each later read returns the same object.
                    if (instance == null)
                    {
                        instance = new ActiveWindow();
                    }
                    return instance;
                }
            }

            public IntPtr Handle
            {
                // Queried on every read, so a caller that keeps the object still gets the window
                // that is active now.
                get { return GetActiveWindow(); }
            }
        }

        /// <summary>
        /// Normalizes a local path through SharpSvn so the later SVN calls and comparisons see one
        /// consistent spelling of the path. Null or empty input is returned unchanged, and any
        /// exception from SharpSvn also returns the input unchanged. Callers therefore always get a
        /// string back and never see an exception from this method.
        /// </summary>
        public string GetTruePath(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            try
            {
                return SharpSvn.SvnTools.GetTruePath(filePath, true);
            }
            catch
            {
                // A path SharpSvn cannot resolve is still passed on as given, so the later SVN
                // call reports its own error.
                return filePath;
            }
        }

        /// <summary>
        /// Schedules a file or folder for addition. With recursive false, the depth is Empty and
        /// only the item itself is added, not a folder's contents. forceAdd maps to SharpSvn's
        /// Force flag. Returns SharpSvn's result, or false with the exception message in reply.
        /// </summary>
        public bool Add(string path, bool forceAdd, bool recursive, out string reply)
        {
            path = GetTruePath(path);
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                reply = String.Empty;
                // The cursor is saved before it changes, so the finally block restores whatever
                // the caller had showing, not a default cursor.
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    return svnClient.Add(path,
                        new SharpSvn.SvnAddArgs
                        {
                            Depth = recursive ? SharpSvn.SvnDepth.Infinity : SharpSvn.SvnDepth.Empty,
                            Force = forceAdd,
                        });
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                // Reached only after an exception, because the try block returns directly.
                return false;
            }
        }

        /// <summary>
        /// Checks out a repository URL into checkoutTo. Credential prompts from SharpSvn go to
        /// LoginForm.Login with empty default credentials and the URL as context. With showDialog,
        /// CheckoutForm does all of the work and sets reply. Otherwise a full-depth checkout runs
        /// without a dialog, and svn:externals are not fetched.
        /// </summary>
        public bool Checkout(string svnPath, string checkoutTo, bool showDialog, out string reply)
        {
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                // Registered before the branch, so the dialog path and the direct path both get
                // the same credential handler.
                svnClient.Authentication.UserNamePasswordHandlers += (obj, args) => { LoginForm.Login(args, String.Empty, String.Empty, svnPath); };

                reply = String.Empty;
                if (showDialog)
                {
                    // No wait cursor here; the outcome and reply come entirely from
                    // CheckoutForm.CheckOut.
                    return CheckoutForm.CheckOut(svnClient, svnPath, checkoutTo, out reply);
                }

                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // new Uri throws for a string that is not an absolute URI, for example a bare
                    // local path. The catch below turns that into false with the message in reply.
                    return svnClient.CheckOut(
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
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Updates a batch of files in one SharpSvn call. It first recreates any missing parent
        /// folder that the repository knows about, so an update can bring down files whose folder
        /// was never checked out. Returns the update result, or false with the exception message in
        /// reply.
        /// </summary>
        public bool Update(IVcsFileNames fileNames, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                try
                {
                    // Collects the names exactly as the caller passed them; GetTruePath is used
                    // here only to work out the parent folder.
                    ICollection<string> toBeUpdated = new List<string>();
                    for (int i = 0, count = fileNames.GetCount(); i < count; i++)
                    {
                        string fileName = fileNames.GetItems(i);
                        string directory = System.IO.Path.GetDirectoryName(GetTruePath(fileName));
                        // Example: for C:\wc\new\a.sch where the folder new exists in the
                        // repository but not on disk, GetInfo resolves the URL of new by walking
                        // up to C:\wc, and the folder is created and checked out before the
                        // update.
                        if (!Directory.Exists(directory))
                        {
                            string uri, repositoryRoot, repositoryGuid, revision;
                            // reply is overwritten by GetInfo and then by Checkout, so it holds
                            // the result of the last folder handled, and the update below may
                            // still overwrite it.
                            if (GetInfo(directory, out uri, out repositoryRoot, out repositoryGuid, out revision, out reply))
                            {
                                Directory.CreateDirectory(directory);
                                // Called with showDialog false, so this checkout never opens a
                                // dialog. Its boolean result is not checked, and the file is
                                // queued for update anyway.
                                Checkout(uri, directory, false, out reply);
                            }
                        }

                        toBeUpdated.Add(fileName);
                    }

                    // The wait cursor covers only the update call, not the folder preparation
                    // above.
                    Cursor currentCursor = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    // There is no inner catch, so an exception from Update restores the cursor
                    // first and then reaches the outer catch, which fills reply.
                    try
                    {
                        return svnClient.Update(
                            toBeUpdated,
                            new SharpSvn.SvnUpdateArgs
                            {
                                Depth = SharpSvn.SvnDepth.Infinity,
                            });
                    }
                    finally
                    {
                        Cursor.Current = currentCursor;
                    }
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                return false;
            }
        }

        /// <summary>
        /// Updates one path, including every child if the path is a folder, and returns the update
        /// result. On an exception it returns false with the message in reply.
        /// </summary>
        public bool Update(string path, out string reply)
        {
            reply = String.Empty;
            path = GetTruePath(path);
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    return svnClient.Update(path,
                        new SharpSvn.SvnUpdateArgs
                        {
                            Depth = SharpSvn.SvnDepth.Infinity,
                        });
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Commits exactly the listed paths in one transaction, with comment as the log message. An
        /// empty list returns true without contacting the server. On failure it returns false and
        /// reply holds the outer exception message directly followed by the inner one, with no
        /// separator between them.
        /// </summary>
        public bool Commit(IVcsFileNames fileNames, string comment, string username, string password, out string reply)
        {
            bool bRet = false;
            reply = String.Empty;
            if (fileNames.GetCount() == 0)
            {
                return true;
            }

            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                ICollection<string> toBeCommitted = new List<string>();
                for (int i = 0, count = fileNames.GetCount(); i < count; i++)
                {
                    toBeCommitted.Add(GetTruePath(fileNames.GetItems(i)));
                }

                // Credentials are forced only when both username and password are non-empty.
                // Otherwise SharpSvn's own authentication applies, and no prompt handler is
                // registered here.
                if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                {
                    svnClient.Authentication.ForceCredentials(username, password);
                }

                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Depth Empty commits each listed item alone: a listed folder does not pull in
                    // changes of its children. A null comment becomes an empty log message.
                    bRet = svnClient.Commit(toBeCommitted,
                        new SharpSvn.SvnCommitArgs
                        {
                            Depth = SharpSvn.SvnDepth.Empty,
                            LogMessage = comment == null ? String.Empty : comment,
                        });
                }
                catch (Exception exception)
                {
                    // Inner exceptions may involve useful info
                    reply = exception.Message + (exception.InnerException != null ? exception.InnerException.Message : String.Empty);
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reverts the listed paths with SharpSvn's default revert arguments. Returns SharpSvn's
        /// result, or false with the exception message in reply.
        /// </summary>
        public bool Revert(IVcsFileNames fileNames, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                ICollection<string> toBeReverted = new List<string>();
                for (int i = 0, count = fileNames.GetCount(); i < count; i++)
                {
                    toBeReverted.Add(GetTruePath(fileNames.GetItems(i)));
                }

                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    return svnClient.Revert(toBeReverted);
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Takes repository locks on the listed paths in one call and returns 1 on success or 0 on
        /// failure, as an int rather than a bool. forceLock sets StealLock, which takes over a lock
        /// that someone else holds. A null comment becomes an empty lock comment.
        /// </summary>
        public int Lock(IVcsFileNames fileNames, string comment, bool forceLock, out string reply)
        {
            int bRet = 0;
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                ICollection<string> toBeLocked = new List<string>();
                for (int i = 0, count = fileNames.GetCount(); i < count; i++)
                {
                    toBeLocked.Add(GetTruePath(fileNames.GetItems(i)));
                }

                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    bRet = svnClient.Lock(toBeLocked,
                        new SharpSvn.SvnLockArgs
                        {
                            Comment = comment == null ? String.Empty : comment,
                            StealLock = forceLock,
                        })
                        ? 1 : 0;
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Releases locks on the listed paths. forceUnlock sets BreakLock, which removes a lock
        /// that this working copy does not own. Returns false with the message in reply on an
        /// exception.
        /// </summary>
        public bool Unlock(IVcsFileNames fileNames, bool forceUnlock, out string reply)
        {
            bool bRet = false;
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                ICollection<string> toBeUnlocked = new List<string>();
                for (int i = 0, count = fileNames.GetCount(); i < count; i++)
                {
                    toBeUnlocked.Add(GetTruePath(fileNames.GetItems(i)));
                }

                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    bRet = svnClient.Unlock(toBeUnlocked,
                        new SharpSvn.SvnUnlockArgs
                        {
                            BreakLock = forceUnlock,
                        });
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return bRet;
            }
        }

        /// <summary>
        /// Schedules the listed paths for deletion. Force is always set, so items with local
        /// modifications are deleted as well instead of making the call fail.
        /// </summary>
        public bool Delete(IVcsFileNames fileNames, out string reply)
        {
            bool bRet = false;
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                ICollection<string> toBeDeleted = new List<string>();
                for (int i = 0, count = fileNames.GetCount(); i < count; i++)
                {
                    toBeDeleted.Add(GetTruePath(fileNames.GetItems(i)));
                }

                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    bRet = svnClient.Delete(toBeDeleted,
                        new SharpSvn.SvnDeleteArgs
                        {
                            Force = true,
                        });
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return bRet;
            }

        }

        /// <summary>
        /// Marks a conflicted file as resolved, choosing SvnAccept.Merged so that the current
        /// working file is kept as the resolution. No other conflict choice is offered here.
        /// </summary>
        public bool Resolve(string fileName, out string reply)
        {
            bool bRet = false;
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    bRet = svnClient.Resolve(GetTruePath(fileName), SharpSvn.SvnAccept.Merged);
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return bRet;
            }
        }

        /// <summary>
        /// Writes the content of svnPath at the given revision into the local file extractTo. The
        /// file is created or truncated before the try block, so an error while opening it reaches
        /// the caller. An error while reading from the repository returns false and leaves the file
        /// in place, possibly empty or incomplete.
        /// </summary>
        public bool ExtractRevision(string svnPath, int revision, string extractTo)
        {
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            using (FileStream fstream = new FileStream(extractTo, FileMode.Create, FileAccess.ReadWrite))
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Pins the target to the requested revision number instead of HEAD.
                    SharpSvn.SvnUriTarget target = new SharpSvn.SvnUriTarget(svnPath, revision);
                    return svnClient.Write(target, fstream);
                }
                catch
                {
                    return false;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
            }
        }

        /// <summary>
        /// Returns the status flags of one path. It asks SharpSvn for local and remote status of
        /// that single item and converts the first record. If no record comes back but the
        /// repository still has a URL for a path missing on disk, the path is reported as in the
        /// repository, missing and out of date. Anything else gives an empty set.
        /// </summary>
        public TVCSStatusSet GetStatus(string fileName)
        {
            fileName = GetTruePath(fileName);
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                // SharpSvn.SvnClient::GetStatus uses local status if working copy is available
                Collection<SharpSvn.SvnStatusEventArgs> status;
                // ThrowOnError and ThrowOnWarning are off, so a failed status call gives false
                // here instead of an exception. No try block surrounds it.
                if (svnClient.GetStatus(fileName,
                    new SharpSvn.SvnStatusArgs
                    {
                        Depth = SharpSvn.SvnDepth.Empty,
                        RetrieveAllEntries = true,
                        RetrieveRemoteStatus = true,
                        ThrowOnError = false,
                        ThrowOnWarning = false,
                    }, out status) && status != null && status.Count > 0)
                {
                    return ConvertToVcsStatusSet(status[0]);
                }
                else
                {
                    TVCSStatusSet statusSet = new TVCSStatusSet();
                    string uri;
                    // This lets a file that exists only in the repository, for example one added
                    // by someone else in a folder you have, show as something to fetch instead of
                    // as unknown.
                    if (!File.Exists(fileName) && GetUri(fileName, out uri))
                    {
                        statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                        statusSet.Add(TVCSStatus.VCS_MISSING);
                        statusSet.Add(TVCSStatus.VCS_OUTOFDATE);
                    }
                    return statusSet;
                }
            }
        }

        /// <summary>
        /// Fetches the status of the whole parent folder in one call and reports every entry to the
        /// background thread, so that sibling files are prefetched. The entry that matches fileName
        /// is returned. If that entry is not found, or thread is null, it falls back to GetStatus
        /// for this one file. A path with no parent folder, such as a drive root, returns an empty
        /// set.
        /// </summary>
        public TVCSStatusSet GetStatusWithPrefetch(IVcsBackgroundThread thread, IVcsProject vcsProject, string fileName)
        {
            TVCSStatusSet statusOut = new TVCSStatusSet();
            string path = Path.GetDirectoryName(GetTruePath(fileName));
            if (String.IsNullOrEmpty(path))
            {
                return statusOut;
            }

            bool bFound = false;
            if (thread != null)
            {
                using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
                {
                    Collection<SharpSvn.SvnStatusEventArgs> status;
                    // Depth Children covers the folder itself and its direct entries, but not
                    // deeper levels.
                    SharpSvn.SvnStatusArgs args = new SharpSvn.SvnStatusArgs
                    {
                        Depth = SharpSvn.SvnDepth.Children,
                        RetrieveAllEntries = true,
                        RetrieveRemoteStatus = true,
                        ThrowOnError = false,
                        ThrowOnWarning = false,
                    };

                    // Try to access the repository to update remote state
                    bool ret = svnClient.GetStatus(path, args, out status);
                    // A remote query can fail, for example when the server cannot be reached; the
                    // retry with local status only still lets the local flags be shown.
                    if (!ret)
                    {
                        args.RetrieveRemoteStatus = false;
                        ret = svnClient.GetStatus(path, args, out status);
                    }

                    if (ret && status != null && status.Count > 0)
                    {
                        foreach (SharpSvn.SvnStatusEventArgs svnStatusEventArgs in status)
                        {
                            TVCSStatusSet statSet = ConvertToVcsStatusSet(svnStatusEventArgs);
                            // Entries whose converted set is empty, such as unversioned files, are
                            // not reported to the thread.
                            if (statSet.Count > 0)
                            {
                                string fullPath = svnStatusEventArgs.FullPath;
                                if (svnStatusEventArgs.NodeKind == SharpSvn.SvnNodeKind.Directory)
                                {
                                    // Folder paths get a trailing separator before reporting, for
                                    // example C:\wc\lib becomes C:\wc\lib\, so the receiver can
                                    // tell them apart from files.
                                    fullPath = Utils.AddSlash(fullPath, Path.DirectorySeparatorChar);
                                }
                                IVcsBackgroundThreadHelper.ReportStatus(thread, vcsProject, fullPath, statSet);
                            }

                            // Compares with the fileName as passed, ignoring case. A match takes
                            // its set even when it is empty and prevents the single-file fallback
                            // below.
                            if (fileName.Equals(svnStatusEventArgs.FullPath, StringComparison.OrdinalIgnoreCase))
                            {
                                statusOut = statSet;
                                bFound = true;
                            }
                        }
                    }
                }
            }

            // maybe .Net can't recognize FQPN on network?
            if (!bFound)
            {
                statusOut = GetStatus(fileName);
            }

            return statusOut;
        }

        /// <summary>
        /// Reports whether GetUri can find a repository URL for the path, with the wait cursor
        /// shown because that lookup may contact the server.
        /// </summary>
        public bool IsInRepository(string path)
        {
            Cursor currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                string uri;
                return GetUri(path, out uri);
            }
            finally
            {
                Cursor.Current = currentCursor;
            }
        }

        /// <summary>
        /// Lists a repository URL, one level deep or fully recursive, and returns paths as SharpSvn
        /// reports them. Folder paths get a trailing slash. Returns null when the listing fails, is
        /// empty or throws, with the exception message in reply only for the throwing case.
        /// </summary>
        public IVcsFileNames GetList(string uri, bool recursive, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    Collection<SharpSvn.SvnListEventArgs> list;
                    if (svnClient.GetList(SharpSvn.SvnUriTarget.FromUri(new Uri(uri)),
                        new SharpSvn.SvnListArgs
                        {
                            Depth = recursive ? SharpSvn.SvnDepth.Infinity : SharpSvn.SvnDepth.Children,
                            RetrieveEntries = SharpSvn.SvnDirEntryItems.Kind,
                            RetrieveLocks = false,
                        }, out list) && list != null && list.Count > 0)
                    {
                        VcsFileNames fileNames = new VcsFileNames();
                        for (int i = 0; i < list.Count; i++)
                        {
                            // Example: listing .../trunk may give "" for trunk itself, "lib" for a
                            // folder and "a.txt", which become lib/ and a.txt.
                            if (list[i].Entry.NodeKind == SharpSvn.SvnNodeKind.Directory)
                            {
                                // The entry with an empty path is skipped; it would otherwise
                                // appear as a bare "/".
                                if (list[i].Path != String.Empty)
                                {
                                    fileNames.Add(list[i].Path + "/");
                                }
                            }
                            else
                            {
                                fileNames.Add(list[i].Path);
                            }
                        }

                        return fileNames;
                    }
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return null;
            }
        }

        /// <summary>
        /// Recursively lists every file under a repository URL and leaves folders out. Errors are
        /// not reported: a failed or empty listing, or any exception including an invalid URI,
        /// returns null.
        /// </summary>
        public IVcsFileNames GetFileList(string uri)
        {
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    Collection<SharpSvn.SvnListEventArgs> list;
                    if (svnClient.GetList(SharpSvn.SvnUriTarget.FromUri(new Uri(uri)),
                        new SharpSvn.SvnListArgs
                        {
                            Depth = SharpSvn.SvnDepth.Infinity,
                            RetrieveEntries = SharpSvn.SvnDirEntryItems.Kind,
                            RetrieveLocks = false,
                            ThrowOnError = false,
                            ThrowOnWarning = false,
                        }, out list) && list != null && list.Count > 0)
                    {
                        VcsFileNames fileNames = new VcsFileNames();
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].Entry.NodeKind == SharpSvn.SvnNodeKind.File)
                            {
                                fileNames.Add(list[i].Path);
                            }
                        }
                        return fileNames;
                    }
                }
                catch
                {
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return null;
            }
        }

        /// <summary>
        /// Fills the URL, repository root, repository GUID and revision for a path and returns
        /// true, or returns false with every output left empty. GetUri must find the URL first. The
        /// path's working-copy info is tried next, and then the repository by URL, so paths that
        /// exist only in the repository also succeed.
        /// </summary>
        public bool GetInfo(string fileName, out string uri, out string repositoryRoot, out string repositoryGuid, out string revision, out string reply)
        {
            fileName = GetTruePath(fileName);
            uri = String.Empty;
            repositoryRoot = String.Empty;
            repositoryGuid = String.Empty;
            revision = String.Empty;
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    Collection<SharpSvn.SvnInfoEventArgs> info;
                    // Overwrites uri; if a later step fails, the URL found here can stay in uri
                    // even though the method returns false.
                    if (GetUri(fileName, out uri))
                    {
                        if (svnClient.GetInfo(
                            SharpSvn.SvnTarget.FromString(fileName),
                            new SharpSvn.SvnInfoArgs
                            {
                                Depth = SharpSvn.SvnDepth.Empty,
                                ThrowOnError = false,
                                ThrowOnWarning = false,
                            }, out info) && info != null && info.Count > 0)
                        {
                            uri = info[0].Uri.AbsoluteUri;
                            repositoryRoot = info[0].RepositoryRoot.AbsoluteUri;
                            repositoryGuid = info[0].RepositoryId.ToString();
                            // Revision is returned as its decimal string, for example "1234".
                            revision = info[0].Revision.ToString();
                            return true;
                        }
                        else if (svnClient.GetInfo(
                            SharpSvn.SvnTarget.FromUri(new Uri(uri)),
                            new SharpSvn.SvnInfoArgs
                            {
                                Depth = SharpSvn.SvnDepth.Empty,
                            }, out info) && info != null && info.Count > 0)
                        {
                            uri = info[0].Uri.AbsoluteUri;
                            repositoryRoot = info[0].RepositoryRoot.AbsoluteUri;
                            repositoryGuid = info[0].RepositoryId.ToString();
                            revision = info[0].Revision.ToString();
                            return true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Finds the repository URL of a path, including paths that exist only in the repository.
        /// It first asks the working copy directly. If that fails, it climbs parent folders until
        /// one is a working copy, appends the skipped names to that folder's URL, and checks that
        /// the URL exists on the server. Any exception gives false.
        /// </summary>
        public bool GetUri(string path, out string strUri)
        {
            string truePath = GetTruePath(path);
            strUri = String.Empty;
            // A null or empty path has no URL; this also stops SharpSvn from being called with an
            // empty target.
            if (String.IsNullOrEmpty(truePath))
            {
                return false;
            }

            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                try
                {
                    Collection<SharpSvn.SvnInfoEventArgs> info;
                    if (svnClient.GetInfo(
                        SharpSvn.SvnTarget.FromString(truePath),
                        new SharpSvn.SvnInfoArgs
                        {
                            Depth = SharpSvn.SvnDepth.Empty,
                            ThrowOnError = false,
                            ThrowOnWarning = false,
                        }, out info) && info != null && info.Count > 0)
                    {
                        strUri = info[0].Uri.AbsoluteUri;
                        return true;
                    }

                    // rest builds the relative part of the URL from the file name upward.
                    string dir = Path.GetDirectoryName(truePath);
                    string rest = "/" + Path.GetFileName(truePath);

                    Uri uri = null;
                    // Example: for C:\wc\new\sub\a.txt where only C:\wc is a working copy, rest
                    // grows to /sub/a.txt and then /new/sub/a.txt, and the URL of C:\wc is found.
                    // The loop also ends when GetDirectoryName returns null at the root.
                    while (uri == null && dir != null)
                    {
                        uri = svnClient.GetUriFromWorkingCopy(dir);
                        if (uri == null)
                        {
                            rest = "/" + Path.GetFileName(dir) + rest;
                        }
                        dir = Path.GetDirectoryName(dir);
                    }

                    if (uri != null)
                    {
                        string fullUri = uri.AbsoluteUri + rest;
                        // Returns true only if the repository really has the built URL; the
                        // reported URL comes from the server's answer.
                        if (svnClient.GetInfo(
                            SharpSvn.SvnTarget.FromString(fullUri),
                            new SharpSvn.SvnInfoArgs
                            {
                                Depth = SharpSvn.SvnDepth.Empty,
                                ThrowOnError = false,
                                ThrowOnWarning = false,
                            }, out info) && info != null && info.Count > 0)
                        {
                            strUri = info[0].Uri.AbsoluteUri;
                            return true;
                        }
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Creates a folder directly in the repository at the URL path, creating missing parent
        /// folders too, and commits with comment as the log message. No working copy is involved.
        /// </summary>
        public bool CreateDirectory(string path, string comment, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    return svnClient.RemoteCreateDirectory(new Uri(path),
                        new SharpSvn.SvnCreateDirectoryArgs
                        {
                            CreateParents = true,
                            LogMessage = comment,
                        });
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes the item at the URL path directly in the repository as one commit with comment
        /// as the log message. It works for any item at that URL, not only folders.
        /// </summary>
        public bool RemoveDirectory(string path, string comment, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    return svnClient.RemoteDelete(new Uri(path),
                        new SharpSvn.SvnDeleteArgs
                        {
                            LogMessage = comment,
                        });
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
            }
            // Reached only after an exception; the successful path returns from inside the try
            // block.
            return false;
        }

        /// <summary>
        /// Creates a new local repository at the given folder path. Returns false with the message
        /// in reply if SharpSvn throws.
        /// </summary>
        public bool CreateRepository(string repositoryPath, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnRepositoryClient repoClient = new SharpSvn.SvnRepositoryClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    return repoClient.CreateRepository(GetTruePath(repositoryPath));
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        public string Version()
        {
            // Reports the version of the SharpSvn client library as a string.
            return SharpSvn.SvnClient.Version.ToString();
        }

        /// <summary>
        /// Reads the revision history of a target URL and turns each entry into a LogItem holding
        /// the revision, author, message and time. Properties, changed paths and merged revisions
        /// are not fetched. logItems stays null unless the call succeeds and returns a list.
        /// </summary>
        public bool GetLog(Uri target, out Collection<LogItem> logItems, out string reply)
        {
            reply = String.Empty;
            logItems = null;

            Collection<SharpSvn.SvnLogEventArgs> logList = null;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    bool ret = svnClient.GetLog(target,
                        new SharpSvn.SvnLogArgs
                        {
                            RetrieveAllProperties = false,
                            RetrieveChangedPaths = false,
                            RetrieveMergedRevisions = false,
                        }, out logList);

                    if (ret && logList != null)
                    {
                        logItems = new Collection<LogItem>();
                        foreach (SharpSvn.SvnLogEventArgs logEvent in logList)
                        {
                            logItems.Add(new LogItem(logEvent.Revision, logEvent.Author, logEvent.LogMessage,
                                logEvent.Time));
                        }
                    }

                    // Returns SharpSvn's result even when no list came back, in which case
                    // logItems is still null.
                    return ret;
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds readable lines of the form "Label: value" describing one path's SVN info, for
        /// display. Returns an empty array when no info is found. If the call throws, the full
        /// exception text, including the stack trace, becomes one line of the result instead of
        /// being thrown.
        /// </summary>
        public string[] GetStatusString(string fileName)
        {
            fileName = GetTruePath(fileName);
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                List<string> stringList = new List<string>();
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    Collection<SharpSvn.SvnInfoEventArgs> info;
                    // Default error settings, so an unversioned path throws and ends up as the
                    // exception line in the list.
                    if (svnClient.GetInfo(
                        SharpSvn.SvnTarget.FromString(fileName),
                        new SharpSvn.SvnInfoArgs
                        {
                            Depth = SharpSvn.SvnDepth.Empty,
                        }, out info) && info != null && info.Count > 0)
                    {
                        SharpSvn.SvnInfoEventArgs infoArgs = info[0]; // There is only 1 after all
                        stringList.Add("Path: " + infoArgs.Path);
                        stringList.Add("URL: " + infoArgs.Uri.ToString());
                        stringList.Add("Repository Root: " + infoArgs.RepositoryRoot);
                        stringList.Add("Repository UUID: " + infoArgs.RepositoryIdValue);
                        stringList.Add("Revision: " + infoArgs.Revision);
                        stringList.Add("Last Change Author: " + infoArgs.LastChangeAuthor);
                        stringList.Add("Last Change Revision: " + infoArgs.LastChangeRevision);
                        stringList.Add("Last Change Time: " + infoArgs.LastChangeTime);
                        stringList.Add("Conflicted: " + infoArgs.Conflicted);
                    }
                }
                catch (Exception exception)
                {
                    stringList.Add(exception.ToString());
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }

                return stringList.ToArray();
            }
        }

        /// <summary>
        /// Checks that a repository URL can be reached with the given credentials by listing its
        /// direct children. Returns true only if the listing returns at least one entry. Otherwise
        /// it returns false, with the message in reply if an exception occurred.
        /// </summary>
        public bool CheckRepository(string username, string password, string uri, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                // Passes the given credentials to LoginForm.Login as defaults, so a rejected or
                // missing login can still be corrected interactively.
                svnClient.Authentication.UserNamePasswordHandlers += (obj, args) =>
                { LoginForm.Login(args, username, password, uri); };
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Unlike Commit, only the username must be non-empty here; an empty password
                    // is still forced.
                    if (!String.IsNullOrEmpty(username))
                    {
                        svnClient.Authentication.ForceCredentials(username, password);
                    }
                    Collection<SharpSvn.SvnListEventArgs> list;
                    if (svnClient.GetList(SharpSvn.SvnUriTarget.FromUri(new Uri(uri)),
                        new SharpSvn.SvnListArgs
                        {
                            Depth = SharpSvn.SvnDepth.Children,
                            RetrieveEntries = SharpSvn.SvnDirEntryItems.Kind,
                            RetrieveLocks = false,
                        }, out list) && list != null && list.Count > 0)
                    {
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }

                return false;
            }
        }

        /// <summary>
        /// Moves or renames a versioned item in the working copy, creating missing parent folders
        /// of the destination. Returns false with the message in reply on an exception.
        /// </summary>
        public bool Move(string sourcePath, string toPath, out string reply)
        {
            reply = String.Empty;
            string srcPath = GetTruePath(sourcePath);
            string dstPath = GetTruePath(toPath);
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (svnClient.Move(srcPath, dstPath,
                        new SharpSvn.SvnMoveArgs
                        {
                            CreateParents = true,
                        }))
                    {
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs cleanup on the parent folder of the given path rather than on the path itself.
        /// Example: C:\wc\a.sch cleans up C:\wc. A path with no parent folder returns false without
        /// calling SharpSvn.
        /// </summary>
        public bool CleanUp(string path, out string reply)
        {
            reply = String.Empty;
            path = System.IO.Path.GetDirectoryName(GetTruePath(path));
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (svnClient.CleanUp(path))
                    {
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Exports an unversioned copy of the path into directory and returns true on success, or
        /// false with the message in reply on an exception.
        /// </summary>
        public bool Export(string fileName, string directory, out string reply)
        {
            reply = String.Empty;
            using (SharpSvn.SvnClient svnClient = new SharpSvn.SvnClient())
            {
                Cursor currentCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    if (svnClient.Export(GetTruePath(fileName), directory))
                    {
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    reply = exception.Message;
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
                return false;
            }
        }

        /// <summary>
        /// Maps one SharpSvn status record to TVCSStatus flags. The flags come from the local
        /// content status, remote changes for files, lock state, the Wedged flag, and a check for
        /// items missing on disk that the repository still knows. A null record gives an empty set.
        /// </summary>
        private TVCSStatusSet ConvertToVcsStatusSet(SharpSvn.SvnStatusEventArgs status)
        {
            TVCSStatusSet statusSet = new TVCSStatusSet();
            if (status == null)
            {
                return statusSet;
            }

            switch (status.LocalContentStatus)
            {
                case SharpSvn.SvnStatus.NotVersioned:
                    // Returning here skips the remote, lock and missing checks below, so an
                    // unversioned item always maps to an empty set.
                    return statusSet; // Just unversioned so this is enough
                case SharpSvn.SvnStatus.Normal:
                    statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                    break;
                case SharpSvn.SvnStatus.Added:
                    statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                    statusSet.Add(TVCSStatus.VCS_ADDED);
                    break;
                case SharpSvn.SvnStatus.Missing:
                    statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                    statusSet.Add(TVCSStatus.VCS_MISSING);
                    statusSet.Add(TVCSStatus.VCS_OUTOFDATE);
                    break;
                case SharpSvn.SvnStatus.Deleted:
                    statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                    statusSet.Add(TVCSStatus.VCS_DELETED);
                    break;
                case SharpSvn.SvnStatus.Modified:
                    statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                    statusSet.Add(TVCSStatus.VCS_MODIFIED);
                    // Any other local status, such as a conflict or a replaced item, adds nothing
                    // in this switch; only the checks below can add flags.
                    break;
            }

            // Only files are flagged out of date; a folder with newer revisions on the server gets
            // no out-of-date flag here.
            if (status.NodeKind == SharpSvn.SvnNodeKind.File)
            {
                if (status.IsRemoteUpdated)
                {
                    statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                    statusSet.Add(TVCSStatus.VCS_OUTOFDATE);
                }
            }

            // A lock held by anyone, including this working copy, marks the item as locked.
            if (status.RemoteLock != null)
                statusSet.Add(TVCSStatus.VCS_LOCKED);

            // A local lock token equal to the server's token means this working copy holds the
            // lock, so the item also counts as checked out.
            if (status.LocalLock != null && status.LocalLock.Token != null && status.RemoteLock != null &&
                status.LocalLock.Token == status.RemoteLock.Token)
            {
                statusSet.Add(TVCSStatus.VCS_CHECKEDOUT);
            }

            // A wedged working-copy lock is reported as a lock change.
            if (status.Wedged)
            {
                statusSet.Add(TVCSStatus.VCS_LOCKCHANGED);
            }

            string uri;
            // GetUri may contact the server, so this runs only for items that are neither a file
            // nor a folder on disk.
            if (!File.Exists(status.FullPath) && !Directory.Exists(status.FullPath) && GetUri(status.FullPath, out uri))
            {
                statusSet.Add(TVCSStatus.VCS_REPOSITORY);
                statusSet.Add(TVCSStatus.VCS_MISSING);
                statusSet.Add(TVCSStatus.VCS_OUTOFDATE);
            }

            return statusSet;
        }
    }
}
