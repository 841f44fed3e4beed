/*
 * Turns a role read request's input properties into an SPExecutionPlan that holds a single
 * terminal command from ReadCommands. The constructor only stores the context and the properties.
 * Each plan method then sets RoleRetrievals on the shared PlanData before it builds the command.
 * Because the command factories keep an existing RoleRetrievals, the value set here is the one the
 * command uses.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public class ReadPlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        public IExecutionPlan GetRolesExecutionPlan()
        {
            var queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();

            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // This overwrites any earlier value, so a list read returns only each role's Id and
            // Name.
            planData.RoleRetrievals = new Expression<Func<RoleDefinition, object>>[]
            {
                role => role.Id,
                role => role.Name
            };

            var commandQuery =
                ReadCommands.GetRolesCommand(
                    clientExecutionPlanContext: _clientExecutionPlanContext,
                    queryFields: queryFields,
                    isTerminal: true);
            plan.Commands.Add(commandQuery);

            plan.ClientExecutionPlanContext = _clientExecutionPlanContext;

            return plan;
        }

        public IExecutionPlan GetRoleByNameExecutionPlan()
        {
            var inputIdProperty =
                _inputProperties.GetPropertyByName(PropertyDefinitions.Name.Name);

            // A missing property or a null value stops the plan with an ArgumentException whose
            // message is the property name, and this happens before any PlanData is changed.
            if(inputIdProperty == null || inputIdProperty.Value == null)
            {
                throw new ArgumentException(PropertyDefinitions.Name.Name);
            }

            var roleName =
                inputIdProperty.Value.ToString();

            //Set a default attributes.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            // The assignment is unconditional, so this default replaces whatever RoleRetrievals an
            // earlier plan left on the shared context, and GetRoleByNameCommand's absent-check
            // then leaves it as it is.
            planData.RoleRetrievals = PropertyRetrievals.GetRoleRetrievals();

            var commandQuery =
                ReadCommands.GetRoleByNameCommand(
                    clientExecutionPlanContext: _clientExecutionPlanContext,
                    roleName: roleName,
                    isTerminal: true);

            // The collection initializer adds the command to the plan's existing Commands list
            // instead of replacing that list.
            var plan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { commandQuery }
            };

            return plan;
        }
    }
}
