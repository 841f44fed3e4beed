namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.Properties;

    // SourceCode.Web (the password helper) would hide the SharePoint web here.
    using Web = Microsoft.SharePoint.Client.Web;

    /// <summary>
    /// The child webs of the current web without filters, and one child web by its id.
    /// </summary>
    public partial class WebFunctions
    {
        public Web[] GetSubWebs(bool includeDefaultProperties, params Expression<Func<Web, object>>[] retrievals)
        {
            return GetSubWebs((RuntimeField[])null, includeDefaultProperties, retrievals);
        }

        /// <summary>
        /// The child web with the id; null when there is none and returnNullIfNotExists is set,
        /// otherwise an exception.
        /// </summary>
        public Web GetSubWeb(Guid id, bool returnNullIfNotExists, bool includeDefaultProperties,
                             params Expression<Func<Web, object>>[] retrievals)
        {
            var webCollection = includeDefaultProperties
                                    ? _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.Id == id).IncludeWithDefaultProperties(retrievals))
                                    : _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.Id == id).Include(retrievals));
            _context.ClientContext.ExecuteQuery();

            if (webCollection.Any()) return webCollection.First();
            if (returnNullIfNotExists) return null;
            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_WebIdNotFound, id));
        }
    }
}
