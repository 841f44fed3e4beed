/*
 * Models the AuthInit XML: connection options plus search format strings, base objects and
 * attribute mappings for users and groups. Deserialize and Serialize both use XmlSerializer with
 * the root renamed to "AuthInit", so text written by one can be read by the other. Connection
 * options become attributes of an LdapConnection element, while the other settings become child
 * elements. The constructor fills in connection defaults.
 */
using System;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Security.Providers.LdapProvider.Trusted
{
    [Serializable]
    public class LdapAuthInitSettings
    {
        public LdapAuthInitConnectionSettings LdapConnection { get; set; }
        public string LdapUserSearchFormatString { get; set; }
        public string LdapUserGroupSearchFormatString { get; set; }
        public string LdapGroupSearchFormatString { get; set; }
        public string LdapGroupMemberSearchFormatString { get; set; }
        public string LdapUserBaseObject { get; set; }
        public string LdapGroupBaseObject { get; set; }
        public Collection<K2LdapMapping> LdapUserAttributes { get; set; }
        public Collection<K2LdapMapping> LdapGroupAttributes { get; set; }

        /// <summary>
        /// Both attribute lists start empty rather than null, so mappings can be added without a
        /// null check.
        /// </summary>
        public LdapAuthInitSettings()
        {
            LdapUserAttributes = new Collection<K2LdapMapping>();
            LdapGroupAttributes = new Collection<K2LdapMapping>();
            LdapConnection = new LdapAuthInitConnectionSettings();
            LdapConnection.LdapScope = SearchScope.Subtree;
            LdapConnection.LdapServerCertificatePath = string.Empty;
            LdapConnection.LdapConnectUserName = string.Empty;
            LdapConnection.LdapConnectUserPassword = string.Empty;
            LdapConnection.LdapConnectIntegrated = true;
            LdapConnection.LdapAuthTypeConnect = AuthType.Ntlm;
            LdapConnection.LdapAuthTypeAuthenticateUser = AuthType.Basic;
            LdapConnection.LdapProtocolVersion = 3;
            LdapConnection.LdapPageSize = 0;
        }

        public static LdapAuthInitSettings DeserializeLdapAuthInit(string authInit)
        {
            XmlSerializer xs = new XmlSerializer(typeof(LdapAuthInitSettings), new XmlRootAttribute("AuthInit"));
            XmlReaderSettings xrs = new XmlReaderSettings();
            // Prohibiting DTDs and clearing the resolver stops the input from loading external
            // resources or expanding entities, and a string containing a DTD makes reading fail.
            xrs.DtdProcessing = DtdProcessing.Prohibit;
            xrs.XmlResolver = null;
            using (TextReader tr = new StringReader(authInit))
            using (XmlReader xr = XmlReader.Create(tr, xrs))
            {
                // Malformed XML or a root element other than AuthInit surfaces as an
                // InvalidOperationException from Deserialize.
                return (LdapAuthInitSettings)xs.Deserialize(xr);
            }
        }

        public static string SerializeLdapAuthInit(LdapAuthInitSettings authInit)
        {
            StringBuilder sb = new StringBuilder();
            // A null argument fails here on GetType, and the root name must stay "AuthInit" to
            // match DeserializeLdapAuthInit.
            XmlSerializer xs = new XmlSerializer(authInit.GetType(), new XmlRootAttribute("AuthInit"));

            //To remove the namespaces from elements 
            XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer adding
            // xmlns:xsi and xmlns:xsd to the root.
            xmlNamespaces.Add(string.Empty, string.Empty);

            XmlWriterSettings xws = new XmlWriterSettings();
            // With no declaration the returned string starts directly at the AuthInit element.
            xws.OmitXmlDeclaration = true;

            using (XmlWriter xw = XmlWriter.Create(sb, xws))
            {
                xs.Serialize(xw, authInit, xmlNamespaces);
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// Every property is an XML attribute and enums are written by member name, so the defaults
    /// appear as LdapScope="Subtree" and LdapAuthTypeConnect="Ntlm", while value types left unset,
    /// such as LdapServerPort, are written as "0".
    /// </summary>
    [Serializable]
    public class LdapAuthInitConnectionSettings
    {
        [XmlAttribute]
        public string LdapServer { get; set; }

        [XmlAttribute]
        public int LdapServerPort { get; set; }

        [XmlAttribute]
        public AuthType LdapAuthTypeConnect { get; set; }

        [XmlAttribute]
        public AuthType LdapAuthTypeAuthenticateUser { get; set; }

        [XmlAttribute]
        public bool LdapResolveAuthenticationUserToDistinguishedName { get; set; }
        
        [XmlAttribute]
        public bool LdapAutoBind { get; set; }

        [XmlAttribute]
        public bool LdapConnectIntegrated { get; set; }

        [XmlAttribute]
        public string LdapConnectUserName { get; set; }

        [XmlAttribute]
        public string LdapConnectUserPassword { get; set; }

        [XmlAttribute]
        public int LdapTimeout { get; set; }
        [XmlAttribute]
        public bool LdapSsl { get; set; }

        [XmlAttribute]
        public int LdapProtocolVersion { get; set; }

        [XmlAttribute]
        public string LdapServerCertificatePath { get; set; }

        [XmlAttribute]
        public SearchScope LdapScope { get; set; }

        [XmlAttribute]
        public int LdapPageSize { get; set; }
    }
}
