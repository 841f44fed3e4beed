/*
 * Builds a WCF SOAP header named Security in the WS-Security secext namespace from a
 * username-token settings object. The constructor copies the actor and mustUnderstand values and
 * wraps the settings in a serializable UsernameToken. When the message is written, that token is
 * XML-serialized as the header body, using the wsse and wsu prefixes.
 */
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel.Channels;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.Security
{
    public class SecurityHeader : MessageHeader
    {
        private readonly UsernameToken _usernameToken;

        public SecurityHeader(Common.UsernameToken usernameTokenProps)
        {

            _securityActor = usernameTokenProps.SecurityActor;
            _mustUnderstand = usernameTokenProps.MustUnderstand;
            // The token is built once here and reused every time the header is written.
            _usernameToken = new UsernameToken(usernameTokenProps);

        }//Constructor

        public override string Name
        {
            get { return "Security"; }
        }

        public override string Namespace
        {
            get { return "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"; }
        }
        private string _securityActor;

        public override string Actor
        {
            get
            {
                // A null or empty configured actor falls back to the base header's actor.
                if (string.IsNullOrEmpty(_securityActor))
                {
                    return base.Actor;

                }
                else
                {
                    return _securityActor;
                }

            }
        }
        private bool _mustUnderstand;
        public override bool MustUnderstand
        {
            get
            {
                return _mustUnderstand;
            }

        }
        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Registering these prefixes makes the serializer emit wsse: and wsu: element prefixes
            // rather than generated ones.
            ns.Add("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            ns.Add("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");

            // A new serializer is created on every header write.
            XmlSerializer sz = new XmlSerializer(typeof(UsernameToken));
            sz.Serialize(writer, _usernameToken, ns);

        }//OnWriteHeaderContents

    }//Class
}
