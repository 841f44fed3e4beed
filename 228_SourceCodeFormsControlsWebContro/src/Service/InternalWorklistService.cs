/*
 * Wraps the workflow client API for the web controls: each operation opens a connection through
 * GetWorkflowClient, makes one worklist, item or sharing call, and disposes the connection when
 * its using block ends. Worklist reads convert server results into WorklistItemCollection while
 * the connection is still open. Item operations open a single item by serial number, and
 * ExecuteAction reads the prefix of an action string to route it to the sleep, redirect or
 * delegate methods. The out-of-office methods turn deserialized request dictionaries and
 * ArrayLists into share, work type, destination and exception objects, reusing existing
 * destinations and exceptions matched by ID. The worklist and item methods rethrow
 * UnauthorizedAccessException unchanged and pass any other exception through
 * Helpers.CreateFailure; the class has no fields, so calls share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Xml;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Controls.Web.ControlPack.Service.Filter;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using Action = SourceCode.Workflow.Client.Action;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
    using SourceCode.Workflow.Client;

    /// <summary>
    /// Produces a WorklistItemCollection for a worklist
    /// </summary>
    public class InternalWorklistService
    {
        /// <summary>
        /// Reads the current environment from the environment settings manager and returns the
        /// Value of the first field whose runtime type name is exactly "WorkflowServerField" and
        /// which is flagged as the default. The match uses GetType().Name, so a field of a
        /// differently named subclass is not found. The result is null when there is no current
        /// environment, the environment has no fields, or no field matches.
        /// </summary>
        public static string GetConnectionString()
        {
            // Starts as null and stays null unless every lookup step below succeeds, so callers
            // must handle a null connection string.
            var conString = default(string);
            // The manager is disposed when the using block ends, so only the field's string value
            // leaves this method.
            using (var instance = ConnectionClass.GetEnvironmentSettingsManagerInstance())
            {
                EnvironmentInstance env = instance.CurrentEnvironment;
                EnvironmentField wss = null;
                if (env != null)
                {
                    // With zero fields the scan is skipped, wss stays null and the method returns
                    // null.
                    if (env.EnvironmentFields.Count > 0)
                    {
                        // look for default WSS field connections
                        wss = env.EnvironmentFields.Cast<EnvironmentField>().Where(x => x.GetType().Name.Equals("WorkflowServerField") && x.IsDefaultField).FirstOrDefault();
                    }

                    if (wss != null)
                    {
                        conString = wss.Value;
                    }
                }
            }

            return conString;
        }

        /// <summary>
        /// Every caller in this class wraps the returned connection in a using block, so each
        /// connection is disposed after a single operation.
        /// </summary>
        public Connection GetWorkflowClient()
        {
            return ConnectionClass.GetWorkflowClientConnection();
        }

        /// <summary>
        /// Returns true if given the Claims identity
        /// </summary>
        /// <param name="identity">the identity to verify - must not be null</param>
        /// <returns>true if given the Claims(Federation) identity</returns>
        private static bool IsClaimsIdentity(IIdentity identity)
        {
            // Checked up front because the next line dereferences AuthenticationType.
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // True only when the authentication type equals "Federation", ignoring case, and the
            // object is not a WindowsIdentity; a WindowsIdentity that reports "Federation" still
            // gives false.
            return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) && !(identity is WindowsIdentity);
        }

        /// <summary>
        /// Return a Sencha Style Worklist
        /// </summary>
        /// <param name="actDataField">Flag to indicate if the activity data field should be loaded into the worklist</param>
        /// <param name="actXmlField">Flag to indicate if the activity data xml field should be loaded into the worklist</param>
        /// <param name="piDataField">Flag to indicate if the process data field should be loaded into the worklist</param>
        /// <param name="piXmlField">Flag to indicate if the process data xml field should be loaded into the worklist</param>
        /// <returns></returns>
        public WorklistItemCollection OpenWorklist(bool actDataField = false, bool actXmlField = false, bool piDataField = false, bool piXmlField = false)
        {
            WorklistItemCollection wl;

            try
            {
                // The whole worklist of the connection's user is opened with no criteria. FromApi
                // runs inside the using block, so the conversion reads the server objects before
                // the connection is disposed.
                using (var conn = GetWorkflowClient())
                {
                    wl = WorklistItemCollection.FromApi(conn.OpenWorklist());
                }
            }
            catch (UnauthorizedAccessException)
            {
                // A bare throw keeps the original stack trace and lets callers tell authorization
                // failures apart from every other error, which is wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, from the connection or from the conversion, leaves as the
                // exception built by Helpers.CreateFailure.
                throw Helpers.CreateFailure(ex);
            }

            return wl;
        }

        /// <summary>
        /// Return a Sencha Style Worklist
        /// </summary>
        /// <param name="wlc">criteria used by the worklist - will filter the worklist return</param>
        /// <returns>worklist items for the current user</returns>
        public WorklistItemCollection OpenWorklist(WorklistCriteria wlc)
        {
            WorklistItemCollection wl;
            try
            {
                using (var conn = GetWorkflowClient())
                {
                    // The caller's criteria go to the server as given, so filtering happens on the
                    // server before FromApi sees the items.
                    wl = WorklistItemCollection.FromApi(conn.OpenWorklist(wlc));
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Helpers.CreateFailure(ex);
            }

            return wl;
        }

        /// <summary>
        /// Return a Sencha Style Worklist
        /// </summary>
        /// <param name="filter">criteria used by the worklist - will filter the worklist return</param>
        /// <param name="actDataField">Flag to indicate if the activity data field should be loaded into the worklist</param>
        /// <param name="actXmlField">Flag to indicate if the activity data xml field should be loaded into the worklist</param>
        /// <param name="piDataField">Flag to indicate if the process data field should be loaded into the worklist</param>
        /// <param name="piXmlField">Flag to indicate if the process data xml field should be loaded into the worklist</param>
        /// <returns>worklist items for the current user</returns>
        public WorklistItemCollection OpenWorklistFiltered(Criteria filter, bool actDataField = false, bool actXmlField = false, bool piDataField = false, bool piXmlField = false)
        {
            WorklistItemCollection wl;
            try
            {
                using (var conn = GetWorkflowClient())
                {
                    // The filter is converted inside the try, so a failure while converting it is
                    // wrapped the same way as a server error.
                    var wlc = filter.ToApi();
                    wl = WorklistItemCollection.FromApi(conn.OpenWorklist(wlc));
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Helpers.CreateFailure(ex);
            }

            return wl;
        }

        /// <summary>
        /// Execute an action 
        /// </summary>
        /// <param name="serialNumber">Serial Number of the Worklist Item</param>
        /// <param name="action">Action to be performed (note to sleep an item 'A:sys:sleep' should be used</param>
        /// <param name="synchronous">Sync or async call</param>
        /// <param name="sharedUser">Shared from user</param>
        /// <param name="managedUser">Shared to user</param>
        public void ExecuteActionBySerial(string serialNumber, string action, bool synchronous, string sharedUser, string managedUser)
        {
            try
            {
                // Passes allowNonBatch as true so actions that are not batchable still run, and a
                // null item so no data is written to the item before the action executes.
                ExecuteAction(serialNumber, action, synchronous, true, null, sharedUser, managedUser);
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Helpers.CreateFailure(ex);
            }
        }

        /// <summary>
        /// Remove the prefix as the API has to have it, but the Controls do not 
        /// </summary>
        /// <param name="value">string to be altered</param>
        /// <returns>actual action name</returns>
        private static string RemovePrefix(string value)
        {
            // Only the first colon counts: "A:Approve" gives "Approve" and "Action:Approve:Now"
            // gives "Approve:Now". Without a colon IndexOf returns -1 and Substring(0) returns the
            // whole string.
            var firstIndex = value.IndexOf(':');
            return value.Substring(firstIndex + 1);
        }

        private void ExecuteAction(string serialNumber, string action, bool synchronous, bool allowNonBatch, WorklistItem item)
        {
            // Empty strings for both users make OpenWorklistItem take its plain branch, which
            // opens the item for the connection's own user.
            ExecuteAction(serialNumber, action, synchronous, allowNonBatch, item, string.Empty, string.Empty);
        }

        private void ExecuteAction(string serialNumber, string action, bool synchronous, bool allowNonBatch, WorklistItem item, string sharedUser, string managedUser)
        {
            // Unescaping comes first so that an escaped prefix is still recognised by the checks
            // below.
            action = Helpers.Unescape(action); // Unescape Action
            // The upper-cased copy is used only for the prefix tests, which makes them
            // case-insensitive; the original string keeps its case for RemovePrefix. For example
            // "sleep:3600" matches "SLEEP:" and SleepWorklistItem receives "3600".
            var uVal = action.ToUpperInvariant();

            // look for either above or below 
            if (uVal.StartsWith("A:") || uVal.StartsWith("ACTION:"))
            {
                // An action prefix is stripped and execution falls through to the lookup below; a
                // string with no known prefix is used as the action name as it stands.
                action = RemovePrefix(action);
            }
            else if (uVal.StartsWith("R:") || uVal.StartsWith("REDIRECT:"))
            {
                // Redirect, sleep and delegate each open their own connection and return straight
                // away. Redirect and delegate receive no shared or managed user; sleep receives
                // both.
                RedirectWorklistItem(serialNumber, RemovePrefix(action));
                return;
            }
            else if (uVal.StartsWith("S:") || uVal.StartsWith("SLEEP:"))
            {
                // The duration arrives here as a string, which SleepWorklistItem parses as whole
                // seconds or as a date and time.
                SleepWorklistItem(serialNumber, sharedUser, managedUser, RemovePrefix(action));
                return;
            }
            else if (uVal.StartsWith("D:") || uVal.StartsWith("DELEGATE:"))
            {
                DelegateWorklistItem(serialNumber, RemovePrefix(action));
                return;
            }

            using (var conn = GetWorkflowClient())
            {
                // OpenWorklistItem chooses a plain, shared or managed open from the two user
                // strings and throws when nothing is found.
                var workItem = this.OpenWorklistItem(conn, serialNumber, sharedUser, managedUser);

                // Get Action
                var act = workItem.Actions[action];
                // The action name is looked up on the opened item; a name it does not have is
                // turned into an InvalidOperationException here.
                if (act == null)
                {
                    throw new InvalidOperationException(string.Format("Not Found", action));
                }

                // Check if Batchable Otherwise this will raise an exception
                if (!(act.Batchable | allowNonBatch))
                {
                    // Reached only when the action is not batchable and allowNonBatch is false.
                    // The | operator evaluates both bools, so either one being true lets execution
                    // continue.
                    throw new InvalidOperationException(string.Format("Not Batchable", action));
                }

                // Optionally save data block
                if (item != null)
                {
                    // Copies the caller's item data onto the opened item before Execute, so the
                    // action runs with the updated data.
                    item.ToApi(workItem);
                }

                // The synchronous flag is passed straight to Execute.
                act.Execute(synchronous); // Perform Action
            }
        }

        /// <summary>
        /// Exactly one of the four conditions below holds, so one open call runs. Both users empty
        /// opens the item with the "ASP" argument; a shared user only, or both users, call
        /// OpenSharedWorklistItem; a managed user only calls OpenManagedWorklistItem. The tests
        /// compare against string.Empty, so a null user counts as non-empty: null for both reaches
        /// the shared branch with two nulls.
        /// </summary>
        public SourceCode.Workflow.Client.WorklistItem OpenWorklistItem(Connection con, string serialNumber, string sharedUser, string managedUser)
        {
            SourceCode.Workflow.Client.WorklistItem workItem = null;
            // Example: sharedUser "" and managedUser "" take this branch; sharedUser "x" and
            // managedUser "" take the next one, which passes the empty managedUser through.
            if (sharedUser == string.Empty && managedUser == string.Empty)
            {
                workItem = con.OpenWorklistItem(serialNumber, "ASP");
            }

            if (sharedUser != string.Empty && managedUser == string.Empty)
            {
                workItem = con.OpenSharedWorklistItem(sharedUser, managedUser, serialNumber);
            }

            if (sharedUser == string.Empty && managedUser != string.Empty)
            {
                workItem = con.OpenManagedWorklistItem(managedUser, serialNumber);
            }

            if (sharedUser != string.Empty && managedUser != string.Empty)
            {
                workItem = con.OpenSharedWorklistItem(sharedUser, managedUser, serialNumber);
            }

            // A null result from whichever open call ran becomes an InvalidOperationException, so
            // callers never receive null from this method.
            if (workItem == null)
            {
                throw new InvalidOperationException(string.Format("Not Found", serialNumber));
            }

            return workItem;
        }

        /// <summary>
        /// Sleeps a worklist item
        /// </summary>
        /// <param name="serialNumber">serial number of item to sleep</param>
        /// <param name="sharedUser">Shared from user</param>
        /// <param name="managedUser">Shared to user</param>
        /// <param name="duration">Number of seconds to sleep for</param>
        public void SleepWorklistItem(string serialNumber, string sharedUser, string managedUser, object duration)
        {
            try
            {
                using (var conn = GetWorkflowClient())
                {
                    // Load Worklist
                    var workItem = this.OpenWorklistItem(conn, serialNumber, sharedUser, managedUser);

                    if (workItem == null)
                    {
                        throw new InvalidOperationException(string.Format("Not Found", serialNumber));
                    }

                    // parse the string to various types - the duration can be in string, int or datetime format
                    if (duration is string)
                    {
                        // A string duration is tried first as an invariant-culture integer.
                        // NumberStyles.Number allows signs, surrounding spaces and thousands
                        // separators, so "3,600" gives 3600.
                        var value = (string)duration;
                        int durValue;
                        if (!int.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out durValue))
                        {
                            // A string that is not an integer is read as an XML date and time
                            // converted to UTC. Spaces are replaced with '+' to restore an offset
                            // such as "+02:00" after form decoding has turned the plus into a
                            // space.
                            try
                            {
                                // Try to convert to ISO 8601 format (YYYY-MM-DDTHH:MM:SS.sssZ)
                                duration = XmlConvert.ToDateTime(value.Replace(" ", "+"), XmlDateTimeSerializationMode.Utc);
                            }
                            catch
                            {
                                // Any date parse failure becomes this ArgumentOutOfRangeException,
                                // which the outer catch then passes through Helpers.CreateFailure.
                                throw new ArgumentOutOfRangeException("duration", "Parameter Invalid");
                            }
                        }
                        else
                        {
                            // pass back in the integer value we originally got
                            duration = durValue;
                        }
                    }

                    // After parsing, only DateTime, int and long values are accepted; each is
                    // reduced to a count of seconds in this variable.
                    int sleepDurationSecs = 0;

                    if (duration is DateTime)
                    {
                        // Calculate the difference between date times, and set that 
                        TimeSpan diff = ((DateTime)duration).ToUniversalTime() - DateTime.UtcNow;
                        // A date becomes the seconds left until it, truncated toward zero: a date
                        // 90.7 seconds ahead gives 90, one 0.5 seconds in the past gives 0, and
                        // one 10 seconds in the past gives -10.
                        sleepDurationSecs = (int)diff.TotalSeconds;
                    }
                    else if (duration is int)
                    {
                        // An int is taken as the number of seconds directly.
                        sleepDurationSecs = (int)duration;
                    }
                    else if (duration is long)
                    {
                        // JSON numbers may arrive as long
                        sleepDurationSecs = (int)(long)duration;
                    }
                    else
                    {
                        // Any other type, including null, a double or a bool, is rejected and then
                        // wrapped by the outer catch.
                        throw new ArgumentOutOfRangeException("duration", "Invalid Param");
                    }

                    // Action the Sleep
                    if (sleepDurationSecs <= -1)
                    {
                        // A value of -1 or less calls Sleep(false), which is how "-1" or a past
                        // date is sent; 0 or more calls Sleep(true) with that many seconds.
                        workItem.Sleep(false);
                    }
                    else
                    {
                        workItem.Sleep(true, sleepDurationSecs);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Helpers.CreateFailure(ex);
            }
        }

        /// <summary>
        /// Redirect a worklist item
        /// </summary>
        /// <param name="serialNumber">Serial number of the item</param>
        /// <param name="destination">User to redirect to</param>
        public void RedirectWorklistItem(string serialNumber, string destination)
        {
            try
            {
                // The destination user name is unescaped before use, matching how ExecuteAction
                // unescapes action strings.
                destination = Helpers.Unescape(destination); // Unescape Dest

                // The item is opened by serial number only, with a null second argument and false,
                // so shared and managed users play no part in a redirect.
                using (var conn = GetWorkflowClient())
                {
                    // shared does not appear to be allowed yet..
                    var workItem = conn.OpenWorklistItem(serialNumber, null, false);

                    if (workItem == null)
                    {
                        throw new InvalidOperationException(string.Format("Not Found", serialNumber));
                    }

                    // The redirect goes to the unescaped user name.
                    workItem.Redirect(destination);
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Helpers.CreateFailure(ex);
            }
        }

        /// <summary>
        /// Delegate a worklist item
        /// </summary>
        /// <param name="serialNumber">serial number of item to delegate</param>
        /// <param name="destination">user to delegate to</param>
        public void DelegateWorklistItem(string serialNumber, string destination)
        {
            try
            {
                // Delegation opens the item the same way as redirect, without shared or managed
                // users.
                destination = Helpers.Unescape(destination); // Unescape Dest

                using (var conn = GetWorkflowClient())
                {
                    // shared does not appear to be allowed yet..
                    var workItem = conn.OpenWorklistItem(serialNumber, null, false);
                    if (workItem == null)
                    {
                        throw new InvalidOperationException(string.Format("Not Found", serialNumber));
                    }

                    // allow all the actions of the item for the delegate
                    var dest = new SourceCode.Workflow.Client.Destination();
                    // Every non-null action name on the item is added, so the delegate may perform
                    // all of the item's actions.
                    foreach (SourceCode.Workflow.Client.Action action in workItem.Actions)
                    {
                        if (action != null)
                        {
                            dest.AllowedActions.Add(action.Name);
                        }
                    }

                    // The destination is always a single user named by the unescaped string.
                    dest.Name = destination;
                    dest.DestinationType = DestinationType.User;
                    workItem.Delegate(dest);
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Helpers.CreateFailure(ex);
            }
        }

        /// <summary>
        /// Release a worklist item
        /// </summary>
        /// <param name="serialNumber">serial number of item to release</param>
        public void ReleaseWorklistItem(string serialNumber, string sharedUser, string managedUser)
        {
            try
            {
                // An empty string is rejected as well as null. Because the check sits inside the
                // try, this ArgumentNullException is also passed through Helpers.CreateFailure.
                if (string.IsNullOrEmpty(serialNumber))
                {
                    throw new ArgumentNullException("serialNumber");
                }

                using (var conn = GetWorkflowClient())
                {
                    // Load Worklist
                    var workItem = this.OpenWorklistItem(conn, serialNumber, sharedUser, managedUser);
                    if (workItem == null)
                    {
                        throw new InvalidOperationException(string.Format("Not Found", serialNumber));
                    }

                    // check that we have the correct state to release
                    if (workItem.Status != SourceCode.Workflow.Client.WorklistStatus.Open && workItem.Status != SourceCode.Workflow.Client.WorklistStatus.Sleep)
                    {
                        // Only items in Open or Sleep status may be released; any other status
                        // leads to this InvalidOperationException.
                        throw new InvalidOperationException(string.Format("Incorrect State", serialNumber));
                    }

                    workItem.Release();
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Helpers.CreateFailure(ex);
            }
        }

        /// <summary>
        /// OOF User shares
        /// </summary>
        /// <returns>the current out of office sharing settings</returns>
        public WorklistShares LoadOOF()
        {
            // open the connection
            using (var conn = this.GetWorkflowClient())
            {
                // Returns the out-of-office sharing settings while the connection is still open.
                // Unlike the item methods, errors here are not wrapped.
                return conn.GetCurrentSharingSettings(ShareType.OOF);
            }
        }

        /// <summary>
        /// Expects container["OOFSettings"] as a dictionary with "status", "startDate", "endDate"
        /// and "workType", and container["OOFException"] as an ArrayList. A missing key throws
        /// KeyNotFoundException and a wrong type throws InvalidCastException; neither is caught
        /// here. The method returns false on every path.
        /// </summary>
        public bool SetOutOfOfficeStatusForUsers(Dictionary<string, object> container)
        {
            // Set to true only in the new-share branch when no destinations are supplied, and then
            // it stops the share from being saved.
            bool removeOOF = false;
            Dictionary<string, object> OOFSettings = (Dictionary<string, object>)container["OOFSettings"];
            ArrayList oofExceptions = (ArrayList)container["OOFException"];

            bool status = (bool)OOFSettings["status"];
            string startDate = (string)OOFSettings["startDate"];
            string endDate = (string)OOFSettings["endDate"];
            ArrayList oofWorkTypes = (ArrayList)OOFSettings["workType"];

            // With an empty work type list, only the user status is changed and no share is read
            // or written.
            if (oofWorkTypes.Count == 0)
            {
                // set the user status only
                using (var conn = this.GetWorkflowClient())
                {
                    conn.SetUserStatus(Convert.ToBoolean(status) ? UserStatuses.OOF : UserStatuses.Available);
                }

                return false;
            }

            // Only the first work type entry is read; its "name", "type", "deleted" and
            // "destinations" keys must exist and hold the cast types.
            Dictionary<string, object> oofSettings_workType = (Dictionary<string, object>)oofWorkTypes[0];
            string oofWorkType_name = (string)oofSettings_workType["name"];
            string oofWorkType_type = (string)oofSettings_workType["type"];
            bool oofWorkType_deleted = (bool)oofSettings_workType["deleted"];
            ArrayList oofSetting_workType_destinations = (ArrayList)oofSettings_workType["destinations"];

            // open the connection
            using (var conn = this.GetWorkflowClient())
            {
                var worklistShare = new WorklistShares();
                // Loads the existing out-of-office shares. If there is at least one, the first
                // share is edited in place; otherwise a new share is built.
                worklistShare = conn.GetCurrentSharingSettings(ShareType.OOF);
                WorklistShare workListShare;

                if (worklistShare.Count > 0)
                {
                    workListShare = worklistShare[0];
                    workListShare.ShareType = ShareType.OOF;

                    DateTime sd;
                    sd = new DateTime();

                    DateTime ed;
                    ed = new DateTime();

                    // DateTime.TryParse uses the current culture; a null or unparseable start date
                    // such as "soon" becomes DateTime.MinValue.
                    if (DateTime.TryParse(startDate, out sd))
                    {
                        workListShare.StartDate = sd;
                    }
                    else
                    {
                        workListShare.StartDate = DateTime.MinValue;
                    }

                    // The end date follows the same rule as the start date.
                    if (DateTime.TryParse(endDate, out ed))
                    {
                        workListShare.EndDate = ed;
                    }
                    else
                    {
                        workListShare.EndDate = DateTime.MinValue;
                    }

                    // The first existing work type is reused; when the share has none, a new one
                    // is added to the share's collection so the edits below reach the saved share.
                    var _workTypes = workListShare.WorkTypes;
                    var _workType = new WorkType();
                    if (_workTypes.Count > 0)
                    {
                        _workType = _workTypes[0];
                    }
                    else
                    {
                        _workType = new WorkType();
                        _workTypes.Add(_workType);
                    }

                    // The work type name is always cleared.
                    _workType.Name = string.Empty;

                    // The destination list is rebuilt from the request, so any existing
                    // destination not carried over below drops out of the saved share.
                    var destinations = new Destinations();

                    for (int i = 0; i < oofSetting_workType_destinations.Count; i++)
                    {
                        Dictionary<string, object> oofSetting_workType = (Dictionary<string, object>)oofSetting_workType_destinations[i];
                        string guid = string.Empty;

                        // Entries without an "id" key are new destinations; entries with one refer
                        // to an existing destination.
                        if (oofSetting_workType.ContainsKey("id"))
                        {
                            guid = oofSetting_workType["id"].ToString();
                        }

                        bool deleted = (bool)oofSetting_workType["deleted"];
                        string name = (string)oofSetting_workType["name"];
                        string type = (string)oofSetting_workType["destinationType"];
                        // Enum.Parse is case-sensitive here, so the "destinationType" text must
                        // match a DestinationType member name exactly or an ArgumentException is
                        // thrown.
                        DestinationType destinationType = (DestinationType)Enum.Parse(typeof(DestinationType), type);

                        // An entry with an id is kept only when it is not marked deleted and its
                        // id matches an existing destination. The matched destination object is
                        // updated and reused, so deleted or unmatched ids leave the share. An
                        // entry without an id becomes a new Destination.
                        if (guid.Length != 0)
                        {
                            if (!deleted)
                            {
                                foreach (SourceCode.Workflow.Client.Destination destination in _workType.Destinations)
                                {
                                    // Both sides are compared as text, so the request id must be
                                    // in the same form as ID.ToString().
                                    if (destination.ID.ToString() == guid)
                                    {
                                        destination.DestinationType = destinationType;
                                        destination.Name = name;
                                        destinations.Add(destination);
                                    }
                                }
                            }
                        }
                        else
                        {
                            destinations.Add(new SourceCode.Workflow.Client.Destination(name, destinationType));
                        }
                    }

                    // The rebuilt list replaces the work type's destinations before the exceptions
                    // are processed.
                    _workType.Destinations = destinations;

                    // configureOOFException matches request ids against the work type's current
                    // WorkTypeExceptions, so it must run before the next line replaces them.
                    var _workflowExceptions = configureOOFException(oofExceptions, _workType);
                    _workType.WorkTypeExceptions = _workflowExceptions;

                    workListShare.WorkTypes = _workTypes;
                }
                else
                {
                    // No share exists yet, so a new one is built entirely from the request.
                    workListShare = new WorklistShare();
                    workListShare.ShareType = ShareType.OOF;

                    DateTime sd;
                    sd = new DateTime();

                    DateTime ed;
                    ed = new DateTime();
                    if (DateTime.TryParse(startDate, out sd))
                    {
                        workListShare.StartDate = sd;
                    }
                    else
                    {
                        workListShare.StartDate = DateTime.MinValue;
                    }

                    if (DateTime.TryParse(endDate, out ed))
                    {
                        workListShare.EndDate = ed;
                    }
                    else
                    {
                        workListShare.EndDate = DateTime.MinValue;
                    }

                    var destinations = new Destinations();
                    var _workTypes = new WorkTypes();
                    if (oofSetting_workType_destinations.Count == 0)
                    {
                        // without destinations the share is not saved, only the user status is set
                        removeOOF = true;
                    }

                    // The new work type gets an empty name, as in the edit branch.
                    var _workType = new WorkType();
                    _workType.Name = string.Empty;

                    // Every destination is created new; "id" and "deleted" are not read because
                    // there is nothing existing to match against.
                    for (int i = 0; i < oofSetting_workType_destinations.Count; i++)
                    {
                        Dictionary<string, object> oofSetting_workType = (Dictionary<string, object>)oofSetting_workType_destinations[i];

                        string type = (string)oofSetting_workType["destinationType"];
                        DestinationType destinationType = (DestinationType)Enum.Parse(typeof(DestinationType), type);
                        string name = (string)oofSetting_workType["name"];
                        destinations.Add(new SourceCode.Workflow.Client.Destination(name, destinationType));
                    }

                    _workType.Destinations = destinations;
                    // Exceptions are built against a work type that has none yet, so only
                    // exceptions without an id are produced; exceptions with an id find no match.
                    var _workflowExceptions = configureOOFException(oofExceptions, _workType);

                    _workType.WorkTypeExceptions = _workflowExceptions;
                    _workTypes.Add(_workType);

                    workListShare.WorkTypes = _workTypes;
                }

                // The share is skipped only in the new-share case with zero destinations. In the
                // edit case an empty destination list is still saved, which clears the existing
                // destinations.
                if (!removeOOF)
                {
                    conn.ShareWorkList(workListShare);
                }

                // In both paths the status follows the request flag: OOF when it is true,
                // Available otherwise. The method returns false in every case.
                conn.SetUserStatus(Convert.ToBoolean(status) ? UserStatuses.OOF : UserStatuses.Available);
            }

            // Every path returns false; the outcome is only visible through the share and status
            // set on the server.
            return false;
        }

        /// <summary>
        /// For each existing destination, the request users are scanned in order. An id match
        /// updates that destination, adds it and ends the scan. Each user with a null id that the
        /// scan reaches is added as a new Destination. The "id" key must exist, even if null, or
        /// the indexer throws. With no existing destinations the result is empty.
        /// </summary>
        public Destinations editOOFUsers(WorkType workType, Dictionary<string, object> oofSetting_workType)
        {
            var destinations = new Destinations();
            ArrayList users = (ArrayList)oofSetting_workType["destinations"];

            foreach (SourceCode.Workflow.Client.Destination destination in workType.Destinations)
            {
                foreach (Dictionary<string, object> user in users)
                {
                    DestinationType destinationType = (DestinationType)Enum.Parse(typeof(DestinationType), user["destinationType"].ToString());
                    if (user["id"] != null)
                    {
                        string guid = user["id"].ToString();
                        if (destination.ID.ToString() == guid)
                        {
                            destination.DestinationType = destinationType;
                            destination.Name = user["name"].ToString();
                            destinations.Add(destination);
                            break;
                        }
                    }
                    else
                    {
                        destinations.Add(new SourceCode.Workflow.Client.Destination(user["name"].ToString(), destinationType));
                    }
                }
            }

            return destinations;
        }

        public Destinations addNewExceptionUser(Dictionary<string, object> oofException)
        {
            var destinations = new Destinations();
            // Every entry in "users" becomes a new Destination; no ids or deleted flags are read.
            var oofUsers = (ArrayList)oofException["users"];

            for (int i = 0; i < oofUsers.Count; i++)
            {
                Dictionary<string, object> user = (Dictionary<string, object>)oofUsers[i];
                string type = (string)user["destinationType"];
                // The same case-sensitive Enum.Parse rule applies to "destinationType" here.
                DestinationType destinationType = (DestinationType)Enum.Parse(typeof(DestinationType), type);
                string name = (string)user["name"];
                destinations.Add(new SourceCode.Workflow.Client.Destination(name, destinationType));
            }

            return destinations;
        }

        /// <summary>
        /// Builds a fresh exception list from the request. An exception with an id is kept only
        /// when it is not deleted and matches one of workType's existing exceptions; one without an
        /// id is always added with all its users as new destinations. Each kept exception gets a
        /// new WorkTypeException carrying the request name, destinations and criteria.
        /// </summary>
        public WorkTypeExceptions configureOOFException(ArrayList oofExceptions, WorkType workType)
        {
            var workflowExceptions = new WorkTypeExceptions();

            foreach (Dictionary<string, object> oofException in oofExceptions)
            {
                string guid = string.Empty;

                if (oofException.ContainsKey("id"))
                {
                    guid = oofException["id"].ToString();
                }

                string exceptionName = oofException["name"].ToString();
                bool deleted = (bool)oofException["deleted"];
                var workflow = (Dictionary<string, object>)oofException["workflow"];
                string icon = (string)workflow["icon"];
                string itemType = (string)workflow["ItemType"];
                // The workflow "name" is a backslash path: "Folder\Proc\Act" gives activity "Act"
                // and process "Folder\Proc". A name with no backslash gives the whole string as
                // the activity and an empty process name.
                var workflowNames = new List<string>(((string)workflow["name"]).Split('\\'));
                string activityName = workflowNames[workflowNames.Count - 1];
                var processFullName = new List<string>(workflowNames);
                processFullName.RemoveAt(processFullName.Count - 1);
                string fullProcessName = string.Join("\\", processFullName.ToArray());
                string activityDisplayName = (string)workflow["text"];
                var oofUsers = (ArrayList)oofException["users"];

                var workflowException = new WorkTypeException();
                workflowException.Name = exceptionName;
                var destinations = new Destinations();

                // Deleted exceptions and ids that match no existing exception produce nothing, so
                // they drop out of the list that replaces workType.WorkTypeExceptions.
                if (guid.Length != 0)
                {
                    if (!deleted)
                    {
                        foreach (WorkTypeException exception in workType.WorkTypeExceptions)
                        {
                            if (exception.ID.ToString() == guid)
                            {
                                foreach (Dictionary<string, object> oofUser in oofUsers)
                                {
                                    DestinationType destinationType = (DestinationType)Enum.Parse(typeof(DestinationType), oofUser["destinationType"].ToString());

                                    // Inside a matched exception, a user with an id is kept only
                                    // when it is not deleted and its id matches one of that
                                    // exception's destinations; a user without an id is added as
                                    // new.
                                    if (oofUser.ContainsKey("id"))
                                    {
                                        if (!(bool)oofUser["deleted"])
                                        {
                                            string id = oofUser["id"].ToString();
                                            foreach (SourceCode.Workflow.Client.Destination destination in exception.Destinations)
                                            {
                                                if (destination.ID.ToString() == id)
                                                {
                                                    destination.DestinationType = destinationType;
                                                    destination.Name = oofUser["name"].ToString();
                                                    destinations.Add(destination);
                                                    // Stops at the first destination with a matching id,
                                                    // so each request user is added at most once.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        destinations.Add(new SourceCode.Workflow.Client.Destination(oofUser["name"].ToString(), destinationType));
                                    }
                                }

                                workflowException.Destinations = destinations;
                                // Each kept exception is filtered by the process full name and
                                // activity taken from the workflow path and display text.
                                workflowException.WorklistCriteria = this.configureWorklistCriteria(fullProcessName, activityName, activityDisplayName);
                                workflowExceptions.Add(workflowException);
                                // Only the first existing exception with a matching id is used for
                                // each request entry.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // An exception without an id takes all of its users as new destinations.
                    destinations = addNewExceptionUser(oofException);
                    workflowException.Destinations = destinations;
                    workflowException.WorklistCriteria = this.configureWorklistCriteria(fullProcessName, activityName, activityDisplayName);
                    workflowExceptions.Add(workflowException);
                }
            }

            return workflowExceptions;
        }

        /// <summary>
        /// Builds criteria for one process and activity: ProcessFullName equal to fullProcessName,
        /// then ActivityName equal to activityName joined with And, then a further ActivityName
        /// filter for the display name.
        /// </summary>
        public WorklistCriteria configureWorklistCriteria(string fullProcessName, string activityName, string activityNameDisplay)
        {
            var wlc = new WorklistCriteria();

            // Enum.Parse on a member name yields that member and throws ArgumentException if the
            // name does not exist in the enum.
            var pfn = (WCField)Enum.Parse(typeof(WCField), "ProcessFullName");
            var pv = (WCCompare)Enum.Parse(typeof(WCCompare), "Equal");
            wlc.AddFilterField(pfn, pv, fullProcessName);

            var an = (WCField)Enum.Parse(typeof(WCField), "ActivityName");
            var av = (WCCompare)Enum.Parse(typeof(WCCompare), "Equal");
            var o = (WCLogical)Enum.Parse(typeof(WCLogical), "And");
            wlc.AddFilterField(o, an, av, activityName);

            var an2 = (WCField)Enum.Parse(typeof(WCField), "ActivityName");
            var avd = (WCCompare)Enum.Parse(typeof(WCCompare), "Equal");
            var o2 = (WCLogical)Enum.Parse(typeof(WCLogical), "Or");
            // Adds an ActivityName Equal filter against the display name, combined through the
            // operator held in o.
            wlc.AddFilterField(o, an2, avd, activityNameDisplay);

            return wlc;
        }

        /// <summary>
        /// Return the logged in User
        /// </summary>
        /// <returns>the logged in user</returns>
        public User GetLoggedInUser()
        {
            // The User is read from the connection before the using block disposes it.
            using (var conn = GetWorkflowClient())
            {
                return conn.User;
            }
        }

        /// <summary>
        /// Returns the Oof status of a DestinationUser 
        /// </summary>
        /// <param name="originalDestinationUser">the user you want to get the status for, if none passed then the logged in user</param>
        /// <returns></returns>
        public WorklistUserStatus GetOOFStatus(string originalDestinationUser)
        {
            // Only Available and OOF are mapped; any other user status leaves status false, as
            // Available does.
            bool status = false;
            var worklistUserStatus = new WorklistUserStatus();

            using (var conn = GetWorkflowClient())
            {
                // A null or empty name asks for the status of the connection's own user; otherwise
                // the named user's status is read.
                switch (string.IsNullOrEmpty(originalDestinationUser) ? conn.GetUserStatus() : conn.GetUserStatus(originalDestinationUser))
                {
                    case UserStatuses.Available:
                        status = false;
                        break;
                    case UserStatuses.OOF:
                        status = true;
                        break;
                }

                worklistUserStatus.Status = status;

                // The destination list is filled only when the user is not out of office. When the
                // status is OOF, the result carries the flag alone and users stays unset.
                if (!worklistUserStatus.Status)
                {
                    var worklistShare = new WorklistShares();
                    worklistShare = conn.GetCurrentSharingSettings(ShareType.OOF);

                    if (worklistShare.Count > 0)
                    {
                        var workListShare = worklistShare[0];
                        workListShare.ShareType = ShareType.OOF;

                        var oofUsers = new List<OOFUser>();

                        // Only the destinations of the first work type of the first share are
                        // listed.
                        foreach (SourceCode.Workflow.Client.Destination destination in workListShare.WorkTypes[0].Destinations)
                        {
                            var oofUser = new OOFUser();
                            oofUser.UserName = destination.Name;
                            // The destination type is reported by its enum member name.
                            oofUser.Type = destination.DestinationType.ToString();
                            oofUsers.Add(oofUser);
                        }

                        worklistUserStatus.users = oofUsers;
                    }
                }
            }

            return worklistUserStatus;
        }

        /// <summary>
        /// Return the status of a worklist item only
        /// </summary>
        /// <param name="serial">serial number of the item to retrieve</param>
        /// <returns>status of the worklist item</returns>
        public WorklistStatus GetWorklistStatus(string serial)
        {
            // Status is read by loading the full worklist and taking the first item whose serial
            // number matches.
            var svc = new InternalWorklistService();
            var status = WorklistStatus.Available;

            // A null serial returns Available without connecting; an empty string still loads the
            // worklist.
            if (serial != null)
            {
                try
                {
                    // currently must call worklist to get the records - no direct command
                    // available
                    status = svc.OpenWorklist(false, false, false, false).
                                    Where(item => item.SerialNumber == serial).FirstOrDefault().Status;
                }
                catch (UnauthorizedAccessException)
                {
                    // Authorization failures pass through unchanged; any other error, including
                    // one from the lookup, is wrapped by Helpers.CreateFailure.
                    throw;
                }
                catch (Exception ex)
                {
                    throw Helpers.CreateFailure(ex);
                }
            }

            return status;
        }
    }
}
