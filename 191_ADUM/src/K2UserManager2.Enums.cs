/*
 * Declares two nested enumerations on the user manager, one with fixed numeric codes and one with
 * two default-numbered values.
 */
using System.DirectoryServices;
using Microsoft.VisualBasic;
using SourceCode.K2UMI;
using System.Security.Principal;


namespace ADUM
{
    public partial class K2UserManager2 : IK2UserManager2, SourceCode.Hosting.Server.Interfaces.IMembershipProvider, IK2UserManager3
    {

        #region "PRIVATE OBJECTS"

        public enum ADType
        {            
            OrganizationalUnit = 0,
            Group = 1,
            User = 2,
            Container = 3,
            /// <summary>
            /// Unknown sits at 99, apart from the consecutive 0 to 3 codes.
            /// </summary>
            Unknown = 99
        }
        public enum OUType
        {
            User,
            Group
        }
        #endregion

    }
}
