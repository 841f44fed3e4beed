using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	/// <summary>
	/// Serialized Schema Files
	/// </summary>
	public class MetadataSchemas
	{
		/// <summary>
		/// Parameterless constructor for Serializer
		/// </summary>
		public MetadataSchemas()
		{
		}

		/// <summary>Copy Constructor</summary>
		/// <param name="progenitor">Instance from which to copy</param>
		protected MetadataSchemas(MetadataSchemas progenitor)
		{
			if (progenitor == null)
				throw new ArgumentNullException("progenitor");

			// The references are shared, not copied. The byte arrays and lists of the clone are
			// the same objects as in the source, despite the DeepClone name.
			this.SerializedSchemas = progenitor.SerializedSchemas;
			this.StreamBytes = progenitor.StreamBytes;
			this.ImportedWSDLBytesList = progenitor.ImportedWSDLBytesList;
			this.WsdlBase64 = progenitor.WsdlBase64;
			this.ImportedWSDLBase64List = progenitor.ImportedWSDLBase64List;
		}

		/// <summary>
		/// WSDL file as byte[]
		/// </summary>
		public byte[] StreamBytes { get; set; }

		/// <summary>
		/// Base64 Schemas xmlnodes in a sting 
		/// </summary>
		public string SerializedSchemas { get; set; }

		/// <summary>
		/// Imported WSDL files as byte[] in a List
		/// 
		/// </summary>
		public List<byte[]> ImportedWSDLBytesList { get; set; }

		/// <summary>
		/// Base64 File of the exported WSDL
		/// </summary>
		public string WsdlBase64 { get; set; }

		/// <summary>
		/// Imported WSDL files as a list
		/// </summary>
		[XmlIgnore]
		public List<string> ImportedWSDLBase64List { get; set; }

		/// <summary>
		/// Read-only serializer member returning Imported WSDL Base64 list as a serialized string.
		/// </summary>
		/// <remarks>The serialized string is used to persist the wsdlbase64ListSerialized data</remarks>
		public string ImportedWSDLBase64ListSerialized
		{
			// Null or empty lists serialise to null, so the element is left out and the list does
			// not round-trip as an empty list.
			get
			{
				if (this.ImportedWSDLBase64List != null && this.ImportedWSDLBase64List.Count > 0)
				{
					var sb = new System.Text.StringBuilder();
					using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb))
					{
						SerializerCache.Instance.GetSerializer(typeof(List<string>).TypeHandle).Serialize(writer, this.ImportedWSDLBase64List);
					}

					return sb.ToString();
				}

				return null;
			}

			// Null or empty input leaves the current list unchanged rather than clearing it.
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					using (XmlReader stringReader = XmlExtensions.CreateXmlReader(value, false))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer(typeof(List<string>).TypeHandle);
						this.ImportedWSDLBase64List = (List<string>)serializer.Deserialize(stringReader);
					}
				}
			}
		}

		/// <summary>Duplicates the current instance.</summary>
		/// <returns>A clone of this instance.</returns>
		internal virtual MetadataSchemas DeepClone()
		{
			return new MetadataSchemas(this);
		}

		/// <summary>
		/// Write the Metadata Schemas to the output stream
		/// </summary>
		/// <param name="writer"></param>
		internal void WriteXml(XmlWriter writer)
		{
			// The serialiser writes its own root element inside this wrapper element.
			writer.WriteStartElement(ServiceLookupResource.WebSeriveMetadataStream);
			SerializerCache.Instance.GetSerializer<MetadataSchemas>().Serialize(writer, this);
			writer.WriteEndElement();
		}
	}
}
