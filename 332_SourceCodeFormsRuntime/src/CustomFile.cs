/*
 * Holds a URL, a type string, a disabled flag and an ID, and moves them between a binary archive,
 * XML and JSON. CustomFileCollection writes a count and then each entry to the archive. For XML it
 * wraps each entry in a File element, because CustomFile writes only the ID attribute and the
 * child elements, so the caller must open and close that element. Reading runs the other way: the
 * collection finds each File element and passes the reader, positioned on it, to
 * CustomFile.ReadXml, which consumes the element through its end tag.
 */
namespace SourceCode.Forms.Runtime
{
	using System;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Text;
	using System.Xml;
	using SourceCode.Json;
	using SourceCode.Serialization;

	internal sealed class CustomFile
	{
		#region Properties

		internal Guid Guid => _guid;

		internal string Url => _url;

		internal bool IsDisabled => _isDisabled;

		internal string Type => _type;

		#endregion Properties

		#region Serialization

		internal const string COLLECTION_NODE_NAME = "Files";
		internal const string ITEM_NODE_NAME = "File";

		private Guid _guid;
		private string _url;
		private bool _isDisabled;
		private string _type;

		#region Serialization Methods

		internal CustomFile(StyleProfile styleProfile)
		{
		}

		/// <summary>
		/// Writes URL, type and the disabled flag in that order, and the archive form carries no
		/// ID; anything reading it back must take the values in the same order.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			if (ax is null)
			{
				throw new ArgumentNullException(nameof(ax));
			}

			ax.AddString(_url);
			ax.AddString(_type);

			if (_isDisabled)
			{
				ax.AddBool(_isDisabled);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		#endregion Serialization Methods

		#region Serialization Xml Methods

		internal void ReadXml(XmlReader reader)
		{
			if (reader is null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			// Load Attributes
			if (reader.HasAttributes)
			{
				// Attributes are walked one by one and only ID is taken; MoveToElement returns the
				// reader to the element so the name and empty flag below are read from the element
				// itself.
				reader.MoveToFirstAttribute();

				do
				{
					switch (reader.Name)
					{
						case "ID":
							// The Guid constructor throws FormatException if the ID attribute is
							// not a valid GUID string.
							_guid = new Guid(reader.Value);
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			// The element name is kept so the loop below stops at this element's own end tag
			// rather than at the end tag of a nested child.
			string name = reader.Name;
			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			// For an empty File element, ReadStartElement has already consumed the whole element
			// and there is no end tag to read.
			if (isEmptyElement)
			{
				return;
			}

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
			{
				switch (reader.Name)
				{
					case "Url":
						_url = reader.ReadElementString();
						break;

					case "IsDisabled":
						// The comparison ignores case: WriteXml writes bool.ToString(), which is
						// "True" and becomes "TRUE" here. Any other text leaves the flag as it
						// was, so this never sets it back to false.
						if (reader.ReadElementString().ToUpperInvariant() == "TRUE")
						{
							_isDisabled = true;
						}
						break;

					case "Type":
						_type = reader.ReadElementString();
						break;

					default:
						// Skip moves past an unknown element together with its content, so the
						// loop always advances.
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer is null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// <File ID="">
			writer.WriteAttributeString("ID", _guid.ToString());

			// An empty URL or type and a false flag produce no element, and ReadXml then keeps the
			// field defaults for them.
			if (string.IsNullOrEmpty(Url) == false)
			{
				// <Url></Url>
				writer.WriteElementString("Url", Url);
			}

			if (IsDisabled)
			{
				writer.WriteElementString("IsDisabled", IsDisabled.ToString());
			}

			if (string.IsNullOrEmpty(Type) == false)
			{
				writer.WriteElementString("Type", Type);
			}
		}

		#endregion Serialization Xml Methods

		#region Serialization Json Methods

		internal void ReadJson(JsonReader reader)
		{
			if (reader is null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			reader.ReadStartObject();

			while (reader.JsonType != JsonReaderTypes.ObjectEnd)
			{
				// Names are upper-cased, so "url", "Url" and "URL" all match; an unknown name is
				// skipped together with its value.
				string name = reader.ReadName().ToUpperInvariant();

				switch (name)
				{
					case "URL":
						_url = reader.ReadString();
						break;

					case "ISDISABLED":
						_isDisabled = reader.ReadBoolean();
						break;

					case "TYPE":
						_type = reader.ReadString();
						break;

					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndObject();
		}

		internal void WriteJson(JsonWriter writer)
		{
			if (writer is null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			writer.WriteStartObject();

			if (string.IsNullOrEmpty(_url) == false)
			{
				writer.WriteNameValue("Url", _url);
			}

			if (_isDisabled)
			{
				writer.WriteNameValue("IsDisabled", _isDisabled);
			}

			if (string.IsNullOrEmpty(_type) == false)
			{
				writer.WriteNameValue("Type", _type);
			}

			writer.WriteEndObject();
		}

		#endregion Serialization Json Methods

		#endregion Serialization
	}

	internal sealed class CustomFileCollection : Collection<CustomFile>
	{
		internal void Save(ArchiveX ax)
		{
			// The count goes first so that a reader knows how many entries follow.
			ax.AddInt32(Count);

			foreach (CustomFile customFile in this)
			{
				customFile.Save(ax);
			}
		}

		public string ToXml(bool writeCollectionNode = true)
		{
			StringBuilder sb = new StringBuilder();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				// With writeCollectionNode set to false, the output is a run of File elements with
				// no single root.
				if (writeCollectionNode)
				{
					writer.WriteStartElement("Files");
				}

				WriteXml(writer);

				if (writeCollectionNode)
				{
					writer.WriteEndElement();
				}
			}

			return sb.ToString();
		}

		internal static CustomFileCollection FromXml(string definition, StyleProfile parent)
		{
			// Null or empty input gives null rather than an empty collection.
			if (string.IsNullOrEmpty(definition))
			{
				return null;
			}

			var collection = new CustomFileCollection();
			using (StringReader stringReader = new StringReader(definition))
			{
				using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
				{
					// ReadToFollowing leaves the reader on the first File element anywhere in the
					// text; if there is none, the empty collection is returned.
					if (reader.ReadToFollowing("File"))
					{
						// The loop ends at the first end tag not consumed by a File read, normally
						// the enclosing end tag, or at the end of the input; sibling elements that
						// are not File are skipped.
						while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
						{
							if (reader.Name.Equals("File"))
							{
								var customFile = new CustomFile(parent);
								customFile.ReadXml(reader);
								collection.Add(customFile);
							}
							else
							{
								reader.Skip();
							}
						}
					}
				}
			}

			return collection;
		}

		internal void ReadXml(XmlReader reader, StyleProfile parent)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
			}

			// Existing entries are dropped first, so the collection ends up holding only what this
			// element contains.
			this.Clear();

			// <Files>
			bool skip = reader.IsEmptyElement;
			// ReadStartElement moves past the Files start tag; for an empty Files element it
			// consumes the whole element and there is no end tag.
			reader.ReadStartElement();

			// If the Files element is empty skip
			if (skip)
			{
				return;
			}

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// <File>
				if (reader.Name.Equals("File"))
				{
					var customFile = new CustomFile(parent);
					customFile.ReadXml(reader);
					Add(customFile);
				}
				else
				{
					reader.Skip();
				}
			}

			// </Files>
			reader.ReadEndElement();
		}

		/// <summary>
		/// Each entry is wrapped here because CustomFile.WriteXml writes only its attribute and its
		/// children.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
			}

			foreach (CustomFile transition in this)
			{
				// <File>
				writer.WriteStartElement("File");

				transition.WriteXml(writer);

				// </File>
				writer.WriteEndElement();
			}
		}
	}
}
