// Stand-in for SharpSvn (not the real library): the args classes of the calls it makes to Debian's svn and svnadmin.
namespace SharpSvn
{
    /// <summary>Base of every args class: what to do when svn fails or warns.</summary>
    public abstract class SvnClientArgs
    {
        /// <summary>Throw <see cref="SvnException"/> on failure (default); when false the call returns false.</summary>
        public bool ThrowOnError { get; set; } = true;

        /// <summary>Count a warning of svn (exit code 0, "svn: warning:" on stderr) as a failure.</summary>
        public bool ThrowOnWarning { get; set; }
    }

    public class SvnAddArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Infinity;
        public bool Force { get; set; }
    }

    public class SvnCheckOutArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Infinity;
        public bool IgnoreExternals { get; set; }
    }

    public class SvnUpdateArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Infinity;
    }

    public class SvnCommitArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Infinity;
        public string LogMessage { get; set; }
    }

    public class SvnLockArgs : SvnClientArgs
    {
        public string Comment { get; set; }
        public bool StealLock { get; set; }
    }

    public class SvnUnlockArgs : SvnClientArgs
    {
        public bool BreakLock { get; set; }
    }

    public class SvnDeleteArgs : SvnClientArgs
    {
        public bool Force { get; set; }
        /// <summary>Used by <see cref="SvnClient.RemoteDelete"/> only.</summary>
        public string LogMessage { get; set; }
    }

    public class SvnStatusArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Infinity;
        /// <summary>Also give unchanged entries (svn status -v).</summary>
        public bool RetrieveAllEntries { get; set; }
        /// <summary>Also ask the repository (svn status -u).</summary>
        public bool RetrieveRemoteStatus { get; set; }
    }

    public class SvnListArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Children;
        /// <summary>The stand-in always gives the node kind, which is all it gives.</summary>
        public SvnDirEntryItems RetrieveEntries { get; set; } = SvnDirEntryItems.Kind;
        /// <summary>The stand-in gives no locks in a list.</summary>
        public bool RetrieveLocks { get; set; }
    }

    public class SvnInfoArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Empty;
    }

    public class SvnCreateDirectoryArgs : SvnClientArgs
    {
        public bool CreateParents { get; set; }
        public string LogMessage { get; set; }
    }

    public class SvnLogArgs : SvnClientArgs
    {
        /// <summary>svn log --with-all-revprops (the stand-in's event args carry no properties).</summary>
        public bool RetrieveAllProperties { get; set; }
        /// <summary>svn log -v (the stand-in's event args carry no changed paths).</summary>
        public bool RetrieveChangedPaths { get; set; }
        /// <summary>svn log -g (merged revisions are not given as entries of their own).</summary>
        public bool RetrieveMergedRevisions { get; set; }
    }

    public class SvnMoveArgs : SvnClientArgs
    {
        public bool CreateParents { get; set; }
    }
}
