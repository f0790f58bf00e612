// Stand-in for the Melnotro host SDK (not the real SDK): the helper classes that turn the interfaces' raw
// values (ints, masks, objects) into the SDK's typed values.
using Melnotro.SDK;

namespace DXP
{
    public static class IClientHelper
    {
        public static IOptionsManager GetOptionsManager(IClient client)
        {
            return client.GetOptionsManager();
        }

        public static IServerModule GetServerModuleByName(IClient client, string name)
        {
            return client.GetServerModuleByName(name);
        }

        public static IDXPWorkSpace GetDXPWorkspace(IClient client)
        {
            return client.GetDXPWorkspace();
        }
    }

    public static class IOptionsManagerHelper
    {
        public static IOptionsReader GetOptionsReader(IOptionsManager manager, string name, string subName)
        {
            return manager.GetOptionsReader(name, subName);
        }

        public static IOptionsWriter GetOptionsWriter(IOptionsManager manager, string name)
        {
            return manager.GetOptionsWriter(name);
        }
    }

    public static class IDXPWorkSpaceHelper
    {
        public static IDXPProject DM_GetProjectFromPath(IDXPWorkSpace workSpace, string path)
        {
            return workSpace.DM_GetProjectFromPath(path);
        }
    }

    public static class IVcsManagerHelper
    {
        public static IVcsProvider GetProviderByType(this IVcsManager manager, TProviderType providerType)
        {
            return manager.Internal_GetProviderByType((int)providerType) as IVcsProvider;
        }

        public static TVCSStatusSet GetDocumentStatus(this IVcsManager manager, string fileName)
        {
            return new TVCSStatusSet(SetHelper<TVCSStatus>.GetEnumSet(manager.Internal_GetDocumentStatus(fileName), (int)TVCSStatus.Unknown));
        }
    }

    public static class IVcsProjectHelper
    {
        public static TVCSStatusSet GetStatus(this IVcsProject vcsProject, string fileName, IVcsBackgroundThread thread)
        {
            return new TVCSStatusSet(SetHelper<TVCSStatus>.GetEnumSet(vcsProject.Internal_GetStatus(fileName, thread), (int)TVCSStatus.Unknown));
        }
    }

    public static class IVcsBackgroundThreadHelper
    {
        public static void ReportStatus(this IVcsBackgroundThread thread, IVcsProject vcsProject, string fileName, TVCSStatusSet status)
        {
            thread.Internal_ReportStatus(vcsProject, fileName, new TransportSet(SetHelper<TVCSStatus>.GetSetMask(status, (int)TVCSStatus.Unknown)));
        }
    }

    public static class IVcsDesignVaultHelper
    {
        public static TCreateKind GetCreateKindKind(this IVcsDesignVault vault)
        {
            return (TCreateKind)vault.Internal_GetCreateKindKind();
        }

        public static void SetCreateKindKind(this IVcsDesignVault vault, TCreateKind value)
        {
            vault.SetCreateKindKind((int)value);
        }

        public static TRepositoryType GetRepositoryType(this IVcsDesignVault vault)
        {
            return (TRepositoryType)vault.Internal_GetRepositoryType();
        }

        public static void SetRepositoryType(this IVcsDesignVault vault, TRepositoryType value)
        {
            vault.SetRepositoryType((int)value);
        }

        public static TProviderType GetProviderType(this IVcsDesignVault vault)
        {
            return (TProviderType)vault.Internal_GetProviderType();
        }
    }

    public static class IEDMS_DXPServerManagerHelper
    {
        public static IEDMS_DXPServerUserInfo GetUserInfo(IEDMS_DXPServerManager manager)
        {
            return manager == null ? null : manager.GetUserInfo();
        }
    }
}
