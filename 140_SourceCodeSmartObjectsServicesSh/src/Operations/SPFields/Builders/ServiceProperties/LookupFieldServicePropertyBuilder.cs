/*
 * Builds the service property for a lookup field. Create adds the relationship flag, parent field
 * name, lookup field and lookup list id. It then resolves the lookup list through the SharePoint
 * client context held by the operation context and stores that list's parent web URL. After type
 * mapping, properties whose name marks them as the value part of a lookup lose their parent-field
 * and list-id entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	internal class LookupFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
	{
		/// <summary>
		/// Only GetLookupListSiteUrl uses it, to reach the client context.
		/// </summary>
		private readonly IOperationContext _operationContext;

		internal LookupFieldServicePropertyBuilder(IOperationContext operationContext, IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
			: base(k2Field, fieldServicePropertyCreationInfo)
		{
			_operationContext = operationContext;
		}

		public override Property Create()
		{
			Property property = base.Create();

			bool isRelationship = K2Field.GetProperty<bool>(SharePointField.IsRelationship);

			// Setting the isrelationship property of field item metadata.
			property.MetaData.ServiceProperties.Add("isrelationship", isRelationship);

			string internalName = K2Field.GetProperty<string>(SharePointField.InternalName);
			property.MetaData.ServiceProperties.Add("lookupparentfield", internalName);

			string lookupField = K2Field.GetProperty<string>(SharePointField.LookupField);
			property.MetaData.ServiceProperties.Add("lookupfield", lookupField);

			string lookupList;
			// The success result is ignored. GetLookupListSiteUrl returns an empty string when the
			// id is null or empty, so no list lookup is attempted then.
			K2Field.TryGetProperty(SharePointField.LookupList, out lookupList);
			property.MetaData.ServiceProperties.Add("lookuplist", lookupList);
			string lookupListSiteUrl = GetLookupListSiteUrl(lookupList);
			property.MetaData.ServiceProperties.Add("LookupListSiteUrl", lookupListSiteUrl);

			property.AssignTypeMapping();
			property.ChangeInternalValuePropertyType();

			// Case-insensitive check: 'Customer_Value' and 'Customer (Value)' both qualify.
			if (property.Name.ToUpperInvariant().Contains("_VALUE") || property.Name.ToUpperInvariant().Contains("(VALUE)"))
			{
				AdjustLookupValueFieldServiceProperties(property);
			}

			return property;
		}

		private string GetLookupListSiteUrl(string lookupListId)
		{
			if (string.IsNullOrEmpty(lookupListId))
				return string.Empty;

			var serverTimeZoneReq = _operationContext.Context.ClientContext.Web;
			_operationContext.Context.ClientContext.Load(
				serverTimeZoneReq,
				x => x.RegionalSettings.TimeZone.Id);

			SourceCode.SharePoint15.Client.Context contextRelatedList;
			// Guid.Parse throws FormatException if the stored list id is not a GUID; the list is
			// searched from the configured site URL.
			var lookupList = new SourceCode.SharePoint15.Client.CSOMFunctions.ListFunctions(_operationContext.Context).GetLookupListById(SharePointService.Configuration.SiteUrl, Guid.Parse(lookupListId), PropertyRetrievals.GetLookupListRetrievals(), out contextRelatedList);

			// A missing list is an error, with the field's title in the message, rather than an
			// empty URL.
			if (lookupList == null)
				throw new Exception(string.Format(Properties.Resources.error_FieldLookupListNotFound, K2Field.GetProperty<string>(SharePointField.Title)));

			return lookupList.ParentWebUrl;
		}


		private void AdjustLookupValueFieldServiceProperties(Property property)
		{
			// Each key is removed only if present. The 'LookupListSiteUrl' entry added earlier is
			// left in place.
			if (property.MetaData.ServiceProperties.Contains(K2Fields.LookupParentField.ToLowerInvariant()))
				property.MetaData.ServiceProperties.Remove(K2Fields.LookupParentField.ToLowerInvariant());

			if (property.MetaData.ServiceProperties.Contains(SharePointField.LookupList.ToLowerInvariant()))
				property.MetaData.ServiceProperties.Remove(SharePointField.LookupList.ToLowerInvariant());
		}
	}
}
