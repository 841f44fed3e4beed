/*
 * Walks one rule action and builds its item tree: the action itself, each of its properties, its
 * parameter and result mappings, and its handlers. In GetReferences mode it also records the
 * external references the action depends on, such as forms, views, controls, objects, methods,
 * rules, panels, workflow processes and activities, and validation groups. References found early
 * feed later steps. The form or view reference becomes the context for process references and the
 * owner for method selection, and all gathered references are passed to filters, sorters, mappings
 * and source values. Reference items get accessors plus Rebind and Unbind delegates that write
 * guids or names back into the action, so a later rebind edits the action itself.
 */
using System;
using System.Linq;

using SourceCode.Framework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Lcm;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.UserRoleManager.Management.Authentication;

using CE=SourceCode.Categories.Client;
using SecurityClient = SourceCode.Security.UserRoleManager.Client;
using Utility = SourceCode.Forms.Utilities;
using Eventing = SourceCode.Forms.Authoring.Eventing;
using Filters = SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities.Design {
  public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver {
    #region Private visitor methods

    /// <summary>
    /// Visits one action under parentItem. The order of the property blocks matters because each
    /// one reads references set by the blocks before it. parentReference may be null except in
    /// GetReferences mode, where the event block dereferences parentReference.Root.
    /// </summary>
    private void Visit(Eventing.Action instance, Item parentItem, Reference parentReference) {
      if (instance == null)
        throw new ArgumentNullException("instance");

      if (parentItem == null)
        throw new ArgumentNullException("parentItem");

      if (Mode == VisitorMode.GetReferences && parentReference == null)
        throw new ArgumentNullException("parentReference");

      Reset(instance);

      Item item;
      Reference reference;
      // The action's own item and reference are keyed by its Guid and named after its action type.
      // Every property item created below is ensured under this item and reference.
      EnsureCurrentItemAndReference(instance, ReferenceType.Action, instance.Guid, instance.ActionType.ToString(), null, parentItem, parentReference,
                                    out item, out reference);

      // NavigateForm and EvaluateExpression count as remote operations. For them, no global rule
      // reference is built from the sub-form guids here. Instead, one is built later from
      // InstanceGuid alone, once the form reference is known.
      bool actionIsRemoteNavigation = instance.ActionType == Eventing.ActionType.NavigateForm;
      bool actionIsActionEvent      = instance.ActionType == Eventing.ActionType.EvaluateExpression;
      bool actionIsRemoteOperation  = actionIsRemoteNavigation || actionIsActionEvent;

      // The rule bundles the instance, sub-form and sub-form instance guids of the action. It
      // scopes the control, method, event and panel references and the global rule references.
      GlobalRule rule = new GlobalRule(instance.InstanceGuid, instance.SubFormGuid, instance.SubFormInstanceGuid);
      GlobalRuleRefInfo refInfo = null;
      // The global rule reference is still ensured for every non-remote action, but refInfo is
      // only kept for OpenSubForm and OpenSubFormView. For example, an OpenView action ensures the
      // reference and then drops refInfo, so the guid write-back further down is skipped for it.
      if (Mode == VisitorMode.GetReferences) {
        if (!actionIsRemoteOperation)
          refInfo = EnsureGlobalRuleReference(new SFReferenceAs(ReferenceType.Action), item, rule);
        switch (instance.ActionType) {
          case Eventing.ActionType.OpenSubFormView:
          case Eventing.ActionType.OpenSubForm:
            break;
          default:
            refInfo = null;
            break;
        }
      }

      Reference formReference = null;
      Property actionProperty;
      actionProperty = instance.Properties.Get(FORM_ID_PROPERTY_NAME);
      Guid guidProperty;
      // The form id is only processed when its value parses as a guid and that guid is not empty.
      // An empty or unparsable value leaves formReference null, and the view, mapping and root
      // fallbacks below depend on that.
      if (actionProperty != null && GuidHelper.TryParse(actionProperty.Value, out guidProperty) && !guidProperty.Equals(Guid.Empty)) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);
        if (Mode == VisitorMode.GetReferences) {
          EnsurePropertyExternalReference(out formReference, actionProperty, null, ReferenceType.Form, SFReferenceAs.ActionForm,
                                          propertyItem, default(GlobalRule));
          // For an OpenSubForm action whose SubFormGuid matches the sub-form target, the form
          // reference becomes that target's context definition. This only happens when no context
          // is set yet, so an existing context is never replaced.
          if (refInfo?.Target != null) {
            Reference targetReference = refInfo.Target;
            if (formReference != null &&
                targetReference.ContextDefinition == null &&
                targetReference.ReferenceType == ReferenceType.SubForm &&
                instance.ActionType == Eventing.ActionType.OpenSubForm &&
                instance.SubFormGuid == targetReference.Guid)
            {
              targetReference.ContextDefinition = formReference;
            }
          }

          if (!actionIsRemoteOperation) {
            // A second global rule reference is created under the form property item. Its target
            // is renamed to the form and typed as Form in two cases: when it is a sub-form already
            // typed as Form, or when it is untyped and only SubFormGuid is set. In the condition,
            // && binds tighter than ||.
            GlobalRuleRefInfo formGlobalRuleInfo = EnsureGlobalRuleReference(new SFReferenceAs(SFReferenceAs.ActionForm), propertyItem, rule);
            if (formGlobalRuleInfo?.Target != null &&
                (formGlobalRuleInfo.Target.ReferenceType == ReferenceType.SubForm && formGlobalRuleInfo.Target.SubType as ReferenceType == ReferenceType.Form ||
                 formGlobalRuleInfo.Target.SubType == null && instance.InstanceGuid == Guid.Empty &&
                 instance.SubFormGuid != Guid.Empty && instance.SubFormInstanceGuid == Guid.Empty))
            {
              Reference globalRuleTargetReference = formGlobalRuleInfo.Target;
              globalRuleTargetReference.DisplayName = actionProperty.DisplayValue;
              globalRuleTargetReference.Name = actionProperty.NameValue;
              globalRuleTargetReference.SubType = ReferenceType.Form;
            }
          }
        }
      }

      // This runs after the form block so the remote operation's rule reference can be parented to
      // formReference. formReference may still be null. The rule carries InstanceGuid only, and
      // the non-empty check keeps it from being an empty rule.
      if (actionIsRemoteOperation && instance.InstanceGuid != Guid.Empty && Mode == VisitorMode.GetReferences) {
        refInfo = EnsureGlobalRuleReference(new SFReferenceAs(ReferenceType.Action), item, formReference, new GlobalRule(instance.InstanceGuid, Guid.Empty, Guid.Empty));
      }

      Reference viewReference = null;
      // The view id mirrors the form id: it needs a non-empty guid, and OpenSubFormView may attach
      // the view as the sub-form target's context definition.
      actionProperty = instance.Properties.Get(VIEW_ID_PROPERTY_NAME);
      if (actionProperty != null && GuidHelper.TryParse(actionProperty.Value, out guidProperty) && !guidProperty.Equals(Guid.Empty)) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);
        if (Mode == VisitorMode.GetReferences) {
          EnsurePropertyExternalReference(out viewReference, actionProperty, null, ReferenceType.View, SFReferenceAs.ActionView,
                                          propertyItem, default(GlobalRule));

          if (refInfo?.Target != null) {
            Reference targetReference = refInfo.Target;
            if (viewReference != null &&
                targetReference.ContextDefinition == null &&
                targetReference.ReferenceType == ReferenceType.SubForm &&
                instance.ActionType == Eventing.ActionType.OpenSubFormView &&
                instance.SubFormGuid == targetReference.Guid)
            {
              targetReference.ContextDefinition = viewReference;
            }
          }

          if (!actionIsRemoteOperation) {
            GlobalRuleRefInfo subFormOrView = EnsureGlobalRuleReference(new SFReferenceAs(SFReferenceAs.ActionView), propertyItem, rule);
            if (subFormOrView?.Target != null) {
              Reference target = subFormOrView.Target;
              // The target is retyped as a view in three cases: a sub-form already typed as View;
              // an untyped target with an instance or sub-form instance guid but no SubFormGuid;
              // or any ViewInstance target.
              if (target.ReferenceType == ReferenceType.SubForm && target.SubType as ReferenceType == ReferenceType.View ||
                  target.SubType == null && (instance.SubFormInstanceGuid != Guid.Empty || instance.InstanceGuid != Guid.Empty) &&
                  instance.SubFormGuid == Guid.Empty || target.ReferenceType == ReferenceType.ViewInstance)
              {
                target.DisplayName = actionProperty.DisplayValue;
                target.Name = actionProperty.NameValue;
                target.SubType = ReferenceType.View;
              }
            }
          }
        }
      }

      // Binds each guid slot of the global rule reference back to the matching field of the
      // action, so rebinding rewrites the action and unbinding clears it to Guid.Empty. Slots
      // whose action guid is already empty get no accessors.
      if (Mode == VisitorMode.GetReferences && refInfo != null) {
        ReferenceItem instanceGuidReferenceItem = refInfo.InstanceRefItem;
        if (instanceGuidReferenceItem != null && instance.InstanceGuid != Guid.Empty) {
          instanceGuidReferenceItem.GuidReference = new Accessor<Guid>(() => instance.InstanceGuid, guid => instance.InstanceGuid = guid);
          instanceGuidReferenceItem.Rebind = boundReference => instance.InstanceGuid = boundReference.Guid;
          instanceGuidReferenceItem.Unbind = () => instance.InstanceGuid = Guid.Empty;
        }
        ReferenceItem subFormGuidReferenceItem = refInfo.SubFormRefItem;
        if (subFormGuidReferenceItem != null && instance.SubFormGuid != Guid.Empty) {
          subFormGuidReferenceItem.GuidReference = new Accessor<Guid>(() => instance.SubFormGuid, guid => instance.SubFormGuid = guid);
          subFormGuidReferenceItem.Rebind = boundReference => instance.SubFormGuid = boundReference.Guid;
          subFormGuidReferenceItem.Unbind = () => instance.SubFormGuid = Guid.Empty;
        }
        ReferenceItem subFormInstanceGuidReferenceItem = refInfo.SubFormInstanceRefItem;
        if (subFormInstanceGuidReferenceItem != null && instance.SubFormInstanceGuid != Guid.Empty) {
          subFormInstanceGuidReferenceItem.GuidReference = new Accessor<Guid>(() => instance.SubFormInstanceGuid, guid => instance.SubFormInstanceGuid = guid);
          subFormInstanceGuidReferenceItem.Rebind = boundReference => instance.SubFormInstanceGuid = boundReference.Guid;
          subFormInstanceGuidReferenceItem.Unbind = () => instance.SubFormInstanceGuid = Guid.Empty;
        }
      }

      // The form takes priority over the view as context for the process reference when both ids
      // are present.
      Reference parentContextRef = null;

      if (formReference != null) {
        parentContextRef = formReference;
      }
      else
      if (viewReference != null) {
        parentContextRef = viewReference;
      }

      Reference controlReference = null;
      // Unlike the form and view ids, the control id is not checked for Guid.Empty. The property
      // item is created in every mode, but the external reference is created only in GetReferences
      // mode and only when the value parses as a guid.
      actionProperty = instance.Properties.Get(CONTROL_ID_PROPERTY_NAME);
      if (actionProperty != null) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);
        if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(actionProperty.Value, out guidProperty)) {
          EnsurePropertyExternalReference(out controlReference, actionProperty, null, ReferenceType.Control, SFReferenceAs.ActionControl, propertyItem, rule);
        }
      }

      Reference objectReference = null;
      actionProperty = instance.Properties.Get(OBJECT_ID_PROPERTY_NAME);
      if (actionProperty != null) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);
        if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(actionProperty.Value, out guidProperty)) {
          // The object reference is not scoped by the rule, so it resolves independently of any
          // sub-form or instance.
          EnsurePropertyExternalReference(out objectReference, actionProperty, null, ReferenceType.Object, SFReferenceAs.ActionObject, propertyItem, default(GlobalRule));
        }
      }

      Reference methodReference = null;
      actionProperty = instance.Properties.Get(METHOD_PROPERTY_NAME);
      if (actionProperty != null) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);
        if (Mode == VisitorMode.GetReferences) {
          // An empty method value, or a LoginRemote action, produces no method reference, although
          // the property item still exists. SelectMethodReference picks the owner and reference
          // type from the form, view, object and control references gathered so far, so those
          // blocks must run first.
          if (!string.IsNullOrEmpty(actionProperty.Value) && instance.ActionType != Eventing.ActionType.LoginRemote) {
            ReferenceType methodRefType;
            Reference ownerRef;
            SelectMethodReference(formReference, viewReference, objectReference, controlReference, out ownerRef, out methodRefType, false);
            EnsurePropertyExternalReference(out methodReference, actionProperty, ownerRef, methodRefType, SFReferenceAs.ActionMethod, propertyItem, rule);
          }
        }
      }

      Reference eventReference = null;
      actionProperty = instance.Properties.Get(EVENT_ID_PROPERTY_NAME);
      if (actionProperty != null) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);
        if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(actionProperty.Value, out guidProperty)) {
          // The owner starts as the form or view context. When there is none and the rule carries
          // no guids, it falls back to the root of the parent reference, which the guard at the
          // top ensures is non-null in this mode.
          Reference ownerRuleRef = parentContextRef;
          if (ownerRuleRef == null && rule.IsEmpty()) {
            ownerRuleRef = parentReference.Root;
          }

          GlobalRule ruleProperty;
          // Referenced actions keep the full rule. Other actions keep only the sub-form guids,
          // dropping InstanceGuid, so the event is looked up per sub-form rather than per
          // instance.
          if (instance.IsReference) {
            ruleProperty = rule;
          }
          else {
            ruleProperty = new GlobalRule();
            ruleProperty.SubFormGuid = rule.SubFormGuid;
            ruleProperty.SubFormInstanceGuid = rule.SubFormInstanceGuid;
          }
          // Referenced actions are skipped during error analysis, so no event reference is
          // recorded for them there.
          if (!instance.IsReference || !Analyzer.IsErrorAnalysis) {
            Event localRule = null;
            if (!instance.IsReference) {
              State localState = instance.FindContainerOfType<State>();
              // The local lookup searches the containing State, keyed by the sub-form instance
              // guid when one is set and otherwise by InstanceGuid. A match moves the owner to the
              // root reference.
              Guid stateOrSubFormInstanceGuid = instance.SubFormInstanceGuid != Guid.Empty ? instance.SubFormInstanceGuid : instance.InstanceGuid;
              localRule = GetEvent(localState, guidProperty, stateOrSubFormInstanceGuid, instance.SubFormGuid);
              if (localRule != null) {
                ownerRuleRef = _rootReference;
              }
            }

            EnsurePropertyExternalReference(out eventReference, actionProperty, ownerRuleRef, ReferenceType.Event, SFReferenceAs.ActionRule, 
                                            propertyItem, ruleProperty);
            if (localRule != null) {
              string name;
              string displayName;
              GetRuleName(localRule, out name, out displayName, true, null);
              // A locally found rule is marked resolved and takes its name and display name. When
              // GetRuleName yields an empty string, the name already on the reference is kept.
              eventReference.ReferenceStatus = ReferenceStatus.Resolved;
              eventReference.Name = string.IsNullOrEmpty(name) ? eventReference.Name : name;
              eventReference.DisplayName = string.IsNullOrEmpty(displayName) ? eventReference.DisplayName : displayName;
            }
          }
        }
      }

      Reference panelReference;
      actionProperty = instance.Properties.Get(PANEL_PROPERTY_NAME);
      if (actionProperty != null) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);
        if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(actionProperty.Value, out guidProperty)) {
          // An EvaluateExpression action with a form reference looks the panel up on that form
          // with an empty rule. Every other case keeps the action's rule.
          GlobalRule ruleForPanel = formReference != null && actionIsActionEvent ? new GlobalRule() : rule;
          EnsurePropertyExternalReference(out panelReference, actionProperty, formReference, ReferenceType.Panel, SFReferenceAs.ActionPanel, propertyItem, ruleForPanel);
        }
      }

      Reference processReference = null;
      actionProperty = instance.Properties.Get(PROCESS_NAME_PROPERTY_NAME);
      if (actionProperty != null) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);

        if (Mode == VisitorMode.GetReferences) {
          // The process is referenced by name with Guid.Empty, under the form or view context.
          // Rebind copies the bound name into ProcessName, and Unbind clears it to an empty
          // string.
          ReferenceItem processReferenceItem = EnsureReference(out processReference, SFReferenceAs.ActionProcess, parentContextRef,
                                                               propertyItem, ReferenceType.WorkflowProcess, Guid.Empty, actionProperty.Value, null);
          processReferenceItem.NameReference = new Accessor<string>(() => instance.ProcessName, name => instance.ProcessName = name);
          processReferenceItem.Rebind = boundReference => instance.ProcessName = boundReference.Name;
          processReferenceItem.Unbind = () => instance.ProcessName = string.Empty;
        }
      }

      actionProperty = instance.Properties.Get(ACTIVITY_FULL_NAME_PROPERTY_NAME);
      if (actionProperty != null) {
        Item propertyItem;
        Reference propertyReference;
        EnsureCurrentItemAndReference(actionProperty, ReferenceType.ActionProperty, Guid.Empty, actionProperty.Name, null, item, reference,
                                      out propertyItem, out propertyReference);

        if (Mode == VisitorMode.GetReferences) {
          string name;
          string displayName;
          // The activity full name is split so that its process part can be referenced. The
          // resulting process reference is then the parent of the activity reference. When both
          // this and the process name property are present, processReference ends up holding this
          // second one.
          SplitActivityFullName(actionProperty.Value, out name, out displayName);

          ReferenceItem processReferenceItem = EnsureReference(out processReference, SFReferenceAs.ActionProcess, parentContextRef, propertyItem,
                                                               ReferenceType.WorkflowProcess, Guid.Empty, name, null);
          processReferenceItem.NameReference = new Accessor<string>(() => instance.ProcessName, processName => instance.ProcessName = processName);
          processReferenceItem.Rebind = boundReference => instance.ProcessName = boundReference.Name;
          processReferenceItem.Unbind = () => instance.ProcessName = string.Empty;

          ReferenceItem activityReferenceItem = EnsureReference(SFReferenceAs.ActionProcessActivity, processReference, propertyItem, ReferenceType.WorkflowProcessActivity,
                                                                Guid.Empty, actionProperty.Value, actionProperty.DisplayValue);
          activityReferenceItem.NameReference = new Accessor<string>(() => instance.ActivityName, activityName => instance.ActivityName = activityName);
          activityReferenceItem.DisplayNameReference = new Accessor<string>(() => instance.ActivityDisplayName, activityDisplayName => instance.ActivityDisplayName = activityDisplayName);
          activityReferenceItem.Rebind = boundReference => {
            instance.ActivityName = boundReference.Name;
            instance.ActivityDisplayName = boundReference.DisplayName;
          };
          activityReferenceItem.Unbind = () => {
            instance.ActivityName = string.Empty;
            instance.ActivityDisplayName = string.Empty;
          };
        }
      }

      // With neither a form nor a view id, the action's own root stands in when it is a form or a
      // view. This only affects the filters, sorters and mappings below, not the references
      // already created above.
      if (reference != null && formReference == null && viewReference == null) {
        if (reference.Root.ReferenceType == ReferenceType.Form) {
          formReference = reference.Root;
        } else if (reference.Root.ReferenceType == ReferenceType.View) {
          viewReference = reference.Root;
        }
      }

      // Every property is visited again here, including the ids handled above; those fall through
      // to the generic visit at the end. Properties with an empty name or value are skipped.
      foreach (Property property in instance.Properties) {
        if (string.IsNullOrEmpty(property.Name) || string.IsNullOrEmpty(property.Value))
          continue;

        Reset(property);
        if (string.Equals(property.Name, HEADING_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(property.Name, SUBFORM_WIDTH_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(property.Name, SUBFORM_HEIGHT_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
        {
          // Heading, sub-form width and sub-form height may carry source-value XML and go through
          // the settings helper.
          VisitSettingsProperty(item, reference, property);
        }
        else
        if (string.Equals(property.Name, TARGET_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase)) {
          Item targetItem;
          Reference targetReference;
          EnsureCurrentItemAndReference(property, ReferenceType.ActionProperty, Guid.Empty, property.Name, property.DisplayValue, item, reference,
                                        out targetItem, out targetReference);
          // Target values that start with the source tag are parsed into source mappings. Each
          // mapping that is not DeclaredViewType is visited with every gathered reference. The
          // collection is then written back as XML, so changes made by the visitors persist in the
          // property. Unlike the settings helper, this runs in every mode.
          if (property.Value != null && property.Value.StartsWith(SOURCE_VALUE_START_TAG, StringComparison.OrdinalIgnoreCase)) {
            SourceMappingCollection sources = new SourceMappingCollection();
            sources.FromXml(property.Value);
            if (sources.Count > 0) {
              targetItem.Content = new ItemContent(ReferenceType.SourceValue, sources);
              foreach (SourceMapping source in sources) {
                if (source.SourceType != MappingSourceType.DeclaredViewType)
                  Visit(true, source, targetItem, targetReference, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
              }
              property.Value = sources.ToXml();
            }
          }
        }
        else
        if (string.Equals(property.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase)) {
          Item filterItem;
          Reference filterReference;
          EnsureCurrentItemAndReference(property, ReferenceType.ActionProperty, Guid.Empty, property.Name, property.DisplayValue, item, reference,
                                        out filterItem, out filterReference);

          Filters.Filter filter = Filters.Filter.FromXml(property.Value);
          // The filter's parent is the object reference. When there is none, it is the object
          // behind the view reference. If FromXml returns null, the filter item gets no content
          // and the property is left unchanged.
          Reference parentReferenceForFilter = objectReference;
          if (parentReferenceForFilter == null && viewReference != null) {
            parentReferenceForFilter = GetObjectReference(viewReference);
          }
          if (filter != null) {
            filterItem.Content = new ItemContent(ReferenceType.Filter, filter);
            Visit(filter, filterItem, reference, parentReferenceForFilter, methodReference, formReference, viewReference, controlReference, processReference);
            property.Value = filter.ToXml();
          }
        }
        else
        if (string.Equals(property.Name, ORDER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase)) {
          Item orderItem;
          Reference orderReference;
          EnsureCurrentItemAndReference(property, ReferenceType.ActionProperty, Guid.Empty, property.Name, property.DisplayValue, item, reference,
                                        out orderItem, out orderReference);

          // Sorters are visited against the method reference only. The property is rewritten only
          // when at least one sorter was parsed.
          Filters.SorterCollection sorters = Filters.SorterCollection.FromXml(property.Value);
          if (sorters != null && sorters.Count > 0) {
            orderItem.Content = new ItemContent(ReferenceType.Order, sorters);
            foreach (Filters.Sorter sorter in sorters) {
              Visit(sorter, orderItem, orderReference, methodReference);
            }
            property.Value = sorters.ToXml();
          }
        }
        else
        if (string.Equals(property.Name, GROUP_ID_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase)) {
          Item groupIdItem;
          Reference groupIdReference;
          EnsureCurrentItemAndReference(property, ReferenceType.ActionProperty, Guid.Empty, property.Name, property.DisplayValue, item, reference,
                                        out groupIdItem, out groupIdReference);

          Guid groupGuidProperty;
          if (Mode == VisitorMode.GetReferences && GuidHelper.TryParse(property.Value, out groupGuidProperty)) {
            // The validation group is rooted at the action's own root only when the action targets
            // no sub-form and no instance. Otherwise the root is null and the group is located
            // through the rule guids.
            Reference groupRootReference = instance.SubFormGuid == Guid.Empty && instance.InstanceGuid == Guid.Empty ? reference.Root : null;
            ReferenceItem groupReferenceItem = EnsureReference(SFReferenceAs.ActionValidationGroup, groupRootReference, groupIdItem, new GlobalRule(instance.InstanceGuid,
                                                               instance.SubFormGuid, instance.SubFormInstanceGuid), ReferenceType.ValidationGroup,
                                                               groupGuidProperty, property.NameValue, property.DisplayValue);
            groupReferenceItem.GuidReference = new Accessor<Guid>(() => instance.GroupGuid, groupGuid => instance.GroupGuid = groupGuid);
            groupReferenceItem.NameReference = new Accessor<string>(() => instance.GroupName, groupName => instance.GroupName = groupName);
            // Rebind and Unbind write GroupGuid only. GroupName is reached through the name
            // accessor.
            groupReferenceItem.Rebind = boundReference => instance.GroupGuid = boundReference.Guid;
            groupReferenceItem.Unbind = () => instance.GroupGuid = Guid.Empty;
          }
        }
        else {
          Visit(true, property, ReferenceType.ActionProperty, item, reference);
        }
      }

      bool targetPathValidation = false;

      if (!instance.IsReference) {
        foreach (Mapping parameter in instance.Parameters) {
          Visit(parameter, ReferenceType.ParameterMapping, item, reference, objectReference, methodReference, formReference, viewReference, controlReference,
                processReference, actionIsRemoteOperation);
          // For OpenView with a non-empty control guid, each parameter whose TargetPath parses as
          // a guid must equal that control guid. For example, a TargetPath naming a different
          // control marks the parameter as Error and sets the flag. A TargetPath that does not
          // parse is not checked.
          if (instance.ActionType == Eventing.ActionType.OpenView && controlReference != null && controlReference.Guid != Guid.Empty &&
            !string.IsNullOrEmpty(parameter.TargetPath))
          {
            Guid mappingTargetPath;
            if (GuidHelper.TryParse(parameter.TargetPath, out mappingTargetPath) && controlReference.Guid != mappingTargetPath) {
              string parameterErrorMessage = BuildValidationErrorMessage("TargetPath", INVALID_CONFIG_TOKEN);
              parameter.Validation.AddState(ValidationStatus.Error);
              parameter.Validation.AddMessage(parameterErrorMessage);
              targetPathValidation = true;
            }
          }
        }
      }

      // One Parameters error is added to the action no matter how many parameters failed, and the
      // parent chain is annotated as Error.
      if (targetPathValidation) {
        string errorMessage = BuildValidationErrorMessage("Parameters", INVALID_CONFIG_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(errorMessage);
        AnnotateParent(reference, ReferenceStatus.Error, item);
      }

      // During error analysis, results are skipped for a GoToSubFormView action whose view,
      // control and object references all exist and whose item state is Ok.
      bool omitResults = Analyzer.IsErrorAnalysis && instance.ActionType == Eventing.ActionType.GoToSubFormView &&
        viewReference != null && controlReference != null && objectReference != null && instance.ItemState == ActionItemState.Ok;

      // Referenced actions skip both parameters and results, but their handlers are still visited.
      if (!instance.IsReference && !omitResults) {
        foreach (Mapping result in instance.Results) {
          Visit(result, ReferenceType.ResultMapping, item, reference, objectReference, methodReference, formReference, viewReference, controlReference,
                processReference, actionIsRemoteOperation);
        }
      }

      foreach (Handler handler in instance.Handlers)
      {
        Visit(handler, item, reference);
      }
    }

    /// <summary>
    /// Ensures an item for a heading or sub-form size property in every mode. Source-value XML is
    /// parsed and visited only in GetReferences mode, and with no context references, unlike target
    /// values. Mappings of type DeclaredViewType are not visited. The reserialized XML replaces the
    /// property value only when at least one mapping was parsed.
    /// </summary>
    private void VisitSettingsProperty(Item item, Reference reference, Property settingsProperty) {
      if (settingsProperty == null)
        return;
      Item targetItem;
      Reference targetReference;
      EnsureCurrentItemAndReference(settingsProperty, ReferenceType.ActionProperty, Guid.Empty, settingsProperty.Name, null, item, reference,
                                    out targetItem, out targetReference);
      if (Mode == VisitorMode.GetReferences &&
            settingsProperty.Value != null && settingsProperty.Value.StartsWith(SOURCE_VALUE_START_TAG, StringComparison.OrdinalIgnoreCase)) {
        SourceMappingCollection sources = new SourceMappingCollection();
        sources.FromXml(settingsProperty.Value);
        if (sources.Count > 0) {
          targetItem.Content = new ItemContent(ReferenceType.SourceValue, sources);
          foreach (SourceMapping source in sources) {
            if (source.SourceType != MappingSourceType.DeclaredViewType)
              Visit(true, source, targetItem, targetReference, null, null, null, null, null, null);
          }
          settingsProperty.Value = sources.ToXml();
        }
      }
    }

    #endregion
  }
}
