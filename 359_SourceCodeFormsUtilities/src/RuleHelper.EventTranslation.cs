/*
 * Turns a rule's handler, condition or event into named, validated parts for use in error
 * messages. Each of the three resolvers picks the VIEW or FORM rule definition XML, depending on
 * whether the owning event has a Form. It then finds the entry matching the rule name and walks
 * its Parts/Part nodes in document order. For each part it skips work if the Context already holds
 * the live object. Otherwise it calls GetValidationMessageParts for a display name, system name,
 * Guid and error, writes these into the shared Context fields, and adds an InvalidPart under the
 * part's name. Some parts read fields an earlier part filled in, so part order in the definition
 * matters.
 */
namespace SourceCode.Forms.Utilities
{
    using System;
    using System.Xml;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Authoring.Filters;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Management.Design;
    using SourceCode.Forms.Utilities.Design;
    using SourceCode.Framework;
    using SourceCode.Framework.Deployment;
    using SourceCode.HostClientAPI;
    using SourceCode.Security.UserRoleManager.Management;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Management;
    using SourceCode.Workflow.Authoring.StateWizard;
    using SourceCode.Workflow.Management;
    using SourceCode.Workflow.Management.Criteria;
    using WorkflowAuthoring = SourceCode.Workflow.Authoring;
    using WorkflowManagement = SourceCode.Workflow.Management;

    public partial class RuleHelper : IDisposable
    {
        /// <summary>
        /// Fills the handler's view, control and form fields and its InvalidPartsDictionary from
        /// the Handler entry named context.RuleHandlerName.
        /// </summary>
        private void ResolveHandler(Context context)
        {
            // An event with no Form is treated as view-level, so the VIEW rule definitions are
            // searched; otherwise the FORM ones are.
            ContextType contextTypes = context.Event.Form is null ? ContextType.VIEW : ContextType.FORM;
            // The rule name goes through XPathParameterEncode rather than being placed raw in the
            // predicate. If no Handler has that Name, SelectSingleNode returns null and the
            // SelectNodes call on the next line throws NullReferenceException.
            XmlNode ruleDefinitionNode = this.GetRuleDefinition(contextTypes).SelectSingleNode($"SourceCode.Forms/RuleDefinitions/Handlers/Handler[@Name={SourceCode.Forms.Authoring.XmlHelper.XPathParameterEncode(context.RuleHandlerName)}]");
            XmlNodeList partsList = ruleDefinitionNode.SelectNodes("Parts/Part");
            _ = ruleDefinitionNode.SelectSingleNode("Message").InnerText;

            // Location is only replaced with the resource placeholder when nothing has set it yet.
            if (string.IsNullOrEmpty(context.Location))
            {
                context.Location = Resources.Rules.ErrorRuleLocationNotResolved;
            }

            foreach (XmlNode partNode in partsList)
            {
                // Name picks the branch below; the Display text is the default label used when the
                // expressions offer no better name.
                string part = partNode.Attributes["Name"].Value;
                string friendlyName = partNode.SelectSingleNode("Display").InnerText;
                switch (part)
                {
                    case "ViewControl":
                        // With the live control already known there is nothing to resolve, so
                        // continue moves to the next part without recording an InvalidPart.
                        if (context.Control is not null)
                        {
                            continue;
                        }

                        // The handler's Function must be a FunctionExpression: the as cast yields
                        // null otherwise, and reading Parameters then throws. A null expression
                        // found here is tolerated by the null-conditional uses below.
                        PropertyExpression controlValueExpression = GetPropertyExpressionBySourceType((context.handler.Function as FunctionExpression).Parameters, PropertyExpressionSourceType.ControlToManipulateId);
                        // The expression's own display name overrides the Display text from the
                        // definition.
                        if (controlValueExpression is not null && !string.IsNullOrEmpty(controlValueExpression.SourceDisplayName))
                        {
                            friendlyName = controlValueExpression.SourceDisplayName;
                        }

                        // When no matching expression exists, the lookup receives a null
                        // validation with friendlyName as its default name.
                        ValidationMessageParts controlParts = this.GetValidationMessageParts(validation: controlValueExpression?.Validation, refTypes: ReferenceType.Control, defaultName: friendlyName);

                        context.controlName = controlParts.RefDisplayName;
                        context.controlSystemName = controlParts.RefName;
                        // A controlGuid that is already set is kept; only Guid.Empty is replaced
                        // by the resolved reference Guid.
                        context.controlGuid = context.controlGuid == Guid.Empty ? controlParts.RefGuid : context.controlGuid;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.controlName, controlParts.SourceError));

                        break;
                    case "View":
                        if (context.View is null)
                        {
                            // A view part can point at a view, a view instance or a subform, so
                            // all three reference types are accepted.
                            ReferenceType[] references = { ReferenceType.View, ReferenceType.ViewInstance, ReferenceType.SubForm };

                            PropertyExpression viewValueExpression = GetPropertyExpressionBySourceType((context.handler.Function as FunctionExpression).Parameters, PropertyExpressionSourceType.ViewDesigner);
                            if (viewValueExpression is not null && !string.IsNullOrEmpty(viewValueExpression.SourceDisplayName))
                            {
                                friendlyName = viewValueExpression.SourceDisplayName;
                            }

                            ValidationMessageParts viewParts = this.GetValidationMessageParts(validation: viewValueExpression?.Validation, refTypes: references, defaultName: friendlyName);
                            // If the parameter yields no error but names a source, the lookup is
                            // repeated against the Function's own validation. That second result
                            // fully replaces the first.
                            if (viewParts.SourceError is null && viewValueExpression is not null && viewValueExpression.SourceID is not null)
                            {
                                viewParts = this.GetValidationMessageParts(validation: context.handler.Function.Validation, refTypes: references, defaultName: friendlyName);
                            }

                            context.viewName = viewParts.RefDisplayName;
                            context.viewSystemName = viewParts.RefName;
                            // viewMviName receives the same display name; the else branch below
                            // copies it back into viewName when a live view exists.
                            context.viewMviName = viewParts.RefDisplayName;
                            context.viewGuid = viewParts.RefGuid;
                            context.InvalidPartsDictionary.Add(part, new InvalidPart(context.viewName, viewParts.SourceError));
                        }
                        else
                        {
                            // With a live view, viewName is taken from viewMviName as it stands,
                            // so an empty viewMviName leaves viewName empty.
                            context.viewName = context.viewMviName;
                        }

                        break;
                    case "Form":
                        if (context.Form is null)
                        {
                            // A formName set earlier wins; otherwise the definition's Display text
                            // is used. The lookup result never replaces formName here.
                            if (string.IsNullOrEmpty(context.formName))
                            {
                                context.formName = friendlyName;
                            }

                            // Only the system name and the error come from the Function's
                            // validation for the form part.
                            ValidationMessageParts formParts = this.GetValidationMessageParts(validation: context.handler.Function.Validation, refTypes: ReferenceType.Form, defaultName: friendlyName);

                            context.formSystemName = formParts.RefName;
                            context.InvalidPartsDictionary.Add(part, new InvalidPart(context.formName, formParts.SourceError));
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves the parts of the Condition entry named context.RuleConditionName: view, form,
        /// control, parameter, activity and configuration parts.
        /// </summary>
        private void ResolveCondition(Context context)
        {
            // The event that owns the condition decides between the VIEW and FORM definitions.
            ContextType contextTypes = this.GetEvent(context.Condition).Form is null ? ContextType.VIEW : ContextType.FORM;
            XmlNode ruleDefinitionNode = this.GetRuleDefinition(contextTypes).SelectSingleNode($"SourceCode.Forms/RuleDefinitions/Conditions/Condition[@Name={SourceCode.Forms.Authoring.XmlHelper.XPathParameterEncode(context.RuleConditionName)}]");
            XmlNodeList partsList = ruleDefinitionNode.SelectNodes("Parts/Part");
            string conditionMessage = ruleDefinitionNode.SelectSingleNode("Message").InnerText;

            // The condition's Message text is formatted into a placeholder name only when no
            // friendly name was set.
            if (string.IsNullOrEmpty(context.ConditionFriendlyName))
            {
                context.ConditionFriendlyName = string.Format(Resources.Rules.ErrorConditionFriendlyNameNotResolved, conditionMessage);
            }

            foreach (XmlNode partNode in partsList)
            {
                string part = partNode.Attributes["Name"].Value;
                string friendlyName = partNode.SelectSingleNode("Display").InnerText;
                ValidationMessageParts parts = default;
                switch (part)
                {
                    case "View":
                        if (context.View is not null)
                        {
                            break;
                        }

                        ReferenceType[] refTypes = { ReferenceType.View, ReferenceType.ViewInstance, ReferenceType.SubForm };
                        // Requires the condition's first expression to be an OperatorExpression
                        // whose first operand is a PropertyExpression. Otherwise an as cast yields
                        // null and reading Validation throws NullReferenceException.
                        var comparisonExpression = (context.Condition.Expressions[0] as OperatorExpression).Operands[0] as PropertyExpression;

                        parts = this.GetValidationMessageParts(
                        validation: comparisonExpression.Validation,
                        refTypes: refTypes,
                        defaultName: friendlyName);

                        // Each view field that is already set is kept, for example one filled by
                        // the caller. Only blank or whitespace values and an empty Guid take the
                        // lookup result.
                        context.viewMviName = string.IsNullOrWhiteSpace(context.viewMviName) ? parts.RefDisplayName : context.viewMviName;
                        context.viewName = string.IsNullOrWhiteSpace(context.viewName) ? parts.RefDisplayName : context.viewName;
                        context.viewSystemName = string.IsNullOrWhiteSpace(context.viewSystemName) ? parts.RefName : context.viewSystemName;
                        context.viewGuid = context.viewGuid.Equals(Guid.Empty) ? parts.RefGuid : context.viewGuid;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.viewName, parts.SourceError));
                        break;
                    case "Form":
                        if (context.Form is not null)
                        {
                            break;
                        }

                        // The form reference is reached through the subform action tied to the
                        // condition's SubFormGuid; that action's FormID property carries the
                        // validation to read.
                        SourceCode.Forms.Authoring.Eventing.Action formAction = this.GetSubFormAction(null, context.Condition.SubFormGuid, context.Event);
                        Authoring.Property prop = this.GetPropertyByName(formAction.Properties, "FormID");

                        parts = this.GetValidationMessageParts(
                        validation: prop.Validation,
                        refTypes: ReferenceType.Form,
                        defaultName: friendlyName);

                        // Unlike the view branch, all three form fields are overwritten by the
                        // lookup regardless of earlier values.
                        context.formName = parts.RefDisplayName;
                        context.formSystemName = parts.RefName;
                        context.formGuid = parts.RefGuid;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.formName, parts.SourceError));
                        break;
                    case "FormControl":
                    case "ViewControl":
                    case "Control":
                        // With a live control, the names come straight from it, with DisplayName
                        // falling back to Name when empty, and no InvalidPart is recorded.
                        if (context.Control is not null)
                        {
                            context.controlGuid = context.Control.Guid;
                            context.controlName = !string.IsNullOrEmpty(context.Control.DisplayName) ? context.Control.DisplayName : context.Control.Name;
                            context.controlSystemName = context.Control.Name;
                            break;
                        }

                        // Otherwise the control reference is searched for among the condition's
                        // operands by source type, and may be null.
                        PropertyExpression expr = this.GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlToManipulateId);

                        if (expr is not null && !string.IsNullOrEmpty(expr.SourceDisplayName))
                        {
                            friendlyName = expr.SourceDisplayName;
                        }

                        parts = this.GetValidationMessageParts(
                        validation: expr?.Validation,
                        refTypes: ReferenceType.Control,
                        defaultName: friendlyName);

                        context.controlName = parts.RefDisplayName;
                        context.controlSystemName = parts.RefName;
                        context.controlGuid = parts.RefGuid;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.controlName, parts.SourceError));
                        break;
                    case "FormParameter":
                        if (context.formParameter is not null)
                        {
                            break;
                        }

                        // This branch requires an operand with the FormParameterId source type,
                        // since formParam is dereferenced directly.
                        PropertyExpression formParam = this.GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormParameterId);

                        parts = this.GetValidationMessageParts(
                        validation: formParam.Validation,
                        refTypes: ReferenceType.FormParameter,
                        defaultName: friendlyName);

                        // parameterName receives the system name and parameterDisplayName the
                        // display name; the InvalidPart is labelled with the system name.
                        context.parameterName = parts.RefName;
                        context.parameterDisplayName = parts.RefDisplayName;
                        context.parameterGuid = parts.RefGuid;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.parameterName, parts.SourceError));
                        break;
                    case "ViewParameter":
                        if (context.viewParameter is not null)
                        {
                            break;
                        }

                        // Mirrors the form parameter branch, using the ViewParameterId operand and
                        // the ViewParameter reference type.
                        PropertyExpression viewParam = this.GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ViewParameterId);

                        parts = this.GetValidationMessageParts(
                        validation: viewParam.Validation,
                        refTypes: ReferenceType.ViewParameter,
                        defaultName: friendlyName);

                        context.parameterName = parts.RefName;
                        context.parameterDisplayName = parts.RefDisplayName;
                        context.parameterGuid = parts.RefGuid;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.parameterName, parts.SourceError));
                        break;
                    case "Activity":
                        // If either parameterName or activityDisplayName is empty, the Display
                        // text is written into parameterName and the part is recorded with an
                        // empty error message, skipping the operand lookup.
                        if (string.IsNullOrEmpty(context.parameterName) || string.IsNullOrEmpty(context.activityDisplayName))
                        {
                            context.parameterName = friendlyName;
                            context.InvalidPartsDictionary.Add(part, new InvalidPart(context.parameterName, new ValidationError(string.Empty)));
                            break;
                        }

                        PropertyExpression activity = this.GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ConfigureActivityIdentifierActivityId);

                        // Status is a flag set, so each flag is tested by masking: a status
                        // holding Error, Missing or both records the first validation message. Any
                        // other status records nothing. Messages must hold at least one entry for
                        // index 0.
                        if (((activity.Validation.Status & ValidationStatus.Missing) == ValidationStatus.Missing) || ((activity.Validation.Status & ValidationStatus.Error) == ValidationStatus.Error))
                        {
                            context.InvalidPartsDictionary.Add(part, new InvalidPart(context.activityDisplayName, new ValidationError(activity.Validation.Messages[0].Message)));
                        }

                        break;
                    case "ConfigureActivity":
                        // A condition without a Name property has nothing to configure, so no part
                        // is recorded.
                        if (context.Condition.Properties["Name"] is null)
                        {
                            break;
                        }

                        // Only the listed current-activity-context conditions are checked, in
                        // their view, subview, subform, form and server variants; any other name
                        // records nothing.
                        switch (context.Condition.Properties["Name"])
                        {
                            case "IsCurrentActivityContextCondition":
                            case "ViewIsCurrentActivityContextCondition":
                            case "SubViewIsCurrentActivityContextCondition":
                            case "SubFormIsCurrentActivityContextCondition":
                            case "SubFormViewIsCurrentActivityContextCondition":
                            case "FormViewIsCurrentActivityContextCondition":
                            case "FormIsCurrentActivityContextCondition":
                            case "ServerIsCurrentActivityContextCondition":
                            case "ServerViewIsCurrentActivityContextCondition":
                            case "ServerSubViewIsCurrentActivityContextCondition":
                            case "ServerSubFormIsCurrentActivityContextCondition":
                            case "ServerSubFormViewIsCurrentActivityContextCondition":
                            case "ServerFormViewIsCurrentActivityContextCondition":
                            case "ServerFormIsCurrentActivityContextCondition":
                                // SerialNumber is parsed as XML below; an empty value is recorded
                                // as invalid under the name Configure.
                                string id = context.Condition.Properties["SerialNumber"];
                                if (string.IsNullOrEmpty(id))
                                {
                                    context.InvalidPartsDictionary.Add(part, new InvalidPart(name: "Configure", new ValidationError(string.Empty)));
                                }
                                else
                                {
                                    XmlDocument doc = SourceCode.Forms.Authoring.XmlHelper.CreateXmlDocument(id);
                                    // XPath contains() matches substrings, so any ValidationStatus
                                    // whose text includes Error or Missing counts. One such
                                    // element anywhere in the document is enough to record the
                                    // part.
                                    if (doc.SelectNodes("//*[contains(@ValidationStatus,'Error') or contains(@ValidationStatus,'Missing')]").Count > 0)
                                    {
                                        context.InvalidPartsDictionary.Add(part, new InvalidPart(name: "Configure", new ValidationError(string.Empty)));
                                    }
                                }

                                break;
                            default:
                                break;
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves the parts of the Event entry named context.RuleEventName, filling view, form,
        /// control, method, event and parameter fields plus placeholder EventFriendlyName and
        /// Location values.
        /// </summary>
        private void ResolveEvent(Context context)
        {
            ContextType contextTypes = context.Event.Form is null ? ContextType.VIEW : ContextType.FORM;
            // Uses the same lookup as ResolveHandler, but under Events/Event; a missing entry
            // makes the SelectNodes call on the next line throw.
            XmlNode ruleDefinitionNode = this.GetRuleDefinition(contextTypes).SelectSingleNode("SourceCode.Forms/RuleDefinitions/Events/Event" + "[@Name=" + SourceCode.Forms.Authoring.XmlHelper.XPathParameterEncode(context.RuleEventName) + "]");
            XmlNodeList partsList = ruleDefinitionNode.SelectNodes("Parts/Part");
            string eventMessage = ruleDefinitionNode.SelectSingleNode("Message").InnerText;

            if (string.IsNullOrEmpty(context.EventFriendlyName))
            {
                context.EventFriendlyName = string.Format(Resources.Rules.ErrorEventFriendlyNameNotResolved, eventMessage);
            }

            if (string.IsNullOrEmpty(context.Location))
            {
                context.Location = Resources.Rules.ErrorRuleLocationNotResolved;
            }

            ValidationMessageParts validationParts;
            foreach (XmlNode partNode in partsList)
            {
                string part = partNode.Attributes["Name"].Value;
                string displayName = partNode.SelectSingleNode("Display").InnerText;
                // The Value node is optional in the definition, so a missing node leaves value
                // null.
                string value = partNode.SelectSingleNode("Value")?.InnerText;
                switch (part)
                {
                    case "View":
                        if (context.View is not null)
                        {
                            break;
                        }

                        // The event's ViewID property, when present, overrides the definition's
                        // Display text and Value with its own non-empty DisplayValue and Value.
                        Authoring.Property viewProp = this.GetPropertyByName(context.Event.Properties, "ViewID");
                        if (viewProp is not null)
                        {
                            if (!string.IsNullOrEmpty(viewProp.DisplayValue))
                            {
                                displayName = viewProp.DisplayValue;
                            }

                            if (!string.IsNullOrEmpty(viewProp.Value))
                            {
                                value = viewProp.Value;
                            }
                        }

                        // Two lookups run in sequence. The first treats the reference as an
                        // external view EventProperty and supplies the system name, plus a display
                        // name that becomes the default for the second, View lookup.
                        validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.EventProperty, defaultName: displayName, isExternalView: true);

                        displayName = validationParts.RefDisplayName;
                        context.viewSystemName = validationParts.RefName;

                        validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.View, defaultName: displayName);

                        context.viewName = validationParts.RefDisplayName;
                        context.viewMviName = validationParts.RefDisplayName;
                        // The system name from the first lookup takes precedence; the View lookup
                        // only fills it when it is empty.
                        if (string.IsNullOrEmpty(context.viewSystemName))
                        {
                            context.viewSystemName = validationParts.RefName;
                        }

                        context.viewGuid = validationParts.RefGuid;

                        // Empty results fall back to the display name carried over from the first
                        // lookup.
                        if (string.IsNullOrEmpty(context.viewName))
                        {
                            context.viewName = displayName;
                        }

                        if (string.IsNullOrEmpty(context.viewMviName))
                        {
                            context.viewMviName = displayName;
                        }

                        // The Guid is parsed from Value only when the lookup found none and
                        // GuidHelper.IsGuid accepts the text, because new Guid throws on text it
                        // cannot parse.
                        if (context.viewGuid.Equals(Guid.Empty) && GuidHelper.IsGuid(value))
                        {
                            context.viewGuid = new Guid(value);
                        }

                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.viewName, validationParts.SourceError));
                        break;
                    case "Form":
                        if (context.Form is not null)
                        {
                            break;
                        }

                        validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.Form, defaultName: displayName);

                        context.formName = validationParts.RefDisplayName;
                        context.formSystemName = validationParts.RefName;
                        context.formGuid = validationParts.RefGuid;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.formName, validationParts.SourceError));
                        break;
                    case "FormControl":
                    case "ViewControl":
                    case "Control":
                        // An existing controlName and its Guid are kept. While no live control is
                        // set, the system name and the InvalidPart are refreshed every time.
                        if (context.Control is null)
                        {
                            validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.Control, defaultName: displayName);

                            if (string.IsNullOrEmpty(context.controlName))
                            {
                                context.controlName = validationParts.RefDisplayName;
                                context.controlGuid = validationParts.RefGuid;
                            }

                            context.controlSystemName = validationParts.RefName;
                            context.InvalidPartsDictionary.Add(part, new InvalidPart(context.controlName, validationParts.SourceError));
                        }

                        break;
                    case "ViewMethod":
                        // A name from GetMethodDisplayName ends this part with no InvalidPart.
                        // Otherwise the name is tried as a ViewMethod, then as an ObjectMethod,
                        // then through GetMethodDisplayName with its last argument true, and
                        // finally as the raw event name.
                        context.methodDisplayName = this.GetMethodDisplayName(context, context.Event.Name, false);

                        if (!string.IsNullOrEmpty(context.methodDisplayName))
                        {
                            break;
                        }

                        validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.ViewMethod, defaultName: displayName);

                        context.methodDisplayName = validationParts.RefDisplayName;

                        // A result equal to displayName is treated as no match and moves on to the
                        // next source. For example, if the ViewMethod lookup returns displayName
                        // unchanged, the ObjectMethod lookup runs next.
                        if (context.methodDisplayName == displayName)
                        {
                            validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.ObjectMethod, defaultName: displayName);

                            context.methodDisplayName = validationParts.RefDisplayName;
                        }

                        if (context.methodDisplayName == displayName)
                        {
                            string temp = this.GetMethodDisplayName(context, context.Event.Name, true);
                            if (!string.IsNullOrEmpty(temp))
                            {
                                context.methodDisplayName = temp;
                            }
                            else if (!string.IsNullOrEmpty(context.Event.Name))
                            {
                                context.methodDisplayName = context.Event.Name;
                            }
                        }

                        // The InvalidPart carries the error from the last lookup that ran, which
                        // is ObjectMethod whenever that one was tried.
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.methodDisplayName, validationParts.SourceError));
                        break;
                    case "ControlEvent":
                        // Without an EventName, the ControlEvent lookup supplies one. With an
                        // EventName, a lookup happens only when the event's status has the Error
                        // flag.
                        if (string.IsNullOrEmpty(context.EventName))
                        {
                            validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.ControlEvent, defaultName: displayName);

                            context.EventName = validationParts.RefDisplayName;
                            context.InvalidPartsDictionary.Add(part, new InvalidPart(context.panelName, validationParts.SourceError));
                        }
                        else if (((context.Event.Validation.Status & ValidationStatus.Error) == ValidationStatus.Error))
                        {
                            validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.ControlEvent, defaultName: context.EventName);

                            // Only errors referenced as EventMethod are recorded. A message ending
                            // in a comma gets the event name appended with no space, so "x," with
                            // EventName Click becomes "x,Click".
                            if (validationParts.ReferenceAs == @"EventMethod")
                            {
                                if (validationParts.SourceError.Message.EndsWith(","))
                                {
                                    validationParts.SourceError.Message += context.EventName;
                                }

                                context.InvalidPartsDictionary.Add(part, new InvalidPart(context.EventName, validationParts.SourceError));
                            }
                        }

                        break;
                    case "FormEvent":
                        // Same early exit as the ViewMethod part: a name from GetMethodDisplayName
                        // means nothing is recorded.
                        context.methodDisplayName = this.GetMethodDisplayName(context, context.Event.Name, false);

                        if (!string.IsNullOrEmpty(context.methodDisplayName))
                        {
                            break;
                        }

                        validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.FormEvent, defaultName: displayName);

                        context.methodDisplayName = validationParts.RefDisplayName;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.methodDisplayName, validationParts.SourceError));
                        break;
                    case "ViewParameter":
                        if (context.viewParameter is not null)
                        {
                            break;
                        }

                        validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.ViewParameter, defaultName: displayName);

                        // Here parameterName receives the display name, whereas ResolveCondition
                        // stores the system name in that field.
                        context.parameterName = validationParts.RefDisplayName;
                        context.InvalidPartsDictionary.Add(part, new InvalidPart(context.parameterName, validationParts.SourceError));
                        break;
                    case "FormParameter":
                        if (context.formParameter is null)
                        {
                            // The form parameter is resolved only when no live one is set; like
                            // the view parameter, it stores the display name in parameterName.
                            validationParts = this.GetValidationMessageParts(validation: context.Event.Validation, refTypes: ReferenceType.FormParameter, defaultName: displayName);

                            context.parameterName = validationParts.RefDisplayName;
                            context.InvalidPartsDictionary.Add(part, new InvalidPart(context.parameterName, validationParts.SourceError));
                        }

                        break;
                    default:
                        break;
                }
            }
        }
    }
}
