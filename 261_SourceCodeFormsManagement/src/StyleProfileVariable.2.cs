/*
 * StyleProfileVariable holds a guid, name, display name and value string. These are set only by
 * Load from an ArchiveX or by ReadXml from an XML element, and they are read-only from outside.
 * StyleProfileVariableCollection keys variables by name. It is filled either from an archive, as a
 * count followed by the items, or by FromXml, which walks the "Parameter" elements of an XML
 * string and has each one parse itself.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Serialization;
using System.Diagnostics;

namespace SourceCode.Forms.Management
{
	[DebuggerDisplay("{Name}, DataType={DataType}, DefaultValue={DefaultValue}")]
	public sealed class StyleProfileVariable
	{
		private Guid _guid;
		private String _name;
		private String _displayName;
		private String _value;

		internal StyleProfileVariable()
		{
		}

		public Guid Guid
		{
			get
			{
				return _guid;
			}
		}

		public String Name
		{
			get
			{
				return _name;
			}
		}

		public String DisplayName
		{
			get
			{
				return _displayName;
			}
		}

		public String Value
		{
			get
			{
				return _value;
			}
		}

		/// <summary>
		/// The order must match Save exactly: guid, name, display name, value.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			_guid = ax.GetGuid();
			_name = ax.GetString();
			_displayName = ax.GetString();
			_value = ax.GetString();
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddString(_displayName);
			ax.AddString(_value);
		}

		/// <summary>
		/// The reader must be positioned on the variable's element. ID and DisplayName come from
		/// attributes, and Name and Value from child elements; other children are skipped. On
		/// return, the reader is past this element. For example, an element with
		/// DisplayName="Colour" and children Name "c" and Value "red" fills those three fields. An
		/// ID that is not a valid Guid throws FormatException.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);

			#region Attributes

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID": _guid = new Guid(reader.Value); break;
						case "DisplayName": _displayName = reader.Value; break;
					}
				}
				while (reader.MoveToNextAttribute());
				// Moves back from the last attribute to the element, so that IsEmptyElement and
				// ReadStartElement below apply to the element itself.
				reader.MoveToElement();
			}

			#endregion

			#region Content

			string elementName = reader.Name;
			// Captured before ReadStartElement moves past the start tag. An empty element has no
			// end tag, so returning early avoids calling ReadEndElement.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}

			// Every branch advances the reader, through ReadElementString or Skip, so the loop
			// moves forward. It stops on this element's own end tag.
			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
			{
				switch (reader.Name)
				{
					case "Name": _name = reader.ReadElementString(); break;
					case "Value": _value = reader.ReadElementString(); break;

					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();

			#endregion
		}
	}

	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class StyleProfileVariableCollection : IEnumerable<StyleProfileVariable>
	{
		internal StyleProfileVariableCollection()
		{
			this.Items = new InnerCollection();
		}

		public Int32 Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		public StyleProfileVariable this[Int32 index]
		{
			get
			{
				return this.Items[index];
			}
		}

		public StyleProfileVariable this[String name]
		{
			get
			{
				return this.Items[name];
			}
		}

		private InnerCollection Items
		{
			get;
			set;
		}

		internal void Add(StyleProfileVariable item)
		{
			ThrowHelper.CheckNull("item", item);

			this.Items.Add(item);
		}

		public Boolean Contains(String name)
		{
			return this.Items.Contains(name);
		}

		internal static StyleProfileVariableCollection Create(ArchiveX ax, FormsManager manager)
		{
			ThrowHelper.CheckNull("ax", ax);

			StyleProfileVariableCollection viewParameters = new StyleProfileVariableCollection();
			viewParameters.Load(ax);
			return viewParameters;
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Clearing first makes the archive replace the existing variables.
			Items.Clear();

			Int32 itemCount = ax.GetInt32();
			for (Int32 item = 0; item < itemCount; item++)
			{
				StyleProfileVariable viewParameter = new StyleProfileVariable();
				viewParameter.Load(ax);
				Items.Add(viewParameter);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddInt32(this.Count);
			foreach (StyleProfileVariable item in this.Items)
			{
				item.Save(ax);
			}
		}

		/// <summary>
		/// A null or empty definition gives null rather than an empty collection. Valid XML with no
		/// "Parameter" element gives an empty collection.
		/// </summary>
		internal static StyleProfileVariableCollection FromXml(String definition)
		{
			if (String.IsNullOrEmpty(definition))
			{
				return null;
			}

			StyleProfileVariableCollection viewParameters = new StyleProfileVariableCollection();

			using (StringReader stringReader = new StringReader(definition))
			{
				using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
				{
					if (reader.ReadToFollowing("Parameter"))
					{
						// Reads sibling elements after the first "Parameter" until the parent's
						// end tag or the end of input. Siblings with other names are skipped
						// whole.
						while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
						{
							if (reader.Name.Equals("Parameter"))
							{
								StyleProfileVariable viewParameter = new StyleProfileVariable();
								viewParameter.ReadXml(reader);
								viewParameters.Add(viewParameter);
							}
							else
							{
								reader.Skip();
							}
						}
					}
				}
			}

			return viewParameters;
		}

		#region IEnumerable Members

		public IEnumerator<StyleProfileVariable> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		private class InnerCollection : KeyedCollection<String, StyleProfileVariable>
		{
			/// <summary>
			/// Name is the key, so adding a second variable with the same name throws
			/// ArgumentException. Key comparison is the default case-sensitive string equality.
			/// </summary>
			protected override String GetKeyForItem(StyleProfileVariable item)
			{
				return item.Name;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		#endregion
	}
}
