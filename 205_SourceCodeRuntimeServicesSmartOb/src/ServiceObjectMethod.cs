/*
 * Models one method of a service object: its name, type, metadata, validation, parameters and the
 * input and return properties it uses. Input and return properties are references to properties of
 * the owning service object, resolved by name while reading, so the method must already be
 * contained in a ServiceObject whose Properties are loaded. ReadXml reads metadata first and then
 * accepts validation, parameters, input and return children in any order until the method's end
 * tag. WriteXml writes them in one fixed order and always includes input and return.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
	public class ServiceObjectMethod : ContainerXmlTextSerializable, IMetadata
	{
		private String _name = String.Empty;
		private ServiceObjectPropertyReferenceCollection _inputProperties;
		private ServiceObjectPropertyReferenceCollection _returnProperties;
		private ServiceObjectMethodParameterCollection _parameters;
		private List<String> _inPropNames = new List<String>();
		private List<String> _retPropNames = new List<String>();
		private MetaDataDefinition _metadata = new MetaDataDefinition();
		private ServiceMethodValidation _validation;
		private MethodDefinitionType _type;

		public ServiceObjectMethod()
		{
			// Validation is given this method as its container; its ParentServiceObject reaches
			// the service object through it.
			_validation = new ServiceMethodValidation(this);
			_parameters = new ServiceObjectMethodParameterCollection(this);
			_inputProperties = new ServiceObjectPropertyReferenceCollection(this);
			_returnProperties = new ServiceObjectPropertyReferenceCollection(this);
		}

		public List<String> InPropNames
		{
			get { return _inPropNames; }
			set { _inPropNames = value; }
		}

		public ServiceObjectPropertyReferenceCollection InputProperties
		{
			get { return _inputProperties; }
			protected set { _inputProperties = value; }
		}

		public MetaDataDefinition Metadata
		{
			get { return _metadata; }
			internal set { _metadata = value; }
		}

		public ServiceObjectMethodParameterCollection Parameters
		{
			get { return _parameters; }
			protected set { _parameters = value; }
		}

		public List<String> Properties
		{
			get
			{
				// Builds a new list on each call, with input property names first, then return
				// property names, each name once. For example, inputs Id, Name and returns Name,
				// Email give Id, Name, Email.
				List<String> properties = new List<string>();
				foreach (ServiceObjectProperty prop in this.InputProperties)
				{
					if (!properties.Contains(prop.Name))
					{
						properties.Add(prop.Name);
					}
				}
				foreach (ServiceObjectProperty prop in this.ReturnProperties)
				{
					if (!properties.Contains(prop.Name))
					{
						properties.Add(prop.Name);
					}
				}
				return properties;
			}
		}

		public List<String> RetPropNames
		{
			get { return _retPropNames; }
			set { _retPropNames = value; }
		}

		public ServiceObjectPropertyReferenceCollection ReturnProperties
		{
			get { return _returnProperties; }
			protected set { _returnProperties = value; }
		}

		public ServiceObject ServiceObject
		{
			get
			{
				return Container as ServiceObject;
			}
		}

		public MethodDefinitionType Type
		{
			get { return _type; }
			internal set { _type = value; }
		}

		public ServiceMethodValidation Validation
		{
			get { return _validation; }
			internal set { _validation = value; }
		}

		public void GetReferenceObjectsXML(System.Xml.XmlTextReader reader, ServiceObjectPropertyReferenceCollection propertyCollection)
		{
			// Handles the current input or return element. Its "property" children are resolved by
			// name against the owning service object's properties and added, unknown names are
			// dropped, and an empty element is skipped whole.
			if (!reader.IsEmptyElement)
			{
				// ReadStartElement without a name accepts whichever element the reader is on.
				reader.ReadStartElement();
				while (reader.IsStartElement("property"))
				{
					String name = reader.GetAttribute("name");
					ServiceObjectProperty prop = this.ServiceObject.Properties[name];
					if (prop != null)
					{
						propertyCollection.Add(prop);
					}
					reader.Skip();
				}
				reader.ReadEndElement();
			}
			else
			{
				reader.Skip();
			}
		}

		public override void ReadXml(System.Xml.XmlTextReader reader)
		{
			if (reader.IsStartElement("method"))
			{
				if (!reader.IsEmptyElement)
				{
					// Name and type are attributes of the method element, so they are read before
					// ReadStartElement moves past it.
					Name = reader.GetAttribute("name");
					// Parsing ignores case to match the lower-case type written by WriteXml; a
					// missing or unknown type throws.
					Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), reader.GetAttribute("type"), true);
					reader.ReadStartElement("method");
					this.Metadata.ReadXml(reader);
					// Loops until the reader lands on a node named "method", normally its end tag.
					while (reader.Name != "method")
					{
						// The position is recorded to detect a pass in which no branch moved the
						// reader.
						int lPos = reader.LinePosition;
						int lNum = reader.LineNumber;
						if (reader.IsStartElement("validation"))
						{
							Validation.ReadXml(reader);
						}
						if (reader.IsStartElement("parameters"))
						{
							Parameters.ReadXml(reader);
						}
						if (reader.IsStartElement("input"))
						{
							GetReferenceObjectsXML(reader, InputProperties);
						}
						if (reader.IsStartElement("return"))
						{
							GetReferenceObjectsXML(reader, ReturnProperties);
						}
						// When the reader is left on a node named "parameters", ReadEndElement
						// consumes it as a closing tag.
						if (reader.Name.Equals("parameters", StringComparison.OrdinalIgnoreCase))
						{
							reader.ReadEndElement();
						}
						// If nothing advanced the reader, for example on an unexpected child
						// element, this throws instead of looping forever.
						if (lPos == reader.LinePosition && lNum == reader.LineNumber)
						{
							throw new Exception(String.Format("Error intenal loop", GetType()));
						}
						// Reaching a "methods" start element also ends the loop.
						if (reader.IsStartElement("methods"))
							break;
					}
					// Closes the method element.
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}

		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("method");
			writer.WriteAttributeString("name", Name);
			// The type is lower-cased, and ReadXml parses it ignoring case.
			writer.WriteAttributeString("type", Type.ToString().ToLower());
			Metadata.WriteXml(writer);
			Validation.WriteXml(writer);
			Parameters.WriteXml(writer);
			// Input and return are always written, even when empty, because the reader skips empty
			// ones.
			writer.WriteStartElement("input");
			if (InputProperties.Count > 0)
			{
				InputProperties.WriteXml(writer);
			}
			writer.WriteEndElement();
			writer.WriteStartElement("return");
			if (ReturnProperties.Count > 0)
			{
				ReturnProperties.WriteXml(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
