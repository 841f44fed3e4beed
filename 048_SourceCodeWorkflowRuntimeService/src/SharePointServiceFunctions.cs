/*
 * Connects list and form callers to a workflow server: it starts process instances, actions and
 * finishes worklist items, reads actions, comments and field values, and sets process permissions.
 * Nearly every public method follows one path: open a client Connection from a server string,
 * optionally switch that connection to the end user, work on a process instance or worklist item,
 * then close the connection in a finally block. Read methods either impersonate the Windows
 * identity of the current HTTP request or use a thread-static claim user set by an overload, and
 * they report failures as an Error element inside a hand-built XML string instead of throwing.
 * Write methods run inside K2SPImpersonation.RunWithElevatedIdentity, and the process start and
 * the shared worklist listing retry whole passes with a fixed-interval strategy. The private
 * helpers near the end turn metadata XML, folio patterns and event details into field values and
 * format the XML replies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.Workflow.Client;
using System.Xml;
using System.Collections;
using SourceCode.Workflow.RuntimeServices.Objects;
using SourceCode.Workflow.Management;
using System.Data.Common;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;
using System.Xml.Serialization;
using System.Xml.Xsl;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.Common;
using K2Actions = SourceCode.Workflow.Client.Actions;
using ProcessInstance = SourceCode.Workflow.Client.ProcessInstance;
using WorklistItem = SourceCode.Workflow.Client.WorklistItem;
using SourceCode.Net.TransientFaultRecovery;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    /// <summary>
    /// The operations are static; state that crosses calls lives only in the two thread-static
    /// fields below, which the overloads set before delegating and clear in a finally block.
    /// </summary>
    public class SharePointServiceFunctions
    {
        /// <summary>
        /// Template for the value written to "SPEventsField" by UpdateProcessField. It is loaded
        /// into a fresh XmlDocument on every call, so the constant itself never changes, and its
        /// empty Type and ID attributes and empty child elements are filled from the event details.
        /// </summary>
        private const string procXml = @"<Items Type=""""><Item ID=""""><SiteURL /><ListURL /><FolderURL /><Item /><URL /><Source /></Item></Items>";

        /// <summary>
        /// Claim user for the current thread only, set by the three-argument GetK2Actions and
        /// GetK2ProcessComments and reset in their finally blocks, so a pooled thread does not
        /// carry one request's user into the next. A thread-static initializer runs only once, so
        /// on other threads the field starts as null, which is why readers test it with
        /// string.IsNullOrEmpty.
        /// </summary>
        [ThreadStatic]
        static string _claimUserName = string.Empty;
        /// <summary>
        /// Managed user for the current thread, set by the six-argument GetWorkListSharedUsers
        /// around its call to the five-argument overload, which reads it to add a ManagedUser
        /// filter. It is cleared in finally for the same reason as the claim user.
        /// </summary>
        [ThreadStatic]
        static string _managedUser = string.Empty;
        private string _k2ServerName = string.Empty;
        private string _k2managmentServerName = string.Empty;

        public SharePointServiceFunctions()
        { }
        /// <summary>
        /// Gets K2 actions for a given serial number
        /// </summary>
        public static string GetK2Actions(string k2ServerName, string serialNr, string userName)
        {
            // Set before delegating so the two-argument overload picks it up; in claims mode that
            // overload calls ImpersonateUserIfRequired only when this name is non-empty.
            _claimUserName = userName;
            try
            {
                return GetK2Actions(k2ServerName, serialNr);
            }
            finally
            {
                // Reset even when the inner call throws, so the name cannot leak into a later call
                // on this thread.
                _claimUserName = string.Empty;
            }
        }

        /// <summary>
        /// Returns an XML string listing a worklist item's actions and does not throw for
        /// connection or lookup failures: each failure's message is kept in EnvErrMsg and rendered
        /// as an Error element by GetK2ActionsString. The serial "TEST" skips the item lookup and
        /// produces sample actions.
        /// </summary>
        public static string GetK2Actions(string K2ServerName, string SerialNr)
        {
            SourceCode.Workflow.Client.Connection cnn = new Connection();
            K2Actions actions2 = null;
            String EnvErrMsg = String.Empty;
            string retValue = string.Empty;
            WindowsIdentity K2Environment = null;
            WindowsImpersonationContext wic = null;

            // In Windows mode the call runs as the HTTP request's user, so the HTTP context must
            // exist and its identity must be a WindowsIdentity, or the cast throws before the try
            // is entered.
            if (!Common.IsClaims)
            {
                K2Environment = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
            }

            try
            {
                try
                {
                    // Impersonation starts inside the try so the finally below undoes it on every
                    // path; in claims mode wic stays null and the finally skips Undo on the same
                    // IsClaims test.
                    if (!Common.IsClaims)
                    {
                        wic = K2Environment.Impersonate();
                    }

                    ConnectionSetup cSetup = new ConnectionSetup();
                    cSetup.ConnectionString = K2ServerName;

                    // The server string is used as a full connection string through
                    // ConnectionSetup; this method does not do the ':' split used by the comment
                    // and data readers.
                    cnn.Open(cSetup);

                    // Claims mode carries the user as a name instead of a Windows token; the
                    // connection is switched to that user only when the three-argument overload
                    // set a name.
                    if (Common.IsClaims && !string.IsNullOrEmpty(_claimUserName))
                    {
                        Common.ImpersonateUserIfRequired(ref cnn, ref _claimUserName);
                    }
                }
                catch (Exception ex)
                {
                    // A connection failure does not stop the method: the next block still runs,
                    // and if it fails as well its message replaces this one, so only the last
                    // failure is reported.
                    EnvErrMsg = ex.Message;
                }

                try
                {
                    // "TEST" is a sentinel: it is copied into EnvErrMsg so GetK2ActionsString
                    // emits its fixed sample actions instead of an error.
                    if (SerialNr != "TEST")
                    {
                        // Opening the item on the "ASP" platform yields its action collection.
                        // actions2 stays null on every other path, which is harmless because
                        // GetK2ActionsString enumerates actions only when the message is empty.
                        actions2 = cnn.OpenWorklistItem(SerialNr, @"ASP").Actions;
                    }
                    else
                    {
                        EnvErrMsg = SerialNr;
                    }
                }
                catch (Exception exI)
                {
                    EnvErrMsg = exI.Message;
                }

                // Formatted inside the outer try, so the connection is closed and impersonation
                // undone only after the reply string is built.
                retValue = GetK2ActionsString(actions2, EnvErrMsg);
            }
            finally
            {
                if (cnn != null)
                {
                    cnn.Close();
                }

                if (!Common.IsClaims)
                {
                    // Undo runs only in Windows mode, matching the Impersonate call above, so the
                    // caller's own identity is restored before returning.
                    wic.Undo();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Builds &lt;K2&gt;&lt;Actions&gt;...&lt;/Actions&gt;&lt;Error/&gt;&lt;/K2&gt; in one of
        /// three layouts chosen by errorMsg: empty means real actions, "TEST" means two fixed
        /// sample actions, anything else gives an empty Actions element and the message inside
        /// Error. For example, actions Approve and Reject with an empty message give
        /// &lt;K2&gt;&lt;Actions&gt;&lt;Action Name='Approve' Value='Approve' /&gt;&lt;Action
        /// Name='Reject' Value='Reject' /&gt;&lt;/Actions&gt;&lt;Error /&gt;&lt;/K2&gt;.
        /// </summary>
        public static string GetK2ActionsString(K2Actions actions, string errorMsg)
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("<K2>");

            if (errorMsg == String.Empty)
            {
                strBuilder.Append("<Actions>");
                foreach (Client.Action action in actions)
                {
                    // The action name fills both the Name and the Value attribute, so a caller
                    // that posts back Value sends the action name.
                    strBuilder.Append("<Action Name='" + action.Name + "' Value='" + action.Name + "' />");
                }
                strBuilder.Append("</Actions>");
                strBuilder.Append("<Error />");
            }
            else if (errorMsg == "TEST")
            {
                strBuilder.Append("<Actions>");
                strBuilder.Append("<Action Name='TestAction1' Value='TestAction1' />");
                strBuilder.Append("<Action Name='TestAction2' Value='TestAction2' />");
                strBuilder.Append("</Actions>");
                strBuilder.Append("<Error />");
            }
            else
            {
                // The error layout keeps the same Actions/Error shape as the success layout, so
                // callers can always read both elements.
                strBuilder.Append("<Actions />");

                strBuilder.Append("<Error>" + errorMsg + "</Error>");
            }

            strBuilder.Append("</K2>");

            return strBuilder.ToString();
        }

        /// <summary>
        /// Creates, populates and starts a process instance as ClientUserLogon and returns the new
        /// instance ID. The work runs in the elevated delegate and retries whole passes: each
        /// failing step appends a line to summaryExpcetion and rethrows, the outer catch asks the
        /// retry strategy whether to try again, and once it declines the accumulated summary is
        /// thrown as an ApplicationException.
        /// </summary>
        public static int StartWFIntegrationProcess(string K2Server, string Folio, string MetaDataDetail, string ProcessName, string K2IntegrationDataXml, string ProcessObjectXml, string k2ProcessXML, string ClientUserLogon)
        {
            SourceCode.Workflow.Client.Connection cnn = null;
            var _k2ImpersonationHelper = new K2SPImpersonation();
            int procInstId = 0;
            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    // Fixed-interval strategy with a 10000 ms interval and a retry count of 10;
                    // shouldRetry receives each failure's exception, and a false result ends the
                    // loop with the summary.
                    var shouldRetry = new FixedIntervalStrategy
                    {
                        Interval = TimeSpan.FromMilliseconds(10000),
                        RetryCount = 10
                    }.GetShouldRetry();
                    bool connFailed;
                    // Gets a line per attempt and per failing step across all passes, so the final
                    // exception message holds the history of every attempt, not only the last one.
                    StringBuilder summaryExpcetion = new StringBuilder();
                    do
                    {
                        try
                        {
                            // Reset at the top of each pass; only the catch below sets it to true,
                            // so a pass that reaches the end of the try leaves the loop.
                            connFailed = false;

                            ProcessInstance procInst;
                            String mdUser, mdARS;

                            try
                            {
                                summaryExpcetion.AppendLine("Connection attempt");

                                // A new connection per pass; the catch closes and clears the
                                // previous one before the next pass, so a failed connection is
                                // never reused.
                                cnn = new Connection();
                                ConnectionSetup cSetup = new ConnectionSetup();
                                cSetup.ConnectionString = K2Server;
                                cnn.Open(cSetup);
                            }
                            catch (Exception exConnectionFailure)
                            {
                                // The full exception text, stack trace included, goes into the
                                // summary before rethrowing to the retry catch.
                                summaryExpcetion.AppendFormat("An error occurred connecting with K2 Server - {0}", exConnectionFailure.ToString());
                                summaryExpcetion.AppendLine();
                                throw;
                            }

                            try
                            {
                                // Switches the opened connection to the end user; ClientUserLogon
                                // is passed by ref, so any change the helper makes to it carries
                                // into later passes.
                                Common.ImpersonateUserIfRequired(ref cnn, ref ClientUserLogon);
                            }
                            catch (Exception exUserImpersonation)
                            {
                                summaryExpcetion.AppendFormat("An error occurred impersonating user - {0}", exUserImpersonation.ToString());
                                summaryExpcetion.AppendLine();
                                throw;
                            }

                            procInst = null;
                            try
                            {
                                procInst = cnn.CreateProcessInstance(ProcessName);
                            }
                            catch (Exception exProcessCreation)
                            {
                                summaryExpcetion.AppendFormat("An error occurred trying to create a new instance of the process. {0}", exProcessCreation.ToString());
                                summaryExpcetion.AppendLine();
                                throw;
                            }

                            // When the caller sends serialized process data, its data and XML
                            // field values are applied first, and UpdateProcessInstance below then
                            // receives false as its last argument, so the encrypted copy inside
                            // the integration data is not applied as well.
                            if (k2ProcessXML != string.Empty)
                            {
                                //Use K2Process to set the initial values
                                procInst = ObjectModelHelper.UpdateProcInstanceDataAndXmlFields((new K2Process()).DeSerialize(k2ProcessXML), procInst);
                            }

                            // Only when k2ProcessXML is empty does this copy the process data
                            // decrypted from the InstantiationData node of K2IntegrationDataXml
                            // onto the instance; its failures are logged, not thrown.
                            UpdateProcessInstance(procInst, K2IntegrationDataXml, (k2ProcessXML == string.Empty));
                            // Puts the content of the ProcessObjectXML element into
                            // "WFIProcessField"; any failure there is swallowed by
                            // SetContentField.
                            SetContentField(procInst, ProcessObjectXml);

                            // Splits MetaDataDetail into the user mapping and the item mapping.
                            // When its root is Fields rather than MetaDataMapping, both calls
                            // return the whole string, so the same mapping is applied twice below.
                            mdUser = GetMetaDataValue(MetaDataDetail, true);
                            mdARS = GetMetaDataValue(MetaDataDetail, false);

                            // User mapping first, item mapping second; where both target the same
                            // field, the item mapping's value is the one that remains.
                            ApplyMetaDataMapping(procInst, mdUser);
                            ApplyMetaDataMapping(procInst, mdARS);

                            // The folio is resolved after the mappings, so folio patterns that
                            // read data or XML fields see the mapped values.
                            procInst.Folio = GetFolio(procInst, Folio, EventLogAssist.workflowIntegrationSource);

                            // Set after the content and mapping steps, so this raw string is the
                            // final value of "SPIntegrationData" even if a mapping wrote to that
                            // field.
                            procInst.XmlFields["SPIntegrationData"].Value = K2IntegrationDataXml;
                            try
                            {
                                cnn.StartProcessInstance(procInst, false);
                            }
                            catch (Exception exStartInstance)
                            {
                                summaryExpcetion.AppendFormat("An error occurred trying to start a instance of the process. {0}", exStartInstance.ToString());
                                summaryExpcetion.AppendLine();
                                throw;
                            }

                            // Read only after a successful start, so procInstId stays 0 unless
                            // some pass completes.
                            procInstId = procInst.ID;
                        }
                        catch (Exception ex)
                        {
                            connFailed = true;
                            // When the strategy declines, the summary of all attempts replaces the
                            // original exception; the outer finally then closes whichever
                            // connection is still held.
                            if (!shouldRetry(ex))
                            {
                                throw new ApplicationException(summaryExpcetion.ToString());
                            }
                            // Closed before the next pass so every pass opens a fresh connection.
                            if (cnn != null)
                            {
                                cnn.Close();
                                cnn = null;
                            }
                        }
                    } while (connFailed);

                    // Reached only after a successful pass; it ends the user switch on the
                    // connection before the finally closes it.
                    cnn.RevertUser();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                    
                }
            });
            // Assigned inside the delegate; the closure carries the value out once
            // RunWithElevatedIdentity returns.
            return procInstId;
        }

        /// <summary>
        /// Searches worklist items owned by the current user or by others that carry the given
        /// serial number on the "ASP" platform, and returns the first whose allocated user equals
        /// k2Worklist.AllocatedUser ignoring case, or null when none matches or the worklist is
        /// null.
        /// </summary>
        private static WorklistItem GetWorkListItem(K2Worklist k2Worklist, Connection cnn)
        {
            SourceCode.Workflow.Client.WorklistCriteria wlCriteria = new SourceCode.Workflow.Client.WorklistCriteria();
            // Together the three filters read as (owner is Me OR owner is Other) AND serial equals
            // the given number, so shared items allocated to other users are included.
            wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.And, SourceCode.Workflow.Client.WCField.WorklistItemOwner, SourceCode.Workflow.Client.WCWorklistItemOwner.Me.ToString(), SourceCode.Workflow.Client.WCCompare.Equal, 0);
            wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, SourceCode.Workflow.Client.WCField.WorklistItemOwner, SourceCode.Workflow.Client.WCWorklistItemOwner.Other.ToString(), SourceCode.Workflow.Client.WCCompare.Equal, 0);
            wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.And, SourceCode.Workflow.Client.WCField.SerialNumber, SourceCode.Workflow.Client.WCCompare.Equal, k2Worklist.SerialNumber);
            wlCriteria.Platform = "ASP";
            SourceCode.Workflow.Client.Worklist wlList = cnn.OpenWorklist(wlCriteria);
            if (wlList != null)
            {
                foreach (SourceCode.Workflow.Client.WorklistItem WLI in wlList)
                {
                    if (WLI.AllocatedUser.ToString().ToLower().Equals(k2Worklist.AllocatedUser.ToString().ToLower()))
                    {
                        return WLI;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Actions a worklist item as ClientUserLogon. The item comes either from TaskDataXml,
        /// which holds an encrypted serialized worklist item and an optional managed user, or from
        /// SerialNr; the method then optionally updates the integration data and appends comments
        /// before executing either the flagged actions from the task data or the single
        /// ActionResult. Failures are logged as warnings and rethrown, and the connection is closed
        /// on every path.
        /// </summary>
        public static void ActionWFIntegrationWLI(string K2Server, string SerialNr, string ActionResult, String K2IntegrationDataXml, bool FinishItem, string TaskDataXml, string CommentsXML, string ClientUserLogon)
        {
            SourceCode.Workflow.Client.Connection cnn = new Connection();
            SourceCode.Workflow.Client.WorklistItem WLI = null;
            var _k2ImpersonationHelper = new K2SPImpersonation();

            // Both are parsed before the elevated delegate. An empty TaskDataXml makes LoadXml
            // throw inside GetWorklistItem, which returns null, and GetManagedUser returns empty,
            // so that case reaches the serial-number branches below.
            K2Worklist k2WorklistItem = GetWorklistItem(TaskDataXml);
            string managedUser = GetManagedUser(TaskDataXml);

            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    try
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2Server;
                        cnn.Open(cSetup);

                        Common.ImpersonateUserIfRequired(ref cnn, ref ClientUserLogon);

                        // Check for K2 Worklist item (if provided)
                        if (TaskDataXml != string.Empty)
                        {
                            // Task data present: an empty Platform defaults to "ASP", the platform
                            // every other lookup here uses. If decryption failed, k2WorklistItem
                            // is null and this access throws, which the catch logs and rethrows.
                            if (k2WorklistItem.Platform == string.Empty)
                            {
                                k2WorklistItem.Platform = @"ASP";
                            }

                            // Without a managed user the shared item is opened under its allocated
                            // user's name; with one, the first argument is empty and the managed
                            // user's name is passed instead.
                            if (string.IsNullOrEmpty(managedUser))
                            {
                                WLI = cnn.OpenSharedWorklistItem(k2WorklistItem.AllocatedUser, string.Empty, k2WorklistItem.SerialNumber);
                            }
                            else
                            {
                                WLI = cnn.OpenSharedWorklistItem(string.Empty, managedUser, k2WorklistItem.SerialNumber);
                            }

                            // Copies the task data's state onto the opened item; the returned item
                            // is the one used for fields, comments and actions below.
                            WLI = ObjectModelHelper.CopyWorklistItem(k2WorklistItem, WLI);
                        }
                        else if (k2WorklistItem == null)
                        {
                            // No task data and no parsed item: the item is opened by serial number
                            // directly as the impersonated user.
                            WLI = cnn.OpenWorklistItem(SerialNr, "ASP");
                        }
                        else
                        {
                            // A parsed item without a task data string opens a shared item only
                            // when AllocatedUser is non-empty, passing ClientUserLogon or the
                            // managed user; otherwise it falls back to the serial number.
                            if (k2WorklistItem.AllocatedUser != null)
                            {
                                if (k2WorklistItem.AllocatedUser != string.Empty)
                                {
                                    if (string.IsNullOrEmpty(managedUser))
                                    {
                                        WLI = cnn.OpenSharedWorklistItem(k2WorklistItem.AllocatedUser, ClientUserLogon, k2WorklistItem.SerialNumber);
                                    }
                                    else
                                    {
                                        WLI = cnn.OpenSharedWorklistItem(string.Empty, managedUser, k2WorklistItem.SerialNumber);
                                    }
                                }
                                else
                                {
                                    WLI = cnn.OpenWorklistItem(SerialNr, "ASP");
                                }
                            }
                            else
                            {
                                WLI = cnn.OpenWorklistItem(SerialNr, "ASP");
                            }
                        }

                        // An empty string leaves "SPIntegrationData" unchanged.
                        if (K2IntegrationDataXml != String.Empty)
                        {
                            WLI.ProcessInstance.XmlFields["SPIntegrationData"].Value = K2IntegrationDataXml;
                        }

                        //Collect comments
                        if (WLI.ProcessInstance.XmlFields["SPComments"] != null)
                        {
                            // Comments are added only when the process defines "SPComments" and
                            // the caller sent some: the collector parses the current value, adds
                            // CommentsXML under the current event instance's name, and the rebuilt
                            // XML is written back.
                            if (CommentsXML != string.Empty)
                            {
                                CommentsCollector comColl = new CommentsCollector(WLI.ProcessInstance.XmlFields["SPComments"].Value);
                                comColl.Add(WLI.EventInstance.Name, CommentsXML);
                                WLI.ProcessInstance.XmlFields["SPComments"].Value = comColl.CommentsXML;
                            }
                        }

                        // With task data, each action flagged Execute runs with its own
                        // ExecuteSync setting, but only when FinishItem is true; with FinishItem
                        // false no action is executed.
                        if (TaskDataXml != string.Empty)
                        {
                            foreach (K2Action k2Action in k2WorklistItem.Actions)
                            {
                                if (k2Action.Execute)
                                {
                                    if (FinishItem)
                                    {
                                        // The name from the task data selects the action in the
                                        // live item's collection.
                                        WLI.Actions[k2Action.Name].Execute(k2Action.ExecuteSync);
                                    }
                                }

                            }
                        }
                        else
                        {
                            // Without task data, ActionResult names the one action to execute.
                            WLI.Actions[ActionResult].Execute();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged with the full exception text under the workflow integration event
                        // source, then rethrown to the caller.
                        string ErrMsg = "[SharePointServiceFunctions:ActionWFIntegrationWLI], Problem on FinishWFIntegrationWLI" + ex.ToString();
                        EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, ErrMsg);
                        throw;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Closes on every path; cnn is created before the delegate, so it is never
                    // null here.
                    cnn.Close();                    
                }
            });
           
        }

        /// <summary>
        /// Sets the thread-static managed user for the duration of the five-argument call, which
        /// adds it to the worklist criteria, and clears it afterwards even on failure.
        /// </summary>
        public static System.Collections.ArrayList GetWorkListSharedUsers(string K2Server, string LoggedInUser, string SharedUser, String ManagedUser, string Serial, String MetaData)
        {
            _managedUser = ManagedUser;
            try
            {
                return GetWorkListSharedUsers(K2Server, LoggedInUser, SharedUser, Serial, MetaData);
            }
            finally
            {
                _managedUser = string.Empty;
            }
        }

        /// <summary>
        /// Lists worklist items with the given serial that the logged-in user can see, as
        /// serialized K2Worklist strings, and carries out any per-item request found in MetaData.
        /// Each pass opens a connection, switches it to LoggedInUser, opens the filtered worklist
        /// and closes the connection in finally; a failing pass is retried while the strategy
        /// allows, after which the summary is logged as an error and thrown.
        /// </summary>
        public static System.Collections.ArrayList GetWorkListSharedUsers(string K2Server, string LoggedInUser, string SharedUser, string Serial, String MetaData)
        {
            // Same fixed-interval settings as StartWFIntegrationProcess: 10000 ms interval, retry
            // count 10.
            var shouldRetry = new FixedIntervalStrategy
            {
                Interval = TimeSpan.FromMilliseconds(10000),
                RetryCount = 10
            }.GetShouldRetry();

            bool connFailed;
            StringBuilder summaryExpcetion = new StringBuilder();

            SourceCode.Workflow.Client.Connection cnn = null;
            var _k2ImpersonationHelper = new K2SPImpersonation();
            String ErrorMsg, EnvErrMsg = ErrorMsg = string.Empty;
            // Filled inside the delegate and returned after it; the list holds serialized strings,
            // not item objects.
            System.Collections.ArrayList WLI_List = new System.Collections.ArrayList();

            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                do
                {
                    try
                    {
                        connFailed = false;
                        try
                        {
                            summaryExpcetion.AppendLine("Connection attempt: ");
                            cnn = new Client.Connection();
                            ConnectionSetup cSetup = new ConnectionSetup();
                            cSetup.ConnectionString = K2Server;
                            cnn.Open(cSetup);
                        }
                        catch (Exception exConnectionFailure)
                        {
                            summaryExpcetion.AppendFormat("GetWorkListSharedUsers: An error occurred connecting with K2 Server - {0}", exConnectionFailure.ToString());
                            summaryExpcetion.AppendLine();
                            throw;
                        }

                        try
                        {
                            Common.ImpersonateUserIfRequired(ref cnn, ref LoggedInUser);
                        }
                        catch (Exception exUserImpersonation)
                        {
                            summaryExpcetion.AppendFormat("GetWorkListSharedUsers: An error occurred impersonating the user  - {0}", exUserImpersonation.ToString());
                            summaryExpcetion.AppendLine();
                            throw;
                        }

                        SourceCode.Workflow.Client.WorklistCriteria wlCriteria = new SourceCode.Workflow.Client.WorklistCriteria();

                        wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.And, SourceCode.Workflow.Client.WCField.WorklistItemOwner, SourceCode.Workflow.Client.WCWorklistItemOwner.Me.ToString(), SourceCode.Workflow.Client.WCCompare.Equal, 0);
                        wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, SourceCode.Workflow.Client.WCField.WorklistItemOwner, SourceCode.Workflow.Client.WCWorklistItemOwner.Other.ToString(), SourceCode.Workflow.Client.WCCompare.Equal, 0);
                        // Same criteria as GetWorkListItem: (Me OR Other) AND serial.
                        wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.And, SourceCode.Workflow.Client.WCField.SerialNumber, SourceCode.Workflow.Client.WCCompare.Equal, Serial);
                        wlCriteria.Platform = "ASP";
                        // Reads the thread-static value set by the six-argument overload; when the
                        // five-argument overload is called directly, it is empty or null and no
                        // filter is added.
                        if (!string.IsNullOrEmpty(_managedUser))
                        {
                            wlCriteria.ManagedUser = _managedUser;
                        }

                        SourceCode.Workflow.Client.Worklist wlList = null;
                        try
                        {
                            wlList = cnn.OpenWorklist(wlCriteria);
                        }
                        catch (Exception exOpenWorklist)
                        {
                            summaryExpcetion.AppendFormat("GetWorkListSharedUsers: An error occurred opening worklist  - {0}", exOpenWorklist.ToString());
                            summaryExpcetion.AppendLine();
                            throw;
                        }

                        if (wlList != null)
                        {
                            foreach (SourceCode.Workflow.Client.WorklistItem WLI in wlList)
                            {
                                SourceCode.Workflow.RuntimeServices.Objects.K2Worklist k2WLI = new SourceCode.Workflow.RuntimeServices.Objects.K2Worklist();

                                // Copies the live item into a serializable K2Worklist; the
                                // returned object replaces the empty one created above.
                                k2WLI = ObjectModelHelper.CopyWorklistItem(WLI, k2WLI);

                                // Runs after the copy, so if it opens the item, the serialized
                                // copy still holds the state read before opening.
                                ProcessMetaDataRequest(WLI, MetaData, LoggedInUser, SharedUser, Serial);

                                // One serialized string per item; for example, two matching items
                                // give a list of two XML strings in worklist order.
                                WLI_List.Add(k2WLI.Serialize());
                            }
                        }
                        connFailed = false;
                    }
                    catch (Exception ex)
                    {
                        connFailed = true;
                        if (!shouldRetry(ex))
                        {
                            EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, summaryExpcetion.ToString());
                            // The thrown message is the whole summary; the original exception is
                            // not attached as an inner exception.
                            throw new Exception(summaryExpcetion.ToString());
                        }
                    }
                    finally
                    {
                        // Closed after every pass, successful or not, so neither the next pass nor
                        // the return holds an open connection.
                        if (cnn != null)
                        {
                            cnn.Close();
                            cnn = null;
                        }
                    }
                } while (connFailed);
            });
            return WLI_List;
        }

        private static void ProcessMetaDataRequest(WorklistItem WorklistItem, string MetaData, string LoggedInUser, string SharedUser, string Serial)
        {
            string ErrMsg = "";

            // Runs before the try, so a null MetaData or SharedUser throws to the caller's retry
            // handling instead of being logged here.
            MetaData = MetaData.ToLower().Trim();
            SharedUser = SharedUser.ToLower().Trim();
            try
            {
                //Check if there is any data in the MetaData then return if not.
                if (MetaData.Trim().Equals(string.Empty))
                {
                    return;
                }

                // A substring test, so any MetaData text containing "open" triggers this.
                if (MetaData.Contains("open") && WorklistItem.AllocatedUser.ToLower().Trim().Equals(SharedUser))
                {
                    WorklistItem.Open();
                }
            }
            catch (Exception ex)
            {
                ErrMsg = "[SharePointServiceFunctions:ProcessMetaDataRequest], Problem on client event :" + ex.ToString();
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, ErrMsg);
            }
        }

        /// <summary>
        /// Returns the text of TaskData/ManagedUser, or empty when the input is null or empty or
        /// lacks that element. The path is relative to the document, so the root element must be
        /// TaskData; malformed XML throws from LoadXml.
        /// </summary>
        private static string GetManagedUser(string xmlTaskData)
        {
            if (string.IsNullOrEmpty(xmlTaskData))
            {
                return string.Empty;
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing; the
            // other parsers in this class set it the same way.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlTaskData);
            if (xmlDoc.SelectSingleNode("TaskData/ManagedUser") == null)
            {
                return string.Empty;
            }
            else
            {
                return xmlDoc.SelectSingleNode("TaskData/ManagedUser").InnerText;
            }
        }

        /// <summary>
        /// Turns task data into a K2Worklist: the inner XML of TaskData/WorklistItem is decrypted
        /// with SecureQueryString.decrypt and then deserialized. Any failure along the way,
        /// including empty or malformed input or a missing element, returns null.
        /// </summary>
        private static K2Worklist GetWorklistItem(string xmlSerialize)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlSerialize);
                string xmlInnerData = xmlDoc.SelectSingleNode("TaskData/WorklistItem").InnerXml.ToString();
                string xmlInnerData2 = (new SecureQueryString()).decrypt(xmlInnerData);

                return (new K2Worklist()).DeSerialize(xmlInnerData2);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Executes defaultAction on the worklist item SerialNr as ClientUserLogon, passing true to
        /// Execute. A connection failure only sets ErrorMsg; the following steps still run on that
        /// connection, and whatever they throw is logged as a warning and rethrown.
        /// </summary>
        public static void FinishWFIntegrationWLI(string K2Server, string SerialNr, String PlatForm, String defaultAction, String ClientUserLogon)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            var _k2ImpersonationHelper = new K2SPImpersonation();
            String ErrorMsg, EnvErrMsg = ErrorMsg = string.Empty;

            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    SourceCode.Workflow.Client.WorklistItem WLI;
                    try
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2Server;
                        cnn.Open(cSetup);
                    }
                    catch (Exception exConnectionFailure)
                    {
                        ErrorMsg = exConnectionFailure.Message;
                    }

                    Common.ImpersonateUserIfRequired(ref cnn, ref ClientUserLogon);

                    // An empty platform defaults to "ASP".
                    if (PlatForm == string.Empty)
                    {
                        PlatForm = "ASP";
                    }

                    WLI = cnn.OpenWorklistItem(SerialNr, PlatForm);
                    WLI.Actions[defaultAction].Execute(true);
                }
                catch (Exception ex)
                {
                    ErrorMsg = "";
                    ErrorMsg = "[SharePointServiceFunctions:FinishWFIntegrationWLI], Problem on FinishWFIntegrationWLI :" + ex.ToString();
                    EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, ErrorMsg);
                    throw;
                }
                finally
                {
                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                }
            });
        }
        
        /// <summary>
        /// Convenience overload with an empty user name, so it always takes the non-elevated path.
        /// </summary>
        public static void StartSPEventProcess(string k2ServerName, string processName, string eventDetailXML, string folio, string metadatadetail, string sourceType)
        {
            StartSPEventProcess(k2ServerName, processName, eventDetailXML, folio, metadatadetail, sourceType, string.Empty);
        }
        /// <summary>
        /// Chooses how to start an event-driven process: an empty UserName starts it under the
        /// current identity with no user switch, while any other name runs inside the elevated
        /// delegate and switches the connection to that user. A null UserName throws at the Equals
        /// call.
        /// </summary>
        public static void StartSPEventProcess(string k2ServerName, string processName, string eventDetailXML, string folio, string metadatadetail, string sourceType, string UserName)
        {
            if (UserName.Equals(string.Empty))
            {
                StartNonElevatedSPEventProcess(k2ServerName, processName, eventDetailXML, folio, metadatadetail, sourceType, UserName);
            }
            else
            {
                StartElevatedSPEventProcess(k2ServerName, processName, eventDetailXML, folio, metadatadetail, sourceType, UserName);
            }
        }
        /// <summary>
        /// Creates the instance, stores the raw event details in "EventDetails", optionally builds
        /// "SPEventsField" from them, applies the metadata mapping and the folio, then starts it.
        /// Exceptions from connecting, creating or starting reach the caller after the connection
        /// is closed.
        /// </summary>
        private static void StartNonElevatedSPEventProcess(string k2ServerName, string processName, string eventDetailXML, string folio, string metadatadetail, string sourceType, string UserName)
        {
            SourceCode.Workflow.Client.Connection cnn = new SourceCode.Workflow.Client.Connection();
            try
            {
                SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                cSetup.ConnectionString = k2ServerName;
                cnn.Open(cSetup);

                SourceCode.Workflow.Client.ProcessInstance procInst = cnn.CreateProcessInstance(processName);
                procInst.XmlFields["EventDetails"].Value = eventDetailXML;

                // An empty sourceType skips the "SPEventsField" update; a failure while building
                // it is logged as a warning and the process still starts.
                if (sourceType != string.Empty)
                {
                    try
                    {
                        procInst.XmlFields["SPEventsField"].Value = UpdateProcessField(procInst.XmlFields["SPEventsField"].MetaData, eventDetailXML, sourceType);
                    }
                    catch (Exception ex)
                    {
                        EventLogAssist.WriteWarningToLog(EventLogAssist.eventsIntegrationSource, "Error updating process field (" + sourceType + ")" + Environment.NewLine + ex.Message);
                    }
                }
                // metadatadetail goes straight to ApplyMetaDataMapping, without the user and item
                // split that StartWFIntegrationProcess does through GetMetaDataValue.
                ApplyMetaDataMapping(procInst, metadatadetail);

                // The folio is resolved after the mapping, so folio patterns see mapped field
                // values.
                procInst.Folio = GetFolio(procInst, folio, EventLogAssist.eventsIntegrationSource);

                cnn.StartProcessInstance(procInst, false);
            }
            finally
            {
                if (cnn != null)
                {
                    cnn.Close();
                }
            }
        }

        /// <summary>
        /// Same sequence as StartNonElevatedSPEventProcess, but inside the elevated delegate and
        /// with the connection switched to UserName right after opening, so the instance is created
        /// and started as that user.
        /// </summary>
        private static void StartElevatedSPEventProcess(string k2ServerName, string processName, string eventDetailXML, string folio, string metadatadetail, string sourceType, string UserName)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                    cSetup.ConnectionString = k2ServerName;
                    cnn.Open(cSetup);
                    Common.ImpersonateUserIfRequired(ref cnn, ref UserName);
                    SourceCode.Workflow.Client.ProcessInstance procInst = cnn.CreateProcessInstance(processName);
                    procInst.XmlFields["EventDetails"].Value = eventDetailXML;

                    if (sourceType != string.Empty)
                    {
                        try
                        {
                            procInst.XmlFields["SPEventsField"].Value = UpdateProcessField(procInst.XmlFields["SPEventsField"].MetaData, eventDetailXML, sourceType);
                        }
                        catch (Exception ex)
                        {
                            EventLogAssist.WriteWarningToLog(EventLogAssist.eventsIntegrationSource, "Error updating process field (" + sourceType + ")" + Environment.NewLine + ex.Message);
                        }
                    }
                    ApplyMetaDataMapping(procInst, metadatadetail);

                    procInst.Folio = GetFolio(procInst, folio, EventLogAssist.eventsIntegrationSource);

                    cnn.StartProcessInstance(procInst, false);
                }
                finally
                {
                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                }
            });
        }

        /// <summary>
        /// Gets K2 comments for a given serial number
        /// </summary>
        public static string GetK2ProcessComments(string k2ServerName, string serialNr, string userName)
        {
            // Set before delegating so the two-argument overload switches the connection to this
            // user in claims mode; cleared in finally.
            _claimUserName = userName;
            try
            {
                return GetK2ProcessComments(k2ServerName, serialNr);
            }
            finally
            {
                _claimUserName = string.Empty;
            }
        }
    
        /// <summary>
        /// Returns the "SPComments" XML of a worklist item wrapped in
        /// &lt;K2&gt;...&lt;Error/&gt;&lt;/K2&gt;, reporting failures inside Error instead of
        /// throwing. Identity handling matches GetK2Actions: Windows impersonation of the HTTP
        /// request's user, or a switch to the claim user when the three-argument overload set one.
        /// </summary>
        public static string GetK2ProcessComments(string K2ServerName, string serialNr)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();

            string EnvErrMsg = string.Empty;
            string retValue = string.Empty;
            WorklistItem wli = null;
            WindowsIdentity K2Environment = null;
            WindowsImpersonationContext wic = null;

            if (!Common.IsClaims)
            {
                K2Environment = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
            }

            try
            {
                try
                {
                    if (!Common.IsClaims)
                    {
                        wic = K2Environment.Impersonate();
                    }

                    // A server string containing ':' is cut at the first colon, so "srv01:1234"
                    // becomes "srv01", and is opened with the string overload; any other string
                    // goes through ConnectionSetup as a connection string.
                    if (K2ServerName.Contains(":"))
                    {
                        K2ServerName = K2ServerName.Split(':')[0];
                        cnn.Open(K2ServerName);
                    }
                    else
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2ServerName;

                        cnn.Open(cSetup);
                    }

                    if (Common.IsClaims && !string.IsNullOrEmpty(_claimUserName))
                    {
                        Common.ImpersonateUserIfRequired(ref cnn, ref _claimUserName);
                    }
                }
                catch (Exception ex)
                {
                    EnvErrMsg = ex.Message;
                }

                try
                {
                    // A serial that contains '_' and is not "TEST" opens the worklist item
                    // directly; GetK2CommentsString later reads "SPComments" again from wli.
                    if (serialNr != "TEST" && serialNr.Contains("_"))//It cannot be TEST and should have ProcessID_ProcessInstID
                    {
                        wli = cnn.OpenWorklistItem(serialNr, "ASP");
                        String commentsXML = wli.ProcessInstance.XmlFields["SPComments"].Value;
                    }
                    else
                    {
                        // For "TEST" the split gives one part, so EnvErrMsg becomes "TEST" and
                        // GetK2CommentsString emits sample comments; a serial such as "123"
                        // without '_' likewise becomes the error text.
                        string[] serialNrarr = serialNr.Split('_');
                        if (serialNrarr.Length == 2)
                        {
                            ProcessInstance piDestination = cnn.OpenProcessInstance(int.Parse(serialNrarr.GetValue(0).ToString()));
                            String commentsXML = piDestination.XmlFields["SPComments"].Value;
                        }
                        else
                        {
                            EnvErrMsg = serialNr;
                        }
                    }
                }
                catch (Exception exI)
                {
                    // A lookup failure replaces any connection error message, so only the last
                    // failure is reported.
                    EnvErrMsg = exI.Message;
                }

                // wli is passed even on failure; GetK2CommentsString reads it only when the
                // message is empty.
                retValue = GetK2CommentsString(wli, EnvErrMsg);
            }
            finally
            {
                if (cnn != null)
                {
                    cnn.Close();
                }

                if (!Common.IsClaims)
                {
                    // Undo runs only in Windows mode, matching the Impersonate call above.
                    wic.Undo();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Wraps comments as &lt;K2&gt;comments&lt;Error/&gt;&lt;/K2&gt;. With an empty errorMsg it
        /// parses the "SPComments" value of wli's process instance and appends the root element's
        /// OuterXml, which leaves out any XML declaration. "TEST" yields a fixed FormComments
        /// sample with two events and three empty comments, and any other message yields
        /// &lt;FormComments /&gt; followed by the message in Error.
        /// </summary>
        public static string GetK2CommentsString(WorklistItem wli, string errorMsg)
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("<K2>");
            
            if (errorMsg == String.Empty)
            {
                //SPComments

                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                // Parsing and re-emitting the field means malformed comment XML throws here,
                // outside the caller's inner try blocks.
                xDoc.LoadXml(wli.ProcessInstance.XmlFields["SPComments"].Value);

                strBuilder.Append(xDoc.DocumentElement.OuterXml);  

                strBuilder.Append("<Error />");
            }
            else if (errorMsg == "TEST")
            {
                strBuilder.Append("<FormComments>");
                strBuilder.Append("<Comments EventName='TestEvent1'>");

                strBuilder.Append("<Comment>");
                strBuilder.Append("<Name />");
                strBuilder.Append("<DisplayName />");
                strBuilder.Append("<DateTime />");
                strBuilder.Append("<Body />");
                strBuilder.Append("<Action />");
                strBuilder.Append("</Comment>");

                strBuilder.Append("<Comment>");
                strBuilder.Append("<Name />");
                strBuilder.Append("<DisplayName />");
                strBuilder.Append("<DateTime />");
                strBuilder.Append("<Body />");
                strBuilder.Append("<Action />");
                strBuilder.Append("</Comment>");

                strBuilder.Append("</Comments>");

                strBuilder.Append("<Comments EventName='TestEvent2'>");

                strBuilder.Append("<Comment>");
                strBuilder.Append("<Name />");
                strBuilder.Append("<DisplayName />");
                strBuilder.Append("<DateTime />");
                strBuilder.Append("<Body />");
                strBuilder.Append("<Action />");
                strBuilder.Append("</Comment>");


                strBuilder.Append("</Comments>");
                strBuilder.Append("</FormComments>");
                strBuilder.Append("<Error />");
            }
            else
            {
                strBuilder.Append("<FormComments />");
                strBuilder.Append("<Error>" + errorMsg + "</Error>");
            }

            strBuilder.Append("</K2>");

            return strBuilder.ToString();
        }

        /// <summary>
        /// Formats a new instance of ProcessName, which is not started here, as the Process reply
        /// of GetK2ProcessDataString, running as the HTTP request's Windows user. "DUMMY" returns
        /// the test layout, and failures are reported in the reply's Error element.
        /// </summary>
        public static string GetProcessData(string K2ServerName, string ProcessName)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            ProcessInstance procInst = null;
            WindowsIdentity K2Environment = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
            WindowsImpersonationContext wic = null;

            string retValue = String.Empty;
            string EnvErrMsg = String.Empty;

            try
            {
                try
                {
                    wic = K2Environment.Impersonate();
                    // Same ':' handling as GetK2ProcessComments: the part before the first colon
                    // is opened with the string overload.
                    if (K2ServerName.Contains(":"))
                    {
                        K2ServerName = K2ServerName.Split(':')[0];
                        cnn.Open(K2ServerName);
                    }
                    else
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2ServerName;
                        
                        cnn.Open(cSetup);
                    }
                }
                catch (Exception ex)
                {
                    EnvErrMsg = ex.Message;
                }

                try
                {
                    // "DUMMY" is a sentinel copied into the error text, which
                    // GetK2ProcessDataString turns into TestData values.
                    if (ProcessName != "DUMMY")
                    {
                        procInst = cnn.CreateProcessInstance(ProcessName);
                    }
                    else
                    {
                        EnvErrMsg = ProcessName;
                    }
                }
                catch (Exception exI)
                {
                    EnvErrMsg = exI.Message;
                }

                retValue = GetK2ProcessDataString(procInst, EnvErrMsg);
            }
            finally
            {
                cnn.Close();
                // Undo is unconditional here because this method always impersonates.
                wic.Undo();
            }
            return retValue;
        }
     
        /// <summary>
        /// Creates an instance of K2WorkFlowName as ClientUserLogon inside the elevated delegate
        /// only to read its initial data and XML fields through GetK2ProcessDataString. Formatting
        /// failures give an empty string, while connection, user switch or creation failures reach
        /// the caller; the finally reverts the connection's user before closing.
        /// </summary>
        public static string GetK2ProcessData(string K2ServerName, string K2WorkFlowName, String ClientUserLogon)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            var _k2ImpersonationHelper = new K2SPImpersonation();
            ProcessInstance procInst = null;

            string retValue = "";
            string errorMsg = "";

            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    if (K2ServerName.Contains(":"))
                    {
                        K2ServerName = K2ServerName.Split(':')[0];
                        cnn.Open(K2ServerName);
                    }
                    else
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2ServerName;
                        cnn.Open(cSetup);
                    }
                    Common.ImpersonateUserIfRequired(ref cnn, ref ClientUserLogon);
                    // The instance is created but never started, so the reply shows the process's
                    // default field values.
                    procInst = cnn.CreateProcessInstance(K2WorkFlowName);

                    try
                    {
                        retValue = GetK2ProcessDataString(procInst, errorMsg);
                    }
                    catch
                    {
                        // An empty string, not an error reply, is the result when formatting
                        // fails.
                        retValue = "";
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    cnn.RevertUser();
                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                }
            });
            return retValue;
        }

        /// <summary>
        /// Same as the three-argument overload, but reads the process instance behind worklist item
        /// SerialNr opened on "ASP", so the reply shows that running instance's current values.
        /// </summary>
        public static string GetK2ProcessData(string K2ServerName, string K2WorkFlowName, string SerialNr, String ClientUserLogon)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            var _k2ImpersonationHelper = new K2SPImpersonation();
            ProcessInstance procInst = null;

            string retValue = "";
            string errorMsg = "";
            
            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    if (K2ServerName.Contains(":"))
                    {
                        K2ServerName = K2ServerName.Split(':')[0];
                        cnn.Open(K2ServerName);
                    }
                    else
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2ServerName;

                        cnn.Open(cSetup);
                    }

                    Common.ImpersonateUserIfRequired(ref cnn, ref ClientUserLogon);
                    
                    WorklistItem wli = cnn.OpenWorklistItem(SerialNr, "ASP");
                    procInst = wli.ProcessInstance;

                    try
                    {
                        retValue = GetK2ProcessDataString(procInst, errorMsg);
                    }
                    catch
                    {
                        retValue = "";
                    }
                }
                catch (Exception )
                {
                    throw;
                }
                finally
                {
                    cnn.RevertUser();

                    if (cnn != null)
                    {
                        cnn.Close();
                    }                    
                }
            });
            return retValue;
        }

        /// <summary>
        /// Round-trips a serialized K2Process: its FullName selects the process, a new instance
        /// supplies the current data and XML fields, these are copied into the object and it is
        /// serialized back. Failures after the user switch are logged and leave an empty result,
        /// while failures while connecting or switching are logged and rethrown.
        /// </summary>
        public static string GetK2Process(string K2ServerName, string UserName, string K2ProcessXml)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            var _k2ImpersonationHelper = new K2SPImpersonation();
            ProcessInstance procInst = null;
            K2Process k2Process = new K2Process();
            // Deserialized before the delegate, so malformed K2ProcessXml throws here before any
            // connection is made.
            k2Process = k2Process.DeSerialize(K2ProcessXml);

            string retValue = string.Empty;
            string errMessage = string.Empty;


            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    if (K2ServerName.Contains(":"))
                    {
                        K2ServerName = K2ServerName.Split(':')[0];
                        cnn.Open(K2ServerName);
                    }
                    else
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2ServerName;
                        cnn.Open(cSetup);
                    }

                    Common.ImpersonateUserIfRequired(ref cnn, ref UserName);

                    try
                    {
                        //Open process and copy data and xmlfields into new K2process object
                        procInst = cnn.CreateProcessInstance(k2Process.FullName);

                        //K2Process is destination this time
                        k2Process = ObjectModelHelper.CopyProcess(procInst, k2Process);
                        // The serialized object carries the instance's values in place of those
                        // the caller sent.
                        retValue = (k2Process).Serialize();
                    }
                    catch (Exception ex)
                    {
                        errMessage = "[SharePointServiceFunctions:GetK2Process], Error getting GetK2Process :" + ex.ToString();
                        EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, errMessage);
                    }
                }
                catch (Exception ex)
                {
                    errMessage = "[SharePointServiceFunctions:GetK2Process], Problem on GetK2Process :" + ex.ToString();
                    EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, errMessage);
                    // Rethrown with throw ex, so the caller sees the stack trace from this line
                    // rather than from the original failure.
                    throw ex;
                }
                finally
                {
                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                }
            });
            return retValue;
        }

        /// <summary>
        /// Returns GetK2ActivityData's reply for a worklist item, running as the HTTP request's
        /// Windows user; "DUMMY" gives the test layout and failures go into its Error element.
        /// </summary>
        public static string GetActivityData(string K2ServerName, string SerialNr)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            WorklistItem wli = null;
            WindowsIdentity K2Environment = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
            WindowsImpersonationContext wic = null;

            string retValue = String.Empty;
            string EnvErrMsg = String.Empty;

            try
            {
                try
                {
                    wic = K2Environment.Impersonate();
                    if (K2ServerName.Contains(":"))
                    {
                        K2ServerName = K2ServerName.Split(':')[0];
                        cnn.Open(K2ServerName);
                    }
                    else
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2ServerName;
                        cnn.Open(cSetup);
                    }
                }
                catch (Exception ex)
                {
                    EnvErrMsg = ex.Message;
                }

                try
                {
                    if (SerialNr != "DUMMY")
                    {
                        wli = cnn.OpenWorklistItem(SerialNr, "ASP");
                    }
                    else
                    {
                        EnvErrMsg = SerialNr;
                    }
                }
                catch (Exception exI)
                {
                    EnvErrMsg = exI.Message;
                }

                retValue = GetK2ActivityData(wli, EnvErrMsg);
            }
            finally
            {
                cnn.Close();
                wic.Undo();
            }

            return retValue;
        }

        /// <summary>
        /// Same reply as the other GetK2ProcessData overloads, but running as the HTTP request's
        /// Windows user and opening the item on the "SharePoint Task" platform instead of "ASP";
        /// "DUMMY" gives the test layout.
        /// </summary>
        public static string GetK2ProcessData(string K2ServerName, string SerialNr)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            var _k2ImpersonationHelper = new K2SPImpersonation();
            ProcessInstance procInst = null;

            WindowsIdentity K2Environment = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
            WindowsImpersonationContext wic = null;

            string retValue = String.Empty;
            string EnvErrMsg = String.Empty;

            try
            {
                try
                {
                    wic = K2Environment.Impersonate();
                    if (K2ServerName.Contains(":"))
                    {
                        K2ServerName = K2ServerName.Split(':')[0];
                        cnn.Open(K2ServerName);
                    }
                    else
                    {
                        SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                        cSetup.ConnectionString = K2ServerName;
                        cnn.Open(cSetup);
                    }
                }
                catch (Exception ex)
                {
                    EnvErrMsg = ex.Message;
                }


                try
                {
                    if (SerialNr != "DUMMY")
                    {
                        procInst = cnn.OpenWorklistItem(SerialNr, "SharePoint Task").ProcessInstance;
                    }
                    else
                    {
                        EnvErrMsg = SerialNr;
                    }
                }
                catch (Exception exI)
                {
                    EnvErrMsg = exI.Message;
                }

                retValue = GetK2ProcessDataString(procInst, EnvErrMsg);
            }
            finally
            {
                cnn.Close();
                wic.Undo();
            }

            return retValue;
        }
    
        /// <summary>
        /// Returns one XML field's value as ClientUserLogon: from a new instance of ProcessName
        /// when SerialNo is empty, otherwise from the process instance of that worklist item.
        /// Errors while connecting, creating or opening are only stored in errorMsg; if procInst is
        /// still null, the field read throws and the exception reaches the caller after the user is
        /// reverted and the connection closed.
        /// </summary>
        public static string GetProcessXmlField(string K2ServerName, string ProcessName, string SerialNo, string XmlFieldName, String ClientUserLogon)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            var _k2ImpersonationHelper = new K2SPImpersonation();
            ProcessInstance procInst = null;
            string retValue = "";
            string errorMsg = "";


            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    try
                    {
                        if (K2ServerName.Contains(":"))
                        {
                            K2ServerName = K2ServerName.Split(':')[0];
                            cnn.Open(K2ServerName);
                        }
                        else
                        {
                            SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                            cSetup.ConnectionString = K2ServerName;

                            cnn.Open(cSetup);
                        }                        
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ex.Message;
                    }

                    Common.ImpersonateUserIfRequired(ref cnn, ref ClientUserLogon);

                    // An empty serial means the default value from a new, unstarted instance; any
                    // other serial reads the live instance.
                    if (SerialNo == string.Empty)
                    {
                        try
                        {
                            procInst = cnn.CreateProcessInstance(ProcessName);
                        }
                        catch (Exception exInner)
                        {
                            errorMsg = exInner.Message;
                        }

                    }
                    else
                    {
                        try
                        {
                            SourceCode.Workflow.Client.WorklistItem wli = cnn.OpenWorklistItem(SerialNo, "ASP");
                            procInst = wli.ProcessInstance;
                        }
                        catch (Exception exInner)
                        {
                            errorMsg = exInner.Message;
                        }
                    }

                    // The value is converted with ToString before returning.
                    retValue = procInst.XmlFields[XmlFieldName].Value.ToString();
                }
                catch (Exception )
                {
                    throw;
                }
                finally
                {
                    cnn.RevertUser();

                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                }
            });
            return retValue;
            
        }

        /// <summary>
        /// Data field counterpart of GetProcessXmlField with the same choice of source; the value
        /// is returned through ToString.
        /// </summary>
        public static string GetProcessDataField(string K2ServerName, string ProcessName, string SerialNo, string DataFieldName, String ClientUserLogon)
        {
            SourceCode.Workflow.Client.Connection cnn = new Client.Connection();
            var _k2ImpersonationHelper = new K2SPImpersonation();
            ProcessInstance procInst = null;
            string retValue = "";
            string errorMsg = "";

            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    try
                    {
                        if (K2ServerName.Contains(":"))
                        {
                            K2ServerName = K2ServerName.Split(':')[0];
                            cnn.Open(K2ServerName);
                        }
                        else
                        {
                            SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
                            cSetup.ConnectionString = K2ServerName;
                            cnn.Open(cSetup);
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ex.Message;
                    }

                    Common.ImpersonateUserIfRequired(ref cnn, ref ClientUserLogon);

                    // Same choice as GetProcessXmlField: an empty serial reads a new instance,
                    // otherwise the worklist item's instance.
                    if (SerialNo == string.Empty)
                    {
                        try
                        {
                            procInst = cnn.CreateProcessInstance(ProcessName);
                        }
                        catch (Exception exInner)
                        {
                            errorMsg = exInner.Message;
                        }

                    }
                    else
                    {
                        try
                        {
                            SourceCode.Workflow.Client.WorklistItem wli = cnn.OpenWorklistItem(SerialNo, "ASP");
                            procInst = wli.ProcessInstance;
                        }
                        catch (Exception exInner)
                        {
                            errorMsg = exInner.Message;
                        }
                    }

                    retValue = procInst.DataFields[DataFieldName].Value.ToString();
                }
                catch (Exception )
                {
                    throw;
                }
                finally
                {
                    cnn.RevertUser();

                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                }
            });
            return retValue;
        }
     
        /// <summary>
        /// Reads Host from a keyword=value server string, so "Host=srv01;Port=1234" gives "srv01";
        /// a string that fails to parse or lacks Host is returned unchanged, so plain "srv01" gives
        /// "srv01".
        /// </summary>
        private static string GetServerName(string ServerString)
        {
            //Host
            try
            {
                DbConnectionStringBuilder cb = new DbConnectionStringBuilder();
                cb.ConnectionString = ServerString;
                return cb["Host"].ToString();
            }
            catch (Exception)
            {
                return ServerString;
            }
        }

        /// <summary>
        /// Reads Port the same way, so "Host=srv01;Port=1234" gives 1234; a missing, unparsable or
        /// non-numeric port returns the fixed default 5555.
        /// </summary>
        private static int GetServerPort(string ServerString)
        {
            try //Port
            {
                DbConnectionStringBuilder cb = new DbConnectionStringBuilder();
                cb.ConnectionString = ServerString;
                return int.Parse(cb["Port"].ToString());
            }
            catch (Exception)
            {
                return 5555;
            }
        }

        /// <summary>
        /// Uses the same string for both the client and the management connection.
        /// </summary>
        public static bool SetUserPermissions(List<string> Users, string AdminRights, string StartRights, string ViewRights, string ViewPartRights, string ServerEventRights, string K2WorkflowFullName, string K2ServerString)
        {
            return SetUserPermissions(Users, AdminRights, StartRights, ViewRights, ViewPartRights, ServerEventRights, K2WorkflowFullName, K2ServerString, K2ServerString);
        }

        /// <summary>
        /// Merges rights for the listed users into one process set's user permissions. It opens a
        /// client connection, used here only to normalize user names through
        /// Common.ReplaceOriginalIssuerWithSecurityLabel, and a management connection; finds the
        /// process set by full name ignoring case; reads its permissions, applies each user in turn
        /// and writes the result back. Returns true on success, logs and rethrows errors, and
        /// closes both connections in finally.
        /// </summary>
        public static bool SetUserPermissions(List<string> users, string adminRights, string startRights, string viewRights, string viewPartRights, string serverEventRights, string k2WorkflowFullName, string k2ServerName, string k2ManagmentServerName)
        {
            var _k2ImpersonationHelper = new K2SPImpersonation();
            SourceCode.Workflow.Client.ConnectionSetup cSetup = new SourceCode.Workflow.Client.ConnectionSetup();
            SourceCode.Workflow.Management.WorkflowManagementServer WFMServer = new WorkflowManagementServer();
            SourceCode.Workflow.Client.Connection cnn = new SourceCode.Workflow.Client.Connection();
            bool hasPermissionsSet = false;

            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    int procSetID = -1;

                    cSetup.ConnectionString = k2ServerName;
                    cnn.Open(cSetup);

                    WFMServer.CreateConnection();
                    
                    WFMServer.Connection.Open(k2ManagmentServerName);


                    if (WFMServer != null)
                    {
                        Permissions permissions = new Permissions();
                        // The first case-insensitive match wins; if none matches, procSetID stays
                        // -1 and that value is passed to the read and update calls.
                        foreach (ProcessSet procSet in WFMServer.GetProcSets())
                        {
                            if (string.Equals(procSet.FullName, k2WorkflowFullName.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                procSetID = procSet.ProcSetID;
                                break;
                            }
                        }



                        permissions = WFMServer.GetProcessUserPermissions(procSetID);

                        foreach (string user in users)
                        {
                            // Each call receives the collection returned by the previous one, so
                            // all users accumulate into one update.
                            permissions = ApplyPermissions(permissions, Common.ReplaceOriginalIssuerWithSecurityLabel(cnn, user), adminRights, startRights, viewRights, viewPartRights, serverEventRights, k2WorkflowFullName);
                        }

                        WFMServer.UpdateProcUserPermissions(procSetID, permissions);
                    }

                    // Set only after the update call returns.
                    hasPermissionsSet = true;
                }
                catch (Exception ex)
                {
                    string ErrMsg = "[SharePointServiceFunctions:SetUserPermissions], Error   :" + ex.ToString();
                    EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, ErrMsg);
                    throw;
                }
                finally
                {
                    cnn.RevertUser();
                    if (cnn != null)
                    {
                        cnn.Close();
                    }
                    // The management connection is closed only if it is still connected.
                    if (WFMServer != null && WFMServer.Connection.IsConnected)
                    {
                        WFMServer.Connection.Close();
                    }
                }
            });

            return hasPermissionsSet;
        }

        private static Permissions ApplyPermissions(Permissions Permissions, string User, string AdminRights, string StartRights, string ViewRights, string ViewPartRights, string ServerEventRights, string K2WorkflowFullName)
        {
            bool UserPresent = false;
            foreach (ProcSetPermissions userRights in Permissions)
            {
                string userExisting = userRights.UserName.ToLower();
                if (userExisting.IndexOf(':') != -1)
                {
                        userExisting = userExisting.Split(':')[1];
                }
                if (User.IndexOf(':') != -1)
                {
                        // User is reassigned here, so after the first existing entry it no longer
                        // carries its prefix; with an empty collection the loop never runs and the
                        // name keeps its prefix.
                        User = User.Split(':')[1];
                }
                if (userExisting == User.ToLower())
                {
                    UserPresent = true;
                    if (!string.IsNullOrEmpty(ViewRights))
                    {
                        userRights.View = bool.Parse(ViewRights);
                    }
                    if (!string.IsNullOrEmpty(ViewPartRights))
                    {
                        userRights.ViewPart = bool.Parse(ViewPartRights);
                    }
                    if (!string.IsNullOrEmpty(AdminRights))
                    {
                        userRights.Admin = bool.Parse(AdminRights);
                    }
                    if (!string.IsNullOrEmpty(StartRights))
                    {
                        userRights.Start = bool.Parse(StartRights);
                    }
                    if (!string.IsNullOrEmpty(ServerEventRights))
                    {
                        userRights.ServerEvent = bool.Parse(ServerEventRights);
                    }
                }
            }


            if (!UserPresent)
            {
                // A new entry gets the same flags from the same strings; flags left empty keep
                // ProcSetPermissions' defaults.
                ProcSetPermissions userRight = new ProcSetPermissions();
                if (!string.IsNullOrEmpty(ViewRights))
                {
                    userRight.View = bool.Parse(ViewRights);
                }
                if (!string.IsNullOrEmpty(ViewPartRights))
                {
                    userRight.ViewPart = bool.Parse(ViewPartRights);
                }
                if (!string.IsNullOrEmpty(AdminRights))
                {
                    userRight.Admin = bool.Parse(AdminRights);
                }
                if (!string.IsNullOrEmpty(StartRights))
                {
                    userRight.Start = bool.Parse(StartRights) ;
                }
                if (!string.IsNullOrEmpty(ServerEventRights))
                {
                    userRight.ServerEvent = bool.Parse(ServerEventRights);
                }

                userRight.UserName = User;
                // The short name is the part after the first backslash, so "Proj\Approval" gives
                // "Approval"; a full name without a backslash throws IndexOutOfRangeException.
                userRight.ProcessName = K2WorkflowFullName.Split('\\')[1];
                userRight.ProcessFullName = K2WorkflowFullName;

                Permissions.Add(userRight);
            }
            
            return Permissions;
        }

        public static SourceCode.Workflow.Management.ProcSetPermissions GetUserPermissions(string user, string k2WorkflowFullName, string k2ManagementServerConnectionString)
        {
            try
            {
                SourceCode.Workflow.Management.WorkflowManagementServer wfm = new SourceCode.Workflow.Management.WorkflowManagementServer();
                wfm.CreateConnection();
                wfm.Connection.Open(k2ManagementServerConnectionString);

                if (wfm != null)
                {
                    int procSetID = -1;
                    foreach (ProcessSet procSet in wfm.GetProcSets())
                    {
                        if (procSet.FullName.Equals(k2WorkflowFullName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            procSetID = procSet.ProcSetID;
                            break;
                        }
                    }

                    // -1 is the not-found marker set above; no process set's ID is expected to
                    // take it.
                    if (procSetID == -1)
                    {
                        throw new System.Exception("Could not find K2 process " + k2WorkflowFullName);
                    }

                    foreach (ProcSetPermissions permission in wfm.GetUserPermissions(user, true))
                    {
                        if (permission.ProcessFullName.Equals(k2WorkflowFullName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string thisUserName = permission.UserName.ToLower();
                            // When the requested name itself has a prefix, stored names are
                            // compared whole, prefix included.
                            if (!user.Contains(":") && thisUserName.IndexOf(':') != -1)
                            {
                                thisUserName = thisUserName.Split(':')[1];
                            }
                            if (thisUserName.Equals(user,System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                return permission;
                            }
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, "[SharePointServiceFunctions:GetUserPermissions], Error   :" + ex.ToString());
                throw ex;
            }

            return null;
        }

        /// <summary>
        /// Deletes one process instance through a management server obtained from
        /// K2PermissionsHelper, inside the elevated delegate, and returns true on success. A
        /// non-numeric ID throws FormatException, and every failure is logged as a warning and
        /// rethrown.
        /// </summary>
        public static bool DeleteProcessInstance(string ProcessInstanceID, string K2ServerName, int K2ServerPort)
        {
            bool retunValue = false;
            K2SPImpersonation.RunWithElevatedIdentity(delegate()
            {
                try
                {
                    K2PermissionsHelper accessHelper = new K2PermissionsHelper();
                    // The port passes through string and uint.Parse, so a negative value throws
                    // here.
                    WorkflowManagementServer WFMServer = (WorkflowManagementServer)accessHelper.GetWorkflowManagementServer(K2ServerName, uint.Parse(K2ServerPort.ToString()), true, true);
                    if (WFMServer != null)
                    {
                        int ProcessInstID = int.Parse(ProcessInstanceID);
                        WFMServer.DeleteProcessInstances(ProcessInstID, true);
                    }
                    retunValue = true;
                }
                catch (Exception ex)
                {
                    string ErrMsg = "[SharePointServiceFunctions:DeleteProcessInstance], Error   :" + ex.ToString();
                    EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, ErrMsg);
                    throw;
                }
            });
            return retunValue;
        }

        /// <summary>
        /// Sets the content of the ProcessObjectXML to the ProcessInstance value.
        /// </summary>
        private static void SetContentField(ProcessInstance procInst, string Xml)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(Xml);

                // foreach over an XmlNode enumerates its child nodes, and each child's OuterXml
                // overwrites the field, so the last child wins:
                // <ProcessObjectXML><A/><B/></ProcessObjectXML> leaves "<B />". A missing element
                // makes SelectSingleNode return null and the loop throw, which the empty catch
                // swallows along with malformed XML.
                foreach (XmlNode xProcessObjectXML in xDoc.SelectSingleNode("//ProcessObjectXML"))
                {
                    //XMLField "WFIProcessField" is set with ProcessObjectXML contents
                    procInst.XmlFields["WFIProcessField"].Value = xProcessObjectXML.OuterXml;
                }
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }

        /// <summary>
        /// Deserializes and sets SPData data and xmlfields
        /// </summary>
        private static void UpdateProcessInstance(ProcessInstance processInstance, string SPIntData, bool GetWFISerializedProcessData)
        {
            // The integration data holds XML text in SPData//InstantiationData; that text is
            // parsed a second time and, when requested, the inner XML of its
            // K2WorkflowIntegrationInstanceData//K2Process node is decrypted, deserialized and
            // copied onto the instance. Empty or missing pieces at any level end the method
            // silently, and parse or decrypt failures are logged as warnings.
            try
            {
                if (SPIntData != string.Empty)
                {
                    //Traverse the xml and get the SPData\InstantiationData value
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(SPIntData);
                    XmlNode xNode = xmlDoc.SelectSingleNode("//SPData//InstantiationData");

                    if (xNode != null)
                    {
                        // InnerText unescapes the node's content, so an escaped XML document
                        // stored there becomes parseable text.
                        string xmlInnerData = xNode.InnerText;
                        if (xmlInnerData != string.Empty)
                            {
                                XmlDocument xDoc = new XmlDocument();
                                xDoc.XmlResolver = null;
                                xDoc.LoadXml(xmlInnerData);
                                XmlNode xK2ProcessNode = xDoc.SelectSingleNode("//K2WorkflowIntegrationInstanceData//K2Process");
                                if (xK2ProcessNode != null)
                                {
                                    // The flag comes from StartWFIntegrationProcess and is true
                                    // only when the caller sent no separate process XML.
                                    if (GetWFISerializedProcessData && xK2ProcessNode.InnerXml!= string.Empty)
                                    {
                                        string xmlInnerData2 = (new SecureQueryString()).decrypt(xK2ProcessNode.InnerXml);
                                        // An empty decryption result leaves the instance
                                        // unchanged.
                                        if (xmlInnerData2 != string.Empty)
                                        {
                                            //No Folio in K2Process
                                            processInstance = ObjectModelHelper.CopyProcess((new K2Process()).DeSerialize(xmlInnerData2), processInstance);
                                        }
                                    }
                                }
                            }
                  
                    }
                }
            }
            catch (Exception ex)
            {
                string ErrMsg = "[SharePointIntegrationServices:SetWFIntegrationDataFields], " + ex.ToString();
                EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, ErrMsg);
            }
        }


        #region "Private Section"

        /// <summary>
        /// Splits a duration in minutes into days, hours and minutes by integer division: 1575
        /// gives days 1575/1440 = 1, hours (1575 - 1440)/60 = 2 and minutes 1575 - (1440 + 120) =
        /// 15.
        /// </summary>
        private static void GetExpectedDuration(int duration, out int days, out int hours, out int minutes)
        {
            days = duration / 1440;
            hours = (duration - (days * 1440)) / 60;
            minutes = duration - ((days * 1440) + (hours * 60));
        }

        /// <summary>
        /// Builds &lt;Process&gt; with header fields, a Duration split by GetExpectedDuration and
        /// an Error element, followed by DataFields and XmlFields. errorMsg chooses the header:
        /// empty reads procInst, "DUMMY" writes TestData everywhere, and any other text writes
        /// Error everywhere plus the message. The field sections are written in every case and
        /// become empty elements when procInst is null or has no fields.
        /// </summary>
        private static string GetK2ProcessDataString(SourceCode.Workflow.Client.ProcessInstance procInst, string errorMsg)
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("<Process>");

            if (errorMsg == String.Empty)
            {
                int days = 0;
                int hours = 0;
                int minutes = 0;

                // ExpectedDuration is treated as minutes, per the 1440 and 60 divisors in
                // GetExpectedDuration.
                GetExpectedDuration(procInst.ExpectedDuration, out days, out hours, out minutes);

                strBuilder.Append("<FullName>" + procInst.FullName + "</FullName>");
                strBuilder.Append("<Priority>" + procInst.Priority.ToString() + "</Priority>");
                strBuilder.Append("<Status>" + procInst.Status1.ToString() + "</Status>");
                // The folio goes through SecurityElement.Escape, so characters such as & and <
                // become entities.
                strBuilder.Append("<Folio>" + System.Security.SecurityElement.Escape(procInst.Folio) + "</Folio>");
                strBuilder.Append("<StartDate>" + procInst.StartDate.ToString() + "</StartDate>");
                // Originator is always written empty on the success path.
                strBuilder.Append("<Originator></Originator>");
                strBuilder.Append("<Duration>");
                strBuilder.Append("<Days>" + days.ToString() + "</Days>");
                strBuilder.Append("<Hours>" + hours.ToString() + "</Hours>");
                strBuilder.Append("<Minutes>" + minutes.ToString() + "</Minutes>");
                strBuilder.Append("</Duration>");
                strBuilder.Append("<Error />");

            }
            else if (errorMsg == "DUMMY")
            {
                strBuilder.Append("<FullName>TestData</FullName>");
                strBuilder.Append("<Priority>TestData</Priority>");
                strBuilder.Append("<Status>TestData</Status>");
                strBuilder.Append("<Folio>TestData</Folio>");
                strBuilder.Append("<StartDate>TestData</StartDate>");
                strBuilder.Append("<Originator>TestData</Originator>");
                strBuilder.Append("<Duration>");
                strBuilder.Append("<Days>TestData</Days>");
                strBuilder.Append("<Hours>TestData</Hours>");
                strBuilder.Append("<Minutes>TestData</Minutes>");
                strBuilder.Append("</Duration>");
                strBuilder.Append("<Error />");
            }
            else
            {
                strBuilder.Append("<FullName>Error</FullName>");
                strBuilder.Append("<Priority>Error</Priority>");
                strBuilder.Append("<Status>Error</Status>");
                strBuilder.Append("<Folio>Error</Folio>");
                strBuilder.Append("<StartDate>Error</StartDate>");
                strBuilder.Append("<Originator>Error</Originator>");
                strBuilder.Append("<Duration>");
                strBuilder.Append("<Days>Error</Days>");
                strBuilder.Append("<Hours>Error</Hours>");
                strBuilder.Append("<Minutes>Error</Minutes>");
                strBuilder.Append("</Duration>");

                strBuilder.Append("<Error>" + errorMsg + "</Error>");
            }

            //Data Fields
            if (procInst == null || procInst.DataFields.Count == 0)
            {
                // The self-closing form is used for both a null instance and an instance with no
                // data fields.
                strBuilder.Append("<DataFields/>");
            }
            else
            {
                strBuilder.Append("<DataFields>");
                foreach (SourceCode.Workflow.Client.DataField dataField in procInst.DataFields)
                {
                    strBuilder.Append("<DataField>");
                    strBuilder.Append("<Name>" + dataField.Name + "</Name>");

                    // Each value is converted with ToString and passed through
                    // EncryptionDecryption.encode before insertion.
                    strBuilder.Append("<Value>" + EncryptionDecryption.encode(dataField.Value.ToString()) + "</Value>");

                    strBuilder.Append("</DataField>");
                }
                strBuilder.Append("</DataFields>");
            }

            //XML Fields
            if (procInst == null || procInst.XmlFields.Count == 0)
            {
                strBuilder.Append("<XmlFields/>");
            }
            else
            {
                strBuilder.Append("<XmlFields>");
                foreach (SourceCode.Workflow.Client.XmlField xmlField in procInst.XmlFields)
                {
                    strBuilder.Append("<XmlField>");
                    strBuilder.Append("<Name>" + xmlField.Name + "</Name>");

                    strBuilder.Append("<Value>" + EncryptionDecryption.encode(xmlField.Value.ToString()) + "</Value>");

                    strBuilder.Append("</XmlField>");
                }
                strBuilder.Append("</XmlFields>");

            }
            strBuilder.Append("</Process>");
            return strBuilder.ToString();
        }

        /// <summary>
        /// Activity counterpart of GetK2ProcessDataString: the name comes from the event instance;
        /// priority, start date and expected duration from the activity instance destination;
        /// status from the item itself. It uses the same empty, "DUMMY" or error choice and writes
        /// no field sections.
        /// </summary>
        private static string GetK2ActivityData(SourceCode.Workflow.Client.WorklistItem wli, string errorMsg)
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("<Process>");
            if (errorMsg == String.Empty)
            {
                int days = 0;
                int hours = 0;
                int minutes = 0;

                GetExpectedDuration(wli.ActivityInstanceDestination.ExpectedDuration, out days, out hours, out minutes);

                strBuilder.Append("<Name>" + wli.EventInstance.Name + "</Name>");
                strBuilder.Append("<Priority>" + wli.ActivityInstanceDestination.Priority.ToString() + "</Priority>");
                strBuilder.Append("<Status>" + wli.Status.ToString() + "</Status>");
                strBuilder.Append("<StartDate>" + wli.ActivityInstanceDestination.StartDate.ToString() + "</StartDate>");
                strBuilder.Append("<Duration>");
                strBuilder.Append("<Days>" + days.ToString() + "</Days>");
                strBuilder.Append("<Hours>" + hours.ToString() + "</Hours>");
                strBuilder.Append("<Minutes>" + minutes.ToString() + "</Minutes>");
                strBuilder.Append("</Duration>");
                strBuilder.Append("<Error />");
            }
            else if (errorMsg == "DUMMY")
            {
                strBuilder.Append("<Name>TestData</Name>");
                strBuilder.Append("<Priority>TestData</Priority>");
                strBuilder.Append("<Status>TestData</Status>");
                strBuilder.Append("<StartDate>TestData</StartDate>");
                strBuilder.Append("<Duration>");
                strBuilder.Append("<Days>TestData</Days>");
                strBuilder.Append("<Hours>TestData</Hours>");
                strBuilder.Append("<Minutes>TestData</Minutes>");
                strBuilder.Append("</Duration>");
                strBuilder.Append("<Error />");
            }
            else
            {
                strBuilder.Append("<Name>Error</Name>");
                strBuilder.Append("<Priority>Error</Priority>");
                strBuilder.Append("<Status>Error</Status>");
                strBuilder.Append("<StartDate>Error</StartDate>");
                strBuilder.Append("<Duration>");
                strBuilder.Append("<Days>Error</Days>");
                strBuilder.Append("<Hours>Error</Hours>");
                strBuilder.Append("<Minutes>Error</Minutes>");
                strBuilder.Append("</Duration>");

                strBuilder.Append("<Error>" + errorMsg + "</Error>");
            }
            strBuilder.Append("</Process>");

            return strBuilder.ToString();
        }

        /// <summary>
        /// Builds the "SPEventsField" value from procXml and the event details: ID is always "1";
        /// SiteURL, ListRelativeURL, the optional Folder, ListItem and ListItemFullURL fill
        /// SiteURL, ListURL, FolderURL, Item and URL; Source stays empty. Type becomes ListItem for
        /// "genericlist" and DocumentItem for "documentlibrary" in any case, and stays empty for
        /// anything else. A missing required node throws, which the callers log as a warning.
        /// </summary>
        private static string UpdateProcessField(string processFieldXML, string eventDetailXML, string sourceType)
        {
            XmlDocument procXMLDoc = new XmlDocument();
            XmlDocument eventDetailsDoc = new XmlDocument();
            eventDetailsDoc.XmlResolver = null;

            procXMLDoc.LoadXml(procXml);
            eventDetailsDoc.LoadXml(eventDetailXML);

            procXMLDoc.SelectSingleNode("Items/Item").Attributes["ID"].InnerText = "1";
            procXMLDoc.SelectSingleNode("//SiteURL").InnerText = eventDetailsDoc.SelectSingleNode("//SiteURL").InnerText;
            procXMLDoc.SelectSingleNode("//ListURL").InnerText = eventDetailsDoc.SelectSingleNode("//ListRelativeURL").InnerText;
            // Folder is optional; without it FolderURL stays an empty element.
            if (eventDetailsDoc.SelectSingleNode("//Folder") != null)
            {
                procXMLDoc.SelectSingleNode("//FolderURL").InnerText = eventDetailsDoc.SelectSingleNode("//Folder").InnerText;
            }
            if (sourceType.ToLower() == "genericlist")
            {
                procXMLDoc.SelectSingleNode("Items").Attributes["Type"].InnerText = ItemTypes.ListItem.ToString();
            }
            else if (sourceType.ToLower() == "documentlibrary")
            {
                procXMLDoc.SelectSingleNode("Items").Attributes["Type"].InnerText = ItemTypes.DocumentItem.ToString();
            }
            // "Items/Item/Item" addresses the nested Item element of the template, not the outer
            // Item that carries the ID.
            procXMLDoc.SelectSingleNode("Items/Item/Item").InnerText = eventDetailsDoc.SelectSingleNode("//ListItem").InnerText;
            string url = eventDetailsDoc.SelectSingleNode("//ListItemFullURL").InnerText;
            procXMLDoc.SelectSingleNode("Items/Item/URL").InnerText = url;
            return procXMLDoc.OuterXml;
        }

        /// <summary>
        /// Applies a Fields mapping to the instance. Each child of the first Fields element whose
        /// Name, Value, ValueFieldType and ValueFieldName are all non-empty is applied: type "XML"
        /// writes Value at ValueFieldXPath inside the XML field ValueFieldName, which must already
        /// hold a value, and type "Data" writes Value into the data field ValueFieldName. Returns
        /// false only for null or empty MetaData; any exception stops the remaining nodes, is
        /// logged at info level, and the method still returns true.
        /// </summary>
        private static bool ApplyMetaDataMapping(ProcessInstance procInst, String MetaData)
        {
            try
            {
                if (string.IsNullOrEmpty(MetaData)) { return false; }
                string valueFieldName = string.Empty;
                string fieldName = string.Empty;
                string valueFieldName2 = string.Empty;
                string valueFieldType = string.Empty;
                string valueField2xPath = string.Empty;

                //InnerXML
                XmlDocument xXmlDocIn = new XmlDocument();
                xXmlDocIn.XmlResolver = null;
                xXmlDocIn.LoadXml(MetaData);

                // //Fields finds the first Fields element anywhere in the document; without one,
                // ChildNodes is read on null and the catch logs it.
                foreach (XmlNode xNode in xXmlDocIn.SelectSingleNode("//Fields").ChildNodes)
                {
                    // Reset per node so a value from the previous node cannot carry over into one
                    // that lacks the element.
                    valueFieldName = string.Empty;
                    valueFieldType = string.Empty;
                    fieldName = string.Empty;
                    valueFieldName2 = string.Empty;

                    //Get the K2 Field Name From the List
                    if (xNode.SelectSingleNode("Name") != null)
                    {
                        fieldName = xNode.SelectSingleNode("Name").InnerText;
                    }

                    //Get the Value Field Name to fetch values from SP List
                    if (xNode.SelectSingleNode("Value") != null)
                    {
                        valueFieldName2 = xNode.SelectSingleNode("Value").InnerText;
                    }

                    //Get the ValueFieldType Processinstance to fetch values from SP List
                    if (xNode.SelectSingleNode("ValueFieldType") != null)
                    {
                        valueFieldType = xNode.SelectSingleNode("ValueFieldType").InnerText;
                    }

                    //Get the ValueFieldName Processinstance to fetch values from SP List
                    if (xNode.SelectSingleNode("ValueFieldName") != null)
                    {
                        valueFieldName = xNode.SelectSingleNode("ValueFieldName").InnerText;
                    }

                    //Get the valueField2xPath only if it is a XML field mapping.
                    if ((string.IsNullOrEmpty(fieldName) != true) & (string.IsNullOrEmpty(valueFieldName2) != true) & (string.IsNullOrEmpty(valueFieldName) != true) & (string.IsNullOrEmpty(valueFieldType) != true))
                    {
                        if (valueFieldType.Equals("XML"))
                        {
                            // ValueFieldXPath is read only for XML mappings; if it is missing, the
                            // null access throws and ends the whole mapping.
                            valueField2xPath = xNode.SelectSingleNode("ValueFieldXPath").InnerText;
                            
                            string ConfiXMLData = procInst.XmlFields[valueFieldName].Value;

                            // An empty XML field has no document for the XPath write, so this
                            // throws, stopping the loop, and the catch logs it.
                            if (ConfiXMLData == string.Empty)
                            {
                                throw new Exception("The XML field [" + valueFieldName + "] does not have an initial value");
                            }
                            //ProcessMetaData based on value from list item
                            ConfiXMLData = XmlHelper2.SetXmlValue(ConfiXMLData, valueField2xPath, valueFieldName2);
                            // The updated XML is written back as a whole string.
                            procInst.XmlFields[valueFieldName].Value = ConfiXMLData;
                        }

                        // For example, a node with Value 42, ValueFieldType Data and
                        // ValueFieldName Amount sets data field Amount to "42"; the type test is
                        // case-sensitive, so "data" is skipped.
                        if (valueFieldType.Equals("Data"))
                        {
                            #region "Update the Data Field"
                            //Process Data field mapping
                            procInst.DataFields[valueFieldName].Value = valueFieldName2;
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string ErrMsg = "[SharePointIntegrationServices:SetMetaDataField], " + ex.ToString();
                EventLogAssist.WriteInfoToLog(EventLogAssist.workflowIntegrationSource, ErrMsg);
            }
            return true;
        }

        /// <summary>
        /// Builds a folio from a '|'-separated pattern in which bracketed parts read fields and
        /// other parts are copied literally. "[DataField:Name]" appends a data field's value and
        /// "[XmlField:Name:XPath]" appends the InnerText at XPath in that XML field, adding nothing
        /// if that read fails. For example, "Req-|[DataField:Num]" with Num 42 gives "Req-42". An
        /// empty pattern returns empty; other failures log a resource message naming the process at
        /// info level and return what was built so far.
        /// </summary>
        private static string GetFolio(ProcessInstance procInst, string folio, string eventLogSource)
        {
            if (string.IsNullOrEmpty(folio))
            {
                return string.Empty;
            }

            string strFolio = string.Empty;

            try
            {
                // Pieces are joined with no separator; literal text between fields must be its own
                // piece, as in "A|[DataField:X]|B".
                foreach (string folioField in folio.Split('|'))
                {
                    //if a folio field
                    if (folioField.StartsWith("["))
                    {
                        //Get the source, field name, xpath
                        string[] arrfolioField = folioField.Replace("]", "").Replace("[", "").Split(':');
                        // Keywords are compared in lowercase, so "DataField" and "datafield" both
                        // match; a bracketed piece with any other keyword adds nothing.
                        if (arrfolioField.GetValue(0).ToString().ToLower() == "datafield")
                        {
                            strFolio = strFolio + procInst.DataFields[arrfolioField.GetValue(1).ToString()].Value;
                        }
                        else if (arrfolioField.GetValue(0).ToString().ToLower() == "xmlfield")
                        {
                            #region "XML Field"
                            try
                            {
                                XmlDocument xXmlDocTemp = new XmlDocument();
                                xXmlDocTemp.XmlResolver = null;
                                xXmlDocTemp.LoadXml(procInst.XmlFields[arrfolioField.GetValue(1).ToString()].Value);
                                // The XPath runs against the XML field's own document, so
                                // "/Root/Title" reads that field's Root/Title element.
                                strFolio = strFolio + xXmlDocTemp.SelectSingleNode(arrfolioField.GetValue(2).ToString()).InnerText;
                            }
                            catch
                            {
                                // no need to do anything
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // A piece not starting with '[' is copied as is, including any ']' it
                        // contains.
                        strFolio = strFolio + folioField;
                    }
                }
            }
            catch (Exception ex)
            {
                string ErrMsg = "[SharePointIntegrationServices:GetFolio], " + ex.ToString();
                EventLogAssist.WriteInfoToLog(eventLogSource, Resources.warningFolioNotSet.Replace("{0}", procInst.FullName));
            }

            if (strFolio == null) { return ""; }
            return strFolio;
        }

        /// <summary>
        /// Maps a context path such as "context/process/id" to the instance's value as text. The
        /// input is lowercased, so matching ignores case; the two originator paths and any unknown
        /// path return empty.
        /// </summary>
        private static string GetWorkflowContextValue(SourceCode.Workflow.Client.ProcessInstance procInst, string contextVal)
        {
            switch (contextVal.ToLower())
            {
                case "context/process/id":
                    return procInst.ID.ToString();
                case "context/process/name":
                    return procInst.Name.ToString();
                case "context/process/description":
                    return procInst.Description.ToString();
                case "context/process/guid":
                    return procInst.Guid.ToString();
                case "context/process/expectedduration":
                    return procInst.ExpectedDuration.ToString();
                case "context/process/folio":
                    return procInst.Folio.ToString();
                case "context/process/originatoremail":
                    return "";
                case "context/process/originatorname":
                    return "";
                case "context/process/priority":
                    return procInst.Priority.ToString();
                case "context/process/startdate":
                    return procInst.StartDate.ToString();
                default: return "";
            }
        }

        /// <summary>
        /// Picks the mapping XML for ApplyMetaDataMapping. A Fields root is returned whole for both
        /// flags; a MetaDataMapping root gives the inner text of UserMetaData when IsUserMetaData
        /// is true, otherwise that of SharePointItemMetaData; any other root, or null or empty
        /// input, gives empty. Malformed XML throws from LoadXml.
        /// </summary>
        public static String GetMetaDataValue(String MetaDataDetail, Boolean IsUserMetaData)
        {
            string MetaData = string.Empty;
            if (MetaDataDetail != null && MetaDataDetail != string.Empty)
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(MetaDataDetail);
                // The paths are relative to the document, so they match only the root element.
                if (doc.SelectSingleNode("Fields") != null)
                {
                    MetaData = MetaDataDetail;
                }
                else if (doc.SelectSingleNode("MetaDataMapping") != null)
                {
                    // Both values are read before the flag is checked, so both elements must exist
                    // even though only one is returned; a missing one throws on the null node.
                    string metaDat_User = doc.SelectSingleNode("MetaDataMapping//UserMetaData").InnerText;
                    string metaDat_ARS = doc.SelectSingleNode("MetaDataMapping//SharePointItemMetaData").InnerText;
                    if (IsUserMetaData)
                    {
                        MetaData = metaDat_User;
                    }
                    else
                    {
                        MetaData = metaDat_ARS;
                    }
                }
            }
            return MetaData;
        }

        #endregion
    }
}
