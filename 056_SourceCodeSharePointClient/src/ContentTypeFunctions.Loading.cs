using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class ContentTypeFunctions
    {
        /// <summary>
        /// Loads the content type with its fields; an id that matches no content type fails here.
        /// </summary>
        private ContentType loadContentType(ContentType contentType)
        {
            _context.ClientContext.Load(contentType);
            _context.ClientContext.Load(contentType, ct => ct.Fields);
            _context.ClientContext.ExecuteQuery();

            return contentType;
        }
    }
}
