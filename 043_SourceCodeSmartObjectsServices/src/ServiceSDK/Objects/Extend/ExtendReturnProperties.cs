/*
 * Keeps an ordered list of returned property names, plus an ExtendTypes set, for an ExtendMethod
 * owner, and reads and writes both as XML. Names are strings, or are taken from a Property's Name.
 * Duplicates are refused only by Add; Insert and the indexer setter do no check. Assigning
 * ExtendTypes, reading it while it has no parent, or cloning makes this object the set's Parent.
 * ReadXml reads a properties block of property elements and then an optional extendtypes element,
 * matching the order WriteXml writes them in.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ServiceResource = SourceCode.SmartObjects.Services.ServiceSDK.Resources.ServiceResource;
using ServiceLookupResource = SourceCode.SmartObjects.Services.ServiceSDK.Resources.ServiceLookupResource;
using ExceptionResource = SourceCode.SmartObjects.Services.ServiceSDK.Resources.ExceptionResource;

#endregion

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("return")]
	public class ExtendReturnProperties : IEnumerable<string>, IXmlSerializable
	{
		/// <summary>
		/// Owning ExtendMethod. It is filled by the clone constructor or the Parent setter, and is
		/// null otherwise.
		/// </summary>
		private ExtendMethod _parent;
		private List<string> _return;
		/// <summary>
		/// Set to null by ReadXml when the return element carries no extendtypes child.
		/// </summary>
		private ExtendTypes _types;

		public ExtendReturnProperties()
			: this(new List<string>())
		{
			return;
		}

		/// <summary>
		/// Starts with an empty ExtendTypes set alongside the given names.
		/// </summary>
		public ExtendReturnProperties(List<string> returns)
			: this(returns, new ExtendTypes())
		{
			_return = returns ?? new List<string>();
		}

		public ExtendReturnProperties(List<string> returns, ExtendTypes types)
		{
			_return = returns ?? new List<string>();
			ExtendTypes = types ?? new ExtendTypes();
		}

		/// <summary>
		/// The string list is copied as a new list, which is enough because strings cannot change.
		/// The type set is deep-cloned with this object as its new parent.
		/// </summary>
		protected ExtendReturnProperties(ExtendReturnProperties progenitor, ExtendMethod parent)
		{
			if (progenitor == null)
			{
				throw new ArgumentNullException("progenitor");
			}
			_parent = parent;

			if (progenitor._return != null)
			{
				_return = new List<string>(progenitor._return);
			}

			if (progenitor._types != null)
			{
				_types = progenitor._types.DeepClone(this);
			}
		}

		public ExtendMethod Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
		/// <summary>
		/// The getter lazily claims a type set that has no parent. The setter always reparents a
		/// non-null value, so a set shared between owners belongs to whichever took it last.
		/// </summary>
		public ExtendTypes ExtendTypes
		{
			get
			{
				if (_types != null && _types.Parent == null)
				{
					_types.Parent = this;
				}
				return _types;
			}
			set
			{
				if (value != null)
				{
					value.Parent = this;
				}
				_types = value;
			}
		}

        public int Capacity
        {
            get { return _return.Capacity; }
        }

        public int Count
        {
            get { return _return.Count; }
        }

        public string this[int index]
        {
            get { return _return[index]; }
            set { _return[index] = value; }
        }

        /// <summary>
        /// A null name does nothing. A repeated name throws ArgumentException; comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        public void Add(string returns)
        {
            if (_return == null)
            {
                _return = new List<string>();
            }

            if (returns != null)
            {
                if (!Contains(returns))
                {
                    _return.Add(returns);
                }
                else
                {
                    throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.Input, returns));
                }
            }
        }
        /// <summary>
        /// Tolerates a null Property. The Contains, IndexOf, Insert and Remove overloads that take
        /// a Property dereference it and need a non-null argument.
        /// </summary>
        public void Add(Property property)
        {
            if (property != null)
            {
                Add(property.Name);
            }
        }

        public bool Contains(Property obj)
        {
            return Contains(obj.Name);
        }
        public bool Contains(string name)
        {
            return _return.Contains(name);
        }

        public void Clear()
        {
            _return.Clear();
        }

        public int IndexOf(string obj)
        {
            return _return.IndexOf(obj);
        }
        public int IndexOf(string obj, int startindex)
        {
            return _return.IndexOf(obj, startindex);
        }
        /// <summary>
        /// The end bound is inclusive: start 1 and end 3 give a count of 3 and cover positions 1 to
        /// 3.
        /// </summary>
        public int IndexOf(string obj, int startindex, int endindex)
        {
            return _return.IndexOf(obj, startindex, endindex - startindex + 1);
        }
        public int IndexOf(Property obj)
        {
            return IndexOf(obj.Name);
        }
        public int IndexOf(Property obj, int startindex)
        {
            return IndexOf(obj.Name, startindex);
        }
        public int IndexOf(Property obj, int startindex, int endindex)
        {
            return IndexOf(obj.Name, startindex, endindex);
        }

        public void Insert(int index, Property obj)
        {
            Insert(index, obj.Name);
        }
        /// <summary>
        /// Skips the duplicate check that Add performs.
        /// </summary>
        public void Insert(int index, string obj)
        {
            _return.Insert(index, obj);
        }

        public void Remove(Property obj)
        {
            Remove(obj.Name);
        }
        public void Remove(string obj)
        {
            _return.Remove(obj);
        }

		internal virtual ExtendReturnProperties DeepClone(ExtendMethod parent)
		{
			return new ExtendReturnProperties(this, parent);
		}

		#region IEnumerable
		public IEnumerator<string> GetEnumerator()
		{
			return _return.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _return.ToArray().GetEnumerator();
		}
		#endregion
		#region IXMLSerializable

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// Runs only when the reader is on the return start element. Parsed names are appended
		/// after any existing ones, and ExtendTypes is replaced, or set to null if the extendtypes
		/// element is absent.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.IsStartElement(ServiceLookupResource.ExtendReturnProperties))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(ServiceLookupResource.ExtendReturnProperties);

					if (reader.IsStartElement(ServiceLookupResource.Properties))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(ServiceLookupResource.Properties);

							string name = null;
							while (reader.IsStartElement(ServiceLookupResource.Property))
							{
								// Uses the name attribute, or the extendtype attribute when name
								// is missing. An element with neither yields null, which Add
								// ignores.
								if (reader.IsEmptyElement)
								{
									name = reader.GetAttribute(ServiceLookupResource.Name);
									name = name == null ? reader.GetAttribute(ServiceLookupResource.ExtendType) : name;
									reader.Skip();
								}
								else
								{
									name = reader.GetAttribute(ServiceLookupResource.Name);
									name = name == null ? reader.GetAttribute(ServiceLookupResource.ExtendType) : name;
									// The element must hold nothing but whitespace, because its
									// end tag is read right after its start tag.
									reader.ReadStartElement();
									reader.ReadEndElement();
								}
								Add(name);
							}
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					}

					if (reader.IsStartElement(ServiceLookupResource.ExtendTypes))
					{
						// Only a resolvable type assignable to ExtendTypes is honoured from the
						// class attribute; otherwise the base ExtendTypes serializer is used.
						Type node_type = null;
						var requestedtype = reader.GetAttribute(ServiceLookupResource.Class);
						if (requestedtype != null)
						{
							node_type = Type.GetType(requestedtype, false);
							if (node_type != null && !typeof(ExtendTypes).IsAssignableFrom(node_type))
							{
								node_type = null;
							}
						}

						var extendtypes_serializer = SerializerCache.Instance.GetSerializer((node_type == null) ? typeof(ExtendTypes).TypeHandle : node_type.TypeHandle);

						this.ExtendTypes = (ExtendTypes)extendtypes_serializer.Deserialize(reader);
					}
					else
					{
						this.ExtendTypes = null;
					}

					// Closes the return element opened at the start of ReadXml.
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}
		/// <summary>
		/// Emits the names as property elements with a name attribute, then the type set through
		/// the base ExtendTypes serializer, in the order ReadXml expects.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (_return != null)
			{
				writer.WriteStartElement(ServiceLookupResource.Properties);

				var strings = GetEnumerator();
				while (strings.MoveNext())
				{
					writer.WriteStartElement(ServiceLookupResource.Property);
					writer.WriteAttributeString(ServiceLookupResource.Name, strings.Current);
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

            if (this.ExtendTypes != null)
            {
                var extendtypes_serializer = SerializerCache.Instance.GetSerializer<ExtendTypes>();
                extendtypes_serializer.Serialize(writer, this.ExtendTypes);
            }
		}

		#endregion
	}
}
