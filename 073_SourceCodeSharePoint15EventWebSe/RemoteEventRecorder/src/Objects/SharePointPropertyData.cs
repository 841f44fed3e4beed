/*
 * Holds the item's before and after values as two name-to-value maps and converts them to and from
 * XML. Each entry becomes one Property element, with the name as an attribute and the value as
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// The list item's field values before and after the SharePoint event.
    /// </summary>
    public class SharePointPropertyData
    {
        public Dictionary<string, object> AfterProperties { get; set; } = new Dictionary<string, object>();

        public Dictionary<string, object> BeforeProperties { get; set; } = new Dictionary<string, object>();

        internal XElement ToXElement()
        {
            return new XElement("SharePointPropertyData",
                new XElement("BeforeProperties", ToProperties(BeforeProperties)),
                new XElement("AfterProperties", ToProperties(AfterProperties)));
        }

        internal static SharePointPropertyData FromXElement(XElement element)
        {
            var data = new SharePointPropertyData();
            // A missing element gives empty maps rather than null.
            if (element != null)
            {
                data.BeforeProperties = FromProperties(element.Element("BeforeProperties"));
                data.AfterProperties = FromProperties(element.Element("AfterProperties"));
            }

            return data;
        }

        private static Dictionary<string, object> FromProperties(XElement properties)
        {
            // Values come back as strings whatever type they were stored as, so an int 5 reads
            // back as "5"; two entries with the same name make ToDictionary throw.
            return properties == null ? new Dictionary<string, object>() : properties.Elements("Property").ToDictionary(p => (string)p.Attribute("Name"), p => (object)p.Value);
        }

        private static IEnumerable<XElement> ToProperties(Dictionary<string, object> properties)
        {
            // A null map writes no entries, and a null value is written as empty text.
            return (properties ?? new Dictionary<string, object>()).Select(p => new XElement("Property", new XAttribute("Name", p.Key), p.Value?.ToString() ?? string.Empty));
        }
    }
}
