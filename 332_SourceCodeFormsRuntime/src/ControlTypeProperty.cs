using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Defines a single definition of a CTP property
	/// </summary>
	internal sealed class ControlTypeProperty
	{
		internal const string ITEM_NODE_NAME = "Prop";
		internal const string COLLECTION_NODE_NAME = "Properties";

		PropertyCollection _values;

		/// <summary>
		/// Initializes a new instance of the <see cref="ControlTypeProperty" /> class.
		/// </summary>
		public ControlTypeProperty()
		{
		}

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets the display name of the control type property
		/// </summary>
		/// <value>
		/// The name of the display.
		/// </value>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public string Value { get; set; }

		/// <summary>
		/// Gets or sets the initial value.
		/// </summary>
		/// <value>
		/// The initial value.
		/// </value>
		public string InitialValue { get; set; }

		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		/// <value>
		/// The category.
		/// </value>
		public string Category { get; set; }

		/// <summary>
		/// Gets or sets the type.  This can be a reference to a Type Editor in the DesignTimeClient or a Standard.Text etc
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public string Type { get; set; }

		/// <summary>
		/// Gets or sets the items collection.
		/// </summary>
		/// <value>
		/// The items.
		/// </value>
		public PropertyCollection Values
		{
			get
			{
				if(_values == null)
				{
					_values = new PropertyCollection();
				}
				return _values;
			}
			internal set
			{
				_values = value;
			}
		}

		/// <summary>
		/// Reads the raw property xml and converts it into a <see cref="ControlTypeProperty"/>.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <exception cref="System.ArgumentNullException">reader</exception>
		internal void ReadXml(XmlReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);

			// Known attribute names match regardless of case. Any other attribute goes into Values
			// under its original name, so a repeated unknown attribute may throw depending on
			// PropertyCollection.
			if(reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch(reader.Name.ToLowerInvariant())
					{
						case "id":
							this.ID = reader.Value;
							break;

						case "friendlyname":
							this.DisplayName = reader.Value;
							break;

						case "category":
							this.Category = reader.Value;
							break;

						case "type":
							this.Type = reader.Value;
							break;

						default:
							Values.Add(reader.Name, reader.Value);
							break;
					}
				} while(reader.MoveToNextAttribute());
				// Returns to the element node so IsEmptyElement and ReadStartElement below apply
				// to the element and not to its last attribute.
				reader.MoveToElement();
			}

			var elementName = reader.Name;
			// Must be read before ReadStartElement, which moves past the element and loses this
			// flag.
			var isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if(isEmpty)
			{
				return;
			}

			// Matches the end tag by name, so nested elements with other names do not stop the
			// loop early.
			while(reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
			{
				switch(reader.Name)
				{
					case "Value":
						var value = reader.ReadElementString();
						// Empty Value or InitialValue elements leave the previous value in place
						// instead of overwriting it with an empty string.
						if(!String.IsNullOrEmpty(value))
							this.Value = value;
						break;
					case "InitialValue":
						var initialValue = reader.ReadElementString();
						if(!String.IsNullOrEmpty(initialValue))
							this.InitialValue = initialValue;
						break;
					default:
						// Unknown child elements are skipped whole, including their subtree.
						reader.Skip();
						break;
				}

			}

			reader.ReadEndElement();
		}
	}

	/// <summary>
	/// Defines a collection of control type properties
	/// </summary>
	internal sealed class ControlTypePropertyCollection : System.Collections.Generic.IEnumerable<ControlTypeProperty>
	{
		internal ControlTypePropertyCollection()
		{
			this.Items = new InnerCollection();
		}

		/// <summary>
		/// Unlike the internal constructor, this one parses at once, so malformed XML throws here.
		/// </summary>
		public ControlTypePropertyCollection(string xml) : this()
		{
			FromXml(xml);
		}

		#region Internal

		private InnerCollection Items { get; set; }

		#endregion

		/// <summary>
		/// Gets the <see cref="Count" /> of properties in the collection.
		/// </summary>
		/// <value>
		/// The number of properties in the collection.
		/// </value>
		public int Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		/// <summary>
		/// Gets the <see cref="ControlTypeProperty" /> at specified <see cref="index" /> from the collection.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>A <see cref="ControlTypeProperty" /> at the specified <see cref="index" /> 0xN</returns>
		public ControlTypeProperty this[int index]
		{
			get
			{
				return this.Items[index];
			}
		}

		/// <summary>
		/// Gets the <see cref="ControlTypeProperty" /> with the specified key.
		/// </summary>
		/// <value>
		/// The <see cref="ControlTypeProperty" />.
		/// </value>
		/// <param name="name">The name of property to locate.</param>
		/// <returns>A <see cref="ControlTypeProperty" /> mataching the key else null.</returns>
		public ControlTypeProperty this[string name]
		{
			get
			{
				return this.Items.Contains(name) ? this.Items[name] : null;
			}
		}

		/// <summary>
		/// Adds the specified item to the collection.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <exception cref="System.ArgumentNullException">item</exception>
		private void Add(ControlTypeProperty item)
		{
			ThrowHelper.CheckNull("item", item);
			this.Items.Add(item);
		}

		/// <summary>
		/// Determines whether the collection contains the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns><c>true</c> if the specified name contains the key otherwise <c>false</c></returns>
		private bool Contains(string name)
		{
			return this.Items.Contains(name);
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		private void Clear()
		{
			this.Items.Clear();
		}

		/// <summary>
		/// Loads the specified XML.
		/// </summary>
		/// <param name="xml">The XML.</param>
		/// <exception cref="System.ArgumentNullException">xml</exception>
		internal void FromXml(string xml)
		{
			// The XML root must be a single element whose Prop children become the items; a null
			// string throws.
			ThrowHelper.CheckNull("xml", xml);
			using(var reader = XmlHelper.CreateXmlReader(xml))
			{
				ReadXml(reader);
			}
		}

		/// <summary>
		/// Reads the XML and assigns the internal collection values.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <exception cref="System.ArgumentNullException">reader</exception>
		internal void ReadXml(XmlReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);
			// Clearing first makes a repeat load replace the contents instead of appending to
			// them.
			this.Clear();
			var isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if(isEmpty)
			{
				return;
			}

			// Stops at the first end element at this level, which is the root's close tag because
			// each Prop reads through its own end.
			while(reader.NodeType != XmlNodeType.EndElement)
			{
				// The comparison is ordinal and case-sensitive, so "prop" is skipped, unlike the
				// case-insensitive attribute matching.
				if(reader.Name.Equals(ControlTypeProperty.ITEM_NODE_NAME))
				{
					ControlTypeProperty item = new ControlTypeProperty();
					item.ReadXml(reader);
					Add(item);
					// Continues without calling Skip, because item.ReadXml has already moved past
					// the Prop element.
					continue;
				}

				reader.Skip();
			}

			reader.ReadEndElement();
		}

		#region IEnumerable<ControlTypeProperty> Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<ControlTypeProperty> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Defines the inner collection of the control type properties.
		/// </summary>
		private class InnerCollection : KeyedCollection<string, ControlTypeProperty>
		{
			/// <summary>
			/// When implemented in a derived class, extracts the key from the specified element.
			/// </summary>
			/// <param name="item">The element from which to extract the key.</param>
			/// <returns>
			/// The key for the specified element.
			/// </returns>
			protected override string GetKeyForItem(ControlTypeProperty item)
			{
				ThrowHelper.CheckNull("item", item);
				// Keyed by ID, so two Prop elements with the same id throw ArgumentException.
				return item.ID;
			}
		}
	}
}
