/*
 * Selects whose cached property definitions are looked up: users or groups.
 */
#region using

#endregion

namespace SourceCode.Azure.ActiveDirectory.Models
{
    public enum AADObjectType
    {
        User,
        Group
    }
}
