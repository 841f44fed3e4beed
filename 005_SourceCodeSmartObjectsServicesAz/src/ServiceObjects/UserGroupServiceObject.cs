/*
 * Defines a service object that adds users to groups and removes them, built on the
 * UserGroupMethod enum. DescribeSchema declares two text properties and two methods, and both
 * methods require both properties. Execute parses the called method name and runs the matching
 * handler. Each handler reads both values as strings and passes them to AzureAadConnector, which
 * does the work. No method returns data.
 */
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Data;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects
{
    public class UserGroupServiceObject : ServiceObjectBase
    {
        #region Constants

        /// <summary>
        /// Both values are read as single strings; any splitting into several IDs or accounts is
        /// left to the connector.
        /// </summary>
        private const string _groupIds = "GroupIds";
        private const string _userAccounts = "UserAccounts";

        #endregion Constants

        #region Constructors

        public UserGroupServiceObject(AzureAadConnector azureAadConnector)
            : base(azureAadConnector)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// AddUsersToGroups is declared as an Execute method and RemoveUsersFromGroups as a Delete
        /// method, and neither declares a return property.
        /// </summary>
        public static ServiceObject DescribeSchema()
        {
            var service = new ServiceObjectBuilder<UserGroupMethod>("UserGroups", Resources.UserGroupSvcObj_DisplayName)
                .WithServiceType("UserGroups")
                .WithProperty(_userAccounts, SoType.Text, Resources.UserGroupSvcObj_UserAccounts_DisplayName)
                .WithProperty(_groupIds, SoType.Text, Resources.UserGroupSvcObj_GroupIds_DisplayName)
                .WithMethodBuilder(UserGroupMethod.AddUsersToGroups, MethodType.Execute, Resources.UserGroupSvcObj_AddUsersToGroups_DisplayName)
                    .WithInput(true, _groupIds, _userAccounts)
                .EndMethod()
                .WithMethodBuilder(UserGroupMethod.RemoveUsersFromGroups, MethodType.Delete, Resources.UserGroupSvcObj_RemoveUsersFromGroups_DisplayName)
                    .WithInput(true, _groupIds, _userAccounts)
                .EndMethod()
                .Service;
            return service;
        }

        public void AddUsersToGroups()
        {
            var groupIds = ServiceObject.GetString(_groupIds);
            var userAccounts = ServiceObject.GetString(_userAccounts);
            // The connector takes the user accounts first and the group IDs second, which is the
            // reverse of the order they are read here.
            AzureAadConnector.AddUsersToGroups(userAccounts, groupIds);
        }

        public override DataTable Execute()
        {
            switch (GetMethod<UserGroupMethod>())
            {
                case UserGroupMethod.AddUsersToGroups:
                    AddUsersToGroups();
                    break;

                case UserGroupMethod.RemoveUsersFromGroups:
                    RemoveUsersFromGroups();
                    break;
            }

            // Always null, because neither operation produces a result table.
            return null;
        }

        public void RemoveUsersFromGroups()
        {
            var groupIds = ServiceObject.GetString(_groupIds);
            var userAccounts = ServiceObject.GetString(_userAccounts);
            // Uses the same argument order as AddUsersToGroups: user accounts first, then group
            // IDs.
            AzureAadConnector.RemoveUsersFromGroups(userAccounts, groupIds);
        }

        #endregion Methods
    }
}
