/*
 * Declares two link kinds, Manager and MemberOf, with implicit values 0 and 1.
 */
namespace SourceCode.Azure.ActiveDirectory.GraphHelper
{
    public enum LinkType
    {
        Manager,
        MemberOf
    }
}
