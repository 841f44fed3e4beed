/*
 * Data holder for a SCIM identity property, with an explicit conversion from the stored
 * IdentityProperty entity.
 */
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// The SCIM view of a stored identity property.
    /// </summary>
    public class ScimIdentityProperty : IScimIdentityProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public CoreProperty CoreProperty { get; set; }

        /// <summary>
        /// Converting null gives null; otherwise the name, value and core property are copied into
        /// a new object.
        /// </summary>
        public static explicit operator ScimIdentityProperty(IdentityProperty property)
        {
            if (property == null)
            {
                return null;
            }

            return new ScimIdentityProperty { Name = property.Name, Value = property.Value, CoreProperty = property.CoreProperty };
        }
    }
}
