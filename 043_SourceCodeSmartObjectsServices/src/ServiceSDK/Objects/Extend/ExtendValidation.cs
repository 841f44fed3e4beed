/*
 * Wraps the required-properties list of an extend method and reads and writes it as XML through
 * IXmlSerializable. The required-properties object points back here through its Parent, set on
 * assignment or on the first read that finds it unset. This object in turn points to its owning
 * method.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("validation")]
	public class ExtendValidation : IXmlSerializable
	{
		private ExtendRequiredProperties _requiredProperties;
		private ExtendMethod _parent;

		#region Constructors

		public ExtendValidation()
			: this(new ExtendRequiredProperties())
		{
		}

		/// <summary>
		/// A null argument is replaced with an empty list, so a constructed validation always has
		/// one.
		/// </summary>
		public ExtendValidation(ExtendRequiredProperties requiredProps)
		{
			ExtendRequiredProperties = requiredProps ?? new ExtendRequiredProperties();
		}

		/// <summary>
		/// Deep clone
		/// </summary>		
		protected ExtendValidation(ExtendValidation progenitor, ExtendMethod parent)
		{
			// The required properties are cloned with this copy as their parent, while the method
			// parent comes from the argument.
			if (progenitor == null)
				throw new ArgumentNullException("progenitor");
			_parent = parent;

			if (progenitor._requiredProperties != null)
				_requiredProperties = progenitor._requiredProperties.DeepClone(this);
		}
		#endregion

		#region Properties

		public ExtendMethod Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
	
		/// <summary>
		/// Linking in the getter covers a value whose Parent was never set, so callers see it
		/// pointing here.
		/// </summary>
		public ExtendRequiredProperties ExtendRequiredProperties
		{
			get
			{
				if (_requiredProperties != null && _requiredProperties.Parent == null)
					_requiredProperties.Parent = this;
				return _requiredProperties;
			}
			set
			{
				if (value != null)
					value.Parent = this;
				_requiredProperties = value;
			}
		}
		#endregion

		internal virtual ExtendValidation DeepClone(ExtendMethod parent)
		{
			return new ExtendValidation(this, parent);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader.IsStartElement(ServiceLookupResource.ExtendValidation))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(ServiceLookupResource.ExtendValidation);

					// A non-empty element without a required-properties child sets the list to
					// null. An empty element is skipped and keeps the list the default constructor
					// made.
					if (reader.IsStartElement(ServiceLookupResource.ExtendRequiredProperties))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendRequiredProperties>();
						ExtendRequiredProperties = (ExtendRequiredProperties) serializer.Deserialize(reader);
					}
					else
						ExtendRequiredProperties = null;

					reader.ReadEndElement();
				}
				else
					reader.Skip();
			}
		}

		/// <summary>
		/// Writes nothing when the list is null, leaving an empty validation element; reading that
		/// back yields a new empty list rather than null.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			if (ExtendRequiredProperties != null)
			{
				XmlSerializer se = SerializerCache.Instance.GetSerializer<ExtendRequiredProperties>();
				se.Serialize(writer, ExtendRequiredProperties);
			}
		}
		#endregion
	}
}
