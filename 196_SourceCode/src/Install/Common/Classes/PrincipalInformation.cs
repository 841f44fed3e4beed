using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// An account by name and SID, with its directory principal when the domain or this machine knows it.
    /// </summary>
    public class PrincipalInformation
    {
        public string AccountName { get; private set; }

        public string Sid { get; private set; }

        public Principal Principal { get; private set; }

        public PrincipalInformation()
        {
        }

        public PrincipalInformation(string accountName, string sid)
        {
            AccountName = accountName;
            Sid = sid;
            Principal = Find(ContextType.Domain, sid) ?? Find(ContextType.Machine, sid);
        }

        private static Principal Find(ContextType contextType, string sid)
        {
            try
            {
                return Principal.FindByIdentity(new PrincipalContext(contextType), IdentityType.Sid, sid);
            }
            catch (Exception ex)
            {
                SC_Trace.Write("No {0} principal for SID '{1}': {2}", contextType, sid, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// True when the principal is a member of the given group.
        /// </summary>
        public bool IsInRole(Principal group)
        {
            if (Principal == null || group == null)
                return false;
            return Principal.GetGroups().Any(g => g.Sid == group.Sid);
        }
    }
}
