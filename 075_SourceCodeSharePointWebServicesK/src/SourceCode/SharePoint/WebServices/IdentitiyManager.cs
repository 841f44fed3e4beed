/*
 * Temporarily drops the thread's impersonated Windows identity so code runs as the process
 * account, then restores it; SuspendImpersonation must come before ResumeImpersonation, and the
 * two share UserIdentity.
 */
using System.Security.Principal;
using System.Security;
using System.Runtime.InteropServices;

namespace SourceCode.SharePoint.WebServices
{
    public class IdentitiyManager
    {
        public class Win32Api
        {
            [DllImport("advapi32.dll", EntryPoint = "RevertToSelf")]
            public static extern bool RevertToSelf();
        }

        public IdentitiyManager()
        {
            UserIdentity = null;
        }

        /// <summary>
        /// Holds the identity saved before reverting; null means there is nothing to restore.
        /// </summary>
        public WindowsIdentity UserIdentity;

        public void SuspendImpersonation()
        {
            // Under the SYSTEM account nothing is saved, so a later resume does nothing.
            if (WindowsIdentity.GetCurrent().IsSystem)
            {
                return;
            }

            this.UserIdentity = WindowsIdentity.GetCurrent();

            if (!Win32Api.RevertToSelf())
            {
                throw new System.Security.SecurityException("Unable to Revert to Self");
            }

            // After the revert, GetCurrent returns the process identity, and that identity is
            // impersonated.
            WindowsIdentity.GetCurrent().Impersonate();
        }

        public void ResumeImpersonation()
        {
            if (this.UserIdentity != null)
            {
                this.UserIdentity.Impersonate();
                // Cleared so a second resume does not impersonate again.
                this.UserIdentity = null;
            }
        }
    }
}
