/*
 * Writes a token object as WS-Security UsernameToken XML through IXmlSerializable. It is
 * write-only, and reading throws. WriteXml emits Username, then the optional Password, Nonce and
 * Created, then Salt and Iteration. All are in the 1.0 secext or utility namespaces, except Salt
 * and Iteration, which use the 1.1 namespace. Optional parts are skipped by WriteValue when empty.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.Security
{
    /// <summary>
    /// The WS-Security UsernameToken element that <see cref="SecurityHeader"/> writes into its
    /// Security header, from the token a method call is given. Parts left empty are not written.
    /// </summary>
    [XmlRoot("UsernameToken", Namespace = SecExt)]
    public class UsernameToken : IXmlSerializable
    {
        private const string SecExt = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string Utility = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string SecExt11 = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";

        private readonly Common.UsernameToken _token;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor, so this one wraps a new, empty token.
        /// </summary>
        public UsernameToken()
            : this(new Common.UsernameToken())
        {
        }

        public UsernameToken(Common.UsernameToken token)
        {
            _token = token;
        }

        public XmlSchema GetSchema()
        {
            // IXmlSerializable implementations return null here.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(_token.UsernameTokenId))
                writer.WriteAttributeString("Id", Utility, _token.UsernameTokenId);
            // Username is always written, as an empty element when it is null or empty.
            writer.WriteElementString("Username", SecExt, _token.Username);
            WriteValue(writer, "Password", SecExt, _token.Password, "Type", _token.PasswordType);
            WriteValue(writer, "Nonce", SecExt, _token.Nonce, "EncodingType", _token.NonceEncodingType);
            if (_token.Created.HasValue)
                writer.WriteElementString("Created", Utility, XmlConvert.ToString(_token.Created.Value, XmlDateTimeSerializationMode.Utc));
            WriteValue(writer, "Salt", SecExt11, _token.Salt, null, null);
            WriteValue(writer, "Iteration", SecExt11, _token.Iteration, null, null);
        }

        private static void WriteValue(XmlWriter writer, string name, string ns, string value, string attribute, string attributeValue)
        {
            // Null or empty values write no element at all. The attribute is added only when it
            // has a value, and it is written without a namespace.
            if (string.IsNullOrEmpty(value))
                return;
            writer.WriteStartElement(name, ns);
            if (!string.IsNullOrEmpty(attributeValue))
                writer.WriteAttributeString(attribute, attributeValue);
            writer.WriteString(value);
            writer.WriteEndElement();
        }
    }
}
