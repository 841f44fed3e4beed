/*
 * Hosts a wizard page where a designer picks the SharePoint remote events that start a workflow,
 * attaches a conditional start rule to each event and sets a folio expression, then turns those
 * choices back into XML. The constructor reads list and connection details from the host's input
 * XML and builds one SOAP client. On load, PopulateEventCheckBoxList asks the service for the
 * available events, and its completion handler fills ChecklistBoxItems and then calls
 * GetEventsFromWorkflowDB. That reply merges rules from the service with the saved object data
 * that Initialize stored in _objectData, and falls back to LoadEventFromSettingsDB when no event
 * ends up checked. GetResultXml and ReturnSharePoint15Settings read the checklist and the
 * _conditionalStartRules dictionary, keyed by event id, to build the saved XML. The two static
 * sync flags carry rule-sync state across every instance of the control.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using Sourcecode.WebDesigner.Designer.MVC;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using MVC = Sourcecode.WebDesigner.Designer.MVC;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Text;
    using System.Collections.ObjectModel;
    using SharePoint15Service = DesignerPlugin.SharePoint15.SharePoint15Service;
    using System.Linq;
    using System.Xml.XPath;
    using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using static Sourcecode.WebDesigner.Designer.Page;
    using DesignerPlugin.General.Helpers;
    using Sourcecode.WebDesigner.Designer;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

    public partial class MainScreenSettingsPluginControl : UserControl, IExtendedPlugin, IDragDrop
    {
        /// <summary>
        /// When SharePoint 2013 processing is enabled, the constructor uses these item reference
        /// method names in place of the default Load: the document one for libraries and the list
        /// one otherwise.
        /// </summary>
        private const string ListSmartObjectMethodName = "GetListItem";
        private const string DocSmartObjectMethodName = "GetDocumentById";
        /// <summary>
        /// Passed with the chosen method name to SyncProcessItemReferences in Initialize.
        /// </summary>
        private const string ListSmartObjectMethodNameType = "read";
        /// <summary>
        /// Serves as the context type when item references are synced, and as the only context type
        /// OnDragOver accepts for drops onto the folio box.
        /// </summary>
        private const string ItemReferenceType = "SmartObjectItem";
        /// <summary>
        /// Static, so shared by every instance of the control. LoadConditionalStartRulesFromDB sets
        /// it when it takes a service rule that needs sync, and AddConditionalStartRules clears it
        /// once user rules are written.
        /// </summary>
        private static bool _requiresPndSync = false;
        /// <summary>
        /// Static and only ever set to true, by AddConditionalStartRules. From then on,
        /// LoadConditionalStartRulesFromDB takes no more sync-requiring rules from the service in
        /// any instance.
        /// </summary>
        private static bool _overrideRequiresPndSync = false;

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Uses the control's DataContext as the backing list, so the bound checklist and this
        /// property always refer to the same collection. If DataContext holds anything else, it is
        /// replaced by a new empty collection on first access.
        /// </summary>
        public ObservableCollection<SelectableItem> ChecklistBoxItems
        {
            get
            {
                ObservableCollection<SelectableItem> checklistBoxItems = this.DataContext as ObservableCollection<SelectableItem>;
                if (checklistBoxItems == null)
                {
                    checklistBoxItems = new ObservableCollection<SelectableItem>();
                    this.DataContext = checklistBoxItems;
                }
                return checklistBoxItems;
            }
        }

        string _csr = string.Empty;
        /// <summary>
        /// The Value element of the SecondarySmartObjects input property, kept as an element and
        /// not as text. Initialize passes it to item reference syncing, and
        /// ReturnSharePoint15Settings copies its first SecondaryItemRef child into the output.
        /// </summary>
        XElement _secondaryItemRefs = null;
        /// <summary>
        /// Holds one rule per event id. It is filled from the workflow-events reply, from saved
        /// object data and from the filter popup, and read when titles are shown and when the
        /// settings XML is built.
        /// </summary>
        Dictionary<int, ConditionalStartRule> _conditionalStartRules = new Dictionary<int, ConditionalStartRule>();
        /// <summary>
        /// Maps event id to description. It is rebuilt on each fresh checklist fill and gives the
        /// filter popup its event name.
        /// </summary>
        Dictionary<int, string> _eventNames = new Dictionary<int, string>();

        #region Private
        /// <summary>
        /// Stays Guid.Empty if the input value is missing or not a GUID, and then both service
        /// lookups that take a settings id are skipped.
        /// </summary>
        private Guid _settingsId;
        private Guid _workflowId;
        /// <summary>
        /// Sent as the first argument of every service call.
        /// </summary>
        private readonly string _hostServerConnectionString = string.Empty;
        private WizardContainer _wizardContainer = null;
        /// <summary>
        /// Saved plugin XML that may hold several sibling elements, such as Folio and
        /// SharePoint15Settings. Because of this, every parse wraps it in a root element first.
        /// </summary>
        private string _objectData = string.Empty;

        private string _smartObjectNames = "";
        /// <summary>
        /// Default item reference method. The constructor replaces it when SharePoint 2013
        /// processing is enabled.
        /// </summary>
        private string SmartObjectMethodName = "Load";
        private string ItemReferenceCurrentItem = "CurrentItem";

        private readonly string _listSmartObjectSystemName = string.Empty;
        private readonly string _listSmartObjectDisplayName = string.Empty;
        private readonly string _titlePropertyDisplayName = string.Empty;
        bool _isDocLib = false;
        bool _isSharePoint2013Enabled = false;

        /// <summary>
        /// Created once in the constructor and used for all three service calls. The handler fields
        /// below let each completion handler be subscribed only once, however often its call is
        /// repeated.
        /// </summary>
        private readonly SharePoint15Service.SharePoint15ServiceSoapClient _soapClient;
        /// <summary>
        /// Starts with the input value. ReturnSharePoint15Settings overwrites it from the checked
        /// events before writing StartOption.
        /// </summary>
        private string _workflowStartType = "";

        //Event handler to store the service call back
        private EventHandler<SharePoint15Service.GetAvailableRemoteEventsCompletedEventArgs> _getAvailableRemoteEventsCompletedEventArgs;
        private EventHandler<SharePoint15Service.GetSettingsEventsCompletedEventArgs> _getSettingsEventsCompletedEventArgs;
        private EventHandler<SharePoint15Service.GetWorkflowEventsCompletedEventArgs> _getWorkflowEventsCompletedEventArgs;

        #endregion

        #region Public

        public MainScreenSettingsPluginControl()
        {
            // Each setting is read from an InputData/Property element found by its Name child, and
            // its text is taken from the Value child. A missing Value leaves the field at its
            // initial value.
            InitializeComponent();

            //Parse the input data
            XDocument doc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);

            //Connection string parsing
            XElement smartServer = doc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value");
            if (smartServer != null) { _hostServerConnectionString = smartServer.Value; }

            //SharePoint Workflow Settings Id
            XElement @settingsId = doc.XPathSelectElement("InputData/Property[Name='SharePointWorkflowSettingsId']").Element("Value");
            // TryParse leaves _settingsId as Guid.Empty on malformed text instead of throwing.
            if (@settingsId != null) { Guid.TryParse(@settingsId.Value, out _settingsId); }

            //SharePoint Workflow Id
            XElement @workflowid = doc.XPathSelectElement("InputData/Property[Name='SharePointWorkflowId']").Element("Value");
            if (@workflowid != null) { Guid.TryParse(@workflowid.Value, out _workflowId); }

            XElement listSmartObjectSystemName = doc.XPathSelectElement("InputData/Property[Name='ListSmartObjectSystemName']").Element("Value");
            if (listSmartObjectSystemName != null) { _listSmartObjectSystemName = listSmartObjectSystemName.Value; }

            //Is SharePoint2013 Enabled?
            XElement isSharepoint2013 = doc.XPathSelectElement("InputData/Property[Name='IsSharepoint2013ProcessEnabled']").Element("Value");
            // Boolean.Parse accepts only true or false, ignoring case and surrounding whitespace.
            // Any other text throws a FormatException from the constructor.
            if (isSharepoint2013 != null) { _isSharePoint2013Enabled = Boolean.Parse(isSharepoint2013.Value); }

            //Is Document Library/Library
            XElement isDocLib = doc.XPathSelectElement("InputData/Property[Name='IsDocLib']").Element("Value");
            if (isDocLib != null) { _isDocLib = Boolean.Parse(isDocLib.Value); }

            //Namespace display name
            XElement listsmartObjectdisplayname = doc.XPathSelectElement("InputData/Property[Name='ListSmartObjectDisplayName']").Element("Value");
            if (listsmartObjectdisplayname != null) { _listSmartObjectDisplayName = listsmartObjectdisplayname.Value.ToString(); }

            //Title Property display name
            XElement titlepropertydisplayname = doc.XPathSelectElement("InputData/Property[Name='ListSmartObjectTitleName']").Element("Value");
            if (titlepropertydisplayname != null) { _titlePropertyDisplayName = titlepropertydisplayname.Value.ToString(); }

            // Stored without a null check because both places that use it, Initialize and
            // ReturnSharePoint15Settings, accept or check for null.
            _secondaryItemRefs = doc.XPathSelectElement("InputData/Property[Name='SecondarySmartObjects']").Element("Value");

            //Workflow start type
            XElement SharePointTask = doc.XPathSelectElement("InputData/Property[Name='WorkflowStartType']").Element("Value");
            if (SharePointTask != null) { _workflowStartType = SharePointTask.Value.ToString(); }

            //Service initialization code
            EndpointAddress serviceEndpoint = new EndpointAddress(MainApplicationControl.RootURL + SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.SharePointServiceLocation);
            // Transport security is chosen when the full address begins with https, compared in
            // lower case, so the binding matches the scheme. Any other address gets no security.
            System.ServiceModel.BasicHttpBinding binding = Common.GetWebServiceBinding(serviceEndpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            _soapClient = new SharePoint15Service.SharePoint15ServiceSoapClient(binding, serviceEndpoint);

            // For example, enabled with IsDocLib true selects GetDocumentById, enabled with
            // IsDocLib false selects GetListItem, and disabled keeps Load.
            if (_isSharePoint2013Enabled)
            {
                SmartObjectMethodName = _isDocLib ? DocSmartObjectMethodName : ListSmartObjectMethodName;
            }
        }

        /// <summary>
        /// Populate Event Checklist
        /// </summary>
        public void PopulateEventCheckBoxList()
        {
            // The completion handlers stop this loader, not this method.
            mssLoader.StartAnimation();
            // Subscribing only on the first call means repeated calls do not attach the handler
            // again, which would run it several times for one reply.
            if (_getAvailableRemoteEventsCompletedEventArgs == null)
            {
                _getAvailableRemoteEventsCompletedEventArgs = PopulateEventCheckBoxListComplete;
                //Subscribe to the service call back
                _soapClient.GetAvailableRemoteEventsCompleted += _getAvailableRemoteEventsCompletedEventArgs;
            }
            // Asynchronous; the reply is handled in PopulateEventCheckBoxListComplete.
            _soapClient.GetAvailableRemoteEventsAsync(_hostServerConnectionString);
        }

        /// <summary>
        /// Disable loader once process is completed
        /// </summary>
        private void PopulateEventCheckBoxListComplete(object sender, SharePoint15Service.GetAvailableRemoteEventsCompletedEventArgs e)
        {
            bool stopAnimation = true;

            // The service reports failure either as a transport error or as a result string
            // starting with <Error>. In the second case the text of that element is shown.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string _errorMessage;
                if (e.Error != null)
                {
                    _errorMessage = e.Error.Message;
                }
                else
                {
                    _errorMessage = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(_errorMessage, false);
                return;
            }
            if (e.Result != null)
            {
                string preConfigureDataReturned = e.Result;

                if (preConfigureDataReturned != string.Empty)
                {
                    try
                    {
                        XElement doc = XElement.Parse(preConfigureDataReturned);

                        // The checklist is built only while it is empty. A later reload therefore
                        // adds no duplicate items and does not query workflow events again.
                        if (ChecklistBoxItems.Count == 0)
                        {
                            _eventNames.Clear();
                            // The reply is expected to hold EventDataCollection/Event elements,
                            // each with a numeric Id attribute and a Description child.
                            foreach (XElement xEvent in doc.Elements("EventDataCollection").Elements("Event"))
                            {
                                XElement xdescription = xEvent.Element("Description");
                                XAttribute xid = xEvent.Attribute("Id");
                                _eventNames.Add(int.Parse(xid.Value), xdescription.Value);
                                if (xdescription != null && xid != null)
                                {
                                    bool hyperlinkEnabled = true;
                                    // Event id 1111 gets no filter hyperlink.
                                    // ReturnSharePoint15Settings also counts it as the manual run
                                    // and every other id as an automatic event.
                                    if (xid.Value == "1111")
                                    {
                                        hyperlinkEnabled = false;
                                    }
                                    // Each item starts unchecked, with the event id as its value
                                    // and the default filter title as its link text. Later steps
                                    // check the item and swap in a rule title.
                                    ChecklistBoxItems.Add(new SelectableItem(false, xdescription.Value, xid.Value, SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FilterTitleDefault, hyperlinkEnabled, null));
                                }
                            }
                            //Populate the checkboxes with the new returned fields
                            GetEventsFromWorkflowDB();
                        }
                        if (stopAnimation)
                        {
                            mssLoader.StopAnimation();
                        }
                    }
                    catch (Exception ex)
                    {
                        MainPage.ShowMessage(ex.Message, false);
                    }
                }
            }
        }

        #region EventStatus

        /// <summary>
        /// A fallback source of selections, reached from GetEventsFromDBWorkflowComplete only when
        /// no event is checked. It does nothing when no settings id was supplied.
        /// </summary>
        private void LoadEventFromSettingsDB()
        {
            if (!_settingsId.Equals(Guid.Empty))
            {
                if (_getSettingsEventsCompletedEventArgs == null)
                {
                    _getSettingsEventsCompletedEventArgs = LoadEventFromSettingsDBComplete;
                    //Subscribe to the service call back
                    _soapClient.GetSettingsEventsCompleted += _getSettingsEventsCompletedEventArgs;
                }
                _soapClient.GetSettingsEventsAsync(_hostServerConnectionString, _settingsId.ToString());
            }
        }

        /// <summary>
        /// Checks each item whose value equals an Event Id in the reply and ignores ids that have
        /// no item. The loader is stopped on both the success and the error path.
        /// </summary>
        private void LoadEventFromSettingsDBComplete(object sender, SharePoint15Service.GetSettingsEventsCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string _errorMessage;
                if (e.Error != null)
                {
                    _errorMessage = e.Error.Message;
                }
                else
                {
                    _errorMessage = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(_errorMessage, false);
            }
            else if (e.Result != null)
            {
                string eventReturned = e.Result;
                if (eventReturned != string.Empty)
                {
                    try
                    {
                        XElement xml = XElement.Parse(eventReturned);

                        foreach (XElement xEvent in xml.Elements("EventDataCollection").Elements("Event"))
                        {
                            foreach (SelectableItem item in ChecklistBoxItems)
                            {
                                XAttribute xId = xEvent.Attribute("Id");
                                if (xId != null && item.Value.Equals(xId.Value))
                                {
                                    item.IsSelected = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MainPage.ShowMessage(ex.Message, false);
                    }
                }
            }
            mssLoader.StopAnimation();
        }

        /// <summary>
        /// Load event status for worklfow from workflow table
        /// </summary>
        private void GetEventsFromWorkflowDB()
        {
            // Without a settings id, the workflow lookup is skipped. Then neither saved selections
            // nor service rules are applied, and PopulateEventCheckBoxListComplete stops the
            // loader itself.
            if (!_settingsId.Equals(Guid.Empty))
            {
                if (_getWorkflowEventsCompletedEventArgs == null)
                {
                    _getWorkflowEventsCompletedEventArgs = GetEventsFromDBWorkflowComplete;
                    //Subscribe to the service call back
                    _soapClient.GetWorkflowEventsCompleted += _getWorkflowEventsCompletedEventArgs;
                }
                // The workflow id is sent as Guid.Empty text when the input held no valid GUID.
                _soapClient.GetWorkflowEventsAsync(_hostServerConnectionString, _settingsId.ToString(), _workflowId.ToString());
            }
        }

        /// <summary>
        /// Set CSR values after all of the items have been loaded from the settings db.
        /// </summary>
        private void SetConditionalStartRules()
        {
            // Copies each rule's name and object onto the checklist item with the same event id,
            // so that item's hyperlink shows the rule title. Rules whose event has no item are
            // skipped.
            if (_conditionalStartRules.Count > 0)
            {
                //Update the data for the checkboxes.
                foreach (KeyValuePair<int, ConditionalStartRule> item in _conditionalStartRules)
                {
                    int eventType = item.Key;
                    // int.Parse runs on every item value it compares, so all item values must be
                    // numeric.
                    SelectableItem selectableItem = ChecklistBoxItems.FirstOrDefault(x => int.Parse(x.Value).Equals(eventType));
                    if (selectableItem != null)
                    {
                        selectableItem.CsrHyperLinkTitle = item.Value.Name;
                        selectableItem.CsrValue = item.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads WorkflowEventDataCollection/WorkflowEvent elements, each with a numeric EventType
        /// attribute and an optional ConditionalStartRule child.
        /// </summary>
        private void LoadConditionalStartRulesFromDB(XElement elEvents)
        {
            if (elEvents != null && elEvents.Elements("WorkflowEventDataCollection") != null && elEvents.Elements("WorkflowEventDataCollection").Elements("WorkflowEvent") != null)
            {
                foreach (XElement xWEvent in elEvents.Elements("WorkflowEventDataCollection").Elements("WorkflowEvent"))
                {
                    int eventType = int.Parse(xWEvent.Attribute("EventType").Value);
                    XElement csrElement = xWEvent.Element("ConditionalStartRule");
                    if (csrElement != null)
                    {
                        ConditionalStartRule rules = ConditionalStartRule.Parse(csrElement);
                        // A rule is taken only if it is flagged RequiresSync and no instance has
                        // yet written user rules. Taking one sets _requiresPndSync, and
                        // UpdateObjectDataWithConditionalStartRules needs that flag to merge the
                        // rule into _objectData.
                        if (rules.RequiresSync && !_overrideRequiresPndSync)
                        {
                            _requiresPndSync = true;
                            rules.Name = rules.GenerateTitle(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FilterBeforePropertyDisplayText);
                            // A rule already held for the event wins here. The two-argument
                            // SetConditionalStartRules, by contrast, replaces it.
                            if (!_conditionalStartRules.ContainsKey(eventType))
                            {
                                _conditionalStartRules.Add(eventType, rules);
                            }
                        }
                    }
                }
                //Go through all of rules loaded from the ObjectData and replace all of the pre-load rules to these new ones.
                UpdateObjectDataWithConditionalStartRules();
            }
        }

        /// <summary>
        /// Method is called when the CSR rules are sent back from the database. This only will happen if the filters are dependent on Parent Object Changes.
        /// There would have been a filter loaded for each event. That filter will then be loaded for each event.
        /// </summary>
        private void SetConditionalStartRulesFormObjectData(XElement xSavedObjectData)
        {
            // Every ConditionalStartRule under SharePoint15Settings/ConditionalStartRules needs a
            // numeric EventType attribute. Each one is passed to the two-argument
            // SetConditionalStartRules, which overwrites the service rule for that event.
            if (xSavedObjectData != null && xSavedObjectData.Element("SharePoint15Settings") != null)
            {
                if (xSavedObjectData.Element("SharePoint15Settings").Element("ConditionalStartRules") != null)
                {
                    foreach (XElement cRule in xSavedObjectData.Element("SharePoint15Settings").Element("ConditionalStartRules").Elements("ConditionalStartRule"))
                    {
                        int eventType = int.Parse(cRule.Attribute("EventType").Value);
                        SetConditionalStartRules(cRule, eventType);
                    }
                }
            }
        }

        /// <summary>
        /// Set event checkbox with the values already saved with the object.
        /// </summary>
        private void SetSelectedEventsFromObjectData(XElement xSavedObjectData)
        {
            // Each SharePointRemoteEventType element holds an event id as text. The matching item
            // is checked, and ids with no item are ignored.
            if (xSavedObjectData != null && xSavedObjectData.Element("SharePoint15Settings") != null)
            {
                var events = xSavedObjectData.Element("SharePoint15Settings").Elements("SharePointRemoteEventTypes").Elements("SharePointRemoteEventType");

                foreach (XElement eventItem in events)
                {
                    int eventType = int.Parse(eventItem.Value);
                    SelectableItem selectableItem = ChecklistBoxItems.FirstOrDefault(x => int.Parse(x.Value).Equals(eventType));
                    if (selectableItem != null)
                    {
                        selectableItem.IsSelected = true;
                    }
                }
            }
        }

        private void GetEventsFromDBWorkflowComplete(object sender, SharePoint15Service.GetWorkflowEventsCompletedEventArgs e)
        {
            // On failure, the message is shown and the loader stopped, and none of the saved
            // selections or rules are applied.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                MainPage.ShowMessage(e.Error != null ? e.Error.Message : XElement.Parse(e.Result).Value, false);
                mssLoader.StopAnimation();
                return;
            }
            XElement eventElements = XElement.Parse(e.Result);

            // Runs first so that service rules needing sync are merged into _objectData before it
            // is parsed below. Rules saved there then override the service ones through
            // SetConditionalStartRulesFormObjectData.
            LoadConditionalStartRulesFromDB(eventElements);

            if (!string.IsNullOrWhiteSpace(_objectData))
            {
                // Wrapped because _objectData may contain several top-level elements, which
                // XElement.Parse rejects without a single root.
                XElement loadedObjectData = XElement.Parse("<root>" + _objectData + "</root>");

                //Set the selections in the grid first - this is required as the CSR might have been set.
                SetSelectedEventsFromObjectData(loadedObjectData);

                if (loadedObjectData.Element("SharePoint15Settings") != null && loadedObjectData.Element("SharePoint15Settings").Element("ConditionalStartRules") != null)
                {
                    //Set the CSRS
                    SetConditionalStartRulesFormObjectData(loadedObjectData);
                }

                // Runs after both sources have filled the dictionary, so every item shows the
                // final rule title.
                SetConditionalStartRules();
            }

            // If neither saved data nor service rules checked any event, the events stored with
            // the settings record are used instead.
            if (ChecklistBoxItems.All(p => p.IsSelected == false))
            {
                {
                    LoadEventFromSettingsDB();
                }
            }
            // Stops the loader even while the settings fallback call is still pending; that call's
            // handler stops it again when it completes.
            mssLoader.StopAnimation();
        }

        /// <summary>
        /// Checks items for each event id in the saved object data. Any exception, including one
        /// from a missing SharePoint15Settings element, is shown as a message and not rethrown.
        /// </summary>
        private void SetEventCheckBoxListValues()
        {
            if (!string.IsNullOrEmpty(_objectData))
            {
                try
                {
                    XElement rootData = XElement.Parse("<root>" + _objectData + "</root>");

                    foreach (XElement events in rootData.Element("SharePoint15Settings").Elements("SharePointRemoteEventTypes").Elements("SharePointRemoteEventType"))
                    {
                        int eventType = int.Parse(events.Value);
                        SetEventValues(eventType);
                    }
                }
                catch (Exception ex)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Stops at the first item with that id, so only one item is checked per call.
        /// </summary>
        private void SetEventValues(int eventType)
        {
            foreach (SelectableItem selectableItem in ChecklistBoxItems)
            {
                if (selectableItem.Value.Equals(eventType.ToString()))
                {
                    selectableItem.IsSelected = true;
                    return; //break out because we have found what we want. No need to go through the rest
                }
            }
        }
        #endregion

        #region Object Data update

        private void UpdateObjectDataWithEventStatus()
        {
            XElement objData = XElement.Parse("<root>" + _objectData + "</root>");
            if (objData.Element("SharePoint15Settings") != null && objData.Element("SharePoint15Settings") != null && objData.Element("SharePoint15Settings").Element("SharePointRemoteEventTypes") != null)
            {
                var events = objData.Element("SharePoint15Settings").Element("SharePointRemoteEventTypes").Elements("SharePointRemoteEventType");
                SelectableItem entity;
                foreach (XElement eventItem in events)
                {
                    string eventType = eventItem.Value;
                    // An entry is removed only when a matching item exists and is unchecked. Ids
                    // with no item in the checklist are kept.
                    entity = ChecklistBoxItems.FirstOrDefault(x => x.Value == eventType && x.IsSelected == false);
                    if (entity != null)
                    {
                        eventItem.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Update the _objectdata variable based on the new list of CSRs that have been applied.
        /// </summary>
        private void UpdateObjectDataWithConditionalStartRules()
        {
            // When no rules are held, _objectData is left untouched.
            if (_conditionalStartRules.Count() > 0)
            {
                XElement objData = XElement.Parse("<root>" + _objectData + "</root>");
                // If the saved data lacks SharePoint15Settings, no rules are merged, but
                // _objectData is still rewritten from the parsed elements below.
                if (objData.Element("SharePoint15Settings") != null)
                {
                    XElement conditionalStartRules = null;
                    // Creates the ConditionalStartRules container when the saved data has none, so
                    // merged rules have a parent.
                    if (objData.Element("SharePoint15Settings").Element("ConditionalStartRules") == null)
                    {
                        conditionalStartRules = new XElement("ConditionalStartRules");
                        objData.Element("SharePoint15Settings").Add(conditionalStartRules);
                    }
                    else
                    {
                        conditionalStartRules = objData.Element("SharePoint15Settings").Element("ConditionalStartRules");
                    }

                    // Only sync-requiring rules are merged, and only while _requiresPndSync is
                    // set.
                    foreach (var kvp in _conditionalStartRules.Where(x => x.Value.RequiresSync == true))
                    {
                        if (_requiresPndSync)
                        {
                            bool ignore = false;
                            XElement csrRule = conditionalStartRules.Elements("ConditionalStartRule").FirstOrDefault(x => int.Parse(x.Attribute("EventType").Value).Equals(kvp.Key));

                            if (csrRule != null)
                            {
                                //OverrideRequiresSync takes precedence over all other RequiresSync
                                ignore = csrRule.Attribute("OverrideRequiresSync") != null && Boolean.Parse(csrRule.Attribute("OverrideRequiresSync").Value);

                                if (ignore)
                                {
                                    continue;
                                }
                                csrRule.Remove();
                            }

                            if (!ignore)
                            {
                                conditionalStartRules.Add(kvp.Value.ToXElement());
                            }
                        }
                    }
                }

                // Writes each child of the temporary root back as a sibling fragment, so the root
                // wrapper never ends up in _objectData. For example,
                // <root><Folio/><SharePoint15Settings/></root> becomes <Folio
                // /><SharePoint15Settings />.
                StringBuilder builder = new StringBuilder();
                foreach (XElement rootElement in objData.Elements())
                {
                    builder.Append(rootElement.ToString());
                }
                _objectData = builder.ToString();
            }
        }

        /// <summary>
        /// Reads in an XElement and builds a conditional start rule object. This sets the CSRS which will then be used when setting the events.
        /// </summary>
        private void SetConditionalStartRules(XElement xConditionalStartRule, int eventType)
        {
            // Builds a rule, names it from its content with the resource prefix, and stores it
            // under the given event, replacing any rule already there. A null element does
            // nothing.
            if (xConditionalStartRule != null)
            {
                ConditionalStartRule csrRule = ConditionalStartRule.Parse(xConditionalStartRule);

                csrRule.Name = csrRule.GenerateTitle(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FilterBeforePropertyDisplayText);
                if (!_conditionalStartRules.ContainsKey(eventType))
                {
                    _conditionalStartRules.Add(eventType, csrRule);
                }
                else
                {
                    //If the rule has a filter that is dependent on prenextconfigure data then we want to overrite anything currently set - This will be false if the user had already opened up the pop up and set a condition
                    //as the updateCSR would have set _requiresSync to false so then nothing will change
                    _conditionalStartRules[eventType] = csrRule;
                }
            }
        }

        #endregion

        #region Imp
        /// <summary>
        /// Initialize the plugin
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            // Stored for the asynchronous completion handlers, which parse it only when the
            // workflow-events reply arrives.
            _objectData = objectData;

            lblFolio.Text = SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FolioLabel;

            folioFrame.Text = SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FolioDescription;

            // Wrapped because the saved data may hold both Folio and SharePoint15Settings at the
            // top level.
            XElement objectElement = XElement.Parse("<root>" + objectData + "</root>");

            // The Folio element's text content must itself be XML markup. It is parsed again and
            // loaded into the folio expression box.
            if (objectElement.Elements().Where(tmp => tmp.Name == "Folio").Count() > 0)
            {
                FolioSet = true;
                txtFolio.SetValue(XElement.Parse(objectElement.Element("Folio").Value));
            }

            // Registers the item reference for the list or library SmartObject with the method
            // chosen in the constructor. It runs on every call to this method.
            new ItemReferences().SyncProcessItemReferences(_listSmartObjectSystemName, ItemReferenceType, _listSmartObjectDisplayName, _isDocLib, SmartObjectMethodName, ListSmartObjectMethodNameType, _secondaryItemRefs, null, false);
        }

        /// <summary>
        /// Runs on each load and starts the event fetch. The empty-list guard in
        /// PopulateEventCheckBoxListComplete keeps a second load from duplicating items.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            if (_wizardContainer != null)
            {
                // Skipped when SetWizardContainer was not called before the control loaded.
                _wizardContainer.ContextBrowser.LoadContextBrowser("NoContextBrowserType", false, true, "");
            }
            PopulateEventCheckBoxList();
        }
        /// <summary>
        /// Check if finish is possible
        /// </summary>
        /// <param name="showMessage">Show Message box indicator</param>
        public bool CanFinish(bool showMessage)
        {
            // Finishing is blocked only when messages are requested. Without them, it succeeds
            // even when no event is checked.
            if (showMessage)
            {
                if (ChecklistBoxItems.All(p => p.IsSelected == false))
                {
                    MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.NoSharePointEventsSelected_warning, false);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Add Conditional start rules if they exist to the SharePoint15 settings node.
        /// </summary>
        public void AddConditionalStartRules(XElement sharePoint15SettingsNode)
        {
            // A rule is written only when its event has an item whose link title differs from the
            // default title, which means SetConditionalStartRules or SetEventCSRData has put a
            // rule name on it.
            bool modified = false;
            XElement conditionalStartRules = new XElement("ConditionalStartRules");

            foreach (ConditionalStartRule rule in _conditionalStartRules.Values)
            {
                SelectableItem selectedItem = ChecklistBoxItems.FirstOrDefault(x => x.Value.Equals(rule.EventType.ToString(), StringComparison.OrdinalIgnoreCase));
                if (selectedItem != null && !selectedItem.CsrHyperLinkTitle.Equals(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FilterTitleDefault))
                {
                    modified = true;
                    // Written rules are marked as no longer needing sync. While service rules are
                    // pending, they are also marked OverrideRequiresSync, so
                    // UpdateObjectDataWithConditionalStartRules keeps them later.
                    rule.RequiresSync = false;
                    if (_requiresPndSync)
                    {
                        rule.OverrideRequiresSync = true;
                    }
                    conditionalStartRules.Add(rule.ToXElement());
                }
            }

            // After any rule is written, both static flags change for every instance: pending sync
            // is cleared, and service rules stop being loaded.
            if (modified)
            {
                _requiresPndSync = false;
                //As we know that the user is modifying the CSR, cew plugin data should now no longer override this. A rule can only be added in this plugin so we do not need to worry about updating this flag at anywhere else
                _overrideRequiresPndSync = true;
            }

            // The ConditionalStartRules element is added even when it is empty.
            sharePoint15SettingsNode.Add(conditionalStartRules);
        }

        /// <summary>
        /// Returns the SharePoint settings XML as a string
        /// </summary>
        public string ReturnSharePoint15Settings()
        {
            //Set the root element
            XElement sharePoint15SettingsRootNode = new XElement("SharePoint15Settings");

            //Add SharePoint15RemoteEventTypes to root node
            XElement sharePoint15EventsNode = new XElement("SharePointRemoteEventTypes");

            bool manualRun = false;
            bool autoRun = false;
            // Each checked item adds its event id. Id 1111 counts as a manual run and every other
            // id as an automatic event.
            foreach (SelectableItem item in ChecklistBoxItems)
            {
                if (item.IsSelected == true)
                {
                    XElement sharePoint15EventNode = new XElement("SharePointRemoteEventType", item.Value);
                    sharePoint15EventsNode.Add(sharePoint15EventNode);

                    if (item.Value == "1111")
                    {
                        manualRun = true;
                    }
                    else
                    {
                        autoRun = true;
                    }
                }
            }

            sharePoint15SettingsRootNode.Add(sharePoint15EventsNode);

            AddConditionalStartRules(sharePoint15SettingsRootNode);

            // For example, checking only 1111 gives Manual, 1111 plus any other id gives
            // EventAndManual, other ids alone give Events, and nothing checked gives None.
            if (manualRun && !autoRun)
            {
                _workflowStartType = "Manual";
            }
            if (manualRun && autoRun)
            {
                _workflowStartType = "EventAndManual";
            }
            if (!manualRun && autoRun)
            {
                _workflowStartType = "Events";
            }
            if (!manualRun && !autoRun)
            {
                _workflowStartType = "None";
            }

            //Populate start option tag for existing events and manul run workflows
            XElement sharePoint15StartOptionNode = new XElement("StartOption", _workflowStartType);
            sharePoint15SettingsRootNode.Add(sharePoint15StartOptionNode);

            // Copies only the first SecondaryItemRef child. When there is none, Element returns
            // null, and XContainer.Add ignores null.
            if (_secondaryItemRefs != null)
            {
                sharePoint15SettingsRootNode.Add(_secondaryItemRefs.Element("SecondaryItemRef"));
            }

            return sharePoint15SettingsRootNode.ToString();
        }

        /// <summary>
        /// The output is two sibling elements, Folio followed by SharePoint15Settings, with no
        /// shared root. Initialize reads the same shape back by wrapping it in a root.
        /// </summary>
        public string GetResultXml()
        {
            //Creating the complete xml config file
            txtFolio.ExpressionType = "System.String";
            StringBuilder sb = new StringBuilder();
            sb.Append(new XElement("Folio", txtFolio.GetXml()));
            sb.Append(ReturnSharePoint15Settings().ToString());

            return sb.ToString();
        }
        public string GetResultDisplayText()
        {
            return string.Empty;
        }
        /// <summary>
        /// Matches the context browser type that UserControlLoaded passes to LoadContextBrowser.
        /// </summary>
        public string ContextBrowserType
        {
            get { return "NoContextBrowserType"; }
        }
        public bool RequiresContextBrowser
        {
            get { return true; }
        }
        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
            return;
        }
        public void OnPageSizeRestored()
        {
            return;
        }
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
        }
        /// <summary>
        /// Reports that no asynchronous completion work is pending; BeginAsynchronousIsComplete is
        /// therefore empty.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            return;
        }
        //Returns an empty string value - Will always be string
        public string GetResultReturnType()
        {
            return string.Empty;
        }
        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }
        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }
        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }
        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }
        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Calls the callback at once when it is an OnPluginInitializationCompleted delegate. Any
        /// other object is ignored.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            if (onInitializationCompleted is OnPluginInitializationCompleted) { (onInitializationCompleted as OnPluginInitializationCompleted)(); }
            return;
        }

        public int HelpId
        {
            get { return -1; }
        }

        bool _isDisposed = false;

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        /// <summary>
        /// Only records disposal in the flag that IsDisposed reads.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
        }


        /// <summary>
        /// Must be set before the control loads for UserControlLoaded to set up the context
        /// browser.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        bool FolioSet = false;

        public bool TryFinish()
        {
            return true;
        }
        #endregion
        #endregion


        /// <summary>
        /// Passes the drag to the folio box only when the pointer, measured relative to that box,
        /// lies within this control's size and the dragged item is a ContextRuleTemplate of the
        /// item reference type. Otherwise it returns null.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop dragging = null;
            Point p = e.GetPosition(txtFolio);
            if (p.X > 0 && p.X < ActualWidth && p.Y > 0 && p.Y <= ActualHeight && dragData is ContextRuleTemplate && string.Equals(((ContextRuleTemplate)dragData).ContextType, ItemReferenceType, StringComparison.OrdinalIgnoreCase))
            {
                dragging = txtFolio.OnDragOver(dragData, e);
            }
            return dragging;
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Opens the filter popup for the item whose link was clicked, preloaded with that item's
        /// current rule. The event id must be in _eventNames, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void PopUpButton_Open(object sender, RoutedEventArgs e)
        {
            HyperlinkButton hyperlinkButton = (sender as HyperlinkButton);
            int eventType = int.Parse((hyperlinkButton.DataContext as SelectableItem).Value);
            string eventName = _eventNames[eventType];

            ConditionalStartFilterPlugin csrFilterControl = new ConditionalStartFilterPlugin(eventName, (hyperlinkButton.DataContext as SelectableItem).CsrValue, eventType);
            WizardContainer popContainer = new WizardContainer();
            popContainer.AddPage(csrFilterControl);

            System.Windows.Controls.Primitives.Popup popup = MainPage.ShowPopup(popContainer, null, true);
            System.Windows.Controls.Panel popupDragPanel = MainPage.GetPopupDragPanel(popup);
            popContainer.SetDragPanel(popupDragPanel);

            //Need to do this to stop memory leaks
            EventHandler closedDel = null;
            // On close, a returned rule is stored with this event id. For an event that already
            // has a rule, a rule with filters replaces it and an empty rule removes it; a new
            // event gets the rule even with no filters. The item's link is then refreshed.
            closedDel = (c, x) =>
            {
                if (csrFilterControl.ConditionalStartRule != null)
                {
                    ConditionalStartRule csr = csrFilterControl.ConditionalStartRule;
                    csr.EventType = eventType;

                    if (!_conditionalStartRules.ContainsKey(eventType))
                    {
                        _conditionalStartRules.Add(eventType, csr);
                    }
                    else
                    {
                        //if it already exists set the value
                        if (csr.Filters.Count > 0)
                        {
                            _conditionalStartRules[eventType] = csr;
                        }
                        else //there are no filters - this effectively means a clear
                        {
                            _conditionalStartRules.Remove(eventType);
                        }
                    }
                    SetEventCSRData(eventType);
                }

                // The handler unhooks itself and clears its references, so the popup, container
                // and filter control are no longer held by this closure.
                csrFilterControl.Dispose();
                csrFilterControl = null;
                popContainer.Dispose();
                popup.IsOpen = false;
                popup.Child = null;
                popContainer.Closed -= closedDel;
                closedDel = null;
                popContainer = null;
                popup = null;

            };
            popContainer.Closed += closedDel;
        }
        #region Private Methods

        /// <summary>
        /// Matches one item's link to the dictionary: the rule's name and object when a rule
        /// exists, otherwise the default title and no rule. A stored null rule leaves the item
        /// unchanged.
        /// </summary>
        private void SetEventCSRData(int eventType)
        {
            SelectableItem selectableItem = ChecklistBoxItems.FirstOrDefault(x => x.Value == eventType.ToString());

            if (selectableItem != null)
            {
                if (_conditionalStartRules.ContainsKey(eventType))
                {
                    ConditionalStartRule value = _conditionalStartRules[eventType];
                    if (value != null)
                    {
                        selectableItem.CsrHyperLinkTitle = value.Name;
                        selectableItem.CsrValue = value;
                    }
                }
                else
                {
                    selectableItem.CsrHyperLinkTitle = SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FilterTitleDefault;
                    selectableItem.CsrValue = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the checked item's link from the dictionary, so a rule stored earlier shows
        /// its title again. The sender must be a CheckBox bound to a SelectableItem with a numeric
        /// value.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            int eventType = int.Parse(((sender as CheckBox).DataContext as SelectableItem).Value);
            SetEventCSRData(eventType);
        }

        #endregion
    }
}
