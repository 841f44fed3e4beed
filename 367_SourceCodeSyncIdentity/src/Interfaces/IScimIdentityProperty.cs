/*
 * A string name and value of an identity property, tagged with its core field.
 */
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IScimIdentityProperty
    {
        string Name { get; set; }

        string Value { get; set; }

        CoreProperty CoreProperty { get; set; }
    }
}
