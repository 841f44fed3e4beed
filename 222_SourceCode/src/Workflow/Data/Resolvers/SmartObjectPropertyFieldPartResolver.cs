/*
 * Turns an XML definition into a PropertyValue: the first child element's text becomes the
 * property name, and the second child's text is parsed as a PropertyType.
 */
using SourceCode.Framework.Data;
using SourceCode.SmartObjects.Client;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.Workflow.Data.Resolvers
{
    public sealed class SmartObjectPropertyFieldPartResolver : RuntimeDataResolverBase
    {
        public SmartObjectPropertyFieldPartResolver()
        {
        }

        public override string Id
        {
            get
            {
                return "2783E911-E733-4c4b-BEC4-FBFCB1DA5E6D";
            }
        }

        public override object OnGetValue(string data)
        {
            XElement definition = XElement.Parse(data);
            // Children are read by position, not by name; fewer than two children make ElementAt
            // throw.
            return new PropertyValue
            {
                Name = definition.Elements().ElementAt(0).Value,
                Type = GetPropertyType(definition.Elements().ElementAt(1).Value)
            };
        }

        private PropertyType GetPropertyType(string type)
        {
            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric text; any name it
                // rejects yields default(PropertyType).
                return (PropertyType)System.Enum.Parse(typeof(PropertyType), type);
            }
            catch
            {
            }
            return default(PropertyType);
        }
    }
}
