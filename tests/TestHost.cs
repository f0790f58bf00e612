using System;
using System.IO;
using DXP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melnotro.Vcs.SVN.Unicode.Tests
{
    // The host's part, as the example does it: a stand-in client with its options in a temporary INI file and a new
    // SVNProvider registered with its VersionControl manager; every test works in a temporary folder of its own.
    public abstract class TestHost : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "svnplugin-" + Guid.NewGuid().ToString("N"));
        protected readonly Client Client;
        protected readonly IVcsProvider Provider = new SVNProvider();

        protected TestHost()
        {
            Directory.CreateDirectory(Folder);
            Client = new Client(Path.Combine(Folder, "Melnotro.ini"));
            GlobalVars.Client = Client;
            Client.VersionControl.RegisterProvider(TProviderType.PT_SVN, Provider);
        }

        // A new repository made by the plug-in; returns its URL
        protected string CreateRepository(string name = "repo")
        {
            string address = Path.Combine(Folder, name);
            Assert.True(Provider.CreateRepositorySilently(ref address, false));
            return "file://" + Path.Combine(Folder, name);
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
