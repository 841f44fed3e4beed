/*
 * Converts each condition element of a rule's XML into authoring objects on the given handler. For
 * each node it reads the context, subform and instance identifiers, the condition's own ID and
 * DefinitionID, and its Enabled and IsCurrentHandler flags. It merges the inherited flag from the
 * matching entry in existingConditions and copies any comments. A switch on the node's Name
 * attribute then builds a comparison tree: a control, a parameter or a URL parameter tested
 * against a literal value or another property with Equals, NotEquals, IsBlank or IsNotBlank. The
 * FormValidateCondition name adds a Validate action and fills a validation group on the view or
 * form instead of adding a condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.ExceptionHandling;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.NavigationBar;
using SourceCode.Forms.Management.Rendering.Processors.Transform;
using SourceCode.Forms.Security;
using SourceCode.Framework;
using SourceCode.Framework.Cache;
using SourceCode.Framework.ExceptionHandling;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using ExpressionType = SourceCode.Forms.Authoring.Filters.ExpressionType;
using Outcome = SourceCode.Forms.Authoring.Eventing.Outcome;
using Results = SourceCode.Forms.Authoring.Eventing.Results;
using SCIO = SourceCode.SmartObjects.Authoring;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The RuleHelper class contains methods to manipulate rules.
    /// It converts XML to Authoring objects.
    /// </summary>
    public partial class RuleHelper : IDisposable
    {
        /// <summary>
        /// Creates the conditions from rule XML.
        /// </summary>
        /// <param name="ruleNode">The rule node.</param>
        /// <param name="ev">The ev.</param>
        /// <param name="context">The context.</param>
        /// <param name="currentForm">The current form.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="ruleConditionsNodes">The rule conditions nodes.</param>
        /// <param name="existingConditions">The existing conditions.</param>
        /// <param name="existingHandlersCollection">The existing handlers collection.</param>
        void CreateConditionsFromRuleXML(XmlNode ruleNode, Event ev, string context, Form currentForm, Handler handler, XmlNodeList ruleConditionsNodes, Dictionary<Guid, Condition> existingConditions, Dictionary<Guid, Handler> existingHandlersCollection)
        {
            // Nodes are handled in document order, so conditions and actions are appended to the
            // handler in that order. Each iteration rebuilds all of its locals, and nothing
            // carries over from one node to the next.
            for (var i = 0; i < ruleConditionsNodes.Count; i++)
            {
                var ruleConditionNode = ruleConditionsNodes[i];
                // The Name attribute must be present, because .Value is read from the attribute
                // directly. Its text picks the switch branch below, and it is also stored as the
                // condition's Name property.
                var ruleConditionType = ruleConditionNode.Attributes["Name"].Value;
                // These locals are shared by every switch branch. Each branch assigns only the
                // ones it needs, and the rest keep their empty or null start values.
                LogicalExpression e;
                var viewControl = string.Empty;
                var value = string.Empty;
                var viewControlName = string.Empty;
                var formParameter = string.Empty;
                PropertyExpression p = null;
                var viewSource = string.Empty;
                ValueExpression v = null;
                Equals eq = null;
                IsNotBlank isnb = null;
                NotEquals ne = null;
                IsBlank ib = null;
                // A Context attribute on the node overrides the context passed into the method.
                // The result becomes the condition's Location property. The parameter-comparison
                // branches later reuse this variable for the SubType text, but only after Location
                // has already been stored.
                var attributeValue = (ruleConditionNode.Attributes["Context"] != null) ? ruleConditionNode.Attributes["Context"].Value : context;
                // Takes SubFormID from the first Item under any Part that carries that attribute,
                // and uses Guid.Empty when there is none. A malformed value makes the Guid
                // constructor throw a FormatException for the whole call.
                var subFormGuid = ((ruleConditionNode.SelectSingleNode("Parts/Part/Data/Item[@SubFormID]") != null) ? new Guid(ruleConditionNode.SelectSingleNode("Parts/Part/Data/Item[@SubFormID]").Attributes["SubFormID"].Value) : Guid.Empty);
                var instanceId = Guid.Empty;
                // When the node has a View part, only that part's InstanceID element is consulted.
                // Otherwise the Form part's InstanceID is used. In both cases an element with
                // empty text is treated as absent.
                if (ruleConditionNode.SelectSingleNode("Parts/Part[@Name='View']") != null)
                {
                    if (ruleConditionNode.SelectSingleNode("Parts/Part[@Name='View']/Data/Item/InstanceID") != null && !String.IsNullOrEmpty(ruleConditionNode.SelectSingleNode("Parts/Part[@Name='View']/Data/Item/InstanceID").InnerText))
                    {
                        instanceId = new Guid(ruleConditionNode.SelectSingleNode("Parts/Part[@Name='View']/Data/Item/InstanceID").InnerText);
                    }
                }
                else
                {
                    if (ruleConditionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID") != null && !String.IsNullOrEmpty(ruleConditionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID").InnerText))
                    {
                        instanceId = new Guid(ruleConditionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID").InnerText);
                    }
                }
                // If neither part supplied an instance, the node's own InstanceID attribute is the
                // fallback. When that attribute is also missing, instanceId stays Guid.Empty and
                // no instance is applied further down.
                if (instanceId == Guid.Empty)
                {
                    instanceId = (ruleConditionNode.Attributes["InstanceID"] != null) ? new Guid(ruleConditionNode.Attributes["InstanceID"].Value) : Guid.Empty;
                }

                Guid ruleConditionGuid;
                Guid ruleConditionDefinitionGuid;
                if (ruleConditionNode.Attributes["ID"]!=null)
                {
                    ruleConditionGuid = new Guid(ruleConditionNode.Attributes["ID"].Value);
                }
                else
                {
                    ruleConditionGuid = Guid.NewGuid();
                }

                // DefinitionID is kept when present and otherwise freshly generated. The Validate
                // branch reuses this value as its action's DefinitionGuid.
                if (ruleConditionNode.Attributes["DefinitionID"]!=null)
                {
                    ruleConditionDefinitionGuid = new Guid(ruleConditionNode.Attributes["DefinitionID"].Value);
                }
                else
                {
                    ruleConditionDefinitionGuid = Guid.NewGuid();
                }

                // Enabled and IsCurrentHandler are required and go through bool.Parse, which
                // accepts only "true" or "false" in any letter case. IsReference is the inverse of
                // IsCurrentHandler. For example, IsCurrentHandler="False" gives IsReference =
                // true.
                var condition = new Condition(ruleConditionGuid)
                {
                    DefinitionGuid = ruleConditionDefinitionGuid,
                    IsEnabled = bool.Parse(ruleConditionNode.Attributes["Enabled"].Value),
                    IsReference = !bool.Parse(ruleConditionNode.Attributes["IsCurrentHandler"].Value)
                };
                // InstanceGuid is assigned only for a real instance, so the condition keeps its
                // default when none was found.
                if(instanceId!=Guid.Empty)
                {
                    condition.InstanceGuid = instanceId;
                }

                condition.Properties.Set("Location", attributeValue);
                condition.Properties.Set("Name", ruleConditionType);
                // Merges inheritance with the earlier copy of the same condition ID. Example: if
                // the existing copy is inherited and this node is a reference with the same
                // Enabled value, it stays inherited. If Enabled differs, the second check runs
                // afterwards and clears the flag. That order lets a changed Enabled state win over
                // the inherited state.
                if (existingConditions!=null && existingConditions.ContainsKey(ruleConditionGuid))
                {
                    if (condition.IsReference && existingConditions[ruleConditionGuid].IsInherited)
                    {
                        condition.IsInherited = true;
                    }
                    if (!condition.IsEnabled.Equals(existingConditions[ruleConditionGuid].IsEnabled) && condition.IsReference)
                    {
                        condition.IsInherited = false;
                    }
                }

                // Comments are handled only when a Comments element exists. Empty text removes an
                // existing Comments property. Empty text with no existing property falls through
                // to the else branch and stores an empty string.
                if (ruleConditionNode.SelectSingleNode("Comments") != null)
                {
                    var comments = ruleConditionNode.SelectSingleNode("Comments").InnerText;
                    if (String.IsNullOrEmpty(comments) && null != condition.Properties["Comments"])
                    {
                        condition.Properties.Remove("Comments");
                    }
                    else
                    {
                        condition.Properties.Set("Comments", comments);
                    }
                }
                // Only the activity branch uses p2. It is declared here because every case label
                // shares one switch scope.
                PropertyExpression p2;
                // Any Name not listed below matches no case. The condition is then built but never
                // added to the handler, and the loop moves on.
                switch (ruleConditionType)
                {
                    #region All Context Conditions
                        case "ServerAdvancedCondition":
                        case "AdvancedCondition":
                        // The Value part's inner text is itself an XML document. Its Conditions
                        // element's inner XML is parsed by Expression.FromXml, and the result must
                        // be a LogicalExpression or the cast throws. No subform or instance
                        // identifiers are applied to this kind of condition.
                        e = (LogicalExpression)Expression.FromXml(XmlHelper.CreateXmlDocument(ruleConditionNode.SelectSingleNode("Parts/Part/Value").InnerText).SelectSingleNode("Conditions").InnerXml);
                        condition.Expressions.Add(e);
                        handler.Conditions.Add(condition);
                        break;
                        // The ViewControl part supplies the control identifier (Value) and its
                        // display name (Display). The control is compared as Text against the
                        // literal in ValueInput. A subform is set on both the condition and the
                        // property expression, while the instance is set only on the property
                        // expression.
                        case "SimpleEqualControlCondition":
                        case "SubViewSimpleEqualControlCondition":
                        case "SubFormSimpleEqualControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        eq = new Equals(p, v);
                        condition.Expressions.Add(eq);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }

                        handler.Conditions.Add(condition);
                        break;
                        case "SimpleEqualFormControlCondition":
                        case "SubFormSimpleEqualFormControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        eq = new Equals(p, v);
                        condition.Expressions.Add(eq);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }

                        handler.Conditions.Add(condition);
                        break;

                        // Tests a view control for a non-blank value. There is no ValueInput, so
                        // only the control part is read. Subform and instance handling matches the
                        // equality branch above.
                        case "SubFormSimpleNotBlankControlCondition":
                        case "SubViewSimpleNotBlankControlCondition":
                        case "SimpleNotBlankControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        isnb = new IsNotBlank(p);
                        condition.Expressions.Add(isnb);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }

                        handler.Conditions.Add(condition);
                        break;

                        // Non-blank test for a form control. As with the other form-control
                        // branches, the instance is not applied to the property expression.
                        case "SubFormSimpleNotBlankFormControlCondition":
                        case "SimpleNotBlankFormControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        isnb = new IsNotBlank(p);
                        condition.Expressions.Add(isnb);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Same inputs as the view-control equality branch, but wrapped in
                        // NotEquals, so the condition holds when the control text differs from the
                        // ValueInput literal.
                        case "SimpleNotEqualControlCondition":
                        case "SubViewSimpleNotEqualControlCondition":
                        case "SubFormSimpleNotEqualControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        ne = new NotEquals(p, v);
                        condition.Expressions.Add(ne);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Form-control inequality test. It reads the FormControl part and applies
                        // only the subform identifier.
                        case "SimpleNotEqualFormControlCondition":
                        case "SubFormSimpleNotEqualFormControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        ne = new NotEquals(p, v);
                        condition.Expressions.Add(ne);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }

                        handler.Conditions.Add(condition);
                        break;

                        case "SubFormSimpleBlankControlCondition":
                        case "SubViewSimpleBlankControlCondition":
                        case "SimpleBlankControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        ib = new IsBlank(p);
                        condition.Expressions.Add(ib);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Blank test for a form control. Only the subform identifier is applied.
                        case "SubFormSimpleBlankFormControlCondition":
                        case "SimpleBlankFormControlCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.Control, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        ib = new IsBlank(p);
                        condition.Expressions.Add(ib);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // View parameters use the ViewParameter source type, and the identifier is
                        // read from the ViewParameter part. The blank and not-blank tests always
                        // compare as Text.
                        case "SimpleBlankViewParameterCondition":
                        case "SubViewSimpleBlankViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        ib = new IsBlank(p);
                        condition.Expressions.Add(ib);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Non-blank test for a view parameter, with subform and instance handling
                        // the same as the blank variant.
                        case "SimpleNotBlankViewParameterCondition":
                        case "SubViewSimpleNotBlankViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        isnb = new IsNotBlank(p);
                        condition.Expressions.Add(isnb);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }

                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Equality on a view parameter takes its expression type from the part's
                        // SubType, parsed case-insensitively. For example, a SubType of "text"
                        // yields ExpressionType.Text. A SubType that names no ExpressionType
                        // member makes Enum.Parse throw.
                        case "SimpleEqualViewParameterCondition":
                        case "SubViewSimpleEqualViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        attributeValue = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, (ExpressionType)Enum.Parse(typeof(ExpressionType), attributeValue, true), viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        eq = new Equals(p, v);
                        condition.Expressions.Add(eq);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Inequality on a view parameter. Typing comes from SubType exactly as in
                        // the equality branch.
                        case "SimpleNotEqualViewParameterCondition":
                        case "SubViewSimpleNotEqualViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        attributeValue = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, (ExpressionType)Enum.Parse(typeof(ExpressionType), attributeValue, true), viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        ne = new NotEquals(p, v);
                        condition.Expressions.Add(ne);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Form parameters use the FormParameter source type and the FormParameter
                        // part. Blank and not-blank tests compare as Text, and only the subform
                        // identifier is applied.
                        case "SimpleBlankFormParameterCondition":
                        case "SubFormSimpleBlankFormParameterCondition":
                        formParameter = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.FormParameter, ExpressionType.Text, formParameter, string.Empty, viewControlName);
                        ib = new IsBlank(p);
                        condition.Expressions.Add(ib);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Non-blank counterpart of the form-parameter blank test, with the same
                        // part lookups and subform handling.
                        case "SimpleNotBlankFormParameterCondition":
                        case "SubFormSimpleNotBlankFormParameterCondition":
                        formParameter = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.FormParameter, ExpressionType.Text, formParameter, string.Empty, viewControlName);
                        isnb = new IsNotBlank(p);
                        condition.Expressions.Add(isnb);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Form-parameter equality is typed from the FormParameter part's SubType
                        // through a case-insensitive Enum.Parse. Only the subform identifier is
                        // applied.
                        case "SimpleEqualFormParameterCondition":
                        case "SubFormSimpleEqualFormParameterCondition":
                        formParameter = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        attributeValue = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Data/Item/@SubType").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.FormParameter, (ExpressionType)Enum.Parse(typeof(ExpressionType), attributeValue, true), formParameter, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        eq = new Equals(p, v);
                        condition.Expressions.Add(eq);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Form-parameter inequality. Inputs and typing are the same as the
                        // equality branch, wrapped in NotEquals.
                        case "SimpleNotEqualFormParameterCondition":
                        case "SubFormSimpleNotEqualFormParameterCondition":
                        formParameter = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        attributeValue = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Data/Item/@SubType").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.FormParameter, (ExpressionType)Enum.Parse(typeof(ExpressionType), attributeValue, true), formParameter, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        ne = new NotEquals(p, v);
                        condition.Expressions.Add(ne);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // These four subform-view names build the same expressions as the
                        // view-parameter branches above, including both subform and instance
                        // handling. They differ only in the case labels that select them.
                        case "SubFormViewSimpleBlankViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        ib = new IsBlank(p);
                        condition.Expressions.Add(ib);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // Non-blank view-parameter test for the subform-view name.
                        case "SubFormViewSimpleNotBlankViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, ExpressionType.Text, viewControl, string.Empty, viewControlName);
                        isnb = new IsNotBlank(p);
                        condition.Expressions.Add(isnb);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // View-parameter equality for the subform-view name, typed from SubType.
                        case "SubFormViewSimpleEqualViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        attributeValue = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, (ExpressionType)Enum.Parse(typeof(ExpressionType), attributeValue, true), viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        eq = new Equals(p, v);
                        condition.Expressions.Add(eq);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;

                        // View-parameter inequality for the subform-view name, typed from SubType.
                        case "SubFormViewSimpleNotEqualViewParameterCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
                        value = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
                        attributeValue = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
                        viewControlName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, (ExpressionType)Enum.Parse(typeof(ExpressionType), attributeValue, true), viewControl, string.Empty, viewControlName);
                        v = new ValueExpression(value);
                        ne = new NotEquals(p, v);
                        condition.Expressions.Add(ne);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;
                    #endregion

                    #region Client Side Only Conditions
                    // Validation yields an Action on the handler, not a Condition. The Condition
                    // built above is used only for its IsReference and IsInherited flags and is
                    // never added.
                    case "FormValidateCondition":

                        // The ConfigureCondition part holds escaped ValidationGroups XML as text.
                        var rawValidationGroupXML = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ConfigureCondition']/Value").InnerText;
                        // An empty configuration skips the node entirely through continue, so
                        // neither a validation group nor an action is produced.
                        if (string.IsNullOrEmpty(rawValidationGroupXML)) continue;

                        var vgXml = XmlHelper.CreateXmlDocument(rawValidationGroupXML);

                        ValidationGroup vg = null;
                        // Each Source element under the first ValidationGroup describes one
                        // control to validate.
                        var validationControlNodes = vgXml.SelectNodes("ValidationGroups/ValidationGroup/Source");
                        // The group element's ID attribute is required. It is used to look up an
                        // existing group on the view or the form.
                        var vgGuid = new Guid(vgXml.SelectSingleNode("ValidationGroups/ValidationGroup").Attributes["ID"].Value);
                        // The method's context argument, not the node's Context attribute, decides
                        // whether the group lives on the event's view or on the current form. With
                        // "View" or "Control", ev.View must be available.
                        if (context == "View" || context == "Control")
                        {
                            // An existing view group keeps its controls for a reference, and is
                            // cleared and refilled below only when this handler owns the
                            // condition.
                            if (ev.View.ValidationGroups.Contains(vgGuid))
                            {
                                vg = ev.View.ValidationGroups[vgGuid];
                                if (!condition.IsReference)
                                    vg.Controls.Clear();
                            }

                            else if (!condition.IsReference)
                            {
                                // A new group has its own Guid, and vgGuid is switched to it so
                                // the action's GroupID points at the group actually added. The ID
                                // from the XML is not kept.
                                vg = new ValidationGroup {Name = "ValidationGroupForEvent"};
                                vgGuid = vg.Guid;
                                ev.View.ValidationGroups.Add(vg);
                            }
                        }
                        else
                        {
                            // The form-level path mirrors the view path. It reuses an existing
                            // group and clears it when this handler owns the condition, or creates
                            // one when there is none and the condition is owned.
                            if (currentForm.ValidationGroups.Contains(vgGuid))
                            {
                                vg = currentForm.ValidationGroups[vgGuid];
                                if (!condition.IsReference)
                                    vg.Controls.Clear();
                            }
                            else if (!condition.IsReference)
                            {
                                vg = new ValidationGroup {Name = "ValidationGroupForEvent"};
                                vgGuid = vg.Guid;
                                currentForm.ValidationGroups.Add(vg);
                            }
                        }
                        // Type and the three Ignore attributes on the group element are required.
                        // They are copied as raw strings into the action's properties.
                        var fvc = vgXml.SelectSingleNode("ValidationGroups/ValidationGroup");
                        var messageLocation = fvc.Attributes["Type"].Value;
                        var ignoreInvisbleControls = fvc.Attributes["IgnoreInvisibleControls"].Value;
                        var ignoreDisabledControls = fvc.Attributes["IgnoreDisabledControls"].Value;
                        var ignoreReadOnlyControls = fvc.Attributes["IgnoreReadOnlyControls"].Value;
                        // Controls are filled only when this handler owns the condition and a
                        // group was found or created. A reference whose group is missing leaves vg
                        // null, and the action still refers to the XML group ID.
                        if (!condition.IsReference&&vg!=null)
                        {
                            var controlGuid = Guid.Empty;
                            bool isRequired = false;
                            foreach (XmlNode validationControlNode in validationControlNodes)
                            {
                                var vgControl = new ValidationGroupControl();
                                controlGuid = new Guid(validationControlNode.Attributes["ID"].Value);
                                // IsRequired is true only for "true" in any letter case. Any other
                                // text gives false, and a missing attribute throws.
                                isRequired = (validationControlNode.Attributes["IsRequired"].Value.ToLowerInvariant() == "true");
                                vgControl.ControlGuid = controlGuid;
                                vgControl.IsRequired = isRequired;
                                // InstanceID on a source control is optional and defaults to
                                // Guid.Empty.
                                vgControl.InstanceGuid = ((validationControlNode.Attributes["InstanceID"] != null) ? new Guid(validationControlNode.Attributes["InstanceID"].Value) : Guid.Empty);
                                vg.Controls.Add(vgControl);
                            }
                        }
                        // The action carries the group ID and the validation options, so it can
                        // run the group that was just built or referenced.
                        var action = new Action();
                        action.ActionType = ActionType.Validate;
                        // Location is the node's Context attribute or the method's context. This
                        // branch does not overwrite attributeValue.
                        action.Properties.Set("Location", attributeValue);
                        action.Properties.Set("MessageLocation", messageLocation);
                        action.Properties.Set("GroupID", vgGuid.ToString());
                        action.Properties.Set("IgnoreInvisibleControls", ignoreInvisbleControls);
                        action.Properties.Set("IgnoreDisabledControls", ignoreDisabledControls);
                        action.Properties.Set("IgnoreReadOnlyControls", ignoreReadOnlyControls);
                        // IsCurrentHandler is parsed again, so the action's IsReference matches
                        // the condition's flag.
                        action.IsReference = !bool.Parse(ruleConditionNode.Attributes["IsCurrentHandler"].Value);
                        action.DefinitionGuid = ruleConditionDefinitionGuid;
                        // Enabled falls back to true when the attribute is absent. When present,
                        // it gives the same value as the condition's Enabled flag.
                        action.IsEnabled = (ruleConditionNode.Attributes["Enabled"] != null) ? bool.Parse(ruleConditionNode.Attributes["Enabled"].Value) : true;
                        action.IsInherited = condition.IsInherited;
                        // Unlike the condition path, comments are copied even when empty, and no
                        // existing Comments property is removed.
                        if (ruleConditionNode.SelectSingleNode("Comments") != null)
                        {
                            var comments = ruleConditionNode.SelectSingleNode("Comments").InnerText;
                            action.Properties.Set("Comments", comments);
                        }
                        if (instanceId != Guid.Empty)
                        {
                            action.InstanceGuid = instanceId;
                        }
                        // The action's subform comes from the event found through
                        // GetEvent(handler), not from the node's SubFormID.
                        if (GetEvent(handler).SubFormGuid != Guid.Empty)
                        {
                            action.SubFormGuid = GetEvent(handler).SubFormGuid;
                        }
                        // Only the action is appended. handler.Conditions is left unchanged for
                        // this node.
                        handler.Actions.Add(action);
                        break;
                        #endregion

                    #region Both Server and Client Side Conditions
                    // All twelve activity names compare the CurrentWorkflowActivityName URL
                    // parameter against a Rule-sourced property named by the Activity part. Only
                    // the Server-prefixed names get an extra property below.
                    case "ViewIsCurrentActivityContextCondition":
                    case "SubViewIsCurrentActivityContextCondition":
                    case "SubFormIsCurrentActivityContextCondition":
                    case "SubFormViewIsCurrentActivityContextCondition":
                    case "FormViewIsCurrentActivityContextCondition":
                    case "FormIsCurrentActivityContextCondition":
                    case "ServerViewIsCurrentActivityContextCondition":
                    case "ServerSubViewIsCurrentActivityContextCondition":
                    case "ServerSubFormIsCurrentActivityContextCondition":
                    case "ServerSubFormViewIsCurrentActivityContextCondition":
                    case "ServerFormViewIsCurrentActivityContextCondition":
                    case "ServerFormIsCurrentActivityContextCondition":
                        // Subform and instance identifiers are applied to this left-hand property
                        // only. p2 receives neither.
                        p = new PropertyExpression(PropertyExpressionSourceType.UrlParameter, "CurrentWorkflowActivityName", ExpressionType.Text);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        // The ConfigureActivity part's mappings are turned into properties on the
                        // condition before its expression is added.
                        CreatePropertiesFromMappingsXml(ruleConditionNode.SelectSingleNode("Parts/Part[@Name='ConfigureActivity']"), condition);
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='Activity']/Value").InnerText;
                        // The Activity part's Value is both the property name and the SourceName,
                        // and its Display text becomes SourceDisplayName.
                        p2 = new PropertyExpression(PropertyExpressionSourceType.Rule, viewControl, ExpressionType.Text)
                            {
                                SourceName = viewControl,
                                SourceDisplayName = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='Activity']/Display").InnerText
                            };
                        eq = new Equals(p, p2);
                        condition.Expressions.Add(eq);
                        handler.Conditions.Add(condition);
                        // The six Server-prefixed names are marked with the ServerProcessCondition
                        // design template. The property is set after the condition has been added
                        // to the handler.
                        if (ruleConditionType.Equals("ServerViewIsCurrentActivityContextCondition") || ruleConditionType.Equals("ServerSubViewIsCurrentActivityContextCondition") || ruleConditionType.Equals("ServerSubFormIsCurrentActivityContextCondition") || ruleConditionType.Equals("ServerSubFormViewIsCurrentActivityContextCondition") || ruleConditionType.Equals("ServerFormViewIsCurrentActivityContextCondition") || ruleConditionType.Equals("ServerFormIsCurrentActivityContextCondition"))
                        {
                            condition.Properties.Set("DesignTemplate", "ServerProcessCondition");
                        }
                        break;
                    #endregion
                    #region New Conditions
                    // Render-mode conditions compare the RenderMode URL parameter as Text with the
                    // literal from the RenderMode part. Subform and instance handling matches the
                    // other view-level branches.
                    case "ViewRenderModeCondition":
                    case "SubViewRenderModeCondition":
                    case "SubFormViewRenderModeCondition":
                    case "SubFormRenderModeCondition":
                    case "FormRenderModeCondition":
                    case "FormViewRenderModeCondition":
                        viewControl = ruleConditionNode.SelectSingleNode("Parts/Part[@Name='RenderMode']/Value").InnerText;
                        p = new PropertyExpression(PropertyExpressionSourceType.UrlParameter, "RenderMode", ExpressionType.Text);
                        eq = new Equals(p, new ValueExpression(viewControl));
                        condition.Expressions.Add(eq);
                        if (subFormGuid != Guid.Empty)
                        {
                            condition.SubFormGuid = subFormGuid;
                            p.SourceSubFormGuid = subFormGuid;
                        }
                        if (instanceId != Guid.Empty)
                        {
                            p.SourceInstanceGuid = instanceId;
                        }
                        handler.Conditions.Add(condition);
                        break;
                    #endregion
                }
            }
        }
    }
}
