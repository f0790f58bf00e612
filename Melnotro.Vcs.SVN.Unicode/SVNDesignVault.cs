/*
 * Subversion design vault that stores its repository as a URL without a password, with credentials
 * kept separately. For each operation it rebuilds a full connection string and hands SVNProxy a
 * throwaway SVNConnectionString built from that address. Import creates the target module if a
 * status check fails, adds the known files, and rolls back on error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using static DXP.GlobalVars;

namespace Melnotro.Vcs.SVN.Unicode
{
    public class SVNDesignVault
        : AbstractVcsDesignVault
    {
        #region Constructor
        public SVNDesignVault()
            : base(DXP.TProviderType.PT_SVN)
        {
        }
        #endregion

        #region Overridable methods
        protected override string CommitCreationImpl()
        {
            SVNProvider provider = new SVNProvider();
            return provider.CommitCreationOfDesignVault(GetRepositoryAddress());
        }

        /// <summary>
        /// Re-encodes the stored address through SVNConnectionString, including any password the
        /// decode yields.
        /// </summary>
        protected override string GetRepositoryAddressImpl()
        {
            SVNConnectionString rootConnection = new SVNConnectionString();
            rootConnection.ImportFrom_FullConnectionString(RepositoryAddress);
            return rootConnection.ExportTo_FullConnectionString(true);
        }

        protected override string ImportImpl(DXP.IVcsProject vcsProject, string path, string localPath, DXP.IVcsFileNames fileNames, string comment)
        {
            string createError = null; // stays null where the folder was there already, so a failed import keeps it
            if (!(vcsProject is ISVNUnicodeProject))
                return "Can't import non-Unicode project into SVN Unicode Design Vault";

            SVNConnectionString root = new SVNConnectionString();
            // The vault address joined with the project path becomes the import target, with the
            // local folder as its working copy.
            root.ImportFrom_FullConnectionString(Path.Combine(GetRepositoryAddress(), path ?? ""));
            root.WorkingCopyFullPath = localPath;
            // A non-empty status text means the target could not be reached as it is, so the
            // module is created first.
            if (PathStatus(root.ExportTo_FullConnectionString(true)) != String.Empty)
                createError = SVNProxy.GetInstance(null).CreateModule(root);

            const DXP.TVCSStatus statusUnknown = DXP.TVCSStatus.VCSST_Unknown;
            // Walks backwards so Delete(i) does not shift entries still to be visited; files whose
            // status includes Unknown are left out of the add.
            for (int i = fileNames.GetCount() - 1; i >= 0; i--)
                if (DXP.IVcsProjectHelper.GetStatus(vcsProject, fileNames.GetItems(i), null).Contains(statusUnknown))
                    fileNames.Delete(i);

            string onImportError = SVNProxy.GetInstance(null).AddFiles(root, comment, fileNames);
            // On failure the error is shown and the local folder link is reverted. The module is
            // deleted only when CreateModule ran here and returned an empty string.
            if (onImportError != String.Empty)
            {
                DXP.Utils.ShowError(onImportError);
                List<String> folderLinks = new List<String>();
                folderLinks.Add(localPath);
                SVNProxy.GetInstance(null).RevertFolderLinks(folderLinks);
                if (createError == String.Empty)
                    SVNProxy.GetInstance(null).DeleteModule(root);
            }

            return onImportError;
        }

        protected override void InitializeImpl(DXP.IVcsProject vcsProject, string path, string localPath)
        {
            ISVNUnicodeProject unicodeProject = vcsProject as ISVNUnicodeProject;
            if (unicodeProject == null)
                return;

            // The project's connection string gets the vault-based address and the local folder,
            // and the vault credentials are set after the import so they replace any decoded ones.
            SVNConnectionString root = unicodeProject.GetConnectionString();
            root.ImportFrom_FullConnectionString(Path.Combine(GetRepositoryAddress(), path ?? ""));
            root.WorkingCopyFullPath = localPath;

            root.UserName = UserName;
            root.Password = Password;
        }

        protected override bool RunPropertiesFormImpl(DXP.IVcsFileNames existingNames, bool createNew)
        {
            return SVNDesignVaultForm.Run(this, existingNames, createNew);
        }

        protected override void SetRepositoryAddressImpl(string value)
        {
            // Credentials are copied into the vault's own fields, and only the URL, which
            // ExportTo_URL builds without a password, is stored as the address.
            SVNConnectionString root = new SVNConnectionString();
            root.ImportFrom_FullConnectionString(value);
            UserName = root.UserName;
            Password = root.Password;
            RepositoryAddress = root.ExportTo_URL();
        }

        protected override string StatusImpl()
        {
            return PathStatus(GetRepositoryAddress());
        }
        #endregion

        #region Expose properties to COM
        /// <summary>
        /// COM-visible wrappers over the base class's address and credential accessors.
        /// </summary>
        public string Root
        {
            get
            {
                return GetRepositoryAddress();
            }
            set
            {
                SetRepositoryAddress(value);
            }
        }

        public string UserName
        {
            get
            {
                return GetUserName();
            }
            set
            {
                SetUserName(value);
            }
        }

        public string Password
        {
            get
            {
                return GetPassword();
            }
            set
            {
                SetPassword(value);
            }
        }
        #endregion

        #region Support
        /// <summary>
        /// Returns an empty string when the repository answers, otherwise an error text; callers
        /// treat any non-empty result as a failure.
        /// </summary>
        protected string PathStatus(string fullRepositoryPath)
        {
            // For this create kind the sign-in check runs before any SVN call is made.
            if (CreateKind == DXP.TCreateKind.CK_MELNOTRO_VAULT_GIT && DXP.IEDMS_DXPServerManagerHelper.GetUserInfo(EDP.Utils.GetDXPServerManager()) == null)
                return "Please, sign in to Melnotro Vault in order to use this repository";

            SVNConnectionString root = new SVNConnectionString();
            root.ImportFrom_FullConnectionString(fullRepositoryPath);
            root.UserName = UserName;
            root.Password = Password;
            SvnRunFlags flags = new SvnRunFlags();
            // LAN repositories pass the flag that suppresses the password prompt during the check.
            if (GetRepositoryTypeImpl() == DXP.TRepositoryType.RT_LAN)
                flags.Add(SvnRunFlag.eSvnRun_SuppressPasswordPrompt);

            string statusError = string.Empty;
            if (SVNProxy.GetInstance(null).CheckRepositoryWithReply(root, flags, out statusError))
                return string.Empty;
            else
                return statusError;
        }
        #endregion
    }
}
