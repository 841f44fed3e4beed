/*
 * Holds an ordered list of ExtendProperty items owned by an ExtendObject, and reads and writes
 * them as XML through IXmlSerializable. Add, Insert and the int indexer setter make this
 * collection the Parent of the item they store, and the int indexer getter attaches it to any item
 * that still has no parent. Name-based lookups build a throwaway ExtendProperty from the name and
 * let List matching, which uses ExtendProperty equality, find the stored entry. DeepClone copies
 * every item through the item's own DeepClone, so the copy holds separate items that point back at
 * the new collection.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ServiceResource = SourceCode.SmartObjects.Services.ServiceSDK.Resources.ServiceResource;
using ServiceLookupResource = SourceCode.SmartObjects.Services.ServiceSDK.Resources.ServiceLookupResource;
using ExceptionResource = SourceCode.SmartObjects.Services.ServiceSDK.Resources.ExceptionResource;

#endregion

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("properties")]
	public class ExtendProperties : IEnumerable<ExtendProperty>, IXmlSerializable
	{
		/// <summary>
		/// Back-reference to the owning ExtendObject. It stays null after the public constructors
		/// until the Parent setter runs, and is filled by the clone constructor.
		/// </summary>
		private ExtendObject _parent;
		/// <summary>
		/// The public constructors never leave this null. The clone constructor leaves it null when
		/// the progenitor's list was null, and Add then creates a list on first use.
		/// </summary>
		private List<ExtendProperty> _properties;

		public ExtendProperties()
			: this(new List<ExtendProperty>())
		{
			return;
		}

		/// <summary>
		/// A supplied list is kept as is rather than copied, so later changes to it show up here.
		/// Its items keep whatever Parent they had until they are read through the int indexer.
		/// </summary>
		public ExtendProperties(List<ExtendProperty> properties)
		{
			_properties = properties ?? new List<ExtendProperty>();
		}

		/// <summary>
		/// Each item is cloned with this new collection as its parent, and the list is sized to the
		/// source count. The result shares no items with the progenitor.
		/// </summary>
		protected ExtendProperties(ExtendProperties progenitor, ExtendObject parent)
		{
			if (progenitor == null)
			{
				throw new ArgumentNullException("progenitor");
			}
			_parent = parent;

			if (progenitor._properties != null)
			{
				_properties = new List<ExtendProperty>(progenitor._properties.Count);
				foreach (var property in progenitor._properties)
				{
					_properties.Add(property.DeepClone(this));
				}
			}
		}

		public ExtendObject Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

        public int Capacity
        {
            get { return _properties.Capacity; }
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        /// <summary>
        /// The getter only fills in a missing parent; an item that already belongs to another
        /// collection keeps that parent.
        /// </summary>
        public ExtendProperty this[int index]
        {
            get 
            { 
                var property = _properties[index];
                if (property != null && property.Parent == null)
                {
                    property.Parent = this;
                }
                return property;
            }
            set 
            {
                if (value != null)
                {
                    value.Parent = this;
                }
                _properties[index] = value;
            }
        }

        /// <summary>
        /// The position comes from IndexOf(name). A name that is not present gives -1, and List
        /// then throws ArgumentOutOfRangeException for both get and set.
        /// </summary>
        public ExtendProperty this[string name]
        {
            get { return this[IndexOf(name)]; }
            set { this[IndexOf(name)] = value; }
        }

        public void Add(string name)
        {
            Add(new ExtendProperty(name));
        }
        /// <summary>
        /// A null item is ignored without error. An item that ExtendProperty equality says is
        /// already present throws ArgumentException with the formatted ErrorContainsKey message and
        /// is not added.
        /// </summary>
        public void Add(ExtendProperty obj)
        {
            if (_properties == null)
            {
                _properties = new List<ExtendProperty>();
            }

            if (obj != null)
            {
                if (!_properties.Contains(obj))
                {
                    obj.Parent = this;
                    _properties.Add(obj);
                }
                else
                {
                    throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.ExtendProperty, obj.Name));
                }
            }
        }

        /// <summary>
        /// Matching depends entirely on how ExtendProperty compares a probe built from the name
        /// with the stored items.
        /// </summary>
        public bool Contains(string name)
        {
            return _properties.Contains(new ExtendProperty(name));
        }

        public void Clear()
        {
            _properties.Clear();
        }

        public int IndexOf(string name)
        {
            return IndexOf(new ExtendProperty(name));
        }
        public int IndexOf(string name, int startindex)
        {
            return IndexOf(new ExtendProperty(name), startindex);
        }
        public int IndexOf(string name, int startindex, int endindex)
        {
            return IndexOf(new ExtendProperty(name), startindex, endindex);
        }
        public int IndexOf(ExtendProperty obj)
        {
            return _properties.IndexOf(obj);
        }
        public int IndexOf(ExtendProperty obj, int startindex)
        {
            return _properties.IndexOf(obj, startindex);
        }
        /// <summary>
        /// endindex is inclusive. The count passed to List.IndexOf is endindex - startindex + 1, so
        /// start 2 and end 4 search the three positions 2, 3 and 4.
        /// </summary>
        public int IndexOf(ExtendProperty obj, int startindex, int endindex)
        {
            return _properties.IndexOf(obj, startindex, endindex - startindex + 1);
        }

        public void Insert(int index, string name)
        {
            Insert(index, new ExtendProperty(name));
        }
        /// <summary>
        /// Unlike Add, this does no duplicate check. obj must not be null, because its Parent is
        /// set before the insert.
        /// </summary>
        public void Insert(int index, ExtendProperty obj)
        {
            obj.Parent = this;
            _properties.Insert(index, obj);
        }

        public void Remove(string name)
        {
            Remove(new ExtendProperty(name));
        }
        public void Remove(ExtendProperty obj)
        {
            _properties.Remove(obj);
        }

		/// <summary>
		/// Virtual, so a subclass can return a clone of its own type.
		/// </summary>
		internal virtual ExtendProperties DeepClone(ExtendObject parent)
		{
			return new ExtendProperties(this, parent);
		}

		#region IEnumerable
		public IEnumerator<ExtendProperty> GetEnumerator()
		{
			return _properties.GetEnumerator();
		}
		/// <summary>
		/// The non-generic path enumerates an array snapshot, so changes to the list during that
		/// loop do not affect it. The generic enumerator walks the live list and throws if the list
		/// changes mid-loop.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _properties.ToArray().GetEnumerator();
		}
		#endregion
		#region IXMLSerializable

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// Does nothing unless the reader is positioned on the properties start element. Items are
		/// appended to the current contents rather than replacing them.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.IsStartElement(ServiceLookupResource.ExtendProperties))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement();

					var default_serializer = SerializerCache.Instance.GetSerializer<ExtendProperty>();
					var default_type = typeof(ExtendProperty);

					// Each non-empty property element is deserialized and passed to Add, so
					// duplicates throw and a null result is dropped. Empty property elements are
					// skipped.
					while (reader.IsStartElement(ServiceLookupResource.ExtendProperty))
					{
						if (!reader.IsEmptyElement)
						{
							Type node_type = null;
							var requestedtype = reader.GetAttribute(ServiceLookupResource.Class);

							// The class attribute can name a subclass. A missing, unknown or
							// non-ExtendProperty type name leads back to the base ExtendProperty
							// serializer.
							if (requestedtype != default_type.AssemblyQualifiedName)
							{
								// Passing false makes Type.GetType return null for an unresolvable
								// name instead of throwing.
								node_type = requestedtype != null ? Type.GetType(requestedtype, false) : null;
								if (node_type != null && !typeof(ExtendProperty).IsAssignableFrom(node_type))
								{
									node_type = null;
								}
								if (default_type != node_type)
								{
									if (node_type != null)
									{
										// The chosen serializer and its type are remembered, so a
										// run of elements of the same subtype reuses them without
										// another cache lookup.
										default_serializer = SerializerCache.Instance.GetSerializer(node_type.TypeHandle);
										default_type = node_type;
									}
									else if (default_type != typeof(ExtendProperty))
									{
										default_serializer = SerializerCache.Instance.GetSerializer<ExtendProperty>();
										default_type = typeof(ExtendProperty);
									}
								}
							}

							Add((ExtendProperty)default_serializer.Deserialize(reader));
						}
						else
						{
							reader.Skip();
						}
					}
					// Consumes the closing tag of the properties element that ReadStartElement
					// opened.
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}
		/// <summary>
		/// A subclass of this collection records its assembly-qualified type name in the class
		/// attribute. Each non-null item is written with the base ExtendProperty serializer, and
		/// null entries are left out.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			var objtype = this.GetType();
			if (objtype != typeof(ExtendProperties))
			{
				writer.WriteAttributeString(ServiceLookupResource.Class, objtype.AssemblyQualifiedName);
			}

			if (_properties != null)
			{
				var property_serializer = SerializerCache.Instance.GetSerializer<ExtendProperty>();

				var properties = GetEnumerator();
				while (properties.MoveNext())
				{
					if (properties.Current != null)
					{
						property_serializer.Serialize(writer, properties.Current);
					}
				}
			}
		}

		#endregion
	}
}
