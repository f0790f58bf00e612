/*
 * Keeps an ordered list of file names, each paired with an integer value, and exposes it to
 * late-bound COM callers through fixed dispatch ids. Two parallel collections share one index, so
 * every add and delete changes both to keep the entries aligned.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class VcsFileNames : DXP.SupportService, DXP.IVcsFileNames
    {
        /// <summary>
        /// Index i here matches index i in values, and the two collections are only changed
        /// together.
        /// </summary>
        private System.Collections.ObjectModel.Collection<string> stringList = new System.Collections.ObjectModel.Collection<string>();
        private System.Collections.ObjectModel.Collection<int> values = new System.Collections.ObjectModel.Collection<int>();

        #region IVcsFileNames Members
        [DispId(1024)]
        public void Clear()
        {
            stringList.Clear();
            values.Clear();
        }

        [DispId(1025)]
        public void Add(string fileName)
        {
            stringList.Add(fileName);
            // Plain Add stores 0 as the value, so GetValues returns 0 for any name added this way.
            values.Add(0);
        }

        [DispId(1026)]
	    public void AddStrings(object fileNames)
        {
            // The as cast yields null for any argument that is not an IVcsFileNames, and the
            // GetCount call in AddStringsImpl then throws NullReferenceException.
            AddStringsImpl(fileNames as IVcsFileNames);
        }

	    protected void AddStringsImpl(IVcsFileNames fileNames)
        {
            // Appends name and value pairs after the existing entries without skipping duplicates.
            int count = fileNames.GetCount();
		
            for(int i = 0; i < count; i++)
            {
                stringList.Add(fileNames.GetItems(i));
                values.Add(fileNames.GetValues(i));
            }
        }

        [DispId(1027)]
        public void AddValue(string fileName, int value)
        {
            stringList.Add(fileName);
            values.Add(value);
        }

        [DispId(1028)]
        public void Delete(int index)
        {
            stringList.RemoveAt(index);
            values.RemoveAt(index);
        }

        [DispId(1029)]
        public int GetCount()
        {
            return stringList.Count;
        }

        [DispId(1030)]
        public string GetItems(int index)
        {
            return stringList[index];
        }

        [DispId(1031)]
        public int GetValues(int index)
        {
            return values[index];
        }

        [DispId(1032)]
        public int IndexOf(string fileName)
        {
            // Returns the first matching index, or -1 if the name is absent. The comparison is
            // case-sensitive.
            return stringList.IndexOf(fileName);
        }
        #endregion

        protected override bool SupportsServiceImpl(string argServiceName)
        {
			// Adds the VcsFileNames service name to the names the base class already accepts.
			return base.SupportsServiceImpl(argServiceName) || (argServiceName == "VcsFileNames");
		}

    }

}
