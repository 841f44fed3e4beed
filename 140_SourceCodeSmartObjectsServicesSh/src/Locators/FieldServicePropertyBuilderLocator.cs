/*
 * Maps a SharePoint field type name to the builder that turns that field into a service property.
 * A FieldServicePropertyCreationInfo is made from the settings once in the constructor, and every
 * builder returned gets it together with the same field. Field types with no case of their own
 * fall back to a generic FieldServicePropertyBuilder, so Locate never returns null.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Exceptions;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
	/// <summary>
	/// Service Property Builder Locator
	/// </summary>
	internal class FieldServicePropertyBuilderLocator : ILocator
	{
		private IOperationContext _operationContext;
		/// <summary>
		/// Built once per locator from the settings and shared by every builder this locator
		/// returns, so those builders all see the same creation info instance.
		/// </summary>
		private FieldServicePropertyCreationInfo _servicePropertyCreationInfo;
		private IK2Field _k2Field;

		/// <summary>
		/// Constructs the Service Property Builder Locator
		/// </summary>
		/// <param name="operationContext"></param>
		/// <param name="k2Field"></param>
		/// <param name="serviceSettings"></param>
		internal FieldServicePropertyBuilderLocator(IOperationContext operationContext, IK2Field k2Field, Configuration serviceSettings)
		{
			_operationContext = operationContext;
			_servicePropertyCreationInfo = new FieldServicePropertyCreationInfo(serviceSettings);
			_k2Field = k2Field;
		}

		/// <summary>
		/// Locates the ServiceProperty
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="fieldTypeAsString"></param>
		/// <returns></returns>
		public T Locate<T>(object fieldTypeAsString)
		{
			// ToString is called on the key, so a null key throws NullReferenceException. Matching
			// is exact and case-sensitive.
			switch (fieldTypeAsString.ToString())
			{
				case "Text":
					return (T)(object)new TextFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "BusinessData":
					return (T)(object)new BusinessDataFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "Calculated":
					return (T)(object)new CalculatedFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "Currency":
					return (T)(object)new CurrencyFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "Lookup":
				case "LookupMulti":
					// Lookup builders are the only ones that also get the operation context.
					// Single and multi lookups share one builder, as the paired cases for
					// taxonomy, user and choice do.
					return (T)(object)new LookupFieldServicePropertyBuilder(_operationContext, _k2Field, _servicePropertyCreationInfo);
				case "Number":
					return (T)(object)new NumberFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "TaxonomyFieldType":
				case "TaxonomyFieldTypeMulti":
					return (T)(object)new TaxonomyFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "User":
				case "UserMulti":
					return (T)(object)new UserFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "Choice":
				case "MultiChoice":
				case "OutcomeChoice":
					return (T)(object)new ChoiceFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "Note":
					return (T)(object)new MultiLineFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "DateTime":
					return (T)(object)new DateTimeFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "URL":
					return (T)(object)new UrlFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				// "Document" and "File" both map to the file builder.
				case "Document":
				case "File":
					return (T)(object)new FileFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "LinkFilename":
					return (T)(object)new LinkFileNameServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "Link":
					return (T)(object)new LinkToItemFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				case "Folder":
					return (T)(object)new FolderFieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
				// Any other name, for example "Integer" or "Boolean", or a name whose case differs
				// from those above, gets the generic builder instead of null.
				default:
					return (T)(object)new FieldServicePropertyBuilder(_k2Field, _servicePropertyCreationInfo);
			}
		}
	}
}
