/*
 * Holds one mapping between a K2Name and an LDAP attribute, with every setting stored as an XML
 * attribute so a mapping list can be serialized. Ldap uses ObjectType to choose a list or a single
 * value. It uses Multiline to join values, and FullOnly with SearchQuery and SearchResultProperty
 * to follow a reference during full retrieval.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Logging;

namespace SourceCode.Security.Providers.LdapProvider.Trusted
{
    [Serializable]
    public class K2LdapMapping
    {
        public K2LdapMapping(string key, string value)
        {
            this.K2Name = key;
            this.LdapName = value;
        }

        public K2LdapMapping()
        {
        }

        [XmlAttribute]
        public string K2Name { get; set; }

        [XmlAttribute]
        public string LdapName { get; set; }

        [XmlAttribute]
        public string ObjectType { get; set; }

        [XmlAttribute]
        public bool FullOnly { get; set; }

        [XmlAttribute]
        public bool Multiline { get; set; }

        [XmlAttribute]
        public string SearchQuery { get; set; }

        [XmlAttribute]
        public string SearchResultProperty { get; set; }
    }
}
