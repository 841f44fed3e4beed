using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBroker
{
	/// <summary>
	/// A collection of BrokerProperty objects.
	/// </summary>
	internal class BrokerPropertyCollection : ICollection<BrokerProperty>
	{
		private List<BrokerProperty> _properties;

		/// <summary>
		/// The deep clone constructor
		/// </summary>
		/// <param name="progenitor">The item from which to construct this object</param>
		/// <exception cref="ArgumentNullException" />
		protected BrokerPropertyCollection(BrokerPropertyCollection progenitor)
		{
			if (progenitor == null)
			{
				throw new ArgumentNullException("progenitor");
			}
			// Each property is cloned on its own, so edits to the copy never reach the
			// progenitor's items.
			_properties = new List<BrokerProperty>();
			foreach (BrokerProperty bp in progenitor)
			{
				_properties.Add(bp.DeepClone());
			}
		}

		/// <summary>
		/// Creates a deep clone of this instance.
		/// </summary>
		/// <returns></returns>
		internal BrokerPropertyCollection DeepClone()
		{
			return new BrokerPropertyCollection(this);
		}

		/// <summary>
		/// Initializes a new instance of the BrokerPropertyCollection class.
		/// </summary>
		public BrokerPropertyCollection()
			: this(new List<BrokerProperty>())
		{
		}

		/// <summary>
		/// Initializes a new instance of the BrokerPropertyCollection class by using a supplied list.
		/// </summary>
		public BrokerPropertyCollection(List<BrokerProperty> properties)
		{
			// The supplied list is kept, not copied, so later changes to it show through this
			// collection; null gives an empty list.
			_properties = properties ?? new List<BrokerProperty>();
		}

		/// <summary>
		/// Adds a BrokerProperty to the collection.
		/// </summary>
		public void Add(BrokerProperty item)
		{
			// When the list is null the item is dropped: only the list is created before
			// returning.
			if (_properties == null)
			{
				_properties = new List<BrokerProperty>();
				return;
			}

			_properties.Add(item);
		}

		/// <summary>
		/// Clears all BrokerPropertys from the collection.
		/// </summary>
		public void Clear()
		{
			_properties.Clear();
		}

		/// <summary>
		/// Determines whether a BrokerProperty is contained in the collection.
		/// </summary>
		/// <param name="item"></param>
		/// <returns>True if found, False if not.</returns>
		public bool Contains(BrokerProperty item)
		{
			return _properties.Contains(item);
		}

		/// <summary>
		/// A method that overloaded Contains to look for the Name property.
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		public bool Contains(string Name)
		{
			bool found = false;
			for (int i = 0; i < _properties.Count; i++)
			{
				// Ordinal, case-sensitive match that scans the whole list even after a hit, unlike
				// GetItemIndexByName.
				if (_properties[i].Name == Name)
				{
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Returns the number of items in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return _properties.Count;
			}
		}

		/// <summary>
		/// Removes BrokerPropertys that match the property specified.
		/// </summary>
		/// <param name="item">A BrokerProperty object containing the criteria to search for BrokerProperty
		/// objects to remove.</param>
		/// <returns>True if it finds any objects that match, False otherwise.</returns>
		public bool Remove(BrokerProperty item)
		{
			return _properties.Remove(item);
		}

		/// <summary>
		/// Returns an enumerator for the collection.
		/// </summary>
		public IEnumerator<BrokerProperty> GetEnumerator()
		{
			return _properties.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator for the collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator walks a snapshot array, so adding or removing during that
			// loop does not throw.
			return _properties.ToArray().GetEnumerator();
		}

		/// <summary>
		/// Returns the index of the BrokerProperty collection.
		/// </summary>
		/// <param name="item">A BrokerProperty to find the index of.</param>
		/// <returns>The index of the item.</returns>
		public int IndexOf(BrokerProperty item)
		{
			return _properties.IndexOf(item);
		}

		/// <summary>
		/// Inserts an item into the collection 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		public void Insert(int index, BrokerProperty item)
		{
			_properties.Insert(index, item);
		}

		/// <summary>
		/// Removes the item at the specified index from the collection.
		/// </summary>
		/// <param name="index">The index to remove.</param>
		public void RemoveAt(int index)
		{
			_properties.RemoveAt(index);
		}

		/// <summary>
		/// Returns the object at the specified index.
		/// </summary>
		/// <param name="index">The index of the item to retrieve.</param>
		public BrokerProperty this[int index]
		{
			get
			{
				return _properties[index];
			}
			set
			{
				_properties[index] = value;
			}
		}

		/// <summary>
		/// Returns the object with the specified name.
		/// </summary>
		/// <param name="name">The friendly name of the item to retrieve.</param>
		public BrokerProperty this[string name]
		{
			get
			{
				// An unknown name gives -1 here, so the indexer then throws
				// ArgumentOutOfRangeException rather than returning null.
				int index = GetItemIndexByName(name);
				return _properties[index];
			}
		}

		/// <summary>
		/// Gets the index of the object with the specified name, or -1 if the item is not found.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal int GetItemIndexByName(string name)
		{
			for (int i = 0; i < _properties.Count; i++)
			{
				// Names match ignoring case under the invariant culture; the first match wins when
				// names repeat.
				if (String.Compare(this[i].Name, name, true, CultureInfo.InvariantCulture) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Copies the Broker Property collection into an array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		/// <exception cref="Exception"/>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null is handled in a custom way.")]
		public void CopyTo(BrokerProperty[] array, int arrayIndex)
		{
			// Always throws, so callers that copy through ICollection, such as LINQ ToList, fail
			// here.
			throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
		}

		/// <summary>
		/// Defines whether the collection is read-only.
		/// </summary>
		/// <exception cref="Exception"/>
		public bool IsReadOnly
		{
			get
			{
				// Always throws, so code that checks ICollection.IsReadOnly before writing fails.
				throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
			}
		}

		internal void ReadXml(XmlReader reader, string itemName = "property")
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Reading replaces the contents; properties from an earlier read are dropped.
			Clear();

			// Must be read before ReadStartElement, which moves the reader off the element.
			bool isEmptyObject = reader.IsEmptyElement;

			// Move past the start of the collection node
			reader.ReadStartElement();

			//check if this is an empty collection?
			if (isEmptyObject)
			{
				return;
			}

			// Just read until we get to the end of the Properties collection
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// Only children named itemName become properties; other nodes, whitespace
				// included, are skipped so the loop keeps moving.
				if (reader.Name.Equals(itemName))
				{
					BrokerProperty prop = new BrokerProperty();
					prop.ReadXml(reader);
					Add(prop);
				}
				else
				{
					reader.Skip();
				}
			}

			// Move over the closing EndElement node
			reader.ReadEndElement();
		}
	}
}
