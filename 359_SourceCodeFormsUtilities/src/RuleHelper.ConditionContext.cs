/*
 * Turns one stored rule condition into a filled Context that carries its scope, operator, compared
 * value and display sentences. BuildContext serialises the logical expression to XML, reads
 * operands by root operator and SourceType, then lets the control or parameter operand's own
 * subform and instance GUIDs override those stored on the condition. A switch on the Name property
 * routes each group of names to a chain of lookup helpers (form, external form, view, external
 * view, form view, control, parameter), and all of them write into the same Context. Resource
 * templates passed to FormatConditionName give the sentences, ResolveCondition runs on the settled
 * name, and failures are logged instead of thrown.
 */
using Newtonsoft.Json;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using System;
using System.Xml;

using Log = SourceCode.Forms.Controls.Web.Shared.Log;
namespace SourceCode.Forms.Utilities
{
    public partial class RuleHelper : IDisposable
    {
        /// <summary>
        /// Builds the context for one rule condition: its scope (form, view, subform, instance),
        /// operator, compared value and display sentence. The stored condition name only picks a
        /// group of cases. Most groups work out the real scope from the operand and rewrite
        /// RuleConditionName to match. The method never throws and always returns a context,
        /// possibly partly filled.
        /// </summary>
        public Context BuildContext(LogicalExpression lp, Condition condition)
        {
            // The context is created outside the try so that the catch can log its condition name
            // and the method can still return it after a failure.
            Context ruleContext = new Context();
            // Everything below runs inside one catch-all, so a failed lookup never reaches the
            // caller. A missing XML item (null from SelectSingleNode), a malformed SourceID
            // (FormatException from new Guid) and an activity path with no backslash all end in
            // the log entry below. The caller still gets the context, filled in only up to the
            // point of failure.
            try
            {
                // These three fields are copied before anything that can throw. A context handed
                // back after a logged failure therefore still carries the condition, its
                // expression and the stored instance GUID, even when nothing else was filled.
                ruleContext.Condition = condition;
                ruleContext.LogicalExpression = lp;
                // InstanceGuid starts from the condition. Many cases replace it with the operand's
                // SourceInstanceGuid. Later branches test it against Guid.Empty to choose between
                // a standalone view, a view placed on a form and the subform itself.
                ruleContext.InstanceGuid = condition.InstanceGuid;
                // The Name property drives the switch. A null or unknown name falls to the default
                // branch. An empty or null name also skips ResolveCondition at the end.
                ruleContext.RuleConditionName = condition.Properties["Name"];
                // SubformGuid also starts from the stored condition and may be replaced by the
                // operand's SourceSubFormGuid. Branches test it only after that override, so the
                // final value, not the stored one, decides whether a subform path is taken. The
                // activity and render-mode cases never override it.
                ruleContext.SubformGuid = condition.SubFormGuid;
                // The event is fetched once and kept on the context, and most lookups below take
                // ruleContext.Event. Its Guid is read on the very next line, so a null event
                // throws there, and the caller gets back a context that holds only the fields set
                // above.
                ruleContext.Event = GetEvent(condition);
                // EventGuid mirrors ruleContext.Event.Guid. The two are set together here, and no
                // case below changes either of them.
                ruleContext.EventGuid = ruleContext.Event.Guid;
                // The expression is serialised to XML so that its operands can be read with XPath.
                // The root element is the operator: Equals, NotEquals, IsBlank or IsNotBlank. Each
                // case reads the item whose SourceType matches what it checks.
                var document = XmlHelper.CreateXmlDocument(lp.ToXml().ToString());
                // formParamGuid holds a parameter SourceID as text in both the form-parameter and
                // the view-parameter cases. The control, activity and render-mode cases leave it
                // empty and never pass it on.
                var formParamGuid = string.Empty;
                // pe is shared by every case. Each case that reads an operand assigns pe from
                // GetExpressionBySourceTypeFromOperands and compares its GUIDs straight away, so a
                // null result would throw on that first comparison and end in the catch. The
                // activity and render-mode cases never assign it.
                PropertyExpression pe = null;
                // Several stored names share one branch. Each branch works out where the operand
                // really lives and rewrites RuleConditionName to the matching variant. The stored
                // name is therefore only an entry point, not the final name.
                switch (ruleContext.RuleConditionName)
                {
                    // Each group of case labels shares one body. C# forbids falling from one
                    // non-empty section into the next, so every body ends in break. An early break
                    // inside a body skips the rest of that body but still reaches ResolveCondition
                    // after the switch.
                    case "SimpleEqualControlCondition":
                    case "SubViewSimpleEqualControlCondition":
                    case "SubFormSimpleEqualControlCondition":
                        // A missing SourceID attribute gives Guid.Empty. A missing Control item
                        // makes SelectSingleNode return null, and the failure ends in the catch.
                        var idAttrib = document.SelectSingleNode("Equals/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        // InnerText is an empty string for an empty Value element, so an empty
                        // comparison value is shown rather than a missing one.
                        ruleContext.OperatorValue = document.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
                        // Operator is set to the same word as the XML root used in the two reads
                        // above, so the stored operator always names the element the operands came
                        // from. The blank cases do the same with IsBlank and IsNotBlank.
                        ruleContext.Operator = "Equals";
                        // The XML gives only the control ID. The matching PropertyExpression is
                        // fetched separately because its SourceInstanceGuid and SourceSubFormGuid
                        // are what the two checks below compare against the condition's stored
                        // values.
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        // The operand's own instance and subform GUIDs take precedence over the
                        // ones stored on the condition, but only when they are set. An empty GUID
                        // on the operand never clears a value that the condition already carries.
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            // Worked case: a condition stored with instance A whose control
                            // operand carries instance B ends with InstanceGuid B. An operand with
                            // Guid.Empty leaves A in place, and an operand already equal to A
                            // changes nothing.
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            // The subform follows the same rule. Stored subform S with operand
                            // subform Guid.Empty keeps S, while operand subform T replaces S with
                            // T. The result feeds both ResolveFormViewControlName and the subform
                            // test below.
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        // Names are resolved after the operand override above, so the lookup uses
                        // the subform the control really lives in.
                        ResolveFormViewControlName(ruleContext.Event, ruleContext.controlGuid, ruleContext, ruleContext.SubformGuid);

                        // This test reads the overridden value. A condition stored without a
                        // subform therefore takes the subform path when its control operand names
                        // one, and a stored subform is kept when the operand names none.
                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // GetSubFormAction receives the context, the final subform GUID and
                            // the event. The lines after it read ruleContext.SubItemAction. Its
                            // FormGuid picks the subview or subform wording, and
                            // GetEventFriendlyNameForSubForm turns it into the event sentence.
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            // With no sub-item action, the switch is left with no friendly
                            // sentence. RuleConditionName is still set, so ResolveCondition below
                            // still runs.
                            if (ruleContext.SubItemAction == null)
                                break;
                            // An empty FormGuid on the sub-item action means it hosts a view
                            // rather than a form. That selects the subview wording, which has no
                            // form name. Otherwise the subform wording is used, which includes the
                            // form name.
                            if (ruleContext.SubItemAction.FormGuid == Guid.Empty)
                            {
                                // The name is rewritten only here, after the lookups, so a failure
                                // in ResolveFormViewControlName or GetSubFormAction is logged
                                // under the stored name.
                                ruleContext.RuleConditionName = "SubViewSimpleEqualControlCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormNameEquals,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    ruleContext.OperatorValue,
                                    condition);
                                // EventFriendlyName is assigned only on subform paths in this
                                // method. On paths for this form or this view it keeps whatever
                                // value a new Context starts with.
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                ruleContext.RuleConditionName = "SubFormSimpleEqualControlCondition";
                                // The subform wording has one more argument than the subview
                                // wording: formName comes first, then viewName, controlName and
                                // the compared value.
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormFormNameEquals,
                                    ruleContext.formName,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            // Outside a subform the name is not rewritten. A condition stored as
                            // SubViewSimpleEqualControlCondition whose final SubformGuid is empty
                            // keeps that name and reaches ResolveCondition with it, while the
                            // sentence uses the plain ConditionNameEquals template.
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionNameEquals,
                                ruleContext.viewName,
                                ruleContext.controlName,
                                ruleContext.OperatorValue,
                                condition);
                        }
                        break;
                    // The form-control variants differ from the view-control ones. Only the
                    // operand's subform GUID is applied, not its instance GUID. The control is
                    // then looked up among the controls of the resolved form.
                    case "SimpleEqualFormControlCondition":
                    case "SubFormSimpleEqualFormControlCondition":
                        // idAttrib was declared in the first case section. All sections of a C#
                        // switch share one scope, so this case and every later one assign the same
                        // variable without declaring it again, and each overwrites it before
                        // reading it.
                        idAttrib = document.SelectSingleNode("Equals/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        ruleContext.OperatorValue = document.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
                        ruleContext.Operator = "Equals";
                        // pe is kept for ResolveControl below, which receives it together with the
                        // resolved form's controls. The form-control cases never call
                        // ResolveFormViewControlName. They locate the control only after the form
                        // is known.
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        // Subform path: GetSubFormAction runs before ResolveExternalForm, so the
                        // sub-item action is already on the context when the external form is
                        // resolved, and ruleContext.Form is then read for its controls. Without a
                        // subform, ResolveForm works from the event instead.
                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // The name is rewritten before the lookups, so a failure in them still
                            // logs the subform variant.
                            ruleContext.RuleConditionName = "SubFormSimpleEqualFormControlCondition";
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            // ResolveExternalForm gets null as its second argument here and in
                            // every other call in this method.
                            ResolveExternalForm(ruleContext, null);
                            // If no form was resolved, an empty collection is passed instead of
                            // null, so the control lookup simply finds nothing.
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            // The subform form-control wording takes formName, controlName and the
                            // value, with no view name. The view-control subform wording passes
                            // both formName and viewName.
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormNameEquals,
                                ruleContext.formName,
                                ruleContext.controlName,
                                ruleContext.OperatorValue,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            // Plain path: ResolveForm is given the event rather than a sub-item
                            // action, and its result is read back through ruleContext.Form on the
                            // next line. The stored name is not rewritten here, so a SubForm name
                            // stays when the operand has no subform.
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            // The plain and subform form-control sentences take the same three
                            // values in the same order. Only the resource template differs.
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormNameEquals,
                                ruleContext.formName,
                                ruleContext.controlName,
                                ruleContext.OperatorValue,
                                condition);
                        }
                        break;
                    // Same shape as the Equals control case, but all operands are read under the
                    // NotEquals root.
                    case "SimpleNotEqualControlCondition":
                    case "SubViewSimpleNotEqualControlCondition":
                    case "SubFormSimpleNotEqualControlCondition":
                        // Every XPath in this section starts at NotEquals. If a NotEqual name is
                        // paired with an expression rooted at Equals, SelectSingleNode returns
                        // null and .Attributes throws. The condition is then logged and returned
                        // unresolved.
                        idAttrib = document.SelectSingleNode("NotEquals/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        ruleContext.OperatorValue = document.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
                        ruleContext.Operator = "NotEquals";
                        // The operand fetch and both GUID overrides match the Equals control case.
                        // Only the root, the operator word and the templates differ.
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        // Names are looked up before the subform test, so viewName and controlName
                        // are ready for every sentence built below.
                        ResolveFormViewControlName(ruleContext.Event, ruleContext.controlGuid, ruleContext, ruleContext.SubformGuid);

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            // A null SubItemAction ends this case with ConditionFriendlyName and
                            // EventFriendlyName unset. The controlGuid, OperatorValue, Operator
                            // and names found above stay on the returned context.
                            if (ruleContext.SubItemAction == null)
                                break;
                            if (ruleContext.SubItemAction.FormGuid == Guid.Empty)
                            {
                                ruleContext.RuleConditionName = "SubViewSimpleNotEqualControlCondition";
                                // Subview NotEquals wording: viewName, controlName and the
                                // compared value, with no form name.
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormNameNotEquals,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                // This rename and the one above happen after every lookup in the
                                // case. Only a failure inside FormatConditionName or
                                // GetEventFriendlyNameForSubForm would be logged under the
                                // rewritten name.
                                ruleContext.RuleConditionName = "SubFormSimpleNotEqualControlCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormFormNameNotEquals,
                                    ruleContext.formName,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionNameNotEquals,
                                ruleContext.viewName,
                                ruleContext.controlName,
                                ruleContext.OperatorValue,
                                condition);
                        }
                        break;
                    // Same shape as the Equals form-control case, but read under the NotEquals
                    // root.
                    case "SimpleNotEqualFormControlCondition":
                    case "SubFormSimpleNotEqualFormControlCondition":
                        // The operand must be a Control item under NotEquals. A FormParameter or
                        // ViewParameter operand makes SelectSingleNode return null, so the case
                        // fails into the catch before any GUID is parsed.
                        idAttrib = document.SelectSingleNode("NotEquals/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        ruleContext.OperatorValue = document.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
                        ruleContext.Operator = "NotEquals";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // In the form-control cases the subform name is written before
                            // GetSubFormAction. A lookup failure is therefore logged as
                            // SubFormSimpleNotEqualFormControlCondition, even for a condition
                            // stored under the plain name.
                            ruleContext.RuleConditionName = "SubFormSimpleNotEqualFormControlCondition";
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            ResolveExternalForm(ruleContext, null);
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormNameNotEquals,
                                ruleContext.formName,
                                ruleContext.controlName,
                                ruleContext.OperatorValue,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            // Without a subform the name is not rewritten. A stored SubForm name
                            // stays when the operand carries no subform GUID, and the plain
                            // ConditionFormNameNotEquals wording is used with it.
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormNameNotEquals,
                                ruleContext.formName,
                                ruleContext.controlName,
                                ruleContext.OperatorValue,
                                condition);
                        }
                        break;
                    // Blank checks have no Value operand. OperatorValue is left untouched, and
                    // null is passed as the value to the sentence formatter.
                    case "SimpleBlankControlCondition":
                    case "SubViewSimpleBlankControlCondition":
                    case "SubFormSimpleBlankControlCondition":
                        // Only the Control item is read under IsBlank. Nothing selects a Value
                        // item, so an extra Value operand in the XML is ignored.
                        idAttrib = document.SelectSingleNode("IsBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        ruleContext.Operator = "IsBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        // As in the Equals control case, names are resolved with the overridden
                        // subform and instance before the sub-item action is fetched.
                        ResolveFormViewControlName(ruleContext.Event, ruleContext.controlGuid, ruleContext, ruleContext.SubformGuid);

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // The sub-item action's FormGuid picks the wording, the same test the
                            // Equals and NotEquals control cases use. An empty FormGuid gives the
                            // subview sentence, and a set one gives the subform sentence with
                            // formName first.
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            if (ruleContext.SubItemAction.FormGuid == Guid.Empty)
                            {
                                ruleContext.RuleConditionName = "SubViewSimpleBlankControlCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormNameBlank,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    null,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                ruleContext.RuleConditionName = "SubFormSimpleBlankControlCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormFormNameBlank,
                                    ruleContext.formName,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    null,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            // The plain blank wording takes viewName and controlName from
                            // ResolveFormViewControlName and nothing from a sub-item action.
                            // EventFriendlyName is left as it was.
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionNameBlank,
                                ruleContext.viewName,
                                ruleContext.controlName,
                                null,
                                condition);
                        }
                        break;
                    // Same shape as the form-control Equals case, without a compared value.
                    case "SimpleBlankFormControlCondition":
                    case "SubFormSimpleBlankFormControlCondition":
                        // The IsBlank form-control case reads the same Control item as the
                        // view-control case. After that they differ: this case applies no operand
                        // instance GUID and finds the control on the resolved form.
                        idAttrib = document.SelectSingleNode("IsBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        ruleContext.Operator = "IsBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // As in the other form-control cases, the subform name is set before
                            // the lookups. The plain branch below keeps whichever name was stored.
                            ruleContext.RuleConditionName = "SubFormSimpleBlankFormControlCondition";
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            ResolveExternalForm(ruleContext, null);
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormNameBlank,
                                ruleContext.formName,
                                ruleContext.controlName,
                                null,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            // Plain path: ResolveForm from the event, then ResolveControl over
                            // that form's controls, or over an empty ControlCollection when
                            // ruleContext.Form stayed null.
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormNameBlank,
                                ruleContext.formName,
                                ruleContext.controlName,
                                null,
                                condition);
                        }
                        break;
                    // Same shape as the Blank control case, but read under the IsNotBlank root.
                    case "SimpleNotBlankControlCondition":
                    case "SubViewSimpleNotBlankControlCondition":
                    case "SubFormSimpleNotBlankControlCondition":
                        // The root here is IsNotBlank. A Control item stored under IsBlank does
                        // not match this XPath, so the operator in the XML must agree with the
                        // group of names that led here.
                        idAttrib = document.SelectSingleNode("IsNotBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        ruleContext.Operator = "IsNotBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        // Control and view names are resolved with the overridden subform and
                        // instance before GetSubFormAction, exactly as in the IsBlank control
                        // case.
                        ResolveFormViewControlName(ruleContext.Event, ruleContext.controlGuid, ruleContext, ruleContext.SubformGuid);

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            // An empty FormGuid gives the subview wording with viewName,
                            // controlName and null. A set FormGuid gives the subform wording with
                            // formName, viewName, controlName and null. Both also set the event
                            // sentence from the sub-item action.
                            if (ruleContext.SubItemAction.FormGuid == Guid.Empty)
                            {
                                ruleContext.RuleConditionName = "SubViewSimpleNotBlankControlCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormNameNotBlank,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    null,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                ruleContext.RuleConditionName = "SubFormSimpleNotBlankControlCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormFormNameNotBlank,
                                    ruleContext.formName,
                                    ruleContext.viewName,
                                    ruleContext.controlName,
                                    null,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionNameNotBlank,
                                ruleContext.viewName,
                                ruleContext.controlName,
                                null,
                                condition);
                        }
                        break;
                    // Same shape as the Blank form-control case, but read under the IsNotBlank
                    // root.
                    case "SimpleNotBlankFormControlCondition":
                    case "SubFormSimpleNotBlankFormControlCondition":
                        // Same XML read as the IsNotBlank control case, but the control is then
                        // located through ResolveControl on the resolved form's controls.
                        idAttrib = document.SelectSingleNode("IsNotBlank/Item[@SourceType = 'Control']").Attributes["SourceID"];
                        ruleContext.controlGuid = idAttrib != null ? new Guid(idAttrib.Value) : Guid.Empty;
                        ruleContext.Operator = "IsNotBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.Control);
                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // The subform name is set before GetSubFormAction, ResolveExternalForm
                            // and ResolveControl, so a failure in any of them logs this rewritten
                            // name.
                            ruleContext.RuleConditionName = "SubFormSimpleNotBlankFormControlCondition";
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            ResolveExternalForm(ruleContext, null);
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormNameNotBlank,
                                ruleContext.formName,
                                ruleContext.controlName,
                                null,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            // Plain path, with no rename: the form comes from the event, and
                            // ResolveControl searches its controls or an empty collection.
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveControl(ruleContext, ruleContext.Form != null ? ruleContext.Form.Controls : new ControlCollection(null), pe);

                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormNameNotBlank,
                                ruleContext.formName,
                                ruleContext.controlName,
                                null,
                                condition);
                        }
                        break;
                    // The parameter ID is kept as a string rather than parsed into a Guid. A
                    // missing SourceID passes an empty string to ResolveFormParameter.
                    case "SimpleBlankFormParameterCondition":
                    case "SubFormSimpleBlankFormParameterCondition":
                        // Form-parameter conditions read a FormParameter item. A control or
                        // view-parameter operand under IsBlank makes SelectSingleNode return null,
                        // and the case fails into the catch with Operator not yet set.
                        idAttrib = document.SelectSingleNode("IsBlank/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ruleContext.Operator = "IsBlank";
                        // The operand is fetched by the FormParameter source type, matching the
                        // XML item read above. Only its subform GUID is applied, and InstanceGuid
                        // stays as stored.
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.FormParameter);

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // Order: the sub-item action, then the external form, then the
                            // parameter on that form. The name is rewritten only after these three
                            // lookups, so a failure in any of them logs the stored name.
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            ResolveExternalForm(ruleContext, null);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            ruleContext.RuleConditionName = "SubFormSimpleBlankFormParameterCondition";
                            // This sentence reads ruleContext.Form.DisplayName directly. If no
                            // form was resolved, the dereference throws, and the condition is
                            // logged under the rewritten name with no sentence set.
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormParameterBlank,
                                ruleContext.Form.DisplayName,
                                ruleContext.parameterName,
                                null,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            // Plain path: the form is resolved from the event, then the parameter
                            // on it. The name stays as stored, so a SubForm name whose operand has
                            // no subform passes through unchanged.
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormParameterBlank,
                                ruleContext.formName,
                                ruleContext.parameterName,
                                null,
                                condition);
                        }
                        break;
                    // Mirrors the IsBlank form-parameter case under the IsNotBlank root.
                    case "SimpleNotBlankFormParameterCondition":
                    case "SubFormSimpleNotBlankFormParameterCondition":
                        idAttrib = document.SelectSingleNode("IsNotBlank/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ruleContext.Operator = "IsNotBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.FormParameter);

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, GetEvent(condition));
                            ResolveExternalForm(ruleContext, null);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            // The name is rewritten after the three lookups, as in the IsBlank
                            // form-parameter case, so the log shows the stored name when a lookup
                            // fails.
                            ruleContext.RuleConditionName = "SubFormSimpleNotBlankFormParameterCondition";
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormParameterNotBlank,
                                ruleContext.formName,
                                ruleContext.parameterName,
                                null,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormParameterNotBlank,
                                ruleContext.formName,
                                ruleContext.parameterName,
                                null,
                                condition);
                        }
                        break;
                    // View-parameter conditions have three possible scopes: a view inside a
                    // subform, a view placed on a form (instance set), or the view itself (no
                    // instance).
                    case "SimpleBlankViewParameterCondition":
                    case "SubViewSimpleBlankViewParameterCondition":
                    case "SubFormViewSimpleBlankViewParameterCondition":
                        // The ViewParameter item's SourceID is kept as text in formParamGuid, the
                        // same variable the form-parameter cases use. It is passed unchanged to
                        // ResolveViewParameter in every branch below.
                        idAttrib = document.SelectSingleNode("IsBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ruleContext.Operator = "IsBlank";
                        // Both the instance GUID and the subform GUID of the view-parameter
                        // operand are applied here. The form-parameter cases apply only the
                        // subform GUID. The instance then decides between a standalone view and a
                        // view on a form.
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.ViewParameter);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // After GetSubFormAction, SubItemAction.ViewGuid splits the subform
                            // path in two. A subview is found with ResolveExternalView. A view on
                            // the subform's form is found with ResolveExternalForm followed by
                            // ResolveFormView.
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            // Here the subview decision uses the sub-item action's ViewGuid, where
                            // the control cases use its FormGuid. A set ViewGuid means the subform
                            // item is a view.
                            if (ruleContext.SubItemAction.ViewGuid != Guid.Empty)
                            {
                                // External view first, then the parameter on it. The name is
                                // rewritten only after both lookups, so a failure in either is
                                // logged under the stored name.
                                ResolveExternalView(ruleContext, null);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.RuleConditionName = "SubViewSimpleBlankViewParameterCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionViewSubViewNameBlank,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    null,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                // The form is resolved before the view instance on it. In every
                                // branch shown, ResolveFormView runs only after ResolveForm or
                                // ResolveExternalForm.
                                ResolveExternalForm(ruleContext, null);
                                // condition.Validation is the second argument to every
                                // ResolveFormView call in this method.
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.RuleConditionName = "SubFormViewSimpleBlankViewParameterCondition";
                                var conditionName = Resources.RuleHelper.ConditionSubFormViewParameterBlank;
                                ruleContext.ConditionFriendlyName = FormatConditionName(conditionName,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.Operator,
                                    condition);
                                // The explicit this. calls the same GetEventFriendlyNameForSubForm
                                // as every other branch.
                                ruleContext.EventFriendlyName = this.GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            // A set instance means the view sits on a form, so the form is
                            // resolved first and the view instance is found on it. With no
                            // instance, the condition belongs to a standalone view.
                            if (ruleContext.InstanceGuid != Guid.Empty)
                            {
                                // Instance set: the form first, then the view instance on it
                                // through ResolveFormView, then the parameter. The view name used
                                // in the sentence is available only after these lookups.
                                ResolveForm(ruleContext, ruleContext.Event);
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewParameterBlank,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    null,
                                    condition);
                            }
                            else
                            {
                                // No instance: the standalone view is resolved from the event
                                // alone, and this method looks up no form on this path.
                                ResolveView(ruleContext, ruleContext.Event);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                // Both non-subform branches format with
                                // ConditionFormViewParameterBlank and the same arguments, so only
                                // the lookup path differs. The stored name is not rewritten in
                                // either branch.
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewParameterBlank,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    null,
                                    condition);
                            }
                        }
                        break;
                    // Mirrors the IsBlank view-parameter case under the IsNotBlank root.
                    case "SimpleNotBlankViewParameterCondition":
                    case "SubViewSimpleNotBlankViewParameterCondition":
                    case "SubFormViewSimpleNotBlankViewParameterCondition":
                        // IsNotBlank root: a ViewParameter item under any other root makes this
                        // return null, and the case fails into the catch before Operator is set.
                        idAttrib = document.SelectSingleNode("IsNotBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ruleContext.Operator = "IsNotBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.ViewParameter);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            // In this case the name is rewritten before the lookups in both
                            // subform branches, while the IsBlank view-parameter case renames
                            // after them. A lookup failure here is therefore logged under the
                            // rewritten name.
                            if (ruleContext.SubItemAction.ViewGuid != Guid.Empty)
                            {
                                ruleContext.RuleConditionName = "SubViewSimpleNotBlankViewParameterCondition";
                                ResolveExternalView(ruleContext, null);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionViewSubViewNameNotBlank,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                ruleContext.RuleConditionName = "SubFormViewSimpleNotBlankViewParameterCondition";
                                ResolveExternalForm(ruleContext, null);
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormViewParameterBlank,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.Operator,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            // The instance decides the lookup path. A set instance means
                            // ResolveForm then ResolveFormView, and an empty one means ResolveView
                            // alone. Both branches format with ConditionFormViewParameterNotBlank
                            // and leave the stored name as it is.
                            if (ruleContext.InstanceGuid != Guid.Empty)
                            {
                                ResolveForm(ruleContext, ruleContext.Event);
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewParameterNotBlank,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    null,
                                    condition);
                            }
                            else
                            {
                                ResolveView(ruleContext, ruleContext.Event);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewParameterNotBlank,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    null,
                                    condition);
                            }
                        }
                        break;
                    // This variant has no subform handling and always treats the view as an
                    // instance on this form. Only the operand's instance GUID is applied.
                    case "FormViewSimpleBlankViewParameterCondition":
                        // Operator is set before any XML read. The ViewParameter operand is
                        // fetched before its SourceID, which is read only once the form and view
                        // are resolved.
                        ruleContext.Operator = "IsBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.ViewParameter);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }
                        // ResolveForm and ResolveFormView run whether or not InstanceGuid is set.
                        // This case has no standalone-view branch and no subform test.
                        ResolveForm(ruleContext, ruleContext.Event);
                        ResolveFormView(ruleContext, condition.Validation);
                        // The parameter ID is read after the form and view are resolved. Reading
                        // it earlier would give the same result, because the document does not
                        // change.
                        idAttrib = document.SelectSingleNode("IsBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ResolveViewParameter(ruleContext, formParamGuid);
                        // The name is set to the only label that leads here, so its value does not
                        // change.
                        ruleContext.RuleConditionName = "FormViewSimpleBlankViewParameterCondition";
                        ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewParameterBlank,
                            ruleContext.viewName,
                            ruleContext.parameterName,
                            ruleContext.Operator,
                            condition);
                        break;
                    // Mirrors the form-view IsBlank case under the IsNotBlank root.
                    case "FormViewSimpleNotBlankViewParameterCondition":
                        ruleContext.Operator = "IsNotBlank";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.ViewParameter);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }
                        ResolveForm(ruleContext, ruleContext.Event);
                        ResolveFormView(ruleContext, condition.Validation);
                        // The SourceID is read under IsNotBlank only after the form and view are
                        // resolved, in the same order as the IsBlank form-view case.
                        idAttrib = document.SelectSingleNode("IsNotBlank/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ResolveViewParameter(ruleContext, formParamGuid);
                        ruleContext.RuleConditionName = "FormViewSimpleNotBlankViewParameterCondition";
                        ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewParameterNotBlank,
                            ruleContext.viewName,
                            ruleContext.parameterName,
                            ruleContext.Operator,
                            condition);
                        break;
                    // Equals view-parameter conditions: three stored names lead to up to four
                    // outcomes. These are a subview, a view on a subform's form, a view on this
                    // form, or a standalone view. The stored name only opens this section.
                    case "SimpleEqualViewParameterCondition":
                    case "SubViewSimpleEqualViewParameterCondition":
                    case "SubFormViewSimpleEqualViewParameterCondition":
                        // This case reads three things from the XML, all under the Equals root:
                        // the parameter's SourceID, its DataType and the literal compared value.
                        idAttrib = document.SelectSingleNode("Equals/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        // The DataType attribute must be present on the parameter item. A missing
                        // one ends in the catch before any name is resolved.
                        ruleContext.parameterDataType = document.SelectSingleNode("Equals/Item[@SourceType = 'ViewParameter']").Attributes["DataType"].Value;
                        // The compared value is the Value item's InnerText and stays a string. For
                        // an item whose text is 5 it is "5", whatever parameterDataType says.
                        ruleContext.OperatorValue = document.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
                        ruleContext.Operator = "Equals";
                        // The instance and subform overrides follow the same non-empty-wins rule
                        // as the view-parameter blank cases.
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.ViewParameter);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            // A set ViewGuid picks the subview path, which resolves an external
                            // view. Otherwise the external form is resolved, and then the view
                            // instance on it.
                            if (ruleContext.SubItemAction.ViewGuid != Guid.Empty)
                            {
                                // The name is rewritten before the lookups, so a failure in
                                // ResolveExternalView or ResolveViewParameter is logged under
                                // SubViewSimpleEqualViewParameterCondition.
                                ruleContext.RuleConditionName = "SubViewSimpleEqualViewParameterCondition";
                                ResolveExternalView(ruleContext, null);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubViewParameterEquals,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                // The subform-view branch also renames first, then resolves the
                                // external form, the view instance on it and the parameter, in
                                // that order.
                                ruleContext.RuleConditionName = "SubFormViewSimpleEqualViewParameterCondition";
                                ResolveExternalForm(ruleContext, null);
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                // The subform-view wording takes four values in order: formName,
                                // viewName, parameterName and the compared value.
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormViewParameterEquals,
                                    ruleContext.formName,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            // Outside a subform, the name is normalised to the base variant
                            // whether or not an instance is set. The instance only changes how the
                            // view is found.
                            ruleContext.RuleConditionName = "SimpleEqualViewParameterCondition";
                            // InstanceGuid.Equals(Guid.Empty) is the same test as the == and !=
                            // Guid.Empty comparisons used in other cases.
                            if (ruleContext.InstanceGuid.Equals(Guid.Empty))
                            {
                                // Empty instance: the view is found from the event alone. A set
                                // instance instead runs ResolveForm and then ResolveFormView to
                                // find the view on the form.
                                ResolveView(ruleContext, ruleContext.Event);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionViewParameterEquals,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                            }
                            else
                            {
                                ResolveForm(ruleContext, ruleContext.Event);
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                // Both branches use ConditionViewParameterEquals with the same
                                // arguments, so the sentence does not show whether the view stands
                                // alone or sits on a form.
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionViewParameterEquals,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                            }
                        }
                        break;
                    // Mirrors the Equals view-parameter case under the NotEquals root.
                    case "SimpleNotEqualViewParameterCondition":
                    case "SubViewSimpleNotEqualViewParameterCondition":
                    case "SubFormViewSimpleNotEqualViewParameterCondition":
                        // All three reads use the NotEquals root. An expression rooted at Equals
                        // makes this SelectSingleNode return null, and the case fails into the
                        // catch.
                        idAttrib = document.SelectSingleNode("NotEquals/Item[@SourceType = 'ViewParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ruleContext.parameterDataType = document.SelectSingleNode("NotEquals/Item[@SourceType = 'ViewParameter']").Attributes["DataType"].Value;
                        ruleContext.OperatorValue = document.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
                        ruleContext.Operator = "NotEquals";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.ViewParameter);
                        if (ruleContext.InstanceGuid != pe.SourceInstanceGuid && pe.SourceInstanceGuid != Guid.Empty)
                        {
                            ruleContext.InstanceGuid = pe.SourceInstanceGuid;
                        }

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);

                            if (ruleContext.SubItemAction.ViewGuid != Guid.Empty)
                            {
                                ruleContext.RuleConditionName = "SubViewSimpleNotEqualViewParameterCondition";
                                ResolveExternalView(ruleContext, null);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubViewParameterNotEquals,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                            else
                            {
                                ruleContext.RuleConditionName = "SubFormViewSimpleNotEqualViewParameterCondition";
                                ResolveExternalForm(ruleContext, null);
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormViewParameterNotEquals,
                                    ruleContext.formName,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                            }
                        }
                        else
                        {
                            // Outside a subform the name becomes the base NotEqual variant before
                            // either lookup path runs, so a failure in either is logged under it.
                            ruleContext.RuleConditionName = "SimpleNotEqualViewParameterCondition";
                            if (ruleContext.InstanceGuid.Equals(Guid.Empty))
                            {
                                ResolveView(ruleContext, ruleContext.Event);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionViewParameterNotEquals,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                            }
                            else
                            {
                                ResolveForm(ruleContext, ruleContext.Event);
                                ResolveFormView(ruleContext, condition.Validation);
                                ResolveViewParameter(ruleContext, formParamGuid);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionViewParameterNotEquals,
                                    ruleContext.viewName,
                                    ruleContext.parameterName,
                                    ruleContext.OperatorValue,
                                    condition);
                            }
                        }
                        break;
                    // Form parameters have only two scopes, this form or a subform. The operand's
                    // instance GUID is not consulted.
                    case "SimpleEqualFormParameterCondition":
                    case "SubFormSimpleEqualFormParameterCondition":
                        // Form-parameter Equals reads the FormParameter item's SourceID and
                        // DataType and the Value item's text, all under the Equals root.
                        idAttrib = document.SelectSingleNode("Equals/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        // parameterDataType is set only in the Equals and NotEquals parameter
                        // cases. The blank cases leave it as a new Context holds it.
                        ruleContext.parameterDataType = document.SelectSingleNode("Equals/Item[@SourceType = 'FormParameter']").Attributes["DataType"].Value;
                        ruleContext.OperatorValue = document.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
                        ruleContext.Operator = "Equals";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.FormParameter);

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // The subform name is written before the lookups, so a failure in them
                            // is logged as SubFormSimpleEqualFormParameterCondition.
                            ruleContext.RuleConditionName = "SubFormSimpleEqualFormParameterCondition";
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            ResolveExternalForm(ruleContext, null);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormParameterEquals,
                                ruleContext.formName,
                                ruleContext.parameterName,
                                ruleContext.OperatorValue,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            // Plain path: the name is rewritten after ResolveForm and
                            // ResolveFormParameter, so a failure in either is logged under the
                            // stored name.
                            ruleContext.RuleConditionName = "SimpleEqualFormParameterCondition";
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormParameterEquals,
                                ruleContext.formName,
                                ruleContext.parameterName,
                                ruleContext.OperatorValue,
                                condition);
                        }
                        break;
                    // Mirrors the Equals form-parameter case under the NotEquals root.
                    case "SimpleNotEqualFormParameterCondition":
                    case "SubFormSimpleNotEqualFormParameterCondition":
                        // Same three reads as the Equals form-parameter case, under the NotEquals
                        // root. A missing DataType attribute throws on .Value.
                        idAttrib = document.SelectSingleNode("NotEquals/Item[@SourceType = 'FormParameter']").Attributes["SourceID"];
                        formParamGuid = idAttrib != null ? idAttrib.Value : string.Empty;
                        ruleContext.parameterDataType = document.SelectSingleNode("NotEquals/Item[@SourceType = 'FormParameter']").Attributes["DataType"].Value;
                        ruleContext.OperatorValue = document.SelectSingleNode("NotEquals/Item[@SourceType = 'Value']").InnerText;
                        ruleContext.Operator = "NotEquals";
                        pe = GetExpressionBySourceTypeFromOperands(ruleContext, PropertyExpressionSourceType.FormParameter);

                        if (ruleContext.SubformGuid != pe.SourceSubFormGuid && pe.SourceSubFormGuid != Guid.Empty)
                        {
                            ruleContext.SubformGuid = pe.SourceSubFormGuid;
                        }

                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            // As in the Equals case, the subform name is set before its lookups,
                            // and the plain name is set after its lookups.
                            ruleContext.RuleConditionName = "SubFormSimpleNotEqualFormParameterCondition";
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            ResolveExternalForm(ruleContext, null);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormSubFormParameterNotEquals,
                                ruleContext.formName,
                                ruleContext.parameterName,
                                ruleContext.OperatorValue,
                                condition);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                        }
                        else
                        {
                            ResolveForm(ruleContext, ruleContext.Event);
                            ResolveFormParameter(ruleContext, formParamGuid);
                            ruleContext.RuleConditionName = "SimpleNotEqualFormParameterCondition";
                            ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormParameterNotEquals,
                                ruleContext.formName,
                                ruleContext.parameterName,
                                ruleContext.OperatorValue,
                                condition);
                        }
                        break;
                    // All fourteen activity names enter here. The final name is rebuilt from the
                    // subform, the instance, formGuid and DesignTemplate, so the stored name does
                    // not decide the outcome.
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

                        // processName is filled only after the split below, and slashIndex is
                        // overwritten by LastIndexOf before it is read.
                        var processName = string.Empty;
                        var slashIndex = 0;
                        // The preferred operand is a WorkflowActivity item, whose SourceID holds
                        // the path. Without one, the literal text of the Value item is taken as
                        // the path.
                        XmlNode activityPathNode = document.SelectSingleNode("Equals/Item[@SourceType='WorkflowActivity']");
                        if (activityPathNode != null)
                        {
                            // The Attributes indexer returns null for a missing attribute. A
                            // WorkflowActivity item without SourceID therefore throws on
                            // attrib.Value and ends in the catch.
                            var attrib = activityPathNode.Attributes["SourceID"];
                            // In the activity cases parameterName holds the full activity path
                            // rather than a parameter name, and the split below reads the path
                            // from there.
                            ruleContext.parameterName = attrib.Value;
                            // SourceDisplayName is optional. When it is absent, the display name
                            // is filled in after the path is split.
                            ruleContext.activityDisplayName = (activityPathNode.Attributes["SourceDisplayName"] != null) ? activityPathNode.Attributes["SourceDisplayName"].Value : null;
                        }
                        else
                        {
                            // If neither a WorkflowActivity item nor a Value item exists under
                            // Equals, activityPathNode is null here, and the next line throws into
                            // the catch.
                            activityPathNode = document.SelectSingleNode("Equals/Item[@SourceType='Value']");
                            ruleContext.parameterName = activityPathNode.InnerText;
                        }
                        // Operator is always Equals for activity conditions, and both XPaths in
                        // this case read under the Equals root.
                        ruleContext.Operator = "Equals";
                        // The form is resolved before the scope checks below, because formGuid
                        // decides between the form and view variants when there is no subform or
                        // instance.
                        ResolveForm(ruleContext, ruleContext.Event);

                        // The activity path is split at its last backslash. Everything before it
                        // is the process name and everything after it is the activity. For
                        // example, "A\B\C" gives process "A\B" and activity "C". A trailing
                        // backslash gives an empty activity name.
                        slashIndex = ruleContext.parameterName.LastIndexOf('\\');
                        // LastIndexOf returns -1 only when the path has no backslash at all. A
                        // backslash at index 0 is still a valid split, with an empty process name.
                        if (slashIndex == -1)
                        {
                            // A path without a backslash cannot be split. Throwing here jumps
                            // straight to the catch, so ResolveCondition is not called for this
                            // condition.
                            throw new ArgumentException("activityFullname");
                        }
                        else
                        {
                            // Substring(0, slashIndex) stops before the backslash, and
                            // Substring(slashIndex + 1) starts after it. For "\C", processName is
                            // empty and activityName is "C".
                            processName = ruleContext.parameterName.Substring(0, slashIndex);
                            ruleContext.activityName = ruleContext.parameterName.Substring(slashIndex + 1);
                            // activityFullName keeps the unsplit path, so the whole path stays on
                            // the context next to its two parts.
                            ruleContext.activityFullName = ruleContext.parameterName;
                        }

                        // The display name falls back in three steps: the SourceDisplayName
                        // attribute, then the provider lookup by process and activity, then the
                        // bare activity name.
                        if (string.IsNullOrEmpty(ruleContext.activityDisplayName))
                        {
                            // TryGetActivityDisplayName follows the Try pattern: displayName is
                            // used only when it returns true, and a false result falls to the bare
                            // activity name.
                            if (InfoProvider.TryGetActivityDisplayName(processName, ruleContext.activityName, out string displayName))
                            {
                                ruleContext.activityDisplayName = displayName;
                            }
                            else
                            {
                                // Last fallback: the activity part of the path, so "A\B\C" shows
                                // as "C".
                                ruleContext.activityDisplayName = ruleContext.activityName;
                            }
                        }
                        // Scope decision for activity conditions. With no subform and no instance,
                        // the scope is this form or view, chosen by formGuid. With an instance
                        // only, it is a view on this form. With a subform, it is the subform, a
                        // view inside it, or a subview.
                        if (ruleContext.SubformGuid.Equals(Guid.Empty))
                        {
                            if (ruleContext.InstanceGuid.Equals(Guid.Empty))
                            {
                                // ResolveForm above leaves formGuid empty when the event belongs
                                // to a view, which selects the view variant.
                                if(ruleContext.formGuid != Guid.Empty)
                                {
                                    // The Server-prefixed name is chosen only when DesignTemplate
                                    // is exactly "ServerProcessCondition", compared ordinally and
                                    // case-sensitively. Every other value, including a missing
                                    // one, gives the client name.
                                    if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                                    {
                                        ruleContext.RuleConditionName = "ServerFormIsCurrentActivityContextCondition";
                                    }
                                    else
                                    {
                                        ruleContext.RuleConditionName = "FormIsCurrentActivityContextCondition";
                                    }
                                    // this form -> current process's activity
                                    ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionIsCurrentActivityContext,
                                        ruleContext.activityDisplayName,
                                        condition);                                    
                                }
                                else
                                {
                                    if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                                    {
                                        ruleContext.RuleConditionName = "ServerViewIsCurrentActivityContextCondition";
                                    }
                                    else
                                    {
                                        ruleContext.RuleConditionName = "ViewIsCurrentActivityContextCondition";
                                    }
                                
                                    // this view -> current process's activity
                                    ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionIsCurrentActivityContext,
                                        ruleContext.activityDisplayName,
                                        condition);
                                }
                            }
                            else
                            {
                                // Instance set, no subform: ResolveForm has already run above, so
                                // the view instance is looked up on the form before the name is
                                // set.
                                ResolveFormView(ruleContext, condition.Validation);
                                if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                                {
                                    ruleContext.RuleConditionName = "ServerFormViewIsCurrentActivityContextCondition";
                                }
                                else
                                {
                                    ruleContext.RuleConditionName = "FormViewIsCurrentActivityContextCondition";
                                }

                                // this form -> view -> current process's activity
                                if (ruleContext.View is null)
                                    break;

                                // The sentence reads ruleContext.View.DisplayName directly, and
                                // the null check just before it prevents a throw. On a null View
                                // the rewritten name is kept with no sentence.
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewIsCurrentActivity,
                                    ruleContext.View.DisplayName,
                                    ruleContext.activityDisplayName,
                                    condition);
                            }
                        }
                        else
                        {
                            // For activity conditions SubformGuid is the value stored on the
                            // condition, because no operand overrides it in this case.
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            // With no sub-item action, names stay as stored and no sentence is
                            // produced. ResolveCondition still runs.
                            if (ruleContext.SubItemAction is null)
                                break;

                            // An empty ViewGuid on the sub-item action means it hosts a form,
                            // which leads to the subform and subform-view variants. Otherwise it
                            // hosts a view.
                            if (ruleContext.SubItemAction.ViewGuid.Equals(Guid.Empty))
                            {
                                // The external form is resolved once, before the instance test,
                                // and both branches below build on it.
                                ResolveExternalForm(ruleContext, null);
                                // An instance that is empty, or the same as the sub-item action's
                                // own instance, means the condition targets the subform itself.
                                // Any other instance means it targets a view placed inside the
                                // subform.
                                if (ruleContext.InstanceGuid.Equals(Guid.Empty) || ruleContext.SubItemAction.InstanceGuid.Equals(ruleContext.InstanceGuid))
                                {
                                    if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                                    {
                                        ruleContext.RuleConditionName = "ServerSubFormIsCurrentActivityContextCondition";
                                    }
                                    else
                                    {
                                        ruleContext.RuleConditionName = "SubFormIsCurrentActivityContextCondition";
                                    }
                                    // subform -> current process's activity
                                    ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                                    ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormIsCurrentActivity,
                                        ruleContext.formName,
                                        ruleContext.activityDisplayName,
                                        condition);
                                }
                                else
                                {
                                    // ResolveFormView looks for the view instance inside the
                                    // external form resolved above. The sentence then passes
                                    // formName, viewName and the activity display name.
                                    ResolveFormView(ruleContext, condition.Validation);
                                    if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                                    {
                                        ruleContext.RuleConditionName = "ServerSubFormViewIsCurrentActivityContextCondition";
                                    }
                                    else
                                    {
                                        ruleContext.RuleConditionName = "SubFormViewIsCurrentActivityContextCondition";
                                    }
                                    // subform -> view -> current process's activity
                                    ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                                    ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormViewIsCurrentActivity,
                                        ruleContext.formName,
                                        ruleContext.viewName,
                                        ruleContext.activityDisplayName,
                                        condition);
                                }
                            }
                            else
                            {
                                // A set ViewGuid means the sub-item is a view, resolved with
                                // ResolveExternalView. No form lookup happens on this path, and
                                // the sentence names only the view and the activity.
                                ResolveExternalView(ruleContext, null);
                                if (condition.Properties["DesignTemplate"] != null && condition.Properties["DesignTemplate"] == "ServerProcessCondition")
                                {
                                    ruleContext.RuleConditionName = "ServerSubViewIsCurrentActivityContextCondition";
                                }
                                else
                                {
                                    ruleContext.RuleConditionName = "SubViewIsCurrentActivityContextCondition";
                                }
                                // subview -> current process's activity 
                                ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubViewIsCurrentActivity,
                                    ruleContext.viewName,
                                    ruleContext.activityDisplayName,
                                    condition);
                            }
                        }
                        break;
                    // Six render-mode names share this body. The final name is chosen from
                    // SubformGuid, the sub-item's FormGuid, formGuid after ResolveForm, and
                    // InstanceGuid.
                    case "ViewRenderModeCondition":
                    case "SubViewRenderModeCondition":
                    case "SubFormViewRenderModeCondition":
                    case "SubFormRenderModeCondition":
                    case "FormRenderModeCondition":
                    case "FormViewRenderModeCondition":
                        // The render mode is the literal text of the Value item and is shown as it
                        // is in the sentence.
                        ruleContext.renderMode = document.SelectSingleNode("Equals/Item[@SourceType = 'Value']").InnerText;
                        // Operator is fixed to Equals, and OperatorValue is not set. The compared
                        // text is kept in renderMode instead.
                        ruleContext.Operator = "Equals";
                        // Render-mode conditions use only the subform GUID stored on the
                        // condition, because there is no source operand to override it.
                        if (ruleContext.SubformGuid != Guid.Empty)
                        {
                            GetSubFormAction(ruleContext, ruleContext.SubformGuid, ruleContext.Event);
                            ruleContext.EventFriendlyName = GetEventFriendlyNameForSubForm(ruleContext.SubItemAction);

                            if (ruleContext.SubItemAction is null)
                                break;

                            // FormGuid decides, as in the control cases: empty means a view hosted
                            // in the subform, and set means a form, which may narrow further to a
                            // view on it.
                            if (ruleContext.SubItemAction.FormGuid == Guid.Empty)
                            {
                                ResolveExternalView(ruleContext, null);
                                ruleContext.RuleConditionName = "SubViewRenderModeCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubViewRenderMode,
                                    ruleContext.viewName,
                                    ruleContext.renderMode,
                                    condition);
                            }
                            else
                            {
                                // The subform wording is built first. With an empty InstanceGuid
                                // it is the final result.
                                ResolveExternalForm(ruleContext, null);
                                ruleContext.RuleConditionName = "SubFormRenderModeCondition";
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormRenderMode,
                                    ruleContext.formName,
                                    ruleContext.renderMode,
                                    condition);
                                // A set instance replaces the subform sentence and name just
                                // assigned with the subform-view ones. The later assignment wins.
                                if (!ruleContext.InstanceGuid.Equals(Guid.Empty))
                                {
                                    ruleContext.RuleConditionName = "SubFormViewRenderModeCondition";
                                    // ResolveFormView runs after the rename, so a failure in it is
                                    // logged under SubFormViewRenderModeCondition, while the
                                    // earlier subform sentence stays on the context.
                                    ResolveFormView(ruleContext, condition.Validation);
                                    ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionSubFormViewRenderMode,
                                        ruleContext.formName,
                                        ruleContext.viewName,
                                        ruleContext.renderMode,
                                        condition);
                                }
                            }
                        }
                        else
                        {
                            ResolveForm(ruleContext, ruleContext.Event);
                            // An empty formGuid after ResolveForm means the event belongs to a
                            // view, so the view variant is used.
                            if (ruleContext.formGuid != Guid.Empty)
                            {
                                ruleContext.RuleConditionName = "FormRenderModeCondition";
                                // The form wording passes only renderMode and the condition, with
                                // no form or view name.
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormRenderMode,
                                    ruleContext.renderMode,
                                    condition);
                                // As with subforms, a set instance narrows the form variant to the
                                // view instance on the form, overwriting the name and sentence.
                                if (!ruleContext.InstanceGuid.Equals(Guid.Empty))
                                {
                                    ruleContext.RuleConditionName = "FormViewRenderModeCondition";
                                    // Same order as the subform branch: rename, then
                                    // ResolveFormView, then the sentence that replaces the form
                                    // one.
                                    ResolveFormView(ruleContext, condition.Validation);
                                    ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionFormViewRenderMode,
                                        ruleContext.viewName,
                                        ruleContext.renderMode,
                                        condition);
                                }
                            }
                            else
                            {
                                // The name is set before ResolveView, so a failure in the view
                                // lookup is logged as ViewRenderModeCondition. The view is looked
                                // up with a fresh GetEvent(condition) result.
                                ruleContext.RuleConditionName = "ViewRenderModeCondition";
                                ResolveView(ruleContext, GetEvent(condition));
                                ruleContext.ConditionFriendlyName = FormatConditionName(Resources.RuleHelper.ConditionViewRenderMode,
                                    ruleContext.viewName,
                                    ruleContext.renderMode,
                                    condition);
                            }
                        }
                        break;
                    default:
                        // Unrecognised names get the generic advanced sentence. The stored name is
                        // kept, so ResolveCondition still runs for it when it is not empty.
                        ruleContext.ConditionFriendlyName = Resources.RuleHelper.ConditionAdvanced;
                        break;
                }
                // ResolveCondition sees the rewritten name, so it must run only after the switch
                // has settled the scope.
                if (!(string.IsNullOrEmpty(ruleContext.RuleConditionName)))
                {
                    // ResolveCondition runs for every non-empty name that reached this point,
                    // including names kept by the default branch and by early breaks, but never
                    // after a throw.
                    ResolveCondition(ruleContext);
                }
            }
            catch (Exception ex)
            {
                // Newlines in the exception text are replaced with backslashes so that the whole
                // stack trace stays on one log line. The log records the name the condition had
                // reached, which may already be the rewritten one, along with the condition GUID.
                Log.Message(Log.Level.Error, "RuleHelper", "BuildContext(LogicalExpression, Condition): Condition could not be resolved: {0} - {1}: {2}",
                     ruleContext.RuleConditionName, condition.Guid, ex.ToString().Replace(Environment.NewLine, @"\"));
            }
            // The returned context may be partial after a logged failure. Callers should not
            // assume that ConditionFriendlyName or EventFriendlyName is set.
            return ruleContext;
        }
    }
}
