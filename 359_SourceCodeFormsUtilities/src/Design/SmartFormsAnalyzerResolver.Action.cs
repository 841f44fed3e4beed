/*
 * Walks one rule action and builds its item tree and, when Mode is GetReferences, the outgoing
 * references named by its properties: form, view, control, object, method, event, panel, workflow
 * process and activity, and validation group. The steps run in a fixed order because later ones
 * reuse earlier results. The form and view references become the context for events, processes and
 * panels, and every reference is handed on to the mapping, filter and order visits. For GUID and
 * name links it attaches accessors plus Rebind and Unbind delegates that write straight back into
 * the action, so another step can retarget or clear a link. Serialized Target, Filter and Order
 * values are parsed, visited and written back. Parameters, results and handlers come last, and
 * VisitSettingsProperty handles heading and size settings.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;

using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Property = SourceCode.Forms.Authoring.Property;


namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

  public partial class SmartFormsAnalyzerResolver
  {
    /// <summary>
    /// Visits one action under parentItem. It works in every mode, but references are only built
    /// when Mode is GetReferences. Each property gets a child item under the action's own item.
    /// </summary>
    private void Visit(Action instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
        throw new ArgumentNullException("instance");
      if (parentItem == null)
        throw new ArgumentNullException("parentItem");
      // parentReference is needed only in GetReferences mode, because the only place it is read
      // (the event context fallback to parentReference.Root) sits inside a GetReferences branch.
      if (Mode == VisitorMode.GetReferences && parentReference == null)
        throw new ArgumentNullException("parentReference");
      Reset(instance);
      Item currentItem;
      Reference currentReference;
      // The item and reference created here for the action become the parent of every property
      // item below. The action type's enum name is used as its name, for example "CloseForm".
      EnsureCurrentItemAndReference(instance, ReferenceType.Action, instance.Guid, ((ActionType)instance.ActionType).ToString(), null, parentItem, parentReference, out currentItem, out currentReference);
      // ReturnWithMessage and CloseForm count as navigation actions. They skip the global rule
      // references built from all three action GUIDs. Instead they get one built from InstanceGuid
      // alone, after the form property is handled.
      bool isPopup = instance.ActionType == ActionType.ReturnWithMessage;
      bool isFormClosingAction = instance.ActionType == ActionType.CloseForm;
      bool isNavigationAction = isPopup || isFormClosingAction;
      // global rule
      GlobalRule globalRule = new GlobalRule(instance.InstanceGuid, instance.SubFormGuid, instance.SubFormInstanceGuid);
      GlobalRuleRefInfo globalRuleRefInfo = null;
      if (Mode == VisitorMode.GetReferences)
      {
        // The global rule reference is still ensured for other non-navigation action types. Its
        // info is then discarded unless the action is OpenViewInstance or ConnectSubForm, so only
        // those two can set a subform context definition or receive the GUID bindings attached
        // after the view block.
        if (!isNavigationAction)
          globalRuleRefInfo = EnsureGlobalRuleReference(new SFReferenceAs(ReferenceType.Action), currentItem, globalRule);
        if (instance.ActionType != ActionType.OpenViewInstance && instance.ActionType != ActionType.ConnectSubForm)
          globalRuleRefInfo = null;
      }
      // form property
      Reference formReference = null;
      Property formIdProperty = instance.Properties.Get(FORM_ID_PROPERTY_NAME);
      Guid formGuid;
      // The form is only linked when the value parses to a non-empty GUID. Unparseable text or
      // Guid.Empty leaves formReference null, which later lets it default to the root form.
      if (formIdProperty != null && GuidHelper.TryParse(formIdProperty.Value, out formGuid) && !formGuid.Equals(Guid.Empty))
      {
        Item formItem;
        Reference formPropertyReference;
        // The property item is created in every mode, while the external form reference is created
        // only when collecting references.
        EnsureCurrentItemAndReference(formIdProperty, ReferenceType.ActionProperty, Guid.Empty, formIdProperty.Name, null, currentItem, currentReference, out formItem, out formPropertyReference);
        if (Mode == VisitorMode.GetReferences)
        {
          EnsurePropertyExternalReference(out formReference, formIdProperty, null, ReferenceType.Form, SFReferenceAs.ActionForm, formItem);
          if (globalRuleRefInfo != null && globalRuleRefInfo.Target != null)
          {
            Reference globalRuleRefTarget = globalRuleRefInfo.Target;
            // For ConnectSubForm, a subform target whose Guid equals the action's SubFormGuid
            // takes the form reference as its ContextDefinition. The null check means an existing
            // context is never overwritten.
            if (formReference != null && globalRuleRefTarget.ContextDefinition == null && globalRuleRefTarget.ReferenceType == ReferenceType.SubForm &&
              instance.ActionType == ActionType.ConnectSubForm && instance.SubFormGuid == globalRuleRefTarget.Guid)
            {
              globalRuleRefTarget.ContextDefinition = formReference;
            }
          }
          if (!isNavigationAction)
          {
            // A second global rule reference is anchored on the form property's item instead of
            // the action's item.
            GlobalRuleRefInfo globalRuleFormRef = EnsureGlobalRuleReference(new SFReferenceAs(SFReferenceAs.ActionForm), formItem, globalRule);
            if (globalRuleFormRef != null && globalRuleFormRef.Target != null)
            {
              Reference globalRuleFormTarget = globalRuleFormRef.Target;
              // && binds tighter than ||. The target is therefore retyped as Form and renamed from
              // the property when it is a SubForm already sub-typed as Form, or when it has no
              // subtype and, of the three GUIDs, only SubFormGuid is set.
              if (globalRuleFormTarget.ReferenceType == ReferenceType.SubForm && globalRuleFormTarget.SubType as ReferenceType == ReferenceType.Form ||
                (globalRuleFormTarget.SubType == null && instance.InstanceGuid == Guid.Empty && instance.SubFormGuid != Guid.Empty && instance.SubFormInstanceGuid == Guid.Empty))
              {
                globalRuleFormTarget.DisplayName = formIdProperty.DisplayValue;
                globalRuleFormTarget.Name = formIdProperty.NameValue;
                globalRuleFormTarget.SubType = ReferenceType.Form;
              }
            }
          }
        }
      }
      // This runs after the form block so formReference, which may still be null, can be passed
      // in. InstanceGuid is the only GUID in this global rule, and the result feeds the GUID
      // bindings further below.
      if (isNavigationAction && instance.InstanceGuid != Guid.Empty && Mode == VisitorMode.GetReferences)
        globalRuleRefInfo = EnsureGlobalRuleReference(new SFReferenceAs(ReferenceType.Action), currentItem, formReference, new GlobalRule(instance.InstanceGuid, Guid.Empty, Guid.Empty));
      // view property
      Reference viewReference = null;
      Property viewIdProperty = instance.Properties.Get(VIEW_ID_PROPERTY_NAME);
      Guid viewGuid;
      // The same rules apply as for the form property: only a non-empty GUID creates the property
      // item and the view reference.
      if (viewIdProperty != null && GuidHelper.TryParse(viewIdProperty.Value, out viewGuid) && !viewGuid.Equals(Guid.Empty))
      {
        Item viewItem;
        Reference viewPropertyReference;
        EnsureCurrentItemAndReference(viewIdProperty, ReferenceType.ActionProperty, Guid.Empty, viewIdProperty.Name, null, currentItem, currentReference, out viewItem, out viewPropertyReference);
        if (Mode == VisitorMode.GetReferences)
        {
          EnsurePropertyExternalReference(out viewReference, viewIdProperty, null, ReferenceType.View, SFReferenceAs.ActionView, viewItem);
          if (globalRuleRefInfo != null && globalRuleRefInfo.Target != null)
          {
            Reference globalRuleRefTarget = globalRuleRefInfo.Target;
            // This is the OpenViewInstance counterpart of the ConnectSubForm case above. A
            // matching subform target with no context gets the view reference as its
            // ContextDefinition.
            if (viewReference != null && globalRuleRefTarget.ContextDefinition == null && globalRuleRefTarget.ReferenceType == ReferenceType.SubForm &&
              instance.ActionType == ActionType.OpenViewInstance && instance.SubFormGuid == globalRuleRefTarget.Guid)
            {
              globalRuleRefTarget.ContextDefinition = viewReference;
            }
          }
          if (!isNavigationAction)
          {
            GlobalRuleRefInfo globalRuleViewRef = EnsureGlobalRuleReference(new SFReferenceAs(SFReferenceAs.ActionView), viewItem, globalRule);
            if (globalRuleViewRef != null && globalRuleViewRef.Target != null)
            {
              Reference globalRuleViewTarget = globalRuleViewRef.Target;
              // The target is retyped as View when it is a SubForm sub-typed as View, when it is
              // untyped with an instance or subform instance GUID but no SubFormGuid, or when it
              // is a ViewInstance.
              if (globalRuleViewTarget.ReferenceType == ReferenceType.SubForm && globalRuleViewTarget.SubType as ReferenceType == ReferenceType.View ||
                (globalRuleViewTarget.SubType == null && (instance.SubFormInstanceGuid != Guid.Empty || instance.InstanceGuid != Guid.Empty) && instance.SubFormGuid == Guid.Empty) ||
                globalRuleViewTarget.ReferenceType == ReferenceType.ViewInstance)
              {
                globalRuleViewTarget.DisplayName = viewIdProperty.DisplayValue;
                globalRuleViewTarget.Name = viewIdProperty.NameValue;
                globalRuleViewTarget.SubType = ReferenceType.View;
              }
            }
          }
        }
      }
      // Each of the three GUID reference items is bound to its own field on the action, but only
      // when that field is non-empty. For example, Rebind with a reference whose Guid is X sets
      // InstanceGuid to X, and Unbind resets it to Guid.Empty.
      if (Mode == VisitorMode.GetReferences && globalRuleRefInfo != null)
      {
        ReferenceItem instanceGuidRef = globalRuleRefInfo.InstanceRefItem;
        if (instanceGuidRef != null && instance.InstanceGuid != Guid.Empty)
        {
          instanceGuidRef.GuidReference = new Accessor<Guid>(() => instance.InstanceGuid, v => instance.InstanceGuid = v);
          instanceGuidRef.Rebind = v => instance.InstanceGuid = v.Guid;
          instanceGuidRef.Unbind = () => instance.InstanceGuid = Guid.Empty;
        }
        ReferenceItem subFormGuidRef = globalRuleRefInfo.SubFormRefItem;
        if (subFormGuidRef != null && instance.SubFormGuid != Guid.Empty)
        {
          subFormGuidRef.GuidReference = new Accessor<Guid>(() => instance.SubFormGuid, v => instance.SubFormGuid = v);
          subFormGuidRef.Rebind = v => instance.SubFormGuid = v.Guid;
          subFormGuidRef.Unbind = () => instance.SubFormGuid = Guid.Empty;
        }
        ReferenceItem subformInstanceGuidRef = globalRuleRefInfo.SubFormInstanceRefItem;
        if (subformInstanceGuidRef != null && instance.SubFormInstanceGuid != Guid.Empty)
        {
          subformInstanceGuidRef.GuidReference = new Accessor<Guid>(() => instance.SubFormInstanceGuid, v => instance.SubFormInstanceGuid = v);
          subformInstanceGuidRef.Rebind = v => instance.SubFormInstanceGuid = v.Guid;
          subformInstanceGuidRef.Unbind = () => instance.SubFormInstanceGuid = Guid.Empty;
        }
      }
      // ensure Action context, just in case neither form nor view are not defined
      Reference contextReference = null;
      // The form takes precedence over the view. With neither present, contextReference stays
      // null, and later steps treat that as having no context.
      if (formReference != null)
        contextReference = formReference;
      else if (viewReference != null)
        contextReference = viewReference;
      // control property
      Reference controlReference = null;
      Property controlIDProperty = instance.Properties.Get(CONTROL_ID_PROPERTY_NAME);
      if (controlIDProperty != null)
      {
        Item controlItem;
        Reference controlPropertyReference;
        EnsureCurrentItemAndReference(controlIDProperty, ReferenceType.ActionProperty, Guid.Empty, controlIDProperty.Name, null, currentItem, currentReference, out controlItem, out controlPropertyReference);
        Guid controlIDGuid;
        // Unlike the form and view properties, any parsable GUID creates the control reference,
        // including Guid.Empty. The reference also carries the action's global rule.
        if (Mode == VisitorMode.GetReferences && (GuidHelper.TryParse(controlIDProperty.Value, out controlIDGuid)))
        {
          EnsurePropertyExternalReference(out controlReference, controlIDProperty, null, ReferenceType.Control, SFReferenceAs.ActionControl, controlItem, globalRule);
        }
      }
      // object property
      Reference objectReference = null;
      Property objectIDProperty = instance.Properties.Get(OBJECT_ID_PROPERTY_NAME);
      if (objectIDProperty != null)
      {
        Item objectItem;
        Reference objectPropertyReference;
        EnsureCurrentItemAndReference(objectIDProperty, ReferenceType.ActionProperty, Guid.Empty, objectIDProperty.Name, null, currentItem, currentReference, out objectItem, out objectPropertyReference);
        Guid objectGuid;
        // The object reference is created from any parsable GUID and without a global rule.
        if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(objectIDProperty.Value, out objectGuid))
        {
          EnsurePropertyExternalReference(out objectReference, objectIDProperty, null, ReferenceType.Object, SFReferenceAs.ActionObject, objectItem);
        }
      }
      // method property
      Reference methodReference = null;
      Property methodProperty = instance.Properties.Get(METHOD_PROPERTY_NAME);
      if (methodProperty != null)
      {
        Item methodItem;
        Reference methodPropertyReference;
        EnsureCurrentItemAndReference(methodProperty, ReferenceType.ActionProperty, Guid.Empty, methodProperty.Name, null, currentItem, currentReference, out methodItem, out methodPropertyReference);
        // Methods of ExecuteControlMethod actions and empty method values get an item but no
        // reference. SelectMethodReference picks the context reference and subtype from the form,
        // view, object and control references built so far.
        if (Mode == VisitorMode.GetReferences && !string.IsNullOrEmpty(methodProperty.Value) && instance.ActionType != ActionType.ExecuteControlMethod)
        {
          Reference methodContextReference; ReferenceType methodContextSubType;
          SelectMethodReference(formReference, viewReference, objectReference, controlReference, out methodContextReference, out methodContextSubType);
          EnsurePropertyExternalReference(out methodReference, methodProperty, methodContextReference, methodContextSubType, SFReferenceAs.ActionMethod, methodItem, globalRule);
        }
      }
      // event property
      Property eventIDProperty = instance.Properties.Get(EVENT_ID_PROPERTY_NAME);
      if (eventIDProperty != null)
      {
        Item eventItem;
        Reference eventPropertyReference;
        EnsureCurrentItemAndReference(eventIDProperty, ReferenceType.ActionProperty, Guid.Empty, eventIDProperty.Name, null, currentItem, currentReference, out eventItem, out eventPropertyReference);
        Guid eventGuid;
        // parentReference.Root is safe to read here because the guard at the top requires
        // parentReference in GetReferences mode. It is used only when there is neither a form nor
        // a view and the global rule is empty.
        if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(eventIDProperty.Value, out eventGuid))
        {
          Reference eventContextReference = contextReference;
          if (contextReference == null && globalRule.IsEmpty())
            eventContextReference = parentReference.Root;
          GlobalRule targetGlobalRule;
          // Reference actions keep the full global rule. Other actions keep only its subform
          // GUIDs, so their InstanceGuid is dropped from the event reference.
          if (instance.IsReference)
            targetGlobalRule = globalRule;
          else
          {
            targetGlobalRule = new GlobalRule();
            targetGlobalRule.SubFormGuid = globalRule.SubFormGuid;
            targetGlobalRule.SubFormInstanceGuid = globalRule.SubFormInstanceGuid;
          }
          // During error analysis, event references from reference actions are skipped entirely.
          if (!instance.IsReference || !Analyzer.IsErrorAnalysis)
          {
            Event ruleTarget = null;
            if (!instance.IsReference)
            {
              State state = instance.FindContainerOfType<State>();
              // The state lookup prefers SubFormInstanceGuid and falls back to InstanceGuid. When
              // the event is found, the reference is rooted at _rootReference instead of the form
              // or view.
              Guid stateInstanceGuid = instance.SubFormInstanceGuid != Guid.Empty ? instance.SubFormInstanceGuid : instance.InstanceGuid;
              ruleTarget = GetEvent(state, eventGuid, stateInstanceGuid, instance.SubFormGuid);
              if (ruleTarget != null)
                eventContextReference = _rootReference;
            }
            Reference rule;
            EnsurePropertyExternalReference(out rule, eventIDProperty, eventContextReference, ReferenceType.Event, SFReferenceAs.ActionRule, eventItem, targetGlobalRule);
            // A found event marks the reference Resolved and takes the rule's name and display
            // name, keeping the existing values where GetRuleName returns empty strings.
            if (ruleTarget != null)
            {
              string ruleName, ruleDisplayName;
              this.GetRuleName(ruleTarget, out ruleName, out ruleDisplayName);
              rule.ReferenceStatus = ReferenceStatus.Resolved;
              rule.Name = string.IsNullOrEmpty(ruleName) ? rule.Name : ruleName;
              rule.DisplayName = string.IsNullOrEmpty(ruleDisplayName) ? rule.DisplayName : ruleDisplayName;
            }
          }
        }
      }
      // panel property
      Property panelIDProperty = instance.Properties.Get(PANEL_PROPERTY_NAME);
      if (panelIDProperty != null)
      {
        Item panelItem;
        Reference panelPropertyReference;
        EnsureCurrentItemAndReference(panelIDProperty, ReferenceType.ActionProperty, Guid.Empty, panelIDProperty.Name, null, currentItem, currentReference, out panelItem, out panelPropertyReference);
        Guid panelGuid;
        if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(panelIDProperty.Value, out panelGuid))
        {
          // A CloseForm action with a form reference uses an empty global rule for the panel,
          // while every other case uses the action's rule. The panel's context is always
          // formReference, which may be null.
          GlobalRule panelGlobalRule = isFormClosingAction && formReference != null ? new GlobalRule() : globalRule;
          EnsurePropertyExternalReference(out _, panelIDProperty, formReference, ReferenceType.Panel, SFReferenceAs.ActionPanel, panelItem, panelGlobalRule);
        }
      }
      Reference processReference = null;
      // process property
      Property processNameProperty = instance.Properties.Get(PROCESS_NAME_PROPERTY_NAME);
      if (processNameProperty != null)
      {
        Item processItem;
        Reference processPropertyReference;
        EnsureCurrentItemAndReference(processNameProperty, ReferenceType.ActionProperty, Guid.Empty, processNameProperty.Name, null, currentItem, currentReference, out processItem, out processPropertyReference);
        if (Mode == VisitorMode.GetReferences)
        {
          // The process reference has Guid.Empty and is named by the property value. The accessors
          // look the property up by name on every call, so they see later edits. The getter
          // tolerates a missing property, but the setter does not.
          var processRef = EnsureReference(out processReference, SFReferenceAs.ActionProcess, contextReference, processItem, ReferenceType.WorkflowProcess, Guid.Empty, processNameProperty.Value, null);
          processRef.NameReference = new Accessor<string>(() => instance.Properties.Get(PROCESS_NAME_PROPERTY_NAME)?.Value, v => instance.Properties.Get(PROCESS_NAME_PROPERTY_NAME).Value = v);
          processRef.Rebind = c => instance.Properties.Set(PROCESS_NAME_PROPERTY_NAME, c.Name);
          processRef.Unbind = () => instance.Properties.Set(PROCESS_NAME_PROPERTY_NAME, string.Empty);
        }
      }
      // activity properties
      Property activityFullNameProperty = instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME);
      if (activityFullNameProperty != null)
      {
        Item activityPropertyItem;
        Reference activityPropertyReference;
        EnsureCurrentItemAndReference(activityFullNameProperty, ReferenceType.ActionProperty, Guid.Empty, activityFullNameProperty.Name, null, currentItem, currentReference, out activityPropertyItem, out activityPropertyReference);
        if (Mode == VisitorMode.GetReferences)
        {
          string processName, activityName;
          // The full name is the process name, a backslash and the activity name, which matches
          // the strings rebuilt below. For example, "Proc\Act" gives "Proc" and "Act". When both
          // process properties exist, this processReference replaces the one made from the process
          // name property.
          SplitActivityFullName(activityFullNameProperty.Value, out processName, out activityName);
          var processRef = EnsureReference(out processReference, SFReferenceAs.ActionProcess, contextReference, activityPropertyItem, ReferenceType.WorkflowProcess, Guid.Empty, processName, null);
          // Renaming the process keeps the activity part: with "Proc\Act", setting "New" writes
          // "New\Act", and Unbind writes "\Act".
          processRef.NameReference = new Accessor<string>(() =>
          {
            SplitActivityFullName(
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.Value,
            out string pName, out string _);
            return pName;
          },
            v =>
            {
              SplitActivityFullName(instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME).Value, out string _, out string actName);
              instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME).Value = $@"{v}\{actName}";
            });
          processRef.Rebind = c =>
          {
            SplitActivityFullName(
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.Value,
            out string _, out string actName);
            instance.Properties.Set(ACTIVITY_FULL_NAME_PROPERTY_NAME, $@"{c.Name}\{actName}");
          };
          processRef.Unbind = () =>
          {
            SplitActivityFullName(
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.Value,
            out string _, out string actName);
            instance.Properties.Set(ACTIVITY_FULL_NAME_PROPERTY_NAME, $@"{string.Empty}\{actName}");
          };
          // The activity reference is parented to the process reference just made. Its name and
          // display name start out as the full property value and full display value, while the
          // accessors below expose only the activity part.
          var activityRef = EnsureReference(SFReferenceAs.ActionProcessActivity, processReference, activityPropertyItem, ReferenceType.WorkflowProcessActivity, Guid.Empty, activityFullNameProperty.Value, activityFullNameProperty.DisplayValue);
          // The setter keeps the process part and substitutes a null activity with an empty
          // string. For example, with "Proc\Act", setting "Step" writes "Proc\Step".
          activityRef.NameReference = new Accessor<string>(() =>
          {
            SplitActivityFullName(
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.Value,
            out string _, out string aName);
            return aName;
          },
           v =>
          {
            SplitActivityFullName(
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.Value,
            out string procName, out string _);
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME).Value = $@"{procName}\{v ?? string.Empty}";
          });
          // Only a display value with exactly two backslash-separated parts is used. "Proc\Act"
          // yields "Act", while "A\B\C" makes the getter return null and the setter do nothing.
          activityRef.DisplayNameReference = new Accessor<string>(() =>
          {
            var split = instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.DisplayValue?.Split('\\');
            if (split?.Length == 2)
              return split[1];
            return null;
          },
           v =>
           {
             var split = instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.DisplayValue?.Split('\\');
             if (split?.Length == 2)
               instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME).DisplayValue = $@"{split[0]}\{v ?? string.Empty}";
           });
          // Rebind keeps the process part and takes the new reference's name. Unbind leaves
          // "Proc\" with an empty activity.
          activityRef.Rebind = c =>
          {
            SplitActivityFullName(
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.Value,
            out string procName, out string _);
            instance.Properties.Set(ACTIVITY_FULL_NAME_PROPERTY_NAME, $@"{procName}\{c.Name}");
          };
          activityRef.Unbind = () =>
          {
            SplitActivityFullName(
            instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME)?.Value,
            out string procName, out string _);
            instance.Properties.Set(ACTIVITY_FULL_NAME_PROPERTY_NAME, $@"{procName}\{string.Empty}");
          };
        }
      }
      // form or view reference defaults to the root of the current reference
      if (currentReference != null && formReference == null && viewReference == null)
      {
        if (currentReference.Root.ReferenceType == ReferenceType.Form)
          formReference = currentReference.Root;
        else if (currentReference.Root.ReferenceType == ReferenceType.View)
          viewReference = currentReference.Root;
      }
      // other properties
      foreach (Property p in instance.Properties)
      {
        // Properties handled above, such as the form or view ID, are not excluded here. Unless
        // their name matches a case below, they also reach the generic visit at the end.
        if (string.IsNullOrEmpty(p.Name) || string.IsNullOrEmpty(p.Value))
          continue;
        Reset(p);
        if (string.Equals(p.Name, HEADING_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) ||
          string.Equals(p.Name, SUBFORM_WIDTH_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) ||
          string.Equals(p.Name, SUBFORM_HEIGHT_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
        {
          VisitSettingsProperty(currentItem, currentReference, p);
        }
        else if (string.Equals(p.Name, TARGET_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
        { // <Source/> serialized
          Item targetItem;
          Reference targetPropertyReference;
          EnsureCurrentItemAndReference(p, ReferenceType.ActionProperty, Guid.Empty, p.Name, p.DisplayValue, currentItem, currentReference, out targetItem, out targetPropertyReference);
          // Only values that start with the source tag are parsed. Mappings of SourceType
          // SourceValue are skipped, and the XML is written back only when at least one mapping
          // was read, so edits made during the visit persist.
          if (p.Value != null && p.Value.StartsWith(SOURCE_VALUE_START_TAG, StringComparison.OrdinalIgnoreCase))
          {
            SourceMappingCollection target = new SourceMappingCollection();
            target.FromXml(p.Value);
            if (target.Count > 0)
            {
              targetItem.Content = new ItemContent(ReferenceType.SourceValue, target);
              foreach (SourceMapping sm in target)
              {  // SourceValue SourceMapping
                if (sm.SourceType != MappingSourceType.SourceValue)
                  Visit(true, sm, targetItem, targetPropertyReference, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
              }
              p.Value = target.ToXml();
            }
          }
        }
        else if (string.Equals(p.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
        { // <Filter/> serialized
          Item filterItem;
          Reference filterPropertyReference;
          EnsureCurrentItemAndReference(p, ReferenceType.ActionProperty, Guid.Empty, p.Name, p.DisplayValue, currentItem, currentReference, out filterItem, out filterPropertyReference);
          // Without an object property, the filter falls back to the object behind the view, which
          // may be the root view set just above. The XML is re-serialized only when parsing
          // produced a filter.
          Filter source = Filter.FromXml(p.Value);
          Reference sourceObjectReference = objectReference;
          if (sourceObjectReference == null && viewReference != null)
            sourceObjectReference = GetObjectReference(viewReference);
          if (source != null)
          {
            filterItem.Content = new ItemContent(ReferenceType.Filter, source);
            Visit(source, filterItem, currentReference, sourceObjectReference, methodReference, formReference, viewReference, controlReference, processReference);
            p.Value = source.ToXml();
          }
        }
        else if (string.Equals(p.Name, ORDER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
        { // <Order/> serialized
          Item orderItem;
          Reference orderPropertyReference;
          EnsureCurrentItemAndReference(p, ReferenceType.ActionProperty, Guid.Empty, p.Name, p.DisplayValue, currentItem, currentReference, out orderItem, out orderPropertyReference);
          // An empty or unparsable order list leaves the property value untouched. Each sorter is
          // visited with only the method reference.
          SorterCollection source = SorterCollection.FromXml(p.Value);
          if (source != null && source.Count > 0)
          {
            orderItem.Content = new ItemContent(ReferenceType.Order, source);
            foreach (Sorter sorter in source)
              Visit(sorter, orderItem, orderPropertyReference, methodReference);
            p.Value = source.ToXml();
          }
        }
        else if (string.Equals(p.Name, GROUP_ID_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
        {
          Item groupItem;
          Reference groupPropertyReference;
          EnsureCurrentItemAndReference(p, ReferenceType.ActionProperty, Guid.Empty, p.Name, p.DisplayValue, currentItem, currentReference, out groupItem, out groupPropertyReference);
          // The root is used as context only when the action has neither SubFormGuid nor
          // InstanceGuid. Otherwise the context is null, and the global rule built from the
          // action's GUIDs locates the group.
          if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(p.Value, out Guid groupID))
          {
            Reference groupContext = (instance.SubFormGuid == Guid.Empty && instance.InstanceGuid == Guid.Empty ? currentReference.Root : null);
            ReferenceItem groupReference = EnsureReference(SFReferenceAs.ActionValidationGroup, groupContext, groupItem, new GlobalRule(instance.InstanceGuid, instance.SubFormGuid, instance.SubFormInstanceGuid), ReferenceType.ValidationGroup, groupID, p.NameValue, p.DisplayValue);
            // The getter parses the property with Guid.Parse and returns Guid.Empty when the
            // property is missing. Rebind stores the new GUID as a string and copies the new name.
            groupReference.GuidReference = new Accessor<Guid>(() => instance.Properties.Get(GROUP_ID_PROPERTY_NAME) != null ? Guid.Parse(instance.Properties.Get(GROUP_ID_PROPERTY_NAME).Value) : default, v => instance.Properties.Set(GROUP_ID_PROPERTY_NAME, v.ToString()));
            groupReference.NameReference = new Accessor<string>(() => instance.Properties.Get(GROUP_ID_PROPERTY_NAME)?.NameValue, v => instance.Properties.Get(GROUP_ID_PROPERTY_NAME).NameValue = $@"{v}");
            groupReference.Rebind = v =>
            {
              instance.Properties.Set(GROUP_ID_PROPERTY_NAME, v.Guid.ToString());
              instance.Properties.Get(GROUP_ID_PROPERTY_NAME).NameValue = v.Name;
            };
            groupReference.Unbind = () =>
            {
              instance.Properties.Set(GROUP_ID_PROPERTY_NAME, default(string));
              instance.Properties.Set(GROUP_ID_PROPERTY_NAME, default(string));
            };
          }
        }
        else // persistable object references
          Visit(true, p, ReferenceType.ActionProperty, currentItem, currentReference);
      }
      // For a Transfer action whose control reference has a non-empty GUID, each parameter whose
      // TargetPath parses to a different GUID is marked Invalid. For example, with control A, a
      // target path B is flagged, while non-GUID text is not checked.
      bool paramMappingError = false;
      // Reference actions have their parameter and result mappings skipped, but their handlers are
      // still visited.
      if (!instance.IsReference)
      {
        foreach (Mapping pm in instance.Parameters)
        {
          Visit(pm, ReferenceType.ParameterMapping, currentItem, currentReference, objectReference, methodReference, formReference, viewReference, controlReference, processReference, isNavigationAction);
          // PF-1290525 - explicit configuration error - incorrect parameter reference id must be flagged as Invalid
          Guid targetGuid;
          if (instance.ActionType == ActionType.Transfer &&
            controlReference != null && controlReference.Guid != Guid.Empty &&
            !string.IsNullOrEmpty(pm.TargetPath) && GuidHelper.TryParse(pm.TargetPath, out targetGuid) &&
            controlReference.Guid != targetGuid)
          {
            var param1 = "TargetPath";
            var param2 = INVALID_CONFIG_TOKEN;
            string errorMsg = BuildValidationErrorMessage(param1, param2);
            pm.Validation.AddState(Framework.ValidationStatus.Invalid);
            pm.Validation.AddMessage(errorMsg);
            paramMappingError = true;
          }
        }
      }
      // The action gets a single Invalid state and message, however many parameters failed, and
      // its parent is annotated as an error.
      if (paramMappingError)
      {
        var param1 = "Parameters";
        var param2 = INVALID_CONFIG_TOKEN;
        string errorMsg = BuildValidationErrorMessage(param1, param2);
        instance.Validation.AddState(Framework.ValidationStatus.Invalid);
        instance.Validation.AddMessage(errorMsg);
        AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
      }
      // During error analysis, an enabled OpenForm action with view, control and object references
      // skips its result mappings. The view here may be the root view chosen by default above.
      bool isLoadForm = Analyzer.IsErrorAnalysis && instance.ActionType == ActionType.OpenForm && viewReference != null && controlReference != null && objectReference != null && instance.ItemState == ActionItemState.Enabled;
      if (!instance.IsReference && !isLoadForm)
      {
        foreach (Mapping rm in instance.Results)
        {
          Visit(rm, ReferenceType.ResultMapping, currentItem, currentReference, objectReference, methodReference, formReference, viewReference, controlReference, processReference, isNavigationAction);
        }
      }
      // Handlers are visited for every action, reference or not, under the action's own item.
      foreach (Handler h in instance.Handlers)
        Visit(h, currentItem, currentReference);
    }

    /// <summary>
    /// A null property is ignored. The item is created in every mode, but the source XML is parsed
    /// only when collecting references. Mappings are visited with no form, view, object, method,
    /// control or process context, and the XML is written back only when it held mappings.
    /// </summary>
    private void VisitSettingsProperty(Item item, Reference reference, Property settingsProperty)
    {
      if (settingsProperty != null)
      {
        Item currentItem;
        Reference currentReference;
        EnsureCurrentItemAndReference(settingsProperty, ReferenceType.ActionProperty, Guid.Empty, settingsProperty.Name, null, item, reference, out currentItem, out currentReference);
        if (Mode == VisitorMode.GetReferences && settingsProperty.Value != null && settingsProperty.Value.StartsWith(SOURCE_VALUE_START_TAG, StringComparison.OrdinalIgnoreCase))
        { // <Source/> serialized
          var col = new SourceMappingCollection();
          col.FromXml(settingsProperty.Value);
          if (col.Count > 0)
          {
            currentItem.Content = new ItemContent(ReferenceType.SourceValue, col);
            foreach (SourceMapping sourceInfo in col)
            {  // SourceValue SourceMapping
              if (sourceInfo.SourceType != MappingSourceType.SourceValue)
                Visit(true, sourceInfo, currentItem, currentReference, null, null, null, null, null, null);
            }
            settingsProperty.Value = col.ToXml();
          }
        }
      }
    }
  }
}
