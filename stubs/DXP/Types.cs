// Stand-in for the Melnotro host SDK (not the real SDK): the enums, sets and base class that the plug-in uses.
using System;
using System.Collections.Generic;
using DXP;

namespace DXP
{
    // One status may go by several names in the plug-in's files; such names share one value.
    public enum TVCSStatus
    {
        VCS_REPOSITORY = 0, eStatus_CheckedInLocally = 0,
        VCS_ADDED = 1,
        VCS_MISSING = 2,
        VCS_OUTOFDATE = 3, eStatus_OutOfDate = 3, dms_OutOfDateWithRespect = 3,
        VCS_DELETED = 4,
        VCS_MODIFIED = 5, eStatus_ModifiedLocally = 5, dms_Edited = 5,
        VCS_LOCKED = 6,
        VCS_CHECKEDOUT = 7, dms_Locked_By_You = 7,
        VCS_LOCKCHANGED = 8,
        Unknown = 9, VCSST_Unknown = 9,
    }

    public enum TVcsAddFlag
    {
        TVCS_ADD_RECURSIVE = 0,
        afInitializeIfNecessary = 1,
    }

    public enum TVcsCommand
    {
        TVCSC_Add, TVCSC_Remove, TVCSC_Get, TVCSC_Update, TVCSC_Commit, TVCSC_CheckIn, TVCSC_History, TVCSC_Diff,
        TVCSC_RunVcs, TVCSC_GetStatus, TVCSC_GetStatusWithPrefetch, TVCSC_GetRevision, TVCSC_GetRevisions,
        TVCSC_Properties, TVCSC_Resolve, TVCSC_Delete, TVCSC_Revert, TVCSC_Import, TVCSC_Export, TVCSC_CleanUp,
        TVCSC_Lock, TVCSC_Unlock, TVCSC_Rename, TVCSC_List,
    }

    public enum TProviderType
    {
        PT_SVN = 0,
        PROVIDER_TYPE_REMOTE = 1,
    }

    public enum TCreateKind
    {
        eDesignVaultOpen = 0,
        eDesignVaultCreate = 1,
        ckDefaultWorkingCopy = 2,
        ckPersonalDesignVault = 3,
        CK_MELNOTRO_VAULT_GIT = 4,
    }

    public enum TRepositoryType
    {
        RT_LAN = 0,
        eRepositoryTypeDXPManaged = 1,
        eRepositoryTypeNotDefined = 2,
    }

    public class TVCSStatusSet : HashSet<TVCSStatus>
    {
        public TVCSStatusSet() { }
        public TVCSStatusSet(IEnumerable<TVCSStatus> items) : base(items) { }
    }

    public class TVcsAddFlagSet : HashSet<TVcsAddFlag>
    {
        public TVcsAddFlagSet() { }
        public TVcsAddFlagSet(IEnumerable<TVcsAddFlag> items) : base(items) { }
    }

    public class SupportService
    {
        public bool SupportsService(string serviceName)
        {
            return SupportsServiceImpl(serviceName);
        }

        protected virtual bool SupportsServiceImpl(string serviceName)
        {
            return false;
        }
    }
}

namespace Melnotro.SDK
{
    // A set passed to and from the host as a bit mask of enum values 0..maxValue.
    public class TransportSet : ITransportSet
    {
        private readonly int mask;

        public TransportSet(int mask)
        {
            this.mask = mask;
        }

        public int GetMask()
        {
            return mask;
        }
    }

    public static class SetHelper<T> where T : struct
    {
        public static int GetSetMask(IEnumerable<T> set, int maxValue)
        {
            int mask = 0;
            foreach (T item in set)
            {
                int value = Convert.ToInt32(item);
                if (value >= 0 && value <= maxValue)
                    mask |= 1 << value;
            }
            return mask;
        }

        public static IEnumerable<T> GetEnumSet(ITransportSet set, int maxValue)
        {
            int mask = set == null ? 0 : set.GetMask();
            for (int value = 0; value <= maxValue; value++)
                if ((mask & (1 << value)) != 0)
                    yield return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
