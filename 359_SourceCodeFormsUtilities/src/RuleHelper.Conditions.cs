/*
 * Builds the Parts of a condition node in the rule designer's document. Every simple builder
 * differs only in the subject part name it passes to BuildConditionParts: ViewControl,
 * FormControl, FormParameter, ViewParameter, Activity or RenderMode. Where the item sits (subform,
 * view instance) and the operator come from the Context, not from the builder chosen.
 * BuildConditionParts writes the placement parts, then the subject part, then a ValueInput part
 * for Equals or NotEquals, and validates last. BuildAdvancedCondition instead stores a whole
 * logical expression as one Condition part. Both find or create the same Parts child through
 * GetPartsNode, so repeated calls add to one Parts node.
 */
using System;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using F = SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The condition builders BuildRuleCondition picks by the condition's rule definition name.
    /// Each writes the parts CreateConditionsFromRuleXML reads back for that kind: the item the
    /// condition tests (a view or form control, a form or view parameter, the render mode or the
    /// current workflow activity), the value it is compared with, and where the item sits (the
    /// view instance and subform).
    /// </summary>
    public partial class RuleHelper : IDisposable
    {
        /// <summary>
        /// Wraps the expression's XML in a Conditions element and stores it as the Value of a
        /// single Condition part, with the friendly name as its Display. BuildPartNode writes the
        /// value as a text node, so the markup is kept escaped as text, not as child elements.
        /// Validation runs after the part is appended so it sees it.
        /// </summary>
        private void BuildAdvancedCondition(F.LogicalExpression lp, XmlNode conditionNode, Condition condition, Context context)
        {
            XmlNode partsNode = GetPartsNode(conditionNode);
            partsNode.AppendChild(BuildPartNode(conditionNode.OwnerDocument, "<Conditions>" + lp.ToXml() + "</Conditions>", context.ConditionFriendlyName, "Condition"));
            ValidatePartValues(partsNode, context);
        }

        /// <summary>
        /// A form parameter condition tests a view parameter instead when isViewParameter is set
        /// (the view rules use the same builders).
        /// </summary>
        private void BuildSimpleBlankFormParameterCondition(XmlNode conditionNode, Context context, bool isViewParameter)
        {
            // With isViewParameter false the part is named FormParameter. Setting the flag only
            // renames the part; the parameter's name, display name and data type still come from
            // the same context fields.
            BuildConditionParts(conditionNode, context, isViewParameter ? "ViewParameter" : "FormParameter");
        }

        /// <summary>
        /// The blank, not-blank and equals variants write the same parts; only context.Operator
        /// differs, and BuildConditionParts reads it to decide whether a ValueInput part follows.
        /// </summary>
        private void BuildSimpleNotBlankFormParameterCondition(XmlNode conditionNode, Context context, bool isViewParameter)
        {
            BuildConditionParts(conditionNode, context, isViewParameter ? "ViewParameter" : "FormParameter");
        }

        private void BuildSimpleFormParameterCondition(XmlNode conditionNode, Context context, bool isViewParameter)
        {
            BuildConditionParts(conditionNode, context, isViewParameter ? "ViewParameter" : "FormParameter");
        }

        /// <summary>
        /// Every view control variant, whether plain, SubView or SubForm, passes ViewControl.
        /// Whether the item is placed in a subform or a view instance depends only on the Context's
        /// SubformGuid and InstanceGuid.
        /// </summary>
        private void BuildSimpleEqualControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSimpleNotBlankControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSimpleNotEqualControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSimpleBlankControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        /// <summary>
        /// The SubView variants build the same parts as the plain ones; the view instance comes
        /// through context.InstanceGuid and becomes an InstanceID on the View and control data
        /// items.
        /// </summary>
        private void BuildSubViewSimpleBlankControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSubViewSimpleNotBlankControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSubViewSimpleEqualControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSubViewSimpleNotEqualControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        /// <summary>
        /// The SubForm variants also write ViewControl; a non-empty context.SubformGuid is what
        /// adds the Form part and the SubFormID on the data items.
        /// </summary>
        private void BuildSubFormSimpleNotBlankControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSubFormSimpleBlankControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSubFormSimpleEqualControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        private void BuildSubFormSimpleNotEqualControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewControl");
        }

        /// <summary>
        /// Form controls use the default branch of BuildConditionParts like view controls; only the
        /// part name FormControl differs.
        /// </summary>
        private void BuildSimpleEqualFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        private void BuildSimpleNotBlankFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        private void BuildSimpleNotEqualFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        private void BuildSimpleBlankFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        private void BuildSubFormSimpleNotBlankFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        private void BuildSubFormSimpleBlankFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        private void BuildSubFormSimpleEqualFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        private void BuildSubFormSimpleNotEqualFormControlCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormControl");
        }

        /// <summary>
        /// Unlike the flagged builders above, these always write FormParameter, so a subform
        /// condition on a view parameter has to go through the view parameter builders below.
        /// </summary>
        private void BuildSubFormSimpleBlankFormParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormParameter");
        }

        private void BuildSubFormSimpleNotBlankFormParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormParameter");
        }

        private void BuildSubFormSimpleEqualFormParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "FormParameter");
        }

        /// <summary>
        /// View parameter conditions take their parameter name, display name and data type from the
        /// Context, the same fields used for form parameters.
        /// </summary>
        private void BuildSubViewSimpleBlankViewParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewParameter");
        }

        private void BuildSubViewSimpleNotBlankViewParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewParameter");
        }

        private void BuildFormViewSimpleViewParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewParameter");
        }

        private void BuildSubFormViewSimpleViewParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewParameter");
        }

        private void BuildSimpleViewParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewParameter");
        }

        private void BuildSubViewSimpleViewParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewParameter");
        }

        private void BuildSubFormViewSimpleEqualViewParameterCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "ViewParameter");
        }

        /// <summary>
        /// All the activity variants write an Activity part followed by a ConfigureActivity part
        /// built from context.Condition; placement still follows the subform and instance guids.
        /// </summary>
        private void BuildViewIsCurrentActivityContextCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "Activity");
        }

        private void BuildSubViewIsCurrentActivityContextCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "Activity");
        }

        private void BuildSubFormIsCurrentActivityContextCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "Activity");
        }

        private void BuildSubFormViewIsCurrentActivityContextCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "Activity");
        }

        private void BuildFormViewIsCurrentActivityContextCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "Activity");
        }

        private void BuildFormIsCurrentActivityContextCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "Activity");
        }

        /// <summary>
        /// Render mode conditions write no Data item, so no SubFormID is added to them even inside
        /// a subform.
        /// </summary>
        private void BuildViewRenderModeCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "RenderMode");
        }

        private void BuildFormViewRenderModeCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "RenderMode");
        }

        private void BuildSubViewRenderModeCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "RenderMode");
        }

        private void BuildSubFormRenderModeCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "RenderMode");
        }

        private void BuildSubFormViewRenderModeCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "RenderMode");
        }

        private void BuildFormRenderModeCondition(XmlNode conditionNode, Context context)
        {
            BuildConditionParts(conditionNode, context, "RenderMode");
        }

        /// <summary>
        /// The parts of a simple condition: where the item sits (the view instance, the subform),
        /// the item itself, and the value an Equals or NotEquals compares it with.
        /// </summary>
        private void BuildConditionParts(XmlNode conditionNode, Context context, string subjectPart)
        {
            // All new nodes are created in the document that owns conditionNode, since
            // XmlNode.AppendChild rejects a node from another document.
            XmlDocument document = conditionNode.OwnerDocument;
            XmlNode partsNode = GetPartsNode(conditionNode);
            // Guid.Empty becomes null so that the checks below and BuildPartDataNode, which skips
            // null or empty ids, treat a missing subform or instance the same way.
            string subFormId = context.SubformGuid == Guid.Empty ? null : context.SubformGuid.ToString();
            string instanceId = context.InstanceGuid == Guid.Empty ? null : context.InstanceGuid.ToString();

            // The Form part is written only when both a subform and a form guid are known. For
            // example, with a subform guid set but formGuid empty, no Form part is written,
            // although the subject's data item still gets a SubFormID.
            if (subFormId != null && context.formGuid != Guid.Empty)
            {
                XmlNode formNode = BuildPartNode(document, GetGuidString(context.formGuid), context.formName, "Form");
                // The subform instance is the instance guid of context.SubItemAction, or
                // Guid.Empty when there is no such action.
                BuildPartSubFormDataNode(document, subFormId, GetGuidString(context.SubItemAction != null ? context.SubItemAction.InstanceGuid : Guid.Empty), context.formName, "Form", GetGuidString(context.formGuid), formNode);
                partsNode.AppendChild(formNode);
            }
            // A View part is written for any view instance, and within a subform only when a view
            // guid is known. Its Display prefers viewMviName over viewName, while the Data item
            // keeps viewName.
            if (instanceId != null || (subFormId != null && context.viewGuid != Guid.Empty))
            {
                XmlNode viewNode = BuildPartNode(document, GetGuidString(context.viewGuid), context.viewMviName ?? context.viewName, "View");
                BuildPartDataNode(document, instanceId, subFormId, context.viewName, null, "View", viewNode);
                partsNode.AppendChild(viewNode);
            }

            XmlNode subjectNode;
            switch (subjectPart)
            {
                case "FormParameter":
                case "ViewParameter":
                    // The Display falls back to the parameter name when there is no display name.
                    // BuildPartDataNode has just created Data/Item, so the SelectSingleNode on the
                    // next statement finds that item, and SubType is set to the data type or to an
                    // empty string.
                    subjectNode = BuildPartNode(document, context.parameterName, context.parameterDisplayName ?? context.parameterName, subjectPart);
                    BuildPartDataNode(document, instanceId, subFormId, context.parameterName, null, subjectPart, subjectNode);
                    ((XmlElement)subjectNode.SelectSingleNode("Data/Item")).SetAttribute("SubType", context.parameterDataType ?? string.Empty);
                    break;
                case "RenderMode":
                    // The render mode is stored as the Value, and its Display is the operator
                    // value when one is set, else the render mode itself.
                    subjectNode = BuildPartNode(document, context.renderMode, context.OperatorValue ?? context.renderMode, subjectPart);
                    break;
                case "Activity":
                    // The Value prefers activityName over activityFullName. The ConfigureActivity
                    // part is appended here, before the subject part, so in the document it comes
                    // first.
                    subjectNode = BuildPartNode(document, context.activityName ?? context.activityFullName, context.activityDisplayName, subjectPart);
                    partsNode.AppendChild(BuildConfigureActivityPart(document, context.Condition));
                    break;
                default:
                    // This covers ViewControl and FormControl. The Value is the control guid and
                    // the Data item is named by the control's system name; controlGuid is passed
                    // as null, so the item gets no ControlID attribute.
                    subjectNode = BuildPartNode(document, GetGuidString(context.controlGuid), context.controlName, subjectPart);
                    BuildPartDataNode(document, instanceId, subFormId, context.controlSystemName, null, subjectPart, subjectNode);
                    break;
            }
            // Adds the subform id only to a data item that lacks it. BuildPartDataNode already
            // sets it for parameters and controls, and RenderMode and Activity have no Data item,
            // so the check leaves existing values untouched.
            if (subFormId != null && subjectNode.SelectSingleNode("Data/Item") is XmlElement item && !item.HasAttribute("SubFormID"))
            {
                item.SetAttribute("SubFormID", subFormId);
            }
            partsNode.AppendChild(subjectNode);

            // The operator comparison is exact and case-sensitive. Blank and not-blank conditions
            // get no ValueInput part, and the operator value serves as both Value and Display.
            if (context.Operator == "Equals" || context.Operator == "NotEquals")
            {
                partsNode.AppendChild(BuildPartNode(document, context.OperatorValue, context.OperatorValue, "ValueInput"));
            }

            // Validation runs once, after every part is in place.
            ValidatePartValues(partsNode, context);
        }

        /// <summary>
        /// The properties of an activity condition as the Mappings of its ConfigureActivity part,
        /// the form CreatePropertiesFromMappingsXml reads.
        /// </summary>
        private XmlNode BuildConfigureActivityPart(XmlDocument document, Condition condition)
        {
            // The ConfigureActivity part itself carries empty Value and Display text; its content
            // lives in the Mappings child.
            XmlNode partNode = BuildPartNode(document, string.Empty, string.Empty, "ConfigureActivity");
            XmlNode mappingsNode = document.CreateElement("Mappings");
            partNode.AppendChild(mappingsNode);
            if (condition != null)
            {
                foreach (Authoring.Property property in condition.Properties)
                {
                    // Location is not written as a mapping, so CreatePropertiesFromMappingsXml
                    // never brings it back through this part.
                    if (property.Name == "Location")
                        continue;
                    XmlElement mappingNode = document.CreateElement("Mapping");
                    XmlElement target = document.CreateElement("Item");
                    target.SetAttribute("Name", property.Name);
                    XmlElement source = document.CreateElement("Item");
                    source.SetAttribute("ContextType", "value");
                    // A null property value is written as empty text. InnerText escapes markup,
                    // and the reader takes the value back through InnerText, so the text
                    // round-trips unchanged.
                    source.InnerText = property.Value ?? string.Empty;
                    mappingNode.AppendChild(target);
                    mappingNode.AppendChild(source);
                    mappingsNode.AppendChild(mappingNode);
                }
            }
            return partNode;
        }

        private static XmlNode GetPartsNode(XmlNode conditionNode)
        {
            // An existing Parts child is reused so that several builders writing to one condition
            // add to a single Parts node rather than creating a second one.
            XmlNode partsNode = conditionNode.SelectSingleNode("Parts");
            if (partsNode == null)
            {
                partsNode = conditionNode.OwnerDocument.CreateElement("Parts");
                conditionNode.AppendChild(partsNode);
            }
            return partsNode;
        }
    }
}
