/*
 * Describes one parameter of a smart object method and reads and writes it as a "parameter" XML
 * element. The element holds name, type and an optional required attribute, then metadata, then an
 * optional "defaultvalue" element. Read and write mirror each other. The required attribute is
 * omitted when UserRequired is Default, and the default value is omitted when DefaultValue is
 * null. A missing or empty defaultvalue on read leaves DefaultValue unchanged. The owning method
 * is found by casting the serialization container.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
	///<summary>{SmartMethodParameterDefinition}</summary>
	public class SmartMethodParameterDefinition : ContainerXmlTextSerializable, IMetadata
	{
		///<summary>{SmartMethodParameterDefinition.Constructors.Initialize}</summary>
		public SmartMethodParameterDefinition()
		{
		}
		#region Fields (4) 
		/// <summary>
		/// Null means no default. Only a non-null value produces a defaultvalue element on write.
		/// </summary>
		private string _defaultValue;
		private MetaDataDefinition _metadata = new MetaDataDefinition();
		private PropertyDefinitionType _type;
		private RequiredType _userRequired; 
		#endregion Fields 

		#region Properties (5) 
		///<summary>{SmartMethodParameterDefinition.Properties.DefaultValue}</summary>
		public string DefaultValue
		{
			get { return _defaultValue; }
			set { _defaultValue = value; }
		}
		///<summary>{SmartMethodParameterDefinition.Properties.Metadata}</summary>
		public MetaDataDefinition Metadata
		{
			get { return _metadata; }
			internal set { _metadata = value; }
		}
		///<summary>{SmartMethodParameterDefinition.Properties.SmartMethodDefinition}</summary>
		public SmartMethodDefinition SmartMethodDefinition
		{
			// Null when the container is not a SmartMethodDefinition.
			get { return Container as SmartMethodDefinition; }
		}
		///<summary>{SmartMethodParameterDefinition.Properties.Type}</summary>
		public PropertyDefinitionType Type
		{
			get { return _type; }
			set { _type = value; }
		}
		///<summary>{SmartMethodParameterDefinition.Properties.UserRequired}</summary>
		public RequiredType UserRequired
		{
			get { return _userRequired; }
			set { _userRequired = value; }
		}
		#endregion Properties 

		#region Methods (2) 

		///<summary>{SmartMethodParameterDefinition.Methods.ReadXml}</summary>
		///<param name="reader">{SmartMethodParameterDefinition.Methods.ReadXml.Params.reader}</param>
		public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("parameter") == true)
			{
				Name = reader.GetAttribute("name");
				var required = RequiredType.Default;
				// TryParse never throws. A missing or unrecognised required value leaves
				// UserRequired at its current value instead of resetting it to Default.
				if (Enum.TryParse(reader.GetAttribute("required"), true, out required))
					UserRequired = required;
				// Unlike required, the type is mandatory: a missing or unknown value makes
				// Enum.Parse throw. It is matched ignoring case, as WriteXml writes it lowercase.
				Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("type"), true);

				// Moves into the children; from here metadata must come first, matching WriteXml's
				// order.
				reader.ReadStartElement("parameter");

				Metadata.ReadXml(reader);

				if (reader.IsStartElement("defaultvalue") == true)
				{
					// A self-closing <defaultvalue/> is skipped, so DefaultValue keeps its prior
					// value rather than becoming an empty string.
					if (reader.IsEmptyElement == false)
					{
						reader.ReadStartElement("defaultvalue");
						// Reads the element's text content as the default value.
						DefaultValue = reader.ReadString();
						reader.ReadEndElement();
					}
					else
						reader.Skip();
				}

				// Consumes the closing parameter tag.
				reader.ReadEndElement();
			}
		}

		///<summary>{SmartMethodParameterDefinition.Methods.WriteXml}</summary>
		///<param name="writer">{SmartMethodParameterDefinition.Methods.WriteXml.Params.writer}</param>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("parameter");

			writer.WriteAttributeString("name", Name);
			writer.WriteAttributeString("type", Type.ToString().ToLower());
			// Left out when Default, and on read an absent attribute leaves UserRequired at
			// Default, so Default round-trips. Other values are written lowercase and read back
			// ignoring case.
			if (UserRequired != RequiredType.Default)
				writer.WriteAttributeString("required", UserRequired.ToString().ToLowerInvariant());

			Metadata.WriteXml(writer);

			// An empty string is still written, since only null suppresses the element.
			if (DefaultValue != null)
			{
				writer.WriteStartElement("defaultvalue");
				writer.WriteString(DefaultValue);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
		#endregion Methods 
	}
}
