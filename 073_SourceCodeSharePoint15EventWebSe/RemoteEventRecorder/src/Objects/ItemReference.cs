using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// The items a started process refers to (its ItemReferences field): the SmartObject that holds
    /// them and each item's identifying properties, written as the item references XML.
    /// </summary>
    public class ItemReference
    {
        public ItemReference(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public string Type { get; }

        public List<ItemReferenceItem> Items { get; } = new List<ItemReferenceItem>();

        public override string ToString()
        {
            return new XElement("collection",
                new XElement("object",
                    new XElement("fields",
                        new XElement("field", new XAttribute("name", "Name"), new XElement("value", Name)),
                        new XElement("field", new XAttribute("name", "Type"), new XElement("value", Type)),
                        new XElement("field", new XAttribute("name", "Items"),
                            new XElement("value", new XElement("items",
                                Items.Select(i => new XElement("item",
                                    i.Properties.Select(p => new XElement(p.Name, p.Value?.ToString() ?? string.Empty)))))))))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
