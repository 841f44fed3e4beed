/*
 * Builds the names and form-authoring objects that the partial Execute class uses when it
 * generates forms and views. It covers display and system names, buttons, the save validation
 * group, and event, handler, condition, action and mapping objects. The static Create methods copy
 * their arguments onto new objects and skip empty Guids and empty strings, so those properties
 * keep their defaults. AddFormValidationGroupAndRule rebuilds the form's save validation group and
 * asks FormsGeneration to attach a validation action to the first handler of a given event.
 * GetSmartFormsEvent finds an existing event by type, source type, source Guid and name; if none
 * matches, it returns a new event that is not attached to the collection, or null.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;

using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Form - Utility

        /// <summary>
        /// Builds a display name for a generated form or view. Example with listTitle "Tasks": a
        /// New form with content type "Item" gives label_New + " Tasks". With content type "Issue",
        /// it gives label_New + " Issue", or label_New + " Tasks Issue" when multiCTs is true. The
        /// Report and attachment types return early and ignore the content type. Any other form
        /// type leaves lookup empty, so the result starts with a space.
        /// </summary>
        internal string GenerateSFObjectName(ViewFormType formType, string listTitle, string contentTypeName, bool multiCTs = false)
        {
            var lookup = string.Empty;
            switch (formType)
            {
                case ViewFormType.New:
                    lookup = Resources.label_New;
                    break;
                case ViewFormType.Edit:
                    lookup = Resources.label_Edit;
                    break;
                case ViewFormType.Display:
                    lookup = Resources.label_Display;
                    break;
                case ViewFormType.Report:
                    return listTitle + " " + Resources.label_WorkflowReportsTitle;
                case ViewFormType.AddAttachments:
                    return listTitle + " " + Resources.label_AddAttachmentViewTitle;
                case ViewFormType.AttachmentsList:
                    return listTitle + " " + Resources.label_AttachmentsListViewTitle;
            }

            // A null or empty content type is treated like the default "Item" type, which is
            // matched case-insensitively, so only the list title follows the label.
            if (string.IsNullOrEmpty(contentTypeName) || contentTypeName.Equals("Item", StringComparison.InvariantCultureIgnoreCase))
                return lookup + " " + listTitle;

            //code required to avoid possibility of repeating content type name at the end of form name
            if (multiCTs)
                return lookup + " " + listTitle + " " + contentTypeName;

            //default returned value
            return lookup + " " + contentTypeName;
        }

        /// <summary>
        /// Joins the values with no separator, and the enums contribute their member names.
        /// Example: Edit with "TasksSO", content type "Issue" and an object type named View gives
        /// "EditTasksSOIssueView". Leaving out the content type keeps the result distinct per list
        /// when there is no content type.
        /// </summary>
        internal string GenerateSFObjectSystemName(ViewFormType formType, string smartObjSystemName, string contentTypeName, SmartFormObjectType sfObjType)
        {
            var systemName = string.Empty;
            if (string.IsNullOrEmpty(contentTypeName))
            {
                systemName = formType + smartObjSystemName + sfObjType;
            }
            else
            {
                systemName = formType + smartObjSystemName + contentTypeName + sfObjType;
            }
            return systemName;
        }

        /// <summary>
        /// The control is named from the caption plus a resource label, and its ControlName
        /// property mirrors that name. Text shows the bare caption. A margin style is added for any
        /// non-zero leftMargin, including negative values, and 0 adds no style.
        /// </summary>
        private Control GenerateFormButton(string name, int leftMargin = 0)
        {
            Control buttonControl = new Control(name + " " + Resources.label_ButtonGenName, "Button");
            buttonControl.Properties.Add("ControlName", buttonControl.Name);
            buttonControl.Properties.Add(new Property("Text", name));
            if (leftMargin != 0)
                buttonControl.Styles.Add(new SourceCode.Forms.Authoring.Styling.Style(string.Format(("<Style IsDefault=\"True\"><Margin><Left>{0}</Left></Margin></Style>"), leftMargin)));
            return buttonControl;
        }

        /// <summary>
        /// Convenience overload for callers that don't need the created validation action; it
        /// discards the out value.
        /// </summary>
        private void AddFormValidationGroupAndRule(IEnumerable<ValidationGroupControl> newValidationGroupControls, Guid instanceId,
           FormsGeneration formsGeneration, Event targetEvent, Form generatedForm)
        {
            SourceCode.Forms.Authoring.Eventing.Action oValidationAction = null;
            AddFormValidationGroupAndRule(newValidationGroupControls, instanceId, formsGeneration, targetEvent,
                    generatedForm, out oValidationAction);
        }

        /// <summary>
        /// A null control sequence changes nothing and leaves validationAction null.
        /// </summary>
        private void AddFormValidationGroupAndRule(IEnumerable<ValidationGroupControl> newValidationGroupControls, Guid instanceId,
            FormsGeneration formsGeneration, Event targetEvent, Form generatedForm, out SourceCode.Forms.Authoring.Eventing.Action validationAction)
        {
            validationAction = null;
            if (newValidationGroupControls != null)
            {
                ValidationGroup validationGroup = null;
                // An existing group with this name is reused, keeping its Guid, but it is emptied
                // and detached first. It is re-added only if new controls arrive, so an empty
                // sequence leaves the form without that group.
                if (generatedForm.ValidationGroups.Contains(Resources.label_ValidationGroupForSaveFormName))
                {
                    validationGroup = generatedForm.ValidationGroups[Resources.label_ValidationGroupForSaveFormName];
                    validationGroup.Controls.Clear();
                    generatedForm.ValidationGroups.Remove(validationGroup);
                }
                else
                {
                    validationGroup = new ValidationGroup();
                    validationGroup.Name = Resources.label_ValidationGroupForSaveFormName;
                }
                var hasValidationControls = false;
                foreach (var newValidationGroupControl in newValidationGroupControls)
                {
                    //assign special instance Guid
                    newValidationGroupControl.InstanceGuid = instanceId;
                    validationGroup.Controls.Add(newValidationGroupControl);
                    hasValidationControls = true;
                }

                // The rule is created only when at least one control was added, so an empty group
                // never gets a validation action.
                if (hasValidationControls)
                {
                    SourceCode.Forms.Authoring.Eventing.Action action = null;
                    // Requires targetEvent to have at least one handler; the rule is attached to
                    // the first handler and references the group by its Guid.
                    formsGeneration.UpdateFormWithValidationRules(targetEvent.Handlers[0], validationGroup.Guid,
                        "Control", out action);
                    validationAction = action;
                    // The group is attached to the form after the rule is created. Together with
                    // the earlier removal, this means the form never holds the group twice.
                    generatedForm.ValidationGroups.Add(validationGroup);
                }
            }
        }
        #endregion


        #region Create Various SF Entities

        /// <summary>
        /// An empty subFormGuid leaves SubFormGuid unset, and a null properties list adds nothing.
        /// A non-empty instanceGuid must parse as a Guid, or Guid.Parse throws.
        /// </summary>
        internal static Event CreateEvent(EventType eventType, Guid sourceGuid, EventSourceType sourceType, Guid subFormGuid, string eventName, List<Property> properties, string instanceGuid = "")
        {
            var evnt = new Event { EventType = eventType, SourceGuid = sourceGuid, SourceType = sourceType, Name = eventName };
            if (subFormGuid != Guid.Empty)
            {
                evnt.SubFormGuid = subFormGuid;
            }
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    evnt.Properties.Add(property);
                }
            }
            if (!string.IsNullOrEmpty(instanceGuid))
            {
                evnt.InstanceGuid = Guid.Parse(instanceGuid);
            }
            return evnt;
        }



        /// <summary>
        /// A null property yields a handler with no properties.
        /// </summary>
        internal static Handler CreateHandler(HandlerType handlerType, Property property)
        {
            var handler = new Handler { HandlerType = handlerType };

            if (property != null)
            handler.Properties.Add(property);

            return handler;
        }

        /// <summary>
        /// Unlike the single-property overload, properties must not be null, because the foreach
        /// would throw.
        /// </summary>
        internal static Handler CreateHandler(HandlerType handlerType, List<Property> properties)
        {
            var handler = new Handler { HandlerType = handlerType };

            foreach (var property in properties)
                handler.Properties.Add(property);

            return handler;
        }

        /// <summary>
        /// Parses the XML expression string into an expression object and wraps it under the given
        /// name.
        /// </summary>
        internal static ControlExpression CreateControlExpression(string name, string expressionString)
        {
            ControlExpression expression = new ControlExpression(name, SourceCode.Forms.Authoring.Filters.Expression.FromXml(expressionString));
            return expression;
        }

        internal static SourceCode.Forms.Authoring.Filters.LogicalExpression CreateLogicalExpression(string expressionString)
        {
            // The as cast returns null when the parsed expression is not a LogicalExpression.
            return SourceCode.Forms.Authoring.Filters.Expression.FromXml(expressionString) as SourceCode.Forms.Authoring.Filters.LogicalExpression;
        }

        /// <summary>
        /// properties must be non-null. Every property is copied first, then the single expression
        /// is added to the condition.
        /// </summary>
        internal static SourceCode.Forms.Authoring.Eventing.Condition CreateCondition(List<Property> properties, SourceCode.Forms.Authoring.Filters.LogicalExpression expression)
        {
            var condition = new SourceCode.Forms.Authoring.Eventing.Condition();
            foreach (var property in properties)
            {
                condition.Properties.Add(property);
            }
            condition.Expressions.Add(expression);
            return condition;
        }

        /// <summary>
        /// Follows the same rules as CreateEvent: an empty subFormGuid is skipped, null properties
        /// add nothing, and a non-empty instanceGuid must be a valid Guid string.
        /// </summary>
        internal static SourceCode.Forms.Authoring.Eventing.Action CreateAction(ActionType type, ActionExecutionType executionType, Guid subFormGuid, List<Property> properties, string instanceGuid = "")
        {
            var action = new SourceCode.Forms.Authoring.Eventing.Action { ActionType = type, ExecutionType = executionType };
            if (subFormGuid != Guid.Empty)
            {
                action.SubFormGuid = subFormGuid;
            }
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    action.Properties.Add(property);
                }
            }
            if (!string.IsNullOrEmpty(instanceGuid))
            {
                action.InstanceGuid = Guid.Parse(instanceGuid);
            }
            return action;
        }

        internal static Mapping CreateMapping(Guid sourceSubFormID, string sourceID, MappingSourceType sourceType, Guid sourceInstance, string sourcePath, Guid targetSubFormID, string targetID, MappingTargetType targetType, Guid targetInstance, string targetPath, bool isRequired, string sourceValue = "", string targetDisplayName = "")
        {
            // SourceValue is always assigned, defaulting to an empty string. The other optional
            // values below are set only when they are non-empty, so unused sides of the mapping
            // keep their defaults.
            var mapping = new Mapping { SourceID = sourceID, SourceType = sourceType, TargetID = targetID, TargetType = targetType, IsRequired = isRequired, SourceValue = sourceValue };
            if (sourceSubFormID != Guid.Empty)
            {
                mapping.SourceSubFormGuid = sourceSubFormID;
            }
            if (sourceInstance != Guid.Empty)
            {
                mapping.SourceInstanceGuid = sourceInstance;
            }
            if (!string.IsNullOrEmpty(sourcePath))
            {
                mapping.SourcePath = sourcePath;
            }
            if (targetSubFormID != Guid.Empty)
            {
                mapping.TargetSubFormGuid = targetSubFormID;
            }
            if (targetInstance != Guid.Empty)
            {
                mapping.TargetInstanceGuid = targetInstance;
            }
            if (!string.IsNullOrEmpty(targetPath))
            {
                mapping.TargetPath = targetPath;
            }
            if (!string.IsNullOrEmpty(targetDisplayName))
            {
                mapping.TargetDisplayName = targetDisplayName;
            }
            return mapping;
        }


        /// <summary>
        /// The first event is returned whose type and source type are equal and whose source Guid
        /// matches, with the name compared case-insensitively.
        /// </summary>
        internal static Event GetSmartFormsEvent(EventCollection events, EventType type, EventSourceType sourceType, string name, Guid sourceGuid, bool returnNullIfNotExists = false)
        {
            try
            {
                foreach (Event evnt in events)
                {
                    if (!evnt.EventType.Equals(type))
                        continue;

                    if (!evnt.SourceType.Equals(sourceType))
                        continue;

                    if (evnt.SourceGuid.Equals(sourceGuid) && evnt.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        return evnt;
                }

                // When nothing matches, callers choose between null and a fresh event carrying the
                // search values. That fresh event is not added to events.
                if (returnNullIfNotExists)
                    return null;

                return new Event { EventType = type, SourceType = sourceType, SourceGuid = sourceGuid, Name = name };
            }
            finally { }
        }

        /// <summary>
        /// Builds an OpenUrl action for the given instance. Its Url property holds the name
        /// "BaseURL", and a single parameter mapping supplies the literal URL to that BaseURL
        /// property.
        /// </summary>
        private SourceCode.Forms.Authoring.Eventing.Action NavigateToUrlAction(Guid instanceID, string sourceUrl, NavigateUrlOpenIn navigateUrlOpenIn)
        {
            var action = new SourceCode.Forms.Authoring.Eventing.Action();
            var mapping = new Mapping();

            try
            {
                action.ActionType = ActionType.OpenUrl;
                action.InstanceGuid = instanceID;
                action.Properties.Add("Location", "Form");
                action.Properties.Add("Url", "BaseURL");
                // The target window value comes from GetNavigateUrlOpenInValue, based on the
                // requested open-in option.
                action.Properties.Add("Target", GetNavigateUrlOpenInValue(navigateUrlOpenIn));

                mapping.SourceType = MappingSourceType.Value;
                mapping.SourceID = "Sources";
                mapping.TargetType = MappingTargetType.Property;
                mapping.TargetID = "BaseURL";
                // The URL is escaped before being placed into XML, so characters such as
                // ampersands or angle brackets keep the produced markup intact.
                mapping.SourceValue = "<Source SourceType=\"Value\">" + System.Security.SecurityElement.Escape(sourceUrl) + "</Source>";

                // This mapping is the action's only parameter, and it links the escaped value
                // source to the BaseURL property.
                action.Parameters.Add(mapping);

                return action;
            }
            finally
            {
                // Clearing the locals here does not affect the reference already being returned,
                // so callers still receive the built action.
                action = null;
                mapping = null;
            }
        }
    }
    #endregion
}
