/*
 * Carries one revision's identifier, author, comment, time, checked-out flag and life cycle phase
 * as a read-only object for COM callers. The constructor fixes the values, and the DispId getters
 * only read them back.
 */
using System;
using DXP;

namespace Melnotro.Vcs.SVN.Unicode
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    public class VcsRevisionInfo:SupportService, IVcsRevisionInfo
    {
        private string revision;
        private string userName;
        private string comment;
        private DateTime dateTime;
        private bool checkedOut;
        private string lifeCyclePhase;

        #region IVcsRevisionInfo members
        [System.Runtime.InteropServices.DispId(1156)]
        public string GetRevision()
        {
            return revision;
        }

        [System.Runtime.InteropServices.DispId(1157)]
        public string GetUserName()
        {
            return userName;
        }

        [System.Runtime.InteropServices.DispId(1158)]
        public string GetComment()
        {
            return comment;
        }

		[System.Runtime.InteropServices.DispId(1159)]
        public double GetDateTime()
        {
            // The DateTime is converted to an OLE Automation date, a double whose whole part
            // counts days and whose fraction is the time of day, so noon gives a fraction of 0.5.
            return dateTime.ToOADate();
        }

        [System.Runtime.InteropServices.DispId(1160)]
        public bool GetCheckedOut()
        {
            return checkedOut;
        }

        [System.Runtime.InteropServices.DispId(1161)]
        public string GetLifeCyclePhase()
        {
            return lifeCyclePhase;
        }
        #endregion
        
        public VcsRevisionInfo(string revision,string userName,string comment,DateTime dateTime,
            bool checkedOut,string lifeCyclePhase)
        {
            this.revision = revision;
            this.userName = userName;
            this.comment = comment;
            this.dateTime = dateTime;
            this.checkedOut = checkedOut;
            this.lifeCyclePhase = lifeCyclePhase;
        }

        protected override bool SupportsServiceImpl(string argServiceName)
        {
            // Adds VcsRevisionInfo to the service names the base accepts.
            return base.SupportsServiceImpl(argServiceName) || argServiceName == "VcsRevisionInfo";
        }
    }
}
