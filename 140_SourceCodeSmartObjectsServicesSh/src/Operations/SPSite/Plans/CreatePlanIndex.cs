/*
 * Turns the input properties of a create-site request into an execution plan of three commands. It
 * reads the title, URL, description, template and the nullable display and permission flags,
 * checks that the title and relative URL are present, and queues a load of the current web. It
 * then adds a read of quick-launch nodes, a lookup of the web template by title and the terminal
 * create command. The context passed to the constructor is shared by every command, so values
 * written to its plan data by one step are visible to the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    public class CreatePlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        /// <summary>
        /// Throws ArgumentException before building anything when the title or relative URL is null
        /// or empty; the description is not checked and may be passed on as null.
        /// </summary>
        public IExecutionPlan CreateSiteExecutionPlan()
        {
            var title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            var description = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);
            var relativeUrl = _inputProperties.GetPropertyStringValue(PropertyDefinitions.RelativeUrl.Name);
            var webTemplateTitle = _inputProperties.GetPropertyStringValue(PropertyDefinitions.WebTemplate.Name);
            // A missing or empty template falls back to the title "Team Site", so the lookup
            // command below always receives a non-empty title.
            if (string.IsNullOrEmpty(webTemplateTitle))
            {
                webTemplateTitle = "Team Site";
            }
            var inheritPermissions =
                ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.InheritPermissions.Name, _inputProperties);
            var displayOnParentQuickLaunch =
                ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.DisplayOnParentQuickLaunch.Name, _inputProperties);
            var displayOnParentTopLinkBar =
                ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.DisplayOnParentTopLinkBar.Name, _inputProperties);
            var useParentTopLinkBar =
                ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.UseParentTopLinkBar.Name, _inputProperties);
            var ignoreIfExists =
                ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.IgnoreIfExist.Name, _inputProperties);

            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Title.DisplayName));
            }
            if (string.IsNullOrEmpty(relativeUrl))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.RelativeUrl.DisplayName));
            }

            var plan = new SPExecutionPlan(_clientExecutionPlanContext);
            var readQuickLaunchNodesCommand = ReadCommands.GetSiteQuickLaunchNavigationNodesCommand(_clientExecutionPlanContext, false);
            var readWebTemplatesCommand = SPSiteTemplate.Plans.ReadCommands.GetWebTemplateByTitleCommand(_clientExecutionPlanContext, webTemplateTitle, true);
            var webRetrievals = PropertyRetrievals.GetWebRetrievalsForSiteCreation();
            // Load only queues the web and its creation retrievals on the client context; this
            // method never executes a query, so nothing is fetched here.
            _clientExecutionPlanContext.Context.ClientContext.Load(_clientExecutionPlanContext.Context.ClientContext.Web, webRetrievals);
            // Commands are added in run order: the quick-launch read is non-terminal, the template
            // lookup comes next, and the create command is last, with isTerminal true.
            plan.Commands.Add(readQuickLaunchNodesCommand);
            plan.Commands.Add(readWebTemplatesCommand);
            var createCommand = CreateCommands.CreateSiteCommand(_clientExecutionPlanContext, title, relativeUrl,
                    description, webTemplateTitle, inheritPermissions, displayOnParentQuickLaunch, displayOnParentTopLinkBar, useParentTopLinkBar, ignoreIfExists, true);
            plan.Commands.Add(createCommand);
            return plan;
        }
    }
}
