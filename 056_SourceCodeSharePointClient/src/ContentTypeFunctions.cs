using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// ContentType utility class that contains helper methods
    /// </summary>
    public partial class ContentTypeFunctions
    {
        #region [ client context]

        Context _context = null;
        public Context Context
        {
            get { return _context; }
        }

        #endregion

        #region [ camlQueryFunctions]
        CamlQueryFunctions _camlQueryFunctions = new CamlQueryFunctions();
        #endregion


        #region [Constructor]

        /// <summary>
        /// Instantiate a new ContentTypeFunctions class
        /// </summary>
        /// <param name="context">Specifies the SharePoint client context object</param>
        public ContentTypeFunctions(Context context)
        {
            _context = context;
        }
        #endregion



        #region [ methods]

        /// <summary>
        /// Gets the content type by name or id.
        /// </summary>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public ContentType GetContentTypeByNameOrId(string contentTypeNameOrId)
        {
            // Content type ids in SharePoint are hex strings that start with "0x01" for anything
            // derived from Item, so such input is looked up by id; any other string, including a
            // name that happens to start that way, is treated as a name. A null argument throws
            // here before any lookup.
            if (contentTypeNameOrId.StartsWith("0x01"))
                return GetContentTypeById(contentTypeNameOrId);
            else
                return GetContentTypeByName(contentTypeNameOrId);
        }

        /// <summary>
        /// Gets the content type by name or id.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        /// <returns></returns>
        public ContentType GetContentTypeByNameOrId(Microsoft.SharePoint.Client.List list, string contentTypeNameOrId)
        {

            // Same id-or-name rule as the web-level overload, but resolved against the list's own
            // content types, whose ids differ from their parent site content types.
            if (contentTypeNameOrId.StartsWith("0x01"))
                return GetContentTypeById(list, contentTypeNameOrId);
            else
                return GetContentTypeByName(list, contentTypeNameOrId);
        }
        /// <summary>
        /// Gets the content type by name.
        /// </summary>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        /// <returns></returns>
        public ContentType GetContentTypeByName(string contentTypeNameOrId)
        {
            // The filter is sent to the server through LoadQuery, so only matching content types
            // come back; names are compared exactly as the server compares them.
            var q = this._context.ClientContext.Web.ContentTypes.Where(ct => ct.Name == contentTypeNameOrId);
            var execResult = _context.ClientContext.LoadQuery(q);
            _context.ClientContext.ExecuteQuery();
            // Count and First run over the already loaded result, so only the first of several
            // same-named content types is used.
            if (execResult.Count() > 0)
            {
                var res = execResult.First();
                _context.ClientContext.ExecuteQuery();
                return loadContentType(res);
            }

            // An unknown name always ends in an exception; this method never returns null.
            throw new Exception(Resources.error_ContentTypeNotFound);
        }
        /// <summary>
        /// Gets the content type by name.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        /// <returns></returns>
        public ContentType GetContentTypeByName(Microsoft.SharePoint.Client.List list, string contentTypeNameOrId)
        {
            var q = list.ContentTypes.Where(ct => ct.Name == contentTypeNameOrId);
            var execResult = _context.ClientContext.LoadQuery(q);
            _context.ClientContext.ExecuteQuery();
            if (execResult.Count() > 0)
            {
                var res = execResult.First();
                _context.ClientContext.ExecuteQuery();
                return loadContentType(res);
            }

            throw new Exception(Resources.error_ContentTypeNotFound);
        }
        /// <summary>
        /// Gets the content type by id.
        /// </summary>
        /// <param name="contentTypeId">The content type id.</param>
        /// <returns></returns>
        public ContentType GetContentTypeById(string contentTypeId)
        {
            // GetById makes no server call of its own; an unknown id only shows up when
            // loadContentType runs the query.
            ContentType res = this.Context.ClientContext.Web.ContentTypes.GetById(contentTypeId);
            return loadContentType(res);
        }


        /// <summary>
        /// Gets the content type by id.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeId">The content type id.</param>
        /// <returns></returns>
        public ContentType GetContentTypeById(Microsoft.SharePoint.Client.List list, string contentTypeId)
        {
            ContentType res = list.ContentTypes.GetById(contentTypeId);
            return loadContentType(res);
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns></returns>
        public FieldCollection GetFields(ContentType contentType)
        {
            // Skips a round trip when Fields was already loaded on this content type object.
            if (!contentType.IsObjectPropertyInstantiated("Fields"))
            {
                _context.ClientContext.Load(contentType, ct => ct.Fields);
                _context.ClientContext.ExecuteQuery();
            }
            return contentType.Fields;
        }
        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="titleOrInternalName">Title of the or internal name.</param>
        /// <returns></returns>
        public Field GetField(ContentType contentType, string titleOrInternalName)
        {
            // The field is fetched by internal name or title in one query; a name matching neither
            // fails inside ExecuteQuery rather than returning null.
            Field field = contentType.Fields.GetByInternalNameOrTitle(titleOrInternalName);
            _context.ClientContext.Load(field);
            _context.ClientContext.ExecuteQuery();
            return field;
        }

        #endregion
    }
}
