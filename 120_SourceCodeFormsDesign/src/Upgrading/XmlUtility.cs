using System.Xml;

namespace SourceCode.Forms.Design.Upgrading
{
    /// <summary>
    /// Parses XML text, as configuration sections give it, into a document.
    /// </summary>
    internal static class XmlUtility
    {
        internal static XmlDocument FromXml(string xml)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            return document;
        }
    }
}
