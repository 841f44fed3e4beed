using System.Xml;

namespace SourceCode.SmartObjects.Services.AssureSign.Extensions
{
    /// <summary>
    /// Writes a document back as the string the management server takes.
    /// </summary>
    public static class XmlDocumentExtensions
    {
        public static string ToXml(this XmlDocument document)
        {
            return document.OuterXml;
        }
    }
}
