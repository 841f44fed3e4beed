// Stand-in for System.DirectoryServices.AccountManagement (not shipped by Mono): raised when the
// directory server of a context cannot be reached.
namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message)
            : base(message)
        {
        }
    }
}
