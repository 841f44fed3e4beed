/*
 * Holds one typed name-value pair and converts it to and from a Field XML element, with the type
 * stored as an attribute and the value as the element's text.
 */
using System.Xml.Linq;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// A named value handed to the process that a SharePoint event starts.
    /// </summary>
    public class ProcessField
    {
        public ProcessField(ProcessFieldType type, string name, string value)
        {
            Type = type;
            Name = name;
            Value = value;
        }

        public ProcessFieldType Type { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        internal XElement ToXElement()
        {
            // A null name or value is written as empty, so after a round trip it reads back as an
            // empty string.
            return new XElement("Field", new XAttribute("Type", Type), new XAttribute("Name", Name ?? string.Empty), Value ?? string.Empty);
        }

        internal static ProcessField FromXElement(XElement element)
        {
            // A missing Type attribute makes Enum.Parse throw.
            return new ProcessField((ProcessFieldType)System.Enum.Parse(typeof(ProcessFieldType), (string)element.Attribute("Type")), (string)element.Attribute("Name"), element.Value);
        }
    }
}
