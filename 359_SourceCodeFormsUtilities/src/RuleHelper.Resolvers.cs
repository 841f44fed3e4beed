using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities
{


    /// <summary>
    /// The resolvers BuildContext calls: each finds the form, view, control, panel or parameter a
    /// rule item refers to and fills the names of the context from it, falling back to the names
    /// the item's validation carries when the object itself cannot be found.
    /// </summary>
    public partial class RuleHelper : IDisposable
    {
        private static readonly Dictionary<string, XmlDocument> _ruleDefinitionsCache = new Dictionary<string, XmlDocument>();

        #region Connection and cache

        private SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection GetConnection()
        {
            if (_connection == null)
            {
                // A connection opened here from the connection string belongs to this helper, so
                // Dispose closes it.
                SourceCode.Hosting.Client.BaseAPI.BaseAPI api = new SourceCode.Hosting.Client.BaseAPI.BaseAPI();
                api.CreateConnection();
                api.Connection.Open(_connectionString);
                _connection = api.Connection;
                _closeConnection = true;
            }

            return _connection;
        }

        /// <summary>
        /// Keeps a form or view the caller already holds, so resolving it does not ask the server.
        /// </summary>
        private void PushToFormAndViewCache(IBaseNamedObject item)
        {
            if (item != null)
            {
                _formAndViewCache[item.Guid] = item;
            }
        }

        private Form GetCachedForm(Guid guid)
        {
            return GetCached(guid, g => InfoProvider.GetForm(g)) as Form;
        }

        private View GetCachedView(Guid guid)
        {
            return GetCached(guid, g => InfoProvider.GetView(g)) as View;
        }

        /// <summary>
        /// A form or view from the cache, asked of the info provider (and kept) the first time.
        /// </summary>
        private IBaseNamedObject GetCached(Guid guid, Func<Guid, IBaseNamedObject> get)
        {
            if (guid == Guid.Empty)
                return null;

            IBaseNamedObject item;
            if (!_formAndViewCache.TryGetValue(guid, out item))
            {
                item = get(guid);
                _formAndViewCache[guid] = item;
            }
            return item;
        }

        #endregion

        #region Events

        /// <summary>
        /// The event a handler, condition or action belongs to: the first Event up its parents.
        /// </summary>
        private Event GetEvent(BaseObject item)
        {
            while (item != null && !(item is Event))
            {
                item = item.Parent;
            }
            return (Event)item;
        }

        /// <summary>
        /// The rule of a form or view whose definition is the context's target event (a rule an
        /// action executes), searched through all its states.
        /// </summary>
        private Event GetEvent(IStateContainer container, Context context)
        {
            if (container == null)
                return null;

            foreach (State state in container.States)
            {
                Event found = FindEvent(state, context.TargetEventGuid);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static Event FindEvent(State state, Guid definitionGuid)
        {
            Event found = state.Events.GetByDefinitionGuid(definitionGuid);
            if (found != null)
                return found;

            foreach (State child in state.States)
            {
                found = FindEvent(child, definitionGuid);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// A referenced action carries only what its instance changed: the rest is taken from the
        /// action of the same definition in the rule it refers to.
        /// </summary>
        private void MergeReferencedAction(Action action)
        {
            Event ev = GetEvent(action);
            if (ev == null || ev.State == null)
                return;

            var source = ev.State.FindSubActions(a => false, a => a.Guid != action.Guid && !a.IsReference && a.DefinitionGuid == action.DefinitionGuid, true).FirstOrDefault();
            if (source == null)
                return;

            foreach (Authoring.Property property in source.Properties)
            {
                if (!action.Properties.Contains(property.Name))
                {
                    action.Properties.Add(property.Clone<Authoring.Property>());
                }
            }
            if (action.Parameters.Count == 0)
            {
                foreach (Mapping mapping in source.Parameters)
                    action.Parameters.Add(mapping.Clone<Mapping>());
            }
            if (action.Results.Count == 0)
            {
                foreach (Mapping mapping in source.Results)
                    action.Results.Add(mapping.Clone<Mapping>());
            }
        }

        #endregion

        #region Forms and views

        private void SetForm(Context context, Form form)
        {
            context.Form = form;
            if (form != null)
            {
                context.formGuid = form.Guid;
                context.formName = string.IsNullOrEmpty(form.DisplayName) ? form.Name : form.DisplayName;
                context.formSystemName = form.Name;
            }
        }

        private void SetView(Context context, View view)
        {
            context.View = view;
            if (view != null)
            {
                context.viewGuid = view.Guid;
                context.viewName = string.IsNullOrEmpty(view.DisplayName) ? view.Name : view.DisplayName;
                context.viewSystemName = view.Name;
                if (string.IsNullOrEmpty(context.viewMviName))
                    context.viewMviName = context.viewName;
            }
        }

        /// <summary>
        /// The form the event is a rule of (or, for a view placed on a form, the form holding it).
        /// </summary>
        private void ResolveForm(Context context, Event ev)
        {
            Form form = ev != null ? ev.Form : null;
            if (form == null)
                form = Origin as Form;
            if (form == null && ev != null && ev.SourceType == EventSourceType.Form)
                form = GetCachedForm(ev.SourceGuid);

            SetForm(context, form);
        }

        /// <summary>
        /// The view of an event (its own view, or the view its source names) or of an action (the
        /// view it targets, or the view its rule belongs to).
        /// </summary>
        private void ResolveView(Context context, BaseObject item)
        {
            View view = null;
            Guid viewGuid = Guid.Empty;
            ValidationResult validation = item != null ? item.Validation : null;

            var action = item as Action;
            var ev = item as Event;
            if (action != null)
            {
                viewGuid = action.ViewGuid;
                if (action.InstanceGuid != Guid.Empty && context.Form != null)
                {
                    context.InstanceGuid = action.InstanceGuid;
                    ResolveFormView(context, validation);
                    return;
                }
                ev = GetEvent(action);
                if (viewGuid == Guid.Empty && ev != null)
                    view = ev.View;
            }
            else if (ev != null)
            {
                view = ev.View;
                if (view == null && ev.SourceType == EventSourceType.View)
                    viewGuid = ev.SourceGuid;
            }

            if (view == null)
                view = (Origin as View != null && (viewGuid == Guid.Empty || ((View)Origin).Guid == viewGuid)) ? (View)Origin : GetCachedView(viewGuid);

            if (view == null)
            {
                ValidationMessageParts parts = GetValidationMessageParts(validation, new[] { Design.ReferenceType.View, Design.ReferenceType.ViewInstance }, string.Empty);
                context.viewGuid = viewGuid != Guid.Empty ? viewGuid : parts.RefGuid;
                context.viewName = parts.RefDisplayName;
                context.viewSystemName = parts.RefName;
                context.viewMviName = parts.RefDisplayName;
                return;
            }

            SetView(context, view);
        }

        /// <summary>
        /// The view placed on the context's form as the instance context.InstanceGuid; its name on
        /// the form (the instance name) becomes viewMviName. validationSource is the item's
        /// ValidationResult, or the item (a handler function) that carries one.
        /// </summary>
        private void ResolveFormView(Context context, object validationSource)
        {
            ValidationResult validation = validationSource as ValidationResult ?? (validationSource as BaseObject)?.Validation;
            Guid instanceGuid = context.InstanceGuid;
            if (instanceGuid == Guid.Empty && context.SubItemAction != null)
                instanceGuid = context.SubItemAction.InstanceGuid;

            AreaItem areaItem = FindAreaItem(context.Form, instanceGuid);
            if (areaItem != null)
            {
                SetView(context, GetCachedView(areaItem.ViewGuid));
                if (context.View == null)
                {
                    context.viewGuid = areaItem.ViewGuid;
                    context.viewName = string.IsNullOrEmpty(areaItem.ViewDisplayName) ? areaItem.ViewName : areaItem.ViewDisplayName;
                    context.viewSystemName = areaItem.ViewName;
                }
                string instanceName = string.IsNullOrEmpty(areaItem.DisplayName) ? areaItem.Name : areaItem.DisplayName;
                context.viewMviName = string.IsNullOrEmpty(instanceName) ? context.viewName : instanceName;
                return;
            }

            ValidationMessageParts parts = GetValidationMessageParts(validation, new[] { Design.ReferenceType.ViewInstance, Design.ReferenceType.View }, context.viewName ?? string.Empty);
            context.viewName = parts.RefDisplayName;
            context.viewMviName = parts.RefDisplayName;
            if (!string.IsNullOrEmpty(parts.RefName))
                context.viewSystemName = parts.RefName;
            if (context.viewGuid == Guid.Empty)
                context.viewGuid = parts.RefGuid;
        }

        private static AreaItem FindAreaItem(Form form, Guid instanceGuid)
        {
            if (form == null || instanceGuid == Guid.Empty)
                return null;

            foreach (Panel panel in form.Panels)
            {
                foreach (Area area in panel.Areas)
                {
                    if (area.Items.Contains(instanceGuid))
                        return area.Items[instanceGuid];
                }
            }
            return null;
        }

        /// <summary>
        /// The form a subform action opens (the action given, or the context's sub item).
        /// </summary>
        private void ResolveExternalForm(Context context, BaseObject item)
        {
            Action action = item as Action ?? context.SubItemAction;
            if (action == null && item is Event ev)
                action = GetSubFormAction(context, ev.SubFormGuid, ev);

            Guid formGuid = action != null ? action.FormGuid : Guid.Empty;
            if (formGuid == Guid.Empty && action != null && action.Properties.Contains("FormID"))
                Guid.TryParse(action.Properties["FormID"], out formGuid);

            Form form = GetCachedForm(formGuid);
            if (form != null)
            {
                SetForm(context, form);
                return;
            }

            context.Form = null;
            context.formGuid = formGuid;
            context.formName = action != null ? action.Properties.GetDisplayValue("FormID") : null;
            context.formSystemName = action != null ? action.Properties.GetNameValue("FormID") : null;
            if (string.IsNullOrEmpty(context.formName) && action != null)
            {
                ValidationMessageParts parts = GetValidationMessageParts(action.Validation, new[] { Design.ReferenceType.Form }, string.Empty);
                context.formName = parts.RefDisplayName;
                context.formSystemName = parts.RefName;
            }
        }

        /// <summary>
        /// The view a subview action opens (the action given, or the context's sub item).
        /// </summary>
        private void ResolveExternalView(Context context, Action action)
        {
            if (action == null)
                action = context.SubItemAction;

            Guid viewGuid = action != null ? action.ViewGuid : Guid.Empty;
            View view = GetCachedView(viewGuid);
            if (view != null)
            {
                context.viewMviName = null;
                SetView(context, view);
                return;
            }

            context.View = null;
            context.viewGuid = viewGuid;
            context.viewName = action != null ? action.Properties.GetDisplayValue("ViewID") : null;
            context.viewSystemName = action != null ? action.Properties.GetNameValue("ViewID") : null;
            if (string.IsNullOrEmpty(context.viewName) && action != null)
            {
                ValidationMessageParts parts = GetValidationMessageParts(action.Validation, new[] { Design.ReferenceType.View, Design.ReferenceType.ViewInstance }, string.Empty);
                context.viewName = parts.RefDisplayName;
                context.viewSystemName = parts.RefName;
            }
            context.viewMviName = context.viewName;
        }

        #endregion

        #region Controls, panels and parameters

        /// <summary>
        /// The control an action targets, an event is raised by, or an expression reads, looked up
        /// in controls.
        /// </summary>
        private void ResolveControl(Context context, ControlCollection controls, BaseObject item)
        {
            Guid controlGuid = Guid.Empty;
            if (item is Action action)
                controlGuid = action.ControlGuid;
            else if (item is Event ev)
                controlGuid = ev.SourceGuid;
            else if (item is PropertyExpression expression)
                Guid.TryParse(expression.SourceID, out controlGuid);

            if (controlGuid != Guid.Empty && controls.Contains(controlGuid))
            {
                SetControl(context, controls[controlGuid]);
                return;
            }

            context.Control = null;
            context.controlGuid = controlGuid;
            ValidationMessageParts parts = GetValidationMessageParts(item != null ? item.Validation : null, new[] { Design.ReferenceType.Control }, (item as PropertyExpression)?.SourceDisplayName ?? (item as Event)?.SourceDisplayName ?? string.Empty);
            context.controlName = parts.RefDisplayName;
            context.controlSystemName = string.IsNullOrEmpty(parts.RefName) ? (item as Event)?.SourceName : parts.RefName;
        }

        private static void SetControl(Context context, Control control)
        {
            context.Control = control;
            context.controlGuid = control.Guid;
            context.controlName = string.IsNullOrEmpty(control.DisplayName) ? control.Name : control.DisplayName;
            context.controlSystemName = control.Name;
        }

        /// <summary>
        /// The name of a control of a view placed on the event's form (or on the form its subform
        /// opens): the view instance is resolved first, then the control in that view.
        /// </summary>
        private void ResolveFormViewControlName(Event ev, Guid controlGuid, Context context, Guid subformGuid)
        {
            if (subformGuid != Guid.Empty)
            {
                GetSubFormAction(context, subformGuid, ev);
                ResolveExternalForm(context, null);
            }
            else
            {
                ResolveForm(context, ev);
            }
            if (context.InstanceGuid == Guid.Empty)
                context.InstanceGuid = ev.InstanceGuid;
            ResolveFormView(context, ev.Validation);

            ControlCollection controls = context.View != null ? context.View.Controls : (context.Form != null ? context.Form.Controls : null);
            if (controls != null && controlGuid != Guid.Empty && controls.Contains(controlGuid))
            {
                SetControl(context, controls[controlGuid]);
                return;
            }

            context.controlGuid = controlGuid;
            ValidationMessageParts parts = GetValidationMessageParts(ev.Validation, new[] { Design.ReferenceType.Control }, ev.SourceDisplayName ?? ev.SourceName ?? string.Empty);
            context.controlName = parts.RefDisplayName;
            context.controlSystemName = string.IsNullOrEmpty(parts.RefName) ? ev.SourceName : parts.RefName;
        }

        /// <summary>
        /// The panel of the context's form that an action targets.
        /// </summary>
        private void ResolvePanel(Context context, Action action)
        {
            Form form = context.Form ?? GetEvent(action)?.Form;
            if (form != null && action.PanelGuid != Guid.Empty && form.Panels.Contains(action.PanelGuid))
            {
                Panel panel = form.Panels[action.PanelGuid];
                context.Panel = panel;
                context.panelGuid = panel.Guid;
                context.panelName = string.IsNullOrEmpty(panel.DisplayName) ? panel.Name : panel.DisplayName;
                context.panelSystemName = panel.Name;
                return;
            }

            ValidationMessageParts parts = GetValidationMessageParts(action.Validation, new[] { Design.ReferenceType.Panel }, string.Empty);
            context.panelGuid = action.PanelGuid;
            context.panelName = parts.RefDisplayName;
            context.panelSystemName = parts.RefName;
        }

        /// <summary>
        /// A parameter of the context's form.
        /// </summary>
        private void ResolveFormParameter(Context context, Guid parameterGuid, ValidationResult validation = null)
        {
            Form form = context.Form ?? (context.Event != null ? context.Event.Form : null) ?? Origin as Form;
            if (form != null && parameterGuid != Guid.Empty && form.Parameters.Contains(parameterGuid))
            {
                FormParameter parameter = form.Parameters[parameterGuid];
                context.formParameter = parameter;
                context.parameterGuid = parameter.Guid;
                context.parameterName = parameter.Name;
                context.parameterDisplayName = string.IsNullOrEmpty(parameter.DisplayName) ? parameter.Name : parameter.DisplayName;
                return;
            }

            ValidationMessageParts parts = GetValidationMessageParts(validation, new[] { Design.ReferenceType.FormParameter }, string.Empty);
            context.parameterGuid = parameterGuid;
            context.parameterName = string.IsNullOrEmpty(parts.RefName) ? parts.RefDisplayName : parts.RefName;
            context.parameterDisplayName = parts.RefDisplayName;
        }

        /// <summary>
        /// A parameter of the context's view.
        /// </summary>
        private void ResolveViewParameter(Context context, Guid parameterGuid, ValidationResult validation = null)
        {
            View view = context.View ?? (context.Event != null ? context.Event.View : null) ?? Origin as View;
            if (view != null && parameterGuid != Guid.Empty && view.Parameters.Contains(parameterGuid))
            {
                ViewParameter parameter = view.Parameters[parameterGuid];
                context.viewParameter = parameter;
                context.parameterGuid = parameter.Guid;
                context.parameterName = parameter.Name;
                context.parameterDisplayName = string.IsNullOrEmpty(parameter.DisplayName) ? parameter.Name : parameter.DisplayName;
                return;
            }

            ValidationMessageParts parts = GetValidationMessageParts(validation, new[] { Design.ReferenceType.ViewParameter }, string.Empty);
            context.parameterGuid = parameterGuid;
            context.parameterName = string.IsNullOrEmpty(parts.RefName) ? parts.RefDisplayName : parts.RefName;
            context.parameterDisplayName = parts.RefDisplayName;
        }

        /// <summary>
        /// A form parameter a condition names by its id, as written in the condition's XML.
        /// </summary>
        private void ResolveFormParameter(Context context, string parameterId)
        {
            Guid parameterGuid;
            Guid.TryParse(parameterId, out parameterGuid);
            ResolveFormParameter(context, parameterGuid);
        }

        /// <summary>
        /// A view parameter a condition names by its id, as written in the condition's XML.
        /// </summary>
        private void ResolveViewParameter(Context context, string parameterId)
        {
            Guid parameterGuid;
            Guid.TryParse(parameterId, out parameterGuid);
            ResolveViewParameter(context, parameterGuid);
        }

        /// <summary>
        /// The template of a Transfer action: where its data goes (a control, a view opened in a
        /// subform, or a form the rule opened) and whether the server runs it.
        /// </summary>
        private void ResolveTransferActionTemplate(Action action, Context context)
        {
            bool isServer = action.Properties["DesignTemplate"] == "ServerDataTransfer";
            string template = action.Properties["DesignTemplate"];

            if (action.SubFormGuid != Guid.Empty)
            {
                GetSubFormAction(context, action.SubFormGuid, context.Event);
                if (context.SubItemAction != null && context.SubItemAction.FormGuid != Guid.Empty)
                {
                    ResolveExternalForm(context, null);
                    context.RuleActionName = isServer ? "ServerOpenedFormTransfer" : "OpenedFormTransfer";
                }
                else
                {
                    ResolveExternalView(context, null);
                    context.RuleActionName = isServer ? "ServerSubViewTransferData" : "SubViewTransferData";
                }
                return;
            }

            if (!string.IsNullOrEmpty(template) && !isServer)
            {
                context.RuleActionName = template;
                return;
            }

            if (context.Event.View == null)
                ResolveForm(context, context.Event);
            else
                ResolveView(context, action);
            context.RuleActionName = isServer ? "ServerControlTransfer" : "ControlTransfer";
        }

        #endregion

        #region Friendly names

        /// <summary>
        /// format with the names given; the form or view slot a caller passes as null is left out,
        /// so "{0}" is the form or the view and the names after it follow.
        /// </summary>
        private static string FormatEventName(string format, params string[] names)
        {
            return string.Format(format, names.Where(n => n != null).Cast<object>().ToArray());
        }

        /// <summary>
        /// format with the names given, the form or view slot a caller passes as null left out,
        /// as FormatEventName.
        /// </summary>
        private static string FormatConditionName(string format, params object[] names)
        {
            // Callers pass the condition itself last; only the names fill the format.
            return string.Format(format, names.Where(n => n != null && !(n is Condition)).ToArray());
        }

        /// <summary>
        /// A rule without a custom name is named after its event.
        /// </summary>
        private void BuildEventFriendlyName(Context context)
        {
            if (!string.IsNullOrEmpty(context.EventFriendlyName))
            {
                context.RuleFriendlyName = context.EventFriendlyName;
            }
        }

        /// <summary>
        /// A handler not named by BuildContext is named by its definition's message, with the
        /// parts filled from the context.
        /// </summary>
        private void BuildHandlerFriendlyName(Context context)
        {
            if (string.IsNullOrEmpty(context.HandlerFriendlyName))
            {
                ContextType contextType = context.Event == null || context.Event.Form == null ? ContextType.VIEW : ContextType.FORM;
                context.HandlerFriendlyName = FillDefinitionMessage(contextType, "Handlers/Handler", context.RuleHandlerName, context) ?? context.RuleHandlerName;
            }
        }

        /// <summary>
        /// The action is named by its definition's message, with the parts filled from the context.
        /// </summary>
        private void BuildActionFriendlyName(Context context)
        {
            ContextType contextType = GetEvent(context.Action).Form != null ? ContextType.FORM : ContextType.VIEW;
            string name = FillDefinitionMessage(contextType, "Actions/Action", context.RuleActionName, context);
            if (!string.IsNullOrEmpty(name))
            {
                context.ActionFriendlyName = name;
            }
        }

        private string FillDefinitionMessage(ContextType contextType, string path, string name, Context context)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            XmlNode definition = GetRuleDefinition(contextType).SelectSingleNode("SourceCode.Forms/RuleDefinitions/" + path + "[@Name=" + SourceCode.Forms.Authoring.XmlHelper.XPathParameterEncode(name) + "]");
            XmlNode messageNode = definition?.SelectSingleNode("Message");
            if (messageNode == null)
                return null;

            string message = messageNode.InnerText;
            foreach (XmlNode part in definition.SelectNodes("Parts/Part"))
            {
                string display = part.SelectSingleNode("Display")?.InnerText;
                string value = GetPartValue(part.Attributes["Name"]?.Value, context);
                if (!string.IsNullOrEmpty(display) && !string.IsNullOrEmpty(value))
                {
                    message = message.Replace(display, value);
                }
            }
            return message;
        }

        private static string GetPartValue(string partName, Context context)
        {
            switch (partName)
            {
                case "Form":
                    return context.formName;
                case "View":
                    return context.viewMviName ?? context.viewName;
                case "Control":
                case "ViewControl":
                case "FormControl":
                    return context.controlName;
                case "Panel":
                    return context.panelName;
                case "FormParameter":
                case "ViewParameter":
                    return context.parameterDisplayName ?? context.parameterName;
                case "Method":
                    return context.methodDisplayName;
                case "Object":
                    return context.ObjectName;
                case "Process":
                    return context.processDisplayName ?? context.processFullName;
                case "Activity":
                    return context.activityDisplayName ?? context.activityName;
                case "Rule":
                    return context.RuleFriendlyName;
                default:
                    return null;
            }
        }

        #endregion
    }
}
