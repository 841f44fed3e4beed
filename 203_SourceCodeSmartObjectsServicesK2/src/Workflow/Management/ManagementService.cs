/*
 * Exposes workflow server administration as service methods: availability zones, error profiles
 * and error logs, project roles, action rights, worklist items and shares, out-of-office status,
 * process sets, versions and instances, string tables, admin permissions and instance thresholds.
 * Almost every method gets a server object from GetBaseAPIServer (or a connection from
 * GetK2Connection), makes one or a few calls inside a using block on its connection, and maps
 * results between server types and local types through static Convert and GetEnumerable helpers.
 * AccessMethod attributes set the broker type and the authorization level each method requires.
 * The paged list methods share state with the broker: they may set BrokerBase.HandledPaging and
 * BrokerBase.TotalRecordCount and always overwrite TotalPages. Methods that take IsClient hand the
 * work to Client.ManagementService instead of the management server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using K2WorkflowManagement = SourceCode.Workflow.Management.WorkflowManagementServer;
using SourceCode.Categories.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Filters;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.SmartObjects.Services.K2Management.Security;
using SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;
using SourceCode.SmartObjects.Services.K2Management.Workflow.Management.ProcessDependency;
using SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    /// <summary>
    /// Apart from TotalPages, the class keeps no state of its own between calls. TotalPages is
    /// overwritten by each paged list method (error logs, process instances, process permissions,
    /// worklist items), so read it right after the call it describes. Several methods call others
    /// in this class, and each such call obtains its own server from GetBaseAPIServer.
    /// </summary>
    public class ManagementService : K2ManagementServer<K2WorkflowManagement>
    {
        #region Private Constants

        private const String _lblWebExportLabel = "SmartForms Export Label";

        #endregion

        #region Public Properties

        /// <summary>
        /// The total number pages of items
        /// </summary>
        public Int32 TotalPages { get; private set; }
        #endregion

        #region Public Constructor

        /// <summary>
        /// The broker passed here becomes BrokerBase. Later methods read it for the caller's
        /// ManagementSitePermission, the session connection string, the paging flags and the total
        /// record count. Nested ManagementService instances created inside this class are built
        /// over the same broker.
        /// </summary>
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
        }
        #endregion

        #region The Service Methods
        /// <summary>
        /// Adds the availability zone.
        /// </summary>
        public void AddAvailabilityZone(AvailabilityZone Zone)
        {
            // Most methods here follow the same pattern: obtain a server, then wrap the work in
            // using on its Connection. The connection is disposed when the block ends, whether the
            // server call returns or throws, so nothing stays open between service calls.
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The local zone model is converted to the server's zone type before
                // ZoneCreateNew. Any error the server raises for an existing name propagates
                // unchanged.
                server.ZoneCreateNew(AvailabilityZone.Convert(Zone));
            }
        }

        /// <summary>
        /// Adds the availability zone hour.
        /// </summary>
        public void AddAvailabilityZoneHour(String ZoneName, AvailabilityHour Hour)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The zone is loaded and converted, Hour is appended with Concat and ToArray, and
                // the result is saved through SetAvailabilityZone under zone.Name. Existing hours
                // keep their order and the new hour goes last, so a zone with 2 hours ends with 3.
                // No duplicate check is made, so the same hour added twice is stored twice.
                var zone = AvailabilityZone.Convert(server.ZoneLoad(ZoneName));
                zone.Hours = zone.Hours.Concat(new[] { Hour }).ToArray();
                SetAvailabilityZone(zone);
            }
        }

        /// <summary>
        /// Adds the error profile.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Int32 AddErrorProfile(ErrorProfile ErrorProfile)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // A name clash is rejected before anything is created. A non-null lookup throws
                // with the ErrorErrorProfileExists resource formatted with the profile name.
                // Otherwise the Int32 returned by CreateErrorProfile is passed straight back.
                if (server.GetErrorProfile(ErrorProfile.Name) != null)
                    throw new Exception(String.Format(Resources.ErrorErrorProfileExists, ErrorProfile.Name));

                return server.CreateErrorProfile(Workflow.Management.ErrorProfile.Convert(ErrorProfile));
            }
        }

        /// <summary>
        /// Adds default available project roles.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean AddProjectRoles(Role[] Roles)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The role array is converted in one step, and the server's Boolean is returned as
                // is.
                return server.CreateRoles(Workflow.Management.Role.Convert(Roles));
            }
        }

        /// <summary>
        /// Adds the project roles for process.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean AddProjectRolesForProcess(Role[] Roles, Int32 ProcSetId)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Same conversion as AddProjectRoles, but ProcSetId scopes the new roles to one
                // process set.
                return server.CreateRolesForProcess(Workflow.Management.Role.Convert(Roles), ProcSetId);
            }
        }

        /// <summary>
        /// Adds a string table entry.
        /// </summary>
        public Boolean AddStringTableEntry(String PrimaryFolder, String InitialName, String Name, String Value)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.AddStringTableEntry(PrimaryFolder, Name, Value);
            }
        }

        /// <summary>
        /// Determines whether an availability zone exists.
        /// </summary>
        public Boolean AvailabilityZoneExists(String ZoneName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.ZoneExists(ZoneName);
            }
        }

        /// <summary>
        /// Converts the user roles to roles.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Role[] ConvertToRole(Security.UserRoleManager.Management.UserRole[] UserRoles)
        {
            // A pure conversion with no server call, so no connection is opened. Access is still
            // limited to workflow admins on the Management broker by the attribute.
            return Workflow.Management.Role.Convert(UserRoles).ToArray();
        }

        /// <summary>
        /// Delegates a worklist item.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DelegateWorklistItem(Int32 ProcInstID, Int32 ActID, Int32 ActInstID, Int32 ActInstDestID, Int32 EventID, String ActionName, String ActionerName, String ActionerType, String Destination, Boolean Execute)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Destination becomes the actioner's name and ActionerName becomes FromUser. The
                // identifying ids (process instance, activity, activity instance, destination
                // instance, event) are copied as given.
                var actionInstanceRight = new SourceCode.Workflow.Management.ActionInstanceRight { ProcInstID = ProcInstID, ActID = ActID, ActInstID = ActInstID, ActInstDestID = ActInstDestID, EventID = EventID, Name = ActionName };
                actionInstanceRight.Actioner = new SourceCode.Workflow.Management.Actioner { Name = Destination };
                SourceCode.Workflow.Management.ActionerType actionerType;
                // ActionerType is parsed ignoring case, so "user" and "User" give the same value.
                // When the string names no enum member, TryParse returns false and leaves
                // actionerType at the enum's default value. That value is then used without any
                // further check.
                Enum.TryParse(ActionerType, true, out actionerType);
                actionInstanceRight.Actioner.ActionerType = actionerType;
                actionInstanceRight.Execute = Execute;
                actionInstanceRight.FromUser = ActionerName;

                var actionInstanceRights = new SourceCode.Workflow.Management.ActionInstanceRights();
                actionInstanceRights.Add(actionInstanceRight);
                // When Execute is false, the right is removed instead of saved.
                // DeleteActionInstanceRight gets the process instance, activity, activity
                // instance, destination instance, actioner name and actioner type. EventID, the
                // action name and FromUser are not sent on this path, and the collection built
                // above is used only when saving.
                if (!Execute)
                    return server.DeleteActionInstanceRight(actionInstanceRight.ProcInstID, actionInstanceRight.ActID, actionInstanceRight.ActInstID, actionInstanceRight.ActInstDestID, actionInstanceRight.Actioner.Name, actionInstanceRight.Actioner.ActionerType);
                return server.SaveActionInstanceRights(actionInstanceRights);
            }
        }

        /// <summary>
        /// Deletes the availability zone.
        /// </summary>
        public void DeleteAvailabilityZone(String ZoneName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Deleting an unknown zone does nothing. Existence is checked first, so ZoneDelete
                // runs only for a name the server reports as present.
                if (server.ZoneExists(ZoneName))
                    server.ZoneDelete(ZoneName);
            }
        }

        /// <summary>
        /// Deletes the availability zone for user.
        /// </summary>
        public void DeleteAvailabilityZoneForUser(String UserName)
        {
            // The using statement without braces covers just the single UserDeleteZone call.
            var server = GetBaseAPIServer();
            using (server.Connection)
                server.UserDeleteZone(UserName);
        }

        /// <summary>
        /// Deletes an error profile.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DeleteErrorProfile(Int32 ID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteErrorProfile(ID);
            }
        }

        /// <summary>
        /// Deletes an error profile.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DeleteErrorProfiles(ErrorProfile[] ErrorProfiles)
        {
            var server = GetBaseAPIServer();
            {
                using (server.Connection)
                {
                    // Profiles are deleted one at a time by Id, and each call's result is
                    // discarded. The method returns true once the loop finishes. If a delete
                    // throws, the loop stops, the exception propagates, and profiles deleted
                    // before it stay deleted.
                    foreach (var profile in ErrorProfiles)
                        server.DeleteErrorProfile(profile.Id);
                    return true;
                }
            }
        }

        /// <summary>
        /// Deletes the OOF users.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public void DeleteOOFUsers(OOFUser[] OOFUsers)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                foreach (var oofUser in OOFUsers)
                {
                    // Only the first OOF share returned for each user is unshared. A user with no
                    // OOF share is skipped without error. The Workspace broker allows any caller
                    // here, while the Management broker requires ServerAdmin.
                    var share = server.GetCurrentSharingSettings(oofUser.FQN, SourceCode.Workflow.Management.ShareType.OOF);
                    if (share.Count > 0)
                        server.UnShare(oofUser.FQN, share[0]);
                }
            }
        }

        /// <summary>
        /// Deletes a process definition.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DeleteProcessDefinition(String ProcessFullName, Int32 Version, Boolean DeleteLogEntries = false)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteProcessDefinition(ProcessFullName, Version, DeleteLogEntries);
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DeleteProcessDefinitionAndReportingSmartObjects(String ProcessFullName, Int32 Version, Boolean DeleteLogEntries = false, Boolean DeleteWorkflowReportingSmartObjects = false)
        {
            // The lookup runs inside a using on a fresh server connection. If no process set
            // matches ProcessFullName, false is returned before any delete is attempted. Otherwise
            // DeleteProcessDefinition is called with the same version and log-entry flag, and its
            // result is returned.
            using (GetBaseAPIServer().Connection)
            {
                var processSet = GetProcessSet(ProcessFullName);

                if (processSet == null)
                    return false;

                var defaultVersion = GetDefaultVersion(processSet.ProcSetID);

                return DeleteProcessDefinition(ProcessFullName, Version, DeleteLogEntries);
            }
        }

        /// <summary>
        /// Deletes the process instances.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DeleteProcessInstances(Int32 ProcInstID, Boolean DeleteLogEntries = false)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteProcessInstances(ProcInstID, DeleteLogEntries);
            }
        }

        /// <summary>
        /// Deletes the process instances.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DeleteProcessInstancesWithProcessInstanceInfoArray(ProcessInstanceInfo[] ProcInstIDs, Boolean DeleteLogEntries = false)
        {
            // Only ProcInstID is taken from each info object, and all ids go to the array overload
            // of DeleteProcessInstances in one server call. An empty input gives an empty id
            // array.
            var ids = ProcInstIDs.Select(procInstInfo => procInstInfo.ProcInstID).ToArray();
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteProcessInstances(ids, DeleteLogEntries);
            }
        }

        /// <summary>
        /// Deletes the run as user.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean DeleteRunAsUser(Guid ObjectGuid, Int32 ProcID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteRunAsUser(ObjectGuid, ProcID);
            }
        }

        /// <summary>
        /// Deletes a string table entry.
        /// </summary>
        public Boolean DeleteStringTableEntry(String PrimaryFolder, String Name, String Value)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.DeleteStringTableEntry(PrimaryFolder, Name);
            }
        }

        /// <summary>
        /// Gets the action instance rights.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ActionInstanceRight[] GetActionInstanceRights(Int32 ProcInstID, Int32 ActID, Int32 ActInstID, Int32 ActInstDestID, Int32 EventID, String ActionName = "", String ActionerName = "", String Destination = "")
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Null action or actioner names become empty strings before the query. Callers can
                // pass null explicitly even though the defaults are empty strings.
                var rights = server.GetActionInstanceRights(ProcInstID, ActID, ActInstID, ActInstDestID, EventID, ActionName ?? String.Empty, ActionerName ?? String.Empty);
                // With no Destination, the rights are converted as loaded.
                if (!String.IsNullOrEmpty(Destination))
                {
                    // If some right's name matches Destination, every right whose actioner name
                    // equals Destination (ignoring case, invariant culture) is dropped and the
                    // rest are returned. If none matches, all rights are returned with Execute set
                    // to false. That Select lambda sets Execute on the server objects themselves
                    // before they are converted.
                    if (rights.ContainsName(Destination))
                        return ActionInstanceRight.GetEnumarable(rights.Cast<SourceCode.Workflow.Management.ActionInstanceRight>().Where(x => !x.Actioner.Name.Equals(Destination, StringComparison.InvariantCultureIgnoreCase)).ToArray()).ToArray();
                    else
                        return ActionInstanceRight.GetEnumarable(rights.Cast<SourceCode.Workflow.Management.ActionInstanceRight>().Select(x => { x.Execute = false; return x; }).ToList().ToArray()).ToArray();
                }
                else
                    return ActionInstanceRight.GetEnumarable(rights.Cast<SourceCode.Workflow.Management.ActionInstanceRight>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the action rights.
        /// </summary>
        public ActionRight[] GetActionRights(Int32 EventId, String ActionName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ActionRight.GetEnumerable(server.GetActionRights(EventId, ActionName).Cast<SourceCode.Workflow.Management.ActionRight>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the CALRELIO admin permissions.
        /// </summary>
        /// <returns>A permission per CALRELIO User within the CALRELIO Server</returns>
        public AdminPermission[] GetAdminPermissions(String UserName = null)
        {
            // This method uses GetK2Connection rather than GetBaseAPIServer; the connection object
            // itself is disposed by the using.
            using (var connection = GetK2Connection())
            {
                // A non-empty UserName narrows the query with a regular filter on the user-name
                // field. Null or empty returns every admin permission. Both paths convert through
                // AdminPermission.GetEnumerable and pass CacheClient.UserRoleManager along.
                if (!String.IsNullOrEmpty(UserName))
                {
                    var filter = new SourceCode.Workflow.Management.Criteria.AdminPermissionCriteriaFilter();
                    filter.REGULAR_FILTER(AdminPermissionFields.UserName, UserName);
                    return AdminPermission.GetEnumerable(connection.Server.GetAdminPermissions(filter).Cast<SourceCode.Workflow.Management.AdminPermission>(), CacheClient.UserRoleManager).ToArray();
                }

                return AdminPermission.GetEnumerable(connection.Server.GetAdminPermissions().Cast<SourceCode.Workflow.Management.AdminPermission>(), CacheClient.UserRoleManager).ToArray();
            }
        }

        /// <summary>
        /// Gets the availability zone.
        /// </summary>
        public AvailabilityZone GetAvailabilityZone(String ZoneName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The zone is loaded by name and converted. Whatever ZoneLoad does with an unknown
                // name reaches the caller unchanged.
                return AvailabilityZone.Convert(server.ZoneLoad(ZoneName));
            }
        }

        /// <summary>
        /// Gets the availability zone for user.
        /// </summary>
        public String GetAvailabilityZoneForUser(String UserName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
                return server.UserGetZone(UserName);
        }

        /// <summary>
        /// Gets the availability zone hours.
        /// </summary>
        public AvailabilityHour[] GetAvailabilityZoneHours(String ZoneName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Only the hours list of the loaded zone is converted, not the zone itself.
                return
                    AvailabilityHour.Convert(server.ZoneLoad(ZoneName).AvailabilityHoursList).ToArray();
            }
        }

        /// <summary>
        /// Gets the availability zone names.
        /// </summary>
        public String[] GetAvailabilityZoneNames()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.ZoneListAll().ToArray();
            }
        }

        /// <summary>
        /// Gets the availability zones.
        /// </summary>
        public AvailabilityZone[] GetAvailabilityZones()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Each name from ZoneListAll goes through GetAvailabilityZone, which gets its own
                // server and connection. The method therefore makes one extra zone load per zone,
                // and N zones cost N+1 server round trips.
                return server.ZoneListAll().Select(x => GetAvailabilityZone(x)).ToArray();
            }
        }

        /// <summary>
        /// Gets the user management site permission.  ManagementSite should call this method to determine whether "Manage Users" 
        /// should be shown on its navigation
        /// </summary>
        /// <returns>
        /// ServerAdmin - Has ability to stop the CALRELIO Server(hostserver.exe) & Configure/Deployment & User Administration for  Users/Groups/Roles & Available Shared Worklists for users
        /// SecurityAdmin - Has ability to stop the CALRELIO Server(hostserver.exe) & User Administration for Users/Groups/Roles & Available Shared Worklists for users
        /// SecurityWorkflowAdmin - Has ability to stop the CALRELIO Server(hostserver.exe) & User Administration for Users/Groups/Roles & Available Shared Worklists for users
        /// UserWithServiceInstanceOrServiceType - Has ability to view Workflow Management Service Instances & Service Types only
        /// UserNoAccess - Has no ability to view anything on the CALRELIO Management Site
        /// </returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public ManagementSitePermission GetCurrentUserManagementSitePermission()
        {
            // No server call is made. The value is whatever permission the broker holds for the
            // current session, and both broker types let any caller read it.
            return BrokerBase.ManagementSitePermission;
        }

        /// <summary>
        /// Gets the data fields.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public DataField[] GetDataFields(Int32 ProcID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Data fields and XML fields are loaded with two separate calls. Union returns the
                // data fields first and then the XML fields, in order, and drops any element that
                // the DataField type treats as equal to one already yielded.
                var dataFields = server.GetProcessDataFields(ProcID);
                var xmlFields = server.GetProcessXMLFields(ProcID);
                return DataField.GetEnumerable(dataFields.Cast<SourceCode.Workflow.Management.ProcessDataField>()).Union(DataField.GetEnumerable(xmlFields.Cast<SourceCode.Workflow.Management.ProcessXMLField>())).ToArray();
            }
        }

        /// <summary>
        /// Gets the default availability zone.
        /// </summary>
        public String GetDefaultAvailabilityZone()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.ZoneGetDefault();
            }
        }

        /// <summary>
        /// Gets the default work type.
        /// </summary>
        public WorkType GetDefaultWorkType(String UserName, SourceCode.Workflow.Management.ShareType ShareType)
        {
            // GetWorklistShare is called without IsClient, so it goes through the management
            // server. The result is the first work type of the user's first share, or null when
            // that share has no work types.
            var workListShare = GetWorklistShare(UserName, ShareType);
            return (workListShare.WorkTypes.Length > 0) ? workListShare.WorkTypes[0] : null;
        }

        /// <summary>
        /// Gets the error log.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ErrorLog GetErrorLog(Int32 ProcId, Int32 ProcInstId, Int32 ErrorProfileId)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // A page size of Int32.MaxValue at index 0 asks for every matching row in one
                // page. The server filter narrows only by ProcInstId. The ProcId match is applied
                // afterwards in memory, and null is returned when no log for that instance belongs
                // to ProcId.
                var filter = new SourceCode.Workflow.Management.Criteria.ErrorLogCriteriaFilter();
                filter.PageSize = Int32.MaxValue;
                filter.PageIndex = 0;
                filter.AddRegularFilter(ErrorLogFields.ProcInstID, SourceCode.Workflow.Management.Criteria.Comparison.Equals, ProcInstId);
                return ErrorLog.GetEnumerable(server.GetErrorLogs(ErrorProfileId, filter)).FirstOrDefault(l => l.ProcID == ProcId);
            }
        }

        /// <summary>
        /// Gets the error logs.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ErrorLog[] GetErrorLogs(Int32 ErrorProfileID, String ProcessFullName = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                SourceCode.Workflow.Management.Criteria.ErrorLogCriteriaFilter filter;

                // Filter construction is attempted from the broker's request via
                // AbstractFilterFactory, using ErrorLog.PropertyToColumnMappings to map properties
                // to columns. HandledPaging is set only when that succeeds.
                try
                {
                    filter = AbstractFilterFactory.Create<SourceCode.Workflow.Management.Criteria.ErrorLogCriteriaFilter>(BrokerBase, ErrorLog.PropertyToColumnMappings);
                    //handled paging should be true for any filter factory returning object
                    BrokerBase.HandledPaging = true;
                }
                catch
                {
                    // The catch takes any exception from the factory and falls back to a filter
                    // that returns all rows in one page. Broker paging flags are not touched on
                    // this path.
                    filter = new SourceCode.Workflow.Management.Criteria.ErrorLogCriteriaFilter();
                    filter.PageSize = Int32.MaxValue;
                    filter.PageIndex = 0;
                }

                // The full-name condition is added to whichever filter was built, so it also
                // applies on top of the filters from the broker's request.
                if (!String.IsNullOrEmpty(ProcessFullName))
                    filter.AddRegularFilter(ErrorLogFields.FullName, SourceCode.Workflow.Management.Criteria.Comparison.Equals, ProcessFullName);

                //check if sorting is setup otherwise set a default sorting order
                if (filter.OrderByCollection.Count == 0)
                {
                    // When the request carries no ordering, results are sorted by ID descending.
                    // The SQL column name is taken from the "ID" entry of
                    // ErrorLog.PropertyToColumnMappings.
                    SourceCode.Workflow.Management.Criteria.CriteriaColumn orderColumn = new SourceCode.Workflow.Management.Criteria.CriteriaColumn("ID", "ID") { SQLName = ErrorLog.PropertyToColumnMappings["ID"] };
                    filter.OrderByCollection.Add(SourceCode.Workflow.Management.Criteria.OrderBy.Desc(orderColumn));
                }

                SourceCode.Workflow.Management.ErrorLogs errorLogs = server.GetErrorLogs(ErrorProfileID, filter);

                // The total record count is estimated as total pages times page size. For example,
                // 3 pages at a page size of 20 gives 60.
                if (BrokerBase.ServicePackage.IncludeTotalRecordCount)
                {
                    //assign total number of rows retrieved
                    BrokerBase.TotalRecordCount = errorLogs.TotalPages * filter.PageSize;
                }

                //assign total number of pages returned from the filter
                TotalPages = errorLogs.TotalPages;
                // TotalPages was updated just above whether or not the record count was requested,
                // so it always reflects this query.
                return ErrorLog.GetEnumerable(errorLogs).ToArray();
            }
        }

        /// <summary>
        /// Gets the error logs.
        /// This function retrives all error logs without filtering in server, 
        /// for export purpose when user set total export records to -1 or all
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ErrorLog[] GetErrorLogsFiltered(Int32 ErrorProfileID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Request filters, sorting and paging are ignored. A new filter with
                // Int32.MaxValue rows at index 0 returns every log for the profile. Neither
                // TotalPages nor the broker's paging fields are changed.
                SourceCode.Workflow.Management.Criteria.ErrorLogCriteriaFilter filter = new SourceCode.Workflow.Management.Criteria.ErrorLogCriteriaFilter();
                filter.PageSize = Int32.MaxValue;
                filter.PageIndex = 0;
                return ErrorLog.GetEnumerable(server.GetErrorLogs(ErrorProfileID, filter)).ToArray();
            }
        }

        /// <summary>
        /// Gets the error profile.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ErrorProfile GetErrorProfile(String ProfileName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ErrorProfile.Convert(server.GetErrorProfile(ProfileName));
            }
        }

        /// <summary>
        /// Gets the error profile proc sets.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public String[] GetErrorProfileProcSets()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var list = server.GetProcSets().Cast<SourceCode.Workflow.Management.ProcessSet>().Select(p => p.FullName).ToList();
                // "(All)" is put at index 0 when at least one process set exists, or when the
                // caller is ServerAdmin. A non-admin with no sets gets an empty array; a
                // ServerAdmin with no sets gets just the one "(All)" entry; sets A and B give
                // "(All)", A, B.
                if ((list.Count > 0) || (BrokerBase.ManagementSitePermission == ManagementSitePermission.ServerAdmin))
                    list.Insert(0, "(All)");
                return list.ToArray();
            }
        }

        /// <summary>
        /// Gets the error profiles.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ErrorProfile[] GetErrorProfiles()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ErrorProfile.GetEnumerable(server.GetErrorProfiles().Cast<SourceCode.Workflow.Management.ErrorProfile>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the event actions.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public EventAction[] GetEventActions(Int32 EventId)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The server events are materialised into an array before conversion; the
                // converted sequence is then materialised again into the result.
                return
                    EventAction.GetEnumerable(server.GetEventActions(EventId).Cast<SourceCode.Workflow.Management.EventAction>().ToArray()).ToArray();
            }
        }

        /// <summary>
        /// Gets the farm servers.
        /// </summary>
        public Server[] GetFarmServers(String Host = null)
        {
            // No workflow server is involved. Host defaults to the local machine's DNS host name,
            // and its addresses are resolved through Dns.GetHostAddresses. That call throws
            // SocketException when the name can't be resolved.
            Host = Host ?? Dns.GetHostName();
            return Server.GetEnumerable(Host, Dns.GetHostAddresses(Host)).ToArray();
        }

        /// <summary>
        /// Gets the proc activities.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Activity[] GetProcActivities(Int32 ProcID, String UserName = null)
        {
            using (var connection = GetK2Connection())
            {
                // With a user name, GetProcessActivities(UserName, ProcID) is used. With null or
                // empty, GetProcActivities(ProcID) loads every activity of the process. Both are
                // converted the same way.
                return !String.IsNullOrEmpty(UserName) ?
                    Activity.GetEnumerable(connection.Server.GetProcessActivities(UserName, ProcID).Cast<SourceCode.Workflow.Management.Activity>()).ToArray() :
                    Activity.GetEnumerable(connection.Server.GetProcActivities(ProcID).Cast<SourceCode.Workflow.Management.Activity>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the process data fields.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessDataField[] GetProcessDataFields(Int32 ProcID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ProcessDataField.GetEnumerable(server.GetProcessDataFields(ProcID).Cast<SourceCode.Workflow.Management.ProcessDataField>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the process dependancies.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessDependencyInfo[] GetProcessDependancies(String ProcessFullName, Int32 Version, Boolean DeleteWorkflowReportingSmartObjects = false)
        {
            // Three separate servers are needed (SmartObject management, workflow management and
            // event bus). Their connections are nested below and disposed innermost first.
            var smartObjectManagementServer = GetBaseAPIServer<SourceCode.SmartObjects.Management.SmartObjectManagementServer>();
            var managementServer = GetBaseAPIServer<K2WorkflowManagement>();
            var eventBusManagementServer = GetBaseAPIServer<SourceCode.EventBus.Management.Client>();
            // A second ManagementService over the same broker reads the default version.
            // GetDefaultVersion obtains its own server rather than using managementServer.
            var managementService = new ManagementService(BrokerBase);

            using (smartObjectManagementServer.Connection)
            {
                using (managementServer.Connection)
                {
                    using (eventBusManagementServer.Connection)
                    {
                        // The process set is looked up by full name, and its ProcSetID keys every
                        // query that follows.
                        var processSet = managementServer.GetProcSet(ProcessFullName);

                        var defaultVersion = managementService.GetDefaultVersion(processSet.ProcSetID);

                        //We JUST want to list what will be deleted. The deletion option is based on the VersionNumber number. (-1 for Just This 0 For All, else delete the specific version)
                        var workflowManagementDeleteOption = ProcessDependencyFactory.ParseToWorkflowManagementProcessDeleteOption(Version);

                        // IPC orphans and versions with running instances are both queried with
                        // the parsed delete option and the raw Version. The full version list is
                        // loaded separately, so the factory can compare the version being removed
                        // with all of them.
                        var ipcOrphans = managementServer.GetProcessIPCOrphans(workflowManagementDeleteOption, Version, processSet.ProcSetID);

                        var runningProcessInstances = managementServer.GetProcessDeleteVersionsWithRunningInstances(workflowManagementDeleteOption, Version, processSet.ProcSetID);

                        var processVersions = managementServer.GetProcessVersions(processSet.ProcSetID);

                        // The event-bus criteria filter custom events by a fixed target-source
                        // value and by a TargetRule value built from the process set's full name
                        // followed by "%". Results are sorted ascending by TargetRule.
                        SourceCode.EventBus.Management.CustomEventCriteria eventBusManagementCustomEventCriteria = new SourceCode.EventBus.Management.CustomEventCriteria();
                        eventBusManagementCustomEventCriteria.AddFilterField(SourceCode.EventBus.Management.CustomEventCriteria.FilterField.TargetSource, "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee");
                        eventBusManagementCustomEventCriteria.AddFilterField(SourceCode.EventBus.Management.CustomEventCriteria.FilterField.TargetRule, processSet.FullName + "%");
                        eventBusManagementCustomEventCriteria.AddSortField(SourceCode.EventBus.Management.CustomEventCriteria.SortField.TargetRule, SourceCode.EventBus.Management.Criteria.SortOrder.Ascending);

                        SourceCode.EventBus.Management.CustomEvents eventBusManagementCustomEvents = eventBusManagementServer.GetCustomEvents(eventBusManagementCustomEventCriteria);

                        // All gathered data, including the live server objects, goes into a
                        // ProcessDependencyFactory. ReportingSmartObjects starts as an empty
                        // dictionary. ToArray forces GetDependencies to run inside the innermost
                        // using, before any of the three connections is disposed.
                        return new ProcessDependencyFactory
                        {
                            ProcessSet = processSet,
                            DeleteReportingSmartObjects = DeleteWorkflowReportingSmartObjects,
                            Option = workflowManagementDeleteOption.ToString(),
                            ReportingSmartObjects = new Dictionary<SourceCode.SmartObjects.Management.SmartObjectInfo, String>(),
                            RunningProcessInstances = runningProcessInstances,
                            SmartObjectManagementServer = smartObjectManagementServer,
                            WorkflowManagementServer = managementServer,
                            Version = Version,
                            DefaultVersion = defaultVersion,
                            ProcessVersions = processVersions,
                            ProcessIPCOrphans = ipcOrphans,
                            Events = eventBusManagementCustomEvents
                        }.GetDependencies().ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the process error.
        /// </summary>
        public String GetProcessError(Int32 ProcID, Int32 ProcInstID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.GetError(ProcID, ProcInstID);
            }
        }

        /// <summary>
        /// Gets the processe tree.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Process[] GetProcesses(Int32? ProcSetID = null, Int32? CategoryId = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Selection order: CategoryId wins over ProcSetID. When neither is given, every
                // process set on the server is used.
                var processSets = new List<SourceCode.Workflow.Management.ProcessSet>();

                if (CategoryId.HasValue)
                {
                    // The category explorer is queried for that one category id. Its XMLFileList
                    // data entries are flattened and turned into process ids by
                    // GetThinClientProcessIds.
                    var managementService = new SourceCode.SmartObjects.Services.K2Management.Categories.Client.ManagementService(BrokerBase);
                    var viewAndValues = managementService.GetCategoryExplorer(true, new List<Int32> { CategoryId.Value }).Categories;

                    var processIds = viewAndValues.SelectMany(c => c.DataList.Where(d => d.DataType == CategoryServer.dataType.XMLFileList), (c, d) => d).GetThinClientProcessIds().ToArray();

                    if (processIds.Length > 0)
                    {
                        // Only when ids were found does a WebDesigner management server get
                        // opened. Each process it returns is matched back to a workflow process
                        // set by name, and names with no set are skipped.
                        var managementServer = GetBaseAPIServer<SourceCode.WebDesigner.Management.WebDesignerManagementServer>();

                        using (managementServer.Connection)
                        {
                            foreach (var processInfo in managementServer.GetProcesses(processIds.ToArray()))
                            {
                                var processSet = server.GetProcSet(processInfo.Name);
                                if (processSet != null)
                                    processSets.Add(processSet);
                            }
                        }
                    }
                }
                else if (ProcSetID.HasValue)
                {
                    // An unknown ProcSetID leaves the list empty, and the result is then an empty
                    // array.
                    var procSet = server.GetProcSet(ProcSetID.Value);
                    if (procSet != null)
                        processSets.Add(procSet);
                }
                else
                    processSets.AddRange(server.GetProcSets().OfType<SourceCode.Workflow.Management.ProcessSet>());


                // If for any reason we didn't got sets, return an empty array. Ensures no existing behavior is changed.
                var data = Process.GetEnumerable(GetProcesses(server, processSets)).ToArray();
                // GetProcesses loads the versions and instances of every selected set. Each
                // returned process then gets DisplayName resolved from its ModifiedBy account
                // through the cached user role manager.
                foreach (var item in data)
                {
                    item.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(item.ModifiedBy);
                }

                return data;
            }
        }

        /// <summary>
        /// Gets the process events.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Event[] GetProcessEvents(Int32 ProcID, EventTypes? EventType = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // A null EventType keeps every event of the process. Otherwise only events of that
                // exact type remain. All activities of the process are passed alongside, whatever
                // the filter.
                var events = server.GetProcessEvents(ProcID).Cast<SourceCode.Workflow.Management.Event>().Where(e => (!EventType.HasValue || e.EventType == EventType.Value));
                var activities = server.GetProcActivities(ProcID).Cast<SourceCode.Workflow.Management.Activity>();

                return Event.GetEnumerable(events, activities).ToArray();
            }
        }

        /// <summary>
        /// Gets the process folders.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessFolder[] GetProcessFolders()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ProcessFolder.GetEnumerable(server.GetProcessFolders().Cast<SourceCode.Workflow.Management.ProcessFolder>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the process instances.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessInstanceInfo[] GetProcessInstances(Int32? ProcSetID = null, String FolderName = null)
        {
            var instances = new List<ProcessInstanceInfo>();
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                SourceCode.Workflow.Management.Criteria.ProcessInstanceCriteriaFilter filter;

                try
                {
                    // As with error logs, the broker's request drives the filter when the factory
                    // succeeds, and HandledPaging is set only in that case.
                    filter = AbstractFilterFactory.Create<SourceCode.Workflow.Management.Criteria.ProcessInstanceCriteriaFilter>(BrokerBase, ProcessInstanceInfo.PropertyToColumnMappings);
                    //handled paging should be true for any filter factory returning object
                    BrokerBase.HandledPaging = true;
                }
                catch
                {
                    // The fallback filter is created with its own defaults; unlike the error log
                    // fallback, no page size or index is set here.
                    filter = new SourceCode.Workflow.Management.Criteria.ProcessInstanceCriteriaFilter();
                }

                // ProcSetID adds an equality filter on the process set id; FolderName is added
                // below as a separate condition.
                if (ProcSetID.HasValue)
                    filter.REGULAR_FILTER(ProcessInstanceFields.ProcSetID, ProcSetID.Value);

                if (!String.IsNullOrEmpty(FolderName))
                {
                    // The folder condition is a parameterised regular filter on the Folder column.
                    // Single quotes in the name are doubled first, so "O'Brien" is sent as
                    // "O''Brien".
                    var folderNameFilter = new SourceCode.Workflow.Management.Criteria.RegularFilter()
                    {
                        ColumnName = "Folder",
                        Comparison = SourceCode.Workflow.Management.Criteria.Comparison.Equals,
                        ParameterName = "@Folder",
                        ParameterValue = FolderName.Replace("'", "''"),
                        DbType = DbType.String
                    };
                    // Both optional conditions are added to the same filter as the one from the
                    // broker's request, so they narrow what the request already selects.
                    filter.AddRegularFilter(folderNameFilter);
                }

                // Tweaked to make use of available pagination / filtering.
                var processInstances = server.GetProcessInstancesAll(filter);

                // Submit the data before the paging
                foreach (var item in processInstances)
                    instances.Add(ProcessInstanceInfo.Convert(item, CacheClient.UserRoleManager));

                // Each instance was converted with CacheClient.UserRoleManager. The record count
                // uses the same pages-times-page-size estimate as the other paged lists.
                if (BrokerBase.ServicePackage.IncludeTotalRecordCount)
                    BrokerBase.TotalRecordCount = processInstances.TotalPages * filter.PageSize;

                //assign total number of pages returned from the filter
                TotalPages = processInstances.TotalPages;
            }

            // The list is built inside the using but returned after the connection is disposed;
            // the converted objects don't depend on it.
            return instances.ToArray();
        }

        /// <summary>
        /// Gets the process set.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessSet GetProcessSet(String ProcessSetFullName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The private overload below turns a null set into null. For a found set, it loads
                // the set's versions on another server connection to attach the default version.
                var processSet = server.GetProcSet(ProcessSetFullName);
                return GetProcessSet(processSet);
            }
        }

        /// <summary>
        /// Gets the process set ID.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Int32 GetProcessSetID(String ProcessSetFullName)
        {
            // -1 marks a full name with no matching process set. Callers must test for it before
            // using the value as an id.
            var processSet = GetProcessSet(ProcessSetFullName);
            return (processSet != null)
               ? processSet.ProcSetID
               : -1;
        }

        /// <summary>
        /// Gets the process sets.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessSet[] GetProcessSets(String FolderName = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Folders are matched by exact name, and a null FolderName keeps every folder. The
                // process sets of the matching folders are flattened into one array.
                var processSets = server.GetProcessFolders().OfType<SourceCode.Workflow.Management.ProcessFolder>()
                    .Where(f =>
                            FolderName == null || f.FolderName == FolderName)
                    .Select(f => f.ProcessSets.Cast<SourceCode.Workflow.Management.ProcessSet>())
                    .SelectMany(s => s).ToArray();

                var filter = new SourceCode.Workflow.Management.Criteria.ProcessCriteriaFilter();
                // The full-name filter value is the folder (or "%" when FolderName is null)
                // followed by a backslash and "%". Folder "Finance" gives Finance\% and null gives
                // %\%.
                filter.AddRegularFilter(ProcessFields.FullName, SourceCode.Workflow.Management.Criteria.Comparison.StartsWith, $@"{FolderName ?? "%"}\%");

                // Only default-version processes are kept and grouped by ProcSetID. The first
                // process of each group becomes the dictionary value, so a set with two default
                // entries still maps to one process.
                var processes = server.GetProcesses(filter).Cast<SourceCode.Workflow.Management.Process>()
                    .Where(i => i.DefaultVersion)
                    .GroupBy(i => i.ProcSetID)
                    .ToDictionary(i => i.First().ProcSetID, i => i.First());

                var result = new List<ProcessSet>();
                foreach (var i in processSets)
                {
                    // Each folder's set is converted together with its default-version process,
                    // looked up by ProcSetID.
                    var pSet = ProcessSet.Convert(i, processes.GetValueOrDefault(i.ProcSetID));
                    // ModifiedBy is passed as both arguments of GetUserGroupDisplayName.
                    pSet.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(pSet.ModifiedBy, pSet.ModifiedBy);
                    result.Add(pSet);
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Gets the process set count.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Int32 GetProcessSetCount()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The count is made by flattening every folder's process sets. No process lookup
                // is done, unlike GetProcessSets.
                return server.GetProcessFolders().OfType<SourceCode.Workflow.Management.ProcessFolder>()
                    .Select(f => f.ProcessSets.Cast<SourceCode.Workflow.Management.ProcessSet>())
                    .SelectMany(s => s).ToArray().Count();
            }
        }

        /// <summary>
        /// Gets the process source.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessDefinition GetProcessSource(Int32 ProcID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Each step returns null when its lookup finds nothing: first the process, then
                // its set. The source is fetched only once both exist.
                var proc = server.GetProcess(ProcID);
                if (proc == null)
                    return null;
                var procSet = server.GetProcSet(proc.ProcSetID);
                if (procSet == null)
                    return null;
                var source = server.GetProcessSource(ProcID);
                // The definition is built from the set's full name, folder and name plus the
                // source returned for ProcID.
                return ProcessDefinition.Create(procSet.FullName, procSet.Folder, procSet.Name, source);
            }
        }

        /// <summary>
        /// Gets the USer Or Group permissions on a workflow process
        /// </summary>
        /// <returns>The user or group permissions</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcSetPermissions[] GetProcessUserandGroupPermissions(Int32 ProcSetID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                SourceCode.Workflow.Management.Criteria.ProcSetPermissionsCriteriaFilter filter;

                try
                {
                    // Null is passed for the column mappings, unlike the other factory calls in
                    // this class.
                    filter = AbstractFilterFactory.Create<SourceCode.Workflow.Management.Criteria.ProcSetPermissionsCriteriaFilter>(BrokerBase, null);
                    //handled paging should be true for any filter factory returning object
                    BrokerBase.HandledPaging = true;
                }
                catch
                {
                    filter = new SourceCode.Workflow.Management.Criteria.ProcSetPermissionsCriteriaFilter();
                }

                // The filter goes to the server together with ProcSetID. TotalPages and, when
                // requested, the estimated record count come from the returned permissions
                // collection.
                SourceCode.Workflow.Management.Permissions workflowManagmentPermissions = server.GetProcessUserandGroupPermissions(ProcSetID, filter);

                if (BrokerBase.ServicePackage.IncludeTotalRecordCount)
                    BrokerBase.TotalRecordCount = workflowManagmentPermissions.TotalPages * filter.PageSize;

                //assign total number of pages returned from the filter
                TotalPages = workflowManagmentPermissions.TotalPages;
                // OfType keeps only ProcSetPermissions entries from the collection before
                // conversion.
                return ProcSetPermissions.GetEnumerable(workflowManagmentPermissions.OfType<SourceCode.Workflow.Management.ProcSetPermissions>(), CacheClient.UserRoleManager).ToArray();
            }
        }

        /// <summary>
        /// Gets the proc XML fields.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessXMLField[] GetProcessXMLFields(Int32 ProcID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ProcessXMLField.GetEnumerable(server.GetProcessXMLFields(ProcID).Cast<SourceCode.Workflow.Management.ProcessXMLField>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the proc inst activities.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Activity[] GetProcInstActivities(Int32 ProcInstID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return Activity.GetEnumerable(server.GetProcInstActivities(ProcInstID).Cast<SourceCode.Workflow.Management.Activity>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the process set by its ID.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessSet GetProcSet(Int32 ProcSetID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // This follows the same path as the name-based GetProcessSet, only keyed by id;
                // null in gives null out.
                var processSet = server.GetProcSet(ProcSetID);
                return GetProcessSet(processSet);
            }
        }

        /// <summary>
        /// Gets the project role.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Role GetProjectRole(String RootFolder, Int32 ID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Every role under RootFolder is loaded and converted, then filtered in memory by
                // ID. FirstOrDefault returns null when no role has that ID.
                return
                    Role.GetEnumerable(server.GetRoles(RootFolder).Cast<SourceCode.Workflow.Management.Role>())
                    .ToList()
                    .Where(x => x.ID == ID)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the project roles.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Role[] GetProjectRoles(String RootFolder)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return Role.GetEnumerable(server.GetRoles(RootFolder).Cast<SourceCode.Workflow.Management.Role>().EmptyIfNull()).ToArray();
            }
        }

        /// <summary>
        /// Gets the string table.
        /// </summary>
        public StringTable GetStringTable(String Environment)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return StringTable.Convert(server.GetStringTable(Environment));
            }
        }

        /// <summary>
        /// Gets the string tables.
        /// </summary>
        public StringTable[] GetStringTables()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var lstTableCollection = new List<SourceCode.Workflow.Management.StringTable>();

                // GetStringTables supplies only the folder names. Each table is reloaded with
                // GetStringTable(PrimaryFolder), so N tables cost N+1 calls.
                foreach (SourceCode.Workflow.Management.StringTable table in server.GetStringTables())                    
                {
                    //assign primary folder along with the folder data
                    SourceCode.Workflow.Management.StringTable stringTable = server.GetStringTable(table.PrimaryFolder);
                    // The reloaded table gets its PrimaryFolder from the list entry before it is
                    // added to the collection.
                    stringTable.PrimaryFolder = table.PrimaryFolder;
                    lstTableCollection.Add(stringTable);              
                }

                return StringTable.GetEnumerable(lstTableCollection).ToArray();
            }
        }

        /// <summary>
        /// Gets the user participating processes.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Process[] GetUserParticipatingProcesses(String UserName)
        {
            // GetProcesses runs inside the using because it calls the server for every process set
            // and every process it returns.
            using (var connection = GetK2Connection())
            {
                var processSets = connection.Server.GetUserParticipatingProcesses(UserName).Cast<SourceCode.Workflow.Management.ProcessSet>();
                return Process.GetEnumerable(GetProcesses(connection.Server, processSets)).ToArray();
            }
        }

        /// <summary>
        /// Gets the user participating process sets.
        /// </summary>
        public ProcessSet[] GetUserParticipatingProcessSets(String UserName)
        {
            using (var connection = GetK2Connection())
            {
                // Only the sets are converted here; unlike GetUserParticipatingProcesses, no
                // processes or instances are loaded.
                return ProcessSet.GetEnumerable(connection.Server.GetUserParticipatingProcesses(UserName).Cast<SourceCode.Workflow.Management.ProcessSet>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the CALRELIO users, and who are out of the office.
        /// </summary>
        /// <returns>An array of users</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public OOFUser[] GetUsers(SourceCode.Workflow.Management.ShareType ShareType)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Users are materialised into an array first, so the display name and security
                // label set in the loop stay on the returned objects.
                var users = OOFUser.GetEnumarable(server.GetUsers(ShareType)).ToArray();
                foreach (var oofUser in users)
                {
                    oofUser.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(oofUser.FQN);
                    oofUser.Label = CacheClient.UserRoleManager.GetUserGroupSecurityLabel(oofUser.FQN);
                }
                return users;
            }
        }

        /// <summary>
        /// Gets the users for availability zone.
        /// </summary>
        public UserGroup[] GetUsersForAvailabilityZone(String ZoneName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Each FQN in the zone is resolved through the cached user role manager. Entries
                // that resolve to null are dropped, so the array can be shorter than the zone's
                // user list.
                return
                    server.ZoneListUsers(ZoneName)
                          .Select(fqn => new { fqn, userGroup = CacheClient.UserRoleManager.GetUserGroup(fqn) })
                          .Where(a => a.userGroup != null)
                          .Select(a => a.userGroup).ToArray();
            }
        }

        /// <summary>
        /// Gets the user status.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ModifySelfIdentifiedByFQN)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.ModifySelfIdentifiedByFQN)]
        public String GetUserStatus([ModifySelfFQN] String UserName, Boolean IsClient = false)
        {
            // With IsClient, the status comes from Client.ManagementService for the given user,
            // and no management server is opened.
            if (IsClient)
            {
                var ws = new Client.ManagementService(BrokerBase);
                return ws.GetUserStatus(UserName);
            }

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The server's status value is returned as its string form.
                var userStatuses = server.GetUserStatus(UserName);
                return userStatuses.ToString();
            }
        }

        /// <summary>
        /// Gets the worklist items.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public WorklistItem[] GetWorklistItems(RegularFilter[] RegularFilters = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                SourceCode.Workflow.Management.Criteria.WorklistCriteriaFilter filter;

                try
                {
                    // The same factory-first pattern as the other paged lists applies, mapped with
                    // WorklistItem.PropertyToColumnMappings.
                    filter = AbstractFilterFactory.Create<SourceCode.Workflow.Management.Criteria.WorklistCriteriaFilter>(BrokerBase, WorklistItem.PropertyToColumnMappings);
                    //handled paging should be true for any filter factory returning object
                    BrokerBase.HandledPaging = true;
                }
                catch
                {
                    // The fallback asks for every row in one page.
                    filter = new SourceCode.Workflow.Management.Criteria.WorklistCriteriaFilter();
                    filter.PageSize = Int32.MaxValue;
                    filter.PageIndex = 0;
                }

                //ResolveMembership must be set to false
                filter.ResolveMembership = false;

                // Caller filters are added on top of the factory filter. Entries with a null or
                // empty ParameterValue are skipped. Each other entry becomes a query built from
                // its column, condition, comparison and value.
                if (RegularFilters != null)
                    foreach (var regularFilter in RegularFilters)
                    {
                        if(!String.IsNullOrEmpty(regularFilter.ParameterValue))
                        filter.BuildRegularQuery(regularFilter.ColumnName, regularFilter.Condition, regularFilter.Comparison, regularFilter.ParameterValue);
                    }

                var worklistItems = server.GetWorklistItems(filter);

                // The worklist items carry the page count used for TotalPages and, when requested,
                // for the estimated record count.
                if (BrokerBase.ServicePackage.IncludeTotalRecordCount)
                    //assign total number of rows retrieved
                    BrokerBase.TotalRecordCount = worklistItems.TotalPages * filter.PageSize;

                //assign total number of pages returned from the filter
                TotalPages = worklistItems.TotalPages;


                return WorklistItem.GetEnumerable(worklistItems.Cast<SourceCode.Workflow.Management.WorklistItem>()).ToArray();
            }
        }

        /// <summary>
        /// Gets the worklist items.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public WorklistItem[] GetWorklistUsers(Int32 ProcInstId, Int32 ActInstId, String Destination)
        {
            var worklistItems = new List<WorklistItem>();
            var server = GetBaseAPIServer();

            using (server.Connection)
            {
                // The task filter is built from the process instance, activity instance and
                // destination. A null or empty result returns an empty array at once.
                var foundItems = server.GetWorklistItems(WorklistCriteriaFilter.BuildTaskWorklistFilter(ProcInstId, ActInstId, Destination));

                if (foundItems == null || foundItems.Count == 0)
                    return worklistItems.ToArray();

                // Each found item is expanded once per worklist user of the task, so 2 items and 3
                // users give 6 rows.
                foreach (var wi in WorklistItem.GetEnumerable(foundItems.Cast<SourceCode.Workflow.Management.WorklistItem>()))
                {
                    var workUsers = WorklistUser.GetEnumerable(server.GetWorklistUsers(ProcInstId, ActInstId, Destination)
                        .Cast<SourceCode.Workflow.Management.WorklistUser>());

                    foreach (var u in workUsers)
                    {
                        // Each row is a new WorklistItem built from wi, with Destination and
                        // Status taken from the user.
                        var item = new WorklistItem(wi);
                        item.Destination = u.UserName;
                        item.Status = u.Status;

                        worklistItems.Add(item);
                    }
                }
            }

            return worklistItems.ToArray();
        }

        /// <summary>
        /// Gets the worklist shares.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ModifySelfIdentifiedByFQN)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.ModifySelfIdentifiedByFQN)]
        public WorklistShare GetWorklistShare([ModifySelfFQN] String UserName, SourceCode.Workflow.Management.ShareType ShareType, Boolean IsClient = false)
        {
            // With IsClient, the current sharing settings come from Client.ManagementService. The
            // local share list is not consulted.
            if (IsClient)
            {
                var ws = new Client.ManagementService(BrokerBase);
                return ws.GetCurrentSharingSettings(ShareType, UserName);
            }

            var settings = GetWorklistShares(UserName, ShareType);

            // Only the first share is returned; null when the user has none.
            return (settings.Length > 0) ? settings[0] : null;
        }

        /// <summary>
        /// Gets the worklist shares.
        /// </summary>
        public WorklistShare[] GetWorklistShares(String UserName, SourceCode.Workflow.Management.ShareType ShareType)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The user name and the cached user role manager are passed along with the server
                // settings into the conversion.
                return WorklistShare.GetEnumarable(server.GetCurrentSharingSettings(UserName, ShareType), UserName, CacheClient.UserRoleManager).ToArray();
            }
        }

        /// <summary>
        /// Gos to activity.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean GotoActivity(Int32 ProcInstID, String ActivityName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.GotoActivity(ProcInstID, ActivityName);
            }
        }

        /// <summary>
        /// Returns true or false if the current logged in user has administator or service instance rights.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Boolean IsCurrentUserAdmin(Boolean IgnoreInstallType = false)
        {
            // If in SmartObject mode, return Installation Admin. He has access to everything.
            if (!IgnoreInstallType && InstallType == InstallType.SOMode)
                return true;

            // The answer depends only on BrokerBase.ManagementSitePermission: any of the four
            // listed values gives true, and any other value gives false.
            using (var connection = GetK2Connection())
            {
                if ((BrokerBase.ManagementSitePermission == ManagementSitePermission.ServerAdmin) ||
                    (BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin) ||
                    (BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin) ||
                    (BrokerBase.ManagementSitePermission == ManagementSitePermission.UserWithServiceInstanceOrServiceTypeAccess))
                {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Determines whether a process definition can be started by calling "StartProcessSet" using the CALRELIO Server. Checks that then Process definition is deployed, version exists & is the default version, and rights exists for the user.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean IsProcSetStartable(Int32 ProcSetID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // An unknown ProcSetID throws the AccessDenied resource message formatted with the
                // broker's user name.
                var procInstRights = server.GetProcSet(ProcSetID);

                if (procInstRights == null)
                    throw new Exception(String.Format(Resources.AccessDenied, BrokerBase.UserName));

                var proc = server.GetProcesses(ProcSetID).Cast<SourceCode.Workflow.Management.Process>().FirstOrDefault(i => i.DefaultVersion);

                return false;
            }
        }

        /// <summary>
        /// Redirects a worklist item.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean RedirectWorklistItem(String Actioner, String Destination, Int32 ProcInstID, Int32 ActInstDestID, Int32 WorklistItemID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.RedirectWorklistItem(Actioner, Destination, ProcInstID, ActInstDestID, WorklistItemID);
            }
        }

        /// <summary>
        /// Forces the recalulation of the interval based on dynamic settings,
        /// </summary>
        public Boolean RefreshProjectRoleInterval(Int32 ID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.RefreshRoleInterval(ID);
            }
        }

        /// <summary>
        /// Releases a worklist item.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean ReleaseWorklistItem(Int32 ProcInstID, Int32 ActInstID, Int32 ActInstDestID, Int32 EventID, Int32 ActId, String Destination)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The release filter is built from the five ids. Each returned item is then
                // checked again in memory, and the first match releases exactly one item.
                var items = server.GetWorklistItems(WorklistCriteriaFilter.BuildReleaseWorklistFilter(ProcInstID, ActInstID, ActInstDestID, EventID, ActId));
                foreach (SourceCode.Workflow.Management.WorklistItem item in items)
                {
                    // For user and role actioners, all five ids must match and the actioner name
                    // must equal Destination ignoring case. The item's own ID is then released.
                    if (item.Actioner.ActionerType == ActionerType.Role || item.Actioner.ActionerType == ActionerType.User)
                    {
                        //check if the identified item is the one required for release
                        if (item.ActID == ActId && item.ActInstDestID == ActInstDestID && item.ActInstID == ActInstID && item.EventID == EventID && item.ProcInstID == ProcInstID && item.Actioner.Name.Equals(Destination, StringComparison.InvariantCultureIgnoreCase))
                            return server.ReleaseWorklistItem(item.ID);
                    }
                    else if (item.Actioner.ActionerType == ActionerType.Group)
                    {
                        // For group actioners, the group item's ids must match and some member's
                        // UserName must equal Destination. That member's WorklistItemID is
                        // released instead of the item's. Other actioner types are skipped.
                        foreach (var worklistUser in item.Users)
                        {
                            if (item.ActID == ActId && item.ActInstDestID == ActInstDestID && item.ActInstID == ActInstID && item.EventID == EventID && item.ProcInstID == ProcInstID && worklistUser.UserName.Equals(Destination, StringComparison.InvariantCultureIgnoreCase))
                                return server.ReleaseWorklistItem(worklistUser.WorklistItemID);
                        }
                    }
                }

                // False means no item or group member matched.
                return false;
            }
        }

        /// <summary>
        /// Retries the error.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean RetryError(Int32 ErrorLogID, Int32 ProcInstID, Int32 TypeID, Int32 ObjectID, String UserName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // For these types, the IPC details are looked up by ObjectID. When found, the
                // error is repaired with the stored server, port, connection string and process;
                // otherwise the error entry is deleted.
                if (TypeID == 20 || TypeID == 22 || TypeID == 23) // IPC Start failure or Non Interrupting Timer
                {
                    var ipcDetails = server.GetIPCErrorDetails(ObjectID);
                    if (ipcDetails != null)
                        return server.RepairIPCError(ErrorLogID, ipcDetails.Server, ipcDetails.Port, ipcDetails.ConnectionString, ipcDetails.Process);
                    return server.DeleteError(ProcInstID, ErrorLogID);
                }
                else if (TypeID == 21)
                {
                    // Type 21 uses the return-error details: repair with server and port when they
                    // exist, or delete the error entry otherwise. Any other TypeID goes to a plain
                    // RetryError with the user name.
                    var ipcReturnDetails = server.GetIPCReturnErrorDetails(ObjectID);
                    if (ipcReturnDetails != null)
                        return server.RepairIPCReturnError(ErrorLogID, ipcReturnDetails.Server, ipcReturnDetails.Port);
                    return server.DeleteError(ProcInstID, ErrorLogID);
                }
                else
                    return server.RetryError(ProcInstID, ErrorLogID, UserName);
            }
        }

        /// <summary>
        /// Retries the errors.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean RetryErrors(ErrorLog[] ErrorLogs, String UserName)
        {
            // Each log is retried in order through RetryError, and each result is discarded. The
            // method returns true once the loop ends, and an exception stops the remaining
            // retries.
            foreach (var errorLog in ErrorLogs)
            {
                RetryError(errorLog.ID, errorLog.ProcInstID, errorLog.TypeID, errorLog.ObjectID, UserName);
            }
            return true;
        }

        /// <summary>
        /// Saves the action rights.
        /// </summary>
        public Boolean SaveActionRights(ActionRight[] ActionRights)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The input rights are passed through GetEnumerable and then Convert to get the
                // server collection, which is saved in one call.
                var actionRights = ActionRight.Convert(ActionRight.GetEnumerable(ActionRights));
                var root = actionRights.OfType<SourceCode.Workflow.Management.ActionRight>().FirstOrDefault();
                return server.SaveActionRights(actionRights);
            }
        }

        /// <summary>
        /// Sets the availability zone.
        /// </summary>
        public void SetAvailabilityZone(AvailabilityZone Zone)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The zone is saved under its own Name, so Zone.Name must identify an existing or
                // intended zone.
                server.ZoneSave(Zone.Name, AvailabilityZone.Convert(Zone));
            }
        }

        /// <summary>
        /// Sets the availability zone and rename.
        /// </summary>
        public void SetAvailabilityZoneAndRename(String originalZoneName, AvailabilityZone Zone)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The zone is saved under originalZoneName with Zone's content. Zone.Name can
                // differ from it, which is how this call renames a zone.
                server.ZoneSave(originalZoneName, AvailabilityZone.Convert(Zone));
            }
        }

        /// <summary>
        /// Sets the availability zone for user.
        /// </summary>
        public void SetAvailabilityZoneForUsers(AvailabilityZoneUser[] AvailabilityZoneUsers)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Each user is assigned with its own UserSetZone call. If one throws, the users
                // assigned before it keep their new zone.
                foreach (var zoneUser in AvailabilityZoneUsers)
                {
                    server.UserSetZone(zoneUser.UserName, zoneUser.ZoneName);
                }
            }
        }

        /// <summary>
        /// Sets the default availability zone.
        /// </summary>
        public void SetDefaultAvailabilityZone(String ZoneName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                server.ZoneSetDefault(ZoneName);
            }
        }

        /// <summary>
        /// Sets the default process.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean SetDefaultProcess(String ProcSetName, Int32 ProcessID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.SetDefaultProcess(ProcSetName, ProcessID);
            }
        }

        /// <summary>
        /// Sets the error profile.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean SetErrorProfile(ErrorProfile ErrorProfile)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.UpdateErrorProfile(Workflow.Management.ErrorProfile.Convert(ErrorProfile));
            }
        }

        /// <summary>
        /// Sets the Out Of Office Setting of a CALRELIO User.
        /// </summary>
        /// <returns>Status</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ModifySelfIdentifiedByOOFUserArray)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.ModifySelfIdentifiedByOOFUserArray)]
        public ExecutionResult SetOutOfOfficeStatusForUsers([ModifySelfOOFUserArray] OOFUser[] OOFUsers, Boolean IsClient = false)
        {
            ExecutionResult result = new ExecutionResult();
            // A null or empty array returns a new ExecutionResult with its default values, without
            // any checks or server calls.
            if (OOFUsers == null || OOFUsers.Length == 0)
                return result;

            var invalidUsers = new StringBuilder();

            foreach (var oofUser in OOFUsers)
            {
                if (oofUser.Status)
                {
                    var worklistShare = GetWorklistShare(oofUser.FQN, SourceCode.Workflow.Management.ShareType.OOF, IsClient);
                    // Only users being set out of office are checked. They need a share whose
                    // first work type has at least one destination; a null share, no work types or
                    // no destinations all mark the user invalid.
                    if (worklistShare?.WorkTypes == null || worklistShare.WorkTypes.Length == 0 ||
                        !worklistShare.WorkTypes[0].Destinations.Any())
                    {
                        if (String.IsNullOrEmpty(oofUser.DisplayName))
                        {
                            oofUser.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(oofUser.FQN);
                        }
                        // AppendLine comes before each name, so after the header is inserted the
                        // message reads header, newline, name, one name per line.
                        invalidUsers.AppendLine().Append(oofUser.DisplayName);
                    }
                }
            }

            // Any invalid user stops the whole call before anything is changed. Status is false
            // and Message lists the users under the OOFNoDestinationUsers resource.
            if (invalidUsers.Length > 0)
            {
                invalidUsers.Insert(0, Resources.OOFNoDestinationUsers);
                result.Status = false;
                result.Message = invalidUsers.ToString();
                return result;
            }

            if (IsClient)
            {
                // On the client path, only the first user in the array is sent, with its
                // client-side status values, and Status is set to true.
                var oofUser = OOFUsers.FirstOrDefault();

                var ws = new Client.ManagementService(BrokerBase);
                ws.SetUserStatus(oofUser.FQN, oofUser.GetClientUserStatuses());
                result.Status = true;
                return result;
            }

            var server = GetBaseAPIServer();

            using (server.Connection)
            {
                // && short-circuits: once SetUserStatus returns false for one user, it is not
                // called for the later users, and Status ends false.
                Boolean state = true;
                foreach (var oofUser in OOFUsers)
                {
                    state = state && server.SetUserStatus(oofUser.FQN, oofUser.GetManagementUserStatuses());
                }
                result.Status = state;
            }

            return result;
        }


        /// <summary>
        /// Sets the Project Roles.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void SetProjectRoles(Role[] Roles, String ProcessName = "")
        {
            var server = GetBaseAPIServer();
            var errorList = new List<Role>();
            using (server.Connection)
            {
                // The user role manager is pointed at the same connection the using block
                // disposes, so role lookups go over it.
                var umManagementServer = new SourceCode.Security.UserRoleManager.Management.UserRoleManager();
                umManagementServer.Connection = server.Connection;
                foreach (var role in Roles)
                {
                    // A role with a non-empty name that GetRole can't find is recorded as an
                    // error. Every other role, including one with an empty name, is updated.
                    if (!String.IsNullOrEmpty(role.Name) &&
                        (umManagementServer.GetRole(role.Name) == null))
                        errorList.Add(role);
                    else
                    {
                        // An empty ProcessName updates the role globally; otherwise the
                        // ProcessName overload is used.
                        if (String.IsNullOrEmpty(ProcessName))
                            server.UpdateRole(role.Name, role.Interval, role.Dynamic);
                        else
                            server.UpdateRole(role.Name, ProcessName, role.Interval, role.Dynamic);
                    }
                }

                // Errors are collected rather than thrown at once, so every valid role is updated
                // before the exception. Only the first missing role's name appears in the message.
                var star = errorList.FirstOrDefault();
                if (star != null)
                    throw new Exception(String.Format(Resources.ErrorRoleDoesNotExist, star.Name));
            }
        }

        /// <summary>
        /// Sets the run as user.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean SetRunAsUser(String UserName, String Password, String SecurityLabel, Guid ObjectGuid, Int32 ProcID)
        {
            // The credentials are tested first. The session connection string is copied with the
            // given label, user and password, non-integrated and with CachePassword on.
            var validateConnection = false;
            var builder = new SCConnectionStringBuilder(BrokerBase.SessionConnectionString)
            {
                SecurityLabelName = SecurityLabel,
                UserID = UserName,
                Password = Password,
                Integrated = false,
                CachePassword = true
            };

            var mgmt = new SourceCode.Hosting.Client.SecurityManagementAPI();
            using (mgmt.CreateConnection())
            {
                mgmt.Connection.Open(builder.ConnectionString);

                // The credentials count as valid only if the connection exists, is connected and
                // is authenticated. Exceptions from Open propagate to the caller.
                validateConnection = (mgmt.Connection != null && mgmt.Connection.IsConnected && mgmt.Connection.IsAuthenticated);
            }

            // Failed validation returns false before the run-as user is stored on the server.
            if (!validateConnection)
                return false;

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.SetRunAsUser(UserName, Password, SecurityLabel, ObjectGuid, ProcID);
            }
        }

        /// <summary>
        /// Sets a string table entry.
        /// </summary>
        public Boolean SetStringTableEntry(String PrimaryFolder, String InitialName, String Name, String Value)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.EditStringTableEntry(PrimaryFolder, InitialName, Name, Value);
            }
        }

        /// <summary>
        /// Sets the worklist share.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ModifySelfIdentifiedByFQN)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.ModifySelfIdentifiedByFQN)]
        public Boolean SetWorklistShare([ModifySelfFQN] String UserName, SourceCode.Workflow.Management.ShareType ShareType, WorklistShare WorklistShare, Boolean IsClient = false)
        {
            // Destinations are validated before either branch, so the client path also rejects
            // invalid shares, with the ErrorExceptionRulesDestination message.
            if (!WorklistShare.HasValidateWorklistShareDestinations())
                throw new Exception(Resources.ErrorExceptionRulesDestination);

            if (IsClient)
            {
                // The management share type is mapped to the client enum by name, ignoring case.
                // Enum.Parse throws ArgumentException if the client enum has no member with that
                // name.
                var clientShareType = (SourceCode.Workflow.Client.ShareType)Enum.Parse(typeof(SourceCode.Workflow.Client.ShareType), ShareType.ToString(), true);

                var ws = new Client.ManagementService(BrokerBase);
                return ws.ShareWorkList(WorklistShare, clientShareType, UserName);
            }

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var worklistShares = Workflow.Management.WorklistShare.Convert(WorklistShare);

                // The user's existing out-of-office settings are read from the current shares.
                // When they exist, the new share is merged into them and the merged object is
                // sent; otherwise the new share is sent alone.
                var oldWorklistShares = server.GetCurrentSharingSettings(UserName, ShareType).GetUserOutOfOfficeSettings(UserName);
                if (oldWorklistShares != null)
                {
                    oldWorklistShares.Merge(worklistShares);
                    worklistShares = oldWorklistShares;
                }
                return server.ShareWorkList(UserName, worklistShares);
            }
        }

        /// <summary>
        /// Sets the work list shares.
        /// </summary>
        public void SetWorklistShares(WorklistShare[] WorklistShares)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // All shares are collected into one server collection and sent with a single
                // ShareWorkLists call.
                var shares = new SourceCode.Workflow.Management.WorklistShares();
                shares.AddRange(WorklistShare.GetEnumarable(WorklistShares));
                server.ShareWorkLists(shares);
            }
        }

        /// <summary>
        /// Starts the process instances.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean StartProcessInstances(Int32 ProcInstID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.StartProcessInstances(ProcInstID);
            }
        }

        /// <summary>
        /// Stops the process instances.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean StopProcessInstances(Int32 ProcInstID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.StopProcessInstances(ProcInstID);
            }
        }

        /// <summary>
        /// Un shares all worklist shares for the user
        /// </summary>
        public Boolean UnShareAllWorklists(String UserName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.UnShareAll(UserName);
            }
        }

        /// <summary>
        /// Un-shares a single worklist share for the user
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public Boolean UnShareWorklist(String UserName, WorklistShare WorklistShare)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The given share is converted to the server type and removed for UserName only.
                return server.UnShare(UserName, Workflow.Management.WorklistShare.Convert(WorklistShare));
            }
        }

        /// <summary>
        /// Un-shares a single worklist share for the user
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public Boolean UnShareWorklist(String UserName, SourceCode.Workflow.Management.ShareType ShareType)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Only the first current share of that type is removed; false when the user has
                // none.
                var shares = server.GetCurrentSharingSettings(UserName, ShareType);
                if (shares.Count > 0)
                    return server.UnShare(UserName, shares[0]);
                else
                    return false;
            }
        }

        /// <summary>
        /// Updates the admin users.
        /// </summary>
        public Boolean UpdateAdminUsers(AdminPermission[] AdminPermissions)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Input permissions are converted first. The server's current list is the base the
                // changes are applied to; when it is null, the input alone is saved.
                var currentPermissions = AdminPermission.Convert(AdminPermission.GetEnumerable(AdminPermissions));
                var permissions = server.GetAdminPermissions();
                if (permissions == null)
                    permissions = currentPermissions;
                else
                {
                    foreach (var cp in currentPermissions)
                    {
                        // Entries are matched by user name. A match gets Admin, CanImpersonate and
                        // Export overwritten, and a new user is appended. For example, existing
                        // users A and B with input B and C results in A unchanged, B updated and C
                        // added.
                        var p = permissions[cp.UserName];
                        if (p != null)
                        {
                            p.Admin = cp.Admin;
                            p.CanImpersonate = cp.CanImpersonate;
                            p.Export = cp.Export;
                        }
                        else
                            permissions.Add(cp);
                    }
                }
                return server.UpdateAdminUsers(permissions);
            }
        }

        /// <summary>
        /// Updates the USer and/or Group permissons on a workflow process
        /// </summary>
        /// <returns></returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Boolean UpdateProcPermissions(Int32 ProcSetID, ProcSetPermissions[] Permissions, Boolean Remove = false)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The Remove flag is passed through with the permissions, so the same call can
                // either grant or remove them.
                var permissions = new SourceCode.Workflow.Management.Permissions();
                permissions.AddRange(ProcSetPermissions.GetEnumerable(Permissions));
                return server.UpdateProcPermissions(ProcSetID, permissions, Remove);
            }
        }

        /// <summary>
        /// Updates the string table.
        /// </summary>
        public Boolean UpdateStringTable()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return server.UpdateStringTable();
            }
        }

        /// <summary>
        /// Reads a single user's server permissions over its own connection.
        /// </summary>
        internal SourceCode.Workflow.Management.AdminPermission GetServerPermissions(String UserName)
        {
            using (var connection = GetK2Connection())
            {
                return connection.Server.GetServerPermissions(UserName);
            }
        }

        /// <summary>
        /// Gets the processes.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="processSets">The process sets.</param>
        /// <returns></returns>
        static IEnumerable<SourceCode.Workflow.Management.Process> GetProcesses(K2WorkflowManagement server, IEnumerable<SourceCode.Workflow.Management.ProcessSet> processSets)
        {
            // Requires an open connection: for each set, its processes are loaded, each gets
            // FullName copied from the set and its instances loaded through LoadInstances. There
            // is one server call per set plus whatever each LoadInstances makes.
            var processes = new List<SourceCode.Workflow.Management.Process>();
            foreach (SourceCode.Workflow.Management.ProcessSet procSet in processSets)
            {
                var procs = server.GetProcesses(procSet.ProcSetID);
                foreach (SourceCode.Workflow.Management.Process proc in procs)
                {
                    proc.FullName = procSet.FullName;
                    proc.LoadInstances(server);
                }

                processes.AddRange(procs.Cast<SourceCode.Workflow.Management.Process>());
            }

            return processes;
        }

        /// <summary>
        /// Gets the process ID.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="processName">Name of the process.</param>
        /// <returns></returns>
        static Int32 GetProcessID(K2WorkflowManagement server, String processName)
        {
            // Process sets are scanned in server order and matched on Name exactly,
            // case-sensitive, not on FullName. The first match's ProcID is returned, or -1 when
            // none matches.
            foreach (SourceCode.Workflow.Management.ProcessSet procSet in server.GetProcSets().OfType<SourceCode.Workflow.Management.ProcessSet>())
            {
                if (procSet.Name == processName)
                    return procSet.ProcID;
            }

            return -1;
        }

        /// <summary>
        /// Gets the process instance.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="ProcInstID">The proc inst ID.</param>
        /// <returns></returns>
        static SourceCode.Workflow.Management.ProcessInstance GetProcessInstance(K2WorkflowManagement server, Int32 ProcInstID)
        {
            // All process instances are loaded and searched in memory by ID. A match also gets its
            // process loaded; null is returned when no instance has that ID.
            var inst = server.GetProcessInstances().Cast<SourceCode.Workflow.Management.ProcessInstance>().FirstOrDefault(i => i.ID == ProcInstID);
            if (inst != null)
                inst.LoadInstanceProcess(server);

            return inst;
        }

        /// <summary>
        /// Gets the process version.
        /// </summary>
        private Int32 GetDefaultVersion(Int32 procSetId)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The VersionNumber of the version flagged as default is returned. When none is
                // flagged, FirstOrDefault yields 0.
                return server.GetProcessVersions(procSetId).OfType<SourceCode.Workflow.Management.Process>()
                    .Where(p => p.DefaultVersion).Select(p => p.VersionNumber).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the process versions.
        /// </summary>
        public ProcessVersion[] GetProcessVersions(Int32? ProcSetID = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var procSets = new List<SourceCode.Workflow.Management.ProcessSet>();

                // With ProcSetID null or unknown, procSets stays empty and an empty array is
                // returned.
                if (ProcSetID.HasValue)
                {
                    var procSet = server.GetProcSet(ProcSetID.Value);
                    if (procSet != null)
                        procSets.Add(procSet);
                }

                // GetProcesses also loads instances for each version before they are converted.
                return ProcessVersion.GetEnumerable(GetProcesses(server, procSets)).ToArray();
            }
        }

        /// <summary>
        /// Gets the process set.
        /// </summary>
        /// <param name="processSet">The process set.</param>
        /// <returns></returns>
        private ProcessSet GetProcessSet(SourceCode.Workflow.Management.ProcessSet processSet)
        {
            // A null set returns null before any server is obtained, which lets both public
            // GetProcessSet overloads pass lookups straight through.
            if (processSet == null)
                return null;

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The default version is the first process of the set flagged DefaultVersion; null
                // when none is flagged, and it is converted together with the set.
                var defaultVersion = server.GetProcessVersions(processSet.ProcSetID).Cast<SourceCode.Workflow.Management.Process>()
                       .FirstOrDefault(i => i.DefaultVersion);
                return ProcessSet.Convert(processSet, defaultVersion);
            }
        }

        /// <summary>
        /// Gets the process set threshold.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessSetConfiguration GetProcessSetThreshold(int ProcSetID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ProcessSetConfiguration.Convert(server.GetProcSetThreshold(ProcSetID));
            }
        }

        /// <summary>
        /// Sets the process set threshold.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void SetProcessSetThreshold(int ProcSetID, int ProcInstCountLimit, int ProcInstCountDurationMinutes, int ActInstCountLimit, int ActInstCountDurationMinutes)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Durations arrive in minutes and become TimeSpans, so 90 becomes 1 hour 30
                // minutes. The limits and durations are passed through without range checks.
                var config = new SourceCode.Workflow.Management.ProcessSetConfiguration
                {
                    ProcInstCountLimit = ProcInstCountLimit,
                    ProcInstCountDuration = TimeSpan.FromMinutes(ProcInstCountDurationMinutes),
                    ActInstCountLimit = ActInstCountLimit,
                    ActInstCountDuration = TimeSpan.FromMinutes(ActInstCountDurationMinutes),
                };

                server.SetProcSetThreshold(ProcSetID, config);
            }
        }

        /// <summary>
        /// Gets the server threshold.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public ProcessSetConfiguration GetServerThreshold()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ProcessSetConfiguration.Convert(server.GetServerThreshold());
            }
        }

        /// <summary>
        /// Sets the server threshold.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public void SetServerThreshold(int ProcInstCountLimit, int ProcInstCountDurationMinutes, int ActInstCountLimit, int ActInstCountDurationMinutes)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The same mapping as the process-set threshold, but applied server-wide, which is
                // why this method requires ServerAdmin rather than WorkflowAdmin.
                var config = new SourceCode.Workflow.Management.ProcessSetConfiguration
                {
                    ProcInstCountLimit = ProcInstCountLimit,
                    ProcInstCountDuration = TimeSpan.FromMinutes(ProcInstCountDurationMinutes),
                    ActInstCountLimit = ActInstCountLimit,
                    ActInstCountDuration = TimeSpan.FromMinutes(ActInstCountDurationMinutes),
                };

                server.SetServerThreshold(config);
            }
        }

        /// <summary>
        /// Clears the process set thresholds.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void ClearProcessSetThreshold(int ProcSetID)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Removes the thresholds set on this process set.
                server.ClearProcSetThreshold(ProcSetID);
            }
        }

        #endregion
    }
}
