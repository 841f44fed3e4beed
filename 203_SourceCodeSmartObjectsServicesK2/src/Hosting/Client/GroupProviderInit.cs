using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    /// <summary>
    /// This class mimics functionality in Source.Security.Providers.SharePoint.Client
    /// This is done to avoid having to load SourceCode.Security.Providers.SharePoint.Client to an appdomain.
    /// Serializes to:
    /// <code>
    /// <init>
    ///     <server name="​​http://site" label ="​abc"/>
    /// <init/>
    /// </code>
    /// </summary>
    [XmlRoot("init")]
    public class GroupProviderInit
    {
        /// <summary>
        /// The default Init xml. XML value is "&lt;init/&gt;".
        /// </summary>
        public const string DefaultInitXml = "<init/>";

        /// <summary>
        /// The default security label. Label value is "SP".
        /// </summary>
        public const string DefaultSecurityLabel = "SP";

        [XmlElement("server")]
        public GroupProviderServer Server { get; set; }

        private XDocument xDoc;

        /// <summary>
        /// Values are read with XPath rather than the serializer, and xDoc is kept so ToString can
        /// write back into the original document.
        /// </summary>
        private GroupProviderInit(XDocument xDoc)
        {
            this.xDoc = xDoc;
            var server = xDoc.XPathSelectElement("/init/server");
            if (server != null)
            {
                Server = new GroupProviderServer
                {
                    SiteUrl = server.Attribute("name")?.Value,
                    SecurityLabel = server.Attribute("label")?.Value
                };
            }
        }

        /// <summary>
        /// Sets the provider <see cref="Uri"/> and label if either needs changing
        /// </summary>
        /// <param name="uri">SharePoint site</param>
        /// <param name="securityLabel">Security label to be used in Workflow</param>
        /// <returns><see langword="true"/> if the provider has changed</returns>
        /// <exception cref="ArgumentNullException"><paramref name="uri"/> is <see langword="null"/></exception>
        public bool SetProviderUri(Uri uri, string securityLabel)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (string.IsNullOrWhiteSpace(securityLabel))
            {
                securityLabel = DefaultSecurityLabel;
            }

            bool update = false;

            if (Server == null)
            {
                Server = new GroupProviderServer();
                update = true;
            }

            // The label compare ignores case, so a change only in letter case does not count as an
            // update.
            if (!securityLabel.Equals(Server.SecurityLabel, StringComparison.OrdinalIgnoreCase))
            {
                Server.SecurityLabel = securityLabel;
                update = true;
            }

            if (uri.ToString() != Server.SiteUrl)
            {
                Server.SiteUrl = RemoveTrailingSlash(uri.ToString());
                update = true;
            }

            return update;
        }

        private string RemoveTrailingSlash(string uri)
        {
            int lastSlash = uri.LastIndexOf('/');
            uri = (lastSlash == uri.Length - 1) ? uri.Substring(0, lastSlash) : uri;
            return uri;
        }

        /// <summary>
        /// Parses Init XML
        /// <para>Example: <c><init><server name="​​http://site" label ="​abc"/><init/></c></para>
        /// </summary>
        /// <param name="xml">The init xml</param>
        /// <returns>New instance of <see cref="GroupProviderInit"/></returns>
        /// <exception cref="SerializationException"><paramref name="xml"/> is malformed and has failed to deserialiez</exception>
        public static GroupProviderInit Parse(string xml)
        {
            // Blank input is treated as the empty default "<init/>".
            if (string.IsNullOrWhiteSpace(xml))
            {
                xml = DefaultInitXml;
            }

            try
            {
                return new GroupProviderInit(XDocument.Parse(xml));
            }
            catch (Exception e) when (e is InvalidOperationException || e is XmlException)
            {
                // This wraps XML errors so callers handle a single exception type.
                throw new SerializationException($"Unable to parse Provider init. '{xml}'", e);
            }
        }

        public override string ToString()
        {
            if (Server != null)
            {
                // First check the file, as the serializer does not support node tags with an attribute.
                var node = xDoc.XPathSelectElement("/init/server");
                if (Server != null)
                {
                    if (node == null)
                    {
                        node = new XElement("server");
                        // If the root is missing from the document, this line throws.
                        xDoc.Root.Add(node);
                    }

                    node.SetAttributeValue("name", Server.SiteUrl);
                    node.SetAttributeValue("label", Server.SecurityLabel);
                }
            }

            return xDoc.ToString();
        }
    }
}
