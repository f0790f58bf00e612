// Stand-in for SharpSvn (not the real library): SvnClient and SvnRepositoryClient run Debian's svn and svnadmin.
namespace SharpSvn
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>Runs svn or svnadmin as a child process: the one place where a command is started.</summary>
    internal static class SvnProcess
    {
        /// <summary>
        /// SharpSvn calls the Subversion libraries inside the process, whereas this stub starts the
        /// svn and svnadmin programs, so behaviour, messages and the version follow whatever
        /// command-line client is installed.
        /// </summary>
        internal static int Run(string program, IEnumerable<string> arguments, out byte[] output, out string error)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, String.Join(" ", arguments.Select(Quote)))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8,
            };
            startInfo.EnvironmentVariables["LC_ALL"] = "C.UTF-8"; // English messages, UTF-8 paths

            using (Process process = Process.Start(startInfo))
            using (MemoryStream stdout = new MemoryStream())
            {
                process.StandardInput.Close();
                var stderr = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(stdout);
                process.WaitForExit();
                output = stdout.ToArray();
                error = stderr.Result.Trim();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// One argument of ProcessStartInfo.Arguments: Mono on Unix splits that string by shell rules, where inside
        /// double quotes only " \ $ ` need a backslash.
        /// </summary>
        private static string Quote(string argument)
        {
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char c in argument)
            {
                if (c == '"' || c == '\\' || c == '$' || c == '`')
                {
                    quoted.Append('\\');
                }
                quoted.Append(c);
            }
            return quoted.Append('"').ToString();
        }
    }

    public static class SvnTools
    {
        private static readonly Regex urlPattern = new Regex(@"^[A-Za-z][A-Za-z0-9+.\-]*://");

        /// <summary>The full, normalized local path, without a trailing separator; throws on a URL.</summary>
        public static string GetTruePath(string path, bool bestEffort)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (IsUrl(path))
            {
                throw new ArgumentException("Not a local path: " + path, nameof(path));
            }

            string fullPath = Path.GetFullPath(path.Replace('\\', '/'));
            string root = Path.GetPathRoot(fullPath);
            while (fullPath.Length > root.Length &&
                (fullPath.EndsWith("/", StringComparison.Ordinal) || fullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)))
            {
                fullPath = fullPath.Substring(0, fullPath.Length - 1);
            }
            return bestEffort || File.Exists(fullPath) || Directory.Exists(fullPath) ? fullPath : null;
        }

        internal static bool IsUrl(string value)
        {
            return value != null && urlPattern.IsMatch(value);
        }

        /// <summary>A local path as svn on this machine takes it, where svn reads a peg revision.</summary>
        internal static string LocalArgument(string path)
        {
            return NoPeg(LocalPath(path));
        }

        /// <summary>A local path as svn on this machine takes it, where svn reads no peg revision (checkout and move destinations).</summary>
        internal static string LocalPath(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>svn reads a last '@' in the last segment as a peg revision: a trailing '@' keeps the name whole.</summary>
        internal static string NoPeg(string target)
        {
            return target.IndexOf('@', target.LastIndexOf('/') + 1) >= 0 ? target + "@" : target;
        }
    }

    public sealed class SvnAuthentication
    {
        internal string UserName { get; private set; }
        internal string Password { get; private set; }

        /// <summary>Raised when svn fails for want of credentials; the command is run again with what the handler gives.</summary>
        public event EventHandler<SvnUserNamePasswordEventArgs> UserNamePasswordHandlers;

        /// <summary>Hands these credentials to every later command of the client.</summary>
        public void ForceCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        internal bool Ask(object sender)
        {
            EventHandler<SvnUserNamePasswordEventArgs> handlers = UserNamePasswordHandlers;
            if (handlers == null)
            {
                return false;
            }

            SvnUserNamePasswordEventArgs e = new SvnUserNamePasswordEventArgs();
            handlers(sender, e);
            if (e.Cancel || e.UserName == null)
            {
                return false;
            }
            ForceCredentials(e.UserName, e.Password);
            return true;
        }
    }

    public class SvnRepositoryClient : IDisposable
    {
        public bool CreateRepository(string repositoryPath)
        {
            byte[] output;
            string error;
            if (SvnProcess.Run("svnadmin", new[] { "create", SvnTools.LocalPath(repositoryPath) }, out output, out error) != 0)
            {
                throw new SvnException(error);
            }
            return true;
        }

        public void Dispose()
        {
        }
    }

    public class SvnClient : IDisposable
    {
        /// <summary>svn's codes for a failed authentication or authorization (svn://, file://, http(s)://).</summary>
        private static readonly Regex authenticationFailure = new Regex(@"\bE(170001|215004|175013)\b");
        private const int MaxAsked = 3;
        private static Version version;
        private readonly SvnAuthentication authentication = new SvnAuthentication();

        public SvnAuthentication Authentication
        {
            get { return authentication; }
        }

        /// <summary>The version of the svn that does the work.</summary>
        public static Version Version
        {
            get
            {
                if (version == null)
                {
                    byte[] output;
                    string error;
                    if (SvnProcess.Run("svn", new[] { "--version", "--quiet" }, out output, out error) != 0)
                    {
                        throw new SvnException(error);
                    }
                    version = new Version(Regex.Match(Encoding.UTF8.GetString(output), @"\d+(\.\d+)+").Value);
                }
                return version;
            }
        }

        public bool Add(string path, SvnAddArgs args)
        {
            List<string> command = new List<string> { "add", "--depth", Depth(args.Depth) };
            if (args.Force)
            {
                command.Add("--force");
            }
            command.Add(SvnTools.LocalArgument(path));
            return Run(args, command);
        }

        public bool CheckOut(SvnUriTarget url, string path, SvnCheckOutArgs args)
        {
            List<string> command = new List<string> { "checkout", "--depth", Depth(args.Depth) };
            if (args.IgnoreExternals)
            {
                command.Add("--ignore-externals");
            }
            command.Add(url.SvnArgument);
            command.Add(SvnTools.LocalPath(path));
            return Run(args, command);
        }

        public bool Update(string path, SvnUpdateArgs args)
        {
            return Update(new[] { path }, args);
        }

        public bool Update(ICollection<string> paths, SvnUpdateArgs args)
        {
            return RunOnPaths(args, paths, "update", "--depth", Depth(args.Depth));
        }

        public bool Commit(ICollection<string> paths, SvnCommitArgs args)
        {
            return RunOnPaths(args, paths, "commit", "--depth", Depth(args.Depth), "-m", args.LogMessage ?? String.Empty, "--force-log");
        }

        public bool Revert(ICollection<string> paths)
        {
            return RunOnPaths(null, paths, "revert");
        }

        public bool Lock(ICollection<string> paths, SvnLockArgs args)
        {
            return RunOnPaths(args, paths, "lock", "-m", args.Comment ?? String.Empty, "--force-log", args.StealLock ? "--force" : null);
        }

        public bool Unlock(ICollection<string> paths, SvnUnlockArgs args)
        {
            return RunOnPaths(args, paths, "unlock", args.BreakLock ? "--force" : null);
        }

        public bool Delete(ICollection<string> paths, SvnDeleteArgs args)
        {
            return RunOnPaths(args, paths, "delete", args.Force ? "--force" : null);
        }

        /// <summary>
        /// The accept argument is ignored in this stub, which resolves every conflict with
        /// "--accept working"; SharpSvn resolves with the choice passed in.
        /// </summary>
        public bool Resolve(string path, SvnAccept accept)
        {
            return Run(null, new List<string> { "resolve", "--accept", "working", SvnTools.LocalArgument(path) });
        }

        public bool CleanUp(string path)
        {
            return Run(null, new List<string> { "cleanup", SvnTools.LocalArgument(path) });
        }

        public bool Move(string sourcePath, string toPath, SvnMoveArgs args)
        {
            List<string> command = new List<string> { "move" };
            if (args.CreateParents)
            {
                command.Add("--parents");
            }
            command.Add(SvnTarget.FromString(sourcePath).SvnArgument);
            command.Add(SvnTools.IsUrl(toPath) ? toPath : SvnTools.LocalPath(toPath));
            return Run(args, command);
        }

        /// <summary>Exports a working copy item or a URL to a local path (a file into an existing folder goes inside it).</summary>
        public bool Export(string from, string toPath)
        {
            return Run(null, new List<string> { "export", SvnTarget.FromString(from).SvnArgument, SvnTools.LocalArgument(toPath) });
        }

        public bool RemoteCreateDirectory(Uri uri, SvnCreateDirectoryArgs args)
        {
            List<string> command = new List<string> { "mkdir", "-m", args.LogMessage ?? String.Empty, "--force-log" };
            if (args.CreateParents)
            {
                command.Add("--parents");
            }
            command.Add(SvnTarget.FromUri(uri).SvnArgument);
            return Run(args, command);
        }

        public bool RemoteDelete(Uri uri, SvnDeleteArgs args)
        {
            List<string> command = new List<string> { "delete", "-m", args.LogMessage ?? String.Empty, "--force-log" };
            if (args.Force)
            {
                command.Add("--force");
            }
            command.Add(SvnTarget.FromUri(uri).SvnArgument);
            return Run(args, command);
        }

        /// <summary>Writes the file at the target (at its peg revision) to the stream (svn cat).</summary>
        public bool Write(SvnTarget target, Stream output)
        {
            byte[] content;
            Run(null, new List<string> { "cat", target.SvnArgument }, out content);
            output.Write(content, 0, content.Length);
            return true;
        }

        public bool GetStatus(string path, SvnStatusArgs args, out Collection<SvnStatusEventArgs> statuses)
        {
            statuses = null;
            List<string> command = new List<string> { "status", "--xml", "--depth", Depth(args.Depth) };
            if (args.RetrieveAllEntries)
            {
                command.Add("-v");
            }
            if (args.RetrieveRemoteStatus)
            {
                command.Add("-u");
            }
            command.Add(SvnTools.LocalArgument(path));
            XDocument document = RunXml(args, command);
            if (document == null)
            {
                return false;
            }

            // Only FullPath, NodeKind, LocalContentStatus, Wedged, the two locks and
            // IsRemoteUpdated are filled here. SharpSvn fills many more status properties, which
            // in this stub keep their defaults.
            statuses = new Collection<SvnStatusEventArgs>();
            foreach (XElement entry in document.Descendants("entry"))
            {
                XElement local = entry.Element("wc-status");
                XElement remote = entry.Element("repos-status");
                string fullPath = Path.GetFullPath((string)entry.Attribute("path"));
                statuses.Add(new SvnStatusEventArgs
                {
                    FullPath = fullPath,
                    NodeKind = Directory.Exists(fullPath) ? SvnNodeKind.Directory : File.Exists(fullPath) ? SvnNodeKind.File : SvnNodeKind.None,
                    LocalContentStatus = ToStatus((string)local?.Attribute("item")),
                    Wedged = (string)local?.Attribute("wc-locked") == "true",
                    LocalLock = ToLock(local),
                    RemoteLock = ToLock(remote),
                    IsRemoteUpdated = remote != null &&
                        ((string)remote.Attribute("item") ?? "none") + ((string)remote.Attribute("props") ?? "none") != "nonenone",
                });
            }

            // svn status gives no kind: versioned entries gone from disk (missing, deleted) ask the working copy.
            List<SvnStatusEventArgs> absent = statuses.Where(s => s.NodeKind == SvnNodeKind.None &&
                s.LocalContentStatus != SvnStatus.None && s.LocalContentStatus != SvnStatus.NotVersioned).ToList();
            if (absent.Count > 0)
            {
                List<string> info = new List<string> { "info", "--xml" };
                info.AddRange(absent.Select(s => SvnTools.LocalArgument(s.FullPath)));
                byte[] output;
                Run(new SvnInfoArgs { ThrowOnError = false }, info, out output); // some may be unknown: read what came
                foreach (XElement entry in Parse(output)?.Descendants("entry") ?? Enumerable.Empty<XElement>())
                {
                    string fullPath = Path.GetFullPath((string)entry.Attribute("path"));
                    foreach (SvnStatusEventArgs status in absent.Where(s => s.FullPath == fullPath))
                    {
                        status.NodeKind = ToNodeKind((string)entry.Attribute("kind"));
                    }
                }
            }
            return true;
        }

        /// <summary>The target itself first (with an empty Path), then its entries to the given depth.</summary>
        public bool GetList(SvnTarget target, SvnListArgs args, out Collection<SvnListEventArgs> list)
        {
            list = null;
            // Built from svn info rather than svn list, and each Entry carries only its NodeKind;
            // SharpSvn's list entries also give size, revision, author and time.
            XDocument document = RunXml(args, new List<string> { "info", "--xml", "--depth", Depth(args.Depth), target.SvnArgument });
            if (document == null)
            {
                return false;
            }

            list = new Collection<SvnListEventArgs>();
            string targetUrl = null;
            foreach (XElement entry in document.Descendants("entry"))
            {
                string url = (string)entry.Element("url");
                targetUrl = targetUrl ?? url;
                list.Add(new SvnListEventArgs
                {
                    Path = url == targetUrl ? String.Empty
                        : Uri.UnescapeDataString(url.StartsWith(targetUrl + "/", StringComparison.Ordinal) ? url.Substring(targetUrl.Length + 1) : url),
                    Entry = new SvnDirEntry { NodeKind = ToNodeKind((string)entry.Attribute("kind")) },
                });
            }
            return true;
        }

        public bool GetInfo(SvnTarget target, SvnInfoArgs args, out Collection<SvnInfoEventArgs> info)
        {
            info = null;
            XDocument document = RunXml(args, new List<string> { "info", "--xml", "--depth", Depth(args.Depth), target.SvnArgument });
            if (document == null)
            {
                return false;
            }

            info = new Collection<SvnInfoEventArgs>();
            foreach (XElement entry in document.Descendants("entry"))
            {
                XElement repository = entry.Element("repository");
                XElement commit = entry.Element("commit");
                string uuid = (string)repository?.Element("uuid");
                info.Add(new SvnInfoEventArgs
                {
                    Path = target is SvnPathTarget ? System.IO.Path.GetFullPath((string)entry.Attribute("path")) : (string)entry.Attribute("path"),
                    Uri = ToUri((string)entry.Element("url"), (string)entry.Attribute("kind") == "dir"),
                    RepositoryRoot = ToUri((string)repository?.Element("root"), true),
                    RepositoryIdValue = uuid,
                    RepositoryId = uuid == null ? Guid.Empty : new Guid(uuid),
                    Revision = (long?)entry.Attribute("revision") ?? -1,
                    LastChangeAuthor = (string)commit?.Element("author"),
                    LastChangeRevision = (long?)commit?.Attribute("revision") ?? -1,
                    LastChangeTime = ToTime(commit?.Element("date")),
                    Conflicted = entry.Descendants("conflict").Any() || entry.Descendants("tree-conflict").Any(),
                });
            }
            return true;
        }

        /// <summary>The URL of a working copy item, or null outside a working copy.</summary>
        public Uri GetUriFromWorkingCopy(string path)
        {
            byte[] output;
            if (!Run(new SvnInfoArgs { ThrowOnError = false }, new List<string> { "info", "--xml", SvnTools.LocalArgument(path) }, out output))
            {
                return null;
            }
            return ToUri((string)Parse(output)?.Descendants("url").FirstOrDefault(), false);
        }

        /// <summary>The log of the target, newest first.</summary>
        public bool GetLog(Uri target, SvnLogArgs args, out Collection<SvnLogEventArgs> logItems)
        {
            logItems = null;
            List<string> command = new List<string> { "log", "--xml" };
            if (args.RetrieveChangedPaths)
            {
                command.Add("-v");
            }
            if (args.RetrieveMergedRevisions)
            {
                command.Add("-g");
            }
            if (args.RetrieveAllProperties)
            {
                command.Add("--with-all-revprops");
            }
            command.Add(SvnTarget.FromUri(target).SvnArgument);
            XDocument document = RunXml(args, command);
            if (document == null)
            {
                return false;
            }

            // Only revision, author, message and time are filled. Changed paths are not read even
            // when RetrieveChangedPaths asks svn for them, while SharpSvn fills ChangedPaths in
            // that case.
            logItems = new Collection<SvnLogEventArgs>(document.Root.Elements("logentry").Select(entry => new SvnLogEventArgs
            {
                Revision = (long)entry.Attribute("revision"),
                Author = (string)entry.Element("author"),
                LogMessage = (string)entry.Element("msg"),
                Time = ToTime(entry.Element("date")),
            }).ToList());
            return true;
        }

        /// <summary>
        /// Empty in this stub; SharpSvn's Dispose releases the client's native resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>Runs svn on a set of local paths (none: nothing to do; a null option is left out).</summary>
        private bool RunOnPaths(SvnClientArgs args, ICollection<string> paths, params string[] options)
        {
            if (paths.Count == 0)
            {
                return true;
            }
            List<string> command = options.Where(option => option != null).ToList();
            command.AddRange(paths.Select(SvnTools.LocalArgument));
            return Run(args, command);
        }

        private XDocument RunXml(SvnClientArgs args, List<string> command)
        {
            byte[] output;
            return Run(args, command, out output) ? Parse(output) ?? new XDocument() : null;
        }

        private bool Run(SvnClientArgs args, List<string> command)
        {
            byte[] output;
            return Run(args, command, out output);
        }

        /// <summary>
        /// Runs svn non-interactively with the client's credentials. On a failure for want of credentials the
        /// handlers are asked, and the command runs again with their answer. On failure throws SvnException with
        /// svn's error text, or returns false when args say not to throw (no args: throw).
        /// </summary>
        private bool Run(SvnClientArgs args, List<string> command, out byte[] output)
        {
            for (int asked = 0; ; asked++)
            {
                List<string> arguments = new List<string>(command) { "--non-interactive" };
                if (authentication.UserName != null)
                {
                    arguments.AddRange(new[] { "--username", authentication.UserName, "--password", authentication.Password ?? String.Empty,
                        "--config-option", "servers:global:store-plaintext-passwords=yes" }); // svn keeps what works, as SharpSvn
                }

                string error;
                int exitCode = SvnProcess.Run("svn", arguments, out output, out error);
                bool warned = error.Contains("svn: warning:") && args != null && args.ThrowOnWarning;
                if (exitCode == 0 && !warned)
                {
                    return true;
                }
                // SharpSvn calls the handlers from inside the operation whenever credentials are
                // needed. This stub only reruns the whole command, up to MaxAsked times, after svn
                // fails with one of the matched error codes.
                if (exitCode != 0 && asked < MaxAsked && authenticationFailure.IsMatch(error) && authentication.Ask(this))
                {
                    continue;
                }
                if (args == null || args.ThrowOnError)
                {
                    throw new SvnException(error.Length > 0 ? error : "svn " + command[0] + " exited with code " + exitCode);
                }
                return false;
            }
        }

        private static XDocument Parse(byte[] output)
        {
            try
            {
                return output.Length == 0 ? null : XDocument.Load(new MemoryStream(output));
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// SvnDepth.Files and every depth other than Empty and Children become "infinity" here,
        /// whereas SharpSvn's Files depth takes only the files of a folder.
        /// </summary>
        private static string Depth(SvnDepth depth)
        {
            return depth == SvnDepth.Empty ? "empty" : depth == SvnDepth.Children ? "immediates" : "infinity";
        }

        private static SvnNodeKind ToNodeKind(string kind)
        {
            return kind == "dir" ? SvnNodeKind.Directory : kind == "file" ? SvnNodeKind.File : SvnNodeKind.None;
        }

        private static SvnStatus ToStatus(string item)
        {
            SvnStatus status;
            return item == "unversioned" ? SvnStatus.NotVersioned
                : Enum.TryParse(item, true, out status) ? status : SvnStatus.None;
        }

        private static SvnLockInfo ToLock(XElement status)
        {
            XElement lockElement = status?.Element("lock");
            return lockElement == null ? null : new SvnLockInfo { Token = (string)lockElement.Element("token") };
        }

        /// <summary>As SharpSvn gives them: a directory's URL ends in '/'.</summary>
        private static Uri ToUri(string url, bool directory)
        {
            return url == null ? null : new Uri(directory && !url.EndsWith("/", StringComparison.Ordinal) ? url + "/" : url);
        }

        private static DateTime ToTime(XElement date)
        {
            return date == null ? DateTime.MinValue : XmlConvert.ToDateTime(date.Value, XmlDateTimeSerializationMode.Utc);
        }
    }
}
