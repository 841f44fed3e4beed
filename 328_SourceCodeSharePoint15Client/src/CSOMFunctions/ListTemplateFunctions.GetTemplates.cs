using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Shared;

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
    

        /// <summary>
        /// The plan step for the site collection's saved templates, loaded with the plan's
        /// ListTemplateRetrievals like the built-in ones.
        /// </summary>
        public ListTemplateCollection GetCustomListTemplates(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            var clientContext = clientExecutionPlanContext.Context.ClientContext;
            ListTemplateCollection listTemplates = clientContext.Site.GetCustomListTemplates(clientContext.Web);
            Expression<Func<ListTemplateCollection, object>>[] retrievals = planData.ListTemplateRetrievals;
            clientContext.Load(listTemplates, retrievals);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientContext.ExecuteQuery();
            }
            planData.CustomListTemplates = listTemplates;

            return listTemplates;
        }

        /// <summary>
        /// The plan step for the templates of the web, built-in and saved, that match the plan's
        /// QueryFields and are among its IncludedListTemplateIds.
        /// </summary>
        public IEnumerable<ListTemplate> GetListTemplates(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            var clientContext = clientExecutionPlanContext.Context.ClientContext;
            Expression<Func<ListTemplate, object>>[] retrievals = planData.ListTemplateRetrievals;
            IList<QueryField> queryFields = planData.QueryFields;
            IList<int> includedListTemplateIds = planData.IncludedListTemplateIds;

            var sharePointListTemplates = clientContext.LoadQuery(clientContext.Web.ListTemplates.Include(retrievals));
            var customListTemplates = clientContext.LoadQuery(clientContext.Site.GetCustomListTemplates(clientContext.Web).Include(retrievals));
            clientContext.ExecuteQuery();

            var listTemplates = sharePointListTemplates.Concat(customListTemplates).OrderBy(listTemplate => listTemplate.Name);
            return new CsomFilters().FilterListTemplates(listTemplates, queryFields ?? new List<QueryField>(), includedListTemplateIds?.ToList());
        }
    }
}
