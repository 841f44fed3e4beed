/*
 * Wraps Microsoft Graph calls for users, groups, directory roles and license assignment behind
 * synchronous methods that return DataTables for the SmartObject service. The constructor reads
 * realm, client credentials, paging settings and an optional OAuth token from the broker's service
 * configuration. The first Graph call builds one GraphServiceClient from those values, and every
 * later call reuses it. Each operation validates its string ids, runs Graph requests through
 * AsyncHelper.RunSync and unwraps AggregateException to rethrow the inner failure. It follows
 * multi-page results with PageIterator, then shapes users, groups or a status row into a table
 * whose columns come from the first registered service object.
 */
using Microsoft.Graph;
using SourceCode.Async;
using Microsoft.WindowsAzure.ActiveDirectory.GraphHelper;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using SO = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory {
    /// <summary>
    /// Holds the settings read at construction and a lazily built Graph client that all internal
    /// operations share. The broker's service configuration must already be populated when the
    /// constructor runs, because nothing is re-read afterwards.
    /// </summary>
    public class AzureAadConnector {
        /// <summary>
        /// Broker whose service configuration seeds the fields below and whose first service object
        /// supplies the schema for every returned table. It can be replaced through the property,
        /// but the settings already read and any client already built stay as they were.
        /// </summary>
        private AadServiceBroker _aadServiceBroker;
        /// <summary>
        /// OAuth token taken from the service authentication when its mode is OAuth. It stays null
        /// otherwise, which makes GetAadJwtToken request a token with the realm, client id and
        /// secret instead.
        /// </summary>
        private readonly string _accessToken;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _realmID;
        /// <summary>
        /// Parsed from configuration in the constructor; a missing or unparsable value becomes
        /// false.
        /// </summary>
        private readonly bool _filterAAD;
        /// <summary>
        /// Parsed from configuration; a missing or unparsable value becomes 100.
        /// </summary>
        private readonly int _resultSize;
        /// <summary>
        /// Parsed from configuration; a missing or unparsable value becomes 1.
        /// </summary>
        private readonly int _resultLimit;

        /// <summary>
        /// Created on the first use of GraphConnection and then reused for the connector's
        /// lifetime, together with the bearer token captured when it was built.
        /// </summary>
        private GraphServiceClient _graphConnection;

        /// <summary>
        /// Comma-separated $select list applied to the user reads whose results go into tables, so
        /// those rows carry the same property set whichever operation produced them. UpdateUser
        /// copies the same set of fields when building its patch object.
        /// </summary>
        private string GraphUserPropertiesForSelect => "Id,BusinessPhones,DisplayName,GivenName,JobTitle,Mail,MobilePhone,OfficeLocation,PreferredLanguage,Surname,UserPrincipalName,AccountEnabled,City,Country,Department,PasswordProfile,MailNickname,Manager,OtherMails,PasswordPolicies,CompanyName,PostalCode,State,StreetAddress,UsageLocation,FaxNumber";

        /// <summary>
        /// Adds one subscribed license to a user. The user is fetched by id, the tenant's
        /// subscribed SKUs are narrowed with FirstSkuWithPlan, and that SKU id is posted through
        /// assignLicense with nothing removed. A missing user or SKU produces a failure status row
        /// rather than an exception. Graph errors on the assignment are rethrown as an Exception
        /// whose message carries the user's display name, status code and Graph message.
        /// </summary>
        internal DataTable AllocateLicense(string account, string servicePlanName, string licenseSku) {
            // Blank account and SKU are rejected with whitespace checks, while the plan name only
            // rejects null or empty, so a plan name of spaces reaches the SKU search. Each
            // exception names the argument by its localized display text.
            if (string.IsNullOrWhiteSpace(account)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_Account_DisplayName);
            }
            if (string.IsNullOrEmpty(servicePlanName)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_ServicePlanName_DisplayName);
            }
            if (string.IsNullOrWhiteSpace(licenseSku)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_LicenseSku_DisplayName);
            }
            // The format check on the account runs before any network call, so a malformed id
            // fails with ArgumentException and no request is sent.
            if (!Common.IsValidAadObjectId(account)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, account), nameof(account));
            }

            Microsoft.Graph.User user;
            Microsoft.Graph.SubscribedSku sku;
            try {
                // Failures that surface from RunSync as an AggregateException are unwrapped in the
                // catch below, so callers see the inner exception, such as a Graph
                // ServiceException, instead of the wrapper.
                user = AsyncHelper.RunSync(() => GraphConnection.Users[account]
                                                    .Request()
                                                    .GetAsync());

                // A null user becomes a failure status row naming the account rather than an
                // exception, so the caller receives a table either way.
                if (user == null) {
                    return ConvertToDataTable(ReturnStatus.CreateFail(Properties.Resources.Error_License_UserNotFound, account));
                }

                // A single GetAsync returns the first page of subscribed SKUs, and
                // FirstSkuWithPlan selects from it using the SKU text and plan name. Its last
                // argument is true here and false in DeallocateLicense.
                sku = AsyncHelper.RunSync(async () => await GraphConnection.SubscribedSkus
                                                                                    .Request()
                                                                                    .GetAsync())
                                     .FirstSkuWithPlan(licenseSku, servicePlanName, true);
            }
            catch (AggregateException ex) {
                // Rethrows the original failure carried inside the AggregateException; a wrapper
                // with no inner exception is rethrown as it is.
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            // A missing SKU, or one without a SkuId, yields a failure status row. This check runs
            // outside the try, only after both Graph calls have returned.
            if (sku == null || !sku.SkuId.HasValue) {
                return ConvertToDataTable(ReturnStatus.CreateFail(Properties.Resources.Error_License_NoLicensesFound));
            }

            // Only SkuId is set, so DisabledPlans is left unset on the license being added.
            var licenseToAdd = new AssignedLicense {
                SkuId = sku.SkuId.Value
            };

            IList<AssignedLicense> licensesToAdd = new List<AssignedLicense> { licenseToAdd };
            try {
                // Posts assignLicense with one license to add and an empty removal list. The
                // success row then reports the user's display name and the added SKU id.
                AsyncHelper.RunSync(async () => await GraphConnection.Users[user.Id]
                                                                     .AssignLicense(licensesToAdd, new List<Guid>())
                                                                     .Request()
                                                                     .PostAsync());
                return ConvertToDataTable(ReturnStatus.CreateSuccess(Properties.Resources.Success_License_Allocated, user.DisplayName, licenseToAdd.SkuId));
            }
            catch (ServiceException ex) {
                // A direct ServiceException and one wrapped in an AggregateException both become
                // the same allocation-failed message, and the Graph exception is kept as the inner
                // exception.
                throw new Exception(string.Format(Properties.Resources.Error_License_AllocationFailed, user.DisplayName, ex.StatusCode, ex.Message), ex);
            }
            catch (AggregateException ex) {
                // The type test is an exact match, so an inner exception of any other type,
                // subclasses of ServiceException included, leaves the AggregateException to be
                // rethrown unchanged.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(ServiceException)) {
                    var innerEx = (ServiceException)ex.InnerException;
                    throw new Exception(string.Format(Properties.Resources.Error_License_AllocationFailed, user.DisplayName, innerEx.StatusCode, innerEx.Message), innerEx);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Sets one user's manager reference and returns the manager as a one-row table. Both ids
        /// are format-checked before any request. The user is fetched first, then the manager with
        /// the shared select list, and only then is the reference written by a PUT of the manager's
        /// id to the user's manager reference.
        /// </summary>
        internal DataTable AssignManager(string objectId, string managerId) {
            if (string.IsNullOrWhiteSpace(objectId)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_Account_DisplayName);
            }
            if (string.IsNullOrWhiteSpace(managerId)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_ManagerId_DisplayName);
            }
            if (!Common.IsValidAadObjectId(objectId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, objectId), nameof(objectId));
            }
            if (!Common.IsValidAadObjectId(managerId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, managerId), nameof(managerId));
            }
            Microsoft.Graph.User manager;
            try {
                var user = AsyncHelper.RunSync(async () => await GraphConnection.Users[objectId]
                                                                                            .Request()
                                                                                            .GetAsync());

                manager = AsyncHelper.RunSync(async () => await GraphConnection.Users[managerId]
                                                                                .Request()
                                                                                .Select(GraphUserPropertiesForSelect)
                                                                                .GetAsync());
                // A null manager ends the call with a null table and no reference change, so
                // callers must handle a null result as well as a table.
                if (manager == null) {
                    return null;
                }

                // The reference is written with the ids Graph returned from the two reads rather
                // than the input strings, so it targets exactly the objects those reads resolved.
                AsyncHelper.RunSync(async () => await GraphConnection.Users[user.Id].Manager.Reference.Request().PutAsync(manager.Id));
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            // Returns the manager's row, not the user's.
            return ConvertToDataTable(manager);
        }

        /// <summary>
        /// Creates a user from the supplied Graph object and, when a manager id is given, links
        /// that manager afterwards. The manager is resolved before the user is created, so an
        /// invalid or unknown manager id stops the call with no user added. A failure while writing
        /// the manager reference happens after creation and leaves the new user in place without a
        /// manager.
        /// </summary>
        internal DataTable CreateUser(Microsoft.Graph.User user, string managerId) {
            if (user == null) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_DisplayName);
            }
            // Id and UserPrincipalName are optional, but when present each must pass the same
            // object-id check; null or empty values skip it.
            if (!string.IsNullOrEmpty(user.Id) && !Common.IsValidAadObjectId(user.Id)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, user.Id), "user.Id");
            }
            if (!string.IsNullOrEmpty(user.UserPrincipalName) && !Common.IsValidAadObjectId(user.UserPrincipalName)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, user.UserPrincipalName), "user.UserPrincipalName");
            }

            Microsoft.Graph.User returnUser;
            try {
                Microsoft.Graph.User manager = null;
                if (!string.IsNullOrEmpty(managerId)) {
                    if (!Common.IsValidAadObjectId(managerId)) {
                        throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, managerId), "managerId");
                    }
                    manager = AsyncHelper.RunSync(async () => await GraphConnection.Users[managerId]
                                                                                    .Request()
                                                                                    .GetAsync());
                }

                // AddAsync posts the user, and the select list shapes the returned object, whose
                // Id then addresses the manager reference.
                returnUser = AsyncHelper.RunSync(async () => await GraphConnection.Users.Request()
                                                 .Select(GraphUserPropertiesForSelect)
                                                 .AddAsync(user));

                if (manager != null) {
                    AsyncHelper.RunSync(async () => await GraphConnection.Users[returnUser.Id].Manager.Reference.Request().PutAsync(manager.Id));
                }

            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            // Returns the user as returned by creation; its Manager property is not read again
            // after the PUT.
            return ConvertToDataTable(returnUser);
        }

        /// <summary>
        /// Removes a license from a user in four stages: fetch the user, read the user's license
        /// details across every page, fetch subscribed SKUs and locate the SKU and its service
        /// plan, then post assignLicense with the matching SKU ids in the removal list. A missing
        /// user, SKU or plan gives a failure row, and finding nothing to remove gives a success
        /// row, so none of these cases throw.
        /// </summary>
        internal DataTable DeallocateLicense(string account, string servicePlanName, string licenseSku) {
            if (string.IsNullOrWhiteSpace(account)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_Account_DisplayName);
            }
            if (string.IsNullOrEmpty(servicePlanName)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_ServicePlanName_DisplayName);
            }
            if (string.IsNullOrWhiteSpace(licenseSku)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_LicenseSku_DisplayName);
            }
            if (!Common.IsValidAadObjectId(account)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, account), "account");
            }

            Microsoft.Graph.User user;
            try {
                user = AsyncHelper.RunSync(async () => await GraphConnection.Users[account]
                                                                                .Request()
                                                                                .GetAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            // Sits outside the try, so the same not-found failure row as AllocateLicense is
            // returned instead of an exception.
            if (user == null) {
                return ConvertToDataTable(ReturnStatus.CreateFail(Properties.Resources.Error_License_UserNotFound, account));
            }

            IGraphServiceSubscribedSkusCollectionPage subscribedSkus;
            try {
                // PageIterator starts from the first page and requests each following page while
                // the callback returns true. Because the callback always returns true, every
                // license detail of the user is collected before the lambda finishes.
                var licenseDetails = AsyncHelper.RunSync(async () => {
                    var licenseDetailsCollectionPage = await GraphConnection.Users[user.Id].LicenseDetails.Request().GetAsync();
                    var licenseDetailsPage = licenseDetailsCollectionPage;
                    var results = new List<LicenseDetails>();

                    await PageIterator<LicenseDetails>
                          .CreatePageIterator(
                              GraphConnection,
                              licenseDetailsPage,
                              (licenseDetail) => {
                                  results.Add(licenseDetail);
                                  return true;
                              }
                          ).IterateAsync();

                    return results.OfType<AssignedLicense>();
                });

                // Replaces the user's AssignedLicenses with the collected sequence; the removal
                // filter below reads this property, not the licenses from the original user read.
                user.AssignedLicenses = licenseDetails;

                subscribedSkus = AsyncHelper.RunSync(async () => await GraphConnection.SubscribedSkus
                                                                                        .Request()
                                                                                        .GetAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            // Called with false, unlike AllocateLicense. The plan inside the chosen SKU is then
            // looked up by name with FirstServicePlan to obtain its id.
            var sku = subscribedSkus.FirstSkuWithPlan(licenseSku, servicePlanName, false);

            if (sku == null || !sku.SkuId.HasValue) {
                return ConvertToDataTable(ReturnStatus.CreateFail(Properties.Resources.Error_License_NoLicensesFound));
            }

            var plan = sku.FirstServicePlan(servicePlanName);
            // A plan that is missing or has no id yields a not-found failure row naming the plan.
            if (plan == null || !plan.ServicePlanId.HasValue) {
                return ConvertToDataTable(ReturnStatus.CreateFail(Properties.Resources.Error_License_NotFound, servicePlanName));
            }

            var servicePlanId = plan.ServicePlanId.Value;

            // Keeps the licenses whose DisabledPlans list contains the plan id and that have a
            // SkuId, and collects those SKU ids. For example, with plan P requested, a license
            // with SkuId A whose DisabledPlans holds P and a license with SkuId B whose
            // DisabledPlans does not hold P give a list holding only A.
            var licensesToRemove = user.AssignedLicenses
                                        .Where(l => l.DisabledPlans.Contains(servicePlanId) && l.SkuId.HasValue)
                                        .Select(l => l.SkuId.Value)
                                        .ToList();

            // An empty removal list returns a success row built from the none-to-remove text, and
            // no assignLicense request is posted.
            if (!licensesToRemove.Any()) {
                return ConvertToDataTable(ReturnStatus.CreateSuccess(Properties.Resources.Error_License_NoneToRemove, user.DisplayName));
            }

            try {
                // Posts assignLicense with nothing to add and the collected SKU ids to remove. The
                // success row reports the SKU found earlier rather than each removed id.
                var resultUser = AsyncHelper.RunSync(async () => await GraphConnection.Users[user.Id]
                                                                                      .AssignLicense(new List<AssignedLicense>(), licensesToRemove)
                                     .Request()
                                     .PostAsync());
                return ConvertToDataTable(ReturnStatus.CreateSuccess(Properties.Resources.Success_License_Deallocated, user.DisplayName, sku.SkuId.Value));
            }
            catch (ServiceException ex) {
                // Deallocation errors carry only the status code and Graph message; the user's
                // name is not part of this formatted text.
                throw new Exception(string.Format(Properties.Resources.Error_License_DeallocationFailed, ex.StatusCode, ex.Message), ex);
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(ServiceException)) {
                    var innerEx = (ServiceException)ex.InnerException;
                    throw new Exception(string.Format(Properties.Resources.Error_License_DeallocationFailed, innerEx.StatusCode, innerEx.Message), innerEx);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Deletes a user after first reading it by id. A nonexistent user therefore fails at the
        /// read, and the delete uses the id Graph returned rather than the input string.
        /// </summary>
        internal void DeleteUserByObjectId(string objectId) {
            if (string.IsNullOrWhiteSpace(objectId)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_Account_DisplayName);
            }
            if (!Common.IsValidAadObjectId(objectId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, objectId), "objectId");
            }
            try {
                var existingUser = AsyncHelper.RunSync(async () => await GraphConnection.Users[objectId]
                                                                                         .Request()
                                                                                         .GetAsync());

                AsyncHelper.RunSync(async () => await GraphConnection.Users[existingUser.Id.ToString()]
                                                                     .Request()
                                                                     .DeleteAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Returns a user's direct reports as a table, reading every page. OfType keeps only users
        /// and drops other directory object kinds among the reports. A user with no reports gives
        /// an empty table rather than null.
        /// </summary>
        internal DataTable GetDirectReportsByObjectId(string objectId) {
            if (string.IsNullOrWhiteSpace(objectId)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_Account_DisplayName);
            }
            if (!Common.IsValidAadObjectId(objectId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, objectId), "objectId");
            }
            IEnumerable<Microsoft.Graph.User> users;
            try {
                users = AsyncHelper.RunSync(async () => {
                    // Expand("*") asks Graph to expand the navigation properties of each report in
                    // this first request.
                    var userDirectReportsCollectionWithReferencesPage = await GraphConnection.Users[objectId].DirectReports.Request().Expand("*").GetAsync();
                    var userDirectReportsCollectionWithReferencesPagePage = userDirectReportsCollectionWithReferencesPage;
                    var results = new List<DirectoryObject>();

                    await PageIterator<DirectoryObject>
                          .CreatePageIterator(
                              GraphConnection,
                              userDirectReportsCollectionWithReferencesPagePage,
                              (directoryObject) => {
                                  results.Add(directoryObject);
                                  return true;
                              }
                          ).IterateAsync();

                    return results.OfType<Microsoft.Graph.User>();
                });
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            return ConvertToDataTable(users);
        }

        /// <summary>
        /// Fetches a user, then the user's manager through the manager navigation, then reads that
        /// manager again by id with the select list and returns it as a one-row table. When Graph
        /// reports that no manager is assigned, that error is swallowed. The result is then built
        /// from the Manager property of the first read, and a value that is not a User gives a null
        /// table.
        /// </summary>
        internal DataTable GetManagerByObjectId(string objectId) {
            if (string.IsNullOrWhiteSpace(objectId)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_Account_DisplayName);
            }
            if (!Common.IsValidAadObjectId(objectId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, objectId), "objectId");
            }

            Microsoft.Graph.User user;
            try {
                user = AsyncHelper.RunSync(async () => await GraphConnection.Users[objectId]
                                                                                        .Request()
                                                                                        .GetAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            DirectoryObject userManager = null;
            try {
                userManager = AsyncHelper.RunSync(async () => await GraphConnection.Users[user.Id]
                                                                                   .Manager
                                                                                   .Request()
                                                                                   .GetAsync());
            }
            catch (ServiceException ex) {
                //if no assigned manager, resource 'manager' does not exist or one of its queried reference-property objects are not present.
                if (ex.Error != null && ex.Error.Message != null && ex.Error.Message.ToLower() != Properties.Resources.Error_NoAssignedManagerForUser) {
                    // Only a message that differs from the resource text after lowercasing is
                    // rethrown. A matching message, a missing message or a missing error object
                    // are all treated as no assigned manager, and userManager stays null.
                    throw ex;
                }
            }
            catch (AggregateException ex) {
                // Inside an AggregateException, a NotFound ServiceException returns an empty table
                // at once. Any other inner ServiceException whose lowercased message differs from
                // the fixed text is rethrown unwrapped, and every remaining case falls through to
                // rethrow the AggregateException itself.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(ServiceException)) {
                    var innerEx = (ServiceException)ex.InnerException;
                    if (innerEx.StatusCode == HttpStatusCode.NotFound) {
                        return ConvertToDataTable(new List<Microsoft.Graph.User>());
                    }

                    if (innerEx.Error != null
                        && innerEx.Error.Message != null
                        && string.Compare("resource 'manager' does not exist or one of its queried reference-property objects are not present.", innerEx.Error.Message.ToLower())
                            != 0) {
                        throw innerEx;
                    }
                }

                throw ex;
            }

            try {
                // The manager is read again by its id so it carries the shared select list. When
                // no manager was found, Manager keeps whatever the first read returned.
                user.Manager = userManager == null
                                ? user.Manager
                                : AsyncHelper.RunSync(async () => await GraphConnection.Users[userManager.Id]
                                                                                .Request()
                                                                                .Select(GraphUserPropertiesForSelect)
                                                                                .GetAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            // The as-cast gives null for a manager that is not a User, and the single-user
            // conversion turns null into a null table.
            return ConvertToDataTable(user.Manager as Microsoft.Graph.User);
        }

        /// <summary>
        /// Resolves a user from either an object id or a sign-in name and returns it as a one-row
        /// table. An input containing '@' is first searched for by user principal name prefix,
        /// which also covers guest accounts whose names embed the external address. When no search
        /// result matches, the method falls back to a direct lookup by the input string.
        /// </summary>
        internal DataTable GetUserByObjectId(string objectId) {
            if (string.IsNullOrWhiteSpace(objectId)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_Account_DisplayName);
            }
            if (!Common.IsValidAadObjectId(objectId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, objectId), "objectId");
            }

            if (objectId.Contains("@")) {
                string accountName;

                if (objectId.ToLowerInvariant().Contains("#ext#")) {
                    accountName = objectId;
                }
                else {
                    var objectIdParts = objectId.Split('@');
                    accountName = objectIdParts[0];
                }

                var userName = objectId.Replace('@', '_');
                try {
                    foreach (var resultUser in AsyncHelper.RunSync(async () => {
                        // Single quotes are doubled so the value stays inside the OData string
                        // literal; for example a'b becomes a''b.
                        var userCollectionPage = await GraphConnection.Users
                                                                      .Request()
                                                                      .Filter($"startsWith(userPrincipalName, '{accountName.Replace("'", "''")}')")
                                                                      .GetAsync();
                        var userDirectReportsCollectionWithReferencesPage = userCollectionPage;

                        var results = new List<DirectoryObject>();
                        // The callback receives users but stores them in a DirectoryObject list,
                        // and OfType narrows that list back to users after all pages have been
                        // read.
                        await PageIterator<Microsoft.Graph.User>
                            .CreatePageIterator(
                                GraphConnection,
                                userDirectReportsCollectionWithReferencesPage,
                                (directoryObject) => {
                                    results.Add(directoryObject);
                                    return true;
                                }
                            ).IterateAsync();

                        return results.OfType<Microsoft.Graph.User>();
                    })) {
                        if (resultUser.UserPrincipalName.Equals(objectId, StringComparison.OrdinalIgnoreCase)) {
                            // The match is read again by id with the select list so the row has
                            // the same columns as other user reads. Unlike the direct path below,
                            // no manager is attached on this path.
                            var resultUserWithManager = AsyncHelper.RunSync(async () => await GraphConnection.Users[resultUser.Id]
                                                                                                     .Request()
                                                                                                     .Select(GraphUserPropertiesForSelect)
                                                                                                     .GetAsync());

                            return ConvertToDataTable(resultUserWithManager);
                        }
                        else if (resultUser.UserPrincipalName.ToLowerInvariant().Contains(userName.ToLowerInvariant())) {
                            var resultUserWithManager = AsyncHelper.RunSync(async () => await GraphConnection.Users[resultUser.Id]
                                                                                                             .Request()
                                                                                                             .Select(GraphUserPropertiesForSelect)
                                                                                                             .GetAsync());

                            return ConvertToDataTable(resultUserWithManager);
                        }
                    }
                }
                catch (AggregateException ex) {
                    if (ex.InnerException != null) {
                        throw ex.InnerException;
                    }
                    throw ex;
                }
            }

            Microsoft.Graph.User user;
            try {
                // Direct path for plain object ids, and for '@' inputs whose search found no
                // matching principal name.
                user = AsyncHelper.RunSync(async () => await GraphConnection.Users[objectId]
                                                                                        .Request()
                                                                                        .Select(GraphUserPropertiesForSelect)
                                                                                        .GetAsync());
                DirectoryObject userManager = null;
                try {
                    // Uses the same acceptance rule as GetManagerByObjectId: a ServiceException is
                    // swallowed only when its message, lowercased, equals the resource text, or
                    // when the error or message is missing.
                    userManager = AsyncHelper.RunSync(async () => await GraphConnection.Users[user.Id].Manager.Request().GetAsync());
                }
                catch (ServiceException ex) {
                    //Error_NoAssignedManagerForUser
                    if (ex.Error != null && ex.Error.Message != null && ex.Error.Message.ToLower() != Properties.Resources.Error_NoAssignedManagerForUser) {
                        throw ex;
                    }
                }
                // Manager is replaced by a second read of the manager with the select list, so the
                // bare object from the navigation call is not kept.
                user.Manager = userManager == null
                                ? user.Manager
                                : AsyncHelper.RunSync(async () => await GraphConnection.Users[userManager.Id]
                                                                                .Request()
                                                                                .Select(GraphUserPropertiesForSelect)
                                                                                .GetAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            return ConvertToDataTable(user);
        }

        /// <summary>
        /// Lists users across every page, either all of them or those matching an OData filter that
        /// is passed to Graph unchanged. A NotFound answer, whether thrown directly or wrapped in
        /// an AggregateException, yields an empty table instead of an exception.
        /// </summary>
        internal DataTable GetUsers(string filter) {
            try {
                if (string.IsNullOrEmpty(filter)) {
                    // Without a filter, Top(999) asks for up to 999 users per page; the filtered
                    // request leaves the page size to Graph.
                    return AsyncHelper.RunSync(async () => {
                        var usersCollectionPage = await GraphConnection.Users
                                                                   .Request()
                                                                   .Select(GraphUserPropertiesForSelect)
                                                                   .Top(999)
                                                                   .GetAsync();
                        var page = usersCollectionPage;
                        var users = new List<Microsoft.Graph.User>();

                        await PageIterator<Microsoft.Graph.User>
                              .CreatePageIterator(
                                  GraphConnection,
                                  page,
                                  (u) => {
                                      users.Add(u);
                                      return true;
                                  }
                              ).IterateAsync();

                        // The conversion runs inside the lambda, so RunSync returns the finished
                        // table rather than the user list.
                        return ConvertToDataTable(users);
                    });
                }
                else {
                    return AsyncHelper.RunSync(async () => {
                        var usersCollectionPage = await GraphConnection.Users
                                                                    .Request()
                                                                    .Filter(filter)
                                                                    .Select(GraphUserPropertiesForSelect)
                                                                    .GetAsync();
                        var page = usersCollectionPage;
                        var users = new List<Microsoft.Graph.User>();

                        await PageIterator<Microsoft.Graph.User>
                              .CreatePageIterator(
                                  GraphConnection,
                                  page,
                                  (u) => {
                                      users.Add(u);
                                      return true;
                                  }
                              ).IterateAsync();

                        return ConvertToDataTable(users);

                    });
                }
            }
            catch (ServiceException ex) {
                if (ex.StatusCode == HttpStatusCode.NotFound) {
                    return ConvertToDataTable(new List<Microsoft.Graph.User>());
                }

                throw ex;
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null
                    && ex.InnerException.GetType() == typeof(ServiceException)
                    && ((ServiceException)ex.InnerException).StatusCode == HttpStatusCode.NotFound) {
                    return ConvertToDataTable(new List<Microsoft.Graph.User>());
                }
                throw ex;
            }
        }

        /// <summary>
        /// Collects users reachable from a group by a breadth-first walk. Each dequeued group
        /// contributes its user members, and the groups the current group itself belongs to, as
        /// reported by getMemberGroups, are queued next. Two sets keyed case-insensitively by id
        /// keep a group from being queued twice and a user from being listed twice, which also ends
        /// the walk when memberships form a cycle.
        /// </summary>
        internal DataTable GetUsersInGroupById(string groupId) {
            if (string.IsNullOrWhiteSpace(groupId)) {
                throw new ArgumentNullException(Properties.Resources.UserSvcObj_GroupId_DisplayName);
            }
            if (!Common.IsValidGuid(groupId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, groupId), "groupId");
            }

            Microsoft.Graph.Group rootGroup;
            try {
                rootGroup = AsyncHelper.RunSync(async () => await GraphConnection.Groups[groupId]
                                                                                        .Request()
                                                                                        .GetAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            // A null root gives a null table, whereas a group with no user members gives an empty
            // one.
            if (rootGroup == null) {
                return null;
            }

            Queue<Microsoft.Graph.Group> groupsQueue = new Queue<Microsoft.Graph.Group>();
            HashSet<string> groupIdsAlreadyQueued = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> userIdsAlreadyAdded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<Microsoft.Graph.User> users = new List<Microsoft.Graph.User>();

            //We want to do a breadth-first search to get all the users,
            // RECURSION WARNING: Make sure to always insert the new elements at
            //the end of the array, as this will have an impact on the breadth search
            // otherwise we might hit a StackOverflowException with large number of groups
            groupsQueue.Enqueue(rootGroup);
            // Marking the root as queued keeps it from being queued again if a later group reports
            // it among its member groups.
            groupIdsAlreadyQueued.Add(rootGroup.Id); //Technically no need to add the root Id

            try {
                while (groupsQueue.Count > 0) {
                    //get all the users in current group
                    var currentGroup = groupsQueue.Dequeue();
                    var resultUsersIn = AsyncHelper.RunSync(async () => {
                        // Members of every kind are paged through, then OfType keeps users only;
                        // groups found among the members are not queued from this list.
                        var groupMembersCollectionWithReferencesPage = await GraphConnection.Groups[currentGroup.Id].Members.Request().Expand("*").GetAsync();
                        var groupMembersCollectionWithReferencesPagePage = groupMembersCollectionWithReferencesPage;
                        var results = new List<DirectoryObject>();

                        await PageIterator<DirectoryObject>
                              .CreatePageIterator(
                                  GraphConnection,
                                  groupMembersCollectionWithReferencesPagePage,
                                  (directoryObject) => {
                                      results.Add(directoryObject);
                                      return true;
                                  }
                              ).IterateAsync();

                        return results.OfType<Microsoft.Graph.User>();

                    });

                    var resultGroupsIn = AsyncHelper.RunSync(async () => {
                        // getMemberGroups is a POST whose flag is false, so groups of every kind
                        // are returned, not only security-enabled ones. The result is a list of id
                        // strings, each of which is then read as a full group.
                        var iDirectoryObjectGetMemberGroupsCollectionPage = await GraphConnection
                                                                 .Groups[currentGroup.Id]
                                                                 .GetMemberGroups(false)
                                                                 .Request()
                                                                 .PostAsync();
                        var page = iDirectoryObjectGetMemberGroupsCollectionPage;
                        var memberGroupIds = new List<string>();

                        await PageIterator<string>
                              .CreatePageIterator(
                                  GraphConnection,
                                  page,
                                  (directoryObject) => {
                                      // Add the group to our list of groups.
                                      memberGroupIds.Add(directoryObject);
                                      return true;
                                  }
                              ).IterateAsync();

                        var results = new List<Microsoft.Graph.Group>();

                        foreach (var memberGroupId in memberGroupIds) {
                            // This nested RunSync runs inside the outer RunSync lambda and sends
                            // one blocking GET per id, so a group with many memberships costs that
                            // many sequential requests.
                            var resultGroup = AsyncHelper.RunSync(async () => await GraphConnection.Groups[memberGroupId]
                                                                             .Request()
                                                                             .GetAsync());

                            results.Add(resultGroup);
                        }

                        return results;
                    });

                    // Users are appended in discovery order: members of the root come first, then
                    // those found one level further out, and so on.
                    if (resultUsersIn != null) {
                        foreach (var user in resultUsersIn) {
                            if (!userIdsAlreadyAdded.Contains(user.Id)) {
                                users.Add(user);
                                userIdsAlreadyAdded.Add(user.Id);
                            }
                        }
                    }
                    if (resultGroupsIn != null) {
                        foreach (var resultGroupIn in resultGroupsIn) {
                            //only insert in queue if not already done before
                            if (!groupIdsAlreadyQueued.Contains(resultGroupIn.Id)) {
                                groupsQueue.Enqueue(resultGroupIn);
                                groupIdsAlreadyQueued.Add(resultGroupIn.Id);
                            }
                        }
                    }
                }
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            return ConvertToDataTable(users);
        }

        /// <summary>
        /// Patches a user with a fixed set of fields copied from the input, reads it again with the
        /// select list, and then links a manager if one was given. The manager is resolved before
        /// the patch, so a bad manager id stops the call before the user changes. A failure in the
        /// manager PUT happens after the patch has already been applied.
        /// </summary>
        internal DataTable UpdateUser(Microsoft.Graph.User user, string managerId) {
            Microsoft.Graph.User manager = null;
            // A null user passes this check; only a non-empty Id must have the object-id format.
            if (user != null && !string.IsNullOrEmpty(user.Id) && !Common.IsValidAadObjectId(user.Id)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, user.Id), "user.Id");
            }

            if (!string.IsNullOrEmpty(managerId)) {
                if (!Common.IsValidAadObjectId(managerId)) {
                    throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, managerId), "managerId");
                }
                try {
                    manager = AsyncHelper.RunSync(async () => await GraphConnection.Users[managerId]
                                                                                   .Request()
                                                                                   .GetAsync());
                }
                catch (AggregateException asyncEx) {
                    // Only inner exceptions whose type is exactly ServiceException or exactly
                    // Exception are rethrown unwrapped. Any other inner type, subclasses included,
                    // leaves the AggregateException to be rethrown.
                    if (asyncEx.InnerException != null) {
                        Exception ex = asyncEx.InnerException;
                        if (ex.GetType() == typeof(ServiceException)) {
                            throw (ServiceException)ex;
                        }
                        if (ex.GetType() == typeof(Exception)) {
                            throw ex;
                        }
                    }
                    throw asyncEx;
                }
            }

            // A fresh object is built from the listed properties, which mirror the select list, so
            // properties of the input outside this list are not copied into the patch.
            var userForUpdate = new Microsoft.Graph.User {
                Id = user.Id,
                BusinessPhones = user.BusinessPhones,
                DisplayName = user.DisplayName,
                GivenName = user.GivenName,
                JobTitle = user.JobTitle,
                Mail = user.Mail,
                MobilePhone = user.MobilePhone,
                OfficeLocation = user.OfficeLocation,
                PreferredLanguage = user.PreferredLanguage,
                Surname = user.Surname,
                UserPrincipalName = user.UserPrincipalName,
                AccountEnabled = user.AccountEnabled,
                City = user.City,
                Country = user.Country,
                Department = user.Department,
                PasswordProfile = user.PasswordProfile,
                MailNickname = user.MailNickname,
                Manager = user.Manager,
                OtherMails = user.OtherMails,
                PasswordPolicies = user.PasswordPolicies,
                CompanyName = user.CompanyName,
                PostalCode = user.PostalCode,
                State = user.State,
                StreetAddress = user.StreetAddress,
                UsageLocation = user.UsageLocation,
                FaxNumber = user.FaxNumber
            };

            Microsoft.Graph.User updatedUser = null;
            try {
                // The result of UpdateAsync is overwritten by the fresh read just below, and that
                // read's Id addresses the manager PUT.
                updatedUser = AsyncHelper.RunSync(async () => await GraphConnection.Users[user.Id]
                                                                .Request()
                                                                .UpdateAsync(userForUpdate));

                updatedUser = AsyncHelper.RunSync(async () => await GraphConnection.Users[user.Id]
                                                                    .Request()
                                                                    .Select(GraphUserPropertiesForSelect)
                                                                    .GetAsync());

                if (manager != null) {
                    AsyncHelper.RunSync(async () => await GraphConnection.Users[updatedUser.Id]
                                                                                .Manager
                                                                                .Reference
                                                                                .Request()
                                                                                .PutAsync(manager.Id));
                }
            }
            catch (AggregateException asyncEx) {
                // Here the second exact-type test is for SystemException rather than Exception;
                // any other inner type falls through to rethrow the AggregateException.
                if (asyncEx.InnerException != null) {
                    Exception ex = asyncEx.InnerException;
                    if (ex.GetType() == typeof(ServiceException)) {
                        throw (ServiceException)ex;
                    }
                    if (ex.GetType() == typeof(SystemException)) {
                        throw (SystemException)ex;
                    }
                }
                throw asyncEx;
            }

            // The returned row reflects the user after the patch but before the manager link.
            return ConvertToDataTable(updatedUser);
        }

        /// <summary>
        /// Builds a table from the common schema and lets ReturnStatus add the single status row.
        /// The license operations use it so callers get a table even for a failure that is reported
        /// without an exception.
        /// </summary>
        private DataTable ConvertToDataTable(ReturnStatus result) {
            var returnTable = GetReturnTable();
            ReturnStatus.AddRow(returnTable, result);
            return returnTable;
        }

        /// <summary>
        /// Null maps to a null table rather than an empty one, which is why single-user lookups
        /// that find nothing return null.
        /// </summary>
        private DataTable ConvertToDataTable(Microsoft.Graph.User user) {
            if (user == null) {
                return null;
            }

            var returnTable = GetReturnTable();
            UserServiceObject.AddRow(returnTable, user);
            return returnTable;
        }

        /// <summary>
        /// An empty sequence is handed to AddRows as is, so callers still get a table rather than
        /// null.
        /// </summary>
        private DataTable ConvertToDataTable(IEnumerable<Microsoft.Graph.User> users) {
            var returnTable = GetReturnTable();
            UserServiceObject.AddRows(returnTable, users);
            return returnTable;
        }

        /// <summary>
        /// Appends users to an existing table, or to a new one when null is passed, so results can
        /// be gathered across several calls.
        /// </summary>
        private DataTable ConvertToDataTable(DataTable dataTable, IEnumerable<Microsoft.Graph.User> users) {
            if (dataTable == null) {
                dataTable = GetReturnTable();
            }
            UserServiceObject.AddRows(dataTable, users);
            return dataTable;
        }


        /// <summary>
        /// Looks the role up as a group by display name through GetGroup, taking the first match on
        /// the first page of results.
        /// </summary>
        internal DataTable GetRoleByDisplayName(string displayName) {
            Microsoft.Graph.Group returnGroup = GetGroup(displayName);
            return ConvertToDataTable(returnGroup);
        }

        /// <summary>
        /// Reads a directory role by id and returns its user members; other member kinds are
        /// dropped. A null or empty roleId skips the format check, and a null role read gives a
        /// null table.
        /// </summary>
        internal DataTable GetUsersInRoleById(string roleId) {
            if (!string.IsNullOrEmpty(roleId) && !Common.IsValidGuid(roleId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, roleId), "roleId");
            }

            IEnumerable<Microsoft.Graph.User> userDirectoryObjects;

            try {
                // The role is read first only to confirm it exists; its members are then read
                // separately across every page.
                var role = AsyncHelper.RunSync(async () => await GraphConnection.DirectoryRoles[roleId]
                                                .Request()
                                                .GetAsync());

                if (role == null) {
                    return null;
                }

                userDirectoryObjects = AsyncHelper.RunSync(async () => {
                    var directoryRoleMembersCollectionWithReferencesPage = await GraphConnection.DirectoryRoles[roleId].Members.Request().Expand("*").GetAsync();
                    var directoryRoleMembersCollectionWithReferencesPagePage = directoryRoleMembersCollectionWithReferencesPage;
                    var results = new List<DirectoryObject>();

                    await PageIterator<DirectoryObject>
                          .CreatePageIterator(
                              GraphConnection,
                              directoryRoleMembersCollectionWithReferencesPagePage,
                              (directoryObject) => {
                                  results.Add(directoryObject);
                                  return true;
                              }
                          ).IterateAsync();

                    return results.OfType<Microsoft.Graph.User>();
                });
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            return ConvertToDataTable(userDirectoryObjects);
        }

        /// <summary>
        /// Finds a directory role whose description equals the given text and returns its user
        /// members as a table. The role is the first result of the first page, and no match gives a
        /// null table.
        /// </summary>
        internal DataTable GetUsersInRoleByName(string roleName) {
            IEnumerable<Microsoft.Graph.User> userDirectoryObjects;
            try {
                var role = AsyncHelper.RunSync(async () => await GraphConnection.DirectoryRoles
                                                                                .Request()
                                                                                .Filter($"description eq '{roleName?.Replace("'", "''")}'")
                                                                                .GetAsync()).FirstOrDefault();

                if (role == null) {
                    return null;
                }

                userDirectoryObjects = AsyncHelper.RunSync(async () => {
                    // Unlike GetUsersInRoleById, members are requested here without Expand.
                    var directoryRoleMembersCollectionWithReferencesPage = await GraphConnection.DirectoryRoles[role.Id].Members.Request().GetAsync();
                    var directoryRoleMembersCollectionWithReferencesPagePage = directoryRoleMembersCollectionWithReferencesPage;
                    var results = new List<DirectoryObject>();

                    await PageIterator<DirectoryObject>
                          .CreatePageIterator(
                              GraphConnection,
                              directoryRoleMembersCollectionWithReferencesPagePage,
                              (directoryObject) => {
                                  results.Add(directoryObject);
                                  return true;
                              }
                          ).IterateAsync();

                    return results.OfType<Microsoft.Graph.User>();
                });
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }
            return ConvertToDataTable(userDirectoryObjects);
        }

        /// <summary>
        /// Returns the first directory role whose displayName equals the given text, or null; only
        /// the first page of results is examined. The Graph client is passed in, so this static
        /// helper does not touch the instance's lazy connection.
        /// </summary>
        private static Microsoft.Graph.DirectoryRole GetRole(GraphServiceClient graphConnection, string displayName) {
            try {
                var rolesAll = AsyncHelper.RunSync(async () => await graphConnection.DirectoryRoles
                                                                    .Request()
                                                                    .Filter($"displayName eq '{displayName?.Replace("'", "''")}'")
                                                                    .GetAsync());
                var role = rolesAll.FirstOrDefault();


                return role;
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Adds every listed user to every listed group, both given as comma-separated ids. All ids
        /// are format-checked before any Graph request, so one malformed entry fails the whole call
        /// with nothing changed. A Graph failure part way through leaves the earlier additions in
        /// place.
        /// </summary>
        internal void AddUsersToGroups(string userAccounts, string groupIds) {
            if (string.IsNullOrWhiteSpace(userAccounts)) {
                throw new ArgumentNullException(Properties.Resources.UserGroupSvcObj_UserAccounts_DisplayName);
            }
            if (string.IsNullOrWhiteSpace(groupIds)) {
                throw new ArgumentNullException(Properties.Resources.UserGroupSvcObj_GroupIds_DisplayName);
            }

            var userObjectIds = userAccounts.Split(',');
            foreach (var userObjectId in userObjectIds) {
                if (!string.IsNullOrEmpty(userObjectId) && !Common.IsValidAadObjectId(userObjectId)) {
                    throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, userObjectId), "userAccounts");
                }
            }
            var groupObjectIds = groupIds.Split(',');
            foreach (var groupObjectId in groupObjectIds) {
                if (!string.IsNullOrEmpty(groupObjectId) && !Common.IsValidGuid(groupObjectId)) {
                    throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, groupObjectId), "groupIds");
                }
            }

            // Get returns a lazy sequence, so each user is requested from Graph again on every
            // pass of the inner loop, once per group. Groups are read through the generic
            // directory-objects endpoint and cast to Group.
            var users = Get<Microsoft.Graph.User>(userObjectIds);
            foreach (var group in Get<Microsoft.Graph.Group>(groupObjectIds)) {
                foreach (var user in users) {
                    try {
                        // Posts a membership reference built from the user object that was just
                        // read.
                        AsyncHelper.RunSync(async () => await GraphConnection.Groups[group.Id]
                                                              .Members
                                                              .References
                                                              .Request()
                                                              .AddAsync(user));

                    }
                    catch (AggregateException ex) {
                        if (ex.InnerException != null) {
                            throw ex.InnerException;
                        }
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Posts the supplied group as a new one and returns Graph's result as a one-row table. A
        /// supplied Id must be a GUID; a null or empty Id skips the check.
        /// </summary>
        internal DataTable CreateGroup(Microsoft.Graph.Group group) {
            if (group != null && !string.IsNullOrEmpty(group.Id) && !Common.IsValidGuid(group.Id)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, group.Id), "group.Id");
            }

            Microsoft.Graph.Group resultGroup;
            try {
                resultGroup = AsyncHelper.RunSync(async () => await GraphConnection.Groups
                                                         .Request()
                                                         .AddAsync(group));
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;

            }

            return ConvertToDataTable(resultGroup);
        }

        /// <summary>
        /// Deletes a group by GUID without reading it first, so a missing group fails at the delete
        /// request itself.
        /// </summary>
        internal void DeleteGroup(string objectId) {
            if (string.IsNullOrWhiteSpace(objectId)) {
                throw new ArgumentNullException(Properties.Resources.GroupSvcObj_ObjectId_DisplayName);
            }
            if (!string.IsNullOrEmpty(objectId) && !Common.IsValidGuid(objectId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, objectId), "objectId");
            }

            try {
                AsyncHelper.RunSync(async () => await GraphConnection.Groups[objectId]
                                                                             .Request()
                                                                             .DeleteAsync());
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Same lookup as GetRoleByDisplayName: the first group on the first page whose displayName
        /// equals the text.
        /// </summary>
        internal DataTable GetGroupByDisplayName(string displayName) {
            Microsoft.Graph.Group rootGroup = GetGroup(displayName);
            return ConvertToDataTable(rootGroup);
        }

        /// <summary>
        /// Reads the group through the generic directory-objects endpoint; the as-cast inside Get
        /// yields null when the id names something other than a group.
        /// </summary>
        internal DataTable GetGroupByObjectId(string objectId) {
            if (string.IsNullOrWhiteSpace(objectId)) {
                throw new ArgumentNullException(Properties.Resources.GroupSvcObj_ObjectId_DisplayName);
            }
            if (!string.IsNullOrEmpty(objectId) && !Common.IsValidGuid(objectId)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, objectId), "objectId");
            }

            var group = Get<Microsoft.Graph.Group>(objectId);
            return ConvertToDataTable(group);
        }

        /// <summary>
        /// Validates the account and then delegates to GetGroupByUserAccount for the membership
        /// read.
        /// </summary>
        internal DataTable GetGroupByUser(string userAccount) {
            if (string.IsNullOrWhiteSpace(userAccount)) {
                throw new ArgumentNullException(Properties.Resources.GroupSvcObj_UserAccount_DisplayName);
            }
            if (!Common.IsValidAadObjectId(userAccount)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, userAccount), "userAccount");
            }

            return GetGroupByUserAccount(userAccount);
        }

        /// <summary>
        /// Lists groups matching an OData filter, up to 999 per page, following every page; the
        /// filter is passed to Graph unchanged. Unlike GetUsers, a NotFound answer is not turned
        /// into an empty table.
        /// </summary>
        internal DataTable GetGroups(string filter) {
            try {
                return AsyncHelper.RunSync(async () => {
                    var groupsCollectionPage = await GraphConnection.Groups
                                                                .Request()
                                                                .Filter(filter)
                                                                .Top(999)
                                                                .GetAsync();
                    var page = groupsCollectionPage;
                    var groups = new List<Microsoft.Graph.Group>();

                    await PageIterator<Microsoft.Graph.Group>
                          .CreatePageIterator(
                              GraphConnection,
                              page,
                              (g) => {
                                  // Add the group to our list of groups.
                                  groups.Add(g);
                                  return true;
                              }
                          ).IterateAsync();

                    return ConvertToDataTable(groups);
                });
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Removes every listed user from every listed group by deleting each membership reference.
        /// Ids are format-checked before any request. A Graph failure part way through leaves the
        /// earlier removals in place.
        /// </summary>
        internal void RemoveUsersFromGroups(string userAccounts, string groupIds) {
            if (string.IsNullOrWhiteSpace(userAccounts)) {
                throw new ArgumentNullException(Properties.Resources.UserGroupSvcObj_UserAccounts_DisplayName);
            }
            if (string.IsNullOrWhiteSpace(groupIds)) {
                throw new ArgumentNullException(Properties.Resources.UserGroupSvcObj_GroupIds_DisplayName);
            }

            var userObjectIds = userAccounts.Split(',');
            foreach (var userObjectId in userObjectIds) {
                if (!string.IsNullOrEmpty(userObjectId) && !Common.IsValidAadObjectId(userObjectId)) {
                    throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, userObjectId), "userAccounts");
                }
            }
            var groupObjectIds = groupIds.Split(',');
            foreach (var groupObjectId in groupObjectIds) {
                if (!string.IsNullOrEmpty(groupObjectId) && !Common.IsValidGuid(groupObjectId)) {
                    throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, groupObjectId), "groupIds");
                }
            }

            var users = Get<Microsoft.Graph.User>(userObjectIds);

            foreach (var group in Get<Microsoft.Graph.Group>(groupObjectIds)) {
                // The ids of the fetched objects are checked again before each delete, so a
                // fetched group or user with a malformed id stops the loop with an
                // ArgumentException.
                if (!string.IsNullOrEmpty(group.Id) && !Common.IsValidGuid(group.Id)) {
                    throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, group.Id), "groupIds.Id");
                }

                foreach (var user in users) {
                    if (!string.IsNullOrEmpty(user.Id) && !Common.IsValidAadObjectId(user.Id)) {
                        throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidAADObjectID, user.Id), "userAccounts.Id");
                    }

                    try {
                        AsyncHelper.RunSync(async () => await GraphConnection.Groups[group.Id]
                                                                .Members[user.Id]
                                                                .Reference
                                            .Request()
                                            .DeleteAsync());
                    }
                    catch (AggregateException ex) {
                        if (ex.InnerException != null) {
                            throw ex.InnerException;
                        }
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Patches only the description, display name and mail nickname of the group addressed by
        /// the input's Id, and returns Graph's UpdateAsync result as the table.
        /// </summary>
        internal DataTable UpdateGroup(Microsoft.Graph.Group group) {
            if (group != null && !string.IsNullOrEmpty(group.Id) && !Common.IsValidGuid(group.Id)) {
                throw new ArgumentException(string.Format(Properties.Resources.Error_InvalidGuid, group.Id), "group.Id");
            }

            Microsoft.Graph.Group resultGroup;

            var updateGroup = new Microsoft.Graph.Group { Id = group.Id, Description = group.Description, DisplayName = group.DisplayName, MailNickname = group.MailNickname };
            try {
                resultGroup = AsyncHelper.RunSync(async () => await GraphConnection.Groups[updateGroup.Id]
                                                                .Request()
                                                                .UpdateAsync(updateGroup));
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            return ConvertToDataTable(resultGroup);
        }

        /// <summary>
        /// Group counterpart of the user list conversion; the schema still comes from the first
        /// service object.
        /// </summary>
        private DataTable ConvertToDataTable(IEnumerable<Microsoft.Graph.Group> groups) {
            var returnTable = GetReturnTable();
            GroupServiceObject.AddRows(returnTable, groups);
            return returnTable;
        }

        private DataTable ConvertToDataTable(DataTable dataTable, IEnumerable<Microsoft.Graph.Group> groups) {
            if (dataTable == null) {
                dataTable = GetReturnTable();
            }
            GroupServiceObject.AddRows(dataTable, groups);
            return dataTable;
        }

        /// <summary>
        /// A null group is passed to GroupServiceObject.AddRow as is, so the outcome for a lookup
        /// that found nothing depends on that method.
        /// </summary>
        private DataTable ConvertToDataTable(Microsoft.Graph.Group group) {
            var returnTable = GetReturnTable();
            GroupServiceObject.AddRow(returnTable, group);
            return returnTable;
        }

        /// <summary>
        /// Returns the first group whose displayName equals the text, or null when there is none.
        /// Quotes are doubled for the OData literal, and only CurrentPage of the first response is
        /// examined.
        /// </summary>
        private Microsoft.Graph.Group GetGroup(string displayName) {
            try {
                var groupCollectionPage = AsyncHelper.RunSync(async () => await GraphConnection.Groups
                                                .Request()
                                                .Filter($"displayName eq '{displayName?.Replace("'", "''")}'")
                                                .GetAsync());

                var searchResultGroups = groupCollectionPage.CurrentPage;

                return searchResultGroups.FirstOrDefault();
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Returns the groups a user belongs to directly, read through memberOf across every page.
        /// Directory roles and other kinds in that list are dropped by OfType. A null account gives
        /// a null table.
        /// </summary>
        private DataTable GetGroupByUserAccount(string account) {
            if (account == null) {
                return null;
            }

            IEnumerable<Microsoft.Graph.Group> memberGroups;
            try {
                memberGroups = AsyncHelper.RunSync(async () => {
                    var memberGroupsCollectionWithReferencesPage = await GraphConnection
                                                                 .Users[account]
                                                                 .MemberOf
                                                                 .Request()
                                                                 .GetAsync();
                    var memberGroupsCollectionWithReferencesPagePage = memberGroupsCollectionWithReferencesPage;
                    var results = new List<DirectoryObject>();

                    await PageIterator<DirectoryObject>
                          .CreatePageIterator(
                              GraphConnection,
                              memberGroupsCollectionWithReferencesPagePage,
                              (directoryObject) => {
                          // Add the group to our list of groups.
                          results.Add(directoryObject);
                                  return true;
                              }
                          ).IterateAsync();

                    return results.OfType<Microsoft.Graph.Group>();
                });
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }

            return ConvertToDataTable(memberGroups);
        }

        /// <summary>
        /// Reads every setting once from the broker's service configuration, so this instance does
        /// not see later changes to that configuration. Values that are missing or do not parse
        /// fall back to defaults; for example, a page size of abc gives 100, a page limit of abc
        /// gives 1, and a filter flag that is not true or false gives false.
        /// </summary>
        public AzureAadConnector(AadServiceBroker aadServiceBroker) {
            _aadServiceBroker = aadServiceBroker;

            var con = _aadServiceBroker.Service.ServiceConfiguration;
            _realmID = con[Properties.Resources.ConfigSetting_Realm] as string;
            _clientId = con[Properties.Resources.ConfigSetting_ClientId] as string;
            _clientSecret = con[Properties.Resources.ConfigSetting_ClientSecret] as string;
            if (!bool.TryParse(con[Properties.Resources.ConfigSetting_FilterInAAD] as string, out _filterAAD)) {
                _filterAAD = false;
            }

            if (!int.TryParse(con[Properties.Resources.ConfigSetting_ResultPageSize] as string, out _resultSize)) {
                _resultSize = 100;
            }

            if (!int.TryParse(con[Properties.Resources.ConfigSetting_ResultPageLimit] as string, out _resultLimit)) {
                _resultLimit = 1;
            }

            // Only OAuth mode stores a token. In any other mode _accessToken stays null and
            // GetAadJwtToken requests a token with the client credentials instead.
            if (con.ServiceAuthentication.AuthenticationMode == AuthenticationMode.OAuth) {
                _accessToken = con.ServiceAuthentication.OAuthToken;
            }
        }

        /// <summary>
        /// Replacing the broker changes only where the table schema comes from; nothing read in the
        /// constructor is refreshed.
        /// </summary>
        public AadServiceBroker AadServiceBroker {
            get => _aadServiceBroker;
            set => _aadServiceBroker = value;
        }

        /// <summary>
        /// This and the following properties are read-only views of the values set in the
        /// constructor.
        /// </summary>
        public string AccessToken => _accessToken;

        public string ClientId => _clientId;

        public string ClientSecret => _clientSecret;

        public string Realm => _realmID;

        public bool FilterAAD => _filterAAD;

        public int ResultSize => _resultSize;

        public int ResultLimit => _resultLimit;

        /// <summary>
        /// Builds the Graph client on first access. The token is fetched once at that moment and
        /// captured by the delegate, which sets it as the bearer header on every request. It is not
        /// renewed for later requests made through this instance.
        /// </summary>
        private GraphServiceClient GraphConnection {
            get {
                if (_graphConnection == null) {
                    var token = GetAadJwtToken();

                    _graphConnection = new GraphServiceClient(
                        new DelegateAuthenticationProvider(
                            (requestMessage) => {
                                requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.AccessToken);
                                return System.Threading.Tasks.Task.CompletedTask;
                            }), null);
                }

                return _graphConnection;
            }
        }

        /// <summary>
        /// Reads one object: users through the users endpoint, anything else through
        /// directoryObjects. The as-cast gives null when the returned object is not a T, for
        /// example when a user id is passed with T set to Group.
        /// </summary>
        internal T Get<T>(string objectId) where T : DirectoryObject {
            try {
                if (typeof(T) == typeof(Microsoft.Graph.User)) {
                    return AsyncHelper.RunSync(async () => {
                        var directoryObject = await GraphConnection.Users[objectId].Request().GetAsync();
                        return directoryObject as T;
                    });
                }
                return AsyncHelper.RunSync(async () => {
                    var directoryObject = await GraphConnection.DirectoryObjects[objectId].Request().GetAsync();
                    return directoryObject as T;
                });
            }
            catch (AggregateException ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Iterator version of Get: no request is sent until the sequence is enumerated, and each
        /// enumeration sends one GET per id again. The hard cast throws InvalidCastException when
        /// an id names an object of another type, unlike the single-id overload.
        /// </summary>
        internal IEnumerable<T> Get<T>(params string[] objectIds) where T : DirectoryObject {
            if (typeof(T) == typeof(Microsoft.Graph.User)) {
                foreach (var objectId in objectIds) {
                    DirectoryObject directoryObject;
                    try {
                        directoryObject = AsyncHelper.RunSync(async () => await GraphConnection.Users[objectId].Request().GetAsync());
                    }
                    catch (AggregateException ex) {
                        if (ex.InnerException != null) {
                            throw ex.InnerException;
                        }
                        throw ex;
                    }

                    yield return (T)directoryObject;
                }
            }
            else {
                foreach (var objectId in objectIds) {
                    DirectoryObject directoryObject;
                    try {
                        directoryObject = AsyncHelper.RunSync(async () => await GraphConnection.DirectoryObjects[objectId].Request().GetAsync());
                    }
                    catch (AggregateException ex) {
                        if (ex.InnerException != null) {
                            throw ex.InnerException;
                        }
                        throw ex;
                    }

                    yield return (T)directoryObject;
                }
            }
        }

        /// <summary>
        /// Uses the configured OAuth token when present. Otherwise it requests one from
        /// DirectoryDataServiceAuthorizationHelper with the realm, client id and secret read in the
        /// constructor.
        /// </summary>
        private AadJwtToken GetAadJwtToken() {
            AadJwtToken token = null;

            if (string.IsNullOrWhiteSpace(_accessToken)) {
                token = DirectoryDataServiceAuthorizationHelper.GetAuthorizationToken(_realmID, _clientId, _clientSecret);
            }
            else {
                token = new AadJwtToken { AccessToken = _accessToken };
            }

            return token;
        }

        /// <summary>
        /// Every returned table, whether for users, groups or status rows, takes its columns from
        /// the properties of the first service object registered on the broker's service.
        /// </summary>
        private DataTable GetReturnTable() {
            return AadServiceBroker.Service.ServiceObjects[0].Properties.ToTable();
        }
    }
}
