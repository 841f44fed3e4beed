/*
 * Mutability levels; ScimPathErrors.MutablilityException writes the level's member name into its
 * error message.
 */
namespace SourceCode.Models.Scim.Enums
{
    /// <summary>
    /// Whether a property is read only, read write, etc...
    /// </summary>
    public enum PropertyMutability
    {
        ReadOnly,
        Immutable,
        ReadWrite,
        WriteOnly,
        DisplayOnly
    }
}
