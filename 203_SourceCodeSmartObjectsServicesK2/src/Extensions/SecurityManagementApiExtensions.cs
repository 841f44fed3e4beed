/*
 * Reads the AuthInit and RoleInit items of a security label from the security management API and
 * wraps each with its label. The as string cast passes null when the item is not a string.
 */
using SourceCode.Hosting.Client;
using SourceCode.SmartObjects.Services.K2Management.Hosting.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class SecurityManagementApiExtensions
    {
        public static AuthInit GetAuthInit(this SecurityManagementAPI server, string securityLabel)
        {
            return new AuthInit(securityLabel, server.GetSecurityLabelItem(securityLabel, "AuthInit") as string);
        }

        public static RoleInit GetRoleInit(this SecurityManagementAPI server, string securityLabel)
        {
            return new RoleInit(securityLabel, server.GetSecurityLabelItem(securityLabel, "RoleInit") as string);
        }
    }
}
