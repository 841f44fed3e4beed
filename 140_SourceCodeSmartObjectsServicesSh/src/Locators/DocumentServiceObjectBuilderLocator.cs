/*
 * Picks the builder for document service objects from a list template ID passed as an object. The
 * locator only carries the operation context, settings, logger, service object definition, list
 * and fields given to its constructor, and hands them unchanged to a new
 * DocumentServiceObjectBuilder on each Locate call. The template ID does not change which builder
 * is returned.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Exceptions;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
	/// <summary>
	/// Document Service Object Builder Locator
	/// </summary>
	internal class DocumentServiceObjectBuilderLocator : ILocator
	{
		/// <summary>
		/// These six fields are set once in the constructor and passed as they are to every builder
		/// this locator creates.
		/// </summary>
		private IOperationContext _operationContext;
		private Configuration _serviceSettings;
		private ILogger _logger;
		private IServiceObjectDefinition _serviceObjectDefinition;
		private IK2List _k2List;
		private IList<IK2Field> _k2Fields;

		/// <summary>
		/// DocumentServiceObjectBuilderLocator constructor 
		/// </summary>
		/// <param name="operationContext"></param>
		/// <param name="serviceSettings"></param>
		/// <param name="logger"></param>
		/// <param name="serviceObjectDefinition"></param>
		/// <param name="k2List"></param>
		/// <param name="k2Fields"></param>
		internal DocumentServiceObjectBuilderLocator(IOperationContext operationContext,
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
		/// Locate Document Service Object
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="baseTemplate"></param>
		/// <returns></returns>
		public T Locate<T>(object baseTemplate)
		{
			 // Unboxing needs a boxed int: a null key throws NullReferenceException and a boxed
			 // value of any other type, such as a long, throws InvalidCastException.
			 int listTemplateId = (int)baseTemplate;

			// Every call returns a new DocumentServiceObjectBuilder whatever the ID. The double
			// cast through object makes the call compile for any T, but it throws
			// InvalidCastException at run time unless T is a type the builder can be cast to.
			return (T)(object)new DocumentServiceObjectBuilder(_operationContext, _serviceSettings, _logger, _serviceObjectDefinition, _k2List, _k2Fields);
		}
	}
}
