/*
 * Maps a SharePoint field type name to the builder that describes a separate service object for
 * that field. Choice, taxonomy and user/group fields are the types handled. The constructor reads
 * and keeps the field's internal name and title, and Locate uses them with the list to build the
 * field-specific definition given to the builder. Any other type name gives default(T), so callers
 * must be ready for null.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Utilities;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Conversion;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;
using SourceCode.SmartObjects.Services.SharePoint.Operations;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
	internal class FieldServiceObjectBuilderLocator
	{

		/// <summary>
		/// Set only after both the internal name and the title were read, so a constructed locator
		/// always has all three field values.
		/// </summary>
		private IK2Field _k2Field;
		private IK2List _k2List;
		private IOperationContext _operationContext;
		private Configuration _serviceSettings;
		private ILogger _logger;
		private string _fieldInternalName;
		private string _fieldTitle;

		/// <summary>
		/// Shared by the public constructor through this(...) so the list, context, settings and
		/// logger are stored before the field checks run.
		/// </summary>
		private FieldServiceObjectBuilderLocator(IK2List k2List, ILogger logger, IOperationContext operationContext, Configuration serviceSettings)
		{
			_k2List = k2List;
			_operationContext = operationContext;
			_serviceSettings = serviceSettings;
			_logger = logger;
		}

		/// <summary>
		/// Constructor for the FieldServiceObjectBuilderLocator
		/// </summary>
		/// <param name="k2Field"></param>
		/// <param name="logger"></param>
		/// <param name="k2List"></param>
		/// <param name="operationContext"></param>
		/// <param name="serviceSettings"></param>
		internal FieldServiceObjectBuilderLocator(IK2Field k2Field, ILogger logger, IK2List k2List, IOperationContext operationContext, Configuration serviceSettings)
			: this(k2List, logger, operationContext, serviceSettings)
		{

			// Both properties must be present. Because && short-circuits, the title is not read
			// when the internal name lookup fails.
			bool isSucceeded = k2Field.TryGetProperty(SharePointField.InternalName, out _fieldInternalName) && k2Field.TryGetProperty(SharePointField.Title, out _fieldTitle);

			if (!isSucceeded)
			{
				// Thrown before _k2Field is set, so no locator exists for a field without an
				// internal name or title.
				throw new ArgumentException("k2Field");
			}

			_k2Field = k2Field;
		}

		/// <summary>
		/// Locates the Service Object builder for Field ID
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="fieldTypeAsString"></param>
		/// <returns></returns>
		public T Locate<T>(object fieldTypeAsString)
		{
			// A null key throws NullReferenceException here, before any match is tried.
			string listTypeTypeString = fieldTypeAsString.ToString();

			// String cases match exactly and are case-sensitive, so "choice" does not match
			// "Choice" and falls through to default(T).
			switch (listTypeTypeString)
			{
				case "Choice":
				case "MultiChoice":
				case "OutcomeChoice":
					// The site URL comes from the static SharePointService.Configuration, not from
					// the _serviceSettings passed to this locator. The same holds for the taxonomy
					// and user branches.
					ChoiceFieldServiceObjectDefinition choiceDefinition = new ChoiceFieldServiceObjectDefinition(_k2List, _fieldInternalName, _fieldTitle, SharePointService.Configuration.SiteUrl);
					return (T)(object)new ChoiceServiceObjectBuilder(_k2Field, _operationContext, _serviceSettings, _logger, choiceDefinition);
				case "TaxonomyFieldType":
				case "TaxonomyFieldTypeMulti":
					TaxonomyFieldServiceObjectDefinition taxonomyDefinition = new TaxonomyFieldServiceObjectDefinition(_k2List, _fieldInternalName, _fieldTitle, SharePointService.Configuration.SiteUrl);
					return (T)(object)new TaxonomyFieldServiceObjectBuilder(_k2Field, _operationContext, _serviceSettings, _logger, taxonomyDefinition);
				case "User":
				case "UserMulti":
					UserGroupFieldServiceObjectDefinition userDefinition = new UserGroupFieldServiceObjectDefinition(_k2List, _fieldInternalName, _fieldTitle, SharePointService.Configuration.SiteUrl);
					return (T)(object)new UserGroupFieldServiceObjectBuilder(_k2Field, _operationContext, _serviceSettings, _logger, userDefinition);
			}
			// For any name not listed, such as "Text" or "Lookup", this returns default(T), which
			// is null when T is a reference type.
			return default(T);
		}
	}
}
