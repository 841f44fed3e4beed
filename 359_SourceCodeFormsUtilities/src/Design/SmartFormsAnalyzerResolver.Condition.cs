/*
 * Walks handler functions and event-rule conditions and, in GetReferences mode, records what they
 * point to. Each Visit overload checks its arguments, calls Reset and hands the work to an
 * expression visitor with two callbacks. The first callback chooses the parent reference under
 * which a found expression is looked up. The second reacts to each found expression. Conditions
 * also register their own item and tie their subform and instance GUIDs to reference items. For
 * workflow-integrated conditions, each activity-bearing expression gets process and activity
 * reference items whose accessors read and write the expression's activity full name.
 */
namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

  using System;
  using System.IO.Compression;
  using System.Linq;
  using System.Resources;
  using Newtonsoft.Json;
  using SourceCode.Forms.Authoring;
  using SourceCode.Forms.Authoring.Conditions;
  using SourceCode.Forms.Authoring.Controls;
  using SourceCode.Forms.Authoring.Data.Schemas;
  using SourceCode.Forms.Authoring.Database;
  using SourceCode.Forms.Authoring.Eventing;
  using SourceCode.Forms.Authoring.Filters;
  using SourceCode.Forms.Authoring.Messaging;
  using SourceCode.Forms.Authoring.Rules;
  using SourceCode.Forms.Authoring.Serialization;
  using SourceCode.Forms.Management;
  using SourceCode.Framework.Rules.TaskEngine;
  using SourceCode.Framework.Serialization;
  using SourceCode.Hosting.Client.BaseAPI;
  using SourceCode.SmartObjects.Authoring;

  public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
  {
    /// <summary>Visits the specified instance.</summary>
    /// <param name="instance">The instance.</param>
    /// <param name="parentItem">Parent item.</param>
    /// <param name="parentReference">Parent reference.</param>
    /// <exception cref="ArgumentNullException">
    /// instance
    /// or
    /// parentItem
    /// or
    /// parentReference.
    /// </exception>
    private void Visit(HandlerFunction instance, Item parentItem, Reference parentReference)
    {
      if (instance is null)
      {
        throw new ArgumentNullException(nameof(instance));
      }

      if (parentItem is null)
      {
        throw new ArgumentNullException(nameof(parentItem));
      }

      // A parent reference is required only when collecting references; other modes accept null
      // here.
      if (this.Mode is VisitorMode.GetReferences && parentReference is null)
      {
        throw new ArgumentNullException(nameof(parentReference));
      }

      this.Reset(instance);
      // Both callbacks capture this variable: the second fills it from a Form-sourced property
      // expression and the first reads it. While it is still Guid.Empty, Control references get no
      // parent.
      Guid viewGuid = Guid.Empty;
      this.Visit(instance, parentItem, parentReference, (referenceType, guid, name, subFormGuid, instanceGuid) =>
      {
        // Only Control references are resolved, and they resolve to the View reference whose GUID
        // was parsed from a Form property expression; every other type returns null.
        return referenceType == ReferenceType.Control && viewGuid != Guid.Empty ? this.Analyzer.ReferenceContext.Get(ReferenceType.View, viewGuid) : null;
      }, (expression, expressionItem, expressionReference) =>
      {
        if (this.Mode is VisitorMode.GetReferences)
        {
          // The handler function's own item is linked to a subform or view instance only when at
          // least one of the two GUIDs is set. No further property handling follows for it.
          if (expressionItem.ReferenceType == ReferenceType.HandlerFunction)
          {
            if (instance.SubFormGuid != Guid.Empty || instance.InstanceGuid != Guid.Empty)
            {
              this.EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.HandlerFunction), expressionItem, instance.SubFormGuid, instance.InstanceGuid);
            }
            return;
          }

          if (expression is PropertyExpression propertyExpression)
          {
            if (propertyExpression.SourceType is PropertyExpressionSourceType.Form)
            {
              // A property expression sourced from the form carries the view GUID in SourceID, and
              // later control lookups use that GUID.
              GuidHelper.TryParse(propertyExpression.SourceID, out viewGuid);
            }
            else if (propertyExpression.SourceType is PropertyExpressionSourceType.ViewInstance)
            {
              // A view-instance property expression ties the expression item to the handler
              // function's subform and instance GUIDs.
              this.EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.HandlerFunction), expressionItem, instance.SubFormGuid, instance.InstanceGuid);
            }
          }
        }
      });
    }

    // ****************************************
    // * INTERNAL FORMS REFERENCES - CONDITION
    // ****************************************

    /// <summary>Visits the specified instance.</summary>
    /// <param name="instance">The instance.</param>
    /// <param name="parentItem">Parent item.</param>
    /// <param name="parentReference">Parent reference.</param>
    /// <exception cref="ArgumentNullException">
    /// instance
    /// or
    /// parentItem.
    /// </exception>
    private void Visit(Authoring.Eventing.Condition instance, Item parentItem, Reference parentReference)
    {
      if (instance is null)
      {
        throw new ArgumentNullException(nameof(instance));
      }

      if (parentItem is null)
      {
        throw new ArgumentNullException(nameof(parentItem));
      }

      if (this.Mode is VisitorMode.GetReferences && parentReference is null)
      {
        throw new ArgumentNullException(nameof(parentReference));
      }

      // Reset
      this.Reset(instance);

      // Find or register item and reference
      this.EnsureCurrentItemAndReference(instance, ReferenceType.Condition, instance.Guid, null, null, parentItem, parentReference, out Item currentItem, out Reference currentReference);

      // Subform and Instance name reference
      Reference subItemReference = null;
      if (this.Mode is VisitorMode.GetReferences)
      {
        // The returned reference serves below as the fallback parent for expressions that carry
        // neither a subform nor an instance GUID.
        subItemReference = this.EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.Condition), currentItem, instance.SubFormGuid, instance.InstanceGuid, out ReferenceItem subFormNameReference, out ReferenceItem instanceNameReference);
        // Accessors are attached only for a non-empty GUID. Rebind copies the target's GUID into
        // the condition, and Unbind resets it to Guid.Empty so the condition no longer names that
        // subform.
        if (subFormNameReference is not null && instance.SubFormGuid != Guid.Empty)
        {
          subFormNameReference.GuidReference = new Accessor<Guid>(() => instance.SubFormGuid, value => instance.SubFormGuid = value);
          subFormNameReference.Rebind = to => instance.SubFormGuid = to.Guid;
          subFormNameReference.Unbind = () => instance.SubFormGuid = Guid.Empty;
        }

        if (instanceNameReference is not null && instance.InstanceGuid != Guid.Empty)
        {
          instanceNameReference.GuidReference = new Accessor<Guid>(() => instance.InstanceGuid, value => instance.InstanceGuid = value);
          instanceNameReference.Rebind = to => instance.InstanceGuid = to.Guid;
          instanceNameReference.Unbind = () => instance.InstanceGuid = Guid.Empty;
        }
      }

      // The condition's NAME is matched against the workflow-integrated names ignoring case, so a
      // name that differs only in letter case still counts.
      string conditionName = instance.Properties[NAME];
      var isWfIntegrated = WorkflowConditionNamePropertyValues.Contains(conditionName, StringComparer.OrdinalIgnoreCase);

      foreach (Authoring.Property property in instance.Properties)
      {
        this.Visit(false, property, ReferenceType.ConditionProperty, currentItem, currentReference);
      }

      foreach (Authoring.Filters.Expression expression in instance.Expressions)
      {
        this.Visit(expression, currentItem, currentReference, (type, guid, name, subFormGuid, instanceGuid) =>
        {
          // The parent is resolved in this order: workflow activities resolve to their process,
          // reference conditions try subform and instance context, and otherwise the fallback
          // applies.
          if (isWfIntegrated && type == ReferenceType.WorkflowProcessActivity)
          {
            // Only the process part of the activity's full name is used, and the process is looked
            // up by name with no parent context.
            this.SplitActivityFullName(name, out string processName, out string activityName);
            return this.Analyzer.ReferenceContext.Get(null, ReferenceType.WorkflowProcess, processName);
          }

          // Subform/instance resolution applies only to reference conditions that carry both
          // GUIDs.
          if (instance.IsReference && subFormGuid != Guid.Empty && instanceGuid != Guid.Empty)
          {
            Reference subFormReference = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, instanceGuid);
            Reference instanceReference = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);

            if (subFormReference is not null && instanceReference is not null)
            {
              // The pair counts only when each reference's parent is the other one, either
              // directly or through its ContextDefinition. If either relationship fails,
              // resolution falls through to the final return.
              var isSFChild = subFormReference.Parent is not null && (subFormReference.Parent == instanceReference || subFormReference.Parent == instanceReference.ContextDefinition);
              var isInChild = instanceReference.Parent is not null && (instanceReference.Parent == subFormReference || instanceReference.Parent == subFormReference.ContextDefinition);
              if (isSFChild && isInChild)
              {
                if (guid != Guid.Empty)
                {
                  // The lookup is tried with the context GUIDs in subform-then-instance order and
                  // then reversed. The found reference's parent becomes the resolved parent.
                  Reference foundReference = this.Analyzer.ReferenceContext.Get(type, guid, subFormGuid, instanceGuid);
                  if (foundReference is not null)
                  {
                    return foundReference.Parent;
                  }

                  foundReference = this.Analyzer.ReferenceContext.Get(type, guid, instanceGuid, subFormGuid);
                  if (foundReference is not null)
                  {
                    return foundReference.Parent;
                  }
                }

                // If no GUID match was found, a name lookup is tried, first under the subform
                // reference and then under the instance reference.
                if (!string.IsNullOrEmpty(name))
                {
                  if (this.Analyzer.ReferenceContext.Get(subFormReference, type, name) is not null)
                  {
                    return subFormReference;
                  }

                  if (this.Analyzer.ReferenceContext.Get(instanceReference, type, name) is not null)
                  {
                    return instanceReference;
                  }
                }
              }
            }
          }

          // The fallback applies only when both GUIDs are empty, and it can be null outside
          // GetReferences mode, where subItemReference is never set. Any other unresolved case
          // returns null.
          return subFormGuid == Guid.Empty && instanceGuid == Guid.Empty ? subItemReference : null;
        }, (foundExpression, activityExpItem, activityExpRef) =>
        {
          if (this.Mode is not VisitorMode.GetReferences)
          {
            return;
          }

          if (isWfIntegrated)
          {
            // Only value expressions and property expressions sourced from submit-button
            // parameters are read for an activity full name.
            if (foundExpression is ValueExpression || (foundExpression is PropertyExpression pe && pe.SourceType is PropertyExpressionSourceType.SubmitButtonParameters))
            {
              this.GetActivityFullName(foundExpression, out string processName, out string activityName, out string processDisplayName, out string activityDisplayName);

              // Expressions with neither a process name nor a process display name produce no
              // references.
              if (string.IsNullOrEmpty(processName) && string.IsNullOrEmpty(processDisplayName))
              {
                return;
              }

              Reference processReference;
              // The process item is registered with the not-applicable GUID and fallback text. The
              // out processReference becomes the parent of the activity reference created below.
              ReferenceItem processItem = this.EnsureReference(out processReference, SFReferenceAs.PropertyExpressionSource, null, activityExpItem, ReferenceType.WorkflowProcess, Analyzer.NotApplicableGuid, processName, "___(N\\A)___");
              // The getter re-reads the expression on every call, so it reflects edits made
              // through the other delegates.
              processItem.NameReference = new Accessor<string>(() =>
              {
                this.GetActivityFullName(foundExpression, out string processName, out string _, out string _, out string _);
                return processName;
              }, value =>
              {
                // The setter replaces only the process name and writes it back together with the
                // existing display names.
                this.GetActivityFullName(foundExpression, out string processName, out string _, out string processDisplayName, out string activityDisplayName);
                processName = value;
                this.SetActivityFullName(foundExpression, processName, processDisplayName, activityDisplayName);
              });
              // Rebind takes the new process name from the target reference, keeping the current
              // display names.
              processItem.Rebind = to =>
              {
                this.GetActivityFullName(foundExpression, out string processName, out string _, out string processDisplayName, out string activityDisplayName);
                processName = to.Name;
                this.SetActivityFullName(foundExpression, processName, processDisplayName, activityDisplayName);
              };
              processItem.Unbind = () =>
              {
                this.GetActivityFullName(foundExpression, out string processName, out string _, out string processDisplayName, out string activityDisplayName);
                // Unbind empties only the process name, leaving both display names in place.
                processName = string.Empty;
                this.SetActivityFullName(foundExpression, processName, processDisplayName, activityDisplayName);
              };

              // The activity reference is nested under the process reference, so the process
              // reference has to be created first.
              ReferenceItem activityItem = this.EnsureReference(SFReferenceAs.PropertyExpressionSource, processReference, activityExpItem, ReferenceType.WorkflowProcessActivity, Analyzer.NotApplicableGuid, activityName, "___(N\\A)___");
              activityItem.NameReference = new Accessor<string>(() =>
              {
                this.GetActivityFullName(foundExpression, out string _, out string activityName, out string _, out string _);
                return activityName;
              }, value =>
              {
                this.GetActivityFullName(foundExpression, out string processName, out string _, out string processDisplayName, out string activityDisplayName);
                processDisplayName = value;
                this.SetActivityFullName(foundExpression, processName, processDisplayName, activityDisplayName);
              });
              // Rebind splits the target's full name into its process and activity parts and
              // writes them back with the target's display name.
              activityItem.Rebind = to =>
              {
                this.SplitActivityFullName(to.Name, out string processName, out string activityName);
                this.SetActivityFullName(foundExpression, processName, activityName, to.DisplayName);
              };
              // Unbind clears every part of the activity full name by passing null for each.
              activityItem.Unbind = () => this.SetActivityFullName(foundExpression, null, null, null);
            }
          }
        });
      }
    }
  }
}
