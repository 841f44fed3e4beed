/*
 * Wraps a SharePoint field whose schema XML carries business-data attributes. It copies six of
 * those attribute values into string fields, both at construction and again after
 * CreateValueDefinition, and exposes them as read-only properties. CreateProperty adds the related
 * field's static name to the property's service metadata.
 */
using System.IO;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
	public class SmoSPBusinessDataField : SmoSPField
	{
		public string SourceID { get { return _sourceID; } }
		public string EntityNamespace { get { return _entityNamespace; } }
		public string EntityName { get { return _entityName; } }
		public string BdcField { get { return _bdcField; } }
		public string RelatedField { get { return _relatedField; } }
		public string RelatedFieldWssStaticName { get { return _relatedFieldWssStaticName; } }

		private string _sourceID = string.Empty;
		private string _entityNamespace = string.Empty;
		private string _entityName = string.Empty;
		private string _bdcField = string.Empty;
		private string _relatedField = string.Empty;
		private string _relatedFieldWssStaticName = string.Empty;

		public SmoSPBusinessDataField(Field field, Context context, bool useInternalFieldNames)
			: base(field, context, useInternalFieldNames)
		{
			AddExtendedProperties();
		}

		public void CreateValueDefinition()
		{
			// Calls the base service-defined setup with a " (Value)" title suffix, a "_Value" name
			// suffix and the Text type, then parses the schema again.
			CreateServiceDefinedDefinition(" (Value)", "_Value", "Text");
			AddExtendedProperties();
		}

	    internal override Property CreateProperty()
	    {
			Property p = base.CreateProperty();
			// Any attribute missing from the schema stays an empty string, so the key is still
			// added, with an empty value.
			p.MetaData.ServiceProperties.Add("relatedfieldinternalname", RelatedFieldWssStaticName);
			return p;
	    }

    	private void AddExtendedProperties()
		{
			// Visits every attribute on every element of the schema. If a name appears on several
			// elements, the last one read wins.
			var textReader = new XmlTextReader(new StringReader(SourceField.SchemaXml));
			// A null resolver keeps the reader from fetching external entities or DTD references
			// named in the schema.
			textReader.XmlResolver = null;
			while (textReader.Read())
			{
				while (textReader.MoveToNextAttribute())
				{
					switch (textReader.LocalName)
					{
						case "SourceID":
							_sourceID = textReader.Value;
							break;
						case "EntityNamespace":
							_entityNamespace = textReader.Value;
							break;
						case "EntityName":
							_entityName = textReader.Value;
							break;
						case "BdcField":
							_bdcField = textReader.Value;
							break;
						case "RelatedField":
							_relatedField = textReader.Value;
							break;
						case "RelatedFieldWssStaticName":
							_relatedFieldWssStaticName = textReader.Value;
							break;
					}
				}
			}
		}
	}
}
