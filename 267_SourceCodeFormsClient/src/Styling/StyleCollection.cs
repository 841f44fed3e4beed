#if !(NETFX_30 || NETFX_35)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Client.Styling
{
	using Serialization;

	///<summary>
	/// Represents a collection of <see cref="Style"/> objects.
	///</summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class StyleCollection
		:
		IEnumerable<Style>
	{
		#region Member Variables
		private ClientObjectWithNameCollection<Style> _items;
		#endregion

		#region Constructors
		internal StyleCollection()
			: base()
		{
			_items = new ClientObjectWithNameCollection<Style>();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the number of elements contained in the <see cref="StyleCollection"/>.
		/// </summary>
		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// Gets the element at the specified index.
		/// </summary>
		public Style this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>
		/// Gets the element with the specified name.
		/// </summary>
		public Style this[string name]
		{
			get { return _items[name]; }
		}

		/// <summary>
		/// Gets the element representing the default style.
		/// </summary>
		public Style DefaultStyle
		{
			get
			{
				// look for a default (unnamed) Style:
				foreach (var style in this)
				{
					if (String.IsNullOrEmpty(style.Name))
						return style;
				}
				
				// if one was not found, create and add a new
				// one to the collection:
				var result = new Style();
				Add(result);
				return result;
			}
		}
		#endregion

		#region IEnumerator Implementation
		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="StyleCollection"/>. 
		/// </summary>
		/// <returns>An <see cref="IEnumerator&lt;Style&gt;"/> for the <see cref="StyleCollection"/>.</returns>
		public IEnumerator<Style> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region ArchiveX Serialization
		internal void Clear()
		{
			_items.Clear();
		}

		internal void Add(Style item)
		{
			_items.Add(item);
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			Clear();

			for (int index = ax.GetInt32(); index > 0; index--)
			{
				var item = new Style();
				item.Load(ax);
				Add(item);
			}
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddInt32(Count);

			foreach (var item in this)
			{
				item.Save(ax);
			}
		}
		#endregion

		#region Xml Serialization
		/// <summary>
		/// Gets an XML document containing all information for this <see cref="StyleCollection"/>.
		/// </summary>
		public string ToXml()
		{
			return ToXml(true);
		}

		/// <summary>
		/// Gets an XML document containing all information for this <see cref="StyleCollection"/>.
		/// </summary>
		public string ToXml(bool writeCollectionNode)
		{
			var sb = new StringBuilder();

			using (var writer = XmlHelper.CreateXmlWriter(sb))
			{
				if (writeCollectionNode)
					writer.WriteStartElement("Styles");

				WriteXml(writer);

				if (writeCollectionNode)
					writer.WriteEndElement();
			}

			return sb.ToString().Replace(" />", "/>");
		}

		/// <summary>
		/// Initializes the <see cref="StyleCollection"/> by deserializing the given xml.
		/// </summary>
		/// <param name="definition">The xml to deserialize.</param>
		public static StyleCollection FromXml(string definition)
		{
			if (String.IsNullOrEmpty(definition)) return null;

			var styles = new StyleCollection();
			
			using (var input = new StringReader(definition))
			using (var reader = XmlHelper.CreateXmlReader(input))
			{
				// find the first <Style /> element (if there is one)
				if (reader.ReadToFollowing("Style"))
				{
					while (reader.NodeType != XmlNodeType.EndElement
						&& reader.NodeType != XmlNodeType.None)
					{
						if (reader.Name.Equals("Style"))
						{
							var style = new Style();
							style.ReadXml(reader);
							styles.Add(style);
						}
						else
						{
							reader.Skip();
						}
					}
				}
			}
			return styles;
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			Clear();

			bool isEmpty = reader.IsEmptyElement;

			// move to the next node, if the current position is not on an element ("<")
			reader.ReadStartElement();

			// if the current position is at an "empty" element,
			// there is nothing else to process, return.
			if (isEmpty)
				return;

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals("Style"))
				{
					var style = new Style();
					style.ReadXml(reader);
					Add(style);
				}
				else
					reader.Skip();
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			foreach (var style in this)
			{
				writer.WriteStartElement("Style");
				style.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
		#endregion

		internal void MergeStyles(StyleCollection defaultCollection, StyleCollection customCollection)
		{
			Clear();
			
			if (defaultCollection != null)
			{
				// merge current collection with custom collection
				foreach (var defaultStyle in defaultCollection)
				{
					var newStyle = new Style();
					newStyle.MergeStyles(defaultStyle, customCollection != null ? customCollection[defaultStyle.Name] : null);
					Add(newStyle);
				}
			}

			if (customCollection != null)
			{
				// add styles in the custom collection that do not exist in the default collection
				foreach (var customStyle in customCollection)
				{
					if (this[customStyle.Name] == null)
					{
						var newStyle = new Style();
						newStyle.MergeStyles(customStyle, null);
						Add(newStyle);
					}
				}
			}
		}
	}

}
#endif
