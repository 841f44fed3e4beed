// Stand-in for System.DirectoryServices.AccountManagement (not shipped by Mono): no directory server
// answers for a domain here, so binding to one fails as it does outside a domain.
namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
            : this(contextType, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name)
        {
            throw new PrincipalServerDownException("The server could not be contacted: " + contextType + " '" + name + "'.");
        }

        public bool ValidateCredentials(string userName, string password)
        {
            throw new PrincipalServerDownException("The server could not be contacted.");
        }

        public void Dispose()
        {
        }
    }
}
