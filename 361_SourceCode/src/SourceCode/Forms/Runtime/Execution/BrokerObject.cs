/*
 * Holds one broker object: its identifying attributes in a BrokerObjectGroup, its fields, an
 * optional counter and nested joined objects. It is built either from XML, where attributes fill
 * the group and child elements supply a page number and the fields, or from JSON, where property
 * names are matched case-insensitively and fill the same members. WriteJson emits the counter, the
 * group members, a fields object and, if any exist, a joins array, all inside an object the caller
 * has already opened. Unknown XML attributes, unknown XML elements and unknown JSON properties
 * raise NotSupportedException instead of being ignored.
 */
using System;
using System.Globalization;
using System.Xml;
using SourceCode.Forms.AppFramework;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
	internal class BrokerObject : BrokerItem
	{
		internal BrokerObjectGroup Group { get; set; }

		internal int? Counter { get; set; }

		internal BrokerFieldCollection Fields { get; private set; }

		internal BrokerObjectCollection Joins { get; set; }

		/// <summary>
		/// Group, Fields and Joins start as empty instances, so the readers can assign Group
		/// properties directly and WriteJson can enumerate Fields and test Joins.Count without
		/// creating them first.
		/// </summary>
		internal BrokerObject()
		{
			Group = new BrokerObjectGroup();
			Fields = new BrokerFieldCollection();
			Joins = new BrokerObjectCollection();
		}
		internal BrokerObject(XmlReader reader) : this()
		{
			ReadXml(reader);
		}
		internal BrokerObject(JsonReader reader) : this()
		{
			ReadJson(reader);
		}

		#region Methods

		/// <summary>
		/// Writes only name/value members; the surrounding braces come from the caller, as in
		/// BrokerObjectCollection.WriteJson.
		/// </summary>
		internal override void WriteJson(JsonWriter writer)
		{
			if(writer == null)
				throw new ArgumentNullException("writer");

			// Counter is written as an invariant-culture string, so 12 becomes "12". A null
			// Counter writes no counter member.
			if(Counter != null)
				writer.WriteNameValue("counter", Counter.Value.ToString(CultureInfo.InvariantCulture));

			if(Group != null)
				Group.WriteJson(writer);

			writer.WriteName("fields");
			writer.WriteStartObject();

			foreach(BrokerField field in Fields)
				field.WriteJson(writer);

			writer.WriteEndObject();

			// An empty Joins collection produces no joins member at all, not an empty array.
			if(Joins.Count > 0)
			{
				writer.WriteName("joins");
				Joins.WriteJson(writer);
			}
		}
		private void ReadXml(XmlReader reader)
		{
			#region Validate

			if(reader == null)
				throw new ArgumentNullException("reader");

			#endregion

			#region Validate Attributes

			// Each attribute of the current element is mapped onto Group by exact, lowercase name.
			if(reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();

				do
				{
					switch(reader.Name)
					{
						case "name":
							Group.Name = reader.Value;
							break;
						case "parentid":
							Group.ParentGuid = GetGuid(reader.Value);
							break;
						case "contextid":
							Group.ContextGuid = GetGuid(reader.Value);
							break;
						case "contexttype":
							Group.ContextType = reader.Value;
							break;
						case "join":
							// bool.Parse accepts "true" or "false" in any letter case and throws
							// FormatException on any other text.
							Group.Join = bool.Parse(reader.Value);
							break;
						case "controlid":
							Group.ControlID = reader.Value;
							break;
						case "instanceid":
							Group.InstanceGuid = GetGuid(reader.Value);
							break;
						case "method":
							Group.Method = reader.Value;
							break;
						case "parenttype":
							Group.ParentType = reader.Value;
							break;
						case "viewid":
							Group.ViewGuid = GetGuid(reader.Value);
							break;
						case "state":
							Group.State = reader.Value;
							break;
						default:
							throw new NotSupportedException(SR.GetString("ErrorAttributeNotSupported", GetType().FullName, reader.Name));
					}
				}
				while(reader.MoveToNextAttribute());

				// Moves back to the owning element; otherwise the following reads of Name and
				// IsEmptyElement would refer to the last attribute.
				reader.MoveToElement();
			}

			#endregion

			#region Validate Elements

			#region Init

			// Name and emptiness are captured before ReadStartElement moves past the start tag.
			// The loop's end test compares against this name, and an empty element has no end tag
			// to consume.
			string initialName = reader.Name;
			bool isInitialEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if(isInitialEmptyElement)
				return;

			#endregion

			// Loops until the matching end tag. The pagenumber and fields cases consume their own
			// element and continue straight to the next test. Any other element throws, and
			// non-element nodes such as whitespace or comments are skipped.
			while(reader.NodeType != XmlNodeType.EndElement || reader.Name != initialName)
			{
				switch(reader.Name)
				{
					case "pagenumber":
						// int.Parse throws on text that is not an integer, so a malformed page
						// number aborts the read.
						Group.PageNumber = int.Parse(reader.ReadElementString());
						continue;
					case "fields":
						Fields = new BrokerFieldCollection(reader);
						continue;
				}

				if(reader.NodeType == XmlNodeType.Element)
					throw new NotSupportedException(SR.GetString("ErrorElementNotSupported", GetType().FullName, reader.Name));

				reader.Skip();
			}

			#region Finalize

			reader.ReadEndElement();

			#endregion

			#endregion
		}
		private void ReadJson(JsonReader reader)
		{
			#region Validate

			if(reader == null)
				throw new ArgumentNullException("reader");

			#endregion

			// The reader must be positioned on the object's opening brace. Each case below
			// consumes its property value, which leaves the reader on the next name or on the
			// closing brace.
			reader.ReadStartObject();

			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				string name = reader.ReadName();

				#region Properties

				// Names are compared after uppercasing, so "viewid", "ViewId" and "VIEWID" all
				// reach the same case.
				switch(name.ToUpperInvariant())
				{
					case "NAME":
						Group.Name = reader.ReadString();
						break;
					case "PARENTID":
						Group.ParentGuid = GetGuid(reader.ReadString());
						break;
					case "CONTEXTID":
						Group.ContextGuid = GetGuid(reader.ReadString());
						break;
					case "CONTEXTTYPE":
						Group.ContextType = reader.ReadString();
						break;
					case "JOIN":
						Group.Join = bool.Parse(reader.ReadString());
						break;
					case "CONTROLID":
						Group.ControlID = reader.ReadString();
						break;
					case "INSTANCEID":
						Group.InstanceGuid = GetGuid(reader.ReadString());
						break;
					case "METHOD":
						Group.Method = reader.ReadString();
						break;
					case "PARENTTYPE":
						Group.ParentType = reader.ReadString();
						break;
					case "VIEWID":
						Group.ViewGuid = GetGuid(reader.ReadString());
						break;
					case "STATE":
						Group.State = reader.ReadString();
						break;
					case "FIELDS":
						Fields = new BrokerFieldCollection(reader);
						break;
					case "COUNTER":
						int counter;
						// An unparsable counter is ignored instead of throwing. For example, "abc"
						// leaves Counter at its previous value, which is null on a fresh object.
						if(int.TryParse(reader.ReadString(), out counter))
							Counter = counter;
						break;
					case "JOINS":
						// The joins value is consumed and discarded, so the loop can carry on with
						// the next property.
						reader.Skip();
						break;
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, name));
				}

				#endregion
			}

			reader.ReadEndObject();
		}

		#region Helper Methods

		/// <summary>
		/// Text that GuidHelper cannot parse yields Guid.Empty. BrokerObjectGroup.WriteJson treats
		/// Guid.Empty as unset and omits it.
		/// </summary>
		private static Guid GetGuid(string value)
		{
			Guid result;
			return GuidHelper.TryParse(value, out result) ? result : Guid.Empty;
		}

		#endregion

		#endregion

		#region ICloneable

		/// <summary>
		/// Fields and Group are copied through their own Clone methods. Counter is a nullable value
		/// and is copied by assignment.
		/// </summary>
		internal override object Clone()
		{
			return new BrokerObject { Fields = Fields.Clone(), Group = Group.Clone(), Counter = Counter };
		}

		#endregion
	}
}
