/*
 * Turns one rule-designer eventing Action into a RuleHelper.Context that names the rule-action
 * template it matches and carries the form, view, control, object, panel or process details that
 * template needs. BuildContext first copies the action's identifiers and resolves the owning
 * event. It then branches on the action type and on which of the action's GUIDs, method name, item
 * state, results and design-template property are set. Along the way the Resolve* and
 * GetSubFormAction helpers write their results onto the same context object, and later steps read
 * those results back. A matched name is then passed to ResolveAction and BuildActionFriendlyName,
 * and any exception is logged rather than thrown.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using SourceCode.Clients.Security;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Forms.Utilities
{
    public partial class RuleHelper : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Builds and returns a Context for the given action. The returned object is always
        /// non-null, even when resolution fails part-way, because failures are caught and logged
        /// instead of being rethrown. Callers should therefore treat an empty or missing
        /// RuleActionName as "not recognised or not resolved" rather than expecting an exception.
        /// </summary>
        public RuleHelper.Context BuildContext(SourceCode.Forms.Authoring.Eventing.Action action)
        {
            // The identifiers are copied before the try block, so even a context returned after a
            // failure still carries the instance, subform and view GUIDs and the original action.
            var context = new Context();
            context.InstanceGuid = action.InstanceGuid;
            context.SubformGuid = action.SubFormGuid;
            context.SubformInstanceGuid = action.SubFormInstanceGuid;
            context.Action = action;
            context.viewGuid = action.ViewGuid;
            // Everything below shares one catch. An exception in any lookup, GUID parse or
            // process-name split stops the rest of the resolution, including the friendly-name
            // steps at the end, and the context is returned as filled so far.
            try
            {
                // The event is resolved first because most branches below read context.Event,
                // mainly Event.View, to choose between form-level and view-level resolution.
                // EventGuid is taken from it straight away.
                context.Event = GetEvent(action);
                context.EventGuid = context.Event.Guid;
                // Referenced actions of the Transfer or Code type are passed to
                // MergeReferencedAction before the switch reads any of their properties. That way
                // the classification below works on the action as it stands after the merge, not
                // before it.
                if (action.IsReference)
                {
                    if (action.ActionType == ActionType.Transfer || action.ActionType == ActionType.Code)
                    {
                        MergeReferencedAction(action);
                    }
                }
                // Each case sets RuleActionName, and most also fill in the form, view, control or
                // object on the context. Several cases build the name in steps: a prefix such as
                // "Sub" or "SubForm" is set first and a fixed suffix is appended afterwards.
                switch (action.ActionType)
                {
                    // Rule flow-control actions need no target resolution. They get only a fixed
                    // name, and that name still goes through ResolveAction and
                    // BuildActionFriendlyName after the switch.
                    case ActionType.RuleExit:
                        context.RuleActionName = "RuleExit";
                        break;
                    case ActionType.RuleContinue:
                        context.RuleActionName = "RuleContinue";
                        break;
                    // Code actions are told apart by which GUIDs are set. The else-if chain is
                    // checked in order and the first match wins, so the order of branches and
                    // their exact conditions decide the template. A rule-execute action is
                    // recognised first by its "EventID" property, before any of the GUID patterns
                    // are tested.
                    case ActionType.Code:
                        if (action.Properties.Contains("EventID"))
                        {
                            // The "EventID" value is parsed with the Guid string constructor. A
                            // malformed value throws, and the outer catch logs it, leaving
                            // TargetEventGuid and the name unset.
                            context.TargetEventGuid = new Guid(action.Properties["EventID"]);
                            Authoring.Eventing.Event targetEvent;
                            // A "DesignTemplate" of "ServerRuleExecute" switches every name chosen
                            // in this branch to its "Server" variant, for example
                            // "ServerRuleExecute" instead of "RuleExecute".
                            var isServerRule = action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerRuleExecute";
                            // This first lookup gives targetEvent a value. In the same-form and
                            // same-view paths below it is replaced by a lookup against the
                            // resolved form or view. Only the opened-subform path keeps this
                            // value.
                            targetEvent = GetEvent(Origin, context);
                            // The returned sub-form action is used only for the opened-form
                            // friendly name below. The checks that follow read
                            // context.SubItemAction instead.
                            var subformAction = GetSubFormAction(context, action.SubFormGuid, context.Event);

                            // A non-empty SubFormGuid means the rule being executed belongs to a
                            // sub-form or sub-view opened from this one. An empty SubFormGuid
                            // means the rule is on the current form or view.
                            if (action.SubFormGuid != Guid.Empty)
                            {
                                // A sub-item action with no form GUID is handled like a rule on
                                // the current form or view. SubItemAction is cleared so later
                                // steps do not treat the context as a sub-form one.
                                if (context.SubItemAction.FormGuid == Guid.Empty)
                                {
                                    context.SubItemAction = null;
                                    context.RuleActionName = isServerRule ? "ServerRuleExecute" : "RuleExecute";
                                    // Form-level events have no view. In that case the rule is
                                    // looked up on the resolved form; otherwise the view is
                                    // resolved from the action and the rule is looked up on it.
                                    if (context.Event.View == null)
                                    {
                                        ResolveForm(context, context.Event);
                                        targetEvent = GetEvent(context.Form, context);
                                    }
                                    else
                                    {
                                        ResolveView(context, action);
                                        targetEvent = GetEvent(context.View, context);
                                    }
                                }
                                else
                                {
                                    // For an opened sub-form, the external form and its view are
                                    // resolved from the context and the name becomes
                                    // "OpenedFormRuleExecute" or "ServerOpenedFormRuleExecute".
                                    // The friendly event name comes from the sub-form action found
                                    // above.
                                    ResolveExternalForm(context, null);
                                    ResolveFormView(context, null);
                                    context.RuleActionName = isServerRule ? "ServerOpenedFormRuleExecute" : "OpenedFormRuleExecute";
                                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(subformAction);
                                }
                            }
                            else
                            {
                                context.RuleActionName = isServerRule ? "ServerRuleExecute" : "RuleExecute";
                                if (context.Event.View == null)
                                {
                                    ResolveForm(context, context.Event);
                                    targetEvent = GetEvent(context.Form, context);
                                }
                                else
                                {
                                    ResolveView(context, action);
                                    targetEvent = GetEvent(context.View, context);
                                }
                            }

                            // When a target event was found, its computed friendly name is written
                            // back into its own "RuleFriendlyName" property. The context then
                            // copies it from there, so both hold the same value.
                            if (targetEvent != null)
                            {
                                targetEvent.Properties.Set("RuleFriendlyName", GetRuleFriendlyName(targetEvent));
                                context.RuleFriendlyName = targetEvent.Properties["RuleFriendlyName"];
                            }
                        }
                        else if (action.ViewGuid != Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.SubFormGuid != Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.ObjectGuid == Guid.Empty
                                 && action.ControlGuid == Guid.Empty
                                 && action.ItemState == ActionItemState.None)
                        {
                            // This branch matches a view method called on a sub-form or sub-view:
                            // a view and method are set, a sub-form is set, there is no panel,
                            // object or control, and no item state. The sub-item action found here
                            // decides whether the target is a sub-view or a view inside an opened
                            // form.
                            GetSubFormAction(context, action.SubFormGuid, context.Event);

                            // When no sub-item action is found, no name is set. RuleActionName
                            // stays as it was, so the resolution and friendly-name steps after the
                            // switch are skipped if it is empty.
                            if (context.SubItemAction != null)
                            {
                                // A sub-item with no form GUID is a sub-view. Only the external
                                // view is resolved, and the name gets "Server" when the design
                                // template is "ServerViewExecute".
                                if (context.SubItemAction.FormGuid == Guid.Empty)
                                {
                                    ResolveExternalView(context, null);
                                    if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewExecute")
                                    {
                                        context.RuleActionName = "ServerSubViewEventAction";
                                    }
                                    else
                                    {
                                        context.RuleActionName = "SubViewEventAction";
                                    }
                                }
                                else
                                {
                                    // A sub-item with a form GUID is an opened form. The name is
                                    // chosen first, then the external form is resolved and after
                                    // it the view inside that form; ResolveFormView runs after the
                                    // form is resolved.
                                    if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewExecute")
                                    {
                                        context.RuleActionName = "ServerOpenedFormViewMethodExecute";
                                    }
                                    else
                                    {
                                        context.RuleActionName = "OpenedFormViewMethodExecute";
                                    }
                                    ResolveExternalForm(context, null);
                                    ResolveFormView(context, null);
                                }

                                // The friendly event name is taken from the sub-item action for
                                // both the sub-view and the opened-form case.
                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                        }
                        else if (action.ViewGuid != Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid == Guid.Empty
                                 && action.ObjectGuid == Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.ItemState != ActionItemState.None)
                        {
                            // This branch covers view methods that run against list items
                            // (ItemState set) with no object, control or panel. The name is built
                            // from a location prefix plus "ViewMethodExecuteItemsState".
                            if (context.SubformGuid != Guid.Empty)
                            {
                                // Sub-form case: the prefix starts as "Sub" and gets "Form" or
                                // "View" depending on the sub-item action's form GUID. So the
                                // final name is either "SubFormViewMethodExecuteItemsState" or
                                // "SubViewViewMethodExecuteItemsState".
                                context.RuleActionName = "Sub";
                                var subetAction = GetSubFormAction(context, action.SubFormGuid, context.Event);
                                if (context.SubItemAction.FormGuid != Guid.Empty)
                                {
                                    ResolveExternalForm(context, null);
                                    ResolveFormView(context, null);
                                    context.RuleActionName = context.RuleActionName + "Form";
                                }
                                else
                                {
                                    ResolveExternalView(context, null);
                                    context.RuleActionName = context.RuleActionName + "View";
                                }

                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                            else if (context.Event.View == null)
                            {
                                ResolveForm(context, context.Event);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveView(context, action);
                            }

                            context.RuleActionName = context.RuleActionName + "ViewMethodExecuteItemsState";
                        }
                        else if (action.ViewGuid != Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid == Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.ObjectGuid != Guid.Empty
                                 && action.ItemState != ActionItemState.None)
                        {
                            // Same item-state pattern as the previous branch, but with an object
                            // GUID set, so the suffix is "ObjectMethodExecuteItemsState". The
                            // object's identity is copied from the "ObjectID" property as well.
                            if (action.SubFormGuid != Guid.Empty)
                            {
                                context.RuleActionName = "Sub";
                                var subetAction = GetSubFormAction(context, action.SubFormGuid, context.Event);
                                if (context.SubItemAction.FormGuid != Guid.Empty)
                                {
                                    ResolveExternalForm(context, null);
                                    ResolveFormView(context, null);
                                    context.RuleActionName = context.RuleActionName + "Form";
                                }
                                else
                                {
                                    context.RuleActionName = context.RuleActionName + "View";
                                    ResolveExternalView(context, null);
                                }

                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                            else if (context.Event.View == null)
                            {
                                ResolveForm(context, context.Event);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveView(context, action);
                            }

                            context.RuleActionName = context.RuleActionName + "ObjectMethodExecuteItemsState";
                            // The "ObjectID" property supplies both forms of the object's name:
                            // NameValue becomes the system name and DisplayValue the display name.
                            // ObjectGuid itself comes from the action.
                            var objectIdProperty = action.Properties.Get("ObjectID");
                            context.ObjectGuid = action.ObjectGuid;
                            context.ObjectSystemName = objectIdProperty.NameValue;
                            context.ObjectName = objectIdProperty.DisplayValue;
                        }
                        else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method) && action.FormGuid == Guid.Empty && action.ControlGuid == Guid.Empty && action.PanelGuid == Guid.Empty && action.ObjectGuid == Guid.Empty && action.SubFormGuid == Guid.Empty && action.ItemState == ActionItemState.None)
                        {
                            // Plain view method on the current form or view: this branch requires
                            // no form, control, panel, object or sub-form, and no item state. The
                            // "ServerViewExecute" design template picks the server-side name.
                            if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewExecute")
                            {
                                context.RuleActionName = "ServerViewMethodExecute";
                            }
                            else
                            {
                                context.RuleActionName = "ViewMethodExecute";
                            }

                            // A form-level event resolves the form and then the view inside it. A
                            // view-level event resolves the view straight from the action.
                            if (context.Event.View == null)
                            {
                                ResolveForm(context, context.Event);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveView(context, action);
                            }
                        }
                        else if (action.ViewGuid != Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid != Guid.Empty
                                 && action.ObjectGuid != Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.SubFormGuid == Guid.Empty
                                 && action.FormGuid == Guid.Empty
                                 && action.ItemState == ActionItemState.None
                                 && action.Results.Count > 0)
                        {
                            // A list control filled from an object method (control and object set,
                            // results mapped, no sub-form) is a "ViewListControlPopulation". The
                            // "ServerControlPopulation" design template selects the server
                            // variant.
                            if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerControlPopulation")
                            {
                                context.RuleActionName = "ServerViewListControlPopulation";
                            }
                            else
                            {
                                context.RuleActionName = "ViewListControlPopulation";
                            }

                            var objectIdProperty = action.Properties.Get("ObjectID");
                            context.ObjectGuid = action.ObjectGuid;
                            context.ObjectSystemName = objectIdProperty.NameValue;
                            context.ObjectName = objectIdProperty.DisplayValue;
                            if (context.Event.View == null)
                            {
                                ResolveForm(context, context.Event);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveView(context, action);
                            }

                            // When no view was resolved, an empty ControlCollection is passed so
                            // that ResolveControl always gets a collection to search.
                            ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                            if (context.Control != null)
                            {
                                // A resolved control is kept only if it has an "AssociationSO"
                                // property. Otherwise context.Control is cleared, so
                                // list-population templates only refer to controls with an
                                // association.
                                if (context.Control.Properties["AssociationSO"] == null)
                                {
                                    context.Control = null;
                                }
                            }
                        }
                        else if (action.ViewGuid != Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid != Guid.Empty
                                 && action.ObjectGuid != Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.SubFormGuid != Guid.Empty
                                 && action.ItemState == ActionItemState.None
                                 && action.Results.Count > 0)
                        {
                            // Same population pattern, but inside a sub-form. The object details
                            // are copied before the sub-item check, so they are present even when
                            // no sub-item action is found.
                            GetSubFormAction(context, action.SubFormGuid, context.Event);

                            var objectIdProperty = action.Properties.Get("ObjectID");
                            context.ObjectGuid = action.ObjectGuid;
                            context.ObjectSystemName = objectIdProperty.NameValue;
                            context.ObjectName = objectIdProperty.DisplayValue;

                            // Without a sub-item action this branch sets no name and resolves no
                            // control. With one, it chooses between sub-view and sub-form names,
                            // each with an optional "Server" prefix.
                            if (context.SubItemAction != null)
                            {
                                if (context.SubItemAction.FormGuid == Guid.Empty)
                                {
                                    if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerControlPopulation")
                                    {
                                        context.RuleActionName = "ServerSubViewListControlPopulation";
                                    }
                                    else
                                    {
                                        context.RuleActionName = "SubViewListControlPopulation";
                                    }

                                    ResolveExternalView(context, null);
                                }
                                else
                                {
                                    if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerControlPopulation")
                                    {
                                        context.RuleActionName = "ServerSubFormListControlPopulation";
                                    }
                                    else
                                    {
                                        context.RuleActionName = "SubFormListControlPopulation";
                                    }

                                    ResolveExternalForm(context, null);
                                    ResolveFormView(context, null);
                                }

                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                                // The control is searched in the view just resolved, which is
                                // either the external view or the view inside the opened form, and
                                // it is again dropped if it has no "AssociationSO" property.
                                ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                                if (context.Control != null)
                                {
                                    if (context.Control.Properties["AssociationSO"] == null)
                                    {
                                        context.Control = null;
                                    }
                                }
                            }
                        }
                        else if (action.ViewGuid != Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid != Guid.Empty
                                 && action.ObjectGuid != Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && (action.ItemState == ActionItemState.Row || action.ItemState == ActionItemState.AllRows))
                        {
                            // Control-bound methods that run per row or over all rows. When a
                            // sub-form is involved, the prefix depends on the sub-item action: a
                            // view GUID gives "Sub" and a form GUID gives "SubForm".
                            if (context.SubformGuid != Guid.Empty)
                            {
                                var subformAction = GetSubFormAction(context, action.SubFormGuid, context.Event);
                                // If no sub-item action is found, or it has neither GUID, no
                                // prefix is set and the final name is the bare suffix, with no
                                // external form or view resolved.
                                if (context.SubItemAction != null)
                                {
                                    if (context.SubItemAction.ViewGuid != Guid.Empty)
                                    {
                                        context.RuleActionName = "Sub";
                                        ResolveExternalView(context, null);
                                    }
                                    else if (context.SubItemAction.FormGuid != Guid.Empty)
                                    {
                                        context.RuleActionName = "SubForm";
                                        ResolveExternalForm(context, null);
                                        ResolveFormView(context, null);
                                    }
                                }

                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                            else if (context.Event.View == null)
                            {
                                ResolveForm(context, context.Event);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveView(context, action);
                            }

                            // The suffix is appended after every path. For example, a sub-form
                            // with a form GUID gives "SubForm" +
                            // "ViewControlMethodExecuteItemsState" =
                            // "SubFormViewControlMethodExecuteItemsState".
                            context.RuleActionName = context.RuleActionName + "ViewControlMethodExecuteItemsState";
                            var objectIdProperty = action.Properties.Get("ObjectID");
                            context.ObjectGuid = action.ObjectGuid;
                            context.ObjectSystemName = objectIdProperty.NameValue;
                            context.ObjectName = objectIdProperty.DisplayValue;
                            ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                        }
                        else if (action.ViewGuid != Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid != Guid.Empty
                                 && action.ObjectGuid != Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.ItemState == ActionItemState.None
                                 && action.Results.Count == 0)
                        {
                            // Control and object set with no mapped results (Results.Count == 0)
                            // is treated as pre-loading list data. An empty SubFormGuid means the
                            // control lives on the current form or view.
                            if (action.SubFormGuid.Equals(Guid.Empty))
                            {
                                context.RuleActionName = "ViewListControlPreLoadData";
                                var objectIdProperty = action.Properties.Get("ObjectID");
                                context.ObjectGuid = action.ObjectGuid;
                                context.ObjectSystemName = objectIdProperty.NameValue;
                                context.ObjectName = objectIdProperty.DisplayValue;

                                if (context.Event.View == null)
                                {
                                    ResolveForm(context, context.Event);
                                    ResolveFormView(context, null);
                                }
                                else
                                {
                                    ResolveView(context, action);
                                }

                                ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                                if (context.Control != null)
                                {
                                    if (context.Control.Properties["AssociationSO"] == null)
                                    {
                                        context.Control = null;
                                    }
                                }
                            }
                            else
                            {
                                // Sub-form pre-load: the object details are always copied, but the
                                // name, view and control are resolved only when a sub-item action
                                // is found.
                                var subetAction = GetSubFormAction(context, action.SubFormGuid, context.Event);
                                var objectIdProperty = action.Properties.Get("ObjectID");
                                context.ObjectGuid = action.ObjectGuid;
                                context.ObjectSystemName = objectIdProperty.NameValue;
                                context.ObjectName = objectIdProperty.DisplayValue;
                                if (context.SubItemAction != null)
                                {
                                    if (context.SubItemAction.FormGuid == Guid.Empty)
                                    {
                                        // Unlike the other sub-view paths, this one passes the
                                        // action to ResolveExternalView instead of null.
                                        ResolveExternalView(context, action);
                                        context.RuleActionName = "SubViewListControlPreLoadData";
                                    }
                                    else
                                    {
                                        context.RuleActionName = "SubFormViewListControlPreLoadData";
                                        ResolveExternalForm(context, null);
                                        ResolveFormView(context, null);
                                    }

                                    ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                                    if (context.Control != null)
                                    {
                                        if (context.Control.Properties["AssociationSO"] == null)
                                        {
                                            context.Control = null;
                                        }
                                    }

                                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                                }
                            }
                        }
                        else if (action.ViewGuid == Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid == Guid.Empty
                                 && action.ObjectGuid != Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.FormGuid == Guid.Empty
                                 && action.ItemState == ActionItemState.None)
                        {
                            // An object method with no view, control, panel or form, and no item
                            // state, calls the object directly. "ServerObjectMethodExecute" in the
                            // design template picks the server name.
                            if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerObjectMethodExecute")
                            {
                                context.RuleActionName = "ServerObjectMethodExecute";
                            }
                            else
                            {
                                context.RuleActionName = "ObjectMethodExecute";
                            }

                            var objectIdProperty = action.Properties.Get("ObjectID");
                            context.ObjectGuid = action.ObjectGuid;
                            context.ObjectSystemName = objectIdProperty.NameValue;
                            context.ObjectName = objectIdProperty.DisplayValue;
                        }
                        else if (action.ViewGuid == Guid.Empty
                                 && !string.IsNullOrEmpty(action.Method)
                                 && action.ControlGuid == Guid.Empty
                                 && action.ObjectGuid == Guid.Empty
                                 && action.PanelGuid == Guid.Empty
                                 && action.FormGuid != Guid.Empty
                                 && action.ItemState == ActionItemState.None)
                        {
                            // A form method. With a sub-form, the external form is resolved and
                            // the prefix is "Sub"; otherwise the current form is resolved and no
                            // prefix is set.
                            if (action.SubFormGuid != Guid.Empty)
                            {
                                var subetAction = GetSubFormAction(context, action.SubFormGuid, context.Event);
                                ResolveExternalForm(context, null);
                                context.RuleActionName = "Sub";
                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                            else
                            {
                                ResolveForm(context, context.Event);
                            }

                            // The result is "SubFormExecute" for a sub-form and "FormExecute"
                            // otherwise, assuming RuleActionName was still empty at this point.
                            context.RuleActionName = context.RuleActionName + "FormExecute";
                        }

                        break;
                    case ActionType.PopulateDataControl:
                        // Populating a list control from data follows the same layout as the
                        // pre-load branch of Code actions, with the "PopulateFromData" names in
                        // place of "PreLoadData".
                        if (action.SubFormGuid.Equals(Guid.Empty))
                        {
                            context.RuleActionName = "ViewListControlPopulateFromData";
                            var objectIdProperty = action.Properties.Get("ObjectID");
                            context.ObjectGuid = action.ObjectGuid;
                            context.ObjectSystemName = objectIdProperty.NameValue;
                            context.ObjectName = objectIdProperty.DisplayValue;

                            if (context.Event.View == null)
                            {
                                ResolveForm(context, context.Event);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveView(context, action);
                            }

                            ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                            if (context.Control != null)
                            {
                                if (context.Control.Properties["AssociationSO"] == null)
                                {
                                    context.Control = null;
                                }
                            }
                        }
                        else
                        {
                            // For a sub-form, the object details, view, control and name are all
                            // set only when a sub-item action is found; otherwise the context
                            // keeps only what was copied at the start.
                            GetSubFormAction(context, action.SubFormGuid, context.Event);
                            if (context.SubItemAction != null)
                            {
                                var objectIdProperty = action.Properties.Get("ObjectID");
                                context.ObjectGuid = action.ObjectGuid;
                                context.ObjectSystemName = objectIdProperty.NameValue;
                                context.ObjectName = objectIdProperty.DisplayValue;
                                if (context.SubItemAction.FormGuid == Guid.Empty)
                                {
                                    ResolveExternalView(context, null);
                                    context.RuleActionName = "SubViewListControlPopulateFromData";
                                }
                                else
                                {
                                    context.RuleActionName = "SubFormViewListControlPopulateFromData";
                                    ResolveExternalForm(context, null);
                                    ResolveFormView(context, null);
                                }

                                ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                                if (context.Control != null)
                                {
                                    if (context.Control.Properties["AssociationSO"] == null)
                                    {
                                        context.Control = null;
                                    }
                                }

                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                        }

                        break;
                    case ActionType.SubViewOpen:
                        // Opening a sub-view always resolves the external view. A method on the
                        // action turns the name into "SubViewOpenMethodExecute". The friendly
                        // event name is built from the action itself rather than a looked-up
                        // sub-item.
                        ResolveExternalView(context, null);
                        context.RuleActionName = "SubViewOpen";
                        if (!string.IsNullOrEmpty(action.Method))
                        {
                            context.RuleActionName = context.RuleActionName + "MethodExecute";
                        }
                        context.EventFriendlyName = GetEventFriendlyNameForSubForm(action);
                        break;
                    case ActionType.SubViewClose:
                        // Only a "CloseTarget" of exactly "Form" closes a subform. Any other
                        // value, or a missing one, is treated as closing the browser.
                        if (action.Properties["CloseTarget"] != null && action.Properties["CloseTarget"] == "Form")
                        {
                            // When a view method runs on close, a non-empty InstanceGuid means the
                            // view lives on the form, so the form and its view are resolved.
                            // Otherwise the view is resolved from the action.
                            if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method))
                            {
                                context.RuleActionName = "SubViewCloseMethodExecute";
                                if (action.InstanceGuid != Guid.Empty)
                                {
                                    ResolveForm(context, context.Event);
                                    ResolveFormView(context, null);
                                }
                                else
                                {
                                    ResolveView(context, action);
                                }
                            }
                            else
                            {
                                context.RuleActionName = "SubformClose";
                            }

                            context.EventFriendlyName = GetEventFriendlyNameForSubForm(action);
                        }
                        else
                        {
                            context.RuleActionName = "BrowserClose";
                        }

                        break;
                    case ActionType.Navigate:
                        // A non-empty "Url" property means browsing to an external address.
                        // Without it the action navigates to another form, which is resolved, and
                        // a method on the action also resolves that form's view and adds
                        // "ViewMethodExecute" to the name.
                        if (!string.IsNullOrEmpty(action.Properties["Url"]))
                        {
                            context.RuleActionName = "BrowserNavigate";
                        }
                        else
                        {
                            ResolveExternalForm(context, null);
                            context.RuleActionName = "FormNavigation";
                            if (!string.IsNullOrEmpty(action.Method))
                            {
                                context.RuleActionName = context.RuleActionName + "ViewMethodExecute";
                                ResolveFormView(context, null);
                            }
                        }

                        break;
                    case ActionType.Transfer:
                        // Transfer actions are classified entirely by
                        // ResolveTransferActionTemplate, which receives the same context to fill.
                        this.ResolveTransferActionTemplate(action, context);
                        break;
                    case ActionType.Focus:
                        // Focus actions target either a panel (PanelGuid set) or a view (ViewGuid
                        // set). When neither is set, no name is assigned.
                        if (action.PanelGuid != Guid.Empty)
                        {
                            // A "ServerPanelFocus" template: in a sub-form the external form is
                            // resolved only when a sub-item action is found; otherwise the current
                            // form is resolved. Either way the panel is resolved afterwards.
                            if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerPanelFocus")
                            {
                                if (action.SubFormGuid != Guid.Empty)
                                {
                                    context.RuleActionName = "ServerSubFormPanelFocus";
                                    GetSubFormAction(context, action.SubFormGuid, context.Event);
                                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);

                                    if (context.SubItemAction != null)
                                    {
                                        ResolveExternalForm(context, null);
                                    }
                                }
                                else
                                {
                                    ResolveForm(context, context.Event);
                                    context.RuleActionName = "ServerPanelFocus";
                                }

                                ResolvePanel(context, action);
                            }
                            else
                            {
                                // A form GUID with no sub-form means focusing a panel on another
                                // form reached by navigation.
                                if (action.FormGuid != Guid.Empty && action.SubFormGuid == Guid.Empty)
                                {
                                    context.RuleActionName = "FormNavigationPanelFocus";
                                    ResolveExternalForm(context, null);
                                    ResolvePanel(context, action);
                                }
                                else
                                {
                                    if (action.SubFormGuid != Guid.Empty)
                                    {
                                        context.RuleActionName = "SubForm";
                                        GetSubFormAction(context, action.SubFormGuid, context.Event);
                                        context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                                        if (context.SubItemAction != null)
                                        {
                                            // A sub-item action that points to a different,
                                            // non-empty form than the action means navigation. The
                                            // prefix becomes "FormNavigation" and the action is
                                            // passed to ResolveExternalForm; otherwise the
                                            // sub-form's own form is resolved.
                                            if (context.SubItemAction.FormGuid != action.FormGuid && action.FormGuid != Guid.Empty)
                                            {
                                                context.RuleActionName = "FormNavigation";
                                                ResolveExternalForm(context, action);
                                            }
                                            else
                                            {
                                                ResolveExternalForm(context, null);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ResolveForm(context, context.Event);
                                    }

                                    // The prefix is "SubForm", "FormNavigation" or nothing, so the
                                    // name becomes "SubFormPanelFocus", "FormNavigationPanelFocus"
                                    // or "PanelFocus".
                                    context.RuleActionName = context.RuleActionName + "PanelFocus";
                                }

                                ResolvePanel(context, action);
                            }
                        }
                        else if (action.ViewGuid != Guid.Empty)
                        {
                            // View focus mirrors panel focus: the server template, then navigation
                            // to another form, then the sub-form or current form. Each path
                            // resolves the form first and the view within it afterwards.
                            if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewFocus")
                            {
                                if (action.SubFormGuid != Guid.Empty)
                                {
                                    context.RuleActionName = "ServerSubFormViewFocus";
                                    GetSubFormAction(context, action.SubFormGuid, context.Event);
                                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);

                                    if (context.SubItemAction != null)
                                    {
                                        ResolveExternalForm(context, null);
                                    }
                                }
                                else
                                {
                                    ResolveForm(context, context.Event);
                                    context.RuleActionName = "ServerViewFocus";
                                }

                                ResolveFormView(context, null);
                            }
                            else if (action.FormGuid != Guid.Empty)
                            {
                                // With a form GUID on the action, the target view is on another
                                // form, so that form is resolved before its view.
                                context.RuleActionName = "FormNavigationViewFocus";
                                ResolveExternalForm(context, null);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                // In the remaining case, the external form is resolved whenever a
                                // sub-form GUID is set, even if no sub-item action was found;
                                // otherwise the current form is resolved.
                                if (action.SubFormGuid != Guid.Empty)
                                {
                                    GetSubFormAction(context, action.SubFormGuid, context.Event);
                                    ResolveExternalForm(context, null);
                                }
                                else
                                {
                                    ResolveForm(context, context.Event);
                                }

                                ResolveFormView(context, null);
                                context.RuleActionName = "ViewFocus";
                            }
                        }

                        break;
                    case ActionType.MessageBoxQuestion:
                        // Question and message-box actions need no target resolution. Only the
                        // "MessageLocation" value "Popup" picks the alert; any other value,
                        // including a missing one, gives "BrowseMessage".
                        context.RuleActionName = "ShowConfirmation";
                        break;
                    case ActionType.MessageBox:
                        if (action.Properties["MessageLocation"] == "Popup")
                        {
                            context.RuleActionName = "ShowAlert";
                        }
                        else
                        {
                            context.RuleActionName = "BrowseMessage";
                        }

                        break;
                    case ActionType.FormOpen:
                        // Opening a form passes the action itself to ResolveExternalForm, and the
                        // friendly event name is also built from the action.
                        ResolveExternalForm(context, action);
                        context.RuleActionName = "FormOpen";

                        context.EventFriendlyName = GetEventFriendlyNameForSubForm(action);
                        break;
                    case ActionType.DisableForm:
                        // Disable and enable use the "Sub" prefix for sub-forms. The result is
                        // "SubFormDisable" or "FormDisable", and likewise for enable. The external
                        // form and friendly name are set only when a sub-item action is found.
                        if (action.SubFormGuid != Guid.Empty)
                        {
                            context.RuleActionName = "Sub";
                            GetSubFormAction(context, action.SubFormGuid, context.Event);

                            if (context.SubItemAction != null)
                            {
                                ResolveExternalForm(context, null);
                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                        }

                        context.RuleActionName = context.RuleActionName + "FormDisable";
                        break;
                    case ActionType.EnableForm:
                        if (action.SubFormGuid != Guid.Empty)
                        {
                            context.RuleActionName = "Sub";
                            GetSubFormAction(context, action.SubFormGuid, context.Event);

                            if (context.SubItemAction != null)
                            {
                                ResolveExternalForm(context, null);
                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                        }

                        context.RuleActionName = context.RuleActionName + "FormEnable";
                        break;
                    case ActionType.ProcessAction:
                        // Process actions are split by method name. processName starts as the
                        // "ProcessName" property; "ActionProcess" and "LoadProcess" replace it
                        // with the part taken from the activity's full name. Any other method sets
                        // no name.
                        var processName = action.Properties["ProcessName"];
                        context.activityFullName = action.Properties["ActivityFullName"];

                        var index = 0;
                        switch (action.Method)
                        {
                            case "ActionProcess":
                                // The full activity name is split at its last backslash. For
                                // example "Folder\Proc\Approve" gives process "Folder\Proc" and
                                // activity "Approve". A name with no backslash throws an
                                // ArgumentException, which the outer catch logs.
                                index = context.activityFullName.LastIndexOf('\\');
                                if (index == -1) { throw new ArgumentException("activityFullname"); }

                                processName = context.activityFullName.Substring(0, index);
                                context.activityName = context.activityFullName.Substring(index + 1);
                                string activityDisplayName = null;
                                // The display name is looked up first. If the lookup fails, the
                                // property's display value is used, and if that is empty, the bare
                                // activity name is used, so the display name is never left unset
                                // here.
                                if (InfoProvider.TryGetActivityDisplayName(processName, context.activityName, out activityDisplayName))
                                {
                                    context.activityDisplayName = activityDisplayName;
                                }
                                else
                                {
                                    activityDisplayName = action.Properties.GetDisplayValue("ActivityFullName");
                                    if (string.IsNullOrEmpty(activityDisplayName))
                                        activityDisplayName = context.activityName;
                                    context.activityDisplayName = activityDisplayName;
                                }

                                // Inside a sub-form, a sub-item with a view GUID is a sub-view.
                                // Otherwise it is a sub-form, which becomes
                                // "SubFormViewProcessAction" and also resolves the view when
                                // SubFormInstanceGuid is set, passing the action's validation.
                                if (!action.SubFormGuid.Equals(Guid.Empty))
                                {
                                    GetSubFormAction(context, action.SubFormGuid, context.Event);
                                    if (context.SubItemAction != null)
                                    {
                                        context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                                        if (!context.SubItemAction.ViewGuid.Equals(Guid.Empty))
                                        {
                                            context.RuleActionName = "SubViewProcessAction";
                                            ResolveExternalView(context, null);
                                        }
                                        else
                                        {
                                            context.RuleActionName = "SubFormProcessAction";
                                            ResolveExternalForm(context, null);
                                            if (!action.SubFormInstanceGuid.Equals(Guid.Empty))
                                            {
                                                context.RuleActionName = "SubFormViewProcessAction";
                                                ResolveFormView(context, action.Validation);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // On the current form, an empty InstanceGuid means a
                                    // standalone view. A set InstanceGuid means a view placed on a
                                    // form, so the form and then its view are resolved.
                                    if (action.InstanceGuid.Equals(Guid.Empty))
                                    {
                                        ResolveView(context, action);
                                        context.RuleActionName = "ProcessAction";
                                    }
                                    else
                                    {
                                        ResolveForm(context, context.Event);
                                        ResolveFormView(context, action.Validation);
                                        context.RuleActionName = "ViewProcessAction";
                                    }
                                }

                                break;
                            case "StartProcess":
                                // Starting a process uses the unchanged "ProcessName" property. If
                                // the display-name lookup fails, processDisplayName is left unset.
                                if (InfoProvider.TryGetProcessDisplayName(processName, out string processDisplayName))
                                {
                                    context.processDisplayName = processDisplayName;
                                }

                                if (!action.SubFormGuid.Equals(Guid.Empty))
                                {
                                    // Unlike "ActionProcess", the start and load paths overwrite
                                    // context.SubformGuid with the action's SubFormGuid before
                                    // looking up the sub-item action.
                                    context.SubformGuid = action.SubFormGuid;
                                    GetSubFormAction(context, context.SubformGuid, context.Event);
                                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                                    if (context.SubItemAction != null)
                                    {
                                        if (!context.SubItemAction.ViewGuid.Equals(Guid.Empty))
                                        {
                                            context.RuleActionName = "SubViewProcessStart";
                                            ResolveExternalView(context, null);
                                        }
                                        else
                                        {
                                            ResolveExternalForm(context, null);
                                            context.RuleActionName = "SubFormProcessStart";
                                            if (!action.SubFormInstanceGuid.Equals(Guid.Empty))
                                            {
                                                ResolveFormView(context, action.Validation);
                                                context.RuleActionName = "SubFormViewProcessStart";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (action.InstanceGuid.Equals(Guid.Empty))
                                    {
                                        ResolveView(context, action);
                                        context.RuleActionName = "ProcessStart";
                                    }
                                    else
                                    {
                                        context.RuleActionName = "ViewProcessStart";
                                        ResolveForm(context, context.Event);
                                        ResolveFormView(context, action.Validation);
                                    }
                                }
                                break;
                            case "LoadProcess":
                                // Loading a process repeats the split and display-name fallback
                                // from "ActionProcess". The activityDisplayName variable here is
                                // the one declared in that earlier case, since switch sections
                                // share one scope, and the out call assigns it.
                                index = context.activityFullName.LastIndexOf('\\');
                                if (index == -1) { throw new ArgumentException("activityFullname"); }

                                processName = context.activityFullName.Substring(0, index);
                                context.activityName = context.activityFullName.Substring(index + 1);

                                if (InfoProvider.TryGetActivityDisplayName(processName, context.activityName, out activityDisplayName))
                                {
                                    context.activityDisplayName = activityDisplayName;
                                }
                                else
                                {
                                    activityDisplayName = action.Properties.GetDisplayValue("ActivityFullName");
                                    if (string.IsNullOrEmpty(activityDisplayName))
                                        activityDisplayName = context.activityName;
                                    context.activityDisplayName = activityDisplayName;
                                }

                                if (!action.SubFormGuid.Equals(Guid.Empty))
                                {
                                    context.SubformGuid = action.SubFormGuid;
                                    GetSubFormAction(context, context.SubformGuid, context.Event);
                                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                                    if (context.SubItemAction != null)
                                    {
                                        if (!context.SubItemAction.ViewGuid.Equals(Guid.Empty))
                                        {
                                            // Every load path has a "Server" variant, selected
                                            // when the design template is "ServerProcessAction".
                                            // The branch structure is otherwise the same as for
                                            // starting a process.
                                            if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
                                            {
                                                context.RuleActionName = "ServerSubViewProcessLoad";
                                            }
                                            else
                                            {
                                                context.RuleActionName = "SubViewProcessLoad";
                                            }

                                            ResolveExternalView(context, null);
                                        }
                                        else
                                        {
                                            ResolveExternalForm(context, null);
                                            if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
                                            {
                                                context.RuleActionName = "ServerSubFormProcessLoad";
                                            }
                                            else
                                            {
                                                context.RuleActionName = "SubFormProcessLoad";
                                            }

                                            if (!action.SubFormInstanceGuid.Equals(Guid.Empty))
                                            {
                                                ResolveFormView(context, action.Validation);
                                                if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
                                                {
                                                    context.RuleActionName = "ServerSubFormViewProcessLoad";
                                                }
                                                else
                                                {
                                                    context.RuleActionName = "SubFormViewProcessLoad";
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (action.InstanceGuid.Equals(Guid.Empty))
                                    {
                                        ResolveView(context, action);
                                        if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
                                        {
                                            context.RuleActionName = "ServerProcessLoad";
                                        }
                                        else
                                        {
                                            context.RuleActionName = "ProcessLoad";
                                        }
                                    }
                                    else
                                    {
                                        if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
                                        {
                                            context.RuleActionName = "ServerViewProcessLoad";
                                        }
                                        else
                                        {
                                            context.RuleActionName = "ViewProcessLoad";
                                        }

                                        ResolveForm(context, context.Event);
                                        ResolveFormView(context, action.Validation);
                                    }
                                }
                                break;
                        }

                        break;
                    case ActionType.ValidateCondition:
                        // Condition validation gets its name here, but the check after the switch
                        // excludes it from ResolveAction.
                        context.RuleActionName = "FormValidateCondition";
                        break;
                    case ActionType.EditableList:
                        // For sub-forms, a prefix of "SubForm" or "SubView" is built from the
                        // sub-item action's form GUID before the method suffix is added.
                        if (action.SubFormGuid != Guid.Empty)
                        {
                            context.RuleActionName = "Sub";
                            GetSubFormAction(context, action.SubFormGuid, context.Event);

                            if (context.SubItemAction.FormGuid != Guid.Empty)
                            {
                                context.RuleActionName = context.RuleActionName + "Form";
                            }
                            else
                            {
                                context.RuleActionName = context.RuleActionName + "View";
                            }

                            context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                        }

                        // Only the five listed methods add a suffix. For example, "AddItem" in a
                        // sub-form gives "SubFormEditableListAddRow". Any other method leaves the
                        // name as just the prefix, or empty outside a sub-form.
                        switch (action.Method)
                        {
                            case "AddItem":
                                context.RuleActionName = context.RuleActionName + "EditableListAddRow";
                                break;
                            case "EditItem":
                                context.RuleActionName = context.RuleActionName + "EditableListEditRow";
                                break;
                            case "RemoveItem":
                                context.RuleActionName = context.RuleActionName + "EditableListRemoveRow";
                                break;
                            case "AcceptItem":
                                context.RuleActionName = context.RuleActionName + "EditableListApplyRow";
                                break;
                            case "CancelItem":
                                context.RuleActionName = context.RuleActionName + "EditableListCancelRow";
                                break;
                        }

                        // Target resolution runs after naming. A sub-form with a form GUID
                        // resolves the form and then its view; without one it resolves the
                        // external view. A non-sub-form uses the usual form-versus-view choice
                        // based on the event.
                        if (!action.SubFormGuid.Equals(Guid.Empty))
                        {
                            if (!context.SubItemAction.FormGuid.Equals(Guid.Empty))
                            {
                                ResolveExternalForm(context, null);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveExternalView(context, null);
                            }
                        }
                        else
                        {
                            if (context.Event.View == null)
                            {
                                ResolveForm(context, context.Event);
                                ResolveFormView(context, null);
                            }
                            else
                            {
                                ResolveView(context, action);
                            }
                        }
                        break;
                    case ActionType.Email:
                        context.RuleActionName = "SendMail";
                        break;
                    case ActionType.Document:
                        // Document actions take their template name directly from the action's
                        // method, so an empty method leaves the name empty and skips both steps
                        // after the switch.
                        context.RuleActionName = action.Method;
                        break;
                    case ActionType.ControlMethodExecute:
                        // The name is assembled piece by piece in a StringBuilder while the
                        // control's container is resolved. It can be "SubView", "SubForm" or
                        // "SubFormView", then "Form" or "FormView" or nothing, always followed by
                        // "ControlMethodExecute".
                        var builder = new StringBuilder();
                        if (action.SubFormGuid != Guid.Empty)
                        {
                            GetSubFormAction(context, action.SubFormGuid, context.Event);
                            if (context.SubItemAction != null)
                            {
                                builder.Append("Sub");
                                if (context.SubItemAction.ViewGuid != Guid.Empty)
                                {
                                    builder.Append("View");
                                    ResolveExternalView(context, null);
                                    ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                                }
                                else if (context.SubItemAction.FormGuid != Guid.Empty)
                                {
                                    ResolveExternalForm(context, null);
                                    builder.Append("Form");
                                    // Inside an opened form, an empty SubFormInstanceGuid means
                                    // the control sits on the form itself. Otherwise the form's
                                    // view is resolved and the control is looked up among that
                                    // view's controls.
                                    if (context.Action.SubFormInstanceGuid.Equals(Guid.Empty))
                                    {
                                        ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), context.Action);
                                    }
                                    else
                                    {
                                        builder.Append("View");
                                        ResolveFormView(context, null);
                                        ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), context.Action);
                                    }
                                }

                                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                            }
                        }
                        else
                        {
                            // On the current page, a form-level event with a form resolves the
                            // form. InstanceGuid then decides whether the control is on the form
                            // or on a view within it. Every other event resolves the view.
                            if (context.Event.View == null && context.Event.Form != null)
                            {
                                builder.Append("Form");
                                ResolveForm(context, context.Event);
                                if (context.Action.InstanceGuid.Equals(Guid.Empty))
                                {
                                    ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), action);
                                }
                                else
                                {
                                    builder.Append("View");
                                    ResolveFormView(context, null);
                                    ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                                }
                            }
                            else
                            {
                                ResolveView(context, context.Action);
                                ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
                            }
                        }

                        // If a sub-form has no sub-item action, nothing is appended before this,
                        // and the name is just "ControlMethodExecute".
                        builder.Append("ControlMethodExecute");
                        if (context.Control != null)
                        {
                            if (!string.IsNullOrEmpty(context.Action.Method))
                            {
                                // With a resolved control and a method, the method's display name
                                // is found by matching the control's type name among the known
                                // control types and then the method name among that type's
                                // methods.
                                var control = InfoProvider.GetControlTypes().FirstOrDefault(t => t.Name == context.Control.Type);
                                var methodInfo = control.Methods.FirstOrDefault(m => m.Name == context.Action.Method);
                                context.methodDisplayName = methodInfo.DisplayName;
                            }
                        }

                        context.RuleActionName = builder.ToString();
                        break;
                    case ActionType.HandlerAction:
                        context.RuleActionName = "HandlerAction";
                        break;
                }

                // ResolveAction runs for every named action except condition validation. Cases
                // that leave the name empty skip it.
                if (context.RuleActionName != "FormValidateCondition" && !string.IsNullOrEmpty(context.RuleActionName))
                {
                    ResolveAction(context);
                }

                // The friendly action name is built for every named action except handler actions.
                // This runs after ResolveAction, so it can use whatever that step added to the
                // context.
                if (!string.IsNullOrEmpty(context.RuleActionName) && action.ActionType != ActionType.HandlerAction)
                {
                    BuildActionFriendlyName(context);
                }
            }
            catch (Exception ex)
            {
                // The log line includes the name reached so far and the action GUID. Newlines in
                // the exception text are replaced with backslashes so that one failure stays on a
                // single log line.
                Log.Message(Log.Level.Error, "RuleHelper", "BuildContext(Action): Action could not be resolved: {0} - {1}: {2}", context.RuleActionName, action.Guid, ex.ToString().Replace(System.Environment.NewLine, @"\"));
            }

            // The context is returned whether or not resolution finished, so after a logged
            // failure it may hold only the fields set before the error.
            return context;
        }
        #endregion
    }
}
