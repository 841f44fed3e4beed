// Stand-in for System.DirectoryServices.AccountManagement (not shipped by Mono): the kinds of store a
// principal context binds to.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }
}
