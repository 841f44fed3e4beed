using System;
using System.Xml;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Runtime
{
	/// <summary>
	/// Helper class to translate the SmartObject xml to the SmartObjectDefinition Object
	/// </summary>
	public class AssociationSmartObject : ContainerXmlTextSerializable, IMetadata
	{
		#region Constructors

		/// <summary>
		/// The property collection is bound to this instance as its container, so it exists before
		/// any read.
		/// </summary>
		private AssociationSmartObject()
		{
			_properties = new SmartPropertyDefinitionCollection(this);
		}

		/// <summary>
		/// Builds an instance and fills it from the given XML; only a root "smartobject" element is
		/// consumed.
		/// </summary>
		public static AssociationSmartObject Create(string XmlString)
		{
			var target = new AssociationSmartObject();

			target.FromXml(XmlString);

			return target;
		}

		#endregion

		#region fields, properties


		private int _version;


		private SmartPropertyDefinitionCollection _properties;

		public SmartPropertyDefinitionCollection Properties
		{
			get { return _properties; }
			protected set { _properties = value; }
		}

		private string _name = string.Empty;

		private MetaDataDefinition _metadata = new MetaDataDefinition();

		public MetaDataDefinition Metadata
		{
			get { return _metadata; }
			protected set { _metadata = value; }
		}
		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		public int Version
		{
			get { return _version; }
			internal set { _version = value; }
		}

		#endregion
		#region Methods

		#region Xml Serializable
		/// <summary>
		/// Writes the XML.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <returns></returns>
		public override void WriteXml(XmlTextWriter writer)
		{
			// Name, guid and version are written as attributes of "smartobject"; ReadXml
			// accepts them either as attributes or as child elements.
			writer.WriteStartElement("smartobject");

			writer.WriteAttributeString("name", this.Name);
			writer.WriteAttributeString("guid", this.Guid.ToString());
			writer.WriteAttributeString("version", this.Version.ToString());


			this.Metadata.WriteXml(writer);


			//Properties smartobject specific
			this.Properties.WriteXml(writer);


			writer.WriteEndElement();
		}

		public override void ReadXml(XmlTextReader reader)
		{
			// Input whose current element is not "smartobject" is left unread and the object keeps
			// its defaults.
			if (reader.IsStartElement("smartobject"))
			{
				if (reader.GetAttribute("name") != null) Name = reader.GetAttribute("name");
				if (reader.GetAttribute("guid") != null) Guid = new Guid(reader.GetAttribute("guid"));
				if (reader.GetAttribute("version") != null) Version = int.Parse(reader.GetAttribute("version"));

				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("smartobject");

					// The loop ends at the closing "smartobject" tag or at the end of input; an
					// element other than the five listed is skipped.
					while (reader.Name != "smartobject" && !reader.EOF)
					{
						if (reader.IsStartElement("name"))
						{
							Name = reader.ReadString();
							reader.ReadEndElement();
						}

						else if (reader.IsStartElement("guid"))
						{
							Guid = new Guid(reader.ReadString());
							reader.ReadEndElement();
						}

						else if (reader.IsStartElement("version"))
						{
							// The value is parsed as Int16, so a version above 32767 throws
							// OverflowException even though the property is an int.
							Version = Int16.Parse(reader.ReadString());
							reader.ReadEndElement();
						}

						else if (reader.IsStartElement("metadata"))
						{
							Metadata.ReadXml(reader);
						}

						else if (reader.IsStartElement("properties"))
						{
							Properties.ReadXml(reader);
						}
						else if (reader.Name != "smartobject")
						{
							reader.Skip();
						}


					}

					// Consumes the closing "smartobject" tag that ended the loop.
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// Clears the current object of its content.
		/// </summary>
		public override void Dispose()
		{
			// Disposes the owned metadata and property collection; the null checks allow a
			// subclass to have replaced them with null.
			if (this._metadata != null)
			{
				this._metadata.Dispose();
			}

			if (this._properties != null)
			{
				this._properties.Dispose();
			}
		}

		#endregion
		#endregion
	}
}
