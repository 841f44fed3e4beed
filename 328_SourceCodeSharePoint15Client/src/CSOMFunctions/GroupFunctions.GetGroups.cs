using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// The site groups of the current web, with or without their users, and groups by id.
    /// </summary>
    public partial class GroupFunctions
    {
        /// <summary>
        /// All site groups with their default properties and owner, and their users when
        /// includeUsers is set; searchProps are applied by the caller after loading.
        /// </summary>
        public IQueryable<Microsoft.SharePoint.Client.Group> GetGroupsQuery(Dictionary<string, string> searchProps, bool includeUsers)
        {
            var retrievals = new List<Expression<Func<Microsoft.SharePoint.Client.Group, object>>> { g => g.Owner.LoginName, g => g.OwnerTitle };
            if (includeUsers)
            {
                retrievals.Add(g => g.Users);
            }

            return _context.ClientContext.Web.SiteGroups.IncludeWithDefaultProperties(retrievals.ToArray());
        }

        /// <summary>
        /// The site groups whose ids are in the plan's GroupIds, in that order; kept in its Groups
        /// for the steps that check membership.
        /// </summary>
        public List<Microsoft.SharePoint.Client.Group> GetGroupsByIds(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            IEnumerable<int> groupIds = planData.GroupIds;
            var clientContext = clientExecutionPlanContext.Context.ClientContext;

            var groups = groupIds.Select(id => clientContext.Web.SiteGroups.GetById(id)).ToList();
            foreach (var group in groups)
            {
                clientContext.Load(group);
            }

            clientContext.ExecuteQuery();
            planData.Groups = groups;
            return groups;
        }
    }
}
