/*
 * Uniqueness scopes; none is the first member and so the starting value.
 */
namespace SourceCode.Models.Scim.Enums
{
    /// <summary>
    /// Determings the uniqueness for an attribute
    /// </summary>
    public enum PropertyUniqueness
    {
        none,
        server,
        global
    }
}
