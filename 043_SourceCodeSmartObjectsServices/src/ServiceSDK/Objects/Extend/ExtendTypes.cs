/*
 * Keeps an ordered list of ExtendType enum values and reads and writes them as XML. The parent is
 * typed as object; ExtendRequiredProperties and ExtendReturnProperties both set themselves there
 * when they take a set. Add refuses a value already present, while Insert and the indexer setter
 * do not check. On the wire each value is an element with a name attribute holding the member
 * name, matched without regard to case when read.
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

using SourceCode.SmartObjects.Services.ServiceSDK.Types;

#endregion

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("extendtypes")]
	public class ExtendTypes : IEnumerable<ExtendType>, IXmlSerializable
	{
		/// <summary>
		/// Typed as object so that owners of different types can be stored here.
		/// </summary>
		private object _parent;
		private List<ExtendType> _extendtype;

		public ExtendTypes()
			: this(new List<ExtendType>())
		{
			return;
		}

		public ExtendTypes(List<ExtendType> extendtype)
		{
			_extendtype = extendtype ?? new List<ExtendType>();
		}

		/// <summary>
		/// Enum values are copied by value, so the new list is already independent of the
		/// progenitor's list.
		/// </summary>
		protected ExtendTypes(ExtendTypes progenitor, object parent)
		{
			if (progenitor == null)
			{
				throw new ArgumentNullException("progenitor");
			}
			_parent = parent;

			if (progenitor._extendtype != null)
			{
				_extendtype = new List<ExtendType>(progenitor._extendtype);
			}
		}

		public object Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

        public int Capacity
        {
            get { return _extendtype.Capacity; }
        }

        public int Count
        {
            get { return _extendtype.Count; }
        }

        public ExtendType this[int index]
        {
            get { return _extendtype[index]; }
            set { _extendtype[index] = value; }
        }

        /// <summary>
        /// A value already in the list throws ArgumentException, and the message includes that
        /// value.
        /// </summary>
        public void Add(ExtendType extendtype)
        {
            if (_extendtype == null)
            {
                _extendtype = new List<ExtendType>();
            }

            if (!Contains(extendtype))
            {
                _extendtype.Add(extendtype);
            }
            else
            {
                throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.ExtendType, extendtype));
            }
        }

        public bool Contains(ExtendType name)
        {
            return _extendtype.Contains(name);
        }

        public void Clear()
        {
            _extendtype.Clear();
        }

        public int IndexOf(ExtendType obj)
        {
            return _extendtype.IndexOf(obj);
        }
        public int IndexOf(ExtendType obj, int startindex)
        {
            return _extendtype.IndexOf(obj, startindex);
        }
        /// <summary>
        /// endindex is inclusive: start 0 and end 0 search only position 0.
        /// </summary>
        public int IndexOf(ExtendType obj, int startindex, int endindex)
        {
            return _extendtype.IndexOf(obj, startindex, endindex - startindex + 1);
        }

        /// <summary>
        /// Does not check for duplicates, unlike Add.
        /// </summary>
        public void Insert(int index, ExtendType obj)
        {
            _extendtype.Insert(index, obj);
        }

        public void Remove(ExtendType obj)
        {
            _extendtype.Remove(obj);
        }

		internal virtual ExtendTypes DeepClone(object parent)
		{
			return new ExtendTypes(this, parent);
		}

		#region IEnumerable
		public IEnumerator<ExtendType> GetEnumerator()
		{
			return _extendtype.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _extendtype.ToArray().GetEnumerator();
		}
		#endregion
		#region IXMLSerializable

		public XmlSchema GetSchema()
		{
			throw new Exception("The ServiceObject or operation is not implemented.");
		}
		/// <summary>
		/// Acts only when the reader is on the extendtypes start element. Values are appended to
		/// the current list. An attribute value naming no ExtendType member makes Enum.Parse throw
		/// ArgumentException, and a repeated value makes Add throw.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.IsStartElement(ServiceLookupResource.ExtendTypes))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(ServiceLookupResource.ExtendTypes);

					while (reader.IsStartElement(ServiceLookupResource.ExtendType))
					{
						ExtendType extendtypeobj;
						if (reader.IsEmptyElement)
						{
							var attvalue = reader.GetAttribute(ServiceLookupResource.Name);
							// An element without the name attribute is skipped without
							// adding anything.
							if (attvalue != null)
							{
								extendtypeobj = (ExtendType)Enum.Parse(typeof(ExtendType), attvalue, true);
								Add(extendtypeobj);
							}
							reader.Skip();
						}
						else
						{
							var attvalue = reader.GetAttribute(ServiceLookupResource.Name);
							if (attvalue != null)
							{
								extendtypeobj = (ExtendType)Enum.Parse(typeof(ExtendType), attvalue, true);
								Add(extendtypeobj);
							}
							// A non-empty element must contain only whitespace, because its end
							// tag is expected immediately after the start tag.
							reader.ReadStartElement();
							reader.ReadEndElement();
						}
					}

					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}
		/// <summary>
		/// Writes one element per value with no wrapper element; the caller or the serializer
		/// supplies the enclosing extendtypes element.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (_extendtype != null)
			{
				var types = GetEnumerator();
				while (types.MoveNext())
				{
					writer.WriteStartElement(ServiceLookupResource.ExtendType);
					// Values are written in lower case under the name attribute that ReadXml reads.
					writer.WriteAttributeString(ServiceLookupResource.Name, Enum.GetName(typeof(ExtendType), types.Current).ToLowerInvariant());
					writer.WriteEndElement();
				}
			}
		}

		#endregion
	}
}
