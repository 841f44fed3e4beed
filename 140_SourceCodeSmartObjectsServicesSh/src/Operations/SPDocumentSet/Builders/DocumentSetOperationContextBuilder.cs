/*
 * Resolves the SharePoint list and content type that a document set operation targets, then
 * packages them into a DocumentSetOperationContext with an execution plan attached. The
 * constructor does the lookup: a list id from the dynamic parameters wins over the ListId service
 * property. The content type comes either from that list's content types or from the ContentTypeId
 * service property. Create must be called after construction; it builds the context, copies its
 * query details into a dynamic object for the execution plan locator, and records the context as
 * the single entry of Result.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders
{
    /// <summary>
    /// Class for building a document set operation context
    /// </summary>
    public class DocumentSetOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        public IList<IOperationContext> Result { get; private set; }

        /// <summary>
        /// Stays null when no list id could be found from either source.
        /// </summary>
        private readonly List _list;

        /// <summary>
        /// Stays null when no content type id was found.
        /// </summary>
        private readonly ContentType _contentType;

        public DocumentSetOperationContextBuilder(
            ILogger logger
            , IServiceMarshalling serviceMarshalling
            , ISecurityManager securityManager
            , ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
            // ServiceObject comes from the base class, and every lookup below reads its metadata.
            if (ServiceObject == null)
                throw new NullReferenceException("ServiceObject is null");

            // This is set on the shared service assembly before any lookup, so paging is marked as
            // handled even if a later lookup throws.
            serviceAssemblyBase.HandledPaging = true;
            var listId = RuntimeHelper.GetDynamicParameterListId(Parameters);
            // An empty Guid means no list id was passed in the dynamic parameters, so the ListId
            // service property is used instead.
            var isDynamicList = listId != Guid.Empty;

            if (!isDynamicList)
            {
                // TryParse leaves listId as Guid.Empty when the property text is not a Guid, so
                // the list then stays unresolved.
                var statedListId = ServiceObject.MetaData.ServiceProperties["ListId"];
                if (statedListId != null)
                    Guid.TryParse(statedListId.ToString(), out listId);
            }

            if (listId != Guid.Empty)
                _list = GetListFunctions(Context).GetListById(listId);

            string contentTypeId = null;
            // With a dynamic list, the id is the first content type of that list whose id starts
            // with the fixed prefix; otherwise it comes from the ContentTypeId service property,
            // and a missing property becomes an empty string.
            if (isDynamicList)
                // we are working with a document library
                contentTypeId = GetContentTypeIdStartingWith(_list, "0x0120D520");
            else
            {
                if (ServiceObject == null)
                    throw new NullReferenceException("ServiceObject is null");

                var statedContentTypeId = ServiceObject.MetaData.ServiceProperties["ContentTypeId"];
                contentTypeId = statedContentTypeId == null ? string.Empty : statedContentTypeId.ToString();
            }

            // Both null and empty skip the lookup, which leaves _contentType null.
            if (!string.IsNullOrEmpty(contentTypeId))
                _contentType = GetContentTypeFunctions(Context).GetContentTypeById(_list, contentTypeId);
        }

        public IOperationContext Create()
        {
            var context = new DocumentSetOperationContext(
                InputProperties
                , ReturnProperties
                , Parameters
                , ServicePackage
                , Logger
                , Context
                , Method
                , _list
                , _contentType
                , ServiceAssemblyBase);

            // This snapshot reads values from the newly built context, so it must come after the
            // constructor call; the locator receives it through ClientExecutionPlanContext.
            dynamic contextInfo = new ExpandoObject();
            contextInfo.ListId = context.ListId;
            contextInfo.ContentTypeId = context.ContentTypeId;
            contextInfo.PageNumber = context.PageNumber;
            contextInfo.PageSize = context.PageSize;
            contextInfo.MethodFilter = context.MethodFilter;
            contextInfo.QueryFields = context.QueryFields;
            contextInfo.ReturnProperties = ReturnProperties;
            contextInfo.OrderBy = context.OrderBy;
            contextInfo.RelativeSiteUrl = context.RelativeSiteUrl;
            contextInfo.ListName = context.ListName;
            // This is true only when the list's base template equals the document library template
            // number.
            contextInfo.IsLibrary = context.BaseTemplate == (int) ListTemplateType.DocumentLibrary;

            // The plan is chosen by method name and the DocumentSet plan type, and it is stored on
            // the context before the context is returned.
            var contextExecutionPlan = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger, contextInfo), context.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            var executionPlan = contextExecutionPlan.Locate<IExecutionPlan>(ExecutionPlanType.DocumentSet);
            context.ExecutionPlan = executionPlan;

            Result = new List<IOperationContext> { context };
            return context;
        }

        /// <summary>
        /// Because this is virtual, a derived class can supply another IListFunctions; it throws on
        /// a null context.
        /// </summary>
        protected internal virtual IListFunctions GetListFunctions(Context context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            return new ListFunctions(context);
        }

        /// <summary>
        /// Retrieves the id of a content type that starts with a given string
        /// </summary>
        /// <param name="list">List</param>
        /// <param name="startsWith">Text for which to find similar content types</param>
        /// <returns>The id of the content type that starts with the given string</returns>
        protected internal virtual string GetContentTypeIdStartingWith(List list, string startsWith)
        {
            // Returns null rather than throwing when there is no list, no prefix or no content
            // type collection.
            if (list == null || string.IsNullOrEmpty(startsWith))
                return null;

            var contentTypes = list.ContentTypes;
            if (contentTypes == null)
                return null;

            // Compares the text form of each content type id with StartsWith and returns the
            // StringId of the first match, or null when none match.
            return contentTypes
                .FirstOrDefault(c => c.Id.ToString().StartsWith(startsWith))?.StringId;
        }

        /// <summary>
        /// Uses the same null check and override point as GetListFunctions, here for content type
        /// lookups.
        /// </summary>
        protected internal virtual IContentTypeFunctions GetContentTypeFunctions(Context context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            return new ContentTypeFunctions(context);
        }
    }
}
