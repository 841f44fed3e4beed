/*
 * Fills a rule's Context with the display names, system names and GUIDs of the parts its handler,
 * condition or event refers to, and records an InvalidPart for each part it could not resolve.
 * Each method picks a rule definition XML from whether the event has a Form, finds the element
 * matching the context's rule name, and walks its Parts/Part children. For most parts, work is
 * done only when the matching object (View, Form, Control, parameter) on the context is null;
 * names then come from validation data via GetValidationMessageParts. All results go into fields
 * of the Context passed in, and values already present in several of those fields are kept rather
 * than overwritten.
 */
using System;
using System.Web;
using System.Xml;
using System.Data.SqlTypes;
using SourceCode.Framework;
using SourceCode.Framework.Configuration;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Forms.Utilities.Resources;
using SourceCode.Authoring.Translation;

namespace SourceCode.Forms.Utilities
{
  public partial class RuleHelper : IDisposable
  {
    /// <summary>
    /// Resolves the ViewControl, View and Form parts of a rule handler; any other part name in the
    /// definition is skipped by the switch.
    /// </summary>
    private void ResolveHandler(Context context)
    {
      // A non-null Form on the event selects the FormsServer definition, otherwise ProcessPortal;
      // context.Event must therefore be set.
      ContextType ct = (context.Event.Form != null ? ContextType.FormsServer : ContextType.ProcessPortal);
      XmlNode ruleDefinition = GetRuleDefinition(ct);

      // The definition must contain a Handler with this name and a Message child, because the node
      // and its children are dereferenced below without a null check.
      XmlNode handlerNode = ruleDefinition.SelectSingleNode($"SourceCode.Forms/RuleDefinitions/Handlers/Handler[@Name={XmlHelper.XPathParameterEncode(context.RuleHandlerName)}]");
      XmlNodeList partNodes = handlerNode.SelectNodes("Parts/Part");
      string message = handlerNode.SelectSingleNode("Message").InnerText;
      // An empty Location is replaced by the not-resolved resource text so that later messages
      // still have a location to show.
      if (string.IsNullOrEmpty(context.Location))
        context.Location = Resources.Rules.ErrorRuleLocationNotResolved;

      foreach (XmlNode partNode in partNodes)
      {
        // Every Part must carry a Name attribute and a Display child; the Display text is the
        // fallback name passed to the validation lookups.
        string name = partNode.Attributes["Name"].Value;
        string displayName = partNode.SelectSingleNode("Display").InnerText;
        switch (name)
        {
          case "ViewControl":
            // Only a missing control is resolved and recorded as invalid; when context.Control is
            // set this part adds nothing.
            if (context.Control == null)
            {
              // May return null when no function parameter has a Control source; the ?. below then
              // passes null validation to GetValidationMessageParts.
              PropertyExpression sourcePropertyExpression = GetPropertyExpressionBySourceType(context.handler.Function.Parameters, PropertyExpressionSourceType.Control);
              // A non-empty source display name replaces the definition's Display text, e.g.
              // Display "Control" with SourceDisplayName "txtName" passes "txtName" on as the
              // fallback.
              if (sourcePropertyExpression != null && !string.IsNullOrEmpty(sourcePropertyExpression.SourceDisplayName))
                displayName = sourcePropertyExpression.SourceDisplayName;

              ValidationMessageParts sourcePropPart = GetValidationMessageParts(sourcePropertyExpression?.Validation, ReferenceType.Control, displayName, false);
              context.controlName = sourcePropPart.RefDisplayName;
              context.controlSystemName = sourcePropPart.RefName;

              // A GUID already on the context is kept; only Guid.Empty is replaced by the one from
              // validation.
              if (context.controlGuid == Guid.Empty)
                context.controlGuid = sourcePropPart.RefGuid;

              // Entries are keyed by part name and hold the resolved display name together with
              // the source error, if any.
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.controlName, sourcePropPart.SourceError));
            }
            break;
          case "View":
            // When View is already set, viewName is simply overwritten with viewMviName and no
            // entry is added.
            if (context.View == null)
            {
              // A view, a view instance or a subform reference all count as the View part.
              ReferenceType[] allowedReferences = new ReferenceType[] { ReferenceType.View, ReferenceType.ViewInstance, ReferenceType.SubForm };
              PropertyExpression sourcePropertyExpression = GetPropertyExpressionBySourceType(context.handler.Function.Parameters, PropertyExpressionSourceType.View);
              if (sourcePropertyExpression != null && !string.IsNullOrEmpty(sourcePropertyExpression.SourceDisplayName))
                displayName = sourcePropertyExpression.SourceDisplayName;

              ValidationMessageParts functionValidationPart = GetValidationMessageParts(sourcePropertyExpression?.Validation, allowedReferences, displayName, false);
              // If the parameter's own validation yields no error but the expression has a
              // SourceID, the function's validation is queried instead and its result replaces the
              // earlier one entirely.
              if (functionValidationPart.SourceError == null && sourcePropertyExpression != null && sourcePropertyExpression.SourceID != null)
                functionValidationPart = GetValidationMessageParts(context.handler.Function.Validation, allowedReferences, displayName, false);

              context.viewName = functionValidationPart.RefDisplayName;
              context.viewSystemName = functionValidationPart.RefName;
              // viewMviName receives the same display name as viewName in this path.
              context.viewMviName = functionValidationPart.RefDisplayName;
              context.viewGuid = functionValidationPart.RefGuid;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.viewName, functionValidationPart.SourceError));
            }
            else
              context.viewName = context.viewMviName;
            break;
          case "Form":
            if (context.Form == null)
            {
              // A formName set earlier wins over the Display text; only formSystemName is taken
              // from the validation result here.
              if (string.IsNullOrEmpty(context.formName))
                context.formName = displayName;

              ValidationMessageParts propertyValidationPart = GetValidationMessageParts(context.handler.Function.Validation, ReferenceType.Form, displayName, false);
              context.formSystemName = propertyValidationPart.RefName;
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.formName, propertyValidationPart.SourceError));
            }
            break;
        }
      }
    }

    /// <summary>
    /// Resolves the parts of a rule condition; unlike the other two methods it handles parameters,
    /// activities and the activity-configuration check as well as views, forms and controls.
    /// </summary>
    private void ResolveCondition(Context context)
    {
      ValidationMessageParts messageParts;
      // The context type comes from the condition's own event via GetEvent rather than from
      // context.Event.
      ContextType ct = (GetEvent(context.Condition).Form != null ? ContextType.FormsServer : ContextType.ProcessPortal);
      XmlNode ruleDefinition = GetRuleDefinition(ct);

      XmlNode conditionNode = ruleDefinition.SelectSingleNode($"SourceCode.Forms/RuleDefinitions/Conditions/Condition[@Name={XmlHelper.XPathParameterEncode(context.RuleConditionName)}]");
      XmlNodeList partNodes = conditionNode.SelectNodes("Parts/Part");
      string message = conditionNode.SelectSingleNode("Message").InnerText;
      // The condition's Message text is formatted into the not-resolved resource string, so the
      // fallback friendly name still shows which condition it was.
      if (string.IsNullOrEmpty(context.ConditionFriendlyName))
        context.ConditionFriendlyName = string.Format(Resources.Rules.ErrorConditionFriendlyNameNotResolved, message);

      foreach (XmlNode partNode in partNodes)
      {
        string name = partNode.Attributes["Name"].Value;
        string displayName = partNode.SelectSingleNode("Display").InnerText;
        messageParts = new ValidationMessageParts();

        switch (name)
        {
          case "View":
            if (context.View == null)
            {
              ReferenceType[] allowedReferences = new ReferenceType[] { ReferenceType.View, ReferenceType.ViewInstance, ReferenceType.SubForm };
              // Requires the first expression to be an OperatorExpression whose first operand is a
              // PropertyExpression; the as casts yield null otherwise and the next line would
              // fail.
              PropertyExpression sourcePropertyExpression = (context.Condition.Expressions[0] as OperatorExpression).Operands[0] as PropertyExpression;

              ValidationMessageParts propertyValidationPart = GetValidationMessageParts(sourcePropertyExpression.Validation, allowedReferences, displayName, false);
              // Each of these four view fields is filled from validation only when empty, so
              // values already on the context take precedence.
              context.viewMviName = string.IsNullOrWhiteSpace(context.viewMviName) ? propertyValidationPart.RefDisplayName : context.viewMviName;
              context.viewName = string.IsNullOrWhiteSpace(context.viewName) ? propertyValidationPart.RefDisplayName : context.viewName;
              context.viewSystemName = string.IsNullOrWhiteSpace(context.viewSystemName) ? propertyValidationPart.RefName : context.viewSystemName;
              context.viewGuid = context.viewGuid.Equals(Guid.Empty) ? propertyValidationPart.RefGuid : context.viewGuid;
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.viewName, propertyValidationPart.SourceError));
            }
            break;
          case "Form":
            if (context.Form == null)
            {
              // The subform action is found by the condition's SubFormGuid within context.Event,
              // and its FormID property's validation names the form; both the action and that
              // property must exist.
              SourceCode.Forms.Authoring.Eventing.Action subFormAction = GetSubFormAction(null, context.Condition.SubFormGuid, context.Event);
              Property formIDProp = GetPropertyByName(subFormAction.Properties, "FormID");

              ValidationMessageParts propertyValidationPart = GetValidationMessageParts(formIDProp.Validation, ReferenceType.Form, displayName, false);
              context.formName = propertyValidationPart.RefDisplayName;
              context.formSystemName = propertyValidationPart.RefName;
              context.formGuid = propertyValidationPart.RefGuid;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.formName, propertyValidationPart.SourceError));
            }
            break;

          case "FormControl":
          case "ViewControl":
          // Three part names share one path: control names come from validation when no control is
          // attached, otherwise straight from the control.
          case "Control":
            if (context.Control == null)
            {
              // Can be null; the ?. on Validation below passes null to GetValidationMessageParts
              // in that case.
              PropertyExpression sourcePropertyExpression = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.Control);
              if (sourcePropertyExpression != null && !string.IsNullOrEmpty(sourcePropertyExpression.SourceDisplayName))
                displayName = sourcePropertyExpression.SourceDisplayName;

              ValidationMessageParts propertyValidationPart = GetValidationMessageParts(sourcePropertyExpression?.Validation, ReferenceType.Control, displayName, false);
              context.controlName = propertyValidationPart.RefDisplayName;
              context.controlSystemName = propertyValidationPart.RefName;
              context.controlGuid = propertyValidationPart.RefGuid;
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.controlName, propertyValidationPart.SourceError));
            }
            else
            {
              // With a control attached no entry is recorded; the display name falls back to Name
              // when DisplayName is empty.
              context.controlGuid = context.Control.Guid;
              context.controlName = !string.IsNullOrEmpty(context.Control.DisplayName) ? context.Control.DisplayName : context.Control.Name;
              context.controlSystemName = context.Control.Name;
            }
            break;

          case "FormParameter":
            if (context.formParameter == null)
            {
              // There is no null guard here, so an operand with a FormParameter source must exist
              // whenever formParameter is null.
              PropertyExpression sourcePropertyExpression = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormParameter);

              ValidationMessageParts propertyValidationPart = GetValidationMessageParts(sourcePropertyExpression.Validation, ReferenceType.FormParameter, displayName, false);
              context.parameterName = propertyValidationPart.RefName;
              context.parameterDisplayName = propertyValidationPart.RefDisplayName;
              context.parameterGuid = propertyValidationPart.RefGuid;

              // The entry is labelled with the parameter's system name (RefName), not its display
              // name.
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.parameterName, propertyValidationPart.SourceError));
            }
            break;

          case "ViewParameter":
            if (context.viewParameter == null)
            {
              // As with form parameters, a ViewParameter operand must exist when viewParameter is
              // null.
              PropertyExpression sourcePropertyExpression = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ViewParameter);

              ValidationMessageParts propertyValidationPart = GetValidationMessageParts(sourcePropertyExpression.Validation, ReferenceType.ViewParameter, displayName, false);
              context.parameterName = propertyValidationPart.RefName;
              context.parameterDisplayName = propertyValidationPart.RefDisplayName;
              context.parameterGuid = propertyValidationPart.RefGuid;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.parameterName, propertyValidationPart.SourceError));
            }
            break;

          case "Activity":
            // If either the parameter name or the activity display name is empty, the part is
            // marked invalid with an empty error and labelled with the definition's Display text.
            if(String.IsNullOrEmpty(context.parameterName) || String.IsNullOrEmpty(context.activityDisplayName))
            {
              context.parameterName = displayName;
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.parameterName, new ValidationError("")));
            }
            else
            {
              PropertyExpression sourcePropertyExpression = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ActivityParameter);
              // Status is tested bit by bit, so a status carrying Error, Deleted or both (e.g.
              // Error|Deleted) matches; the first validation message becomes the error, so at
              // least one message must exist.
              if ((sourcePropertyExpression.Validation.Status & ValidationStatus.Error) == ValidationStatus.Error || (sourcePropertyExpression.Validation.Status & ValidationStatus.Deleted) == ValidationStatus.Deleted)
              {
                context.InvalidPartsDictionary.Add(name, new InvalidPart(context.activityDisplayName, new ValidationError(sourcePropertyExpression.Validation.Messages[0].Message)));
              }
            }
            break;
          case "ConfigureActivity":
            // Only the listed is-current-activity condition names are checked; any other name
            // falls out of the inner switch without an entry.
            if(context.Condition.Properties["Name"] != null)
            {
              switch(context.Condition.Properties["Name"])
              {
                case "FormIsCurrentActivityContextCondition":
                case "ServerFormIsCurrentActivityContextCondition":
                case "ViewIsCurrentActivityContextCondition":
                case "ServerViewIsCurrentActivityContextCondition":
                case "SubFormViewIsCurrentActivityContextCondition":
                case "ServerSubFormViewIsCurrentActivityContextCondition":
                case "SubFormIsCurrentActivityContextCondition":
                case "ServerSubFormIsCurrentActivityContextCondition":
                case "SubViewIsCurrentActivityContextCondition":
                case "ServerSubViewIsCurrentActivityContextCondition":
                case "ServerIsCurrentActivityContextCondition":
                case "FormViewIsCurrentActivityContextCondition":
                case "ServerFormViewIsCurrentActivityContextCondition":
                case "IsCurrentActivityContextCondition":
                  // The SerialNumber property holds XML; when it is empty the activity has not
                  // been configured and the part is recorded as invalid under "Configure".
                  string xmlString = context.Condition.Properties["SerialNumber"];
                  if(String.IsNullOrEmpty(xmlString))
                    context.InvalidPartsDictionary.Add(name, new InvalidPart("Configure", new ValidationError("")));
                  else
                  {
                    XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(xmlString);
                    // Matches any element whose ValidationStatus attribute contains the substring
                    // Error or Missing, e.g. ValidationStatus="Missing" matches; a single match is
                    // enough to add the entry.
                    XmlNodeList nodes = xmlDoc.SelectNodes("//*[contains(@ValidationStatus,'Error') or contains(@ValidationStatus,'Missing')]");
                    if(nodes.Count > 0)
                      context.InvalidPartsDictionary.Add(name, new InvalidPart("Configure", new ValidationError("")));
                  }
                // This break leaves only the inner switch; the outer break below ends the
                // ConfigureActivity case.
                break;
              }
            }
            break;
            
        }
      }
    }

    /// <summary>
    /// Resolves the parts of a rule event, using the event's validation data for every lookup and
    /// also setting a fallback EventFriendlyName and Location.
    /// </summary>
    private void ResolveEvent(Context context)
    {
      ContextType ct = (context.Event.Form != null ? ContextType.FormsServer : ContextType.ProcessPortal);
      XmlNode ruleDefinition = GetRuleDefinition(ct);

      XmlNode eventNode = ruleDefinition.SelectSingleNode($"SourceCode.Forms/RuleDefinitions/Events/Event[@Name={XmlHelper.XPathParameterEncode(context.RuleEventName)}]");
      XmlNodeList partNodes = eventNode.SelectNodes("Parts/Part");
      string message = eventNode.SelectSingleNode("Message").InnerText;
      // The event's Message text is formatted into the not-resolved resource string as the
      // fallback friendly name.
      if (string.IsNullOrEmpty(context.EventFriendlyName))
        context.EventFriendlyName = string.Format(Resources.Rules.ErrorEventFriendlyNameNotResolved, message);
      if (string.IsNullOrEmpty(context.Location))
        context.Location = Resources.Rules.ErrorRuleLocationNotResolved;

      ValidationMessageParts messageParts;
      foreach (XmlNode partNode in partNodes)
      {
        string name = partNode.Attributes["Name"].Value;
        string displayName = partNode.SelectSingleNode("Display").InnerText;
        // The Value child is optional; value stays null when it is absent.
        string value = partNode.SelectSingleNode("Value")?.InnerText;

        switch (name)
        {
          case "View":
            if (context.View == null)
            {
              // A ViewID property on the event, when present, overrides the Display text and the
              // Value with its own non-empty display value and value.
              Property viewIDProperty = GetPropertyByName(context.Event.Properties, "ViewID");
              if (viewIDProperty != null)
              {
                if (!string.IsNullOrEmpty(viewIDProperty.DisplayValue))
                  displayName = viewIDProperty.DisplayValue;
                if (!string.IsNullOrEmpty(viewIDProperty.Value))
                  value = viewIDProperty.Value;
              }

              // The first pass, against EventProperty references and called with true, supplies
              // the system name and a display name that becomes the fallback for the second pass
              // against View references.
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.EventProperty, displayName, true);
              displayName = messageParts.RefDisplayName;
              context.viewSystemName = messageParts.RefName;
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.View, displayName, false);
              context.viewName = messageParts.RefDisplayName;
              context.viewMviName = messageParts.RefDisplayName;
              // The second pass's RefName is used only when the first pass gave no system name.
              if (string.IsNullOrEmpty(context.viewSystemName))
                context.viewSystemName = messageParts.RefName;
              context.viewGuid = messageParts.RefGuid;
              if (string.IsNullOrEmpty(context.viewName))
                context.viewName = displayName;
              if (string.IsNullOrEmpty(context.viewMviName))
                context.viewMviName = displayName;
              // When validation gave no GUID, the part's value is parsed as one, provided
              // GuidHelper.IsGuid accepts it; otherwise viewGuid stays empty.
              if (context.viewGuid.Equals(Guid.Empty) && GuidHelper.IsGuid(value)) context.viewGuid = new Guid(value);

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.viewName, messageParts.SourceError));
            }
            break;
          case "Form":
            if (context.Form == null)
            {
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.Form, displayName, false);
              context.formName = messageParts.RefDisplayName;
              context.formSystemName = messageParts.RefName;
              context.formGuid = messageParts.RefGuid;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.formName, messageParts.SourceError));
            }
            break;

          case "FormControl":
          case "ViewControl":
          case "Control":
            if (context.Control == null)
            {
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.Control, displayName, false);
              // Name and GUID are taken from validation only when controlName is still empty, but
              // the system name is always overwritten.
              if (string.IsNullOrEmpty(context.controlName))
              {
                context.controlName = messageParts.RefDisplayName;
                context.controlGuid = messageParts.RefGuid;
              }
              context.controlSystemName = messageParts.RefName;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.controlName, messageParts.SourceError));
            }
            break;

          case "ViewMethod":
            // The method name is first looked up with GetMethodDisplayName(false); only an empty
            // result leads to the validation fallbacks below.
            context.methodDisplayName = GetMethodDisplayName(context, context.Event.Name, false);
            if (string.IsNullOrEmpty(context.methodDisplayName))
            {
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.ViewMethod, displayName, false);
              context.methodDisplayName = messageParts.RefDisplayName;

              // A result equal to the fallback text is treated as not found, so ObjectMethod
              // references are tried next; e.g. ViewMethod giving "Method" and ObjectMethod giving
              // "Load" ends with "Load".
              if (context.methodDisplayName == displayName)
              {
                messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.ObjectMethod, displayName, false);
                context.methodDisplayName = messageParts.RefDisplayName;
              }

              if (context.methodDisplayName == displayName)
              {
                // Still unresolved, the name is looked up again with true, and failing that the
                // raw event name is used when non-empty.
                string resourceName = GetMethodDisplayName(context, context.Event.Name, true);

                if (!string.IsNullOrEmpty(resourceName))
                  context.methodDisplayName = resourceName;
                else
                  if (!string.IsNullOrEmpty(context.Event.Name))
                  context.methodDisplayName = context.Event.Name;
              }

              // The recorded error comes from whichever validation lookup ran last.
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.methodDisplayName, messageParts.SourceError));
            }
            break;

          case "ControlEvent":
            // With no EventName yet, the name is resolved from validation and the entry is
            // labelled with panelName rather than the event name.
            if (string.IsNullOrEmpty(context.EventName))
            {
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.ControlEvent, displayName, false);
              context.EventName = messageParts.RefDisplayName;
              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.panelName, messageParts.SourceError));
            }
            else
            {
              // With a known EventName, an entry is added only when the event's status has the
              // Error bit set and the reference is of kind "EventMethod".
              if ((context.Event.Validation.Status & ValidationStatus.Error) == ValidationStatus.Error)
              {
                messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.ControlEvent, context.EventName, false);
                if (messageParts.ReferenceAs == "EventMethod")
                {
                  // A message ending in a comma gets the event name appended, e.g. "Method not
                  // found," becomes "Method not found,Click".
                  if (messageParts.SourceError.Message.EndsWith(","))
                    messageParts.SourceError.Message += context.EventName;

                  context.InvalidPartsDictionary.Add(name, new InvalidPart(context.EventName, messageParts.SourceError));
                }
              }

            }
            break;

          case "FormEvent":
            // Like ViewMethod, a name found by GetMethodDisplayName(false) means no validation
            // lookup and no entry.
            context.methodDisplayName = GetMethodDisplayName(context, context.Event.Name, false);
            if (string.IsNullOrEmpty(context.methodDisplayName))
            {
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.FormEvent, displayName, false);
              context.methodDisplayName = messageParts.RefDisplayName;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.methodDisplayName, messageParts.SourceError));
            }
            break;

          case "ViewParameter":
            if (context.viewParameter == null)
            {
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.ViewParameter, displayName, false);
              // Here parameterName receives the display name, whereas ResolveCondition stores the
              // system name in the same field.
              context.parameterName = messageParts.RefDisplayName;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.parameterName, messageParts.SourceError));
            }
            break;
          case "FormParameter":
            if (context.formParameter == null)
            {
              messageParts = GetValidationMessageParts(context.Event.Validation, ReferenceType.FormParameter, displayName, false);
              // Form parameters follow the same rule as view parameters: the display name from
              // validation labels the entry.
              context.parameterName = messageParts.RefDisplayName;

              context.InvalidPartsDictionary.Add(name, new InvalidPart(context.parameterName, messageParts.SourceError));
            }
            break;
        }
      }
    }

  }
}
