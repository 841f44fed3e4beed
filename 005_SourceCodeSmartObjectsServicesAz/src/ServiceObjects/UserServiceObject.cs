/*
 * Exposes Azure AD users as a service object with a fixed schema and a set of methods.
 * DescribeSchema declares the properties, inputs, parameters and returns of each method. At run
 * time Execute picks the instance method that matches the requested method; each one reads its
 * inputs from ServiceObject or Method and hands them to AzureAadConnector, which returns the
 * DataTable. AddRow and AddRows flatten Graph User objects into rows keyed by the same
 * property-name constants. MergeServiceObjectWithUser copies inputs onto a User for Create and
 * Update, and GetList rewrites ServiceObject property values before it builds its filters, so the
 * order of steps there matters.
 */
using Microsoft.Graph;
using SourceCode.Azure.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects
{
    /// <summary>
    /// Each instance serves one method call. It reads the input values set on the inherited
    /// ServiceObject and Method members and forwards them to the connector passed to the
    /// constructor.
    /// </summary>
    public class UserServiceObject : ServiceObjectBase
    {
        #region Strings for custom properties/methods (Required by methods)

        /// <summary>
        /// These names serve three purposes at once: they are the schema property names in
        /// DescribeSchema, the keys that instance methods use to look up input values, and the
        /// column names that AddRow writes into. Renaming a value changes all three, so any table
        /// passed to AddRow must have columns with matching names.
        /// </summary>
        private const string _account = "Account";
        private const string _accountEnabled = "AccountEnabled";
        private const string _city = "City";
        private const string _country = "Country";
        private const string _department = "Department";
        private const string _displayName = "DisplayName";
        private const string _facsimileTelephoneNumber = "FacsimileTelephoneNumber";
        private const string _givenName = "GivenName";
        private const string _jobTitle = "JobTitle";
        private const string _mail = "Mail";
        private const string _mailNickname = "MailNickname";
        private const string _managerId = "ManagerId";
        private const string _mobile = "Mobile";
        private const string _objectId = "ObjectId";
        private const string _otherMails = "OtherMails";
        private const string _password = "Password";
        private const string _physicalDeliveryOfficeName = "PhysicalDeliveryOfficeName";
        private const string _postalCode = "PostalCode";
        private const string _preferredLanguage = "PreferredLanguage";
        private const string _state = "State";
        private const string _streetAddress = "StreetAddress";
        private const string _surname = "Surname";
        private const string _telephoneNumber = "TelephoneNumber";
        private const string _thumbnailPhoto = "ThumbnailPhoto";
        private const string _userPrincipalName = "UserPrincipalName";

        private const string _create = "Create";
        private const string _update = "Update";
        private const string _delete = "Delete";
        /// <summary>
        /// The names from here down are not User attributes. They are used as memo or utility
        /// properties, method parameters (GroupId, LicenseSku, ServicePlanName, RoleId) and
        /// identifiers.
        /// </summary>
        private const string _directReports = "DirectReports";
        private const string _forceChangePasswordNextLogin = "ForceChangePasswordNextLogin";
        private const string _objectIds = "ObjectIds";
        private const string _passwordPolicies = "PasswordPolicies";
        private const string _usageLocation = "UsageLocation";
        private const string _groupName = "GroupName";
        private const string _groupId = "GroupId";
        private const string _roleName = "RoleName";
        private const string _roleId = "RoleId";
        private const string _servicePlanName = "ServicePlanName";
        private const string _licenseSku = "LicenseSku";
        private const string _assignManager = "AssignManager";

        #endregion Strings for custom properties/methods (Required by methods)

        /// <summary>
        /// The connector is handed to the base class. Every instance method reaches Graph only
        /// through the AzureAadConnector member and never calls it directly.
        /// </summary>
        public UserServiceObject(AzureAadConnector azureAadConnector)
            : base(azureAadConnector)
        {
        }

        #region Static Parts

        #region AddRow(s)

        /// <summary>
        /// Appends one row per user and silently skips a null user. The method mutates the passed
        /// User in place by rewriting its UserPrincipalName. It expects AccountEnabled to hold a
        /// value, because reading .Value on an empty nullable throws InvalidOperationException.
        /// </summary>
        public static void AddRow(DataTable dataTable, User user)
        {
            if (user == null)
            {
                return;
            }

            user.UserPrincipalName = (user.UserPrincipalName.ToLowerInvariant().Contains("#ext#")) ? ExternalPrefixToMail(user.UserPrincipalName.Substring(0, user.UserPrincipalName.IndexOf("#"))) : user.UserPrincipalName;
            user.UserPrincipalName = user.UserPrincipalName.ToLowerInvariant();

            var row = dataTable.NewRow();
            
            row.SetValue(_objectId, user.Id);
            row.SetValue(_accountEnabled, user.AccountEnabled.Value);
            row.SetValue(_city, user.City);
            row.SetValue(_country, user.Country);
            row.SetValue(_department, user.Department);
            row.SetValue(_displayName, user.DisplayName);
            // The result is false when there is no PasswordProfile or when its flag is unset. It
            // is true only when the flag is set to true.
            row.SetValue(_forceChangePasswordNextLogin, user.PasswordProfile != null && user.PasswordProfile.ForceChangePasswordNextSignIn.GetValueOrDefault());
            row.SetValue(_facsimileTelephoneNumber, user.FaxNumber);
            row.SetValue(_givenName, user.GivenName);
            row.SetValue(_jobTitle, user.JobTitle);
            row.SetValue(_mail, user.Mail);
            row.SetValue(_mailNickname, user.MailNickname);
            // An empty string is written when Manager is not populated on the User object. The row
            // gets a manager id only if the caller loaded Manager.
            row.SetValue(_managerId, user.Manager == null ? string.Empty : user.Manager.Id);
            row.SetValue(_mobile, user.MobilePhone);
            // The list is collapsed into one memo value by the JoinWithSeparator extension.
            // MergeServiceObjectWithUser reads this property back by splitting on commas.
            row.SetValue(_otherMails, user.OtherMails.JoinWithSeparator());
            row.SetValue(_passwordPolicies, user.PasswordPolicies);
            row.SetValue(_physicalDeliveryOfficeName, user.OfficeLocation);
            row.SetValue(_postalCode, user.PostalCode);
            row.SetValue(_preferredLanguage, user.PreferredLanguage);
            row.SetValue(_state, user.State);
            row.SetValue(_streetAddress, user.StreetAddress);
            row.SetValue(_surname, user.Surname);
            // Only the first business phone is kept. The null-conditional operator gives null when
            // BusinessPhones itself is null, and FirstOrDefault gives null when the list is empty.
            row.SetValue(_telephoneNumber, user.BusinessPhones?.FirstOrDefault());
            row.SetValue(_usageLocation, user.UsageLocation);
            row.SetValue(_userPrincipalName, user.UserPrincipalName);

            // The row is attached only after all columns are set. A SetValue that throws therefore
            // leaves the table without a partial row.
            dataTable.Rows.Add(row);
        }

        private static string ExternalPrefixToMail(string prefix)
        {
            int index = prefix.LastIndexOf('_');
            // LastIndexOf returns -1 when no underscore exists. That case returns the prefix as is
            // instead of splitting it.
            return index < 0 ? prefix : prefix.Substring(0, index) + "@" + prefix.Substring(index + 1);
        }

        /// <summary>
        /// A null sequence adds nothing. Null items inside the sequence are skipped by AddRow, so
        /// the row count can be lower than the item count.
        /// </summary>
        public static void AddRows(DataTable dataTable, IEnumerable<User> users)
        {
            if (users == null)
            {
                return;
            }

            foreach (var user in users)
            {
                AddRow(dataTable, user);
            }
        }

        #endregion AddRow(s)

        #region DescribeSchema

        /// <summary>
        /// Builds the static schema that the platform reads. It declares every property with its
        /// type, then each method with its required inputs (flag true), optional inputs (flag
        /// false), extra parameters and returned properties. Each method's settings end with
        /// EndMethod, and the finished object is taken from Service.
        /// </summary>
        public static ServiceSDK.Objects.ServiceObject DescribeSchema()
        {
            // Create requires AccountEnabled, DisplayName, Password, UserPrincipalName and
            // MailNickname. Update requires only Account and takes the same optional inputs as
            // Create except UsageLocation. Get, Delete, GetManager, GetDirectReports,
            // AssignManager and both license methods all identify the user through the required
            // Account input. GetUsersInGroup, AllocateLicense and DeallocateLicense take GroupId,
            // LicenseSku and ServicePlanName as method parameters rather than properties, so they
            // are read with Method.GetString. AssignManager and the license methods are registered
            // as Read-type methods; the license methods return the Succeeded and Message status
            // properties.
            return new ServiceObjectBuilder<UserMethods>(nameof(User), Resources.UserSvcObj_DisplayName)
                .WithServiceType(nameof(User))

                // Properties
                .WithProperty(_account, SoType.Text, Resources.UserSvcObj_Account_DisplayName)
                .WithProperty(_accountEnabled, SoType.YesNo, Resources.UserSvcObj_AccountEnabled_DisplayName)
                .WithProperty(_city, SoType.Text, Resources.UserSvcObj_City_DisplayName)
                .WithProperty(_country, SoType.Text, Resources.UserSvcObj_Country_DisplayName)
                .WithProperty(_department, SoType.Text, Resources.UserSvcObj_Department_DisplayName)
                .WithProperty(_directReports, SoType.Memo, Resources.UserSvcObj_DirectReports_DisplayName)
                .WithProperty(_displayName, SoType.Text, Resources.UserSvcObj_DisplayName_DisplayName)
                .WithProperty(_facsimileTelephoneNumber, SoType.Text, Resources.UserSvcObj_FacsimileTelephoneNumber_DisplayName)
                .WithProperty(_forceChangePasswordNextLogin, SoType.YesNo, Resources.UserSvcObj_ForceChangePasswordNextLogin_DisplayName)
                .WithProperty(_givenName, SoType.Text, Resources.UserSvcObj_GivenName_DisplayName)
                .WithProperty(_jobTitle, SoType.Text, Resources.UserSvcObj_JobTitle_DisplayName)
                .WithProperty(_mail, SoType.Text, Resources.UserSvcObj_Mail_DisplayName)
                .WithProperty(_mailNickname, SoType.Text, Resources.UserSvcObj_MailNickname_DisplayName)
                .WithProperty(_managerId, SoType.Text, Resources.UserSvcObj_ManagerId_DisplayName)
                .WithProperty(_mobile, SoType.Text, Resources.UserSvcObj_Mobile_DisplayName)
                .WithProperty(_objectId, SoType.Text, Resources.UserSvcObj_ObjectId_DisplayName)
                .WithProperty(_otherMails, SoType.Memo, Resources.UserSvcObj_OtherMails_DisplayName)
                .WithProperty(_password, SoType.Text, Resources.UserSvcObj_Password_DisplayName)
                .WithProperty(_passwordPolicies, SoType.Text, Resources.UserSvcObj_PasswordPolicies_DisplayName)
                .WithProperty(_physicalDeliveryOfficeName, SoType.Text, Resources.UserSvcObj_PhysicalDeliveryOfficeName_DisplayName)
                .WithProperty(_postalCode, SoType.Text, Resources.UserSvcObj_PostalCode_DisplayName)
                .WithProperty(_preferredLanguage, SoType.Text, Resources.UserSvcObj_PreferredLanguage_DisplayName)
                .WithProperty(_state, SoType.Text, Resources.UserSvcObj_State_DisplayName)
                .WithProperty(_streetAddress, SoType.Text, Resources.UserSvcObj_StreetAddress_DisplayName)
                .WithProperty(_surname, SoType.Text, Resources.UserSvcObj_Surname_DisplayName)
                .WithProperty(_telephoneNumber, SoType.Text, Resources.UserSvcObj_TelephoneNumber_DisplayName)
                .WithProperty(_thumbnailPhoto, SoType.Image, Resources.UserSvcObj_ThumbnailPhoto_DisplayName)
                .WithProperty(_usageLocation, SoType.Text, Resources.UserSvcObj_UsageLocation_DisplayName)
                .WithProperty(_userPrincipalName, SoType.Text, Resources.UserSvcObj_UserPrincipalName_DisplayName)

                // Utility properties
                .WithProperty(_objectIds, SoType.Memo, Resources.UserSvcObj_ObjectIds_DisplayName)
                .WithProperty(ReturnStatus.SucceededProperty, SoType.YesNo, Resources.UserSvcObj_OperationSucceeded_DisplayName)
                .WithProperty(ReturnStatus.MessageProperty, SoType.Text, Resources.UserSvcObj_StatusMessage_DisplayName)

                //Methods
                .WithMethodBuilder(UserMethods.Create, MethodType.Create, Resources.UserSvcObj_Create_DisplayName)
                    .WithInput(true, _accountEnabled, _displayName, _password, _userPrincipalName, _mailNickname)
                    .WithInput(false,
                         _city,
                         _country,
                         _department,
                         _facsimileTelephoneNumber,
                         _givenName,
                         _jobTitle)
                     .WithInput(false,
                         _managerId,
                         _mobile,
                         _otherMails)
                     .WithInput(false,
                         _forceChangePasswordNextLogin,
                         _passwordPolicies,
                         _physicalDeliveryOfficeName,
                         _postalCode,
                         _preferredLanguage)
                    .WithInput(false,
                        _state,
                        _streetAddress,
                        _surname,
                        _telephoneNumber,
                        _usageLocation)
                    .WithReturn(_objectId)
                    .EndMethod()

                .WithMethodBuilder(UserMethods.Get, MethodType.Read, Resources.UserSvcObj_Get_DisplayName)
                    .WithInput(true, _account)
                     .WithReturn(
                         _accountEnabled,
                         _city,
                         _country,
                         _department,
                         _displayName
                     )
                     .WithReturn(
                         _facsimileTelephoneNumber,
                         _givenName,
                         _jobTitle,
                         _managerId
                     )
                     .WithReturn(
                         _mail,
                         _mailNickname,
                         _mobile,
                         _objectId,
                         _otherMails
                     )
                     .WithReturn(
                         _physicalDeliveryOfficeName,
                         _postalCode,
                         _preferredLanguage,
                         _state,
                         _streetAddress
                     )
                     .WithReturn(
                         _surname,
                         _telephoneNumber,
                         _usageLocation,
                         _userPrincipalName
                     )
                     .EndMethod()

                .WithMethodBuilder(UserMethods.Update, MethodType.Update, Resources.UserSvcObj_Update_DisplayName)
                    .WithInput(true, _account)
                     .WithInput(false,
                        _accountEnabled,
                        _displayName,
                         _password,
                         _userPrincipalName,
                         _mailNickname)
                     .WithInput(false,
                         _city,
                         _country,
                         _department,
                         _facsimileTelephoneNumber,
                         _givenName,
                         _jobTitle)
                     .WithInput(false,
                         _managerId,
                         _mobile,
                         _otherMails)
                     .WithInput(false,
                         _forceChangePasswordNextLogin,
                         _passwordPolicies,
                         _physicalDeliveryOfficeName,
                         _postalCode,
                         _preferredLanguage)
                     .WithInput(false,
                        _state,
                        _streetAddress,
                        _surname,
                        _telephoneNumber)
                    .EndMethod()

                .WithMethodBuilder(UserMethods.Delete, MethodType.Delete, Resources.UserSvcObj_Delete_DisplayName)
                    .WithInput(true, _account)
                    .EndMethod()
                .WithMethodBuilder(UserMethods.GetList, MethodType.List, Resources.UserSvcObj_GetList_DisplayName)
                    .WithInput(false,
                        _accountEnabled,
                        _city,
                        _country,
                        _department,
                        _displayName
                    )
                     .WithInput(false,
                         _givenName,
                         _jobTitle,
                         _mail,
                         _objectId
                    )
                     .WithInput(false,
                         _state,
                         _surname,
                         _usageLocation,
                         _userPrincipalName
                     )
                     .WithReturn(
                         _accountEnabled,
                        _city,
                        _country,
                        _department,
                        _displayName
                     )
                     .WithReturn(
                         _facsimileTelephoneNumber,
                         _givenName,
                         _jobTitle
                     )
                     .WithReturn(
                        _mail,
                        _mailNickname,
                        _mobile,
                        _objectId,
                        _otherMails
                     )
                     .WithReturn(
                         _physicalDeliveryOfficeName,
                         _postalCode,
                         _preferredLanguage,
                         _state,
                         _streetAddress
                     )
                     .WithReturn(
                         _surname,
                         _telephoneNumber,
                         _usageLocation,
                         _userPrincipalName
                     )
                    .EndMethod()

                .WithMethodBuilder(UserMethods.AssignManager, MethodType.Read, Resources.UserSvcObj_AssignManager_DisplayName)
                    .WithInput(true, _account, _managerId)
                    .EndMethod()

                    .WithMethodBuilder(UserMethods.GetManager, MethodType.Read, Resources.UserSvcObj_GetManager_DisplayName)
                    .WithInput(true, _account)
                     .WithReturn(
                         _accountEnabled,
                         _city,
                         _country,
                         _department,
                         _displayName
                     )
                     .WithReturn(_facsimileTelephoneNumber, _givenName, _jobTitle)
                     .WithReturn(_mail, _mailNickname, _mobile, _objectId, _otherMails)
                     .WithReturn(
                         _physicalDeliveryOfficeName,
                         _postalCode,
                         _preferredLanguage,
                         _state,
                         _streetAddress
                     )
                     .WithReturn(
                         _surname,
                         _telephoneNumber,
                         _usageLocation,
                         _userPrincipalName
                     )
                    .EndMethod()

                .WithMethodBuilder(UserMethods.GetDirectReports, MethodType.List, Resources.UserSvcObj_GetDirectReports_DisplayName)
                    .WithInput(true, _account)
                    .WithReturn(
                        _accountEnabled,
                        _city,
                        _country,
                        _department,
                        _directReports,
                        _displayName
                    )
                     .WithReturn(_facsimileTelephoneNumber, _givenName, _jobTitle)
                     .WithReturn(_mail, _mailNickname, _mobile, _objectId, _otherMails)
                     .WithReturn(
                         _physicalDeliveryOfficeName,
                          _postalCode,
                         _preferredLanguage,
                         _state,
                         _streetAddress
                     )
                     .WithReturn(
                         _surname,
                         _telephoneNumber,
                         _usageLocation,
                         _userPrincipalName
                     )
                    .EndMethod()

                .WithMethodBuilder(UserMethods.GetUsersInGroup, MethodType.List, Resources.UserSvcObj_GetUsersInGroup_DisplayName)
                    .WithParameter(_groupId, SoType.Text, true, Resources.UserSvcObj_GroupId_DisplayName)
                    .WithReturn(_objectId, _displayName, _mail)
                    .EndMethod()

                 .WithMethodBuilder(UserMethods.AllocateLicense, MethodType.Read, Resources.UsersvcObj_AllocateLicense_DisplayName)
                    .WithInput(true, _account)
                    .WithParameter(_licenseSku, SoType.Text, true, Resources.UserSvcObj_LicenseSku_DisplayName)
                    .WithParameter(_servicePlanName, SoType.Text, true, Resources.UserSvcObj_ServicePlanName_DisplayName)
                    .WithReturn(ReturnStatus.SucceededProperty, ReturnStatus.MessageProperty)
                    .EndMethod()

                .WithMethodBuilder(UserMethods.DeallocateLicense, MethodType.Read, Resources.UsersvcObj_DeallocateLicense_DisplayName)
                    .WithInput(true, _account)
                    .WithParameter(_licenseSku, SoType.Text, true, Resources.UserSvcObj_LicenseSku_DisplayName)
                    .WithParameter(_servicePlanName, SoType.Text, true, Resources.UserSvcObj_ServicePlanName_DisplayName)
                    .WithReturn(ReturnStatus.SucceededProperty, ReturnStatus.MessageProperty)
                    .EndMethod()

                .Service;
        }

        #endregion DescribeSchema

        #endregion Static Parts

        #region Methods

        /// <summary>
        /// LicenseSku and ServicePlanName are method parameters, not properties. Note that the
        /// connector call takes servicePlanName before licenseSku, which is the reverse of the
        /// order in which they are read here.
        /// </summary>
        public DataTable AllocateLicense()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            string licenseSku = Method.GetString(_licenseSku);
            string servicePlanName = Method.GetString(_servicePlanName);
            return AzureAadConnector.AllocateLicense(account, servicePlanName, licenseSku);
        }

        /// <summary>
        /// Returns nothing. Execute therefore returns null to the caller for this method, and only
        /// the side effect inside the connector matters.
        /// </summary>
        public void AssignManager()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            string manager = Convert.ToString(ServiceObject.GetInputValue(_managerId, true));
            AzureAadConnector.AssignManager(account, manager);
        }

        /// <summary>
        /// All mapped inputs are built into a new User first. ManagerId is not set on the User; it
        /// is passed to CreateUser as a separate string, and Convert.ToString turns a missing value
        /// into an empty string.
        /// </summary>
        public DataTable Create()
        {
            var user = ConvertServiceObjectToUser();
            return AzureAadConnector.CreateUser(user, Convert.ToString(ServiceObject.GetInputValue(_managerId, true)));
        }

        /// <summary>
        /// Mirrors AllocateLicense, including the same argument order, which puts servicePlanName
        /// before licenseSku.
        /// </summary>
        public DataTable DeallocateLicense()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            string licenseSku = Method.GetString(_licenseSku);
            string servicePlanName = Method.GetString(_servicePlanName);
            return AzureAadConnector.DeallocateLicense(account, servicePlanName, licenseSku);
        }

        /// <summary>
        /// Passes the Account input to DeleteUserByObjectId. Nothing is returned, so Execute
        /// answers this method with null.
        /// </summary>
        public void Delete()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            AzureAadConnector.DeleteUserByObjectId(account);
        }

        /// <summary>
        /// Dispatches on the method enum read from the request. Delete and AssignManager break out
        /// of the switch and so return null, and any enum value without a case also falls through
        /// to null.
        /// </summary>
        public override DataTable Execute()
        {
            switch (GetMethod<UserMethods>())
            {
                case UserMethods.Get:
                    return Get();

                case UserMethods.GetManager:
                    return GetManager();

                case UserMethods.GetDirectReports:
                    return GetDirectReports();

                case UserMethods.GetList:
                    return GetList();

                case UserMethods.Create:
                    return Create();

                case UserMethods.Update:
                    return Update();

                case UserMethods.Delete:
                    Delete();
                    break;

                case UserMethods.GetUsersInGroup:
                    return GetUsersInGroup();

                case UserMethods.AssignManager:
                    AssignManager();
                    break;

                case UserMethods.AllocateLicense:
                    return AllocateLicense();

                case UserMethods.DeallocateLicense:
                    return DeallocateLicense();
            }
            return null;
        }

        /// <summary>
        /// Hands the Account input to the connector's object-id lookup. The connector builds the
        /// returned table.
        /// </summary>
        public DataTable Get()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            return AzureAadConnector.GetUserByObjectId(account);
        }

        /// <summary>
        /// Uses the same Account input as Get, but asks the connector for that user's direct
        /// reports instead.
        /// </summary>
        public DataTable GetDirectReports()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            return AzureAadConnector.GetDirectReportsByObjectId(account);
        }

        /// <summary>
        /// Produces the user list. Any Account value is first routed into ObjectId or
        /// UserPrincipalName. When an ObjectId is present, the query to Graph narrows to that id
        /// alone and the other criteria are applied afterwards to the returned table. Otherwise the
        /// filter is built from the property values.
        /// </summary>
        public DataTable GetList()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            if (!string.IsNullOrWhiteSpace(account))
            {
                Guid guid;
                if (Guid.TryParse(account, out guid))
                {
                    ServiceObject.Properties[_objectId].Value = account;
                }
                else
                {
                    ServiceObject.Properties[_userPrincipalName].Value = account;
                }
            }

            // Stays null unless an ObjectId input exists. In that case it holds the row filter
            // built from all inputs, which is applied locally after the fetch.
            string equalsFilter = null;
            // The equals filter must be built before the property values are cleared. Building it
            // afterwards would leave only ObjectId in it, and the other criteria such as City
            // would be lost.
            if (ServiceObject.TryGetInputValue(_objectId, out string objectId, true) && !string.IsNullOrWhiteSpace(objectId) && !string.IsNullOrEmpty(objectId))
            {
                // we need to build filter here as we reset the input filter anyway
                equalsFilter = ServiceObject.BuildEqualsRowFilterFromInputProperties();

                // reset filter properties values.
                ServiceObject.Properties.ToList().ForEach(i => { i.Value = null; } );

                //assign the selected id value
                ServiceObject.Properties[_objectId].Value = objectId;
            }

            // Builds an OData filter from the current property values. When an ObjectId was given,
            // those values hold only the ObjectId. The filter-based generator is tried only when
            // this result is empty and the connector's FilterAAD flag is set.
            var azureActiveDirectoryOdFilter = ServiceObject.BuildFilterGenerator<User>();
            if (string.IsNullOrEmpty(azureActiveDirectoryOdFilter) && AzureAadConnector.FilterAAD)
            {
                azureActiveDirectoryOdFilter = ServiceObject.BuildFilterGeneratorFromFilter<User>(azureActiveDirectoryOdFilter);
            }

            // The filter string, which may be null or empty, is passed as is to GetUsers. How an
            // empty filter is handled is up to the connector.
            var result = AzureAadConnector.GetUsers(azureActiveDirectoryOdFilter);

            // This step applies the remaining criteria to the fetched table. For example, with
            // ObjectId X and City "Paris", Graph returns the user X, and the row filter then keeps
            // that row only if its City column equals Paris.
            if (!string.IsNullOrWhiteSpace(equalsFilter))
            {
                // DataView.RowFilter selects the matching rows, and ToTable copies them into a new
                // table. The original result table is replaced, not changed.
                var dataView = new DataView(result) { RowFilter = equalsFilter.ToString() };
                result = dataView.ToTable();
            }

            return result;
        }

        /// <summary>
        /// Passes the Account input to the connector's manager lookup and returns whatever table it
        /// builds.
        /// </summary>
        public DataTable GetManager()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));
            return AzureAadConnector.GetManagerByObjectId(account);
        }

        /// <summary>
        /// The group id comes from the GroupId method parameter that the schema declares, not from
        /// a property value.
        /// </summary>
        public DataTable GetUsersInGroup()
        {
            string groupId = Method.GetString(_groupId);
            return AzureAadConnector.GetUsersInGroupById(groupId);
        }

        /// <summary>
        /// Reads the role id from the RoleId method parameter and returns the connector's table of
        /// users in that role.
        /// </summary>
        public DataTable GetUsersInRole()
        {
            string roleId = Method.GetString(_roleId);
            return AzureAadConnector.GetUsersInRoleById(roleId);
        }

        /// <summary>
        /// Validates the Account input before any call to Graph. It then fetches the current User,
        /// overlays the inputs onto it and sends the merged object back. As in Create, ManagerId is
        /// passed separately as a string.
        /// </summary>
        public DataTable Update()
        {
            string account = Convert.ToString(ServiceObject.GetInputValue(_account, true));

            if (string.IsNullOrWhiteSpace(account))
            {
                // A blank or whitespace-only Account stops the update here. The localized display
                // name is used as the parameter name of the exception.
                throw new ArgumentNullException(Resources.UserSvcObj_Account_DisplayName);
            }

            if (!Common.IsValidAadObjectId(account))
            {
                throw new ArgumentException(string.Format(Resources.Error_InvalidAADObjectID, account), _account);
            }

            // The update starts from the stored User, so the merge below only changes what the
            // inputs and the value-behaviour checks allow.
            var user = AzureAadConnector.Get<User>(account);
            user = MergeServiceObjectWithUser(user);
            return AzureAadConnector.UpdateUser(user, Convert.ToString(ServiceObject.GetInputValue(_managerId, true)));
        }

        /// <summary>
        /// Starts from an empty User so that only input values end up on it. The merge changes the
        /// same instance, so its return value is not needed.
        /// </summary>
        internal User ConvertServiceObjectToUser()
        {
            var user = new User();
            MergeServiceObjectWithUser(user);
            return user;
        }
        #endregion Methods

        #region ConvertServiceObjectToUser

        /// <summary>
        /// Copies inputs onto the given User and returns that same instance. Two extension calls
        /// handle the properties that map directly. The blocks below handle the four properties
        /// that do not: ForceChangePasswordNextLogin and Password go into PasswordProfile,
        /// OtherMails becomes a list, and TelephoneNumber becomes BusinessPhones. Each block is
        /// skipped when GetDerivedValueBehaviour reports DoNotClear for its property.
        /// </summary>
        internal User MergeServiceObjectWithUser(User user)
        {
            ServiceObject.SetSimpleProperties(user);
            ServiceObject.SetSchemaChangedSimpleProperties(user);

            if (ServiceObject.GetDerivedValueBehaviour(_forceChangePasswordNextLogin, true) != ValueBehaviour.DoNotClear)
            {
                // PasswordProfile is created only on first need and shared by both password
                // blocks. Setting the password therefore keeps the force-change flag set just
                // before it.
                if (user.PasswordProfile == null)
                {
                    user.PasswordProfile = new PasswordProfile();
                }
                // Convert.ToBoolean on a null input gives false. A missing value therefore writes
                // false rather than leaving the flag as it was.
                user.PasswordProfile.ForceChangePasswordNextSignIn = Convert.ToBoolean(ServiceObject.GetInputValue(_forceChangePasswordNextLogin, true));
            }

            if (ServiceObject.GetDerivedValueBehaviour(_password, true) != ValueBehaviour.DoNotClear)
            {
                if (user.PasswordProfile == null)
                {
                    user.PasswordProfile = new PasswordProfile();
                }
                // Convert.ToString on a null input gives an empty string. The password is then set
                // to "" rather than left untouched.
                user.PasswordProfile.Password = Convert.ToString(ServiceObject.GetInputValue(_password, true));
            }

            if (ServiceObject.GetDerivedValueBehaviour(_otherMails, true) != ValueBehaviour.DoNotClear)
            {
                var dummyList = new List<string>();
                var otherMails = Convert.ToString(ServiceObject.GetInputValue(_otherMails, true));
                // An empty or missing value leaves the existing OtherMails list as it is. A
                // non-empty value replaces the whole list.
                if (!string.IsNullOrEmpty(otherMails))
                {
                    var addresses = otherMails.Split(',');
                    foreach (var address in addresses)
                    {
                        dummyList.Add(address);
                    }
                    user.OtherMails = dummyList;
                }
            }

            if (ServiceObject.GetDerivedValueBehaviour(_telephoneNumber, true) != ValueBehaviour.DoNotClear)
            {
                var dummyList = new List<string>();
                var number = Convert.ToString(ServiceObject.GetInputValue(_telephoneNumber, true));

                // A non-empty number replaces all business phones with a one-item list. An empty
                // input keeps the existing list, which matches AddRow reading back only the first
                // phone.
                if (!string.IsNullOrEmpty(number))
                {
                    dummyList.Add(number);
                    user.BusinessPhones = dummyList;
                }
            }

            // This is the same object that was passed in. Create and Update depend on that when
            // they use either the argument or the return value.
            return user;
        }

    }

    #endregion ConvertServiceObjectToUser
}
