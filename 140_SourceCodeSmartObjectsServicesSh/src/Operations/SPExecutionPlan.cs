/*
 * Holds an ordered list of client commands for one execution, an optional backup plan and the
 * client context they run against. Constructing it queues the web properties that operations rely
 * on.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations
{
    using System.Collections.Generic;
    using SourceCode.SharePoint15.Client;

    public class SPExecutionPlan : IExecutionPlan
    {
        public IExecutionPlan BackupPlan { get; set; }

        public IList<ISPClientCommand> Commands { get; set; }

        public IClientExecutionPlanContext ClientExecutionPlanContext { get; set; }

        public SPExecutionPlan(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Store storage structures.
            this.ClientExecutionPlanContext = clientExecutionPlanContext;

            // Starts empty; commands are added after construction.
            this.Commands = new List<ISPClientCommand>();

            this.LoadBasicSiteAndWebProperties();
        }

        /// <summary>
        /// Load only registers the listed Web properties on the client context. They are fetched
        /// when that context next executes a query, so this must be queued before that call.
        /// </summary>
        internal void LoadBasicSiteAndWebProperties()
        {
            ////Making sure we load the web properties first, as they are required by every operation...
            this.ClientExecutionPlanContext.Context.ClientContext.Load(
                this.ClientExecutionPlanContext.Context.ClientContext.Web,
                w => w.Url,
                w => w.Description,
                w => w.Id,
                w => w.Title,
                w => w.ServerRelativeUrl,
                w => w.UIVersion,
                w => w.RegionalSettings.TimeZone.Id,
                w => w.Language,
                w => w.CurrentUser.LoginName);
        }
    }
}
