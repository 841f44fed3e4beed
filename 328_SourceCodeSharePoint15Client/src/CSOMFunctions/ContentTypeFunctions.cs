using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// ContentType Functions
    /// </summary>
    public partial class ContentTypeFunctions : IContentTypeFunctions
    {
        private Context _context;

        /// <summary>UID for the client side CALRELIO component.</summary>
        private const string ClientSideComponentId = "662f3935-6faf-42d7-b6db-05fa92f4e206";
        /// <summary>Key for the client side CALRELIO Url.</summary>
        private const string ClientSideK2Url = "k2url";

        public Context Context { get { return _context; } }

        public ContentTypeFunctions() { }

        /// <summary>Constructs a new object using an existing Context.</summary>
        /// <param name="context">The context to pass through to the new object.</param>
        public ContentTypeFunctions(Context context)
        {
            _context = context;
        }

        /// <summary>Gets the ContentType by Name or the ContentTypeID</summary>
        /// <param name="contentTypeNameOrId">Content Type Name or its ID to be returned</param>
        /// <returns>Returns the specified content type</returns>
        public ContentType GetContentTypeByNameOrId(String contentTypeNameOrId)
        {
            // Values starting with "0x01" (case-insensitive) are treated as content type
            // identifiers and everything else as a name, so a type whose name itself starts with
            // "0x01" can only be found by its identifier.
            if (!String.IsNullOrEmpty(contentTypeNameOrId) && contentTypeNameOrId.StartsWith("0x01", StringComparison.OrdinalIgnoreCase))
            {
                return GetContentTypeById(contentTypeNameOrId);
            }
            else
            {
                // A null or empty value also lands here and is searched as a name, so it fails
                // with the not-found error unless some type matches that name.
                return GetContentTypeByName(contentTypeNameOrId);
            }
        }

        /// <summary>Gets the ContentType by Name or the ContentTypeID from a list</summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeNameOrId">Content Type Name or its ID to be returned</param>
        /// <returns>Returns the specified content type</returns>
        public ContentType GetContentTypeByNameOrId(List list, String contentTypeNameOrId)
        {
            if (list == null) { throw new ArgumentNullException("list"); }
            if (!String.IsNullOrEmpty(contentTypeNameOrId) && contentTypeNameOrId.StartsWith("0x01", StringComparison.OrdinalIgnoreCase))
            {
                return GetContentTypeById(list, contentTypeNameOrId);
            }
            else
            {
                return GetContentTypeByName(list, contentTypeNameOrId);
            }
        }

        /// <summary>Gets the ContentType by Name</summary>
        /// <param name="contentTypeName">Content Type Name to be returned</param>
        /// <returns>Returns the specified content type</returns>
        public ContentType GetContentTypeByName(String contentTypeName)
        {
            // The name filter goes to the server as part of the query, and the comparison is
            // exact, with no trimming.
            var contentTypes = _context.ClientContext.Web.AvailableContentTypes.Where(ct => ct.Name == contentTypeName);

            var results = _context.ClientContext.LoadQuery(contentTypes);

            _context.ClientContext.ExecuteQuery();

            // Several types may share a name; only the first returned is used.
            if (results.Any())
            {
                var result = results.First();
                return loadContentType(result);
            }
            else
            {
                throw new Exception(SourceCode.SharePoint15.Client.Properties.Resources.error_ContentTypeNotFound);
            }
        }

        /// <summary>Gets the ContentType by Name</summary>
        /// <param name="clientExecutionPlanContext">The Client ExecutionContext.</param>
        /// <returns>Returns the specified content type</returns>
        public ContentType GetContentTypeByName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Plan data is dynamic, so a missing or misnamed member fails only at run time with a
            // binder exception, not at compile time.
            dynamic planData = clientExecutionPlanContext.PlanData;
            string contentTypeName = planData.ContentTypeName;

            //  Initialize the ExpressionContext
            var customExpressionContextDelegate = (Expression<Func<ContentType, object>>[])planData.ContentTypeRetrievals;

            // The extra properties from the plan are added to the default ones, so the caller can
            // choose what is fetched in the same round trip as the filter.
            var contentTypes = clientExecutionPlanContext.Context.ClientContext.Web.AvailableContentTypes.IncludeWithDefaultProperties(customExpressionContextDelegate).Where(ct => ct.Name == contentTypeName);
            var results = clientExecutionPlanContext.Context.ClientContext.LoadQuery(contentTypes);

            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            if (results.Any())
            {
                var contentType = results.First();
                // The match is stored in the plan data so that later steps can use it without
                // another lookup.
                planData.ContentType = contentType;
                return contentType;
            }
            else
            {
                throw new Exception(SourceCode.SharePoint15.Client.Properties.Resources.error_ContentTypeNotFound);
            }
        }

        /// <summary>
        /// Gets the content type by name for the specified list provided.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeName">Name of the content type.</param>
        /// <param name="throwException">if set to <c>true</c> [throw exception].</param>
        /// <returns>Returns the specified content type, or null when it is not found and no exception is requested</returns>
        public ContentType GetContentTypeByName(List list, String contentTypeName, bool throwException = true)
        {
            if (list == null) { throw new ArgumentNullException("list"); }

            var contentTypes = list.ContentTypes.Where(ct => ct.Name == contentTypeName);

            var results = _context.ClientContext.LoadQuery(contentTypes);

            _context.ClientContext.ExecuteQuery();

            // A missing match either throws or, when throwException is false, returns null, so
            // callers passing false must check for null.
            if (results.Count() > 0)
            {
                var result = results.First();

                // This second ExecuteQuery sends no new work and only costs an extra round trip.
                _context.ClientContext.ExecuteQuery();

                return loadContentType(result);
            }
            else
            {
                if (throwException)
                {
                    throw new Exception(SourceCode.SharePoint15.Client.Properties.Resources.error_ContentTypeNotFound);
                }
                else { return null; }
            }
        }

        /// <summary>Gets the ContentType by Name from  an already loaded list</summary>
        /// <param name="list">The List to load the ContentType form, this list has already been loaded by the Element Program</param>
        /// <param name="contentTypeName">Content Type Name to be returned</param>
        /// <returns>Returns the specified content type</returns>
        public ContentType GetContentTypeByNameFromLoadedList(List list, string contentTypeName)
        {
            // This runs in memory on a collection that must already be loaded, throws
            // InvalidOperationException when nothing matches, and, unlike the other lookups,
            // compares names case-sensitively through Equals.
            return list.ContentTypes.First(ct => ct.Name.Equals(contentTypeName));
        }

        /// <summary>Gets the ContentType by Name and optmises the return object to build the URLs</summary>
        /// <param name="list">The List to load the ContentType from</param>
        /// <param name="contentTypeName">Content Type Name to be returned</param>
        /// <returns>Returns the specified content type</returns>        
        public ContentType GetContentTypeByNameForFormUrls(List list, string contentTypeName)
        {
            if (list == null) { throw new ArgumentNullException("list"); }

            // The same lookup as GetContentTypeByName for a list, except that the result gets the
            // loading meant for form URL building.
            var contentTypes = list.ContentTypes.Where(ct => ct.Name == contentTypeName);

            var results = _context.ClientContext.LoadQuery(contentTypes);

            _context.ClientContext.ExecuteQuery();

            if (results.Count() > 0)
            {
                var result = results.First();

                _context.ClientContext.ExecuteQuery();

                return loadContentTypeFormUrls(result);
            }
            else
            {
                throw new Exception(SourceCode.SharePoint15.Client.Properties.Resources.error_ContentTypeNotFound);
            }
        }

        /// <summary>
        /// Gets the Content Type by Id.
        /// </summary>
        /// <param name="executionPlanContext">The Client Execution Plan context.</param>
        /// <returns>Returns the specified content type</returns>
        public ContentType GetContentTypeById(IClientExecutionPlanContext executionPlanContext)
        {
            dynamic planData = executionPlanContext.PlanData;
            string contentTypeId = planData.ContentTypeId;

            //  Initialize the ExpressionContext
            var customExpressionContextDelegate = (Expression<Func<ContentType, object>>[])planData.ContentTypeRetrievals;

            // GetById only builds a client-side reference; the object is not filled until
            // ExecuteQuery runs, which here happens only when this step is terminal.
            ContentType result = executionPlanContext.Context.ClientContext.Web.ContentTypes.GetById(contentTypeId);
            executionPlanContext.Context.ClientContext.Load(result, customExpressionContextDelegate);

            // A non-terminal step only queues the load so that later steps can batch into one
            // server round trip; until that round trip runs, the returned object's properties
            // cannot be read.
            if (executionPlanContext.IsTerminal)
            {
                executionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return result;
        }

        /// <summary>Gets the Content Type by Id</summary>
        /// <param name="contentTypeId">The Content type ID</param>
        /// <returns>Returns the specified content type</returns>
        /// <remarks>Note: Load must be called on the ContentType before accessing the Fields property, Execute Query is also required there!</remarks>
        public ContentType GetContentTypeById(String contentTypeId)
        {
            // An unknown identifier is not detected here; the error appears when loadContentType
            // runs the query.
            ContentType result = _context.ClientContext.Web.ContentTypes.GetById(contentTypeId);

            return loadContentType(result);
        }

        /// <summary>Gets the Content Type by Id</summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeId">The Content type ID</param>
        /// <returns>Returns the specified content type</returns>
        /// <remarks>Note: Load must be called on the ContentType before accessing the Fields property, Execute Query is also required there!</remarks>
        public ContentType GetContentTypeById(List list, String contentTypeId)
        {
            if (list == null) { throw new ArgumentNullException("list"); }
            // List content types carry their own identifiers derived from the site type, so a site
            // type's identifier may not resolve on the list.
            ContentType result = list.ContentTypes.GetById(contentTypeId);

            return loadContentType(result);
        }

        /// <summary>Gets the Content Type by Id and optmises the return object to build the URLs</summary>
        /// <param name="list">The List to load the ContentType from</param>
        /// <param name="contentTypeId">The Content type ID</param>
        /// <returns>Returns the specified content type</returns>
        /// <remarks>Note: Load must be called on the ContentType before accessing the Fields property, Execute Query is also required there!</remarks>
        public ContentType GetContentTypeByIdForFormUrls(List list, String contentTypeId)
        {
            if (list == null) { throw new ArgumentNullException("list"); }
            ContentType result = list.ContentTypes.GetById(contentTypeId);

            return loadContentTypeFormUrls(result);
        }

        /// <summary>
        /// Gets the available content types.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The Client Execution Plan context.</param>
        /// <returns>Returns the available content types</returns>
        public ContentTypeCollection GetAvailableContentTypes(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            //  Initialize the ExpressionContext
            var customExpressionContextDelegate = (Expression<Func<ContentTypeCollection, object>>[])planData.ContentTypeRetrievals;

            // AvailableContentTypes includes types inherited from parent sites, not only those
            // defined on this web.
            ContentTypeCollection contentTypes = clientExecutionPlanContext.Context.ClientContext.Web.AvailableContentTypes;

            clientExecutionPlanContext.Context.ClientContext.Load(contentTypes, customExpressionContextDelegate);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            //  Set the ContentTypes object to the PlanData object
            planData.AvailableContentTypes = contentTypes;

            return contentTypes;
        }

        /// <summary>
        /// Gets the default content type.
        /// </summary>
        /// <param name="listId">List ID to get the default content type</param>
        /// <returns>Returns the default content type of the list</returns>
        public ContentType GetDefaultContentType(Guid listId)
        {
            // Filtering by Id on the server returns an empty result for an unknown list instead of
            // throwing, which leads to the not-found error below.
            var listCollection = _context.ClientContext.LoadQuery(_context.ClientContext.Web.Lists.Where(l => l.Id == listId));
            _context.ClientContext.ExecuteQuery();
            if (listCollection.Any())
            {
                var contentType = GetDefaultContentType(listCollection.First());
                if (contentType != null)
                {
                    return contentType;
                }
            }

            // Both an unknown list and a list without a default type end here with the same error.
            throw new Exception(SourceCode.SharePoint15.Client.Properties.Resources.error_ContentTypeNotFound);
        }

        /// <summary>
        /// Gets the default content type for a List.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <returns>Returns the default content type of the list, or null when none matches</returns>
        public ContentType GetListDefaultContentType(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // The list in the plan data must already have RootFolder.ContentTypeOrder and
            // ContentTypes loaded, since neither is loaded or queried here.
            var list = (List)planData.List;

            // The first entry of the folder's content type order is the list's default type; an
            // empty order throws ArgumentOutOfRangeException.
            var defaultCTId = list.RootFolder.ContentTypeOrder[0];

            foreach (var contentType in list.ContentTypes)
            {
                // Identifiers are compared as strings without regard to case, because the
                // hexadecimal digits may differ in case.
                if (contentType.StringId.Equals(defaultCTId.StringValue, StringComparison.OrdinalIgnoreCase))
                {
                    planData.ContentType = contentType;
                    return contentType;
                }
            }

            // The stored value is cleared so that later steps do not pick up a content type left
            // over from an earlier step.
            planData.ContentType = null;
            return null;
        }
    }
}
