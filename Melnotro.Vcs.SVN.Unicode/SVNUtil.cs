/*
 * Static helpers for the Subversion provider: path and slash normalisation, finding a working copy
 * by searching upward for a .svn folder, comparing repository URLs and building relative paths,
 * small string and file checks, and turning a packed 32-bit color value into a System.Drawing
 * color. No state is kept apart from the fixed system-color table, and GetVcsManager reads the
 * host client from GlobalVars. AppendSubDirectory is built from the slash converters, RemoveSlash
 * and AddStartSlash.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Web;

using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    public class SVNUtil
    {
        /// <summary>
        /// Looks up the host's "VersionControl" server module and returns it through the ref
        /// argument, cast to IVcsManager. The argument stays null and the result is false when
        /// there is no client or no such module.
        /// </summary>
        public static bool GetVcsManager(ref IVcsManager vcsManager)
        {
            vcsManager = null;

            if (GlobalVars.Client != null)
            {
                IServerModule serverModule = IClientHelper.GetServerModuleByName(GlobalVars.Client, "VersionControl");
                if (serverModule != null)
                {
                    vcsManager = serverModule as IVcsManager;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both parts are first converted to the chosen separator. They are then joined with one
        /// separator between them, and one trailing separator is dropped. Example: C:\a\ and b/c\
        /// become C:\a plus \b\c\, which gives C:\a\b\c.
        /// </summary>
        public static String AppendSubDirectory(String directory, String subDirectory, char slash = '\\')
        {
            if (slash == '\\')
            {
                directory = SlashesToBackSlashes(directory);
                subDirectory = SlashesToBackSlashes(subDirectory);
            }
            else
            {
                directory = BackSlashesToSlashes(directory);
                subDirectory = BackSlashesToSlashes(subDirectory);
            }
            return RemoveSlash(RemoveSlash(directory, slash) + AddStartSlash(subDirectory, slash), slash);
        }

        public static String SlashesToBackSlashes(String path)
        {
            if (String.IsNullOrEmpty(path))
                return path;
            else
                return path.Replace('/', '\\');
        }

        public static String BackSlashesToSlashes(String path)
        {
            if (String.IsNullOrEmpty(path))
                return path;
            else
                return path.Replace('\\', '/');
        }

        /// <summary>
        /// Strips only one trailing separator, so a\\ becomes a\. Null and empty strings come back
        /// unchanged.
        /// </summary>
        public static String RemoveSlash(String str, char slash = '\\')
        {
            if (String.IsNullOrEmpty(str))
                return str;

            int len = str.Length;
            if ((len > 0) && (str[len - 1] == slash))
                str = str.Substring(0, len - 1);
            return str;
        }

        /// <summary>
        /// Adds the separator in front unless the string already starts with it. A null or empty
        /// string stays as it is, so joining an empty subdirectory adds nothing.
        /// </summary>
        public static String AddStartSlash(String str, char slash = '\\')
        {
            if (!String.IsNullOrEmpty(str) && str[0] != slash)
                str = slash + str;
            return str;
        }

        public static DialogResult ConfirmNoYesCancel(String argText)
        {
            return MessageBox.Show(argText, String.Empty, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Walks up from the given folder and checks each level for a .svn subfolder, so any folder
        /// inside a working copy counts. The recursion returns false once the path is null, empty
        /// or no longer contains the platform separator.
        /// </summary>
        public static bool CheckIfDirIsSVN(String directoryFullPath)
        {
            bool result = false;
            if (String.IsNullOrEmpty(directoryFullPath))
                return result;

            if (directoryFullPath.IndexOf(Path.DirectorySeparatorChar) >= 0)
            {
                if (Directory.Exists(Path.Combine(directoryFullPath, ".svn")))
                {
                    result = true;
                }
                else
                {
                    result = CheckIfDirIsSVN(Path.GetDirectoryName(RemoveSlash(directoryFullPath)));
                }
            }
            return result;
        }

        /// <summary>
        /// documentName is a search pattern, so wildcards match too. The whole subtree is searched,
        /// and the first hit in enumeration order is returned. Directory.GetFiles throws if
        /// folderPath does not exist.
        /// </summary>
        public static bool FindFileInFolderBranch_ReturnStoredName(String documentName, String folderPath, ref String expandedPath)
        {
            expandedPath = String.Empty;
            String[] fileEntries = Directory.GetFiles(folderPath,
                                   documentName,
                                   SearchOption.AllDirectories);
            if (fileEntries.Length > 0)
            {
                expandedPath = fileEntries[0];
                return true;
            }

            return false;
        }


        public static int StrToIntDef(string s, int @default)
        {
            int result;

            if (int.TryParse(s, out result))
                return result;
            else
                return @default;
        }


        /// <summary>
        /// A null or empty input returns just the separator. Otherwise a separator is appended only
        /// when one is missing.
        /// </summary>
        public static String IncludeTrailingPathDelimiter(String s)
        {
            if (String.IsNullOrEmpty(s))
                return Path.DirectorySeparatorChar.ToString();

            String result = s;
            if (!result.EndsWith(Path.DirectorySeparatorChar.ToString()))
                result += Path.DirectorySeparatorChar;

            return result;
        }

        /// <summary>
        /// Null and empty count as equal to each other. Any other pair is compared ordinally,
        /// ignoring case.
        /// </summary>
        public static bool SameText(String s1, String s2)
        {
            if (String.IsNullOrEmpty(s1))
                return String.IsNullOrEmpty(s2);

            return s1.Equals(s2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A call with one argument binds to this overload rather than the one with the optional
        /// parameter. It has the same effect for backslashes.
        /// </summary>
        public static string RemoveSlash(String s)
        {
            if (String.IsNullOrEmpty(s))
                return s;

            string result = s;
            int len = result.Length;
            if ((len > 0) && (s[len - 1] == '\\'))
            {
                result = result.Substring(0, len - 1);
            }
            return result;
        }

        public static string ExtractRelativePath(string baseName, string destName)
        {
            Uri baseUri = new Uri(baseName);
            Uri destUri = new Uri(destName);

            // can't make relative unless both are the same scheme
            if (baseUri.Scheme != destUri.Scheme)
                return destName;

            Uri relativeUri = baseUri.MakeRelativeUri(destUri);
            String rel = Uri.UnescapeDataString(relativeUri.ToString());
            if (destUri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
                rel = rel.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            return rel;
        }

        public static string URLDecode(string src)
        {
            return HttpUtility.UrlDecode(src);
        }

        /// <summary>
        /// Both URLs are decoded first, so %20 and a space compare equal. File URLs compare without
        /// regard to case; other schemes compare ordinally with case kept.
        /// </summary>
        public static bool StartsURL(string folderURL, string url)
        {
            folderURL = URLDecode(folderURL);
            url = URLDecode(url);
            folderURL = folderURL.TrimEnd('/') + '/'; // whole folder names: a vault at .../repo is not the vault of .../repo2
            url = url.TrimEnd('/') + '/';

            if (folderURL.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                return url.StartsWith(folderURL, StringComparison.OrdinalIgnoreCase);
            else
                return url.StartsWith(folderURL);
        }

        /// <summary>
        /// Enumeration stops at the first entry, so a large folder is not listed in full. A folder
        /// that holds only subfolders is not empty.
        /// </summary>
        public static bool DirectoryEmpty(string directory)
        {
            return !Directory.EnumerateFileSystemEntries(directory).Any();
        }

        /// <summary>
        /// Tests the read-only attribute bit; File.GetAttributes throws if the file does not exist.
        /// </summary>
        public static bool FileIsReadOnly(string fileName)
        {
            return (File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0;
        }

        /// <summary>
        /// Only rejects characters returned by Path.GetInvalidPathChars. It does not check that the
        /// path exists.
        /// </summary>
        public static bool IsValidNonEmptyPath(string path)
        {
            return !String.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        // The known colors in the order of the Windows system color indices (COLOR_SCROLLBAR = 0 ...); 25 is not used
        static readonly KnownColor[] systemColors =
        {
            KnownColor.ScrollBar, KnownColor.Desktop, KnownColor.ActiveCaption, KnownColor.InactiveCaption, KnownColor.Menu,
            KnownColor.Window, KnownColor.WindowFrame, KnownColor.MenuText, KnownColor.WindowText, KnownColor.ActiveCaptionText,
            KnownColor.ActiveBorder, KnownColor.InactiveBorder, KnownColor.AppWorkspace, KnownColor.Highlight, KnownColor.HighlightText,
            KnownColor.Control, KnownColor.ControlDark, KnownColor.GrayText, KnownColor.ControlText, KnownColor.InactiveCaptionText,
            KnownColor.ControlLightLight, KnownColor.ControlDarkDark, KnownColor.ControlLight, KnownColor.InfoText, KnownColor.Info,
            0, KnownColor.HotTrack, KnownColor.GradientActiveCaption, KnownColor.GradientInactiveCaption, KnownColor.MenuHighlight,
            KnownColor.MenuBar,
        };

        /// <summary>
        /// The top byte picks the case. 1 or 0xFF gives Transparent. 0x80 makes the low 24 bits an
        /// index into systemColors, and an index past the end gives Color.Empty. Any other top byte
        /// is ignored, and the low byte is red, the next green and the third blue. Example:
        /// 0x00123456 gives red 0x56, green 0x34 and blue 0x12.
        /// </summary>
        public static Color DelphiColorToColor(uint delphiColor)
        {
            uint prefix = (delphiColor >> 24) & 0xFF;
            switch (prefix)
            {
                case 1:
                case 0xFF:
                    return Color.Transparent;
                case 0x80:
                    uint knownColor = delphiColor & 0xFFFFFF;
                    return knownColor < systemColors.Length ? Color.FromKnownColor(systemColors[knownColor]) : Color.Empty;
            }

            int r = (int)delphiColor & 0xFF;
            int g = (int)((delphiColor >> 8) & 0xFF);
            int b = (int)((delphiColor >> 16) & 0xFF);
            return Color.FromArgb(r, g, b);
        }
    }

}
