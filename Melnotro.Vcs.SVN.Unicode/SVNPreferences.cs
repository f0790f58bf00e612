/*
 * Keeps SVN version-control preferences in one shared instance, which loads from the "SVN" section
 * of the "VersionControl" options on first access and saves back to the same place. It adds two
 * flags to what the base class stores, creates SVNDesignVault objects for the vault list, and
 * finds the vault that serves a given URL.
 */
using System;
using static DXP.GlobalVars;

namespace Melnotro.Vcs.SVN.Unicode
{
    public class SVNPreferences
        :AbstractVcsPreferences
    {
        /// <summary>
        /// Shared instance, created and loaded by GetInstance on its first call.
        /// </summary>
        static private SVNPreferences svnPreferences;
        private bool debugToOutput;
        private bool dontShowSvnVersionWarning;
        #region Constructor
        protected SVNPreferences()
        {
            dontShowSvnVersionWarning = false;
        }

        /// <summary>
        /// Creates the instance and reads the stored options only on the first call; later calls
        /// return the same object without reloading.
        /// </summary>
        static public SVNPreferences GetInstance()
        {
            if (svnPreferences == null)
            {
                svnPreferences = new SVNPreferences();

                svnPreferences.LoadFromIni();
            }

            return svnPreferences;
        }
        #endregion

        #region SVN specific methods
        /// <summary>
        /// Returns the first activated vault in list order whose repository address matches through
        /// StartsURL; an empty URL or no match gives null.
        /// </summary>
        public DXP.IVcsDesignVault GetDesignVaultForURL(string url)
        {
            if (url != String.Empty)
                for (int count = DesignVaultCount(), i = 0; i < count; i++)
                    if (DesignVault[i].GetActivated() && SVNUtil.StartsURL(DesignVault[i].GetRepositoryAddress(), url))
                        return DesignVault[i];
            return null;
        }
        #endregion

        #region Overridable methods
        protected override DXP.IVcsDesignVault CreateDesignVault()
        {
            return new SVNDesignVault();
        }
        #endregion

        #region Load from ini
        /// <summary>
        /// Base options are read first, and both flags default to false when their keys are absent.
        /// </summary>
        public override void LoadFromIni_Options(DXP.IOptionsReader reader, string sectionName)
        {
            base.LoadFromIni_Options(reader, sectionName);
            debugToOutput = reader.ReadBoolean(sectionName, "DebugToOutput", false);
            dontShowSvnVersionWarning = reader.ReadBoolean(sectionName, "DontShowSvnVersionWarning", false);
        }

        public override void LoadFromIni()
        {
            LoadFromIni(DXP.IOptionsManagerHelper.GetOptionsReader(DXP.IClientHelper.GetOptionsManager(DXP.GlobalVars.Client), "VersionControl", string.Empty), "SVN");
        }
        #endregion

        #region Save to ini
        /// <summary>
        /// Writes the same two keys that LoadFromIni_Options reads, after the base options.
        /// </summary>
        public override void SaveToIni_Options(DXP.IOptionsWriter writer, string sectionName)
        {
            base.SaveToIni_Options(writer, sectionName);
            writer.WriteBoolean(sectionName, "DebugToOutput", debugToOutput);
            writer.WriteBoolean(sectionName, "DontShowSvnVersionWarning", dontShowSvnVersionWarning);
        }

        public override void SaveToIni()
        {
            SaveToIni(DXP.IOptionsManagerHelper.GetOptionsWriter(DXP.IClientHelper.GetOptionsManager(DXP.GlobalVars.Client), "VersionControl"), "SVN");
        }
        #endregion

        #region Exposed properties
        public bool DebugToOutput
        {
            get { return debugToOutput; }
            set { debugToOutput = value; }
        }
        public bool DontShowSvnVersionWarning
        {
            get { return dontShowSvnVersionWarning; }
            set { dontShowSvnVersionWarning = value; }
        }
        #endregion
    }
}
