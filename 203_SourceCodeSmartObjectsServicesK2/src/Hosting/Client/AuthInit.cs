/*
 * Adds or removes Domain elements in an AuthInit XML string held for a security label. Every
 * change first re-parses the XML given to the constructor, so ToString shows only the most recent
 * AddDomain or DeleteDomain applied to that original text. One of them must run before ToString,
 * because only Initialize creates the document.
 */
using System;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.SmartObjects.Services.K2Management.Properties;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class AuthInit
    {                                            
        private readonly string _authInitXml;
        private XElement _authInitXmlNode;
        private XDocument _initXmlDocument;
        private readonly string _securityLabel;

        public AuthInit(string securityLabel, string authInitXml)
        {
            _securityLabel = securityLabel;
            _authInitXml = authInitXml;
        }

        /// <summary>
        /// Throws SecurityException naming the label when no XML was supplied; the root element
        /// must be AuthInit, since any other root leaves the node null.
        /// </summary>
        private void Initialize()
        {
            if (string.IsNullOrEmpty(_authInitXml))
            {
                throw new SecurityException(Resources.ErrorSecurityLabelDoesNotExist + " : " + _securityLabel);
            }

            _initXmlDocument = XDocument.Parse(_authInitXml);
            _authInitXmlNode = _initXmlDocument.XPathSelectElement("AuthInit");
        }

        internal void AddDomain(string netBiosName)
        {
            Initialize();
            // Each child's text is compared case-insensitively, so "CORP" and "corp" count as the
            // same domain and no duplicate is added.
            XElement domain = (from x in _authInitXmlNode.Elements()
                where x.Value.Equals(netBiosName, StringComparison.OrdinalIgnoreCase)
                select x).FirstOrDefault();

            if (domain == null)
            {
                XElement newElement = new XElement("Domain") {Value = netBiosName};
                _authInitXmlNode.Add(newElement);
            }
        }

        internal void DeleteDomain(string securityLabel, string netBiosName)
        {
            Initialize();
            XElement domain = (from x in _authInitXmlNode.Elements()
                where x.Value.Equals(netBiosName, StringComparison.OrdinalIgnoreCase)
                select x).FirstOrDefault();
            domain?.Remove();
        }

        /// <summary>
        /// Returns a text/xml representation of the Init xml.
        /// </summary>
        /// <param name="options">The SaveOptions to use for serializing the Init xml document.</param>
        /// <returns>A text/xml representation of the Init xml.</returns>
        internal string ToString(SaveOptions options)
        {
            return _initXmlDocument.ToString(options);
        }
    }
}
