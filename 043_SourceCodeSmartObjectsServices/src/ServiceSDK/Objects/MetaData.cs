/*
 * Holds a display name, a description and a Service property bag for one service, and converts
 * them to and from XML. Instances are built directly, copied through DeepClone, or combined with
 * Merge, where non-empty incoming text and any incoming Service overwrite what is held. ReadXml
 * consumes the whole metadata element itself, while WriteXml writes only its children and leaves
 * the outer element to the XmlSerializer that calls it. The Service element follows the Display
 * element and is read and written through the cached Service serializer.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	#region Imports

	using System;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

	#endregion

	[Serializable]
	[XmlRoot("metadata")]
	public sealed class MetaData : MarshalByRefObject, IXmlSerializable
	{
		private string _displayname;
		private string _description;
		private Service _serviceproperties;

		public MetaData() : this(string.Empty, string.Empty, new Service()) { }

		/// <summary>
		/// Passing null lets the three-argument constructor substitute an empty Service, so
		/// ServiceProperties starts out non-null.
		/// </summary>
		public MetaData(string displayname, string description) : this(displayname, description, null) { }

		public MetaData(string displayname, string description, Service serviceproperties)
		{
			this._displayname		= displayname;
			this._description		= description;
			this._serviceproperties	= serviceproperties != null ? serviceproperties : new Service();
		}

		/// <summary>
		/// Copies both strings and deep-clones the Service; a progenitor whose Service is null
		/// yields a copy whose Service is also null.
		/// </summary>
		internal MetaData(MetaData progenitor)
		{
			if (progenitor == null) {
				throw new ArgumentNullException("progenitor");
			}

			this._description	= progenitor._description;
			this._displayname	= progenitor._displayname;
			if (progenitor._serviceproperties != null) {
				this._serviceproperties =  progenitor._serviceproperties.DeepClone();
			}
		}

		/// <summary>
		/// Null or empty strings in source keep the current text, so Merge can never blank a name
		/// or description. A non-null source Service replaces the contents of this one, because
		/// Service.Merge clears before it copies.
		/// </summary>
		public void Merge(MetaData source) {
			if (source == null) {
				return;
			}

			if (!string.IsNullOrEmpty(source._description)) {
				this._description = source._description;
			}

			if (!string.IsNullOrEmpty(source._displayname)) {
				this._displayname = source._displayname;
			}

			if (source._serviceproperties != null) {
				if (this._serviceproperties == null) {
					this._serviceproperties = new Service();
				}
				this.ServiceProperties.Merge(source._serviceproperties);
			}
		}

		public string DisplayName
		{
			get
			{
				return this._displayname;
			}
			set
			{
				this._displayname = value;
			}
		}

		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description = value;
			}
		}

		public Service ServiceProperties
		{
			get
			{
				return this._serviceproperties;
			}
			set
			{
				this._serviceproperties = value;
			}
		}

		internal MetaData DeepClone() {
			return new MetaData(this);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader) {
			// If the reader is not on the metadata element, nothing is consumed and every field
			// keeps its value.
			if (reader.IsStartElement(ServiceLookupResource.MetaData)) {

				// Enter <MetaData>
				reader.ReadStartElement(ServiceLookupResource.MetaData);

				if (reader.IsStartElement(ServiceLookupResource.Display)) {
					reader.ReadStartElement();

					// An empty or differently named element is skipped and DisplayName keeps its
					// value; Description below follows the same rule.
					if (reader.IsStartElement(ServiceLookupResource.DisplayName) && !reader.IsEmptyElement) {
						this.DisplayName = reader.ReadElementString();
					}
					else {
						reader.Skip();
					}

					if (reader.IsStartElement(ServiceLookupResource.Description) && !reader.IsEmptyElement) {
						this.Description = reader.ReadElementString();
					}
					else {
						reader.Skip();
					}

					reader.ReadEndElement();

					// A missing Service element sets ServiceProperties to null, whereas the
					// constructors always supply an empty Service.
					if (reader.IsStartElement(ServiceLookupResource.Service)) {
						var serializer = SerializerCache.Instance.GetSerializer<Service>();
						this.ServiceProperties = (Service)serializer.Deserialize(reader);
					}
					else {
						this.ServiceProperties = null;
					}
				}
				reader.ReadEndElement(); // Finish off with </MetaData>
			}
		}

		public void WriteXml(XmlWriter writer) {
			writer.WriteStartElement(ServiceLookupResource.Display);
			writer.WriteElementString(ServiceLookupResource.DisplayName, this.DisplayName);
			writer.WriteElementString(ServiceLookupResource.Description, this.Description);
			writer.WriteEndElement();

			// A null ServiceProperties writes no Service element, and ReadXml turns that absence
			// back into null.
			if (this.ServiceProperties != null) {
				var serializer = SerializerCache.Instance.GetSerializer<Service>();
				serializer.Serialize(writer, this.ServiceProperties);
			}
		}

		#endregion
	}
}
