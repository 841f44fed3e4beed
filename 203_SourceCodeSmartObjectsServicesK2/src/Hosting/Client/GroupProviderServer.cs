/*
 * Holds a provider server's site URL and security label as XML name and label attributes.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class GroupProviderServer
    {
        [XmlAttribute("name")]
        public string SiteUrl { get; set; }

        [XmlAttribute("label")]
        public string SecurityLabel { get; set; }
    }
}
