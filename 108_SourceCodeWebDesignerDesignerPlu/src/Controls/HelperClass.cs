/*
 * Extension helpers that turn any object, or an XML attribute that may be missing, into a trimmed
 * string.
 */
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public static class HelperClass
    {
        public static string ToTrimmedString(this object input)
        {
            return input != null ? input.ToString().Trim() : string.Empty;
        }

        public static string XMLAttributeToString(this XElement element, XName name)
        {
            // A missing attribute yields an empty string, and a value of "  a " yields "a".
            return element.Attribute(name) != null ? element.Attribute(name).Value.ToTrimmedString() : string.Empty;
        }
    }
}
