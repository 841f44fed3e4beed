/*
 * Chooses the builder for list item service objects from the list's template ID. The constructor
 * stores the context, settings, logger, service object definition, list and fields, and each
 * Locate call passes all of them to a new builder. Contacts and calendar templates get their own
 * builders and every other ID gets the generic list item builder, so a builder is always returned.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Providers.ServiceObjects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Providers.ServiceProperties;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
	/// <summary>
	/// ListItem Service Object Builder Locator 
	/// </summary>
	internal class ListItemServiceObjectBuilderLocator : ILocator
	{
		/// <summary>
		/// These fields are set once in the constructor and passed on unchanged to whichever
		/// builder is picked.
		/// </summary>
		private IOperationContext _operationContext;
		private Configuration _serviceSettings;
		private ILogger _logger;
		private IServiceObjectDefinition _serviceObjectDefinition;
		private IK2List _k2List;
		private IList<IK2Field> _k2Fields;

		/// <summary>
		/// ListItemServiceObjectBuilderLocator constructor 
		/// </summary>
		/// <param name="operationContext"></param>
		/// <param name="serviceSettings"></param>
		/// <param name="logger"></param>
		/// <param name="serviceObjectDefinition"></param>
		/// <param name="k2List"></param>
		/// <param name="k2Fields"></param>
		internal ListItemServiceObjectBuilderLocator(IOperationContext operationContext,
			Configuration serviceSettings,
			ILogger logger,
			IServiceObjectDefinition serviceObjectDefinition,
			IK2List k2List,
			IList<IK2Field> k2Fields)
		{
			_operationContext = operationContext;
			_serviceSettings = serviceSettings;
			_logger = logger;
			_serviceObjectDefinition = serviceObjectDefinition;
			_k2List = k2List;
			_k2Fields = k2Fields;
		}

		/// <summary>
		/// Locates the ListItem Service Object Builder
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="baseTemplate"></param>
		/// <returns></returns>
		public T Locate<T>(object baseTemplate)
		{
			 // The key must be a boxed int. A null key throws NullReferenceException and a boxed
			 // value of another type throws InvalidCastException.
			 int listTemplateId = (int)baseTemplate;

			// Only two IDs get special builders, so adding support for another template means
			// adding a case here.
			switch (listTemplateId)
			{
				case 105: // Contacts
					return (T)(object)new ContactsListItemServiceObjectBuilder(_operationContext, _serviceSettings, _logger, _serviceObjectDefinition, _k2List, _k2Fields);
				case 106: // Calendar
					return (T)(object)new CalendarListItemServiceObjectBuilder(_operationContext, _serviceSettings, _logger, _serviceObjectDefinition, _k2List, _k2Fields);
				// Any other ID, for example 100 or 101, gets the generic
				// ListItemServiceObjectBuilder, so this method never returns null.
				default:
					return (T)(object)new ListItemServiceObjectBuilder(_operationContext, _serviceSettings, _logger, _serviceObjectDefinition, _k2List, _k2Fields);
			}
		}
	}
}
