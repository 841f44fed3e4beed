/*
 * Restricts the attribute names a query may use to a fixed set of members. EnumMember values
 * rename some members when serialized, several onto one name: Id, ManagerValue and MemberValue all
 * become "ScimID", and ManagerDisplayName and MemberDisplay become "DisplayName". DisplayName,
 * Email and ExternalId keep their own names.
 */
using System.Runtime.Serialization;

namespace SourceCode.Models.Scim.Enums
{
    /// <summary>
    /// Defensibility: 
    /// The purpose of this enum is to minimize risk of SQL Injection.
    /// Without it, we are relying on the client --only-- passing acceptable
    /// property path(s).
    /// </summary>
    public enum ScimQueryAttribute
    {
        [EnumMember(Value = "Name")]
        UserName,
        DisplayName,
        Email,
        ExternalId,
        [EnumMember(Value = "ScimID")]
        Id,
        [EnumMember(Value = "ScimID")]
        ManagerValue,
        [EnumMember(Value = "DisplayName")]
        ManagerDisplayName,
        [EnumMember(Value = "ScimID")]
        MemberValue,
        [EnumMember(Value = "DisplayName")]
        MemberDisplay
    }
}
