/*
 * Fills an existing IBaseXmlSerializable from an xml string and returns that same instance, so a
 * call can be chained after construction.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    using System.IO;
    using System.Xml;
    using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

    /// <summary>
    /// Reads a store model object from its xml string.
    /// </summary>
    public static class IBaseXmlSerializableExtensions
    {
        public static T FromXml<T>(this T value, string xml) where T : IBaseXmlSerializable
        {
            using (var stringReader = new StringReader(xml))
            using (var reader = XmlHelper.CreateXmlReader(stringReader))
            {
                // Skips the declaration, comments and whitespace so that ReadXml starts on the
                // root element.
                reader.MoveToContent();
                value.ReadXml(reader);
            }
            return value;
        }
    }
}
