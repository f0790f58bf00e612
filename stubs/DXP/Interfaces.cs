// Stand-in for the Melnotro host SDK (not the real SDK): the interfaces that the host and the plug-in share.
using System.Windows.Forms;

namespace DXP
{
    public interface ITransportSet
    {
        int GetMask();
    }

    public interface IVcsFileNames
    {
        void Clear();
        void Add(string fileName);
        void AddStrings(object fileNames);
        void AddValue(string fileName, int value);
        void Delete(int index);
        int GetCount();
        string GetItems(int index);
        int GetValues(int index);
        int IndexOf(string fileName);
    }

    public interface IVcsRevisionInfo
    {
        string GetRevision();
        string GetUserName();
        string GetComment();
        double GetDateTime();
        bool GetCheckedOut();
        string GetLifeCyclePhase();
    }

    public interface IVcsRevisions
    {
        void Add(IVcsRevisionInfo revisionInfo);
        int GetCount();
        IVcsRevisionInfo GetItem(int index);
    }

    public interface IVcsBackgroundThread
    {
        void Internal_ReportStatus(object vcsProject, string fileName, ITransportSet status);
    }

    public interface IVCSAddFilesSettings
    {
    }

    public interface IDXPProject
    {
    }

    public interface IOptionsPage
    {
        Form GetForm();
    }

    public interface IOptionsReader
    {
        string ReadString(string section, string key, string defaultValue);
        bool ReadBoolean(string section, string key, bool defaultValue);
        int ReadInteger(string section, string key, int defaultValue);
    }

    public interface IOptionsWriter
    {
        void WriteString(string section, string key, string value);
        void WriteBoolean(string section, string key, bool value);
        void WriteInteger(string section, string key, int value);
        void EraseSection(string section);
    }

    public interface IOptionsManager
    {
        IOptionsReader GetOptionsReader(string name, string subName);
        IOptionsWriter GetOptionsWriter(string name);
    }

    public interface IServerModule
    {
    }

    public interface IDXPWorkSpace
    {
        IDXPProject DM_GetProjectFromPath(string path);
    }

    public interface IClient
    {
        IOptionsManager GetOptionsManager();
        IServerModule GetServerModuleByName(string name);
        IDXPWorkSpace GetDXPWorkspace();
    }

    public interface IVcsManager
    {
        object Internal_GetProviderByType(int providerType);
        ITransportSet Internal_GetDocumentStatus(string fileName);
        string GetLocationInRepository(IVcsProject vcsProject, string path);
        void Refresh(object fileNames);
        string GetSVNDblibWorkingDirectoryNameFromRepositoryPath(string repositoryPath, string repositoryURL);
        string GetState_SVNDbLibRepositoryWorkingFolder();
    }

    public interface IEDMS_DXPServerUserInfo
    {
        string GetUserName();
        string GetDomain();
        string GetGUID();
        string GetPassword();
    }

    public interface IEDMS_DXPServerManager
    {
        IEDMS_DXPServerUserInfo GetUserInfo();
    }

    public interface ISVNConnectionString
    {
        string GetState_UserName();
        string GetState_Password();
        string GetState_Method();
        string GetState_NetworkRepository_Server();
        string GetState_NetworkRepository_Port();
        string GetState_FileRepository_Location();
        string GetState_SubDirectoryInRepository();
        string GetState_WorkingCopyFullPath();
        string GetState_AsURL();
        void SetState_UserName(string value);
        void SetState_Password(string value);
        void SetState_Method(string value);
        void SetState_NetworkRepository_Server(string value);
        void SetState_NetworkRepository_Port(string value);
        void SetState_FileRepository_Location(string value);
        void SetState_SubDirectoryInRepository(string value);
        void SetState_WorkingCopyFullPath(string value);
        void SetState_AsURL(string value);
    }

    public interface IVcsProvider
    {
        string GetName();
        bool GetValid();
        object Internal_GetOptionPage();
        object Internal_CreateProject();
        bool GetAutoConnect();
        int CreateRepository(ref string repositoryAddress);
        bool CreateRepositorySilently(ref string repositoryAddress, bool data);
        bool CheckRepository(ref string repositoryAddress);
        bool SelectModule(string auxProject, ref string module);
        bool BrowseRepository(ref string repositoryAddress);
        object Internal_ListRepository(string repositoryAddress, string path, bool recursive);
        int Download(string repositoryAddress, string fileName, string localDirectory);
        int ShallowCheckOut(string repositoryAddress, string path, string localDirectory);
        string Commit(string repositoryAddress, string localDirectory, string comment, object fileNames);
        int Resolve(string localDirectory, object fileNames);
        int Update(string repositoryAddress, string localDirectory);
        string Import(string repositoryAddress, string path, string localDirectory, string comment);
        string Export(string repositoryAddress, string path, string localDirectory);
        bool RepositoryPathExists(string repositoryAddress, string path);
        int CheckOut(string repositoryAddress, string path, string localDirectory);
        string AddFiles(string repositoryAddress, string localDirectory, string comment, object localFilePaths, bool commit);
        string DeleteInRepository(string repositoryAddress, string comment, object repositoryPaths);
        string Delete(string repositoryAddress, object localPaths);
        string Revert(string repositoryAddress, object localPaths);
        string Move(string repositoryAddress, string srcPath, string destPath);
        bool IsUnderVersionControl(string directory);
        void ReloadOptions();
        void SaveOptions();
        void LoadDesignVaultsFromIni(object reader, string sectionName);
        bool CanCreateDesignVault();
        object Internal_CreateDesignVault();
        object Internal_AddRegisteredDesignVault();
        void ClearRegisteredDesignVaults();
        object Internal_GetRegisteredDesignVault(int i);
        int RegisteredDesignVaultCount();
        object Internal_DesignVaultForFolder(string directory);
    }

    public interface ISVNVcsProvider
    {
        object Internal_CreateSVNConnectionString();
        bool RunModuleSelectForm(object svnConnectionString, ref string directoryInRepository);
        bool UpdateWorkingCopyIfNecessary(string fileName, string searchDirectories, string repositoryURL);
    }

    public interface IVcsProject
    {
        void LoadFromFile(string fileName);
        void SaveToFile(string fileName);
        int GetProjPath(object designVault);
        int OpenProject();
        int CloseProject();
        int RemoveProject(object fileNames, string comment);
        int RunVcs(object fileNames);
        ITransportSet Internal_GetStatus(string fileName, object thread);
        int Properties(string fileName);
        int Diff(string fileName);
        ITransportSet Internal_GetStatusWithPrefetch(string fileName, object thread);
        string Add(object fileNames, string comment, ITransportSet flags);
        int CheckIn(object fileNames, string comment);
        int CheckInKeep(object fileNames, string comment);
        int Lock(object fileNames, string comment);
        int Remove(object fileNames, string comment);
        int Unlock(object fileNames);
        int Get(object fileNames);
        int History(object fileNames);
        int Update(object fileNames, bool force);
        int Commit(object fileNames, string comment);
        int Resolve(object fileNames);
        object Internal_GetRevisions(string fileName, object thread);
        int GetRevision(string fileName, string revision, string revisionFileName);
        int Rename(string oldName, string newName);
        int GetCommandOptions(int command);
        bool SupportsCommand(int command, string fileName);
        bool GetConnected();
        bool GetUseCommit();
        string GetUserName();
        string GetProjectName();
        string GetLocalProj();
        string GetAuxProj();
        bool GetCanCache();
        void SetUserName(string value);
        void SetProjectName(string value);
        void SetLocalProj(string value);
        void SetAuxProj(string value);
        string CheckoutProject(object designVault, string path, string localPath, string relPath);
        void LinkLocalFolder(string localFolderFullPath);
        void BringToDate(string localFolderFullPath);
        void InitializeAndAddFiles(IVCSAddFilesSettings settings);
        string GetLocationInRepository(string fullPath);
        bool CanGetLocationInRepository();
        string CheckoutProjectSilently();
        void List(string localFolderFullPath, object fileNames);
        int CleanUp(object folders);
        object Internal_GetProject();
        void SetProject(object project);
        string Export(string fileName, string localDirectory);
        string GetRepositoryRoot();
        object Internal_DesignVault();
        string DesignVaultName();
        int Internal_ProviderType();
        bool IsThreadSafe();
        string Delete(object fileNames);
        string Revert(object fileNames);
        string GetFilenameUniqueIDForRepository(string filename);
    }

    public interface IVcsDesignVault
    {
        string CommitCreation();
        void CopyTo(object vault);
        string GetName();
        bool GetActivated();
        object Internal_GetProvider();
        int Internal_GetProviderType();
        string GetRepositoryAddress();
        string Import(object vcsProject, string path, string localPath, object fileNames, string comment);
        void Initialize(object vcsProject, string path, string localPath);
        bool IsEqual(object vault);
        bool LoadFromIni(object reader, string sectionName, string suffix);
        bool RunPropertiesForm(object existingNames, bool createNew);
        void SaveToIni(object writer, string sectionName, string suffix);
        void SetName(string value);
        void SetActivated(bool value);
        void SetRepositoryAddress(string value);
        string Status();
        string GetUserName();
        void SetUserName(string value);
        string GetPassword();
        void SetPassword(string value);
        string GetDefaultWorkingCopy();
        void SetDefaultWorkingCopy(string value);
        int Internal_GetCreateKindKind();
        void SetCreateKindKind(int value);
        string GetRepositoryAddressOnly();
        int Internal_GetRepositoryType();
        void SetRepositoryType(int value);
        string GetManagedRepositoryGUID();
        void SetManagedRepositoryGUID(string value);
    }
}
