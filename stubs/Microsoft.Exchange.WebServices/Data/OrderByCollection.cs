// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Exchange.WebServices.Data
{
    public class OrderByCollection : List<KeyValuePair<PropertyDefinitionBase, SortDirection>>
    {
        internal OrderByCollection()
        {
        }

        /// <summary>
        /// Duplicate properties are accepted and each is written as its own FieldOrder, unlike the
        /// EWS managed API, which throws a ServiceLocalException when the property is already in
        /// the collection.
        /// </summary>
        public void Add(PropertyDefinitionBase propertyDefinition, SortDirection sortDirection)
        {
            Add(new KeyValuePair<PropertyDefinitionBase, SortDirection>(propertyDefinition, sortDirection));
        }

        internal void WriteTo(XmlWriter writer)
        {
            if (Count == 0)
                return;
            writer.WriteStartElement("SortOrder", ExchangeService.MessagesNamespace);
            foreach (var order in this)
            {
                writer.WriteStartElement("FieldOrder", ExchangeService.TypesNamespace);
                writer.WriteAttributeString("Order", order.Value.ToString());
                ServiceObject.WriteFieldUri(writer, order.Key);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
