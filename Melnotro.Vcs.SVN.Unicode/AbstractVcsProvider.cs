/*
 * Defines the COM-visible base for a version-control provider: each public method carries a fixed
 * DispId and only forwards to a protected Impl method supplied by a subclass. Object-typed
 * parameters are narrowed with as to IVcsFileNames or similar interfaces before the call, and
 * methods prefixed Internal_ return interface results typed as object for COM. Abstract hooks
 * cover naming, validity, options, project creation, repository creation, checking, browsing and
 * listing, download, shallow checkout, commit, resolve, update, import, export and version-control
 * detection. Virtual hooks carry defaults, so a provider overrides only what it supports, and
 * service queries also accept VcsProvider.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Dispatch-only COM class interface; late-bound callers depend on the DispId values below, so
    /// they must not be renumbered.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public abstract class AbstractVcsProvider : SupportService, IVcsProvider
    {
        #region IVcsProvider Members
        /// <summary>
        /// Every concrete provider must implement each abstract hook; the public wrappers add no
        /// logic of their own.
        /// </summary>
        protected abstract string GetNameImpl();

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1047)]
        public string GetName()
        {
            return this.GetNameImpl();
        }

        protected abstract bool GetValidImpl();

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1048)]
        public bool GetValid()
        {
            return this.GetValidImpl();
        }

        protected abstract IOptionsPage GetOptionPageImpl();

        /// <summary>
        /// The options page is handed to COM as object, while the Impl keeps the typed
        /// IOptionsPage.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DispId(1049)]
        public object Internal_GetOptionPage()
        {
            return this.GetOptionPageImpl();
        }

        protected abstract IVcsProject CreateProjectImpl();

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1050)]
        public object Internal_CreateProject()
        {
            return this.CreateProjectImpl();
        }

        protected abstract bool GetAutoConnectImpl();

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1051)]
        public bool GetAutoConnect()
        {
            return this.GetAutoConnectImpl();
        }

        /// <summary>
        /// The address is passed by ref, so the implementation can replace it and the caller sees
        /// the new value; the int result is passed through unchanged.
        /// </summary>
        protected abstract int CreateRepositoryImpl(ref string repositoryAddress);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(4133)]
        public int CreateRepository(ref string repositoryAddress)
        {
            return this.CreateRepositoryImpl(ref repositoryAddress);
        }

        protected abstract bool CreateRepositorySilentlyImpl(ref string repositoryAddress, bool data);

        /// <summary>
        /// Same ref contract as CreateRepository, with a bool result and the data flag handed
        /// through as given.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DispId(4132)]
        public bool CreateRepositorySilently(ref string repositoryAddress, bool data)
        {
            return this.CreateRepositorySilentlyImpl(ref repositoryAddress, data);
        }

        /// <summary>
        /// CheckRepository and BrowseRepository also take the address by ref, so an implementation
        /// may rewrite the caller's address.
        /// </summary>
        protected abstract bool CheckRepositoryImpl(ref string repositoryAddress);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1052)]
        public bool CheckRepository(ref string repositoryAddress)
        {
            return this.CheckRepositoryImpl(ref repositoryAddress);
        }

        /// <summary>
        /// The module name is passed by ref, so the selected module is returned through it
        /// alongside the bool result.
        /// </summary>
        protected abstract bool SelectModuleImpl(string auxProject, ref string module);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1053)]
        public bool SelectModule(string auxProject, ref string module)
        {
            return this.SelectModuleImpl(auxProject, ref module);
        }

        protected abstract bool BrowseRepositoryImpl(ref string repositoryAddress);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1054)]
        public bool BrowseRepository(ref string repositoryAddress)
        {
            return this.BrowseRepositoryImpl(ref repositoryAddress);
        }

        protected abstract IVcsFileNames ListRepositoryImpl(string repositoryAddress, string path, bool recursive);

        /// <summary>
        /// The listing is returned as object, and recursive is passed through for the
        /// implementation to interpret.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DispId(1055)]
        public object Internal_ListRepository(string repositoryAddress, string path, bool recursive)
        {
            return ListRepositoryImpl(repositoryAddress, path, recursive);
        }

        protected abstract int DownloadImpl(string repositoryAddress, string fileName, string localDirectory);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1056)]
        public int Download(string repositoryAddress, string fileName, string localDirectory)
        {
            return DownloadImpl(repositoryAddress, fileName, localDirectory);
        }

        protected abstract int ShallowCheckOutImpl(string repositoryAddress, string path, string localDirectory);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1057)]
        public int ShallowCheckOut(string repositoryAddress, string path, string localDirectory)
        {
            return ShallowCheckOutImpl(repositoryAddress, path, localDirectory);
        }

        protected abstract string CommitImpl(string repositoryAddress, string localDirectory, string comment, IVcsFileNames fileNames);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1058)]
        public string Commit(string repositoryAddress, string localDirectory, string comment, object fileNames)
        {
            // fileNames becomes null if it is not an IVcsFileNames, and CommitImpl receives that
            // null.
            return CommitImpl(repositoryAddress, localDirectory, comment, fileNames as IVcsFileNames);
        }

        protected abstract int ResolveImpl(string localDirectory, IVcsFileNames fileNames);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1059)]
        public int Resolve(string localDirectory, object fileNames)
        {
            // The same as narrowing applies, so ResolveImpl may receive a null file list.
            return ResolveImpl(localDirectory, fileNames as IVcsFileNames);
        }

        protected abstract int UpdateImpl(string repositoryAddress, string localDirectory);

        [DispId(1060), EditorBrowsable(EditorBrowsableState.Never)]
        public int Update(string repositoryAddress, string localDirectory)
        {
            return this.UpdateImpl(repositoryAddress, localDirectory);
        }

        protected abstract string ImportImpl(string repositoryAddress, string path, string localDirectory, string comment);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1061)]
        public string Import(string repositoryAddress, string path, string localDirectory, string comment)
        {
            return ImportImpl(repositoryAddress, path, localDirectory, comment);
        }

        protected abstract string ExportImpl(string repositoryAddress, string path, string localDirectory);

        [DispId(1062), EditorBrowsable(EditorBrowsableState.Never)]
        public string Export(string repositoryAddress, string path, string localDirectory)
        {
            return this.ExportImpl(repositoryAddress, path, localDirectory);
        }

        /// <summary>
        /// Defaults to false, so a provider that does not override this reports every path as
        /// absent.
        /// </summary>
        protected virtual bool RepositoryPathExistsImpl(string repositoryAddress, string path)
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1063)]
        public bool RepositoryPathExists(string repositoryAddress, string path)
        {
            return this.RepositoryPathExistsImpl(repositoryAddress, path);
        }

        protected virtual int CheckOutImpl(string repositoryAddress, string path, string localDirectory)
        {
            // Without an override, callers receive -15 unchanged as the checkout result.
            return -15;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1064)]
        public int CheckOut(string repositoryAddress, string path, string localDirectory)
        {
            return this.CheckOutImpl(repositoryAddress, path, localDirectory);
        }

        protected virtual string AddFilesImpl(string repositoryAddress, string localDirectory, string comment, IVcsFileNames localFilePaths, bool commit)
        {
            // The string-returning operations from here to MoveImpl default to the text NOT
            // IMPLEMENTED, which reaches the caller as a non-empty message; their arguments,
            // including the commit flag, are ignored.
            return "NOT IMPLEMENTED";
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1065)]
        public string AddFiles(string repositoryAddress, string localDirectory, string comment, object localFilePaths, bool commit)
        {
            return AddFilesImpl(repositoryAddress, localDirectory, comment, localFilePaths as IVcsFileNames, commit);
        }

        protected virtual string DeleteInRepositoryImpl(string repositoryAddress, string comment, IVcsFileNames repositoryPaths)
        {
            return "NOT IMPLEMENTED";
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1066)]
        public string DeleteInRepository(string repositoryAddress, string comment, object repositoryPaths)
        {
            return this.DeleteInRepositoryImpl(repositoryAddress, comment, repositoryPaths as IVcsFileNames);
        }

        /// <summary>
        /// Delete, Revert and Move share that default until a subclass overrides them.
        /// </summary>
        protected virtual string DeleteImpl(string repositoryAddress, IVcsFileNames localPaths)
        {
            return "NOT IMPLEMENTED";
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1067)]
        public string Delete(string repositoryAddress, object localPaths)
        {
            return this.DeleteImpl(repositoryAddress, localPaths as IVcsFileNames);
        }

        protected virtual string RevertImpl(string repositoryAddress, IVcsFileNames localPaths)
        {
            return "NOT IMPLEMENTED";
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1068)]
        public string Revert(string repositoryAddress, object localPaths)
        {
            return this.RevertImpl(repositoryAddress, localPaths as IVcsFileNames);
        }

        protected virtual string MoveImpl(string repositoryAddress, string srcPath, string destPath)
        {
            return "NOT IMPLEMENTED";
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1069)]
        public string Move(string repositoryAddress, string srcPath, string destPath)
        {
            return this.MoveImpl(repositoryAddress, srcPath, destPath);
        }

        protected abstract bool IsUnderVersionControlImpl(string directory);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1070)]
        public bool IsUnderVersionControl(string directory)
        {
            return IsUnderVersionControlImpl(directory);
        }

        /// <summary>
        /// Both option hooks are empty by default, and ReloadOptions and SaveOptions only call
        /// them, so a provider with stored options must override both.
        /// </summary>
        protected virtual void ReloadOptionsImpl()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1071)]
        public void ReloadOptions()
        {
            this.ReloadOptionsImpl();
        }

        protected virtual void SaveOptionsImpl()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1072)]
        public void SaveOptions()
        {
            this.SaveOptionsImpl();
        }

        /// <summary>
        /// Ignores the reader and section by default, so no vaults are loaded unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual void LoadDesignVaultsFromIniImpl(IOptionsReader reader, string sectionName)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1073)]
        public void LoadDesignVaultsFromIni(object reader, string sectionName)
        {
            LoadDesignVaultsFromIniImpl(reader as IOptionsReader, sectionName);
        }

        protected virtual bool CanCreateDesignVaultImpl()
        {
            // The default false matches CreateDesignVaultImpl returning null, so a provider that
            // allows creation needs to override both.
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1074)]
        public bool CanCreateDesignVault()
        {
            return CanCreateDesignVaultImpl();
        }

        protected virtual IVcsDesignVault CreateDesignVaultImpl()
        {
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1075)]
        public object Internal_CreateDesignVault()
        {
            return this.CreateDesignVaultImpl();
        }

        protected virtual IVcsDesignVault AddRegisteredDesignVaultImpl()
        {
            // The registered-vault hooks default to an empty registry: adding returns null,
            // clearing does nothing, the count is 0 and every index returns null. A subclass that
            // keeps vaults must override all of them for count and lookup to agree.
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1076)]
        public object Internal_AddRegisteredDesignVault()
        {
            return this.AddRegisteredDesignVaultImpl();
        }

        protected virtual void ClearRegisteredDesignVaultsImpl()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1077)]
        public void ClearRegisteredDesignVaults()
        {
            this.ClearRegisteredDesignVaultsImpl();
        }

        protected virtual IVcsDesignVault GetRegisteredDesignVaultImpl(Int32 i)
        {
            return null;
        }

        [DispId(1078), EditorBrowsable(EditorBrowsableState.Never)]
        public object Internal_GetRegisteredDesignVault(int i)
        {
            // The index is passed through without any range check here.
            return this.GetRegisteredDesignVaultImpl(i);
        }

        protected virtual int RegisteredDesignVaultCountImpl()
        {
            return 0;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1079)]
        public int RegisteredDesignVaultCount()
        {
            return RegisteredDesignVaultCountImpl();
        }

        protected virtual IVcsDesignVault DesignVaultForFolderImpl(string directory)
        {
            // Returns null for any folder by default, so no folder maps to a vault.
            return null;
        }

        [DispId(1080), EditorBrowsable(EditorBrowsableState.Never)]
        public object Internal_DesignVaultForFolder(string directory)
        {
            return DesignVaultForFolderImpl(directory);
        }
        #endregion

        protected override bool SupportsServiceImpl(string argServiceName)
        {
            // Adds VcsProvider to the service names the base accepts.
            return base.SupportsServiceImpl(argServiceName) || argServiceName == "VcsProvider";
        }
    }
}
