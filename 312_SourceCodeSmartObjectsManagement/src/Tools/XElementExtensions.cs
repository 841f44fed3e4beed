using System.Xml.Linq;

namespace SourceCode.SmartObjects.Management.Tools
{
    /// <summary>
    /// XML helpers for SmartObject definitions.
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// The element with its children as unformatted markup, as XmlNode.OuterXml gives it.
        /// </summary>
        public static string OuterXml(this XElement element)
        {
            return element.ToString(SaveOptions.DisableFormatting);
        }
    }
}
