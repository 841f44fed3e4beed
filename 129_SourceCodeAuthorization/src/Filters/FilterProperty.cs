/*
 * Lists the properties a filter can target, numbered from 0 to 46 and grouped into identity,
 * container, member, action, class, object, audit and affected-identity fields.
 */
namespace SourceCode.Authorization.Filters
{
    public enum FilterProperty
    {
        #region Identity
        /// <summary>
        /// Every value is explicit, so moving members doesn't change their numbers, but a new
        /// member needs a number not already taken.
        /// </summary>
        IdentityId = 0,
        IdentityName = 1,
        IdentityType = 2,

        IdentityContainerId = 3,
        IdentityContainerName = 4,
        IdentityContainerType = 5,

        IdentityMemberId = 6,
        IdentityMemberName = 7,
        IdentityMemberType = 8,

        ActionId = 9,
        ActionName = 10,
        ActionClassId = 11,
        ActionClassName = 12,
        ActionMask = 13,

        ClassId = 14,
        ClassName = 15,
        ClassOwnerId = 16,
        ClassOwnerName = 17,
        ClassOwnerType = 18,
        ClassInherit = 19,
        ClassPropagate = 20,
        ClassParentId = 21,
        ClassParentName = 22,

        ObjectId = 23,
        ObjectName = 24,
        ObjectDisplayName = 25,
        ObjectOwnerId = 26,
        ObjectOwnerName = 27,
        ObjectOwnerType = 28,
        ObjectClassId = 29,
        ObjectClassName = 30,
        ObjectInherit = 31,
        ObjectPropagate = 32,
        ObjectParentId = 33,
        ObjectParentName = 34,
        ObjectParentDisplayName = 35,
        ObjectParentClassId = 36,
        ObjectParentClassName = 37,

        AuditId = 38,
        AuditTimestamp = 39,
        AuditAction = 40,
        AuditName = 41,
        AuditDisplayName = 42,
        AuditRights = 43,

        AffectedIdentityId = 44,
        AffectedIdentityName = 45,
        AffectedIdentityType = 46,
        #endregion
    }
}
