using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DXP;
using Melnotro.SDK;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melnotro.Vcs.SVN.Unicode.Tests
{
    // The host's part, as the example does it: a stand-in client with its options in a temporary INI file and a new
    // SVNProvider registered with its VersionControl manager; every test works in a temporary folder of its own.
    // Prompts read Console.In (no answer is "no") and messages go to Output. HOME is that folder too, so the
    // credentials that svn keeps stay with the test.
    public abstract class TestHost : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets a folder of its own.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "svnplugin-" + Guid.NewGuid().ToString("N"));
        protected readonly Client Client;
        protected readonly IVcsProvider Provider = new SVNProvider();
        protected readonly StringWriter Output = new StringWriter();
        protected string Url;
        /// <summary>
        /// These are captured at construction so Dispose can put them back for the next test.
        /// </summary>
        private readonly TextReader stdin = Console.In;
        private readonly TextWriter stdout = Console.Out;
        private readonly string home = Environment.GetEnvironmentVariable("HOME");

        protected TestHost()
        {
            Directory.CreateDirectory(Folder);
            // This is set before anything can run svn, so no credentials are read from or written
            // to the real home.
            Environment.SetEnvironmentVariable("HOME", Folder);
            Client = new Client(Path.Combine(Folder, "Melnotro.ini"));
            GlobalVars.Client = Client;
            Client.VersionControl.RegisterProvider(TProviderType.PT_SVN, Provider);
            // UpdateWorkingCopyIfNecessary works below this folder.
            Client.VersionControl.SVNDbLibWorkingFolder = P("dblib");
            // Each test starts with no registered vaults.
            Provider.ClearRegisteredDesignVaults();
            Console.SetOut(Output);
            // An empty input makes every prompt read end of input until a test calls Answers.
            Answers("");
        }

        protected string P(params string[] parts)
        {
            return Path.Combine(new[] { Folder }.Concat(parts).ToArray());
        }

        // A new repository made by the plug-in; returns its URL
        protected string CreateRepository(string name = "repo")
        {
            string address = P(name);
            Assert.True(Provider.CreateRepositorySilently(ref address, false));
            // Url is set here as a side effect, and CheckOut, List and the tests all rely on it.
            return Url = "file://" + P(name);
        }

        protected string CheckOut(string name = "wc")
        {
            Assert.Equal(0, Provider.CheckOut(Url, "", P(name)));
            return P(name);
        }

        // A new repository checked out in "wc", with the files given (paths in wc; each holds its own path) committed
        protected string[] WorkingCopy(params string[] files)
        {
            CreateRepository();
            CheckOut();
            return files.Length == 0 ? files : Committed(files);
        }

        protected string[] Committed(params string[] files)
        {
            string[] paths = files.Select(f => Write(P("wc", f), f)).ToArray();
            // The empty string means success.
            Assert.Equal("", Provider.AddFiles(Url, P("wc"), "added", Names(paths), true));
            return paths;
        }

        // A pre-commit hook that refuses to add files named *.bak to the repository made by CreateRepository()
        protected void RefuseBakFiles()
        {
            // The hook goes into the repository made under the default name "repo". svn passes the
            // repository path as $1 and the transaction as $2, and svnlook marks added paths with
            // "A".
            string hook = Write(P("repo", "hooks", "pre-commit"),
                "#!/bin/sh\nif svnlook changed -t \"$2\" \"$1\" | grep -q '^A.*\\.bak$'; then echo 'No .bak files' >&2; exit 1; fi\n");
            // svn runs a hook only when it is executable.
            Process.Start("chmod", "+x \"" + hook + "\"").WaitForExit();
        }

        protected static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        protected static IVcsFileNames Names(params string[] items)
        {
            IVcsFileNames names = new VcsFileNames();
            foreach (string item in items)
                names.Add(item);
            return names;
        }

        protected static string[] Items(object names)
        {
            IVcsFileNames list = (IVcsFileNames)names;
            return Enumerable.Range(0, list.GetCount()).Select(list.GetItems).ToArray();
        }

        protected string[] List(string path, bool recursive = false)
        {
            return Items(Provider.Internal_ListRepository(Url, path, recursive)).OrderBy(s => s).ToArray();
        }

        protected IVcsProject Project(string fileName)
        {
            IVcsProject project = (IVcsProject)Provider.Internal_CreateProject();
            project.LoadFromFile(fileName);
            return project;
        }

        protected IVcsDesignVault Vault(string name, string address)
        {
            IVcsDesignVault vault = (IVcsDesignVault)Provider.Internal_AddRegisteredDesignVault();
            vault.SetName(name);
            vault.SetRepositoryAddress(address);
            return vault;
        }

        protected static TVCSStatus[] Set(params TVCSStatus[] statuses)
        {
            // Sorting lets two sets compare equal whatever order their flags came in.
            return statuses.OrderBy(s => s).ToArray();
        }

        protected static TVCSStatus[] Set(ITransportSet statuses)
        {
            return SetHelper<TVCSStatus>.GetEnumSet(statuses, (int)TVCSStatus.Unknown).ToArray();
        }

        protected TVCSStatus[] Status(string fileName)
        {
            return Set(Project(fileName).Internal_GetStatus(fileName, null));
        }

        protected static void Answers(string lines)
        {
            Console.SetIn(new StringReader(lines));
        }

        // Answers the next modal dialog of type T from inside its modal loop; a dialog that fill leaves open is cancelled.
        // With every, each such dialog is answered until the timer returned is disposed.
        protected static System.Windows.Forms.Timer Answer<T>(Action<T> fill, bool every = false) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so it still fires while a modal loop runs.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Only a shown dialog counts, so a form created but not yet shown is left alone.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // The timer is disposed before fill runs, so a slow or throwing fill is not
                // entered a second time.
                if (!every)
                    timer.Dispose();
                try { fill(form); }
                finally
                {
                    // This runs even when fill throws, so the modal loop always ends and the test
                    // cannot hang.
                    if (form.DialogResult == DialogResult.None)
                        form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            return timer;
        }

        public virtual void Dispose()
        {
            Console.SetOut(stdout);
            Console.SetIn(stdin);
            Environment.SetEnvironmentVariable("HOME", home);
            // A file still held open must not fail a test that has already passed.
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    // svnserve on 127.0.0.1 serving a folder, on a free port, until disposed
    public sealed class SvnServe : IDisposable
    {
        public readonly int Port;
        private readonly Process process;

        public SvnServe(string root)
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so svnserve
            // can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("svnserve",
                "-d --foreground -r \"" + root + "\" --listen-host 127.0.0.1 --listen-port " + Port) { UseShellExecute = false });
            // This waits up to 100 tries of 50 ms each, about 5 seconds, for svnserve to accept a
            // connection.
            for (int i = 0; i < 100; i++)
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            // The constructor throws, so the caller never holds the object and the process has to
            // be killed here.
            Dispose();
            throw new TimeoutException("svnserve does not answer on port " + Port);
        }

        public void Dispose()
        {
            // Kill is called only while the process is still running. WaitForExit then makes sure
            // it is gone before the handle is released.
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
