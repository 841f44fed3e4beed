/*
 * Builds a Context for one rule condition. It reads the condition's Name property, parses the
 * condition's logical expression as XML, and pulls out the operator, the compared value and the
 * identifier of the control, form parameter, view parameter, workflow activity or render mode
 * being tested. Each condition family then reconciles the instance and subform GUIDs with the
 * matching operand expression. It calls the class's Resolve and GetSubFormAction helpers to fill
 * in form, view, control and parameter names, then settles on a final condition name and a
 * localized friendly description. Those helpers fill fields on the shared context, so each branch
 * resolves the form or view before the control or parameter looked up inside it. ResolveCondition
 * runs last when a name is set; any exception is logged and the partly filled context is still
 * returned.
 */
using System;
using System.Web;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.BrowserRules;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities.Resources;

namespace SourceCode.Forms.Utilities
{
  public partial class RuleHelper : IDisposable
  {
    #region Context - Formerly OperatorContext

    /// <summary>
    /// A processed condition rule object providing convenient access to organized parameters.
    /// </summary>
    public Context BuildContext(LogicalExpression lp, Condition condition)
    {
      // The context is created before the try so the catch block can log its RuleConditionName and
      // the method can still return it after a failure. Fields are filled in a fixed order: copied
      // condition data first, then the event, then the values each switch case reads from the
      // expression XML, and finally the names set by the Resolve helpers.
      Context context = new Context();

      // Everything below runs inside one try. An exception from an XPath miss, a bad GUID string
      // or a helper call skips the rest of the current case and ResolveCondition, and control
      // passes to the logging catch.
      try
      {
        // Both source objects are kept on the context so that later helpers such as
        // ResolveCondition, which are passed only the context, can still reach the original
        // condition and expression.
        context.Condition = condition;
        context.LogicalExpression = lp;

        // These three values are only the starting point. InstanceGuid and SubformGuid may be
        // replaced below by the operand expression's values. RuleConditionName both selects the
        // switch case and is usually rewritten to a more specific variant.
        context.InstanceGuid = condition.InstanceGuid;
        context.RuleConditionName = condition.Properties["Name"];
        context.SubformGuid = condition.SubFormGuid;

        // The event is fetched once and stored, and most branches pass context.Event to
        // ResolveForm, ResolveView or GetSubFormAction. EventGuid is read from it straight away,
        // so a null event throws here and goes to the catch.
        context.Event = GetEvent(condition);
        context.EventGuid = context.Event.Guid;

        // The expression is serialized with ToXml and reparsed into an XmlDocument so that XPath
        // can be used. The paths below are relative to the document, so they match only when the
        // root element is named after the operator, for example Equals/Item or IsNotBlank/Item.
        // Each Item carries a SourceType attribute such as Control, Value, FormParameter,
        // ViewParameter or WorkflowActivity.
        XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(lp.ToXml().ToString());

        // Holds the parameter name taken from the SourceID attribute in every parameter case,
        // whether the parameter belongs to a form or a view. It stays empty when the attribute is
        // absent and is passed that way to ResolveFormParameter or ResolveViewParameter.
        string formParameterName = string.Empty;

        // Declared once outside the switch because all case sections share one declaration space.
        // For the same reason each case gives its PropertyExpression local a distinct name.
        XmlAttribute fGuidAttr;

        // Each case groups the plain, SubView, SubForm and Server spellings of a condition. The
        // incoming name only chooses the family, and most families overwrite RuleConditionName
        // with the variant that matches the resolved GUIDs. A null Name matches no case label and
        // falls through to default.
        switch (context.RuleConditionName)
        {
          // Control value equals a literal. The expected XML is an Equals root with one Item of
          // SourceType Control, whose SourceID holds a GUID, and one Item of SourceType Value. The
          // Value text, for example Approved, becomes OperatorValue.
          case "SimpleEqualControlCondition":
          case "SubViewSimpleEqualControlCondition":
          case "SubFormSimpleEqualControlCondition":

            // A missing SourceID leaves controlGuid as Guid.Empty. A missing Control Item makes
            // SelectSingleNode return null, so the Attributes access throws. A SourceID that is
            // not a GUID string makes the Guid constructor throw FormatException. Each of these
            // failures ends in the catch.
            fGuidAttr = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            // The Value Item's InnerText is kept as a plain string whatever the compared type, and
            // is passed as the value argument to FormatConditionName below.
            context.OperatorValue = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "Equals";

            // The ControlValue operand expression carries the instance and subform GUIDs of the
            // place where the control actually lives, which can differ from those on the condition
            // itself.
            PropertyExpression expressionControlOperand = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            // The operand's GUID wins whenever it is non-empty, and an empty one keeps the
            // condition's value. For example, a condition with an empty InstanceGuid whose operand
            // reports instance A ends with InstanceGuid A, while an operand with an empty GUID
            // changes nothing. The same rule is applied to SubformGuid next and in the other
            // cases.
            if (context.InstanceGuid != expressionControlOperand.SourceInstanceGuid && expressionControlOperand.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expressionControlOperand.SourceInstanceGuid;

            // Both GUIDs are settled before ResolveFormViewControlName runs, because that call is
            // passed the reconciled SubformGuid together with the context.
            if (context.SubformGuid != expressionControlOperand.SourceSubFormGuid && expressionControlOperand.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expressionControlOperand.SourceSubFormGuid;

            // We have a controlGuid not bound to anything directly, need to resolve it
            ResolveFormViewControlName(context.Event, context.controlGuid, context, context.SubformGuid);

            // A non-empty SubformGuid means the control sits in a subform or subview opened by an
            // action, so the name variant and event text come from that action rather than from
            // the host.
            if (context.SubformGuid != Guid.Empty)
            {
              // The lines after this read context.SubItemAction, which this call is relied on to
              // set from the subform GUID and the event.
              GetSubFormAction(context, context.SubformGuid, context.Event);

              // Without a matching action the case stops here. RuleConditionName keeps the
              // incoming name and ConditionFriendlyName stays unset. ResolveCondition still runs
              // afterwards because the name is not empty.
              if (context.SubItemAction == null)
                break;

              // An action with no form GUID opened a view, so the condition becomes the SubView
              // variant and is described with view and control names. Otherwise the action opened
              // a form, and the SubForm variant also includes the form name.
              if (context.SubItemAction.FormGuid == Guid.Empty)
              {
                // Subform paths also set EventFriendlyName from the action. The non-subform else
                // branch below sets only the friendly condition text and leaves EventFriendlyName
                // untouched.
                context.RuleConditionName = "SubViewSimpleEqualControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormNameEquals, context.viewName, context.controlName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                context.RuleConditionName = "SubFormSimpleEqualControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormFormNameEquals, context.formName, context.viewName, context.controlName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionNameEquals, context.viewName, context.controlName, context.OperatorValue, condition);
            break;

          // Form-level control conditions differ from the family above. Only SubformGuid is
          // reconciled with the operand, and the control is found in the form's control collection
          // by ResolveControl instead of through ResolveFormViewControlName.
          case "SimpleEqualFormControlCondition":
          case "SubFormSimpleEqualFormControlCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            context.OperatorValue = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "Equals";

            PropertyExpression formExpressionControlValue = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            if (context.SubformGuid != formExpressionControlValue.SourceSubFormGuid && formExpressionControlValue.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = formExpressionControlValue.SourceSubFormGuid;

            // A subform GUID chooses between two routes. The SubForm route reaches the form
            // through the action and ResolveExternalForm; the host route reaches it through the
            // event and ResolveForm.
            if (context.SubformGuid != Guid.Empty)
            {
              // The name is set before any lookup, so if GetSubFormAction or a Resolve call
              // throws, the catch logs the SubForm variant.
              context.RuleConditionName = "SubFormSimpleEqualFormControlCondition";
              GetSubFormAction(context, context.SubformGuid, context.Event);
              ResolveExternalForm(context, null);
              // context.Form is read only after ResolveExternalForm has run. When it is still
              // null, an empty ControlCollection is passed, so the lookup runs against no controls
              // instead of dereferencing a missing form.
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), formExpressionControlValue);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormNameEquals, context.formName, context.controlName, context.OperatorValue, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              // Without a subform, the form is resolved from the event that raised the rule and
              // the control is looked up in it. The friendly text combines the form and control
              // names using the host-form resource string, and the incoming name is kept.
              ResolveForm(context, context.Event);
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), formExpressionControlValue);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormNameEquals, context.formName, context.controlName, context.OperatorValue, condition);
            }
            break;

          // Mirror of the equality family, with NotEquals as XML root and operator. GUID
          // reconciliation, the subform test, the early exit on a missing action and the renaming
          // follow the same steps with the NotEquals resource strings.
          case "SimpleNotEqualControlCondition":
          case "SubViewSimpleNotEqualControlCondition":
          case "SubFormSimpleNotEqualControlCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            context.OperatorValue = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "NotEquals";

            PropertyExpression expressionControlNotEqualOperand = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            if (context.InstanceGuid != expressionControlNotEqualOperand.SourceInstanceGuid && expressionControlNotEqualOperand.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expressionControlNotEqualOperand.SourceInstanceGuid;

            if (context.SubformGuid != expressionControlNotEqualOperand.SourceSubFormGuid && expressionControlNotEqualOperand.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expressionControlNotEqualOperand.SourceSubFormGuid;

            // We have a controlGuid not bound to anything directly, need to resolve it
            ResolveFormViewControlName(context.Event, context.controlGuid, context, context.SubformGuid);

            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);

              // Same early exit as in the equality case: a missing action leaves the incoming name
              // and no friendly text.
              if (context.SubItemAction == null)
                break;

              if (context.SubItemAction.FormGuid == Guid.Empty)
              {
                context.RuleConditionName = "SubViewSimpleNotEqualControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormNameNotEquals, context.viewName, context.controlName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                context.RuleConditionName = "SubFormSimpleNotEqualControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormFormNameNotEquals, context.formName, context.viewName, context.controlName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionNameNotEquals, context.viewName, context.controlName, context.OperatorValue, condition);
            break;

          // Form-level NotEquals on a control. The flow is identical to the form-level Equals case
          // but reads the NotEquals root.
          case "SimpleNotEqualFormControlCondition":
          case "SubFormSimpleNotEqualFormControlCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            context.OperatorValue = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "NotEquals";

            PropertyExpression formExpressionControlNotEqualValue = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            if (context.SubformGuid != formExpressionControlNotEqualValue.SourceSubFormGuid && formExpressionControlNotEqualValue.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = formExpressionControlNotEqualValue.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              context.RuleConditionName = "SubFormSimpleNotEqualFormControlCondition";
              GetSubFormAction(context, context.SubformGuid, context.Event);
              ResolveExternalForm(context, null);
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), formExpressionControlNotEqualValue);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormNameNotEquals, context.formName, context.controlName, context.OperatorValue, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              ResolveForm(context, context.Event);
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), formExpressionControlNotEqualValue);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormNameNotEquals, context.formName, context.controlName, context.OperatorValue, condition);
            }
            break;

          // Blank checks have no Value operand, so OperatorValue is never read from the XML and
          // null is passed as the value argument to FormatConditionName.
          case "SimpleBlankControlCondition":
          case "SubViewSimpleBlankControlCondition":
          case "SubFormSimpleBlankControlCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            context.Operator = "IsBlank";

            PropertyExpression expIsBlankControlCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            if (context.InstanceGuid != expIsBlankControlCondition.SourceInstanceGuid && expIsBlankControlCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expIsBlankControlCondition.SourceInstanceGuid;

            if (context.SubformGuid != expIsBlankControlCondition.SourceSubFormGuid && expIsBlankControlCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expIsBlankControlCondition.SourceSubFormGuid;

            // We have a controlGuid not bound to anything directly, need to resolve it
            ResolveFormViewControlName(context.Event, context.controlGuid, context, context.SubformGuid);

            if (context.SubformGuid != Guid.Empty)
            {
              // The action found for the subform decides between the SubView and SubForm variants
              // by whether it carries a form GUID.
              GetSubFormAction(context, context.SubformGuid, context.Event);

              if (context.SubItemAction.FormGuid == Guid.Empty)
              {
                context.RuleConditionName = "SubViewSimpleBlankControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormNameBlank, context.viewName, context.controlName, null, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                context.RuleConditionName = "SubFormSimpleBlankControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormFormNameBlank, context.formName, context.viewName, context.controlName, null, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionNameBlank, context.viewName, context.controlName, null, condition);
            break;

          // Form-level blank check on a control. It uses the same routing as the form-level Equals
          // case, with IsBlank as the operator and no compared value.
          case "SimpleBlankFormControlCondition":
          case "SubFormSimpleBlankFormControlCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            context.Operator = "IsBlank";

            PropertyExpression expFormIsBlankControlCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            if (context.SubformGuid != expFormIsBlankControlCondition.SourceSubFormGuid && expFormIsBlankControlCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expFormIsBlankControlCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              context.RuleConditionName = "SubFormSimpleBlankFormControlCondition";
              GetSubFormAction(context, context.SubformGuid, context.Event);
              ResolveExternalForm(context, null);
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), expFormIsBlankControlCondition);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormNameBlank, context.formName, context.controlName, null, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              ResolveForm(context, context.Event);
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), expFormIsBlankControlCondition);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormNameBlank, context.formName, context.controlName, null, condition);
            }
            break;

          // IsNotBlank counterpart of the view-level blank case. It takes the same steps with the
          // NotBlank resource strings.
          case "SimpleNotBlankControlCondition":
          case "SubViewSimpleNotBlankControlCondition":
          case "SubFormSimpleNotBlankControlCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsNotBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            context.Operator = "IsNotBlank";

            PropertyExpression expIsNotBlankControlCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            if (context.InstanceGuid != expIsNotBlankControlCondition.SourceInstanceGuid && expIsNotBlankControlCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expIsNotBlankControlCondition.SourceInstanceGuid;

            if (context.SubformGuid != expIsNotBlankControlCondition.SourceSubFormGuid && expIsNotBlankControlCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expIsNotBlankControlCondition.SourceSubFormGuid;

            // We have a controlGuid not bound to anything directly, need to resolve it
            ResolveFormViewControlName(context.Event, context.controlGuid, context, context.SubformGuid);

            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);

              if (context.SubItemAction.FormGuid == Guid.Empty)
              {
                context.RuleConditionName = "SubViewSimpleNotBlankControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormNameNotBlank, context.viewName, context.controlName, null, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                context.RuleConditionName = "SubFormSimpleNotBlankControlCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormFormNameNotBlank, context.formName, context.viewName, context.controlName, null, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionNameNotBlank, context.viewName, context.controlName, null, condition);
            break;

          // IsNotBlank counterpart of the form-level blank case on a control.
          case "SimpleNotBlankFormControlCondition":
          case "SubFormSimpleNotBlankFormControlCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsNotBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
            context.controlGuid = fGuidAttr != null ? new Guid(fGuidAttr.Value) : Guid.Empty;
            context.Operator = "IsNotBlank";

            PropertyExpression expFormIsNotBlankControlCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.ControlValue);

            if (context.SubformGuid != expFormIsNotBlankControlCondition.SourceSubFormGuid && expFormIsNotBlankControlCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expFormIsNotBlankControlCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              context.RuleConditionName = "SubFormSimpleNotBlankFormControlCondition";
              GetSubFormAction(context, context.SubformGuid, context.Event);
              ResolveExternalForm(context, null);
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), expFormIsNotBlankControlCondition);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormNameNotBlank, context.formName, context.controlName, null, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              ResolveForm(context, context.Event);
              ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), expFormIsNotBlankControlCondition);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormNameNotBlank, context.formName, context.controlName, null, condition);
            }
            break;

          // Blank check on a form parameter. Here SourceID is taken as a parameter name string
          // rather than parsed as a GUID, and the operand expression is looked up by
          // FormParameterValue.
          case "SimpleBlankFormParameterCondition":
          case "SubFormSimpleBlankFormParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsBlank/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;

            context.Operator = "IsBlank";

            PropertyExpression expFormIsBlankParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormParameterValue);

            if (context.SubformGuid != expFormIsBlankParameterCondition.SourceSubFormGuid && expFormIsBlankParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expFormIsBlankParameterCondition.SourceSubFormGuid;

            // For a subform, the external form is resolved before ResolveFormParameter so the
            // parameter is looked up on that form. The friendly text then reads
            // context.Form.DisplayName directly, so context.Form must be set by then or the call
            // throws into the catch.
            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);
              ResolveExternalForm(context, null);
              ResolveFormParameter(context, formParameterName);
              context.RuleConditionName = "SubFormSimpleBlankFormParameterCondition";
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormParameterBlank, context.Form.DisplayName, context.parameterName, null, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              // The host-form route keeps the incoming RuleConditionName and only sets the
              // friendly text.
              ResolveForm(context, context.Event);
              ResolveFormParameter(context, formParameterName);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormParameterBlank, context.formName, context.parameterName, null, condition);
            }
            break;

          // IsNotBlank counterpart of the form-parameter blank case.
          case "SimpleNotBlankFormParameterCondition":
          case "SubFormSimpleNotBlankFormParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsNotBlank/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;

            context.Operator = "IsNotBlank";

            PropertyExpression expFormIsNotBlankParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormParameterValue);

            if (context.SubformGuid != expFormIsNotBlankParameterCondition.SourceSubFormGuid && expFormIsNotBlankParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expFormIsNotBlankParameterCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              // The event is fetched again with GetEvent(condition) instead of being read from
              // context.Event; both calls take the same condition.
              GetSubFormAction(context, context.SubformGuid, GetEvent(condition));
              ResolveExternalForm(context, null);
              ResolveFormParameter(context, formParameterName);
              context.RuleConditionName = "SubFormSimpleNotBlankFormParameterCondition";
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormParameterNotBlank, context.formName, context.parameterName, null, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              ResolveForm(context, context.Event);
              ResolveFormParameter(context, formParameterName);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormParameterNotBlank, context.formName, context.parameterName, null, condition);
            }
            break;

          // Blank check on a view parameter, with three routes. The view may be opened by an
          // action in a subform or subview, placed on a form (shown by a non-empty InstanceGuid),
          // or standalone.
          case "SimpleBlankViewParameterCondition":
          case "SubViewSimpleBlankViewParameterCondition":
          case "SubFormViewSimpleBlankViewParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;

            context.Operator = "IsBlank";

            // The operand is looked up by FormViewParameterValue on all three routes, and both its
            // instance and subform GUIDs can override the context's values.
            PropertyExpression expViewIsBlankParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormViewParameterValue);

            if (context.InstanceGuid != expViewIsBlankParameterCondition.SourceInstanceGuid && expViewIsBlankParameterCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expViewIsBlankParameterCondition.SourceInstanceGuid;

            if (context.SubformGuid != expViewIsBlankParameterCondition.SourceSubFormGuid && expViewIsBlankParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expViewIsBlankParameterCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);

              // An action with a view GUID opened a view directly, so the external view is
              // resolved and the parameter is read from it. Otherwise the action opened a form and
              // the parameter belongs to one of that form's views, which needs the external form
              // and then the form view resolved first.
              if (context.SubItemAction.ViewGuid != Guid.Empty)
              {
                ResolveExternalView(context, null);
                ResolveViewParameter(context, formParameterName);
                context.RuleConditionName = "SubViewSimpleBlankViewParameterCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionViewSubViewNameBlank, context.viewName, context.parameterName, null, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                ResolveExternalForm(context, null);
                // ResolveFormView runs with condition.Validation only after the form is known.
                // ResolveViewParameter follows it so the parameter lookup sees the resolved view.
                ResolveFormView(context, condition.Validation);
                ResolveViewParameter(context, formParameterName);
                context.RuleConditionName = "SubFormViewSimpleBlankViewParameterCondition";
                var conditionNameParameterBlankString = SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormViewParameterBlank;
                context.ConditionFriendlyName = FormatConditionName(conditionNameParameterBlankString, context.viewName, context.parameterName, context.Operator, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else if (context.InstanceGuid != Guid.Empty)
            {
              // A non-empty InstanceGuid places the view on a form. The form comes from the event
              // first, then the view instance, then the parameter. Neither this route nor the
              // standalone one rewrites RuleConditionName.
              ResolveForm(context, context.Event);
              ResolveFormView(context, condition.Validation);
              ResolveViewParameter(context, formParameterName);

              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewParameterBlank, context.viewName, context.parameterName, null, condition);
            }
            else
            {
              // Standalone view: the view is taken from the event and the parameter is read from
              // it directly.
              ResolveView(context, context.Event);
              ResolveViewParameter(context, formParameterName);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewParameterBlank, context.viewName, context.parameterName, null, condition);
            }

            break;

          // IsNotBlank counterpart of the view-parameter blank case, with the same three routes.
          case "SimpleNotBlankViewParameterCondition":
          case "SubViewSimpleNotBlankViewParameterCondition":
          case "SubFormViewSimpleNotBlankViewParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("IsNotBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;

            context.Operator = "IsNotBlank";

            PropertyExpression expViewIsNotBlankParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormViewParameterValue);

            if (context.InstanceGuid != expViewIsNotBlankParameterCondition.SourceInstanceGuid && expViewIsNotBlankParameterCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expViewIsNotBlankParameterCondition.SourceInstanceGuid;

            if (context.SubformGuid != expViewIsNotBlankParameterCondition.SourceSubFormGuid && expViewIsNotBlankParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expViewIsNotBlankParameterCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);

              // Here the name is assigned before ResolveExternalView, so a failure inside
              // resolution is logged under the SubView name.
              if (context.SubItemAction.ViewGuid != Guid.Empty)
              {
                context.RuleConditionName = "SubViewSimpleNotBlankViewParameterCondition";
                ResolveExternalView(context, null);
                ResolveViewParameter(context, formParameterName);
                // OperatorValue is never set in this case.
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionViewSubViewNameNotBlank, context.viewName, context.parameterName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                context.RuleConditionName = "SubFormViewSimpleNotBlankViewParameterCondition";
                ResolveExternalForm(context, null);
                ResolveFormView(context, condition.Validation);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormViewParameterBlank, context.viewName, context.parameterName, context.Operator, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else if (context.InstanceGuid != Guid.Empty)
            {
              ResolveForm(context, context.Event);
              ResolveFormView(context, condition.Validation);
              ResolveViewParameter(context, formParameterName);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewParameterNotBlank, context.viewName, context.parameterName, null, condition);
            }
            else
            {
              ResolveView(context, context.Event);
              ResolveViewParameter(context, formParameterName);
              context.ConditionFriendlyName =  FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewParameterNotBlank, context.viewName, context.parameterName, null, condition);
            }
            break;

          // Reached only when the incoming name is already the form-view variant. There is no
          // subform route, and the name is set back to the same value after resolution.
          case "FormViewSimpleBlankViewParameterCondition":
            context.Operator = "IsBlank";

            PropertyExpression expFormViewIsBlankViewParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormViewParameterValue);

            if (context.InstanceGuid != expFormViewIsBlankViewParameterCondition.SourceInstanceGuid && expFormViewIsBlankViewParameterCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expFormViewIsBlankViewParameterCondition.SourceInstanceGuid;

            // The form and the view are resolved before the parameter name is read from the XML.
            // The XPath read does not depend on them, but ResolveViewParameter must come after
            // ResolveFormView.
            ResolveForm(context, context.Event);
            ResolveFormView(context, condition.Validation);
            fGuidAttr = xmlDoc.SelectSingleNode("IsBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;
            ResolveViewParameter(context, formParameterName);
            context.RuleConditionName = "FormViewSimpleBlankViewParameterCondition";
            context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewParameterBlank, context.viewName, context.parameterName, context.Operator, condition);

            break;

          // Same as the previous case, with IsNotBlank as root and operator.
          case "FormViewSimpleNotBlankViewParameterCondition":
            context.Operator = "IsNotBlank";

            PropertyExpression expFormViewIsNotBlankViewParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormViewParameterValue);

            if (context.InstanceGuid != expFormViewIsNotBlankViewParameterCondition.SourceInstanceGuid && expFormViewIsNotBlankViewParameterCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expFormViewIsNotBlankViewParameterCondition.SourceInstanceGuid;

            ResolveForm(context, context.Event);
            ResolveFormView(context, condition.Validation);
            fGuidAttr = xmlDoc.SelectSingleNode("IsNotBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;
            ResolveViewParameter(context, formParameterName);
            context.RuleConditionName = "FormViewSimpleNotBlankViewParameterCondition";
            context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewParameterNotBlank, context.viewName, context.parameterName, context.Operator, condition);

            break;

          // Equality on a view parameter also stores the parameter's DataType attribute in
          // parameterDataType. That attribute is read without a null check, so an Item with no
          // DataType throws into the catch.
          case "SimpleEqualViewParameterCondition":
          case "SubViewSimpleEqualViewParameterCondition":
          case "SubFormViewSimpleEqualViewParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;
            context.parameterDataType = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'ViewParameter']").Attributes["DataType"].Value;
            context.OperatorValue = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "Equals";

            PropertyExpression expViewParameterEqualViewParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormViewParameterValue);

            if (context.InstanceGuid != expViewParameterEqualViewParameterCondition.SourceInstanceGuid && expViewParameterEqualViewParameterCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expViewParameterEqualViewParameterCondition.SourceInstanceGuid;

            if (context.SubformGuid != expViewParameterEqualViewParameterCondition.SourceSubFormGuid && expViewParameterEqualViewParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expViewParameterEqualViewParameterCondition.SourceSubFormGuid;

            // Same three routes as the blank view-parameter case, but every route here sets
            // RuleConditionName. The host route is reset to the plain Simple name, even when a
            // SubView or SubForm name came in.
            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);
              if (context.SubItemAction.ViewGuid != Guid.Empty)
              {
                context.RuleConditionName = "SubViewSimpleEqualViewParameterCondition";
                ResolveExternalView(context, null);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubViewParameterEquals, context.viewName, context.parameterName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                context.RuleConditionName = "SubFormViewSimpleEqualViewParameterCondition";
                ResolveExternalForm(context, null);
                ResolveFormView(context, condition.Validation);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormViewParameterEquals, context.formName, context.viewName, context.parameterName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else
            {
              context.RuleConditionName = "SimpleEqualViewParameterCondition";

              // An empty InstanceGuid means a standalone view resolved from the event. Otherwise
              // the view sits on a form and is reached through ResolveForm and ResolveFormView.
              // Both routes use the same resource string.
              if (context.InstanceGuid.Equals(Guid.Empty))
              {
                ResolveView(context, context.Event);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionViewParameterEquals, context.viewName, context.parameterName, context.OperatorValue, condition);
              }
              else
              {
                ResolveForm(context, context.Event);
                ResolveFormView(context, condition.Validation);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionViewParameterEquals, context.viewName, context.parameterName, context.OperatorValue, condition);
              }
            }
            break;

          // NotEquals counterpart of the view-parameter equality case.
          case "SimpleNotEqualViewParameterCondition":
          case "SubViewSimpleNotEqualViewParameterCondition":
          case "SubFormViewSimpleNotEqualViewParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;
            context.parameterDataType = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'ViewParameter']").Attributes["DataType"].Value;
            context.OperatorValue = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "NotEquals";

            PropertyExpression expViewParameterNotEqualViewParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormViewParameterValue);

            if (context.InstanceGuid != expViewParameterNotEqualViewParameterCondition.SourceInstanceGuid && expViewParameterNotEqualViewParameterCondition.SourceInstanceGuid != Guid.Empty)
              context.InstanceGuid = expViewParameterNotEqualViewParameterCondition.SourceInstanceGuid;

            if (context.SubformGuid != expViewParameterNotEqualViewParameterCondition.SourceSubFormGuid && expViewParameterNotEqualViewParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expViewParameterNotEqualViewParameterCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);

              if (context.SubItemAction.ViewGuid != Guid.Empty)
              {
                context.RuleConditionName = "SubViewSimpleNotEqualViewParameterCondition";
                ResolveExternalView(context, null);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubViewParameterNotEquals, context.viewName, context.parameterName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
              else
              {
                context.RuleConditionName = "SubFormViewSimpleNotEqualViewParameterCondition";
                ResolveExternalForm(context, null);
                ResolveFormView(context, condition.Validation);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormViewParameterNotEquals, context.formName, context.viewName, context.parameterName, context.OperatorValue, condition);
                context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              }
            }
            else
            {
              context.RuleConditionName = "SimpleNotEqualViewParameterCondition";

              if (context.InstanceGuid.Equals(Guid.Empty))
              {
                ResolveView(context, context.Event);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionViewParameterNotEquals, context.viewName, context.parameterName, context.OperatorValue, condition);
              }
              else
              {
                ResolveForm(context, context.Event);
                ResolveFormView(context, condition.Validation);
                ResolveViewParameter(context, formParameterName);
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionViewParameterNotEquals, context.viewName, context.parameterName, context.OperatorValue, condition);
              }
            }
            break;

          // Equality on a form parameter adds DataType and a compared Value to the blank-case
          // steps. Both routes set the final name, so a SubForm input name reverts to
          // SimpleEqualFormParameterCondition when no subform GUID is found.
          case "SimpleEqualFormParameterCondition":
          case "SubFormSimpleEqualFormParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;
            context.parameterDataType = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'FormParameter']").Attributes["DataType"].Value;
            context.OperatorValue = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "Equals";

            PropertyExpression expFormParameterEqualFormParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormParameterValue);

            if (context.SubformGuid != expFormParameterEqualFormParameterCondition.SourceSubFormGuid && expFormParameterEqualFormParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expFormParameterEqualFormParameterCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              context.RuleConditionName = "SubFormSimpleEqualFormParameterCondition";
              GetSubFormAction(context, context.SubformGuid, context.Event);
              ResolveExternalForm(context, null);
              ResolveFormParameter(context, formParameterName);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormParameterEquals, context.formName, context.parameterName, context.OperatorValue, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              ResolveForm(context, context.Event);
              ResolveFormParameter(context, formParameterName);
              context.RuleConditionName = "SimpleEqualFormParameterCondition";
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormParameterEquals, context.formName, context.parameterName, context.OperatorValue, condition);
            }
            break;

          // NotEquals counterpart of the form-parameter equality case.
          case "SimpleNotEqualFormParameterCondition":
          case "SubFormSimpleNotEqualFormParameterCondition":

            fGuidAttr = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
            formParameterName = fGuidAttr != null ? fGuidAttr.Value : string.Empty;
            context.parameterDataType = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'FormParameter']").Attributes["DataType"].Value;
            context.OperatorValue = xmlDoc.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "NotEquals";

            PropertyExpression expFormParameterNotEqualFormParameterCondition = GetExpressionBySourceTypeFromOperands(context, PropertyExpressionSourceType.FormParameterValue);

            if (context.SubformGuid != expFormParameterNotEqualFormParameterCondition.SourceSubFormGuid && expFormParameterNotEqualFormParameterCondition.SourceSubFormGuid != Guid.Empty)
              context.SubformGuid = expFormParameterNotEqualFormParameterCondition.SourceSubFormGuid;

            if (context.SubformGuid != Guid.Empty)
            {
              context.RuleConditionName = "SubFormSimpleNotEqualFormParameterCondition";
              GetSubFormAction(context, context.SubformGuid, context.Event);
              ResolveExternalForm(context, null);
              ResolveFormParameter(context, formParameterName);
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormSubFormParameterNotEquals, context.formName, context.parameterName, context.OperatorValue, condition);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
            }
            else
            {
              ResolveForm(context, context.Event);
              ResolveFormParameter(context, formParameterName);
              context.RuleConditionName = "SimpleNotEqualFormParameterCondition";
              context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormParameterNotEquals, context.formName, context.parameterName, context.OperatorValue, condition);
            }
            break;

          // Workflow activity checks accept fourteen names: plain and Server-prefixed forms for no
          // scope and for view, subview, subform, subform view, form view and form. The final name
          // is rebuilt below from the GUIDs and the DesignTemplate property.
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

            // These locals are used only by this case. displayName serves only as the out target
            // of the InfoProvider lookup.
            string processPath = string.Empty;
            int lastSlashIndex = 0;
            string displayName = string.Empty;

            // The activity is normally given by a WorkflowActivity Item. Its SourceID is the full
            // activity path, and its optional SourceDisplayName supplies the name to show.
            XmlNode currentActivityNode = xmlDoc.SelectSingleNode("Equals/Item[@SourceType='WorkflowActivity']");

            if (currentActivityNode != null)
            {
              context.parameterName = currentActivityNode.Attributes["SourceID"].Value;
              context.activityDisplayName = currentActivityNode.Attributes["SourceDisplayName"] != null ? currentActivityNode.Attributes["SourceDisplayName"].Value : null;
            }
            else
            {
              // Fallback for expressions that store the activity path as a literal Value Item. Its
              // text becomes parameterName, and no display name is taken from the XML. If neither
              // Item exists, InnerText is read on null and the catch logs the failure.
              currentActivityNode = xmlDoc.SelectSingleNode("Equals/Item[@SourceType='Value']");
              context.parameterName = currentActivityNode.InnerText;
            }
            
            context.Operator = "Equals";

            // ResolveForm runs on every activity route before the branching below, which reads
            // context.formGuid to tell a form from a view.
            ResolveForm(context, context.Event);

            // Strip out the last part to get the ProcessName
            lastSlashIndex = context.parameterName.LastIndexOf('\\');

            // The full name must contain a backslash between process path and activity name. For
            // example, Folder\Process\Review gives processPath Folder\Process and activityName
            // Review. A name with no backslash raises ArgumentException, which the catch logs.
            if (lastSlashIndex == -1)
              throw new ArgumentException("activityFullname");

            processPath = context.parameterName.Substring(0, lastSlashIndex);
            context.activityName = context.parameterName.Substring(lastSlashIndex + 1);
            context.activityFullName = context.parameterName;

            // A display name from the XML wins. Only when it is null or empty is InfoProvider
            // asked, using the process path and short name; if that lookup fails, the short
            // activity name itself is shown.
            if (string.IsNullOrEmpty(context.activityDisplayName))
            {
              if (InfoProvider.TryGetActivityDisplayName(processPath, context.activityName, out displayName))
              {
                context.activityDisplayName = displayName;
              }
              else
              {
                context.activityDisplayName = context.activityName;
              }
            }
            
            // Subform is null AND instance guid is null
            if (context.SubformGuid.Equals(Guid.Empty))
            {
              // With no subform and no instance GUID, the condition targets the form or view the
              // rule belongs to. A non-empty formGuid from ResolveForm selects the Form variant,
              // otherwise the View variant, and both use the same friendly text built from the
              // activity display name.
              if (context.InstanceGuid.Equals(Guid.Empty))
              {
                if (context.formGuid != Guid.Empty)
                {
                  // A DesignTemplate of ServerProcessCondition selects the Server-prefixed name,
                  // and any other or missing value selects the plain one. The same test decides
                  // the prefix on each route below.
                  if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                  {
                    context.RuleConditionName = "ServerFormIsCurrentActivityContextCondition";
                  }
                  else
                    context.RuleConditionName = "FormIsCurrentActivityContextCondition";

                  context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionIsCurrentActivityContext, context.activityDisplayName, condition);
                }
                else
                {
                  if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                    context.RuleConditionName = "ServerViewIsCurrentActivityContextCondition";
                  else
                    context.RuleConditionName = "ViewIsCurrentActivityContextCondition";

                  context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionIsCurrentActivityContext, context.activityDisplayName, condition);
                }
              }
              else
              {
                // Action is executing on a form view 
                ResolveFormView(context, condition.Validation);
                if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                {
                  context.RuleConditionName = "ServerFormViewIsCurrentActivityContextCondition";
                }
                else
                  context.RuleConditionName = "FormViewIsCurrentActivityContextCondition";

                // The form-view description needs the resolved view's DisplayName. When
                // ResolveFormView leaves View null, the name is still set but
                // ConditionFriendlyName stays unset.
                if (context.View != null)
                  context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewIsCurrentActivity, context.View.DisplayName, context.activityDisplayName, condition);
              }
            }
            else
            {
              // Subform route: a null SubItemAction skips the whole block, leaving the incoming
              // name and no friendly text.
              GetSubFormAction(context, context.SubformGuid, context.Event);

              if (context.SubItemAction != null)
              {
                // An action without a view GUID opened a form. The condition targets that form
                // itself when the context has no instance GUID or when the action's own
                // InstanceGuid equals it. Any other instance GUID points at a view inside the
                // subform, which needs ResolveFormView and uses the SubFormView names.
                if (context.SubItemAction.ViewGuid.Equals(Guid.Empty))
                {
                  ResolveExternalForm(context, null);

                  // Instance Guid is null
                  if (context.InstanceGuid.Equals(Guid.Empty) || context.SubItemAction.InstanceGuid.Equals(context.InstanceGuid))
                  {
                    if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                      context.RuleConditionName = "ServerSubFormIsCurrentActivityContextCondition";
                    else
                      context.RuleConditionName = "SubFormIsCurrentActivityContextCondition";
                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                    context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormIsCurrentActivity, context.formName, context.activityDisplayName, condition);
                  }
                  else
                  {
                    ResolveFormView(context, condition.Validation);
                    if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                      context.RuleConditionName = "ServerSubFormViewIsCurrentActivityContextCondition";
                    else
                      context.RuleConditionName = "SubFormViewIsCurrentActivityContextCondition";
                    context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                    context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormViewIsCurrentActivity, context.formName, context.viewName, context.activityDisplayName, condition);
                  }
                }
                else
                {
                  // An action with a view GUID opened a view directly, so the external view
                  // supplies viewName for the SubView description.
                  ResolveExternalView(context, null);
                  if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                    context.RuleConditionName = "ServerSubViewIsCurrentActivityContextCondition";
                  else
                    context.RuleConditionName = "SubViewIsCurrentActivityContextCondition";
                  context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
                  context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubViewIsCurrentActivity, context.viewName, context.activityDisplayName, condition);
                }
              }
            }

            break;

          // Render mode checks compare only against a literal Value, stored in renderMode. No
          // operand expression is consulted, so InstanceGuid and SubformGuid keep the condition's
          // own values.
          case "ViewRenderModeCondition":
          case "SubViewRenderModeCondition":
          case "SubFormViewRenderModeCondition":
          case "SubFormRenderModeCondition":
          case "FormRenderModeCondition":
          case "FormViewRenderModeCondition":

            context.renderMode = xmlDoc.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
            context.Operator = "Equals";

            if (context.SubformGuid != Guid.Empty)
            {
              GetSubFormAction(context, context.SubformGuid, context.Event);
              context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
              
              // EventFriendlyName has already been requested from the action before this test. A
              // null action then ends the case with the incoming name kept.
              if (context.SubItemAction == null)
                break;

              // An action with no form GUID opened a view and gets the SubView name. Otherwise the
              // SubForm name is set first; when the context carries an instance GUID, it is
              // refined to SubFormView, the view is resolved and the description is replaced.
              if (context.SubItemAction.FormGuid == Guid.Empty)
              {
                ResolveExternalView(context, null);
                context.RuleConditionName = "SubViewRenderModeCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubViewRenderMode, context.viewName, context.renderMode, condition);
              }
              else
              {
                ResolveExternalForm(context, null);
                context.RuleConditionName = "SubFormRenderModeCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormRenderMode, context.formName, context.renderMode, condition);

                if (!context.InstanceGuid.Equals(Guid.Empty))
                {
                  context.RuleConditionName = "SubFormViewRenderModeCondition";
                  ResolveFormView(context, condition.Validation);
                  context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionSubFormViewRenderMode, context.formName, context.viewName, context.renderMode, condition);
                }
              }
            }
            else
            {
              // Outside a subform, the form is resolved from the event. A non-empty formGuid means
              // a form, refined to FormView when InstanceGuid is set, while an empty one means the
              // rule belongs to a standalone view.
              ResolveForm(context, context.Event);

              if (context.formGuid != Guid.Empty)
              {
                context.RuleConditionName = "FormRenderModeCondition";
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormRenderMode, context.renderMode, condition);

                if (!context.InstanceGuid.Equals(Guid.Empty))
                {
                  context.RuleConditionName = "FormViewRenderModeCondition";
                  ResolveFormView(context, condition.Validation);

                  context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionFormViewRenderMode, context.viewName, context.renderMode, condition);
                }
              }
              else
              {
                context.RuleConditionName = "ViewRenderModeCondition";
                // The view is resolved from a fresh GetEvent call on the same condition rather
                // than from context.Event.
                ResolveView(context, GetEvent(condition));
                context.ConditionFriendlyName = FormatConditionName(SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionViewRenderMode, context.viewName, context.renderMode, condition);
              }
            }
            break;

          // Unrecognised names, including a null Name, get the generic advanced description.
          // RuleConditionName keeps the incoming value, so a non-empty unknown name still reaches
          // ResolveCondition.
          default:
            context.ConditionFriendlyName = SourceCode.Forms.Utilities.Resources.RuleHelper.ConditionAdvanced;
            break;
        }

        // ResolveCondition runs only after the switch has settled the final name, and is skipped
        // when that name is null or empty.
        if (!String.IsNullOrEmpty(context.RuleConditionName))
          ResolveCondition(context);
      }
      catch (Exception ex)
      {
        // Line breaks in the exception text are replaced by backslashes so the whole stack trace
        // stays on one log line. The entry also records the name reached so far and the
        // condition's Guid.
        Log.Message(Log.Level.Error, "RuleHelper", "BuildContext(LogicalExpression, Condition): Condition could not be resolved: {0} - {1}: {2}", context.RuleConditionName, condition.Guid, ex.ToString().Replace(Environment.NewLine, @"\"));
      }

      // The context is returned whether or not an exception occurred. After a failure it holds
      // only the fields set before the exception was thrown.
      return context;
    }
    #endregion
  }
}
