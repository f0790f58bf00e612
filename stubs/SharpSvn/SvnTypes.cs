// Stand-in for SharpSvn (not the real library): enums, targets and results of the calls it makes to Debian's svn and svnadmin.
namespace SharpSvn
{
    using System;
    using System.Globalization;

    public enum SvnDepth
    {
        Empty,
        Children,
        Infinity,
    }

    public enum SvnAccept
    {
        /// <summary>The file as it is in the working copy (svn resolve --accept working).</summary>
        Merged,
    }

    [Flags]
    public enum SvnDirEntryItems
    {
        Kind = 1,
    }

    public enum SvnNodeKind
    {
        None,
        File,
        Directory,
    }

    /// <summary>svn's status item names ("unversioned" is NotVersioned).</summary>
    public enum SvnStatus
    {
        None,
        NotVersioned,
        Normal,
        Added,
        Missing,
        Deleted,
        Replaced,
        Modified,
        Merged,
        Conflicted,
        Ignored,
        Obstructed,
        External,
        Incomplete,
    }

    /// <summary>What a command works on: a local path or a URL (with a peg revision).</summary>
    public abstract class SvnTarget
    {
        /// <summary>The argument handed to svn.</summary>
        internal abstract string SvnArgument { get; }

        public static SvnTarget FromString(string value)
        {
            return SvnTools.IsUrl(value) ? new SvnUriTarget(value, -1) : (SvnTarget)new SvnPathTarget(value);
        }

        public static SvnUriTarget FromUri(Uri value)
        {
            return new SvnUriTarget(value.AbsoluteUri, -1);
        }

        public override string ToString()
        {
            return SvnArgument;
        }
    }

    public sealed class SvnUriTarget : SvnTarget
    {
        private readonly string url;
        private readonly long revision;

        /// <summary>The URL (handed to svn as it is) at a peg revision.</summary>
        public SvnUriTarget(string uri, long revision)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            this.url = uri;
            this.revision = revision;
        }

        internal override string SvnArgument
        {
            get { return revision >= 0 ? url + "@" + revision.ToString(CultureInfo.InvariantCulture) : SvnTools.NoPeg(url); }
        }
    }

    public sealed class SvnPathTarget : SvnTarget
    {
        private readonly string path;

        internal SvnPathTarget(string path)
        {
            this.path = path;
        }

        internal override string SvnArgument
        {
            get { return SvnTools.LocalArgument(path); }
        }
    }

    public class SvnLockInfo
    {
        public string Token { get; internal set; }
    }

    public class SvnDirEntry
    {
        public SvnNodeKind NodeKind { get; internal set; }
    }

    public class SvnListEventArgs : EventArgs
    {
        /// <summary>Relative to the target, with '/'; empty for the target itself.</summary>
        public string Path { get; internal set; }
        public SvnDirEntry Entry { get; internal set; }
    }

    public class SvnStatusEventArgs : EventArgs
    {
        public string FullPath { get; internal set; }
        public SvnNodeKind NodeKind { get; internal set; }
        public SvnStatus LocalContentStatus { get; internal set; }
        /// <summary>The working copy is locked (svn's wc-locked): a cleanup is due.</summary>
        public bool Wedged { get; internal set; }
        /// <summary>The lock token held by this working copy, or null.</summary>
        public SvnLockInfo LocalLock { get; internal set; }
        /// <summary>The lock in the repository (with RetrieveRemoteStatus), or null.</summary>
        public SvnLockInfo RemoteLock { get; internal set; }
        /// <summary>The repository has a newer text or properties (with RetrieveRemoteStatus).</summary>
        public bool IsRemoteUpdated { get; internal set; }
    }

    public class SvnInfoEventArgs : EventArgs
    {
        public string Path { get; internal set; }
        /// <summary>Ends in '/' for a directory, as SharpSvn's does.</summary>
        public Uri Uri { get; internal set; }
        /// <summary>Ends in '/', as SharpSvn's does.</summary>
        public Uri RepositoryRoot { get; internal set; }
        public Guid RepositoryId { get; internal set; }
        public string RepositoryIdValue { get; internal set; }
        public long Revision { get; internal set; }
        public string LastChangeAuthor { get; internal set; }
        public long LastChangeRevision { get; internal set; }
        public DateTime LastChangeTime { get; internal set; }
        public bool Conflicted { get; internal set; }
    }

    public class SvnLogEventArgs : EventArgs
    {
        public long Revision { get; internal set; }
        public string Author { get; internal set; }
        public string LogMessage { get; internal set; }
        /// <summary>UTC.</summary>
        public DateTime Time { get; internal set; }
    }

    /// <summary>Raised when svn fails for want of credentials; fill in UserName and Password, or set Cancel.</summary>
    public class SvnUserNamePasswordEventArgs : EventArgs
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Cancel { get; set; }
    }

    public class SvnException : Exception
    {
        public SvnException(string message)
            : base(message)
        {
        }
    }
}
