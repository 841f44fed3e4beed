/*
 * Turns an XML process description into workflow design objects: outcome lines and their rules,
 * activity events, and property values set through reflection. Each outcome becomes a DefaultLine
 * that starts at the given activity. Its rule entries become comparison expressions, joined by
 * logical-operator pairs. Each operand is resolved according to the source named in its
 * '~'-separated text, and both sides then take the type named in the left text's first segment.
 * CreateDynamicEvents builds the event first, then the lines, then adds the event to the activity.
 * Several steps share the xmlProcess, _dynamicEvents, SmartObjectServer, _ContextType and
 * _CurrentEnvironment members.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Xml;
using System.Reflection;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.WebDesigner.Utils.Forms;
using SourceCode.WebDesigner.UtilsForms;
using SourceCode.Workflow.Design.Outcome.Base;



namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        #region Lines
        /// <summary>
        /// Creates one line for every Outcomes/Outcome child of the activity node, all starting at
        /// newActivity, and turns each outcome's Rule children of type "metadata" into a chain of
        /// comparison expressions.
        /// </summary>
        private void CreateLine(Activity newActivity, XmlNode activity, XmlDocument xmlProcess, Process newProcess)
        {
            // Impersonate(IntPtr.Zero) reverts any current impersonation, so the wizard
            // configuration lookup and the resolver calls run under the process identity;
            // disposing ctx at the end of the using block restores the previous identity.
            using (WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                string OutcomeXPath = string.Concat("Outcomes/Outcome");
                XmlNodeList OutcomeXMLList = activity.SelectNodes(OutcomeXPath);
                Line newLine = null;
                foreach (XmlNode OutcomeXML in OutcomeXMLList)
                {

                    // Each outcome gets its own line, added to the process before its properties
                    // are filled in.
                    newLine = new DefaultLine();

                    newProcess.Lines.Add(newLine);

                    // The outcome node must carry an id attribute; without it the indexer returns
                    // null and reading Value throws.
                    string OutcomeValue = OutcomeXML.Attributes["id"].Value;

                    // The name is the line's own Guid in "B" format, with braces. MetaData keeps
                    // the outcome id so the line can be matched back to its XML outcome.
                    newLine.Name = newLine.Guid.ToString("B");
                    newLine.MetaData = OutcomeValue;

                    newLine.StartActivity = newActivity;
                    // CreatedFrom records the start activity's Guid in the default format without
                    // braces, which differs from the "B" format the other overload stores.
                    newLine.CustomConfigurationSettings.Add("CreatedFrom", new K2Field(new ValueTypePart(newActivity.Guid.ToString())));
                    newLine.WizardDefinition = new DefaultLineWizardDefinition(ConfigurationManager.Wizards["Default Line Wizard"]);

                    // A rule object exists only when the outcome has at least one Rule child, so
                    // an outcome without rules leaves LineRule unset.
                    SimpleLineRule newLineRule = null;
                    XmlNodeList VariableXMLList = OutcomeXML.SelectNodes("Rule");
                    if (VariableXMLList.Count > 0)
                    {
                        newLineRule = new SimpleLineRule();
                    }

                    // count tracks how many metadata expressions have been added. Only the second
                    // and later ones are preceded by a logical-operator pair, so rules A, B, C
                    // yield A, op, B, op, C.
                    int count = 0;
                    foreach (XmlNode VariableXML in VariableXMLList)
                    {

                        // Rule nodes whose type is not "metadata" add nothing and do not advance
                        // count.
                        if (VariableXML.Attributes["type"].Value == "metadata")
                        {
                            if (count > 0)
                            {
                                // BoolOp text must exactly match a LogicalOperator member name,
                                // because Enum.Parse here is case-sensitive; anything else throws
                                // ArgumentException.
                                LogicalOperator LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), VariableXML.SelectSingleNode("BoolOp").InnerText);
                                newLineRule.Rule.Expressions.Add(new ExpressionLevelPair(LogicalOperator));
                            }
                            ComparisonExpression newexpression = new ComparisonExpression();

                            K2Field fLeftField = null;
                            // LeftField text is split on '~'. Segment 0 is a type name later used
                            // by GetFieldType, and segment 1 picks the source. Text without a '~'
                            // throws at LeftSplit[1].
                            string[] LeftSplit = VariableXML.SelectSingleNode("LeftField").InnerText.Split('~');
                            switch (LeftSplit[1])
                            {

                                case "SmartObjects":
                                    fLeftField = SetSmartObjectFieldPartValue(LeftSplit, VariableXML, newProcess, newActivity, "Left");
                                    break;

                                case "InlineFunctions":
                                    fLeftField = SetInlineFunctionFieldPartValue(VariableXML, newProcess, newActivity, "Left");
                                    break;

                                case "ExpressionBuilder":
                                    fLeftField = new K2Field();
                                    // For the expression builder, the resolver fills fLeftField in
                                    // place from the inner XML of the plugin's UserData node
                                    // instead of returning a value.
                                    _dynamicEvents.GetResolverValueForExpression(VariableXML.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, fLeftField, false, _CurrentEnvironment, false);
                                    break;

                                default:
                                    // Any other source passes the whole LeftField text to
                                    // GetResolverValue and wraps the result in a new field.
                                    fLeftField = new K2Field(_dynamicEvents.GetResolverValue(
                                    VariableXML.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    break;
                            }

                            K2Field fRightField = null;
                            // A RightField of type "drop" is resolved with the same '~' source
                            // scheme as the left side; any other type treats its text as a literal
                            // value.
                            if (VariableXML.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                            {

                                string[] RightSplit = VariableXML.SelectSingleNode("RightField").InnerText.Split('~');

                                switch (RightSplit[1])
                                {

                                    case "SmartObjects":
                                        fRightField = SetSmartObjectFieldPartValue(RightSplit, VariableXML, newProcess, newActivity, "Right");
                                        break;

                                    case "InlineFunctions":
                                        fRightField = SetInlineFunctionFieldPartValue(VariableXML, newProcess, newActivity, "Right");
                                        break;

                                    case "ExpressionBuilder":
                                        fRightField = new K2Field();
                                        _dynamicEvents.GetResolverValueForExpression(VariableXML.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, fRightField, false, _CurrentEnvironment, false);
                                        break;

                                    default:
                                        fRightField = new K2Field(_dynamicEvents.GetResolverValue(
                                        VariableXML.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                        break;
                                }

                            }
                            else
                            {
                                // The literal right-hand text becomes a single value part, so
                                // FixType below can give it the left field's type.
                                fRightField = new K2Field(new ValueTypePart(
                                VariableXML.SelectSingleNode("RightField").InnerText));
                            }
                            // The fields are passed in swapped order, but GetFieldType gives both
                            // the same type, so the order makes no difference. The type always
                            // comes from the LeftField text.
                            GetFieldType(ref fRightField, ref fLeftField, VariableXML.SelectSingleNode("LeftField").InnerText);
                            newexpression.Left = new ValueExpression(fLeftField);
                            // FieldOperator must name a ComparisonOperator member exactly, or
                            // Enum.Parse throws.
                            ComparisonOperator fComparisonOperator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), VariableXML.SelectSingleNode("FieldOperator").InnerText);
                            newexpression.Operator = fComparisonOperator;
                            newexpression.Right = new ValueExpression(fRightField);

                            newLineRule.Rule.Expressions.Add(new ExpressionLevelPair(newexpression));
                            count++;
                        }
                        // The same rule object is assigned on every pass, so the line ends up
                        // holding the one rule that collects all expressions.
                        if (VariableXMLList.Count > 0)
                        {
                            newLine.LineRule = newLineRule;
                        }
                    }
                    // The wizard is marked completed whether or not any rule expressions were
                    // added.
                    newLine.WizardDefinition.Status = WizardStatus.Completed;
                }
            }
        }

        /// <summary>
        /// Builds a single line for one outcome node. Every child except Description is a rule
        /// entry: "standard" or untyped entries compare the action result list against an action,
        /// and "metadata" entries compare two resolved fields. A LineRule is always assigned, even
        /// when it is empty.
        /// </summary>
        private void CreateLine(OutcomeItem outcomeItem, Activity newActivity, XmlNode activity, XmlDocument xmlProcess, Process newProcess, XmlNode outcomeNode)
        {
            Line newLine = new DefaultLine();
            newProcess.Lines.Add(newLine);

            string OutcomeValue = outcomeNode.Attributes["id"].Value;

            newLine.Name = newLine.Guid.ToString("B");
            newLine.MetaData = OutcomeValue;


            // Only the wizard configuration lookup runs with impersonation reverted in this
            // overload.
            using (WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                newLine.WizardDefinition = new DefaultLineWizardDefinition(ConfigurationManager.Wizards["Default Line Wizard"]);
            }

            newLine.StartActivity = newActivity;
            // Unlike the other overload, the start activity's Guid is stored here in "B" format
            // with braces.
            newLine.CustomConfigurationSettings.Add("CreatedFrom", new K2Field(new ValueTypePart(newActivity.Guid.ToString("B"))));

            SimpleLineRule newLineRule = new SimpleLineRule();

            // Iterates over the outcome node's direct children in document order, so the
            // expression order follows the XML.
            foreach (XmlNode VariableXML in outcomeNode)
            {
                if (VariableXML.Name != "Description")
                {
                    // A child without a type attribute is treated the same as "standard".
                    if (VariableXML.Attributes["type"] == null || VariableXML.Attributes["type"].Value == "standard")
                    {
                        ComparisonListExpression newexpression = new ComparisonListExpression();
                        // The XML decides where joins go: a logical-operator pair is added
                        // whenever BoolOp is non-empty, so the first entry is expected to carry an
                        // empty BoolOp.
                        if (VariableXML.SelectSingleNode("BoolOp").InnerText != "")
                        {
                            LogicalOperator LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), VariableXML.SelectSingleNode("BoolOp").InnerText);
                            newLineRule.Rule.Expressions.Add(new ExpressionLevelPair(LogicalOperator));
                        }

                        // LogicalFunc must name a ListOperator member exactly, or Enum.Parse
                        // throws.
                        ListOperator ListOperator = (ListOperator)Enum.Parse(typeof(ListOperator), VariableXML.SelectSingleNode("LogicalFunc").InnerText);
                        // For any operator except All, LogicalData supplies the count, and a count
                        // of 0 turns the operator into IsEmpty. For example, LogicalData "2" keeps
                        // the operator with Count 2, while "0" gives IsEmpty with Count 0. All
                        // always uses Count 0.
                        if ((ListOperator)Enum.Parse(typeof(ListOperator), VariableXML.SelectSingleNode("LogicalFunc").InnerText) != ListOperator.All)
                        {
                            // LogicalData must parse as an integer, or int.Parse throws
                            // FormatException.
                            newexpression.Count = new ValueExpression(int.Parse(VariableXML.SelectSingleNode("LogicalData").InnerText));
                            if (int.Parse(VariableXML.SelectSingleNode("LogicalData").InnerText) == 0)
                            {
                                newexpression.ListOperator = ListOperator.IsEmpty;
                            }
                            else
                            {
                                newexpression.ListOperator = ListOperator;
                            }
                        }
                        else
                        {
                            newexpression.Count = new ValueExpression(0);
                            newexpression.ListOperator = ListOperator;
                        }

                        // The left operand is the action result field, marked as a list and read
                        // by index, so the comparison runs over each result entry.
                        DataFieldPart defaultDataFieldPart = SourceCode.Workflow.Design.Outcome.Common.ActionResultDataFieldPart();
                        defaultDataFieldPart.IsList = true;
                        defaultDataFieldPart.ListOption = FieldListOption.Index;


                        K2Field defaultField = new K2Field();
                        defaultField.IsList = true;
                        defaultField.Parts.Add(defaultDataFieldPart);
                        newexpression.Left = new ValueExpression(defaultField);
                        newexpression.Operator = ComparisonOperator.Equal;
                        // The right operand is the Action text, compared for equality with each
                        // entry of the action result list.
                        newexpression.Right = new ValueExpression(VariableXML.SelectSingleNode("Action").InnerText);

                        newLineRule.Rule.Expressions.Add(new ExpressionLevelPair(newexpression));
                    }
                    else if (VariableXML.Attributes["type"].Value == "metadata")
                    {
                        // Metadata entries mirror the other overload, except that the BoolOp text,
                        // not a counter, decides whether a logical-operator pair comes first.
                        if (VariableXML.SelectSingleNode("BoolOp").InnerText != "")
                        {
                            LogicalOperator LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), VariableXML.SelectSingleNode("BoolOp").InnerText);
                            newLineRule.Rule.Expressions.Add(new ExpressionLevelPair(LogicalOperator));
                        }
                        ComparisonExpression newexpression = new ComparisonExpression();

                        K2Field fLeftField = null;
                        // The '~' rule is the same: segment 0 names the type and segment 1 selects
                        // the source, so the text must contain at least one '~'.
                        string[] LeftSplit = VariableXML.SelectSingleNode("LeftField").InnerText.Split('~');

                        switch (LeftSplit[1])
                        {

                            case "SmartObjects":
                                fLeftField = SetSmartObjectFieldPartValue(LeftSplit, VariableXML, newProcess, newActivity, "Left");
                                break;

                            case "InlineFunctions":
                                fLeftField = SetInlineFunctionFieldPartValue(VariableXML, newProcess, newActivity, "Left");
                                break;

                            case "ExpressionBuilder":
                                fLeftField = new K2Field();
                                _dynamicEvents.GetResolverValueForExpression(VariableXML.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, fLeftField, false, _CurrentEnvironment, false);
                                break;

                            default:
                                fLeftField = new K2Field(_dynamicEvents.GetResolverValue(
                                VariableXML.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                break;
                        }


                        K2Field fRightField = null;
                        // "drop" means the right side is resolved from a source; otherwise
                        // RightField's text is a literal.
                        if (VariableXML.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                        {

                            string[] RightSplit = VariableXML.SelectSingleNode("RightField").InnerText.Split('~');

                            switch (RightSplit[1])
                            {

                                case "SmartObjects":
                                    fRightField = SetSmartObjectFieldPartValue(RightSplit, VariableXML, newProcess, newActivity, "Right");
                                    break;

                                case "InlineFunctions":
                                    fRightField = SetInlineFunctionFieldPartValue(VariableXML, newProcess, newActivity, "Right");
                                    break;

                                case "ExpressionBuilder":
                                    fRightField = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(VariableXML.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, fRightField, false, _CurrentEnvironment, false);
                                    break;

                                default:
                                    fRightField = new K2Field(_dynamicEvents.GetResolverValue(
                                    VariableXML.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    break;
                            }

                        }
                        else
                        {
                            fRightField = new K2Field(new ValueTypePart(
                                VariableXML.SelectSingleNode("RightField").InnerText));
                        }

                        // Both operands take the type named in the first '~' segment of LeftField.
                        GetFieldType(ref fRightField, ref fLeftField, VariableXML.SelectSingleNode("LeftField").InnerText);

                        newexpression.Left = new ValueExpression(fLeftField);
                        ComparisonOperator fComparisonOperator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), VariableXML.SelectSingleNode("FieldOperator").InnerText);
                        newexpression.Operator = fComparisonOperator;
                        newexpression.Right = new ValueExpression(fRightField);

                        newLineRule.Rule.Expressions.Add(new ExpressionLevelPair(newexpression));
                    }
                }
            }
            // Assigned even when the outcome held only a Description, leaving a rule with no
            // expressions.
            newLine.LineRule = newLineRule;
            newLine.WizardDefinition.Status = WizardStatus.Completed;
        }

        /// <summary>
        /// Returns the name attribute of the Line whose startoutcome equals OutcomeId. The id sits
        /// inside a single-quoted XPath literal, so it must not contain an apostrophe, and a
        /// missing match makes SelectSingleNode return null, so reading Value throws.
        /// </summary>
        private string GetLineName(string OutcomeId, XmlDocument xmlProcess)
        {
            string XPath = "/Process/Lines/Line[@startoutcome='" + OutcomeId + "']/@name";
            return xmlProcess.SelectSingleNode(XPath).Value;
        }
        #endregion
        #region Events
        /// <summary>
        /// Builds the activity's event with impersonation reverted, then creates the activity's
        /// outcome lines, applies any stored credentials, and only then adds the event to the
        /// activity.
        /// </summary>
        private void CreateDynamicEvents(XmlDocument xmlProcess, XmlNode activity, Activity newActivity, Process newProcess, string UserName)
        {
            using (WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                Event newEvent = (Event)_dynamicEvents.BuildEvent(activity.SelectSingleNode("Event"), newProcess, activity, newActivity, xmlProcess, SmartObjectServer.Clone<K2Field>(), _ContextType, smartObjectServer, _CurrentEnvironment);

                CreateLine(newActivity, activity, xmlProcess, newProcess);

                // Credentials apply only when the activity XML has a Credentials node and the
                // event item has an extender. The Token text must be in a Guid format the Guid
                // constructor accepts.
                if (activity.SelectSingleNode("Credentials") != null)
                {
                    if (newEvent.EventItem.Extender != null)
                    {
                        newEvent.EventItem.Extender.Username = activity.SelectSingleNode("Credentials/UserName").InnerText;
                        newEvent.EventItem.Extender.CredentialGuid = new Guid(activity.SelectSingleNode("Credentials/Token").InnerText);
                    }
                }

                newActivity.Events.Add(newEvent);
            }
        }
        #endregion

        #region Find Activity
        /// <summary>
        /// Returns the first activity whose Name matches case-insensitively, or null when none
        /// does.
        /// </summary>
        private Activity FindActivityUsingSystemName(string systemName, Process process)
        {
            foreach (Activity activity in process.Activities)
            {
                if (string.Compare(activity.Name, systemName, true) == 0)
                {
                    return (activity);
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup, but against DisplayName, again case-insensitive; the first match wins and
        /// null means no match.
        /// </summary>
        private Activity FindActivityUsingDisplayName(string displayName, Process process)
        {
            foreach (Activity activity in process.Activities)
            {
                if (string.Compare(activity.DisplayName, displayName, true) == 0)
                {
                    return (activity);
                }
            }
            return null;
        }
        #endregion

        #region getActivityAttribute
        /// <summary>
        /// Looks up the activity node in the class-level xmlProcess by guid attribute first, then
        /// by name, quoted through XPathLiteral. Returns an empty string when neither matches, and
        /// throws when the node lacks the requested attribute.
        /// </summary>
        string getActivityAttribute(string activityId, string attributeName)
        {
            string processActivityXPath = "Process/Activities/Activity[@guid='" + activityId + "']";
            XmlNode activityNode = xmlProcess.SelectSingleNode(processActivityXPath);
            if (activityNode == null)
            {
                processActivityXPath = "Process/Activities/Activity[@name=" + XPathLiteral(activityId) + "]";
                activityNode = xmlProcess.SelectSingleNode(processActivityXPath);
            }

            if (activityNode != null)
            {
                return activityNode.Attributes[attributeName].Value;
            }
            return "";
        }
        #endregion

        #region Get DataField
        /// <summary>
        /// Resolves the type named in the first '~' segment with Type.GetType, which returns null
        /// for a name it cannot resolve; that null is then applied to both fields.
        /// </summary>
        private void GetFieldType(ref K2Field leftfield, ref K2Field rightfield, string fieldValue)
        {
            Type fieldType;
            fieldType = Type.GetType(fieldValue.Split('~')[0]);
            FixType(ref leftfield, fieldType);
            FixType(ref rightfield, fieldType);
        }

        /// <summary>
        /// A field with exactly one part gets the type on both the part and the field. A field with
        /// zero or several parts, such as a concatenation of two parts, is typed as string, because
        /// no single part type describes it.
        /// </summary>
        private void FixType(ref K2Field fld, Type type)
        {
            if (fld.Parts.Count == 1)
            {
                fld.Parts[0].ValueType = type;
                fld.ValueType = type;
            }
            else
            {
                fld.ValueType = typeof(string);
            }
        }
        #endregion
              
        #region SET Property Value

        /// <summary>
        /// Sets the procDef property named by the Name child through reflection. The value comes
        /// from literal text, from the process XML, or from an object built out of a named
        /// assembly. The property must exist, since GetProperty returns null for an unknown name
        /// and reading PropertyType then throws.
        /// </summary>
        private void SetPropertyValue(object procDef, XmlNode PropertyNode)
        {

            PropertyInfo pinfo = procDef.GetType().GetProperty(PropertyNode.SelectSingleNode("Name").InnerText);
            Type ptype = pinfo.PropertyType;
            Object pvalue = null;
            string Value = "";
            // Without an Assembly child, the value text comes from Value or, when ProcessXML reads
            // "true" in any case, from the process XML at the given XPath through GetXmlValue.
            if (PropertyNode.SelectSingleNode("Assembly") == null)
            {
                switch (ptype.FullName)
                {
                    // The text is wrapped in a single value part. Convert.ChangeType returns a
                    // non-convertible object unchanged when its type already matches the target.
                    case "SourceCode.Workflow.Authoring.K2Field":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            pvalue = Convert.ChangeType(new K2Field(new ValueTypePart(GetXmlValue(xmlProcess, XPath))), ptype);
                        }
                        else
                        {
                            pvalue = Convert.ChangeType(new K2Field(new ValueTypePart(PropertyNode.SelectSingleNode("Value").InnerText)), ptype);
                        }
                        break;

                    // Empty text becomes "false"; any other text is converted the way bool.Parse
                    // does, so only "true" or "false" in any letter case succeeds.
                    case "System.Boolean":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            Value = GetXmlValue(xmlProcess, XPath);
                            if (Value == "")
                            {
                                Value = "false";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        else
                        {
                            Value = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (Value == "")
                            {
                                Value = "false";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        break;

                    case "System.int":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            Value = GetXmlValue(xmlProcess, XPath);
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        else
                        {
                            Value = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        break;
                    // Empty text becomes "0". Other text is parsed with the current culture, and a
                    // value outside the type's range, such as "40000" for Int16, throws
                    // OverflowException.
                    case "System.Int16":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            Value = GetXmlValue(xmlProcess, XPath);
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        else
                        {
                            Value = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        break;
                    // Same rule as Int16 but over the Int32 range: empty becomes 0, and other text
                    // must parse and fit.
                    case "System.Int32":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            Value = GetXmlValue(xmlProcess, XPath);
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        else
                        {
                            Value = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        break;
                    // Same rule over the Int64 range: empty becomes 0, and other text must parse
                    // and fit.
                    case "System.Int64":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            Value = GetXmlValue(xmlProcess, XPath);
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        else
                        {
                            Value = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (Value == "")
                            {
                                Value = "0";
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(Value, ptype);
                            }
                        }
                        break;
                    // Empty text yields default(Guid) instead of being parsed; any other text must
                    // be in a format the Guid constructor accepts, or it throws FormatException.
                    case "System.Guid":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            Value = GetXmlValue(xmlProcess, XPath);
                            if (Value == "")
                            {
                                pvalue = Convert.ChangeType(new Guid(), ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(new Guid(Value), ptype);
                            }
                        }
                        else
                        {
                            Value = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (Value == "")
                            {
                                pvalue = Convert.ChangeType(new Guid(), ptype);
                            }
                            else
                            {
                                pvalue = Convert.ChangeType(new Guid(Value), ptype);
                            }
                        }
                        break;
                    // Any other property type is converted straight from the Value text through
                    // Convert.ChangeType; ProcessXML is not consulted here, and a type with no
                    // conversion from string throws InvalidCastException.
                    default:
                        Value = PropertyNode.SelectSingleNode("Value").InnerText;
                        pvalue = Convert.ChangeType(Value, ptype);
                        break;
                }
            }
            else
            {
                Object tempobject = null;
                // When an Assembly is given and Type is "Enumerator", the value is parsed from the
                // Value text against the property's own enum type, case-sensitively.
                if (PropertyNode.SelectSingleNode("Type").InnerText == "Enumerator")
                {
                    tempobject = WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);
                    pvalue = Enum.Parse(pinfo.PropertyType, PropertyNode.SelectSingleNode("Value").InnerText);
                }
                else
                {
                    // Otherwise an instance is created from the named assembly and type, each
                    // child Property node is applied to it through SetPropertySubValue, and the
                    // populated object becomes the value.
                    tempobject = WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);

                    XmlNodeList PropertyNodes = PropertyNode.SelectNodes("Property");
                    for (int i = 0; i < PropertyNodes.Count; i++)
                    {
                        Type tempPtype = tempobject.GetType().GetProperty(PropertyNodes[i].SelectSingleNode("Name").InnerText).PropertyType;
                        SetPropertySubValue(tempobject, PropertyNodes[i]);
                    }
                    // Convert.ChangeType succeeds for a non-convertible object only when its
                    // runtime type equals the property type exactly; a derived type throws
                    // InvalidCastException.
                    pvalue = Convert.ChangeType(tempobject, ptype);
                }
            }
            // The property needs a public setter, since PropertyInfo.SetValue throws for a
            // read-only property.
            pinfo.SetValue(procDef, pvalue, null);
        }
        #endregion
    }
}
