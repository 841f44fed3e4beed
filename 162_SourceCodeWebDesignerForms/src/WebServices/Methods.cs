/*
 * Turns stored form, view, state, rule, category and SmartObject definitions into XML for
 * client-side designer components, and checks saved process settings against the current
 * definitions. Most public methods resolve a form with GetForm, which tries the id and then the
 * name, and then walk its states, events, handlers and actions, or its panels, areas, views and
 * sources, writing what they find with LINQ to XML. Each call opens its own FormsManager,
 * FormsHelper, category or SmartObject connection and releases it in a using block or a finally,
 * so nothing is kept between calls apart from three method-name constants. Rule lists are sorted
 * with the nested EventComparer before a default is picked, and handler trees get indentation
 * levels after they are built.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;

using Area = SourceCode.Forms.Authoring.Area;
using AreaItem = SourceCode.Forms.Authoring.AreaItem;
using Client = SourceCode.Forms.Client;
using Control = SourceCode.Forms.Authoring.Control;
using Eventing = SourceCode.Forms.Authoring.Eventing;
using Field = SourceCode.Forms.Authoring.Field;
using Form = SourceCode.Forms.Authoring.Form;
using FormExplorer = SourceCode.Forms.Management.FormExplorer;
using FormsManager = SourceCode.Forms.Management.FormsManager;
using Management = SourceCode.Forms.Management;
using Panel = SourceCode.Forms.Authoring.Panel;
using Property = SourceCode.Forms.Authoring.Property;
using Resources = SourceCode.WebDesigner.Forms.WebService.Resources;
using SmartObjectManagementServer = SourceCode.SmartObjects.Management.SmartObjectManagementServer;
using SmartProperty = SourceCode.SmartObjects.Client.SmartProperty;
using Source = SourceCode.Forms.Authoring.Source;
using Utilities = SourceCode.Forms.Utilities;
using View = SourceCode.Forms.Authoring.View;
using ViewInfo = SourceCode.Forms.Management.ViewInfo;
using ViewSourceContextType = SourceCode.Forms.Authoring.ViewSourceContextType;
using ViewSourceType = SourceCode.Forms.Authoring.ViewSourceType;

namespace SourceCode.WebDesigner.Forms.WebServices
  {
  	/// <summary>
  	/// Methods to build an XML structure that can be used to drive client-side components.
  	/// </summary>
  	public class Methods
  	{
  		/// <summary>
  		/// Method names compared against Action.Method. StartProcess marks start-workflow actions
  		/// in GetActionlement, LoadProcess marks the action that carries workflow settings for an
  		/// activity, and ActionProcess marks submit actions. Some comparisons ignore case and
  		/// others (the == tests in GetActionlement and getSerialNo) do not, so a change of casing
  		/// here affects those call sites differently.
  		/// </summary>
  		private const string StartWorkflowMethodName = "StartProcess";
      private const string LoadProcessAction = "LoadProcess";
      private const string SubmitProcessAction = "ActionProcess";
      
      #region Form XML Feeders
  		// Feeds the server XML document for a given form
  		// Function: GetFormStatesXml
  		// Description: This function will generate an XML string containing all of the forms States.  This is used for the toolbox
  		// Parameters Required: FormID, Form name and SmartObject server name
  		public string GetFormStatesXml(Guid FormId, string FormName, string SmartObjectServer)
  		{
  			// Both lookups try the id first and then the name, each through its own FormsManager.
  			// form_info supplies the modified date and form supplies the states, and either may
  			// come back null independently of the other.
  			FormInfo form_info = GetFormInfo(FormId, FormName, SmartObjectServer);
  			Form form = GetForm(FormId, FormName, SmartObjectServer);

  			// The States root carries the form's modified date so the client can tell whether its
  			// cached toolbox is stale.
  			XElement xmlStates = new XElement("States");
  			if (form_info != null)
  			{
  				// XAttribute writes a DateTime value in XML round-trip format, while the fallback
  				// below is a preformatted invariant-culture string of the current time, so the
  				// attribute text has a different shape when the form info is missing.
  				xmlStates.Add(new XAttribute("FormModifiedDate", form_info.ModifiedDate));
  			}
  			else
  			{
  				xmlStates.Add(new XAttribute("FormModifiedDate", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)));
  			}

  			if (form != null)
  			{
  				// One State element per state, identified by its Guid; a form without states, or
  				// no form at all, gives a States element holding only the date.
  				foreach (State state in form.States)
  				{
  					XElement xmlState = new XElement("State");
  					xmlState.Add(new XAttribute("id", state.Guid));
  					// The base state is shown with the localized resource text instead of its
  					// stored name, so clients see a fixed label for it in any language.
  					if (state.IsBase)
  					{
  						xmlState.Add(new XElement("Name", Resources.BaseState));
  					}
  					else
  					{
  						xmlState.Add(new XElement("Name", state.Name));
  					}
  					xmlStates.Add(xmlState);
  				}
  			} //check if form not null

  			return xmlStates.ToString();
  		} // FUNCTION: GetFormStatesXml

  		// Function: DoStateRulesContainWorkflowAllocateForActivity
  		// Description: This function checks if the state rules are marked as allocated by Workflow
  		// Required Parameters: Form Id, Form Name, State Id, State Name, SmartObject Server Name, Activity Full Name
  		public bool DoStateRulesContainWorkflowAllocateForActivity(Guid FormId, string FormName, Guid StateId, string StateName, string SmartObjectServer, string ActivityName)
  		{
  			// GetState throws when the form cannot be found by id or name; the state it returns is
  			// handed unchanged to the shared rule scan below.
  			SourceCode.Forms.Authoring.Eventing.State state = GetState(FormId, FormName, StateId, StateName, SmartObjectServer);
  			return this.DoRulesContainWorkflowAllocateForActivity(ActivityName, state);
  		}

      // Function: DoDefaultFormRulesContainWorkflowAllocateForActivity
      // Description: This function checks if the form rules are marked as allocated by Workflow
      // Required Parameters: Form Id, Form Name, SmartObject Server Name, Activity Full Name
      public bool DoDefaultFormRulesContainWorkflowAllocateForActivity(Guid FormId, string FormName, string SmartObjectServer, string ActivityName)
      {
        Form form = GetForm(FormId, FormName, SmartObjectServer);
        // Sorting by RuleName decides which LoadProcess action is met first when several match the
        // activity; the state variant above scans the events in their stored order instead.
        form.BaseState.Events.Sort(new EventComparer());

        return this.DoRulesContainWorkflowAllocateForActivity(ActivityName, form.BaseState);
      }

      /// <summary>
      /// Returns the WorkflowAllocate flag of the first action that is a LoadProcess method call
      /// (case ignored) whose ActivityFullName equals ActivityName (case ignored), scanning Rule
      /// events, then their handlers, then their actions. An action whose WorkflowAllocate text
      /// does not parse as a bool is passed over: "True" and "false" are accepted, "yes" is skipped
      /// and the scan goes on. When nothing matches, the result is false.
      /// </summary>
      private bool DoRulesContainWorkflowAllocateForActivity(string ActivityName, SourceCode.Forms.Authoring.Eventing.State _state)
      {
        bool retValue = false;

        // query all rules
        foreach (Event _event in _state.Events)
        {
          if (_event.EventType == EventType.Rule)
          {
            // query actions
            foreach (Handler handler in _event.Handlers)
            {
              // check all actions to see if at least one is create a process instance
              foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
              {
                // The condition order matters: an empty or missing activity name short-circuits
                // before TryParse reads WorkflowAllocate, and the flag must parse before the
                // action type, method name and activity are compared.
                string actionProcessName = action.Properties["ActivityFullName"];
                bool isWorkflowAllocate;
                if ((!string.IsNullOrEmpty(actionProcessName))
                  && bool.TryParse(action.Properties["WorkflowAllocate"], out isWorkflowAllocate)
                  && (action.ActionType == SourceCode.Forms.Authoring.Eventing.ActionType.Method)
                    && string.Equals(action.Method, LoadProcessAction, StringComparison.OrdinalIgnoreCase)
                    && (string.Equals(actionProcessName, ActivityName, StringComparison.OrdinalIgnoreCase)))
                  {
                    // The first match wins; later actions for the same activity are not inspected.
                    return isWorkflowAllocate;
                  }
              }
            }
          }
        }
        return retValue;
      }

  		// Function: GetFormStateRulesXml
  		// Description: This function will generate an XML string containing all of the forms Rules for each state.  This is used for the toolbox.
  		// Parameters Required: FormID, Form name, StateID, State name and SmartObject server name IsStartForm
  		public string GetFormStateRulesXml(Guid FormId, string FormName, Guid StateId, string StateName, string SmartObjectServer, bool IsStartForm)
  		{
  			// Lists the Rule events of one state as Rule elements sorted by display name and marks
  			// at most one with default="true". For a start form a first pass looks for a control
  			// OnClick rule whose friendly name contains "start workflow"; if one exists the first
  			// such rule becomes the default, otherwise the first control OnClick rule whose source
  			// is named "save button". For other forms the first form-level Init rule is the
  			// default. The form's SPFormType property then sets spForm and may move the default.
  			SourceCode.Forms.Authoring.Eventing.State state = GetState(FormId, FormName, StateId, StateName, SmartObjectServer);

  			// rulesTable collects the rules in event order; orderedRules receives the re-sorted
  			// copies and is what gets returned, so attributes added after sorting must go on
  			// orderedRules.
  			XElement rulesTable = new XElement("Rules");
  			XElement orderedRules = new XElement("Rules");
  			// foundDefaultRule keeps the second pass from marking more than one default;
  			// foundStartButtonRule, set by the first pass, decides whether the start-workflow rule
  			// or the save-button rule may win.
  			bool foundDefaultRule = false;
  			bool foundStartButtonRule = false;
  			string FriendlyName;
  			string DisplayName;

  			// If neither the state id nor its name matches, an empty Rules element is returned and
  			// the form is not loaded a second time.
  			if (state != null)
  			{
  				// RuleHelper resolves friendly names for events and rules against the given
  				// SmartObject server; one instance serves both passes.
  				SourceCode.Forms.Utilities.RuleHelper helper = new SourceCode.Forms.Utilities.RuleHelper(SmartObjectServer);

  				// Sorting in place by RuleName fixes which candidate counts as first in both
  				// passes, so the chosen default is the first qualifying rule in rule-name order,
  				// not in display order.
  				state.Events.Sort(new EventComparer());

  				foreach (Event _event in state.Events)
  				{
  					if (_event.EventType == EventType.Rule)
  					{
  						XElement currentRule = new XElement("Rule");

  						currentRule.Add(new XAttribute("id", _event.Guid));
  						currentRule.Add(new XAttribute("definitionGuid", _event.DefinitionGuid));
  						// ToLower on the friendly name makes the "start workflow" test
  						// case-insensitive. The pass stops at the first hit, since only the
  						// existence of such a rule matters for the second pass.
  						FriendlyName = helper.GetEventFriendlyName(_event, false);

  						if ((IsStartForm)
  							&& (!foundDefaultRule)
  							&& (_event.SourceType == Eventing.EventSourceType.Control && string.Equals(_event.Name, "OnClick", StringComparison.OrdinalIgnoreCase))
  							&& FriendlyName.ToLower().Contains("start workflow"))
  						{
  							foundStartButtonRule = true;
  							break;
  						}
  					} // IF EventType = Rule
  				} // for each rule

  				// Second pass: builds every Rule element and applies the default rules in the
  				// order of the three tests below; once one marks a default, the !foundDefaultRule
  				// guard stops the others for this and later events.
  				foreach (Event _event in state.Events)
  				{
  					if (_event.EventType == EventType.Rule)
  					{
  						XElement currentRule = new XElement("Rule");

  						currentRule.Add(new XAttribute("id", _event.Guid));
  						currentRule.Add(new XAttribute("definitionGuid", _event.DefinitionGuid));
  						FriendlyName = helper.GetEventFriendlyName(_event, false);

  						// Example: a start form whose rules include a control OnClick rule with
  						// "start workflow" in its friendly name and another whose source is "save
  						// button": the first pass sets foundStartButtonRule, so only the
  						// start-workflow rule can become default and the save-button test below is
  						// skipped.
  						if ((IsStartForm) && (foundStartButtonRule)
  							&& (!foundDefaultRule) && (_event.SourceType == Eventing.EventSourceType.Control && string.Equals(_event.Name, "OnClick", StringComparison.OrdinalIgnoreCase)
  							&& FriendlyName.ToLower().Contains("start workflow")))
  						{
  							currentRule.Add(new XAttribute("default", true));
  							foundDefaultRule = true;
  						}

  						// Used only when the first pass found no start-workflow rule; the source
  						// control's name must equal "save button" ignoring case, whereas the
  						// default-state variant tests the friendly name instead. The attribute
  						// check also prevents a second default attribute on the same element,
  						// which XElement would reject as a duplicate.
  						if ((IsStartForm) && (!foundStartButtonRule)
  							&& (!foundDefaultRule) && (_event.SourceType == Eventing.EventSourceType.Control && string.Equals(_event.Name, "OnClick", StringComparison.OrdinalIgnoreCase))
  							&& (string.Equals(_event.SourceName, "save button", StringComparison.OrdinalIgnoreCase)) && currentRule.Attribute("default") == null)
  						{
  							currentRule.Add(new XAttribute("default", true));
  							foundDefaultRule = true;
  						}

  						// Non-start forms default to the first form-level Init rule in rule-name
  						// order.
  						if ((!IsStartForm)
  							&& (!foundDefaultRule)
  							&& (_event.SourceType == Eventing.EventSourceType.Form && string.Equals(_event.Name, "Init", StringComparison.OrdinalIgnoreCase)))
  						{
  							currentRule.Add(new XAttribute("default", true));
  							foundDefaultRule = true;
  						}

  						// The toolbar label is the generated friendly event name unless the rule
  						// has a display name and the event carries an IsCustomName property, in
  						// which case the user-given name is shown; Name keeps the generated
  						// friendly name in both cases.
  						string miniToolbarDisplayName = FriendlyName;

  						DisplayName = helper.GetRuleFriendlyName(_event);

  						if (!string.IsNullOrEmpty(DisplayName) && _event.Properties.Contains("IsCustomName"))
  						{
  							miniToolbarDisplayName = DisplayName;
  						}

  						// DisplayName doubles as the sort key below and as the text
  						// MakeCloseRuleDefaultOnDisplayForm searches for "Close Button".
  						currentRule.Add(new XElement("DisplayName", miniToolbarDisplayName));
  						currentRule.Add(new XElement("Name", FriendlyName));
  						currentRule.Add(new XElement("SourceID", _event.SourceGuid));
  						currentRule.Add(new XElement("SourceType", _event.SourceType));
  						currentRule.Add(new XElement("Type", _event.EventType));
  						// InstanceGuid and SubFormGuid let the client address the same rule
  						// definition when it appears in more than one instance.
  						currentRule.Add(new XElement("InstanceGuid", _event.InstanceGuid));
  						currentRule.Add(new XElement("SubFormGuid", _event.SubFormGuid));
  						rulesTable.Add(currentRule);
  					} // IF EventType == Rule
  				} // FOR EACH event

  				// Sort the Rules by description
  				var sortedRules = rulesTable.Elements().OrderBy(x => x.Element("DisplayName").Value);
  				// OrderBy uses the default, culture-aware string comparer on DisplayName. The
  				// elements already belong to rulesTable, and LINQ to XML clones an element that
  				// already has a parent when it is added, so orderedRules holds its own copies and
  				// later default changes touch only the returned list.
  				orderedRules.Add(sortedRules);

  				// add attribute indicating form wide event to include spform parameters
  				Form form = GetForm(FormId, FormName, SmartObjectServer);
  				// The form is loaded again through another FormsManager to read its properties; a
  				// missing form raises the resource message instead of returning a partial list.
  				if (form == null)
  				{
  					throw new Exception(Resources.FormNotExists);
  				}

  				// add attribute to allow for SP designer to include additional events for display form
  				bool k2FormGeneration = form.Properties.Contains("SPFormType");
  				// spForm is true when the form has an SPFormType property at all, whatever its
  				// value.
  				orderedRules.Add(new XAttribute("spForm", k2FormGeneration));

  				// The display-form override runs for start forms only; see
  				// MakeCloseRuleDefaultOnDisplayForm.
  				if (IsStartForm)
  				{
  					// if a generated display form is opened, we need to make sure that the default rule is the close rule
  					this.MakeCloseRuleDefaultOnDisplayForm(k2FormGeneration, form, orderedRules);
  				}

  			}// endif NOT STATE NULL

  			return orderedRules.ToString();
  		} // FUNCTION: GetFormStateRulesXml

  		/// <summary>
  		/// Describes what follows the LoadProcess action for ActivityName in the given state, as
  		/// one Action element. If the stored form was modified before ModifiedDate, only Older=True
  		/// is added before the ActionType. Otherwise the matching action's strip location, message,
  		/// after-submit rule, navigation target and workflow-actions target control are copied, and
  		/// ActionCommand records the follow-up that was set last in code order.
  		/// </summary>
  		public string GetFormStateActionXml(Guid FormId, string FormName, string StateId, string StateName, string SmartObjectServer, DateTime ModifiedDate, string ActivityName)
  		{
  			XElement xmlLoadProces = new XElement("Action");
  			XElement xmlActionType = new XElement("ActionType");
  			// xmlActionTypeValue stays empty unless a target control is found on a view inside a
  			// panel; actionCommand stays empty unless a message, after-submit rule or navigation
  			// is configured. Together they decide the final ActionType.
  			string xmlActionTypeValue = "";
  			string actionCommand = "";
  			SourceCode.Forms.Authoring.Eventing.State state = null;
  			SourceCode.Forms.Authoring.Form form = null;
  			// One FormsManager serves the form lookup, the date check, navigation-target forms and
  			// panel views, and is disposed when the walk ends.
  			using (FormsManager formsManager = new FormsManager(SmartObjectServer))
  			{
  				// The form is resolved by id and then by name; if neither exists, form stays null.
  				if (formsManager.CheckFormExists(FormId))
  					form = new Form(formsManager.GetFormDefinition(FormId));
  				else if (formsManager.CheckFormExists(FormName))
  					form = new Form(formsManager.GetFormDefinition(formsManager.GetForm(FormName).Guid));

  				// The stored modified date is read by FormId from an explorer fetched for that
  				// single id and compared with the caller's date.
  				if (formsManager.GetForms(new[] { FormId }).Forms[FormId].ModifiedDate < ModifiedDate)
  				{
  					xmlLoadProces.Add(new XElement("Older", "True"));
  				}
  				else
  				{
  					// A non-empty StateId is parsed as a Guid, and malformed text throws
  					// FormatException; when no state has that Guid the name is tried. The casts
  					// reach the name-based Contains on the base collection.
  					if (!string.IsNullOrEmpty(StateId))
  					{
  						if (form.States.Contains(new Guid(StateId)))
  							state = form.States[new Guid(StateId)];
  						else if (((SourceCode.Framework.PersistableObjectCollectionBase<BaseObject, Eventing.State>)form.States).Contains(StateName))
  							state = form.States[StateName];
  					}
  					else
  					{
              // Without a state id the state is found by name alone; an empty name leaves state
              // null.
              if (!string.IsNullOrEmpty(StateName) && ((SourceCode.Framework.PersistableObjectCollectionBase<BaseObject, Eventing.State>)form.States).Contains(StateName))
                state = form.States[StateName];
  					}

  					// With no state found, the Action element carries only the ActionType built at
  					// the end.
  					if (state != null)
  					{
  						// The helper is created once per call and used for after-submit rule
  						// names.
  						SourceCode.Forms.Utilities.RuleHelper helper = new SourceCode.Forms.Utilities.RuleHelper(SmartObjectServer);
  						foreach (Event _event in state.Events)
  						{
  							if (_event.EventType == EventType.Rule)
  							{
  								foreach (Handler handler in _event.Handlers)
  								{
  									foreach (Eventing.Action action in handler.Actions)
  									{
  										string actionProcessName = action.Properties["ActivityFullName"];
  										// Case is ignored for both the method and activity names
  										// by lowering both sides. Several matching actions each
  										// append their own elements to the same Action element.
  										if (!string.IsNullOrEmpty(actionProcessName) && action.ActionType == Eventing.ActionType.Method && action.Method.ToLower() == LoadProcessAction.ToLower() && actionProcessName.ToLower() == ActivityName.ToLower())
  										{
  											// Missing properties produce empty elements, so the
  											// client can read these three elements without testing
  											// for their presence.
  											xmlLoadProces.Add(new XElement("WorkflowStripLocation", action.Properties["WorkflowStripLocation"] != null ? action.Properties["WorkflowStripLocation"] : ""));
  											xmlLoadProces.Add(new XElement("WFMessage", action.Properties["WFMessage"] != null ? action.Properties["WFMessage"] : ""));
  											// The follow-up commands overwrite one another in code
  											// order: ShowMessage, then CallARule, then NavigateTo.
  											// Example: an action with a message and an
  											// after-submit rule id ends with ActionCommand
  											// CallARule; adding a navigate URL as well makes it
  											// NavigateTo.
  											if (!string.IsNullOrEmpty(xmlLoadProces.Element("WFMessage").Value))
  												actionCommand = "ShowMessage";
  											xmlLoadProces.Add(new XElement("WFAfterSubmitEventID", action.Properties["WFAfterSubmitEventID"] != null ? action.Properties["WFAfterSubmitEventID"] : ""));
  											if (!string.IsNullOrEmpty(xmlLoadProces.Element("WFAfterSubmitEventID").Value))
  												actionCommand = "CallARule";

  											// The stored id is compared with the DefinitionGuid of
  											// every event in the state, not only Rule events; the
  											// first match is described with the same fields the
  											// rules list uses, and new Guid throws if the property
  											// is not Guid text.
  											if (action.Properties["WFAfterSubmitEventID"] != null)
  											{
  												foreach (Event AfterSubmiteEvent in state.Events)
  												{
  													if (AfterSubmiteEvent.DefinitionGuid == new Guid(action.Properties["WFAfterSubmitEventID"]))
  													{
  														XElement eventAfterSubmit = new XElement("WFAfterSubmitData");
  														XElement ruleAfterSubmit = new XElement("Rule", new XAttribute("id", AfterSubmiteEvent.Guid));
  														ruleAfterSubmit.Add(new XAttribute("definitionGuid", AfterSubmiteEvent.DefinitionGuid));
  														// The after-submit rule's DisplayName is its
  														// friendly event name and Name is its RuleName
  														// property, matching the fields the client already
  														// knows from the rules list.
  														ruleAfterSubmit.Add(new XElement("DisplayName", helper.GetEventFriendlyName(AfterSubmiteEvent, false)));
  														ruleAfterSubmit.Add(new XElement("Name", AfterSubmiteEvent.Properties["RuleName"]));
  														ruleAfterSubmit.Add(new XElement("SourceID", AfterSubmiteEvent.SourceGuid.ToString()));
  														ruleAfterSubmit.Add(new XElement("SourceType", AfterSubmiteEvent.SourceType));
  														ruleAfterSubmit.Add(new XElement("Type", AfterSubmiteEvent.EventType.ToString()));
  														ruleAfterSubmit.Add(new XElement("InstanceGuid", AfterSubmiteEvent.InstanceGuid.ToString()));
  														ruleAfterSubmit.Add(new XElement("SubFormGuid", AfterSubmiteEvent.SubFormGuid.ToString()));
  														eventAfterSubmit.Add(ruleAfterSubmit);
  														xmlLoadProces.Add(eventAfterSubmit);
  														break;
  													}
  												} // FOR EACH event of the state
  											} // endif Properties["WFAfterSubmitEventID"] not empty
  											// A URL containing '?' is read as a link to another
  											// form: the text between the first and second '?',
  											// with its first four characters removed, must be Guid
  											// text, and that form is loaded to report its name.
  											// Without '?' the URL is passed on as it is.
  											string url = action.Properties["WFNavigateURL"] != null ? action.Properties["WFNavigateURL"] : "";
  											if (!string.IsNullOrEmpty(url))
  											{
  												string[] parts = action.Properties["WFNavigateURL"].Split('?');
  												if (parts.Length > 1)
  												{
  													string formGuid = parts[1].Remove(0, 4);
  													// The navigation form is disposed as soon as its
  													// name has been read.
  													using (var navigateForm = new Form(formsManager.GetFormDefinition(new Guid(formGuid))))
  													{
  														XElement redirectURL = new XElement("WFNavigateURL");
  														redirectURL.Add(new XElement("FormId", formGuid));
  														redirectURL.Add(new XElement("FormName", navigateForm.Name));
  														xmlLoadProces.Add(redirectURL);
  														actionCommand = "NavigateTo";
  													}
  												}
  												else
  												{
  													// Plain URLs are reported in a URL element so the
  													// client can distinguish them from form targets,
  													// which carry FormId and FormName.
  													var redirectURL = new XElement("WFNavigateURL");
  													redirectURL.Add(new XElement("URL", url));
  													xmlLoadProces.Add(redirectURL);
  													actionCommand = "NavigateTo";
  												}
  											}
  											// NOW ITERATE THROUGH THE PARAMATERS (MAPPINGS)
  											for (int m = 0; m < action.Results.Count; m++)
  											{
  												Mapping mapping = action.Results[m];
  												if (mapping.SourceID.ToLower() == "getworkflowactions" && mapping.TargetType == MappingTargetType.Control)
  												{
  													// Form-level controls are looked up directly by
  													// TargetID; a null result means the target sits on a
  													// view inside a panel area, which is searched next
  													// by the mapping's instance Guid.
  													Control ctrTarget = form.Controls[new Guid(mapping.TargetID)];
  													if (ctrTarget != null)
  													{
  														// The element identifies the target by name and id,
  														// plus its view and the view's instance on the form.
  														XElement target = new XElement("WFUseExistingControl");
  														target.Add(new XElement("ControlName", ctrTarget.Name));
  														target.Add(new XElement("FormID", form.Guid.ToString()));
  														target.Add(new XElement("ControlID", mapping.TargetID.ToString()));
  														target.Add(new XElement("ViewName", ctrTarget.View.Name));
  														target.Add(new XElement("ViewID", ctrTarget.View.Guid.ToString()));
  														target.Add(new XElement("SourceInstanceID", mapping.TargetInstanceGuid));
  														xmlLoadProces.Add(target);
  													}// target
  													else
  													{ // Control is on a view in a panel area
  														// Panels are enumerated as objects and cast. Within
  														// a panel, the first area holding the instance ends
  														// that panel's area search; the remaining panels are
  														// still scanned.
  														foreach (object objPanel in form.Panels)
  														{
  															foreach (Area areas in ((Panel)objPanel).Areas)
  															{
  																if (areas.Items[mapping.TargetInstanceGuid] != null)
  																{
  																	Guid viewGuid = areas.Items[mapping.TargetInstanceGuid].ViewGuid;
  																	// The view definition is loaded to resolve the
  																	// control by TargetID, since area items store only
  																	// the view Guid.
  																	using (var view = new View(formsManager.GetViewDefinition(viewGuid)))
  																	{
  																		Control ctrPanelTarget = view.Controls[new Guid(mapping.TargetID)];
  																		XElement target = new XElement("WFUseExistingControl");
  																		target.Add(new XElement("ControlName", ctrPanelTarget.Name));
  																		target.Add(new XElement("FormID", form.Guid.ToString()));
  																		target.Add(new XElement("ControlID", mapping.TargetID.ToString()));
  																		target.Add(new XElement("ViewName", ctrPanelTarget.View.Name));
  																		target.Add(new XElement("ViewID", ctrPanelTarget.View.Guid.ToString()));
  																		target.Add(new XElement("SourceInstanceID", mapping.TargetInstanceGuid));
  																		// This is the only place that gives ActionType a
  																		// value when no follow-up command was set.
  																		xmlActionTypeValue = "UseExistingControl";
  																		xmlLoadProces.Add(target);
  																	}
  																	break;
  																}
  															}
  														}
  													}

  												}
  											}
  										}
  									}
  								}
  							}
  						}
  					}
  				}
  			}
  			// Example outcomes: no command and no panel target gives an empty ActionType; a panel
  			// target alone gives UseExistingControl; any command gives WorkflowView followed by an
  			// ActionCommand element.
  			if (actionCommand == "")
  			{
  				xmlActionType.Value = xmlActionTypeValue;
  				xmlLoadProces.Add(xmlActionType);
  			}
  			else
  			{
  				xmlActionType.Value = "WorkflowView";
  				xmlLoadProces.Add(xmlActionType);
  				xmlLoadProces.Add(new XElement("ActionCommand", actionCommand));
  			}
  			return xmlLoadProces.ToString();
  		}

  		// Function: GetDefaultFormRulesXml
  		// Description: This function will generate an XML string containing all of the forms Rules Default State only for functionality only.  This is used for the toolbox.
  		// Parameters Required: FormID, Form name, and SmartObject server name IsStartForm
  		public string GetDefaultFormRulesXml(Guid FormId, string FormName, string SmartObjectServer, bool IsStartForm)
  		{
  			// Same two-pass default selection as GetFormStateRulesXml, applied to the form's base
  			// state. The form is loaded once and a missing form throws before anything is built.
  			// The save-button fallback here tests the friendly name: it must contain "save button"
  			// and must not contain "toolbar", so a toolbar save button cannot become the default.
  			Form form = GetForm(FormId, FormName, SmartObjectServer);

  			XElement rulesTable = new XElement("Rules");
  			XElement orderedRules = new XElement("Rules");
  			if (form == null)
  			{
  				throw new Exception(Resources.FormNotExists);
  			}
  			bool foundStartButtonRule = false;
  			bool foundDefaultRule = false;
  			string FriendlyName;
  			string DisplayName;

  			// A form without a base state returns an empty Rules element without the spForm
  			// attribute.
  			if (form.BaseState != null)
  			{
  				SourceCode.Forms.Utilities.RuleHelper helper = new SourceCode.Forms.Utilities.RuleHelper(SmartObjectServer);

  				// Sorting in place by RuleName makes "first" in both passes mean first in
  				// rule-name order.
  				form.BaseState.Events.Sort(new EventComparer());

  				foreach (Event _event in form.BaseState.Events)
  				{
  					if (_event.EventType == EventType.Rule)
  					{
  						XElement currentRule = new XElement("Rule");

  						currentRule.Add(new XAttribute("id", _event.Guid));
  						currentRule.Add(new XAttribute("definitionGuid", _event.DefinitionGuid));
  						FriendlyName = helper.GetEventFriendlyName(_event, false);

  						// First pass: records whether any control OnClick rule has "start
  						// workflow" in its friendly name, stopping at the first.
  						if ((IsStartForm)
  							&& (!foundDefaultRule)
  							&& (_event.SourceType == Eventing.EventSourceType.Control && string.Equals(_event.Name, "OnClick", StringComparison.OrdinalIgnoreCase))
  							&& FriendlyName.ToLower().Contains("start workflow"))
  						{
  							foundStartButtonRule = true;
  							break;
  						}
  					}
  				} // for each rule

  				// Second pass: builds every Rule element and applies at most one default.
  				foreach (Event _event in form.BaseState.Events)
  				{
  					if (_event.EventType == EventType.Rule)
  					{
  						XElement currentRule = new XElement("Rule");

  						currentRule.Add(new XAttribute("id", _event.Guid));
  						currentRule.Add(new XAttribute("definitionGuid", _event.DefinitionGuid));
  						FriendlyName = helper.GetEventFriendlyName(_event, false);

  						if ((IsStartForm) && (foundStartButtonRule)
  							&& (!foundDefaultRule) && (_event.SourceType == Eventing.EventSourceType.Control && string.Equals(_event.Name, "OnClick", StringComparison.OrdinalIgnoreCase))
  							&& FriendlyName.ToLower().Contains("start workflow"))
  						{

  							currentRule.Add(new XAttribute("default", true));
  							foundDefaultRule = true;
  						}

  						// Example: with no start-workflow rule, a control OnClick rule whose
  						// friendly name contains "Save Button" becomes the default unless the name
  						// also contains "Toolbar"; both tests ignore case.
  						if ((IsStartForm) && (!foundStartButtonRule)
  							&& (!foundDefaultRule) && (_event.SourceType == Eventing.EventSourceType.Control && string.Equals(_event.Name, "OnClick", StringComparison.OrdinalIgnoreCase))
  							&& FriendlyName.ToLower().Contains("save button")
  							&& currentRule.Attribute("default") == null
  							&& FriendlyName.IndexOf("toolbar", StringComparison.OrdinalIgnoreCase) < 0)
  						{
  							currentRule.Add(new XAttribute("default", true));
  							foundDefaultRule = true;
  						}

  						// Non-start forms default to the first form-level Init rule.
  						if ((!IsStartForm)
  							&& (!foundDefaultRule)
  							&& (_event.SourceType == Eventing.EventSourceType.Form && string.Equals(_event.Name, "Init", StringComparison.OrdinalIgnoreCase)))
  						{
  							currentRule.Add(new XAttribute("default", true));
  							foundDefaultRule = true;
  						}

  						// Same labelling rule as the state variant: a custom rule name replaces
  						// the generated friendly name only in DisplayName.
  						string miniToolbarDisplayName = FriendlyName;

  						DisplayName = helper.GetRuleFriendlyName(_event);

  						if (!string.IsNullOrEmpty(DisplayName) && _event.Properties.Contains("IsCustomName"))
  						{
  							miniToolbarDisplayName = DisplayName;
  						}

  						currentRule.Add(new XElement("DisplayName", miniToolbarDisplayName));
  						currentRule.Add(new XElement("Name", FriendlyName));
  						currentRule.Add(new XElement("SourceID", _event.SourceGuid));
  						currentRule.Add(new XElement("SourceType", _event.SourceType));
  						currentRule.Add(new XElement("Type", _event.EventType));
  						currentRule.Add(new XElement("InstanceGuid", _event.InstanceGuid));
  						currentRule.Add(new XElement("SubFormGuid", _event.SubFormGuid));
  						rulesTable.Add(currentRule);
  					} // IF EventType == Rule
  				} // FOR EACH event

  				// Sort the Rules by description
  				var sortedRules = rulesTable.Elements().OrderBy(x => x.Element("DisplayName").Value);
  				// As above, the copies in orderedRules are what the display-form override and the
  				// caller work on.
  				orderedRules.Add(sortedRules);

  				// add attribute indicating form wide event to include spform parameters
  				bool k2FormGeneration = form.Properties.Contains("SPFormType");
  				// Presence of the SPFormType property alone sets spForm.
  				orderedRules.Add(new XAttribute("spForm", k2FormGeneration));

  				if (IsStartForm)
  				{
  					// if a generated display form is opened, we need to make sure that the default rule is the close rule
  					this.MakeCloseRuleDefaultOnDisplayForm(k2FormGeneration, form, orderedRules);
  				}

  			}// endif form.BaseState not null

  			return orderedRules.ToString();
  		}

  		// Function: GetRuleHandlersXml
  		// Description: This function will generate an XML string containing all of the rule handlers for a specified rule.  This is used for the rules adminsitration form.
  		// Parameters Required: FormID, Form name, StateID, State name, RuleGUID, RuleName and SmartObject server name
  		public string GetRuleHandlersXml(Guid FormId, string FormName, Guid StateId, string StateName, Guid RuleGuid, string RuleName, Guid InstanceGuid, string SmartObjectServer, string FQN, string activityDisplayName)
  		{
  			// GetState throws when the form is missing, so this variant fails, while the
  			// default-state variant below gets null from GetBaseState and returns an empty
  			// Handlers element.
  			return GetRuleHandlers(FormId, FormName, GetState(FormId, FormName, StateId, StateName, SmartObjectServer), RuleGuid, RuleName, InstanceGuid, SmartObjectServer, FQN, activityDisplayName);
  		}

  		// Function: GetDefaultRuleHandlersXml
  		// Description: This function will generate an XML string containing all of the rule handlers for a default state rule.  This is used for the rules adminsitration form.
  		// Parameters Required: FormID, Form name, RuleGUID, RuleName and SmartObject server name
  		public string GetDefaultRuleHandlersXml(Guid FormId, string FormName, Guid RuleGuid, string RuleName, Guid InstanceGuid, string SmartObjectServer, string FQN, string activityDisplayName)
  		{
  			// The base state stands in for a named state, so rules on the form's default state use
  			// the same handler builder.
  			return GetRuleHandlers(FormId, FormName, GetBaseState(FormId, FormName, SmartObjectServer), RuleGuid, RuleName, InstanceGuid, SmartObjectServer, FQN, activityDisplayName);
  		}
      
      // Function: GetFormParametersXml
  		// Description: This function will generate an XML string containing all of the Parameters on the form.
  		// Parameters Required: FormID, Form name and SmartObject server name
      public XElement GetFormParametersXml(Guid FormId, string FormName, string SmartObjectServer)
      {
        Form form = GetForm(FormId, FormName, SmartObjectServer);
        // A missing form yields an empty Parameters element rather than an exception.
        return GetFormParameters(form);
      }

  		#endregion

  		// Function: GetCategoryFormsXml
  		// Description: This function will generate an XML string containing all of the categories and their forms.  This is used for the toolbox.
  		// Parameters Required: ConnectionString, CategoryID, FormID and selected category
  		public XElement GetCategoryFormsXml(string ConnectionString, int categoryID, string formId, int selectedCategory)
  		{
  			// Builds a Categories tree from the category server. With categoryID -1 it lists the
  			// top-level categories and, when a form id or a selected category is given, expands
  			// the chain from the top down to that category and adds the forms of each category on
  			// the chain. With a real id it returns that category with its forms and its direct
  			// children. The connection is closed in finally whichever branch returns.
  			CategoryServer catServer = new CategoryServer();

  			try
  			{
          catServer.CreateConnection();
  				catServer.Connection.Open(ConnectionString);
  				CategoryManager catManager = catServer.GetCategoryManager(1, true);

  				int rootCatId;
  				XElement xmlCategories;

  				// -1 is the sentinel for listing from the root.
  				if (categoryID == -1)
  				{ // Return the form list of all categories
  					rootCatId = catManager.RootCategory.Id;

  					// Get Forms by root category and loop
  					Category[] cates = catManager.Categories.GetCategoryById(rootCatId).GetChildCategories();
  					// Top-level entries carry a Name element and an id attribute; the id is what
  					// the XPath lookups below search for.
  					xmlCategories = new XElement("Categories");
  					foreach (Category cat in cates)
  					{
  						XElement xmlCategory = new XElement("Category");
  						xmlCategories.Add(xmlCategory);
              xmlCategory.Add(new XElement("Name", cat.Metadata.DisplayName));
  						xmlCategory.Add(new XAttribute("id", cat.Id));
  					}

            // A form id takes priority over selectedCategory; with neither, only the top-level
            // list is returned.
            if (!string.IsNullOrEmpty(formId))
            {
              // The form's category id comes from the category data; -1 there means the form is
              // not filed in a category, and the selected category is expanded instead.
              int formCategory = catServer.GetCategoryDataById(formId, CategoryServer.dataType.form);
              if (formCategory != -1)
              {
                // The chain is ordered from the top-level ancestor down, which is what lets the
                // loop work: the first category already has an element from the list above,
                // AppendChildCategories adds its children, and the next category in the chain is
                // then found among them. Example: chain A then B: A's element exists, B is added
                // among its children, then B's children are appended under the element found for
                // B.
                var cats = GetFormParentCategories(formCategory, new List<Category>(), catManager);

                foreach (var cat in cats)
                {
                  this.AppendChildCategories(xmlCategories, cat);
                  // The XPath searches the whole tree by id, so the forms land under the first
                  // element for that category.
                  this.AddForms(ConnectionString, cat.Id, xmlCategories.XPathSelectElement(string.Format("//Category[@id='{0}']", cat.Id.ToString())));
                }
              }
              else
              {
                var cats = GetFormParentCategories(selectedCategory, new List<Category>(), catManager);

                foreach (var cat in cats)
                {
                  this.AppendChildCategories(xmlCategories, cat);
                  this.AddForms(ConnectionString, cat.Id, xmlCategories.XPathSelectElement(string.Format("//Category[@id='{0}']", cat.Id.ToString())));
                }
              }
            }
            else 
            {
              if (selectedCategory != -1)
              {
                var cats = GetFormParentCategories(selectedCategory, new List<Category>(), catManager);

                foreach (var cat in cats)
                {
                  this.AppendChildCategories(xmlCategories, cat);
                  this.AddForms(ConnectionString, cat.Id, xmlCategories.XPathSelectElement(string.Format("//Category[@id='{0}']", cat.Id.ToString())));
                }
              }
            }
  				  return xmlCategories;
  			  }
  			  else
  			  { // Return the form list of this category
  				  // A single-category request: the returned element has the id but no Name, then
  				  // the category's forms, then one level of child categories.
  				  Category currentCategory = catManager.Categories.GetCategoryById(categoryID);

  				  xmlCategories = new XElement("Categories");
  				  XElement xmlCategory = new XElement("Category");
  				  xmlCategories.Add(xmlCategory);
  				  xmlCategory.Add(new XAttribute("id", currentCategory.Id));
  				  AddForms(ConnectionString, currentCategory.Id, xmlCategory);
            if (currentCategory.GetChildCategories().Count() > 0)
            { // Recursively get child categories
              // GetChildCategories appends one level of children under xmlCategory and does not
              // descend further.
              this.GetChildCategories(xmlCategory, currentCategory);
            }
  				  return xmlCategories;
  			  }
  		  }
        finally
        {
          // Only an open connection is closed and disposed; the Connection property is cleared
          // afterwards.
          if (catServer.Connection.IsConnected)
          {
            catServer.Connection.Close();
            catServer.Connection.Dispose();
            catServer.Connection = null;
          }
        }
  		}

  		/// <summary>
  		/// Walks parent links upward from catId, inserting each category at the front so the list
  		/// ends ordered top-down. It stops after adding a category whose parent id is 1, or when a
  		/// lookup returns null. Example: category 9 with parent 4, and 4 with parent 1, gives [4,
  		/// 9]. The list passed in is filled and returned.
  		/// </summary>
  		private List<Category> GetFormParentCategories(int catId, List<Category> catList, CategoryManager catManager)
  		{
  			var cat = catManager.Categories.GetCategoryById(catId);

  			if (cat != null)
  			{
  				var parentCatId = cat.ParentCatId;
  				catList.Insert(0, cat);
  				if (parentCatId == 1)
  				{
  					return catList;
  				}
  				return GetFormParentCategories(parentCatId, catList, catManager);
  			}

  			return catList;
  		}

  		// Function: GetCategoryFormsXml
  		// Description: This function will generate an XML string with all categories and nothing else.  This is used for the server explorer.
  		// Parameters Required: ConnectionString
  		public XElement GetCategoryFormsXml(string ConnectionString)
  		{
  			// Returns only the top-level categories, without forms or deeper levels; the
  			// connection handling matches the overload above.
  			CategoryServer catServer = new CategoryServer();

  			try
  			{
          catServer.CreateConnection();
  				catServer.Connection.Open(ConnectionString);
  				CategoryManager catManager = catServer.GetCategoryManager(1, true);
  				int rootCatId = catManager.RootCategory.Id;

          // Get Forms by root category and loop
          Category[] cates = catManager.Categories.GetCategoryById(rootCatId).GetChildCategories();
          XElement xmlCategories = new XElement("Categories");
          foreach (Category cat in cates)
          {
            XElement xmlCategory = new XElement("Category");
            xmlCategories.Add(xmlCategory);
            xmlCategory.Add(new XElement("Name", cat.Metadata.DisplayName));
            xmlCategory.Add(new XAttribute("id", cat.Id));
          }

  				return xmlCategories;
  			}
  			finally
  			{
  				if (catServer.Connection.IsConnected)
  				{
  					catServer.Connection.Close();
  					catServer.Connection.Dispose();
  					catServer.Connection = null;
  				}
  			}
  		}

  		/// <summary>
  		/// Adds a Forms element under elCategory listing the forms filed in the category, each with
  		/// its SmartObject references. Form ids come from the category data as Guid text and the
  		/// form infos from one GetForms call. Each form is then loaded again with GetForm and
  		/// inspected over its own SmartObject connection, so the cost grows with the number of
  		/// forms.
  		/// </summary>
  		private void AddForms(string ConnectionString, int CategoryId, XElement elCategory)
  		{
  			// Get Toolbox method only
  			using (Workflow.Common.HostedServers.Categories categories = new Workflow.Common.HostedServers.Categories(ConnectionString, "SmartObject Categories"))
  			{
  				if (categories != null)
  				{
  					CategoryDataCollection formCats = categories.GetCategoryDataCollection(CategoryId, CategoryServer.dataType.form);
  					// No Forms element is added when the category holds no forms, or when none of
  					// the ids resolves to a form.
  					if (formCats.Count > 0)
  					{
  						Guid[] formsToGetIds = new Guid[formCats.Count];
  						for (int i = 0; i < formCats.Count; i++)
  						{
  							// Each data value must be Guid text; new Guid throws otherwise.
  							formsToGetIds[i] = new Guid(formCats[i].Data);
  						}
  						using (FormsManager formsManager = new FormsManager(ConnectionString))
  						{
  							FormExplorer formExplorer = formsManager.GetForms(formsToGetIds);
  							if (formExplorer.Forms.Count > 0)
  							{
  								XElement xmlForms = new XElement("Forms");
  								foreach (FormInfo form in formExplorer.Forms)
  								{
  									XElement xmlForm = new XElement("Form");
  									xmlForm.Add(new XAttribute("id", form.Guid.ToString()));
  									// '~' and '|' are replaced with '_' in display names
  									// throughout this class; they are the same characters the
  									// class splits on elsewhere ('|' in form id lists, '~' in
  									// expression templates).
  									xmlForm.Add(new XElement("Name", form.DisplayName.Replace("~", "_").Replace("|", "_")));
  									// The form is loaded by its Guid and name so the panels and
  									// areas can be walked for SmartObject views.
  									xmlForm.Add(GetSecondaryItemReferences(formsManager, GetForm(form.Guid, form.Name, ConnectionString), ConnectionString));
  									xmlForms.Add(xmlForm);
  								}
  								elCategory.Add(xmlForms);
  							}
  						}
  					}
  				}
  			}
  		}

  		// Function: GetSecondaryItemReferences
  		// Description: This function will generate an XML string of the smartobjects that are on any one form.  This is used for the toolbox.
  		// Parameters Required: ConnectionString, FormID and SmartObject server name
  		public XElement GetSecondaryItemReferences(string formId, string connectionString)
  		{
  			// Resolves the form from its id text and builds its SmartObject references. Invalid id
  			// text throws FormatException; the catch rethrows the exception unchanged.
  			try
  			{
  				Guid guidFormId = Guid.Empty;
  				guidFormId = new Guid(formId);
  				Form form = null;

  				// The FormsManager stays open while the references are built because the private
  				// overload uses it to read view info.
  				using (SourceCode.Forms.Management.FormsManager formsmanager = new SourceCode.Forms.Management.FormsManager(connectionString))
  				{
  					FormInfo info = formsmanager.GetForm(guidFormId);
  					form = GetForm(info.Guid, info.Name, connectionString);
  					return GetSecondaryItemReferences(formsmanager, form, connectionString);
  				}
  			}
  			catch (Exception)
  			{
  				throw;
  			}
  		}

  		// Function: GetSecondaryItemReferences
  		// Description: This function will generate an XML string of the smartobjects that are on any one form.  This is used for the toolbox.
  		// Parameters Required: ConnectionString, Form and SmartObject server name
  		private XElement GetSecondaryItemReferences(SourceCode.Forms.Management.FormsManager formsManager, SourceCode.Forms.Authoring.Form form, string connectionString)
  		{
  			// Lists, for each SmartObject-backed view placed on the form, a SmartObject reference
  			// with the method the client should call. A primary SmartObject source in an item view
  			// gets a reference named by CreateSecondaryItemReferenceName; a list view whose name
  			// ends with the attachments postfix gets a GetAttachments reference. A SmartObject
  			// client connection is opened here and closed in finally.
  			SmartObjectClientServer smartServer = new SmartObjectClientServer();
  			smartServer.CreateConnection();
  			smartServer.Connection.Open(connectionString);

  			// Get the ItemReference
  			try
  			{
  				XElement xmlSecondaryItemRefs = new XElement("SecondaryItemRef");
  				// The first pass over panels, areas and area items collects each placed view with
  				// its management type, and pairs the view Guid with the area item Guid; a view
  				// placed twice appears twice.
  				List<KeyValuePair<Guid, SourceCode.Forms.Management.ViewType>> viewProperties = new List<KeyValuePair<Guid, SourceCode.Forms.Management.ViewType>>();
  				List<KeyValuePair<Guid, Guid>> viewToControlPairs = new List<KeyValuePair<Guid, Guid>>();

  				// Iterate through form panels
  				foreach (Panel panel in form.Panels)
  				{
  					foreach (Area area in panel.Areas)
  					{
  						foreach (AreaItem areaItem in area.Items)
  						{
  							// Area items with an empty view Guid hold no view and are skipped.
  							if (!(areaItem.ViewGuid == Guid.Empty))
  							{
  								SourceCode.Forms.Management.ViewInfo viewInfo = formsManager.GetView(areaItem.ViewGuid);
  								viewProperties.Add(new KeyValuePair<Guid, SourceCode.Forms.Management.ViewType>(viewInfo.Guid, viewInfo.Type));
  								viewToControlPairs.Add(new KeyValuePair<Guid, Guid>(viewInfo.Guid, areaItem.Guid));
  							}
  						}
  					}
  				}

  				using (Client.FormsClient formsClient = new Client.FormsClient(connectionString))
  				{
  					// Second pass per collected view; the view is fetched through FormsClient
  					// because its client-side type and sources drive method selection.
  					foreach (KeyValuePair<Guid, SourceCode.Forms.Management.ViewType> viewItem in viewProperties)
  					{
  						Client.View view = formsClient.GetView(viewItem.Key);
  						// Iterate through view data sources
  						foreach (Client.Source source in view.Sources)
  						{
  							// The item-view test uses the management type collected above, while
  							// method selection below uses the client view's own type.
  							if ((viewItem.Value == SourceCode.Forms.Management.ViewType.Item) && (source.ContextType == Client.ViewSourceContextType.Primary))
  							{
  								string formSmartObjectSourceId = "";
  								string viewInstanceId = string.Empty;

  								Guid smartObjectId = new Guid(source.SourceID.ToString());
  								formSmartObjectSourceId = source.Guid.ToString();

  								SourceCode.SmartObjects.Client.SmartObject smartObject = smartServer.GetSmartObject(smartObjectId);
  								// The source's context id becomes the InstanceID that ties the
  								// reference to the view instance.
  								viewInstanceId = source.ContextID.ToString();

  								if (smartObject != null)
  								{
  									string DisplayValue = string.Empty;
  									// Passing the references built so far lets the name helper
  									// avoid handing out an item reference name twice.
  									string ItemReferenceName = CreateSecondaryItemReferenceName(xmlSecondaryItemRefs, view, smartObject, out DisplayValue);

  									// Deal with bug 62410, where we have query extenders, et al, that end up with a null Item Reference Name
  									if (!string.IsNullOrEmpty(ItemReferenceName))
  									{
  										XElement smartObjectReference = new XElement("SmartObject");

  										XElement xmlSmartObjectReferenceName = new XElement("ItemReferenceName", ItemReferenceName);
  										XElement xmlSmartObjectDisplayName = new XElement("ItemReferenceDisplayName", DisplayValue);
  										XElement xmlSmartObjectName = new XElement("SmartObjectName", smartObject.Name);
  										XElement xmlSmartObjectDisplayValue = new XElement("SmartObjectDisplayName", smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));
  										XElement xmlSmartObjectNameGUIDValue = new XElement("SmartObjectID", smartObject.Guid);
  										XElement xmlSmartObjectSourceIdValue = new XElement("SmartObjectSourceID", formSmartObjectSourceId);

  										// Build the xml for the methods
  										XElement xmlMethod = new XElement("Method");

  										// Iterate through default methods 
  										DefaultMethodCollection smoDefaultMethods = smartObject.Default.DefaultMethods;
  										// Method selection, stopping at the first hit: default
  										// Create method on an item view, default List method on a
  										// list or grid view, then from all methods a Read method
  										// on an item view, then a List method on a list or grid
  										// view. Example: an item view over a SmartObject with no
  										// default Create but with a Read method gets that Read
  										// method.
  										bool foundDefault = false;
  										if (smoDefaultMethods.Count > 0)
  										{
  											// CREATE SmartObjects on ALL FOUND first 
  											foreach (DefaultMethod defaultMethod in smoDefaultMethods)
  											{
  												if ((defaultMethod.Type == DefaultsMethodType.Create) && (view.Type == SourceCode.Forms.Client.ViewType.Item))
  												{
  													xmlMethod.Add(new XElement("Name", defaultMethod.Method.Name));
  													xmlMethod.Add(new XElement("DisplayName", defaultMethod.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  													xmlMethod.Add(new XElement("Type", defaultMethod.Type));
  													foundDefault = true;
  													break;
  												}
  											}
  											if (!foundDefault)
  											{
  												foreach (DefaultMethod defaultMethod in smoDefaultMethods)
  												{
  													if (defaultMethod.Type == DefaultsMethodType.List)
  													{
  														if ((view.Type == SourceCode.Forms.Client.ViewType.List) || (view.Type == SourceCode.Forms.Client.ViewType.GridView))
  														{
  															xmlMethod.Add(new XElement("Name", defaultMethod.Method.Name));
  															xmlMethod.Add(new XElement("DisplayName", defaultMethod.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  															xmlMethod.Add(new XElement("Type", defaultMethod.Type));
  															foundDefault = true;
  															break;
  														}
  													}
  												}
  											}
  										} // endif defaults

  										// Iterate through non-defaults methods (Methods that are not CREATE or LIST)
  										if (!foundDefault)
  										{
  											// AllMethods is searched only when no default method
  											// fitted the view type.
  											List<SmartMethodBase> methods = smartObject.AllMethods;
  											if (methods.Count > 0)
  											{
  												foreach (SmartMethodBase method in methods)
  												{
  													if ((method.Type == MethodType.Read) && (view.Type == SourceCode.Forms.Client.ViewType.Item))
  													{
  														xmlMethod.Add(new XElement("Name", method.Name));
  														xmlMethod.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  														xmlMethod.Add(new XElement("Type", method.Type));
  														foundDefault = true;
  														break;
  													}
  												}
  												if (!foundDefault)
  												{
  													foreach (SmartMethodBase method in methods)
  													{
  														if (method.Type == MethodType.List)
  														{
  															if ((view.Type == SourceCode.Forms.Client.ViewType.List) || (view.Type == SourceCode.Forms.Client.ViewType.GridView))
  															{
  																xmlMethod.Add(new XElement("Name", method.Name));
  																xmlMethod.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  																xmlMethod.Add(new XElement("Type", method.Type));
  																foundDefault = true;
  																break;
  															}
  														}
  													}
  												}
  											}
  										} // for each method
  										// END methods

  										XElement xmlActiveViewName = new XElement("ViewName", view.Name);
  										XElement xmlActiveViewDisplayName = new XElement("ViewDisplayName", view.DisplayName.Replace("~", "_").Replace("|", "_"));
  										XElement xmlActiveViewID = new XElement("ViewID", view.Guid);
  										XElement xmlActiveViewType = new XElement("ViewType", view.Type.ToString());
  										XElement xmlFormSmartObjectInstanceID = new XElement("InstanceID");
  										xmlFormSmartObjectInstanceID.SetValue(viewInstanceId);

  										smartObjectReference.Add(xmlSmartObjectReferenceName);
  										smartObjectReference.Add(xmlSmartObjectDisplayName);
  										smartObjectReference.Add(xmlSmartObjectName);
  										smartObjectReference.Add(xmlSmartObjectDisplayValue);
  										smartObjectReference.Add(xmlSmartObjectNameGUIDValue);
  										smartObjectReference.Add(xmlSmartObjectSourceIdValue);
  										smartObjectReference.Add(xmlActiveViewName);
  										smartObjectReference.Add(xmlActiveViewDisplayName);
  										smartObjectReference.Add(xmlActiveViewType);
  										smartObjectReference.Add(xmlActiveViewID);
  										smartObjectReference.Add(xmlFormSmartObjectInstanceID);

  										// A reference is emitted only when a method was chosen, so
  										// a SmartObject with no suitable method for its view does
  										// not appear.
  										if (foundDefault)
  										{
  											smartObjectReference.Add(xmlMethod);
  											xmlSecondaryItemRefs.Add(smartObjectReference);
  										}
  									}
  								}
  							}

  							#region Attachments View

  							//Get attachments from the form view to check that it is in the form for the reference list
  							string attView = String.Empty;
  							string attData = String.Empty;
  							// Both postfixes come from resources; the view name and the
  							// SmartObject name must end with them, case ignored, for the
  							// attachments entry.
  							attView = Resources.AttachmentsViewPostFix;
  							attData = Resources.AttachmentsPostFix;

  							// Attachment lists are recognised in list views whose source has no
  							// context type, that is, a source other than the view's primary one.
  							if (viewItem.Value == SourceCode.Forms.Management.ViewType.List)
  							{

  								if ((view.Name.EndsWith(attView, StringComparison.InvariantCultureIgnoreCase)) && (source.ContextType == Client.ViewSourceContextType.None))
  								{
  									string attSourceId = "";
  									string attInstanceId = "";

  									Guid smartObjectId = new Guid(source.SourceID.ToString());
  									attSourceId = source.Guid.ToString();

  									SourceCode.SmartObjects.Client.SmartObject smartObject = smartServer.GetSmartObject(smartObjectId);
  									if (smartObject.Name.EndsWith(attData, StringComparison.InvariantCultureIgnoreCase))
  									{
  										// The instance id is the area item Guid recorded for this
  										// view in the first pass; the first placement wins when a
  										// view is placed more than once.
  										attInstanceId = viewToControlPairs.FirstOrDefault(x => x.Key == viewItem.Key).Value.ToString();

  										if (smartObject != null)
  										{
  											XElement smartObjectReference = new XElement("SmartObject");

  											XElement xmlSmartObjectReferenceName = new XElement("ItemReferenceName", smartObject.Name);
  											XElement xmlSmartObjectDisplayName = new XElement("ItemReferenceDisplayName", smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));
  											XElement xmlSmartObjectName = new XElement("SmartObjectName", smartObject.Name);
  											XElement xmlSmartObjectDisplayValue = new XElement("SmartObjectDisplayName", smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));
  											XElement xmlSmartObjectNameGUIDValue = new XElement("SmartObjectID", smartObject.Guid);
  											XElement xmlSmartObjectSourceIdValue = new XElement("SmartObjectSourceID", attSourceId);


  											// Build the xml for the methods
  											XElement xmlMethod = new XElement("Method");
  											// Attachment references get a fixed GetAttachments
  											// method of type "list" instead of one picked from the
  											// SmartObject's methods.
  											xmlMethod.Add(new XElement("Name", "GetAttachments"));
  											string getAttachments = string.Empty;
  											getAttachments = Resources.GetAttachments;
  											xmlMethod.Add(new XElement("DisplayName", getAttachments));
  											xmlMethod.Add(new XElement("Type", "list"));

  											// Set the current Smartobject's values
  											XElement xmlActiveViewName = new XElement("ViewName", view.Name);
  											XElement xmlActiveViewDisplayName = new XElement("ViewDisplayName", view.DisplayName.Replace("~", "_").Replace("|", "_"));
  											XElement xmlActiveViewID = new XElement("ViewID", view.Guid);
  											XElement xmlActiveViewType = new XElement("ViewType", view.Type.ToString());
  											XElement xmlFormSmartObjectInstanceID = new XElement("InstanceID");
  											xmlFormSmartObjectInstanceID.SetValue(attInstanceId);

  											smartObjectReference.Add(xmlSmartObjectName);
  											smartObjectReference.Add(xmlSmartObjectReferenceName);
  											smartObjectReference.Add(xmlSmartObjectDisplayName);
  											smartObjectReference.Add(xmlSmartObjectDisplayValue);
  											smartObjectReference.Add(xmlSmartObjectNameGUIDValue);
  											smartObjectReference.Add(xmlSmartObjectSourceIdValue);
  											smartObjectReference.Add(xmlActiveViewName);
  											smartObjectReference.Add(xmlActiveViewDisplayName);
  											smartObjectReference.Add(xmlActiveViewType);
  											smartObjectReference.Add(xmlActiveViewID);
  											smartObjectReference.Add(xmlFormSmartObjectInstanceID);
  											smartObjectReference.Add(xmlMethod);

  											xmlSecondaryItemRefs.Add(smartObjectReference);
  										}
  									}
  								}
  							}
  							#endregion
  						}
  					}
  					viewProperties = null;
  					viewToControlPairs = null;
  				} // END using view client
  				return xmlSecondaryItemRefs;
  			}
  			finally
  			{
  				if (smartServer != null)
  				{
  					if (smartServer.Connection != null && smartServer.Connection.IsConnected)
  					{
  						smartServer.Connection.Close();
  					}
  					smartServer = null;
  				}
  			}
  		}

      /// <summary>
      /// Picks the ItemReferenceName for a SmartObject on a view. It starts from the SmartObject's
      /// name and display name; if controls on the view have an AssociationSO property equal to the
      /// SmartObject's Guid (case ignored), each is tried in turn and the first
      /// "&lt;name&gt;_&lt;field name without spaces&gt;Field" not already used in
      /// secondaryItemRefs is returned, with display name "&lt;display&gt; - &lt;field name&gt;".
      /// Example: SmartObject Orders with an associated control bound to field "Ship Date" gives
      /// Orders_ShipDateField and "Orders - Ship Date".
      /// </summary>
      private string CreateSecondaryItemReferenceName(XElement secondaryItemRefs, SourceCode.Forms.Client.View view, SourceCode.SmartObjects.Client.SmartObject smartObject, out string displayName)
      {
        var name = smartObject.Name;
        // The display name gets the same '~' and '|' replacement as every other display name here.
        displayName = smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
        if (secondaryItemRefs == null)
        {
          return name;
        }
        else
        {
          // Pairs each control with each of its properties and keeps the controls whose
          // AssociationSO property holds this SmartObject's Guid text, compared
          // case-insensitively.
          var associationControls = view.Controls
                                        .SelectMany(control => control.Properties, (control, property) => new { control, property })
                                        .Where(s => s.property.Equals("AssociationSO", StringComparison.OrdinalIgnoreCase))
                                        .Where(s => s.control.Properties[s.property].Equals(smartObject.Guid.ToString(), StringComparison.OrdinalIgnoreCase))
                                        .Select(s => s.control);

          foreach (var control in associationControls)
          {
            // A matched control without a Field yields an empty name, which the caller treats as
            // "skip this reference".
            if (control.Field == null)
            {
              // bug 62410, control.Field can be null, in this case we return string.Empty for the reference name
              return string.Empty;
            }
            var newName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_{1}Field", name, control.Field.Name.Replace(" ", string.Empty));
            // A name counts as used when an existing SmartObject element already has an
            // ItemReferenceName child with exactly that value.
            if (!(secondaryItemRefs.Elements().Where(smartObjectElement => smartObjectElement.Name == "SmartObject").SelectMany(smartObjectElement => smartObjectElement.Elements())
              .Any(smartObjectNameElement => smartObjectNameElement.Name == "ItemReferenceName" && smartObjectNameElement.Value == newName)))
            {
              displayName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - {1}", displayName, control.Field.Name);
              return newName;
            }
          }
        }

        // When no control is associated, or every candidate name is taken, the plain SmartObject
        // name is returned together with the plain display name.
        return name;
      }

  		// Helper for the Category XML builder to append child categories
  		private void AppendChildCategories(XElement elCategory, Category category)
  		{
  			// Direct children of category are appended under the element found by XPath for
  			// category's id; the absolute XPath searches the whole tree each time, so elCategory
  			// may be any element of it.
  			Category[] childCategories = category.GetChildCategories();
  			foreach (Category childCategory in childCategories)
  			{
  				XElement xmlChildCategory = new XElement("Category");
  				XElement xmlCategory = elCategory.XPathSelectElement(string.Format("//Category[@id='{0}']", category.Id.ToString()));
  				xmlCategory.Add(xmlChildCategory);

  				xmlChildCategory.Add(new XElement("Name", childCategory.Metadata.DisplayName));
  				xmlChildCategory.Add(new XAttribute("id", childCategory.Id));
  			}
  		}

  		/// <summary>
  		/// Direct children only, added under elCategory itself without an id lookup.
  		/// </summary>
  		private void GetChildCategories(XElement elCategory, Category rootCategory)
  		{
  			Category[] categories = rootCategory.GetChildCategories();
  			foreach (Category childCategory in categories)
  			{
  				XElement xmlCategory = new XElement("Category");
  				elCategory.Add(xmlCategory);

  				xmlCategory.Add(new XElement("Name", childCategory.Metadata.DisplayName));
  				xmlCategory.Add(new XAttribute("id", childCategory.Id));
  			}
  		}

  		#region Form editing XML builder methods

  		// Function: GetFormDetailsXml
  		// Description: This function returns an XML string of meta data about the views and controls deployed on the form
  		public string GetFormDetailsXml(Guid FormId, string FormName, string SmartObjectServer)
  		{
  			// Builds the designer tree for a form: a Views element with, per view, a Controls
  			// folder of standard and custom controls and one Fields node per distinct primary
  			// SmartObject source, then a FormControls folder of standard form-level controls when
  			// there are any. The SmartObject management connection is opened lazily for the first
  			// view and closed in finally.
  			SmartObjectManagementServer smartServer = null;
  			try
  			{
  				Form form = GetForm(FormId, FormName, SmartObjectServer);
  				XElement xmlFormDetails = new XElement("Form");
  				XElement xmlFormDetailsViews = new XElement("Views");
  				xmlFormDetails.Add(xmlFormDetailsViews);
  				if (form != null)
  				{
  					using (FormsManager fmanager = new FormsManager(SmartObjectServer))
  					{
  						// Control type categories decide which controls are listed: standard or
  						// custom inside views, standard only at form level.
  						ControlTypeExplorer controlTypes = fmanager.GetControlTypes();

  						FormsHelper _helper = new FormsHelper(SmartObjectServer);
  						Utilities.ItemCollection views = _helper.GetItems(Utilities.TargetType.Form, form.Guid, Utilities.ResultTypes.ViewList);

  						if (views != null)
  						{
  							// ToXml has an Items root; parsed as an XElement that root is the
  							// context node, so views sit at "Item/Items". The XDocument-based
  							// methods below reach the same node as "Items/Item/Items".
  							XElement viewsDoc = XElement.Parse(views.ToXml());

  							if (viewsDoc.XPathSelectElement("Item/Items") != null)
  							{
  								// ITERATE THROUGH THE VIEWS
  								foreach (XElement viewNode in viewsDoc.XPathSelectElement("Item/Items").Elements())
  								{
  									XElement xmlFormDetailsView = new XElement("View");
  									xmlFormDetailsView.Add(new XElement("Title", viewNode.Element("DisplayName").Value));
  									// The tooltip reads "DisplayName (Name)" so views with the
  									// same display name can be told apart.
  									xmlFormDetailsView.Add(new XElement("Tooltip", viewNode.Element("DisplayName").Value + " (" + viewNode.Element("Name").Value + ")"));

  									// SubType text is compared with the management ViewType enum
  									// names to pick the icon; other subtypes get the generic view
  									// icon.
  									if (viewNode.Attribute("SubType").Value == Management.ViewType.List.ToString())
  										xmlFormDetailsView.Add(new XElement("Image", "Forms/ListView16.png"));
  									else if (viewNode.Attribute("SubType").Value == Management.ViewType.Item.ToString())
  										xmlFormDetailsView.Add(new XElement("Image", "Forms/ItemView16.png"));
  									else
  										xmlFormDetailsView.Add(new XElement("Image", "Forms/View16.png"));

  									xmlFormDetailsViews.Add(xmlFormDetailsView);

  									XElement viewControls = new XElement("Controls");
  									viewControls.Add(new XElement("Title", "Controls"));
  									viewControls.Add(new XElement("Tooltip", viewNode.Element("DisplayName").Value + " (" + viewNode.Element("Name").Value + ")"));
  									viewControls.Add(new XElement("Image", "Forms/FolderOpen16.png"));
  									xmlFormDetailsView.Add(viewControls);


  									// The full view definition is loaded for its controls and
  									// sources, which the item list does not include.
  									using (View viewDefinition = new View(fmanager.GetViewDefinition(new Guid(viewNode.Attribute("Guid").Value))))
  									{
  										foreach (Control control in viewDefinition.Controls)
  										{
  											if ((controlTypes.ControlTypes[control.Type].Category == Management.ControlTypeCategory.Standard) || (controlTypes.ControlTypes[control.Type].Category == Management.ControlTypeCategory.Custom))
  											{
  												XElement xmlControlDescription = new XElement("Control");
  												xmlControlDescription.Add(new XElement("Name", control.Name));
  												xmlControlDescription.Add(new XElement("Title", control.Properties["ControlName"]));
  												xmlControlDescription.Add(new XElement("Tooltip", control.Properties["ControlName"] + " (" + control.Type + ")"));
  												// Data type precedence: the bound field's type, then
  												// a DataType property, else System.String; the first
  												// two go through GetDotNetType.
  												if (control.Field != null)
  													xmlControlDescription.Add(new XElement("Type", GetDotNetType(control.Field.DataType.ToString())));
  												else if (control.Properties.Contains("DataType"))
  													xmlControlDescription.Add(new XElement("Type", GetDotNetType(control.Properties["DataType"].ToString())));
  												else
  													xmlControlDescription.Add(new XElement("Type", "System.String"));
  												xmlControlDescription.Add(new XElement("Image", GetTypedControlImage(control.Type)));
  												//Page Src Properties
  												xmlControlDescription.Add(new XElement("SourceInstanceID", viewNode.Element("InstanceID").Value));
  												xmlControlDescription.Add(new XElement("SourceID", control.Guid));
  												viewControls.Add(xmlControlDescription);
  											}
  										}

  										#region BEGIN Smart Object fields

  										//NOW ENTER THE DSOURCES AS A NODE UNDER SEPEARATE SMARTOBJECT NAME
  										if (smartServer == null)
  										{
  											// Created once for the first view and reused for the
  											// rest; the finally closes it.
  											smartServer = new SmartObjectManagementServer();
  											smartServer.CreateConnection();
  											smartServer.Connection.Open(SmartObjectServer);
  										}
  										// Per-view list of SmartObject ids already written, so two
  										// primary sources over the same SmartObject in one view
  										// produce one Fields node.
  										ArrayList sourceIds = new ArrayList();

  										//AND ITERATE THROUGH THE DSOURCES
  										foreach (Source source in viewDefinition.Sources)
  										{
  											if ((source.SourceType == ViewSourceType.SmartObject)
  												&& (source.ContextType == ViewSourceContextType.Primary)
  												&& (!sourceIds.Contains(source.SourceID)))
  											{
  												XElement FieldsNode = new XElement("Fields");
  												FieldsNode.Add(new XElement("Name", source.Name));
  												// Two server calls: the definition is fetched by
  												// Guid and then turned into info to read the
  												// SmartObject's display name.
  												string sourceSOID = smartServer.GetSmartObjectDefinition(new Guid(source.SourceID.ToString()));
  												string smartObjectDisplayName = smartServer.GetSmartObjectInfo(sourceSOID).Metadata.DisplayName;
  												FieldsNode.Add(new XElement("Title", smartObjectDisplayName));
  												FieldsNode.Add(new XElement("Tooltip", source.Name));

  												FieldsNode.Add(new XElement("Type", "System.String"));
  												FieldsNode.Add(new XElement("Image", "Forms/SmartObject16.png"));

  												foreach (Field field in source.Fields)
  												{
  													XElement smoFieldNode = new XElement("Field");
  													smoFieldNode.Add(new XElement("Name", field.FieldName));
  													smoFieldNode.Add(new XElement("Title", field.Name));
  													smoFieldNode.Add(new XElement("Tooltip", field.Name + " (" + field.DataType.ToString() + ")"));
  													smoFieldNode.Add(new XElement("Type", GetDotNetType(field.DataType.ToString())));
  													smoFieldNode.Add(new XElement("Image", GetTypedImage(field.DataType.ToString())));
  													// Each field carries the view instance, field, view
  													// and source identifiers so the client can bind it
  													// back to the exact view instance and SmartObject
  													// source.
  													smoFieldNode.Add(new XElement("SourceInstanceID", viewNode.Element("InstanceID").Value));
  													smoFieldNode.Add(new XElement("SourceID", field.Guid));
  													smoFieldNode.Add(new XElement("ViewID", viewNode.Attribute("Guid").Value));
  													smoFieldNode.Add(new XElement("ViewName", viewNode.Element("Name").Value));
  													smoFieldNode.Add(new XElement("SMOID", source.Guid));
  													smoFieldNode.Add(new XElement("SmartObjectSourceID", source.SourceID));
  													FieldsNode.Add(smoFieldNode);
  												}
  												xmlFormDetailsView.Add(FieldsNode);
  												sourceIds.Add(source.SourceID);
  											}
  										}
  										#endregion
  									}
  								}
  							} // ENDIF Item/Items 
  						} // END IF views != null

  						// Form-level controls are collected separately because they belong to the
  						// form rather than to a view.
  						XElement formControls = new XElement("FormControls");
  						formControls.Add(new XElement("Title", Resources.FormControls));
  						formControls.Add(new XElement("Tooltip", form.DisplayName + " (" + form.Description + ")"));
  						formControls.Add(new XElement("Image", "Forms/FolderOpen16.png"));
  						foreach (Control control in form.Controls)
  						{
  							// DATA FIELD CONTROLS ARE ONLY ALLOWED TO BE ad-hoc WITHIN A VIEW
  							if (controlTypes.ControlTypes[control.Type].Category == Management.ControlTypeCategory.Standard)
  							{
  								XElement xmlControlDescription = new XElement("Control");
  								xmlControlDescription.Add(new XElement("Name", control.Name));
  								xmlControlDescription.Add(new XElement("Title", control.Properties["ControlName"]));
  								xmlControlDescription.Add(new XElement("Tooltip", control.Properties["ControlName"] + " (" + control.Type + ")"));
  								if (control.Field != null)
  									xmlControlDescription.Add(new XElement("Type", GetDotNetType(control.Field.DataType.ToString())));
  								else if (control.Properties.Contains("DataType"))
  									xmlControlDescription.Add(new XElement("Type", GetDotNetType(control.Properties["DataType"].ToString())));
  								else
  									xmlControlDescription.Add(new XElement("Type", "System.String"));

  								if (control.Field != null)
  									xmlControlDescription.Add(new XElement("Type", GetDotNetType(control.Field.DataType.ToString())));
  								else
  									xmlControlDescription.Add(new XElement("Type", "System.String"));

  								xmlControlDescription.Add(new XElement("Image", GetTypedControlImage(control.Type)));
  								//for adding to the view
  								//Page Src Properties
  								xmlControlDescription.Add(new XElement("SourceInstanceID", ""));
  								xmlControlDescription.Add(new XElement("SourceID", control.Guid));
  								formControls.Add(xmlControlDescription);
  							}
  						}

  						// The FormControls folder is left out when no standard control exists at
  						// form level.
  						if (formControls.Element("Control") != null)
  						{
  							xmlFormDetails.Add(formControls);
  						}

  					} // END USING forms manager
  				}
  				return xmlFormDetails.ToString();
  			}
  			finally
  			{
  				if (smartServer != null)
  				{
  					if (smartServer.Connection != null && smartServer.Connection.IsConnected)
  					{
  						smartServer.Connection.Close();
  					}
  					smartServer = null;
  				}
  			}
  		} // END FUNCTION

  		// Function: GetFormViewsActionsXml
  		// Description: This function returns an XML string of meta data about the views and controls deployed on the form
  		public string GetFormViewsActionsXml(Guid FormId, string FormName, string SmartObjectServer)
  		{
  			SmartObjectManagementServer smartServer = null;
  			try
  			{
  				// Returns the helper's XML of actions, parameter mappings, action mappings and
  				// view action mappings for the form's views, fetched in one call for all view ids.
  				// Without a form, or without views, the empty XDocument serializes to an empty
  				// string.
  				Form form = GetForm(FormId, FormName, SmartObjectServer);
  				XDocument xmlViewActions = new XDocument();
  				if (form != null)
  				{
  					FormsHelper _helper = new FormsHelper(SmartObjectServer);

  					string viewGuid = string.Empty;
  					Utilities.ItemCollection views = _helper.GetItems(Utilities.TargetType.Form, form.Guid, Utilities.ResultTypes.ViewList | Utilities.ResultTypes.ViewId);

  					XDocument viewsDoc = XDocument.Parse(views.ToXml());

  					// The document root is above the Items element, so the path starts at Items.
  					XElement xmlViews = viewsDoc.XPathSelectElement("Items/Item/Items");
  					if (xmlViews != null)
  					{
  						foreach (XElement xmlView in xmlViews.Elements())
  						{
  							if (xmlView.Attribute("Guid") != null)
  							{
  								// The view ids are joined with '|' and split again. Example: views
  								// g1 and g2 give "g1|g2|", the trailing '|' is cut to "g1|g2", and
  								// the split yields two Guids.
  								viewGuid += xmlView.Attribute("Guid").Value;
  							}
  							viewGuid += "|";
  						}
  						if (viewGuid.LastIndexOf('|') == viewGuid.Length - 1)
  						{ // remove the last |
  							viewGuid = viewGuid.Substring(0, viewGuid.Length - 1);
  						}

  						//Get Actions for each view
  						Guid[] viewIds = viewGuid.Split('|').Select(guid => new Guid(guid)).ToArray();

  						// Use the viewIds to get the parameters from each view
  						xmlViewActions = XDocument.Parse(_helper.GetItems(TargetType.View, viewIds, ResultTypes.ActionList | ResultTypes.ParameterMappings | ResultTypes.ActionMappings | ResultTypes.ViewActionMappings).ToXml());
  					}
  				}
  				return xmlViewActions.ToString();
  			}
  			finally
  			{
  				if (smartServer != null)
  				{
  					if (smartServer.Connection != null && smartServer.Connection.IsConnected)
  					{
  						smartServer.Connection.Close();
  					}
  					smartServer = null;
  				}
  			}
  		} // END FUNCTION

  		// Function: GetFormViewsFieldsXml
  		// Description: This function returns an XML string of meta data about the views, with fieldName and viewID filter
  		public string GetFormViewsFieldsXml(Guid FormId, string FormName, string fieldNameFilter, string viewIdFilter, string SmartObjectServer)
  		{
  			SmartObjectManagementServer smartServer = null;
  			try
  			{
  				// Lists the SmartObject source fields of the form's views as Field elements. Both
  				// filters are compared case-insensitively and an empty filter accepts everything;
  				// the field filter matches FieldName while the output reports Name. Example: an
  				// empty viewIdFilter with fieldNameFilter "id" returns every field whose FieldName
  				// is id, in every view.
  				Form form = GetForm(FormId, FormName, SmartObjectServer);
  				XElement xmlViewFields = new XElement("ViewFields");
  				if (form != null)
  				{
  					FormsHelper _helper = new FormsHelper(SmartObjectServer);

  					Utilities.ItemCollection views = _helper.GetItems(Utilities.TargetType.Form, form.Guid, Utilities.ResultTypes.ViewList | Utilities.ResultTypes.ViewId);
  					XDocument viewsDoc = XDocument.Parse(views.ToXml());

  					XElement xmlViews = viewsDoc.XPathSelectElement("Items/Item/Items");
  					if (xmlViews != null)
  					{
  						using (FormsManager fmanager = new FormsManager(SmartObjectServer))
  						{
  							foreach (XElement xmlView in xmlViews.Elements())
  							{
  								if (xmlView.Attribute("Guid") != null)
  								{
  									if (string.IsNullOrEmpty(viewIdFilter) || (xmlView.Attribute("Guid").Value.ToLower().Equals(viewIdFilter.ToLower())))
  									{
  										// Each matching view definition is loaded and disposed in
  										// turn through the one FormsManager.
  										using (View viewDefinition = new View(fmanager.GetViewDefinition(new Guid(xmlView.Attribute("Guid").Value))))
  										{
  											// ITERATE THROUGH THE DSOURCES
  											foreach (Source source in viewDefinition.Sources)
  											{
  												// Only SmartObject sources contribute fields; other
  												// source types are ignored.
  												if (source.SourceType == ViewSourceType.SmartObject)
  												{
  													// ITERATE THROUGH THE DSOURCE FIELDS
  													foreach (Field field in source.Fields)
  													{
  														if (string.IsNullOrEmpty(fieldNameFilter) || (field.FieldName.ToLower().Equals(fieldNameFilter.ToLower())))
  														{
  															XElement xmlField = new XElement("Field");
  															xmlField.Add(new XElement("ViewId", viewDefinition.Guid));
  															xmlField.Add(new XElement("ViewName", viewDefinition.Name));
  															xmlField.Add(new XElement("FieldName", field.Name));
  															xmlField.Add(new XElement("FieldId", field.Guid.ToString()));
  															xmlViewFields.Add(xmlField);
  														}
  													}//END FIELDS for loop
  												}//END IF SMARTOBJECT DSOURCE
  											}
  										} // END USING view definition
  									}
  								}
  							}
  						} // END USING forms manager
  					}
  				}
  				return xmlViewFields.ToString();
  			}
  			finally
  			{
  				if (smartServer != null)
  				{
  					if (smartServer.Connection != null && smartServer.Connection.IsConnected)
  					{
  						smartServer.Connection.Close();
  					}
  					smartServer = null;
  				}
  			}
  		} // END FUNCTION
      #endregion

  		// Function: GetRuleHandlers
  		// Description: This function returns an XML string of the rule handlers, given a state and rule name/guid.
  		protected string GetRuleHandlers(Guid FormId, string FormName, SourceCode.Forms.Authoring.Eventing.State FormState, Guid RuleGuid, string RuleName, Guid InstanceGuid, string SmartObjectServer, string FQN, string activityDisplayName)
  		{
  			// Finds the rule in FormState and returns its handlers as nested XML: Handler elements
  			// holding Actions, which may contain nested Handler elements, and Conditions, each
  			// tagged with an indentation level. A modifiedDate attribute carries the form's last
  			// change for comparison on check-out. A null state gives an empty Handlers element; an
  			// unknown rule gives Handlers with only the date.
  			XElement xmlRules = new XElement("Handlers");

  			if (FormState != null)
  			{
  				SourceCode.Forms.Authoring.Eventing.HandlerCollection handlers = null;

  				foreach (Event item in FormState.Events)
  				{
  					// Matching both ids separates events that share a rule definition but belong
  					// to different instances.
  					if ((item.DefinitionGuid == RuleGuid) && (item.InstanceGuid == InstanceGuid))
  					{
  						handlers = item.Handlers;
  						break;
  					}
  				}

  				if (handlers == null)
  				{
  					// Fallback by rule name through the Events collection's name lookup.
  					if (FormState.Events.Contains(RuleName))
  					{
  						handlers = FormState.Events[RuleName].Handlers;
  					}
  				}

  				// LastModified to check on Check Out
  				string modifiedDateString = string.Empty;
  				using (FormsManager formsManager = new FormsManager(SmartObjectServer))
  				{
  					if (formsManager.CheckFormExists(FormId))
  					{
  						// The "o" format is the round-trip ISO 8601 form, so the client can
  						// compare it exactly; a form not found by id leaves the attribute empty.
  						modifiedDateString = formsManager.GetForms(new[] { FormId }).Forms[FormId].ModifiedDate.ToString("o");
  					} // FormsManager
  				}
  				xmlRules.Add(new XAttribute("modifiedDate", modifiedDateString));
  				SourceCode.Forms.Utilities.RuleHelper helper = new SourceCode.Forms.Utilities.RuleHelper(SmartObjectServer);
  				// handlers may still be null here; UpdateHandlersElement then adds nothing.
  				this.UpdateHandlersElement(xmlRules, handlers, helper, FQN, activityDisplayName);

  				// Update level
  				foreach (var handlerElement in xmlRules.Elements())
  				{
  					// Top-level handlers sit at level 0; SetHandlerLevels numbers the nested
  					// handlers and SetActionsConditionsLevels places conditions and actions
  					// relative to their handler.
  					handlerElement.Add(new XAttribute("level", 0));
  					this.SetHandlerLevels(handlerElement, 0);
  					this.SetActionsConditionsLevels(handlerElement, 0);
  				}
  			} // check if FormState null

  			return xmlRules.ToString();
  		} // FUNCTION: GetRuleHandlers

  		/// <summary>
  		/// Gives every Handler nested directly in this handler's Actions the next level, then
  		/// recurses into it. Example: top handler 0, a handler inside its actions 1, one inside
  		/// that 2. handlerLevel is a local copy, so sibling handlers get the same level.
  		/// </summary>
  		private void SetHandlerLevels(XElement handlerElement, int handlerLevel)
  		{
  			var handlers = handlerElement.XPathSelectElements("Actions/Handler");
  			if (handlers.Any())
  			{
  				handlerLevel++;
  				foreach (var handler in handlers)
  				{
  					handler.Add(new XAttribute("level", handlerLevel));

  					// Set action and conditions
  					this.SetActionsConditionsLevels(handler, handlerLevel);

  					// Set the new handlers
  					this.SetHandlerLevels(handler, handlerLevel);
  				}
  			}
  		}

  		/// <summary>
  		/// Sets the indentation of a handler's conditions and actions. Conditions sit at the
  		/// handler's level, one deeper for ForEach, Else and Error handlers; actions sit one deeper
  		/// again when the handler has conditions. Example: a ForEach handler at level 1 with a
  		/// condition gives conditions level 2 and actions level 3; a plain handler at 0 without
  		/// conditions keeps its actions at 0.
  		/// </summary>
  		private void SetActionsConditionsLevels(XElement handlerElement, int handlerLevel)
  		{
  			// Update conditions indentation
  			bool hasConditions = false;
  			// Reads the handlerType attribute that UpdateHandlersElement writes on every Handler
  			// element.
  			var handlerType = handlerElement.Attribute("handlerType").Value;
  			bool extraLevel = false;
  			if (string.Equals(handlerType, "ForEach") || string.Equals(handlerType, "Else") || string.Equals(handlerType, "Error"))
  			{
  				extraLevel = true;
  			}
  			var conditions = handlerElement.XPathSelectElements("Conditions/Condition");
  			if (conditions.Any())
  			{
  				hasConditions = true;
  				foreach (var condition in conditions)
  				{
  					condition.Add(new XAttribute("level", extraLevel ? handlerLevel + 1 : handlerLevel));
  				}
  			}

  			// Update Actions indentation
  			var actions = handlerElement.XPathSelectElements("Actions/Action");
  			if (actions.Any())
  			{
  				var level = (handlerLevel + (hasConditions ? 1 : 0));
  				level = level + (extraLevel ? 1 : 0);
  				foreach (var action in actions)
  				{
  					action.Add(new XAttribute("level", level));
  				}
  			}
  		}

  		/// <summary>
  		/// Appends one Handler element per handler to elHandlers. Conditions are built first and
  		/// actions second; an action that is itself a handler recurses with the Actions element as
  		/// target, producing the Actions/Handler nesting the level methods read. Actions and then
  		/// Conditions are attached to the handler at the end of each iteration. A null collection
  		/// adds nothing.
  		/// </summary>
  		private void UpdateHandlersElement(XElement elHandlers, SourceCode.Forms.Authoring.Eventing.HandlerCollection handlers, SourceCode.Forms.Utilities.RuleHelper ruleHelper, string FQN, string activityDisplayName)
  		{
  			if (handlers != null)
  			{
  				foreach (SourceCode.Forms.Authoring.Eventing.Handler item in handlers)
  				{
  					// CONDITIONALS
  					XElement elConditionals = new XElement("Conditions");
  					foreach (SourceCode.Forms.Authoring.Eventing.Condition condition in item.Conditions)
  					{
  						elConditionals.Add(this.GetConditionElement(ruleHelper, condition, item, FQN, activityDisplayName));
  					}

  					// HANDLER
  					XElement elHandler = new XElement("Handler");
  					elHandler.Add(new XAttribute("id", item.DefinitionGuid));
  					// location defaults to "form" and is lower-cased so the client compares one
  					// spelling.
  					elHandler.Add(new XAttribute("location", (item.Properties.Contains("Location") && !string.IsNullOrEmpty(item.Properties["Location"])) ? item.Properties["Location"].ToLower() : "form"));
  					elHandler.Add(new XAttribute("handlerType", item.HandlerType));
  					elHandler.Add(new XAttribute("enabled", item.IsEnabled));
  					if ((item.HandlerType == SourceCode.Forms.Authoring.Eventing.HandlerType.ForEach) || (item.HandlerType == SourceCode.Forms.Authoring.Eventing.HandlerType.Else))
  					{
  						// The context is built for the handler before its friendly name is
  						// requested. ForEach handlers fall back to the ForEach resource text and
  						// Else handlers to the ErrorOccur text when no label comes back.
  						ruleHelper.BuildContext(item);
  						var handlerLabel = ruleHelper.GetHandlerFriendlyName(item);
  						if (item.HandlerType == SourceCode.Forms.Authoring.Eventing.HandlerType.ForEach)
  						{
  							elHandler.Add(new XAttribute("handlerName", (!string.IsNullOrEmpty(handlerLabel)) ? handlerLabel : Resources.ForEach));
  						}
  						else
  						{
  							elHandler.Add(new XAttribute("handlerName", (!string.IsNullOrEmpty(handlerLabel)) ? handlerLabel : Resources.ErrorOccur));
  						}
  					}
  					// The Handler element is attached before its children are built; the Actions
  					// and Conditions added later still land inside it.
  					elHandlers.Add(elHandler);

  					// ACTION LIST
  					XElement actions = new XElement("Actions");
                  for (int i = 0; i < item.Actions.Count; i++)
                  {
                      // Nested handler actions contribute their Handler elements into this Actions
                      // element instead of an Action element of their own.
                      if (item.Actions[i].ActionType == Eventing.ActionType.Handler)
                      {
                          UpdateHandlersElement(actions, item.Actions[i].Handlers, ruleHelper, FQN,
                              activityDisplayName);
                      }
                      else
                      {
                          actions.Add(GetActionlement(ruleHelper, item.Actions[i], item, FQN, activityDisplayName));
                      }
                  }

  					elHandler.Add(actions);
  					elHandler.Add(elConditionals);
  				}
  			}
  		}
          /// <summary>
          /// Describes one condition. When it is a single Equals between two property expressions,
          /// the left one being the current workflow activity name and the right one naming FQN, it
          /// is flagged IsCurrentActivityContextCondition and the right side's display name is
          /// replaced by activityDisplayName. That change is made on the condition object before
          /// GetConditionFriendlyName runs, so the friendly name shows the activity's display name.
          /// </summary>
          private XElement GetConditionElement(SourceCode.Forms.Utilities.RuleHelper helper, SourceCode.Forms.Authoring.Eventing.Condition condition, SourceCode.Forms.Authoring.Eventing.Handler handler, string FQN, string activityDisplayName)
  		{
  			XElement xmlConditional = new XElement("Condition");
  			xmlConditional.Add(new XAttribute("id", condition.DefinitionGuid));
  			xmlConditional.Add(new XAttribute("handlerId", handler.Guid));
  			xmlConditional.Add(new XAttribute("enabled", condition.IsEnabled));
  			xmlConditional.Add(new XAttribute("location", (condition.Properties.Contains("Location") && !string.IsNullOrEmpty(condition.Properties["Location"])) ? condition.Properties["Location"].ToLower() : "form"));

  			// Decorate the widget best
  			if (condition.Properties.Contains("Name") &&
  				string.Equals("IsCurrentActivityContextCondition", condition.Properties["Name"]) &&
  				condition.Expressions.Count == 1 &&
  				condition.Expressions[0] is SourceCode.Forms.Authoring.Filters.Equals)
  			{
  				SourceCode.Forms.Authoring.Filters.Equals eq = condition.Expressions[0] as SourceCode.Forms.Authoring.Filters.Equals;
  				if (eq.Left is PropertyExpression && eq.Right is PropertyExpression)
  				{
  					PropertyExpression pleft, pright;
  					pleft = eq.Left as PropertyExpression;
  					pright = eq.Right as PropertyExpression;

  					if (pleft.SourceType == PropertyExpressionSourceType.CurrentWorkflowActivityName &&
  						pleft.SourceID == "CurrentWorkflowActivityName" &&
  						pright.SourceName == FQN)
  					{
  						xmlConditional.Add(new XAttribute("IsCurrentActivityContextCondition", true));
  						if (!string.IsNullOrEmpty(activityDisplayName))
  						{
  							pright.SourceDisplayName = activityDisplayName;
  						}
  					}
  				}
  			}


  			// The friendly name is computed last so it reflects any display name set above.
  			xmlConditional.Add(new XElement("Name", helper.GetConditionFriendlyName(condition)));

  			return xmlConditional;
  		} // FUNCTION: Get Conditional XML Element


  		/// <summary>
  		/// Describes one action. Name is the ActivityFullName property when present, otherwise the
  		/// friendly name. When ActivityFullName equals FQN (case ignored) its DisplayValue is set
  		/// to activityDisplayName before the friendly name is computed, so DisplayName reflects it.
  		/// Flag attributes mark start-workflow, load-process, submit-process and call actions for
  		/// the client.
  		/// </summary>
  		private XElement GetActionlement(SourceCode.Forms.Utilities.RuleHelper helper,
  			SourceCode.Forms.Authoring.Eventing.Action action, SourceCode.Forms.Authoring.Eventing.Handler handler, string FQN, string activityDisplayName)
  		{
  			XElement xmlAction = new XElement("Action");
  			string actionName = string.Empty;
  			if (action.Properties.Contains("ActivityFullName"))
  			{
  				actionName = action.Properties.Get("ActivityFullName").Value;
  				if (string.Equals(FQN, actionName, StringComparison.InvariantCultureIgnoreCase))
  				{
  					action.Properties.Get("ActivityFullName").DisplayValue = activityDisplayName;
  				}
  			}

  			xmlAction.Add(new XElement("Name", (!string.IsNullOrEmpty(actionName)) ? actionName : helper.GetActionFriendlyName(action)));
  			xmlAction.Add(new XElement("DisplayName", helper.GetActionFriendlyName(action)));

  			// The method name test is exact and case-sensitive, while the process name comparison
  			// ignores case.
  			if (action.ActionType == ActionType.Method
  				&& action.Method == StartWorkflowMethodName
  				&& action.Properties.Contains("ProcessName")
  				&& string.Equals(action.Properties["ProcessName"], FQN, StringComparison.OrdinalIgnoreCase))
  			{
  				xmlAction.Add(new XAttribute("StartWorkflow", true));
  			}

        // didn't have a else since we can create action or submit method on the same activity.
        // only use FQN, because if it is "RequestPost" there must be a "OriginalControlReference"
        // Both attributes, can use them for task actions
        if (action.ActionType == ActionType.Method
          && action.Method == LoadProcessAction
          && action.Properties.Contains("ActivityFullName") && string.Equals(actionName, FQN, StringComparison.OrdinalIgnoreCase))
        {
          xmlAction.Add(new XAttribute("LoadProcessAction", true));
        }

        // Use case: when not defined as a navigate action, the rule will not do post back or navigation when processing.
        if (action.ActionType == ActionType.Call)
        {
          xmlAction.Add(new XAttribute("Navigate", true));
        }

        // Both the load and submit flags require the action's activity to be the one being edited,
        // identified by FQN.
        if (action.ActionType == ActionType.Method
          && action.Method == SubmitProcessAction
          && action.Properties.Contains("ActivityFullName") && string.Equals(actionName, FQN, StringComparison.OrdinalIgnoreCase))
        {
          xmlAction.Add(new XAttribute("SubmitProcessAction", true));
        }

  			// Add the attributes
  			xmlAction.Add(new XAttribute("id", action.DefinitionGuid));
  			xmlAction.Add(new XAttribute("handlerId", handler.Guid));
  			xmlAction.Add(new XAttribute("enabled", action.IsEnabled));
  			// location follows the same default and lower-casing as handlers and conditions.
  			xmlAction.Add(new XAttribute("location", (action.Properties.Contains("Location") && !string.IsNullOrEmpty(action.Properties["Location"])) ? action.Properties["Location"].ToLower() : "form"));
  			xmlAction.Add(new XAttribute("actionType", action.ActionType));

  			// Only Binding actions get extra content: the method, and the view's source id when
  			// the action has a ViewID property and the rule's context resolves a view with a
  			// source.
  			switch (action.ActionType)
  			{
  				case SourceCode.Forms.Authoring.Eventing.ActionType.Binding:
  					if (action.Method != null) xmlAction.Add(new XElement("Method", action.Method));
  					SourceCode.Forms.Utilities.RuleHelper.Context context = helper.BuildContext(action.Handler.Event);
  					if (action.Properties.Contains("ViewID") && (context.View != null) && (context.View.Source != null))
  					{
  						xmlAction.Add(new XElement("SourceId", context.View.Source.SourceID));
  					}
  					break;
  			}

  			return xmlAction;
  		} // FUNCTION: Get Action XML Element

      #region BLOCK 7 - Iterate through views and return localized information

      #region Helper methods to build Category Info
      /// <summary>
      /// Returns a CategoryInfo element for the first category that holds the given process id,
      /// with its name, display name, full path and id. When the process is not filed in any
      /// category the element is empty. The connection is opened before the try and closed in
      /// finally.
      /// </summary>
      public string GetWorkflowCategoryString(string ConnectionString, int ProcessID)
      {
        string categoryName = string.Empty;
        string categoryDisplayName = string.Empty;
        string categoryPath = string.Empty;
        string categoryID = string.Empty;
        int smartobjectCategoryID = -1;
        XElement xmlCategoryInfo = new XElement("CategoryInfo");
        CategoryServer categoryServer = new CategoryServer();
        categoryServer.CreateConnection();
        categoryServer.Connection.Open(ConnectionString);
        try
        {
        // The process id and the data type are both passed as text.
        int[] intFormCategory = categoryServer.GetCategoriesByDataId(ProcessID.ToString(), Categories.CategoryServer.dataType.process.ToString());
        if (intFormCategory.Count() > 0)
        {
          // With several categories, only the first one returned is used.
          smartobjectCategoryID = intFormCategory[0];
          CategoryExplorer catExplorer = categoryServer.GetCategoryExplorer(1, false, "");
          CategoryHelper helper = new CategoryHelper(ConnectionString);
          Category Category = catExplorer.Categories.GetCategoryById(smartobjectCategoryID);
          categoryID = smartobjectCategoryID.ToString();
          categoryName = Category.Name;
          categoryDisplayName = Category.Metadata.DisplayName;
          // The full path comes from a separate CategoryHelper over the same connection string.
          categoryPath = helper.GetCategory(smartobjectCategoryID).FullPath;

          XElement xmlCategoryName = new XElement("Name", categoryName);
          xmlCategoryInfo.Add(xmlCategoryName);
          XElement xmlCategoryDisplayName = new XElement("DisplayName", categoryDisplayName);
          xmlCategoryInfo.Add(xmlCategoryDisplayName);
          XElement xmlCategoryPath = new XElement("FullPath", categoryPath);
          xmlCategoryInfo.Add(xmlCategoryPath);
          XElement xmlCategoryId = new XElement("Id", categoryID);
          xmlCategoryInfo.Add(xmlCategoryId);
        }
        }
        finally
        {
          if (categoryServer.Connection.IsConnected)
          {
            categoryServer.Connection.Close();
            categoryServer.Connection.Dispose();
            categoryServer.Connection = null;
          }
        }
        return xmlCategoryInfo.ToString();
      }

      #region Form Manipulation Helpers
      /// <summary>
      /// Important function for most of the Web services. Retrieves a From, given a GUID or a Name
      /// </summary>
      /// <param name="FormId"></param>
      /// <param name="FormName"></param>
      /// <param name="SmartObjectServer"></param>
      /// <returns></returns>
      protected Form GetForm(Guid FormId, string FormName, string SmartObjectServer)
      {
        // Loads a form definition by id, falling back to name, and returns null when neither
        // exists. A form that exists by id but has an empty definition raises the CheckinForm
        // message with FormName; ValidateProcessXml recognises that message by its prefix and
        // reports it as a check-in error.
        Form form = null;
        using (FormsManager formsManager = new FormsManager(SmartObjectServer))
        {
          if (formsManager.CheckFormExists(FormId))
          {
            string formXml = formsManager.GetFormDefinition(FormId);
            if (string.IsNullOrEmpty(formXml))
            {
              throw new Exception(String.Format(Resources.CheckinForm, FormName));
            }
            else
            {
              form = new Form(formXml);
            }
          }
          else if (formsManager.CheckFormExists(FormName))
          {
            // The name lookup gives the form's Guid, which is then used to fetch the definition.
            form = new Form(formsManager.GetFormDefinition(formsManager.GetForm(FormName).Guid));
          }
        }
        return form;
      }

      /// <summary>
      /// FormInfo lookup in the same id-then-name order, without loading the definition.
      /// </summary>
      protected SourceCode.Forms.Management.FormInfo GetFormInfo(Guid FormId, string FormName, string SmartObjectServer)
      {
        SourceCode.Forms.Management.FormInfo formInfo = null;
        using (FormsManager formsManager = new FormsManager(SmartObjectServer))
        {
          if (formsManager.CheckFormExists(FormId))
          {
            formInfo = formsManager.GetForm(FormId);
          }
          else if (formsManager.CheckFormExists(FormName))
          {
            formInfo = formsManager.GetForm(FormName);
          }
        }
        return formInfo;
      }

      /// <summary>
      /// Tests the id only; there is no name fallback.
      /// </summary>
      protected bool FormExists(Guid FormId, string SmartObjectServer)
      {
        using (FormsManager formsManager = new FormsManager(SmartObjectServer))
        {
          if (formsManager.CheckFormExists(FormId))
          {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Filters out the unneccessary part when retrieving a state
      /// </summary>
      /// <param name="StateId"></param>
      /// <param name="StateName"></param>
      /// <returns></returns>
      public SourceCode.Forms.Authoring.Eventing.State GetState(Guid FormId, string FormName, Guid StateId, string StateName, string SmartObjectServer)
      {
        // Throws when the form is missing; otherwise returns the state matching StateId, else the
        // one matching StateName, else null.
        Eventing.State state = null;
        Form form = GetForm(FormId, FormName, SmartObjectServer);
        if (form != null)
        {
          if (form.States.Contains(StateId))
          {
            state = form.States[StateId];
          }
          else if (form.States.Contains(StateName))
          {
            state = form.States[StateName];
          }
        }
        else
        {
          throw new Exception(string.Format(Resources.FormDoesNotExist, FormName));
        }
        return state;
      }

      /// <summary>
      /// Helper method that gets the Base state of a form.
      /// </summary>
      /// <returns></returns>
      protected Eventing.State GetBaseState(Guid FormId, string FormName, string SmartObjectServer)
      {
        // Unlike GetState, this returns null for a missing form instead of throwing.
        Form form = GetForm(FormId, FormName, SmartObjectServer);
        if (form != null)
        {
          return form.BaseState;
        }
        return null;
      }

      /// <summary>
      /// Lists the form's parameters; one named SerialNo, case ignored, is flagged isSerialNum. If
      /// the collected names lack "SerialNo" (a case-sensitive list lookup), a synthetic empty
      /// SerialNo parameter is appended so the client has a serial number parameter to offer. A
      /// null form yields an empty Parameters element.
      /// </summary>
      protected XElement GetFormParameters(Form Form)
      {
        string serialNumberParamName = "SerialNo";
        XElement xmlParameters = new XElement("Parameters");
        List<string> parameterNames = new List<string>();

        if (Form != null)
        {
          foreach (FormParameter param in Form.Parameters)
          {
            XElement xmlParameter = new XElement("Parameter");
            xmlParameter.Add(new XElement("Name", param.Name));
            xmlParameter.Add(new XElement("DefaultValue", param.DefaultValue));
            if (string.Equals(serialNumberParamName, param.Name, StringComparison.OrdinalIgnoreCase))
              xmlParameter.Add(new XAttribute("isSerialNum", true));
            xmlParameters.Add(xmlParameter);

            parameterNames.Add(param.Name);
          }

          if (!parameterNames.Contains(serialNumberParamName))
          {
            XElement xmlParameterSerialNumber = new XElement("Parameter");
            xmlParameterSerialNumber.Add(new XElement("Name", serialNumberParamName));
            xmlParameterSerialNumber.Add(new XElement("DefaultValue", string.Empty));
            xmlParameterSerialNumber.Add(new XAttribute("isSerialNum", true));
            xmlParameters.Add(xmlParameterSerialNumber);
          }
        }

        return xmlParameters;
      }
      #endregion

      #region SmartObject Data Helpers

      /// <summary>
      /// Function: GetFormsSmartObjectsXml
      /// Description: This function generates an XML string containing groupings of Dynamic SmartObjects.  This is used for the toolbox.
      /// Parameters Required: FormIDs, and SmartObject server name
      /// </summary>
      /// <param name="FormIds"></param>
      /// <param name="SmartObjectServer"></param>
      /// <returns></returns>
      public string GetFormsSmartObjectsXml(string FormIds, string SmartObjectServer)
      {
        // Takes '|'-separated form ids and, per form, adds a Category element listing the Create,
        // Read, Update and Delete methods of the SmartObjects used by its views as Event elements
        // with an icon per method type. foundSmartObjects spans all forms, so a SmartObject shared
        // by two forms is listed under the first only. A SmartObject client connection is opened
        // per form.
        string[] formIDSArray = FormIds.Split('|');

        XElement xmlRoot = new XElement("Events");
        xmlRoot.Add(new XAttribute("isDynamicSmo", true));
        using (FormsManager formsManager = new FormsManager(SmartObjectServer))
        {
          ArrayList foundSmartObjects = new ArrayList();
          for (int i = 0; i < formIDSArray.Count(); i++)
          {
            Guid guidProcessId = new Guid(formIDSArray[i]);

            XElement xmlSmartObjectCategory = new XElement("Category");
            xmlRoot.Add(xmlSmartObjectCategory);

            // The form is looked up by id with an empty name, so there is no name fallback here.
            Form form = GetForm(new Guid(formIDSArray[i]), "", SmartObjectServer);
            xmlSmartObjectCategory.Add(new XAttribute("categoryid", form.Guid));
            xmlSmartObjectCategory.Add(new XAttribute("categoryname", form.DisplayName));
            xmlSmartObjectCategory.Add(new XAttribute("categoryimage", "SmartObjectCategoryClosed32.png"));
            xmlSmartObjectCategory.Add(new XElement("CategoryDescr", Resources.FormsmoCategoryDesc));
            SmartObjectClientServer server = new SmartObjectClientServer();
            server.CreateConnection();
            server.Connection.Open(SmartObjectServer);

            // The view list comes from FormsHelper, while the SmartObject ids per view come from
            // FormsManager.
            Utilities.ItemCollection views = new FormsHelper(SmartObjectServer).GetItems(Utilities.TargetType.Form, guidProcessId, Utilities.ResultTypes.ViewList);
            if (views != null)
            {
              XElement viewsDoc = XElement.Parse(views.ToXml());

              if (viewsDoc.XPathSelectElement("Item/Items") != null)
              {
                // The using disposes the per-form connection once that form's views have been
                // processed.
                using (server.Connection)
                {
                  // ITERATE THROUGH THE VIEWS
                  foreach (XElement viewNode in viewsDoc.XPathSelectElement("Item/Items").Elements())
                  {
                    // ITERATE THROUGH THE VIEW SOURCES
                    Guid[] ids = formsManager.GetObjectsForView(new Guid(viewNode.Attribute("Guid").Value));
                    foreach (SourceCode.SmartObjects.Client.SmartObject smartObject in server.GetSmartObjects(ids))
                    {
                      if (!foundSmartObjects.Contains(smartObject.Guid))
                      {
                        foundSmartObjects.Add(smartObject.Guid);
                        // ITERATE THROUGH THE VIEW SOURCE METHODS
                        foreach (SmartMethod method in smartObject.Methods)
                        {
                          #region CREATE method
                          // ***ONLY*** allow CREATE, DELETE, READ, UPDATE -- NOT SERVICE OBJECT METHODS!
                          if ((method.Type == MethodType.Create) || (method.Type == MethodType.Delete) || (method.Type == MethodType.Read) || (method.Type == MethodType.Update))
                          {
                            XElement eventNode = new XElement("Event");
                            xmlSmartObjectCategory.Add(eventNode);
                            eventNode.Add(new XAttribute("id", 77));
                            eventNode.Add(new XAttribute("name", method.Name + " " + smartObject.Metadata.DisplayName));
                            eventNode.Add(new XElement("EventDescr", method.Name + " " + smartObject.Metadata.DisplayName));

                            XElement eventParams = new XElement("Parameters");
                            eventParams.Add(new XElement("Guid", smartObject.Guid));
                            eventParams.Add(new XElement("Name", smartObject.Name));
                            eventParams.Add(new XElement("DisplayName", smartObject.Metadata.DisplayName));
                            eventParams.Add(new XElement("MethodName", method.Name));
                            eventParams.Add(new XElement("MethodDisplayName", method.Name + " " + smartObject.Metadata.DisplayName));
                            eventParams.Add(new XElement("MethodType", method.Type.ToString()));
                            eventNode.Add(eventParams);

                            // Each of the four method types gets the same icon for all four image
                            // attributes.
                            if (method.Type == MethodType.Create)
                            {
                              eventNode.Add(new XAttribute("image", "CreateSmartObject32.png"));
                              eventNode.Add(new XAttribute("dropimage", "CreateSmartObject32.png"));
                              eventNode.Add(new XAttribute("wizardimage", "CreateSmartObject32.png"));
                              eventNode.Add(new XAttribute("tooltipimage", "CreateSmartObject32.png"));
                            }
                            else if (method.Type == MethodType.Read)
                            {
                              eventNode.Add(new XAttribute("image", "ReadSmartObject32.png"));
                              eventNode.Add(new XAttribute("dropimage", "ReadSmartObject32.png"));
                              eventNode.Add(new XAttribute("wizardimage", "ReadSmartObject32.png"));
                              eventNode.Add(new XAttribute("tooltipimage", "ReadSmartObject32.png"));
                            }
                            else if (method.Type == MethodType.Update)
                            {
                              eventNode.Add(new XAttribute("image", "UpdateSmartObject32.png"));
                              eventNode.Add(new XAttribute("dropimage", "UpdateSmartObject32.png"));
                              eventNode.Add(new XAttribute("wizardimage", "UpdateSmartObject32.png"));
                              eventNode.Add(new XAttribute("tooltipimage", "UpdateSmartObject32.png"));
                            }
                            else if (method.Type == MethodType.Delete)
                            {
                              eventNode.Add(new XAttribute("image", "DeleteSmartObject32.png"));
                              eventNode.Add(new XAttribute("dropimage", "DeleteSmartObject32.png"));
                              eventNode.Add(new XAttribute("wizardimage", "DeleteSmartObject32.png"));
                              eventNode.Add(new XAttribute("tooltipimage", "DeleteSmartObject32.png"));
                            }
                            else
                            {
                              // ServiceObjectMethod
                              eventNode.Add(new XAttribute("image", "SmartObjectWizard32.png"));
                              eventNode.Add(new XAttribute("dropimage", "SmartObjectWizard64.png"));
                              eventNode.Add(new XAttribute("wizardimage", "SmartObjectWizard32.png"));
                              eventNode.Add(new XAttribute("tooltipimage", "SmartObjectWizard64.png"));
                            }
                          }
                          #endregion
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        } // END Using forms manager
        return xmlRoot.ToString();
      }

      /// <summary>
      /// Function: GetSmartObjectDetailsXml
      /// Description: Will generate an XML string containing the properties for a smartobject on a form
      /// </summary>
      /// <param name="SmartObjectGuid"></param>
      /// <param name="MethodName"></param>
      /// <param name="SmartObjectServer"></param>
      /// <returns></returns>
      public string GetSmartObjectDetailsXml(string SmartObjectGuid, string MethodName, string SmartObjectServer)
      {
        // Describes a SmartObject method's input and return properties. Inputs are marked Required
        // when listed in the method's required properties; returns are never required. Type and
        // Parts carry fixed type names for the consumer. The connection is disposed by the using
        // block.
        XElement xmlProperties = new XElement("Properties");
        SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
        smartObjectClientServer.CreateConnection();
        smartObjectClientServer.Connection.Open(SmartObjectServer);
        using (smartObjectClientServer.Connection)
        {
          SourceCode.SmartObjects.Client.SmartObject smartObject = smartObjectClientServer.GetSmartObject(new Guid(SmartObjectGuid));
          // The method is looked up by name; its required property list is read once and tested
          // per input.
          SourceCode.SmartObjects.Client.SmartMethodBase methodBase = smartObject.GetMethod(MethodName);
          PropertyReferenceCollection requiredProperties = methodBase.RequiredProperties;
          XElement xmlInput = new XElement("Inputs");
          foreach (SmartProperty method in methodBase.InputProperties)
          {
            XElement xmlInputProperty = new XElement("Input");
            xmlInputProperty.Add(new XElement("Name", method.Name));
            xmlInputProperty.Add(new XElement("DisplayName", method.Metadata.DisplayName));
            xmlInputProperty.Add(new XElement("Type", "SourceCode.Workflow.Authoring.K2Field"));
            xmlInputProperty.Add(new XElement("Parts", "SourceCode.Workflow.Design.ValueTypePart"));
            xmlInputProperty.Add(new XElement("SOType", method.Type));
            xmlInputProperty.Add(new XElement("Required", requiredProperties.Contains(method.Name)));
            xmlInputProperty.Add(new XElement("Exposed", "true"));
            xmlInputProperty.Add(new XElement("Value", string.Empty));
            xmlInput.Add(xmlInputProperty);
          }

          XElement xmlReturns = new XElement("Returns");
          foreach (SmartProperty property in methodBase.ReturnProperties)
          {
            XElement xmlReturnProperty = new XElement("Return");
            xmlReturnProperty.Add(new XElement("Name", property.Name));
            xmlReturnProperty.Add(new XElement("DisplayName", property.Metadata.DisplayName));
            xmlReturnProperty.Add(new XElement("Type", "SourceCode.Workflow.Authoring.K2Field"));
            xmlReturnProperty.Add(new XElement("Parts", "SourceCode.Workflow.Design.ValueTypePart"));
            xmlReturnProperty.Add(new XElement("SOType", property.Type));
            xmlReturnProperty.Add(new XElement("Required", "false"));
            xmlReturnProperty.Add(new XElement("Exposed", "true"));
            xmlReturnProperty.Add(new XElement("Value", string.Empty));
            xmlReturns.Add(xmlReturnProperty);
          }
          xmlProperties.Add(xmlInput);
          xmlProperties.Add(xmlReturns);
        }

        return xmlProperties.ToString();
      }
      #endregion

      #endregion
      #endregion

  		/// <summary>
  		/// Gets the serial number paraemter from a start muliple events map method
  		/// </summary>
  		/// <param name="Form">The Form in question</param>
  		/// <param name="FormState">The state of the form</param>
  		/// <param name="FQN">The Full Qualified Name of the process</param>
  		/// <returns>A string containing the name of the Serial Number Parameter</returns>
  		protected string getSerialNo(Form Form, SourceCode.Forms.Authoring.Eventing.State FormState, string FQN)
  		{
  			// Finds the form parameter that supplies the serial number for the LoadProcess action
  			// of FQN. Events, handlers and actions are scanned in order; the first LoadProcess
  			// action for FQN (exact, case-sensitive) with a mapping targeting SerialNumber ends
  			// the search. Its SourceID is returned if it names a form parameter, otherwise an
  			// empty string; with no such mapping the default "SerialNo" comes back. Example: a
  			// mapping from parameter Sn returns "Sn"; one from a control returns "".
  			string serialNo = string.Empty;
  			bool found = false;
  			foreach (Event item in FormState.Events)
  			{
  				foreach (SourceCode.Forms.Authoring.Eventing.Handler currentHandler in item.Handlers)
  				{
  					foreach (SourceCode.Forms.Authoring.Eventing.Action action in currentHandler.Actions)
  					{
  						if (action.Method == LoadProcessAction
  						  && action.Properties.Contains("ActivityFullName")
  						  && action.Properties["ActivityFullName"] == FQN)
  						{
  							foreach (SourceCode.Forms.Authoring.Eventing.Mapping param in action.Parameters)
  							{
  								if (param.TargetID == "SerialNumber")
  								{
  									if (Form.Parameters.Contains(param.SourceID))
  									{
  										serialNo = param.SourceID;
  									}

  									found = true;
  									break;
  								}
  							}
  						}
  						// found is checked at each loop level so the search stops at the first
  						// SerialNumber mapping.
  						if (found) break;
  					}
  					if (found) break;
  				}
  				if (found) break;
  			}
  			if (!found)
  				serialNo = "SerialNo";

  			return serialNo;
  		}

  		/// <summary>
  		/// Gets the SmartObject for an ItemReference property on a form
  		/// </summary>
  		/// <param name="ConnectionString"></param>
  		/// <param name="FormID"></param>
  		/// <param name="FormName"></param>
  		/// <returns></returns>
  		public string GetFormSmartObjectForItemReferenceXML(string ConnectionString, string FormID, string FormName)
  		{
  			FormsManager formsManager = new FormsManager(ConnectionString);
  			SmartObjectClientServer smartServer = null;
  			try
  			{
  			Guid[] formGuids = { new Guid(FormID) };
  			FormExplorer formExplorer = formsManager.GetForms(formGuids);
  			XElement xmlForms = new XElement("Forms");
  			int viewCount = 0;

  			// An unknown form id gives an empty Forms element without a ViewCount.
  			if (formExplorer.Forms.Count > 0)
  			{
  				FormsHelper _helper = new FormsHelper(ConnectionString);
  				smartServer = new SmartObjectClientServer();
  				smartServer.CreateConnection();
  				smartServer.Connection.Open(ConnectionString);

  				foreach (FormInfo formItem in formExplorer.Forms)
  				{
  					// Utilities.FormItem does not contain ProcessID
  					foreach (Utilities.Item fItem in _helper.GetItems(Utilities.TargetType.Form, formItem.Guid, Utilities.ResultTypes.ViewList))
  					{
  						// ITERATE THROUGH THE VIEWS
  						foreach (Utilities.Item viewItem in fItem.Items)
  						{
  							viewCount++;
  							// ITERATE THROUGH THE VIEW SOURCES
  							foreach (Utilities.Item dsourceItem in _helper.GetItems(Utilities.TargetType.View, viewItem.Guid, Utilities.ResultTypes.ViewSources))
  							{
  								foreach (Utilities.Item sourceItem in dsourceItem.Items)
  								{
  									// Only Source items whose ContextType property is "Primary"
  									// are considered.
  									if ((sourceItem.ItemType == Utilities.ItemType.Source)
  										&& (sourceItem.Properties["ContextType"] != null)
  										&& (sourceItem.Properties["ContextType"] == "Primary"))
  									{
  										try
  										{
  											// The source item's Value holds the SmartObject Guid
  											// text.
  											SourceCode.SmartObjects.Client.SmartObject smartObject = smartServer.GetSmartObject(new Guid(sourceItem.Value));
  											if (smartObject != null)
  											{
  												XElement smartObjectRef = new XElement("SmartObject");
  												XElement xmlSmartObjectName = new XElement("SmartObjectName", smartObject.Name);
  												XElement xmlSmartObjectDisplayName = new XElement("SmartObjectDisplayName", smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));
  												XElement xmlSmartObjectNameGUIDValue = new XElement("SmartObjectID", smartObject.Guid);
  												XElement xmlSmartObjectSourceIdValue = new XElement("SmartObjectSourceID", sourceItem.Guid);

  												// Build the xml for the methods
  												XElement xmlMethod = new XElement("Method");

  												// Iterate through default methods 
  												DefaultMethodCollection smoDefaultMethods = smartObject.Default.DefaultMethods;
  												bool foundDefault = false;

  												if (smoDefaultMethods.Count > 0)
  												{
  													foreach (DefaultMethod defaultMethod in smoDefaultMethods)
  													{
  														if (defaultMethod.Type == DefaultsMethodType.Create)
  														{
  															// Subtypes are compared by their text against the
  															// management ViewType enum names.
  															if (((viewItem.SubType).ToString() == SourceCode.Forms.Management.ViewType.Item.ToString()))
  															{
  																xmlMethod.Add(new XElement("Name", defaultMethod.Method.Name));
  																xmlMethod.Add(new XElement("DisplayName", defaultMethod.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  																xmlMethod.Add(new XElement("Type", defaultMethod.Type));
  																foundDefault = true;
  																break;
  															}
  														}
  													}
  													if (!foundDefault)
  													{
  														foreach (DefaultMethod defaultMethod in smoDefaultMethods)
  														{
  															if (defaultMethod.Type == DefaultsMethodType.List)
  															{
  																if (((viewItem.SubType).ToString() == Management.ViewType.List.ToString()) || ((viewItem.SubType).ToString() == Management.ViewType.Report.ToString()))
  																{
  																	xmlMethod.Add(new XElement("Name", defaultMethod.Method.Name));
  																	xmlMethod.Add(new XElement("DisplayName", defaultMethod.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  																	xmlMethod.Add(new XElement("Type", defaultMethod.Type));
  																	foundDefault = true;
  																	break;
  																}
  															}
  														}
  													}
  												}
  												// AllMethods is consulted only when no default
  												// method fitted the view subtype.
  												if (!foundDefault)
  												{
  													List<SmartMethodBase> methods = smartObject.AllMethods;
  													if (methods.Count > 0)
  													{
  														foreach (SmartMethodBase method in methods)
  														{
  															if (method.Type == MethodType.Read)
  															{
  																if (((viewItem.SubType).ToString() == Management.ViewType.Item.ToString()))
  																{
  																	xmlMethod.Add(new XElement("Name", method.Name));
  																	xmlMethod.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  																	xmlMethod.Add(new XElement("Type", method.Type));
  																	foundDefault = true;
  																	break;
  																}
  															}
  														}
  														if (!foundDefault)
  														{
  															foreach (SmartMethodBase method in methods)
  															{
  																if (method.Type == MethodType.List)
  																{
  																	if (((viewItem.SubType).ToString() == Management.ViewType.List.ToString()) || ((viewItem.SubType).ToString() == Management.ViewType.Report.ToString()))
  																	{
  																		xmlMethod.Add(new XElement("Name", method.Name));
  																		xmlMethod.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
  																		xmlMethod.Add(new XElement("Type", method.Type));
  																		foundDefault = true;
  																		break;
  																	}
  																}
  															}
  														}
  													}
  												} // end defaults

  												// Set the current Smartobject's values
  												XElement xmlActiveViewName = new XElement("ViewName", viewItem.Name);
  												XElement xmlActiveViewDisplayName = new XElement("ViewDisplayName", viewItem.DisplayName.Replace("~", "_").Replace("|", "_"));
  												XElement xmlActiveViewID = new XElement("ViewID", viewItem.Guid);
  												XElement xmlActiveViewType = new XElement("ViewType", viewItem.SubType);

  												// Check if it is a SharePoint generated form and does the View contain a property with name = SPViewType
  												XElement xmlIsViewAttachment = null;
  												using (View currentView = new View(formsManager.GetViewDefinition(viewItem.Guid)))
  												{
  													// True when the view definition has an SPViewType
  													// property and the view subtype is "capture", case
  													// ignored.
  													xmlIsViewAttachment = new XElement("IsSPAutoGeneratedCapture",
  														currentView.Properties.Contains("SPViewType") && string.Equals(viewItem.SubType.ToString(), "capture", StringComparison.OrdinalIgnoreCase));
  												}

  												XElement xmlViewInstanceID = new XElement("InstanceID");
  												// InstanceID stays empty when the view item has no
  												// properties or no InstanceID value.
  												if (viewItem.Properties.Count() > 0)
  												{
  													string viewInstanceId = viewItem.Properties["InstanceID"];
  													if (!string.IsNullOrEmpty(viewInstanceId))
  													{
  														xmlViewInstanceID.SetValue(viewInstanceId);
  													} // not empty instance id
  												} // properties > 0

  												smartObjectRef.Add(xmlSmartObjectName);
  												smartObjectRef.Add(xmlSmartObjectDisplayName);
  												smartObjectRef.Add(xmlSmartObjectNameGUIDValue);
  												smartObjectRef.Add(xmlSmartObjectSourceIdValue);

  												smartObjectRef.Add(xmlActiveViewName);
  												smartObjectRef.Add(xmlActiveViewDisplayName);
  												smartObjectRef.Add(xmlActiveViewType);
  												smartObjectRef.Add(xmlIsViewAttachment);
  												smartObjectRef.Add(xmlActiveViewID);
  												smartObjectRef.Add(xmlViewInstanceID);
  												// Unlike GetSecondaryItemReferences, the reference
  												// is added even when no method was chosen, without a
  												// Method element.
  												if (foundDefault)
  												{
  													smartObjectRef.Add(xmlMethod);
  												}
  												xmlForms.Add(smartObjectRef);
  											} // if smartObject not null
  										} // try
  										catch { }
  									} // if (sourceItem.ItemType == Utilities.ItemType.Source)
  								} // within each dsource
  							} // each dsource
  						} // each form view item
  					} // form view collection
  				} // each form
  				// ViewCount counts every view visited, including those without SmartObject
  				// sources.
  				xmlForms.Add(new XElement("ViewCount", viewCount));
  			} // endif formExplorer.Forms.Count > 0

  			return xmlForms.ToString();
  			}
  			finally
  			{
  				if (smartServer != null && smartServer.Connection != null && smartServer.Connection.IsConnected)
  				{
  					smartServer.Connection.Close();
  					smartServer.Connection.Dispose();
  				}
  				formsManager.Dispose();
  			}
  		} // end  method

  		/// <summary>
  		/// Function: getUniqueSMOProperties
  		/// Description: Gets the unique input properties of a SmartObject method of the given name and type
  		/// </summary>
  		/// <param name="SmartObjectID"></param>
  		/// <param name="SmartObjectMethod"></param>
  		/// <param name="SmartObjectMethodType"></param>
  		/// <param name="SmartObjectServer"></param>
  		/// <returns></returns>
  		public string getUniqueSMOProperties(string SmartObjectID, string SmartObjectMethod, string SmartObjectMethodType, string SmartObjectServer)
  		{
  			// Method to get the unique input parameters across a smartobject method.
  			// Bug fix for dropdown in intitiate process with duplicated items.

  			XElement xmlMain = new XElement("Properties");
  			// Returns the input properties of the SmartObject method whose name and type text both
  			// match, current culture with case ignored, with duplicate names removed. The dedupe
  			// key is "<property>|<SmartObject guid>"; the guid part is the same for every entry
  			// here, so, for example, two inputs both named Id yield one Input element.
  			XElement xmlInputs = new XElement("Inputs");
  			SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
  			smartObjectClientServer.CreateConnection();
  			smartObjectClientServer.Connection.Open(SmartObjectServer);
  			using (smartObjectClientServer.Connection)
  			{
  			SourceCode.SmartObjects.Client.SmartObject smartObject = smartObjectClientServer.GetSmartObject(new Guid(SmartObjectID));

  			foreach (SmartMethod item in smartObject.Methods)
  			{
  				if (String.Compare(item.Name.ToString(), SmartObjectMethod, StringComparison.CurrentCultureIgnoreCase) == 0)
  				{
  					MethodType type = item.Type;
  					if (string.Compare(type.ToString(), SmartObjectMethodType, StringComparison.CurrentCultureIgnoreCase) == 0)
  					{
  						SourceCode.SmartObjects.Client.SmartMethodBase methodBase = smartObject.GetMethod(item.Name);
  						ArrayList propertyManager = new ArrayList();
  						foreach (SmartProperty propItem in methodBase.InputProperties)
  						{
  							string propNameValue = propItem.Name + "|" + smartObject.Guid.ToString();
  							if (!propertyManager.Contains(propNameValue))
  							{
  								propertyManager.Add(propNameValue);
  								XElement xmlInput = new XElement("Input");
  								xmlInput.Add(new XElement("Name", propItem.Name));
  								xmlInput.Add(new XElement("DisplayName", propItem.Metadata.DisplayName));
  								// Type and Image are derived from the property type name through
  								// the same maps used for view fields.
  								xmlInput.Add(new XElement("Type", GetDotNetType(propItem.Type.ToString())));
  								xmlInput.Add(new XElement("Value", propItem.Value));
  								xmlInput.Add(new XElement("Image", GetTypedImage(propItem.Type.ToString())));
  								xmlInput.Add(new XElement("Description", propItem.Metadata.Description));
  								xmlInputs.Add(xmlInput);
  							}// if property is not already in table
  						}//for each input
  					}// if the method type matches
  				} // if the method has the same name
  			} // for each method
  			}

  			xmlMain.Add(xmlInputs);

  			return xmlMain.ToString();
  		} // end  method

  		#region Current XML Validation Functions
  		/// <summary>
  		/// Validate the users choices to make sure nothing was deleted after the last check-in
  		/// </summary>
  		/// <param name="ProcessValidationElement">The current choices the user is making</param>
  		/// <param name="ConnectionString"></param>
  		/// <returns>XML indicating any missing information </returns>
  		public XElement ValidateProcessXml(XElement ProcessValidationElement, string ConnectionString)
  		{
  			// Checks saved process settings against the current definitions. The optional
  			// ProcessSettings/Form element describes the start form (category, form, state, rule,
  			// data fields, folio); each child of UserTasks describes a step form (form, state,
  			// rule, optional CallARule and ControlRule, parameters, data bindings). Each problem
  			// adds a Form element to ValidationResult naming the activity and what is missing; an
  			// empty result means everything was found. Any exception becomes an Error element
  			// instead.
  			try
  			{
  				XElement OutputXml = new XElement("ValidationResult");

  				XElement formData = ProcessValidationElement.Element("ProcessSettings");

  				#region Start Form Validation
  				if (formData.Element("Form") != null)
  				{
  					// Missing attributes, or text that is not a number or a Guid, throw here and
  					// end in the Error element at the bottom.
  					int catID = int.Parse(formData.Element("Form").Attribute("categoryId").Value);
  					String processActivity = formData.Element("Form").Attribute("activity").Value;
  					Guid formId = new Guid(formData.Element("Form").Attribute("formId").Value);
  					String formName = formData.Element("Form").Element("FormName").Value;
  					String stateId = formData.Element("Form").Element("State").Attribute("id").Value;
  					String stateName = formData.Element("Form").Element("State").Value;
  					bool catExists = false;
  					bool formExists = false;
  					catExists = this.CategoryExists(catID, ConnectionString);
  					formExists = this.FormExists(formId, ConnectionString);

  					// A missing start form is reported with its name, and the remaining start-form
  					// checks are skipped.
  					if (formExists == false)
  					{
  						OutputXml.Add(new XElement("Form", new XAttribute("activity", processActivity), new XAttribute("form", formName)));
  					}

  					if (formExists == true)
  					{
  						String formRule = string.Empty;

  						// An empty FormRule id means no rule was chosen and skips the rule check.
  						if (!string.IsNullOrEmpty(formData.Element("Form").Element("FormRule").Attribute("id").Value))
  						{
  							Guid ruleId = new Guid(formData.Element("Form").Element("FormRule").Attribute("id").Value);
  							formRule = formData.Element("Form").Element("FormRule").Value;
  							if (!this.RuleExists(formId, formName, stateId, stateName, ConnectionString, ruleId, formRule))
  							{
  								OutputXml.Add(new XElement("Form", new XAttribute("activity", processActivity), new XAttribute("formRule", formRule)));
  							}//endif RuleExists
  						}


  						// The category check result is reported only after the form has been
  						// found.
  						if (catExists == false)
  						{ // we have found a Form and Rule so now we look for a matching category
  							OutputXml.Add(new XElement("Form", new XAttribute("activity", processActivity), new XAttribute("category", "false")));
  						}

  						//check datafields
  						if (formData.Element("DataFields") != null)
  						{
  							string notFoundDFieldExp = string.Empty;
  							foreach (XElement dfNode in formData.Element("DataFields").Elements())
  							{
  								if (!DoesControlExist(formId, ConnectionString, dfNode, "datafield"))
  								{
  									// Entries read "<Name>-<control or field name>" joined with
  									// commas; the trailing comma is cut below. Example: missing
  									// fields A and B bound to controls X and Y give "A-X,B-Y".
  									notFoundDFieldExp += dfNode.Element("Name").Value + "-" + this.ControlOrFieldName(dfNode);
  									notFoundDFieldExp += ",";
  								}
  							}

  							if (!string.IsNullOrEmpty(notFoundDFieldExp))
  							{
  								if (notFoundDFieldExp.LastIndexOf(',') == notFoundDFieldExp.Length - 1)
  								{ // remove the last ,
  									notFoundDFieldExp = notFoundDFieldExp.Substring(0, notFoundDFieldExp.Length - 1);
  								}
  								XElement dfNotFound = new XElement("Form");
  								dfNotFound.Add(new XAttribute("activity", processActivity));
  								dfNotFound.Add(new XAttribute("invalidDataFields", notFoundDFieldExp));
  								OutputXml.Add(dfNotFound);
  							}
  						}//end datafields check

  						// check folio data fields
  						XElement xmlStartFolio = formData.XPathSelectElement("Folio");
  						if (xmlStartFolio != null)
  						{
  							// The Folio element's text is itself XML. Each ExpressionField is
  							// wrapped as a Folio element whose Value text is an Expression
  							// document, so DoesControlExist can parse Value the way it does for
  							// data fields. The first invalid folio field adds one entry and ends
  							// the folio check.
  							foreach (XElement folioChildNode in XElement.Parse(xmlStartFolio.Value).XPathSelectElements("ExpressionField"))
  							{
  								var folioTemplateNode = new XElement("Folio", new XElement("Name", "Folio"), new XElement("Value", (new XElement("Expression", folioChildNode)).ToString()));

  								if (!DoesControlExist(formId, ConnectionString, folioTemplateNode, "folio"))
  								{
  									XElement startdfNotFound = new XElement("Form");
  									startdfNotFound.Add(new XAttribute("activity", processActivity));
  									startdfNotFound.Add(new XAttribute("invalidFolio", "true"));
  									OutputXml.Add(startdfNotFound);

  									// one folio invalid field breaks this step
  									break;
  								}
  							} // for each folio child node
  						}//end start folio data field check

  					}// End if formExists

  				}
  				#endregion  //End Start Form Validation

  				#region Step Forms Validation
  				//Pull out the UserTask nodes
  				foreach (XElement currentViewRoot in ProcessValidationElement.Element("UserTasks").Elements())
  				{
  					// Step forms use the same attribute layout; here the FormRule id must be Guid
  					// text, with no empty-id skip.
  					Guid formId = new Guid(currentViewRoot.Attribute("formId").Value);
  					string processActivity = currentViewRoot.Attribute("activity").Value;
  					string formName = currentViewRoot.Element("FormName").Value;
  					String stateId = currentViewRoot.Element("State").Attribute("id").Value;
  					String stateName = currentViewRoot.Element("State").Value;
  					string controlRule = string.Empty;
  					Guid ruleId = new Guid(currentViewRoot.Element("FormRule").Attribute("id").Value);
  					string formRule = currentViewRoot.Element("FormRule").Value; //Verifies stored reference against current info for changes
  					string callARule = string.Empty;
  					// The form is loaded up front for the parameter check; GetForm throws for a
  					// form with an empty definition, which ends validation in the catch as a
  					// check-in error.
  					Form form = GetForm(formId, formName, ConnectionString);

  					bool formExists = false;
  					bool ruleExists = false;
  					bool callARuleExists = false;
  					bool controlRuleExists = false;
  					bool filterParamExist = false; //Filterview parameter input
  					string missingParams = string.Empty;

  					formExists = this.FormExists(formId, ConnectionString);
  					if (formExists)
  					{
  						ruleExists = this.RuleExists(formId, formName, stateId, stateName, ConnectionString, ruleId, formRule);

  						// CallARule and ControlRule are optional: an absent element counts as
  						// existing.
  						if (currentViewRoot.Element("CallARule") != null)
  						{
  							Guid callARuleGuid = new Guid(currentViewRoot.Element("CallARule").Attribute("id").Value);
  							callARule = currentViewRoot.Element("CallARule").Value;
  							callARuleExists = this.RuleExists(formId, formName, stateId, stateName, ConnectionString, callARuleGuid, callARule);
  						}
  						else callARuleExists = true; // this one is optional

  						if (currentViewRoot.Element("ControlRule") != null)
  						{ // check for the optional
  							Guid controlRuleGuid = new Guid(currentViewRoot.Element("ControlRule").Attribute("id").Value);
  							controlRule = currentViewRoot.Element("ControlRule").Value;
  							controlRuleExists = this.RuleExists(formId, formName, stateId, stateName, ConnectionString, controlRuleGuid, controlRule);
  						}
  						else controlRuleExists = true; // this one is optional

  						XElement formParams = currentViewRoot.Element("FormParameters");

  						if (formParams != null)
  						{
  							XElement existingFormParams = this.GetFormParameters(form);
  							foreach (XElement item in formParams.Elements())
  							{
  								// A parameter counts as present when a Parameter in the current
  								// list has a Name with the same value, compared case-sensitively;
  								// missing names are joined with ", ".
  								if (!existingFormParams.Elements("Parameter").Any(p => p.Elements("Name").Any(n => n.Value == item.Value)))
  								{
  									if (string.IsNullOrEmpty(missingParams))
  									{
  										missingParams = item.Value;
  									}
  									else
  									{
  										missingParams = missingParams + ", " + item.Value;
  									}
  								}
  							}
  						}

  						if (currentViewRoot.Element("DataBindingsSettings") != null)
  						{
  							string notFoundControlExp = string.Empty;
  							//Check all controls used as datafields
  							foreach (XElement node in currentViewRoot.Element("DataBindingsSettings").Elements())
  							{
  								// LoadForm bindings are checked in two groups: controls on views,
  								// matched by name and view instance, and form-level controls,
  								// matched by name and control Guid.
  								if (node.Name.ToString().ToLowerInvariant() == "loadform")
  								{
  									foreach (XElement cNode in node.Elements())
  									{
  										// CHECK FOR CONTROLS
  										if (cNode.Name.ToString().ToLowerInvariant() == "controls")
  										{
  											foreach (XElement controlNode in cNode.Elements())
  											{
  												if (!DoesControlExist(formId, ConnectionString, controlNode, "controls"))
  												{
  													notFoundControlExp += controlNode.Element("Name").Value + "-" + this.ControlOrFieldName(controlNode);
  													notFoundControlExp += ",";
  												}
  											}
  										}

  										// CHECK FOR FORMCONTROLS
  										if (cNode.Name.ToString().ToLowerInvariant() == "formcontrols")
  										{
  											foreach (XElement controlNode in cNode.Elements())
  											{
  												if (!DoesControlExist(formId, ConnectionString, controlNode, "formcontrols"))
  												{
  													notFoundControlExp += controlNode.Element("Name").Value + "-" + this.ControlOrFieldName(controlNode);
  													notFoundControlExp += ",";
  												}
  											}
  										}
  									}
  								}
  								else if (string.Equals(node.Name.ToString(), "DataFields", StringComparison.OrdinalIgnoreCase))
  								{
  									string notFoundDFieldExp = string.Empty;
  									// The XPath reads the first DataBindingsSettings/DataFields
  									// element, which is the one held in node when the form has
  									// one.
  									foreach (XElement dfNode in currentViewRoot.XPathSelectElement("DataBindingsSettings/DataFields").Elements())
  									{
  										if (!DoesControlExist(formId, ConnectionString, dfNode, "datafield"))
  										{
  											notFoundDFieldExp += dfNode.Element("Name").Value + "-" + this.ControlOrFieldName(dfNode);
  											notFoundDFieldExp += ",";
  										}
  									}
  									if (!string.IsNullOrEmpty(notFoundDFieldExp))
  									{
  										if (notFoundDFieldExp.LastIndexOf(',') == notFoundDFieldExp.Length - 1)
  										{ // remove the last ,
  											notFoundDFieldExp = notFoundDFieldExp.Substring(0, notFoundDFieldExp.Length - 1);
  										}

  										XElement dfNotFound = new XElement("Form");
  										// Step entries append the Step resource text to the
  										// activity name so they can be told apart from start-form
  										// entries.
  										dfNotFound.Add(new XAttribute("activity", processActivity + Resources.Step));
  										dfNotFound.Add(new XAttribute("invalidDataFields", notFoundDFieldExp));
  										OutputXml.Add(dfNotFound);
  									}
  								} // end datafields check
  							}
  							// View and form control failures for the step are merged into one
  							// invalidBindings list.
  							if (!string.IsNullOrEmpty(notFoundControlExp))
  							{
  								if (notFoundControlExp.LastIndexOf(',') == notFoundControlExp.Length - 1)
  								{ // remove the last ,
  									notFoundControlExp = notFoundControlExp.Substring(0, notFoundControlExp.Length - 1);
  								}
  								XElement controlNotFound = new XElement("Form");
  								controlNotFound.Add(new XAttribute("activity", processActivity + Resources.Step));
  								controlNotFound.Add(new XAttribute("invalidBindings", notFoundControlExp));
  								OutputXml.Add(controlNotFound);
  							}
  						}//end controls check
  					}

  					// One summary entry per step with any failure: a missing form reports only the
  					// form; otherwise each failed rule, call rule, control rule or parameter check
  					// adds its own attribute. Binding problems were reported as separate entries
  					// above.
  					filterParamExist = (missingParams.Length == 0);
  					if (!(formExists == true && ruleExists == true && callARuleExists == true && controlRuleExists == true && filterParamExist == true))
  					{
  						XElement exceptionNode = new XElement("Form");
  						exceptionNode.Add(new XAttribute("activity", processActivity + Resources.Step));

  						if (formExists == false)
  							exceptionNode.Add(new XAttribute("form", formName));
  						else
  						{
  							if (ruleExists == false)
  								exceptionNode.Add(new XAttribute("formRule", formRule));
  							if (callARuleExists == false)
  								exceptionNode.Add(new XAttribute("callARule", callARule));
  							if (controlRuleExists == false)
  								exceptionNode.Add(new XAttribute("controlRule", controlRule));
  							if (filterParamExist == false)
  								exceptionNode.Add(new XAttribute("params", missingParams));
  						}

  						OutputXml.Add(exceptionNode);
  					}
  				}
  				#endregion //End Step Forms Validation
  				return OutputXml;
  			} // top most try
  			catch (Exception ex)
  			{
  				bool isCheckedInError = false;
  				// The check-in case is recognised by comparing the start of the message, ignoring
  				// case, with the CheckinForm resource text up to its first period, formatted with
  				// an empty argument.
  				isCheckedInError = (ex.Message.StartsWith(String.Format(Resources.CheckinForm.Substring(0, Resources.CheckinForm.IndexOf('.')), string.Empty), StringComparison.OrdinalIgnoreCase));
  				XElement errorElement = new XElement("Error", ex.Message);
  				errorElement.Add(new XAttribute("checkInError", isCheckedInError));
  				return errorElement;
  			}
  		}

  		/// <summary>
  		/// Make sure that the selected category id exists
  		/// </summary>
  		/// <param name="CategoryId"></param>
  		/// <param name="ConnectionString"></param>
  		/// <returns></returns>
  		protected bool CategoryExists(int CategoryId, string ConnectionString)
  		{
  			// True when the category manager resolves the id; the connection is opened before the
  			// try and closed in finally, also when the lookup throws.
  			CategoryServer catServer = new CategoryServer();
        catServer.CreateConnection();
  			catServer.Connection.Open(ConnectionString);

  			try
  			{
  				return catServer.GetCategoryManager(1, true).Categories.GetCategoryById(CategoryId) != null;
  			}
  			finally
  			{
  				if (catServer.Connection.IsConnected)
  				{
  					catServer.Connection.Close();
  					catServer.Connection.Dispose();
  					catServer.Connection = null;
  				}
  			}
  		}

  		/// <summary>
  		/// Helper function to determine if a selected rule guid 
  		/// </summary>
  		/// <param name="SelectedRuleGuid"></param>
  		/// <returns></returns>
  		protected bool RuleExists(Guid FormId, string FormName, string StateId, string StateName, string ConnectionString, Guid SelectedRuleGuid, string SelectedRuleName)
  		{
  			// Looks for the rule in the state named by StateId and StateName, falling back to the
  			// base state when no id is given or no state matches. A rule exists when an event's
  			// DefinitionGuid equals SelectedRuleGuid, its RuleName property equals
  			// SelectedRuleName (case-sensitive), or its friendly name equals SelectedRuleName
  			// ignoring case.
  			SourceCode.Forms.Authoring.Eventing.State state = null;

  			if (!string.IsNullOrEmpty(StateId))
  			{
  				state = GetState(FormId, FormName, new Guid(StateId), StateName, ConnectionString);
  			}

  			if (state == null)
  			{
  				state = GetBaseState(FormId, FormName, ConnectionString);
  			}

  			SourceCode.Forms.Utilities.RuleHelper helper = new SourceCode.Forms.Utilities.RuleHelper(ConnectionString);
  			bool exists = false;

  			foreach (Event item in state.Events)
  			{
  				// The break inside the property loop leaves only that loop; this test ends the
  				// event scan on the next iteration.
  				if (exists) break;
  				if (item.DefinitionGuid == SelectedRuleGuid)
  				{
  					exists = true;
  					break;
  				}

  				foreach (Property property in item.Properties)
  				{
  					if (property.Name == "RuleName" && property.Value == SelectedRuleName)
  					{
  						exists = true;
  						break;
  					}
  				}
  				string FriendlyName = helper.GetEventFriendlyName(item, false);
  				if (!string.IsNullOrEmpty(FriendlyName) && string.Equals(SelectedRuleName, FriendlyName, StringComparison.OrdinalIgnoreCase))
  				{
  					exists = true;
  				}
  			}

  			return exists;
  		}

  		/// <summary>
  		/// Given an XML input element, determine if a control exists on the passed in form
  		/// </summary>
  		/// <param name="FormId"></param>
  		/// <param name="ConnectionString"></param>
  		/// <param name="controlNode"></param>
  		/// <param name="controlType"></param>
  		/// <returns></returns>
  		private bool DoesControlExist(Guid FormId, string ConnectionString, XElement controlNode, string controlType)
  		{
  			// Decides whether the item described by controlNode still exists on the form. The
  			// form's controls, control sources and sources are loaded once through FormsHelper,
  			// and a missing form returns false. "datafield" and "folio" inspect the expression in
  			// Value, "controls" looks for a view control by name and view instance, "formcontrols"
  			// for a form-level control by name and Guid, and "fields" is accepted as it is. Any
  			// other type returns false.
  			bool exists = false;
  			Utilities.ItemCollection tempFormDataSet;

  			FormsHelper helper = null;
  			if (FormExists(FormId, ConnectionString))
  			{
  				helper = new FormsHelper(ConnectionString);
  				tempFormDataSet = helper.GetItems(Utilities.TargetType.Form, FormId, Utilities.ResultTypes.ControlList | Utilities.ResultTypes.ControlSources | Utilities.ResultTypes.Sources);
  			}
  			else
  			{
  				return false;
  			}

  			switch (controlType.ToLower())
  			{
  				case "folio":
  				case "datafield":
  					// for expressions check if the fields it mentions exist?
  					string valueString = controlNode.Element("Value").Value;
  					// A Value that is empty or does not start with '<' is a literal and counts as
  					// existing; an expression without ExpressionField children counts as existing
  					// too.
  					if (!string.IsNullOrEmpty(valueString) && valueString.StartsWith("<"))
  					{
  						XDocument valueDoc = XDocument.Parse(valueString);
  						// controls that are from a view are not treated as fields
  						// check if there is any view controls being passed, if there is we need to go through their values and
  						// ensure other things exist as well
  						if (valueDoc.XPathSelectElement("Expression/ExpressionField") != null)
  						{
  							int numberOfChecks = 0;
  							foreach (XElement valueNode in valueDoc.Element("Expression").Elements())
  							{
  								// controlType is reused to hold each child element's lower-cased
  								// name; only ExpressionField children are checked.
  								controlType = valueNode.Name.ToString().ToLowerInvariant();
  								if (controlType == "expressionfield")
  								{
  									// The template is split on '~' and its fifth segment on '|';
  									// from that, index 0 is the context type, 3 the view id, 4 the
  									// control id and 5 the control name. A template with fewer
  									// segments throws IndexOutOfRangeException, which
  									// ValidateProcessXml turns into an Error element.
  									string[] templateData = valueNode.Element("Template").Value.Split('~')[4].Split('|');
  									string controlContextType = templateData[0];
  									string viewId = templateData[3];
  									string controlId = templateData[4];
  									string controlName = templateData[5];
  									string controlDataType = templateData[6];
  									string fieldDataType = templateData[7];

  									// A control with no view id is searched among form-level
  									// controls, one with a view id among the controls of the
  									// form's views. Name and Guid must both match, ignoring case,
  									// and each match adds one to numberOfChecks.
  									if (controlContextType.ToLower() == "control")
  									{
  										if (string.IsNullOrEmpty(viewId))
  										{
  											foreach (var currentViewNode in XElement.Parse(tempFormDataSet.ToXml()).Elements())
  											{
  												foreach (var childNode in currentViewNode.Element("Items").Elements())
  												{
  													if (childNode.Attribute("ItemType") != null && childNode.Attribute("ItemType").Value.ToLowerInvariant() == "control")
  													{
  														if (childNode.Element("Name") != null && childNode.Attribute("Guid") != null)
  														{
  															if (string.Compare(childNode.Element("Name").Value, controlName, StringComparison.CurrentCultureIgnoreCase) == 0 &&
  																string.Compare(childNode.Attribute("Guid").Value, controlId, StringComparison.CurrentCultureIgnoreCase) == 0)
  															{
  																numberOfChecks++;
  																break;
  															}
  														}
  													}
  												}
  												if (exists)
  												{
  													break;
  												}
  											}
  										}
  										else
  										{
  											foreach (var currentViewNode in XElement.Parse(tempFormDataSet.ToXml()).Element("Item").Element("Items").Elements())
  											{
  												if (currentViewNode.Attribute("ItemType") != null && currentViewNode.Attribute("ItemType").Value == "View")
  												{
  													foreach (var childNode in currentViewNode.Element("Items").Elements())
  													{
  														if (childNode.Element("Name") != null && childNode.Attribute("Guid") != null)
  														{
  															if (string.Compare(childNode.Element("Name").Value, controlName, StringComparison.CurrentCultureIgnoreCase) == 0 &&
  																string.Compare(childNode.Attribute("Guid").Value, controlId, StringComparison.CurrentCultureIgnoreCase) == 0)
  															{
  																numberOfChecks++;
  																break;
  															}
  														}
  													}
  													if (exists)
  													{
  														break;
  													}
  												}
  											}
  										}
  									}
  									else if (controlContextType.ToLower() == "viewfield")
  									{
  										// A view field sets exists from the view's SmartObject
  										// source fields.
  										exists = this.DoesViewSourceFieldExist(viewId, controlId, ConnectionString);
  									}
  									else if (string.Equals(controlContextType, "param", StringComparison.OrdinalIgnoreCase))
  									{
  										// A form parameter reference returns at once with whether
  										// a parameter named like the control id exists, so later
  										// expression fields are not checked.
  										var tempFormParameterDataSet = helper.GetItems(Utilities.TargetType.Form, FormId, Utilities.ResultTypes.ParameterList);
  										if (tempFormParameterDataSet.Count > 0 && tempFormParameterDataSet[0].Items.Count > 0)
  										{
  											return tempFormParameterDataSet[0].Items.FirstOrDefault(x => string.Equals(x.Name, controlId, StringComparison.OrdinalIgnoreCase)) !=
  												null;
  										}
  										else
  										{
  											return false;
  										}
  									}
  									else
  									{
  										// Other context types are accepted immediately.
  										return true;
  									}
  								}
  							}

  							// Example: an expression with three control fields, all found, gives
  							// numberOfChecks 3 and returns true; finding two of three gives false
  							// unless a view field set exists.
  							if (valueDoc.XPathSelectElements("Expression/ExpressionField").Count() == numberOfChecks || exists)
  							{
  								return true;
  							}
  						}
  						else
  						{
  							return true;
  						}
  					}
  					else
  					{
  						exists = true;
  					}
  					break;
  				case "controls":
  					exists = false;
  					foreach (var currentNode in XElement.Parse(tempFormDataSet.ToXml()).Elements())
  					{
  						foreach (var viewChildNode in currentNode.Element("Items").Elements())
  						{
  							if (viewChildNode.Attribute("ItemType") != null && viewChildNode.Attribute("ItemType").Value == "View")
  							{
  								foreach (var controlNodeInView in viewChildNode.Element("Items").Elements())
  								{
  									// View controls match when their name equals the node's Name
  									// and the view's InstanceID equals the node's
  									// SourceInstanceID, both ignoring case; nodes lacking these
  									// elements do not match.
  									if (controlNodeInView.Element("Name") != null && viewChildNode.Element("InstanceID") != null
  										&& controlNode.Element("Name") != null && controlNode.Element("SourceInstanceID") != null)
  									{
  										if (string.Compare(controlNodeInView.Element("Name").Value, controlNode.Element("Name").Value, StringComparison.CurrentCultureIgnoreCase) == 0 &&
  											string.Compare(viewChildNode.Element("InstanceID").Value, controlNode.Element("SourceInstanceID").Value, StringComparison.CurrentCultureIgnoreCase) == 0)
  										{
  											exists = true;
  											break;
  										}
  									}
  								}
  								if (exists)
  								{
  									break;
  								}
  							}
  						}
  						if (exists)
  						{
  							break;
  						}
  					}
  					break;
  				case "formcontrols":
  					exists = false;
  					foreach (var currentNode in XElement.Parse(tempFormDataSet.ToXml()).Elements())
  					{
  						foreach (var childNode in currentNode.Element("Items").Elements())
  						{
  							if (childNode.Attribute("ItemType") != null && childNode.Attribute("ItemType").Value.ToLowerInvariant() == "control")
  							{
  								// Form-level controls match on name and on control Guid against
  								// SourceID, both ignoring case.
  								if (childNode.Element("Name") != null && childNode.Attribute("Guid") != null
  									&& controlNode.Element("Name") != null && controlNode.Element("SourceID") != null)
  								{
  									if (string.Compare(childNode.Element("Name").Value, controlNode.Element("Name").Value, StringComparison.CurrentCultureIgnoreCase) == 0 &&
  										string.Compare(childNode.Attribute("Guid").Value, controlNode.Element("SourceID").Value, StringComparison.CurrentCultureIgnoreCase) == 0)
  									{
  										exists = true;
  										break;
  									}
  								}
  								if (exists)
  								{
  									break;
  								}
  							}
  						}
  						if (exists)
  						{
  							break;
  						}
  					}
  					break;
  				//for steps we are already checking to see if the datafields and ui controls on the views exist
  				case "fields":
  					// Step field bindings are covered by the data field and control checks, so
  					// they are accepted here.
  					exists = true;
  					break;
  			}
  			return exists;
  		}
      
  		/// <summary>
  		/// True when a SmartObject source of the view has a field whose Guid equals fieldId;
  		/// malformed Guid text throws FormatException.
  		/// </summary>
  		public bool DoesViewSourceFieldExist(string viewGuid, string fieldId, string SmartObjectServer)
  		{
  			using (FormsManager formsManager = new FormsManager(SmartObjectServer))
  			{
  				using (View currentView = new View(formsManager.GetViewDefinition(new Guid(viewGuid))))
  				{
  					foreach (Source source in currentView.Sources)
  					{
  						if (source.SourceType == ViewSourceType.SmartObject)
  						{
  							foreach (Field field in source.Fields)
  							{
  								Guid fieldGUID = field.Guid;
  								if (fieldGUID.Equals(new Guid(fieldId)))
  								{
  									return true;
  								}
  							}
  						}
  					}
  				}
  			}
  			return false;
  		}

  		/// <summary>
  		/// Returns a readable name for a failed item. For the first ExpressionField in Value it
  		/// gives the control name from the template when the template's fifth '~' segment has
  		/// several '|' parts, or TemplateName when that segment is a single part or the second
  		/// segment is "datafieldcontext". Value must parse as XML with an Expression root; with no
  		/// ExpressionField, the last child's lower-cased element name comes back.
  		/// </summary>
  		private string ControlOrFieldName(XElement expressionNode)
  		{
  			string controlType = string.Empty;
  			XDocument valueDoc = XDocument.Parse(expressionNode.Element("Value").Value);
  			bool foundField = false;
  			foreach (XElement item in valueDoc.Element("Expression").Elements())
  			{
  				controlType = item.Name.ToString().ToLowerInvariant();
  				if (controlType == "expressionfield")
  				{
  					string valueTemplate = item.Element("Template").Value;
  					string[] templateData = valueTemplate.Split('~')[4].Split('|');
  					if (templateData.Length > 1)
  					{
  						if (valueTemplate.Split('~')[1].ToString().ToLowerInvariant() == "datafieldcontext")
  						{
  							controlType = item.Element("TemplateName").Value;
  						}
  						else
  						{
  							controlType = templateData[5];
  						}
  					}
  					else
  					{
  						controlType = item.Element("TemplateName").Value;
  					}
  					foundField = true;
  				}
  				if (foundField)
  				{
  					break;
  				}
  			}

  			return controlType;
  		}
      #endregion
  		// Returns an image from the control type based on it's type
      internal string GetTypedControlImage(string controlType)
      {
        // Maps a control type name, case ignored, to an icon path under "Forms/"; unknown types
        // get the textbox icon, and some types share an icon, such as file and filepostback or
        // textarea and textbox.
        string retVal = "Forms/";
        switch (controlType.ToLower())
        {
          case "label":
            retVal += "Label16_02.png";
            break;
          case "picture":
            retVal += "Picture16_02.png";
            break;
          case "calendar":
            retVal += "Calendar16.png";
            break;
          case "checkbox":
            retVal += "CheckBoxControl16.png";
            break;
          case "multiselectcheckbox":
            retVal += "MultiSelectCheckBoxes16.png";
            break;
          case "datalabel":
            retVal += "DataLabel16.png";
            break;
          case "dropdown":
            retVal += "DropdownList16.png";
            break;
          case "hyperlink":
            retVal += "Hyperlink.png";
            break;
          case "listdisplay":
            retVal += "ListDisplay16.png";
            break;
          case "lookup":
            retVal += "Lookup16.png";
            break;
          case "radiobuttonlist":
            retVal += "RadioButtonList16.png";
            break;
          case "rating":
            retVal += "Rating16.png";
            break;
          case "slider":
            retVal += "SliderControl16.png";
            break;
          case "textarea":
            retVal += "TextBoxControl16.png";
            break;
          case "textbox":
            retVal += "TextBoxControl16.png";
            break;
          case "tree":
            retVal += "Tree16.png";
            break;
          // declaritive controls
          case "file":
            retVal += "File16.png";
            break;
          case "filepostback":
            retVal += "File16.png";
            break;
          case "imagepostback":
            retVal += "Picture16_02.png";
            break;
          case "image":
            retVal += "Picture16_02.png";
            break;
          case "table":
            retVal += "TableControl16.png";
            break;
          case "autocomplete":
            retVal += "Autocomplete16.png";
            break;
          case "currency":
            retVal += "Currency16.png";
            break;
          case "choice":
            retVal += "ChoiceControl16.png";
            break;
          case "listbox":
            retVal += "ListboxControl16.png";
            break;
          case "multiselect":
            retVal += "MultiSelectControl16.png";
            break;
          case "picker":
            retVal += "Picker16.png";
            break;
          case "serializationgrid":
            retVal += "Grid16.png";
            break;
          case "sharepointhyperlink":
            retVal += "SharePointHyperlink16.png";
            break;
          case "comments":
            retVal += "CommentsControl16.png";
            break;
          case "attachments":
            retVal += "AttachmentControl16.png";
            break;
          case "htmleditor":
            retVal += "RichTextArea16.png";
            break;
          case "activityinstances":
            retVal += "ActivityInstancesIcon.png";
            break;
          case "activityinstancesgrid":
            retVal += "ActivityInstancesGrid.png";
            break;
          case "userperformance":
            retVal += "UserPerformanceIcon.png";
            break;
          case "userperformancegrid":
            retVal += "UserPerformanceGrid.png";
            break;
          case "workflowinstances":
            retVal += "WorkflowInstancesIcon.png";
            break;
          case "workflowinstancesgrid":
            retVal += "WorkflowInstancesGridIcon.png";
            break;
          case "workflowdatagrid":
            retVal += "WorkflowDataGrid16.png";
            break;
          case "workflowreferences":
            retVal += "WorkflowReferencesGrid16.png";
            break;
          case "reportheader":
            retVal += "ReportHeader.png";
            break;
          case "workflowtime":
            retVal += "WorkflowTime.png";
            break;
          case "worklist":
            retVal += "WorkListControl.png";
            break;
          default:
            retVal += "TextBoxControl16.png";
            break;
        }
        return retVal;
      }

  		// Returns an image from the field type type based on it's type
  		internal string GetTypedImage(string fieldDataType)
  		{
  			// Maps a field data type name, case ignored, to an icon path under "Forms/"; unknown
  			// types get the text icon.
  			string retval = "Forms/";
  			switch (fieldDataType.ToLower())
  			{
  				case "number":
  					retval += "Number16.png";
  					break;
  				case "datetime":
  					retval += "DateTime16.png";
  					break;
  				case "date":
  					retval += "Date16.png";
  					break;
  				case "time":
  					retval += "Time16.png";
  					break;
  				case "file":
  					retval += "File16.png";
  					break;
  				case "guid":
  					retval += "Guid16.png";
  					break;
  				case "hyperlink":
  					retval += "Hyperlink16.png";
  					break;
  				case "image":
  					retval += "InsertImage16.png";
  					break;
  				case "memo":
  					retval += "Memo16.png";
  					break;
  				case "multivalue":
  					retval += "MultiValue16.png";
  					break;
  				case "yesno":
  					retval += "Boolean16.png";
  					break;
  				case "text":
  					retval += "Text16.png";
  					break;
  				case "autonumber":
  					retval += "AutoNumber16.png";
  					break;
  				case "auto-guid":
  					retval += "AutoGuid16.png";
  					break;
  				default: // default is always text
  					retval += "Text16.png";
  					break;
  			}
  			return retval;
  		}

  		// Converts return SmartObject return properties into types that the editor can use
  		internal string GetDotNetType(string SOType)
  		{
  			// Maps a SmartObject property type name, case ignored, to the .NET type name the
  			// editor uses: Number and AutoNumber become Int64, Date and DateTime become DateTime,
  			// Time TimeSpan, YesNo Boolean, Decimal Decimal, and everything else, unknown names
  			// included, System.String.
  			string retval = "System.String";
  			switch (SOType.ToLower())
  			{
  				case "text":
  					retval = "System.String";
  					break;
  				case "number":
  					retval = "System.Int64";
  					break;
  				case "autonumber":
  					retval = "System.Int64";
  					break;
  				case "autoguid":
  					retval = "System.String";
  					break;
  				case "guid":
  					retval = "System.String";
  					break;
  				case "decimal":
  					retval = "System.Decimal";
  					break;
  				case "memo":
  					retval = "System.String";
  					break;
  				case "datetime":
  				case "date":
  					retval = "System.DateTime";
  					break;
  				case "time":
  					retval = "System.TimeSpan";
  					break;
  				case "hyperlink":
  					retval = "System.String";
  					break;
  				case "file":
  					retval = "System.String";
  					break;
  				case "image":
  					retval = "System.String";
  					break;
  				case "multivalue":
  					retval = "System.String";
  					break;
  				case "yesno":
  					retval = "System.Boolean";
  					break;
  			}
  			return retval;
  		}

      /// <summary>
      /// On forms whose SPFormType is "Display" (case ignored) the default moves to the close rule.
      /// A current default whose Name contains "start workflow button" keeps its mark and nothing
      /// else changes; otherwise the mark is removed and the rule whose DisplayName contains "Close
      /// Button" (case-sensitive) becomes the default. With no such rule, no default remains, and
      /// SingleOrDefault throws InvalidOperationException if two rules match.
      /// </summary>
      private void MakeCloseRuleDefaultOnDisplayForm(bool k2FormGeneration, SourceCode.Forms.Authoring.Form form, XElement elOrderedRules)
      {
        if (k2FormGeneration && string.Equals(form.Properties["SPFormType"], "Display", StringComparison.OrdinalIgnoreCase))
        {
          // The XPath matches because XAttribute writes the bool true as "true".
          XElement currentDefaultRule = elOrderedRules.XPathSelectElement("Rule[@default='true']");
          if (currentDefaultRule != null)
          {
            // a start workflow button stays the default rule
            if (currentDefaultRule.Element("Name") != null && currentDefaultRule.Element("Name").Value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("start workflow button"))
            {
              return;
            }
            currentDefaultRule.Attribute("default").Remove();
          }
          if (elOrderedRules.Elements().Any())
          {
            XElement closeRule = elOrderedRules.Elements().SingleOrDefault(x => x.Element("DisplayName").Value.Contains("Close Button"));
            if (closeRule != null)
            {
              closeRule.Add(new XAttribute("default", true));
            }
          }
        }
      }

  		#region Class EventComparer
  		/// <summary>
  		/// Orders events by their RuleName property with string.CompareTo, which is
  		/// culture-sensitive; events without a RuleName compare as the empty string and sort first.
  		/// Used through Events.Sort to fix which rule counts as first when a default or a matching
  		/// action is picked.
  		/// </summary>
  		class EventComparer : IComparer
  		{
  			#region IComparer Members

  			public int Compare(object x, object y)
  			{
  				string xvalue = (((Event)x).Properties["RuleName"] != null) ? ((Event)x).Properties["RuleName"] : "";
  				string yvalue = (((Event)y).Properties["RuleName"] != null) ? ((Event)y).Properties["RuleName"] : "";
  				return xvalue.CompareTo(yvalue);
  			}

  			#endregion
  		}
  		#endregion
  	}
  }
