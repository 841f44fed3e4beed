/*
 * Serves an InfoPath form's submit and query calls against a workflow server. Submitted form XML
 * is parsed, connection and task settings are read from it, and the form is then stored in a new
 * process instance or written to an existing worklist item before one of its actions runs. Each
 * public entry point impersonates the caller's Windows identity unless Common.IsClaims is set. It
 * then calls an Initialize overload that fills the instance fields and runs a worker that reads
 * them, so Initialize must always come first. Task actions come back as an XML list, and
 * SmartObject calls go to InfoPathHelper.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Xml;
using SourceCode.Workflow.Client;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.Workflow.Common;
using Action = SourceCode.Workflow.Client.Action;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    using Xml = SourceCode.Workflow.Common.XmlHelper;

    /// <summary>
    /// Functions that can be used from within the InfoPath form to manage processes and worklist items.
    /// </summary>
    public class InfoPathFunctions : IDisposable
    {
        #region Consts

        private const string SHARED_USER = "SHARED";

        /// <summary>
        /// When the third pipe-separated part of a serial number equals this value, the second part
        /// is passed as the second argument of OpenSharedWorklistItem instead of the first.
        /// </summary>
        private const string MANAGED_USER = "MANAGED";

        #endregion

        #region Fields

        /// <summary>
        /// Flag that checks if the data is submitted by the InfoPath form as a string or as a <see cref="XmlDocument"/>. The default value is <see cref="false"/>.
        /// </summary>
        private bool _submitAsString;

        /// <summary>
        /// Flag that indicates if the worklist item will be completed synchronously or asynchronously.
        /// </summary>
        private bool _submitAsync;

        /// <summary>
        /// Flag that indicates if a process instance will be started synchronously or asynchronously.
        /// </summary>
        private bool _startWorkflowAsync = true;

        /// <summary>
        /// The <see cref="XmlDocument"/> from the InfoPath form in a string format.
        /// </summary>
        private string _ipFormAsString = string.Empty;

        /// <summary>
        /// The K2 Server or Host Server name with the port, e.g. MyK2Server:5555
        /// </summary>
        private string _k2ServerName = string.Empty;

        /// <summary>
        /// The K2 process in the Workflow Server that will be run.
        /// </summary>
        private string _k2ProcessName = string.Empty;

        /// <summary>
        /// The folio definition of the process instance, built from text and XPath expressions enclosed in [{ }].
        /// </summary>
        private string _k2FolioField = string.Empty;

        /// <summary>
        /// The name of the field of type <see cref="FieldTypes.XML"/> in the process instance.
        /// </summary>
        private string _xmlFieldName = string.Empty;

        /// <summary>
        /// The serial number of the task or worklist item.
        /// </summary>
        private string _worklistItemSerialNumber = string.Empty;

        /// <summary>
        /// The name of the action that will be executed.
        /// </summary>
        private string _actionName = string.Empty;

        /// <summary>
        /// The number of seconds to sleep before the task is escalated.
        /// </summary>
        private int _sleepActionSeconds;

        /// <summary>
        /// The user to which the task must be redirected.
        /// </summary>
        private string _redirectActionUserName = string.Empty;

        /// <summary>
        /// Represents the user identity starting the process etc.
        /// </summary>
        /// <remarks>The string is passed in from the InfoPath form.</remarks>
        private WindowsIdentity _userIdentity;

        /// <summary>
        /// Represents the <see cref="XmlDocument"/> object from the InfoPath form.
        /// </summary>
        private XmlDocument _ipForm;

        /// <summary>
        /// Represents the <see cref="XmlDocument"/> object from the InfoPath form.
        /// </summary>
        private XmlDocument _tempIpForm;

        /// <summary>
        /// Represents whether the InfoPath functions object is currently being disposed. 
        /// </summary>
        private bool _disposed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the identity whose Impersonate is called at the start of each public entry point
        /// when Common.IsClaims is false. SubmitInfoPathData also hands its token to SetThreadToken
        /// when submitting asynchronously. A null identity is rejected at once.
        /// </summary>
        public InfoPathFunctions(WindowsIdentity userIdentity)
        {
            if (userIdentity == null)
            {
                throw new ArgumentNullException("Http user identity context is null.");
            }

            _userIdentity = userIdentity;

            Initialize();
        }

        /// <summary>
        /// Only reads the two configuration flags; no identity is stored here.
        /// </summary>
        public InfoPathFunctions()
        {
            Initialize();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the <see cref="InfoPathFunctions"/> object.
        /// </summary>
        private void Initialize()
        {
            // Both flags come from appSettings each time an instance is built, so a config change
            // applies to instances created afterwards. This also replaces the true initializer of
            // _startWorkflowAsync, which becomes false when the setting is missing.
            _submitAsync = GetSubmitAsyncValue();
            _startWorkflowAsync = GetStartWorkflowAsyncValue();
        }

        /// <summary>
        /// Called only from SubmitInfoPathData, and only when _submitAsync is true, with the token
        /// of _userIdentity.
        /// </summary>
        [DllImport("advapi32", EntryPoint = "SetThreadToken")]
        private static extern int SetThreadToken(ref int thread, int token);

        /// <summary>
        /// Gets the flag that specifies if a process instance must be started asynchronously or not and is retrieved from the web.config.
        /// </summary>
        /// <returns>A flag that specifies if a process instance must be started asynchronously or not.</returns>
        private bool GetStartWorkflowAsyncValue()
        {
            // A missing or empty setting gives false, which makes StartNewProcess pass true as the
            // second argument of StartProcessInstance.
            string value = ConfigurationManager.AppSettings["StartWorkflowAsynchronously"];
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            bool startAsync = false;
            // bool.TryParse accepts only true or false in any letter case, with surrounding
            // whitespace allowed. A value such as yes or 1 fails and leaves startAsync false.
            bool.TryParse(value, out startAsync);
            return startAsync;
        }

        /// <summary>
        /// Gets the flag that specifies if a worklist item must be completed synchronously or asynchronously and is retrieved from the web.config.
        /// </summary>
        /// <returns>A flag that specifies if a worklist item must be completed synchronously or asynchronously.</returns>
        private bool GetSubmitAsyncValue()
        {
            // The same parsing rules as GetStartWorkflowAsyncValue apply. For example, True gives
            // true, while an empty value, a missing key or 0 gives false.
            string value = ConfigurationManager.AppSettings["SubmitAsynchronously"];
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            bool submitAsync = false;
            bool.TryParse(value, out submitAsync);
            return submitAsync;
        }

        /// <summary>
        /// Handle the exceptions that might be thrown from <see cref="SubmitInfoPathData"/>.
        /// </summary>
        /// <param name="ex">The exception.</param>
        private void HandleException(Exception ex)
        {
            // With asynchronous submit the exception is dropped and SubmitInfoPathData returns
            // normally; with synchronous submit it reaches the form. Only SubmitInfoPathData
            // routes its errors through here.
            if (_submitAsync)
            {
                // Ignore exception
                return;
            }

            // Re throw the exception as it is submitted synchronously
            throw ex;
        }

        /// <summary>
        /// Initializes the <see cref="InfoPathFunctions"/> object.
        /// </summary>
        private void Initialize(string entireForm)
        {
            // Used when the form submits its data as text. The whole string becomes the stored
            // form, and _ipForm is the document that GetK2FolioValue later evaluates. LoadXml
            // throws XmlException on malformed text, and SubmitInfoPathData passes that to
            // HandleException.
            if (string.IsNullOrEmpty(entireForm))
            {
                throw new ArgumentNullException("entireForm");
            }

            _ipFormAsString = entireForm;

            // Create the InfoPath document
            _ipForm = new XmlDocument();
            // Keeps whitespace-only text nodes as submitted instead of dropping them on load.
            _ipForm.PreserveWhitespace = true;
            _ipForm.LoadXml(_ipFormAsString);

            // Read the data required from InfoPath form
            XmlNode k2SettingsNode = InfoPathHelper.GetK2Node(_ipForm);
            // The connection string is used twice. InfoPathHelper.GetConnectionSettings splits it
            // for the process and XML field names, while the server name is cut out by hand below.
            string connectionString = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "ConnectionString");
            Dictionary<string, string> connectionStringSettings = InfoPathHelper.GetConnectionSettings(connectionString);

            // The server name is the text before the first occurrence of k2Process, with every
            // k2Server= removed. For k2Server=Srv followed directly by k2Process=P, the result is
            // Srv. If k2Process is absent, IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            int index = connectionString.IndexOf("k2Process");
            string k2ServerName = connectionString.Substring(0, index).Replace("k2Server=", "");

            _k2ServerName = k2ServerName;
            _k2ProcessName = InfoPathHelper.GetK2ProcessName(connectionStringSettings);
            _xmlFieldName = InfoPathHelper.GetXmlFieldName(connectionStringSettings);
            _k2FolioField = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "FolioField");
            _worklistItemSerialNumber = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "SN");
            _actionName = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "ActionName");
            
            // A missing or non-numeric value makes TryParse write 0 into _sleepActionSeconds, and
            // ActionWorklistItem stores that value when the sleep action is chosen.
            int.TryParse(InfoPathHelper.GetK2FieldValue(k2SettingsNode, "SleepActionSeconds"), out _sleepActionSeconds);

            _redirectActionUserName = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "RedirectActionUserName");
        }

        /// <summary>
        /// Initializes the <see cref="InfoPathFunctions"/> object.
        /// </summary>
        private void Initialize(Array arrayData)
        {
            // Used when the form submits XML nodes. They are gathered into _tempIpForm, which
            // supplies the settings here and later the new root content that
            // GetInfoPathFormAsString merges into the stored form. _ipForm is not set here; the
            // workers load it from the XML field's metadata.
            if (arrayData == null)
            {
                throw new ArgumentNullException("arrayData");
            }

            // Create an XmlDocument that contains the complete XmlDocument from the InfoPath form. This XmlDocument is then used as a temp instance to extract the data from.
            _tempIpForm = CreateTempXmlFromArrayData(arrayData);

            // Read the data required from InfoPath form
            XmlNode k2SettingsNode = InfoPathHelper.GetK2Node(_tempIpForm);
            // The steps below mirror Initialize(string), so the same setting names and the same
            // k2Process requirement apply to both input modes.
            string connectionString = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "ConnectionString");
            Dictionary<string, string> connectionStringSettings = InfoPathHelper.GetConnectionSettings(connectionString);

            int index = connectionString.IndexOf("k2Process");
            string k2ServerName = connectionString.Substring(0, index).Replace("k2Server=", "");

            _k2ServerName = k2ServerName;
            _k2ProcessName = InfoPathHelper.GetK2ProcessName(connectionStringSettings);
            _xmlFieldName = InfoPathHelper.GetXmlFieldName(connectionStringSettings);
            _k2FolioField = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "FolioField");
            _worklistItemSerialNumber = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "SN");
            _actionName = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "ActionName");

            int.TryParse(InfoPathHelper.GetK2FieldValue(k2SettingsNode, "SleepActionSeconds"), out _sleepActionSeconds);

            _redirectActionUserName = InfoPathHelper.GetK2FieldValue(k2SettingsNode, "RedirectActionUserName");
        }

        /// <summary>
        /// Creates a temporary <see cref="XmlDocument"/> from the array of data that contains the complete <see cref="XmlDocument"/> from the InfoPath form.
        /// </summary>
        /// <param name="arrayData">The array of data that contains the complete <see cref="XmlDocument"/> from the InfoPath form.</param>
        /// <returns>An <see cref="XmlDocument"/> that contains the complete <see cref="XmlDocument"/> from the InfoPath form.</returns>
        private XmlDocument CreateTempXmlFromArrayData(Array arrayData)
        {
            if (arrayData == null)
            {
                throw new ArgumentNullException("arrayData");
            }

            XmlDocument tempXml = new XmlDocument();
            // Every submitted node becomes a child of this single tempXml root, so
            // GetInfoPathFormAsString later copies all of them at once through
            // DocumentElement.InnerXml.
            tempXml.LoadXml("<tempXml />");

            foreach (object item in arrayData)
            {
                // A single element that is not an XmlNode aborts the whole build, and the nodes
                // appended before it are discarded with the document.
                if (!(item is XmlNode))
                {
                    throw new Exception("The item in the array is not an XML node.");
                }

                XmlNode selectedNode = item as XmlNode;
                // All namespace bindings visible at the node are collected, including ones
                // declared on its ancestors in the form, so that they can be put on the temp root.
                IDictionary<string, string> selectedNodeNamespaces = selectedNode.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.All);
                XmlNamespaceManager tempNodeNamespaces = Xml.GetDocumentElementNamespaces(tempXml);
                foreach (string namespaceKey in selectedNodeNamespaces.Keys)
                {
                    // Each binding is handed to the helper together with the root's namespace
                    // manager. This runs before the import because the child markup set below must
                    // resolve its prefixes against declarations in scope in tempXml.
                    Xml.AddNamespaceToDocumentElement(tempXml, tempNodeNamespaces, namespaceKey, selectedNodeNamespaces[namespaceKey]);
                }

                // Only import the individual node and not the children nodes
                XmlNode importedNode = tempXml.ImportNode(selectedNode, false);
                // InnerXml is reparsed in the context of tempXml, so copying the children as text
                // depends on the prefixes registered above. The imported element itself keeps the
                // name and attributes it got from the shallow import.
                importedNode.InnerXml = selectedNode.InnerXml;

                // Nodes are appended in array order, which is the order their content later
                // appears under the stored form's root.
                tempXml.DocumentElement.AppendChild(importedNode);
            }

            return tempXml;
        }

        /// <summary>
        /// Initializes the <see cref="InfoPathFunctions"/> object.
        /// </summary>
        private void Initialize(object workflowConnectionString, object worklistItemSerialNumber)
        {
            // Used by CanISubmit and GetInfoPathTaskActions, which receive only the connection
            // string and serial number fields instead of the whole form. The folio, action, sleep
            // and redirect fields therefore keep whatever values this instance already had.
            if (workflowConnectionString == null || !(workflowConnectionString is Array) || (workflowConnectionString as Array).Length <= 0)
            {
                throw new Exception("The workflow connection string received from the InfoPath form is not valid.");
            }

            // Setting the connection
            string connectionString = GetXmlNodeInnerText(workflowConnectionString as Array);
            // The first node's trimmed text is parsed like the connection string in the other
            // overloads, including the k2Process requirement. When the first element is not an
            // XmlNode, connectionString is null and the IndexOf call below cannot succeed.
            Dictionary<string, string> connectionStringSettings = InfoPathHelper.GetConnectionSettings(connectionString);

            int index = connectionString.IndexOf("k2Process");
            string k2ServerName = connectionString.Substring(0, index).Replace("k2Server=", "");

            _k2ServerName = k2ServerName;
            _k2ProcessName = InfoPathHelper.GetK2ProcessName(connectionStringSettings);
            _xmlFieldName = InfoPathHelper.GetXmlFieldName(connectionStringSettings);

            // Setting the worklist item serial number
            _worklistItemSerialNumber = GetXmlNodeInnerText(worklistItemSerialNumber as Array);
        }

        /// <summary>
        /// Gets the inner text of an <see cref="XmlNode"/> object.
        /// </summary>
        /// <param name="arrayData">The array of data that contains the complete <see cref="XmlDocument"/> from the InfoPath form.</param>
        /// <returns>The inner text of an <see cref="XmlNode"/> object.</returns>
        private string GetXmlNodeInnerText(Array arrayData)
        {
            // Only the first element is read; a first node whose InnerText is " abc " yields
            // "abc". A null, empty or non-XmlNode first element yields null, which makes
            // CanIOpenWorklistItem return true and GetWorklistItemActions return its
            // start-of-process message.
            if (arrayData == null || arrayData.Length <= 0 || !(arrayData.GetValue(0) is XmlNode))
            {
                return null;
            }

            return (arrayData.GetValue(0) as XmlNode).InnerText.Trim();
        }

        /// <summary>
        /// Starts a new process instance with the XmlDocument from the InfoPath form.
        /// </summary>
        private void StartNewProcess()
        {
            // Open the SmartBox
            Connection connection = null;
            // Every failure inside, including the validation below, is rethrown as a new Exception
            // that carries only the original message text appended to its own.
            try
            {
                // Both names come from the connection string. These checks run before any
                // connection is opened, which is why the finally block tests connection for null.
                if (string.IsNullOrEmpty(_k2ServerName))
                {
                    throw new Exception("No workflow server name was specified in the InfoPath form.");
                }

                if (string.IsNullOrEmpty(_k2ProcessName))
                {
                    throw new Exception("No process name was specified in the InfoPath form.");
                }

                // Initialize the server connection
                connection = new Connection();
                ConnectionSetup connectionSetup = new ConnectionSetup();
                // Only the server part extracted in Initialize is used as the connection string.
                connectionSetup.ConnectionString = _k2ServerName;
                connection.Open(connectionSetup);

                // Copied to a local because ImpersonateUserIfRequired takes both the connection
                // and the name by ref.
                string userName = FormsServicesUserName;

                // Impersonate based on the username used to authenticate with Forms services
                Common.ImpersonateUserIfRequired(ref connection, ref userName);                

                // Create the process instance and set the value of the XML field used to store the InfoPath form
                ProcessInstance processInstance = connection.CreateProcessInstance(_k2ProcessName);
                // Looks up the field named in the connection settings. If the process definition
                // lacks it, the start is abandoned before StartProcessInstance is called.
                XmlField xmlField = Common.GetXmlField(processInstance.XmlFields, _xmlFieldName);
                if (xmlField == null)
                {
                    throw new Exception("The process does not have the following XML field: " + _xmlFieldName);
                }

                // In node mode, the stored field metadata supplies the full form. Its root keeps
                // its own element and attributes, but its content is replaced by the submitted
                // nodes. In string mode, _ipFormAsString and _ipForm were already set from the
                // submitted text.
                if (!_submitAsString)
                {
                    // Get the current InfoPath form that contains the most recent XmlDocument from the InfoPath form
                    _ipForm = GetCurrentInfoPathForm(xmlField);
                    _ipFormAsString = GetInfoPathFormAsString(_tempIpForm, _ipForm);
                }

                // If the submitted root content is empty, GetInfoPathFormAsString returns an empty
                // string, and that is what the field receives.
                xmlField.Value = _ipFormAsString;
                // The folio is computed after the merge above, so its XPath expressions read the
                // submitted values rather than the field's old metadata.
                processInstance.Folio = GetK2FolioValue(_k2FolioField, _ipForm);

                // The second argument is the inverse of the configured flag: with
                // StartWorkflowAsynchronously set to true, false is passed.
                connection.StartProcessInstance(processInstance, !_startWorkflowAsync);
            }
            catch (Exception ex)
            {
                throw new Exception("The process cannot be started due to the following reason: " + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Completes a worklist item with the XmlDocument from the InfoPath form.
        /// </summary>
        private void ActionWorklistItem()
        {
            // Open the SmartBox
            Connection connection = null;
            // Opens the task named by the serial number and writes the form into the activity's
            // XML field and, depending on configuration, the process's field. It sets sleep or
            // redirect data when those actions are chosen, then executes the action. Like
            // StartNewProcess, it wraps every failure in a new Exception that keeps only the
            // message.
            try
            {
                if (string.IsNullOrEmpty(_k2ServerName))
                {
                    throw new Exception("No workflow server name was specified in the InfoPath form.");
                }

                if (string.IsNullOrEmpty(_worklistItemSerialNumber))
                {
                    throw new Exception("No serial number for the worklist item was specified in the InfoPath form.");
                }

                // Defaults to true. Boolean.Parse throws on a missing or non-boolean setting, and
                // the empty catch then keeps true. For example, False turns process updates off,
                // while no or an absent key leaves them on.
                bool shouldUpdateProcessXmlAlso = true;

                try
                {
                    shouldUpdateProcessXmlAlso = Boolean.Parse(ConfigurationManager.AppSettings["UpdateProcessXMLOnAction"]);
                }
                catch { }
                                
                // Initialize the server connection
                connection = new Connection();
                ConnectionSetup connectionSetup = new ConnectionSetup();
                connectionSetup.ConnectionString = _k2ServerName;
                connection.Open(connectionSetup);

                string userName = FormsServicesUserName;

                // Impersonate based on the username used to authenticate with Forms services
                Common.ImpersonateUserIfRequired(ref connection, ref userName);

                // Get the worklist item and check if the XmlField is not null
                WorklistItem worklistItem;

                // A serial number containing | names a shared task, and its parts are passed to
                // OpenSharedWorklistItem. Split always yields at least two parts here, so index 1
                // exists even for a value such as abc| whose second part is empty.
                if (_worklistItemSerialNumber.Contains("|"))
                {
                    // Evaluate a shared task
                    string[] childProcWorklistItem = _worklistItemSerialNumber.Split('|');

                    // With three or more parts, a third part equal to MANAGED_USER moves part 1
                    // from the first argument to the second. Any other third part, and the
                    // two-part case, use the same call with part 1 first. Parts beyond the third
                    // are ignored.
                    if (childProcWorklistItem.Length >= 3)
                    {
                        // Search by process name and process folio
                        if (childProcWorklistItem[2] == MANAGED_USER)
                        {
                            // Search for a user wokrlist item transferred form MANAGED_USER
                            worklistItem = connection.OpenSharedWorklistItem(string.Empty, childProcWorklistItem[1], childProcWorklistItem[0]);
                        }
                        else
                        {
                            // Search for a user transferred from SHARED_USER task
                            worklistItem = connection.OpenSharedWorklistItem(childProcWorklistItem[1], string.Empty, childProcWorklistItem[0]);
                        }
                    }
                    else
                    {
                        // Search by worklist item
                        worklistItem = connection.OpenSharedWorklistItem(childProcWorklistItem[1], string.Empty, childProcWorklistItem[0]);
                    }
                }
                else
                {
                    // Evaluate a user task
                    worklistItem = connection.OpenWorklistItem(_worklistItemSerialNumber, "ASP");
                }
                
                // The activity's XML field is tried first. The process field is used as a fallback
                // only when UpdateProcessXMLOnAction is not false.
                XmlField xmlField = Common.GetXmlField(worklistItem.ActivityInstanceDestination.XmlFields, _xmlFieldName);                               

                // If the flag is set to true set the activity as well as the process XmlFields
                if (shouldUpdateProcessXmlAlso && xmlField == null)
                {
                    xmlField = Common.GetXmlField(worklistItem.ProcessInstance.XmlFields, _xmlFieldName);
                }

                if (xmlField == null)
                {
                    throw new Exception("The process or activity do not have the following XML field: " + _xmlFieldName);
                }

                // Same merge as in StartNewProcess, but the metadata comes from whichever field
                // was found, activity or process.
                if (!_submitAsString)
                {
                    // Get the current InfoPath form that contains the most recent XmlDocument from the InfoPath form
                    _ipForm = GetCurrentInfoPathForm(xmlField);
                    _ipFormAsString = GetInfoPathFormAsString(_tempIpForm, _ipForm);
                }

                xmlField.Value = _ipFormAsString;

                // If the flag is set to true set the process as well
                if (shouldUpdateProcessXmlAlso)
                {
                    // When the activity field was found, this looks the field up again on the
                    // process and writes the same string there. When the process field was the
                    // fallback, the same field is written twice.
                    xmlField = Common.GetXmlField(worklistItem.ProcessInstance.XmlFields, _xmlFieldName);
                    xmlField.Value = _ipFormAsString;
                }

                // Find the action in the worklist item and take that action
                bool validAction = ((from Action action in worklistItem.Actions where action.Name == _actionName select action).FirstOrDefault() != null);
                // A requested action name that the task does not offer is tolerated only when the
                // task has exactly one action. That action then runs at once, and the sleep and
                // redirect data below are skipped. With zero or several actions, an unknown name
                // fails. Name matching is case-sensitive.
                if (!validAction && worklistItem.Actions.Count == 1)
                {
                    worklistItem.Actions[0].Execute();
                    return;
                }
                else if (!validAction)
                {
                    throw new Exception("The following action is not valid for this task: " + _actionName);
                }

                // The sleep and redirect data fields are written on the activity before Execute
                // runs, so the executed action sees them.
                if (_actionName.CompareTo(InfoPathHelper.SleepActionName) == 0)
                {
                    // Set the sleep activity time
                    DataField sleepActivityTime = Common.GetDataField(worklistItem.ActivityInstanceDestination.DataFields, InfoPathHelper.SleepActionDataFieldName);
                    if (sleepActivityTime == null)
                    {
                        throw new Exception("The activity does not have the following Data field: " + InfoPathHelper.SleepActionDataFieldName);
                    }
                    // Stores the seconds parsed in Initialize, which are 0 when the form gave none
                    // or an invalid number.
                    sleepActivityTime.Value = _sleepActionSeconds;
                }
                if (_actionName.CompareTo(InfoPathHelper.RedirectActionName) == 0)
                {                    
                    // Set the user to which the task must be redirected to
                    if (string.IsNullOrEmpty(_redirectActionUserName))
                    {
                        throw new Exception("A user name must be specified to which the task must be redirected to.");
                    }

                    DataField redirectActionUserName = Common.GetDataField(worklistItem.ActivityInstanceDestination.DataFields, InfoPathHelper.RedirectActionDataFieldName);
                    if (redirectActionUserName == null)
                    {
                        throw new Exception("The activity does not have the following Data field: " + InfoPathHelper.RedirectActionDataFieldName);
                    }
                    redirectActionUserName.Value = _redirectActionUserName;
                }

                // Execute the action on the task                
                worklistItem.Actions[_actionName].Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("The worklist item cannot be completed due to the following reason: " + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Checks whether the worklist item could be opened.
        /// </summary>
        /// <returns>true if the worklist item could be opened, otherwise false.</returns>
        private bool CanIOpenWorklistItem()
        {
            // Answers whether the form may submit. It returns true when there is no serial number,
            // because a new process would be started, or when the task opens. It returns false
            // whenever opening throws. Only a connection failure is reported as an exception.
            if (string.IsNullOrEmpty(_k2ServerName))
            {
                throw new Exception("No workflow server name was specified in the InfoPath form.");
            }

            if (string.IsNullOrEmpty(_worklistItemSerialNumber))
            {
                // No worklist item serial number, so the user can submit the form
                return true;
            }

            Connection connection = new Connection();

            try
            {
                // Initialize the server connection
                ConnectionSetup connectionSetup = new ConnectionSetup();
                connectionSetup.ConnectionString = _k2ServerName;
                connection.Open(connectionSetup);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the workflow server due to the following error: " + ex.Message);
            }

            // Passes false as a third argument, unlike the two-argument OpenWorklistItem calls in
            // the other methods. A serial number containing | is passed unchanged here instead of
            // being split.
            try
            {
                // Try to open the task, if this results in an error, then the task does not exist, the task has already completed or the user does not have the correct rights
                connection.OpenWorklistItem(_worklistItemSerialNumber, "ASP", false);

                // The task could be opened, so the user can submit it
                return true;
            }
            catch
            {
                return false; //wi already taken away - close window or redirect to error window
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Gets the collection of actions that are available for the current user.
        /// </summary>
        /// <returns>The collection of actions that are available for the current user.</returns>
        private XmlDocument GetWorklistItemActions()
        {
            // Builds the task action list returned to the form. The result always has a
            // taskActions root and at least one taskAction child, with a placeholder message when
            // no real action applies. Errors while connecting throw, but errors after that produce
            // only the placeholder.
            if (string.IsNullOrEmpty(_k2ServerName))
            {
                throw new Exception("No workflow server name was specified in the InfoPath form.");
            }

            // Create a new XML document to store the actions
            XmlDocument xmlActionInformation = new XmlDocument();
            // Each entry is a taskAction element holding a name element with the text. For actions
            // Approve and Reject, the root holds two such entries in that order.
            xmlActionInformation.AppendChild(xmlActionInformation.CreateElement("taskActions"));

            if (string.IsNullOrEmpty(_worklistItemSerialNumber))
            {
                AddNoActionsElement(xmlActionInformation, "Task actions are not available on the start of the process.");
                return xmlActionInformation;
            }

            Connection connection = new Connection();

            try
            {
                // Initialize the server connection
                ConnectionSetup connectionSetup = new ConnectionSetup();
                connectionSetup.ConnectionString = _k2ServerName;
                connection.Open(connectionSetup);

                // Impersonate based on the username used to authenticate with Forms services
                string userName = FormsServicesUserName;
                Common.ImpersonateUserIfRequired(ref connection, ref userName);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the workflow server due to the following error: " + ex.Message);
            }

            try
            {
                // Try to open the task, if this results in an error, then the task does not exist, the task has already completed or the user does not have the correct rights
                WorklistItem worklistItem;

                // Parsed exactly as in ActionWorklistItem, so a serial number resolves to the same
                // task in both places.
                if (_worklistItemSerialNumber.Contains("|"))
                {
                    // Evaluate a shared task
                    string[] childProcWorklistItem = _worklistItemSerialNumber.Split('|');

                    if (childProcWorklistItem.Length >= 3)
                    {
                        // Search by process name and process folio
                        if (childProcWorklistItem[2] == MANAGED_USER)
                        {
                            // Search for a user wokrlist item transferred form MANAGED_USER
                            worklistItem = connection.OpenSharedWorklistItem(string.Empty, childProcWorklistItem[1], childProcWorklistItem[0]);
                        }
                        else
                        {
                            // Search for a user transferred from SHARED_USER task
                            worklistItem = connection.OpenSharedWorklistItem(childProcWorklistItem[1], string.Empty, childProcWorklistItem[0]);
                        }
                    }
                    else
                    {
                        // Search by worklist item
                        worklistItem = connection.OpenSharedWorklistItem(childProcWorklistItem[1], string.Empty, childProcWorklistItem[0]);
                    }
                }
                else
                {
                    // Evaluate a user task
                    worklistItem = connection.OpenWorklistItem(_worklistItemSerialNumber, "ASP");
                }

                // Check if the worklist item and the actions are not null and have values
                if (worklistItem == null || worklistItem.Actions == null || worklistItem.Actions.Count <= 0)
                {
                    AddNoActionsElement(xmlActionInformation);
                    return xmlActionInformation;
                }

                // Get the sorted action list
                List<Action> sortedList = GetSortedList(worklistItem.Actions);

                // Add the actions to the XML document
                foreach (Action action in sortedList)
                {
                    if (action != null && !string.IsNullOrEmpty(action.Name))
                    {
                        AddActionElement(xmlActionInformation, action.Name);
                    }
                }

                // Covers the case where every action had a null or empty name.
                if (!xmlActionInformation.DocumentElement.HasChildNodes)
                {
                    AddNoActionsElement(xmlActionInformation);
                }

                return xmlActionInformation;
            }
            catch
            {
                // return information that there are no actions available when errors occur
                if (!xmlActionInformation.DocumentElement.HasChildNodes)
                {
                    // When the failure happens after some actions were added, the partial list is
                    // returned without a placeholder.
                    AddNoActionsElement(xmlActionInformation);
                }

                return xmlActionInformation;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Gets the sorted action list.
        /// </summary>
        /// <param name="actions">The action collection.</param>
        /// <returns>The sorted action list.</returns>
        private List<Action> GetSortedList(Actions actions)
        {
            // Copies the collection into a list so it can be sorted without touching
            // worklistItem.Actions.
            List<Action> list = new List<Action>();
            foreach (Action action in actions)
            {
                list.Add(action);
            }
            // Sorting ignores letter case, so apply comes before Reject, although an ordinal
            // ordering would put Reject first.
            list.Sort(CompareItemByActionName);
            return list;
        }

        /// <summary>
        /// Sort comparison item.
        /// </summary>
        /// <param name="item1">First item.</param>
        /// <param name="item2">Second item.</param>
        /// <returns>-1, 0 or 1 if less, equal or greater.</returns>
        private int CompareItemByActionName(Action item1, Action item2)
        {
            // Null entries sort before any non-null action, and two nulls are equal. Non-null
            // actions compare their names with case ignored, so apply versus Reject gives a
            // negative value.
            if (item1 == null)
            {
                if (item2 == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (item2 == null)
                {
                    return 1;
                }
                else
                {
                    return string.Compare(item1.Name, item2.Name, true);
                }
            }
        }

        /// <summary>
        /// Adds a "No actions" element to the specified <see cref="XmlDocument"/> object.
        /// </summary>
        /// <param name="currentDocument">The specified <see cref="XmlDocument"/> object.</param>
        private void AddNoActionsElement(XmlDocument currentDocument)
        {
            AddNoActionsElement(currentDocument, string.Empty);
        }

        /// <summary>
        /// Adds a "No actions" element to the specified <see cref="XmlDocument"/> object.
        /// </summary>
        /// <param name="currentDocument">The specified <see cref="XmlDocument"/> object.</param>
        /// <param name="message">Message to display</param>
        private void AddNoActionsElement(XmlDocument currentDocument, string message)
        {
            if (currentDocument == null)
            {
                throw new ArgumentNullException("currentDocument");
            }

            // An empty message falls back to the default text, so both overloads produce the same
            // element shape with different text.
            if (string.IsNullOrEmpty(message))
            {
                message = "No actions are available for this task.";
            }

            XmlElement actionTag = currentDocument.CreateElement("taskAction");
            currentDocument.DocumentElement.AppendChild(actionTag);
            XmlElement actionName = currentDocument.CreateElement("name");
            actionName.InnerText = message;
            actionTag.AppendChild(actionName);
        }

        /// <summary>
        /// Adds an action element to the specified <see cref="XmlDocument"/> object.
        /// </summary>
        /// <param name="currentDocument">The specified <see cref="XmlDocument"/> object.</param>
        /// <param name="actionName">The name of the action.</param>
        private void AddActionElement(XmlDocument currentDocument, string actionName)
        {
            // Unlike AddNoActionsElement, this rejects an empty name. GetWorklistItemActions
            // filters empty names first, so this throw is not reached from there.
            if (currentDocument == null)
            {
                throw new ArgumentNullException("currentDocument");
            }

            if (string.IsNullOrEmpty(actionName))
            {
                throw new ArgumentNullException("actionName");
            }

            XmlElement actionTag = currentDocument.CreateElement("taskAction");
            currentDocument.DocumentElement.AppendChild(actionTag);
            XmlElement actionNameTag = currentDocument.CreateElement("name");
            actionNameTag.InnerText = actionName;
            actionTag.AppendChild(actionNameTag);
        }

        /// <summary>
        /// Gets the <see cref="XmlDocument"/> object from the InfoPath form from the specified <see cref="XmlField"/>.
        /// </summary>
        /// <param name="ipDocumentField">The <see cref="XmlField"/> that contains the <see cref="XmlDocument"/> object from the InfoPath form.</param>
        /// <returns>The <see cref="XmlDocument"/> object from the InfoPath form.</returns>
        private XmlDocument GetCurrentInfoPathForm(XmlField ipDocumentField)
        {
            // Loads the form last stored with the field from its MetaData, not from its Value. An
            // empty MetaData or a parse failure throws with a message naming
            // InfoPathHelper.DefaultXmlFieldName.
            if (ipDocumentField == null || string.IsNullOrEmpty(ipDocumentField.MetaData))
            {
                throw new Exception("The following XML field does not have meta data: " + InfoPathHelper.DefaultXmlFieldName);
            }

            try
            {
                //get the XML from the last saved form meta data
                XmlDocument currentMetaDataDocument = new XmlDocument();
                currentMetaDataDocument.PreserveWhitespace = true;
                currentMetaDataDocument.LoadXml(ipDocumentField.MetaData);
                return currentMetaDataDocument;
            }
            catch
            {
                throw new Exception("The following XML field does not contain valid meta data: " + InfoPathHelper.DefaultXmlFieldName);
            }
        }

        /// <summary>
        /// Gets the <see cref="XmlDocument"/> object from the InfoPath form in a string format.
        /// </summary>
        /// <param name="tempXml">The <see cref="XmlDocument"/> object to retrieve the values from.</param>
        /// <param name="originalXml">The <see cref="XmlDocument"/> object to set the value of.</param>
        /// <returns>The xml in a string format.</returns>
        private string GetInfoPathFormAsString(XmlDocument tempXml, XmlDocument originalXml)
        {
            // Returns an empty string when either document is missing or the submitted root has no
            // content. Otherwise originalXml is changed in place, which is why _ipForm already
            // holds the merged form when the folio is computed.
            if (tempXml == null || originalXml == null)
            {
                return string.Empty;
            }

            if (tempXml == null || string.IsNullOrEmpty(tempXml.DocumentElement.InnerXml) || originalXml == null || originalXml.DocumentElement == null)
            {
                return string.Empty;
            }

            // Remove the namespace attribute from the XmlNode in the InfoPath form and set the innerxml of the node from the newly gathered form data
            foreach (XmlAttribute item in originalXml.DocumentElement.Attributes)
            {
                // Only attributes already on the stored root are updated, each taking the
                // submitted value of the same name. Attributes found only on the submitted root
                // are not added: stored a=1 with submitted a=2 and b=3 gives a=2 and no b.
                if (tempXml.DocumentElement.Attributes.GetNamedItem(item.Name) != null)
                {
                    item.Value = tempXml.DocumentElement.Attributes.GetNamedItem(item.Name).Value;
                }
            }

            // The stored root's children are replaced wholesale by the submitted nodes, so any
            // stored child that was not submitted is dropped.
            originalXml.DocumentElement.InnerXml = tempXml.DocumentElement.InnerXml;

            return originalXml.OuterXml;
        }

        /// <summary>
        /// Builds the folio of the process instance from the folio definition and the InfoPath form.
        /// </summary>
        /// <param name="k2FolioField">The folio definition, with XPath expressions enclosed in [{ }].</param>
        /// <param name="ipForm">The <see cref="XmlDocument"/> object from the InfoPath form.</param>
        /// <returns>The folio value.</returns>
        private string GetK2FolioValue(string k2FolioField, XmlDocument ipForm)
        {
            if (string.IsNullOrEmpty(k2FolioField) || ipForm == null)
            {
                return string.Empty;
            }

            string[] sep = { "[{", "}]" };
            string[] folioStrings = k2FolioField.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            // Get the namespaces of the XML node in the InfoPath form to be used in the XPath expression
            Xml.GetDocumentElementNamespaces(ipForm);

            string folio = string.Empty;

            // Build the string using the folio fields in the InfoPath formated [{folio}]
            foreach (string folioString in folioStrings)
            {
                // Pieces are told apart only by IsXpath, so a bracketed piece that is not a
                // local-name() path is copied as literal text with its brackets removed.
                if (IsXpath(folioString))
                {
                    string xpathValue = Xml.GetXPathValue(ipForm, folioString);
                    folio += xpathValue;
                }
                else
                {
                    folio += folioString;
                }
            }

            return folio;
        }

        /// <summary>
        /// Checks whether the specified value is an XPath expression.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>true if the value is an XPath expression, otherwise false.</returns>
        private bool IsXpath(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            else if (value.Contains("/*[local-name()"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves a user name through a class loaded by reflection, using the assembly and type
        /// names held in Resources, and calls its static ResolveFormsServicesUser with the name as
        /// the only argument. An empty name skips the lookup. Any failure, such as a missing
        /// assembly, type or method, is logged and yields an empty string.
        /// </summary>
        public string ResolveSPUserName(string userName)
        {          
            string ipFormsUserAccountName = string.Empty;

            if (!string.IsNullOrEmpty(userName))
            {
                try
                {
                    // Get the provider name
                    Type spFunctionsProviderType = Assembly.Load(Resources.assemblyK2SPFunctions).GetType(Resources.classK2SPFunctions);
                    // The cast requires the method to return a string. GetMethod with only a name
                    // throws AmbiguousMatchException if several overloads share that name, and
                    // that also ends in the catch below.
                    ipFormsUserAccountName = (string)spFunctionsProviderType.GetMethod("ResolveFormsServicesUser").Invoke(spFunctionsProviderType, new object[] { userName });
                }
                catch (Exception ex)
                {
                    // Errors go to the event log under EventLogAssist.workflowIntegrationSource
                    // instead of reaching the caller.
                    EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, string.Format(ex.ToString(), ex.ToString()));
                }
            }

            return ipFormsUserAccountName;
        }

        #endregion
        /// <summary>
        /// Submits the data from InfoPath form to the ASPX page.
        /// </summary>
        /// <param name="infoPathFormXml">The data from the InfoPath form.</param>
        /// <remarks>When data is submitted to the custom InfoPath method's query method, the infoPathFormXml parameter will contain the InfoPath form data. If the custom InfoPath method's submit method is configured to receive the data from the InfoPath form as an XmlNode object instead of an XmlDocument object, the infoPathFormXml parameter will contain an XmlNode object. When a custom InfoPath method is configured to receive the data from the InfoPath form as strings, there are several XmlText objects in the infoPathFormXml parameter. If one of these objects contains text equal to .NET Type, the entire XmlDocument element will be sent as an XmlNode object. The following code sample shows how to handle this scenario:
        ///
        /// if (infoPathFormXml is XmlNode || 
        ///	   (infoPathFormXml is System.Array 
        ///	   && ((System.Array)infoPathFormXml).Length > 0
        ///	   && ((System.Array)infoPathFormXml).GetValue(0) is XmlNode))
        /// {
        ///	       XmlNode infoPathForm = (XmlNode)infoPathFormXml;
        ///		// Continue with execution
        /// }
        ///
        /// For more information, see Managing InfoPath Data.</remarks>
        public void SubmitInfoPathData(object infoPathFormXml)
        {
            // Entry point for the form's submit, which needs a non-empty array. An XmlText as the
            // first element carries the whole form as text; anything else is treated as XML nodes.
            // An empty serial number starts a new process, and any other value actions the
            // existing task.
            if (infoPathFormXml == null || !(infoPathFormXml is Array) || (infoPathFormXml as Array).Length <= 0)
            {
                throw new Exception("The data submitted by the InfoPath form is not valid.");
            }

            WindowsImpersonationContext impersonationContext = null;

            try
            {
                // In claims mode impersonation is skipped, and impersonationContext stays null, so
                // the finally block has nothing to undo.
                if (!Common.IsClaims)
                {
                    impersonationContext = _userIdentity.Impersonate();
                }

                // Only for asynchronous submit, the identity's token is also passed to
                // SetThreadToken, with threadHandle set to 0.
                if (_submitAsync)
                {
                    int threadHandle = 0;
                    SetThreadToken(ref threadHandle, _userIdentity.Token.ToInt32());
                }

                // The exact runtime type is compared, so only a plain XmlText switches to string
                // mode. The flag also tells the workers whether to merge into the field metadata
                // or to store the text as submitted.
                _submitAsString = (infoPathFormXml as Array).GetValue(0).GetType() == typeof(XmlText);
                if (_submitAsString)
                {
                    Initialize(((infoPathFormXml as Array).GetValue(0) as XmlText).Value);
                }
                else
                {
                    Initialize(infoPathFormXml as Array);
                }

                // Initialize must run first because it sets the serial number tested here. A
                // non-empty FormsServicesUserName makes the worker run inside
                // K2SPImpersonation.RunWithElevatedIdentity, and the same name is later passed to
                // Common.ImpersonateUserIfRequired.
                if (string.IsNullOrEmpty(_worklistItemSerialNumber))
                {
                    if (string.IsNullOrEmpty(FormsServicesUserName))
                    {
                        StartNewProcess();
                    }
                    else
                    {
                        // Impersonate as the configurable SolsaTixServicesAccount user using Sudo
                        K2SPImpersonation.RunWithElevatedIdentity(() =>
                        {
                            StartNewProcess();
                        });
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(FormsServicesUserName))
                    {
                        ActionWorklistItem();
                    }
                    else
                    {
                        // Impersonate as the configurable SolsaTixServicesAccount user using Sudo
                        K2SPImpersonation.RunWithElevatedIdentity(() =>
                        {
                            ActionWorklistItem();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Unreadable XML and wrapped worker errors end here. With asynchronous submit they
                // are swallowed; otherwise they are rethrown. The invalid-input throw above sits
                // outside this try, so it always reaches the caller.
                HandleException(ex);
            }
            finally
            {
                // Undo runs on every exit and restores the thread identity that existed before
                // Impersonate.
                if (!Common.IsClaims && impersonationContext != null)
                {
                    impersonationContext.Undo();
                }
            }
        }

        /// <summary>
        /// Checks if the Submit button can be clicked or not.
        /// </summary>
        /// <param name="workflowConnectionString">The workflow connection string of the InfoPath form.</param>
        /// <param name="worklistItemSerialNumber">The serial number of the task that is open in memory.</param>
        /// <returns><see cref="true"/> if the Submit button can be clicked, otherwise <see cref="false"/>.</returns>
        public bool CanISubmit(object workflowConnectionString, object worklistItemSerialNumber)
        {
            // Reads only the connection string and serial number passed by the form, then checks
            // whether the task can still be opened. Exceptions reach the caller unchanged,
            // whatever the SubmitAsynchronously setting.
            WindowsImpersonationContext impersonationContext = null;
            try
            {
                if (!Common.IsClaims)
                {
                    impersonationContext = _userIdentity.Impersonate();
                }

                Initialize(workflowConnectionString, worklistItemSerialNumber);
                return CanIOpenWorklistItem();
            }
            catch
            {
                throw;
            }
            finally
            {
                // impersonationContext is set only outside claims mode, so this check alone has
                // the same effect as the IsClaims test used in the other entry points.
                if (impersonationContext != null)
                {
                    impersonationContext.Undo();
                }
            }
        }

        /// <summary>
        /// Method that executes a SmartObject method.
        /// </summary>
        /// <param name="executeSmartObjectMethodInput">The InfoPath input data that contains the SmartObject, method and method properties to be executed.</param>
        /// <returns>The InfoPath XmlDocument returned from the SmartObject method result.</returns>
        public XmlDocument ExecuteSmartObjectMethod(XmlDocument executeSmartObjectMethodInput)
        {
            // The input document goes unchanged to InfoPathHelper.GetInfoPathMethodResultSet, and
            // that method's result is returned as is.
            if (executeSmartObjectMethodInput == null)
            {
                throw new ArgumentNullException("executeSmartObjectMethodInput");
            }

            WindowsImpersonationContext impersonationContext = null;
            try
            {
                if (!Common.IsClaims)
                {
                    impersonationContext = _userIdentity.Impersonate();
                }

                InfoPathHelper ipHelper = new InfoPathHelper();
                XmlDocument returnXmlDocument = null;
                // The elevated wrapper is used only in claims mode, and there regardless of
                // FormsServicesUserName. Otherwise the call runs under the impersonated Windows
                // identity.
                if (Common.IsClaims)
                {
                    K2SPImpersonation.RunWithElevatedIdentity(() =>
                    {
                        returnXmlDocument = ipHelper.GetInfoPathMethodResultSet(executeSmartObjectMethodInput);
                    });
                }
                else
                {
                    returnXmlDocument = ipHelper.GetInfoPathMethodResultSet(executeSmartObjectMethodInput);
                }

                return returnXmlDocument;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (!Common.IsClaims && impersonationContext != null)
                {
                    impersonationContext.Undo();
                }
            }
        }

        /// <summary>
        /// Gets the actions that can be taken on the current worklist item.
        /// </summary>
        /// <param name="workflowConnectionString">The workflow connection string of the InfoPath form.</param>
        /// <param name="worklistItemSerialNumber">The serial number of the task that is open in memory.</param>
        /// <returns>An XmlDocument object that contains the available task actions.</returns>        
        public XmlDocument GetInfoPathTaskActions(object workflowConnectionString, object worklistItemSerialNumber)
        {
            // Reads the same two form values as CanISubmit and returns the action list built by
            // GetWorklistItemActions. Only in claims mode with a non-empty FormsServicesUserName
            // is that list built inside the elevated wrapper.
            WindowsImpersonationContext impersonationContext = null;

            try
            {                
                if (!Common.IsClaims)
                {
                    impersonationContext = _userIdentity.Impersonate();
                }

                Initialize(workflowConnectionString, worklistItemSerialNumber);

                XmlDocument returnXmlDocument = null;
                if (Common.IsClaims)
                {
                    if (string.IsNullOrEmpty(FormsServicesUserName))
                    {
                        returnXmlDocument = GetWorklistItemActions();
                    }
                    else
                    {
                        // Impersonate as the configurable SolsaTixServicesAccount user using Sudo
                        K2SPImpersonation.RunWithElevatedIdentity(() =>
                        {
                            returnXmlDocument = GetWorklistItemActions();
                        });
                    }
                }
                else
                {
                    // Outside claims mode, FormsServicesUserName does not select the elevated
                    // wrapper; it only reaches Common.ImpersonateUserIfRequired inside
                    // GetWorklistItemActions.
                    returnXmlDocument = GetWorklistItemActions();
                }

                return returnXmlDocument;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (!Common.IsClaims && impersonationContext != null)
                {
                    impersonationContext.Undo();
                }
            }
        }

        /// <summary>
        /// Exposes the SubmitAsynchronously setting read when the instance was built.
        /// </summary>
        public bool SubmitAsync
        {
            get
            {
                return _submitAsync;
            }
        }

        /// <summary>
        /// Set by the caller before an entry point runs. When non-empty, submits and claims-mode
        /// task action lookups run inside the elevated wrapper, and the value is handed to
        /// Common.ImpersonateUserIfRequired after connecting.
        /// </summary>
        public string FormsServicesUserName { get; set; }

        /// <summary>
        /// Calls the virtual overload with true and suppresses finalization, so a derived class can
        /// put its cleanup in Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {                
            }
        }
    }
}
