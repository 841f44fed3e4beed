/*
 * Handles each incoming message as a possible smart action. It classifies the message, opens the
 * matching worklist item under a recipient's identity, and hands the item to the imported smart
 * action listeners in metadata order. OnImportsSatisfied must run first: it builds the ordered
 * listener list, loads the reply templates from configuration, and reads server settings from the
 * database to build the workflow connection string. MessageReceived returns Continue only for
 * messages that Prepare marks invalid. Every other path commits the received message and returns
 * Halt, after an optional item-not-found, no-action or error reply.
 */
using SourceCode.ComponentModel;
using SourceCode.DebugLog;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus.Configuration;
using SourceCode.MessageBus.SmartActions.Properties;
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;

namespace SourceCode.MessageBus.SmartActions
{
    [MessageListenerExport(Priority = 100)]
    public class SmartActionListener : IMessageListener, IPartImportsSatisfiedNotification
    {
        private static readonly string FILTER_NAME = "SourceCode.MessageBus.SmartActions";
        private const int START_RECEIVED_MESSAGE = 62001;
        private const int BROKER_STOPPED_EVENT_SUBSCRIPTIONS = 62002;
        private const int ERROR_SENDING_MESSAGE_REPLY = 62003;
        private const int START_MESSAGE_SENDING = 62004;
        private const int FOR_USER_ITEM_NOT_FOUND = 62005;
        private const int WORKLIST_OPENED = 62006;
        /// <summary>
        /// Sorted with IMessageListenerMetadataComparer, so smart action listeners run in the
        /// comparer's order rather than import order; SortedList.Add throws if two metadata entries
        /// compare equal.
        /// </summary>
        private SortedList<IMessageListenerMetadata, ISmartActionListener> _listeners = new SortedList<IMessageListenerMetadata, ISmartActionListener>(IMessageListenerMetadataComparer.Instance);
        private string _self;
        [Import(typeof(CompositionContainer))]
        private CompositionContainer _container;
        [PrimaryMessageDestinationImport]
        private IMessageDestination _destination;
        [Import(typeof(ILoggingService))]
        private ILoggingService _logging;
        [Import(typeof(MessageParameterFormatter))]
        private MessageParameterFormatter _formatter;
        [Import("SourceCode.K2Server.Port", typeof(int))]
        private UInt32 _k2ServerPort;
        /// <summary>
        /// Built once in OnImportsSatisfied and parsed into a fresh ConnectionSetup for every
        /// message.
        /// </summary>
        private string _k2ServerConnectionString;
        [ImportMany(typeof(ISmartActionListener))]
        private IEnumerable<Lazy<ISmartActionListener, IMessageListenerMetadata>> _importedListeners;
        [Import(typeof(IServiceMarshalling))]
        private IServiceMarshalling _serviceMarshalling;
        /// <summary>
        /// Reply templates for the error, unhandled and item-not-found cases; each is sent only
        /// when its IsEnabled is true.
        /// </summary>
        private MessageConfigurationElement _errorElement;
        private MessageConfigurationElement _noActionElement;
        private MessageConfigurationElement _itemNotFound;

        public ContinuationAction MessageReceived(ListenerContext e)
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Start - MessageReceived.");

            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Start - GetExtendedInformation.");

            // The callback composes the extended information object against the container under
            // the global lock, which fills its discoverer imports and sets Self before Prepare
            // reads it.
            var extended = e.ReceivedInformation.Message.GetExtendedInformation<SmartActionExtendedInformation>(x => { lock (GlobalLock.Lock) { _container.ComposeParts(x); } });
            extended.Prepare();
            // The inverted information is taken before the validity check, and every reply below
            // passes it to ReplyTo.
            var replyExtended = extended.Invert();

            if (extended.IsValid)
            {
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "extended.IsValid == true.");
                WorklistItem worklistItem = null;
                _logging.Log<SmartActionListener>(START_RECEIVED_MESSAGE, e.ReceivedInformation.Message.Title);
                //Open the worklist item.
                var context = new SmartActionEventContext(e);
                // The message's first word becomes the default outcome, which event listeners can
                // read or replace.
                context.OutcomeParameter = e.FirstWord;
                context.ExtendedInformation = extended;
                context.ReplyExtendedInformation = replyExtended;

                // The caller's principal is saved so that the finally block can restore it after
                // the impersonation scope ends.
                var threadCurrentPrincipal = Thread.CurrentPrincipal;
                // Impersonating a zero token reverts the thread to the process identity while the
                // workflow connection is used; disposing the context restores the previous Windows
                // identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Keeps the managed principal in line with the reverted Windows identity.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    try
                    {
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Try 0 - new Connection.");
                        var con = new SourceCode.Workflow.Client.Connection();
                        var setup = new ConnectionSetup();
                        setup.ParseConnectionString(_k2ServerConnectionString);

                        // The connection is placed on the context before it opens, so listeners
                        // use this same connection, which the finally below closes.
                        context.WorkflowConnection = con;

                        try
                        {
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "con.Open.");
                            con.Open(setup);

                            string fqn = null;
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Start - Foreach 0.1. AlternateIdentities Count: {context.AlternateIdentities.Length}.");
                            // Each alternate identity that has an Fqn is tried in turn, and the
                            // loop stops at the first one whose item could be opened without a
                            // not-found error or a bad item status.
                            for (int i = 0; i < context.AlternateIdentities.Length; i++)
                            {
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Foreach 0.1 - AlternateIdentities: {(i + 1).ToString()}/{context.AlternateIdentities.Length.ToString()}");
                                if (context.AlternateIdentities[i].TryGetValue("Fqn", out fqn))
                                {
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Foreach 0.1 - fqn: {fqn}.", secure: true);

                                    // RevertUser before ImpersonateUser clears the previous
                                    // iteration's impersonation, so each attempt runs as exactly
                                    // one user.
                                    con.RevertUser();
                                    con.ImpersonateUser(fqn);
                                    //Open the worklist item to avoid "MTL already reserved" for shared shared destinations.
                                    try
                                    {
                                        // When a shared user was discovered, the item is opened on
                                        // that shared user's behalf instead of from the
                                        // impersonated user's own worklist.
                                        if (String.IsNullOrEmpty(extended.SharedUser))
                                        {
                                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Foreach 0.1 - try 2 - OpenWorklistItem: {extended.SerialNumber}.");
                                            worklistItem = con.OpenWorklistItem(extended.SerialNumber);
                                        }
                                        else
                                        {
                                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Foreach 0.1 - try 2 - OpenSharedWorklistItem: {extended.SerialNumber}, SharedUser: {extended.SharedUser}.");
                                            worklistItem = con.OpenSharedWorklistItem(extended.SharedUser, null, extended.SerialNumber);
                                        }

                                        //Check to see that the worklist item is valid for the user.
                                        if (worklistItem.Status != WorklistStatus.Available)
                                        {
                                            // A non-available item is still accepted when it is
                                            // Open and allocated to this fqn; any other status
                                            // records the reason and moves on to the next
                                            // identity.
                                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Foreach 0.1 - try 2 - Status not available.");
                                            if (worklistItem.Status != WorklistStatus.Open || worklistItem.AllocatedUser != fqn)
                                            {
                                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Foreach 0.1 - try 2 - Status not Open or AllocatedUser not {fqn}.");
                                                // The item status name is used as a resource key to
                                                // build a readable reason for the reply template.
                                                context.Exception = new Exception(String.Format(Resources.ItemNotAvailable, Resources.ResourceManager.GetString(worklistItem.Status.ToString())));
                                                worklistItem = null;
                                                continue;
                                            }
                                        }
                                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Foreach 0.1 - try 2 - ProcessInstance Status: { worklistItem.ProcessInstance.Status1.ToString()}.");
                                        //Check to see that the process is valid for the user.
                                        if (worklistItem.ProcessInstance.Status1 != ProcessInstance.Status.Running &&
                                            worklistItem.ProcessInstance.Status1 != ProcessInstance.Status.Active)
                                        {
                                            // A process that is not Running or Active records the
                                            // reason and clears the item, but the loop still
                                            // breaks below, so no later identity is tried.
                                            context.Exception = new Exception(Resources.ResourceManager.GetString("ProcessNotAvailable_" + worklistItem.ProcessInstance.Status1.ToString()));
                                            worklistItem = null;
                                        }
                                        //Worklist is okay, break the loop.
                                        break;
                                    }
                                    catch (ClientException ex)
                                    {
                                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Catch Try 2 - ClientException \nMessage:\n{ex.ToString()}.", LogTypeEnum.Error);
                                        //26030 - ClientException: Could not find serial number.
                                        //24411 - ClientException: Worklist item does not exist for serial number.
                                        if (ex.Message.StartsWith("26030 ") || ex.Message.StartsWith("24411 "))
                                        {
                                            // Not-found errors record the reason and let the loop
                                            // try the next identity; any other ClientException is
                                            // rethrown to the outer catch, which sends the error
                                            // reply.
                                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "ClientException ex 26030 or 24411.", LogTypeEnum.Error);
                                            worklistItem = null;
                                            context.Exception = new Exception(String.Format(Resources.ItemNotFoundError, extended.SerialNumber));
                                            _logging.Log<SmartActionListener>(FOR_USER_ITEM_NOT_FOUND, extended.SerialNumber, fqn);
                                        }
                                        else
                                            throw;
                                    }
                                    finally { DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "End - try 2."); }
                                }
                            }
                            //Could not open the worklist item for any user.
                            if (worklistItem == null)
                            {
                                // Reached when no identity had an Fqn, when every attempt failed,
                                // or when the process check cleared the item; context.Exception
                                // carries the last recorded reason, if any, for the template.
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "try 1 - worklist null.");
                                _logging.Log<SmartActionListener>(START_MESSAGE_SENDING, e.ReceivedInformation.Message.Title);

                                if (_itemNotFound.IsEnabled)
                                {
                                    MessageBodyReader reader = _formatter.Format(context, _itemNotFound);
                                    _destination.ReplyTo(e.ReceivedInformation.Message, reader, replyExtended);
                                }

                                // The message is committed even when the reply is disabled.
                                e.ReceivedInformation.Commit();
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "try 1 - Worklist null return Halt.");
                                return ContinuationAction.Halt;
                            }

                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Try 1 - Worklist opened.");
                            // fqn is the identity under which the item opened, because a non-null
                            // item after the loop means the loop broke right after that attempt.
                            _logging.Log<SmartActionListener>(WORKLIST_OPENED, worklistItem.EventInstance.Name, fqn);
                            context.WorklistItem = worklistItem;
                            //Invoke the event handlers.
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Start - Foreach 0.2. - Listeners Count: {_listeners.Values.Count}.");
                            foreach (var listener in _listeners.Values)
                            {
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Foreach 0.2 - _listeners.Values item: {listener.ToString()}.");
                                // Impersonation is reset before every listener, so a user change
                                // made by one listener does not carry over into the next.
                                con.RevertUser();
                                con.ImpersonateUser(fqn);
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Foreach 0.2 - Calling MessageReceived.");
                                ContinuationAction act = listener.MessageReceived(context);
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Foreach 0.2 - Done calling MessageReceived.");
                                // The first listener that returns Halt ends processing: the
                                // remaining listeners are skipped and no no-action reply is sent.
                                if (act == ContinuationAction.Halt)
                                {
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Foreach 0.2 - MessageReceived processed.");
                                    _logging.Log<SmartActionListener>(BROKER_STOPPED_EVENT_SUBSCRIPTIONS, e.ReceivedInformation.Message.Title, listener.GetType().Name);
                                    e.ReceivedInformation.Commit();
                                    return ContinuationAction.Halt;
                                }
                            }
                        }
                        finally
                        {
                            if (con != null)
                            {
                                // This finally runs before the no-action reply and before the
                                // outer catch, so the connection is already closed when any reply
                                // is formatted.
                                con.Close();
                                con.Dispose();
                            }
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "End - try 1.");
                        }


                        //Reply with no action.
                        if (_noActionElement.IsEnabled)
                        {
                            // Reached only when every listener returned Continue or no listener
                            // was imported.
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Try 0 - _noActionElement.IsEnabled.");
                            _logging.Log<SmartActionListener>(START_MESSAGE_SENDING, e.ReceivedInformation.Message.Title);
                            MessageBodyReader reader = _formatter.Format(context, _noActionElement);
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Try 0 - ReplyTo calling.");
                            _destination.ReplyTo(e.ReceivedInformation.Message, reader, replyExtended);
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Try 0 - ReplyTo done.");
                        }

                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Try 0 - MessageReceived Commit.");
                        e.ReceivedInformation.Commit();
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "End - MessageReceived.");
                        return ContinuationAction.Halt;

                    }
                    catch (Exception ex)
                    {
                        // Any failure while connecting, opening the item, or running a listener
                        // lands here, including a rethrown ClientException; the message is still
                        // committed and Halt returned.
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", $"Catch Try 0 - Exception \nMessage:\n{ex.ToString()}.", LogTypeEnum.Error);
                        _logging.Log<SmartActionListener>(ERROR_SENDING_MESSAGE_REPLY, ex, e.ReceivedInformation.Message.Title, ex.ToString());


                        if (_errorElement.IsEnabled)
                        {
                            // Exception is set on the context only for the error template, which
                            // the formatter reads from the context.
                            context.Exception = ex;
                            MessageBodyReader reader = _formatter.Format(context, _errorElement);
                            _destination.ReplyTo(e.ReceivedInformation.Message, reader, replyExtended);
                        }

                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Catch Try 0 - MessageReceived Exception Commit.");
                        e.ReceivedInformation.Commit();
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "Catch Try 0 - return halt.");
                        return ContinuationAction.Halt;
                    }
                    finally
                    {
                        // Restores the saved principal; a null saved principal leaves in place the
                        // process-identity principal set above.
                        if (threadCurrentPrincipal != null)
                            Thread.CurrentPrincipal = threadCurrentPrincipal;
                    }
                }
            }
            // Invalid messages, where Self was not a recipient or no serial number was found, pass
            // on with Continue and without a commit.
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "End - Prepare is Invalid.", LogTypeEnum.Error);
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "MessageReceived", "End - MessageReceived last.");
            return ContinuationAction.Continue;
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            // Clearing first stops a repeated import notification from adding keys that already
            // exist, which SortedList rejects.
            _listeners.Clear();

            foreach (var importedListener in _importedListeners)
                _listeners.Add(importedListener.Metadata, importedListener.Value);

            _self = MessageBusConfigurationSectionGroup.Instance.System.Self;

            _errorElement = MessageBusConfigurationSectionGroup.Instance.SmartActions.Messages.Error;
            _noActionElement = MessageBusConfigurationSectionGroup.Instance.SmartActions.Messages.Unhandled;
            _itemNotFound = MessageBusConfigurationSectionGroup.Instance.SmartActions.Messages.ItemNotFound;

            // Takes the first ConnectionString attribute under Setup/K2Server/Database in the
            // setup file beside the executing assemblies; XDocument.Load throws if that file
            // cannot be read.
            string connectionString = XDocument
                .Load(Path.Combine(_serviceMarshalling.GetConfigurationManagerContext().AssemblyExecutionPath, "K2Server.setup"))
                .Elements("Setup").Elements("K2Server").Elements("Database").Attributes("ConnectionString")
                .Select(x => x.Value)
                .FirstOrDefault();
            // Falls back to the HostServerDB entry of the application configuration when the setup
            // file has no such attribute.
            if (connectionString == null)
                connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString;
            string umData;
            using (var con = new SqlConnection(connectionString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    // Reads the single UMData server setting; if no row matches, ExecuteScalar
                    // returns null and so does umData.
                    cmd.CommandText = "SELECT TOP(1) [Value] FROM [Server].[ServerSetting] WHERE [Name] = N'UMData'";
                    umData = (string)cmd.ExecuteScalar();
                }
            }


            // The stored value is parsed as a connection string, and only its Port is replaced
            // with the imported port before the result is kept for every message's
            // ConnectionSetup.
            var builder = new SCConnectionStringBuilder(umData);
            builder.Port = _k2ServerPort;

            _k2ServerConnectionString = builder.ConnectionString;

        }
    }
}
