using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// Class of Functions available when calling the SharePoint Client Object Model Dynamic
    /// </summary>
    public partial class ContentTypeFunctions : IContentTypeFunctions
    {
        /// <summary>
        /// Retrieves a specified <see cref="Microsoft.SharePoint.Client.ContentType"/> by id.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns><see cref="Microsoft.SharePoint.Client.ContentType"/></returns>
        public ContentType GetListContentTypeById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;

            List list = planData.List;

            string contentTypeId = planData.ContentTypeId;

            foreach (ContentType ct in list.ContentTypes)
            {
                // Ids are matched ignoring case. ContentTypes and each StringId must already be
                // loaded, because no query runs here.
                if (ct.StringId.Equals(contentTypeId, StringComparison.OrdinalIgnoreCase))
                {
                    planData.ContentType = ct;
                    return ct;
                }
            }

            // The plan data is cleared on a miss, so a later step never picks up a content type
            // left over from an earlier lookup.
            planData.ContentType = null;
            return null;
        }

        /// <summary>
        /// Retrieves a specified <see cref="Microsoft.SharePoint.Client.ContentType"/> by name.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns><see cref="Microsoft.SharePoint.Client.ContentType"/></returns>
        public ContentType GetListContentTypeByName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var executionPlanContext = (ClientExecutionPlanContext)clientExecutionPlanContext;
            var planData = clientExecutionPlanContext.PlanData;

            List list = planData.List;

            string contentTypeName = planData.ContentTypeName;

            var throwException = false;
            // ThrowException is optional in the plan data. Reading it only after checking that it
            // exists keeps the dynamic access from failing when it is absent, and the default is
            // to return null.
            if (executionPlanContext.PropertyExistsInPlanData("ThrowException"))
            {
                throwException = planData.ThrowException;
            }

            foreach (ContentType ct in list.ContentTypes)
            {
                // Names are matched ignoring case, and the first match wins if two content types
                // have the same name.
                if (ct.Name.Equals(contentTypeName, StringComparison.OrdinalIgnoreCase))
                {
                    planData.ContentType = ct;
                    return ct;
                }
            }

            planData.ContentType = null;
            if (throwException)
            {
                throw new ArgumentException(Properties.Resources.error_ContentTypeNotFound);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves default content type for the specified list. Before retrieving the actual content type
        /// the list is loaded. Includes calls to load and execute query.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public ContentType GetDefaultContentType(List list)
        {
            if (list == null)
            {
                return null;
            }

            // ContentTypeOrder is loaded and executed first, because the id read below must be
            // available on the client before GetById can be built from it.
            _context.ClientContext.Load(list, l => l.RootFolder.ContentTypeOrder);
            _context.ClientContext.ExecuteQuery();

            // The first entry of the root folder's ContentTypeOrder is the content type used as
            // the list default. The list must return at least one entry, or indexing [0] throws.
            return loadContentType(list.ContentTypes.GetById(list.RootFolder.ContentTypeOrder[0].ToString()));
        }

        /// <summary>
        /// Retrieves the default content type for the specified list. Specific retrievals
        /// can be defined in the retrievals parameters.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="retrievals"></param>
        /// <returns></returns>
        public ContentType GetDefaultContentType(List list, params Expression<Func<ContentType, object>>[] retrievals)
        {
            if (list == null)
            {
                return null;
            }

            // Unlike the overload above, this one issues no load for RootFolder.ContentTypeOrder.
            // The caller must have loaded it already, and the content type is then fetched with
            // only the requested retrievals in a single ExecuteQuery.
            var ct = list.ContentTypes.GetById(list.RootFolder.ContentTypeOrder[0].ToString());
            _context.ClientContext.Load(ct, retrievals);
            _context.ClientContext.ExecuteQuery();
            return ct;
        }

        /// <summary>
        /// Retrieves the default content type from an already loaded list. The parameter list of this function (same as outer list)
        /// MUST have been preloaded with the properties (ContentTypes, RootFolder, RootFolder.ContentTypeOrder) required for this
        /// method to work.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public ContentType GetDefaultContentTypeFromLoadedList(List list)
        {
            if (list == null)
            {
                return null;
            }

            // The ids are compared by ordinal, case-sensitive string equality, unlike the lookups
            // by id and name above. First throws when no content type matches, and an empty
            // ContentTypeOrder throws before any comparison.
            return list.ContentTypes.First(ct => ct.Id.StringValue.Equals(list.RootFolder.ContentTypeOrder[0].StringValue));
        }

        /// <summary>
        /// Returns a content type for form urls.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public ContentType GetDefaultContentTypeForFormUrls(List list)
        {
            if (list == null)
            {
                return null;
            }

            // RootFolder.ContentTypeOrder must already be loaded on the list, because this method
            // reads it without loading it.
            return loadContentTypeFormUrls(list.ContentTypes.GetById(list.RootFolder.ContentTypeOrder[0].ToString()));
        }

        /// <summary>
        /// Loads the content type's default properties.
        /// </summary>
        private ContentType loadContentType(ContentType ct)
        {
            _context.ClientContext.Load(ct);
            _context.ClientContext.ExecuteQuery();
            return ct;
        }

        //Special function to retrieve form urls. list.ContentTypes.GetById() does not exhibit this behavior.
        private ContentType loadContentTypeFormUrls(ContentType ct)
        {
            // Id and the three form URL properties are requested explicitly, because GetFormUrls
            // reads them and fails on properties that were never loaded.
            _context.ClientContext.Load(ct,
                    c => c.Id,
                    c => c.NewFormUrl,
                    c => c.EditFormUrl,
                    c => c.DisplayFormUrl
                    );
            _context.ClientContext.ExecuteQuery();
            return ct;

        }

        /// <summary>
        /// Retrieves the fields of a <see cref="Microsoft.SharePoint.Client.ContentType"/>
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns>The <see cref="Microsoft.SharePoint.Client.ContentType.Fields"/> of a <see cref="Microsoft.SharePoint.Client.ContentType"/></returns>
        public FieldCollection GetFields(ContentType contentType)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }
            // Fields is loaded only when the property does not yet report as instantiated, and is
            // left as it stands otherwise, so a caller that has already loaded Fields gets the
            // collection without a round trip here.
            if (!contentType.IsObjectPropertyInstantiated("Fields"))
            {
                _context.ClientContext.Load(contentType, ct => ct.Fields);
                _context.ClientContext.ExecuteQuery();
            }
            return contentType.Fields;
        }

        /// <summary>
        /// Retrieves a field by its title or internal name.
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="titleOrInternalName"></param>
        /// <returns><see cref="Microsoft.SharePoint.Client.Field"/></returns>
        public Field GetField(ContentType contentType, string titleOrInternalName)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }
            // This call and the ExecuteQuery below run one round trip per lookup. A name matching
            // neither title nor internal name surfaces as an exception from ExecuteQuery.
            var field = contentType.Fields.GetByInternalNameOrTitle(titleOrInternalName);
            _context.ClientContext.Load(field);
            _context.ClientContext.ExecuteQuery();
            return field;
        }

        /// <summary>
        /// Retrieves a dictionary of form urls for new, display and edit forms. Dictionary Keys will be the key names.
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetFormUrls(ContentType contentType)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }
            // All three keys are always present. A form URL that is empty, has no '?' or has no
            // targetUrl parameter keeps string.Empty, so callers can index the dictionary without
            // checking for keys.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("NewFormUrl", string.Empty);
            dict.Add("EditFormUrl", string.Empty);
            dict.Add("DisplayFormUrl", string.Empty);
            System.Collections.Specialized.NameValueCollection queryString = null;
            if (!string.IsNullOrEmpty(contentType.NewFormUrl) && contentType.NewFormUrl.Contains('?'))
            {
                // Only the text after the first '?' is parsed, and a second '?' ends that text.
                // Because ParseQueryString URL-decodes the values, an encoded targetUrl comes back
                // as a plain path.
                queryString = System.Web.HttpUtility.ParseQueryString(contentType.NewFormUrl.Split('?')[1]);
                if (queryString["targetUrl"] != null)
                {
                    // Everything from the first "?UIV" onward is dropped. For example,
                    // "/Lists/Tasks/NewForm.aspx?UIV=1" becomes "/Lists/Tasks/NewForm.aspx". A
                    // targetUrl without "?UIV" is kept whole.
                    dict["NewFormUrl"] = queryString["targetUrl"].Split(new string[] { "?UIV" }, StringSplitOptions.None)[0];
                }
            }
            if (!string.IsNullOrEmpty(contentType.EditFormUrl) && contentType.EditFormUrl.Contains('?'))
            {
                queryString = System.Web.HttpUtility.ParseQueryString(contentType.EditFormUrl.Split('?')[1]);
                if (queryString["targetUrl"] != null)
                {
                    dict["EditFormUrl"] = queryString["targetUrl"].Split(new string[] { "?UIV" }, StringSplitOptions.None)[0];
                }
            }
            if (!string.IsNullOrEmpty(contentType.DisplayFormUrl) && contentType.DisplayFormUrl.Contains('?'))
            {
                queryString = System.Web.HttpUtility.ParseQueryString(contentType.DisplayFormUrl.Split('?')[1]);
                if (queryString["targetUrl"] != null)
                {
                    dict["DisplayFormUrl"] = queryString["targetUrl"].Split(new string[] { "?UIV" }, StringSplitOptions.None)[0];
                }
            }
            return dict;
        }
    }
}
