/*
 * Handles admin requests about work types, their sharing destinations and exceptions, worklist
 * shares, user lookups and process data; each handler takes a serialized ArchiveX request and
 * returns a serialized ArchiveX reply. Most handlers check admin rights, read arguments in a fixed
 * order, and call a WorkflowManagementDataLayer built with the stored connection string. When
 * _useIntegrated is set, that call sits between RevertToSelf and ImpersonateLoggedInUser, with the
 * second in a finally. Handlers that change data then pass a CheckAsync archive, held in the arx
 * field, to SendArchiveX. Replies start with a version marker and a flag, and the data layer and
 * any reader are disposed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using SourceCode.Clients;
using SourceCode.Context;
using SourceCode.Data.SMOHelper;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.OOF;
using SourceCode.Workflow.Management.Serializers;
using SourceCode.Workflow.Runtime;
using User = SourceCode.Workflow.Management.OOF.User;
using Users = SourceCode.Workflow.Management.OOF.Users;

namespace SourceCode.Workflow.Runtime.Management
{    
    public partial class WorkflowManagementHostServer : IHostableServer, IProvideObjectCount
    {
	 private string _sessionID = String.Empty;
     private int _archiveTimeout = 1000;
     /// <summary>
     /// Copied onto the data layer's _workflowTimeout before GetUserParticipatingProcesses runs its
     /// stored procedure.
     /// </summary>
     private int _workflowTimeout = 1000;
     private enum LoggedInUserReturn 
     { 
      Successful = 0,AccessDenied = 2,InsufficientPrivilege = 3,UnknownFailure = 8,PathNotFound = 9,InvalidParameter = 21
     }
	 
     public enum ProcInstStatus 
	 { 
      Error = 0, Running = 1, Active = 2, Completed = 3, Stopped = 4, Deleted = 5 
	 }
     
	 public enum UserManagerType 
	 { 
	  ActiveDirectory = 1, External = 2, Unknown = 3 
	 }

     public WorkflowManagementHostServer()
     {
     }

	 /// <summary>
	 /// Saves a work type with its shares, exceptions and exception shares. It writes the ids the
	 /// data layer returns back into those objects, so the reply carries the saved ids.
	 /// </summary>
	 public byte[] UpdateWorkType(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();

      try
      {
       ValidateAdminRights();
       // The request is read in this order: source category string, the serialized WorkType, then
       // a process set id. The sender must write them in the same order.
       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX(bytes);
       String sourceCategory = _arx.GetString();
       WorkType workType = new WorkType();
       workType.Load(_arx);
       Int32 processSetID = _arx.GetInt32();		
		
       wmDataLayer.ConnectionString = _connectionString;
 
       if (_useIntegrated)
        RevertToSelf();
       try
       {
        workType._id = wmDataLayer.UpdateWorkType(sourceCategory, workType, 0);
        // Sharing
        StringBuilder keepShares = new StringBuilder("0,");
        foreach (Destination share in workType.Destinations)
        {
         // The assignment inside Append stores the returned id on the share and appends that same
         // value to the list, in one expression.
         keepShares.Append(share._id = (Int32)wmDataLayer.UpdateWorkTypeShare(workType._id, share)).Append(",");
        }
        // Exceptions
        StringBuilder worktypeExceptionIDs = new StringBuilder("0,");
        StringBuilder shareExceptions = new StringBuilder("0,");
        foreach (WorkTypeException workTypeException in workType.WorkTypeExceptions)
        {
         // The exception's id must be assigned here before its destinations are saved, because
         // each exception share is keyed by workTypeException._id.
         worktypeExceptionIDs.Append(workTypeException._id = (Int32)wmDataLayer.UpdateWorkTypeException(workType._id, workTypeException)).Append(",");
         foreach (Destination shareException in workTypeException.Destinations)
         {
          shareExceptions.Append(shareException._id = (Int32)wmDataLayer.UpdateWorkTypeExceptionShare(workTypeException._id, shareException)).Append(",");
         }
        }
        // Runs only after every share and exception has been saved, so all three lists hold the
        // full set of current ids.
        wmDataLayer.RemoveOrphans(workType._id, TrimTrailingComma(keepShares).ToString(), TrimTrailingComma(worktypeExceptionIDs).ToString(), TrimTrailingComma(shareExceptions).ToString());
        wmDataLayer.UpdateInstances(workType._id);
			
        // The CheckAsync archive is rebuilt in the instance field on each call and sent only after
        // the database work inside this try has finished without throwing.
        this.arx = new ArchiveX();
        this.arx.AddVersion(SourceCode.Clients.HandlerArchive.Version16);
        this.arx.AddString("CheckAsync");
        this.arx.AddDateTime(DateTime.Now);
        this.arx.Update();
        SendArchiveX(this.arx);     
       }
       finally
       {
        // Restores impersonation even when the update or the send throws, so later work on this
        // thread runs as the logged-in user again.
        if (_useIntegrated)
         ImpersonateLoggedInUser();
       }
		
       _arx.Reset();
       // The reply is built in a fresh archive. Its flag is true only when the saved work type
       // came back with a positive id, and the saved WorkType follows the flag.
       _arx = new SourceCode.Serialization.ArchiveX();
       _arx.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       _arx.AddBool((workType._id > 0) ? true: false);		
       workType.Save(_arx); 
       _arx.Update();
       return _arx.Buffer;
      }
      catch (Exception e)
      {
       // Logs the message and rethrows, so callers still see the failure; the finally below
       // disposes the data layer either way.
       logMessage(this.GetType().ToString(), "UpdateWorkType [byte[] bytes]", 15101, new String[1] { e.Message });
       throw e;
      }
      finally
      {
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }
          
     /// <summary>
     /// Deletes one work type, given a source category and an id. The reply flag is the data
     /// layer's result, and it stays false if the delete throws before returning.
     /// </summary>
     public byte[] DeleteWorkType(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();

      try
      {
       ValidateAdminRights();

       SourceCode.Serialization.ArchiveX argXX = new SourceCode.Serialization.ArchiveX(bytes);
       String sourceCategory = argXX.GetString();
       Int32 workTypeID = argXX.GetInt32();

       wmDataLayer.ConnectionString = _connectionString;
       Boolean success = false;
 
       if (_useIntegrated)
        RevertToSelf();
       try
       {
        success = wmDataLayer.DeleteWorkType(workTypeID);
        this.arx = new ArchiveX();
        this.arx.AddVersion(SourceCode.Clients.HandlerArchive.Version16);
        this.arx.AddString("CheckAsync");
        this.arx.AddDateTime(DateTime.Now);
        this.arx.Update();
        SendArchiveX(this.arx);
       }
       finally
       {
        if (_useIntegrated)
         ImpersonateLoggedInUser();
       }
		
       argXX.Reset();
       // The reply is a separate archive holding only the version marker and the success flag.
       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX();
       _arx.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       _arx.AddBool(success);
       _arx.Update();
       return _arx.Buffer;
      }
      catch (Exception e)
      {
       logMessage(this.GetType().ToString(), "DeleteWorkType [byte[] bytes]", 15101, new String[1] { e.Message });
       throw e;
      }
      finally
      {
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }
          
     /// <summary>
     /// Returns the actioner shares for one worklist item. The request holds a source category
     /// string and an item id.
     /// </summary>
     public byte[] GetCurrentSharingSettings(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();

      try
      {
       ValidateAdminRights();

       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX(bytes);
       WorklistShares worklistShares = new WorklistShares();

       String sourceCategory = _arx.GetString();
       Int32 worklistItemID = _arx.GetInt32();

       wmDataLayer.ConnectionString = _connectionString;

       if (_useIntegrated)
       {
        RevertToSelf();
        try
        {
         worklistShares =  wmDataLayer.GetActionerShares(sourceCategory, worklistItemID);
        }
        finally
        {
         ImpersonateLoggedInUser();
        }
       }
       else
       {
        worklistShares = wmDataLayer.GetActionerShares(sourceCategory, worklistItemID);
       }
       _arx.Reset();
       _arx = new SourceCode.Serialization.ArchiveX();
       _arx.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       // The flag tells whether any shares were found. The shares are still saved after it, empty
       // or not, so the reader must always read them.
       if (worklistShares.Count > 0)
       {
        _arx.AddBool(true);
       }
       else
       {
        _arx.AddBool(false);
       }
       worklistShares.Save(_arx);
       _arx.Update();
       return _arx.Buffer;
      }
      catch (Exception e)
      {
       logMessage(this.GetType().ToString(), "GetCurrentSharingSettings[byte[] bytes]", 15101, new String[1] { e.Message });
       throw e;
      }
      finally
      {
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }

     /// <summary>
     /// Removes sharing for one worklist item, given a category name and an item id. It then sends
     /// the CheckAsync archive, as the other changing handlers do.
     /// </summary>
     public byte[] UnShare(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();

      try
      {
       ValidateAdminRights();

       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX(bytes);
 
       String sourceCategoryName = _arx.GetString();
       Int32 worklistItemID = _arx.GetInt32();

       wmDataLayer.ConnectionString = _connectionString;

       Boolean success = false;
 
       if (_useIntegrated)
        RevertToSelf();
       try
       {
        success = wmDataLayer.UnShareWorklist(sourceCategoryName, worklistItemID);
        this.arx = new ArchiveX();
        this.arx.AddVersion(SourceCode.Clients.HandlerArchive.Version16);
        this.arx.AddString("CheckAsync");
        this.arx.AddDateTime(DateTime.Now);
        this.arx.Update();
        SendArchiveX(this.arx);
       }
       finally
       {
        if (_useIntegrated)
         ImpersonateLoggedInUser();
       }
       _arx.Reset();
       SourceCode.Serialization.ArchiveX newArgX = new SourceCode.Serialization.ArchiveX();
       newArgX.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       newArgX.AddBool(success);
       newArgX.Update();
       return newArgX.Buffer;
      }
      catch (Exception e)
      {
       logMessage(this.GetType().ToString(), "UnShare [byte[] bytes]", 15101, new String[1] { e.Message });
       throw e;
      }
      finally
      {
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }

     /// <summary>
     /// Deletes one work type share by destination id. The reply flag starts true and is not
     /// changed later, so the reply reports true whenever the delete returns without throwing.
     /// </summary>
     public byte[] DeleteWorkTypeShare(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();

      try
      {
       ValidateAdminRights();

       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX(bytes);

       int destinationID = _arx.GetInt32();

       wmDataLayer.ConnectionString = _connectionString;

       Boolean success = true;
		
       if (_useIntegrated)
       {
        RevertToSelf();
        try
        {
         wmDataLayer.DeleteWorkTypeShare(destinationID);
        }
        finally
        {
         ImpersonateLoggedInUser();
        }
       }
       else
       {
        wmDataLayer.DeleteWorkTypeShare(destinationID);
       }
       _arx.Reset();
       SourceCode.Serialization.ArchiveX newArgX = new SourceCode.Serialization.ArchiveX();
       newArgX.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       newArgX.AddBool(success);
       newArgX.Update();
       return newArgX.Buffer;
      }
      catch (Exception e)
      {
       logMessage(this.GetType().ToString(), "UnShare [byte[] bytes]", 15101, new String[1] { e.Message });
       throw e;
      }
      finally
      {
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }
	 
     /// <summary>
     /// Same flow as DeleteWorkTypeShare, but it deletes an exception share by destination id.
     /// </summary>
     public byte[] DeleteWorkTypeExceptionShare(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();

      try
      {
       ValidateAdminRights();

       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX(bytes);

       int destinationID = _arx.GetInt32();

       wmDataLayer.ConnectionString = _connectionString;

       Boolean success = true;
		
       if (_useIntegrated)
       {
        RevertToSelf();
        try
        {
         wmDataLayer.DeleteWorkTypeExceptionShare(destinationID);
        }
        finally
        {
         ImpersonateLoggedInUser();
        }
       }
       else
       {
        wmDataLayer.DeleteWorkTypeExceptionShare(destinationID);
       }
       _arx.Reset();
       SourceCode.Serialization.ArchiveX newArgX = new SourceCode.Serialization.ArchiveX();
       newArgX.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       newArgX.AddBool(success);
       newArgX.Update();
       return newArgX.Buffer;
      }
      catch (Exception e)
      {
       logMessage(this.GetType().ToString(), "UnShare [byte[] bytes]", 15101, new String[1] { e.Message });
       throw e;
      }
      finally
      {
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }
	 
     /// <summary>
     /// Looks up users by a name fragment and returns them with their status. The reader it gets
     /// stays open until the finally block disposes it.
     /// </summary>
     public byte[] GetUsers(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();
      SqlDataReader reader = null;

      try
      {
       ValidateAdminRights();

       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX(bytes);
       String userNamePart = _arx.GetString();
 
       wmDataLayer.ConnectionString = _connectionString;
 
       if (_useIntegrated)
       {
        RevertToSelf();
        try
        {
         reader = wmDataLayer.GetUsers(userNamePart);
        }
        finally
        {
         ImpersonateLoggedInUser();
        }
       }
       else
       {
        reader = wmDataLayer.GetUsers(userNamePart);
       }
       _arx.Reset();
       _arx = new SourceCode.Serialization.ArchiveX();
       _arx.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       Users users= new Users();
       // The user list is written only when the reader has rows, so a reader of this reply must
       // check the flag before loading users.
       if (reader.HasRows)
       {
        _arx.AddBool(true);
        while (reader.Read())
        {		
         User user = new User();
         // Column order is fixed: 0 is the integer id, 1 is the FQN, and 2 is a nullable status.
         user._id = reader.GetInt32(0);
         user.FQN = reader.GetString(1);
         // A NULL status maps to UserStatuses.None; any other value is cast straight to the enum.
         if (reader.GetValue(2) == DBNull.Value)
         {
          user.Status = UserStatuses.None;
         }
         else
         {
          user.Status = (UserStatuses)reader.GetInt32(2);
         }
         users.Add(user);
        }
        users.Save(_arx);
       }
       else
       {
        _arx.AddBool(false);
       }
       _arx.Update();
       return _arx.Buffer;
      }
      catch (Exception e)
      {
       logMessage(this.GetType().ToString(), "GetUsers [byte[] bytes]", 15101, new String[1]{e.Message});
       throw e;
      }
      finally
      {
       // The reader is disposed before the data layer that produced it.
       if (reader != null)
       {
        reader.Dispose();
       }
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }

     /// <summary>
     /// Same reply layout and column mapping as GetUsers, but the rows come from the data layer's
     /// FindUsers query.
     /// </summary>
     public byte[] FindUsers(byte[] bytes)
     {
      WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();
      SqlDataReader reader = null;

      try
      {
       ValidateAdminRights();

       SourceCode.Serialization.ArchiveX _arx = new SourceCode.Serialization.ArchiveX(bytes);
       String userNamePart = _arx.GetString();
 
       wmDataLayer.ConnectionString = _connectionString;
 
       if (_useIntegrated)
       {
        RevertToSelf();
        try
        {
         reader = wmDataLayer.FindUsers(userNamePart);
        }
        finally
        {
         ImpersonateLoggedInUser();
        }
       }
       else
       {
        reader = wmDataLayer.FindUsers(userNamePart);
       }
       _arx.Reset();
       _arx = new SourceCode.Serialization.ArchiveX();
       _arx.AddVersion(SourceCode.Clients.HandlerArchive.Version13);
       Users users= new Users();
       if (reader.HasRows)
       {
        _arx.AddBool(true);
        while (reader.Read())
        {		
         User user = new User();
         user._id = reader.GetInt32(0);
         user.FQN = reader.GetString(1);
         if (reader.GetValue(2) == DBNull.Value)
         {
          user.Status = UserStatuses.None;
         }
         else
         {
          user.Status = (UserStatuses)reader.GetInt32(2);
         }
         users.Add(user);
        }
        users.Save(_arx);
       }
       else
       {
        _arx.AddBool(false);
       }
       _arx.Update();
       return _arx.Buffer;
      }
      catch (Exception e)
      {
       logMessage(this.GetType().ToString(), "GetUsers [byte[] bytes]", 15101, new String[1]{e.Message});
       throw e;
      }
      finally
      {
       if (reader != null)
       {
        reader.Dispose();
       }
       if (wmDataLayer != null)
       {
        wmDataLayer.Dispose();
       }
      }
     }

     /// <summary>
     /// Removes the last character in place and returns the same builder; for example, "0,5,"
     /// becomes "0,5". Builders shorter than two characters are returned unchanged.
     /// </summary>
     private StringBuilder TrimTrailingComma(StringBuilder source)
     {
      if (source.Length >= 2)
      {
       return source.Remove(source.Length - 1, 1);
      }
      else
      {
       return source;
      }
     }

     /// <summary>
     /// Lists the process sets a user takes part in. This handler does not call ValidateAdminRights
     /// or logMessage.
     /// </summary>
     public byte[] GetUserParticipatingProcesses(byte[] bytes)
     {
      SourceCode.Serialization.ArchiveX arx = new SourceCode.Serialization.ArchiveX(bytes);
      try
      {
        var userFQN = arx.GetString();
        // An empty or null FQN falls back to the current session owner.
        if (String.IsNullOrEmpty(userFQN))
          userFQN = this._sessionManager.CurrentSessionOwner.FQN; //get the current session user's FQN

        //execute procedure
        var retVal = new ProcessSets();
        using (var dataLayer = new WorkflowManagementDataLayer())
        {
          dataLayer._workflowTimeout = _workflowTimeout;
          dataLayer.ConnectionString = _connectionString;
          // The @User parameter is added only for a non-blank FQN, so a whitespace-only name runs
          // the procedure without it.
          if (!String.IsNullOrWhiteSpace(userFQN))
            dataLayer.Parameters.Add("@User", userFQN);
          // When _useIntegrated is set, WindowsIdentity.Impersonate(IntPtr.Zero) switches to the
          // process identity, and disposing its context at the end of the block restores the
          // previous identity. When it is not set, using a null does nothing.
          using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
          {
            using (var dataReader = dataLayer.ExecuteSQLCommand("[Server].[mProcGetSetsUserParticipating]", dataLayer.Parameters))
            {
              while (dataReader.Read())
              {
                // Each row is turned into a ProcessSet by
                // WorkflowManagementUtils.PopulateProcessSet and added to the result in reader
                // order.
                var processSet = WorkflowManagementUtils.PopulateProcessSet(dataReader);
                retVal.Add(processSet);
              }
            }
          }
        }

        arx.Reset();
        arx = new SourceCode.Serialization.ArchiveX();
        arx.AddVersion(HandlerArchive.Version13);
        // The flag is always true here. The count follows, then six fields per set in the order
        // below, which the reader must match.
        arx.AddBool(true);   
        arx.AddInt32(retVal.Count);
        foreach (ProcessSet processSet in retVal)
        {
          arx.AddString(processSet.Description);
          arx.AddString(processSet.Folder);
          arx.AddString(processSet.FullName);
          arx.AddString(processSet.Name);
          arx.AddInt32(processSet.ProcID);
          arx.AddInt32(processSet.ProcSetID);
        }
        arx.Update();
        
        return arx.Buffer;
      }
      catch (Exception x)
      {
       throw x;
      }
     }

	 /// <summary>
	 /// Returns the activities of a process that are not start activities and have at least one
	 /// client event. For example, an activity whose only events are of other types is left out.
	 /// </summary>
	 public byte[] GetProcessActivities(byte[] bytes)
	 {
	  int procID = 0;
	  SourceCode.Serialization.ArchiveX arx = new SourceCode.Serialization.ArchiveX(bytes);
      try
      {
		// The leading string is read and thrown away only to move on to the process id; removing
		// this read would shift the id read.
		arx.GetString();
		procID = arx.GetInt32();
		
		Activities activities = GetProcActivities(procID);
		List<Activity> returnActivities = new List<Activity>();

		foreach (Activity acti in activities)
		{
		 if (!acti.IsStart)
		 {
		  Events events = GetActivityEvents(acti.ID);
		  bool IsInterAct = false;

		  // The loop does not stop at the first client event, but the result is the same because
		  // the flag only ever goes from false to true.
		  foreach (Event even in events)
		  {
		   if (even.EventType == EventTypes.ClientEvent)
		   {
		    IsInterAct = true;
		   }
		  }
		  if (IsInterAct == true)
		  {
		   returnActivities.Add(acti);
		  }
		 }
		}
        
		arx.Reset();
		arx = new SourceCode.Serialization.ArchiveX();
		// This reply uses Version31, not the Version13 used by the other handlers here, and each
		// Activity writes itself after the count.
		arx.AddVersion(HandlerArchive.Version31);
		arx.AddBool(true);   
		arx.AddInt32(returnActivities.Count);
	    foreach (Activity act in returnActivities)
		{
		 act.Save(arx);
		}
		arx.Update();
		
        return arx.Buffer;
      }
      catch (Exception x)
      {
       throw x;
      }
	 }
    }	// End of class WorkflowManagementHostServer
} // End of namespace
