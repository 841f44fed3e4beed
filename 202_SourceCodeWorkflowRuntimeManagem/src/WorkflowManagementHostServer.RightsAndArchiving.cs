/*
 * Manages action rights on workflow process sets and instances, and lists, archives and restores
 * workflow log data, for the partial host server class. Most public methods follow the same path:
 * check the caller's rights, fill a WorkflowManagementDataLayer with named parameters, and run a
 * stored procedure or SQL text. When _useIntegrated is set, the call runs under the process
 * identity, and the caller is impersonated again in a finally block. Saving instance rights does
 * not write to the database; it builds a delegation ArchiveX and hands it to SendArchiveX.
 * Deleting instance rights also sends a removal notification through _serverMarshaller. Failures
 * are logged through logMessage with the method name and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using SourceCode.Data;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Client.ActiveDirectory;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;
using DestinationType = SourceCode.Workflow.Client.DestinationType;

namespace SourceCode.Workflow.Runtime.Management
{
    public partial class WorkflowManagementHostServer : IHostableServer, IHostableServerBase, IHostableType, IProvideObjectCount
    {
        #region Methods

        /// <summary>
        /// Deletes the action rights of one actioner for one activity event on a process set, using
        /// the kActionsRightsDelete procedure. It returns the boolean that the data layer's
        /// ExecuteSQLCommand overload returns.
        /// </summary>
        public bool DeleteActionRights(int procSetID, string activityName, string eventName, string actionerName, int actionerType)
        {
            // Created outside the try so that the finally block can dispose it whether validation,
            // the query or the logging fails.
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer();
            dL._workflowTimeout = _workflowTimeout;
            try
            {
                // check session for Objectbrowser privilege
                ValidateAdminRights();

                bool result = false;

                dL.ConnectionString = _connectionString;

                // The five parameters are added once and passed together to the procedure; their
                // names must match its parameter names.
                dL.Parameters.Add("@ProcSetID", procSetID);
                dL.Parameters.Add("@ActivityName", activityName);
                dL.Parameters.Add("@EventName", eventName);
                dL.Parameters.Add("@ActionerName", actionerName);
                dL.Parameters.Add("@ActionerType", actionerType);

                if (_useIntegrated)
                {
                    // The procedure runs as the process identity; the caller is impersonated
                    // again even if it throws.
                    RevertToSelf();
                    try
                    {
                        result = dL.ExecuteSQLCommand("[Server].[kActionsRightsDelete]", dL.Parameters, true);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    result = dL.ExecuteSQLCommand("[Server].[kActionsRightsDelete]", dL.Parameters, true);
                }

                // result stays false only if the data layer returned false; any error leaves
                // through the catch instead.
                return result;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "DeleteActionRights [string[] names]", 15101, e.Message);
                throw e;
            }
            finally
            {
                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads every row from mGetActionInstanceRights, with no filter parameters, and turns each
        /// row into an ActionInstanceRight in a new collection. If no rows come back, the result is
        /// an empty collection rather than null.
        /// </summary>
        public ActionInstanceRights GetActionInstanceRights()
        {
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer(_connectionString);
            dL._workflowTimeout = _workflowTimeout;
            // Declared outside the try so the finally block can dispose the reader before the data
            // layer that produced it.
            System.Data.SqlClient.SqlDataReader dR = null;

            try
            {
                // check session for Objectbrowser privilege
                ValidateAdminRights();

                ActionInstanceRights ActInstRights = new ActionInstanceRights();

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        dR = dL.ExecuteSQLCommand("[Server].[mGetActionInstanceRights]", dL.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    dR = dL.ExecuteSQLCommand("[Server].[mGetActionInstanceRights]", dL.Parameters);
                }

                // Each row is mapped by WorkflowManagementUtils.PopulateActionInstanceRight, the
                // same mapper used by the filtered overload below, so both methods return rights
                // in the same shape.
                while (dR.Read())
                {
                    ActionInstanceRight actInstRight = WorkflowManagementUtils.PopulateActionInstanceRight(dR);
                    ActInstRights.Add(actInstRight);
                }

                return ActInstRights;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "GetActionInstanceRights [string[] names]", 15101, e.Message);
                throw e;
            }
            finally
            {
                // The reader is disposed before the data layer, which reverses the order in which
                // they were created.
                if (dR != null)
                {
                    dR.Dispose();
                }

                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }

        public ActionInstanceRights GetActionInstanceRights(int procInstId, int actId, int actInstId, int actInstDestId, int eventId, string actionName,string originalDestination) 
        {
            try
            {
                using (WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer())
                {
                    dL._workflowTimeout = _workflowTimeout;
                    dL.ConnectionString = _connectionString;

                    dL.Parameters.Add("@ProcInstID", procInstId);
                    dL.Parameters.Add("@ActID", actId);
                    dL.Parameters.Add("@ActInstID", actInstId);
                    dL.Parameters.Add("@ActInstDestID", actInstDestId);
                    dL.Parameters.Add("@EventID", eventId);
                    dL.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);
                    // An empty or null destination is sent as a database null, not as an empty
                    // string, so the procedure sees "no destination" in both cases.
                    if (!string.IsNullOrEmpty(originalDestination))
                    {
                        dL.Parameters.Add("@Destination", originalDestination);
                    }
                    else
                    {
                        dL.Parameters.Add("@Destination", DBNull.Value);
                    }

                    ActionInstanceRights actInstRights = new ActionInstanceRights();

                    // With integrated security, WindowsIdentity.Impersonate(IntPtr.Zero) switches
                    // the thread to the process identity, and disposing the returned context
                    // restores the caller. Without it, the using statement gets null and does
                    // nothing, so the query runs as the current identity.
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = dL.ExecuteSQLCommand("[Server].[mGetActionInstanceRight]", dL.Parameters))
                        {
                            while (reader.Read())
                            {
                                ActionInstanceRight actInstRight = WorkflowManagementUtils.PopulateActionInstanceRight(reader);
                                // A non-empty actionName keeps only rows whose Name matches
                                // exactly. An empty or null actionName keeps every row. For
                                // example, with "Approve", rows named Approve and Reject give back
                                // only Approve.
                                if (!string.IsNullOrEmpty(actionName) && actInstRight.Name == actionName)
                                {
                                    actInstRights.Add(actInstRight);
                                }
                                else if (string.IsNullOrEmpty(actionName))
                                {
                                    actInstRights.Add(actInstRight);
                                }
                            }
                        }
                    }

                    // Extra entries are collected in a separate collection and merged after the
                    // loops, so actInstRights is not changed while it is being enumerated.
                    var dependantActions = new ActionInstanceRights();

                    if (!string.IsNullOrEmpty(originalDestination))
                    {
                        // Gets the event actions that apply to this destination; each one becomes
                        // a candidate for a non-executable entry.
                        var destActions = this.GetEventActionsByRights(procInstId,eventId,originalDestination);

                        //we could have users without the destination in the rights (groups etc)
                        //So we need to go through them checking to see if the destination would be allowed
                        // via those rights.
                        //Here we need to add a "false" execute flag.
                        foreach (ActionInstanceRight ActInstRight in actInstRights)
                        {
                            //Now loop the actions too so we can make a list of false execute actions.
                            foreach (EventAction Action in destActions)
                            {
                                // The indexer looks up by action name and actioner name and yields
                                // null when there is no entry. Checking both collections stops
                                // duplicates. For example, if user A already has Approve and the
                                // destination allows Approve and Reject, only Reject, A is
                                // considered.
                                if (actInstRights[Action.Name, ActInstRight.Actioner.Name] == null && dependantActions[Action.Name, ActInstRight.Actioner.Name] == null)
                                {
                                    // HasActionRights is called with the existing right's process
                                    // instance, name and event, not with the candidate action's
                                    // name.
                                    if (HasActionRights(originalDestination, ActInstRight.ProcInstID, ActInstRight.Name, ActInstRight.EventID))
                                    {
                                        ActionInstanceRight dpActionInst = new ActionInstanceRight();
                                        dpActionInst.ProcInstID = procInstId;
                                        dpActionInst.ActID = actId;
                                        dpActionInst.ActInstDestID = actInstDestId;
                                        dpActionInst.ActInstID = actInstId;
                                        dpActionInst.Actioner.Name = ActInstRight.Actioner.Name;
                                        dpActionInst.Actioner.ActionerType = ActInstRight.Actioner.ActionerType;
                                        dpActionInst.EventID = eventId;
                                        // Execute is set to false, so the entry lists the action
                                        // as known to this actioner but not as one it may run.
                                        dpActionInst.Execute = false;
                                        dpActionInst.Name = Action.Name;
                                        dependantActions.Add(dpActionInst);
                                    }
                                }
                            }
                        }

                        // The merged entries come after the rows read from the database, so
                        // callers see the directly granted rights first.
                        foreach(ActionInstanceRight RightToAdd in dependantActions)                        
                        {
                            actInstRights.Add(RightToAdd);
                        }
                    }

                    return actInstRights;
                }
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "GetActionInstanceRight [int procInstId, int actId, int actInstId, int actInstDestId, int eventId, string actionName, string originalDestination]", 15101, e.Message);
                // The bare throw keeps the original stack trace, unlike the catch blocks that use
                // throw e.
                throw;
            }           
        }

        /// <summary>
        /// Creating a single right is the same as saving it; the call goes to
        /// SaveActionInstanceRight, which wraps it in a one-item collection.
        /// </summary>
        public bool CreateActionInstanceRight(ActionInstanceRight actInstRight)
        {
            try
            {
                return SaveActionInstanceRight(actInstRight);
            }
            catch (Exception e)
            {
                // If the save fails, the error is logged both here and in the save methods it
                // calls.
                logMessage(GetType().ToString(), "CreateActionInstanceRight [string[] names]", 15101, e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Forwards straight to SaveActionInstanceRights, so creating and saving a collection build
        /// the same delegation archive.
        /// </summary>
        public bool CreateActionInstanceRights(ActionInstanceRights actInstRights)
        {
            try
            {
                return SaveActionInstanceRights(actInstRights);
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "CreateActionInstanceRights [string[] names]", 15101, e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Wraps one right in a new collection so that the single and bulk paths share one
        /// validation and archive-building routine.
        /// </summary>
        public bool SaveActionInstanceRight(ActionInstanceRight actInstRight)
        {
            try
            {
                ActionInstanceRights actInstRights = new ActionInstanceRights();

                actInstRights.Add(actInstRight);

                return SaveActionInstanceRights(actInstRights);
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "SaveActionInstanceRight [string[] names]", 15101, e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Turns a set of rights into one DelegateWorklistItem archive and sends it instead of
        /// writing rows directly. The caller must be an admin on every process instance involved.
        /// All user rights must share one process instance and destination pair, and they are
        /// merged into a single user destination whose allowed actions are those marked Execute.
        /// </summary>
        public bool SaveActionInstanceRights(ActionInstanceRights actInstRights)
        {
            try
            {
                // create archive string that will be sent to EM
                this.arx = new ArchiveX();

                Client.Destinations destinations = new SourceCode.Workflow.Client.Destinations();
                Client.Destination destination = new SourceCode.Workflow.Client.Destination();

                // procInstID + "_" + actInstDestID
                string procInstDest = string.Empty;

                string fromUser = string.Empty;

                // Takes the distinct ProcInstIDs of the rights and checks admin permission on each
                // one once. Any instance without Admin stops the save before anything is built.
                // For example, rights on instances 12, 12 and 15 cause two checks.
                foreach (int num in System.Linq.Enumerable.Distinct<int>(System.Linq.Enumerable.Select<ActionInstanceRight, int>((System.Linq.Enumerable.OfType<ActionInstanceRight>(actInstRights)), a => a.ProcInstID)))
                {
                    if (!GetUserProcInstPermissions(num, _sessionManager.CurrentSessionOwner.FQN).Admin)
                    {
                        throw new Exception(string.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
                    }
                }

                // Only rights whose actioner is a User add to the destination; any other actioner
                // type is logged and skipped without an error.
                foreach (ActionInstanceRight actInstRight in actInstRights)
                {
                    if (actInstRight.Actioner.ActionerType == ActionerType.User)
                    {
                        // The first user right sets the destination name; later user rights add
                        // their actions to that same destination, whatever actioner name they
                        // carry.
                        if (destination.Name == string.Empty)
                        {
                            destination.Name = actInstRight.Actioner.Name;
                        }


                        if (actInstRight.Execute == true)
                        {
                            destination.AllowedActions.Add(actInstRight.Name);
                        }

                        // fromUser is taken from the first user right that has a non-empty
                        // FromUser.
                        if (string.IsNullOrEmpty(fromUser))
                        {
                            fromUser = actInstRight.FromUser;
                        }

                        if (actInstRight.Actioner.ActionerType == ActionerType.User)
                        {
                            destination.DestinationType = DestinationType.User;
                        }
                        else if (actInstRight.Actioner.ActionerType == ActionerType.SmartObject)
                        {
                            destination.DestinationType = DestinationType.SmartObject;
                        }
                        else if (actInstRight.Actioner.ActionerType == ActionerType.Role)
                        {
                            destination.DestinationType = DestinationType.Role;
                        }

                        // The first user right sets the key "ProcInstID_ActInstDestID". For
                        // example, process instance 12 with destination 5 gives "12_5".
                        if (procInstDest == string.Empty)
                        {
                            // just throw this in to double check that user isn't mixing and matching actions, etc.					
                            procInstDest = string.Format("{0}_{1}", actInstRight.ProcInstID.ToString(), actInstRight.ActInstDestID.ToString());
                        }

                        // Any later user right with a different key ends the save. For example,
                        // "12_7" after "12_5" throws ex_SerialNumMatch before the archive is sent.
                        if (procInstDest != string.Format("{0}_{1}", actInstRight.ProcInstID.ToString(), actInstRight.ActInstDestID.ToString()))
                        {
                            throw new Exception(Resources.ex_SerialNumMatch);
                        }
                    }
                    else
                    {
                        _logger.LogInfoMessage(nameof(SaveActionInstanceRights), "Cannot delegate to a Role or Group");
                    }
                }

                // Exactly one destination is added. If no user rights were given, procInstDest
                // stays empty and the archive is still built and sent.
                destinations.Add(destination);
                // The fields are written in a fixed order: version 16, the operation name, an
                // integer 0, the destinations, the instance and destination key, an empty string,
                // and the from-user. Changing the order or the types changes the archive layout.
                this.arx.AddVersion((sbyte)16);
                arx.AddString("DelegateWorklistItem");
                arx.AddInt32(0);
                destinations.Save(arx);
                arx.AddString(procInstDest);
                arx.AddString(string.Empty);
                arx.AddString(fromUser);

                // The method returns true once SendArchiveX returns. Any failure in building or
                // sending goes to the catch block instead.
                SendArchiveX(arx);

                return true;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "SaveActionInstanceRights [ActionInstanceRights actInstRights]", 15101, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends a rights-added notification for one actioner on an instance destination through
        /// _serverMarshaller, passing the enum as its integer value. It reverts to the process
        /// identity whatever the value of _useIntegrated.
        /// </summary>
        private void NotifyRightsAdded(int procInstID, int actInstDestID, string actionerName, ActionerType actionerType)
        {
            try
            {
                object[] param = new object[] { procInstID, actInstDestID, actionerName, (int)actionerType };

                // The marshal call runs under the process identity; the caller is
                // impersonated again even if it throws.
                RevertToSelf();
                try
                {
                    _serverMarshaller.SingletonMarshal("K2Server", "NotifyInstanceRightsAdded", param, _sessionID);
                }
                finally
                {
                    ImpersonateLoggedInUser();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends a rights-removed notification and, when removeSlot is true, first removes the
        /// worklist slot with kWorklistSlotRemove. The notification carries the instance, the
        /// destination, the actioner name and its type as an integer; actInstId is used only for
        /// the slot removal.
        /// </summary>
        private void NotifyRightsRemoved(int procInstID, int actInstId, int actInstDestID, string actionerName, ActionerType actionerType, bool removeSlot)
        {
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer(_connectionString);
            dL._workflowTimeout = _workflowTimeout;

            try
            {
                dL.Parameters.Clear();

                object[] param = new object[] { procInstID, actInstDestID, actionerName, (int)actionerType };

                dL.Parameters.Clear();
                dL.Parameters.Add("@ProcInstID", procInstID);
                dL.Parameters.Add("@ActInstID", actInstId);
                dL.Parameters.Add("@ActInstDestID", actInstDestID);
                dL.Parameters.Add("@ActionerName", actionerName);
                // Both flags are always false here, so removing the slot never asks the procedure
                // for per-destination slots or header removal.
                dL.Parameters.Add("@SlotPerDest", false);
                dL.Parameters.Add("@RemoveHeader", false);                

                // With integrated security, the slot removal and the notification both run as the
                // process identity. Otherwise they run as the current identity.
                if (_useIntegrated)
                {
                    RevertToSelf();
                    // The slot removal and the notification share the reverted identity; the
                    // caller is impersonated again even if either throws.
                    try
                    {
                        if(removeSlot)
                        {
                            // The slot is removed before the notification is sent, so when the
                            // notification is sent the slot is already gone from the database.
                            dL.ExecuteNonQuery("[Server].[kWorklistSlotRemove]", dL.Parameters);
                        }
                        _serverMarshaller.SingletonMarshal("K2Server", "NotifyInstanceRightsRemoved", param, _sessionID);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    if (removeSlot)
                    {
                        dL.ExecuteNonQuery("[Server].[kWorklistSlotRemove]", dL.Parameters);
                    }
                    _serverMarshaller.SingletonMarshal("K2Server", "NotifyInstanceRightsRemoved", param, _sessionID);
                }
                return;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }


        /// <summary>
        /// Deletes one actioner's rights on an activity instance destination and then removes its
        /// worklist slot and sends a removal notification. Unlike the bulk delete, it checks Admin
        /// permission on that process instance for the session owner instead of calling
        /// ValidateAdminRights.
        /// </summary>
        public bool DeleteActionInstanceRight(int procInstID, int actID, int actInstID, int actInstDestID, string actionerName, ActionerType actionerType)
        {
            try
            {
                using (WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer())
                {
                    dL._workflowTimeout = _workflowTimeout;
                    dL.ConnectionString = _connectionString;
                    // The permission check runs before any parameter is added, so a caller who is
                    // not an admin causes no database call at all.
                    if (!( GetUserProcInstPermissions(procInstID, _sessionManager.CurrentSessionOwner.FQN).Admin))
                    {
                        throw new Exception(string.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
                    }

                    dL.Parameters.Clear();
                    dL.Parameters.Add("@ProcInstID", procInstID);
                    dL.Parameters.Add("@ActID", actID);
                    dL.Parameters.Add("@ActInstID", actInstID);
                    dL.Parameters.Add("@ActInstDestID", actInstDestID);
                    dL.Parameters.Add("@ActionerName", actionerName);
                    // The actioner type is sent as its integer value.
                    dL.Parameters.Add("@ActionerType", (int)actionerType);

                    // Same identity switch as in the filtered GetActionInstanceRights: the process
                    // identity for integrated security, otherwise a null using that does nothing.
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        dL.ExecuteNonQuery("[Server].[kActionDeleteInstRights]", dL.Parameters);
                    }

                    // Runs after the delete and opens its own data layer. If the slot removal or
                    // the notification throws, the delete has already been attempted, and the
                    // error is logged here and rethrown.
                    NotifyRightsRemoved(procInstID, actInstID, actInstDestID, actionerName, actionerType, true);

                    // Returns true whether or not any row was deleted; the procedure's row count
                    // is not read.
                    return true;
                }
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "DeleteActionInstanceRights [int procInstID, int actID, int actInstID, int actInstDestID, string actionerName, ActionerType actionerType]", 15101, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Deletes each listed right with kActionDeleteInstRights, sending a removal notification
        /// with slot removal after each delete. One data layer is reused, and its parameters are
        /// cleared for each right.
        /// </summary>
        public bool DeleteActionInstanceRights(ActionInstanceRights actInstRights)
        {
            int nRow = 0;
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer(_connectionString);
            dL._workflowTimeout = _workflowTimeout;
            try
            {
                // Check session for Objectbrowser privilege
                ValidateAdminRights();

                foreach (ActionInstanceRight actInstRight in actInstRights)
                {
                    // Clearing first is needed because the data layer is shared across iterations;
                    // otherwise the previous right's parameters would stay in the list.
                    dL.Parameters.Clear();
                    dL.Parameters.Add("@ProcInstID", actInstRight.ProcInstID);
                    dL.Parameters.Add("@ActID", actInstRight.ActID);
                    dL.Parameters.Add("@ActInstID", actInstRight.ActInstID);
                    dL.Parameters.Add("@ActInstDestID", actInstRight.ActInstDestID);
                    dL.Parameters.Add("@ActionerName", actInstRight.Actioner.Name);
                    dL.Parameters.Add("@ActionerType", actInstRight.Actioner.ActionerType);

                    if (_useIntegrated)
                    {
                        RevertToSelf();
                        try
                        {
                            nRow = dL.ExecuteNonQuery("[Server].[kActionDeleteInstRights]", dL.Parameters);
                        }
                        finally
                        {
                            ImpersonateLoggedInUser();
                        }
                    }
                    else
                    {
                        nRow = dL.ExecuteNonQuery("[Server].[kActionDeleteInstRights]", dL.Parameters);
                    }

                    // Each right is notified right after its own delete, so if a later right
                    // fails, the earlier ones are already deleted and notified.
                    NotifyRightsRemoved(actInstRight.ProcInstID, actInstRight.ActInstID, actInstRight.ActInstDestID, actInstRight.Actioner.Name, actInstRight.Actioner.ActionerType, true);
                }

                // nRow holds only the count from the last delete in the loop. An empty collection
                // leaves it at 0 and returns false, and a last delete that touched no rows also
                // returns false.
                if (nRow > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "DeleteActionInstanceRights [string[] names]", 15101, e.Message);
                throw e;
            }
            finally
            {
                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes every actioner's rights on one activity instance destination in a single
        /// procedure call. It reports whether any row was affected, and it sends no notification
        /// and removes no slot.
        /// </summary>
        public bool DeleteAllActionInstanceRights(int procInstID, int actInstID, int actInstDestID)
        {
            int nRow = 0;
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer(_connectionString);
            dL._workflowTimeout = _workflowTimeout;
            try
            {
                // Check session for Objectbrowser privilege
                ValidateAdminRights();

                dL.Parameters.Add("@ProcInstID", procInstID);
                dL.Parameters.Add("@ActInstID", actInstID);
                dL.Parameters.Add("@ActInstDestID", actInstDestID);

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        nRow = dL.ExecuteNonQuery("[Server].[kActionDeleteAllInstRights]", dL.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    nRow = dL.ExecuteNonQuery("[Server].[kActionDeleteAllInstRights]", dL.Parameters);
                }

                if (nRow > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "DeleteActionInstanceRights [string[] names]", 15101, e.Message);
                throw e;
            }
            finally
            {
                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }


        /// <summary>
        /// Lists the archive sets recorded in the given log database, using the log connection
        /// string. The procedure is run only if that database has a ServerLog.ArchiveTo table;
        /// otherwise the method throws ex_InvalidArchiveDB.
        /// </summary>
        public SourceCode.Workflow.Management.ArchiveSets GetArchiveSets(string logDB)
        {
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer();
            dL._workflowTimeout = _workflowTimeout;
            System.Data.SqlClient.SqlDataReader dR = null;

            try
            {
                // check session for Objectbrowser privilege
                ValidateAdminRights();

                ArchiveSets archiveSets = new ArchiveSets();

                dL.ConnectionString = _logconnectionString;

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        // The table-existence query and the procedure both take logDB, so the data
                        // layer runs them against that database rather than the one named in the
                        // connection string.
                        if (Convert.ToInt32(dL.ExecuteSQLCommand("SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'ArchiveTo' and [TABLE_SCHEMA] = 'ServerLog';", logDB)) > 0)
                        {
                            dR = dL.ExecuteSQLCommand("[ServerLog].[mGetArchivedSets]", dL.Parameters, logDB);
                        }
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else if (Convert.ToInt32(dL.ExecuteSQLCommand("SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'ArchiveTo' and [TABLE_SCHEMA] = 'ServerLog';", logDB)) > 0)
                {
                    dR = dL.ExecuteSQLCommand("[ServerLog].[mGetArchivedSets]", dL.Parameters, logDB);
                }

                // dR stays null only when the ArchiveTo table count was zero, so this turns "not
                // an archive-aware log database" into a clear error instead of a null reference.
                if (dR == null)
                {
                    throw new Exception(Resources.ex_InvalidArchiveDB);
                }

                while (dR.Read())
                {
                    ArchiveSet archiveSet = new ArchiveSet();
                    archiveSet.ArchiveDataBase = dR["ArchiveDB"].ToString();
                    // GUID is cast directly, so the column must hold a uniqueidentifier; the date
                    // columns go through Convert.ToDateTime.
                    archiveSet.ArchiveGuid = (Guid)dR["GUID"];
                    archiveSet.Date = Convert.ToDateTime(dR["Date"]);
                    archiveSet.FromDate = Convert.ToDateTime(dR["FromDate"]);
                    archiveSet.ToDate = Convert.ToDateTime(dR["ToDate"]);

                    archiveSets.Add(archiveSet);
                }

                return archiveSets;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "GetCodeItem [string[] names]", 15101, e.Message);
                throw e;
            }
            finally
            {
                if (dR != null)
                {
                    dR.Dispose();
                }

                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads one archive set by its GUID from the given log database, after the same ArchiveTo
        /// table check as GetArchiveSets. If the procedure returns no row, a new ArchiveSet with
        /// default values is returned.
        /// </summary>
        public SourceCode.Workflow.Management.ArchiveSet GetArchiveSet(string logDB, Guid archiveGuid)
        {
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer();
            dL._workflowTimeout = _workflowTimeout;
            System.Data.SqlClient.SqlDataReader dR = null;

            try
            {
                // check session for Objectbrowser privilege
                ValidateAdminRights();

                ArchiveSet archiveSet = new ArchiveSet();

                dL.ConnectionString = _logconnectionString;

                // The GUID is bound before the identity switch, so both branches run the procedure
                // with the same parameter.
                dL.Parameters.Add("@Guid", archiveGuid);

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        if (Convert.ToInt32(dL.ExecuteSQLCommand("SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'ArchiveTo' and [TABLE_SCHEMA] = 'ServerLog';", logDB)) > 0)
                        {
                            dR = dL.ExecuteSQLCommand("[ServerLog].[mGetArchivedSet]", dL.Parameters, logDB);
                        }
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else if (Convert.ToInt32(dL.ExecuteSQLCommand("SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'ArchiveTo' and [TABLE_SCHEMA] = 'ServerLog';", logDB)) > 0)
                {
                    dR = dL.ExecuteSQLCommand("[ServerLog].[mGetArchivedSet]", dL.Parameters, logDB);
                }

                if (dR.Read())
                {
                    archiveSet.ArchiveDataBase = dR["ArchiveDB"].ToString();
                    archiveSet.ArchiveGuid = (Guid)dR["GUID"];
                    archiveSet.Date = Convert.ToDateTime(dR["Date"]);
                    archiveSet.FromDate = Convert.ToDateTime(dR["FromDate"]);
                    archiveSet.ToDate = Convert.ToDateTime(dR["ToDate"]);
                }

                return archiveSet;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "GetCodeItem [string[] names]", 15101, e.Message);
                throw e;
            }
            finally
            {
                if (dR != null)
                {
                    dR.Dispose();
                }

                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the main connection string for the two-argument overload.
        /// </summary>
        public SourceCode.Workflow.Management.RestoreSets GetRestoreSets(string archiveDB)
        {
            return GetRestoreSets(archiveDB, _connectionString);
        }

        /// <summary>
        /// Lists the restore sets stored in an archive database. The database must contain an
        /// object named _archivefrom; otherwise the method returns null rather than an empty
        /// collection. The data layer connects with the log connection string.
        /// </summary>
        public SourceCode.Workflow.Management.RestoreSets GetRestoreSets(string archiveDB, string connectionString)
        {
            // -1 marks "not checked yet"; after the check it holds the object count, and only a
            // positive count leads to reading rows.
            int isValidUpgradedDB = -1;
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer();
            dL._workflowTimeout = _workflowTimeout;
            System.Data.SqlClient.SqlDataReader dR = null;

            try
            {
                // check session for Objectbrowser privilege
                ValidateAdminRights();

                RestoreSets restoreSets = new RestoreSets();

                dL.ConnectionString = _logconnectionString;

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        // The integrated and non-integrated branches use COUNT(1) and count(*),
                        // which give the same count of matching sysobjects rows.
                        isValidUpgradedDB = Convert.ToInt32(dL.ExecuteSQLCommand("SELECT COUNT(1) FROM sysobjects where name = '_archivefrom'", archiveDB));
                        if (isValidUpgradedDB > 0)
                        {
                            dR = dL.ExecuteSQLCommand("[mGetRestoreSets]", dL.Parameters, archiveDB);
                        }
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    isValidUpgradedDB = Convert.ToInt32(dL.ExecuteSQLCommand("select count(*) from sysobjects where name = '_archivefrom'", archiveDB));
                    if (isValidUpgradedDB > 0)
                    {
                        dR = dL.ExecuteSQLCommand("[mGetRestoreSets]", dL.Parameters, archiveDB);
                    }
                }

                // The same count decides whether rows are read, so dR is only used when the
                // procedure was actually run.
                if (isValidUpgradedDB > 0)
                {
                    while (dR.Read())
                    {
                        RestoreSet restoreSet = new RestoreSet();
                        // Unlike GetRestoreSet, this also fills ID; each row maps its ID, LogDB,
                        // GUID, dates and ProcSetID into a new RestoreSet.
                        restoreSet.ID = Convert.ToInt32(dR["ID"]);
                        restoreSet.LogDataBase = dR["LogDB"].ToString();
                        restoreSet.RestoreGuid = (Guid)dR["GUID"];
                        restoreSet.Date = Convert.ToDateTime(dR["Date"]);
                        restoreSet.FromDate = Convert.ToDateTime(dR["FromDate"]);
                        restoreSet.ToDate = Convert.ToDateTime(dR["ToDate"]);
                        restoreSet.ProcSetID = Convert.ToInt32(dR["ProcSetID"]);

                        restoreSets.Add(restoreSet);
                    }
                    return restoreSets;
                }
                return null;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "GetRestoreSets [string[] names]", 15101, e.Message);
                throw e;
            }
            finally
            {
                if (dR != null)
                {
                    dR.Dispose();
                }

                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the log connection string when no connection string is given.
        /// </summary>
        public SourceCode.Workflow.Management.RestoreSet GetRestoreSet(string archiveDB, Guid restoreGuid)
        {
            return GetRestoreSet(archiveDB, restoreGuid, _logconnectionString);
        }

        /// <summary>
        /// Reads one restore set by GUID from the archive database, using the given connection
        /// string. If there is no matching row, a RestoreSet with default values is returned; ID is
        /// not filled.
        /// </summary>
        public SourceCode.Workflow.Management.RestoreSet GetRestoreSet(string archiveDB, Guid restoreGuid, string connectionString)
        {
            WorkflowManagementDataLayer dL = new WorkflowManagementDataLayer();
            dL._workflowTimeout = _workflowTimeout;
            System.Data.SqlClient.SqlDataReader dR = null;

            try
            {
                // check session for Objectbrowser privilege
                ValidateAdminRights();

                RestoreSet restoreSet = new RestoreSet();

                dL.ConnectionString = connectionString;

                dL.Parameters.Add("@MyGuid", restoreGuid);

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        dR = dL.ExecuteSQLCommand("[ServerLog].[mGetRestoreSet]", dL.Parameters, archiveDB, connectionString);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    dR = dL.ExecuteSQLCommand("[ServerLog].[mGetRestoreSet]", dL.Parameters, archiveDB, connectionString);
                }

                if (dR.Read())
                {
                    restoreSet.LogDataBase = dR["LogDB"].ToString();
                    restoreSet.RestoreGuid = (Guid)dR["GUID"];
                    restoreSet.Date = Convert.ToDateTime(dR["Date"]);
                    restoreSet.FromDate = Convert.ToDateTime(dR["FromDate"]);
                    restoreSet.ToDate = Convert.ToDateTime(dR["ToDate"]);
                    restoreSet.ProcSetID = Convert.ToInt32(dR["ProcSetID"]);
                }
                return restoreSet;
            }
            catch (Exception e)
            {
                // An error whose message contains the procedure name is taken as the procedure
                // being absent from that database. The method then returns null without logging,
                // and every other error is logged and rethrown.
                if (e.Message.Contains("[mGetRestoreSet]")) //Object Does Not Exist
                {
                    return null;
                }
                else
                {
                    logMessage(GetType().ToString(), "GetRestoreSet [string archiveDB, Guid restoreGuid, string connectionString]", 15101, e.Message);
                    throw e;
                }
            }
            finally
            {
                if (dR != null)
                {
                    dR.Dispose();
                }

                if (dL != null)
                {
                    dL.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs WorkflowArchiving.Archive for the date range from the log database into the archive
        /// database and returns its string results. It falls back to the log connection string when
        /// none is given.
        /// </summary>
        public string[] Archive(string connectionString, string logDatabase, string archiveDatabase, DateTime fromDate, DateTime toDate)
        {
            // Check session for Objectbrowser privilege
            ValidateAdminRights();

            WorkflowArchiving wfArchiveWorking = new WorkflowArchiving();
            // The archive operation uses _archiveTimeout, not _workflowTimeout, which the plain
            // queries use.
            wfArchiveWorking.TimeOut = _archiveTimeout;
            // Starts as an empty array, not null, although every path that reaches the return
            // replaces it with Archive's result.
            string[] dRsult = new string[]{};
            try
            {
                if (string.IsNullOrEmpty(connectionString))
                {
                    connectionString = _logconnectionString;
                }

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        dRsult = wfArchiveWorking.Archive(connectionString, logDatabase, archiveDatabase, fromDate, toDate);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    dRsult = wfArchiveWorking.Archive(connectionString, logDatabase, archiveDatabase, fromDate, toDate);
                }

                return dRsult;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "Archive [string ConStr, string LogDB, string ArchiveDB, DateTime FromDate, DateTime ToDate]", 15101, e.Message);
                throw e;
            }
            finally
            {
                // Disposed whether Archive succeeds or throws.
                wfArchiveWorking.Dispose();
                wfArchiveWorking = null;
            }
        }

        /// <summary>
        /// Restores the archive set identified by archiveID through WorkflowArchiving.Restore and
        /// returns its string results. It uses the same timeout, connection fallback, identity
        /// switch and disposal as Archive.
        /// </summary>
        public string[] Restore(string connectionString, string logDatabase, string archiveDatabase, Guid archiveID)
        {
            // Check session for Objectbrowser privilege
            ValidateAdminRights();

            WorkflowArchiving wfArchiveWorking = new WorkflowArchiving();
            wfArchiveWorking.TimeOut = _archiveTimeout;
            var result = new string[]{};
            try
            {
                if (string.IsNullOrEmpty(connectionString))
                {
                    connectionString = _logconnectionString;
                }

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        result = wfArchiveWorking.Restore(connectionString, logDatabase, archiveDatabase, archiveID);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    result = wfArchiveWorking.Restore(connectionString, logDatabase, archiveDatabase, archiveID);
                }

                return result;
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "Restore [string connectionString, string logDatabase, string archiveDatabase, Guid archiveID]", 15101, e.Message);
                throw e;
            }
            finally
            {
                wfArchiveWorking.Dispose();
                wfArchiveWorking = null;
            }
        }

        /// <summary>
        /// Lists the names of every database on the server of the main connection string, sorted by
        /// name.
        /// </summary>
        public List<string> GetListOfDatabases()
        {
            // check session for Objectbrowser privilege
            ValidateAdminRights();

            // The new connection string copies only the data source and the credentials; no
            // initial catalog is set, so the query runs against the login's default database.
            SqlConnectionStringBuilder connStr = new SqlConnectionStringBuilder(_connectionString);
            SqlConnectionStringBuilder sbConnectionString = new SqlConnectionStringBuilder();
            sbConnectionString.DataSource = connStr.DataSource;

            // Integrated security is kept as integrated; otherwise the SQL login's user ID and
            // password are copied across.
            if (connStr.IntegratedSecurity == true)
            {
                sbConnectionString.IntegratedSecurity = true;
            }
            else
            {
                sbConnectionString.UserID = connStr.UserID;
                sbConnectionString.Password = connStr.Password;
            }
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(sbConnectionString.ToString()))
            using (SqlCommand cmd = conn.CreateCommand("SELECT [Name] FROM sys.databases ORDER BY [name]", System.Data.CommandType.Text))
            {
                List<string> retList = new List<string>();
                try
                {
                    if (_useIntegrated)
                    {
                        RevertToSelf();
                        System.Data.SqlClient.SqlDataReader dR;
                        try
                        {
                            conn.Reopen();
                            // The command timeout is set to _workflowTimeout only in the
                            // integrated branch; the other branch keeps the command's default
                            // timeout.
                            cmd.CommandTimeout = _workflowTimeout;
                            dR = cmd.ExecuteReader();

                            while (dR.Read())
                            {
                                retList.Add((dR["Name"].ToString()));
                            }
                        }
                        finally
                        {
                            // Impersonation is restored before the reader is disposed, even if
                            // reading throws.
                            ImpersonateLoggedInUser();
                        }
                        // Disposed only after a successful read, because an exception leaves this
                        // block before reaching this line.
                        dR.Dispose();
                        dR = null;
                    }
                    else
                    {
                        conn.Reopen();
                        System.Data.SqlClient.SqlDataReader dR = cmd.ExecuteReader();

                        while (dR.Read())
                        {
                            retList.Add((dR["Name"].ToString()));
                        }
                        dR.Dispose();
                        dR = null;
                    }

                    return retList;
                }
                catch (Exception e)
                {
                    logMessage(GetType().ToString(), "GetListOfDatabases []", 15101, e.Message);
                    throw e;
                }
                finally
                {
                    // The connection is closed in every case, before the using blocks dispose it
                    // and the command.
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Returns all availability zone names. It first checks export rights for this operation,
        /// then always runs the lookup as the process identity, whatever the value of
        /// _useIntegrated.
        /// </summary>
        public List<string> ZoneListAll()
        {
            try
            {
                ValidateAdminExportRights(nameof(ZoneListAll));

                RevertToSelf();
                try
                {
                    // AvailabilityZones takes its connection string from a member that is set here
                    // before every lookup, so the lookup uses this server's main connection
                    // string.
                    AvailabilityZones._connectionString = _connectionString;
                    return AvailabilityZones.ZoneListAll();
                }
                finally
                {
                    ImpersonateLoggedInUser();
                }
            }
            catch (Exception e)
            {
                logMessage(GetType().ToString(), "ZoneListAll [string[] names]", 15101, e.Message);
                throw e;
            }
        }


        #endregion
    }
}
