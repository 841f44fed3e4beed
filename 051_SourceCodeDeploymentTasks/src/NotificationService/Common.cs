/*
 * Publishes worklist-item notification settings to a server through the event-bus client
 * notification API during deployment. A caller sets ServerConnectionString and ResourceGroup,
 * through a constructor or the properties, and may set TaskLogging and TestingMode before calling
 * Publish. Publish opens one connection and parses each resource in the group as a service item.
 * It turns every notification item into a worklist item identifier and sends one update per
 * resource unless testing mode is on. Items that use a custom notification get an e-mail policy
 * mapping that GetPolicyMapping builds from their XML. Progress and a closing summary of added and
 * deleted counts go through WriteTaskMessage to the optional MSBuild logger.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Build.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Hosting.Client.BaseAPI;
using ClientAPINotification = SourceCode.EventBus.ClientAPI.Notification;
using ServiceItem = SourceCode.Workflow.Common.DeploymentDataObjects.NotificationService.ServiceItem;
using SourceCode.DeploymentTasks.Deployment.NotificationService;

namespace SourceCode.DeploymentTasks.NotificationService

{
    using EventBus = SourceCode.EventBus.Authoring;

    /// <summary>
    /// Common
    /// </summary>
    public class Common : IDisposable
    {
        #region Fields

        /// <summary>
        /// Set once Dispose() or the finalizer has run; Dispose() checks it, so a second call does
        /// nothing.
        /// </summary>
        private bool _isDisposed;
        private DeploymentResourceGroup _resourcegroup;
        private TaskLogger _tasklogging;
        /// <summary>
        /// Publish reads this and throws when it is null, empty or only whitespace.
        /// </summary>
        private string _serverConnectionString;
        /// <summary>
        /// When true, Publish still parses the resources and counts the items but sends no update
        /// to the server.
        /// </summary>
        private bool _testingmode;

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Common()
            : this(String.Empty, null)
        {
        }

        /// <summary>
        /// Common constructor.
        /// </summary>
        /// <param name="serverConnectionString">Specifies the connection string to the HostServerName.</param>
        public Common(string serverConnectionString)
            : this(serverConnectionString, null)
        {
        }

        /// <summary>
        /// Common constructor.
        /// </summary>
        /// <param name="serverConnectionString">Specifies the connection string to the HostServerName.</param>
        /// <param name="deploymentResourceGroup">Specifies the deployment resource group.</param>
        public Common(string serverConnectionString, DeploymentResourceGroup deploymentResourceGroup)
        {
            // The shorter constructors chain here. The default one leaves an empty connection
            // string and a null resource group, so both must be set before Publish or it throws.
            this.ServerConnectionString = serverConnectionString;
            this.TaskLogging = null;
            this.TestingMode = false;
            this.ResourceGroup = deploymentResourceGroup;
        }

        /// <summary>
        /// Destructor to ensure this class is always cleaned up.
        /// </summary>
        ~Common()
        {

            // Runs only if Dispose() was never called, because Dispose() suppresses finalization;
            // disposing is false on this path.
            this.Dispose(false);

            //if we get to this point make sure we don't do this again.
            _isDisposed = true;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Dispose()
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                //Already been disposed!
                return;
            }

            //Clean up the object.
            this.Dispose(true);

            //Suppress finalization since we have just cleaned up the object.
            GC.SuppressFinalize(this);

            //Mark this object so that it is aware that it has been disposed.
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose()
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //Clean up.
            _resourcegroup = null;
            // Dispose(bool) only drops references and ignores its flag, so it does the same work
            // from Dispose() and from the finalizer.
            _tasklogging = null;
            _serverConnectionString = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// IsDisposed
        /// </summary>
        public bool IsDisposed
        {
            // Other members do not check this flag. After Dispose the connection string is null,
            // so a later Publish throws the empty-connection-string exception.
            get { return _isDisposed; }
        }

        /// <summary>
        /// Specifies the deployment resource group.
        /// </summary>
        public DeploymentResourceGroup ResourceGroup
        {
            get { return _resourcegroup; }
            set { _resourcegroup = value; }
        }

        /// <summary>
        /// Task Logging - MSBuild Task
        /// </summary>
        public TaskLogger TaskLogging
        {
            get { return _tasklogging; }
            // When this is left null, WriteTaskMessage drops every message and Publish runs
            // without output.
            set { _tasklogging = value; }
        }

        /// <summary>
        /// Connection to the HostServerName.
        /// </summary>
        public string ServerConnectionString
        {
            get { return _serverConnectionString; }
            set { _serverConnectionString = value; }
        }

        /// <summary>
        /// Testing Mode - Actions not performed but task is processed.
        /// </summary>
        public bool TestingMode
        {
            get { return _testingmode; }
            set { _testingmode = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when every resource has been processed. Any failure is rethrown to the
        /// caller rather than returned as false, after the connection is closed and the summary is
        /// logged.
        /// </summary>
        public bool Publish()
        {
            bool _result = true;
            ClientAPINotification _notification = null;
            // These counters run across all resources in the group, not per resource, so the
            // summary covers the whole publish.
            int _notificationadd = 0;
            int _notificationsdelete = 0;

            // The Trim comparison catches whitespace-only strings such as "  ", which
            // IsNullOrEmpty lets through.
            if (String.IsNullOrEmpty(this.ServerConnectionString) || this.ServerConnectionString.Trim() == "")
            {
                throw new Exception(Resources.ConnectionStringEmpty);
            }
            
            // The builder is created before the try, so an unparsable connection string throws
            // without the closing log lines in finally.
            SCConnectionStringBuilder _scConnectionStringBuilder = new SCConnectionStringBuilder(this.ServerConnectionString);

            try
            {
                _notification = new ClientAPINotification();

                WriteTaskMessage("\t\t Server Connection: Try and Open " + _scConnectionStringBuilder.Host + ":" + _scConnectionStringBuilder.Port);
                // CreateConnection must run before Connection is used. Open then takes the string
                // as rebuilt by the builder, not the raw property value.
                _notification.CreateConnection();
                _notification.Connection.Open(_scConnectionStringBuilder.ConnectionString);
                WriteTaskMessage("\t\t Server Connection: Connected to " + _scConnectionStringBuilder.Host + ":" + _scConnectionStringBuilder.Port);

                WriteTaskMessage("\t\t Notification(s):");
                // ResourceGroup must be non-null here. An empty Resources collection just opens
                // and closes the connection and logs a zero summary.
                foreach (DeploymentResource _deploymentresource in this.ResourceGroup.Resources)
                {
                    // Each resource's Content is parsed as XML text for one service item. A parse
                    // failure aborts the whole publish through the catch below.
                    ServiceItem _serviceitem = ServiceItem.LoadFromXmlString(_deploymentresource.Content);

                    // A fresh list per resource means each server update carries only that
                    // resource's items.
                    List<EventBus.WorklistItemIdentifier> _itemidentifiers = new List<EventBus.WorklistItemIdentifier>();
                    foreach (SourceCode.Workflow.Common.DeploymentDataObjects.NotificationService.NotificationItem _notificationitem in _serviceitem.Notifications)
                    {
                        // The three branches cover every Notify/UseCustomNotification combination.
                        // Notify without custom sends the plain flag, Notify off sends false
                        // whatever the custom flag is, and Notify with custom sends a policy
                        // mapping instead of the flag.
                        if (_notificationitem.Notify && !_notificationitem.UseCustomNotification)
                        {
                            _itemidentifiers.Add(new EventBus.WorklistItemIdentifier(_notificationitem.ProcessServerFolderPath, _notificationitem.ProcessName, _notificationitem.ActivityName, _notificationitem.EventName, _notificationitem.Notify));
                        }
                        else if (!_notificationitem.Notify)
                        {
                            _itemidentifiers.Add(new EventBus.WorklistItemIdentifier(_notificationitem.ProcessServerFolderPath, _notificationitem.ProcessName, _notificationitem.ActivityName, _notificationitem.EventName, _notificationitem.Notify));
                        }
                        else if (_notificationitem.Notify && _notificationitem.UseCustomNotification)
                        {
                            // The mapping is built from the item's XML and then given the same
                            // connection string that was used to open the connection.
                            EventBus.PolicyMapping _policymapping = this.GetPolicyMapping(_notificationitem.PolicyMapping);
                            _policymapping.PolicyConnectionString = _scConnectionStringBuilder.ConnectionString;
                            _itemidentifiers.Add(new EventBus.WorklistItemIdentifier(_notificationitem.ProcessServerFolderPath, _notificationitem.ProcessName, _notificationitem.ActivityName, _notificationitem.EventName, _policymapping));
                        }

                        // Counting has its own rule: Notify on counts as added, Notify off with
                        // UseCustomNotification on also counts as added, and only items with both
                        // off count as deleted. For example, items (true,false), (false,true) and
                        // (false,false) give 2 added and 1 deleted.
                        if (_notificationitem.Notify)
                        {
                            _notificationadd = _notificationadd + 1;
                        }
                        else if (_notificationitem.UseCustomNotification)
                        {
                            _notificationadd = _notificationadd + 1;
                        }
                        else
                        {
                            _notificationsdelete = _notificationsdelete + 1;
                        }
                    }

                    // In testing mode the counts still grow, so the summary reports what would
                    // have been sent.
                    if (!this.TestingMode)
                    {
                        // A service item with no notifications yields an empty list, and the
                        // server call is skipped.
                        if (_itemidentifiers.Count > 0)
                        {
                            _notification.UpdateWorklistItemNotification(_itemidentifiers);
                        }
                        else
                        {
                            WriteTaskMessage("\t\t\t No Items. No updates done to the Worklist Item Notification.");
                        }
                    }
                    else
                    {
                        WriteTaskMessage("\t\t\t Running in Testing Mode. No updates done to the Worklist Item Notification.");
                    }
                }
            }
            catch
            {
                _result = false;
                // A bare throw keeps the original stack trace; the finally block below still runs
                // as the exception leaves the method.
                throw;
            }
            finally
            {
                WriteTaskMessage("\t\t Server Connection: Try and Close Any Open Connections to " + _scConnectionStringBuilder.Host + ":" + _scConnectionStringBuilder.Port);
                // Close is called only when the client exists and reports a live connection, so a
                // failure before Open skips it.
                if (_notification != null && _notification.Connection.IsConnected)
                {
                    _notification.Connection.Close();
                }
                _notification = null;
                WriteTaskMessage("\t\t Server Connection: Done Closing Any Open Connections to " + _scConnectionStringBuilder.Host + ":" + _scConnectionStringBuilder.Port);

                // The summary is logged on both success and failure, with counts up to the point
                // where processing stopped.
                WriteTaskMessage("\t\t");
                WriteTaskMessage("\t\t Summary:");
                WriteTaskMessage("\t\t\t Notifications Added to Worklist:   " + _notificationadd.ToString());
                WriteTaskMessage("\t\t\t Notifications Deleted to Worklist: " + _notificationsdelete.ToString());
            }
            // This line is reached only when no exception escaped, so the value here is true.
            return _result;
        }
        #endregion

        #region Private

        /// <summary>
        /// Write to Task Message Log
        /// </summary>
        /// <param name="message">Specifies the message to log.</param>
        private void WriteTaskMessage(string message)
        {
            // Messages without an explicit importance are logged as Normal.
            WriteTaskMessage(MessageImportance.Normal, message);
        }

        /// <summary>
        /// Write to Task Message Log
        /// </summary>
        /// <param name="messageimportance">Specifies the type of message to log - Information</param>
        /// <param name="message">Specifies the message to log.</param>
        private void WriteTaskMessage(MessageImportance messageimportance, string message)
        {
            // The null check makes logging optional; no logger means the message is discarded.
            if (this.TaskLogging != null)
            {
                this.TaskLogging.LogMessage(messageimportance, message);
            }
        }

        /// <summary>
        /// Gets the Policy Mapping from the XML.
        /// </summary>
        /// <param name="xml">Specifies the xml used to create the policy mapping.</param>
        private EventBus.PolicyMapping GetPolicyMapping(string xml)
        {
            EventBus.PolicyMapping _policymapping = null;
            EventBus.SourceField _sourcefield = new EventBus.SourceField();
            XmlDocument _xdoc = new XmlDocument();
            
            try
            {
                // Every mapping starts from the same "SendEmail" policy in "SystemPolicies"; the
                // numeric and server-address arguments are passed exactly as written.
                _policymapping = new SourceCode.EventBus.Authoring.PolicyMapping(0, "SendEmail", "SystemPolicies", 1, "SERVERADDRESS");
                // The recipient comes from the workflow context's event destinations, not from the
                // XML, so the "to" input exists even when xml is empty.
                _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                (
                    "System.String",          // Type.
                    false,                    // Is Array.
                    false,                    // Is Literal Value.
                    "To",                     // Source Field Name.
                    "SourceCode.Workflow.Design.WorkflowContextFieldPart",        // Part Type.
                    "WorkFlowItemContextEventDestinations"	                      // Value.	
                    ));
                _policymapping.InputMappings.Add(new EventBus.InputMapping(
                new EventBus.PolicyField("to", "System.String", false, true, true), 
                _sourcefield));

                // Null or empty xml returns a mapping whose only input is "to".
                if (!String.IsNullOrEmpty(xml))
                {
                    // Malformed XML makes LoadXml throw XmlException, which propagates into
                    // Publish and aborts it.
                    _xdoc.LoadXml(xml);
                    // Subject and Body are required. If either node is missing, SelectSingleNode
                    // returns null and reading InnerXml throws NullReferenceException. InnerXml
                    // keeps markup, so <Body><b>Hi</b></Body> yields "<b>Hi</b>". The // path
                    // matches a Notification element anywhere in the document.
                    _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                    (
                        "System.String",          // Type.
                        false,                    // Is Array.
                        false,                    // Is Literal Value.
                        _xdoc.SelectSingleNode("//Notification/Subject").InnerXml  // Value.	
                        ));
                    _policymapping.InputMappings.Add(new EventBus.InputMapping(
                    new EventBus.PolicyField("subject", "System.String", false, false, true), 
                    _sourcefield));

                    _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                    (
                        "System.String",          // Type.
                        false,                    // Is Array.
                        false,                    // Is Literal Value.
                        _xdoc.SelectSingleNode("//Notification/Body").InnerXml     // Value.	
                        ));
                    _policymapping.InputMappings.Add(new EventBus.InputMapping(
                    new EventBus.PolicyField("body", "System.String", false, false, true), 
                    _sourcefield));

                    // From, Cc, Bcc, HTML and Attachments are optional and are mapped only when
                    // their node exists.
                    if (_xdoc.SelectSingleNode("//Notification/From") != null)
                    {
                        _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                        (
                            "System.String",          // Type.
                            false,                    // Is Array.
                            false,                    // Is Literal Value.
                            _xdoc.SelectSingleNode("//Notification/From").InnerXml     // Value.	
                            ));
                        _policymapping.InputMappings.Add(new EventBus.InputMapping(
                        new EventBus.PolicyField("from", "System.String", false, false, true), 
                        _sourcefield));
                    }

                    if (_xdoc.SelectSingleNode("//Notification/Cc") != null)
                    {
                        _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                        (
                            "System.String",          // Type.
                            false,                    // Is Array.
                            false,                    // Is Literal Value.
                            _xdoc.SelectSingleNode("//Notification/Cc").InnerXml       // Value.	
                            ));
                        // cc, bcc and attachments differ from subject, body and from only in the
                        // last PolicyField flag, which is false for them.
                        _policymapping.InputMappings.Add(new EventBus.InputMapping(
                        new EventBus.PolicyField("cc", "System.String", false, false, false), 
                        _sourcefield));
                    }

                    if (_xdoc.SelectSingleNode("//Notification/Bcc") != null)
                    {
                        _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                        (
                            "System.String",          // Type.
                            false,                    // Is Array.
                            false,                    // Is Literal Value.
                            _xdoc.SelectSingleNode("//Notification/Bcc").InnerXml      // Value.	
                            ));
                        _policymapping.InputMappings.Add(new EventBus.InputMapping(
                        new EventBus.PolicyField("bcc", "System.String", false, false, false),
                        _sourcefield));
                    }

                    if (_xdoc.SelectSingleNode("//Notification/HTML") != null)
                    {
                        // Unlike the other inputs, isHtml is a literal value and reads InnerText,
                        // so any markup inside the node is dropped; <HTML>true</HTML> gives
                        // "true".
                        _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                        (
                            "System.String",          // Type.
                            false,                    // Is Array.
                            true,                     // Is Literal Value.
                            "true",                   // Source Field Name.
                            "SourceCode.EventBus.Mapping.ValueTypeDataProvider",        // Part Type.
                            _xdoc.SelectSingleNode("//Notification/HTML").InnerText    // Value.	
                            ));
                        _policymapping.InputMappings.Add(new EventBus.InputMapping(
                        new EventBus.PolicyField("isHtml", "System.String", false, true, true), 
                        _sourcefield));
                    }

                    if (_xdoc.SelectSingleNode("//Notification/Attachments") != null)
                    {
                        _sourcefield = new SourceCode.EventBus.Authoring.SourceField(new SourceCode.EventBus.Authoring.SourceFieldPart
                        (
                            "System.String",          // Type.
                            false,                    // Is Array.
                            false,                    // Is Literal Value.
                            _xdoc.SelectSingleNode("//Notification/Attachments").InnerXml   // Value.	
                            ));
                        _policymapping.InputMappings.Add(new EventBus.InputMapping(
                        new EventBus.PolicyField("attachments", "System.String", false, false, false),
                        _sourcefield));
                    }
                }
                // The return value is taken before finally runs, so nulling the locals there does
                // not affect the mapping the caller receives.
                return _policymapping;
            }
            finally
            {
                _sourcefield = null;
                _policymapping = null;
            }
        }

        #endregion
    }
}
