using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// The site templates available to the current web in its language, and one of them by id,
    /// name or title.
    /// </summary>
    public partial class WebTemplateFunctions
    {
        public IEnumerable<WebTemplate> GetWebTemplates()
        {
            var web = _context.ClientContext.Web;
            _context.ClientContext.Load(web, w => w.Language);
            _context.ClientContext.ExecuteQuery();

            var webTemplates = web.GetAvailableWebTemplates(web.Language, false);
            _context.ClientContext.Load(webTemplates);
            _context.ClientContext.ExecuteQuery();
            return webTemplates.ToList();
        }

        public WebTemplate GetWebTemplate(string webTemplateIdOrName)
        {
            int id;
            bool isId = int.TryParse(webTemplateIdOrName, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
            var webTemplate = GetWebTemplates().FirstOrDefault(t => (isId && t.Id == id)
                || string.Equals(t.Name, webTemplateIdOrName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.Title, webTemplateIdOrName, StringComparison.OrdinalIgnoreCase));
            if (webTemplate == null)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_WebTemplateNotFound, webTemplateIdOrName));
            }

            return webTemplate;
        }
    }
}
