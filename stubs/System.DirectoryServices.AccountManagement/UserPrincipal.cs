// Stand-in for System.DirectoryServices.AccountManagement (not shipped by Mono): a user account of a
// directory, found by its identity within a context.
namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
        }

        public string EmailAddress { get; set; }

        /// <summary>
        /// Ignores identityType and throws PrincipalServerDownException for a non-null context. The
        /// real method searches the store and returns null when nothing matches.
        /// </summary>
        public static new UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return FindByIdentity(context, identityValue);
        }

        public Collections.Generic.IEnumerable<Principal> GetAuthorizationGroups()
        {
            throw new PrincipalServerDownException("The server could not be contacted.");
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            throw new PrincipalServerDownException("The server could not be contacted.");
        }
    }
}
