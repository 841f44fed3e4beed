using System.Xml;
using System.Xml.Linq;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Workflow.SmartWizards.Runtime
{
    /// <summary>
    /// Reads the filters a smart wizard stores for a list method.
    /// </summary>
    public static class FilterObjects
    {
        /// <summary>
        /// The filter held by the filter XML (and, or, equals and the other filter elements, bare or
        /// inside filterexp), read with the SmartObject client's filter serializer; null when the
        /// XML holds no filter.
        /// </summary>
        public static LogicalFilter GetLogicalFilter(string filterXml)
        {
            XElement root = XElement.Parse(filterXml);
            if (root.Name.LocalName != "filterexp")
                root = new XElement("filterexp", root);

            FilterExp expression = new FilterExp();
            using (XmlReader reader = root.CreateReader())
            {
                reader.MoveToContent();
                expression.ReadXml(reader);
            }
            return expression.Filter as LogicalFilter;
        }
    }
}
