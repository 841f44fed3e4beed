/*
 * Turns the input properties of a create-group request into an execution plan that holds exactly
 * one command. The title is required and is checked before any plan or command is built. The
 * description is passed on as read, even when it is empty or null. The context given to the
 * constructor is shared by the plan and its command, so the title, description and retrievals that
 * CreateCommands stores in plan data all land on that context.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SharePoint15.Client;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using System;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    public class CreatePlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        public IExecutionPlan CreateGroupExecutionPlan()
        {
            string title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            string description = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);

            // A null or empty title throws ArgumentException naming the Title property, so no plan
            // is returned.
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Title.Name));
            }

            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // True marks the create as the terminal command, since it is the only command in the
            // plan.
            SPClientCommand createGroupCommand = CreateCommands.CreateGroupCommand(_clientExecutionPlanContext, title, description, true);
            executionPlan.Commands.Add(createGroupCommand);

            return executionPlan;
        }
    }
}
