using System;
using System.Xml;
using System.Collections;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents an area within a panel.
	/// </summary>
	public sealed class Area : BaseControlObject
	{
		#region -- Constants --

		internal const string COLLECTION_NODE_NAME = "Areas";
		internal const string ITEM_NODE_NAME = "Area";

		#endregion

		#region -- Fields --

		private int _size;
		private AreaItemCollection _items;

		#endregion

		#region -- Constructors --

		/// <summary>
		/// Initializes a new instance of the <see cref="Area"/> class.
		/// </summary>
		public Area()
		{
			// The default size is 1; WriteXml and OnSave leave out sizes that equal the default.
			Size = 1;
			SetModified(true);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Area"/> class.
		/// </summary>
		/// <param name="size">The size of the area as a fraction on the total size of the panel.</param>
		public Area(int size)
		{
			Size = size;
			SetModified(true);
		}
        
		#endregion

		#region -- Properties --

		/// <summary>
		/// Gets or sets the width (as factor) of the area.
		/// </summary>
		/// <value>The width (as factor) of the area. The size, defines how much of the space will this area take.</value>
		/// <remarks>The space assigned to each area is as ratio of this size and the total amount of space available in a panel</remarks>
		public int Size
		{
			get
			{
				return _size;
			}
			set
			{
				OnNotifyPropertyChanged("Size", ref _size, value);
			}
		}

		/// <summary>
		/// Gets the parent panel.
		/// </summary>
		public Panel Panel
		{
			get
			{
				return Container as Panel;
			}
		}

		/// <summary>
		/// Gets an collection of areas for the panel.
		/// </summary>
		public AreaItemCollection Items
		{
			get
			{
				// Lazily creates the collection, so the disposed check must come first, or a
				// disposed area would get a new collection.
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (_items == null)
				{
					_items = new AreaItemCollection(this);
				}

				return _items;
			}
		}

		/// <summary>
		/// Gets the external list the object belongs to.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				// Returns null when the area is not in a panel, so it has no surrounding list.
				if (Container != null && Container is Panel)
				{
					return (Container as Panel).Areas;
				}

				return null;
			}
		}

		#endregion

		#region -- Methods --

		/// <summary>
		/// Called when loading the object data.
		/// </summary>
		/// <param name="content">The content to load from.</param>
		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Size")) 
			{
				Size = content.GetPropertyAsInteger("Size");
			}
			if (content.HasProperty("Items")) 
			{
				content.GetListProperty("Items", Items);
			}
		}

		/// <summary>
		/// Called when save the object data.
		/// </summary>
		/// <param name="content">The content to load from.</param>
		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnSave(content);

			// Sizes of 1 or less are not saved, so a size of 0 or below is read back as the
			// default 1.
			if (Size > 1)
				{content.SetProperty("Size", Size);}
            
			if (_items != null && _items.Count > 0)
				{content.SetListProperty("Items", Items);}
		}

		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (_items != null)
					{
						_items.Dispose();
					}
				}

				_items = null;
			}

			base.Dispose(disposing);
		}
        
		/// <summary>
		/// Validates the object data.
		/// </summary>
		protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
            
			SourceCode.Framework.Collections.ValidationErrorCollection errors = base.Validate();

			// A missing Guid is reported as false in this error, while having no items is reported
			// as true.
			if (Guid.Equals(Guid.Empty))
			{
				errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationAreaGuidNullOrEmpty, false, this, "ValidationAreaGuidNullOrEmpty"));
			}
			if (Items.Count == 0)
			{
				errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationAreaHasNoItems, true, this, "ValidationAreaHasNoItems"));
			}

			return errors;
		}

		/// <summary>
		/// Reads the object data from an XML reader.
		/// </summary>
		/// <param name="reader">The XML reader used to retrieve the data for the object.</param>
		internal void ReadXml(XmlReader reader)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			#region Load Attributes

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
                            // Throws FormatException if the ID attribute is not a valid Guid.
                            ControlGuid = new Guid(reader.Value);
							break;
						case "Size":
							// Sets the field directly, so no property-change notification is
							// raised while loading.
							_size = int.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
							break;
						default:
							ReadXmlAttribute(reader);
							break;
					}
				} while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			#endregion

			#region Load child elements

			// The element name is captured before ReadStartElement moves the reader, so the loop
			// can find the matching end tag.
			string currentName = reader.Name;
			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();
			if (isEmptyElement)
			{
				return;
			}

			// read child nodes. valid child nodes: Items;
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
			{
				switch (reader.Name)
				{
					case "Items":
						// Replaces any existing collection without disposing it.
						_items = new AreaItemCollection(this);
						_items.ReadXml(reader);
						break;

					default:
						// discard unrecognized node.
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement(); // discard end element

			#endregion
		}

		/// <summary>
		/// Writes the object data to an XML writer.
		/// </summary>
		/// <param name="writer">The XML writer used to write the data for the object.</param>
		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			writer.WriteAttributeString("ID", Guid.ToString());
			// A size of 1 is left out, and ReadXml keeps the default of 1 when the attribute is
			// missing.
			if (_size != 1)
			{
				writer.WriteAttributeString("Size", _size.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			WriteXmlAttributes(writer);

			if (_items != null && _items.Count > 0)
			{
				writer.WriteStartElement("Items");
				_items.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Updates the cloned guids.
		/// </summary>
		internal override void UpdateClonedGuids()
		{
			if (_items != null)
			{
				foreach (AreaItem item in _items)
				{
					item.UpdateClonedGuids();
				}
			}
		}
        
		/// <summary>
		/// Creates an copy of the current instance.
		/// </summary>
		/// <typeparam name="T">The type of object to return.</typeparam>
		/// <returns>An object that is a clone of the current instance.</returns>
		public override T Clone<T>()
		{
            // The area's own Guid is swapped for a new one while the base clone runs, and restored
            // from ControlGuid at the end.
            Guid = Guid.NewGuid();
            Area clone = base.Clone<Area>();
			
			clone._size = _size;
			// The clone keeps the original ControlGuid so UpdateClonedGuids can link the copy to
			// its source.
			clone.SetClonedControlGuid(ControlGuid);

			if (_items != null)
			{
				// The base clone may already hold items, so they are cleared before the deep
				// copies are added.
				clone.Items.Clear();
				foreach (AreaItem item in _items)
				{
					clone.Items.Add(item.Clone<AreaItem>());
				}
			}

			Guid = ControlGuid;
            return (clone as object) as T;
		}

		#endregion
	}
}
