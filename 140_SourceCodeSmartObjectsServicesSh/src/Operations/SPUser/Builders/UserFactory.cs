/*
 * Describes the SharePoint user service object and prepares each call made against it.
 * UserServiceObjectBuilder adds the object's properties and takes its eight method definitions
 * from UserServiceObjectMethodBuilder. When a call runs, UserOperationContextBuilder creates a
 * UserOperationContext and attaches an execution plan found through an ExecutionPlanLocator for
 * ExecutionPlanType.User. UserExecutableObjectBuilder then wraps that context in a
 * UserExecutableObject. UserExecutionPlanBuilder picks a read or update plan by the lowercased
 * method name, so the names declared in the method builder must match its switch cases.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Builders
{
    /// <summary>
    /// Provides the user object's properties and methods to the base builder, which is given
    /// ManagementServiceObjectDefinitions.UserServiceObject as the object definition.
    /// </summary>
    class UserServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created once in the constructor and reused on every AddMethods call; each call to its
        /// Create returns a new list.
        /// </summary>
        private UserServiceObjectMethodBuilder _userServiceObjectMethodBuilder;

        internal UserServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger)
            : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.UserServiceObject)
        {
            _userServiceObjectMethodBuilder = new UserServiceObjectMethodBuilder();
        }

        /// <summary>
        /// Adds every property that the method definitions below use as an input or a return, plus
        /// UserIds, GroupIdLower and GroupTitle, which only some methods use.
        /// </summary>
        public override void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.InternalUserId);
            serviceObject.AddProperty(PropertyDefinitions.UserSmartObjectId);
            serviceObject.AddProperty(PropertyDefinitions.UserIds);
            serviceObject.AddProperty(PropertyDefinitions.UserEmailPlain);
            serviceObject.AddProperty(PropertyDefinitions.UserTitlePlain);
            serviceObject.AddProperty(PropertyDefinitions.LoginName);
            serviceObject.AddProperty(PropertyDefinitions.PrincipalType);

            serviceObject.AddProperty(PropertyDefinitions.GroupIdLower);
            // The IsSiteAdmin property is assembled by hand. Its name and display name come from
            // IsSiteAdmin, its .NET type comes from the SiteAdmin definition's SoType, and its
            // SoType is set explicitly to YesNo.
            var istSiteAdminPropertyDefinition = PropertyDefinitions.SiteAdmin;
            var isSiteAdminProperty = new Property(
                PropertyDefinitions.IsSiteAdmin.Name,
                istSiteAdminPropertyDefinition.SoType.GetNetType(),
                SoType.YesNo,
                new MetaData(PropertyDefinitions.IsSiteAdmin.DisplayName, string.Empty));

            serviceObject.AddProperty(isSiteAdminProperty);
            SourceCode.SmartObjects.Client.Converter.ChangeType(istSiteAdminPropertyDefinition, typeof(string), System.Globalization.CultureInfo.CurrentCulture);

            serviceObject.AddProperty(PropertyDefinitions.GroupTitle);
        }

        /// <summary>
        /// Takes the full list of method definitions from the method builder and adds them in a
        /// single call.
        /// </summary>
        public override void AddMethods(ServiceObject serviceObject)
        {
            var methodDefinitions = _userServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methodDefinitions);
        }
    }

    /// <summary>
    /// Each helper creates a named Method, sets its MethodType and a display label from Resources,
    /// and then declares its input and return properties.
    /// </summary>
    internal class UserServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        public IList<Method> Create()
        {
            // Methods are added in this order. Each string name, once lowercased, must match a
            // case in UserExecutionPlanBuilder.Create. For example, "GetUsersByIds" becomes
            // "getusersbyids"; a name with no matching case throws when the call runs.
            IList<Method> serviceObjectMethodDefinitions = new List<Method>()
            {
                CreateGetUsersMethod(),
                CreateGetUsersByIdsMethod(),
                CreateGetUserMethod(),
                CreateGetGroupsForUserMethod(),
                CreateRemoveUserFromGroupMethod(),
                CreateAddUserToGroupMethod(),
                CreateRemoveUsersFromGroupMethod(),
                CreateAddUsersToGroupMethod()
            };

            return serviceObjectMethodDefinitions;
        }

        #region support methods

        /// <summary>
        /// A List method whose inputs are all optional, so a caller can pass any combination or
        /// none. This definition only declares the filters; the plan from GetUsersExecutionPlan
        /// receives the inputs that were supplied.
        /// </summary>
        private Method CreateGetUsersMethod()
        {
            var method = new Method("GetUsers")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.label_GetUsers
                }
            };

            method.AddInputProperty(PropertyDefinitions.LoginName, required: false);
            method.AddInputProperty(PropertyDefinitions.UserSmartObjectId, required: false);
            method.AddInputProperty(PropertyDefinitions.UserEmailPlain, required: false);
            method.AddInputProperty(PropertyDefinitions.UserTitlePlain, required: false);
            method.AddInputProperty(PropertyDefinitions.PrincipalType, required: false);
            method.AddInputProperty(PropertyDefinitions.IsSiteAdmin, required: false);

            method.AddReturnProperty(PropertyDefinitions.InternalUserId);
            method.AddReturnProperty(PropertyDefinitions.UserSmartObjectId);
            method.AddReturnProperty(PropertyDefinitions.LoginName);
            method.AddReturnProperty(PropertyDefinitions.UserEmailPlain);
            method.AddReturnProperty(PropertyDefinitions.UserTitlePlain);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.IsSiteAdmin);

            return method;
        }

        /// <summary>
        /// Requires UserIds and returns only login name and email, a smaller result than GetUsers.
        /// </summary>
        private Method CreateGetUsersByIdsMethod()
        {
            var method = new Method("GetUsersByIds")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.label_GetUsersByIds                    
                }
            };

            method.AddInputProperty(PropertyDefinitions.UserIds, required: true);

            method.AddReturnProperty(PropertyDefinitions.LoginName);
            method.AddReturnProperty(PropertyDefinitions.UserEmailPlain);

            return method;
        }

        /// <summary>
        /// A Read method for a single user selected by the required LoginName. It returns the same
        /// seven fields as GetUsers.
        /// </summary>
        private Method CreateGetUserMethod()
        {
            var method = new Method("GetUser")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Resources.label_GetUser                 
                }
            };

            method.AddInputProperty(PropertyDefinitions.LoginName, required: true);

            method.AddReturnProperty(PropertyDefinitions.UserSmartObjectId);
            method.AddReturnProperty(PropertyDefinitions.LoginName);
            method.AddReturnProperty(PropertyDefinitions.InternalUserId);
            method.AddReturnProperty(PropertyDefinitions.UserEmailPlain);
            method.AddReturnProperty(PropertyDefinitions.UserTitlePlain);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.IsSiteAdmin);

            return method;
        }

        /// <summary>
        /// Lists the groups of the user named by the required LoginName, returning each group's
        /// GroupIdLower and GroupTitle.
        /// </summary>
        private Method CreateGetGroupsForUserMethod()
        {
            var method = new Method("GetGroupsForUser")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.label_GetGroupsForUser        
                }
            };

            method.AddInputProperty(PropertyDefinitions.LoginName, required: true);

            method.AddReturnProperty(PropertyDefinitions.GroupIdLower);
            method.AddReturnProperty(PropertyDefinitions.GroupTitle);

            return method;
        }

        /// <summary>
        /// A Delete method with two required inputs, the group id and the login name, and no return
        /// properties.
        /// </summary>
        private Method CreateRemoveUserFromGroupMethod()
        {
            var method = new Method("RemoveUserFromGroup")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = Resources.label_RemoveUserFromGroup     
                }
            };

            method.AddInputProperty(PropertyDefinitions.GroupIdLower, required: true);
            method.AddInputProperty(PropertyDefinitions.LoginName, required: true);

            return method;
        }

        /// <summary>
        /// A Create method. Unlike AddUsersToGroup, it declares return properties: the same seven
        /// user fields that GetUser returns.
        /// </summary>
        private Method CreateAddUserToGroupMethod()
        {
            var method = new Method("AddUserToGroup")
            {
                Type = MethodType.Create,
                MetaData =
                {
                    DisplayName = Resources.label_AddUserToGroup 
                }
            };

            method.AddInputProperty(PropertyDefinitions.GroupIdLower, required: true);
            method.AddInputProperty(PropertyDefinitions.LoginName, required: true);

            method.AddReturnProperty(PropertyDefinitions.UserSmartObjectId);
            method.AddReturnProperty(PropertyDefinitions.InternalUserId);
            method.AddReturnProperty(PropertyDefinitions.LoginName);
            method.AddReturnProperty(PropertyDefinitions.UserEmailPlain);
            method.AddReturnProperty(PropertyDefinitions.UserTitlePlain);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.IsSiteAdmin);

            return method;
        }

        /// <summary>
        /// Declares the same inputs as RemoveUserFromGroup, and neither method has returns. They
        /// differ only in name and label, and the plan builder sends each name to a different
        /// UpdatePlanIndex plan.
        /// </summary>
        private Method CreateRemoveUsersFromGroupMethod()
        {
            var method = new Method("RemoveUsersFromGroup")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = Resources.label_RemoveUsersFromGroup    
                }
            };

            method.AddInputProperty(PropertyDefinitions.GroupIdLower, required: true);
            method.AddInputProperty(PropertyDefinitions.LoginName, required: true);

            return method;
        }

        /// <summary>
        /// Same inputs as AddUserToGroup but with no return properties, so callers get no user
        /// fields back.
        /// </summary>
        private Method CreateAddUsersToGroupMethod()
        {
            var method = new Method("AddUsersToGroup")
            {
                Type = MethodType.Create,
                MetaData =
                {
                    DisplayName = Resources.label_AddUsersToGroup
                }
            };

            method.AddInputProperty(PropertyDefinitions.GroupIdLower, required: true);
            method.AddInputProperty(PropertyDefinitions.LoginName, required: true);

            return method;
        }

        #endregion
    }

    /// <summary>
    /// Produces one UserExecutableObject around the operation context supplied to the base
    /// constructor.
    /// </summary>
    class UserExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        /// <summary>
        /// Null until Create runs; each call to Create replaces it with a new one-item list.
        /// </summary>
        public IList<IExecutableObject> Result { get; private set; }

        public UserExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo)
        {
        }

        public IExecutableObject Create()
        {
            var executableObject = new UserExecutableObject(OperationContext);

            Result = new List<IExecutableObject> { executableObject };

            return executableObject;
        }
    }

    public class UserOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        /// <summary>
        /// Null until Create runs; each call to Create replaces it with a list that holds only the
        /// new context.
        /// </summary>
        public IList<IOperationContext> Result { get; private set; }

        public UserOperationContextBuilder(
                ILogger logger,
                IServiceMarshalling serviceMarshalling,
                ISecurityManager securityManager,
                ServiceAssemblyBase serviceAssemblyBase)
                : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        /// <summary>
        /// Builds the per-call context from the input properties, return properties, parameters,
        /// logger, context, method and service assembly held by the base builder, then attaches a
        /// plan.
        /// </summary>
        public IOperationContext Create()
        {
            var operationContext = new UserOperationContext(
                InputProperties,
                ReturnProperties,
                Parameters,
                Logger,
                Context,
                Method,
                ServiceAssemblyBase
            );

            // The method name is read from the context just built, and the locator gets the same
            // input properties and parameters, so the plan is chosen for the method being
            // executed.
            var executionPlanLocator = new Locators.ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger), operationContext.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);

            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.User);

            // The plan is set before the context is stored in Result and returned, so any holder
            // of this context sees it with its plan already attached.
            operationContext.ExecutionPlan = executionPlan;

            Result = new List<IOperationContext> { operationContext };

            return operationContext;
        }
    }

    /// <summary>
    /// Maps a user method name to the execution plan that carries it out, using the client plan
    /// context and the input properties passed through its constructor.
    /// </summary>
    class UserExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal UserExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }

        public IExecutionPlan Create()
        {
            // ToLowerInvariant makes the match case-insensitive and independent of culture, so
            // "GetUser" and "GETUSER" both reach "getuser". A null MethodName throws
            // NullReferenceException here.
            switch (MethodName.ToLowerInvariant())
            {
                // The four read methods each create a new ReadPlanIndex from the client context
                // and inputs, then take the plan for that method.
                case "getuser":
                    return (new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)).GetUserByLoginNameExecutionPlan();

                case "getusers":
                    return (new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)).GetUsersExecutionPlan();

                case "getusersbyids":
                    return (new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)).GetUsersByIdsExecutionPlan();

                case "getgroupsforuser":
                    return (new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)).GetGroupsForUserExecutionPlan();

                // The four methods that change group membership go through a new UpdatePlanIndex.
                // The singular and plural variants use separate plan methods.
                case "adduserstogroup":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).AddUsersToGroupExecutionPlan();

                case "addusertogroup":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).AddUserToGroupExecutionPlan();

                case "removeusersfromgroup":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RemoveUsersFromGroupExeuctionPlan();

                case "removeuserfromgroup":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RemoveUserFromGroupExecutionPlan();

                // Any other name, including a declared method whose name has no matching case,
                // fails with ArgumentException. The message is formatted with the name as given,
                // not lowercased.
                default:
                    throw new System.ArgumentException(
                        string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
