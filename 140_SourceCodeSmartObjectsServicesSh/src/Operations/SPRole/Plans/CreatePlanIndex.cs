/*
 * Turns the input properties of a create-role request into an execution plan holding a single
 * command. It reads the name, description, base permissions and order, and rejects the request
 * when a required value is missing. It then lets CreateCommands store those values in the shared
 * context, which the plan and its command both hold.
 */
using SourceCode.SharePoint15.Client;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.Microsoft;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public class CreatePlanIndex
    {
        IList<Property> _inputProperties;
        ClientExecutionPlanContext _clientExecutionPlanContext;

        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        #region Create Plan of Execution

        public IExecutionPlan CreateRoleExecutionPlan()
        {
            string roleName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            string description = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);
            string basePermissions = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Basepermission.Name);
            // An order that is not supplied defaults to 0.
            int order = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.Order.Name, _inputProperties, 0);

            // Only the name and base permissions are required, so an empty description is passed
            // through unchanged.
            if (string.IsNullOrEmpty(roleName))
            {
                throw new System.ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Name));
            }

            if (string.IsNullOrEmpty(basePermissions))
            {
                throw new System.ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Basepermission));
            }

            // Order is formatted with the invariant culture, so 12 becomes "12" on every server
            // locale. The terminal flag is true because this is the plan's only command.
            SPClientCommand createCommand = CreateCommands.CreateRoleCommand(_clientExecutionPlanContext, roleName, description, order.ToString(System.Globalization.CultureInfo.InvariantCulture), basePermissions, true);

            // The plan wraps the same context that already holds the role values written by the
            // command builder.
            SPExecutionPlan retVal = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { createCommand }
            };

            return retVal;
        }

        #endregion
    }
}
