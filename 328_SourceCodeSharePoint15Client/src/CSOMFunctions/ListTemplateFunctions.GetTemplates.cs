using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// The list templates of the current web: the built-in ones and those saved in the site
    /// collection's template gallery.
    /// </summary>
    public partial class ListTemplateFunctions
    {
        public ListTemplateCollection GetSharePointListTemplates()
        {
            var listTemplates = _context.ClientContext.Web.ListTemplates;
            _context.ClientContext.Load(listTemplates);
            _context.ClientContext.ExecuteQuery();
            return listTemplates;
        }

        public ListTemplateCollection GetCustomListTemplates()
        {
            var listTemplates = _context.ClientContext.Site.GetCustomListTemplates(_context.ClientContext.Web);
            _context.ClientContext.Load(listTemplates);
            _context.ClientContext.ExecuteQuery();
            return listTemplates;
        }
    }
}
