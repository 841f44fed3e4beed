namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
    using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
    using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
    using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;
    using Sourcecode.WebDesigner.Designer;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using static Sourcecode.WebDesigner.Designer.Page;

    using DesignerOMActivity = SourceCode.WebDesigner.Designer.ObjectModel.Activity;
    using MVC = Sourcecode.WebDesigner.Designer.MVC;

    #endregion

    public partial class RuleControl : UserControl, MVC.IWizardControl
    {
        /// <summary>
        /// Matched case-insensitively, together with the other Saved* values, against each rule's
        /// child elements in populateStateRules to reselect the saved rule; while this is empty,
        /// any rule whose default attribute is true is selected as the loop meets it.
        /// </summary>
        public string SavedSourceID { get; set; }

        public string SavedSourceType { get; set; }

        /// <summary>
        /// Compared only when SavedRuleDefinitionGuid is empty; the definition-guid match ignores
        /// Type and SubFormGuid.
        /// </summary>
        public string SavedType { get; set; }

        public string SavedInstanceGuid { get; set; }

        public string SavedSubFormGuid { get; set; }

        public string SavedName { get; set; }

        /// <summary>
        /// Id of the action that sat just above the workflow action when the settings were saved;
        /// populateHandlers and MoveOpenWorklistActionToSavedIndex use it to put the action back
        /// after that action.
        /// </summary>
        public string PreviousActionGuid { get; set; }

        /// <summary>
        /// Handler whose block sat above the activity condition when saved;
        /// MoveCurrentActivityConditionToSavedIndex moves the condition's group right after that
        /// handler's group, and MoveOpenWorklistActionToSavedIndex uses it when only a previous
        /// handler was recorded.
        /// </summary>
        public string PreviousHandlerGuid { get; set; }

        /// <summary>
        /// Handler the saved workflow action sat in. GetResultXml writes the Guid.Empty text when
        /// nothing was above the action, and MoveOpenWorklistActionToSavedIndex then inserts the
        /// action at index 0.
        /// </summary>
        public string HandlerGuid { get; set; }

        /// <summary>
        /// Read by populateHandlers together with PreviousActionGuid to find where the synthetic
        /// action goes; the Guid.Empty text with no match places it at index 0.
        /// </summary>
        public string SavedHandlerGuid { get; set; }

        /// <summary>
        /// When set, populateStateRules identifies the saved rule by SourceID, SourceType,
        /// InstanceGuid and the rule's definitionGuid attribute instead of by Type and SubFormGuid.
        /// </summary>
        public string SavedRuleDefinitionGuid { get; set; }

        /// <summary>
        /// When true and no saved position is found, populateHandlers puts the synthetic action at
        /// the top together with a newly built activity condition instead of appending it.
        /// </summary>
        public bool Top { get; set; }

        /// <summary>
        /// Element whose Id children name the items to show disabled; CreateHandlers and
        /// populateHandlers turn Enable off for any item whose Id matches one of them.
        /// </summary>
        public XElement Disabled { get; set; }

        public XElement DisabledHandlers { get; set; }

        // Indicates which Context the property page was launched from
        public RuleContext ExecutingContext { get; internal set; }

        // Indicates whether this is a new state or an existing one
        // Will be TRUE if its a new document
        // OR is the form has been saved and the Start state has been added
        // THEN for a Create Task state set to True
        // ELSE to False
        public bool NewState { get; set; }

        public List<Change> Changes { get; internal set; }

        /// <summary>
        /// Guards RefreshButton_Click so only one rules request runs at a time; it is cleared when
        /// a refresh starts and set again only when populateHandlers runs to its end.
        /// </summary>
        internal bool CanRefreshRules { get; set; }

        private string savedRuleGuid = string.Empty;

        /// <summary>
        /// Built once in the constructor; each completed event is subscribed only once, through the
        /// cached delegate fields, so repeated PopulateRules or getRulesHandlers calls don't add
        /// duplicate handlers.
        /// </summary>
        private SourceCode.WebDesigner.DesignerPlugin.Forms.Service.FormsWebServiceSoapClient soapClient;
        private string _webServiceUrl = string.Empty;
        private string _smoConnection = string.Empty;
        private string _heading = string.Empty;
        private string _formId = string.Empty;
        private string _formName = string.Empty;
        private string _stateId = string.Empty;
        private string _stateName = string.Empty;
        private string _defaultActionDescription = string.Empty;
        /// <summary>
        /// Sent with the handlers request and used as the tooltip of the bold activity condition
        /// and workflow action.
        /// </summary>
        private string _FQN = string.Empty;

        private bool _isStartForm;

        private string _activitySystemName = string.Empty;
        private string _activityDisplayName = string.Empty;

        /// <summary>
        /// Non-null once populateHandlers has been attached to the service's handlers-completed
        /// event.
        /// </summary>
        private EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs> _getRuleHandlersActivityNameXmlCompletedEventArgs;

        private bool loaded;

        /// <summary>
        /// Rebuilt on each populateHandlers; its Handlers list is what GroupItems attaches Grouping
        /// ranges to and what the move methods look up by handler id.
        /// </summary>
        private RuleDetails _ruleDetails;

        /// <summary>
        /// The saved value comes from PopulateRules and the server value from the handlers'
        /// modifiedDate; saved positions are reapplied only when the two are equal.
        /// </summary>
        private DateTime _savedModifiedDate = DateTime.MinValue;
        private DateTime _serverModifiedDate = DateTime.MinValue;

        /// <summary>
        /// Index of the activity condition and workflow action as loaded from the server, read by
        /// SetChangeOnDeployedIcons to flag items that have since moved.
        /// </summary>
        private List<KeyValuePair<RuleItemControl, int>> _originalCurrentActivityItemsIndexes;

        /// <summary>
        /// One Grouping per consecutive run of rows, in list order;
        /// MoveHandlerBeforePreviousHandler finds the preceding run by Order minus one.
        /// </summary>
        private List<Grouping> _groupingList;

        private EventHandler<GetFormStateRulesXmlCompletedEventArgs> _getFormStateRulesXmlCompletedEventArgs;

        /// <summary>
        /// Row the move and enable buttons act on; set by SelectRule, by the move methods, and
        /// during loading.
        /// </summary>
        private RuleItemControl _selectedItem;

        private string _originalRule;

        /// <summary>
        /// Index of the process action row right after loading; DetectStateChanged compares the
        /// current index against it.
        /// </summary>
        private int _originalActionIndex;

        /// <summary>
        /// Enable value per item Id as loaded, used by DetectEnableDisableChanges and exposed
        /// through GetOriginalActionEnabledState.
        /// </summary>
        private Dictionary<string, bool> _originalEnabledStates;

        private bool _populatingRules;

        /// <summary>
        /// True from the handlers request until populateHandlers reaches its end; exposed as
        /// PopulatingHandlers.
        /// </summary>
        private bool _populatingHandlers;

        /// <summary>
        /// Id of the workflow action once known; GetResultXml writes it as ActionId for an action
        /// without Id, so repeated Apply doesn't produce a new guid each time.
        /// </summary>
        private string _actionId;

        /// <summary>
        /// Raised at the end of a completed populateHandlers, passing the service's completion
        /// arguments.
        /// </summary>
        public event EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs> GetRulesCompleted;

        /// <summary>
        /// Raised by PopulateRules before the rules request, with Complete false and Success true.
        /// </summary>
        public event EventHandler<CallBackArgs> GetRulesStarted;

        /// <summary>
        /// Raised by DetectDisabledRuleOrAction with the selected rule's enabled attribute.
        /// </summary>
        public event EventHandler<StateChangedArgs> RuleChanged;

        /// <summary>
        /// Carries enable or disable changes, the workflow action itself, and whether the process
        /// action moved, distinguished by ChangeType.
        /// </summary>
        public event EventHandler<StateChangedArgs> ActionChanged;

        public object UserState { get; set; }

        private bool windowClosed = false;

        private WizardContainer _wizardContainer;

        /// <summary>
        /// Set by TryFinish.
        /// </summary>
        public bool Applied;

        /// <summary>
        /// Sets button contents and labels, reads the server connection from the host's input data,
        /// and builds a SOAP client for the forms web service under the host root URL.
        /// </summary>
        public RuleControl()
        {
            this.InitializeComponent();

            _originalEnabledStates = new Dictionary<string, bool>();
            CanRefreshRules = true;

            // Apply Text to UI
            btnEnable.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.EnableIcon(), Resources.Enable);
            btnDisable.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DisableIcon(), Resources.Disable);
            btnMoveDown.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.MoveDownIcon14(), Resources.MoveDown);
            btnMoveUp.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.MoveUpIcon14(), Resources.MoveUp);
            lblNoRulesActions.Text = Resources.NoConfiguredActionsRules;
            lblRuleActions.Text = Resources.StartRule_RuleActions;
            lblSelectRule.Text = Resources.StartRule_SelectRule;
            frameHeader.Text = Resources.StartRule_Header;

            // The cast result is dereferenced directly, so input data without a Property element
            // matching the XPath throws here.
            XDocument docInputData = XDocument.Parse(MainApplicationControl.InputData);
            _smoConnection = ((XElement)docInputData.XPathSelectElement("InputData/Property[Name='SmartObjectServer']")).Element("Value").Value;

            EndpointAddress e = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
            // A root URL starting with https in any case gets transport security; any other scheme
            // gets none.
            BasicHttpBinding b = Helpers.General.GetWebServiceBinding(e.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            soapClient = new SourceCode.WebDesigner.DesignerPlugin.Forms.Service.FormsWebServiceSoapClient(b, e);
        }

        /// <summary>
        /// If the handlers finished loading before the control was shown, stop the loading
        /// animation here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (loaded == true)
            {
                this.loader.StopAnimation();
            }
        }

        /// <summary>
        /// Compares each row's Enable with the value recorded at load and reports through
        /// ActionChanged as ActionsEnabledDisabled. Rows whose Id wasn't recorded are ignored.
        /// </summary>
        private void DetectEnableDisableChanges()
        {
            List<RuleItemControl> changes = new List<RuleItemControl>();

            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                RuleItemControl item = (RuleItemControl)RuleList.Children[i];

                if (_originalEnabledStates.ContainsKey(item.Id) == true && _originalEnabledStates[item.Id] != item.Enable)
                {
                    changes.Add(item);
                    // The loop stops at the first differing row, so the list sent holds zero or
                    // one row; an empty list means every recorded row matches its loaded state.
                    break;
                }
            }

            if (ActionChanged != null)
            {
                ActionChanged(this, new StateChangedArgs { Type = SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.ChangeType.ActionsEnabledDisabled, Value = changes });
            }
        }

        /// <summary>
        /// Turns the selected row on; for a workflow action it also sends the row itself as
        /// StartActionDisabled so listeners can read its new Enable, then reruns the overall
        /// comparison.
        /// </summary>
        private void btnEnable_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                _selectedItem.Enable = true;

                if (_selectedItem.IsWorkflowAction == true)
                {
                    if (ActionChanged != null)
                    {
                        ActionChanged(this, new StateChangedArgs { Type = SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.ChangeType.StartActionDisabled, Value = _selectedItem });
                    }
                }

                DetectEnableDisableChanges();
            }
        }

        /// <summary>
        /// Mirror of btnEnable_Click that turns the selected row off.
        /// </summary>
        private void btnDisable_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                _selectedItem.Enable = false;

                if (_selectedItem.IsWorkflowAction == true)
                {
                    if (ActionChanged != null)
                    {
                        ActionChanged(this, new StateChangedArgs { Type = SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.ChangeType.StartActionDisabled, Value = _selectedItem });
                    }
                }

                DetectEnableDisableChanges();
            }
        }

        /// <summary>
        /// Requests the rules list again with the stored form and state values; the reply goes to
        /// populateStateRules only if PopulateRules has already attached it.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (CanRefreshRules == true)
            {
                CanRefreshRules = false;
                this.loader.StartAnimation();
                soapClient.GetFormStateRulesXmlAsync(_formId, _formName, _stateId, _stateName, _smoConnection, this._isStartForm, UserState);
            }
        }

        /// <summary>
        /// Each rule selection fetches that rule's handlers asynchronously; DetectStateChanged then
        /// runs against the rows as they are now, before the new handlers arrive.
        /// </summary>
        private void cboRules_Selected(object sender, EventArgs e)
        {
            getRulesHandlers();

            XElement selectedRuleXml = XElement.Parse(cboRules.SelectedItemData.ToString());

            DetectStateChanged();
        }

        /// <summary>
        /// An activity condition moves with its whole handler group above the previous group; a
        /// start-process or workflow action moves alone, jumping over any run of conditions and
        /// non-placeholder handler rows above it. Other row types only get the button, icon and
        /// position checks rerun.
        /// </summary>
        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem.IsActionCondition == true)
            {
                MoveHandlerBeforePreviousHandler(_selectedItem);
            }
            else if (_selectedItem.ItemType == RuleItemControl.Type.StartProcessAction || _selectedItem.IsWorkflowAction == true)
            {
                // Example: rows action 0, handler 1, condition 2, selected 3; the helper returns
                // 2, and after removal the row is inserted at 1, above the handler and its
                // condition. With a plain action directly above, the helper returns the row's own
                // index and the two rows swap.
                int nextInsertIndexBySkippingConditions = GetPreviousInsertIndexBySkippingConditions(_selectedItem);

                RuleList.Children.Remove(_selectedItem);
                RuleList.Children.Insert(nextInsertIndexBySkippingConditions - 1, _selectedItem);
                IndentActionAfterMove(_selectedItem);
            }

            CheckMoveUpDownButtonState(_selectedItem);
            SetChangeOnDeployedIcons();
            DetectStateChanged();
        }

        /// <summary>
        /// Same split as btnMoveUp_Click, moving down instead.
        /// </summary>
        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem.IsActionCondition == true)
            {
                MoveHandlerAfterNextHandler(_selectedItem);
            }
            else if (_selectedItem.ItemType == RuleItemControl.Type.StartProcessAction || _selectedItem.IsWorkflowAction == true)
            {
                int nextInsertIndexBySkippingConditions = GetNextInsertIndexBySkippingConditions(_selectedItem);

                RuleList.Children.Remove(_selectedItem);
                // Example: selected 0, handler 1, condition 2, action 3; the helper returns 1, and
                // after removal the row is inserted at 2, below the handler and its condition.
                // With a plain action directly below, the helper returns 0 and the two rows swap.
                RuleList.Children.Insert(nextInsertIndexBySkippingConditions + 1, _selectedItem);
                IndentActionAfterMove(_selectedItem);
            }

            CheckMoveUpDownButtonState(_selectedItem);
            SetChangeOnDeployedIcons();
            DetectStateChanged();
        }

        #region

        /// <summary>
        /// True only when the attribute exists and parses as true; bool.Parse accepts true or false
        /// in any case and throws on other text.
        /// </summary>
        private bool AttrExistTrue(XAttribute attr)
        {
            return (attr != null && bool.Parse(attr.Value));
        }

        /// <summary>
        /// Completion handler for the handlers request; it rebuilds RuleList and _ruleDetails from
        /// scratch, places the workflow action, regroups, restores saved positions when the server
        /// rule hasn't changed, and records the baseline states used for later change detection.
        /// </summary>
        private void populateHandlers(object sender, GetRuleHandlersActivityNameXmlCompletedEventArgs e)
        {
            // Errors arrive either as a transport exception or as a result beginning with an Error
            // element whose text is shown to the user.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = string.Empty;

                if (e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    message = XElement.Parse(e.Result).Value;
                }

                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(message, false);
                this.loader.StopAnimation();
                return;
            }

            // Per-load state is reset before the list is rebuilt.
            _originalEnabledStates.Clear();
            _actionId = null;
            _selectedItem = null;

            //  <RuleHandlers modifiedDate="07/13/2012 13:49:49">
            XElement elActionsAndHandlers = XElement.Parse(e.Result);
            RuleList.Children.Clear();

            bool activityConditionExists = false;
            bool actionExists = false;
            bool foundFirstNavigateAction = false;
            Guid navigateActionId = Guid.Empty;

            int actionIndex = -1;
            int currentIndex = 0;
            _originalCurrentActivityItemsIndexes = null;

            _ruleDetails = new RuleDetails();

            // The root must carry a modifiedDate attribute, parsed with the current culture; it
            // becomes the server date compared below.
            _serverModifiedDate = DateTime.Parse(elActionsAndHandlers.Attribute("modifiedDate").Value);

            // Each top-level handler is passed to CreateNewHandler before and after
            // CreateHandlers, so on a start form a ForEach handler gets a zero-height placeholder
            // row directly above and directly below its rows.
            foreach (XElement handler in elActionsAndHandlers.Elements())
            {
                CreateNewHandler(handler);
                CreateHandlers(handler, ref activityConditionExists, ref actionExists, ref foundFirstNavigateAction, ref navigateActionId);
                CreateNewHandler(handler);
            }

            // update the local list with the actions' that have had their conditions moved or indent level changed
            SaveCurrentActivityConditionIndexes();

            string savedHandlerGuid = SavedHandlerGuid;
            // When the rule has no workflow action, a synthetic StartProcessAction row is built
            // below and placed by the saved guids.
            if (GetWorkflowAction() == null)
            {
                int actionIndexToInsertAt = -1;

                XElement selectedRule = XElement.Parse(cboRules.SelectedItemData.ToString());

                // Find the position of the saved handlers and actions
                for (int i = 0; i < RuleList.Children.Count; i++)
                {
                    RuleItemControl item = ((RuleItemControl)RuleList.Children[i]);

                    // A match needs both the previous action id and the saved handler id. With an
                    // empty PreviousActionGuid it matches a row without Id in that handler, such
                    // as the handler's own row, and the action then goes below that row and any
                    // conditions that follow it.
                    if (string.Equals(PreviousActionGuid, item.Id, StringComparison.OrdinalIgnoreCase) == true && string.Equals(savedHandlerGuid, item.HandlerId, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        actionIndexToInsertAt = i + 1;

                        if (string.IsNullOrEmpty(PreviousActionGuid) == false)
                        {
                            break;
                        }
                        else
                        {
                            string actionHandlerId = (RuleList.Children[actionIndexToInsertAt] as RuleItemControl).HandlerId;

                            // Example: matching row at 2 and conditions of the same handler at 3
                            // and 4; actionIndexToInsertAt starts at 3 and ends at 5, below both
                            // conditions.
                            for (int j = actionIndexToInsertAt; j < RuleList.Children.Count; j++)
                            {
                                if ((RuleList.Children[j] as RuleItemControl).HandlerId == actionHandlerId && (RuleList.Children[j] as RuleItemControl).ItemType == RuleItemControl.Type.Condition)
                                {
                                    actionIndexToInsertAt = actionIndexToInsertAt + 1;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            break;
                        }
                    }
                    else if (string.IsNullOrEmpty(item.Id) == false && new Guid(item.Id) == navigateActionId)
                    {
                        // Remembers where the navigate target recorded by CreateHandlers sits; it
                        // is the fallback insert position when no saved position matches.
                        actionIndex = currentIndex;
                    }

                    currentIndex = currentIndex + 1;
                }

                // Possibly the action is the first handler of the rule
                if (actionIndexToInsertAt == -1 && savedHandlerGuid == Guid.Empty.ToString())
                {
                    actionIndexToInsertAt = 0;
                }

                // The synthetic action starts enabled, bold, with the deploy icon and an empty Id;
                // GetResultXml gives it a guid on the first save.
                RuleItemControl actionItemControl = new RuleItemControl(_defaultActionDescription, _activitySystemName, _activityDisplayName, this, true, true, string.Empty, "action", string.Empty, RuleItemControl.Type.StartProcessAction);
                actionItemControl.Icon = RuleItemControl.IconType.DeployIcon;
                actionItemControl.Header.FontWeight = FontWeights.Bold;
                actionItemControl.Enable = true;

                // Only used when CreateHandlers selected nothing.
                if (_selectedItem == null)
                {
                    _selectedItem = actionItemControl;
                }

                if (Disabled != null && Disabled.Elements("Id").Count(x => x.Value == actionItemControl.Id) > 0)
                {
                    actionItemControl.Enable = false;
                }

                // Placement order: the saved position if found; otherwise, unless Top is set,
                // before the navigate target or at the end; otherwise at the top with a new
                // activity condition.
                if (actionIndexToInsertAt > -1)
                {
                    RuleList.Children.Insert(actionIndexToInsertAt, actionItemControl);
                    SelectRule(_selectedItem);
                }
                else if (Top == false)
                {
                    if (actionIndex != -1)
                    {
                        RuleList.Children.Insert(actionIndex, actionItemControl);
                    }
                    else
                    {
                        RuleList.Children.Add(actionItemControl);
                    }

                    SelectRule(actionItemControl);
                }
                else
                {
                    // Puts the new condition at index 0 and the action directly below it at index
                    // 1.
                    SetupActionCondition(actionItemControl, 0, 1);
                }

                // Sets the action's indent from the row now above it.
                IndentActionAfterMove(actionItemControl);
            }

            // Groupings must reflect the final rows before the index-based moves below read
            // StartIndex and EndIndex.
            GroupItems();
            SetChangeOnDeployedIcons();

            // Grouping need to manually run twice because of the newly added star action item
            GroupItems();

            if (_selectedItem != null)
            {
                CheckMoveUpDownButtonState(_selectedItem);
            }

            // Saved positions are reapplied only when the rule on the server has the same
            // modifiedDate as when they were saved; otherwise the server order stands.
            if (GetActionCondition() != null && _savedModifiedDate.Equals(_serverModifiedDate))
            {
                MoveCurrentActivityConditionToSavedIndex();
            }

            if (GetWorkflowAction() != null && _savedModifiedDate.Equals(_serverModifiedDate))
            {
                MoveOpenWorklistActionToSavedIndex();
            }

            // An activity condition takes the selection last, which also highlights its whole
            // handler group.
            RuleItemControl actionCondition = GetActionCondition();

            if (actionCondition != null)
            {
                SelectRule(actionCondition);
            }

            if (RuleList.Children.Count == 0)
            {
                lblNoRulesActions.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                lblNoRulesActions.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Runs after all inserts so DisableMoveDown sees the final indexes; AddElipses relies
            // on measured header widths.
            foreach (RuleItemControl item in RuleList.Children)
            {
                DisableMoveDown(item);
                AddElipses(item);
            }

            loaded = true;
            this.loader.StopAnimation();

            if (_wizardContainer != null)
            {
                _wizardContainer.OverrideButtonStates(true, true, false, true);
            }

            if (GetWorkflowAction() != null && _actionId == null)
            {
                // Need to grab the ID forthwith because the property page doesn't save on Apply
                _actionId = GetWorkflowAction().Id;
            }
            else if (_isStartForm == true && string.IsNullOrEmpty(MainScreenSettingsPluginControl.FoundActionId) == false)
            {
                // For a start form without a workflow action, the action id found by the main
                // settings plugin is used instead.
                _actionId = MainScreenSettingsPluginControl.FoundActionId;
            }

            // Baseline for later change detection: the process action's index and each row's
            // Enable by Id; a repeated Id keeps the value of the last row seen.
            _originalRule = cboRules.SelectedItemText;
            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                RuleItemControl item = (RuleItemControl)RuleList.Children[i];

                if (item.IsProcessActionItem == true)
                {
                    _originalActionIndex = i;
                }

                if (string.IsNullOrEmpty(item.Id) == false && _originalEnabledStates.ContainsKey(item.Id) == false)
                {
                    _originalEnabledStates.Add(item.Id, item.Enable);
                }
                else if (string.IsNullOrEmpty(item.Id) == false && _originalEnabledStates.ContainsKey(item.Id) == true)
                {
                    _originalEnabledStates[item.Id] = item.Enable;
                }
            }

            // A start form whose wizard container has no pages returns here, before
            // _populatingHandlers is cleared, CanRefreshRules is reset and GetRulesCompleted is
            // raised.
            if (_isStartForm == true)
            {
                if (_wizardContainer != null && _wizardContainer.Pages == null)
                {
                    return;
                }
            }

            _populatingHandlers = false;

            CanRefreshRules = true;
            if (GetRulesCompleted != null)
            {
                GetRulesCompleted(sender, e);
            }
        }

        /// <summary>
        /// On a start form only, appends a zero-height placeholder Handler row for a ForEach
        /// handler, using a fresh guid as its handler id, and registers a Handler marked as new
        /// with the row's HandlerId so grouping and GetResultXml can recognise it. The handler type
        /// is compared case-insensitively.
        /// </summary>
        private void CreateNewHandler(XElement elHandler)
        {
            if (_isStartForm == true && string.Equals(elHandler.Attribute("handlerType").Value, "ForEach", StringComparison.OrdinalIgnoreCase) == true)
            {
                RuleItemControl newHandlerItemControl = new RuleItemControl("New Handler", _activitySystemName, _activityDisplayName, this, false, false, string.Empty, "Form", Guid.NewGuid().ToString(), RuleItemControl.Type.Handler);
                newHandlerItemControl.IsNewHandlerItem = true;
                newHandlerItemControl.Height = 0;

                RuleList.Children.Add(newHandlerItemControl);

                Handler localHandlerObj = new Handler();
                localHandlerObj.IsNewHandler = true;
                localHandlerObj.Id = newHandlerItemControl.HandlerId.ToString();
                _ruleDetails.Handlers.Add(localHandlerObj);
            }
        }

        /// <summary>
        /// Recursively turns one handler element into rows in display order: a header row unless it
        /// is an If handler, then its conditions, then its actions, expanding nested Handler
        /// elements where they occur. Each call adds one Handler with its conditions and actions to
        /// _ruleDetails. The ref flags carry across the recursion, so only the first activity
        /// condition and the first matching process action are bolded, and only the first navigate
        /// action is recorded. Missing id, handlerType, location, level or child elements throw.
        /// </summary>
        private void CreateHandlers(XElement elHandler, ref bool activityConditionExists, ref bool actionExists, ref bool foundFirstNavigateAction, ref Guid navigateActionId)
        {
            RuleItemControl handlerItemControl = null;

            Handler localHandlerObj = new Handler();
            localHandlerObj.Id = elHandler.Attribute("id").Value;
            _ruleDetails.Handlers.Add(localHandlerObj);

            // Don't create an Item for IF handlers since they are covered by their Condition
            if (string.Equals(elHandler.Attribute("handlerType").Value, "If", StringComparison.OrdinalIgnoreCase) == false)
            {
                string handlerTypeText = string.Empty;
                // Foreach and Error headers show the handler's name; all other types show the
                // lower-cased type.
                if (string.Equals(elHandler.Attribute("handlerType").Value, "Foreach", StringComparison.OrdinalIgnoreCase) == true || string.Equals(elHandler.Attribute("handlerType").Value, "Error", StringComparison.OrdinalIgnoreCase) == true)
                {
                    handlerTypeText = elHandler.Attribute("handlerName").Value;
                }
                else
                {
                    handlerTypeText = elHandler.Attribute("handlerType").Value.ToLower();
                }

                handlerItemControl = new RuleItemControl(handlerTypeText, string.Empty, string.Empty, this, false, true, "", elHandler.Attribute("location").Value, elHandler.Attribute("id").Value, RuleItemControl.Type.Handler);
                handlerItemControl.HandlerType = elHandler.Attribute("handlerType").Value.ToLower();
                handlerItemControl.IsHandlerItem = true;
                handlerItemControl.IsEnabled = false;
                // Indent is 16 per level; level 2 gives a left margin of 32.
                handlerItemControl.Level = int.Parse(elHandler.Attribute("level").Value);
                handlerItemControl.Margin = new Thickness(16 * handlerItemControl.Level, handlerItemControl.Margin.Top, handlerItemControl.Margin.Right, handlerItemControl.Margin.Bottom);

                RuleList.Children.Add(handlerItemControl);
            }

            XElement conditions = elHandler.Element("Conditions");
            foreach (XElement condition in conditions.Elements())
            {
                RuleItemControl conditionItemControl = new RuleItemControl(condition.Element("DisplayName").Value, _activitySystemName, _activityDisplayName, this, false, bool.Parse(condition.Attribute("enabled").Value), condition.Attribute("id").Value, condition.Attribute("location").Value, elHandler.Attribute("id").Value, RuleItemControl.Type.Condition);
                // Enable is set true here whatever the enabled attribute says; only the Disabled
                // list turns it off.
                conditionItemControl.Enable = true;
                conditionItemControl.Level = int.Parse(condition.Attribute("level").Value);
                conditionItemControl.Margin = new Thickness(16 * int.Parse(condition.Attribute("level").Value), conditionItemControl.Margin.Top, conditionItemControl.Margin.Right, conditionItemControl.Margin.Bottom);

                if (Disabled != null && Disabled.Elements("Id").Count(x => x.Value == conditionItemControl.Id) > 0)
                {
                    conditionItemControl.Enable = false;
                }

                // A flagged condition counts only if its handler directly holds an action carrying
                // the attribute for the current context: LoadProcessAction for Client,
                // SubmitProcessAction for ActionSettings, StartWorkflow for Process. Only the
                // attribute's presence is checked, not its value, and only the first such
                // condition in the rule is taken.
                XAttribute isActivityConditionAttribute = condition.Attribute("IsCurrentActivityContextCondition");
                if (AttrExistTrue(isActivityConditionAttribute) == true && activityConditionExists == false)
                {
                    bool isActivityCondition = false;

                    if (ExecutingContext == RuleContext.Client)
                    {
                        XElement foundElement = ((XElement)elHandler.Element("Actions")).Elements().FirstOrDefault(x => x.Attribute("LoadProcessAction") != null);

                        if (foundElement != null)
                        {
                            isActivityCondition = true;
                        }
                    }
                    else if (ExecutingContext == RuleContext.ActionSettings)
                    {
                        XElement foundElement = ((XElement)elHandler.Element("Actions")).Elements().FirstOrDefault(x => x.Attribute("SubmitProcessAction") != null);

                        if (foundElement != null)
                        {
                            isActivityCondition = true;
                        }
                    }
                    else if (ExecutingContext == RuleContext.Process)
                    {
                        XElement foundElement = ((XElement)elHandler.Element("Actions")).Elements().FirstOrDefault(x => x.Attribute("StartWorkflow") != null);

                        if (foundElement != null)
                        {
                            isActivityCondition = true;
                        }
                    }

                    if (isActivityCondition == true)
                    {
                        conditionItemControl.IsActionCondition = true;
                        activityConditionExists = true;
                        conditionItemControl.Header.FontWeight = FontWeights.Bold;
                        conditionItemControl.ToolTipText = _FQN;

                        // The selection moves to this condition only when something is already
                        // selected; with nothing selected it stays null.
                        if (_selectedItem != null)
                        {
                            _selectedItem = conditionItemControl;
                        }
                    }
                }

                RuleList.Children.Add(conditionItemControl);
                localHandlerObj.Conditions.Add(conditionItemControl);
            }

            XElement actions = elHandler.Element("Actions");
            foreach (XElement element in actions.Elements())
            {
                RuleItemControl actionItemControl = null;
                XAttribute navigateAttribute = null;

                // Only Action and Handler children are handled; elements with other names are
                // skipped.
                if (string.Equals(element.Name.LocalName, "Action", StringComparison.OrdinalIgnoreCase) == true)
                {
                    XAttribute startWorkflowAttribute = element.Attribute("StartWorkflow");
                    XAttribute loadProcessAttribute = element.Attribute("LoadProcessAction");
                    XAttribute submitActionAttribute = element.Attribute("SubmitProcessAction");
                    navigateAttribute = element.Attribute("Navigate");

                    // An action becomes the process action only when the attribute for the current
                    // context is present and true; every other action becomes a plain Action row.
                    if ((ExecutingContext == RuleContext.Process && AttrExistTrue(startWorkflowAttribute) == true) || (ExecutingContext == RuleContext.Client && AttrExistTrue(loadProcessAttribute) == true) || (ExecutingContext == RuleContext.ActionSettings && AttrExistTrue(submitActionAttribute) == true))
                    {
                        actionItemControl = new RuleItemControl(element.Element("DisplayName").Value, _activitySystemName, _activityDisplayName, this, true, bool.Parse(element.Attribute("enabled").Value), element.Attribute("id").Value, "action", elHandler.Attribute("id").Value, RuleItemControl.Type.StartProcessAction);
                        actionItemControl.IsSelected = true;
                        actionItemControl.Enable = true;
                        actionItemControl.Level = int.Parse(element.Attribute("level").Value);

                        // Only the first process action in the whole rule is bolded and may become
                        // the selection; later ones are still added as process action rows.
                        if (actionExists == false)
                        {
                            actionItemControl.Header.FontWeight = FontWeights.Bold;
                            actionItemControl.ToolTipText = _FQN;

                            if (_selectedItem == null)
                            {
                                _selectedItem = actionItemControl;
                            }

                            actionExists = true;
                        }

                        if (ExecutingContext == RuleContext.Client && AttrExistTrue(loadProcessAttribute) == true)
                        {
                            actionItemControl.MethodType = RuleItemControl.ActionMethodType.LoadProcessAction;
                            actionItemControl.IsWorkflowAction = true;
                        }
                        else if (ExecutingContext == RuleContext.ActionSettings && AttrExistTrue(submitActionAttribute) == true)
                        {
                            actionItemControl.MethodType = RuleItemControl.ActionMethodType.SubmitProcessAction;
                            actionItemControl.IsWorkflowAction = true;
                        }
                        else if (ExecutingContext == RuleContext.Process && AttrExistTrue(startWorkflowAttribute) == true)
                        {
                            actionItemControl.MethodType = RuleItemControl.ActionMethodType.StartWorkflow;
                            actionItemControl.IsWorkflowAction = true;
                        }

                        RuleList.Children.Add(actionItemControl);
                    }
                    else
                    {
                        actionItemControl = new RuleItemControl(element.Element("DisplayName").Value, _activitySystemName, _activityDisplayName, this, false, bool.Parse(element.Attribute("enabled").Value), element.Attribute("id").Value, element.Attribute("location").Value, elHandler.Attribute("id").Value, RuleItemControl.Type.Action);
                        actionItemControl.Level = int.Parse(element.Attribute("level").Value);
                        RuleList.Children.Add(actionItemControl);
                    }

                    if (Disabled != null && Disabled.Elements("Id").Count(x => x.Value == actionItemControl.Id) > 0)
                    {
                        actionItemControl.Enable = false;
                    }

                    // These flags are set only while an Action element is processed, so a handler
                    // without direct actions keeps all of them false.
                    if (string.Equals(elHandler.Attribute("handlerType").Value, "Else", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        localHandlerObj.IsElseHandler = true;
                    }

                    if (string.Equals(elHandler.Attribute("handlerType").Value, "If", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        localHandlerObj.IsIfHandler = true;
                    }

                    if (string.Equals(elHandler.Attribute("handlerType").Value, "ForEach", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        localHandlerObj.IsForeachHandler = true;
                    }

                    if (string.Equals(elHandler.Attribute("handlerType").Value, "IsErrorHandler", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        localHandlerObj.IsErrorHandler = true;
                    }

                    // Find the first action that has the navigate flag marked
                    if (navigateAttribute != null && navigateAttribute.Value.ToString() == "true" && foundFirstNavigateAction == false)
                    {
                        // Only the navigate value "true" in exactly that case counts.
                        foundFirstNavigateAction = true;
                        // The recorded id is the handler's first condition when it has any,
                        // otherwise the action itself, so the fallback position in
                        // populateHandlers falls before the condition row.
                        if (localHandlerObj.Conditions.Count() == 0)
                        {
                            navigateActionId = new Guid(element.Attribute("id").Value);
                        }
                        else
                        {
                            navigateActionId = new Guid(localHandlerObj.Conditions.First().Id);
                        }
                    }

                    actionItemControl.Margin = new Thickness(16 * int.Parse(element.Attribute("level").Value), actionItemControl.Margin.Top, actionItemControl.Margin.Right, actionItemControl.Margin.Bottom);
                    localHandlerObj.Actions.Add(actionItemControl);
                }
                else if (string.Equals(element.Name.LocalName, "Handler", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // Nested handlers are expanded here, so their rows appear between the parent's
                    // earlier and later actions.
                    CreateHandlers(element, ref activityConditionExists, ref actionExists, ref foundFirstNavigateAction, ref navigateActionId);
                }
            }
        }

        /// <summary>
        /// Completion handler for the rules request: it fills the rule combo and selects a rule.
        /// The saved rule is chosen when its identifying values match; otherwise the first rule
        /// whose default is "true", otherwise the first rule. With no rules at all, the list is
        /// cleared and the empty label shown.
        /// </summary>
        private void populateStateRules(object sender, GetFormStateRulesXmlCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = string.Empty;

                if (e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    message = XElement.Parse(e.Result).Value;
                    this.loader.StopAnimation();
                }

                this.loader.StopAnimation();
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(message, false);
                return;
            }

            XElement elRules = XElement.Parse(e.Result);
            cboRules.ClearItems();
            cboRules.SelectedItemData = null;
            cboRules.SelectedItemText = string.Empty;

            bool defaultFound = false;
            // The loop never breaks, so when several rules match, the last match wins.
            foreach (XElement rule in elRules.Elements())
            {
                cboRules.AddItem(rule.Element("DisplayName").Value, rule);

                XAttribute defaultAttribute = rule.Attribute("default");
                if (string.IsNullOrEmpty(SavedSourceID) == true && defaultAttribute != null && bool.Parse(defaultAttribute.Value) == true)
                {
                    defaultFound = true;

                    cboRules.SelectedItemData = rule;
                    cboRules.Select();
                }

                if (string.IsNullOrEmpty(SavedRuleDefinitionGuid) == false)
                {
                    // Locate the saved rule based on the saved attributes
                    if (string.Equals(rule.Element("SourceID").Value, SavedSourceID, StringComparison.OrdinalIgnoreCase) == true && string.Equals(rule.Element("SourceType").Value, SavedSourceType, StringComparison.OrdinalIgnoreCase) == true && string.Equals(rule.Element("InstanceGuid").Value, SavedInstanceGuid, StringComparison.OrdinalIgnoreCase) == true && string.Equals(rule.Attribute("definitionGuid").Value, SavedRuleDefinitionGuid, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        defaultFound = true;
                        cboRules.SelectedItemData = rule;
                        cboRules.Select();
                    }
                }
                else if (string.Equals(rule.Element("SourceID").Value, SavedSourceID, StringComparison.OrdinalIgnoreCase) == true && string.Equals(rule.Element("SourceType").Value, SavedSourceType, StringComparison.OrdinalIgnoreCase) == true && string.Equals(rule.Element("Type").Value, SavedType, StringComparison.OrdinalIgnoreCase) == true && string.Equals(rule.Element("InstanceGuid").Value, SavedInstanceGuid, StringComparison.OrdinalIgnoreCase) == true && string.Equals(rule.Element("SubFormGuid").Value, SavedSubFormGuid, StringComparison.OrdinalIgnoreCase) == true)
                {
                    // Locate the saved rule based on the saved attributes
                    defaultFound = true;
                    cboRules.SelectedItemData = rule;
                    cboRules.Select();
                }
            }

            // Unlike the bool.Parse check above, this lookup needs the default text to be exactly
            // "true".
            XElement firstRule = elRules.Elements().FirstOrDefault(x => x.Attribute("default") != null && string.Equals(x.Attribute("default").Value, "true"));
            if (defaultFound == false)
            {
                if (firstRule != null)
                {
                    cboRules.SelectedItemData = firstRule;
                    cboRules.Select();
                }
                else if (cboRules.ItemCount > 0)
                {
                    // Only this path calls getRulesHandlers explicitly.
                    cboRules.SelectFirst();
                    getRulesHandlers();
                }
                else if (cboRules.ItemCount == 0)
                {
                    // With no rules, loading ends here and the loader is stopped.
                    RuleList.Children.Clear();
                    lblNoRulesActions.Visibility = System.Windows.Visibility.Visible;
                    loaded = true;
                    this.loader.StopAnimation();
                }
            }

            _populatingRules = false;
        }

        /// <summary>
        /// Requests the handlers of the rule selected in cboRules, sending its definitionGuid
        /// attribute, display text and InstanceGuid element; the reply goes to populateHandlers. It
        /// parses the selected data, so it throws when nothing is selected.
        /// </summary>
        private void getRulesHandlers()
        {
            this.loader.StartAnimation();

            if (_getRuleHandlersActivityNameXmlCompletedEventArgs == null)
            {
                _getRuleHandlersActivityNameXmlCompletedEventArgs = new EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs>(populateHandlers);
                soapClient.GetRuleHandlersActivityNameXmlCompleted += _getRuleHandlersActivityNameXmlCompletedEventArgs;
            }

            _populatingHandlers = true;
            soapClient.GetRuleHandlersActivityNameXmlAsync(_formId, _formName, _stateId, _stateName, XElement.Parse(cboRules.SelectedItemData.ToString()).Attribute("definitionGuid").Value.ToString(), cboRules.SelectedItemText.ToString(), XElement.Parse(cboRules.SelectedItemData.ToString()).Element("InstanceGuid").Value.ToString(), _smoConnection, _FQN, _activityDisplayName, UserState);
        }
        #endregion

        /// <summary>
        /// Stores the activity names, then maps a state id equal to the WorkflowTask resource text
        /// to an empty string before delegating.
        /// </summary>
        public void PopulateRules(string FormId, string FormName, string StateId, string StateName, string DefaultActionDescription, string FQN, bool IsStartForm, string activitySystemName, string activityDisplayName, DateTime savedModifiedDate, bool ActionSettings = false)
        {
            _populatingRules = true;

            _activitySystemName = activitySystemName;
            _activityDisplayName = activityDisplayName;

            string localStateId = string.Empty;

            if (string.Equals(StateId, Resources.WorkflowTask, StringComparison.OrdinalIgnoreCase) == false)
            {
                localStateId = StateId;
            }

            PopulateRules(FormId, FormName, localStateId, StateName, DefaultActionDescription, FQN, IsStartForm, savedModifiedDate, ActionSettings);
        }

        /// <summary>
        /// Stores the form and state context that later refreshes and handler requests read, raises
        /// GetRulesStarted, attaches populateStateRules once, and starts the rules request. It must
        /// run before RefreshButton_Click or getRulesHandlers.
        /// </summary>
        public void PopulateRules(string FormId, string FormName, string StateId, string StateName, string DefaultActionDescription, string FQN, bool IsStartForm, DateTime savedModifiedDate, bool ActionSettings = false)
        {
            _FQN = FQN;
            _formId = FormId;
            _formName = FormName;
            _stateId = StateId;
            _stateName = StateName;
            _defaultActionDescription = DefaultActionDescription;
            _isStartForm = IsStartForm;
            _savedModifiedDate = savedModifiedDate;

            this.loader.StartAnimation();
            if (this.GetRulesStarted != null)
            {
                this.GetRulesStarted(null, new CallBackArgs { Complete = false, Success = true, UserState = UserState });
            }

            if (_getFormStateRulesXmlCompletedEventArgs == null)
            {
                _getFormStateRulesXmlCompletedEventArgs = new EventHandler<GetFormStateRulesXmlCompletedEventArgs>(populateStateRules);
                soapClient.GetFormStateRulesXmlCompleted += _getFormStateRulesXmlCompletedEventArgs;
            }

            soapClient.GetFormStateRulesXmlAsync(FormId, FormName, StateId, StateName, _smoConnection, IsStartForm, UserState);
        }

        /// <summary>
        /// Splits RuleList into consecutive Grouping ranges by HandlerId and gives each range to
        /// its Handler in _ruleDetails. A new range starts when the HandlerId changes, except at an
        /// else header row, which is folded into the running range, marks it ContainsElse and takes
        /// over as the current id. Example: If rows 0 to 2, else header 3, else action 4, next
        /// handler 5 give ranges 0 to 4 with ContainsElse and 5 to 5.
        /// </summary>
        private void GroupItems()
        {
            _groupingList = new List<Grouping>();

            // Sentinel so the first row always opens a range.
            string currentHandlerId = "Empty";

            // totalIndex ends up equal to the current row's index.
            int totalIndex = -1;

            int groupingOrder = 0;

            Grouping localGrouping = null;

            foreach (RuleItemControl item in RuleList.Children)
            {
                if (string.Equals(currentHandlerId, item.HandlerId) == false && string.Equals(item.HandlerType, "else", StringComparison.OrdinalIgnoreCase) == false)
                {
                    localGrouping = new Grouping();
                    localGrouping.Order = groupingOrder;
                    groupingOrder = groupingOrder + 1;

                    totalIndex++;
                    localGrouping.StartIndex = totalIndex;
                    localGrouping.EndIndex = totalIndex;

                    // A handler whose rows appear in more than one run, such as a parent around a
                    // nested handler, ends up with the range of its last run.
                    Handler handler = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == item.HandlerId);
                    if (handler != null)
                    {
                        handler.Grouping = localGrouping;
                    }

                    currentHandlerId = item.HandlerId;
                    _groupingList.Add(localGrouping);
                }
                else if (string.Equals(currentHandlerId, item.HandlerId) == true || string.Equals(item.HandlerType, "else", StringComparison.OrdinalIgnoreCase) == true || string.Equals(item.HandlerType, "foreach", StringComparison.OrdinalIgnoreCase) == true || string.Equals(item.HandlerType, "error", StringComparison.OrdinalIgnoreCase) == true || string.IsNullOrEmpty(item.HandlerId) == true)
                {
                    totalIndex++;
                    localGrouping.EndIndex = totalIndex;

                    Handler handler = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == item.HandlerId);
                    if (handler != null)
                    {
                        handler.Grouping = localGrouping;
                    }

                    if (string.Equals(item.HandlerType, "else", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        currentHandlerId = item.HandlerId;
                        localGrouping.ContainsElse = true;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the given row the only selected one; for an activity condition it also marks its
        /// whole handler group selected. Then the move and enable buttons are refreshed.
        /// </summary>
        internal void SelectRule(RuleItemControl ruleItemControl)
        {
            _selectedItem = ruleItemControl;

            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                if (RuleList.Children[i] is RuleItemControl)
                {
                    RuleItemControl ruleItem = (RuleItemControl)RuleList.Children[i];
                    if (ruleItem == ruleItemControl)
                    {
                        ruleItem.IsSelected = true;
                    }
                    else
                    {
                        ((RuleItemControl)RuleList.Children[i]).IsSelected = false;
                    }
                }
            }

            if (ruleItemControl.IsActionCondition == true)
            {
                HighlightHandler(_selectedItem);
            }

            CheckMoveUpDownButtonState(_selectedItem);
        }

        /// <summary>
        /// Repositions the loaded workflow action from the saved guids. With HandlerGuid set and no
        /// previous action or handler, the action goes into that handler's range after its
        /// conditions, one further for a ForEach so it passes the header row. With only
        /// PreviousHandlerGuid it goes after that handler's range. The Guid.Empty text sends it to
        /// the top, and a saved previous action different from the row above puts it after that
        /// action inside HandlerGuid's handler. It then regroups and reindents.
        /// </summary>
        private void MoveOpenWorklistActionToSavedIndex()
        {
            RuleItemControl action = GetWorkflowAction();

            if (action != null)
            {
                int actionIndex = RuleList.Children.IndexOf(action);
                RuleItemControl firstItem = null;

                // firstItem is the row just above the action, or the first row when the action is
                // at index 0.
                if (actionIndex > 0)
                {
                    firstItem = (RuleList.Children[actionIndex - 1] as RuleItemControl);
                }
                else
                {
                    firstItem = RuleList.Children[0] as RuleItemControl;
                }

                // ADD TO END OF RULE
                if (string.IsNullOrEmpty(PreviousActionGuid) == true && string.Equals(HandlerGuid, Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase) == false && string.Equals(HandlerGuid, firstItem.HandlerId, StringComparison.OrdinalIgnoreCase) == false && string.IsNullOrEmpty(HandlerGuid) == false && string.IsNullOrEmpty(PreviousHandlerGuid) == true)
                {
                    Handler savedHandlerItem = _ruleDetails.GetActionOrConditionHandlerById(HandlerGuid);

                    if (savedHandlerItem != null)
                    {
                        int addIndex = savedHandlerItem.IsForeachHandler ? savedHandlerItem.Grouping.StartIndex + 1 : savedHandlerItem.Grouping.StartIndex;

                        RuleList.Children.Remove(action);

                        // Grouping values come from the last GroupItems and are not updated by the
                        // Remove above. Example: StartIndex 5 with 2 conditions and the action at
                        // 2: removal shifts the conditions to 4 and 5, so insert at 5 + 1 = 6;
                        // with the action below the range, insert at 5 + 2 = 7.
                        if (actionIndex < savedHandlerItem.Grouping.StartIndex)
                        {
                            RuleList.Children.Insert(addIndex + (savedHandlerItem.Conditions.Count - 1), action);
                        }
                        else
                        {
                            RuleList.Children.Insert(addIndex + (savedHandlerItem.Conditions.Count), action);
                        }
                    }
                }

                // ADD TO FRONT OF RULE
                if (string.IsNullOrEmpty(PreviousActionGuid) == true && string.Equals(HandlerGuid, Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase) == false && string.IsNullOrEmpty(PreviousHandlerGuid) == false && string.IsNullOrEmpty(HandlerGuid) == true)
                {
                    Handler nextHandlerItem = _ruleDetails.GetActionOrConditionHandlerById(PreviousHandlerGuid);

                    if (nextHandlerItem != null)
                    {
                        RuleList.Children.Remove(action);

                        // Example: EndIndex 4 with the action at 1: after removal the row that
                        // followed the range is at 4, and the action is inserted at 5, just after
                        // it.
                        if (actionIndex < nextHandlerItem.Grouping.EndIndex)
                        {
                            RuleList.Children.Insert(nextHandlerItem.Grouping.EndIndex + 1, action);
                        }
                        else
                        {
                            RuleList.Children.Insert(nextHandlerItem.Grouping.EndIndex + 2, action);
                        }
                    }
                }

                // Checked after the blocks above, so this placement takes effect last.
                if (string.Equals(HandlerGuid, Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase) == true)
                {
                    RuleList.Children.Remove(action);
                    RuleList.Children.Insert(0, action);
                }
                else if (firstItem.Id != PreviousActionGuid && string.IsNullOrEmpty(PreviousActionGuid) == false)
                {
                    Handler handlerRoot = _ruleDetails.GetActionOrConditionHandlerById(HandlerGuid);
                    if (handlerRoot != null)
                    {
                        // Falls back to just after the handler's conditions when the previous
                        // action isn't among that handler's actions.
                        RuleItemControl actionToMoveAfter = handlerRoot.Actions.SingleOrDefault(x => x.Id == PreviousActionGuid);

                        if (string.IsNullOrEmpty(PreviousActionGuid) == false && actionToMoveAfter != null)
                        {
                            RuleList.Children.Remove(action);
                            RuleList.Children.Insert(RuleList.Children.IndexOf(actionToMoveAfter) + 1, action);
                        }
                        else
                        {
                            RuleList.Children.Remove(action);
                            RuleList.Children.Insert(handlerRoot.Grouping.StartIndex + handlerRoot.Conditions.Count, action);
                        }
                    }
                }

                SetChangeOnDeployedIcons();
                GroupItems();
                IndentActionAfterMove(action);

                if (action != null)
                {
                    CheckMoveUpDownButtonState(action);
                }
            }
        }

        /// <summary>
        /// Moves the activity condition's whole handler range directly after the range of the
        /// handler saved in PreviousHandlerGuid, or to the top when that guid is empty or names no
        /// known handler. It expects an activity condition to exist.
        /// </summary>
        private void MoveCurrentActivityConditionToSavedIndex()
        {
            int currentIndex = RuleList.Children.IndexOf(GetActionCondition());
            string savedHandlerGuid = PreviousHandlerGuid;

            Handler handlerRoot = _ruleDetails.GetActionOrConditionHandlerById(GetActionCondition().HandlerId);

            Handler savedHandlerCondition = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == savedHandlerGuid);
            if (savedHandlerCondition != null & handlerRoot != null && string.Equals(savedHandlerGuid, string.Empty) == false)
            {
                this.MoveGroupingToNewIndex(handlerRoot.Grouping, savedHandlerCondition);
            }
            else if (handlerRoot != null)
            {
                this.MoveGroupingToNewIndex(handlerRoot.Grouping, null);
            }

            SetChangeOnDeployedIcons();
        }

        /// <summary>
        /// Builds a bold current-activity condition and links it with the given action under a new
        /// If Handler. Any existing activity condition is demoted to a normal row first, so only
        /// one stays marked. Both rows are then inserted, the condition first.
        /// </summary>
        private void SetupActionCondition(RuleItemControl actionItemControl, int startIndex, int endIndex)
        {
            RuleItemControl actionCondition = GetActionCondition();
            if (actionCondition != null)
            {
                actionCondition.Header.FontWeight = FontWeights.Normal;
                actionCondition.IsActionCondition = false;
            }

            RuleItemControl condition = new RuleItemControl(string.Format(Resources.CurrentWorkflowActivity, _activityDisplayName), _activitySystemName, _activityDisplayName, this, true, true, string.Empty, "form", string.Empty, RuleItemControl.Type.Condition);
            condition.Header.FontWeight = FontWeights.Bold;
            condition.Enable = true;
            condition.ToolTipText = _FQN;

            // The action is marked as the workflow action only in the Client and ActionSettings
            // contexts, not in Process.
            if (ExecutingContext == RuleContext.Client)
            {
                actionItemControl.IsWorkflowAction = true;
                actionItemControl.ToolTipText = _FQN;
            }
            else if (ExecutingContext == RuleContext.ActionSettings)
            {
                actionItemControl.IsWorkflowAction = true;
                actionItemControl.ToolTipText = _FQN;
            }

            condition.IsActionCondition = true;

            Handler handler = new Handler();
            handler.IsIfHandler = true;
            handler.Conditions.Add(condition);
            handler.Actions.Add(actionItemControl);

            _ruleDetails.Handlers.Add(handler);

            // The condition is inserted first, so with 0 and 1 the action ends up directly below
            // it.
            RuleList.Children.Insert(startIndex, condition);
            RuleList.Children.Insert(endIndex, actionItemControl);
        }

        // Use the cached indexes to detect a change for the conditions and action 
        internal void SetChangeOnDeployedIcons()
        {
            // Tracked rows whose index differs from load, or all of them when NewState is true,
            // get the deploy icon; the others are left as they are. When nothing was tracked, a
            // workflow action and activity condition that both lack Ids, as synthetic ones do, get
            // it instead.
            if (_originalCurrentActivityItemsIndexes != null && _originalCurrentActivityItemsIndexes.Count > 0)
            {
                foreach (KeyValuePair<RuleItemControl, int> keyValue in _originalCurrentActivityItemsIndexes)
                {
                    int currentIndex = RuleList.Children.IndexOf(keyValue.Key);

                    // The Condition OR Action has been moved
                    if (currentIndex != keyValue.Value || NewState == true)
                    {
                        (RuleList.Children[currentIndex] as RuleItemControl).Icon = RuleItemControl.IconType.DeployIcon;
                    }
                    else
                    {
                        (RuleList.Children[currentIndex] as RuleItemControl).Icon = keyValue.Key.Icon;
                    }
                }
            }
            else if (_ruleDetails != null && GetWorkflowAction() != null && string.IsNullOrEmpty(GetWorkflowAction().Id) == true && GetActionCondition() != null && string.IsNullOrEmpty(GetActionCondition().Id) == true)
            {
                GetWorkflowAction().Icon = RuleItemControl.IconType.DeployIcon;
                GetActionCondition().Icon = RuleItemControl.IconType.DeployIcon;
            }
        }

        /// <summary>
        /// Moves the selected condition's handler range below the next top-level block. The row
        /// after the range's end is taken as the next item, then the range is cut, rows are
        /// regrouped, and the first level-0 row after the next item's range is the insert point, or
        /// the end of the list. Example: ranges A 0 to 2, B 3 to 4, C from 5: after the cut B is 0
        /// to 1 and C starts at 2, so A goes in at 2.
        /// </summary>
        private void MoveHandlerAfterNextHandler(RuleItemControl selectedItem)
        {
            // find the next handler
            Handler currentHandler = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == selectedItem.HandlerId);
            RuleItemControl nextHandler = RuleList.Children[currentHandler.Grouping.EndIndex + 1] as RuleItemControl;

            // get all (condition) items of the handler
            List<RuleItemControl> items = new List<RuleItemControl>();

            Handler currentHandlerGroup = _ruleDetails.GetActionOrConditionHandlerById(selectedItem.HandlerId);

            for (int i = currentHandlerGroup.Grouping.StartIndex; i < currentHandlerGroup.Grouping.StartIndex + currentHandlerGroup.Grouping.TotalSize; i++)
            {
                items.Add(RuleList.Children[i] as RuleItemControl);
            }

            // remove them
            for (int i = currentHandlerGroup.Grouping.StartIndex; i < currentHandlerGroup.Grouping.StartIndex + currentHandlerGroup.Grouping.TotalSize; i++)
            {
                // Removing at StartIndex TotalSize times deletes the block, because each removal
                // shifts the next row into that slot.
                RuleList.Children.Remove(RuleList.Children[currentHandlerGroup.Grouping.StartIndex] as RuleItemControl);
            }

            GroupItems();

            // look for insert index
            int nextHandlerIndex = RuleList.Children.Count;

            // Scanning starts past the next item's regrouped range so nested rows of that block
            // are skipped.
            for (int i = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == nextHandler.HandlerId).Grouping.EndIndex + 1; i < RuleList.Children.Count; i++)
            {
                if ((RuleList.Children[i] as RuleItemControl).Level == 0)
                {
                    nextHandlerIndex = i;
                    break;
                }
            }

            // insert the items at the new location
            for (int i = items.Count - 1; i > -1; i--)
            {
                // Inserting from last to first at one index keeps the rows in their original
                // order.
                RuleList.Children.Insert(nextHandlerIndex, items[i]);
            }

            GroupItems();

            // keep condition selected
            _selectedItem = RuleList.Children[nextHandlerIndex] as RuleItemControl;
        }

        /// <summary>
        /// Cuts the rows of currentGrouping, regroups, and reinserts them after nextHandler's
        /// regrouped range, or at index 0 when nextHandler is null or not found; the selection
        /// moves to the first moved row.
        /// </summary>
        private void MoveGroupingToNewIndex(Grouping currentGrouping, Handler nextHandler)
        {
            // Create a temp list and remove them from the Rule
            List<RuleItemControl> items = new List<RuleItemControl>();

            for (int i = currentGrouping.StartIndex; i < currentGrouping.StartIndex + currentGrouping.TotalSize; i++)
            {
                items.Add(RuleList.Children[i] as RuleItemControl);
            }

            for (int i = currentGrouping.StartIndex; i < currentGrouping.StartIndex + currentGrouping.TotalSize; i++)
            {
                RuleList.Children.Remove(RuleList.Children[currentGrouping.StartIndex] as RuleItemControl);
            }

            GroupItems();

            // Zero is the default target, so the block goes to the top unless a handler is found.
            int nextHandlerIndex = 0;
            if (nextHandler != null)
            {
                Handler nextCondition = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == nextHandler.Id);

                if (nextCondition != null)
                {
                    nextHandlerIndex = nextCondition.Grouping.EndIndex + 1;
                }
            }

            for (int i = items.Count - 1; i > -1; i--)
            {
                RuleList.Children.Insert(nextHandlerIndex, items[i]);
            }

            GroupItems();

            // Select the condition
            _selectedItem = RuleList.Children[nextHandlerIndex] as RuleItemControl;
        }

        /// <summary>
        /// Moves the selected condition's range above the range with the previous Order. If that
        /// range starts after index 0, the target is the nearest level-0 row walking back from its
        /// end; otherwise it is that range's start. The target is computed before the cut, and
        /// since the cut block lies below it, the removal doesn't shift it. With no previous range
        /// the target stays 0.
        /// </summary>
        private void MoveHandlerBeforePreviousHandler(RuleItemControl selectedItem)
        {
            int previousHandlerIndex = 0;

            Handler currentHandler = _ruleDetails.GetActionOrConditionHandlerById(selectedItem.HandlerId);

            // Find the previous group (group before the selected groups' order)
            Grouping previousGrouping = _groupingList.SingleOrDefault(x => x.Order == (currentHandler.Grouping.Order - 1));
            if (previousGrouping != null)
            {
                if (previousGrouping.StartIndex > 0)
                {
                    // Find the condition root
                    for (int i = previousGrouping.EndIndex; i > -1; i--)
                    {
                        if ((RuleList.Children[i] as RuleItemControl).Level == 0)
                        {
                            previousHandlerIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    previousHandlerIndex = previousGrouping.StartIndex;
                }
            }

            // Get the items in the condition and remove them from the list
            List<RuleItemControl> items = new List<RuleItemControl>();

            Handler selectedCondition = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == selectedItem.HandlerId);

            for (int i = selectedCondition.Grouping.StartIndex; i < selectedCondition.Grouping.StartIndex + selectedCondition.Grouping.TotalSize; i++)
            {
                items.Add(RuleList.Children[i] as RuleItemControl);
            }

            for (int i = selectedCondition.Grouping.StartIndex; i < selectedCondition.Grouping.StartIndex + selectedCondition.Grouping.TotalSize; i++)
            {
                RuleList.Children.Remove(RuleList.Children[selectedCondition.Grouping.StartIndex] as RuleItemControl);
            }

            GroupItems();

            // Insert them to the previous index
            for (int i = items.Count - 1; i > -1; i--)
            {
                RuleList.Children.Insert(previousHandlerIndex, items[i]);
            }

            GroupItems();

            // maintain the selection
            _selectedItem = RuleList.Children[previousHandlerIndex] as RuleItemControl;
        }

        /// <summary>
        /// Sets the left margin of a moved action from the row above it: one level deeper than a
        /// condition, the same level as a placeholder handler, 16 under a level-0 handler row, one
        /// level deeper than an else, foreach or error header, and otherwise the same level as that
        /// row. At index 0 a start-process action is flush left.
        /// </summary>
        private void IndentActionAfterMove(RuleItemControl selectedItem)
        {
            if (selectedItem != null)
            {
                int selectedItemIndex = RuleList.Children.IndexOf(selectedItem);

                if (selectedItemIndex > 0)
                {
                    RuleItemControl belowItem = RuleList.Children[selectedItemIndex - 1] as RuleItemControl;

                    // Condition
                    if (belowItem.ItemType == RuleItemControl.Type.Condition)
                    {
                        // Example: a condition at level 1 above gives 16 + 16 = 32.
                        selectedItem.Margin = new Thickness(16 + (16 * belowItem.Level), selectedItem.Margin.Top, selectedItem.Margin.Right, selectedItem.Margin.Bottom);
                    }
                    else if (belowItem.ItemType == RuleItemControl.Type.Handler && belowItem.IsNewHandlerItem == true)
                    {
                        selectedItem.Margin = new Thickness(16 * belowItem.Level, selectedItem.Margin.Top, selectedItem.Margin.Right, selectedItem.Margin.Bottom);
                    }
                    else if (belowItem.ItemType == RuleItemControl.Type.Handler && belowItem.Level == 0)
                    {
                        // Tested before the else, foreach and error branch, so a level-0 header of
                        // those types also gets 16.
                        selectedItem.Margin = new Thickness(16, selectedItem.Margin.Top, selectedItem.Margin.Right, selectedItem.Margin.Bottom);
                    }
                    else if (belowItem.ItemType == RuleItemControl.Type.Handler && (string.Equals(belowItem.HandlerType, "else", StringComparison.OrdinalIgnoreCase) == true || string.Equals(belowItem.HandlerType, "foreach", StringComparison.OrdinalIgnoreCase) == true || string.Equals(belowItem.HandlerType, "error", StringComparison.OrdinalIgnoreCase) == true))
                    {
                        selectedItem.Margin = new Thickness(16 + (belowItem.Level * 16), selectedItem.Margin.Top, selectedItem.Margin.Right, selectedItem.Margin.Bottom);
                    }
                    else
                    {
                        selectedItem.Margin = new Thickness(16 * belowItem.Level, selectedItem.Margin.Top, selectedItem.Margin.Right, selectedItem.Margin.Bottom);
                    }
                }
                else if (selectedItemIndex == 0)
                {
                    if (_selectedItem.ItemType == RuleItemControl.Type.StartProcessAction)
                    {
                        selectedItem.Margin = new Thickness(0, selectedItem.Margin.Top, selectedItem.Margin.Right, selectedItem.Margin.Bottom);
                    }
                }
            }
        }

        private void HighlightHandler(RuleItemControl selectedItem)
        {
            // This method resizes the height of the selector rectangle to events if it crosses over
            // different level actions
            Handler actionOrHandlerRoot = _ruleDetails.GetActionOrConditionHandlerById(selectedItem.HandlerId);

            if (actionOrHandlerRoot != null)
            {
                // Example: a range of 3 rows gives a height of 54 and an equal negative bottom
                // margin, so the rectangle extends over the following rows while the row's own
                // layout slot stays the same.
                selectedItem.SelectionRectangle.Height = ((19 * actionOrHandlerRoot.Grouping.TotalSize) - 3);
                selectedItem.SelectionRectangle.Margin = new Thickness(0, 0, 0, -((19 * actionOrHandlerRoot.Grouping.TotalSize) - 3));

                for (int i = actionOrHandlerRoot.Grouping.StartIndex; i < actionOrHandlerRoot.Grouping.EndIndex + 1; i++)
                {
                    (RuleList.Children[i] as RuleItemControl).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Records the current index of the activity condition and workflow action. The list stays
        /// null when neither exists, which makes SetChangeOnDeployedIcons use its fallback.
        /// </summary>
        private void SaveCurrentActivityConditionIndexes()
        {
            RuleItemControl actionCondition = GetActionCondition();

            if (GetWorkflowAction() != null || GetActionCondition() != null)
            {
                _originalCurrentActivityItemsIndexes = new List<KeyValuePair<RuleItemControl, int>>();
            }
            if (actionCondition != null)
            {
                _originalCurrentActivityItemsIndexes.Add(new KeyValuePair<RuleItemControl, int>(actionCondition, RuleList.Children.IndexOf(actionCondition)));
            }

            RuleItemControl openWorklistAction = GetWorkflowAction();
            if (openWorklistAction != null)
            {
                _originalCurrentActivityItemsIndexes.Add(new KeyValuePair<RuleItemControl, int>(openWorklistAction, RuleList.Children.IndexOf(openWorklistAction)));
            }
        }

        /// <summary>
        /// An activity condition can move down unless its range ends the list, and up unless it is
        /// first. A workflow action on a non-start form moves only within its handler, and never
        /// above a condition. A start-process action on a start form can move anywhere except past
        /// the ends. Any other row disables both buttons.
        /// </summary>
        private void CheckMoveUpDownButtonState(RuleItemControl selectedItem)
        {
            int selectedItemIndex = RuleList.Children.IndexOf(selectedItem);

            if (selectedItem.IsActionCondition == true)
            {
                Handler handlerItem = _ruleDetails.GetActionOrConditionHandlerById(selectedItem.HandlerId);
                if (handlerItem != null)
                {
                    // If last rule/handler
                    if (handlerItem.Grouping.EndIndex + 1 == RuleList.Children.Count)
                    {
                        btnMoveDown.IsEnabled = false;
                    }
                    else
                    {
                        btnMoveDown.IsEnabled = true;
                    }
                }

                if (selectedItemIndex == 0)
                {
                    btnMoveUp.IsEnabled = false;
                }
                else
                {
                    btnMoveUp.IsEnabled = true;
                }
            }
            else if (selectedItem.IsWorkflowAction == true && _isStartForm == false)
            {
                if (selectedItemIndex > 0)
                {
                    // Example: action at 5 with an action of the same handler at 4 enables up; a
                    // condition of that handler at 4 disables it.
                    if (string.Equals((RuleList.Children[selectedItemIndex - 1] as RuleItemControl).HandlerId, selectedItem.HandlerId, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        btnMoveUp.IsEnabled = !((RuleList.Children[selectedItemIndex - 1] as RuleItemControl).ItemType == RuleItemControl.Type.Condition);
                    }
                    else
                    {
                        btnMoveUp.IsEnabled = false;
                    }
                }
                else
                {
                    btnMoveUp.IsEnabled = false;
                }

                // Down is allowed only when the next row exists and belongs to the same handler.
                if (selectedItemIndex + 1 == RuleList.Children.Count)
                {
                    btnMoveDown.IsEnabled = false;
                }
                else if (selectedItemIndex + 1 < RuleList.Children.Count && selectedItem.HandlerId != (RuleList.Children[selectedItemIndex + 1] as RuleItemControl).HandlerId)
                {
                    btnMoveDown.IsEnabled = false;
                }
                else
                {
                    btnMoveDown.IsEnabled = true;
                }
            }
            else if (selectedItem.ItemType == RuleItemControl.Type.StartProcessAction && _isStartForm == true)
            {
                if (selectedItemIndex == 0)
                {
                    btnMoveUp.IsEnabled = false;
                }
                else
                {
                    btnMoveUp.IsEnabled = true;
                }

                if (selectedItemIndex == RuleList.Children.Count - 1)
                {
                    btnMoveDown.IsEnabled = false;
                }
                else
                {
                    btnMoveDown.IsEnabled = true;
                }
            }
            else
            {
                btnMoveDown.IsEnabled = false;
                btnMoveUp.IsEnabled = false;
            }

            CheckEnableDisableState(selectedItem);
        }

        /// <summary>
        /// Exactly one of Enable and Disable is clickable at a time; a disabled row also gets its
        /// header dimmed to half opacity.
        /// </summary>
        private void CheckEnableDisableState(RuleItemControl selectedItem)
        {
            if (selectedItem.Enable == true)
            {
                btnDisable.IsEnabled = true;
                btnEnable.IsEnabled = false;
            }
            else
            {
                selectedItem.Header.Opacity = .5;

                btnDisable.IsEnabled = false;
                btnEnable.IsEnabled = true;
            }
        }

        // Don't allow the Start Action Item to be moved down off the end of the Rule
        private void DisableMoveDown(RuleItemControl item)
        {
            // Only ever turns the button off, so calling it for each row after the state checks
            // can only restrict moving down.
            if (item.ItemType == RuleItemControl.Type.StartProcessAction && RuleList.Children.IndexOf(item) == RuleList.Children.Count - 1)
            {
                btnMoveDown.IsEnabled = false;
            }
        }

        /// <summary>
        /// When the header is at least 460 wide, sets the full text as the tooltip and drops one
        /// character at a time until the width is at most 448 or the text is empty, then appends an
        /// ellipsis. An unmeasured header reports width 0 and is left as it is.
        /// </summary>
        private void AddElipses(RuleItemControl item)
        {
            bool textTrimmed = false;

            if (item.Header.ActualWidth >= 460)
            {
                ToolTipService.SetToolTip(item, item.Header.Text);

                while (item.Header.Text.Length > 0 && item.Header.ActualWidth > 448)
                {
                    item.Header.Text = item.Header.Text.Substring(0, item.Header.Text.Length - 1);
                    textTrimmed = true;

                    // Forces layout so ActualWidth reflects the shortened text before the next
                    // check.
                    UpdateLayout();
                }
            }

            if (textTrimmed == true)
            {
                item.Header.Text += "...";
            }
        }

        /// <summary>
        /// Returns the Handler of the first row below the selected one whose HandlerId differs, or
        /// null when no such row exists.
        /// </summary>
        private Handler GetNextHandler(RuleItemControl selectedItem)
        {
            if (selectedItem != null && selectedItem != null)
            {
                int selectedItemIndex = RuleList.Children.IndexOf(selectedItem);
                string handlerId = selectedItem.HandlerId;

                // Look through all remaining items for one that doesn't share the same handlerId
                if (selectedItemIndex + 1 < RuleList.Children.Count())
                {
                    for (int i = selectedItemIndex + 1; i < RuleList.Children.Count; i++)
                    {
                        string currentHandlerId = (RuleList.Children[i] as RuleItemControl).HandlerId;
                        if (currentHandlerId != handlerId)
                        {
                            return _ruleDetails.Handlers.SingleOrDefault(x => x.Id == currentHandlerId);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scans upward from the selected row itself and returns the Handler of the first row whose
        /// HandlerId differs, or null.
        /// </summary>
        private Handler GetPreviousHandler(RuleItemControl selectedItem)
        {
            if (selectedItem != null && selectedItem != null)
            {
                int selectedItemIndex = RuleList.Children.IndexOf(selectedItem);
                string handlerId = selectedItem.HandlerId;

                for (int i = selectedItemIndex; i > -1; i--)
                {
                    string currentHandlerId = (RuleList.Children[i] as RuleItemControl).HandlerId;
                    if (currentHandlerId != handlerId)
                    {
                        return _ruleDetails.Handlers.SingleOrDefault(x => x.Id == currentHandlerId);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns one less than the index of the last condition or non-placeholder handler row in
        /// the run directly below the selected row, or the row's own index when the next row is
        /// anything else; callers insert at this value plus one after removing the row.
        /// </summary>
        private int GetNextInsertIndexBySkippingConditions(RuleItemControl selectedItem)
        {
            int selectedItemIndex = RuleList.Children.IndexOf(selectedItem);

            if (selectedItem != null && selectedItem != null && selectedItemIndex + 1 < RuleList.Children.Count())
            {
                for (int i = selectedItemIndex + 1; i < RuleList.Children.Count; i++)
                {
                    // Check for a non-IF Handler
                    if ((RuleList.Children[i] as RuleItemControl).ItemType != RuleItemControl.Type.Condition && ((RuleList.Children[i] as RuleItemControl).ItemType != RuleItemControl.Type.Handler || (RuleList.Children[i] as RuleItemControl).IsNewHandlerItem == true))
                    {
                        // A plain action, a process action or a placeholder handler row ends the
                        // run.
                        break;
                    }

                    selectedItemIndex = i - 1;
                }
            }

            return selectedItemIndex;
        }

        /// <summary>
        /// Returns the index just below the topmost condition or non-placeholder handler row in the
        /// run directly above the selected row, or the row's own index when the row above is
        /// anything else; callers insert at this value minus one after removing the row.
        /// </summary>
        private int GetPreviousInsertIndexBySkippingConditions(RuleItemControl selectedItem)
        {
            int selectedItemIndex = RuleList.Children.IndexOf(selectedItem);

            if (selectedItem != null && selectedItem != null && selectedItemIndex > 0)
            {
                for (int i = selectedItemIndex - 1; i > -1; i--)
                {
                    // Check for a non-IF Handler
                    if ((RuleList.Children[i] as RuleItemControl).ItemType != RuleItemControl.Type.Condition && ((RuleList.Children[i] as RuleItemControl).ItemType != RuleItemControl.Type.Handler || (RuleList.Children[i] as RuleItemControl).IsNewHandlerItem == true))
                    {
                        break;
                    }

                    selectedItemIndex = i + 1;
                }
            }

            return selectedItemIndex;
        }

        /// <summary>
        /// Returns the row just above the first process action row, or null when that row is first
        /// or absent.
        /// </summary>
        public RuleItemControl GetPreviousItem()
        {
            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                if (((RuleItemControl)RuleList.Children[i]).IsProcessActionItem == true)
                {
                    if (i > 0)
                    {
                        return (RuleItemControl)RuleList.Children[i - 1];
                    }
                    else
                    {
                        // OK, only if you're a <New Rule>
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds RuleSettings from the current rows: the selected rule XML, PreviousActionGuid,
        /// HandlerGuid, PreviousHandlerGuid, Disabled and Enabled Id lists, ActionId and
        /// ConditionId. These are the values the saved-position methods read on the next load. A
        /// workflow action without Id and its activity condition get new guids stored on the rows,
        /// so repeated calls reuse them. With no rule selected, the element is returned empty.
        /// </summary>
        public XElement GetResultXml()
        {
            XElement ruleSettings = new XElement("RuleSettings");
            
            if (cboRules.SelectedItemData != null)
            {
                // Selected Rule
                XElement selectedRule = new XElement("SelectedRule", XElement.Parse(cboRules.SelectedItemData.ToString()));

                // Previous Action GUID
                XElement previousActionElement = new XElement("PreviousActionGuid");
                XElement previousHandlerElement = new XElement("PreviousHandlerGuid");
                XElement handlerGuid = new XElement("HandlerGuid");

                RuleItemControl action = GetWorkflowAction();
                if (action != null)
                {
                    int actionIndex = RuleList.Children.IndexOf(action);
                    if (actionIndex > 0)
                    {
                        // PreviousActionGuid is written only when the row above is a plain action;
                        // HandlerGuid takes that row's handler whatever its type.
                        if ((RuleList.Children[actionIndex - 1] as RuleItemControl).ItemType == RuleItemControl.Type.Action)
                        {
                            previousActionElement.Value = (RuleList.Children[actionIndex - 1] as RuleItemControl).Id;
                        }

                        handlerGuid.Value = (RuleList.Children[actionIndex - 1] as RuleItemControl).HandlerId;
                        // Insert new handler above previous item, clear previous action guid
                        if ((RuleList.Children[actionIndex - 1] as RuleItemControl).ItemType == RuleItemControl.Type.Handler && (RuleList.Children[actionIndex - 1] as RuleItemControl).IsNewHandlerItem == true)
                        {
                            // Always go back a level and grab the condition above
                            if (actionIndex - 2 > 0)
                            {
                                Handler previousHandler = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == (RuleList.Children[actionIndex - 2] as RuleItemControl).HandlerId);

                                if (previousHandler != null)
                                {
                                    RuleItemControl lastItem = previousHandler.Actions.LastOrDefault();
                                    if (lastItem != null)
                                    {
                                        previousActionElement.Value = lastItem.Id;
                                    }
                                }
                            }

                            handlerGuid.Value = string.Empty;
                        }

                        // PreviousHandlerGuid takes the handler of the nearest level-0 row above
                        // the activity condition. Example: condition at 5 with rows 4 and 3 at
                        // level 1 and row 2 at level 0 gives row 2's handler. It stays empty when
                        // the condition is first.
                        RuleItemControl condition = GetActionCondition();
                        string savedHandlerId = string.Empty;

                        if (condition != null)
                        {
                            // GET TOP HANDLER to use for AplyContextAction
                            int conditionIndex = RuleList.Children.IndexOf(condition);

                            if (conditionIndex != 0)
                            {
                                RuleItemControl item = RuleList.Children[conditionIndex - 1] as RuleItemControl;

                                if (item.Level != 0)
                                {
                                    for (int i = conditionIndex - 1; i > -1; i--)
                                    {
                                        item = RuleList.Children[i] as RuleItemControl;

                                        if (item.Level == 0)
                                        {
                                            break;
                                        }
                                    }
                                }

                                savedHandlerId = item.HandlerId;
                            }
                        }

                        previousHandlerElement.Value = savedHandlerId;
                    }
                    else
                    {
                        // Blank Guid
                        handlerGuid.Value = Guid.Empty.ToString();
                    }
                }
                else if (action == null)
                {
                    // Without a workflow action, the row above the first process action gives the
                    // saved position instead.
                    RuleItemControl previousItem = GetPreviousItem();

                    if (previousItem != null)
                    {
                        // Below a placeholder, the last action of the handler above the
                        // placeholder becomes the previous action, and HandlerGuid is cleared.
                        if (previousItem.IsNewHandlerItem == true)
                        {
                            int newHanlderPreviousItemIndex = RuleList.Children.IndexOf(previousItem);
                            if (newHanlderPreviousItemIndex > 0)
                            {
                                Handler previousHandler = _ruleDetails.Handlers.SingleOrDefault(x => x.Id == (RuleList.Children[newHanlderPreviousItemIndex - 1] as RuleItemControl).HandlerId);

                                if (previousHandler != null)
                                {
                                    RuleItemControl lastItem = previousHandler.Actions.LastOrDefault();
                                    if (lastItem != null)
                                    {
                                        previousActionElement.Value = lastItem.Id;
                                    }
                                }
                            }

                            handlerGuid.Value = string.Empty;
                        }
                        else
                        {
                            previousActionElement.Value = previousItem.Id;
                            handlerGuid.Value = previousItem.HandlerId;
                        }
                    }
                    else
                    {
                        // Blank Guid
                        handlerGuid.Value = Guid.Empty.ToString();
                    }
                }

                ruleSettings.Add(selectedRule);
                ruleSettings.Add(previousActionElement);
                ruleSettings.Add(handlerGuid);

                // If this a StartForm and the action exists
                int actionIdx = RuleList.Children.IndexOf(GetWorkflowAction());
                // For a start form with the workflow action below a placeholder,
                // PreviousHandlerGuid becomes the handler of the row above the placeholder and
                // HandlerGuid is cleared; with any other row above, PreviousHandlerGuid is
                // emptied.
                if (_isStartForm == true && actionIdx > 0)
                {
                    RuleItemControl newHandler = RuleList.Children[actionIdx - 1] as RuleItemControl;
                    // Add a new handler if it exists
                    if (newHandler.ItemType == RuleItemControl.Type.Handler && newHandler.IsNewHandlerItem == true)
                    {
                        // Get the condition above it (condition root)
                        int index = RuleList.Children.IndexOf(newHandler);
                        if (index > 0)
                        {
                            previousHandlerElement.Value = (RuleList.Children[index - 1] as RuleItemControl).HandlerId;
                            handlerGuid.Value = string.Empty;
                        }
                    }
                    else
                    {
                        // Don't clear the handlerGUID, save the condition handler id assigned to the worklist to save to
                        // clear the previousHandlerElment on Apply if its a start form
                        previousHandlerElement.Value = string.Empty;
                    }
                }

                ruleSettings.Add(previousHandlerElement);

                // Generate the Disabled elements with Ids
                XElement disabled = new XElement("Disabled");
                ruleSettings.Add(disabled);
                // Every row with a non-empty Id is listed according to its Enable.
                disabled.Add(GetListDisabledActions());

                // Generate the Disabled in activities
                XElement enabled = new XElement("Enabled");
                ruleSettings.Add(enabled);
                enabled.Add(GetListEnabledActions());

                XElement actionId = new XElement("ActionId");
                XElement activityConditionId = new XElement("ConditionId");

                ruleSettings.Add(actionId);
                ruleSettings.Add(activityConditionId);
                RuleItemControl openWorklistAction = GetWorkflowAction();
                RuleItemControl actionCondition = GetActionCondition();

                bool actionConditionHasChanges = false;

                if (openWorklistAction != null)
                {
                    // The Id lists above skipped this row because it had no Id, so it is added
                    // here explicitly under its new guid.
                    if (string.IsNullOrEmpty(openWorklistAction.Id) == true)
                    {
                        actionId.Value = Guid.NewGuid().ToString();
                        openWorklistAction.Id = actionId.Value;

                        actionConditionHasChanges = true;

                        if (openWorklistAction.Enable == true)
                        {
                            enabled.Add(new XElement("Id", actionId.Value));
                        }
                        if (openWorklistAction.Enable == false)
                        {
                            disabled.Add(new XElement("Id", actionId.Value));
                        }
                        // A known _actionId replaces the generated value in the written ActionId.
                        if (string.IsNullOrEmpty(_actionId) == false)
                        {
                            // This update will stop a new GUID being generated when the user edits the properties after the Apply button click.
                            actionId.Value = _actionId;
                        }
                    }
                    else
                    {
                        actionId.Value = openWorklistAction.Id;
                    }
                }
                else if (string.IsNullOrEmpty(_actionId) == false)
                {
                    // This update will stop a new GUID being generated when the user edits the properties after the Apply button click.
                    actionId.Value = _actionId;
                }

                if (actionCondition != null)
                {
                    // The condition gets a new guid only when the action just got one; otherwise
                    // its existing Id is written.
                    if (actionConditionHasChanges == true)
                    {
                        activityConditionId.Value = Guid.NewGuid().ToString();
                        actionCondition.Id = activityConditionId.Value;

                        if (actionCondition.Enable == true)
                        {
                            enabled.Add(new XElement("Id", activityConditionId.Value));
                        }
                        if (actionCondition.Enable == false)
                        {
                            disabled.Add(new XElement("Id", activityConditionId.Value));
                        }
                    }
                    else
                    {
                        activityConditionId.Value = actionCondition.Id;
                    }
                }
            }
            return ruleSettings;
        }

        /// <summary>
        /// Collects an Id element for each row with a non-empty Id that is enabled.
        /// </summary>
        private List<XElement> GetListEnabledActions()
        {
            List<XElement> enabledList = new List<XElement>();

            RuleItemControl item = null;

            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                item = RuleList.Children[i] as RuleItemControl;

                if (string.IsNullOrEmpty(item.Id) == false && item.Enable == true)
                {
                    enabledList.Add(new XElement("Id", item.Id));
                }
            }

            return enabledList;
        }

        /// <summary>
        /// Collects an Id element for each row with a non-empty Id that is disabled.
        /// </summary>
        private List<XElement> GetListDisabledActions()
        {
            List<XElement> disabledList = new List<XElement>();

            RuleItemControl item = null;

            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                item = RuleList.Children[i] as RuleItemControl;

                if (string.IsNullOrEmpty(item.Id) == false && item.Enable == false)
                {
                    disabledList.Add(new XElement("Id", item.Id));
                }
            }

            return disabledList;
        }
        #region MVC interface IWizardControl Implementation

        public void ApplyToActivity(DesignerOMActivity activity)
        {
        }

        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// Blocks moving forward until a rule is selected, showing a message instead.
        /// </summary>
        public bool BeforeNext()
        {
            if (cboRules.SelectedItemData == null)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Resources.SelectRuleToContinue, false);

                return false;
            }

            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public string ContextBrowserHeading
        {
            get
            {
                return "";
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return "UserForm";
            }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get
            {
                return 10304;
            }
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
            }
        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
            }
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // As soon as we are ready to be viewed, we want to inform the host.
            onInitializationCompleted(this);
        }

        public void OnActivated()
        {
        }

        /// <summary>
        /// Records that the page was closed.
        /// </summary>
        public void OnClose()
        {
            windowClosed = true;
        }

        public void OnDeactivated()
        {
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public string PageTitle
        {
            get
            {
                return Resources.ActionSettings;
            }
        }

        public string PageHeading
        {
            get
            {
                return _heading;
            }
        }

        public double RequiredHeight
        {
            get
            {
                return this.Height;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return this.Width + 8;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool RequiresIcon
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

        public void SetDragPanel(Panel panel)
        {
        }

        /// <summary>
        /// populateHandlers uses the container to override button states and to decide the
        /// start-form early return.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Records the finish in Applied and always allows it.
        /// </summary>
        public bool TryFinish()
        {
            Applied = true;
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Clears only the visible rows; _ruleDetails, the groupings and _selectedItem keep their
        /// values until the next populateHandlers.
        /// </summary>
        public void ClearRuleItems()
        {
            this.RuleList.Children.Clear();
        }

        /// <summary>
        /// Null means the Id wasn't present at load time, as with a synthetic action.
        /// </summary>
        public bool? GetOriginalActionEnabledState(string id)
        {
            if (_originalEnabledStates.ContainsKey(id) == true)
            {
                return _originalEnabledStates[id];
            }

            return null;
        }

        /// <summary>
        /// _ruleDetails is null until the first populateHandlers, so calling this earlier throws;
        /// SetChangeOnDeployedIcons checks for that first.
        /// </summary>
        private RuleItemControl GetWorkflowAction()
        {
            return _ruleDetails.GetWorkflowAction();
        }

        private RuleItemControl GetActionCondition()
        {
            return _ruleDetails.GetActionCondition();
        }

        public bool PopulatingHandlers
        {
            get { return _populatingHandlers; }
        }

        /// <summary>
        /// True when any row shows the deploy icon, which SetChangeOnDeployedIcons and
        /// populateHandlers set for moved or synthetic rows.
        /// </summary>
        internal bool HasNewAction()
        {
            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                if ((RuleList.Children[i] as RuleItemControl).Icon == RuleItemControl.IconType.DeployIcon)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raises StartActionPositionChanged for each process action row, with whether its index
        /// differs from the one recorded at load; nothing is raised when no such row exists.
        /// </summary>
        private void DetectStateChanged()
        {
            for (int i = 0; i < RuleList.Children.Count; i++)
            {
                if (((RuleItemControl)RuleList.Children[i]).IsProcessActionItem == true)
                {
                    bool changed = false;

                    if (_originalActionIndex != i)
                    {
                        changed = true;
                    }

                    if (ActionChanged != null)
                    {
                        ActionChanged(this, new StateChangedArgs { Type = SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.ChangeType.StartActionPositionChanged, Value = changed });
                    }
                }
            }
        }

        internal void DetectDisabledRuleOrAction()
        {
            XElement selectedRuleXml = this.cboRules.SelectedItemData as XElement;

            // The selected data may be an XElement or its string form; both are handled.
            if (selectedRuleXml == null && this.cboRules.SelectedItemData is string)
            {
                selectedRuleXml = XElement.Parse(this.cboRules.SelectedItemData as string);
            }

            if (selectedRuleXml != null)
            {
                // Throws when the selected rule has no enabled attribute or its value isn't true
                // or false.
                bool enabled = bool.Parse(selectedRuleXml.Attribute("enabled").Value);

                if (RuleChanged != null)
                {
                    RuleChanged(this, new StateChangedArgs { Type = SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.ChangeType.StartActionRuleDisabled, Value = enabled });
                }
            }

            // Also check the selected action
            RuleItemControl action = this.GetWorkflowAction();

            // The workflow action itself is sent, so listeners read its current Enable.
            if (action != null)
            {
                if (ActionChanged != null)
                {
                    ActionChanged(this, new StateChangedArgs { Type = SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.ChangeType.StartActionDisabled, Value = action });
                }
            }
        }
    }
}
