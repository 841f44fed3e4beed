// Stand-in for System.DirectoryServices.AccountManagement (not shipped by Mono): an account of a
// store, found by its identity within a context.
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Every lookup here throws PrincipalServerDownException without contacting any store, and
    /// Dispose does nothing. The real class queries the context's store.
    /// </summary>
    public abstract class Principal : IDisposable
    {
        public string SamAccountName { get; set; }

        public string UserPrincipalName { get; set; }

        public SecurityIdentifier Sid { get; protected set; }

        public string Name { get; set; }

        public bool IsMemberOf(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            throw new PrincipalServerDownException("The server could not be contacted.");
        }

        public Collections.Generic.IEnumerable<Principal> GetGroups()
        {
            throw new PrincipalServerDownException("The server could not be contacted.");
        }

        public static Principal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            throw new PrincipalServerDownException("The server could not be contacted.");
        }

        public void Dispose()
        {
        }
    }
}
