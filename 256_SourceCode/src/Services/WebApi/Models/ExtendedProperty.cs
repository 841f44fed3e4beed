/*
 * A name/value pair written under the identity namespace with the same element names for XML and
 * data-contract output; User.FromApi fills it from an identity's extended properties.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "ExtendedProperty", Namespace = Namespaces.Identity)]
    [DataContract(Name = "ExtendedProperty", Namespace = Namespaces.Identity)]
    public class ExtendedProperty
    {
        [XmlElement(ElementName = "Name", Namespace = Namespaces.Identity), DataMember(Name = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Value", Namespace = Namespaces.Identity), DataMember(Name = "Value")]
        public string Value { get; set; }
    }
}
