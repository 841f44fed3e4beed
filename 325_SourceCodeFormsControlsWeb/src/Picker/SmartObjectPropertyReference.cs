/*
 * Holds one picker filter property entry: name, display name, icon and validation details. The
 * entry can be read and written as a JSON object or as the attributes of an XML Item element.
 * SmartObjectPropertyReferenceCollection drives both formats. It opens and closes the Item element
 * around WriteXml, and it calls ReadXml with the reader positioned on an Item element.
 */
using System;
using System.Linq;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Forms.Controls.Web.Picker
{
	public class SmartObjectPropertyReference
	{
		internal const string COLLECTION_NODE_NAME = "FilterProps";
		internal const string ITEM_NODE_NAME = "Item";

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public string Icon { get; set; }

		public string ValidationMessages { get; set; }

		public string ValidationStatus { get; set; }

		internal void ReadJson(JsonReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			reader.ReadStartObject();
			while (reader.JsonType != JsonReaderTypes.EndObject)
			{
				string key = reader.ReadName();
				// Keys are upper-cased before matching, so "name", "Name" and "NAME" all set Name.
				switch (key.ToUpperInvariant())
				{
					case "NAME":
						this.Name = reader.ReadString();
						break;
					case "ICON":
						this.Icon = reader.ReadString();
						break;
					case "DISPLAYNAME":
						this.DisplayName = reader.ReadString();
						break;
					case "VALIDATIONSTATUS":
						this.ValidationStatus = reader.ReadString();
						break;
					case "VALIDATIONMESSAGES":
						this.ValidationMessages = reader.ReadString();
						break;
				}
			}

			reader.ReadEndObject();
		}

		internal void WriteJson(JsonWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			writer.WriteStartObject();
			// The name is written even when it is empty. Every other field is omitted when null or
			// empty, so on reading back it stays null on a new entry.
			writer.WriteNameValue("name", this.Name);

			if (!string.IsNullOrEmpty(this.DisplayName))
			{
				writer.WriteNameValue("displayName", this.DisplayName);
			}

			if (!string.IsNullOrEmpty(this.Icon))
			{
				writer.WriteNameValue("icon", this.Icon);
			}

			if (!string.IsNullOrEmpty(this.ValidationStatus))
			{
				writer.WriteNameValue("validationStatus", this.ValidationStatus);
			}

			if (!string.IsNullOrEmpty(this.ValidationMessages))
			{
				writer.WriteNameValue("validationMessages", this.ValidationMessages);
			}

			writer.WriteEndObject();
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					// Attribute names are matched case-insensitively. In XML, the Id attribute
					// carries Name and Text carries DisplayName, unlike the JSON keys.
					switch (reader.Name.ToUpperInvariant())
					{
						case "ID":
							Name = reader.Value;
							break;
						case "TEXT":
							DisplayName = reader.Value;
							break;
						case "ICON":
							Icon = reader.Value;
							break;
						case "VALIDATIONSTATUS":
							ValidationStatus = reader.Value;
							break;
						case "VALIDATIONMESSAGES":
							ValidationMessages = reader.Value;
							break;
					}
				} while (reader.MoveToNextAttribute());

				// This returns the reader from the last attribute to the element, so that
				// IsEmptyElement and ReadStartElement apply to the Item element itself.
				reader.MoveToElement();
			}

			// This must be captured before ReadStartElement moves past the start tag. For <Item
			// Id="a"/> there is no end tag, so the method returns early instead of calling
			// ReadEndElement.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			// Child nodes of an Item are skipped one by one; only the attributes carry data.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				var childName = reader.Name.ToUpperInvariant();
				reader.Skip();
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			// Only attributes are written here; the caller writes the enclosing Item element.
			writer.WriteAttributeString("Id", Name);

			if (!string.IsNullOrEmpty(DisplayName))
			{
				writer.WriteAttributeString("Text", DisplayName);
			}

			if (!string.IsNullOrEmpty(Icon))
			{
				writer.WriteAttributeString("Icon", Icon);
			}
			
			if (!string.IsNullOrEmpty(ValidationStatus))
			{
				writer.WriteAttributeString("ValidationStatus", ValidationStatus);
			}

			if (!string.IsNullOrEmpty(ValidationMessages))
			{
				writer.WriteAttributeString("ValidationMessages", ValidationMessages);
			}

		}
	}
}
