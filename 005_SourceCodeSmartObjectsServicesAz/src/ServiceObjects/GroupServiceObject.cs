/*
 * Exposes Azure AD groups as a SmartObject service object, with a schema of group properties and
 * six methods. DescribeSchema declares the properties and the inputs and returns of each method.
 * At run time Execute turns the name of the called method into a GroupMethods value and sends it
 * to one handler. Each handler reads its inputs from the executing ServiceObject and passes them
 * to AzureAadConnector. AddRow and AddRows fill a DataTable from Graph Group objects, using the
 * same property-name constants that the schema declares.
 */
using Microsoft.Graph;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects
{
    public class GroupServiceObject : ServiceObjectBase
    {
        #region Constants

        /// <summary>
        /// These names are the keys for schema properties, for input reads and for DataTable
        /// columns, so renaming one changes all three at once.
        /// </summary>
        const string _description = "Description";
        const string _displayName = "DisplayName";
        const string _mail = "Mail";
        const string _mailEnabled = "MailEnabled";
        const string _mailNickname = "MailNickname";
        const string _objectId = "ObjectId";
        const string _objectType = "ObjectType";
        const string _securityEnabled = "SecurityEnabled";
        const string _userAccount = "UserAccount";

        #endregion Constants

        #region Constructors

        public GroupServiceObject(AzureAadConnector azureAadConnector)
            : base(azureAadConnector)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Copies one Graph group into a new row and appends it to the table; the table must
        /// already have a column for each name written here.
        /// </summary>
        public static void AddRow(DataTable dataTable, Microsoft.Graph.Group group)
        {
            // A null group adds no row, so a null item inside a list is skipped without error.
            if (group == null)
                return;

            var dataRow = dataTable.NewRow();

            dataRow.SetValue(_objectId, group.Id);
            // Holds the runtime class name of the object, for example "Group" for a plain
            // Microsoft.Graph.Group instance.
            dataRow.SetValue(_objectType, group.GetType().Name);
            dataRow.SetValue(_description, group.Description);
            dataRow.SetValue(_displayName, group.DisplayName);
            dataRow.SetValue(_mail, group.Mail);
            dataRow.SetValue(_mailEnabled, group.MailEnabled);
            dataRow.SetValue(_mailNickname, group.MailNickname);
            dataRow.SetValue(_securityEnabled, group.SecurityEnabled);

            dataTable.Rows.Add(dataRow);
        }

        public static void AddRows(DataTable dataTable, IEnumerable<Microsoft.Graph.Group> groups)
        {
            // A null sequence leaves the table as it was.
            if (groups == null)
                return;

            foreach (var group in groups)
                AddRow(dataTable, group);
        }

        /// <summary>
        /// Builds the service object definition: nine properties, then one block per method, where
        /// WithInput(true, ...) marks required inputs and WithInput(false, ...) optional ones.
        /// </summary>
        public static ServiceObject DescribeSchema()
        {
            // UserAccount is declared as a property but appears only as the required input of
            // GetGroupsForUser and is never returned.
            var service = new ServiceObjectBuilder<GroupMethods>("Group", Resources.GroupSvcObj_DisplayName)
                .WithServiceType("Group")
                .WithProperty(_description, SoType.Text, Resources.GroupSvcObj_Description_DisplayName)
                .WithProperty(_displayName, SoType.Text, Resources.GroupSvcObj_DisplayName_DisplayName)
                .WithProperty(_mail, SoType.Text, Resources.GroupSvcObj_Mail_DisplayName)
                .WithProperty(_mailEnabled, SoType.YesNo, Resources.GroupSvcObj_MailEnabled_DisplayName)
                .WithProperty(_mailNickname, SoType.Text, Resources.GroupSvcObj_MailNickname_DisplayName)
                .WithProperty(_objectId, SoType.Text, Resources.GroupSvcObj_ObjectId_DisplayName)
                .WithProperty(_objectType, SoType.Text, Resources.GroupSvcObj_ObjectType_DisplayName)
                .WithProperty(_securityEnabled, SoType.YesNo, Resources.GroupSvcObj_SecurityEnabled_DisplayName)
                .WithProperty(_userAccount, SoType.Text, Resources.GroupSvcObj_UserAccount_DisplayName)

                .WithMethodBuilder(GroupMethods.Create, MethodType.Execute, Resources.GroupSvcObj_Create_DisplayName)
                    .WithInput(true, _displayName, _mailNickname)
                    .WithInput(false, _description)
                    .WithReturn(_objectId)
                .EndMethod()

                .WithMethodBuilder(GroupMethods.Get, MethodType.Read, Resources.GroupSvcObj_Get_DisplayName)
                    .WithInput(true, _objectId)
                    .WithReturn(_description, _displayName)
                    .WithReturn(_mail, _mailEnabled, _mailNickname, _objectId)
                    .WithReturn(_securityEnabled)
                .EndMethod()

                .WithMethodBuilder(GroupMethods.Update, MethodType.Update, Resources.GroupSvcObj_Update_DisplayName)
                    .WithInput(true, _objectId)
                    .WithInput(false, _displayName, _mailNickname, _description)
                .EndMethod()

                .WithMethodBuilder(GroupMethods.Delete, MethodType.Delete, Resources.GroupSvcObj_Delete_DisplayName)
                    .WithInput(true, _objectId)
                .EndMethod()

                .WithMethodBuilder(GroupMethods.GetList, MethodType.List, Resources.GroupSvcObj_GetList_DisplayName)
                    .WithInput(false, _displayName, _mail, _objectId, _securityEnabled)
                    .WithReturn(_description, _displayName)
                    .WithReturn(_mail, _mailEnabled, _mailNickname, _objectId)
                    .WithReturn(_securityEnabled)
                .EndMethod()

                .WithMethodBuilder(GroupMethods.GetGroupsForUser, MethodType.List, Resources.GroupSvcObj_GetGroupsForUser_DisplayName)
                    .WithInput(true, _userAccount)
                    .WithReturn(_description, _displayName)
                    .WithReturn(_mail, _mailEnabled, _mailNickname, _objectId)
                    .WithReturn(_securityEnabled)
                .EndMethod()

                .Service;
            return service;
        }

        public DataTable Create()
        {
            // The group starts empty and receives whatever simple property values the caller
            // supplied.
            var group = ConvertServiceObjectToGroup();

            // These two flags are set after the merge, so they override any caller values: every
            // group created here is a security group and is not mail-enabled.
            group.MailEnabled = false;
            group.SecurityEnabled = true;

            return AzureAadConnector.CreateGroup(group);
        }

        public void Delete()
        {
            var objectId = ServiceObject.GetString(_objectId);
            AzureAadConnector.DeleteGroup(objectId);
        }

        public override DataTable Execute()
        {
            DataTable result = null;

            // GetMethod parses the method name into the enum, so a name that is not a GroupMethods
            // member throws before any case is reached.
            switch (GetMethod<GroupMethods>())
            {
                case GroupMethods.Get:
                    result = Get();
                    break;

                case GroupMethods.GetList:
                    result = GetList();
                    break;

                case GroupMethods.Create:
                    result = Create();
                    break;

                case GroupMethods.Update:
                    result = Update();
                    break;

                case GroupMethods.Delete:
                    // Delete returns nothing, so result stays null for this method.
                    Delete();
                    break;

                case GroupMethods.GetGroupsForUser:
                    result = GetGroupsForUser();
                    break;
            }

            // Also null for any enum value that has no case above.
            return result;
        }

        public DataTable Get()
        {
            var objectId = ServiceObject.GetString(_objectId);
            return AzureAadConnector.GetGroupByObjectId(objectId);
        }

        public DataTable GetGroupsForUser()
        {
            // Convert.ToString turns a null input value into an empty string rather than null.
            var upnFromServiceInstance = System.Convert.ToString(ServiceObject.GetInputValue(_userAccount, true));
            return AzureAadConnector.GetGroupByUser(upnFromServiceInstance);
        }

        public DataTable GetList()
        {
            // 1. GET ORIGINAL FILTER (NATIVE)
            var filter = ServiceObject.BuildFilterGenerator<Microsoft.Graph.Group>();

            // 2. GET CUSTOM FILTER
            if (string.IsNullOrEmpty(filter) && AzureAadConnector.FilterAAD)
            {
                filter = ServiceObject.BuildFilterGeneratorFromFilter<Microsoft.Graph.Group>(filter);
            }

            return AzureAadConnector.GetGroups(filter);
        }

        public DataTable Update()
        {
            var objectId = ServiceObject.GetString(_objectId);
            // An empty ObjectId skips this check, while a non-empty value that is not a GUID is
            // rejected with the property name given as the parameter name.
            if (!string.IsNullOrEmpty(objectId) && !Common.IsValidGuid(objectId))
                throw new ArgumentException(string.Format(Resources.Error_InvalidGuid, objectId), _objectId);

            // The current group is loaded first so that properties the caller leaves out keep
            // their stored values after the merge.
            var group = AzureAadConnector.Get<Microsoft.Graph.Group>(objectId);
            var updatedGroup = MergeServiceObjectWithGroup(group);
            return AzureAadConnector.UpdateGroup(updatedGroup);
        }

        /// <summary>
        /// Used by Create, which needs a new Group built only from the inputs.
        /// </summary>
        internal Microsoft.Graph.Group ConvertServiceObjectToGroup()
        {
            var group = new Microsoft.Graph.Group();
            MergeServiceObjectWithGroup(group);
            return group;
        }

        /// <summary>
        /// Changes the group passed in and returns that same instance, so Update sends the loaded
        /// object with the input values merged in.
        /// </summary>
        internal Microsoft.Graph.Group MergeServiceObjectWithGroup(Microsoft.Graph.Group group)
        {
            ServiceObject.SetSimpleProperties(group);
            return group;
        }

        #endregion Methods
    }
}
