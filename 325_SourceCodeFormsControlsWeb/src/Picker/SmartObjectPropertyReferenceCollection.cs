/*
 * Stores the picker's list of filter property entries together with an AllSelected flag, and
 * converts it to and from XML and JSON. The XML form is a FilterProps element with an AllSelected
 * attribute and one Item child per entry. The JSON form is an object with allSelected and an items
 * array. The picker analyzer parses the stored property value with FromXml and writes edited
 * content back with ToXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Utilities;
using SourceCode.Json;
using SmartObjectPropertyReferenceLocal = SourceCode.Forms.Controls.Web.Picker.SmartObjectPropertyReference;
using SmartObjectPropertyReferenceCollectionLocal = SourceCode.Forms.Controls.Web.Picker.SmartObjectPropertyReferenceCollection;

namespace SourceCode.Forms.Controls.Web.Picker
{
	public class SmartObjectPropertyReferenceCollection : List<SmartObjectPropertyReferenceLocal>
	{
		public bool AllSelected { get; set; }

		public void FromXml(string xml)
		{
			if (xml == null) throw new ArgumentNullException("xml");

			using (var sr = new StringReader(xml))
			using (XmlReader reader = XmlHelper.CreateXmlReader(sr))
			{
				// If the reader already stands on a FilterProps element it is used; otherwise the
				// reader searches forward, so "<Root><FilterProps/></Root>" also works. When no
				// such element exists, ReadXml is not called and the list keeps its current
				// entries.
				if (String.Equals(reader.Name, SmartObjectPropertyReferenceLocal.COLLECTION_NODE_NAME) ||
					reader.ReadToFollowing(SmartObjectPropertyReferenceLocal.COLLECTION_NODE_NAME))
				{
					ReadXml(reader);
				}
			}
		}

		public string ToXml()
		{
			var sb = new StringBuilder();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				WriteXml(writer);
			}

			return sb.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			// Clearing first makes a repeated read replace the entries instead of appending to
			// them. AllSelected keeps its previous value when the attribute is absent.
			Clear();

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name.ToUpperInvariant())
					{
						case "ALLSELECTED":
							// Convert.ToBoolean accepts "True" or "false" in any case and throws
							// FormatException for other text such as "1".
							this.AllSelected = Convert.ToBoolean(reader.Value);
							break;
					}
				} while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement) return;

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// The element name comparison is case-sensitive. For example, <Item Id="a"/>
				// becomes an entry, while <item Id="a"/> or any other element is skipped.
				if (reader.Name.Equals(SmartObjectPropertyReferenceLocal.ITEM_NODE_NAME))
				{
					var baseObject = new SmartObjectPropertyReferenceLocal();
					baseObject.ReadXml(reader);
					Add(baseObject);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			// This literal matches COLLECTION_NODE_NAME, which FromXml searches for. bool.ToString
			// writes "True" or "False", which Convert.ToBoolean reads back.
			writer.WriteStartElement("FilterProps");
			writer.WriteAttributeString("AllSelected", this.AllSelected.ToString());

			foreach (var baseObject in this)
			{
				writer.WriteStartElement(SmartObjectPropertyReferenceLocal.ITEM_NODE_NAME);
				baseObject.WriteXml(writer);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		public void FromJson(string json)
        {
            // An empty string throws ArgumentNullException as well as a null one.
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("json");
            }

            using (JsonReader reader = new JsonReader(json, null))
            {
                this.ReadJson(reader);
            }
        }

        public void ReadJson(JsonReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Content is read only when Read returns true. Unlike ReadXml, the list is not
            // cleared, so parsed items are appended to any existing entries.
            if (reader.Read())
            {
                reader.ReadStartObject();
                while (reader.JsonType != JsonReaderTypes.EndObject)
                {
                    string key = reader.ReadName();
                    switch (key.ToUpperInvariant())
                    {
                        case "ALLSELECTED":
                            this.AllSelected = reader.ReadBoolean();
                            break;
                        case "ITEMS":
                            // Each array element is read as one entry until the end of the array.
                            // AllSelected and items can appear in either order, since keys are
                            // matched by name.
                            reader.ReadStartArray();
                            while (reader.JsonType != JsonReaderTypes.EndArray)
                            {
                                var baseObject = new SmartObjectPropertyReferenceLocal();
                                baseObject.ReadJson(reader);
                                this.Add(baseObject);
                            }

                            reader.ReadEndArray();
                            break;
                    }
                }
            }
        }

        public void WriteJson(JsonWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartObject();
            // The keys are written in camel case; ReadJson matches them ignoring case.
            writer.WriteNameValue("allSelected", this.AllSelected);
            writer.WriteName("items");
            writer.WriteStartArray();
            foreach (var item in this)
            {
                item.WriteJson(writer);
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        public string ToJson()
        {
            string result = string.Empty;
            StringBuilder sb = new StringBuilder();
            using (JsonWriter writer = new JsonWriter(sb, null))
            {
                this.WriteJson(writer);
            }

            // The builder is read only after the writer has been disposed at the end of the using
            // block.
            return sb.ToString();
        }
    }
}
