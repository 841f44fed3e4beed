/*
 * Builds default rule settings for a form's start event through a chain of asynchronous
 * WebServices calls. Initialize reads the form and SmartObject details from the input XML and
 * requests the form's default state rule. Its handler wraps the returned rule in
 * RuleSettings/SelectedRule inside the shared Settings element and then requests that rule's
 * handlers. The handlers callback flattens every action, derives PreviousActionGuid, HandlerGuid
 * and the enabled and disabled action ids, and raises CallsCompleted whether or not that worked.
 * Failures in the earlier steps clear the success flag and raise CallsCompleted themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin.Forms.ObjectModel;
using Action = SourceCode.WebDesigner.DesignerPlugin.Forms.ObjectModel.Action;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.AutoConfigure
{
    public class SettingsPluginAutoConfigure : IPluginAutoConfigure
    {
        #region Fields
             
        private WebServices _webServices;
        /// <summary>
        /// Created when the default rule arrives; GetRulesHandlers reads the rule's ids from it and
        /// the handler analysis appends to it.
        /// </summary>
        private XElement elRuleSettings;
        private XElement _elDefaultValue = new XElement("Settings");
        private string formId = String.Empty;
        private string formName = String.Empty;
        private string smoConnection = String.Empty;
        /// <summary>
        /// From the ListSmartObjectGuid input; an Execute action whose SourceId equals it anchors
        /// the previous action choice.
        /// </summary>
        private string primarySmartObjectId = String.Empty;
        private bool _successful = true;

        #endregion

        #region Public Members

        public event EventHandler CallsCompleted;

        public bool ContainsAsyncCalls
        {
            get { return true; }
        }

        public bool Succesful
        {
            get { return _successful; }
        }

        public XElement GetDefaultValue()
        {
             return _elDefaultValue;
        }

        public void Initialize()
        {
            // Parsed outside the try, so malformed input XML propagates to the caller.
            XElement inputData = XElement.Parse(MainApplicationControl.InputData);
            try
            {
                formId = inputData.GetElementValue("Property[Name='ObjectId']/Value");
                formName = inputData.GetElementValue("Property[Name='FormName']/Value");
                smoConnection = inputData.GetElementValue("Property[Name='SmartObjectServer']/Value");
                primarySmartObjectId = inputData.GetElementValue("Property[Name='ListSmartObjectGuid']/Value");

                // Without a form id there is no rule to fetch, so completion is signalled straight
                // away.
                if (string.Equals(formId, string.Empty, StringComparison.OrdinalIgnoreCase) && CallsCompleted != null)
                {
                    CallsCompleted.Invoke(null, EventArgs.Empty);
                    return;
                }

                _webServices = new WebServices();
                // Subscribed before the request so the reply is not missed; the handler
                // unsubscribes itself.
                _webServices.GetStartFormDefaultStateRule += new EventHandler(webServices_GetStartFormDefaultStateRule);

                _webServices.GetStartFormsDefaultStateRule(formId, formName, string.Empty,
                    MainApplicationControl.Process.Name, smoConnection);

            }
            catch 
            {
                _successful = false;
                if (CallsCompleted != null)
                {
                    CallsCompleted.Invoke(null, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// The service passes the rule XML as the sender, so its string form is parsed; a parse
        /// failure clears the success flag and completes.
        /// </summary>
        private void webServices_GetStartFormDefaultStateRule(object sender, EventArgs e)
        {
            try
            {
                elRuleSettings = new XElement("RuleSettings");
                XElement elSelectedRule = new XElement("SelectedRule");
                elRuleSettings.Add(elSelectedRule);
                elSelectedRule.Add(XElement.Parse(sender.ToString()));                
                // RuleSettings has no parent, so it is attached rather than copied, and elements
                // added to it later still appear in the defaults.
                _elDefaultValue.Add(elRuleSettings);

                _webServices.GetStartFormDefaultStateRule -=
                    new EventHandler(webServices_GetStartFormDefaultStateRule);

                // Must run after the rule is stored, because the handler request reads the rule's
                // ids from elRuleSettings.
                GetRulesHandlers();

            }
            catch
            {
                _successful = false;
                if (CallsCompleted != null)
                {
                    CallsCompleted.Invoke(null, EventArgs.Empty);
                }
            }

        }

        /// <summary>
        /// Sends the selected rule's definitionGuid attribute and its DisplayName and InstanceGuid
        /// elements; if any of them is missing the lookup throws and the catch completes with
        /// failure.
        /// </summary>
        private void GetRulesHandlers()
        {
            try
            {              
                _webServices.GetRuleHandlersXml += new EventHandler(_webServices_GetRuleHandlersXml);                    _webServices.getRulesHandlers(formId, formName, string.Empty, MainApplicationControl.Process.Name,
                            elRuleSettings.XPathSelectElement("SelectedRule/Rule").Attribute("definitionGuid").Value,
                            elRuleSettings.XPathSelectElement("SelectedRule/Rule").Element("DisplayName").Value,
                            elRuleSettings.XPathSelectElement("SelectedRule/Rule").Element("InstanceGuid").Value,
                            smoConnection, Helpers.General.GetProcessFQN());

            }
            catch
            {
                _successful = false;
                if (CallsCompleted != null)
                {
                    CallsCompleted.Invoke(null, EventArgs.Empty);
                }
            }

        }

        /// <summary>
        /// Handlers arrive as XML in the sender. The finally block raises CallsCompleted, with the
        /// Settings element as sender, whether processing succeeded or not.
        /// </summary>
        private void _webServices_GetRuleHandlersXml(object sender, EventArgs e)
        {
            try
            {
                SetRuleHandlersAndActionsDetails(XElement.Parse(sender.ToString()));
                _webServices.GetRuleHandlersXml -= new EventHandler(_webServices_GetRuleHandlersXml);
            }
            catch 
            {    _successful = false;              
            }

            finally
            {
                if (CallsCompleted != null)
                {
                    CallsCompleted.Invoke(_elDefaultValue, EventArgs.Empty);
                }
            }

        }

        /// <summary>
        /// Flattens every action of every handler into Action objects. When no action starts a
        /// workflow or loads or submits the process, it adds PreviousActionGuid, HandlerGuid,
        /// Disabled and Enabled to the rule settings plus an empty DataBindingsSettings to the
        /// defaults; otherwise nothing is added.
        /// </summary>
        private void SetRuleHandlersAndActionsDetails(XElement elHandlers)
        {
            bool hasRenavigateHandler = false;
            List<Action> actions = new List<Action>();

            int index = 0;
            foreach (XElement h in elHandlers.Elements())
            {                
                foreach (XElement a in h.Element("Actions").Elements())
                {
                    XAttribute startWorkFlow = a.Attribute("StartWorkflow");
                    XAttribute loadProcessAction = a.Attribute("LoadProcessAction");
                    XAttribute submitProcessAction = a.Attribute("SubmitProcessAction");
                    XAttribute navigate = a.Attribute("Navigate");

                    Action ActionObject = new Action();
                    // Each handler needs an id, and each action an id, an enabled flag that
                    // bool.Parse accepts and an actionType; a missing one throws and the caller
                    // marks the run unsuccessful.
                    ActionObject.HandlerId = h.Attribute("id").Value;
                    ActionObject.Id = a.Attribute("id").Value;
                    ActionObject.Enabled = bool.Parse(a.Attribute("enabled").Value);
                    // The index runs across all handlers rather than per handler, so "one lower"
                    // below can reach into the previous handler.
                    ActionObject.Index = index;
                    ActionObject.ActionType = a.Attribute("actionType").Value;
                    ActionObject.Method = a.Element("Method") != null ? a.Element("Method").Value : string.Empty;
                    ActionObject.ViewSource = a.Element("SourceId") != null ? a.Element("SourceId").Value : string.Empty;
                    actions.Add(ActionObject);

                    // A single true StartWorkflow, LoadProcessAction or SubmitProcessAction
                    // attribute on any action skips the whole default guid calculation.
                    if ((startWorkFlow != null && bool.Parse(startWorkFlow.Value)) || ((loadProcessAction != null && bool.Parse(loadProcessAction.Value))
                        || (submitProcessAction != null && bool.Parse(submitProcessAction.Value))))
                    {
                        hasRenavigateHandler = true;
                    }
                    // Only the exact lowercase text "true" marks a navigate action here, while the
                    // fallback below reads Navigate with bool.Parse.
                    if (navigate != null && navigate.Value.ToString() == "true")
                    {
                        ActionObject.IsNavigate = true;
                    }                    
                    index++;
                }
            }
            //if no renavigate action exists set the default previous action guid.
            if (!hasRenavigateHandler)
            {
                XElement xePrevActionsGuid = new XElement("PreviousActionGuid");
                XElement xeHandlerGuid = new XElement("HandlerGuid");
                XElement xeDisabled = new XElement("Disabled");
                XElement xeEnabled = new XElement("Enabled");

                //check for any execute action
                Action executeAction = actions.FirstOrDefault(x => x.ActionType == "Execute" && x.ViewSource == primarySmartObjectId);

                // For example, with handler A holding actions 0 and 1 and handler B holding
                // Execute action 2 and navigate action 3, HandlerGuid is B and PreviousActionGuid
                // starts as action 3, then moves to action 2 because 3 navigates.
                if (executeAction != null)
                {
                    // The last action in the Execute action's handler, which may be the Execute
                    // action itself.
                    Action previousAction = actions.LastOrDefault(x => x.HandlerId == executeAction.HandlerId);
                    xeHandlerGuid.Value = executeAction.HandlerId;
                    xePrevActionsGuid.Value = previousAction.Id;

                    if (previousAction.IsNavigate)
                    {
                        // If no action has index one lower, the previous action guid is left empty.
                        Action actionBefore = actions.FirstOrDefault(x => x.Index == (previousAction.Index - 1));
                        xePrevActionsGuid.Value = actionBefore != null ? actionBefore.Id : string.Empty;
                    }
                }

                // When neither guid was set, the last Action of the last Handler element is used,
                // unless that action navigates, in which case both guids stay empty.
                if (string.IsNullOrEmpty(xePrevActionsGuid.Value) && string.IsNullOrEmpty(xeHandlerGuid.Value))
                {
                    // Only children named Handler count here, whereas the loop above walked every
                    // child.
                    XElement lastHandlerElement = elHandlers.XPathSelectElements("Handler").LastOrDefault();
                    if (lastHandlerElement != null)
                    {
                        XElement lastHandler = lastHandlerElement.XPathSelectElement("Actions");
                        if (lastHandler != null)
                        {
                            XElement lastAction = lastHandler.XPathSelectElements("Action").LastOrDefault();
                            bool changeNav = lastAction != null && lastAction.Attribute("Navigate") != null ? bool.Parse(lastAction.Attribute("Navigate").Value) : false;

                            if (lastAction != null && !changeNav)
                            {
                                xePrevActionsGuid.Value = lastAction.Attribute("id").Value;
                                xeHandlerGuid.Value = lastHandlerElement.Attribute("id").Value;
                            }
                        }
                    }
                }


                // The empty elements are attached now and filled below; attaching does not copy
                // them, so the ids added later stay in the rule settings.
                elRuleSettings.Add(xePrevActionsGuid);
                elRuleSettings.Add(xeHandlerGuid);
                elRuleSettings.Add(xeDisabled);
                elRuleSettings.Add(xeEnabled);


                //Populate Enabled
                var enabledActions = actions.Where(x => x.Enabled);
                if (enabledActions != null)
                {
                    foreach (var action in enabledActions)
                    {
                        // Enabled and Disabled together list every collected action id once, in
                        // document order.
                        xeEnabled.Add(new XElement("Id", action.Id));
                    }
                }

                //Populate Disabled
                var disabledActions = actions.Where(x => x.Enabled == false);
                if (disabledActions != null)
                {
                    foreach (var action in disabledActions)
                    {
                        xeDisabled.Add(new XElement("Id", action.Id));
                    }
                }

                // An empty data field list is added only in this branch.
                _elDefaultValue.Add(new XElement("DataBindingsSettings", new XElement("DataFields")));
            }

        }
        #endregion

    }
}
