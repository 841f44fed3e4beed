/*
 * Turns a label-qualified user name into SharePoint's form: when the label's role provider finds
 * the user and the label has an entry in LabelToUserSPStsRstrMap, the result is "prefix|FullName";
 * otherwise it is FullName alone, and an empty label gives null.
 */
using SourceCode.Hosting.Server.Interfaces;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// This method will convert the CALRELIO user to SharePoint user
        /// </summary>
        /// <param name="k2Fqn">CALRELIO User</param>
        /// <returns>Converted user</returns>
        private string K2UserFqnToSPUserFqn(string k2Fqn)
        {
            string sPFqn = null;
            FQName k2FQName = new FQName(k2Fqn);
            ISecurityManager securityManager = this._serverMarshalling.GetSecurityManagerContext();
            IRoleProvider roleProvider = securityManager.GetRoleProviderContext(k2FQName.Label);
            string authPrefix = null;

            if (!string.IsNullOrEmpty(k2FQName.Label))
            {
                if (roleProvider.GetUser(k2Fqn) != null)
                {
                    // SingleOrDefault on a missing key yields a default pair whose Value is null,
                    // leading to the FullName-only branch; more than one key matching when case is
                    // ignored throws.
                    authPrefix = securityManager.LabelToUserSPStsRstrMap().SingleOrDefault(m => m.Key.Equals(k2FQName.Label, System.StringComparison.InvariantCultureIgnoreCase)).Value;
                }

                if (authPrefix != null)
                {
                    sPFqn = $"{authPrefix}|{k2FQName.FullName}";
                }
                else
                {
                    sPFqn = k2FQName.FullName;
                }
            }
            return sPFqn;
        }
    }
}
