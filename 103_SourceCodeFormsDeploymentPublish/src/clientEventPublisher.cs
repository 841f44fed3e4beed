/*
 * Publishes workflow client-event logic into a form state. GetResources first clears every setting
 * and then reads the rule, handler, condition and action GUIDs, the XML mappings and the flags
 * from the deployment resources. SelectRules finds the load and submit rules among the state's
 * events and collects existing worklist actions. SelectActions then finds or creates the
 * condition, handler and workflow actions for the activity, using a workflow strip path or a
 * control path. UpdateMappings, PositionActions and ApplyOverrides then work on the objects chosen
 * earlier. All steps share the instance properties and the two worklist collections, so
 * GetResources has to run before SelectRules, and SelectRules before SelectActions, because
 * LoadRule and SubmitRule are dereferenced without null checks.
 */
namespace SourceCode.Forms.Deployment.Publish
{
  using System;
  using System.Collections.Generic;
  using SourceCode.Forms.Authoring;
  using SourceCode.Forms.Authoring.Eventing;
  using SourceCode.Forms.Authoring.Filters;
  using SourceCode.Framework;
  using Action = SourceCode.Forms.Authoring.Eventing.Action;

  /// <summary>
  /// Process Event Deployment Logic Publisher
  /// </summary>
  public sealed class ClientEventPublisher : FormsPublisher
  {
    /// <summary>
    /// Events named "WorkflowSubmit" found by SelectRules when it is not only validating.
    /// GetResources replaces the list with an empty one. In strip mode the first entry becomes the
    /// submit rule and the rest are removed from the state.
    /// </summary>
    List<SourceCode.Forms.Authoring.Eventing.Event> _worklistSubmitEvents;
    /// <summary>
    /// Maps an ActivityFullName property value to the first LoadProcess workflow action that
    /// carries it. CollectWorklistActions fills it, and SelectLoadAction reads it as a fallback in
    /// move mode. A repeated activity name keeps the first action, because ContainsKey is checked
    /// before Add.
    /// </summary>
    Dictionary<string, Action> _worklistActions;
    /// <summary>
    /// Backing field for LoadAction; reset to null by InitializeProperties and assigned by
    /// SelectLoadAction.
    /// </summary>
    private Action _loadAction;
    const string StartWorkflowMethodName = "StartProcess";
    /// <summary>
    /// Method name that marks a workflow action as the process-loading action. It is the default
    /// actionMethod for the condition and action lookups, and CollectWorklistActions compares the
    /// "Method" property against it.
    /// </summary>
    const string LoadProcessAction = "LoadProcess";
    /// <summary>
    /// Method name that marks a workflow action as the submit action. It is passed to the lookups
    /// and to CreateAction on both submit paths.
    /// </summary>
    const string SubmitProcessAction = "ActionProcess";

    #region Public Properties

    /// <summary>
    /// Definition GUID of the load rule event. In Pre_102 mode only this GUID is compared;
    /// otherwise the instance and subform GUIDs below must also match.
    /// </summary>
    internal Guid LoadRuleID { get; set; }
    internal Guid LoadRuleInstanceID { get; set; }
    internal Guid LoadRuleSubformID { get; set; }
    internal Guid LoadActionID { get; set; }
    internal Guid LoadConditionID { get; set; }
    /// <summary>
    /// Read from the "LoadItemOverrides" resource and handed to Extensions.ApplyOverrides together
    /// with LoadRule and LoadAction.
    /// </summary>
    internal string LoadOverridesXml { get; set; }
    internal Guid LoadHandlerID { get; set; }
    /// <summary>
    /// Read from the "PreviousHandlerID" resource. The handler with this GUID becomes
    /// LoadHandlerPrevious, which sets where the load handler is moved to in PositionActions.
    /// </summary>
    internal Guid LoadHandlerPreviousID { get; set; }
    internal Guid LoadPrecedingActionID { get; set; }
    internal Guid LoadFollowingActionID { get; set; }
    /// <summary>
    /// Read from the "LoadActionResults" resource and merged into LoadAction.Results in
    /// UpdateMappings.
    /// </summary>
    internal string LoadMappingsXml { get; set; }
    internal Guid LoadViewActionHandlerID { get; set; }
    internal Guid LoadViewActionPrecedingActionID { get; set; }
    internal Guid LoadViewActionFollowingActionID { get; set; }
    internal Guid LoadViewActionViewGuid { get; set; }
    internal string LoadViewActionViewMethod { get; set; }
    internal Guid LoadViewActionInstanceID { get; set; }
    internal string LoadViewActionParametersXml { get; set; }
    internal string LoadViewActionResultsXml { get; set; }
    internal Guid SubmitRuleID { get; set; }
    internal Guid SubmitRuleInstanceID { get; set; }
    internal Guid SubmitRuleSubformID { get; set; }
    internal Guid SubmitActionID { get; set; }
    /// <summary>
    /// Optional. When the "SubmitConditionID" resource is null it keeps the Guid.Empty set by
    /// InitializeProperties. The control path then creates its new condition with that empty GUID.
    /// </summary>
    internal Guid SubmitConditionID { get; set; }
    internal string SubmitOverridesXml { get; set; }
    internal Guid SubmitHandlerID { get; set; }
    /// <summary>
    /// Optional like SubmitConditionID. The handler with this GUID becomes SubmitHandlerPrevious,
    /// which the strip path also requires before it matches submit conditions inside the rule.
    /// </summary>
    internal Guid SubmitPreviousHandlerID { get; set; }
    internal Guid SubmitPrecedingActionID { get; set; }
    internal Guid SubmitFollowingActionID { get; set; }
    /// <summary>
    /// Read from the "SubmitActionParameters" resource and merged into SubmitAction.Parameters in
    /// UpdateMappings.
    /// </summary>
    internal string SubmitMappingsXml { get; set; }

    /// <summary>
    /// Resolved objects, as opposed to the GUIDs above. SelectRules and the Select methods fill
    /// them, and the positioning, mapping and override steps read them.
    /// </summary>
    internal Event LoadRule { get; set; }
    internal Handler LoadHandler { get; set; }
    internal Handler LoadHandlerPrevious { get; set; }
    internal Action LoadAction
    {
      get { return this._loadAction; }
      set { this._loadAction = value; }
    }
    internal Condition LoadCondition { get; set; }
    internal Action LoadPrecedingAction { get; set; }
    internal Action LoadFollowingAction { get; set; }
    internal Handler LoadViewActionHandler { get; set; }
    internal Action LoadViewAction { get; set; }
    internal Action LoadViewActionPrecedingAction { get; set; }
    internal Action LoadViewActionFollowingAction { get; set; }
    internal Event SubmitRule { get; set; }
    internal Handler SubmitHandler { get; set; }
    internal Handler SubmitHandlerPrevious { get; set; }
    internal Condition SubmitCondition { get; set; }
    internal Action SubmitAction { get; set; }
    internal Action SubmitPrecedingAction { get; set; }
    internal Action SubmitFollowingAction { get; set; }

    /// <summary>
    /// Non-empty means the strip path: SelectRules keeps or creates a WorkflowSubmit rule, and the
    /// load action gets a WorkflowStripLocation property. Only "top" and "bottom", in any case, are
    /// written to the action.
    /// </summary>
    internal string WorkflowStripLocation { get; set; }
    /// <summary>
    /// Takes priority over WorkflowNavigateUrl and WorkflowAfterSubmitID when SelectActions sets
    /// the strip properties on the load action.
    /// </summary>
    internal string WorkflowMessage { get; set; }
    internal Guid WorkflowAfterSubmitID { get; set; }
    internal Event WFAfterSubmitRule { get; set; }
    internal string WorkflowNavigateUrl { get; set; }
    /// <summary>
    /// Name of a form parameter. UpdateForm adds it if it is missing, and UpdateMappings wires it
    /// into the load and submit action parameters.
    /// </summary>
    internal string SerialNumberParameter { get; set; }
    /// <summary>
    /// Non-empty outside strip mode selects the control submit path. It makes SelectRules require a
    /// submit rule, and UpdateMappings adds the ActionName mapping.
    /// </summary>
    internal string OutcomesControlXml { get; set; }
    internal bool AllocateWorkflow { get; set; }
    /// <summary>
    /// Key that every lookup compares against: activity-context conditions, ActivityFullName on
    /// actions, and _worklistActions entries.
    /// </summary>
    internal string ActivityName { get; set; }
    internal string ActivityDisplayName { get; set; }
    /// <summary>
    /// When true, SelectLoadAction searches the whole form for the load condition and action by ID
    /// and ignores ID matches inside the load rule. The strip submit path also skips condition and
    /// action ID matches inside the submit rule.
    /// </summary>
    internal bool MoveAction { get; set; }

    #endregion Public Properties
    #region Public Methods

    /// <summary>
    /// Gets the resources.
    /// </summary>
    public override void GetResources()
    {
      // Clears all values first so nothing carries over from an earlier run. The optional
      // resources read further down can then leave their Guid.Empty or false defaults in place.
      this.InitializeProperties();
      base.GetResources();
      // These are direct unboxing casts, so each key has to yield a boxed Guid. A null result
      // would throw here, unlike the optional keys further down, which are checked for null first.
      this.LoadRuleID = (Guid)this.GetObjectResource("LoadRuleID");
      this.LoadRuleInstanceID = (Guid)this.GetObjectResource("LoadRuleInstanceID");
      this.LoadRuleSubformID = (Guid)this.GetObjectResource("LoadRuleSubformID");
      this.LoadActionID = (Guid)this.GetObjectResource("LoadActionID");
      this.LoadConditionID = (Guid)this.GetObjectResource("LoadConditionID");
      this.LoadOverridesXml = this.GetStringResource("LoadItemOverrides");
      this.LoadHandlerID = (Guid)this.GetObjectResource("LoadHandlerID");
      this.LoadHandlerPreviousID = (Guid)this.GetObjectResource("PreviousHandlerID");
      this.LoadPrecedingActionID = (Guid)this.GetObjectResource("LoadPrecedingActionID");
      this.LoadFollowingActionID = (Guid)this.GetObjectResource("LoadFollowingActionID");
      this.LoadMappingsXml = this.GetStringResource("LoadActionResults");
      this.LoadViewActionHandlerID = (Guid)this.GetObjectResource("LoadViewActionHandlerID");
      this.LoadViewActionPrecedingActionID = (Guid)this.GetObjectResource("LoadViewActionPrecedingActionID");
      this.LoadViewActionFollowingActionID = (Guid)this.GetObjectResource("LoadViewActionFollowingActionID");
      this.LoadViewActionViewGuid = (Guid)this.GetObjectResource("LoadViewActionViewGuid");
      this.LoadViewActionViewMethod = this.GetStringResource("LoadViewActionViewMethod");
      this.LoadViewActionInstanceID = (Guid)this.GetObjectResource("LoadViewActionInstanceID");
      this.LoadViewActionParametersXml = this.GetStringResource("LoadViewActionParameters");
      this.LoadViewActionResultsXml = this.GetStringResource("LoadViewActionResults");
      this.WorkflowStripLocation = this.GetStringResource("WorkflowStripLocation");
      this.WorkflowMessage = this.GetStringResource("WorkflowMessage");
      this.WorkflowAfterSubmitID = (Guid)this.GetObjectResource("WorkflowAfterSubmitID");
      this.WorkflowNavigateUrl = this.GetStringResource("WorkflowNavigateUrl");
      this.OutcomesControlXml = this.GetStringResource("OutcomesControl");
      this.SerialNumberParameter = this.GetStringResource("SerialNumberParameter");
      this.SubmitRuleID = (Guid)this.GetObjectResource("SubmitRuleID");
      this.SubmitRuleInstanceID = (Guid)this.GetObjectResource("SubmitRuleInstanceID");
      this.SubmitRuleSubformID = (Guid)this.GetObjectResource("SubmitRuleSubformID");

      this.SubmitActionID = (Guid)this.GetObjectResource("SubmitActionID");
      this.SubmitOverridesXml = this.GetStringResource("SubmitItemOverrides");
      this.SubmitHandlerID = (Guid)this.GetObjectResource("SubmitHandlerID");
      this.SubmitPrecedingActionID = (Guid)this.GetObjectResource("SubmitPrecedingActionID");
      this.SubmitMappingsXml = this.GetStringResource("SubmitActionParameters");

      // SubmitConditionID, SubmitPreviousHandlerID, AllocateWorkflow and MoveAction are optional.
      // A null resource keeps the reset value.
      object id = this.GetObjectResource("SubmitConditionID");
      if (id != null)
      {
        this.SubmitConditionID = (Guid)id;
      }

      object prevHandlerId = this.GetObjectResource("SubmitPreviousHandlerID");
      if (prevHandlerId != null)
      {
        this.SubmitPreviousHandlerID = (Guid)prevHandlerId;
      }

      this.ActivityName = this.GetStringResource("ActivityName");
      this.ActivityDisplayName = this.GetStringResource("ActivityDisplayName");

      object allocate = this.GetObjectResource("AllocateWorkflow");
      if (allocate != null)
      {
        this.AllocateWorkflow = (bool)allocate;
      }

      // Both collections are recreated here, so every run starts empty. SelectRules and
      // SelectLoadAction use them without null checks, so they rely on this method having run
      // first.
      _worklistSubmitEvents = new List<SourceCode.Forms.Authoring.Eventing.Event>();
      _worklistActions = new Dictionary<string, Action>();
      object move = this.GetObjectResource("MoveAction");
      if (move != null)
      {
        this.MoveAction = (bool)move;
      }
    }

    /// <summary>
    /// Puts every GUID back to Guid.Empty, every object and string to null, and both flags to
    /// false. GetResources reads the resources only after this has run.
    /// </summary>
    void InitializeProperties()
    {
      this.SubmitFollowingActionID = Guid.Empty;
      this.SubmitMappingsXml = null;
      this.LoadRule = null;
      this.LoadHandler = null;
      this.LoadHandlerPrevious = null;
      this.LoadAction = null;
      this.LoadCondition = null;
      this.LoadPrecedingAction = null;
      this.LoadFollowingAction = null;
      this.LoadViewActionHandler = null;
      this.LoadViewAction = null;
      this.LoadViewActionPrecedingAction = null;
      this.LoadViewActionFollowingAction = null;
      this.SubmitRule = null;
      this.SubmitHandler = null;
      this.SubmitHandlerPrevious = null;
      this.SubmitCondition = null;
      this.SubmitAction = null;
      this.SubmitPrecedingAction = null;
      this.SubmitFollowingAction = null;
      this.WFAfterSubmitRule = null;
      this.SubmitPreviousHandlerID = Guid.Empty;
      this.SubmitConditionID = Guid.Empty;
      this.LoadRuleID = Guid.Empty;
      this.LoadRuleInstanceID = Guid.Empty;
      this.LoadRuleSubformID = Guid.Empty;
      this.LoadActionID = Guid.Empty;
      this.LoadConditionID = Guid.Empty;
      this.LoadOverridesXml = null;
      this.LoadHandlerID = Guid.Empty;
      this.LoadHandlerPreviousID = Guid.Empty;
      this.LoadPrecedingActionID = Guid.Empty;
      this.LoadFollowingActionID = Guid.Empty;
      this.LoadMappingsXml = null;
      this.LoadViewActionHandlerID = Guid.Empty;
      this.LoadViewActionPrecedingActionID = Guid.Empty;
      this.LoadViewActionFollowingActionID = Guid.Empty;
      this.LoadViewActionViewGuid = Guid.Empty;
      this.LoadViewActionViewMethod = null;
      this.LoadViewActionInstanceID = Guid.Empty;
      this.LoadViewActionParametersXml = null;
      this.LoadViewActionResultsXml = null;
      this.SubmitRuleID = Guid.Empty;
      this.SubmitRuleInstanceID = Guid.Empty;
      this.SubmitRuleSubformID = Guid.Empty;
      this.SubmitActionID = Guid.Empty;
      this.SubmitConditionID = Guid.Empty;
      this.SubmitOverridesXml = null;
      this.SubmitHandlerID = Guid.Empty;
      this.SubmitPreviousHandlerID = Guid.Empty;
      this.SubmitPrecedingActionID = Guid.Empty;
      this.SubmitFollowingActionID = Guid.Empty;
      this.SubmitMappingsXml = null;
      this.LoadRule = null;
      this.LoadHandler = null;
      this.LoadHandlerPrevious = null;
      this.LoadAction = null;
      this.LoadCondition = null;
      this.LoadPrecedingAction = null;
      this.LoadFollowingAction = null;
      this.LoadViewActionHandler = null;
      this.LoadViewAction = null;
      this.LoadViewActionPrecedingAction = null;
      this.LoadViewActionFollowingAction = null;
      this.SubmitRule = null;
      this.SubmitHandler = null;
      this.SubmitHandlerPrevious = null;
      this.SubmitCondition = null;
      this.SubmitAction = null;
      this.SubmitPrecedingAction = null;
      this.SubmitFollowingAction = null;
      this.WorkflowStripLocation = null;
      this.WorkflowMessage = null;
      this.WFAfterSubmitRule = null;
      this.WorkflowNavigateUrl = null;
      this.SerialNumberParameter = null;
      this.OutcomesControlXml = null;
      this.ActivityName = null;
      this.ActivityDisplayName = null;
      this.AllocateWorkflow = false;
      this.MoveAction = false;
    }

    protected override void AppendMessage()
    {
      // Adds the conflict message, with the activity name filled into the resource format string.
      this.Message.AppendLine(string.Format(Properties.Resources.clientEvent_ConflictsFound, this.ActivityName));
    }

    /// <summary>
    /// Makes one pass over the state's events to pick the load, submit and after-submit rules.
    /// Unless it is only validating, it also gathers worklist actions and WorkflowSubmit events.
    /// Because assignment continues through the loop, a later matching event replaces an earlier
    /// one. It then applies the strip or control submit rules and returns the shared IsValid flag.
    /// This method only ever sets that flag to false.
    /// </summary>
    internal override bool SelectRules(bool onlyValidate)
    {
      foreach (Event evt in this.State.Events)
      {
        //Check pre 1.0.2 deployments for backward compatibility
        if (this.Version == WizardVersion.Pre_102)
        {
          // In Pre_102 mode only the definition GUID is compared, so any event with that
          // definition can become the load rule.
          if (evt.DefinitionGuid == this.LoadRuleID)
          {
            // Load Rule has been found
            this.LoadRule = evt;
          }
        }
        else
        {
          // From 1.0.2 on, the definition, instance and subform GUIDs must all match the resource
          // values.
          if (evt.DefinitionGuid == this.LoadRuleID &&
              evt.InstanceGuid == this.LoadRuleInstanceID &&
              evt.SubFormGuid == this.LoadRuleSubformID)
          {
            // Load Rule has been found
            this.LoadRule = evt;
          }
        }

        //Check pre 1.0.2 deployments for backward compatibility
        if (this.Version == WizardVersion.Pre_102)
        {
          if (evt.DefinitionGuid == this.SubmitRuleID)
          {
            // Submit Rule has been found
            this.SubmitRule = evt;
          }
        }
        else
        {
          if (evt.DefinitionGuid == this.SubmitRuleID &&
                    evt.InstanceGuid == this.SubmitRuleInstanceID &&
                    evt.SubFormGuid == this.SubmitRuleSubformID)
          {
            // Submit Rule has been found
            this.SubmitRule = evt;
          }
        }

        // When only validating, the worklist collections stay empty, so the strip path and the
        // move-mode worklist fallback never run.
        if (!onlyValidate)
        {
          // Get existing worklist actions
          this.CollectWorklistActions(evt);
          // Get worklist submit rules for workflow strip
          if (evt.Name == "WorkflowSubmit")
          {
            _worklistSubmitEvents.Add(evt);
          }
        }

        // The after-submit rule is matched by definition GUID alone, in both versions. Its
        // InstanceGuid is copied onto the load action later.
        if (evt.DefinitionGuid == this.WorkflowAfterSubmitID)
        {
          // WorkflowAfterSubmitRule has been found
          this.WFAfterSubmitRule = evt;
        }
      }

      if (!onlyValidate)
      {
        // Workflow action hosted in workflow strip
        if (!string.IsNullOrEmpty(this.WorkflowStripLocation))
        {
          // Old deployments can hold several WorkflowSubmit events. For example, with three of
          // them, entries 1 and 2 are removed from State.Events and entry 0 becomes the submit
          // rule. Removing is safe here because the loop walks the separate _worklistSubmitEvents
          // list.
          if (_worklistSubmitEvents.Count > 0)
          {
            // Get rid of multiple submit rules for old deployments
            for (int i = 1; i < _worklistSubmitEvents.Count; i++)
            {
              this.State.Events.Remove(_worklistSubmitEvents[i]);
            }

            this.SubmitRule = _worklistSubmitEvents[0];
          }
          else
          {
            // No WorkflowSubmit event exists yet, so one is built from the server definition's
            // GUID, name and display name and added to the state.
            this.SubmitRule = this.ServerDefinition.Guid.CreateWorkflowSubmit(this.ServerDefinition.Name, this.ServerDefinition.DisplayName);
            this.State.Events.Add(this.SubmitRule);
          }
        }
        else if (!string.IsNullOrEmpty(this.OutcomesControlXml) && this.SubmitRule == null)
        {
          // Control-based submit needs the configured submit rule. Without it the run is marked
          // invalid and a message is added.
          this.IsValid = false;
          this.Message.AppendLine(Properties.Resources.clientEvent_SelectedSubmitRuleNotFound);
        }
      }

      if (this.LoadRule == null)
      {
        // The load rule is required in every mode. Later steps dereference LoadRule, so this is
        // the main guard.
        this.IsValid = false;
        this.Message.AppendLine(Properties.Resources.clientEvent_SelectedLoadRuleNotFound);
      }

      return this.IsValid;
    }

    /// <summary>
    /// Check existing form actions for reusable action
    /// </summary>
    Action FindActionInForm(Guid loadActionID)
    {
      // Searches every state of the form, not only the current one, and returns the first action
      // whose DefinitionGuid matches. It returns null when State is null or nothing matches.
      Action result = null;

      if (this.State == null)
      {
        return null;
      }

      foreach (SourceCode.Forms.Authoring.Eventing.State state in this.State.Form.States)
      {
        foreach (Event evt in state.Events)
        {
          // Delegates to the recursive handler search, so actions nested inside folders are also
          // found.
          result = this.FindActionInHandlerCollection(evt.Handlers, loadActionID);

          if (result != null)
          {
            return result;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Walks each handler's actions in order and returns the first match by DefinitionGuid. For
    /// Folder actions it recurses into their handlers, so an action two folders deep is still
    /// found. The result is null when nothing matches.
    /// </summary>
    Action FindActionInHandlerCollection(HandlerCollection handlerCollection, Guid actionId)
    {
      Action found = null;
      foreach (Handler handler in handlerCollection)
      {
        foreach (Action action in handler.Actions)
        {
          if (action.DefinitionGuid == actionId)
          {
            found = action;
            return found;
          }

          // Only Folder actions are descended into. The folder itself is checked against actionId
          // first, so a folder with the sought GUID is returned directly.
          if (action.ActionType == ActionType.Folder)
          {
            found = this.FindActionInHandlerCollection(action.Handlers, actionId);
            if (found != null)
            {
              return found;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Check existing form condition for reusable condition
    /// </summary>
    Condition FindConditionInForm(Guid loadConditionID)
    {
      // Same form-wide scan as FindActionInForm, but for conditions. It returns null when State is
      // null.
      Condition result = null;

      if (this.State == null)
      {
        return null;
      }

      foreach (State state in this.State.Form.States)
      {
        foreach (Event ev in state.Events)
        {
          result = this.FindConditionInHandlerCollection(ev.Handlers, loadConditionID);

          if (result != null)
          {
            return result;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Checks the conditions of the top-level handlers only and does not descend into folder
    /// actions. The first DefinitionGuid match wins.
    /// </summary>
    Condition FindConditionInHandlerCollection(HandlerCollection handlerCollection, Guid conditionId)
    {
      foreach (Handler handler in handlerCollection)
      {
        foreach (Condition condition in handler.Conditions)
        {
          if (condition.DefinitionGuid == conditionId)
          {
            return condition;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Looks for an existing activity-context condition when the stored condition ID matches
    /// nothing. A handler qualifies only if it holds such a condition for ActivityName and also a
    /// workflow action with actionMethod for that activity. The condition of the first qualifying
    /// handler is returned; the action itself is not returned.
    /// </summary>
    Condition FindProcessConditionInForm(string actionMethod = LoadProcessAction)
    {
      Condition result = null;

      if (this.State == null)
      {
        return null;
      }

      foreach (State state in this.State.Form.States)
      {
        foreach (Event ev in state.Events)
        {
          foreach (Handler handler in ev.Handlers)
          {
            result = this.FindProcessConditionInHandler(handler);

            if (result != null)
            {
              Action action = this.FindActionInHandler(handler, actionMethod);

              if (action != null)
              {
                return result;
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Matches a condition that has an Equals expression whose left side is the event property
    /// CurrentWorkflowActivityName and whose right side is a constant equal to ActivityName,
    /// ignoring case. The condition's "Name" property must also be one of the two activity-context
    /// names. Every expression of every condition is tried, and the first hit is returned.
    /// </summary>
    Condition FindProcessConditionInHandler(Handler handler)
    {
      foreach (Condition condition in handler.Conditions)
      {
        foreach (LogicalExpression expression in condition.Expressions)
        {
          if (expression is Equals)
          {
            Equals equals = (Equals)expression;
            if (equals.Left is PropertyExpression)
            {
              PropertyExpression leftExpression = equals.Left as PropertyExpression;
              if (leftExpression.SourceType == PropertyExpressionSourceType._Event
                  && leftExpression.SourceID.Equals("CurrentWorkflowActivityName", StringComparison.InvariantCultureIgnoreCase))
              {
                if (equals.Right is PropertyExpression)
                {
                  PropertyExpression rightExpression = equals.Right as PropertyExpression;
                  if (rightExpression.SourceType == PropertyExpressionSourceType._ConstantValue
                        && rightExpression.SourceID.Equals(this.ActivityName, StringComparison.InvariantCultureIgnoreCase))
                  {
                    if (condition.Properties["Name"].Equals("IsCurrentActivityContextCondition", StringComparison.InvariantCultureIgnoreCase) ||
                        condition.Properties["Name"].Equals("FormIsCurrentActivityContextCondition", StringComparison.InvariantCultureIgnoreCase))
                    {
                      return condition;
                    }
                  }
                }
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Find action within Condition and return if already exist
    /// </summary>
    Action FindActionInHandler(Handler handler, string actionMethod = LoadProcessAction)
    {
      foreach (Action action in handler.Actions)
      {
        //for pre 1.0.5 form retrieve the activity name from action. This is to avoid duplicate actions after upgrade
        Property activityName = this.FindPropertyByName(action.Properties, "ActivityFullName");
        string activityNameLowerCase = string.Empty;
        if (activityName != null)
        {
          activityNameLowerCase = activityName.Value;
        }

        if (action.ActionType == ActionType.Workflow &&
            String.Equals(action.Method, actionMethod, StringComparison.OrdinalIgnoreCase) &&
            String.Equals(activityNameLowerCase, ActivityName, StringComparison.OrdinalIgnoreCase))
        {
          // Action exists already
          return action;
        }
      }

      return null;
    }

    /// <summary>
    /// Linear scan that returns the first property whose name matches exactly; string.Equals here
    /// is ordinal and case-sensitive. It returns null when none matches.
    /// </summary>
    Property FindPropertyByName(PropertyCollection propertyList, string propertyName)
    {
      foreach (Property prop in propertyList)
      {
        if (prop.Name.Equals(propertyName))
        {
          return prop;
        }
      }
      return null;
    }

    /// <summary>
    /// Selects the actions.
    /// </summary>
    /// <param name="onlyValidate">Whether to only validate.</param>
    /// <returns>False if inconsistancy has been detected.</returns>
    protected override bool SelectActions(bool onlyValidate)
    {
      //Load Actions
      this.IsValid = this.SelectLoadAction(onlyValidate);
      // An invalid load step ends the method before any view, strip or submit work is done.
      if (!this.IsValid)
      {
        return false;
      }

      //Load View Action
      if (this.LoadViewActionViewGuid != Guid.Empty && !onlyValidate)
      {
        if (this.LoadViewAction == null)
        {
          // A view GUID without a method name cannot produce a view action, so the run is marked
          // invalid.
          if (string.IsNullOrEmpty(this.LoadViewActionViewMethod))
          {
            this.IsValid = false;
            this.Message.AppendLine(Properties.Resources.clientEvent_LoadViewActionMethodNotSet);
            return false;
          }
          // Create a standard view action
          this.LoadViewAction = this.LoadViewActionViewGuid.CreateViewAction(this.LoadViewActionViewMethod, this.LoadViewActionInstanceID);
        }
        // Load view action preceding action defaults to the load action
        if (this.LoadViewActionPrecedingAction == null)
        {
          // set default
          this.LoadViewActionPrecedingAction = this.LoadAction;
        }
      }

      //Load Action Only
      if (this.LoadActionID != Guid.Empty)
      {
        // A load action ID was configured but none was found or created. This can only happen when
        // validating, since SelectLoadAction creates one otherwise.
        if (this.LoadAction == null)
        {
          this.IsValid = false;
          this.Message.AppendLine(string.Format(Properties.Resources.clientEvent_LoadProcessActionNotFound, this.ActivityName));
        }
        else if (!string.IsNullOrEmpty(this.WorkflowStripLocation))
        {
          if (!onlyValidate)
          {
            // Upper-casing makes "Top" and "top" equivalent. Any other value leaves the existing
            // WorkflowStripLocation property unchanged.
            switch (this.WorkflowStripLocation.ToUpper())
            {
              case "TOP":
                this.LoadAction.Properties["WorkflowStripLocation"] = "top";
                break;
              case "BOTTOM":
                this.LoadAction.Properties["WorkflowStripLocation"] = "bottom";
                break;
            }

            // Remove previous messages or webaddresses
            if (!string.IsNullOrEmpty(this.WorkflowMessage))
            {
              // Message, navigate URL and after-submit rule are alternatives, checked in that
              // order. Each branch sets its own property and then removes at most one stale kind.
              // It removes the after-submit IDs if present, otherwise the other of message and
              // URL.
              this.LoadAction.Properties["WFMessage"] = this.WorkflowMessage;
              if (this.LoadAction.Properties.Contains("WFAfterSubmitEventID"))
              {
                this.LoadAction.Properties.Remove("WFAfterSubmitEventID");
                if (this.LoadAction.Properties.Contains("WFAfterSubmitInstanceID"))
                {
                  this.LoadAction.Properties.Remove("WFAfterSubmitInstanceID");
                }
              }
              else if (this.LoadAction.Properties.Contains("WFNavigateURL"))
              {
                this.LoadAction.Properties.Remove("WFNavigateURL");
              }
            }
            else if (!string.IsNullOrEmpty(this.WorkflowNavigateUrl))
            {
              this.LoadAction.Properties["WFNavigateURL"] = this.WorkflowNavigateUrl;
              if (this.LoadAction.Properties.Contains("WFAfterSubmitEventID"))
              {
                this.LoadAction.Properties.Remove("WFAfterSubmitEventID");
                if (this.LoadAction.Properties.Contains("WFAfterSubmitInstanceID"))
                {
                  this.LoadAction.Properties.Remove("WFAfterSubmitInstanceID");
                }
              }
              else if (this.LoadAction.Properties.Contains("WFMessage"))
              {
                this.LoadAction.Properties.Remove("WFMessage");
              }
            }
            else if (this.WorkflowAfterSubmitID != Guid.Empty)
            {
              // Stores the after-submit rule's GUID as a string. The instance ID is added only
              // when SelectRules resolved that rule and it has a non-empty instance.
              this.LoadAction.Properties["WFAfterSubmitEventID"] = this.WorkflowAfterSubmitID.ToString();
              if (this.WFAfterSubmitRule != null &&
                  this.WFAfterSubmitRule.InstanceGuid != Guid.Empty)
              {
                this.LoadAction.Properties["WFAfterSubmitInstanceID"] = this.WFAfterSubmitRule.InstanceGuid.ToString();
              }
              if (this.LoadAction.Properties.Contains("WFNavigateURL"))
              {
                this.LoadAction.Properties.Remove("WFNavigateURL");
              }
              else if (this.LoadAction.Properties.Contains("WFMessage"))
              {
                this.LoadAction.Properties.Remove("WFMessage");
              }
            }

            // The strip path always builds or refreshes the submit action after the load action is
            // configured.
            this.SelectWorkflowStripSubmitAction();
          }
        }
        else
        {
          // Load action added to the form or control based process
          if (!onlyValidate)
          {
            // Outside the strip, the strip location is removed. At most one of the after-submit
            // IDs, navigate URL or message is removed, in that priority order.
            if (this.LoadAction.Properties.Contains("WorkflowStripLocation"))
            {
              this.LoadAction.Properties.Remove("WorkflowStripLocation");
            }

            if (this.LoadAction.Properties.Contains("WFAfterSubmitEventID"))
            {
              this.LoadAction.Properties.Remove("WFAfterSubmitEventID");
              if (this.LoadAction.Properties.Contains("WFAfterSubmitInstanceID"))
              {
                this.LoadAction.Properties.Remove("WFAfterSubmitInstanceID");
              }
            }
            else if (this.LoadAction.Properties.Contains("WFNavigateURL"))
            {
              this.LoadAction.Properties.Remove("WFNavigateURL");
            }
            else if (this.LoadAction.Properties.Contains("WFMessage"))
            {
              this.LoadAction.Properties.Remove("WFMessage");
            }

            if (!string.IsNullOrEmpty(this.OutcomesControlXml))
            {
              // Only a configured outcomes control gets a submit action on the control path.
              this.SelectControlSubmitAction();
            }
          }
        }
      }

      // The load-action-not-found case sets IsValid to false without returning early, so the flag
      // reaches the caller from here.
      return this.IsValid;
    }

    /// <summary>
    /// Selects the submit action.
    /// </summary>
    internal void SelectWorkflowStripSubmitAction()
    {
      // Resolves the strip submit action. First the stored condition is looked up across the form
      // and its handler is searched for the action by ID, then the whole form. Next the submit
      // rule's handlers are scanned, then the fallback lookups run. Whatever is still missing is
      // then created.
      Action submitAction = null;
      Condition submitCondition = null;

      // check for existing condition or action
      submitCondition = this.FindConditionInForm(this.SubmitConditionID);

      // The action search starts from the condition's handler, so a condition that is not attached
      // to a handler is ignored here.
      if (submitCondition != null && submitCondition.Handler != null)
      {
        this.SubmitCondition = submitCondition;

        // Search for the view action in selected condition
        foreach (Action findAction in submitCondition.Handler.Actions)
        {
          if (findAction.DefinitionGuid == this.SubmitActionID)
          {
            submitAction = findAction;
            break;
          }
        }

        // If not found, search the entire form.
        if (submitAction == null)
        {
          submitAction = this.FindActionInForm(this.SubmitActionID);
        }

        if (submitAction != null)
        {
          this.SubmitAction = submitAction;
        }
      }

      // SubmitRule is always set on this path, because SelectRules keeps or creates a
      // WorkflowSubmit rule whenever the strip is used and the run is not just validating.
      foreach (Handler handler in this.SubmitRule.Handlers)
      {
        if (handler.DefinitionGuid == this.SubmitHandlerID)
        {
          // SubmitHandler has been found
          this.SubmitHandler = handler;
        }

        if (handler.DefinitionGuid == this.SubmitPreviousHandlerID)
        {
          // SubmitHandler has been found
          this.SubmitHandlerPrevious = handler;
        }

        // Conditions are matched by ID only in handlers visited once SubmitHandlerPrevious is
        // found, and never in move mode. In move mode the form-wide result from above stands.
        if (this.SubmitHandlerPrevious != null && !this.MoveAction)
        {
          foreach (Condition condition in handler.Conditions)
          {
            if (condition.DefinitionGuid == this.SubmitConditionID)
            {
              // SubmitCondition has been found
              this.SubmitCondition = condition;
            }
          }
        }

        foreach (Action action in handler.Actions)
        {
          // In move mode an ID match inside the rule is not taken. Preceding actions are matched
          // in every mode.
          if ((!this.MoveAction && action.DefinitionGuid == this.SubmitActionID))
          {
            // SubmitAction has been found
            this.SubmitAction = action;
          }

          if (action.DefinitionGuid == this.SubmitPrecedingActionID)
          {
            // SubmitPrecedingAction has been found
            this.SubmitPrecedingAction = action;
          }
        }
      }

      bool createAction = false;
      bool createCondition = false;

      // Properly add the Condition for the action if missing when updating the old deployment
      if (this.SubmitCondition == null)
      {
        // Old deployments may lack the stored condition ID. In that case an activity-context
        // condition whose handler also holds an ActionProcess action for this activity is reused.
        this.SubmitCondition = this.FindProcessConditionInForm(SubmitProcessAction);
      }

      // Condition was found, the Action wasn't.
      if (this.SubmitCondition != null & this.SubmitAction == null)
      {
        // A reused condition is searched for an existing ActionProcess action, so that no
        // duplicate is created.
        this.SubmitAction = this.FindActionInHandler(this.SubmitCondition.Handler, SubmitProcessAction);
      }

      if (this.SubmitCondition == null)
      {
        // The new condition gets a fresh GUID here, whereas the control path gives it
        // SubmitConditionID.
        this.SubmitCondition = this.ActivityName.CreateCondition(this.ActivityDisplayName);
        this.SubmitCondition.DefinitionGuid = Guid.NewGuid();
        createCondition = true;
      }
      else
      {
        // Update existing Condition
        Equals equals = this.SubmitCondition.Expressions[0] as Equals;
        // Only the first expression is inspected. When its constant side still names this
        // activity, the display name is refreshed to the current ActivityDisplayName.
        if (equals != null)
        {
          PropertyExpression ex = equals.Right as PropertyExpression;
          if (ex != null && ex.SourceID == this.ActivityName)
          {
            // Force SourceDisplayName to be updated
            ex.SourceDisplayName = this.ActivityDisplayName;
          }
        }
      }

      if (this.SubmitAction == null)
      {
        // Same call as on the control path, but with true as the last argument where the control
        // path passes false.
        this.SubmitAction = Extensions.CreateAction(SubmitProcessAction, "ActivityFullName", this.ActivityName, this.ActivityName, this.ActivityDisplayName, this.SubmitActionID, null, true);
        createAction = true;

      }
      else
      {
        //Update existing Action
        this.SubmitAction.Properties.SetDisplayValue("ActivityFullName", this.ActivityDisplayName);
      }

      // Whatever the create flags are, a handler with a fresh GUID is made only when none was
      // matched by SubmitHandlerID.
      if (createAction && createCondition || this.SubmitHandler == null)
      {
        if (this.SubmitHandler == null)
        {
          this.SubmitHandler = Extensions.CreateHandler(Guid.NewGuid());
        }
      }

      // The handler is appended to the rule's handlers only when it is not in that collection
      // already.
      if (!this.SubmitRule.Handlers.Contains(this.SubmitHandler))
      {
        // Appends the handler at the end only if it is not already in the rule, so reruns do not
        // add it twice. PositionSubmitAction later moves it.
        this.SubmitRule.Handlers.Add(this.SubmitHandler);
      }
    }

    /// <summary>
    /// Add submit action for ClientEvent
    /// </summary>
    internal void SelectControlSubmitAction()
    {
      // Scans the configured submit rule's handlers by GUID. Conditions are matched in every
      // handler visited once SubmitHandler has been found, and actions are matched in all
      // handlers.
      foreach (Handler handler in this.SubmitRule.Handlers)
      {
        if (handler.DefinitionGuid == this.SubmitHandlerID)
        {
          // SubmitHandler has been found
          this.SubmitHandler = handler;
        }

        if (handler.DefinitionGuid == this.SubmitPreviousHandlerID)
        {
          // SubmitHandler has been found
          this.SubmitHandlerPrevious = handler;
        }
        if (this.SubmitHandler != null)
        {
          foreach (Condition condition in handler.Conditions)
          {
            if (condition.DefinitionGuid == this.SubmitConditionID)
            {
              // SubmitCondition has been found
              this.SubmitCondition = condition;
            }
          }
        }

        foreach (Action action in handler.Actions)
        {
          if (action.DefinitionGuid == this.SubmitActionID)
          {
            // SubmitAction has been found
            this.SubmitAction = action;
          }

          if (action.DefinitionGuid == this.SubmitPrecedingActionID)
          {
            // SubmitPrecedingAction has been found
            this.SubmitPrecedingAction = action;
          }
        }
      }

      bool createAction = false;
      bool createCondition = false;

      // No existing condition, so a new activity-context condition is created with
      // SubmitConditionID. That is Guid.Empty when the resource was absent.
      if (this.SubmitCondition == null)
      {
        this.SubmitCondition = this.ActivityName.CreateCondition(this.ActivityDisplayName);
        this.SubmitCondition.DefinitionGuid = this.SubmitConditionID;
        createCondition = true;
      }
      else
      {
        // Update existing Condition
        Equals equals = this.SubmitCondition.Expressions[0] as Equals;
        // Refreshes the display name on the first expression's constant when it names this
        // activity.
        if (equals != null)
        {
          PropertyExpression ex = equals.Right as PropertyExpression;
          if (ex != null && ex.SourceID == this.ActivityName)
          {
            // Force SourceDisplayName to be updated
            ex.SourceDisplayName = this.ActivityDisplayName;
          }
        }
      }

      if (this.SubmitAction == null)
      {
        this.SubmitAction = Extensions.CreateAction(SubmitProcessAction, "ActivityFullName", this.ActivityName, this.ActivityName, this.ActivityDisplayName, this.SubmitActionID, null, false);
        createAction = true;
      }
      else
      {
        //Update existing Action
        this.SubmitAction.Properties.SetDisplayValue("ActivityFullName", this.ActivityDisplayName);
      }

      // A handler is only created, using SubmitHandlerID and inserted first, when the condition
      // and action are both new and no handler matched.
      if (createAction && createCondition && this.SubmitHandler == null)
      {
        this.SubmitHandler = Extensions.CreateHandler(this.SubmitHandlerID);
        this.SubmitRule.Handlers.Insert(0, this.SubmitHandler);
      }
    }

    /// <summary>
    /// Adds the serial number parameter as empty Text before the base update, and only when a name
    /// is configured and the parameter is not present yet.
    /// </summary>
    protected override void UpdateForm()
    {
      // Add Serial Number parameter
      if (!string.IsNullOrEmpty(this.SerialNumberParameter) &&
          this.ServerDefinition.Parameters.Contains(this.SerialNumberParameter) == false)
      {
        ServerDefinition.Parameters.Add(this.SerialNumberParameter, ParameterDataType.Text, string.Empty);
      }

      base.UpdateForm();
    }

    /// <summary>
    /// Records the first LoadProcess workflow action per non-empty ActivityFullName value in the
    /// event's top-level handlers. The "Method" comparison uses ==, so it is ordinal and
    /// case-sensitive. Actions inside folders are not visited.
    /// </summary>
    void CollectWorklistActions(Event evt)
    {
      foreach (Handler h in evt.Handlers)
      {
        foreach (Action a in h.Actions)
        {
          Property pActivityFullName = null;
          //for pre 1.0.5 form retrieve the activity name from action. This is to avoid duplicate actions after upgrade
          pActivityFullName = this.FindPropertyByName(a.Properties, "ActivityFullName");
          if (a.ActionType == ActionType.Workflow && pActivityFullName != null &&
              !string.IsNullOrEmpty(pActivityFullName.Value) &&
              a.Properties["Method"] == LoadProcessAction &&
              !_worklistActions.ContainsKey(pActivityFullName.Value))
          {
            _worklistActions.Add(pActivityFullName.Value, a);
          }
        }
      }
    }

    /// <summary>
    /// Finds or creates the load condition, action and handler for the activity. The form-wide and
    /// worklist searches are used only in move mode. Nothing is created when only validating. It
    /// returns true on every path.
    /// </summary>
    internal bool SelectLoadAction(bool onlyValidate)
    {
      //LOAD ACTION
      Action loadAction = null;
      Condition loadCondition = null;

      // Move mode looks up the stored condition anywhere in the form and prefers the action with
      // the stored ID inside that condition's handler. Failing that, it looks for the action with
      // that ID anywhere in the form.
      if (this.MoveAction)
      {
        //check for existing condition or action
        loadCondition = this.FindConditionInForm(this.LoadConditionID);

        if (loadCondition != null && loadCondition.Handler != null)
        {
          this.LoadCondition = loadCondition;

          // Search for the view action in selected condition
          foreach (Action findAction in loadCondition.Handler.Actions)
          {
            if (findAction.DefinitionGuid == this.LoadActionID)
            {
              loadAction = findAction;
              break;
            }
          }


          // If not found, search the entire form.
          if (loadAction == null)
          {
            loadAction = this.FindActionInForm(this.LoadActionID);
          }

          if (loadAction != null)
          {
            this.LoadAction = loadAction;
          }
        }
      }

      // LoadRule is dereferenced here. SelectRules reports a missing load rule as invalid but does
      // not stop this method from being reached.
      foreach (Handler handler in this.LoadRule.Handlers)
      {
        if (handler.DefinitionGuid == this.LoadHandlerID)
        {
          // LoadHandler has been found
          this.LoadHandler = handler;
        }

        if (handler.DefinitionGuid == this.LoadHandlerPreviousID)
        {
          // LoadHandler has been found
          this.LoadHandlerPrevious = handler;
        }

        // Outside move mode, conditions are matched by ID in every handler visited once the load
        // handler has been found.
        if (this.LoadHandler != null && !this.MoveAction)
        {
          foreach (Condition condition in handler.Conditions)
          {
            if (condition.DefinitionGuid == this.LoadConditionID)
            {
              // LoadCondition has been found
              this.LoadCondition = condition;
            }
          }
        }

        foreach (Action action in handler.Actions)
        {
          if (!this.MoveAction && action.DefinitionGuid == this.LoadActionID)
          {
            // LoadAction has been found
            this.LoadAction = action;
          }

          // The preceding action is matched in every mode. PositionActions places the load action
          // right after it.
          if (action.DefinitionGuid == this.LoadPrecedingActionID)
          {
            // LoadPrecedingAction action has been found
            this.LoadPrecedingAction = action;
          }
        }
      }

      if (!onlyValidate)
      {
        bool createAction = false;
        bool createCondition = false;

        // Properly find the Condition for the action when updating the old deployment
        if (this.MoveAction && this.LoadCondition == null)
        {
          // In move mode an unmatched condition ID falls back to an activity-context condition
          // paired with a LoadProcess action for this activity.
          this.LoadCondition = this.FindProcessConditionInForm(LoadProcessAction);
        }

        if (this.LoadCondition == null)
        {
          // Create a Condition
          if (this.LoadCondition == null)
          {
            this.LoadCondition = this.ActivityName.CreateCondition(this.ActivityDisplayName);
          }

          // A new condition keeps the configured ID when there is one, so later runs can find it
          // again. Otherwise it gets a fresh GUID.
          if (this.LoadConditionID != Guid.Empty)
          {
            this.LoadCondition.DefinitionGuid = this.LoadConditionID;
          }
          else
          {
            this.LoadCondition.DefinitionGuid = Guid.NewGuid();
          }
          createCondition = true;
        }
        else
        {
          // Update existing Condition
          Equals equals = this.LoadCondition.Expressions[0] as Equals;
          if (equals != null)
          {
            PropertyExpression ex = equals.Right as PropertyExpression;
            if (ex != null && ex.SourceID == this.ActivityName)
            {
              // Force SourceDisplayName to be updated
              ex.SourceDisplayName = this.ActivityDisplayName;
            }
          }
        }

        // Move-mode fallback to the worklist action collected for the exact ActivityName. The
        // dictionary uses the default comparer, so the match is case-sensitive.
        if (this.MoveAction && this.LoadAction == null && _worklistActions.ContainsKey(this.ActivityName))
        {
          this.LoadAction = this._worklistActions[this.ActivityName];
        }

        // Only a condition that already existed is searched. A freshly created condition's handler
        // cannot yet hold the action.
        if (this.MoveAction && this.LoadAction == null && this.LoadCondition != null && !createCondition)
        {
          this.LoadAction = this.FindActionInHandler(this.LoadCondition.Handler, LoadProcessAction);
        }

        if (this.LoadAction == null)
        {
          // The new action carries AllocateWorkflow and the configured action ID. Existing actions
          // only get their ActivityFullName display value refreshed.
          this.LoadAction = Extensions.CreateAction(LoadProcessAction, "ActivityFullName", this.ActivityName, this.ActivityName, this.ActivityDisplayName, this.LoadActionID, this.AllocateWorkflow, false);
          createAction = true;

        }
        else
        {
          //Update existing Action
          this.LoadAction.Properties.SetDisplayValue("ActivityFullName", this.ActivityDisplayName);
        }

        // Move mode creates the load handler whenever none matched. Otherwise one is created only
        // if the condition and action are both new. In both cases the handler goes first in the
        // load rule.
        if (this.MoveAction)
        {
          if (this.LoadHandler == null)
          {
            this.LoadHandler = Extensions.CreateHandler(this.LoadHandlerID);
            this.LoadRule.Handlers.Insert(0, this.LoadHandler);
          }
        }
        else
        {
          if (createAction && createCondition && this.LoadHandler == null)
          {
            this.LoadHandler = Extensions.CreateHandler(this.LoadHandlerID);
            this.LoadRule.Handlers.Insert(0, this.LoadHandler);
          }
        }
      }

      return true;
    }

    protected override void UpdateActionProperties()
    {
      if (this.LoadAction != null)
      {
        // Stored as bool.ToString(), so the property holds "True" or "False".
        this.LoadAction.Properties["WorkflowAllocate"] = this.AllocateWorkflow.ToString();

        //Client and Server Side uses Action ActivityFullName to evaluate if the Action has already been executed
        this.LoadAction.Properties.SetDisplayValue("ActivityFullName", this.ActivityDisplayName);

      }
    }

    protected override void UpdateMappings()
    {
      // Merge SourceMappings and Mappings again into the LoadAction
      Extensions.UpdateSerialNumber(this.LoadAction.Parameters, this.SerialNumberParameter);
      Extensions.Merge(this.LoadAction.Results, this.LoadMappingsXml);

      // Create/Update 'Update Outcome Control' mapping
      Extensions.UpdateOutcomesControl(this.LoadAction.Results, this.OutcomesControlXml);

      // Add mapping to original Load Process Action
      // This mapping will take the results of the uninitiated process and pass it to the View Action where the view can load the activity through parameter mappings.
      if (this.LoadViewAction != null)
      {
        // The view action's parameters and results are merged only when a view action was created
        // in SelectActions.
        Extensions.Merge(this.LoadViewAction.Parameters, this.LoadViewActionParametersXml);
        Extensions.Merge(this.LoadViewAction.Results, this.LoadViewActionResultsXml);
      }

      if (this.SubmitAction != null)
      {
        Extensions.Merge(this.SubmitAction.Parameters, this.SubmitMappingsXml);

        Extensions.UpdateSerialNumber(this.SubmitAction.Parameters, this.SerialNumberParameter);

        Extensions.AddActionName(this.SubmitAction.Parameters);

        // With an outcomes control, the submit action needs an ActionName parameter mapping. It is
        // sourced from the load action result whose source is getworkflowactions.
        if (!string.IsNullOrEmpty(this.OutcomesControlXml))
        {
          // Let us check whether there is action must field setting or not
          Mapping actionMapping = null;

          foreach (Mapping mapping in this.SubmitAction.Parameters)
          {
            if (mapping.TargetID == "ActionName" && mapping.TargetType == MappingTargetType.Parameter)
            {
              actionMapping = mapping;
              break;
            }
          }

          // An ActionName mapping is created if none exists, with only its target set here.
          if (actionMapping == null)
          {
            actionMapping = new Mapping();
            this.SubmitAction.Parameters.Add(actionMapping);
            actionMapping.TargetID = "ActionName";
            actionMapping.TargetType = MappingTargetType.Parameter;
          }

          // Every matching load result overwrites the source, so the last getworkflowactions
          // result wins. If none matches, the mapping keeps just its target.
          foreach (Mapping mapping in this.LoadAction.Results)
          {
            if ("getworkflowactions".Equals(mapping.SourceID, StringComparison.InvariantCultureIgnoreCase))
            {
              actionMapping.SourceType = MappingSourceType.Load;
              actionMapping.SourceID = mapping.TargetID;
              actionMapping.SourceInstanceGuid = mapping.TargetInstanceGuid;
            }
          }
        }
      }
    }

    /// <summary>
    /// Positions the submit action and its condition.
    /// </summary>
    void PositionSubmitAction()
    {
      if (this.SubmitRule != null)
      {
        // Positions the submit condition and action only when a submit rule was selected.
        this.PositionConditionAndAction(this.SubmitRule, this.SubmitHandler, this.SubmitHandlerPrevious, this.SubmitCondition, this.SubmitAction, this.SubmitPrecedingActionID);
      }
    }

    /// <summary>
    /// Moves the action and its condition into the target handler, reorders the handlers around the
    /// previous handler and then orders the action after the preceding action. It works only when
    /// both objects exist and currently share one handler; both being unattached also counts as
    /// shared.
    /// </summary>
    internal void PositionConditionAndAction(Event rule, Handler handler, Handler previousHandler, Condition ruleCondition, Action ruleAction, Guid previousActionID)
    {
      // With no condition there is nothing to anchor the action to, so both of these cases return
      // without changes.
      if (ruleAction == null && ruleCondition == null)
      {
        return;
      }

      if (ruleCondition == null && ruleAction != null)
      {
        return;
      }

      // An action and condition that sit in different handlers are left where they are.
      if (ruleAction != null && ruleCondition != null && ruleAction.Handler != ruleCondition.Handler)
      {
        return;
      }

      // Move the Action and Condition to the correct handler
      if (!handler.Actions.Contains(ruleAction))
      {
        // Remove the Action from previous handler if one exists.
        if (ruleAction.Handler != null)
        {
          // The action is detached from its old handler before it is inserted at the top of the
          // target handler.
          ruleAction.Handler.Actions.Remove(ruleAction);
        }

        // Move the Action to the new handler
        handler.Actions.Insert(0, ruleAction);
      }

      if (!handler.Conditions.Contains(ruleCondition))
      {
        // Remove the Condition from previous handler if one exists.
        if (ruleCondition.Handler != null)
        {
          // The same move for the condition: it is detached from its old handler and placed first
          // in the target.
          ruleCondition.Handler.Conditions.Remove(ruleCondition);
        }

        // Move the Condition to the new handler
        handler.Conditions.Insert(0, ruleCondition);
      }

      // A client handler directly after the target handler is carried along, so it stays right
      // behind the target after the reorder.
      Handler clientHandler = null;
      int currentHandlerIndex = rule.Handlers.IndexOf(handler);
      if (currentHandlerIndex < rule.Handlers.Count - 1)
      {
        if (rule.Handlers[currentHandlerIndex + 1].HandlerType == HandlerType.Client)
        {
          clientHandler = rule.Handlers[currentHandlerIndex + 1];
        }
      }

      // change handler index
      if (previousHandler != null)
      {
        int source = rule.Handlers.IndexOf(handler);
        int destination = rule.Handlers.IndexOf(previousHandler);
        // Nothing moves when the handler already is the previous handler or sits directly after
        // it.
        if (source != destination && source != destination + 1)
        {
          // When the previous handler is last, the handler and its client companion are appended
          // in that order.
          if (destination == rule.Handlers.Count - 1)
          {
            rule.Handlers.Remove(handler);
            rule.Handlers.Add(handler);

            if (clientHandler != null)
            {
              rule.Handlers.Remove(clientHandler);
              rule.Handlers.Add(clientHandler);
            }
          }
          else
          {
            int destNewHandlerIndex = 0, destClientHandlerIndex = 1;
            // Moving up, from [A,P,B,H] with source 3 and destination 1: removing H and inserting
            // at 2 gives [A,P,H,B], and the client goes to 3. Moving down, from [H,A,P,B] with
            // source 0 and destination 2: removing H shifts P to 1, and inserting at 2 gives
            // [A,P,H,B].
            if (source > destination + 1) // insert source above destination
            {
              destNewHandlerIndex = destination + 1;
              destClientHandlerIndex = destNewHandlerIndex + 1;
            }
            else // insert source below destination
            {
              destNewHandlerIndex = destination;
              destClientHandlerIndex = destNewHandlerIndex; // remove and insert actions shift all the indexes
            }

            rule.Handlers.Remove(handler);
            rule.Handlers.Insert(destNewHandlerIndex, handler);

            if (clientHandler != null)
            {
              rule.Handlers.Remove(clientHandler);
              rule.Handlers.Insert(destClientHandlerIndex, clientHandler);
            }
          }
        }
      }
      else
      {
        // Without a previous handler the handler goes to the top, with its client handler at index
        // 1.
        if (rule.Handlers.IndexOf(handler) > 0)
        {
          rule.Handlers.Remove(handler);
          rule.Handlers.Insert(0, handler);

          if (clientHandler != null)
          {
            rule.Handlers.Remove(clientHandler);
            rule.Handlers.Insert(1, clientHandler);
          }
        }
      }

      // change action index
      if (previousActionID != Guid.Empty)
      {
        // Reinserts the action just after the preceding action. For example, [X,Y,Z] with
        // preceding Y gives index 2 and so [X,Y,R,Z]. If the preceding action is absent, index
        // reaches the count and the action is appended.
        handler.Actions.Remove(ruleAction);
        int index = 0;
        foreach (Action action in handler.Actions)
        {
          index++;
          if (action.DefinitionGuid == previousActionID)
          {
            break;
          }
        }
        handler.Actions.Insert(index, ruleAction);
      }
      else if (handler.Actions.IndexOf(ruleAction) > 0)
      {
        // Without a preceding action, the action is moved to the top of its handler.
        handler.Actions.Remove(ruleAction);
        handler.Actions.Insert(0, ruleAction);
      }
    }

    string GetWorklistActionParameterMapping()
    {
      Action action = this._worklistActions.ContainsKey(this.ActivityName) ? this._worklistActions[this.ActivityName] : null;
      if (action != null)
      {
        foreach (Mapping m in action.Parameters)
        {
          if (m.SourceType == MappingSourceType.ActionParameter && m.TargetType == MappingTargetType.Parameter && m.TargetID == "SerialNumber")
          {
            return m.SourceID;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Positions the form actions.
    /// </summary>
    protected override void PositionActions()
    {
      // The load action is positioned using the handler and preceding action matched in
      // SelectLoadAction.
      if (this.LoadAction != null)
      {
        this.PositionConditionAndAction(this.LoadRule, this.LoadHandler, this.LoadHandlerPrevious, this.LoadCondition, this.LoadAction, this.LoadPrecedingActionID);
      }

      if (this.LoadViewAction != null)
      {
        // The view action is placed through Extensions.Move, with the move flag passed along.
        Extensions.Move(this.LoadViewAction, this.LoadViewActionPrecedingAction, this.LoadViewActionFollowingAction, this.LoadViewActionHandler, this.LoadRule, this.MoveAction);
      }

      // Submit positioning runs after the load and view actions are positioned.
      this.PositionSubmitAction();
    }

    protected override void ApplyOverrides()
    {
      // Apply load parameters and results
      Extensions.ApplyOverrides(this.LoadRule, this.LoadOverridesXml, this.LoadAction);

      // Apply submit condition parameters and actions parameters and results
      if (this.SubmitRule != null)
      {
        Extensions.ApplyOverrides(this.SubmitRule, this.SubmitOverridesXml, this.SubmitAction);
      }
    }

    protected override void ValidateForm()
    {
      base.ValidateForm();
    }
    #endregion Protected Methods
  }
}
