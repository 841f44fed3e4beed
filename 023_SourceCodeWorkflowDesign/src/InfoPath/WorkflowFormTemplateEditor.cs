/*
 * Opens an InfoPath form template (a Solution) described by a FormTemplateObject and rewrites it
 * for workflow use. It adds a field group to the main data source, web service data connections
 * for task actions, can-submit checks, workflow submission and SmartObject method calls, plus open
 * and submit rules and an optional task pane, and it publishes to a network path, a form library
 * or a content type. InitializeXsn must run first: it opens the solution, caches existing workflow
 * connections matched by SOAP action, rebuilds the SmartObject method list and creates the task
 * action control editor. UpdateXsn and UpdateSO then change the open solution in a fixed order,
 * because later steps read connections and fields that earlier steps create, and they finish by
 * saving. The Deploy methods open the solution on demand, convert connections to .udcx links for
 * browser forms around the publish, revert them and save.
 */
#region Using Directives

using System;
using System.IO;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Workflow.Design.InfoPath.Resources;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Views;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource;

#endregion

namespace SourceCode.Workflow.Design.InfoPath
{
    public partial class WorkflowFormTemplateEditor : IDisposable
    {
        #region Globals
        /// <summary>
        /// Positions of the child elements under a SmartObject connection's Locals node, read back
        /// by AddSmartObjects. They follow the row order that GetSOLocalParameters writes, so index
        /// 0 is _soServer and index 6 is _soServerFieldDescription; reordering either side breaks
        /// the round trip between writing and reading a connection.
        /// </summary>
        private static int _soLocalsServer = 0;
        private static int _soLocalsPort = 1;
        private static int _soLocalsGuid = 2;
        private static int _soLocalsName = 3;
        private static int _soLocalsMethodName = 4;
        private static int _soLocalsIsList = 5;
        private static int _soLocalsServerDescription = 6;
        #region defaults
        /// <summary>
        /// Base names for newly created connections. Utilities.GetNewName receives each one
        /// together with the existing connections to pick the name actually used. Existing
        /// connections are found later by SOAP action, not by these names, so a renamed connection
        /// is still recognised.
        /// </summary>
        private string _defaultCanISubmitDCName = "Can I Submit Workflow Service";
        private string _defaultGetActionsDCName = "Get Workflow Task Actions Service";
        private const string _defaultWorkflowSubmitDCName = "Submit Workflow Service";
        /// <summary>
        /// Prefix of the per-view switch rules. AddWorkflowSwitchViewRules appends a counter
        /// ("Switch Workflow View 1", "Switch Workflow View 2", ...), and
        /// HasOnlyWorkflowSwithViewActions treats any rule whose name contains this prefix as one
        /// created here.
        /// </summary>
        private string _defaultSwitchViewRuleName = "Switch Workflow View ";
        /// <summary>
        /// Open rule names that ConfigureGetTaskActionsRule and ConfigureClearActionFieldRules
        /// remove and re-add on every update, so repeated updates replace these rules instead of
        /// piling up copies.
        /// </summary>
        private string _defaultGetTaskActionsRuleName = "Get Workflow Task Actions";
        private string _defaultClearTaskActionsRuleName = "Clear Workflow Task Action";
        /// <summary>
        /// Submit rules use the same pattern: a counter is appended per view, and
        /// RemoveSetTaskActionNameRules deletes every rule whose name contains this prefix before
        /// new ones are added.
        /// </summary>
        private string _defaultSetTaskActionRuleName = "Set Workflow Task Action ";
        /// <summary>
        /// Matched exactly by ConfigureWorkflowSubmitRule, which keeps this rule's position in the
        /// submit rules across updates.
        /// </summary>
        private string _defaultWorkflowSubmitRuleName = "Submit Workflow";
        #endregion
        #region XPaths
        /// <summary>
        /// {0} takes the prefix of the myFields root and {1} the prefix bound to the service
        /// operation namespace. The path follows the dataFields branch that
        /// CreateGetActionsInputSourceFile builds and ends at the repeating taskAction element; its
        /// last three steps carry no prefix because those elements have no namespace.
        /// </summary>
        private string _taskActionsRepeatingPath = "{0}:myFields/{0}:dataFields/{1}:GetInfoPathTaskActionsResponse/{1}:GetInfoPathTaskActionsResult/taskActions/taskAction";
        #endregion
        /// <summary>
        /// Settings source for every step; each public method that takes a FormTemplateObject
        /// replaces it.
        /// </summary>
        private FormTemplateObject _ftObj;
        /// <summary>
        /// Created by InitializeOther. AddGetActionsDataConnection and UpdateXsn use it, so both
        /// depend on InitializeXsn having run.
        /// </summary>
        private TaskActionControlEditor _ctrlEditor;
        /// <summary>
        /// Null until InitializeXsn opens a solution, and again after CloseXsn or disposal.
        /// </summary>
        private Solution _xsn;
        #region Data Connections
        /// <summary>
        /// Rebuilt by AddK2FieldElements on every update. ChangeTaskPaneFile passes it to
        /// Common.ChangeScriptLines, so the field group must be added before the task pane file is
        /// written.
        /// </summary>
        private K2FieldList _k2Fields;
        /// <summary>
        /// Cached first matching workflow connections, found at initialization or created by the
        /// Add... methods. A null value is what tells the matching Add method to create a new
        /// connection.
        /// </summary>
        private DataObject _getActionsDC;
        private WebServiceAdapter _workflowSubmitDC;
        private DataObject _canISubmitDC;
        #endregion
        /// <summary>
        /// Names of global elements already emitted into the SmartObject parameter schema being
        /// built, so a property that appears in both the object list and the input list is declared
        /// once. It is cleared at the start of each schema.
        /// </summary>
        private List<string> _refElementsAdded = new List<string>();
        #region IDisposable Members
        /// <summary>
        /// Set by Dispose and the finalizer; a second Dispose call then returns at once.
        /// </summary>
        private bool _isDisposed = false;
        #endregion
        #endregion

        /// <summary>
        /// Only validates and stores the settings. The solution is not opened here, so
        /// InitializeXsn must run before UpdateXsn or UpdateSO, which read _xsn directly; the
        /// Deploy methods open it themselves when needed.
        /// </summary>
        public WorkflowFormTemplateEditor(FormTemplateObject ftObj)
        {
            if (ftObj == null)
                throw new ArgumentNullException("ftObj");
            if (!ftObj.IsLoaded)
                throw new ArgumentException("ftObj has not been loaded.");
            _ftObj = ftObj;
        }

        /// <summary>
        /// Finalizer path: Dispose(false) leaves the owned objects alone and only clears
        /// references.
        /// </summary>
        ~WorkflowFormTemplateEditor()
        {
            this.Dispose(false);
            _isDisposed = true;
        }

        #region Properties
        public FormTemplateObject FtObj
        {
            get { return _ftObj; }
        }

        /// <summary>
        /// Null until InitializeOther has run for an opened solution.
        /// </summary>
        public TaskActionControlEditor CrtlEditor
        {
            get { return _ctrlEditor; }
        }

        /// <summary>
        /// Null before InitializeXsn succeeds and after CloseXsn or disposal.
        /// </summary>
        public Solution Xsn
        {
            get { return _xsn; }
        }
        #endregion

        #region Functionality
        #region Initializing
        /// <summary>
        /// Swaps in new settings and opens the solution only when none is open. On an editor that
        /// already has an open solution it does not re-read connections or rebuild the SmartObject
        /// list.
        /// </summary>
        public void InitializeXsn(FormTemplateObject ftObj, bool raiseErrors)
        {
            if (ftObj == null)
                throw new ArgumentNullException("ftObj");
            if (!ftObj.IsLoaded)
                throw new ArgumentException("ftObj has not been loaded.");
            _ftObj = ftObj;
            if (_xsn == null || !_xsn.IsOpen)
                InitializeXsn(raiseErrors);
        }

        /// <summary>
        /// Opens the solution at the location built from the current settings, then caches existing
        /// connections and builds the control editor. If no location can be built (an unmatched
        /// location type, or an error swallowed because raiseErrors is false) it returns and leaves
        /// _xsn as it was.
        /// </summary>
        public void InitializeXsn(bool raiseErrors)
        {
            XsnLocation xsnL = CreateXsnLocation(raiseErrors);
            if (xsnL == null)
                return;
            _xsn = new Solution(xsnL);
            _xsn.Open(raiseErrors);
            InitializeOther();
        }

        /// <summary>
        /// Maps the settings' location type to a location object: a path-based location for a
        /// deployment path token or template path, a form library location, or a content type
        /// location. Any other value, or any exception when raiseErrors is false, yields null.
        /// </summary>
        private XsnLocation CreateXsnLocation(bool raiseErrors)
        {
            try
            {
                FormTemplateLocations ftl = _ftObj.Location;
                switch (ftl)
                {
                    case FormTemplateLocations.DeploymentPathToken:
                    case FormTemplateLocations.TemplatePath:
                        NetworkLocation networkLocation = new NetworkLocation(_ftObj.Path, true);

                        // Credentials are attached only to web locations; a file path location is
                        // opened without them.
                        if (networkLocation.IsWebLocation)
                        {
                            networkLocation.Credentials = _ftObj.Credentials;
                        }

                        return networkLocation;
                    case FormTemplateLocations.SPFormLibrary:
                        return new SPFormLibraryLocation(_ftObj.SPSiteUrl, _ftObj.FormLibraryTitle, _ftObj.ContentTypeName, _ftObj.Credentials, null);
                    case FormTemplateLocations.SPContentType:
                        return new SPContentTypeLocation(_ftObj.SPSiteUrl, _ftObj.ContentTypeName, _ftObj.Credentials);
                }
            }
            catch
            {
                if (raiseErrors)
                    throw;
            }
            return null;
        }

        #region InitializeOther
        /// <summary>
        /// Runs once per opened solution. The three workflow connections are looked up by SOAP
        /// action and may each be null; the Add... calls in UpdateXsn later create whatever is
        /// missing.
        /// </summary>
        private void InitializeOther()
        {
            #region Initialize Settings
            _getActionsDC = GetActionsDC();
            _canISubmitDC = GetCanISubmitDC();
            _workflowSubmitDC = GetSubmitWorkflowDC();
            #endregion

            #region Initialize SmartObjects
            // Existing SmartObject connections are parsed back into _ftObj.CurrentSOMethods.
            // AddSmartObjects clears that list first, so it reflects the template exactly as
            // opened.
            List<DataObject> els = GetSmartObjectDCs();

            AddSmartObjects(els, _ftObj.CurrentSOMethods);
            #endregion

            #region Initialize Control Editors
            // Without a task actions connection the editor gets the default connection name and a
            // path built from default prefixes; AddGetActionsDataConnection replaces the path once
            // the connection exists.
            string getActionsDCName = _defaultGetActionsDCName;
            if (_getActionsDC != null)
                getActionsDCName = _getActionsDC.Name;
            string taskActionsRepeatingPath = GetTaskActionsRepeatingPath(_getActionsDC);

            // "name" matches the last element built under taskAction in
            // CreateGetActionsInputSourceFile; the main data source namespaces are handed over
            // with it.
            _ctrlEditor = new TaskActionControlEditor(getActionsDCName, taskActionsRepeatingPath, "name", _xsn.MainDataSource.Namespaces);
            #endregion
        }

        /// <summary>
        /// Builds the repeating task action XPath. With a connection present, {0} comes from the
        /// prefix of its input source root and {1} from the prefix that input declares for the SOAP
        /// action's namespace, so the path uses the prefixes already stored in the template rather
        /// than defaults.
        /// </summary>
        private string GetTaskActionsRepeatingPath(DataObject getActionsDC)
        {
            if (getActionsDC == null)
                return string.Format(_taskActionsRepeatingPath, Utilities.DfsNamespace.Name, _ftObj.Service.Namespace.Name);
            // The input content may not be loaded yet; reading DocumentElement while it is null
            // would throw, so it is loaded first.
            if (((WebServiceAdapter)getActionsDC.Adapter).Operation.InputSource.Content == null)
                ((WebServiceAdapter)getActionsDC.Adapter).Operation.InputSource.Load();
            WebServiceAdapter adapter = getActionsDC.Adapter as WebServiceAdapter;
            string adapterOpNamespace = WebServiceOperation.GetNamespace(adapter.Operation.SoapAction);
            XmlDocument adapterInput = adapter.Operation.InputSource.Content;
            XmlNamespaceManager adapterNsMgr = Utilities.GetElementNamespaces(adapterInput.DocumentElement);
            return string.Format(_taskActionsRepeatingPath, adapterInput.DocumentElement.Prefix, adapterNsMgr.LookupPrefix(adapterOpNamespace));
        }
        #endregion
        #endregion

        #region Updating
        /// <summary>
        /// Applies the settings to the open solution and saves it. The order matters: the field
        /// group and workflow connections must exist before conversion, rules and the task pane,
        /// which read _k2Fields, _getActionsDC, _canISubmitDC and _workflowSubmitDC.
        /// </summary>
        public void UpdateXsn(FormTemplateObject ftObj)
        {
            if (ftObj == null)
            {
                throw new ArgumentNullException("ftObj");
            }

            if (!ftObj.IsLoaded)
            {
                throw new ArgumentException("ftObj has not been loaded.");
            }

            _ftObj = ftObj;

            // Only an unset trust level is changed.
            SetTrustLevel();

            // Web enablement is reapplied only to solutions that are already browser enabled,
            // making sure the submit and close toolbar commands are present.
            if (_xsn.BrowserEnable)
                SetWebEnability(_xsn.BrowserEnable);

            AddK2FieldElements();

            AddWorkflowDataConnections();

            AddSmartObjectDataConnections();

            // For browser-enabled forms the connections are converted to .udcx links in the data
            // connection folder that SPHelper prepares; connections already converted are skipped
            // by the Convert methods.
            if (_xsn.BrowserEnable)
            {
                SPHelper spHelper = new SPHelper(_ftObj);
                string spSiteUrl = spHelper.GetRootSiteUrl(false);
                string dataConnectionsFolderUrl = spHelper.AddDataConnectionFiles(false);
                ConvertWorkflowDataConnections(dataConnectionsFolderUrl, spSiteUrl, DataConnectionLinkType.relative);
                ConvertSmartObjectDataConnections(dataConnectionsFolderUrl, spSiteUrl, DataConnectionLinkType.relative);
            }

            // Open rules and the submit setup both depend on the task actions and submit
            // connections added above.
            ConfigureWorkflowOpenRules();

            ConfigureWorkflowSubmit();

            // With UseTaskPane false, the pane is removed only if it is the one this editor
            // installs.
            if (_ftObj.UseTaskPane)
                AddK2TaskPane();
            else
                RemoveK2TaskPane();

            // Only controls flagged UpdateControl have their view XSL rewritten. The template XML
            // is read again for each control, so it includes the field group added earlier in this
            // method.
            foreach (TaskActionControlObject tacObj in _ftObj.TaskActionControls)
            {
                if (!tacObj.UpdateControl)
                    continue;
                _ctrlEditor.Initialize(tacObj, _xsn.Views, _xsn.MainDataSource.GetTemplateXml());
                _ctrlEditor.UpdateXsl();
            }

            // A default view name that is not among the solution's views is ignored, and the
            // current default stays.
            if (_xsn.Views.Contains(_ftObj.DefaultView))
                _xsn.DefaultView = _xsn.Views[_ftObj.DefaultView];
            _xsn.CleanDataConnection(_ftObj);

            _xsn.Save(true);
        }

        /// <summary>
        /// SmartObject-only version of UpdateXsn. It skips the field group, workflow connections,
        /// rules, task pane and controls, but it still needs a solution opened by InitializeXsn.
        /// </summary>
        public void UpdateSO(FormTemplateObject ftObj)
        {
            if (ftObj == null)
            {
                throw new ArgumentNullException("ftObj");
            }

            if (!ftObj.IsLoaded)
            {
                throw new ArgumentException("ftObj has not been loaded.");
            }

            _ftObj = ftObj;

            SetTrustLevel();

            if (_xsn.BrowserEnable)
                SetWebEnability(_xsn.BrowserEnable);

            AddSmartObjectDataConnections();

            if (_xsn.BrowserEnable)
            {
                SPHelper spHelper = new SPHelper(_ftObj);
                string spSiteUrl = spHelper.GetRootSiteUrl(false);
                string dataConnectionsFolderUrl = spHelper.AddDataConnectionFiles(false);
                ConvertSmartObjectDataConnections(dataConnectionsFolderUrl, spSiteUrl, DataConnectionLinkType.relative);
            }
            _xsn.Save(true);
        }

        #region Form Settings
        #region Initializing
        /// <summary>
        /// Any trust level already set is kept; only TrustLevels.unknown is raised to domain.
        /// </summary>
        private void SetTrustLevel()
        {
            if (_xsn.FormOptions.SecurityTrust.TrustLevel == TrustLevels.unknown)
                _xsn.FormOptions.SecurityTrust.TrustLevel = TrustLevels.domain;
        }

        /// <summary>
        /// Records the flag and, when enabling, adds the submit and close toolbar commands once
        /// each. Disabling clears the flag but removes no commands.
        /// </summary>
        private void SetWebEnability(bool webEnable)
        {
            _xsn.FormOptions.Compatibility.IsWebEnabled = webEnable;
            if (!webEnable)
                return;

            if (!_xsn.FormOptions.Browser.ToolbarCommands.Contains(ToolbarCommandActions.submit))
                _xsn.FormOptions.Browser.ToolbarCommands.Add(ToolbarCommandActions.submit);

            if (!_xsn.FormOptions.Browser.ToolbarCommands.Contains(ToolbarCommandActions.close))
                _xsn.FormOptions.Browser.ToolbarCommands.Add(ToolbarCommandActions.close);
        }

        /// <summary>
        /// A non-null result from IsFeatureSupported means the format version cannot hold rules, so
        /// no open rules are written. Otherwise the open rules end up as: the switch rules first
        /// (inserted at the front), then the other existing rules, then the clear rule if enabled,
        /// then the get task actions rule (both appended).
        /// </summary>
        private void ConfigureWorkflowOpenRules()
        {
            if (Utilities.IsFeatureSupported(_xsn.FormatVersion, Features.Rules) != null)
                return;
            ConfigureClearActionFieldRules(_xsn.FormOptions.OpenSave.OpenRules);
            ConfigureSwitchViewRules(_xsn.FormOptions.OpenSave.OpenRules);
            ConfigureGetTaskActionsRule(_xsn.FormOptions.OpenSave.OpenRules);
        }

        /// <summary>
        /// When rules are available, submission runs through the "Submit Workflow" rule and the
        /// submit options are set to use rules; otherwise the submit connection becomes the single
        /// submit destination. In both cases the button is enabled and captioned, a status dialog
        /// is shown and the form closes after submit.
        /// </summary>
        private void ConfigureWorkflowSubmit()
        {
            if (Utilities.IsFeatureSupported(_xsn.FormatVersion, Features.Rules) == null)
            {
                ConfigureWorkflowSubmitRule(_xsn.FormOptions.Submit.Rules);
                _xsn.FormOptions.Submit.ConfigureSubmitUsingRules();
            }
            else
                _xsn.FormOptions.Submit.ConfigureSingleDestinationSubmit(_workflowSubmitDC);
            _xsn.FormOptions.Submit.DisableSubmitButton = false;
            _xsn.FormOptions.Submit.SubmitButtonCaption = "Su&bmit";
            _xsn.FormOptions.Submit.ShowSubmitStatusDialog = true;
            _xsn.FormOptions.Submit.OnAfterSubmit = AfterSubmitOptions.close;
        }
        #endregion
        #endregion

        #region Task Panes
        /// <summary>
        /// Copies the rewritten task pane HTML, its CSS and every GIF into the solution's resource
        /// files, replacing the content of any that already exist, and then points the task pane at
        /// the HTML resource.
        /// </summary>
        private void AddK2TaskPane()
        {
            DirectoryInfo ipResources = Common.GetIpResourceFilesDirectory();

            FileInfo taskPaneFile = GetTaskPaneFile(ipResources);
            List<FileInfo> supportingFiles = GetSupportingTaskPaneFiles(ipResources);
            // first add them to the resources
            if (!_xsn.ResourceFiles.Contains(taskPaneFile.Name, true))
                _xsn.ResourceFiles.Add(new ResourceFile(taskPaneFile.Name, Utilities.GetBytes(taskPaneFile.FullName)));
            else
                _xsn.ResourceFiles[taskPaneFile.Name].SetContent(Utilities.GetBytes(taskPaneFile.FullName));
            foreach (FileInfo fi in supportingFiles)
            {
                if (!_xsn.ResourceFiles.Contains(fi.Name, true))
                    _xsn.ResourceFiles.Add(new ResourceFile(fi.Name, Utilities.GetBytes(fi.FullName)));
                else
                    _xsn.ResourceFiles[fi.Name].SetContent(Utilities.GetBytes(fi.FullName));
            }
            ResourceFile tpResourceFile = _xsn.ResourceFiles[taskPaneFile.Name];
            _xsn.FormOptions.Programming.TaskPane.SetTaskPane(Resource._taskPaneCaption, tpResourceFile);
        }

        /// <summary>
        /// Picks one HTML file for format versions at or below InfoPath2003 and the other for newer
        /// versions. It copies the file into the parent of the solution files folder, overwriting
        /// any earlier copy, and rewrites that copy. The returned FileInfo refers to the copy, so
        /// resources get the rewritten content and the file in the resource folder is left as it
        /// was.
        /// </summary>
        private FileInfo GetTaskPaneFile(DirectoryInfo ipResources)
        {
            FileInfo taskPaneFile = null;
            if (_xsn.FormatVersion.CompareTo(SolutionFormatVersions.InfoPath2003) <= 0)
                taskPaneFile = new FileInfo(Path.Combine(ipResources.FullName, Resource._taskPaneHtm));
            else
                taskPaneFile = new FileInfo(Path.Combine(ipResources.FullName, Resource._newTaskPaneHtm));
            taskPaneFile = taskPaneFile.CopyTo(Path.Combine(_xsn.SolutionFiles.Parent.FullName, taskPaneFile.Name), true);
            // Refresh reloads the cached file attributes before ChangeTaskPaneFile checks Exists
            // on the copy.
            taskPaneFile.Refresh();
            ChangeTaskPaneFile(taskPaneFile);
            return taskPaneFile;
        }

        /// <summary>
        /// Rewrites the task pane script with values from this template: the default view, the
        /// editable namespace, the can-submit connection name, the namespace prefixes, the template
        /// root and the field list. It dereferences _canISubmitDC and _k2Fields, so it must run
        /// after the field and connection steps.
        /// </summary>
        private void ChangeTaskPaneFile(FileInfo taskPaneFile)
        {
            if (!taskPaneFile.Exists)
                throw new FileNotFoundException();
            StreamReader sr = null;
            StreamWriter sw = null;
            StringBuilder output = new StringBuilder();

            try
            {
                // The settings' default view wins when it names an existing view; otherwise the
                // solution's current default is used.
                string defaultView = _xsn.DefaultView.Name;
                if (!string.IsNullOrEmpty(_ftObj.DefaultView) && _xsn.Views.Contains(_ftObj.DefaultView))
                    defaultView = _ftObj.DefaultView;
                sr = new StreamReader(taskPaneFile.FullName);
                output = Common.ChangeScriptLines(sr,
                    "gobjXDocument",
                    _xsn.MainDataSource.EditableNamespace.Name,
                    defaultView,
                    _canISubmitDC.Name,
                    Utilities.DfsNamespace.Name,
                    _ftObj.Service.Namespace.Name,
                    GetTemplateRootNode(),
                    _xsn.MainDataSource.Namespaces,
                    _k2Fields);
                // The reader is closed before a writer opens the same path, because the output
                // replaces the file in place. The finally block also closes both streams if an
                // exception occurs.
                Common.CloseStreams(sr, null);
                // append is false, so the file is truncated and written as UTF-8.
                sw = new StreamWriter(taskPaneFile.FullName, false, Encoding.UTF8);
                sw.Write(output.ToString());
            }
            catch
            {
                throw;
            }
            finally
            {
                Common.CloseStreams(sr, sw);
            }
        }

        /// <summary>
        /// Parses the main data source's template XML with XmlResolver set to null, so no external
        /// resources are fetched, and returns its root element.
        /// </summary>
        private XmlNode GetTemplateRootNode()
        {
            XmlDocument templateDoc = new XmlDocument();
            templateDoc.XmlResolver = null;
            templateDoc.LoadXml(_xsn.MainDataSource.GetTemplateXml());
            return templateDoc.DocumentElement;
        }

        /// <summary>
        /// Returns the task pane CSS file followed by every .gif in the resource folder.
        /// GetFiles(...)[0] throws IndexOutOfRangeException when no file matches the CSS name.
        /// </summary>
        private List<FileInfo> GetSupportingTaskPaneFiles(DirectoryInfo ipResources)
        {
            List<FileInfo> files = new List<FileInfo>();
            FileInfo cssFile = ipResources.GetFiles(Resource._taskPaneCss)[0];
            files.Add(cssFile);
            foreach (FileInfo imageFile in ipResources.GetFiles("*.gif"))
            {
                files.Add(imageFile);
            }
            return files;
        }

        /// <summary>
        /// Removes the pane only when the solution uses a task pane whose file name equals this
        /// editor's pane file, so a different task pane stays in place. GetTaskPaneFile still
        /// copies and rewrites the pane file beside the solution before this check is made.
        /// </summary>
        private void RemoveK2TaskPane()
        {
            DirectoryInfo ipResources = Common.GetIpResourceFilesDirectory();
            FileInfo taskPaneFile = GetTaskPaneFile(ipResources);
            List<FileInfo> supportingFiles = GetSupportingTaskPaneFiles(ipResources);
            if (!_xsn.FormOptions.Programming.TaskPane.UseTaskPane
                || !_xsn.FormOptions.Programming.TaskPane.File.Name.Equals(taskPaneFile.Name))
                return;
            _xsn.FormOptions.Programming.TaskPane.DeleteTaskPane();
            if (_xsn.ResourceFiles.Contains(taskPaneFile.Name, true))
                _xsn.ResourceFiles.Remove(taskPaneFile.Name);
            // Each supporting file is removed only if the resources contain it.
            foreach (FileInfo fi in supportingFiles)
            {
                if (_xsn.ResourceFiles.Contains(fi.Name, true))
                    _xsn.ResourceFiles.Remove(fi.Name);
            }
        }
        #endregion

        #region Data Sources
        /// <summary>
        /// Rebuilds _k2Fields and adds a group named InfoPathHelper.K2NodeName under the template
        /// root, with one string element per field key. A main data source that is not editable is
        /// accepted only when every field already exists; otherwise the resource error is thrown.
        /// </summary>
        private void AddK2FieldElements()
        {
            _k2Fields = new K2FieldList(this);
            if (!HasAllK2Fields() && !_xsn.MainDataSource.IsEditable)
                throw new Exception(FormTemplate.Resources.Resource.errorCannotWorkFlowIntegrateFormNotEditable);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(_xsn.MainDataSource.GetTemplateXml());

            // The parent XPath is built from the current template's root element, so the group
            // sits directly under the root.
            DataSourceGroup k2Group = new DataSourceGroup(InfoPathHelper.K2NodeName, Utilities.BuildXPath(xmlDoc.DocumentElement), false);
            foreach (string key in _k2Fields.Keys)
                k2Group.Items.Add(new DataSourceElement(key, typeof(System.String), _k2Fields[key]));

            _xsn.MainDataSource.Add(k2Group);
        }

        /// <summary>
        /// Returns false when the field node is missing, has no children, or lacks any key as a
        /// descendant in the node's own namespace. An empty field list together with a non-empty
        /// node returns true.
        /// </summary>
        private bool HasAllK2Fields()
        {
            XmlDocument templateDoc = new XmlDocument();
            templateDoc.XmlResolver = null;
            templateDoc.LoadXml(_xsn.MainDataSource.GetTemplateXml());
            XmlNode k2Node = InfoPathHelper.GetK2Node(templateDoc);
            if (k2Node == null || !k2Node.HasChildNodes)
                return false;
            foreach (string key in _k2Fields.Keys)
            {
                if ((k2Node as XmlElement).GetElementsByTagName(key, k2Node.NamespaceURI).Count < 1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the template XML as it must look once deployed. It is empty when no solution is
        /// open and stored XML when the form is not deployed elsewhere; otherwise the path and
        /// version are replaced by the deployment path token and by the URN followed by the file
        /// version token. Deployment locations other than a path token or a form library fall
        /// through to the unmodified XML.
        /// </summary>
        internal string GetTemplateXml()
        {
            if (_xsn == null || !_xsn.IsOpen)
                return string.Empty;
            if (!_ftObj.DeployElseWhere)
                return _xsn.MainDataSource.GetTemplateXml();
            string correctedPath = string.Empty;
            string versionToken = string.Empty;
            // urn
            versionToken = string.Format("{0}{1}", InfoPathHelper.URN, InfoPathHelper.URNwithFileVersionToken);
            // Network deployment: the path becomes the deployment path token, the version token
            // and ".xsn", the same shape as DeployToNetworkLocation's name with the version
            // inserted before ".xsn".
            if (_ftObj.DeploymentLocation == FormTemplateLocations.DeploymentPathToken)
            {
                correctedPath = string.Format("{0}{1}.xsn", InfoPathHelper.DeploymentPathToken, InfoPathHelper.URNwithFileVersionToken);
                return _xsn.MainDataSource.GetTemplateXml(correctedPath, versionToken);
            }
            else if (_ftObj.DeploymentLocation == FormTemplateLocations.SPFormLibrary)
            {
                // Content type deployment uses the default form template library under the token
                // and keeps the solution's file name unchanged.
                if (_ftObj.AddAsContentType)
                {
                    correctedPath = Utilities.CombineWebPaths(InfoPathHelper.DeploymentPathToken, Common.DefaultFormTemplateLibraryUrl);
                    correctedPath = General.CombineWebPaths(correctedPath, _xsn.FileName);
                }
                else
                {
                    // A form library publish without a content type places the template at
                    // Forms/<file name><version token>.xsn under the deployment path, with the
                    // file name trimmed as in DeployToSPFormLibrary.
                    string fileName = _xsn.FileName;
                    if (fileName.EndsWith(".xsn", StringComparison.OrdinalIgnoreCase))
                        fileName = fileName.Substring(0, fileName.Length - 4);
                    // Example: "Leave-myXSD.xsn" loses ".xsn" to give "Leave-myXSD", and then
                    // everything from "-myXSD" onward, leaving "Leave".
                    if (fileName.ToLower().Contains("-myxsd"))
                        fileName = fileName.Substring(0, fileName.IndexOf("-myXSD", StringComparison.OrdinalIgnoreCase));
                    correctedPath = Utilities.CombineWebPaths(InfoPathHelper.DeploymentPathToken, "Forms/" + fileName + InfoPathHelper.URNwithFileVersionToken + ".xsn");
                }
                return _xsn.MainDataSource.GetTemplateXml(correctedPath, versionToken);
            }
            return _xsn.MainDataSource.GetTemplateXml();
        }

        /// <summary>
        /// Adds the field group to the main data source and calls Update before returning its
        /// schema file names, so the schemas include the fields. The open solution is changed but
        /// not saved.
        /// </summary>
        internal string[] GetPreviewSchemas()
        {
            AddK2FieldElements();
            _xsn.Update();
            return _xsn.MainDataSource.SchemaFiles;
        }
        #endregion

        #region Data Connections
        #region Workflow
        /// <summary>
        /// Order: get actions, can submit, submit. Each method reuses existing connections when its
        /// cached field is set and creates a new connection otherwise.
        /// </summary>
        private void AddWorkflowDataConnections()
        {
            AddGetActionsDataConnection();
            AddCanISubmitDataConnection();
            AddSubmitWorkflowDataConnection();
        }

        #region GetActions
        /// <summary>
        /// Returns the first connection whose SOAP action matches the get actions operation, or
        /// null.
        /// </summary>
        private DataObject GetActionsDC()
        {
            List<DataObject> getActionsDataConnections = GetActionsDCs();
            if (getActionsDataConnections.Count < 1)
                return null;
            return getActionsDataConnections[0];
        }

        /// <summary>
        /// When none exists, it creates a connection, adds it, adopts the adapter's namespace, sets
        /// the input source and schemas, and points the control editor's path at it. When
        /// connections exist, each one is refreshed: load on open turned off, WSDL URL set to the
        /// current service URL, input source and schemas regenerated; the first then becomes the
        /// cached one.
        /// </summary>
        private void AddGetActionsDataConnection()
        {
            if (_getActionsDC == null)
            {
                _getActionsDC = CreateGetActionsDataConnection(_ftObj.Service.GetSoapAction(_ftObj.Service.GetActionsOperation));
                _xsn.DataConnections.Add(_getActionsDC);
                // The service namespace is taken from the adapter before the input source and
                // schemas are built, because those builders use _ftObj.Service.Namespace for
                // prefixes and element names.
                _ftObj.Service.Namespace = ((WebServiceAdapter)_getActionsDC.Adapter).Namespace;
                ((WebServiceAdapter)_getActionsDC.Adapter).Operation.SetInputSource(CreateGetActionsInputSourceFile());
                _getActionsDC.SetSchemaFiles("myFields", Utilities.CreateDataFormSolutionSchema("GetInfoPathTaskActions", "GetInfoPathTaskActionsResponse", _ftObj.Service.Namespace), _ftObj.Service.CreateSchema(_xsn.FormatVersion), CreateGetActionsIOParamsSchemaFile());
                // The path built from defaults at initialization is recomputed now from the new
                // connection's own prefixes.
                _ctrlEditor.RepeatingPath = GetTaskActionsRepeatingPath(_getActionsDC);
                return;
            }
            // make sure no double lookup ui occurs!!!
            List<DataObject> getActionsDataConnections = GetActionsDCs();
            foreach (DataObject dataObject in getActionsDataConnections)
            {
                // With InitOnLoad false the connection does not query on open; the rule added by
                // ConfigureGetTaskActionsRule fills its inputs and then runs the query.
                dataObject.InitOnLoad = false;
                // Each connection's namespace is adopted before its own schemas are built, so
                // every connection gets matching prefixes; after the loop the service namespace is
                // the last connection's.
                _ftObj.Service.Namespace = ((WebServiceAdapter)dataObject.Adapter).Namespace;
                ((WebServiceAdapter)dataObject.Adapter).WsdlUrl = _ftObj.Service.ServiceUrl;
                ((WebServiceAdapter)dataObject.Adapter).Operation.SetInputSource(CreateGetActionsInputSourceFile());
                dataObject.SetSchemaFiles("myFields", Utilities.CreateDataFormSolutionSchema("GetInfoPathTaskActions", "GetInfoPathTaskActionsResponse", _ftObj.Service.Namespace), _ftObj.Service.CreateSchema(_xsn.FormatVersion), CreateGetActionsIOParamsSchemaFile());
            }
            _getActionsDC = getActionsDataConnections[0];
        }

        private List<DataObject> GetActionsDCs()
        {
            return GetReceiveDataConnections(_ftObj.Service.GetSoapAction(_ftObj.Service.GetActionsOperation));
        }

        /// <summary>
        /// Builds a receive connection with a unique name derived from the default, the service
        /// URL, the given SOAP action, a fresh input source and three schemas: the data form
        /// wrapper for the request and response elements, the service schema for the format
        /// version, and the task action parameter schema.
        /// </summary>
        private DataObject CreateGetActionsDataConnection(string soapAction)
        {
            string dcName = Utilities.GetNewName(_defaultGetActionsDCName, _xsn.DataConnections);
            string serviceUrl = _ftObj.Service.ServiceUrl;
            WebServiceAdapter dcAdapter = new WebServiceAdapter(dcName, serviceUrl, soapAction, CreateGetActionsInputSourceFile());
            string adaptFieldsName = "myFields";
            XmlSchema schemasFile = Utilities.CreateDataFormSolutionSchema("GetInfoPathTaskActions", "GetInfoPathTaskActionsResponse", _ftObj.Service.Namespace);
            XmlSchema schemaSet = _ftObj.Service.CreateSchema(_xsn.FormatVersion);
            XmlSchema schema = CreateGetActionsIOParamsSchemaFile();
            DataObject dataObject = new DataObject(dcName, false, adaptFieldsName, schemasFile, schemaSet, schema, dcAdapter);
            return dataObject;
        }

        /// <summary>
        /// Builds the input document. myFields holds queryFields with an empty connection string
        /// and serial number, and dataFields with an empty response down to
        /// taskActions/taskAction/name. Those last three elements are created without a namespace,
        /// which is why the repeating path names them without a prefix.
        /// </summary>
        private XmlDocument CreateGetActionsInputSourceFile()
        {
            XmlDocument inputSourceDoc = new XmlDocument();
            // The root carries declarations for the service, editable, SOAP envelope, XSI and XSD
            // namespaces, so callers can resolve prefixes with GetElementNamespaces on the root,
            // as GetTaskActionsRepeatingPath does.
            XmlElement nodeMyFields = inputSourceDoc.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "myFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _ftObj.Service.Namespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _xsn.MainDataSource.EditableNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.SoapEnvelopeNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.XsiNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.XsdNamespace);
            XmlElement nodeQueryFields = nodeMyFields.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "queryFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement nodeGetActions = nodeQueryFields.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "GetInfoPathTaskActions", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeWorkflowConnectionString = nodeGetActions.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "workflowConnectionString", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeWorklistItemSerialNumber = nodeGetActions.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "worklistItemSerialNumber", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            nodeWorkflowConnectionString.InnerText = string.Empty;
            nodeWorklistItemSerialNumber.InnerText = string.Empty;
            XmlElement nodeDataFields = nodeMyFields.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "dataFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement nodeGetActionsResponse = nodeDataFields.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "GetInfoPathTaskActionsResponse", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeGetActionsResult = nodeGetActionsResponse.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "GetInfoPathTaskActionsResult", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeTaskActions = nodeGetActionsResult.AppendChild(inputSourceDoc.CreateElement("taskActions")) as XmlElement;
            XmlElement nodeTaskAction = nodeTaskActions.AppendChild(inputSourceDoc.CreateElement("taskAction")) as XmlElement;
            XmlElement nodeTaskActionName = nodeTaskAction.AppendChild(inputSourceDoc.CreateElement("name")) as XmlElement;
            return inputSourceDoc;
        }

        /// <summary>
        /// Schema for the task action elements, which have no namespace. taskActions holds zero or
        /// more references to the global taskAction; taskAction holds an optional local name
        /// element; and a separate global name element is typed xsd:string.
        /// </summary>
        private XmlSchema CreateGetActionsIOParamsSchemaFile()
        {
            XmlSchema inputSource = new XmlSchema();
            inputSource.Namespaces.Add(_xsn.MainDataSource.EditableNamespace.Name, _xsn.MainDataSource.EditableNamespace.Namespace);
            inputSource.Namespaces.Add(Utilities.DfsNamespace.Name, Utilities.DfsNamespace.Namespace);
            inputSource.Namespaces.Add(_ftObj.Service.Namespace.Name, _ftObj.Service.Namespace.Namespace);
            inputSource.Namespaces.Add(Utilities.SoapEnvelopeNamespace.Name, Utilities.SoapEnvelopeNamespace.Namespace);
            inputSource.Namespaces.Add(Utilities.XsiNamespace.Name, Utilities.XsiNamespace.Namespace);

            XmlSchemaComplexType complexType1 = null;
            XmlSchemaSequence sequence1 = null;
            XmlSchemaComplexType complexType2 = null;

            complexType1 = new XmlSchemaComplexType();
            sequence1 = new XmlSchemaSequence();
            // tasksActionsNode
            XmlSchemaElement taskActionsNode = new XmlSchemaElement();
            taskActionsNode.Name = "taskActions";
            taskActionsNode.SchemaType = complexType1;
            complexType1.Particle = sequence1;
            inputSource.Items.Add(taskActionsNode);

            // taskActionsNode reference
            XmlSchemaElement refTaskActionNode = new XmlSchemaElement();
            // The reference's qualified name has no namespace, matching the unqualified elements
            // in the input source.
            refTaskActionNode.RefName = new XmlQualifiedName("taskAction");
            refTaskActionNode.MinOccurs = 0;
            refTaskActionNode.MaxOccursString = "unbounded";
            sequence1.Items.Add(refTaskActionNode);

            complexType2 = new XmlSchemaComplexType();
            XmlSchemaAll all2 = new XmlSchemaAll();
            // tasksActionNode
            XmlSchemaElement taskActionNode = new XmlSchemaElement();
            taskActionNode.Name = "taskAction";
            taskActionNode.SchemaType = complexType2;
            complexType2.Particle = all2;
            inputSource.Items.Add(taskActionNode);

            // taskActionNameElement
            XmlSchemaElement taskActionNameElement = new XmlSchemaElement();
            taskActionNameElement.Name = "name";
            taskActionNameElement.MinOccurs = 0;
            taskActionNameElement.MaxOccurs = 1;
            all2.Items.Add(taskActionNameElement);

            // reference element
            XmlSchemaElement refElement = new XmlSchemaElement();
            refElement.Name = "name";
            refElement.SchemaTypeName = new XmlQualifiedName("string", Utilities.XsdNamespace.Namespace);
            inputSource.Items.Add(refElement);

            return inputSource;
        }
        #endregion

        #region SubmitWorkflow
        /// <summary>
        /// Returns the first matching submit adapter, including a form's single web service submit
        /// destination, or null.
        /// </summary>
        private WebServiceAdapter GetSubmitWorkflowDC()
        {
            List<WebServiceAdapter> submitWorkflowAdapters = GetSubmitWorkflowDCs();
            if (submitWorkflowAdapters.Count < 1)
                return null;
            return submitWorkflowAdapters[0];
        }

        /// <summary>
        /// Follows the same create-or-refresh pattern as AddGetActionsDataConnection. The submit
        /// connection, however, is a bare adapter: there are no schemas to set and no load-on-open
        /// flag to clear.
        /// </summary>
        private void AddSubmitWorkflowDataConnection()
        {
            if (_workflowSubmitDC == null)
            {
                // The adapter's namespace is adopted before its input source is built, as for the
                // other connections.
                _workflowSubmitDC = CreateWorkflowSubmitDataConnection(_ftObj.Service.GetSoapAction(_ftObj.Service.SubmitWorkflowOperation));
                _xsn.DataConnections.Add(_workflowSubmitDC);
                _ftObj.Service.Namespace = _workflowSubmitDC.Namespace;
                _workflowSubmitDC.Operation.SetInputSource(CreateWorkflowSubmitInputSourceFile());
                return;
            }
            // make sure no double lookup ui occurs!!!
            List<WebServiceAdapter> submitWorkflowAdapters = GetSubmitWorkflowDCs();
            foreach (WebServiceAdapter wsAdapter in submitWorkflowAdapters)
            {
                _ftObj.Service.Namespace = wsAdapter.Namespace;
                wsAdapter.WsdlUrl = _ftObj.Service.ServiceUrl;
                wsAdapter.Operation.SetInputSource(CreateWorkflowSubmitInputSourceFile());
            }
            _workflowSubmitDC = submitWorkflowAdapters[0];
        }

        private List<WebServiceAdapter> GetSubmitWorkflowDCs()
        {
            return GetSubmitWSDataConnections(_ftObj.Service.GetSoapAction(_ftObj.Service.SubmitWorkflowOperation));
        }

        /// <summary>
        /// The adapter places the form into infoPathFormXml under dataFields. When the format
        /// version supports submitting as a string, "/" is passed with the extra flag true;
        /// otherwise the path of the main data source's root element is passed.
        /// </summary>
        private WebServiceAdapter CreateWorkflowSubmitDataConnection(string soapAction)
        {
            string dcName = Utilities.GetNewName(_defaultWorkflowSubmitDCName, _xsn.DataConnections);
            string serviceUrl = _ftObj.Service.ServiceUrl;
            WebServiceAdapter wsAdapter = null;
            string xPath = string.Format("/{0}:myFields/{0}:dataFields/{1}:SubmitInfoPathData/{1}:infoPathFormXml", Utilities.DfsNamespace.Name, _ftObj.Service.Namespace.Name);
            if (Utilities.IsFeatureSupported(_xsn.FormatVersion, Features.SubmitAsString) == null)
            {
                wsAdapter = new WebServiceAdapter(dcName, serviceUrl, soapAction, CreateWorkflowSubmitInputSourceFile(), xPath, "/", true);
            }
            else
            {
                wsAdapter = new WebServiceAdapter(dcName, serviceUrl, soapAction, CreateWorkflowSubmitInputSourceFile(), xPath, string.Format("/{0}", _xsn.MainDataSource.RootElement.Name));
            }
            return wsAdapter;
        }

        /// <summary>
        /// Minimal input document holding only dataFields/SubmitInfoPathData/infoPathFormXml, the
        /// node that the XPath in CreateWorkflowSubmitDataConnection targets.
        /// </summary>
        private XmlDocument CreateWorkflowSubmitInputSourceFile()
        {
            XmlDocument inputSourceDoc = new XmlDocument();
            XmlElement nodeMyFields = inputSourceDoc.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "myFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _ftObj.Service.Namespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _xsn.MainDataSource.EditableNamespace);
            XmlElement nodeDataFields = nodeMyFields.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "dataFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement nodeGetActionsResponse = nodeDataFields.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "SubmitInfoPathData", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeGetActionsResult = nodeGetActionsResponse.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "infoPathFormXml", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            nodeGetActionsResult.InnerText = string.Empty;
            return inputSourceDoc;
        }
        #endregion

        #region CanISubmit
        /// <summary>
        /// Returns the first can-submit connection, or null.
        /// </summary>
        private DataObject GetCanISubmitDC()
        {
            List<DataObject> getActionsDataConnections = GetCanISubmitDCs();
            if (getActionsDataConnections.Count < 1)
                return null;
            return getActionsDataConnections[0];
        }

        /// <summary>
        /// Mirrors AddGetActionsDataConnection for the can-submit operation, with one difference:
        /// only the wrapper and service schemas are set, and there is no parameter schema.
        /// </summary>
        private void AddCanISubmitDataConnection()
        {
            if (_canISubmitDC == null)
            {
                _canISubmitDC = CreateCanISubmitDataConnection(_ftObj.Service.GetSoapAction(_ftObj.Service.CanISubmitOperation));
                _xsn.DataConnections.Add(_canISubmitDC);
                _ftObj.Service.Namespace = ((WebServiceAdapter)_canISubmitDC.Adapter).Namespace;
                ((WebServiceAdapter)_canISubmitDC.Adapter).Operation.SetInputSource(CreateCanISubmitInputSourceFile());
                // Two schemas only; the can-submit response has no repeating task action
                // structure.
                _canISubmitDC.SetSchemaFiles("myFields", Utilities.CreateDataFormSolutionSchema("CanISubmit", "CanISubmitResponse", _ftObj.Service.Namespace), _ftObj.Service.CreateSchema(_xsn.FormatVersion));
                return;
            }
            // make sure no double lookup ui occurs!!!
            List<DataObject> canISubmitDCs = GetCanISubmitDCs();
            foreach (DataObject dataObject in canISubmitDCs)
            {
                // As with get actions, load on open is turned off for existing can-submit
                // connections.
                dataObject.InitOnLoad = false;
                _ftObj.Service.Namespace = ((WebServiceAdapter)dataObject.Adapter).Namespace;
                ((WebServiceAdapter)dataObject.Adapter).WsdlUrl = _ftObj.Service.ServiceUrl;
                ((WebServiceAdapter)dataObject.Adapter).Operation.SetInputSource(CreateCanISubmitInputSourceFile());
                dataObject.SetSchemaFiles("myFields", Utilities.CreateDataFormSolutionSchema("CanISubmit", "CanISubmitResponse", _ftObj.Service.Namespace), _ftObj.Service.CreateSchema(_xsn.FormatVersion));
            }
            _canISubmitDC = canISubmitDCs[0];
        }

        private List<DataObject> GetCanISubmitDCs()
        {
            return GetReceiveDataConnections(_ftObj.Service.GetSoapAction(_ftObj.Service.CanISubmitOperation));
        }

        private DataObject CreateCanISubmitDataConnection(string soapAction)
        {
            string dcName = Utilities.GetNewName(_defaultCanISubmitDCName, _xsn.DataConnections);
            string serviceUrl = _ftObj.Service.ServiceUrl;
            WebServiceAdapter dcAdapter = new WebServiceAdapter(dcName, serviceUrl, soapAction, CreateCanISubmitInputSourceFile());
            string adaptFieldsName = "myFields";
            XmlSchema schemasFile = Utilities.CreateDataFormSolutionSchema("CanISubmit", "CanISubmitResponse", _ftObj.Service.Namespace);
            XmlSchema schemaSet = _ftObj.Service.CreateSchema(_xsn.FormatVersion);
            DataObject dataObject = new DataObject(dcName, false, adaptFieldsName, schemasFile, schemaSet, dcAdapter);
            return dataObject;
        }

        /// <summary>
        /// Same shape as the get actions input document. The result is preset to "false", so the
        /// field holds "false" until a query replaces it.
        /// </summary>
        private XmlDocument CreateCanISubmitInputSourceFile()
        {
            XmlDocument inputSourceDoc = new XmlDocument();
            XmlElement nodeMyFields = inputSourceDoc.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "myFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _ftObj.Service.Namespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _xsn.MainDataSource.EditableNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.SoapEnvelopeNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.XsiNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.XsdNamespace);
            XmlElement nodeQueryFields = nodeMyFields.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "queryFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement nodeGetActions = nodeQueryFields.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "CanISubmit", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeWorkflowConnectionString = nodeGetActions.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "workflowConnectionString", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeWorklistItemSerialNumber = nodeGetActions.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "worklistItemSerialNumber", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            nodeWorkflowConnectionString.InnerText = string.Empty;
            nodeWorklistItemSerialNumber.InnerText = string.Empty;
            XmlElement nodeDataFields = nodeMyFields.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "dataFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement nodeGetActionsResponse = nodeDataFields.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "CanISubmitResponse", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeGetActionsResult = nodeGetActionsResponse.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "CanISubmitResult", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            nodeGetActionsResult.InnerText = "false";
            return inputSourceDoc;
        }
        #endregion

        #endregion

        #region SmartObject
        /// <summary>
        /// Removes SmartObject connections whose names are no longer in SOMethods and that report
        /// no dependencies. Then, for each method, it fetches the method's properties from the
        /// server, creates or refreshes its connection, and, when AddToMainDataSource is set,
        /// rebuilds a main data source group holding Locals, InputProperties and ReturnProperties.
        /// </summary>
        private void AddSmartObjectDataConnections()
        {
            foreach (DataObject dataObject in GetSmartObjectDCs())
            {
                // A connection for which HasDependencies returns true is kept even when its method
                // was dropped from the settings.
                if (!_ftObj.SOMethods.Dictionary.ContainsKey(dataObject.Name) && !_xsn.DataConnections[dataObject.Name].HasDependencies())
                    _xsn.DataConnections.Remove(dataObject.Name);
            }

            foreach (string soMethodName in _ftObj.SOMethods.Dictionary.Keys)
            {

                InfoPathSOMethod soMethod = _ftObj.SOMethods.Dictionary[soMethodName];
                PropertyReferenceCollection soMethodInputProps;
                PropertyReferenceCollection soMethodReturnProps;
                SmartPropertyCollection soProperties;
                // The properties are fetched from the server for every method on every update, and
                // any error from that call propagates.
                GetSOObjects(soMethod, out soMethodInputProps, out soMethodReturnProps, out soProperties);
                
                // The connection is looked up by the method's key; a new one gets its name from
                // GetNewName seeded with that key.
                if (!_xsn.DataConnections.Contains(soMethodName))
                {
                    DataObject dataObject = CreateExecuteSOMethodDataConnection(_ftObj.Service.GetSoapAction(_ftObj.Service.ExecuteSOMethodOperation), soMethod, soMethodInputProps, soMethodReturnProps, soProperties);
                    _xsn.DataConnections.Add(dataObject);
                    _ftObj.Service.Namespace = ((WebServiceAdapter)dataObject.Adapter).Namespace;
                    ((WebServiceAdapter)dataObject.Adapter).Operation.SetInputSource(CreateExecuteSOMethodInputSourceFile(soMethod, soMethodInputProps, soMethodReturnProps));
                    dataObject.SetSchemaFiles("myFields", Utilities.CreateDataFormSolutionSchema("ExecuteSmartObjectMethod", "ExecuteSmartObjectMethodResponse", _ftObj.Service.Namespace), _ftObj.Service.CreateSchema(_xsn.FormatVersion), CreateExecuteSOMethodIOParamsSchemaFile(soMethod, soMethodInputProps, soMethodReturnProps, soProperties));
                }
                else
                {
                    DataObject dataObject = _xsn.DataConnections[soMethodName] as DataObject;
                    _ftObj.Service.Namespace = ((WebServiceAdapter)dataObject.Adapter).Namespace;
                    ((WebServiceAdapter)dataObject.Adapter).WsdlUrl = _ftObj.Service.ServiceUrl;
                    ((WebServiceAdapter)dataObject.Adapter).Operation.SetInputSource(CreateExecuteSOMethodInputSourceFile(soMethod, soMethodInputProps, soMethodReturnProps));
                    dataObject.SetSchemaFiles("myFields", Utilities.CreateDataFormSolutionSchema("ExecuteSmartObjectMethod", "ExecuteSmartObjectMethodResponse", _ftObj.Service.Namespace), _ftObj.Service.CreateSchema(_xsn.FormatVersion), CreateExecuteSOMethodIOParamsSchemaFile(soMethod, soMethodInputProps, soMethodReturnProps, soProperties));
                }

                if (soMethod.AddToMainDataSource)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(_xsn.MainDataSource.GetTemplateXml());
                    // The group name is "<object>_<method>" with spaces turned into underscores:
                    // object "Leave Request" and method "Get List" give "Leave_Request_Get_List".
                    // The group sits under the template root.
                    DataSourceGroup parentGroup = new DataSourceGroup(string.Format("{0}_{1}", CleanUpNameForXML(soMethod.Name), CleanUpNameForXML(soMethod.MethodName)), Utilities.BuildXPath(xmlDoc.DocumentElement), false);
                    
                    // Any existing group of that name is removed first, so the group is rebuilt
                    // from the current properties.
                    _xsn.MainDataSource.Remove(parentGroup, true);

                    _xsn.MainDataSource.Add(parentGroup);

                    // Child groups take their parent path from the parent's path plus "/my:" and
                    // the group name; the prefix is the literal "my".
                    DataSourceGroup localsGroup = new DataSourceGroup("Locals", parentGroup.ParentXPath + "/" + "my" + ":" + parentGroup.Name, false);

                    // Locals carry the seven rows of GetSOLocalParameters as string elements, each
                    // passing its row's value as the third argument.
                    string[,] soParameters = GetSOLocalParameters(soMethod);

                    for (int i = 0; i < soParameters.GetLength(0); i++)
                    {
                        localsGroup.Items.Add(new DataSourceElement(soParameters[i, 0], typeof(string), soParameters[i, 2]));
                    }

                    parentGroup.Items.Add(localsGroup);

                    // Input and return groups pass true where Locals passes false; each property
                    // becomes an element typed by getSystemTypeFromSOType.
                    DataSourceGroup inputGroup = new DataSourceGroup("InputProperties", parentGroup.ParentXPath + "/" + "my" + ":" + parentGroup.Name, true);

                    foreach (SmartProperty prop in soMethodInputProps)
                    {
                        inputGroup.Items.Add(new DataSourceElement(prop.Name, getSystemTypeFromSOType(prop.Type)));
                    }

                    parentGroup.Items.Add(inputGroup);

                    DataSourceGroup returnGroup = new DataSourceGroup("ReturnProperties", parentGroup.ParentXPath + "/" + "my" + ":" + parentGroup.Name, true);

                    foreach (SmartProperty prop in soMethodReturnProps)
                    {
                        returnGroup.Items.Add(new DataSourceElement(prop.Name, getSystemTypeFromSOType(prop.Type)));
                    }

                    parentGroup.Items.Add(returnGroup);

                    this._xsn.MainDataSource.Add(parentGroup);
                }
            }
        }

        private string CleanUpNameForXML(string name)
        {
            // XML Doc does not allow spaces in name, removed them.
            return name.Replace(" ", "_");
        }


        /// <summary>
        /// Maps SmartObject property types to CLR types for the main data source. Number becomes
        /// Int32, and any type not listed, including File and Image, falls back to String.
        /// </summary>
        private Type getSystemTypeFromSOType(PropertyType propertyType)
        {
            switch (propertyType)
            {
                case PropertyType.YesNo:
                    return typeof(Boolean);
                case PropertyType.DateTime:
                    return typeof(DateTime);
                case PropertyType.Decimal:
                    return typeof(Decimal);
                case PropertyType.Number:
                    return typeof(Int32);
                case PropertyType.Guid:
                    return typeof(Guid);
                case PropertyType.Memo:
                    return typeof(String);
                case PropertyType.Text:
                    return typeof(String);
                default:
                    return typeof(String);
            }
        }

        /// <summary>
        /// Returns all receive connections whose SOAP action is the execute-method operation, in
        /// solution order.
        /// </summary>
        private List<DataObject> GetSmartObjectDCs()
        {
            return GetReceiveDataConnections(_ftObj.Service.GetSoapAction(_ftObj.Service.ExecuteSOMethodOperation));
        }

        /// <summary>
        /// Rebuilds the method list from the existing SmartObject connections. Each connection's
        /// Locals values are read by position, so they depend on the row order in
        /// GetSOLocalParameters.
        /// </summary>
        private void AddSmartObjects(List<DataObject> dataObjects, InfoPathSOMethodCollection list)
        {
            ((DictionaryBase)list.Dictionary).Clear();
            foreach (DataObject dataObject in dataObjects)
            {
                XmlDocument inputSource = ((WebServiceAdapter)dataObject.Adapter).Operation.GetInputSource();
                XmlNamespaceManager nsmgr = Utilities.GetElementNamespaces(inputSource.DocumentElement);
                string smartObjectName = string.Format("{0}:myFields/{0}:queryFields/{1}:ExecuteSmartObjectMethod/{1}:ExecuteSmartObjectMethodInput/SmartObjectInput/Locals", Utilities.DfsNamespace.Name, nsmgr.LookupPrefix(Common.InfoPathWebServiceNamespaceUri));
                XmlNodeList smartObjectLocalsNodes = inputSource.SelectNodes(smartObjectName, nsmgr);
                InfoPathSOMethod soMethod = new InfoPathSOMethod();
                XmlNodeList soMethodLocalNodes = smartObjectLocalsNodes[0].ChildNodes;
                // The first local holds the server connection string written by
                // GetSOLocalParameters, and it is stored back into Server as it is.
                soMethod.Server = soMethodLocalNodes[WorkflowFormTemplateEditor._soLocalsServer].InnerText;
                // Connections written with only six locals have no description node; the
                // XmlNodeList indexer then returns null and an empty description is used.
                soMethod.ServerEnviromentFieldDescription = soMethodLocalNodes[_soLocalsServerDescription] != null ? soMethodLocalNodes[_soLocalsServerDescription].InnerText : "";
                // Port and list flag are parsed from text written by Port.ToString() and
                // IsListMethod.ToString(). Non-numeric port text throws FormatException, and
                // bool.Parse accepts "True" or "False" in any letter case.
                soMethod.Port = Convert.ToInt32(soMethodLocalNodes[WorkflowFormTemplateEditor._soLocalsPort].InnerText);
                soMethod.Guid = soMethodLocalNodes[WorkflowFormTemplateEditor._soLocalsGuid].InnerText;
                soMethod.Name = soMethodLocalNodes[WorkflowFormTemplateEditor._soLocalsName].InnerText;
                // The connection stores no separate display names, so the display names copy the
                // stored names.
                soMethod.DisplayName = soMethod.Name;
                soMethod.MethodName = soMethodLocalNodes[WorkflowFormTemplateEditor._soLocalsMethodName].InnerText;
                soMethod.MethodDisplayName = soMethod.MethodName;
                soMethod.IsListMethod = bool.Parse(soMethodLocalNodes[WorkflowFormTemplateEditor._soLocalsIsList].InnerText);
                list.Dictionary.Add(soMethod.GetKey(), soMethod);
            }
        }

        /// <summary>
        /// The editor is built from a form template object alone, with no project or environment
        /// to search for SmartObject definitions, so none is found locally and the server is asked.
        /// </summary>
        private SourceCode.SmartObjects.Client.SmartObject GetLocalSOObjects(Guid smartObjectGuid)
        {
            return null;
        }

        /// <summary>
        /// Fills the method's input and return properties and the object's full property list. A
        /// locally found object is used first; otherwise a client built from the method's server
        /// connection string fetches the object by Guid, and IsListMethod chooses between list and
        /// single method properties. The client is disposed in the finally block whether or not the
        /// calls succeed.
        /// </summary>
        private void GetSOObjects(InfoPathSOMethod method, out PropertyReferenceCollection soMethodInputProps, out PropertyReferenceCollection soMethodReturnProps, out SmartPropertyCollection soProperties)
        {
            // new Guid throws FormatException when the stored Guid text is not a valid Guid.
            SourceCode.SmartObjects.Client.SmartObject objLocalSO = GetLocalSOObjects(new Guid(method.Guid));
            if (objLocalSO != null)
            {
                if (method.IsListMethod)
                {
                    soMethodInputProps = objLocalSO.ListMethods[method.MethodName].InputProperties;
                    soMethodReturnProps = objLocalSO.ListMethods[method.MethodName].ReturnProperties;
                }
                else
                {
                    soMethodInputProps = objLocalSO.Methods[method.MethodName].InputProperties;
                    soMethodReturnProps = objLocalSO.Methods[method.MethodName].ReturnProperties;
                }
                soProperties = objLocalSO.Properties;
                return;
            }

            SourceCode.Workflow.Common.HostedServers.SmartObjects soClient = null;

            try
            {
                soClient = new SourceCode.Workflow.Common.HostedServers.SmartObjects(method.GetSmartObjectServerConnectionString());
                SourceCode.SmartObjects.Client.SmartObject so = soClient.GetSmartObject(new Guid(method.Guid));
                if (method.IsListMethod)
                {
                    soMethodInputProps = soClient.GetListMethodInputProperties(so, method.MethodName);
                    soMethodReturnProps = soClient.GetListMethodReturnProperties(so, method.MethodName);
                }
                else
                {
                    soMethodInputProps = soClient.GetSingleMethodInputProperties(so, method.MethodName);
                    soMethodReturnProps = soClient.GetSingleMethodReturnProperties(so, method.MethodName);
                }
                soProperties = so.Properties;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (soClient != null)
                {
                    ((SourceCode.Workflow.Common.HostedServers.Common)soClient).Dispose();
                    soClient = null;
                }
            }
        }

        /// <summary>
        /// Built the same way as the other receive connections: the unique name is derived from the
        /// method key, and the parameter schema is built from this method's properties.
        /// </summary>
        private DataObject CreateExecuteSOMethodDataConnection(string soapAction, InfoPathSOMethod method, PropertyReferenceCollection soMethodInputProps, PropertyReferenceCollection soMethodReturnProps, SmartPropertyCollection soProperties)
        {
            string dcName = Utilities.GetNewName(method.GetKey(), _xsn.DataConnections);
            string serviceUrl = _ftObj.Service.ServiceUrl;
            WebServiceAdapter dcAdapter = new WebServiceAdapter(dcName, serviceUrl, soapAction, CreateExecuteSOMethodInputSourceFile(method, soMethodInputProps, soMethodReturnProps));
            string adaptFieldsName = "myFields";
            XmlSchema schemasFile = Utilities.CreateDataFormSolutionSchema("ExecuteSmartObjectMethod", "ExecuteSmartObjectMethodResponse", _ftObj.Service.Namespace);
            XmlSchema schemaSet = _ftObj.Service.CreateSchema(_xsn.FormatVersion);
            XmlSchema schema = CreateExecuteSOMethodIOParamsSchemaFile(method, soMethodInputProps, soMethodReturnProps, soProperties);
            DataObject dataObject = new DataObject(dcName, false, adaptFieldsName, schemasFile, schemaSet, schema, dcAdapter);
            return dataObject;
        }

        /// <summary>
        /// Input and return properties of type File or Image get name and content children,
        /// matching the groups in the schema below.
        /// </summary>
        private XmlDocument CreateExecuteSOMethodInputSourceFile(InfoPathSOMethod method, PropertyReferenceCollection soMethodInputProps, PropertyReferenceCollection soMethodReturnProps)
        {
            XmlDocument inputSourceDoc = new XmlDocument();
            XmlElement nodeMyFields = inputSourceDoc.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "myFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _ftObj.Service.Namespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, _xsn.MainDataSource.EditableNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.SoapEnvelopeNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.XsiNamespace);
            Utilities.AddNamespaceToElement(inputSourceDoc.DocumentElement, null, Utilities.XsdNamespace);
            XmlElement nodeQueryFields = nodeMyFields.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "queryFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement nodeExecuteSingle = nodeQueryFields.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "ExecuteSmartObjectMethod", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeExecuteSingleInput = nodeExecuteSingle.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "ExecuteSmartObjectMethodInput", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            // SmartObjectInput and everything below it have no namespace, matching the unqualified
            // steps in the XPath that AddSmartObjects uses to find Locals.
            XmlElement nodeSmartObjectInput = nodeExecuteSingleInput.AppendChild(inputSourceDoc.CreateElement("SmartObjectInput")) as XmlElement;
            XmlElement nodeInputProperties = nodeSmartObjectInput.AppendChild(inputSourceDoc.CreateElement("InputProperties")) as XmlElement;
            foreach (SmartProperty prop in soMethodInputProps)
            {
                if (prop.Type == PropertyType.File || prop.Type == PropertyType.Image)
                {
                    XmlElement nodeFile = inputSourceDoc.CreateElement(prop.Name);

                    nodeFile.AppendChild(inputSourceDoc.CreateElement("name"));
                    nodeFile.AppendChild(inputSourceDoc.CreateElement("content"));
                    nodeInputProperties.AppendChild(nodeFile);
                }
                else
                {
                    nodeInputProperties.AppendChild(inputSourceDoc.CreateElement(prop.Name));
                }
            }
            // Locals gets one element per row of GetSOLocalParameters, named by column 0 with
            // column 2 as its text. The settings thus travel with the connection, and
            // AddSmartObjects can read them back by position.
            XmlElement nodeLocals = nodeSmartObjectInput.AppendChild(inputSourceDoc.CreateElement("Locals")) as XmlElement;
            string[,] soLocalsArray = GetSOLocalParameters(method);
            for (int i = 0; i < soLocalsArray.GetLength(0); i++)
            {
                XmlElement nodeLocalParam = nodeLocals.AppendChild(inputSourceDoc.CreateElement(soLocalsArray[i, 0])) as XmlElement;
                nodeLocalParam.InnerText = soLocalsArray[i, 2];
            }

            XmlElement nodeDataFields = nodeMyFields.AppendChild(inputSourceDoc.CreateElement(Utilities.DfsNamespace.Name, "dataFields", Utilities.DfsNamespace.Namespace)) as XmlElement;
            XmlElement nodeExecuteSingleResponse = nodeDataFields.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "ExecuteSmartObjectMethodResponse", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            XmlElement nodeExecuteSingleResult = nodeExecuteSingleResponse.AppendChild(inputSourceDoc.CreateElement(_ftObj.Service.Namespace.Name, "ExecuteSmartObjectMethodResult", _ftObj.Service.Namespace.Namespace)) as XmlElement;
            // Return properties sit under dataFields; this document holds one ReturnProperties
            // instance.
            XmlElement nodeSmartObjectReturn = nodeExecuteSingleResult.AppendChild(inputSourceDoc.CreateElement("SmartObjectReturn")) as XmlElement;
            XmlElement nodeReturnProperties = nodeSmartObjectReturn.AppendChild(inputSourceDoc.CreateElement("ReturnProperties")) as XmlElement;
            foreach (SmartProperty prop in soMethodReturnProps)
            {
                if (prop.Type == PropertyType.File || prop.Type == PropertyType.Image)
                {
                    XmlElement nodeFile = inputSourceDoc.CreateElement(prop.Name);

                    nodeFile.AppendChild(inputSourceDoc.CreateElement("name"));
                    nodeFile.AppendChild(inputSourceDoc.CreateElement("content"));
                    nodeReturnProperties.AppendChild(nodeFile);
                }
                else
                {
                    nodeReturnProperties.AppendChild(inputSourceDoc.CreateElement(prop.Name));
                }
            }
            return inputSourceDoc;
        }

        /// <summary>
        /// Builds the parameter schema: the SmartObjectInput and SmartObjectReturn wrappers, the
        /// Locals, InputProperties and ReturnProperties containers, and the global elements those
        /// containers reference. Plain properties are optional (0..1) references inside xs:all;
        /// File and Image properties become inline groups with required name and base64 content
        /// children.
        /// </summary>
        private XmlSchema CreateExecuteSOMethodIOParamsSchemaFile(InfoPathSOMethod method, PropertyReferenceCollection soMethodInputProps, PropertyReferenceCollection soMethodReturnProps, SmartPropertyCollection soProperties)
        {

            XmlSchema inputSource = new XmlSchema();
            // Reset so duplicate tracking covers only this schema; without it, names emitted for
            // an earlier method would be skipped here and left undeclared.
            this._refElementsAdded.Clear();
            inputSource.Namespaces.Add(_xsn.MainDataSource.EditableNamespace.Name, _xsn.MainDataSource.EditableNamespace.Namespace);
            inputSource.Namespaces.Add(Utilities.DfsNamespace.Name, Utilities.DfsNamespace.Namespace);
            inputSource.Namespaces.Add(_ftObj.Service.Namespace.Name, _ftObj.Service.Namespace.Namespace);
            inputSource.Namespaces.Add(Utilities.SoapEnvelopeNamespace.Name, Utilities.SoapEnvelopeNamespace.Namespace);
            inputSource.Namespaces.Add(Utilities.XsiNamespace.Name, Utilities.XsiNamespace.Namespace);
            XmlSchemaComplexType complexType1 = null;
            XmlSchemaSequence sequence1 = null;
            XmlSchemaComplexType complexType2 = null;
            XmlSchemaSequence sequence2 = null;
            complexType1 = new XmlSchemaComplexType();
            sequence1 = new XmlSchemaSequence();
            // smartObjectInputNode
            XmlSchemaElement smartObjectInputNode = new XmlSchemaElement();
            smartObjectInputNode.Name = "SmartObjectInput";
            smartObjectInputNode.SchemaType = complexType1;
            complexType1.Particle = sequence1;
            inputSource.Items.Add(smartObjectInputNode);
            // localsNode reference
            XmlSchemaElement refLocalsNode = new XmlSchemaElement();
            refLocalsNode.RefName = new XmlQualifiedName("Locals");
            // Locals and InputProperties each occur exactly once inside SmartObjectInput's
            // sequence.
            refLocalsNode.MinOccurs = 1;
            refLocalsNode.MaxOccurs = 1;
            sequence1.Items.Add(refLocalsNode);
            // inputPropertiesNode reference
            XmlSchemaElement refInputPropertiesNode = new XmlSchemaElement();
            refInputPropertiesNode.RefName = new XmlQualifiedName("InputProperties");
            refInputPropertiesNode.MinOccurs = 1;
            refInputPropertiesNode.MaxOccurs = 1;
            sequence1.Items.Add(refInputPropertiesNode);
            complexType2 = new XmlSchemaComplexType();
            sequence2 = new XmlSchemaSequence();
            // smartObjectReturnNode
            XmlSchemaElement smartObjectReturnNode = new XmlSchemaElement();
            smartObjectReturnNode.Name = "SmartObjectReturn";
            smartObjectReturnNode.SchemaType = complexType2;
            complexType2.Particle = sequence2;
            inputSource.Items.Add(smartObjectReturnNode);
            // returnPropertiesNode reference
            XmlSchemaElement refReturnPropertiesNode = new XmlSchemaElement();
            refReturnPropertiesNode.RefName = new XmlQualifiedName("ReturnProperties");
            refReturnPropertiesNode.MinOccurs = 1;
            // For list methods ReturnProperties may repeat without bound; for single methods it
            // occurs exactly once.
            if (method.IsListMethod)
                refReturnPropertiesNode.MaxOccursString = "unbounded";
            else
                refReturnPropertiesNode.MaxOccurs = 1;
            sequence2.Items.Add(refReturnPropertiesNode);
            // complexType1 and all1 are reassigned for each container; the earlier objects stay
            // attached to the elements they were given to.
            complexType1 = new XmlSchemaComplexType();
            XmlSchemaAll all1 = new XmlSchemaAll();
            // localsNode
            XmlSchemaElement localsNode = new XmlSchemaElement();
            localsNode.Name = "Locals";
            localsNode.SchemaType = complexType1;
            complexType1.Particle = all1;
            inputSource.Items.Add(localsNode);
            string[,] soLocalsArray = GetSOLocalParameters(method);
            for (int i = 0; i < soLocalsArray.GetLength(0); i++)
            {
                XmlSchemaElement refLocalsParamNode = new XmlSchemaElement();
                // References to the seven locals; their global declarations are added further
                // down, typed from column 1.
                refLocalsParamNode.RefName = new XmlQualifiedName(soLocalsArray[i, 0]);
                refLocalsParamNode.MinOccurs = 0;
                refLocalsParamNode.MaxOccurs = 1;
                all1.Items.Add(refLocalsParamNode);
            }
            complexType1 = new XmlSchemaComplexType();
            all1 = new XmlSchemaAll();
            // inputPropertiesNode
            XmlSchemaElement inputPropertiesNode = new XmlSchemaElement();
            inputPropertiesNode.Name = "InputProperties";
            inputPropertiesNode.SchemaType = complexType1;
            complexType1.Particle = all1;
            inputSource.Items.Add(inputPropertiesNode);
            foreach (SmartProperty prop in soMethodInputProps)
            {
                if (prop.Type == PropertyType.File || prop.Type == PropertyType.Image)
                {
                    // AddGroup attaches nothing when its parent is an XmlSchemaAll, so the group
                    // is added to all1 explicitly below. The name and content fields go into the
                    // group's own sequence.
                    XmlSchemaObject complexType = AddGroup(all1, prop.Name, false, false, false);
                    AddElementField(complexType, "name", "string", false, true, string.Empty);
                    AddElementField(complexType, "content", "base64Binary", false, true, string.Empty);
                    all1.Items.Add(complexType);
                }
                else
                {
                    XmlSchemaElement refInputPropertyNode = new XmlSchemaElement();
                    refInputPropertyNode.RefName = new XmlQualifiedName(prop.Name.ToString());
                    refInputPropertyNode.MinOccurs = 0;
                    refInputPropertyNode.MaxOccurs = 1;
                    all1.Items.Add(refInputPropertyNode);
                }
            }
            complexType1 = new XmlSchemaComplexType();
            all1 = new XmlSchemaAll();
            // returnPropertiesNode
            XmlSchemaElement returnPropertiesNode = new XmlSchemaElement();
            returnPropertiesNode.Name = "ReturnProperties";
            returnPropertiesNode.SchemaType = complexType1;
            complexType1.Particle = all1;
            inputSource.Items.Add(returnPropertiesNode);
            foreach (SmartProperty prop in soMethodReturnProps)
            {
                if (prop.Type == PropertyType.File || prop.Type == PropertyType.Image)
                {
                    XmlSchemaObject complexType = AddGroup(all1, prop.Name, false, false, false);
                    AddElementField(complexType, "name", "string", false, true, string.Empty);
                    AddElementField(complexType, "content", "base64Binary", false, true, string.Empty);
                    all1.Items.Add(complexType);
                }
                else
                {
                    XmlSchemaElement refReturnPropertyNode = new XmlSchemaElement();
                    refReturnPropertyNode.RefName = new XmlQualifiedName(prop.Name.ToString());
                    refReturnPropertyNode.MinOccurs = 0;
                    refReturnPropertyNode.MaxOccurs = 1;
                    all1.Items.Add(refReturnPropertyNode);
                }
            }
            // Global declarations for the locals: _soIsListMethod is xsd:boolean and the other six
            // are xsd:string.
            for (int i = 0; i < soLocalsArray.GetLength(0); i++)
            {
                XmlSchemaElement refLocalsParamNode = new XmlSchemaElement();
                refLocalsParamNode.Name = soLocalsArray[i, 0];
                refLocalsParamNode.SchemaTypeName = new XmlQualifiedName(soLocalsArray[i, 1], Utilities.XsdNamespace.Namespace);
                inputSource.Items.Add(refLocalsParamNode);
            }
            // Globals come first from the object's full property list, then from the input
            // properties; addRefElementForItem skips names already emitted and File or Image
            // types, which are declared inline.
            foreach (SmartProperty item in soProperties)
            {
                this.addRefElementForItem(inputSource, item);
            }
            foreach (SmartProperty prop in soMethodInputProps)
            {

                this.addRefElementForItem(inputSource, prop);
            }

            return inputSource;
        }

        /// <summary>
        /// Adds a nillable global element typed from the property type, unless the name was already
        /// emitted or the type maps to "File". Only names actually added are recorded, so a skipped
        /// File property leaves no entry.
        /// </summary>
        private void addRefElementForItem(XmlSchema schema, SmartProperty item)
        {
            XmlSchemaElement refPropsElement = new XmlSchemaElement();
            refPropsElement.Name = item.Name.ToString();

            if (this._refElementsAdded.Contains(refPropsElement.Name))
                return;
            string refPropType = "string";
            refPropType = getSchemaTypeFromPropertyType(item);

            if (refPropType != "File")
            {
                refPropsElement.IsNillable = true;
                refPropsElement.SchemaTypeName = new XmlQualifiedName(refPropType, Utilities.XsdNamespace.Namespace);
                schema.Items.Add(refPropsElement);
                this._refElementsAdded.Add(refPropsElement.Name);
            }
        }

        /// <summary>
        /// Maps property types to XSD built-in type names. Image and File map to the marker "File",
        /// which addRefElementForItem treats as having no simple type; Number becomes integer;
        /// unlisted types become string.
        /// </summary>
        private static string getSchemaTypeFromPropertyType(SmartProperty item)
        {
            string refPropType;
            switch (item.Type)
            {
                case PropertyType.Image:
                    refPropType = "File";
                    break;
                case PropertyType.File:
                    refPropType = "File";
                    break;
                case PropertyType.YesNo:
                    refPropType = "boolean";
                    break;
                case PropertyType.DateTime:
                    refPropType = "dateTime";
                    break;
                case PropertyType.Decimal:
                    refPropType = "decimal";
                    break;
                case PropertyType.Number:
                    refPropType = "integer";
                    break;
                default:
                    refPropType = "string";
                    break;
            }
            return refPropType;
        }

        /// <summary>
        /// Returns null when parent is null. For a schema parent it returns a named complex type
        /// with an empty sequence; for any other parent it returns an element of that name wrapping
        /// the type, whose name is cleared because a complex type nested in an element must be
        /// anonymous. The result is never attached to the parent.
        /// </summary>
        internal static XmlSchemaObject CreateComplexType(XmlSchemaObject parent, string name)
        {
            XmlSchemaObject result = null;
            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            complexType.Particle = sequence;
            complexType.Name = name;
            if (parent != null)
            {
                if (parent is XmlSchema)
                {
                    result = complexType;


                }
                else
                {
                    complexType.Name = null;
                    result = new XmlSchemaElement
                    {
                        SchemaType = complexType,
                        Name = name
                    };
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an unattached element whose anonymous complex type has simple content extending
        /// the given XSD built-in type, which leaves room to add attributes. The parent argument is
        /// not used.
        /// </summary>
        internal static XmlSchemaObject CreateSimpleType(XmlSchemaObject parent, string name, string type)
        {
            XmlSchemaElement tmp = new XmlSchemaElement { Name = name };

            XmlSchemaSimpleContent simpleContent = new XmlSchemaSimpleContent();
            XmlSchemaSimpleContentExtension simpleContentExt = new XmlSchemaSimpleContentExtension();
            simpleContentExt.BaseTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");
            simpleContent.Content = simpleContentExt;
            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            complexType.ContentModel = simpleContent;
            tmp.SchemaType = complexType;
            return tmp;
        }

        /// <summary>
        /// Creates an element with an anonymous complex type and an empty sequence, and attaches it
        /// to a schema's items or to a parent element's sequence; any other parent gets nothing
        /// attached. A parent element must already have a complex type with a sequence particle, as
        /// built here, or the cast chain yields null and throws.
        /// </summary>
        internal static XmlSchemaObject AddGroup(XmlSchemaObject parent, string name, bool repeating, bool required, bool isRootElement)
        {
            XmlSchemaElement tmp = new XmlSchemaElement();
            tmp.Name = name;
            if (repeating)
                tmp.MaxOccursString = "unbounded";
            // A root element keeps the default minOccurs even when marked required.
            if (required && !isRootElement)
                tmp.MinOccurs = 1;

            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            complexType.Particle = sequence;
            tmp.SchemaType = complexType;

            if (parent is XmlSchema)
                (parent as XmlSchema).Items.Add(tmp);
            else if (parent is XmlSchemaElement)
                (((parent as XmlSchemaElement).SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence).Items.Add(tmp);
            return tmp;
        }

        /// <summary>
        /// Creates a typed XSD element and attaches it to the parent's sequence only when the
        /// parent is an XmlSchemaElement. minOccurs is 1 when required and 0 otherwise, maxOccurs
        /// is unbounded when repeating, and a non-empty default is copied.
        /// </summary>
        internal static XmlSchemaObject AddElementField(XmlSchemaObject parent, string name, string type, bool repeating, bool required, string defaultValue)
        {
            XmlSchemaElement tmp = new XmlSchemaElement();
            tmp.Name = name;
            tmp.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");
            if (repeating)
                tmp.MaxOccursString = "unbounded";
            if (required)
                tmp.MinOccurs = 1;
            else
                tmp.MinOccurs = 0;
            if (!(string.IsNullOrEmpty(defaultValue)))
                tmp.DefaultValue = defaultValue;
            if (parent is XmlSchemaElement)
                (((parent as XmlSchemaElement).SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence).Items.Add(tmp);
            return tmp;
        }

        /// <summary>
        /// Adds an attribute to an element. When the element has no compiled type yet
        /// (ElementSchemaType stays null until the schema is compiled) or has a simple type, its
        /// named type moves into a simple-content extension that carries the attribute. A complex
        /// type takes the attribute on its simple-content extension if it has one, and on the type
        /// itself otherwise. Non-element parents get the attribute unattached.
        /// </summary>
        internal static XmlSchemaObject AddAttributeField(XmlSchemaObject parent, string name, string type, bool required, string defaultValue)
        {
            XmlSchemaAttribute tmp = new XmlSchemaAttribute();
            tmp.Name = name;
            tmp.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");
            if (!(string.IsNullOrEmpty(defaultValue)))
                tmp.DefaultValue = defaultValue;
            if (parent is XmlSchemaElement)
            {
                XmlSchemaElement parentElement = parent as XmlSchemaElement;
                if (parentElement.ElementSchemaType == null)
                {
                    XmlSchemaComplexType complexType = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simpleContent = new XmlSchemaSimpleContent();
                    XmlSchemaSimpleContentExtension simpleContentExt = new XmlSchemaSimpleContentExtension();
                    simpleContentExt.BaseTypeName = parentElement.SchemaTypeName;
                    parentElement.SchemaTypeName = null;
                    simpleContent.Content = simpleContentExt;
                    complexType.ContentModel = simpleContent;
                    parentElement.SchemaType = complexType;
                    simpleContentExt.Attributes.Add(tmp);
                }
                else if (parentElement.ElementSchemaType is XmlSchemaSimpleType)
                {
                    XmlSchemaComplexType complexType = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simpleContent = new XmlSchemaSimpleContent();
                    XmlSchemaSimpleContentExtension simpleContentExt = new XmlSchemaSimpleContentExtension();
                    simpleContentExt.BaseTypeName = parentElement.SchemaTypeName;
                    parentElement.SchemaTypeName = null;
                    simpleContent.Content = simpleContentExt;
                    complexType.ContentModel = simpleContent;
                    parentElement.SchemaType = complexType;
                    simpleContentExt.Attributes.Add(tmp);
                }
                else
                {
                    XmlSchemaComplexType complexType = parentElement.ElementSchemaType as XmlSchemaComplexType;
                    if (complexType != null)
                    {
                        XmlSchemaSimpleContent simpleContent = complexType.ContentModel as XmlSchemaSimpleContent;
                        if (simpleContent != null)
                            (simpleContent.Content as XmlSchemaSimpleContentExtension).Attributes.Add(tmp);
                        else
                            complexType.Attributes.Add(tmp);
                    }
                }
            }
            return tmp;
        }

        /// <summary>
        /// Returns the seven locals as rows of element name, XSD type name and value. The row order
        /// must match the _soLocals indexes: a method with Port 5555 and IsListMethod true yields
        /// "5555" in row 1 and "True" in row 5.
        /// </summary>
        private string[,] GetSOLocalParameters(InfoPathSOMethod method)
        {
            string[,] soParameters = new string[7, 3];
            soParameters[0, 0] = "_soServer";
            soParameters[0, 1] = "string";
            soParameters[0, 2] = method.GetSmartObjectServerConnectionString();

            soParameters[1, 0] = "_soPort";
            soParameters[1, 1] = "string";
            soParameters[1, 2] = method.Port.ToString();

            soParameters[2, 0] = "_soGuid";
            soParameters[2, 1] = "string";
            soParameters[2, 2] = method.Guid;

            soParameters[3, 0] = "_soName";
            soParameters[3, 1] = "string";
            soParameters[3, 2] = method.Name;

            soParameters[4, 0] = "_soMethodName";
            soParameters[4, 1] = "string";
            soParameters[4, 2] = method.MethodName;

            soParameters[5, 0] = "_soIsListMethod";
            soParameters[5, 1] = "boolean";
            soParameters[5, 2] = method.IsListMethod.ToString();

            soParameters[6, 0] = "_soServerFieldDescription";
            soParameters[6, 1] = "string";
            soParameters[6, 2] = method.ServerEnviromentFieldDescription;
            
            return soParameters;
        }
        #endregion

        /// <summary>
        /// Returns the data objects whose adapter is a web service adapter with this SOAP action,
        /// matched with string CompareTo, which compares culture-sensitively. The list is empty
        /// when the solution has no data objects.
        /// </summary>
        private List<DataObject> GetReceiveDataConnections(string soapAction)
        {
            List<DataObject> results = new List<DataObject>();
            if (_xsn.DataObjects.Count < 1)
                return results;
            foreach (DataObject dataObject in _xsn.DataObjects)
            {
                if (dataObject.Adapter is WebServiceAdapter
                    && ((WebServiceAdapter)dataObject.Adapter).Operation.SoapAction.CompareTo(soapAction) == 0)
                    results.Add(dataObject);
            }
            return results;
        }

        /// <summary>
        /// Collects matching web service adapters from the solution's adapters. When the form
        /// submits to a single web service destination with this SOAP action, that destination is
        /// added as well; this is where ConfigureWorkflowSubmit puts the submit connection when
        /// rules are unavailable.
        /// </summary>
        private List<WebServiceAdapter> GetSubmitWSDataConnections(string soapAction)
        {
            List<WebServiceAdapter> results = new List<WebServiceAdapter>();
            foreach (DataAdapter adapter in _xsn.DataAdapters)
            {
                if (adapter is WebServiceAdapter
                    && ((WebServiceAdapter)adapter).Operation.SoapAction.CompareTo(soapAction) == 0)
                    results.Add(adapter as WebServiceAdapter);
            }            
            if (_xsn.FormOptions.Submit.Type == SubmitTypes.SingleDestination
                && _xsn.FormOptions.Submit.SingleDestination is WebServiceAdapter
                && (_xsn.FormOptions.Submit.SingleDestination as WebServiceAdapter).Operation.SoapAction.CompareTo(soapAction) == 0)
                results.Add(_xsn.FormOptions.Submit.SingleDestination as WebServiceAdapter);
            return results;
        }
        #endregion

        #region Rules
        #region Workflow
        /// <summary>
        /// Removes the clear rule by name and re-adds it at the end only when
        /// ClearWorkflowActionsOnOpen is set, so switching the option off removes the rule on the
        /// next update.
        /// </summary>
        private void ConfigureClearActionFieldRules(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection openRules)
        {
            if (openRules.Contains(_defaultClearTaskActionsRuleName))
                openRules.Remove(_defaultClearTaskActionsRuleName);
            if (_ftObj.ClearWorkflowActionsOnOpen)
                AddClearActionFieldRules(openRules);
        }

        /// <summary>
        /// One unconditioned rule with one assignment per task action control. Each control's
        /// field, reworked against the current template XML, is assigned the XPath string literal
        /// "", so those fields start empty when the form opens.
        /// </summary>
        private void AddClearActionFieldRules(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection rules)
        {
            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule rule = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule(_defaultClearTaskActionsRuleName, string.Empty, true);
            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.AssignmentAction assignmentAction = null;
            string templateXml = _xsn.MainDataSource.GetTemplateXml();
            foreach (TaskActionControlObject tacObj in _ftObj.TaskActionControls)
            {
                assignmentAction = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.AssignmentAction(TaskActionControlEditor.ReworkXPath(templateXml, tacObj.DataSourcePath), "\"\"");
                rule.Actions.Add(assignmentAction);
            }
            rules.Add(rule);
        }

        /// <summary>
        /// Throws errorHasSwitchViewRules when any switch view action belongs to a rule not created
        /// here, before anything is removed; otherwise the earlier workflow switch rules are
        /// replaced with one rule per current view.
        /// </summary>
        private void ConfigureSwitchViewRules(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection openRules)
        {
            // Get all Switch View Actions
            List<SwitchViewAction> svActions = GetRulesWithSwitchViewAction(openRules);

            // if there are actions, check if they belong to this control
            if (!HasOnlyWorkflowSwithViewActions(svActions))
                throw new Exception(Resource.errorHasSwitchViewRules);

            // Remove all switch view rules.
            RemoveWorkflowSwitchViewRules(svActions);

            // Add Switch View Rules
            AddWorkflowSwitchViewRules(openRules);
        }

        /// <summary>
        /// Collects switch view actions across all rules, in rule order.
        /// </summary>
        private List<SwitchViewAction> GetRulesWithSwitchViewAction(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection rules)
        {
            List<SwitchViewAction> actions = new List<SwitchViewAction>();
            foreach (SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule rule in rules)
            {
                foreach (SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleAction ruleAction in rule.Actions)
                {
                    if (ruleAction is SwitchViewAction)
                        actions.Add(ruleAction as SwitchViewAction);
                }
            }
            return actions;
        }

        /// <summary>
        /// Matches by substring, so any rule whose name contains the prefix counts as one created
        /// here. An empty list returns true.
        /// </summary>
        private bool HasOnlyWorkflowSwithViewActions(List<SwitchViewAction> actions)
        {
            foreach (SwitchViewAction action in actions)
            {
                if (!action.Parent.Name.Contains(_defaultSwitchViewRuleName))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the rules by name from the rule set that owns the first action; every action
        /// here comes from the same open rule collection.
        /// </summary>
        private void RemoveWorkflowSwitchViewRules(List<SwitchViewAction> actions)
        {
            if (actions.Count < 1)
                return;
            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet ruleSet = actions[0].Parent.Parent;
            foreach (SwitchViewAction action in actions)
            {
                ruleSet.Rules.Remove(action.Parent.Name);
            }
        }

        /// <summary>
        /// Adds one rule per view, named with a counter starting at 1 and inserted at index counter
        /// - 1, so these rules run first and in view order. With views "Approve" and "Review",
        /// "Switch Workflow View 1" goes to index 0 and switches to Approve when DocumentView =
        /// "Approve", and "Switch Workflow View 2" goes to index 1 for Review.
        /// </summary>
        private void AddWorkflowSwitchViewRules(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection rules)
        {
            int viewCounter = 1;
            foreach (View view in _xsn.Views)
            {
                SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule rule = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule(string.Format("{0}{1}", _defaultSwitchViewRuleName, viewCounter), GetViewCondition(view), true);
                SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.SwitchViewAction action = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.SwitchViewAction(view);
                rule.Actions.Add(action);
                // A rule with the same name is removed first, so the insert never leaves two rules
                // with that name.
                if (rules.Contains(rule.Name))
                    rules.Remove(rule.Name);
                rules.Insert(viewCounter - 1, rule);
                viewCounter++;
            }
        }

        /// <summary>
        /// The condition compares the DocumentView field of the field group, using the editable
        /// namespace prefix, with the view name in double quotes.
        /// </summary>
        private string GetViewCondition(View view)
        {
            return string.Format("{0}:{1}/{0}:DocumentView = \"{2}\"",
                _xsn.MainDataSource.EditableNamespace.Name,
                InfoPathHelper.K2NodeName,
                view.Name);
        }

        /// <summary>
        /// Replaces the get task actions rule, which is appended at the end of the open rules.
        /// </summary>
        private void ConfigureGetTaskActionsRule(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection openRules)
        {
            if (openRules.Contains(_defaultGetTaskActionsRuleName))
                openRules.Remove(_defaultGetTaskActionsRuleName);
            AddGetTaskActionsRule(openRules);
        }

        /// <summary>
        /// Builds a rule that runs only when the SN field is not empty. It assigns the form's
        /// ConnectionString and SN fields to the connection's workflowConnectionString and
        /// worklistItemSerialNumber query fields and then queries the connection. The prefixes come
        /// from the connection's own input source, so the generated paths match it.
        /// </summary>
        private void AddGetTaskActionsRule(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection rules)
        {
            string snCondition = string.Format("{0}:{1}/{0}:SN != \"\"", _xsn.MainDataSource.EditableNamespace.Name, InfoPathHelper.K2NodeName);

            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule rule = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule(_defaultGetTaskActionsRuleName, snCondition, true);
            // The input source is loaded if needed, since its root prefix and namespaces are read
            // below.
            if (((WebServiceAdapter)_getActionsDC.Adapter).Operation.InputSource.Content == null)
                ((WebServiceAdapter)_getActionsDC.Adapter).Operation.InputSource.Load();
            WebServiceAdapter getActionsWSAdapter = _getActionsDC.Adapter as WebServiceAdapter;
            string getActionsMethodName = WebServiceOperation.GetName(getActionsWSAdapter.Operation.SoapAction);
            string getActionsNamespace = WebServiceOperation.GetNamespace(getActionsWSAdapter.Operation.SoapAction);
            XmlDocument inputSource = getActionsWSAdapter.Operation.InputSource.Content;
            XmlNamespaceManager nsmgr = Utilities.GetElementNamespaces(inputSource.DocumentElement);
            string sourceXPath = string.Format("{0}:myFields/{0}:queryFields/{1}:{2}/{1}:workflowConnectionString",
                inputSource.DocumentElement.Prefix, nsmgr.LookupPrefix(getActionsNamespace),
                getActionsMethodName);
            string actionsXPath = Utilities.BuildXPath(inputSource.SelectSingleNode(sourceXPath, nsmgr) as XmlElement, _getActionsDC.Name);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(_xsn.MainDataSource.GetTemplateXml());
            XmlNamespaceManager tmpThisNSMgr = Utilities.GetElementNamespaces(xmlDoc.DocumentElement);
            string targetElementName = string.Format("{0}:{1}/{0}:ConnectionString", 
                _xsn.MainDataSource.EditableNamespace.Name,
                InfoPathHelper.K2NodeName);
            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.AssignmentAction action = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.AssignmentAction(actionsXPath, targetElementName);
            rule.Actions.Add(action);
            sourceXPath = string.Format("{0}:myFields/{0}:queryFields/{1}:{2}/{1}:worklistItemSerialNumber",
                inputSource.DocumentElement.Prefix, nsmgr.LookupPrefix(getActionsNamespace),
                getActionsMethodName);
            actionsXPath = Utilities.BuildXPath(inputSource.SelectSingleNode(sourceXPath, nsmgr) as XmlElement, _getActionsDC.Name);
            targetElementName = string.Format("{0}:{1}/{0}:SN", _xsn.MainDataSource.EditableNamespace.Name, InfoPathHelper.K2NodeName);
            action = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.AssignmentAction(actionsXPath, targetElementName);
            rule.Actions.Add(action);
            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.QueryAction queryAction = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.QueryAction(_getActionsDC);
            rule.Actions.Add(queryAction);
            rules.Add(rule);
        }

        /// <summary>
        /// Set task action rules are removed first, so the index of "Submit Workflow" counts only
        /// the remaining rules, and that index is reused to keep the rule in place. Example: [Set
        /// Workflow Task Action 1, Other, Submit Workflow] becomes [Other, Submit Workflow] with
        /// index 1, then [Other]; the submit rule returns at 1, and the new set rules are inserted
        /// at the front.
        /// </summary>
        private void ConfigureWorkflowSubmitRule(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection submitRules)
        {
            // remove all set task action name
            RemoveSetTaskActionNameRules(submitRules);

            int workflowSubmitRuleIndex = -1;

            // remove any existing submit workflow
            if (submitRules.Contains(_defaultWorkflowSubmitRuleName))
            {
                workflowSubmitRuleIndex = submitRules.IndexOf(_defaultWorkflowSubmitRuleName);
                submitRules.Remove(_defaultWorkflowSubmitRuleName);
            }

            // Add submit workflow
            AddWorkflowSubmitRule(submitRules, workflowSubmitRuleIndex);

            // add set task action names
            AddSetTaskActionNameRules(submitRules);
        }

        /// <summary>
        /// Inserts at the earlier index when the rule existed before; otherwise appends.
        /// </summary>
        private void AddWorkflowSubmitRule(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection rules, int currentRuleIndex)
        {
            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule rule = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule(_defaultWorkflowSubmitRuleName, string.Empty, true);
            SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.SubmitAction action = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.SubmitAction(_workflowSubmitDC);
            rule.Actions.Add(action);
            if (currentRuleIndex < 0)
                rules.Add(rule);
            else
                rules.Insert(currentRuleIndex, rule);
        }

        /// <summary>
        /// Walks backwards, so removing a rule does not shift the rules still to be checked.
        /// </summary>
        private void RemoveSetTaskActionNameRules(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection rules)
        {
            for (int i = rules.Count - 1; i > -1; i--)
            {
                SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule rule = rules[i];
                if (rule.Name.Contains(_defaultSetTaskActionRuleName))
                    rules.Remove(rule.Name);
            }
        }

        /// <summary>
        /// Adds one rule per view that has a task action control. Each rule is named with a counter
        /// and conditioned on DocumentView, and it assigns the control's field to the ActionName
        /// field. Rules are inserted from index 0, so they come before the submit rule.
        /// </summary>
        private void AddSetTaskActionNameRules(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleCollection rules)
        {
            int viewCounter = 1;
            foreach (View view in _xsn.Views)
            {
                // Views without a task action control are skipped without advancing the counter,
                // so rule names and insert positions stay contiguous.
                TaskActionControlObject tacObj = TaskActionControlObject.GetObject(view.Name, _ftObj.TaskActionControls);
                if (tacObj == null)
                    continue;
                SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule rule = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.Rule(string.Format("{0}{1}", _defaultSetTaskActionRuleName, viewCounter.ToString()), GetViewCondition(view), true);
                string targetElementName = string.Format("{0}:{1}/{0}:ActionName", 
                    _xsn.MainDataSource.EditableNamespace.Name, InfoPathHelper.K2NodeName);
                string actionsXPath = TaskActionControlEditor.ReworkXPath(_xsn.MainDataSource.GetTemplateXml(), tacObj.DataSourcePath);
                if (actionsXPath.Length == 0)
                    return;
                SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.AssignmentAction action = new SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.AssignmentAction(targetElementName, actionsXPath);
                rule.Actions.Add(action);
                rules.Insert(viewCounter - 1, rule);
                viewCounter++;
            }
        }
        #endregion
        #endregion

        #region Deploy
        /// <summary>
        /// Opens the solution if needed and publishes to the deployment path with the file version
        /// inserted before every ".xsn" in it: "Leave.xsn" with version "1" becomes "Leave1.xsn".
        /// The solution is saved afterwards.
        /// </summary>
        public void DeployToNetworkLocation()
        {
            if (_xsn == null || !_xsn.IsOpen)
                InitializeXsn(true);
            string newDeploymentPath = _ftObj.DeploymentPath.Replace(".xsn", _ftObj.DeploymentFileVersion + ".xsn");
            NetworkLocation networkLocation = new NetworkLocation(newDeploymentPath, newDeploymentPath, true);
            networkLocation.Credentials = _ftObj.Credentials;
            _xsn.Publish(networkLocation);
            _xsn.Save(false);
        }

        /// <summary>
        /// Publishes to a form library. For browser forms given a data connection folder, the
        /// connections are converted to links in that folder for the publish, then reverted. When
        /// the solution itself is browser enabled, they are converted again against the folder
        /// SPHelper prepares before saving.
        /// </summary>
        public void DeployToSPFormLibrary(string rootSiteUrl, string dataConnectionsFolderUrl)
        {
            if (_xsn == null || !_xsn.IsOpen)
                InitializeXsn(true);
            if (_ftObj.DeployBrowserEnable && dataConnectionsFolderUrl != string.Empty)
            {
                SetWebEnability(_ftObj.DeployBrowserEnable);
                ConvertWorkflowDataConnections(dataConnectionsFolderUrl, rootSiteUrl, DataConnectionLinkType.relative);
                ConvertSmartObjectDataConnections(dataConnectionsFolderUrl, rootSiteUrl, DataConnectionLinkType.relative);
            }
            // A fresh version goes into both the published file name and the URN, so the two
            // agree; GetTemplateXml writes tokens in place of the same parts.
            _ftObj.RegenerateDeploymentFileVersion();
            string fileName = _xsn.FileName;
            if (fileName.EndsWith(".xsn", StringComparison.OrdinalIgnoreCase))
                fileName = fileName.Substring(0, fileName.Length - 4);
            // "Leave-myXSD.xsn" becomes "Leave-myXSD" and then "Leave", and is published as
            // Forms/Leave plus the version plus ".xsn". The lowercase check and the
            // case-insensitive IndexOf agree for any casing of the suffix.
            if (fileName.ToLower().Contains("-myxsd"))
                fileName = fileName.Substring(0, fileName.IndexOf("-myXSD", StringComparison.OrdinalIgnoreCase));
            SPFormLibraryLocation splocation = new SPFormLibraryLocation(_ftObj.DeploymentSPSiteUrl,
                    _ftObj.DeploymentFormLibraryTitle,
                    _ftObj.DeployBrowserEnable, _ftObj.OpenAsWebPage,
                    _ftObj.Credentials, string.Format("Forms/{0}{1}.xsn", fileName, _ftObj.DeploymentFileVersion));
            _xsn.Urn = string.Format("{0}{1}", InfoPathHelper.URN, _ftObj.DeploymentFileVersion);
            _xsn.Publish(splocation);
            if (_ftObj.DeployBrowserEnable && dataConnectionsFolderUrl != string.Empty)
            {
                RevertWorkflowDataConnections();
                RevertSmartObjectDataConnections();
                if (_xsn.BrowserEnable)
                {
                    SPHelper spHelper = new SPHelper(_ftObj);
                    string spSiteUrl = spHelper.GetRootSiteUrl(false);
                    string dataConnectionsFolderUrlAgain = spHelper.AddDataConnectionFiles(false);
                    ConvertWorkflowDataConnections(dataConnectionsFolderUrlAgain, spSiteUrl, DataConnectionLinkType.relative);
                    ConvertSmartObjectDataConnections(dataConnectionsFolderUrlAgain, spSiteUrl, DataConnectionLinkType.relative);
                }
            }
            _xsn.Save(false);
        }

        /// <summary>
        /// Same flow as DeployToSPFormLibrary, but for a content type. Browser conversion here does
        /// not check whether the folder string is empty, and the current deployment version is used
        /// without being regenerated.
        /// </summary>
        public void DeployAsSPContentType(string rootSiteUrl, string dataConnectionsFolderUrl, string contentTypeFullFileUrl)
        {
            if (_xsn == null || !_xsn.IsOpen)
                InitializeXsn(true);
            if (_ftObj.DeployBrowserEnable)
            {
                SetWebEnability(_ftObj.DeployBrowserEnable);
                ConvertWorkflowDataConnections(dataConnectionsFolderUrl, rootSiteUrl, DataConnectionLinkType.relative);
                ConvertSmartObjectDataConnections(dataConnectionsFolderUrl, rootSiteUrl, DataConnectionLinkType.relative);
            }
            SPContentTypeLocation sptlocation = new SPContentTypeLocation(rootSiteUrl,
                contentTypeFullFileUrl, _xsn.Name,
                _ftObj.DeployBrowserEnable, 
                _ftObj.Credentials);
            _xsn.Urn = string.Format("{0}{1}", InfoPathHelper.URN, _ftObj.DeploymentFileVersion);
            _xsn.Publish(sptlocation);
            if (_ftObj.DeployBrowserEnable)
            {
                RevertWorkflowDataConnections();
                RevertSmartObjectDataConnections();
                if (_xsn.BrowserEnable)
                {
                    SPHelper spHelper = new SPHelper(_ftObj);
                    string spSiteUrl = spHelper.GetRootSiteUrl(false);
                    string dataConnectionsFolderUrlAgain = spHelper.AddDataConnectionFiles(false);
                    ConvertWorkflowDataConnections(dataConnectionsFolderUrlAgain, spSiteUrl, DataConnectionLinkType.relative);
                    ConvertSmartObjectDataConnections(dataConnectionsFolderUrlAgain, spSiteUrl, DataConnectionLinkType.relative);
                }
            }
            _xsn.Save(false);
        }

        /// <summary>
        /// Each kind of connection is converted to the .udcx file named by its InfoPathHelper
        /// constant inside dcFolderPath; all connections of one kind share that file.
        /// </summary>
        private void ConvertWorkflowDataConnections(string dcFolderPath, string dcSource, DataConnectionLinkType linkType)
        {
            ConvertGetActionsDC(dcFolderPath, dcSource, linkType);
            ConvertCanISubmitDC(dcFolderPath, dcSource, linkType);
            ConvertSubmitWorkflowDC(dcFolderPath, dcSource, linkType);
        }

        /// <summary>
        /// Connections already converted are skipped, so a deploy after UpdateXsn does not convert
        /// them a second time.
        /// </summary>
        private void ConvertGetActionsDC(string dcFolderPath, string dcSource, DataConnectionLinkType linkType)
        {
            List<DataObject> getActionsDataConnections = GetActionsDCs();
            string udcFilePath = string.Format("{0}.udcx", Utilities.CombineWebPaths(dcFolderPath, InfoPathHelper.GetActionsDcFileName));
            foreach (DataObject dataObject in getActionsDataConnections)
            {
                if (((WebServiceAdapter)dataObject.Adapter).IsConverted)
                    continue;
                ((WebServiceAdapter)dataObject.Adapter).Convert(udcFilePath, dcSource, linkType);
            }
        }

        private void ConvertCanISubmitDC(string dcFolderPath, string dcSource, DataConnectionLinkType linkType)
        {
            List<DataObject> canISumbitDataConnections = GetCanISubmitDCs();
            string udcFilePath = string.Format("{0}.udcx", Utilities.CombineWebPaths(dcFolderPath, InfoPathHelper.CanISubmitDcFileName));
            foreach (DataObject dataObject in canISumbitDataConnections)
            {
                if (((WebServiceAdapter)dataObject.Adapter).IsConverted)
                    continue;
                ((WebServiceAdapter)dataObject.Adapter).Convert(udcFilePath, dcSource, linkType);
            }
        }

        private void ConvertSubmitWorkflowDC(string dcFolderPath, string dcSource, DataConnectionLinkType linkType)
        {
            List<WebServiceAdapter> submitWorkflowDataConnections = GetSubmitWorkflowDCs();
            string udcFilePath = string.Format("{0}.udcx", Utilities.CombineWebPaths(dcFolderPath, InfoPathHelper.SubmitWorkflowDcFileName));
            foreach (WebServiceAdapter wsAdapter in submitWorkflowDataConnections)
            {
                if (wsAdapter.IsConverted)
                    continue;
                wsAdapter.Convert(udcFilePath, dcSource, linkType);
            }
        }

        private void ConvertSmartObjectDataConnections(string dcFolderPath, string dcSource, DataConnectionLinkType linkType)
        {
            List<DataObject> smartObjectDataConnections = GetSmartObjectDCs();
            string udcFilePath = string.Format("{0}.udcx", Utilities.CombineWebPaths(dcFolderPath, InfoPathHelper.ExecuteSoMethodDcFileName));
            foreach (DataObject dataObject in smartObjectDataConnections)
            {
                if (((WebServiceAdapter)dataObject.Adapter).IsConverted)
                    continue;
                ((WebServiceAdapter)dataObject.Adapter).Convert(udcFilePath, dcSource, linkType);
            }
        }

        /// <summary>
        /// Reverts every converted connection of the three workflow kinds; connections that were
        /// never converted are left alone.
        /// </summary>
        private void RevertWorkflowDataConnections()
        {
            RevertGetActionsDC();
            RevertCanISubmitDC();
            RevertSubmitWorkflowDC();
        }

        private void RevertGetActionsDC()
        {
            List<DataObject> getActionsDataConnections = GetActionsDCs();
            foreach (DataObject dataObject in getActionsDataConnections)
            {
                if (((WebServiceAdapter)dataObject.Adapter).IsConverted)
                    ((WebServiceAdapter)dataObject.Adapter).Revert();
            }
        }

        private void RevertCanISubmitDC()
        {
            List<DataObject> canISumbitDataConnections = GetCanISubmitDCs();
            foreach (DataObject dataObject in canISumbitDataConnections)
            {
                if (((WebServiceAdapter)dataObject.Adapter).IsConverted)
                    ((WebServiceAdapter)dataObject.Adapter).Revert();
            }
        }

        private void RevertSubmitWorkflowDC()
        {
            List<WebServiceAdapter> submitWorkflowDataConnections = GetSubmitWorkflowDCs();
            foreach (WebServiceAdapter wsAdapter in submitWorkflowDataConnections)
            {
                if (wsAdapter.IsConverted)
                    wsAdapter.Revert();
            }
        }

        private void RevertSmartObjectDataConnections()
        {
            List<DataObject> smartObjectDataConnections = GetSmartObjectDCs();
            foreach (DataObject dataObject in smartObjectDataConnections)
            {
                if (((WebServiceAdapter)dataObject.Adapter).IsConverted)
                    ((WebServiceAdapter)dataObject.Adapter).Revert();
            }
        }
        #endregion

        #region Closing
        /// <summary>
        /// Closes and drops the solution so the next InitializeXsn or deploy reopens it; does
        /// nothing when no solution is open.
        /// </summary>
        public void CloseXsn()
        {
            if (_xsn != null)
            {
                _xsn.Close();
                _xsn = null;
            }
        }
        #endregion
        #endregion
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Perform task specific object disposal.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == true)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Perform task specific object disposal.  Released inner objects.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Owned objects are disposed only on explicit disposal. The fields are cleared in both
            // cases, so the editor cannot be used afterwards.
            if (disposing)
            {
                if (_xsn != null)
                    _xsn.Dispose();
                if (_k2Fields != null)
                    _k2Fields.Dispose();
                if (_ctrlEditor != null)
                    _ctrlEditor.Dispose();
            }
            _ftObj = null;
            _ctrlEditor = null;
            _xsn = null;
            _k2Fields = null;
            _getActionsDC = null;
            _workflowSubmitDC = null;
            _canISubmitDC = null;
            _refElementsAdded = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
