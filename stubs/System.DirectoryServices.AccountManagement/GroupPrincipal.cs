// Stand-in for System.DirectoryServices.AccountManagement (not shipped by Mono): a group account of
// a directory, found by its identity within a context.
namespace System.DirectoryServices.AccountManagement
{
    public class GroupPrincipal : Principal
    {
        public static new GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            throw new PrincipalServerDownException("The server could not be contacted.");
        }
    }
}
