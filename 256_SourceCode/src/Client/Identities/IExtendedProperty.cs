/*
 * A named property whose name is read-only and whose value can be set.
 */
namespace SourceCode.Client.Identities
{
    public interface IExtendedProperty
    {
        string Name { get; }

        string Value { get; set; }

    }
}
