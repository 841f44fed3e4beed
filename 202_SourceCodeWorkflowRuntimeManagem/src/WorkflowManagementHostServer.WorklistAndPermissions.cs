/*
 * Provides the worklist, event and permission operations of the workflow management host server.
 * Read operations build a WorkflowManagementDataLayer, copy in the timeout and connection string,
 * bind named parameters and run a stored procedure in the Server schema. Each reader row is mapped
 * into a collection. When integrated security is on, the query runs under the process identity and
 * the session's impersonation is restored afterwards. Write operations check rights, serialise the
 * request into the shared arx ArchiveX field, and hand it to the server marshaller or to
 * SendArchiveX. Most public methods log failures through logMessage and then rethrow.
 */
using System;
using System.Data.SqlClient;
using SourceCode.Workflow.Client;
using System.Security.Principal;
using SourceCode.Framework.ServiceBroker.Management;
using HServer;
using SourceCode.Workflow.Management;
using WorklistCriteria = SourceCode.Workflow.Management.WorklistCriteria;
using SourceCode.Hosting.Server;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using HSSRVInt = SourceCode.HostServerInterfaces;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.Logging.Diagnostics;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;
using WorklistItem = SourceCode.Workflow.Management.WorklistItem;

namespace SourceCode.Workflow.Runtime.Management
{
  public partial class WorkflowManagementHostServer : IHostableServer , IProvideObjectCount
  {
    /// <summary>
    /// Get the activity events assigned to and a particular activity.
    /// </summary>
    /// <param name="actID">Activity ID to be matched against</param>
    public Events GetActivityEvents(int actID)
    {
      // Reads the events of an activity through [Server].[mActEventsGet] and maps each row to an
      // Event. Any failure is logged and rethrown with throw;, which keeps the original stack
      // trace.
      try
      {
        using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
        {
          mgr._workflowTimeout = _workflowTimeout;
          mgr.ConnectionString = _connectionString;

          // The @ActID filter is sent only for a positive ID. For zero or a negative value the
          // procedure runs without it, yet each returned Event still gets the passed actID rather
          // than a value from the row.
          if (actID > 0)
            mgr.Parameters.Add("@ActID", actID);
          mgr.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);

          Events events = new Events();

          // With integrated security, WindowsIdentity.Impersonate(IntPtr.Zero) switches the thread
          // to the process identity, and disposing the returned context at the end of the block
          // restores the caller's identity. Otherwise the using receives null, which C# allows,
          // and no disposal happens.
          using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
          {
            using (SqlDataReader reader = mgr.ExecuteSQLCommand("[Server].[mActEventsGet]", mgr.Parameters))
            {
              while (reader.Read())
              {

                Event evnt = new Event();

                evnt.ID = Convert.ToInt32(reader["ID"]);
                evnt.ActID = actID;
                evnt.ProcID = Convert.ToInt32(reader["ProcID"]);
                evnt.Name = reader["Name"].ToString();
                evnt.Description = reader["Descr"].ToString();
                evnt.MetaData = reader["MetaData"].ToString();
                evnt.Priority = Convert.ToInt32(reader["Priority"]);
                evnt.ExpectedDuration = Convert.ToInt32(reader["ExpectedDuration"]);
                evnt.Pos = Convert.ToInt32(reader["Pos"]);
                // Enum.Parse accepts the stored text as either an EventTypes member name or its
                // numeric value. Any other text throws ArgumentException, which reaches the catch
                // below.
                evnt.EventType = (EventTypes)Enum.Parse(typeof(EventTypes), reader["Type"].ToString());
                evnt.UseTrans = Convert.ToBoolean(reader["UseTran"]);
                // Code, Excep and CredentialGuid are cast straight to Guid. A DBNull in any of
                // these columns throws InvalidCastException and aborts the whole read.
                evnt.Code = (Guid)reader["Code"];
                evnt.Excep = (Guid)reader["Excep"];
                // Resolves the run-as user through the security manager context once per row.
                // GetCredentialUser handles the empty and missing cases.
                evnt.CredentialUser = GetCredentialUser((Guid)reader["CredentialGuid"]);

                events.Add(evnt);
              }
            }
          }
          // Returning inside the using blocks still disposes the reader and the data layer before
          // the caller gets the collection.
          return events;
        }
      }
      catch (Exception ex)
      {
        logMessage(this.GetType().ToString(),"GetActivityXmlFields [int actID]",15125, ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Gets a collection of EventActions applicable to that event.
    /// </summary>
    /// <param name="eventID">The event id of the event.</param>
    /// <returns>The event action collection.</returns>
    public EventActions GetEventActions(int eventID)
    {
      // Follows the same reader-to-collection pattern as GetActivityEvents, but delegates row
      // mapping to WorkflowManagementUtils.PopulateEventAction, the same mapper
      // GetEventActionsByRights uses.
      try
      {
        using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
        {
          mgr._workflowTimeout = _workflowTimeout;
          mgr.ConnectionString = _connectionString;


          mgr.Parameters.Add("@EventID", eventID);
          mgr.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);

          EventActions eventActions = new EventActions();

          using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
          {
            using (SqlDataReader reader = mgr.ExecuteSQLCommand("[Server].[mEventActionsGetAll]", mgr.Parameters))
            {
              while (reader.Read())
              {

                EventAction eventAction = WorkflowManagementUtils.PopulateEventAction(reader);

                eventActions.Add(eventAction);
              }
            }
          }
          return eventActions;
        }
      }
      catch (Exception ex)
      {
        logMessage(this.GetType().ToString(),"GetEventActions [int eventID]",15125, ex.Message);
        throw;
      }
    }
    /// <summary>
    /// Gets a collection of EventActions applicable to that event + activity and User.
    /// </summary>
    /// <param name="procInstId">Process Instance ID</param>
    /// <param name="eventId">Event ID</param>
    /// <param name="user">User's name</param>
    public EventActions GetEventActionsByRights(int procInstId, int eventId, string user)
    {
      // Two identities go to the procedure. @User is the user being checked, normalised by
      // FormatName, and @ProcSetAdminUser is the owner of the current session. This method reads
      // through ExecuteReader rather than ExecuteSQLCommand.
      try
      {
        using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
        {
          mgr._workflowTimeout = _workflowTimeout;
          mgr.ConnectionString = _connectionString;

          mgr.Parameters.Add("@EventID", eventId);
          mgr.Parameters.Add("@ProcInstID", procInstId);
          mgr.Parameters.Add("@User", FormatName(user));
          mgr.Parameters.Add("@ProcSetAdminUser", _sessionManager.CurrentSessionOwner.FQN);

          EventActions eventActions = new EventActions();

          using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
          {
            using (SqlDataReader reader = mgr.ExecuteReader("[Server].[mEventActionsGetByRights]", mgr.Parameters))
            {
              while (reader.Read())
              {

                EventAction eventAction = WorkflowManagementUtils.PopulateEventAction(reader);

                eventActions.Add(eventAction);
              }
            }
          }
          return eventActions;
        }
      }
      catch (Exception ex)
      {
        logMessage(this.GetType().ToString(),"GetEventActionsByRights [int procInstId, int eventId, string user]",15125, ex.Message);
        throw;
      }
    }
    /// <summary>
    /// Get worklist items based on filter criteria.
    /// </summary>
    /// <param name="fromDate">From date we filter by</param>
    /// <param name="toDate">To date we filter by</param>
    /// <param name="destination">Destination or UserName to filter by</param>
    /// <param name="processName">Process name we filter by</param>
    /// <param name="activityName">Activity name we filter by</param>
    /// <param name="eventName">Event name we filter by</param>
    /// <param name="folio">Folio we filter by</param>
    public WorklistItems GetWorklistItems(DateTime fromDate, DateTime toDate, string destination, string processName, string activityName, string eventName, string folio)
    {
      // The data layer is created outside the try, so the finally block can dispose it together
      // with the reader on every path, including when ValidateAdminRights throws.
      WorklistItems worklistItems = new WorklistItems();
      WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
      mgr._workflowTimeout = _workflowTimeout;
      SqlDataReader reader =  null;
      try
      {
        // Performs the server-wide admin check. A caller without rights fails here, before any
        // parameter is bound, and the failure is logged under code 15101.
        ValidateAdminRights();

        // Each filter is added only when it has a value. An empty or null string therefore means
        // no filter on that column, not a match on an empty value.
        if (!String.IsNullOrEmpty(destination))
          mgr.Parameters.Add("@Destination",destination);
        if (!String.IsNullOrEmpty(processName))
          mgr.Parameters.Add("@ProcessName",processName);
        if (!String.IsNullOrEmpty(activityName))
          mgr.Parameters.Add("@ActivityName",activityName);
        if (!String.IsNullOrEmpty(eventName))
          mgr.Parameters.Add("@EventName",eventName);
        // The square bracket "[" and "]" are actually  
        // wildcards for SQL LIKE patterns. We need to transalate legal 
        // chars to different like patterns
        // The legal chars are [ "%", "_", and "[" ] 
        // For our purpose its only "[" and "]" 
        // So there will always be a balance "[" == "]" 
        if(!String.IsNullOrEmpty(folio))
          mgr.Parameters.Add("@Folio", folio.Replace("[","%").Replace("]", "%"));
        // DateTime.MinValue and DateTime.MaxValue act as "no bound": either sentinel leaves
        // @FromDate or @ToDate out. Passing MinValue as fromDate and MaxValue as toDate returns
        // items of any date.
        if (fromDate != DateTime.MinValue && fromDate != DateTime.MaxValue)
          mgr.Parameters.Add("@FromDate",fromDate);
        if (toDate != DateTime.MinValue && toDate != DateTime.MaxValue)
          mgr.Parameters.Add("@ToDate",toDate);

        mgr.ConnectionString = _connectionString;

        // Under integrated security the query runs after RevertToSelf. The finally restores the
        // logged-in user's impersonation even if ExecuteSQLCommand throws, so the rest of the call
        // runs under the session identity again.
        if (_useIntegrated)
        {
          RevertToSelf();
          try
          {
            reader = mgr.ExecuteSQLCommand("[Server].[mWorkListItemsGetFilter]", mgr.Parameters);
          }
          finally
          {
            ImpersonateLoggedInUser();
          }
        }
        else
          reader = mgr.ExecuteSQLCommand("[Server].[mWorkListItemsGetFilter]", mgr.Parameters);

        // Rows are read to the end here, while the reader stays open. It is closed only in the
        // finally, after every WorklistItem has been built.
        WorkflowManagementUtils wmu = new WorkflowManagementUtils(_connectionString, _useIntegrated, _securityManager, _sessionID);
        while (reader.Read())
        {
          WorklistItem workListItem = wmu.PopulateWorklistItems(reader, true);
          worklistItems.Add(workListItem);
        }
        wmu = null;
        return worklistItems;
      }
      catch (Exception ex)
      {
        logMessage(this.GetType().ToString(),"GetWorklistItems [string[] names]",15101, ex.Message);
        throw ex;
      }
      finally
      {
        // The null check covers a failure before ExecuteSQLCommand assigned the reader. The reader
        // is disposed before the data layer that produced it.
        if (reader != null)
          reader.Dispose();
        if (mgr != null)
          mgr.Dispose();
      }
    }

    public WorklistItems GetWorklistItems(WorklistCriteria wlCriteria)
    {
      return null;
    }

    public WorklistUsers GetWorklistUsers(int procInstID, int actInstID, string roleName)
    {
      // Checks the session owner's ProcSetPermissions for the given process instance rather than
      // calling the server-wide ValidateAdminRights. If Admin is false, it throws with the owner's
      // name before any user lookup.
      try
      {
        ProcSetPermissions procPermissions =
          this.GetUserProcInstPermissions(procInstID, _sessionManager.CurrentSessionOwner.FQN);

        if (!procPermissions.Admin)
          throw new Exception(String.Format(Resources.ex_InvalidAdminRights ,_sessionManager.CurrentSessionOwner.FQN));


        // Delegates the lookup to WorkflowManagementUtils, built with the same connection string,
        // security mode, security manager and session ID as the worklist read.
        WorkflowManagementUtils wmu = new WorkflowManagementUtils(_connectionString, _useIntegrated, _securityManager, _sessionID);
        return wmu.GetWorklistUsers(procInstID,actInstID,roleName);
      }
      catch(Exception e)
      {
        logMessage(this.GetType().ToString(),"mWorkListItemsGetUsers (int procInstID, int actInstID, string roleName) ",15125, e.Message);
        throw;
      }
    }

    /// <summary>
    /// Redirects a worklist item from one user to another.
    /// </summary>
    public bool RedirectWorklistItem(string fromUserName, string toUserName, int procInstID, int actInstDestID, int slotID)
    {
      // Applies the same per-instance admin check as GetWorklistUsers, then rejects a redirect to
      // the same user. The comparison ignores case under the invariant culture, so "DOMAIN\ann" to
      // "domain\ANN" is refused.
      try
      {
        ProcSetPermissions procPermissions =
          this.GetUserProcInstPermissions(procInstID, _sessionManager.CurrentSessionOwner.FQN);

        if (!procPermissions.Admin)
          throw new Exception(String.Format(Resources.ex_InvalidAdminRights ,_sessionManager.CurrentSessionOwner.FQN));

        if (String.Equals(fromUserName,toUserName, StringComparison.InvariantCultureIgnoreCase))
          throw new Exception(String.Format(Resources.ex_RedirectSame, fromUserName, toUserName));

        // The redirect is first sent with six arguments ending in the session user's fully
        // qualified name. If that marshalled call throws for any reason, the catch resends the
        // request with only the first five.
        string currentUser = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;

        // Arguments are positional: slot, process instance, destination activity instance, target
        // user, source user, then acting user.
        object[] comInput = new object[]
          {
            slotID,
            procInstID,
            actInstDestID,
            toUserName,
            fromUserName,
            currentUser
          };

        // Both attempts run under the process identity when integrated security is on, and the
        // identity is restored when the using block ends.
        using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
        {
          try
          {
            _serverMarshaller.SingletonMarshal("K2Server", "RedirectWorklistItem", comInput, _sessionID);
          }
          catch
          {
           comInput = new object[]
          {
            slotID,
            procInstID,
            actInstDestID,
            toUserName,
            fromUserName,
          };
            // If this second attempt also throws, its exception, not the first one, reaches the
            // outer catch.
            _serverMarshaller.SingletonMarshal("K2Server", "RedirectWorklistItem", comInput, _sessionID);
          }
        }

        return true;
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"RedirectWorklistItem [string fromUserName, string toUserName, int procInstID, int actInstDestID, int slotID]",15101, e.Message);
        // A failure whose message is exactly "Method could not be resolved!" is replaced by a
        // redirect-specific message naming both users, carrying the original's inner exception.
        // Every other failure is rethrown as is.
        if (e.Message == "Method could not be resolved!")
          throw new Exception(String.Format(Resources.ex_UnableToRedirect, fromUserName, toUserName), e.InnerException);
        
        throw;
      }

    }

    public bool ReleaseWorklistItem(int worklistItemID)
    {
      // Uses GetWorklistItem as the access check. A null result is reported as an admin rights
      // error naming the current session user.
      try
      {
        if (GetWorklistItem(worklistItemID) == null)
        {
          string currentUser = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;
          throw new Exception(String.Format(Resources.ex_InvalidAdminRights ,currentUser));
        }
        // The request goes into the shared arx field: a version byte, the operation name, the item
        // ID, then empty strings in the host and domain positions. The result of SendArchiveX is
        // returned as the outcome.
        arx = new ArchiveX();
        arx.AddVersion((sbyte) 16);
        arx.AddString("ReleaseWorklistItem");
        arx.AddInt32(worklistItemID);
        arx.AddString(String.Empty); //host
        arx.AddString(String.Empty); //domain

        return SendArchiveX(arx, MessageType.Message);
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"ReleaseWorklistItem [string[] names]",15101, e.Message);
        throw;
      }
    }


    public AdminPermissions GetAdminPermissions()
    {
        // Lists the users holding server-level rights from [Server].[mAdminUsersGet], with the
        // same revert-and-restore identity handling and finally disposal as GetWorklistItems.
        WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
        mgr._workflowTimeout = _workflowTimeout;
        SqlDataReader reader = null;
        
        try
        {
          ValidateAdminRights();
          AdminPermissions adminPermissions = new AdminPermissions();
          mgr.ConnectionString = _connectionString;

          if (_useIntegrated)
          {
            RevertToSelf();
            try
            {
              reader = mgr.ExecuteSQLCommand("[Server].[mAdminUsersGet]", mgr.Parameters);
            }
            finally
            {
              ImpersonateLoggedInUser();
            }
          }
          else
            reader = mgr.ExecuteSQLCommand("[Server].[mAdminUsersGet]", mgr.Parameters);

          while (reader.Read())
          {
            // The Impersonate column maps to CanImpersonate. Convert.ToBoolean throws
            // InvalidCastException on DBNull, which aborts the whole list.
            AdminPermission permission = new AdminPermission();
            permission.UserName = reader["User"].ToString();
            permission.Admin = Convert.ToBoolean(reader["Admin"]);
            permission.Export = Convert.ToBoolean(reader["Export"]);
            permission.CanImpersonate = Convert.ToBoolean(reader["Impersonate"]);

            adminPermissions.Add(permission);
          }
          return adminPermissions;
        }
        catch (Exception e)
        {
          logMessage(this.GetType().ToString(),"GetAdminPermissions [string[] names]",15101, e.Message);
          throw e;
        }
        finally
        {
          if (reader!=null)
            reader.Dispose();
          if (mgr != null)
            mgr.Dispose();
        }

    }

    /// <summary>
    /// Has three outcomes. Guid.Empty gives an empty string. A GUID with no credentials, or with an
    /// empty EncryptedUserName, gives the MissingRunAsUser resource text. Otherwise the stored
    /// EncryptedUserName is returned as is.
    /// </summary>
    private string GetCredentialUser(Guid credentialGuid)
    {
      if (!credentialGuid.Equals(Guid.Empty))
      {
        EncryptedCredentials credentials = _serverMarshaller.GetSecurityManagerContext().GetEncryptedCredentials(credentialGuid);
        if (credentials != null && !String.IsNullOrEmpty(credentials.EncryptedUserName))
          return credentials.EncryptedUserName;
        return Resources.MissingRunAsUser;
      }
      return String.Empty;
    }

    /// <summary>
    /// Reads the session user's own server rights. The user name is resolved before the try, so a
    /// failure there is neither logged nor followed by disposal. With no row, the AdminPermission
    /// is returned as its constructor left it.
    /// </summary>
    public AdminPermission GetAdminPermission()
    {
      WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
      mgr._workflowTimeout = _workflowTimeout;
      string currentUser = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;
      SqlDataReader reader = null;
      try
      {
        ValidateAdminRights();
        mgr.ConnectionString = _connectionString;
        mgr.Parameters.Add("@UserName", currentUser);


        if (_useIntegrated)
        {
          RevertToSelf();
          try
          {
            reader = mgr.ExecuteSQLCommand("[Server].[mAdminUserGet]", mgr.Parameters);
          }
          finally
          {
            ImpersonateLoggedInUser();
          }
        }
        else
             reader = mgr.ExecuteSQLCommand("[Server].[mAdminUserGet]", mgr.Parameters);

        AdminPermission permission = new AdminPermission();
        while (reader.Read())
        {
          permission.UserName = reader["User"].ToString();
          permission.Admin = Convert.ToBoolean(reader["Admin"]);
          permission.Export = Convert.ToBoolean(reader["Export"]);
          permission.CanImpersonate = Convert.ToBoolean(reader["Impersonate"]);
          // break stops after the first row, so any further rows are ignored.
          break;
        }
        return permission;
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"GetAdminPermissions [string[] names]",15101, e.Message);
        throw e;
      }
      finally
      {
        if (reader!=null)
          reader.Dispose();
        if (mgr != null)
          mgr.Dispose();
      }
    }

    /// <summary>
    /// Builds permissions for any fully qualified name by asking the server for each right
    /// separately: three marshalled calls, each result cast to bool. An exception from any call, or
    /// a result that is not a bool, leaves the method without logging.
    /// </summary>
    public AdminPermission GetServerPermissions(string fqn)
    {
      AdminPermission permission = new AdminPermission();
      try
      {

        FQName fqName = new FQName(fqn);
        if (fqName == null)
          throw new Exception(String.Format(Resources.ex_InvalidFQN, fqn));

        permission.UserName = fqName.FQN;
        permission.Admin = (bool) _serverMarshaller.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { fqName.FQN }, _sessionID);
        permission.Export = (bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyExportUser", new object[] { fqName.FQN }, _sessionID);
        permission.CanImpersonate = (bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyImpersonationRights", new object[] { fqName.FQN }, _sessionID);;

        return permission;
      }
      catch (Exception e)
      {
        throw e;
      }


    }


    /// <summary>
    /// Only users with at least one right set are written. A user whose three flags are all false
    /// is left out of the request. Each entry is the FormatName-normalised name, then Admin, Export
    /// and CanImpersonate in that order.
    /// </summary>
    public bool UpdateAdminUsers(AdminPermissions adminPermissions)
    {
      try
      {
        ValidateAdminRights();
        arx = new ArchiveX();
        arx.AddVersion((sbyte) 16);

        foreach (AdminPermission p in adminPermissions)
        {
          if (p.Admin || p.Export || p.CanImpersonate)
          {
            arx.AddString(FormatName(p.UserName));
            arx.AddBool(p.Admin);
            arx.AddBool(p.Export);
            arx.AddBool(p.CanImpersonate);
          }
        }

        // Update and Reset run after the last entry and before the archive is marshalled. Every
        // path here that calls SaveRights or SaveServerUsers follows this order.
        arx.Update();
        arx.Reset();

        object[] parameters = new object[] {arx};
        return (bool)_serverMarshaller.SingletonMarshal("K2Server", "SaveServerUsers", parameters, _sessionID);
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"UpdateAdminUsers [string[] names]",15101, e.Message);
        // Rewrapping keeps only the message, so the caller loses the original exception type and
        // stack trace.
        throw new Exception(e.Message);
      }
    }

    [Obsolete("This method is no longer supported by the K2Server")]
    public bool RemoveAdminUsers(string userName)
    {
      // Sends the user name unformatted, unlike the save paths, which pass names through
      // FormatName.
      try
      {
        ValidateAdminRights();
        arx = new ArchiveX();
        arx.AddVersion((sbyte) 16);
        arx.AddString("RemoveAdminUsers");
        arx.AddString(userName);

        return SendArchiveX(arx, MessageType.Message);
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"RemoveAdminUsers [string[] names]",15101, e.Message);
        throw new Exception(e.Message);
      }
    }

    public bool UpdateProcUserPermissions(int procSetID, Permissions permissions)
    {
      // Writes user rights for a process set through SaveRightsUser with the delete flag set. The
      // finally calls ResetProcRights on success and failure. On failure iConnection is also
      // cleared and the error is rewrapped with its message only.
      try
      {
        ValidateAdminRights();
        return SaveRightsUser(procSetID, permissions, true);
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"UpdateProcUserPermissions [string[] names]",15101, e.Message);
        iConnection = null;
        throw new Exception(e.Message);
      }
      finally
      {
        ResetProcRights();
      }
    }

    public bool UpdateProcGroupPermissions(int procSetID, Permissions permissions)
    {
      // The outer and inner blocks both call ValidateAdminRights and ResetProcRights, so each runs
      // twice per call. A failure is logged by both catches before it reaches the caller.
      try
      {
        ValidateAdminRights();
        try
        {
          ValidateAdminRights();
          arx = new ArchiveX();
          arx.AddVersion((sbyte) 13);

          // When permissions is null, only the version is written, with no flag byte, process set
          // ID or entries. Otherwise a group entry is written only if at least one of its five
          // rights is set: the name, then Admin, Start, View, ViewPart and ServerEvent.
          if (permissions != null)
          {
            arx.AddByte((byte) 1);
            arx.AddInt32(procSetID);

            foreach (ProcSetPermissions p in permissions)
            {
              if (p.Admin || p.Start || p.View || p.ViewPart || p.ServerEvent)
              {
                arx.AddString(FormatName(p.GroupName));
                arx.AddBool(p.Admin);
                arx.AddBool(p.Start);
                arx.AddBool(p.View);
                arx.AddBool(p.ViewPart);
                arx.AddBool(p.ServerEvent);
              }
            }
          }

          arx.Update();
          arx.Reset();

          object[] parameters = new object[] {arx};
          return (bool)_serverMarshaller.SingletonMarshal("K2Server", "SaveRights", parameters, _sessionID);
        }
        catch (Exception e)
        {
          logMessage(this.GetType().ToString(),"UpdateProcGroupPermissions [string[] names]",15101, e.Message);
          throw new Exception(e.Message);
        }
        finally
        {
          ResetProcRights();
        }
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"UpdateProcUserPermissions [string[] names]",15101, e.Message);
        iConnection = null;
        throw;
      }
      finally
      {
        ResetProcRights();
      }
    }

    /// <summary>
    /// An empty collection returns true without contacting the server. A null collection throws
    /// NullReferenceException at Count, which is logged and rethrown. Non-empty input goes to
    /// UpdateProcPermissions with remove set to false.
    /// </summary>
    public bool UpdateOrAddProcUserPermissions(int procSetID, Permissions permissions)
    {
      try
      {
        ValidateAdminRights();
        if (permissions.Count > 0)
          return UpdateProcPermissions(procSetID, permissions, false);
        else
          return true;
      }
      catch(Exception e)
      {
        logMessage(this.GetType().ToString(),"UpdateOrAddProcUserPermissions [string[] names]",15101, e.Message);
        throw;
      }
    }

    public bool UpdateProcPermissions(int procSetID, Permissions permissions, bool remove)
    {
      try
      {
        // Checks the session owner's admin right on this process set instead of calling
        // ValidateAdminRights.
        ProcSetPermissions procPermissions =
          this.GetUserProcSetPermissions(_sessionManager.CurrentSessionOwner.FQN, procSetID, null);

        if (!procPermissions.Admin)
          throw new Exception(String.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
        
        // The header is the version, the remove flag, a zero byte, the entry count and the process
        // set ID. Unlike SaveRightsUser, every entry is written, even one with no rights set. Two
        // permissions give a count of 2 followed by two entries.
        arx = new ArchiveX();
        arx.AddVersion((sbyte) 19);
        arx.AddBool(remove);
        arx.AddByte((byte) 0);
        arx.AddInt32(permissions.Count);
        arx.AddInt32(procSetID);

        // UserName takes precedence, and GroupName is used only when UserName is null or empty.
        // After the name come Admin, Start, View, ViewPart, ServerEvent, then the entry's own Type
        // byte.
        foreach (ProcSetPermissions p in permissions)
        {
          // Get the username from the permission object and update it.
          if(!string.IsNullOrEmpty(p.UserName))
            arx.AddString(FormatName(p.UserName));
          else if(!string.IsNullOrEmpty(p.GroupName))
            arx.AddString(FormatName(p.GroupName));

          arx.AddBool(p.Admin);
          arx.AddBool(p.Start);
          arx.AddBool(p.View);
          arx.AddBool(p.ViewPart);
          arx.AddBool(p.ServerEvent);
          arx.AddByte(p.Type);
        }

        arx.Update();
        arx.Reset();

        object[] parameters = new object[]{arx};
        return (bool)_serverMarshaller.SingletonMarshal("K2Server", "SaveRights", parameters, _sessionID);

      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"UpdateProcPermissions [int procSetID, Permissions permissions, bool remove]",15101, e.Message);
        throw;
      }
    }

    /// <summary>
    /// Performs no rights check itself; its caller validates first. The delete argument goes
    /// straight into the header. Entries without any of the five rights are skipped, and no entry
    /// count is written.
    /// </summary>
    private bool SaveRightsUser(int procSetID, Permissions permissions, bool delete)
    {
        arx = new ArchiveX();
        arx.AddVersion((sbyte) 16);
        arx.AddBool(delete);
        arx.AddByte((byte) 0);
        arx.AddInt32(procSetID);
        foreach (ProcSetPermissions p in permissions)
        {
          if (p.Admin || p.Start || p.View || p.ViewPart || p.ServerEvent)
          {
            arx.AddString(FormatName(p.UserName));
            arx.AddBool(p.Admin);
            arx.AddBool(p.Start);
            arx.AddBool(p.View);
            arx.AddBool(p.ViewPart);
            arx.AddBool(p.ServerEvent);
          }
        }
        arx.Update();
        arx.Reset();

        object[] parameters = new object[] {arx};
        return (bool)_serverMarshaller.SingletonMarshal("K2Server", "SaveRights", parameters, _sessionID);
    }

    /// <summary>
    /// Saves one user's rights across several process sets. The header is the version, true, byte
    /// 2, the entry count and the formatted user name. Each entry is the process set ID, the five
    /// rights and a zero byte. When permission is null, only the version is sent. ResetProcRights
    /// runs in the finally on every path.
    /// </summary>
    public bool UpdateUserPermissions(string userName, Permissions permission)
    {
      try
      {
        ValidateAdminRights();
        arx = new ArchiveX();
        arx.AddVersion((sbyte) 19);
        object[] parameters;
        if (permission != null)
        {
          arx.AddBool(true);
          arx.AddByte((byte) 2);
          arx.AddInt32(permission.Count);
          arx.AddString(FormatName(userName));

          foreach (ProcSetPermissions p in permission)
          {
            arx.AddInt32(p.ProcSetID);
            arx.AddBool(p.Admin);
            arx.AddBool(p.Start);
            arx.AddBool(p.View);
            arx.AddBool(p.ViewPart);
            arx.AddBool(p.ServerEvent);
            arx.AddByte((byte) 0);
          }
        }

        arx.Update();
        arx.Reset();
        parameters = new object[] {arx};
        return (bool)_serverMarshaller.SingletonMarshal("K2Server", "SaveRights", parameters, _sessionID);
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"UpdateUserPermissions [string[] names]",15101, e.Message);
        throw new Exception(e.Message);
      }
      finally
      {
        ResetProcRights();
      }
    }

    /// <summary>
    /// Falls back to the unknown resource text when the session's primary credentials carry no
    /// authentication request source.
    /// </summary>
    private string GetCurrentSessionIPAddress()
    {
      string requestSource = _securityManager.GetSessionPrimaryCredentials(_sessionID).AuthenticationRequestSource;

      if (requestSource!=null)
        return requestSource;
      else
        return Resources.unknown;
    }

    /// <summary>
    /// Mirrors UpdateUserPermissions for a group: the header byte is 3 instead of 2, and each entry
    /// ends with 1 instead of 0. The rest of the layout, the null case and the finally are the
    /// same.
    /// </summary>
    public bool UpdateGroupPermissions(string groupName, Permissions permission)
    {
      try
      {
        ValidateAdminRights();
        arx = new ArchiveX();
        arx.AddVersion((sbyte) 19);
        object[] parameters;
        

        if (permission != null)
        {
          arx.AddBool(true);
          arx.AddByte((byte) 3);
          arx.AddInt32(permission.Count);
          arx.AddString(FormatName(groupName));

          foreach (ProcSetPermissions p in permission)
          {
            arx.AddInt32(p.ProcSetID);
            arx.AddBool(p.Admin);
            arx.AddBool(p.Start);
            arx.AddBool(p.View);
            arx.AddBool(p.ViewPart);
            arx.AddBool(p.ServerEvent);
            arx.AddByte((byte) 1);
          }
        }

        arx.Update();
        arx.Reset();
        parameters = new object[] {arx};
        return (bool)_serverMarshaller.SingletonMarshal("K2Server", "SaveRights", parameters, _sessionID);
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"UpdateUserPermissions [string[] names]",15101, e.Message);
        throw new Exception(e.Message);
      }
      finally
      {
        ResetProcRights();
      }
    }
    
    /// <summary>
    /// Lists a user's permissions per process set from [Server].[mProcPermissionsUserGet]. The name
    /// is normalised by FormatName before binding, and each row is mapped by
    /// WorkflowManagementUtils.PopulateProcSetPermissions. Identity switching and disposal follow
    /// GetAdminPermissions.
    /// </summary>
    public Permissions GetUserPermissions(string userName)
    {
      WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
      mgr._workflowTimeout = _workflowTimeout;
      SqlDataReader reader = null;
      try
      {
        ValidateAdminRights();
        Permissions permissions = new Permissions();
        mgr.ConnectionString = _connectionString;

        mgr.Parameters.Add("@Username", FormatName(userName));


        if (_useIntegrated)
        {
          RevertToSelf();
          try
          {
            reader = mgr.ExecuteSQLCommand("[Server].[mProcPermissionsUserGet]", mgr.Parameters);
          }
          finally
          {
            ImpersonateLoggedInUser();
          }
        }
        else
             reader = mgr.ExecuteSQLCommand("[Server].[mProcPermissionsUserGet]", mgr.Parameters);
               
        while (reader.Read())
        {

          ProcSetPermissions procSetPermission = WorkflowManagementUtils.PopulateProcSetPermissions(reader, true, false);
          permissions.Add(procSetPermission);
        }
        return permissions;
      }
      catch (Exception e)
      {
        logMessage(this.GetType().ToString(),"GetUserPermissions [string[] names]",15101, e.Message);
        throw e;
      }
      finally
      {
        if (reader!=null)
          reader.Dispose();
        if (mgr != null)
          mgr.Dispose();
      }
    }

  }
}
