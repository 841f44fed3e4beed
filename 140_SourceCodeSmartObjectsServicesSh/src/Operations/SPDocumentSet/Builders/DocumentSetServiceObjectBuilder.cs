/*
 * Builds the single service object that describes a SharePoint document set. The base builder
 * produces the object, CreateServiceObjects tags it as a document set, and AddProperties attaches
 * the field properties plus a fixed set of operation properties. AddMethods delegates to a method
 * builder. The field property list is materialised once in the constructor and shared with that
 * method builder, so both work from the same properties. Once properties are added, moderation
 * comment metadata is attached, standard list fields missing from the filtered field properties
 * are stripped, and LinkFilename is marked required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders
{
	internal class DocumentSetServiceObjectBuilder : ServiceObjectBuilderBase
	{
		private readonly DocumentSetServiceObjectMethodBuilder _documentSetServiceObjectMethodBuilder;

		private readonly IK2ContentType _k2ContentType;
		private readonly IList<Property> _fieldServiceProperties;

		public DocumentSetServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition, IList<IK2Field> k2Fields, IEnumerable<Property> fieldServiceProperties, IK2ContentType k2ContentType) : base(executionContext, serviceSettings, logger, serviceObjectDefinition)
		{
			// ToList takes one snapshot, so the sequence can be enumerated in AddProperties and
			// again in CleanupNonDocumentSetProperties without re-running a lazy source.
			_fieldServiceProperties = fieldServiceProperties.ToList();
			_k2ContentType = k2ContentType;
			_documentSetServiceObjectMethodBuilder = new DocumentSetServiceObjectMethodBuilder(_fieldServiceProperties, k2Fields, _k2ContentType);
		}

		public override IList<ServiceObject> CreateServiceObjects()
		{
			// Only the first object from the base is kept and any others are discarded; First
			// throws InvalidOperationException if the base returns an empty list.
			var serviceObject = base.CreateServiceObjects().First();

			serviceObject.Type = "Document Set";

			serviceObject.MetaData.ServiceProperties["AssociationType"] = "DocumentSet";

			return new List<ServiceObject> { serviceObject };
		}

		public override void AddProperties(ServiceObject serviceObject)
		{
			// The fixed properties below are added after the field properties, and the two helper
			// calls at the end depend on all of them already being present.
			serviceObject.AddProperties(_fieldServiceProperties);
			serviceObject.AddProperty(PropertyDefinitions.CheckOutDocument);
			serviceObject.AddProperty(PropertyDefinitions.DestinationLibraryTitle);
			serviceObject.AddProperty(PropertyDefinitions.SourceFolderPath);
			serviceObject.AddProperty(PropertyDefinitions.SourceListTitle);
			serviceObject.AddProperty(PropertyDefinitions.SourceLibraryTitle);
			serviceObject.AddProperty(PropertyDefinitions.SourceSiteUrl);
			serviceObject.AddProperty(PropertyDefinitions.FileLocation);
			serviceObject.AddProperty(PropertyDefinitions.IgnoreIfExist);
			serviceObject.AddProperty(PropertyDefinitions.Overwrite);
			serviceObject.AddProperty(PropertyDefinitions.OverwriteMinorVersion);
			serviceObject.AddProperty(PropertyDefinitions.CheckInMinorVersion);
			serviceObject.AddProperty(PropertyDefinitions.RetainCheckout);
			serviceObject.AddProperty(PropertyDefinitions.RowLimit);
			serviceObject.AddProperty(PropertyDefinitions.IgnoreMissingDocument);
			serviceObject.AddProperty(PropertyDefinitions.IgnoreEmptyPayload);
			serviceObject.AddProperty(PropertyDefinitions.ContinueIfCheckedOut);
			serviceObject.AddProperty(PropertyDefinitions.DeleteCheckedOutDocument);
			serviceObject.AddProperty(PropertyDefinitions.UseCheckedInVersion);
			serviceObject.AddProperty(PropertyDefinitions.UseCheckedOutVersion);
			serviceObject.AddProperty(PropertyDefinitions.IgnoreMissingItem);
			serviceObject.AddProperty(PropertyDefinitions.SharePointTimeZone);
			serviceObject.AddProperty(PropertyDefinitions.ListItemId);
			serviceObject.AddProperty(PropertyDefinitions.UsersAndGroups);
			serviceObject.AddProperty(PropertyDefinitions.PermissionLevel);
			serviceObject.AddProperty(PropertyDefinitions.LookupDisplayColumn);
			serviceObject.AddProperty(PropertyDefinitions.LookupDisplayColumnValue);
			serviceObject.AddProperty(PropertyDefinitions.Recursive);
			serviceObject.AddProperty(PropertyDefinitions.NewName);
			serviceObject.AddProperty(PropertyDefinitions.RecycleBinItemId);
			serviceObject.AddProperty(PropertyDefinitions.DestinationSiteUrl);
			serviceObject.AddProperty(PropertyDefinitions.DestinationFolderPath);
			serviceObject.AddProperty(PropertyDefinitions.DestinationListTitle);
			serviceObject.AddProperty(PropertyDefinitions.IgnoreConflicts);
			serviceObject.AddProperty(PropertyDefinitions.Folder);
			serviceObject.AddProperty(PropertyDefinitions.OverwriteExistingDocument);
			serviceObject.AddProperty(PropertyDefinitions.ModerationComments);

			// Must run after ModerationComments has been added above, because the helper looks
			// that property up by name through the indexer.
			AddModerationCommentsServiceProperties(serviceObject);
			CleanupNonDocumentSetProperties(serviceObject);
		}

		public override void AddMethods(ServiceObject serviceObject)
		{
			var methods = _documentSetServiceObjectMethodBuilder.Create();
			serviceObject.AddMethods(methods);
		}

		/// <summary>
		/// Keeps a standard field only where the filtered field properties include it, removes the
		/// rest, then marks LinkFilename required.
		/// </summary>
		private void CleanupNonDocumentSetProperties(ServiceObject serviceObject)
		{
			// Candidate removals are standard list fields plus the _Value companions of Author,
			// Editor and CheckoutUser.
			var fieldsToRemove = new List<string>
			{
				SharePointField.FileLeafRef,
				SharePointField.Title,
				SharePointField.Created,
				SharePointField.Author,
				SharePointField.Author + "_Value",
				SharePointField.Modifield,
				SharePointField.Editor,
				SharePointField.Editor + "_Value",
				SharePointField.CopySource,
				SharePointField.CheckoutUser,
				SharePointField.CheckoutUser + "_Value",
				SharePointField.UiVersionString
			};

			// Any candidate matched by a filtered field property is kept. For example, if the
			// filtered properties include Author, both Author and Author_Value leave the removal
			// list, while a Title absent from them stays on the list and is removed.
			foreach (var property in _fieldServiceProperties.FilterNonContentTypeSpecificProperties(_k2ContentType, false))
			{
				if (fieldsToRemove.Contains(property.Name))
				{
					fieldsToRemove.Remove(property.Name);
				}

				if (fieldsToRemove.Contains(property.Name + "_Value"))
				{
					fieldsToRemove.Remove(property.Name + "_Value");
				}
			}

			// Each removal is guarded by Contains, so names that were never added to this object
			// are skipped instead of failing.
			foreach (var field in fieldsToRemove)
			{
				if (serviceObject.Properties.Contains(field))
				{
					serviceObject.Properties.Remove(field);
				}
			}

			// LinkFilename is not among the removal candidates; the indexer assumes it was added
			// with the field properties.
			serviceObject.Properties[SharePointField.LinkFilename].MetaData.ServiceProperties["required"] = true;
		}

		private void AddModerationCommentsServiceProperties(ServiceObject serviceObject)
		{
			// Looked up by name, so PropertyDefinitions.ModerationComments must already have been
			// added in AddProperties.
			var property = serviceObject.Properties[PropertyDefinitions.ModerationComments.Name];
			// These entries describe the property as a hidden, read-only, non-required six-line
			// Note field mapped to the OData__ModerationComments entity property, with empty
			// description, default value and validation settings.
			property.AddServiceObjectProperty(new KeyValuePair<string, int>("NumberOfLines", 6));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("hidden", true));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("required", false));
			property.AddServiceObjectProperty(new KeyValuePair<string, string>("entitypropertyname", "OData__ModerationComments"));
			property.AddServiceObjectProperty(new KeyValuePair<string, string>("validationmessage", string.Empty));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("EnforceUniqueValues", false));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("sealed", false));
			property.AddServiceObjectProperty(new KeyValuePair<string, string>("validationformula", string.Empty));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("servicedefined", false));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("AppendOnly", false));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("hassourcefield", true));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("RichText", false));
			property.AddServiceObjectProperty(new KeyValuePair<string, string>("typeasstring", "Note"));
			property.AddServiceObjectProperty(new KeyValuePair<string, bool>("readonly", true));
			property.AddServiceObjectProperty(new KeyValuePair<string, string>("description", string.Empty));
			property.AddServiceObjectProperty(new KeyValuePair<string, string>("defaultvalue", string.Empty));
		}
	}
}
