/*
 * Identity model the REST API serializes: FromApi copies an IUser's scalar fields one to one and
 * rebuilds its extended property dictionary as a list of ExtendedProperty name/value items,
 * leaving the dictionary keys behind.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SourceCode.Client.Identities;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "User", Namespace = Namespaces.Identity)]
    [DataContract(Name = "User", Namespace = Namespaces.Identity)]
    public class User
    {
        [XmlElement(ElementName = "Username", Namespace = Namespaces.Identity), DataMember(Name = "Username")]
        public string Username { get; set; }

        [XmlElement(ElementName = "Fqn", Namespace = Namespaces.Identity), DataMember(Name = "Fqn")]
        public string Fqn { get; set; }

        [XmlElement(ElementName = "Email", Namespace = Namespaces.Identity), DataMember(Name = "Email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "Manager", Namespace = Namespaces.Identity), DataMember(Name = "Manager")]
        public string Manager { get; set; }

        [XmlElement(ElementName = "DisplayName", Namespace = Namespaces.Identity), DataMember(Name = "DisplayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// EmitDefaultValue false leaves the element out of data-contract output when the
        /// collection is null; an empty collection is still written.
        /// </summary>
        [XmlElement(ElementName = "ExtendedProperties", Namespace = Namespaces.Identity), DataMember(Name = "ExtendedProperties", EmitDefaultValue = false)]
        public Collection<ExtendedProperty> ExtendedProperties { get; set; }

        /// <summary>A missing identity gives null.</summary>
        public static User FromApi(IUser user)
        {
            if (user == null)
                return null;
            // Only the dictionary's values are copied, so each name comes from the property's own
            // Name rather than its key; an identity with no dictionary keeps ExtendedProperties
            // null, which is then omitted from output.
            return new User
            {
                Username = user.Username,
                Fqn = user.Fqn,
                Email = user.Email,
                Manager = user.Manager,
                DisplayName = user.DisplayName,
                ExtendedProperties = user.ExtendedProperties == null ? null : new Collection<ExtendedProperty>(
                    user.ExtendedProperties.Values.Select(x => new ExtendedProperty { Name = x.Name, Value = x.Value }).ToList())
            };
        }
    }
}
