/*
 * Describes the role service object: the base class is constructed with the role definition,
 * AddProperties registers seven role properties on a given service object, and AddMethods takes
 * its methods from a method builder created with this builder.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders
{
    class RoleServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created once in the constructor and reused on each AddMethods call.
        /// </summary>
        private RoleServiceObjectMethodBuilder _roleServiceObjectMethodBuilder;

        internal RoleServiceObjectBuilder(IOperationContext executionContext,
            Configuration serviceSettings, ILogger logger)
            : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.RoleServiceObject)
        {
            _roleServiceObjectMethodBuilder = new RoleServiceObjectMethodBuilder();
        }

        /// <summary>
        /// The user name and group id registered here are the inputs that the membership plans in
        /// UpdatePlanIndex read and check.
        /// </summary>
        public override void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.Name);
            serviceObject.AddProperty(PropertyDefinitions.Description);
            serviceObject.AddProperty(PropertyDefinitions.Basepermission);
            serviceObject.AddProperty(PropertyDefinitions.Permission);
            serviceObject.AddProperty(PropertyDefinitions.Order);
            serviceObject.AddProperty(PropertyDefinitions.UserName);
            serviceObject.AddProperty(PropertyDefinitions.GroupId);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            // Method definitions come wholly from the method builder, so a method is added or
            // changed there rather than here.
            var roleServiceObjectMethods = _roleServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(roleServiceObjectMethods);
        }
    }
}
