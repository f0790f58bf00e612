/*
 * Holds the settings of one design vault and exposes them to COM callers through dispatch-ID
 * methods, each of which forwards to a protected virtual or abstract Impl method that subclasses
 * can override. Settings live in private fields. The setters, LoadFromIni or CopyTo from another
 * vault fill them, and SaveToIni writes them back under keys built from the section name, a fixed
 * key word and a suffix. For DXP-managed repositories that are opened or created, the user name
 * and password getters ignore the stored fields and fetch credentials from the DXP server manager.
 * IsEqual combines these settings to decide whether two vault objects describe the same vault.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// AutoDispatch gives COM clients a late-bound dispatch interface, so callers reach the public
    /// methods by the DispId numbers declared on them; renumbering a DispId breaks existing
    /// callers.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public abstract class AbstractVcsDesignVault : SupportService, IVcsDesignVault
    {
        /// <summary>
        /// Set in the constructor and never reassigned. It selects the provider returned by
        /// Internal_GetProvider and must match in IsEqual, but CopyTo does not transfer it.
        /// </summary>
        private TProviderType providerType;
        private string name;
        /// <summary>
        /// Starts as true in the constructor; LoadFromIni and SaveToIni neither read nor write it.
        /// </summary>
        private bool activated;
        private string repositoryAddress;
        private string userName;
        /// <summary>
        /// Held only in memory: SaveToIni does not write it and LoadFromIni does not read it, so it
        /// has to be set again after loading.
        /// </summary>
        private string password;
        private string defaultWorkingCopy;
        /// <summary>
        /// Persisted as its integer value under the ProviderKind key; together with repositoryType
        /// it decides whether credentials come from the DXP server manager.
        /// </summary>
        private TCreateKind createKind;

        private TRepositoryType repositoryType;
        /// <summary>
        /// Copied by CopyTo and compared in one branch of IsEqual, but not part of the ini keys.
        /// </summary>
        private string managedRepositoryGUID;

        /// <summary>
        /// These properties read and write the fields directly, so subclass overrides of
        /// GetRepositoryAddressImpl or SetRepositoryAddressImpl do not apply to them.
        /// </summary>
        public string RepositoryAddress
        {
            get { return repositoryAddress; }
            set { repositoryAddress = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string DefaultWorkingCopy
        {
            get { return defaultWorkingCopy; }
            set { defaultWorkingCopy = value; }
        }

        public TCreateKind CreateKind
        {
            get { return createKind; }
            set { createKind = value; }
        }

        #region IVcsDesignVault Members

        /// <summary>
        /// Override this method to commit the creation of the vault, e.g., after adding files to an unmanaged vault
        /// </summary>
        /// <returns>error message if any</returns>
        protected virtual string CommitCreationImpl()
        {
            // The default result is a non-empty message, which callers see as an error until a
            // subclass overrides this.
            return "NOT IMPLEMENTED";
        }

        /// <summary>
        /// Every public entry point here follows one pattern: a fixed DispId for COM, hidden from
        /// IntelliSense by EditorBrowsable, and a body that only forwards to the overridable Impl
        /// method.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DispId(1081)]
        public string CommitCreation()
        {
            return CommitCreationImpl();
        }

        /// <summary>
        ///  Override this method to copy the properties of this vault to the passed in vaultParameter's vault properties
        /// </summary>
        protected virtual void CopyToImpl(IVcsDesignVault vault)
        {
            // Values are pushed from the raw fields, not from the getters. The DXP credential
            // substitution in GetUserNameImpl and GetPasswordImpl therefore does not reach the
            // target; the stored userName and password are copied instead.
            vault.SetName(name);
            vault.SetActivated(activated);
            vault.SetRepositoryAddress(repositoryAddress);
            vault.SetUserName(userName);
            vault.SetPassword(password);
            vault.SetDefaultWorkingCopy(defaultWorkingCopy);
            IVcsDesignVaultHelper.SetCreateKindKind(vault,createKind);
            IVcsDesignVaultHelper.SetRepositoryType(vault, repositoryType);
            vault.SetManagedRepositoryGUID(managedRepositoryGUID);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1082)]
        public void CopyTo(object vault)
        {
            // The as cast yields null for any object that is not an IVcsDesignVault, so callers
            // must pass a vault or CopyToImpl fails at its first setter call.
            CopyToImpl(vault as IVcsDesignVault);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1083)]
        public string GetName()
        {
            return name;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1084)]
        public bool GetActivated()
        {
            return activated;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1085)]
        public object Internal_GetProvider()
        {
            IVcsManager manager = null;
            // GetVcsManager fills manager through the ref argument and reports success. Only then
            // is the provider registered for this vault's providerType looked up; otherwise null
            // is returned.
            if (SVNUtil.GetVcsManager(ref manager))
                return IVcsManagerHelper.GetProviderByType(manager, providerType);
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1086)]
        public int Internal_GetProviderType()
        {
            // The enum travels to COM as its plain integer value.
            return (int)providerType;
        }

        protected virtual string GetRepositoryAddressImpl()
        {
            return repositoryAddress;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1087)]
        public string GetRepositoryAddress()
        {
            // Goes through the virtual Impl so subclasses can compute the address; IsEqual uses
            // this path, while SaveToIni and CopyTo use the raw field.
            return GetRepositoryAddressImpl();
        }

        protected abstract string ImportImpl(IVcsProject vcsProject, string path, string localPath, IVcsFileNames fileNames, string comment);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1088)]
        public string Import(object vcsProject, string path, string localPath, object fileNames, string comment)
        {
            // Both object arguments are narrowed with as, so values of other types arrive at
            // ImportImpl as null.
            return ImportImpl(vcsProject as IVcsProject, path, localPath, fileNames as IVcsFileNames, comment);
        }

        protected abstract void InitializeImpl(IVcsProject vcsProject, string path, string localPath);

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1089)]
        public void Initialize(object vcsProject, string path, string localPath)
        {
            InitializeImpl(vcsProject as IVcsProject, path, localPath);
        }

        protected virtual bool IsEqualImpl(IVcsDesignVault vault)
        {
            // Names must agree after trimming, and provider types and activation flags must be
            // equal. One of three conditions must then hold. First: address, user name, password,
            // create kind and repository type are all equal. Second: this vault has the create
            // kind eDesignVaultCreate with an undefined repository type, and the other has the
            // same create kind, repository type, managed GUID and working copy. Third: the names
            // agree and the two create kind integers sum to 1, for example 0 and 1. Both names
            // must be non-null because Trim is called on them.
            bool result = (SVNUtil.SameText(name.Trim(), vault.GetName().Trim())) &&
                (this.providerType == IVcsDesignVaultHelper.GetProviderType(vault)) &&
                (activated == vault.GetActivated()) &&
                ((GetRepositoryAddress() == vault.GetRepositoryAddress()) && (userName == vault.GetUserName())
                && (password == vault.GetPassword()) &&
                (this.createKind == IVcsDesignVaultHelper.GetCreateKindKind(vault))
                && (this.repositoryType == IVcsDesignVaultHelper.GetRepositoryType(vault)) || (this.createKind == TCreateKind.eDesignVaultCreate
                && this.repositoryType == TRepositoryType.eRepositoryTypeNotDefined
                && this.createKind == IVcsDesignVaultHelper.GetCreateKindKind(vault)
                && this.repositoryType == IVcsDesignVaultHelper.GetRepositoryType(vault)
                && this.managedRepositoryGUID == vault.GetManagedRepositoryGUID()
                && this.defaultWorkingCopy == vault.GetDefaultWorkingCopy())
                || (SVNUtil.SameText(name.Trim(), vault.GetName().Trim()) &&
                ((int)this.createKind + (int)IVcsDesignVaultHelper.GetCreateKindKind(vault) == 1)));

            // Whichever branch matched, the default working copies must also agree under
            // SVNUtil.SameText before the vaults count as equal.
            if (result)
                result = SVNUtil.SameText(defaultWorkingCopy, vault.GetDefaultWorkingCopy());
            return result;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1090)]
        public bool IsEqual(object vault)
        {
            return IsEqualImpl(vault as IVcsDesignVault);
        }

        protected virtual bool LoadFromIniImpl(IOptionsReader reader, string sectionName, string suffix)
        {
            // Each key is the section name, a fixed word and the suffix, so sectionName Vault with
            // suffix 1 reads key VaultRepoName1 in section Vault. The suffix lets several vaults
            // share one section, and missing string keys give empty strings.
            name = reader.ReadString(sectionName, sectionName + "RepoName" + suffix, "");
            repositoryAddress = reader.ReadString(sectionName, sectionName + "RepoRoot" + suffix, "");
            userName = reader.ReadString(sectionName, sectionName + "UserName" + suffix, "");
            this.defaultWorkingCopy = reader.ReadString(sectionName,sectionName + "DefaultWorkingCopy" + suffix,"");
            // Missing integer keys fall back to the current values, so a fresh vault keeps the
            // zero create kind and the eRepositoryTypeNotDefined set by the constructor.
            this.createKind = (TCreateKind)reader.ReadInteger(sectionName, sectionName + "ProviderKind" + suffix, (int)createKind);

            this.repositoryType = (TRepositoryType)reader.ReadInteger(sectionName, sectionName + "RepositoryType" + suffix, (int)repositoryType);
            // Reports success only when a non-empty name was read; the other fields are assigned
            // even when it returns false.
            return !(string.IsNullOrEmpty(name));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never), DispId(1091)]
        public bool LoadFromIni(object reader, string sectionName, string suffix)
        {
            return LoadFromIniImpl(reader as IOptionsReader, sectionName, suffix);
        }

        protected virtual bool RunPropertiesFormImpl(IVcsFileNames existingNames, bool createNew)
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1092)]
        public bool RunPropertiesForm(object existingNames, bool createNew)
        {
            return RunPropertiesFormImpl(existingNames as IVcsFileNames, createNew);
        }

        protected virtual void SaveToIniImpl(IOptionsWriter writer, string sectionName, string suffix)
        {
            // Writes the same keys LoadFromIni reads, so the key words and the suffix placement
            // must stay in step between the two methods.
            writer.WriteString(sectionName, sectionName + "RepoName" + suffix, name);
            writer.WriteString(sectionName, sectionName + "RepoRoot" + suffix, repositoryAddress);
            writer.WriteString(sectionName, sectionName + "UserName" + suffix, userName);
            writer.WriteString(sectionName, sectionName + "DefaultWorkingCopy" + suffix, defaultWorkingCopy);
            writer.WriteInteger(sectionName, sectionName + "ProviderKind" + suffix, (int)createKind);
            writer.WriteInteger(sectionName, sectionName + "RepositoryType" + suffix, (int)repositoryType);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1093)]
        public void SaveToIni(object writer, string sectionName, string suffix)
        {
            SaveToIniImpl(writer as IOptionsWriter, sectionName, suffix);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1094)]
        public void SetName(string value)
        {
            name = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1095)]
        public void SetActivated(bool value)
        {
            activated = value;
        }

        protected virtual void SetRepositoryAddressImpl(string value)
        {
            repositoryAddress = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1096)]
        public void SetRepositoryAddress(string value)
        {
            SetRepositoryAddressImpl(value);
        }

        /// <summary>
        /// Override this method to get the current SVN status from the repository
        /// </summary>
        protected virtual string StatusImpl()
        {
            return "NOT IMPLEMENTED";
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(1097)]
        public string Status()
        {
            return StatusImpl();
        }

        #endregion


        #region Utility for getting username/password
        /// <summary>
        /// Get the DXP credentials
        /// </summary>
        private bool GetDXPAppsCredentials(out string userName, out string password)
        {
            // Both outputs start empty, so callers get empty strings rather than stale values when
            // no server manager or user info is available; the false result marks that case.
            bool result = false;
            userName = String.Empty;
            password = String.Empty;
            IEDMS_DXPServerManager dxpServerManager = EDP.Utils.GetDXPServerManager();
            if (dxpServerManager != null)
            {
                IEDMS_DXPServerUserInfo userInfo = IEDMS_DXPServerManagerHelper.GetUserInfo(dxpServerManager);
                if (userInfo != null)
                {
                    userName = userInfo.GetUserName();
                    // When the user info carries a non-empty domain, its GUID is returned in place
                    // of a password.
                    if (!String.IsNullOrEmpty(userInfo.GetDomain()))
                        password = userInfo.GetGUID();
                    else
                        password = userInfo.GetPassword();
                    result = true;
                }
            }
            return result;
        }

        #endregion

        #region Internal methods used by subclasses

        protected virtual string GetUserNameImpl()
        {
            // ensure correct settings for DXP managed repositories
            if ((createKind == TCreateKind.eDesignVaultOpen) || (createKind == TCreateKind.eDesignVaultCreate))
            {
                // Only the open and create kinds on a DXP-managed repository switch to server
                // credentials; any other combination returns the stored field.
                if (repositoryType == TRepositoryType.eRepositoryTypeDXPManaged)
                {
                    // These locals shadow the fields of the same names, so the stored credentials
                    // are left untouched.
                    string password;
                    string userName;
                    // The success flag is ignored, so when credentials are unavailable this
                    // returns an empty string rather than the stored user name.
                    GetDXPAppsCredentials(out userName, out password);
                    return userName;
                }
            }
            return userName;

        }
        protected virtual void SetUserNameImpl(string value)
        {
            userName = value;
        }

        protected virtual string GetPasswordImpl()
        {
            // ensure correct settings for DXP managed repositories
            if ((createKind == TCreateKind.eDesignVaultOpen) || (createKind == TCreateKind.eDesignVaultCreate))
            {
                // Same rule as GetUserNameImpl: server credentials replace the stored password,
                // and an empty string comes back when they cannot be read.
                if (repositoryType == TRepositoryType.eRepositoryTypeDXPManaged)
                {
                    string password;
                    string userName;
                    GetDXPAppsCredentials(out userName, out password);
                    return password;
                }
            }
            return password;
        }
        protected virtual void SetPasswordImpl(string value)
        {
            this.password = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2294)]
        public string GetUserName()
        {
            return GetUserNameImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2295)]
        public void SetUserName(string value)
        {
            SetUserNameImpl(value);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2296)]
        public string GetPassword()
        {
            return GetPasswordImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2297)]
        public void SetPassword(string value)
        {
            SetPasswordImpl(value);
        }

        protected virtual string GetDefaultWorkingCopyImpl()
        {
            return defaultWorkingCopy;
        }
        protected virtual void SetDefaultWorkingCopyImpl(string value)
        {
            this.defaultWorkingCopy = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2298)]
        public string GetDefaultWorkingCopy()
        {
            return GetDefaultWorkingCopyImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2299)]
        public void SetDefaultWorkingCopy(string value)
        {
            SetDefaultWorkingCopyImpl(value);
        }


        protected virtual TCreateKind GetCreateKindKindImpl()
        {
            return createKind;
        }
        protected virtual void SetCreateKindKindImpl(TCreateKind value)
        {
            this.createKind = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2300)]
        public int Internal_GetCreateKindKind()
        {
            // The create kind crosses COM as an int, while the Impl works with the enum.
            return (int)GetCreateKindKindImpl();
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2301)]
        public void SetCreateKindKind(int value)
        {
            // Any integer is cast to TCreateKind without a range check, so out-of-range values are
            // stored as given and later written to the ini unchanged.
            SetCreateKindKindImpl((TCreateKind)value);
        }

        protected virtual string GetRepositoryAddressOnlyImpl()
        {
            // Can be overridden separately from GetRepositoryAddressImpl; by default both return
            // the same field.
            return repositoryAddress;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2302)]
        public string GetRepositoryAddressOnly()
        {
            return GetRepositoryAddressOnlyImpl();
        }

        protected virtual TRepositoryType GetRepositoryTypeImpl()
        {
            return repositoryType;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never), DispId(2303)]
        public int Internal_GetRepositoryType()
        {
            return (int)GetRepositoryTypeImpl();
        }

        protected virtual void SetRepositoryTypeImpl(TRepositoryType value)
        {
            this.repositoryType = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2304)]
        public void SetRepositoryType(int value)
        {
            // Cast without a range check; the stored value is what the credential getters compare
            // against eRepositoryTypeDXPManaged.
            SetRepositoryTypeImpl((TRepositoryType)value);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DispId(2305)]
        public string GetManagedRepositoryGUID()
        {
            // Unlike the other accessors, the GUID getter and setter have no Impl hook and use the
            // field directly, so subclasses cannot change them.
            return managedRepositoryGUID;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never), DispId(2306)]
        public void SetManagedRepositoryGUID(string value)
        {
            managedRepositoryGUID = value;
        }
        #endregion

        protected override bool SupportsServiceImpl(string argServiceName)
        {
            // Adds VcsDesignVault to the service names the base reports, so a query for it or for
            // any name the base supports returns true.
            return base.SupportsServiceImpl(argServiceName) || argServiceName == "VcsDesignVault";
        }

        public AbstractVcsDesignVault(TProviderType providerType)
        {
            this.providerType = providerType;
            // Repository type starts undefined and activation starts true; createKind keeps its
            // zero default until it is set or loaded.
            this.repositoryType = TRepositoryType.eRepositoryTypeNotDefined;
            this.activated = true;
        }
    }
}
