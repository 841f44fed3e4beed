using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPAttachment.Builders
{
	/// <summary>
	/// Builds the attachment service object from the list's field properties, keeping only the
	/// attachment-related fields and adding three attachment-specific properties.
	/// </summary>
	class AttachmentServiceObjectBuilder : ServiceObjectBuilderBase
	{
		private IEnumerable<Property> _fieldServiceProperties;
		private AttachmentServiceObjectMethodBuilder _attachmentServiceObjectMethodBuilder;

		public AttachmentServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition, IEnumerable<Property> fieldServiceProperties) : base(executionContext, serviceSettings, logger, serviceObjectDefinition)
		{
			// The sequence is enumerated again in AddProperties, so it must be re-enumerable; the
			// method builder gets its own list copy.
			_fieldServiceProperties = fieldServiceProperties;
			_attachmentServiceObjectMethodBuilder = new AttachmentServiceObjectMethodBuilder(_fieldServiceProperties.ToList());
		}

		/// <summary>
		/// Properties not matched by name here are dropped, and a field matching none of the names
		/// is never added.
		/// </summary>
		public override void AddProperties(ServiceObject serviceObject)
		{
			// Iterate over the fieldServiceProperties
			foreach (var property in _fieldServiceProperties)
			{
				// Add only "ID","FileLeafRef","LinkToItem" and "LinkFilename", and "Title" properties
				// According to https://msdn.microsoft.com/en-us/library/lists.lists.getattachmentcollection.aspx, the three core return fields are ID, FileLeafRef and LinkToItem
				// There is no "Title" in the returned collection, but it has been added because it makes more sense that way
				if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
				{
					// Replace the "ID" property's display name with "List Item ID" in order to have the MetaData be consistent (we can't have 3 "ID" properties)
					var attachmentIdProperty = new Property(property.Name, property.Type, property.SoType, new ServiceSDK.Objects.MetaData(property.MetaData.DisplayName, property.MetaData.Description));
					// Only the copy is renamed, so the shared ID property from the field list
					// keeps its own display name for other service objects.
					attachmentIdProperty.MetaData.DisplayName = Resources.label_ListItemId;

					serviceObject.AddProperty(attachmentIdProperty);
				}
				else if (property.Name.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase) || property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase)
					|| property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) || property.Name.Equals("Title", StringComparison.OrdinalIgnoreCase))
				{
					serviceObject.AddProperty(property);
				}
			}

			// Add the "Application_AttachmentLink", "AttachmentAddedBy" & "AttachmentDateAdded" properties
			serviceObject.AddProperty(PropertyDefinitions.AttachmentLink);

			// These three are added unconditionally, after the field loop, so they always follow
			// the list fields in the property order.
			serviceObject.AddProperty(PropertyDefinitions.AttachmentAddedBy);

			serviceObject.AddProperty(PropertyDefinitions.AttachmentDateAdded);
		}

		public override void AddMethods(ServiceObject serviceObject)
		{
			// Any required field missing from the list makes Create throw here, so the service
			// object gets no methods.
			IList<Method> methods = _attachmentServiceObjectMethodBuilder.Create();

			serviceObject.AddMethods(methods);
		}
	}
}
