// The start: a short console program that does the Melnotro host's part for the SVN plug-in. It sets the stand-in
// host going (options in Melnotro.ini in the current folder), registers a new SVNProvider with its VersionControl
// manager, carries out the one call named by its first argument and prints what comes back.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DXP;
using Melnotro.SDK;

namespace Melnotro.Vcs.SVN.Unicode.Example
{
    static class Program
    {
        /// <summary>
        /// Printed by Main when Run returns false or runs out of arguments. Words in angle brackets
        /// are the positional arguments, in the order Run reads them from a, and "..." marks a tail
        /// that Files collects.
        /// </summary>
        static readonly string[] Usage =
        {
            "provider: create-repo <folder> | create-repo-dialog | check <url> | exists <url> <path> | browse <url> | list <url> [<path>]",
            "  select-module <url> | checkout <url> <path> <dir> | shallow-checkout <url> <path> <dir>",
            "  add-files <url> <dir> <comment> <file>... | commit-files <url> <dir> <comment> <file>... | update-dir <url> <dir>",
            "  import <url> <path> <dir> <comment> | export <url> <path> <dir> | download <url> <file> <dir>",
            "  delete-in-repo <url> <comment> <path>... | delete-files <url> <file>... | revert-files <url> <file>...",
            "  move <url> <from> <to> | resolve-files <dir> <file>... | is-versioned <dir> | update-if-necessary <file> <repository folders> <url> | options",
            "project: status <file> | prefetch <file> | properties <file> | add <comment> <file>... | link <dir> | commit <comment> <file>...",
            "  update <file>... | bring-to-date <dir> | lock <comment> <file>... | unlock <file>... | remove <comment> <file>...",
            "  delete <file>... | revert <file>... | rename <old> <new> | log <file> | get-revision <file> <revision> <to file> | unique-id <file>",
            "  resolve <file>... | export-file <file> <dir> | cleanup <file> | ls <dir> | location <dir> | supports <file>",
            "  checkout-project <vault> <path> <dir> | checkout-silently <url> <dir>",
            "design vaults: vault-add <name> <url> [<user> <password>] | vaults | vault-edit <name> | vault-create <name>",
            "  vault-import <name> <path> <dir> <file>... | vault-for <dir> | root <file>",
        };

        /// <summary>
        /// Main sets this once before calling Run, and Run and every helper below read it, so none
        /// of them works until Main has registered the provider.
        /// </summary>
        static IVcsProvider provider;

        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The ini file is looked up in the working directory, not beside the program, so
            // starting the program from another folder reads another options file.
            Client client = new Client(Path.Combine(Directory.GetCurrentDirectory(), "Melnotro.ini"));
            GlobalVars.Client = client;
            provider = new SVNProvider();
            client.VersionControl.RegisterProvider(TProviderType.PT_SVN, provider);
            try
            {
                // The first argument picks the command and the rest become a. With no arguments
                // the command is empty, matches no case and leads to the usage text. For "exists
                // url path", command is "exists" and a is {url, path}.
                if (Run(args.Length > 0 ? args[0] : String.Empty, args.Skip(1).ToArray()))
                    return 0;
            }
            catch (IndexOutOfRangeException)
            {
            }
            // Reached when the command is unknown or some a[n] ran past the arguments given; the
            // usage goes to standard output and the exit code is 1. Other exceptions, such as the
            // ArgumentException from Vault, are not caught and leave Main unhandled.
            Console.WriteLine(String.Join(Environment.NewLine, Usage));
            return 1;
        }

        // Returns false for an unknown command word; too few arguments throw IndexOutOfRangeException
        static bool Run(string command, string[] a)
        {
            // Holds the value passed by ref. Commands with a ref parameter set it first (a URL or
            // empty) and print it after the result, because the provider may change it.
            string s = null;
            switch (command)
            {
                // provider
                case "create-repo": s = a[0]; Print(provider.CreateRepositorySilently(ref s, false), s); break;
                // The int result is cast so Print shows the DialogResult name rather than a
                // number.
                case "create-repo-dialog": s = String.Empty; Print((DialogResult)provider.CreateRepository(ref s), s); break;
                case "check": s = a[0]; Print(provider.CheckRepository(ref s), s); break;
                case "exists": Print(provider.RepositoryPathExists(a[0], a[1])); break;
                case "browse": s = a[0]; Print(provider.BrowseRepository(ref s), s); break;
                // The path is optional; without it an empty string is passed.
                case "list": Print(provider.Internal_ListRepository(a[0], a.Length > 1 ? a[1] : String.Empty, false)); break;
                case "select-module": s = String.Empty; Print(provider.SelectModule(a[0], ref s), s); break;
                case "checkout": Print(provider.CheckOut(a[0], a[1], a[2])); break;
                case "shallow-checkout": Print(provider.ShallowCheckOut(a[0], a[1], a[2])); break;
                // Everything from a[3] on is the file list, and with none given Files returns an
                // empty list. For "add-files url dir note x.c y.c" the files are {x.c, y.c}.
                case "add-files": Print(provider.AddFiles(a[0], a[1], a[2], Files(a, 3), true)); break;
                case "commit-files": Print(provider.Commit(a[0], a[1], a[2], Files(a, 3))); break;
                case "update-dir": Print(provider.Update(a[0], a[1])); break;
                case "import": Print(provider.Import(a[0], a[1], a[2], a[3])); break;
                case "export": Print(provider.Export(a[0], a[1], a[2])); break;
                case "download": Print(provider.Download(a[0], a[1], a[2])); break;
                case "delete-in-repo": Print(provider.DeleteInRepository(a[0], a[1], Files(a, 2))); break;
                case "delete-files": Print(provider.Delete(a[0], Files(a, 1))); break;
                case "revert-files": Print(provider.Revert(a[0], Files(a, 1))); break;
                case "move": Print(provider.Move(a[0], a[1], a[2])); break;
                case "resolve-files": Print(provider.Resolve(a[0], Files(a, 1))); break;
                case "is-versioned": Print(provider.IsUnderVersionControl(a[0])); break;
                // UpdateWorkingCopyIfNecessary is reached only through the SVN-specific interface,
                // so provider is cast to it here.
                case "update-if-necessary": Print(((ISVNVcsProvider)provider).UpdateWorkingCopyIfNecessary(a[0], a[1], a[2])); break;
                case "options": Print(((IOptionsPage)provider.Internal_GetOptionPage()).GetForm().ShowDialog()); break;
                // project
                case "status": Print(Project(a[0]).GetStatus(a[0], null)); break;
                case "prefetch": Prefetch(a[0]); break;
                case "properties": Print(Project(a[0]).Properties(a[0])); break;
                // For add, commit, lock and remove the comment comes first, so the project is
                // loaded from a[1], and Files(a, 1) includes that same file. For "add msg p.prj
                // x.c" the project comes from p.prj and the files are {p.prj, x.c}.
                case "add": Print(Project(a[1]).Add(Files(a, 1), a[0], new TransportSet(0))); break;
                // LinkLocalFolder returns nothing, so the check afterwards shows whether the
                // folder is now under version control.
                case "link": Project(a[0]).LinkLocalFolder(a[0]); Print(provider.IsUnderVersionControl(a[0])); break;
                case "commit": Print(Project(a[1]).Commit(Files(a, 1), a[0])); break;
                // Files(a, 0) takes every argument, including a[0], which also names the project.
                case "update": Print(Project(a[0]).Update(Files(a, 0), false)); break;
                case "bring-to-date": Project(a[0]).BringToDate(a[0]); break;
                case "lock": Print(Project(a[1]).Lock(Files(a, 1), a[0])); break;
                case "unlock": Print(Project(a[0]).Unlock(Files(a, 0))); break;
                case "remove": Print(Project(a[1]).Remove(Files(a, 1), a[0])); break;
                case "delete": Print(Project(a[0]).Delete(Files(a, 0))); break;
                case "revert": Print(Project(a[0]).Revert(Files(a, 0))); break;
                case "rename": Print(Project(a[0]).Rename(a[0], a[1])); break;
                case "log": Log((IVcsRevisions)Project(a[0]).Internal_GetRevisions(a[0], null)); break;
                case "get-revision": Print(Project(a[0]).GetRevision(a[0], a[1], a[2])); break;
                case "unique-id": Print(Project(a[0]).GetFilenameUniqueIDForRepository(a[0])); break;
                case "resolve": Print(Project(a[0]).Resolve(Files(a, 0))); break;
                case "export-file": Print(Project(a[0]).Export(a[0], a[1])); break;
                case "cleanup": Print(Project(a[0]).CleanUp(Files(a, 0))); break;
                // List fills a list made here rather than returning one.
                case "ls": { IVcsFileNames names = new VcsFileNames(); Project(a[0]).List(a[0], names); Print(names); } break;
                case "location": Print(Project(a[0]).GetLocationInRepository(a[0])); break;
                // Tries every TVcsCommand value and prints, on one line, the names of those the
                // project supports for the file; an empty line means none.
                case "supports": { IVcsProject p = Project(a[0]); Print(String.Join(" ", Enum.GetValues(typeof(TVcsCommand)).Cast<TVcsCommand>().Where(c => p.SupportsCommand((int)c, a[0])))); } break;
                // No file is there to load a project from, so Project gets null. The vault is
                // found by name and must already be registered, or Vault throws.
                case "checkout-project": Print(Project(null).CheckoutProject(Vault(a[0]), a[1], a[2], String.Empty)); break;
                // CheckoutProjectSilently takes no arguments, so the URL and the target folder
                // must be set on the project before it is called.
                case "checkout-silently": { IVcsProject p = Project(null); p.SetAuxProj(a[0]); p.SetLocalProj(a[1]); Print(p.CheckoutProjectSilently()); } break;
                // design vaults
                case "vault-add": VaultAdd(a); break;
                // Prints each registered vault by index: its text line, followed by its status.
                case "vaults": for (int i = 0; i < provider.RegisteredDesignVaultCount(); i++) { IVcsDesignVault v = (IVcsDesignVault)provider.Internal_GetRegisteredDesignVault(i); Print(VaultText(v), v.Status()); } break;
                case "vault-edit": VaultEdit(a[0]); break;
                case "vault-create": Print(Vault(a[0]).CommitCreation()); break;
                // a[3] is the first file: it loads the project and is also the first of the
                // imported files, which all go in under the fixed comment "Imported".
                case "vault-import": Print(Vault(a[0]).Import(Project(a[3]), a[1], a[2], Files(a, 3), "Imported")); break;
                case "vault-for": Print(VaultText((IVcsDesignVault)provider.Internal_DesignVaultForFolder(a[0]))); break;
                case "root": { IVcsProject p = Project(a[0]); Print(p.GetRepositoryRoot(), p.DesignVaultName()); } break;
                default: return false;
            }
            // True means only that the command was known; a failing result from the provider is
            // printed, not turned into the usage.
            return true;
        }

        /// <summary>
        /// Nothing is cached: each call asks the provider for a new project and loads it from
        /// fileName.
        /// </summary>
        static IVcsProject Project(string fileName)
        {
            IVcsProject project = (IVcsProject)provider.Internal_CreateProject();
            project.LoadFromFile(fileName);
            return project;
        }

        /// <summary>
        /// Skip past the end gives an empty list rather than throwing, so a missing file list is
        /// not a usage error, unlike a missing a[n].
        /// </summary>
        static IVcsFileNames Files(string[] a, int first)
        {
            IVcsFileNames fileNames = new VcsFileNames();
            foreach (string fileName in a.Skip(first))
                fileNames.Add(fileName);
            return fileNames;
        }

        /// <summary>
        /// Searches the registered vaults by index with a case-sensitive name match; if names
        /// repeat, the first match wins.
        /// </summary>
        static IVcsDesignVault Vault(string name)
        {
            for (int i = 0; i < provider.RegisteredDesignVaultCount(); i++)
            {
                IVcsDesignVault vault = (IVcsDesignVault)provider.Internal_GetRegisteredDesignVault(i);
                if (vault.GetName() == name)
                    return vault;
            }
            throw new ArgumentException("No design vault named " + name + " (add it with vault-add)");
        }

        /// <summary>
        /// Null gives a placeholder text instead of a NullReferenceException.
        /// </summary>
        static string VaultText(IVcsDesignVault vault)
        {
            return vault == null ? "(no design vault)" : vault.GetName() + " = " + vault.GetRepositoryAddress() + " user: " + vault.GetUserName();
        }

        /// <summary>
        /// The user name and password are set only when both are given (four or more arguments);
        /// with three arguments, a[2] is ignored. SaveOptions stores the new vault so later runs
        /// see it.
        /// </summary>
        static void VaultAdd(string[] a)
        {
            IVcsDesignVault vault = (IVcsDesignVault)provider.Internal_AddRegisteredDesignVault();
            vault.SetName(a[0]);
            vault.SetRepositoryAddress(a[1]);
            if (a.Length > 3)
            {
                vault.SetUserName(a[2]);
                vault.SetPassword(a[3]);
            }
            provider.SaveOptions();
            Print(VaultText(vault));
        }

        /// <summary>
        /// Other vaults are told apart from this one by reference, and their names go to the
        /// properties form. Options are saved only when the form reports a change, and Print shows
        /// that flag before the vault's text.
        /// </summary>
        static void VaultEdit(string name)
        {
            IVcsDesignVault vault = Vault(name);
            IVcsFileNames otherNames = new VcsFileNames();
            for (int i = 0; i < provider.RegisteredDesignVaultCount(); i++)
                if (provider.Internal_GetRegisteredDesignVault(i) != vault)
                    otherNames.Add(((IVcsDesignVault)provider.Internal_GetRegisteredDesignVault(i)).GetName());
            bool changed = vault.RunPropertiesForm(otherNames, false);
            if (changed)
                provider.SaveOptions();
            Print(changed, VaultText(vault));
        }

        /// <summary>
        /// The thread object collects the statuses reported during the prefetch call. They are
        /// printed after the call's own result, one line per reported key.
        /// </summary>
        static void Prefetch(string fileName)
        {
            VcsBackgroundThread thread = new VcsBackgroundThread();
            Print(new TVCSStatusSet(SetHelper<TVCSStatus>.GetEnumSet(Project(fileName).Internal_GetStatusWithPrefetch(fileName, thread), (int)TVCSStatus.Unknown)));
            foreach (var status in thread.Statuses)
                Print("reported " + status.Key + ": " + StatusText(status.Value));
        }

        /// <summary>
        /// Dates arrive as OLE Automation dates and print in the sortable "u" format; the revision
        /// marked as checked out is flagged "(current)".
        /// </summary>
        static void Log(IVcsRevisions revisions)
        {
            for (int i = 0; i < revisions.GetCount(); i++)
            {
                IVcsRevisionInfo info = revisions.GetItem(i);
                Print("r" + info.GetRevision() + " " + info.GetUserName() + " " + DateTime.FromOADate(info.GetDateTime()).ToString("u") + (info.GetCheckedOut() ? " (current)" : "") + ": " + info.GetComment());
            }
        }

        /// <summary>
        /// Orders the values ascending and prints each by its first enum name that starts with
        /// "VCS"; an empty set prints as {}.
        /// </summary>
        static string StatusText(TVCSStatusSet status)
        {
            // a status may go by several names: print its VCS_ one
            return "{" + String.Join(", ", status.OrderBy(v => v).Select(v => Enum.GetNames(typeof(TVCSStatus)).First(n => n.StartsWith("VCS") && Enum.Parse(typeof(TVCSStatus), n).Equals(v)))) + "}";
        }

        /// <summary>
        /// Each value goes on its own line. A file-name list prints one line per item (none when
        /// empty), a status set prints through StatusText, and null and the empty string get
        /// markers so they stay visible.
        /// </summary>
        static void Print(params object[] values)
        {
            foreach (object value in values)
            {
                if (value is IVcsFileNames)
                    for (int i = 0; i < ((IVcsFileNames)value).GetCount(); i++)
                        Console.WriteLine(((IVcsFileNames)value).GetItems(i));
                else if (value is TVCSStatusSet)
                    Console.WriteLine(StatusText((TVCSStatusSet)value));
                else
                    Console.WriteLine(value == null ? "(null)" : value is string && (string)value == String.Empty ? "(empty)" : value);
            }
        }
    }
}
