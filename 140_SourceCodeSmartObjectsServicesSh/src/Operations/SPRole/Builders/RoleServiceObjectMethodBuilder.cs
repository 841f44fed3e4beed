/*
 * Describes the ten role SmartObject methods. Each private factory makes a Method with a name, a
 * MethodType and a display label from resources, then adds input properties taken from
 * PropertyDefinitions (some passed with a true flag) and, for some methods, return properties.
 * Create calls every factory on each call, so each caller gets new Method objects in a fixed
 * order. RoleExecutionPlanBuilder lowercases these method names to choose an execution plan, so
 * the names here and the cases there have to match.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders
{
    using System.Collections.Generic;

    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;

    internal class RoleServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        public IList<Method> Create()
        {
            // The order of this list is the order of the returned methods. A method added here
            // also needs a matching case in RoleExecutionPlanBuilder, or running it ends in that
            // builder's ArgumentException.
            var methodCollection = new List<Method>
            {
                CreateCreateRoleMethod(),
                CreateDeleteRoleMethod(),
                CreateDeleteRolePermissionMethod(),
                CreateGetRolesMethod(),
                CreateGetRoleMethod(),
                CreateAddUserToRoleMethod(),
                CreateAddGroupToRoleMethod(),
                CreateRemoveUserFromRoleMethod(),
                CreateRemoveGroupFromRoleMethod(),
                CreateUpdateRoleMethod()
            };

            return methodCollection;
        }

        private Method CreateCreateRoleMethod()
        {
            // MetaData is filled by a nested object initializer, so DisplayName is set on the
            // MetaData instance the Method already holds rather than on a new one.
            var method = new Method("CreateRole")
            {
                Type = MethodType.Create,
                MetaData = { DisplayName = Properties.Resources.label_CreateRole }
            };
            // CreateRole is the only method that passes Basepermission with the true flag;
            // UpdateRole adds it without the flag.
            method.AddInputProperty(PropertyDefinitions.Name, true);
            method.AddInputProperty(PropertyDefinitions.Basepermission, true);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.Order);
            // These four returns match those of GetRole and GetRoles, so a created role comes back
            // in the same shape as a read one.
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Basepermission);
            method.AddReturnProperty(PropertyDefinitions.Order);

            return method;
        }

        private Method CreateDeleteRoleMethod()
        {
            var method = new Method("DeleteRole")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Properties.Resources.label_DeleteRole }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            // Even though this is a delete, it declares the full set of four role returns, while
            // DeleteRolePermission declares none.
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Basepermission);
            method.AddReturnProperty(PropertyDefinitions.Order);

            return method;
        }

        private Method CreateDeleteRolePermissionMethod()
        {
            // DeleteRolePermission has the same MethodType.Delete as DeleteRole;
            // RoleExecutionPlanBuilder tells the two apart only by name and maps them to different
            // DeletePlanIndex plans.
            var method = new Method("DeleteRolePermission")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Properties.Resources.label_DeleteRolePermission }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            method.AddInputProperty(PropertyDefinitions.Permission, true);

            return method;
        }

        private Method CreateGetRolesMethod()
        {
            var method = new Method("GetRoles")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Properties.Resources.label_GetRoles }
            };
            // None of these list filters carry the true flag, and Basepermission is returned but
            // not accepted as an input.
            method.AddInputProperty(PropertyDefinitions.Name);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.Order);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Basepermission);
            method.AddReturnProperty(PropertyDefinitions.Order);

            return method;
        }

        private Method CreateGetRoleMethod()
        {
            // This Read method takes Name alone; RoleExecutionPlanBuilder maps it to
            // GetRoleByNameExecutionPlan.
            var method = new Method("GetRole")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Properties.Resources.label_GetRole }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Basepermission);
            method.AddReturnProperty(PropertyDefinitions.Order);

            return method;
        }
        
        private Method CreateAddUserToRoleMethod()
        {
            // Like the other three Execute methods in this class, this declares inputs only and no
            // return properties.
            var method = new Method("AddUserToRole")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Properties.Resources.label_AddUserToRole }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            method.AddInputProperty(PropertyDefinitions.UserName, true);

            return method;
        }

        private Method CreateAddGroupToRoleMethod()
        {
            var method = new Method("AddGroupToRole")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Properties.Resources.label_AddGroupToRole }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            // The group methods identify the member by GroupId, while the user methods use
            // UserName.
            method.AddInputProperty(PropertyDefinitions.GroupId, true);

            return method;
        }

        private Method CreateRemoveUserFromRoleMethod()
        {
            // Inputs are the same as AddUserToRole; only the name and label differ, and the plan
            // builder sends it to RemoveUserFromRoleExecutionPlan.
            var method = new Method("RemoveUserFromRole")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Properties.Resources.label_RemoveUserFromRole }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            method.AddInputProperty(PropertyDefinitions.UserName, true);

            return method;
        }

        private Method CreateRemoveGroupFromRoleMethod()
        {
            var method = new Method("RemoveGroupFromRole")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Properties.Resources.label_RemoveGroupFromRole }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            method.AddInputProperty(PropertyDefinitions.GroupId, true);

            return method;
        }
        
        private Method CreateUpdateRoleMethod()
        {
            var method = new Method("UpdateRole")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Properties.Resources.label_UpdateRole }
            };
            method.AddInputProperty(PropertyDefinitions.Name, true);
            // Here only Name carries the true flag, so Basepermission, Description and Order are
            // added the same way as the filters in GetRoles.
            method.AddInputProperty(PropertyDefinitions.Basepermission);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.Order);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Basepermission);
            method.AddReturnProperty(PropertyDefinitions.Order);

            return method;
        }
    }
}
