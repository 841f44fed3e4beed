/*
 * Builds the command that creates a subsite: the creation settings are written onto the shared
 * plan data of the execution context, and the returned command wraps WebFunctions.CreateWeb as a
 * result query that produces a Web.
 */
using System.Web;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    using Web = Microsoft.SharePoint.Client.Web;
    public static class CreateCommands
    {
        public static SPClientCommand CreateSiteCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            string title, string relativeUrl, string description, string webTemplateTitle, bool? inheritPermissions,
            bool? displayOnParentQuickLaunch, bool? displayOnParentTopLinkBar, bool? useParentTopLinkBar,
            bool? ignoreIfExists, bool isTerminal)
        {
            // PlanData is dynamic, so these member names are bound only at run time; CreateWeb is
            // passed no arguments here, so this shared context is the only place these settings
            // are recorded.
            dynamic data = clientExecutionPlanContext.PlanData;
            data.WebTitle = title;
            data.RelativeUrl = relativeUrl;
            data.Description = description;
            data.WebTemplateTitle = webTemplateTitle;
            data.InheritPermissions = inheritPermissions;
            data.DisplayOnParentQuickLaunch = displayOnParentQuickLaunch;
            data.DisplayOnParentTopLinkBar = displayOnParentTopLinkBar;
            data.UseParentTopLinkBar = useParentTopLinkBar;
            // Nullable flags are stored exactly as given, so a null stays null rather than
            // becoming false.
            data.IgnoreSiteIfExists = ignoreIfExists;
            data.WebRetrievals = PropertyRetrievals.GetWebRetrievalsForSiteCreation();

            var resultQuery = new RunResultQuery<Web>(new WebFunctions().CreateWeb);
            var spClientCommand = new SPClientCommand(isTerminal, resultQuery, clientExecutionPlanContext);
            return spClientCommand;
        }
    }
}
