/*
 * An append-only list of revision infos exposed to COM clients through late-bound dispatch with
 * fixed DispIds. Add appends, GetCount gives the size and GetItem reads by zero-based index.
 * SupportsServiceImpl adds "VcsRevisions" to the service names the base class accepts.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class VCSRevisions : SupportService, IVcsRevisions
    {
        private List<IVcsRevisionInfo> revisions = new List<IVcsRevisionInfo>();

        #region IVcsRevisions Members
        [DispId(1162)]
        public void Add(IVcsRevisionInfo revisionInfo)
        {
            revisions.Add(revisionInfo);
        }

        [DispId(1163)]
        public int GetCount()
        {
            return revisions.Count;
        }

        [DispId(1164)]
        public IVcsRevisionInfo GetItem(int index)
        {
            // An index outside 0 to GetCount() - 1 throws ArgumentOutOfRangeException from List.
            return revisions[index];
        }
        #endregion

        protected override bool SupportsServiceImpl(string argServiceName)
        {
            return base.SupportsServiceImpl(argServiceName) || argServiceName == "VcsRevisions";
        }
    }
}
