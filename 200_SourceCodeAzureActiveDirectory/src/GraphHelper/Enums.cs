/*
 * Chooses which linked objects are fetched: a manager or group memberships.
 */
#region using

#endregion

namespace SourceCode.Azure.ActiveDirectory.GraphHelper
{
    public static class Enums
    {
        public enum LinkType
        {
            Manager,
            MemberOf
        }
    }
}
