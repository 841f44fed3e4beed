// Stand-in for System.DirectoryServices.AccountManagement (not shipped by Mono): the kinds of
// identity an account is found by.
namespace System.DirectoryServices.AccountManagement
{
    public enum IdentityType
    {
        SamAccountName,
        Name,
        UserPrincipalName,
        DistinguishedName,
        Sid,
        Guid
    }
}
