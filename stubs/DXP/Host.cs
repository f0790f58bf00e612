// Stand-in for the Melnotro host program (not the real host): a client with its options in an INI file, the
// "VersionControl" server module (the IVcsManager), a workspace with no projects open, a background thread that
// records the statuses reported to it, the options page, and Utils (messages printed to the console, questions
// answered y/n on standard input). The sign-in service (EDP) is not rebuilt: nobody is ever signed in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Melnotro.SDK;

namespace DXP
{
    public static class GlobalVars
    {
        public static IClient Client { get; set; }
    }

    public static class Utils
    {
        public static void ShowError(string text, string caption = "Error")
        {
            Console.WriteLine(caption + ": " + text);
        }

        public static void ShowInfo(string text)
        {
            Console.WriteLine(text);
        }

        public static bool ConfirmNoYes(string text)
        {
            Console.WriteLine(text + " [y/N]");
            string answer = Console.ReadLine();
            return answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
        }

        public static string AddSlash(string path, char slash)
        {
            if (String.IsNullOrEmpty(path) || path[path.Length - 1] == slash)
                return path;
            return path + slash;
        }
    }

    public class Client : IClient
    {
        private readonly IniOptionsManager optionsManager;
        private readonly VcsManager versionControl = new VcsManager();
        private readonly WorkSpace workSpace = new WorkSpace();

        public Client(string iniFileName)
        {
            optionsManager = new IniOptionsManager(iniFileName);
        }

        public VcsManager VersionControl
        {
            get { return versionControl; }
        }

        public IOptionsManager GetOptionsManager()
        {
            return optionsManager;
        }

        public IServerModule GetServerModuleByName(string name)
        {
            return name == "VersionControl" ? versionControl : null;
        }

        public IDXPWorkSpace GetDXPWorkspace()
        {
            return workSpace;
        }
    }

    public class WorkSpace : IDXPWorkSpace
    {
        public IDXPProject DM_GetProjectFromPath(string path)
        {
            return null;
        }
    }

    // Options groups are sections "<group>\<section>" of one INI file, written back at each change.
    public class IniOptionsManager : IOptionsManager
    {
        private readonly string fileName;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

        public IniOptionsManager(string fileName)
        {
            this.fileName = fileName;
            Dictionary<string, string> section = null;
            if (File.Exists(fileName))
                foreach (string line in File.ReadAllLines(fileName))
                {
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        sections[line.Substring(1, line.Length - 2)] = section = new Dictionary<string, string>();
                    else if (section != null && line.IndexOf('=') > 0)
                        section[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
        }

        public IOptionsReader GetOptionsReader(string name, string subName)
        {
            return new IniOptions(this, name);
        }

        public IOptionsWriter GetOptionsWriter(string name)
        {
            return new IniOptions(this, name);
        }

        internal string Read(string section, string key)
        {
            Dictionary<string, string> values;
            string value;
            return sections.TryGetValue(section, out values) && values.TryGetValue(key, out value) ? value : null;
        }

        internal void Write(string section, string key, string value)
        {
            if (!sections.ContainsKey(section))
                sections[section] = new Dictionary<string, string>();
            if (key != null)
                sections[section][key] = value ?? String.Empty;
            else
                sections.Remove(section);
            File.WriteAllLines(fileName, sections.SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(v => v.Key + "=" + v.Value))));
        }
    }

    public class IniOptions : IOptionsReader, IOptionsWriter
    {
        private readonly IniOptionsManager manager;
        private readonly string group;

        public IniOptions(IniOptionsManager manager, string group)
        {
            this.manager = manager;
            this.group = group;
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            return manager.Read(group + "\\" + section, key) ?? defaultValue;
        }

        public bool ReadBoolean(string section, string key, bool defaultValue)
        {
            bool value;
            return Boolean.TryParse(ReadString(section, key, null), out value) ? value : defaultValue;
        }

        public int ReadInteger(string section, string key, int defaultValue)
        {
            int value;
            return Int32.TryParse(ReadString(section, key, null), out value) ? value : defaultValue;
        }

        public void WriteString(string section, string key, string value)
        {
            manager.Write(group + "\\" + section, key, value);
        }

        public void WriteBoolean(string section, string key, bool value)
        {
            WriteString(section, key, value.ToString());
        }

        public void WriteInteger(string section, string key, int value)
        {
            WriteString(section, key, value.ToString());
        }

        public void EraseSection(string section)
        {
            manager.Write(group + "\\" + section, null, null);
        }
    }

    // The "VersionControl" server module: the providers registered with the host, and what the host knows of documents.
    public class VcsManager : IServerModule, IVcsManager
    {
        private readonly Dictionary<TProviderType, IVcsProvider> providers = new Dictionary<TProviderType, IVcsProvider>();

        // The setting "SVN DbLib working folder": where the working copies of database library repositories go
        public string SVNDbLibWorkingFolder { get; set; } = Directory.GetCurrentDirectory();

        public void RegisterProvider(TProviderType providerType, IVcsProvider provider)
        {
            providers[providerType] = provider;
        }

        public object Internal_GetProviderByType(int providerType)
        {
            IVcsProvider provider;
            return providers.TryGetValue((TProviderType)providerType, out provider) ? provider : null;
        }

        public ITransportSet Internal_GetDocumentStatus(string fileName)
        {
            IVcsProvider provider = this.GetProviderByType(TProviderType.PT_SVN);
            if (provider == null)
                return new TransportSet(0);
            IVcsProject vcsProject = (IVcsProject)provider.Internal_CreateProject();
            vcsProject.LoadFromFile(fileName);
            return vcsProject.Internal_GetStatus(fileName, null);
        }

        public string GetLocationInRepository(IVcsProject vcsProject, string path)
        {
            return vcsProject.GetLocationInRepository(path);
        }

        public void Refresh(object fileNames)
        {
        }

        public string GetSVNDblibWorkingDirectoryNameFromRepositoryPath(string repositoryPath, string repositoryURL)
        {
            string relativePath = repositoryPath.StartsWith(repositoryURL) ? repositoryPath.Substring(repositoryURL.Length) : repositoryPath;
            return relativePath.Trim('/').Replace('/', Path.DirectorySeparatorChar);
        }

        public string GetState_SVNDbLibRepositoryWorkingFolder()
        {
            return Utils.AddSlash(SVNDbLibWorkingFolder, Path.DirectorySeparatorChar);
        }
    }

    // A background thread of the host: it keeps the last status reported for each path.
    public class VcsBackgroundThread : IVcsBackgroundThread
    {
        public Dictionary<string, TVCSStatusSet> Statuses { get; } = new Dictionary<string, TVCSStatusSet>();

        public void Internal_ReportStatus(object vcsProject, string fileName, ITransportSet status)
        {
            Statuses[fileName] = new TVCSStatusSet(SetHelper<TVCSStatus>.GetEnumSet(status, (int)TVCSStatus.Unknown));
        }
    }

    public class OptionsPage : IOptionsPage
    {
        private readonly Form form;

        public OptionsPage(Form form)
        {
            this.form = form;
        }

        public Form GetForm()
        {
            return form;
        }
    }
}

namespace EDP
{
    public static class Utils
    {
        // Nobody is signed in to the Melnotro server.
        public static DXP.IEDMS_DXPServerManager GetDXPServerManager()
        {
            return null;
        }
    }
}
