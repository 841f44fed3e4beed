/*
 * Lists the site templates the current web offers in its own language and finds one of them,
 * either directly through the connection's client context or as steps of a client execution plan.
 * Each lookup makes two server round trips. The first loads the web's Language, because
 * GetAvailableWebTemplates needs that value on the client. The second loads the templates. The
 * plan steps share LoadWebTemplates, which loads only the properties the plan's
 * WebTemplateRetrievals name, and may then filter the result by the plan's QueryFields.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Shared;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// The site templates available to the current web in its language, and one of them by id,
    /// name or title.
    /// </summary>
    public partial class WebTemplateFunctions
    {
        /// <summary>
        /// The second argument, false, leaves out templates of other languages. The result is
        /// copied to a list, so callers can enumerate it again without another query.
        /// </summary>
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
            // Parsing uses the invariant culture, so "42" is read as id 42. A template whose Name
            // or Title is "42" also matches, and the first match in server order wins.
            bool isId = int.TryParse(webTemplateIdOrName, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
            var webTemplate = GetWebTemplates().FirstOrDefault(t => (isId && t.Id == id)
                || string.Equals(t.Name, webTemplateIdOrName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.Title, webTemplateIdOrName, StringComparison.OrdinalIgnoreCase));
            if (webTemplate == null)
            {
                // Unlike GetWebTemplateByTitle, which returns null, this lookup throws when
                // nothing matches.
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_WebTemplateNotFound, webTemplateIdOrName));
            }

            return webTemplate;
        }
    

        /// <summary>
        /// The plan step for the web's templates in its language, loaded with the plan's
        /// WebTemplateRetrievals and kept when they match its QueryFields.
        /// </summary>
        public IEnumerable<WebTemplate> GetWebTemplates(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            // The cast means the plan context must be a ClientExecutionPlanContext. Filtering
            // applies only when the plan data carries QueryFields; otherwise every loaded template
            // is returned.
            IList<QueryField> queryFields = ((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("QueryFields") ? planData.QueryFields : null;

            var webTemplates = LoadWebTemplates(clientExecutionPlanContext);
            return queryFields == null ? webTemplates : new CsomFilters().FilterWebTemplates(webTemplates, queryFields);
        }

        /// <summary>
        /// The plan step for the template whose title is the plan's WebTemplateTitle; null when
        /// none has it.
        /// </summary>
        public WebTemplate GetWebTemplateByTitle(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            string title = clientExecutionPlanContext.PlanData.WebTemplateTitle;

            return LoadWebTemplates(clientExecutionPlanContext)
                .FirstOrDefault(t => string.Equals(t.Title, title, StringComparison.OrdinalIgnoreCase));
        }

        private static IList<WebTemplate> LoadWebTemplates(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var clientContext = clientExecutionPlanContext.Context.ClientContext;
            Expression<Func<WebTemplate, object>>[] retrievals = clientExecutionPlanContext.PlanData.WebTemplateRetrievals;
            var web = clientContext.Web;
            clientContext.Load(web, w => w.Language);
            clientContext.ExecuteQuery();

            // LoadQuery fills a separate enumerable, not the web's collection. Include limits the
            // properties loaded to the plan's retrievals, so properties not named there stay
            // unavailable on the returned templates.
            var webTemplates = clientContext.LoadQuery(web.GetAvailableWebTemplates(web.Language, false).Include(retrievals));
            clientContext.ExecuteQuery();
            return webTemplates.ToList();
        }
    }
}
