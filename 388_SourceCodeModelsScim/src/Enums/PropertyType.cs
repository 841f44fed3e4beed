/*
 * JSON property types; NotSet is the first member, so an unassigned Type reads NotSet.
 */
namespace SourceCode.Models.Scim.Enums
{
    /// <summary>
    /// Whether a property is an object, primitive, or a reference.
    /// </summary>
    public enum PropertyType
    {
        NotSet,
        reference,
        complex,
        integer,
        @string
    }
}
