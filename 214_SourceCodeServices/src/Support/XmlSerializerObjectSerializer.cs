using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Services.Support
{
    /// <summary>
    /// Writes and reads a message body with the XmlSerializer, so a fault body keeps the element
    /// and attribute names of its type's XML attributes, as the REST replies do.
    /// </summary>
    internal class XmlSerializerObjectSerializer : XmlObjectSerializer
    {
        private readonly Type _type;
        private readonly XmlSerializer _serializer;

        public XmlSerializerObjectSerializer(Type type)
        {
            _type = type;
            _serializer = new XmlSerializer(type);
        }

        public override void WriteObject(XmlDictionaryWriter writer, object graph)
        {
            _serializer.Serialize(writer, graph);
        }

        public override object ReadObject(XmlDictionaryReader reader, bool verifyObjectName)
        {
            return _serializer.Deserialize(reader);
        }

        public override bool IsStartObject(XmlDictionaryReader reader)
        {
            return _serializer.CanDeserialize(reader);
        }

        public override void WriteStartObject(XmlDictionaryWriter writer, object graph)
        {
            throw new NotSupportedException();
        }

        public override void WriteObjectContent(XmlDictionaryWriter writer, object graph)
        {
            throw new NotSupportedException();
        }

        public override void WriteEndObject(XmlDictionaryWriter writer)
        {
            throw new NotSupportedException();
        }
    }
}
