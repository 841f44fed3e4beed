/*
 * Members are lowercase, and @default escapes the keyword, so ToString yields "default";
 * PropertyMetadataAttribute.Returned starts as @default.
 */
namespace SourceCode.Models.Scim.Enums
{
    /// <summary>
    /// Determine when an attribute is returned, e.g. during HTTP GETs, the SP supports this via setting Schema.Attributes.Returned = always, never, default, or request
    /// </summary>
    public enum PropertyReturned
    {
        always,
        never,
        @default,
        request
    }
}
