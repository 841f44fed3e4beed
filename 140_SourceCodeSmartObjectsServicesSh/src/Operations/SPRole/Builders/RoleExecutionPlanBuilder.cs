namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders
{
    using System;
    using System.Collections.Generic;

    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;
    using SourceCode.SharePoint15.Client;
    using Plans;
    
    using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;

    /// <summary>
    ///   A builder class to create a role based <see cref="IExecutionPlan" />.
    /// </summary>
    internal class RoleExecutionPlanBuilder : ExecutionPlanBuilderBase,
                                              IExecutionPlanBuilder<IExecutionPlan>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="RoleExecutionPlanBuilder" /> class.
        /// </summary>
        /// <param name="clientExecutionPlanContext"> A valid <see cref="IClientExecutionPlanContext" /> reference. </param>
        /// <param name="methodName"> The name of the operation to execute. </param>
        /// <param name="inputProperties"> The input properties required by the operation to execute. </param>
        /// <param name="parameters"> The method parameters. </param>
        internal RoleExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
            // Nothing to do here.
        }

        /// <summary>
        ///   Creates a new role based <see cref="IExecutionPlan" /> instance,
        /// </summary>
        /// <returns> A <see cref="IExecutionPlan" /> instance. </returns>
        /// <exception cref="System.ArgumentException"> Thrown if an invalid method is requested for execution. </exception>
        public IExecutionPlan Create()
        {
            // The match ignores case, so "GetRole" and "getrole" pick the same plan.
            switch (MethodName.ToLowerInvariant())
            {
                case "getrole":
                    // Reads go through ReadPlanIndex; membership changes and updates go through
                    // UpdatePlanIndex.
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)
                           .GetRoleByNameExecutionPlan();

                case "getroles":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)
                           .GetRolesExecutionPlan();

                // User and group membership changes are planned as updates, although the methods
                // are declared with the Execute type.
                case "addusertorole":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .AddUserToRoleExecutionPlan();

                case "addgrouptorole":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .AddGroupToRoleExecutionPlan();
                
                case "createrole":
                    return new CreatePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .CreateRoleExecutionPlan();


                case "updaterole":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .UpdateRoleExecutionPlan();

                case "removeuserfromrole":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .RemoveUserFromRoleExecutionPlan();

                case "removegroupfromrole":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .RemoveGroupFromRoleExecutionPlan();

                case "deleterole":
                    return new DeletePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .DeleteRolePlanIndex();

                case "deleterolepermission":
                    return new DeletePlanIndex(ClientExecutionPlanContext, InputProperties)
                           .DeleteRolePermissionPlanIndex();

                // Any method name not listed here, including a new one added only to the method
                // builder, ends up here.
                default:
                    throw new ArgumentException(
                        string.Format(Properties.Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
