/*
 * Turns parts of a web designer's process XML into workflow authoring objects for one activity:
 * its outcomes and succeeding rule, and its layout in the process view and in the web view.
 * CreateOutcomes reads the activity's Outcomes element and turns each rule element into
 * simple-rule expressions. It draws a line for each outcome through CreateLine and installs the
 * collected outcomes as the activity's succeeding rule. The two layout methods find the activity's
 * layout entry under Process/WebWorkflowView by its name attribute and copy coordinates, flags and
 * display data onto the view objects, doing nothing when no entry matches. GetSmoType and SOType
 * map dropped-field data and .NET type names to type names such as Text, Number or YesNo.
 */
#region GenerateProcess
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Xml;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Common;
using SOClient = SourceCode.SmartObjects.Client;
using SharePointAuthoring;
using Process = SourceCode.Workflow.Authoring.Process;
using Activity = SourceCode.Workflow.Authoring.Activity;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
    public partial class GenerateProcess
    {
        #region Outcome
        /// <summary>
        /// Every branch ends by assigning DefaultRule as the activity's succeeding rule. With
        /// outcome elements present, each becomes one OutcomeItem with its own SimpleRule and line.
        /// With an empty or missing Outcomes node, one default outcome named Resources.ActionName
        /// is built and no line is drawn.
        /// </summary>
        private void CreateOutcomes(Activity newActivity, XmlNode activity, XmlDocument xmlProcess, Process newProcess)
        {
            // Collects the outcomes of all branches; it becomes the activity's SucceedingRule only
            // after every outcome has been added.
            SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule DefaultRule = new SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule();
            string xmlbase = "Outcomes";
            OutcomeItem outcomeItem = null;

            XmlNode Outcomes = activity.SelectSingleNode(xmlbase);
            if (Outcomes != null)
            {
                if (Outcomes.ChildNodes.Count > 0)
                {
                    // Each child of Outcomes is treated as an outcome and must carry a name
                    // attribute, since Attributes["name"].Value is read without a null check.
                    foreach (XmlNode Outcome in Outcomes)
                    {
                        outcomeItem = new OutcomeItem();
                        outcomeItem.Name = Outcome.Attributes["name"].Value;
                        SimpleRule rules = new SimpleRule();
                        // Each child of an outcome except Description is a rule, and its
                        // expressions are appended to the outcome's single SimpleRule in document
                        // order.
                        foreach (XmlNode Rule in Outcome)
                        {
                            if (Rule.Name != "Description")
                            {
                                // A rule with no type attribute counts as standard. A type other
                                // than standard or metadata falls through both branches and adds
                                // nothing to the rule.
                                if (Rule.Attributes["type"] == null || Rule.Attributes["type"].Value == "standard")
                                {
                                    ComparisonListExpression expression = new ComparisonListExpression();

                                    // Include the And/Or
                                    if (Rule.SelectSingleNode("BoolOp").InnerText != "")
                                    {
                                        LogicalOperator lo = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), Rule.SelectSingleNode("BoolOp").InnerText);
                                        // The logical operator goes in as its own pair ahead of
                                        // this rule's expression, so it joins this rule to
                                        // whatever expression came before. Enum.Parse is
                                        // case-sensitive and throws on a name that LogicalOperator
                                        // does not define.
                                        rules.Expressions.Add(new ExpressionLevelPair(lo));
                                    }

                                    ListOperator list = (ListOperator)Enum.Parse(typeof(ListOperator), Rule.SelectSingleNode("LogicalFunc").InnerText);
                                    expression.ListOperator = list;
                                    // LogicalFunc must name a ListOperator member and, unless it
                                    // is All, LogicalData must parse as an int. For example,
                                    // AtLeast with 2 and Action Approve gives "at least 2 action
                                    // results equal Approve". With LogicalData 0, the operator is
                                    // forced to Equal whatever LogicalFunc said, so the test
                                    // becomes a count equal to 0.
                                    if ((ListOperator)Enum.Parse(typeof(ListOperator), Rule.SelectSingleNode("LogicalFunc").InnerText) != ListOperator.All)
                                    {
                                        expression.Count = new ValueExpression(int.Parse(Rule.SelectSingleNode("LogicalData").InnerText));
                                        if (int.Parse(Rule.SelectSingleNode("LogicalData").InnerText) == 0)
                                        {
                                            expression.ListOperator = ListOperator.Equal;
                                        }
                                        else
                                        {
                                            expression.ListOperator = list;
                                        }

                                    }
                                    else
                                    {
                                        // For All, the count is fixed at 0, and the LogicalData
                                        // element is not read at all.
                                        expression.Count = new ValueExpression(0);
                                    }

                                    // The left side is the action result field marked as a list,
                                    // so the list operator and count apply across the entries of
                                    // that field rather than a single value.
                                    DataFieldPart dataFieldPart = Common.ActionResultDataFieldPart();
                                    dataFieldPart.IsList = true;
                                    dataFieldPart.ListOption = FieldListOption.List;
                                    K2Field field = new K2Field();
                                    field.IsList = true;
                                    field.Parts.Add(dataFieldPart);

                                    expression.Left = new ValueExpression(field);
                                    expression.Operator = ComparisonOperator.Equal;
                                    // The right side is the Action element's raw text, compared
                                    // for equality with each entry of the action result list.
                                    expression.Right = new ValueExpression(Rule.SelectSingleNode("Action").InnerText);
                                    rules.Expressions.Add(new ExpressionLevelPair(expression));
                                }
                                else if (Rule.Attributes["type"].Value == "metadata")
                                {
                                    // Same joining rule as the standard branch: a non-empty BoolOp
                                    // adds a separate operator pair before this comparison.
                                    if (Rule.SelectSingleNode("BoolOp").InnerText != "")
                                    {
                                        LogicalOperator lo = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), Rule.SelectSingleNode("BoolOp").InnerText);
                                        rules.Expressions.Add(new ExpressionLevelPair(lo));
                                    }

                                    ComparisonExpression expression = new ComparisonExpression();
                                    K2Field boundLeft = null;
                                    // LeftField is a '~'-separated string whose second segment
                                    // names the source of the field, so it needs at least two
                                    // segments or indexing [1] throws.
                                    string[] driverControlLeft = Rule.SelectSingleNode("LeftField").InnerText.Split('~');

                                    switch (driverControlLeft[1])
                                    {
                                        case "SmartObjects":
                                            boundLeft = SetSmartObjectFieldPartValue(driverControlLeft, Rule, newProcess, newActivity, "Left");
                                            break;
                                        case "InlineFunctions":
                                            boundLeft = SetInlineFunctionFieldPartValue(Rule, newProcess, newActivity, "Left");
                                            break;
                                        case "ExpressionBuilder":
                                            {
                                                boundLeft = new K2Field();
                                                // The ExpressionBuilder case reads the left
                                                // expression from the inner XML of
                                                // LeftFieldPluginData/ContextTemplatePlugin/UserData
                                                // rather than from LeftField. It passes boundLeft in
                                                // to be filled, so the new empty K2Field must exist
                                                // before the call.
                                                this._dynamicEvents.GetResolverValueForExpression(Rule.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), this._ContextType, boundLeft, false, this._CurrentEnvironment, false);
                                                break;
                                            }
                                        default:
                                            // Any other source hands the whole LeftField string to
                                            // GetResolverValue and wraps the result in a new
                                            // K2Field.
                                            boundLeft = new K2Field(this._dynamicEvents.GetResolverValue(Rule.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), this._ContextType, this._CurrentEnvironment));
                                            break;
                                    }

                                    K2Field boundRight = null;
                                    // RightField must have a type attribute. Only "drop" resolves
                                    // it as a field, using the same '~' split and source switch as
                                    // the left side. Any other value makes its text a literal
                                    // value part.
                                    if (Rule.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                                    {
                                        string[] driverControlRight = Rule.SelectSingleNode("RightField").InnerText.Split('~');
                                        switch (driverControlRight[1])
                                        {
                                            case "SmartObjects":
                                                boundRight = SetSmartObjectFieldPartValue(driverControlRight, Rule, newProcess, newActivity, "Right");
                                                break;
                                            case "InlineFunctions":
                                                boundRight = SetInlineFunctionFieldPartValue(Rule, newProcess, newActivity, "Right");
                                                break;
                                            case "ExpressionBuilder":
                                                {
                                                    boundRight = new K2Field();
                                                    // As on the left, the right expression comes from
                                                    // RightFieldPluginData/ContextTemplatePlugin/UserData
                                                    // and is written into the empty boundRight passed
                                                    // in.
                                                    this._dynamicEvents.GetResolverValueForExpression(Rule.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), this._ContextType, boundRight, false, this._CurrentEnvironment, false);
                                                    break;
                                                }
                                            default:
                                                boundRight = new K2Field(this._dynamicEvents.GetResolverValue(Rule.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), this._ContextType, this._CurrentEnvironment));
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        boundRight = new K2Field(new ValueTypePart(Rule.SelectSingleNode("RightField").InnerText));
                                    }

                                    // Both fields are passed by ref, so GetFieldType may replace
                                    // either one. It runs before either is wrapped in a
                                    // ValueExpression, so its result is what the comparison uses.
                                    GetFieldType(ref boundRight, ref boundLeft, Rule.SelectSingleNode("LeftField").InnerText);

                                    expression.Left = new ValueExpression(boundLeft);

                                    // FieldOperator must be the exact name of a ComparisonOperator
                                    // member, or Enum.Parse throws.
                                    ComparisonOperator fieldOperator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), Rule.SelectSingleNode("FieldOperator").InnerText);
                                    expression.Operator = fieldOperator;

                                    expression.Right = new ValueExpression(boundRight);
                                    rules.Expressions.Add(new ExpressionLevelPair(expression));
                                }
                            }
                        } // foreach (XmlNode Rule in Outcome)
                        outcomeItem.Rule = rules;
                        // The rule is attached before CreateLine runs, and CreateLine also
                        // receives the Outcome XML node. Only outcomes read from XML get a line;
                        // both default-outcome branches skip this call.
                        CreateLine(outcomeItem, newActivity, activity, xmlProcess, newProcess, Outcome);

                        DefaultRule.Outcomes.Add(outcomeItem);
                    }
                    // Assigned once after the loop, so the activity's succeeding rule holds all
                    // outcomes in their XML order.
                    newActivity.SucceedingRule = (SucceedingRule)DefaultRule;
                }
                else
                {
                    // An Outcomes element with no children yields one outcome named
                    // Resources.ActionName whose rule is true when at least 1 action result equals
                    // that same name.
                    outcomeItem = new OutcomeItem();
                    outcomeItem.Name = Resources.ActionName;

                    SimpleRule rules = new SimpleRule();
                    ComparisonListExpression expression = new ComparisonListExpression();
                    expression.ListOperator = ListOperator.AtLeast;
                    expression.Count = new ValueExpression(1);

                    DataFieldPart dataFieldPart = Common.ActionResultDataFieldPart();
                    dataFieldPart.IsList = true;
                    dataFieldPart.ListOption = FieldListOption.List;
                    K2Field field = new K2Field();
                    field.IsList = true;
                    field.Parts.Add(dataFieldPart);

                    expression.Left = new ValueExpression(field);
                    expression.Operator = ComparisonOperator.Equal;
                    expression.Right = new ValueExpression(Resources.ActionName);
                    rules.Expressions.Add(new ExpressionLevelPair(expression));

                    outcomeItem.Rule = rules;

                    DefaultRule.Outcomes.Add(outcomeItem);
                    newActivity.SucceedingRule = (SucceedingRule)DefaultRule;
                }
            }
            else
            {
                // No Outcomes node at all: same single default outcome as the empty case, and as
                // there no line is created for it.
                outcomeItem = new OutcomeItem();
                outcomeItem.Name = Resources.ActionName;

                SimpleRule rules = new SimpleRule();
                ComparisonListExpression expression = new ComparisonListExpression();
                expression.ListOperator = ListOperator.AtLeast;
                expression.Count = new ValueExpression(1);

                DataFieldPart dataFieldPart = Common.ActionResultDataFieldPart();
                dataFieldPart.IsList = true;
                dataFieldPart.ListOption = FieldListOption.List;
                K2Field field = new K2Field();
                field.IsList = true;
                field.Parts.Add(dataFieldPart);

                expression.Left = new ValueExpression(field);
                expression.Operator = ComparisonOperator.Equal;
                expression.Right = new ValueExpression(Resources.ActionName);
                rules.Expressions.Add(new ExpressionLevelPair(expression));

                outcomeItem.Rule = rules;

                DefaultRule.Outcomes.Add(outcomeItem);
                newActivity.SucceedingRule = (SucceedingRule)DefaultRule;
            }
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// eventDropData[4] is split on '|'. With more than seven segments, the seventh (index 6)
        /// is returned; for example "a|b|c|d|e|f|Number|h" returns "Number". Otherwise
        /// eventDropData[0] is mapped through SOType. The array needs at least five elements.
        /// </summary>
        internal string GetSmoType(string[] eventDropData)
        {
            string[] sp = eventDropData[4].Split('|');
            if (sp.Length > 7)
                return sp[6];

            return SOType(eventDropData[0]);
        }

        /// <summary>
        /// The name is lowercased before matching, so "System.Int32" and "system.int32" both give
        /// Number. Any type not listed, including an empty string, falls back to Text.
        /// </summary>
        internal string SOType(string GetDotNetType)
        {
            string sotype = "Text";
            switch (GetDotNetType.ToLower())
            {
                case "system.string":
                    sotype = "Text";
                    break;
                case "system.int64":
                case "system.int32":
                    sotype = "Number";
                    break;
                case "system.guid":
                    sotype = "Guid";
                    break;
                case "system.decimal":
                case "system.double":
                    sotype = "Decimal";
                    break;
                case "system.datetime":
                    sotype = "DateTime";
                    break;
                case "system.timespan":
                    sotype = "Time";
                    break;
                case "system.boolean":
                    sotype = "YesNo";
                    break;
            }

            return sotype;
        }

        #endregion

        #region CreateActivityProcessLayout

        /// <summary>
        /// Leaves the layout untouched when no WebWorkflowActivityLayoutData entry has the
        /// activity's name. The name goes through XPathLiteral before it is placed in the
        /// predicate.
        /// </summary>
        private void CreateActivityProcessLayout(XmlDocument xmlProcess, XmlNode activity, Activity newActivity, ProcessView newProcView, bool Start)
        {
            string query = "Process/WebWorkflowView/ActivitiesLayoutData/WebWorkflowActivityLayoutData[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]";
            XmlNode selectedActivity = xmlProcess.SelectSingleNode(query);
            if (selectedActivity != null)
            {
                ProcessViewActivityLayoutData procLayout = newProcView.ActivityLayoutData(newActivity);
                // The start activity keeps its stored coordinates but lifts any zero coordinate to
                // 1; for example (0, 40) becomes (1, 40).
                if (Start)
                {
                    int posx = int.Parse(selectedActivity.SelectSingleNode("X").InnerText);
                    int posy = int.Parse(selectedActivity.SelectSingleNode("Y").InnerText);
                    if (posx == 0)
                        posx = 1;
                    if (posy == 0)
                        posy = 1;
                    procLayout.Location = new Point(posx, posy);
                }
                else
                {
                    // Other activities are shifted right by level times _layoutOffset, so X 100 at
                    // level 2 becomes 100 + 2 × _layoutOffset. Y is used unchanged. The activity
                    // node needs a level attribute that parses as an int.
                    procLayout.Location = new Point(int.Parse(selectedActivity.SelectSingleNode("X").InnerText) + (int.Parse(activity.Attributes["level"].Value) * _layoutOffset), int.Parse(selectedActivity.SelectSingleNode("Y").InnerText));
                }

                procLayout.IsMinimized = false;
                procLayout.IsActionStripOpen = false;
                procLayout.IsActivityStripOpen = false;

                // Only the first event's layout is unlocked, and only when the activity has at
                // least one event, so that indexing Events[0] is valid.
                if (newActivity.Events.Count > 0)
                {
                    procLayout.EventLayoutData(newActivity.Events[0]).Locked = false;
                }

                // The "B" format puts the GUID in braces, for example
                // {00000000-0000-0000-0000-000000000000}.
                procLayout.Name = newActivity.Guid.ToString("B");
            }
        }

        #endregion

        #region CreateActivityWebViewLayout
        
        /// <summary>
        /// Uses the same layout lookup as the process view, but stores X and Y as they are, with no
        /// level offset and no zero adjustment. It also reads the activity's own element for the
        /// display name, level, custom icon and event type.
        /// </summary>
        private void CreateActivityWebViewLayout(XmlDocument xmlProcess, XmlNode activity, Activity newActivity, WebView newWebView)
        {
            string query = "Process/WebWorkflowView/ActivitiesLayoutData/WebWorkflowActivityLayoutData[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]";
            string queryCustomIcon = "/Process/Activities/Activity[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]/Event/EventPageDetails/DropImage";
            string queryEventDisplay = "/Process/Activities/Activity[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]";

            XmlNode selectedActivity = xmlProcess.SelectSingleNode(query);

            if (selectedActivity != null)
            {
                WebViewActivityLayoutData wvLayoutData = newWebView.ActivityLayoutData(newActivity);
                wvLayoutData.Location = new Point(int.Parse(selectedActivity.SelectSingleNode("X").InnerText), int.Parse(selectedActivity.SelectSingleNode("Y").InnerText));

                XmlNode ActivityNode = xmlProcess.SelectSingleNode(queryEventDisplay);
                XmlNode CustomImageNode = xmlProcess.SelectSingleNode(queryCustomIcon);
                // A DropImage under the activity's Event/EventPageDetails takes priority and marks
                // the template ServerSide. Otherwise the layout's Icon text is used, or an empty
                // string when there is none, and the template is ClientSide.
                if (CustomImageNode != null)
                {
                    wvLayoutData.Icon = CustomImageNode.InnerText;
                    wvLayoutData.TemplateType = "ServerSide";

                }
                else
                {
                    if (selectedActivity.SelectSingleNode("Icon") != null)
                    {
                        wvLayoutData.Icon = selectedActivity.SelectSingleNode("Icon").InnerText;
                    }
                    else
                    {
                        wvLayoutData.Icon = "";
                    }
                    wvLayoutData.TemplateType = "ClientSide";
                }

                if (newActivity.Events.Count > 0)
                {
                    wvLayoutData.EventLayoutData(newActivity.Events[0]).Locked = false;
                }
                wvLayoutData.Guid = newActivity.Guid;
                wvLayoutData.Name = newActivity.Name;
                // ActivityNode is dereferenced here, so the Activities/Activity element with this
                // name must exist and carry displayname and level attributes.
                wvLayoutData.DisplayName = ActivityNode.Attributes["displayname"].Value;
                // Level "0" marks the start activity. It is drawn 53 by 53, while all other
                // activities are 68 wide and 53 high.
                if (ActivityNode.Attributes["level"].Value == "0")
                {
                    wvLayoutData.IsStart = true;
                    wvLayoutData.Width = 53;
                    wvLayoutData.Height = 53;
                }
                else
                {
                    wvLayoutData.IsStart = false;
                    wvLayoutData.Width = 68;
                    wvLayoutData.Height = 53;
                }

                string queryEventWizard = "/Process/Activities/Activity[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]/Event/EventWizard/EventObject";

                // EventType is set only when an Event/EventWizard/EventObject element exists;
                // otherwise it keeps whatever value ActivityLayoutData returned.
                if (xmlProcess.SelectSingleNode(queryEventWizard) != null)
                {
                    wvLayoutData.EventType = xmlProcess.SelectSingleNode(queryEventWizard).InnerText;
                }
            }
        }
        #endregion
    }
}
#endregion
