/*
 * ViewParameter holds a guid, name, display name, data type and default value. These are set only
 * by Load from an ArchiveX or by ReadXml from an XML element. ViewParameterCollection keys
 * parameters by name. It is filled from an archive, as a count followed by the parameters, or by
 * FromXml, which walks the "Parameter" elements of an XML string. Each parameter parses its own
 * element.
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
	public sealed class ViewParameter
	{
		private Guid _guid;
		private String _name;
		private String _displayName;
		private ParameterDataType _dataType;
		private String _defaultValue;

		internal ViewParameter()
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

		public ParameterDataType DataType
		{
			get
			{
				return _dataType;
			}
		}

		public String DefaultValue
		{
			get
			{
				return _defaultValue;
			}
		}

		/// <summary>
		/// The order must match Save exactly. The data type travels as an Int32 and is cast back
		/// without range checking.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			_guid = ax.GetGuid();
			_name = ax.GetString();
			_displayName = ax.GetString();
			_dataType = (ParameterDataType)ax.GetInt32();
			_defaultValue = ax.GetString();
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddString(_displayName);
			ax.AddInt32((Int32)_dataType);
			ax.AddString(_defaultValue);
		}

		/// <summary>
		/// The reader must be positioned on the parameter element. ID, DisplayName and DataType
		/// come from attributes, and Name and DefaultValue from child elements; other children are
		/// skipped. On return, the reader is past the element.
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
						// An ID that is not a valid Guid throws FormatException.
						case "ID": _guid = new Guid(reader.Value); break;
						case "DisplayName": _displayName = reader.Value; break;
						// The parse ignores case, so "text" and "TEXT" give the same member. It
						// also accepts a numeric string. A name that matches no member throws
						// ArgumentException.
						case "DataType": _dataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), reader.Value, true); break;
					}
				}
				while (reader.MoveToNextAttribute());
				// Moves back from the attributes to the element, so the empty-element check and
				// ReadStartElement apply to the element.
				reader.MoveToElement();
			}

			#endregion

			#region Content

			string elementName = reader.Name;
			// Read before ReadStartElement moves past the start tag. An empty element has no end
			// tag to consume, hence the early return.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}

			// Every branch advances the reader, so the loop moves forward and stops on this
			// element's own end tag.
			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
			{
				switch (reader.Name)
				{
					case "Name": _name = reader.ReadElementString(); break;
					case "DefaultValue": _defaultValue = reader.ReadElementString(); break;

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
	public sealed class ViewParameterCollection : IEnumerable<ViewParameter>
	{
		internal ViewParameterCollection()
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

		public ViewParameter this[Int32 index]
		{
			get
			{
				return this.Items[index];
			}
		}

		public ViewParameter this[String name]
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

		internal void Add(ViewParameter item)
		{
			ThrowHelper.CheckNull("item", item);

			this.Items.Add(item);
		}

		public Boolean Contains(String name)
		{
			return this.Items.Contains(name);
		}

		internal static ViewParameterCollection Create(ArchiveX ax, FormsManager manager)
		{
			ThrowHelper.CheckNull("ax", ax);

			ViewParameterCollection viewParameters = new ViewParameterCollection();
			viewParameters.Load(ax);

			return viewParameters;
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Clearing first makes the archive replace the existing parameters.
			Items.Clear();

			Int32 itemCount = ax.GetInt32();
			for (Int32 item = 0; item < itemCount; item++)
			{
				ViewParameter viewParameter = new ViewParameter();
				viewParameter.Load(ax);
				Items.Add(viewParameter);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// The count prefix tells Load how many parameters to read back.
			ax.AddInt32(this.Count);
			foreach (ViewParameter item in this.Items)
			{
				item.Save(ax);
			}
		}

		/// <summary>
		/// A null or empty definition returns null; XML without any "Parameter" element returns an
		/// empty collection.
		/// </summary>
		internal static ViewParameterCollection FromXml(String definition)
		{
			if (String.IsNullOrEmpty(definition))
			{
				return null;
			}

			ViewParameterCollection viewParameters = new ViewParameterCollection();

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
								ViewParameter viewParameter = new ViewParameter();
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

		public IEnumerator<ViewParameter> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		private class InnerCollection : KeyedCollection<String, ViewParameter>
		{
			/// <summary>
			/// Name is the key, so a second parameter with the same name makes Add throw
			/// ArgumentException. Names are compared case-sensitively.
			/// </summary>
			protected override String GetKeyForItem(ViewParameter item)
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
