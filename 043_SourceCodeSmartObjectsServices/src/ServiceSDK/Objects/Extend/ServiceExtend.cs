/*
 * Top-level extend section of a service instance: it carries the extend objects collection and a
 * request type, and maps them to XML through IXmlSerializable. Reading takes the request type from
 * an attribute and the objects from a child element, while writing emits only the objects. The
 * objects collection points back here through its Parent. DeepClone copies the request type and
 * the whole objects tree under a new ServiceInstance parent.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("serviceextend")]
	public class ServiceExtend : IXmlSerializable
	{
		private ServiceInstance _parent;
		private ExtendObjects _extendobjects;
		/// <summary>
		/// Has no setter, so it changes only through ReadXml or by copying in the clone
		/// constructor, and it starts at the enum's default value.
		/// </summary>
		private ExtendRequestType _extendrequest;

		#region Constructors

		public ServiceExtend()
			: this(new ExtendObjects())
		{
		}

		/// <summary>
		/// A null collection becomes an empty one, so a constructed instance always has objects.
		/// </summary>
		public ServiceExtend(ExtendObjects extendobjects)
		{
			ExtendObjects = extendobjects ?? new ExtendObjects();
		}

		/// <summary>
		/// Deep clone
		/// </summary>		
		protected ServiceExtend(ServiceExtend progenitor, ServiceInstance parent)
		{
			// The objects tree is cloned with this copy as its parent, and a null collection stays
			// null.
			if (progenitor == null)
				throw new ArgumentNullException("progenitor");
			_parent = parent;

			_extendrequest = progenitor._extendrequest;
			if (progenitor._extendobjects != null)
				_extendobjects = progenitor._extendobjects.DeepClone(this);
		}
		#endregion

		#region Properties

		public ServiceInstance Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
	
		/// <summary>
		/// The getter links a collection whose Parent is still null, so a collection assigned
		/// without a link still reports this as its owner.
		/// </summary>
		public ExtendObjects ExtendObjects
		{
			get
			{
				if (_extendobjects != null && _extendobjects.Parent == null)
					_extendobjects.Parent = this;
				return _extendobjects;
			}
			set
			{
				if (value != null)
					value.Parent = this;
				_extendobjects = value;
			}
		}

		public ExtendRequestType ExtendRequest
		{
			get { return _extendrequest; }
		}
		#endregion

		internal virtual ServiceExtend DeepClone(ServiceInstance parent)
		{
			return new ServiceExtend(this, parent);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader.IsStartElement(ServiceLookupResource.ServiceExtend))
			{
				// The request-type attribute is read only for a non-empty element, before
				// ReadStartElement moves past it. An empty element is skipped and changes nothing.
				if (!reader.IsEmptyElement)
				{
					string extendrequest = reader.GetAttribute(ServiceLookupResource.ExtendRequestType);
					if (extendrequest != null)
						_extendrequest = (ExtendRequestType)Enum.Parse(typeof(ExtendRequestType), extendrequest, true);
					reader.ReadStartElement(ServiceLookupResource.ServiceExtend);

					// A non-empty element without an objects child clears the collection to null.
					if (reader.IsStartElement(ServiceLookupResource.Objects))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendObjects>();
						ExtendObjects = (ExtendObjects) serializer.Deserialize(reader);
					}
					else
						ExtendObjects = null;

					reader.ReadEndElement();
				}
				else
					reader.Skip();
			}
		}

		/// <summary>
		/// XmlSerializer writes the enclosing element, and only the objects child goes inside it; a
		/// null collection leaves the element empty.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			if (ExtendObjects != null)
			{
				XmlSerializer se = SerializerCache.Instance.GetSerializer<ExtendObjects>();
				se.Serialize(writer, ExtendObjects);
			}
		}
		#endregion
	}
}
