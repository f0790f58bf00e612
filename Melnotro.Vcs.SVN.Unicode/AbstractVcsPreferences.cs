/*
 * Keeps an ordered in-memory list of design vaults, whose concrete type comes from the subclass
 * factory, and moves that list to and from one options section. Loading clears the list, then
 * reads vault entries under index keys "0", "1", and so on until a load fails, and then reads the
 * subclass options. Saving erases the section and writes the kept vaults back under gap-free
 * indices, followed by the subclass options.
 */
using System;
using System.Collections.Generic;
using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    public abstract class AbstractVcsPreferences
    {
        /// <summary>
        /// The DesignVault property hands out this same list instance, so edits made through it
        /// change the preferences directly.
        /// </summary>
        private List<IVcsDesignVault> designVaults;

        protected abstract IVcsDesignVault CreateDesignVault();

        public abstract void LoadFromIni();

        public abstract void SaveToIni();

        public AbstractVcsPreferences()
        {
            designVaults = new List<IVcsDesignVault>();
        }

        public IVcsDesignVault AddDesignVault()
        {
            IVcsDesignVault vault = CreateDesignVault();
            designVaults.Add(vault);
            return vault;
        }

        public void DeleteDesignVault(IVcsDesignVault value)
        {
            designVaults.Remove(value);
        }

        public void ClearDesignVaults()
        {
            designVaults.Clear();
        }

        public int DesignVaultCount()
        {
            return designVaults.Count;
        }

        public IVcsDesignVault GetDesignVault(int i)
        {
            // List indexer: an index outside 0..Count-1 throws ArgumentOutOfRangeException.
            return designVaults[i];
        }

        public void LoadFromIni(IOptionsReader reader, string sectionName)
        {
            LoadFromIni_DesignVaults(reader, sectionName);
            LoadFromIni_Options(reader, sectionName);
        }

        public void LoadFromIni_DesignVaults(IOptionsReader reader, string sectionName)
        {
            // Every attempt appends a fresh vault before loading it, so the vault whose load
            // returned false is left at the end, and the final RemoveAt drops it. Example: keys 0
            // and 1 load and key 2 fails; three vaults were added and two remain.
            ClearDesignVaults();
            int i = 0;
            String s = "0";

            for (IVcsDesignVault vault = AddDesignVault(); vault.LoadFromIni(reader, sectionName, s); vault = AddDesignVault())
            {
                TCreateKind ckind = vault.GetCreateKindKind();
                // Vaults of these two kinds still use up an index here but are not kept in the
                // list.
                if (ckind == TCreateKind.ckDefaultWorkingCopy || ckind == TCreateKind.ckPersonalDesignVault)
                {
                    int idx = designVaults.IndexOf(vault);
                    if (idx >= 0)
                        designVaults.RemoveAt(idx);
                }
                i++;
                s = i.ToString();
            }

            if (designVaults.Count > 0)
                designVaults.RemoveAt(designVaults.Count - 1);
        }

        public virtual void LoadFromIni_Options(IOptionsReader reader, string sectionName)
        {
        }

        public void SaveToIni(IOptionsWriter writer, string sectionName)
        {
            SaveToIni_DesignVaults(writer, sectionName);
            SaveToIni_Options(writer, sectionName);
        }

        public void SaveToIni_DesignVaults(IOptionsWriter writer, string sectionName)
        {
            // Indices count only the kept vaults, so the keys stay 0, 1, 2 with no gaps, matching
            // the loader's stop at the first failed load. Example: [A, personal P, B] writes A as
            // "0", B as "1", and P only as a working-copy string.
            writer.EraseSection(sectionName);
            int i = 0;
            for (int count = DesignVaultCount(), k = 0; k < count; k++)
            {
                IVcsDesignVault vault = DesignVault[k];
                TCreateKind ckind = vault.GetCreateKindKind();
                if (ckind != TCreateKind.ckDefaultWorkingCopy && ckind != TCreateKind.ckPersonalDesignVault)
                {
                    string s = i.ToString();
                    vault.SaveToIni(writer, sectionName, s);
                    i++;
                }
                else
                {
                    // The key joins the section name, a fixed tag and the repository GUID, so each
                    // managed repository gets its own entry.
                    string sKey = sectionName + "DefaultWorkingCopy" + vault.GetManagedRepositoryGUID();
                    writer.WriteString(sectionName, sKey, vault.GetDefaultWorkingCopy());
                }
            }
        }

        public virtual void SaveToIni_Options(IOptionsWriter writer, string sectionName)
        {
        }

        public List<IVcsDesignVault> DesignVault
        {
            get
            {
                return designVaults;
            }
        }

    }
}
