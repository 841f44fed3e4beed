/*
 * Keeps the named values of an item as an ordered list and writes them as one Properties element
 * with a Property child per value, or writes nothing when the list is empty.
 */
using System.Collections.ObjectModel;
using System.Xml;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// The named values of an item or reference, in the order they were added.
	/// </summary>
	public sealed class ItemPropertyCollection : Collection<ItemProperty>
	{
		public void Add(string name, string value)
		{
			Add(name, value, value);
		}

		public void Add(string name, string displayValue, string value)
		{
			Add(new ItemProperty(name, displayValue, value));
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (Count == 0)
				return;

			writer.WriteStartElement("Properties");
			foreach (ItemProperty property in this)
			{
				writer.WriteStartElement("Property");
				writer.WriteAttributeString("Name", property.Name);
				// DisplayValue is written only when it differs from Value, so the two-argument
				// Add, which passes the value twice, gives a Property with just a Name attribute
				// and text.
				if (property.DisplayValue != property.Value)
					writer.WriteAttributeString("DisplayValue", property.DisplayValue);
				writer.WriteString(property.Value);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
