/*
 * Builds the schema of one SmartObject service object for SharePoint groups and adds it to the
 * given service instance. DescribeSchema creates the object, adds its three text properties and
 * then four list methods, and only after that registers it on Service.ServiceObjects. Every method
 * gets the same two required inputs and the same three return properties through
 * GetGroupMethodProperties, so the four methods differ only in name and display name. The property
 * names declared here are the column names that the execution Groups class fills in its result
 * tables.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Exceptions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePointFunctions.Definition
{
    class Groups
    {
        internal void DescribeSchema(ServiceInstance Service)
        {
            ServiceObject so = new ServiceObject();

            //main service object information
            so.Active = true;
            so.Name = "SharePoint Groups";
            so.MetaData.DisplayName = "SharePoint Groups";

            // Adds the Email, FQDN and Name properties that each method below names as its return
            // properties.
            DescribeProperties(so);

            DescribeGetUsersInGroup(so);
            DescribeGetUsersInGroups(so);
            DescribeGetUsersInGroupWithLabels(so);
            DescribeGetUsersInGroupsWithLabels(so);

            Service.ServiceObjects.Add(so);
        }

        internal void DescribeProperties(ServiceObject serviceObject)
        {
            Property property;

            property = new Property();
            property.Name = "Email";
            property.MetaData.DisplayName = "Email";
            property.SoType = SoType.Text;
            property.Type = "System.String";
            serviceObject.Properties.Add(property);

            property = new Property();
            property.Name = "FQDN";
            property.MetaData.DisplayName = "FQDN";
            property.SoType = SoType.Text;
            property.Type = "System.String";
            serviceObject.Properties.Add(property);

            property = new Property();
            property.Name = "Name";
            property.MetaData.DisplayName = "Name";
            property.SoType = SoType.Text;
            property.Type = "System.String";
            serviceObject.Properties.Add(property);
        }

        internal void DescribeGetUsersInGroup(ServiceObject serviceObject)
        {
            Method method = new Method("GetUsersInGroup");
            // List type means the method returns a set of rows, one per user, like the DataTable
            // that the execution side builds.
            method.Type = MethodType.List;
            method.MetaData.DisplayName = "Get Users In Group";

            GetGroupMethodProperties(method);

            serviceObject.Methods.Add(method);
        }
        internal void DescribeGetUsersInGroupWithLabels(ServiceObject serviceObject)
        {
            Method method = new Method("GetUsersInGroupWithLabels");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = "Get Users In Group with K2 Labels";

            GetGroupMethodProperties(method);

            serviceObject.Methods.Add(method);
        }
        internal void DescribeGetUsersInGroups(ServiceObject serviceObject)
        {
            // For this plural method the GroupName parameter carries an XML string of Groups/Group
            // elements with Name attributes, which the execution side parses; the schema still
            // declares it as plain text.
            Method method = new Method("GetUsersInGroups");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = "Get Users In Groups";

            GetGroupMethodProperties(method);

            serviceObject.Methods.Add(method);
        }

        internal void DescribeGetUsersInGroupsWithLabels(ServiceObject serviceObject)
        {
            Method method = new Method("GetUsersInGroupsWithLabels");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = "Get Users In Groups with K2 Labels";

            GetGroupMethodProperties(method);

            serviceObject.Methods.Add(method);
        }

        /// <summary>
        /// Adds the SharePointSiteURL and GroupName inputs, marks both as required, and names
        /// Email, FQDN and Name as returned; the return names match the properties added by
        /// DescribeProperties.
        /// </summary>
        private static void GetGroupMethodProperties(Method method)
        {
            MethodParameter inputParameter = new MethodParameter();
            inputParameter.Name = "SharePointSiteURL";
            inputParameter.MetaData.DisplayName = "SharePoint Site URL";
            inputParameter.SoType = SoType.Text;
            inputParameter.Type = "System.String";
            method.MethodParameters.Add(inputParameter);

            inputParameter = new MethodParameter();
            inputParameter.Name = "GroupName";
            inputParameter.MetaData.DisplayName = "Group Name";
            inputParameter.SoType = SoType.Text;
            inputParameter.Type = "System.String";
            method.MethodParameters.Add(inputParameter);

            // Required entries refer to the parameter names above by string, so renaming a
            // parameter means changing it in both places.
            method.Validation.RequiredProperties.Add("SharePointSiteURL");
            method.Validation.RequiredProperties.Add("GroupName");

            method.ReturnProperties.Add("Email");
            method.ReturnProperties.Add("FQDN");
            method.ReturnProperties.Add("Name");
        }
    }
}
