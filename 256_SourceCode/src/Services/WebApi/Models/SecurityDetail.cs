/*
 * Carries a set of available security labels and one default label as a web API model, serialized
 * as XML by XmlSerializer or by a data contract serializer under the same element names and
 * namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.Services.WebApi.Models
{
    [XmlRoot(ElementName = "SecurityDetail", Namespace = "http://schemas.vendor.example/2013/web/rest/security.xsd")]
    [DataContract(Name = "SecurityDetail", Namespace = "http://schemas.vendor.example/2013/web/rest/security.xsd")]
    public class SecurityDetail
    {
        /// <summary>
        /// XmlElement on a list emits one AvailableLabel element per string with no wrapper, while
        /// data contracts use the plural AvailableLabels.
        /// </summary>
        [XmlElement(ElementName = "AvailableLabel", Namespace = "http://schemas.vendor.example/2013/web/rest/security.xsd")]
        [DataMember(Name = "AvailableLabels")]
        public List<string> AvailableLabels { get; set; }

        [XmlElement(ElementName = "DefaultLabel", Namespace = "http://schemas.vendor.example/2013/web/rest/security.xsd")]
        [DataMember(Name = "DefaultLabel")]
        public string DefaultLabel { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public SecurityDetail()
        {
        }

        public SecurityDetail(List<string> availableLabels, string defaultLabel)
        {
            // Stores the caller's list reference, so later changes to that list show here.
            AvailableLabels = availableLabels;
            DefaultLabel = defaultLabel;
        }
    }
}
