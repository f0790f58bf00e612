/*
 * Exposes a version-control project to late-bound COM callers. Each public method carries a fixed
 * DispId and forwards to a protected abstract or virtual method that a provider subclass supplies.
 * Arguments typed as Object are narrowed with as before forwarding, and status or flag sets are
 * converted to and from ITransportSet through SetHelper. The class holds no state of its own; a
 * few optional operations get virtual defaults here, and SupportsServiceImpl adds this service's
 * name to the names the base reports.
 */
using System;
using System.Collections.Generic;
using DXP;
using Melnotro.SDK;
using System.Runtime.InteropServices;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Threading;
using System.Web;
using System.IO;
using System.ComponentModel;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// AutoDispatch gives COM callers only an IDispatch interface, so they reach members through
    /// the DispId values below; changing an id breaks any caller bound to the old number.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDispatch)]
    public abstract class AbstractVcsProject : SupportService, IVcsProject
    {
        /// <summary>
        /// These abstract members form the provider's contract, and each one backs one public
        /// dispatch method below.
        /// </summary>
        protected abstract TProviderType ProviderType();
        protected abstract void SetProjectImpl(IDXPProject project);
        protected abstract IDXPProject GetProjectImpl();
        protected abstract int CleanUpImpl(IVcsFileNames folders);
        protected abstract void ListImpl(string localFolderFullPath, IVcsFileNames fileNames);
        protected abstract string CheckoutProjectImpl(IVcsDesignVault designVault, string path, string localPath, string relPath);
        protected abstract bool SupportsCommandImpl(TVcsCommand command, string fileName);
        protected abstract int GetCommandOptionsImpl(TVcsCommand command);
        /// <summary>
        /// Status and revision queries take a background thread; the public wrappers receive it as
        /// Object and narrow it first.
        /// </summary>
        protected abstract IVcsRevisions GetRevisions(string fileName, IVcsBackgroundThread thread);
        protected abstract int ResolveImpl(IVcsFileNames fileNames);
        protected abstract int CommitImpl(IVcsFileNames fileNames, string comment);
        protected abstract int UpdateImpl(IVcsFileNames fileNames, Boolean force);
        protected abstract int HistoryImpl(IVcsFileNames fileNames);
        protected abstract int GetImpl(IVcsFileNames fileNames);
        protected abstract int UnlockImpl(IVcsFileNames fileNames);
        protected abstract int RemoveImpl(IVcsFileNames fileNames, string comment);
        protected abstract int LockImpl(IVcsFileNames fileNames, string comment);
        protected abstract int CheckInKeepImpl(IVcsFileNames fileNames, string comment);
        protected abstract int CheckInImpl(IVcsFileNames fileNames, string comment);
        protected abstract TVCSStatusSet GetStatusWithPrefetch(string fileName, IVcsBackgroundThread thread);
        protected abstract TVCSStatusSet GetStatus(string fileName, IVcsBackgroundThread thread);
        protected abstract int RunVcsImpl(IVcsFileNames fileNames);
        protected abstract int RemoveProjectImpl(IVcsFileNames fileNames, string comment);
        protected abstract int GetProjPathImpl(IVcsDesignVault designVault);
        protected abstract void SetProjectNameImpl(string value);
        protected abstract string GetProjectNameImpl();
        protected abstract void LoadFromFileImpl(string fileName);
        protected abstract void SaveToFileImpl(string fileName);
        protected abstract int OpenProjectImpl();
        protected abstract int CloseProjectImpl();
        protected abstract int PropertiesImpl(string fileName);
        protected abstract int DiffImpl(string fileName);
        protected abstract int GetRevisionImpl(string fileName, string revision, string revisionFileName);
        protected abstract int RenameImpl(string oldName, string newName);
        protected abstract Boolean GetConnectedImpl();
        protected abstract Boolean GetUseCommitImpl();
        protected abstract string GetUserNameImpl();
        protected abstract string GetLocalProjImpl();
        protected abstract string GetAuxProjImpl();
        protected abstract Boolean GetCanCacheImpl();
        protected abstract void SetUserNameImpl(string value);
        protected abstract void SetLocalProjImpl(string value);
        protected abstract void SetAuxProjImpl(string value);
        protected abstract void LinkLocalFolderImpl(string localFolderFullPath);
        protected abstract void BringToDateImpl(string localFolderFullPath);
        protected abstract void InitializeAndAddFilesImpl(IVCSAddFilesSettings settings);
        protected abstract string GetLocationInRepositoryImpl(string fullPath);
        protected abstract Boolean CanGetLocationInRepositoryImpl();
        protected abstract string CheckoutProjectSilentlyImpl();
        protected abstract string AddImpl(IVcsFileNames fileNames, string comment, TVcsAddFlagSet flags);

        /// <summary>
        /// EditorBrowsable(Never) hides these members from IntelliSense, but they stay callable.
        /// The wrappers add no checks, so validation and error handling rest entirely on the
        /// provider method.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1098)]
        public void LoadFromFile(string fileName)
        {
            LoadFromFileImpl(fileName);
        }

        [DispId(1099)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SaveToFile(string fileName)
        {
            SaveToFileImpl(fileName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1100)]
        public int GetProjPath(Object designVault)
        {
            // as yields null when the object does not implement IVcsDesignVault, and that null
            // reaches the provider unchanged; every Object parameter in this class behaves this
            // way.
            return GetProjPathImpl(designVault as IVcsDesignVault);
        }

        [DispId(1101)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int OpenProject()
        {
            return OpenProjectImpl();
        }

        [DispId(1102)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int CloseProject()
        {
            return CloseProjectImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1103)]
        public int RemoveProject(Object fileNames, string comment)
        {
            return RemoveProjectImpl(fileNames as IVcsFileNames, comment);
        }

        [DispId(1104)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int RunVcs(Object fileNames)
        {
            return RunVcsImpl(fileNames as IVcsFileNames);
        }

        [DispId(1105)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ITransportSet Internal_GetStatus(string fileName, Object thread)
        {
            // SetHelper turns the provider's status set into a mask, given the integer value of
            // TVCSStatus.Unknown, and TransportSet wraps that mask so it can cross the COM
            // boundary.
            TVCSStatusSet tset = this.GetStatus(fileName, thread as IVcsBackgroundThread);
            return new TransportSet(SetHelper<TVCSStatus>.GetSetMask(tset, (int)TVCSStatus.Unknown));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1106)]
        public int Properties(string fileName)
        {
            return PropertiesImpl(fileName);
        }

        [DispId(1107)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Diff(string fileName)
        {
            return DiffImpl(fileName);
        }

        [DispId(1108)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ITransportSet Internal_GetStatusWithPrefetch(string fileName, Object thread)
        {
            // Same conversion as Internal_GetStatus; only the provider query that fills the set
            // differs.
            TVCSStatusSet tset = this.GetStatusWithPrefetch(fileName, thread as IVcsBackgroundThread);
            return new TransportSet(SetHelper<TVCSStatus>.GetSetMask(tset, (int)TVCSStatus.Unknown));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(4176)]
        public string Add(Object fileNames, String comment, ITransportSet flags)
        {
            // Works in the reverse direction: SetHelper unpacks the caller's ITransportSet into
            // enum values, given the integer value of afInitializeIfNecessary, and those values
            // build a TVcsAddFlagSet before AddImpl runs.
            return AddImpl(fileNames as IVcsFileNames, comment, new TVcsAddFlagSet(SetHelper<TVcsAddFlag>.GetEnumSet(flags, (int)TVcsAddFlag.afInitializeIfNecessary)));
        }

        [DispId(1109)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int CheckIn(Object fileNames, string comment)
        {
            return CheckInImpl(fileNames as IVcsFileNames, comment);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1110)]
        public int CheckInKeep(Object fileNames, string comment)
        {
            return CheckInKeepImpl(fileNames as IVcsFileNames, comment);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1111)]
        public int Lock(Object fileNames, string comment)
        {
            return LockImpl(fileNames as IVcsFileNames, comment);
        }

        [DispId(1112)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Remove(Object fileNames, string comment)
        {
            return RemoveImpl(fileNames as IVcsFileNames, comment);
        }

        [DispId(1113)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Unlock(Object fileNames)
        {
            return UnlockImpl(fileNames as IVcsFileNames);
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1114)]
        public int Get(Object fileNames)
        {
            return GetImpl(fileNames as IVcsFileNames);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1115)]
        public int History(Object fileNames)
        {
            return HistoryImpl(fileNames as IVcsFileNames);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1116)]
        public int Update(Object fileNames, Boolean force)
        {
            // The force flag passes through untouched; what it changes is up to the provider.
            return UpdateImpl(fileNames as IVcsFileNames, force);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1117)]
        public int Commit(Object fileNames, string comment)
        {
            return CommitImpl(fileNames as IVcsFileNames, comment);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1118)]
        public int Resolve(Object fileNames)
        {
            return ResolveImpl(fileNames as IVcsFileNames);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1119)]
        public Object Internal_GetRevisions(string fileName, Object thread)
        {
            // The revisions object goes back as Object, so the dispatch signature names no typed
            // interface.
            return GetRevisions(fileName, thread as IVcsBackgroundThread);
        }

        [DispId(1120)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetRevision(string fileName, string revision, string revisionFileName)
        {
            return GetRevisionImpl(fileName, revision, revisionFileName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1121)]
        public int Rename(string oldName, string newName)
        {
            return RenameImpl(oldName, newName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1122)]
        public int GetCommandOptions(int command)
        {
            // Casting an int to an enum never fails in C#, so a number with no matching
            // TVcsCommand member reaches the provider as an undefined value, and the provider must
            // handle it.
            return GetCommandOptionsImpl((TVcsCommand)command);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1123)]
        public Boolean SupportsCommand(int command, string fileName)
        {
            // Same unchecked int-to-enum cast as GetCommandOptions.
            return SupportsCommandImpl((TVcsCommand)command, fileName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1124)]
        public Boolean GetConnected()
        {
            return GetConnectedImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1125)]
        public Boolean GetUseCommit()
        {
            return GetUseCommitImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1126)]
        public String GetUserName()
        {
            return GetUserNameImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1127)]
        public String GetProjectName()
        {
            return GetProjectNameImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1128)]
        public String GetLocalProj()
        {
            return GetLocalProjImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1129)]
        public String GetAuxProj()
        {
            return GetAuxProjImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1130)]
        public Boolean GetCanCache()
        {
            return GetCanCacheImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1131)]
        public void SetUserName(string value)
        {
            SetUserNameImpl(value);
        }

        [DispId(1132)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetProjectName(string value)
        {
            SetProjectNameImpl(value);
        }

        [DispId(1133)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetLocalProj(string value)
        {
            SetLocalProjImpl(value);
        }

        [DispId(1134)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetAuxProj(string value)
        {
            SetAuxProjImpl(value);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1135)]
        public string CheckoutProject(Object designVault, string path, string localPath, string relPath)
        {
            // Only the vault is narrowed here; the three path strings go through untouched.
            return CheckoutProjectImpl(designVault as IVcsDesignVault, path, localPath, relPath);
        }

        [DispId(1136)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void LinkLocalFolder(string localFolderFullPath)
        {
            LinkLocalFolderImpl(localFolderFullPath);
        }

        [DispId(1137)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BringToDate(string localFolderFullPath)
        {
            BringToDateImpl(localFolderFullPath);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1138)]
        public void InitializeAndAddFiles(IVCSAddFilesSettings settings)
        {
            InitializeAndAddFilesImpl(settings);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1139)]
        public string GetLocationInRepository(string fullPath)
        {
            return GetLocationInRepositoryImpl(fullPath);
        }

        [DispId(1140)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean CanGetLocationInRepository()
        {
            return CanGetLocationInRepositoryImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1141)]
        public string CheckoutProjectSilently()
        {
            return CheckoutProjectSilentlyImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1142)]
        public void List(string localFolderFullPath, Object fileNames)
        {
            ListImpl(localFolderFullPath, fileNames as IVcsFileNames);
        }

        [DispId(1143)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int CleanUp(Object folders)
        {
            return CleanUpImpl(folders as IVcsFileNames);
        }

        [DispId(1144)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Object Internal_GetProject()
        {
            return GetProjectImpl();
        }

        [DispId(1145)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetProject(Object project)
        {
            // A project object of another type reaches SetProjectImpl as null.
            SetProjectImpl(project as IDXPProject);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1146)]
        public string Export(string fileName, string localDirectory)
        {
            // Runs the virtual default copy unless a provider overrides ExportImpl.
            return ExportImpl(fileName, localDirectory);
        }

        [DispId(1147)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetRepositoryRoot()
        {
            return GetRepositoryRootImpl();
        }

        [DispId(1148)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Object Internal_DesignVault()
        {
            // Returns the virtual DesignVault(), which is null unless a subclass overrides it.
            return DesignVault();
        }

        [DispId(1149)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string DesignVaultName()
        {
            // A missing vault gives an empty name instead of a NullReferenceException.
            IVcsDesignVault designVault = DesignVault();
            if (designVault != null)
                return designVault.GetName();
            else
                return string.Empty;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1150)]
        public int Internal_ProviderType()
        {
            // The dispatch signature carries a plain number, so the enum is returned as its int
            // value.
            return (int)this.ProviderType();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1151)]
        public Boolean IsThreadSafe()
        {
            return IsThreadSafeImpl();
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1152)]
        public string Delete(Object fileNames)
        {
            // Delete, Revert and GetFilenameUniqueIDForRepository have virtual defaults below, so
            // a provider need not supply them.
            return DeleteImpl(fileNames as IVcsFileNames);
        }

        [DispId(1153)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Revert(Object fileNames)
        {
            return RevertImpl(fileNames as IVcsFileNames);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DispId(1154)]
        public string GetFilenameUniqueIDForRepository(string filename)
        {
            return GetFilenameUniqueIDForRepositoryImpl(filename);
        }

        protected virtual string GetFilenameUniqueIDForRepositoryImpl(string filename)
        {
            // Returns an empty string for every file name unless a subclass overrides it.
            return string.Empty;
        }

        protected virtual string RevertImpl(IVcsFileNames fileNames)
        {
            // Returns the marker text as a normal result instead of throwing; DeleteImpl below
            // does the same.
            return "NOT IMPLEMENTED";
        }

        protected virtual string DeleteImpl(IVcsFileNames fileNames)
        {
            return "NOT IMPLEMENTED";
        }

        /// <summary>
        /// The base class has no vault, and both DesignVaultName and Internal_DesignVault read
        /// their value from this method.
        /// </summary>
        protected virtual IVcsDesignVault DesignVault()
        {
            return null;
        }

        protected virtual Boolean IsThreadSafeImpl()
        {
            // Defaults to not thread-safe; a subclass must override this to report otherwise.
            return false;
        }

        /// <summary>
        /// The default export copies the file into the directory. CreateDirectory does nothing when
        /// the directory exists, the destination keeps only the file name, overwrite true replaces
        /// a file of the same name, and IO errors propagate to the caller. Example: C:\p\a.txt with
        /// D:\out gives D:\out\a.txt and returns an empty string.
        /// </summary>
        protected virtual string ExportImpl(string fileName, string localDirectory)
        {
            Directory.CreateDirectory(localDirectory);
            File.Copy(fileName, Path.Combine(localDirectory, Path.GetFileName(fileName)), true);
            return string.Empty;
        }

        protected virtual string GetRepositoryRootImpl()
        {
            // An empty root comes back for every project unless a provider overrides this.
            return string.Empty;
        }

        protected override bool SupportsServiceImpl(string argServiceName)
        {
            // Adds this class's service name to the names the base reports; string == is ordinal
            // and case-sensitive, so "vcsproject" does not match.
            return base.SupportsServiceImpl(argServiceName) || argServiceName == "VcsProject";
        }
    }
}
