#pragma warning disable 1591

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
    using System.Xml;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.Outcome;
    using SourceCode.Workflow.Design.Outcome.Base;
    using SourceCode.Workflow.Design.SimpleRules;
    using SourceCode.Workflow.Design.VBFunctions;
    using SourceCode.Workflow.Design.InfoPath.SucceedingRule;

    /// <summary>
    /// Summary description for GenerateProcess.
    /// </summary>
    public partial class GenerateProcess
    {
        /// <summary>
        /// Creates the IP outcomes.
        /// </summary>
        /// <param name="newActivity">The new activity.</param>
        /// <param name="activity">The activity.</param>
        /// <param name="xmlProcess">The XML process.</param>
        /// <param name="newProcess">The new process.</param>
        private void CreateIPOutcomes(Activity newActivity, XmlNode activity, XmlDocument xmlProcess, Process newProcess)
        {
            // One succeeding rule collects the outcomes; on each of the three paths below it is
            // attached to newActivity only after it has been filled.
            var infoPathSucceedingRule = new InfoPathSucceedingRule();
            var xNodeOutcomes = "Outcomes";
            OutcomeItem outcome = null;

            // The Outcomes child picks the path: present with children gives one outcome per
            // child, while present but empty or absent gives the single default outcome.
            if (activity.SelectSingleNode(xNodeOutcomes) != null)
            {
                var outcomeNodes = activity.SelectSingleNode(xNodeOutcomes);
                if (outcomeNodes.ChildNodes.Count > 0)
                {
                    #region Multiple Outcomes

                    // Each child of Outcomes becomes its own OutcomeItem, so every child must
                    // carry a name attribute; a missing one makes the indexer return null and the
                    // Value access throws.
                    foreach (XmlNode outcomeNode in outcomeNodes)
                    {
                        outcome = new OutcomeItem();
                        outcome.Name = outcomeNode.Attributes["name"].Value;
                        // A fresh SimpleRule per outcome; every rule element of this outcome
                        // appends to its Expressions list in document order, so operators and
                        // comparisons interleave as written.
                        var simpleRule = new SimpleRule();

                        #region Build outcome rules xml

                        foreach (XmlNode ruleManager in outcomeNode)
                        {
                            // Description children hold no rule and are skipped; every other child
                            // is read as a rule element.
                            if (ruleManager.Name == "Description") continue;
                            #region standard

                            // A rule with no type attribute counts as standard; a type other than
                            // standard or metadata matches neither branch and adds nothing to the
                            // rule.
                            if (ruleManager.Attributes["type"] is null || (ruleManager.Attributes["type"].Value is var _type && _type == "standard"))
                            {
                                #region first part of a rule - dot or task data field
                                //This is the first part of a rule: 
                                //this is always a task-data field that is set to a LIST field option.

                                var countListexpr = new ComparisonListExpression();

                                // A non-empty BoolOp joins this rule to the one before it, so the
                                // operator is added ahead of the comparison; an empty BoolOp adds
                                // no operator. Enum.Parse is case-sensitive here and throws on
                                // text that names no LogicalOperator member.
                                if (ruleManager.SelectSingleNode("BoolOp").InnerText != "")
                                {
                                    var loglevel =
                                        (LogicalOperator)
                                            System.Enum.Parse(typeof(LogicalOperator),
                                                ruleManager.SelectSingleNode("BoolOp").InnerText);
                                    simpleRule.Expressions.Add(new ExpressionLevelPair(loglevel));
                                }

                                // LogicalFunc must name a ListOperator member, otherwise
                                // Enum.Parse throws.
                                var listOperator = (ListOperator)
                                                   System.Enum.Parse(typeof(ListOperator),
                                                       ruleManager.SelectSingleNode("LogicalFunc").InnerText);

                                countListexpr.ListOperator = listOperator;

                                // With IsEmpty, LogicalData is not read and the count is fixed at
                                // 0; any other operator needs LogicalData to hold an integer, e.g.
                                // LogicalFunc Count with LogicalData 2 sets Count to 2, and
                                // non-numeric text makes int.Parse throw.
                                if (
                                    (ListOperator)
                                        System.Enum.Parse(typeof(ListOperator),
                                            ruleManager.SelectSingleNode("LogicalFunc").InnerText) !=
                                    ListOperator.IsEmpty)
                                {
                                    countListexpr.Count =
                                        new ValueExpression(int.Parse(ruleManager.SelectSingleNode("LogicalData").InnerText));
                                }
                                else
                                    countListexpr.Count = new ValueExpression(0);


                                // The left side is a list field over the action result data field
                                // with every list entry targeted, so the comparison ranges over
                                // all entries of that list.
                                var dataFieldPart = Common.ActionResultDataFieldPart();
                                dataFieldPart.IsList = true;
                                dataFieldPart.ListOption = FieldListOption.All;

                                var actionField = new K2Field();
                                actionField.IsList = true;
                                actionField.Parts.Add(dataFieldPart);


                                countListexpr.Left = new ValueExpression(actionField);
                                countListexpr.Operator = ComparisonOperator.Equal;
                                // The right side is the literal Action text, e.g. an Action of
                                // Approve compares the list entries with Approve under Equal.
                                countListexpr.Right = new ValueExpression(ruleManager.SelectSingleNode("Action").InnerText);

                                simpleRule.Expressions.Add(new ExpressionLevelPair(countListexpr));

                                #endregion

                            }
                            #endregion

                            #region metadata

                            else if (ruleManager.Attributes["type"].Value == "metadata")
                            {
                                #region first part of a rule - dot or task data field

                                // As in the standard branch, a non-empty BoolOp is added before
                                // this comparison to link it with the previous one.
                                if (ruleManager.SelectSingleNode("BoolOp").InnerText != "")
                                {
                                    var loglevel =
                                        (LogicalOperator)
                                            System.Enum.Parse(typeof(LogicalOperator),
                                                ruleManager.SelectSingleNode("BoolOp").InnerText);
                                    simpleRule.Expressions.Add(new ExpressionLevelPair(loglevel));
                                }



                                var exp = new ComparisonExpression();

                                K2Field leftField = null;
                                // LeftField is a tilde-separated path whose second segment chooses
                                // how it is resolved, e.g. a~SmartObjects~b gives SmartObjects;
                                // text with no tilde has no second segment and indexing it throws.
                                var splitLeft =
                                    ruleManager.SelectSingleNode("LeftField").InnerText.Split(new[] { '~' });

                                switch (splitLeft[1])
                                {
                                    case "SmartObjects":
                                        leftField = SetSmartObjectFieldPartValue(splitLeft, ruleManager, newProcess,
                                                                              newActivity, "Left");
                                        break;
                                    case "InlineFunctions":
                                        leftField = SetInlineFunctionFieldPartValue(
                                            ruleManager, newProcess, newActivity, "Left");
                                        break;
                                    case "ExpressionBuilder":
                                        leftField = new K2Field();
                                        // ExpressionBuilder operands are read from the plugin's
                                        // UserData XML rather than the LeftField text; the empty
                                        // leftField is passed in for the helper to populate and
                                        // the call's return value is not used.
                                        _dynamicEvents.GetResolverValueForExpression(ruleManager.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, leftField, false, _CurrentEnvironment, false);
                                        break;
                                    default:
                                        // Any other source resolves the whole LeftField text
                                        // through the shared resolver and wraps the result in a
                                        // new K2Field.
                                        leftField = new K2Field(_dynamicEvents.GetResolverValue(ruleManager.SelectSingleNode("LeftField").InnerText,
                                                                         newProcess, newActivity, SmartObjectServer.Clone<K2Field>(),
                                                                         _ContextType, _CurrentEnvironment));
                                        break;
                                }

                                K2Field rightField = null;

                                // RightField must carry a type attribute; only the value drop is
                                // resolved like the left operand, and any other value takes the
                                // text literally.
                                if (ruleManager.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                                {
                                    var splitRight =
                                        ruleManager.SelectSingleNode("RightField").InnerText.Split(new[] { '~' });

                                    switch (splitRight[1])
                                    {
                                        case "SmartObjects":
                                            rightField = SetSmartObjectFieldPartValue(splitRight, ruleManager, newProcess,
                                                                              newActivity, "Right");
                                            break;
                                        case "InlineFunctions":
                                            rightField = SetInlineFunctionFieldPartValue(
                                                ruleManager, newProcess, newActivity, "Right");
                                            break;
                                        case "ExpressionBuilder":
                                            rightField = new K2Field();
                                            _dynamicEvents.GetResolverValueForExpression(ruleManager.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment, false);
                                            break;
                                        default:
                                            rightField =
                                                new K2Field(_dynamicEvents.GetResolverValue(
                                                                ruleManager.SelectSingleNode("RightField").InnerText,
                                                                newProcess, newActivity, SmartObjectServer.Clone<K2Field>(),
                                                                _ContextType, _CurrentEnvironment));
                                            break;
                                    }
                                }
                                else
                                {
                                    // A typed right operand becomes a constant, e.g. the text 10
                                    // becomes a value part holding 10 as written.
                                    rightField =
                                        new K2Field(new ValueTypePart(ruleManager.SelectSingleNode("RightField").InnerText));
                                }

                                // Both fields go by ref so GetFieldType can replace either one,
                                // given the raw LeftField text; this call must stay after both are
                                // resolved and before they are wrapped into exp.
                                GetFieldType(ref rightField, ref leftField, ruleManager.SelectSingleNode("LeftField").InnerText);

                                exp.Left = new ValueExpression(leftField);

                                // FieldOperator must name a ComparisonOperator member, otherwise
                                // Enum.Parse throws.
                                var op = (ComparisonOperator)
                                         System.Enum.Parse(typeof(ComparisonOperator),
                                             ruleManager.SelectSingleNode("FieldOperator").InnerText);
                                exp.Operator = op;
                                exp.Right = new ValueExpression(rightField);


                                simpleRule.Expressions.Add(new ExpressionLevelPair(exp));

                                #endregion
                            }
                            #endregion
                        }

                        #endregion

                        //Build outcome lines
                        outcome.Rule = simpleRule;
                        // The outcome goes to CreateLine with its rule already attached, together
                        // with its source node; only this path calls CreateLine, so the default
                        // outcomes below get no lines from this method.
                        CreateLine(outcome, newActivity, activity, xmlProcess, newProcess, outcomeNode);
                        infoPathSucceedingRule.Outcomes.Add(outcome);
                    }
                    // Assigned once after the loop, so the activity receives the rule with all
                    // outcomes in document order.
                    newActivity.SucceedingRule = infoPathSucceedingRule;

                    #endregion Multiple Outcomes
                }
                else
                {
                    #region No Outcome Item

                    // An Outcomes element with no children falls back to one outcome named by
                    // Resources.ActionName.
                    outcome = new OutcomeItem();
                    outcome.Name = Resources.ActionName;

                    // can be multiple levels of rules
                    var simpleRule = new SimpleRule();

                    // create expression
                    var countListexpr = new ComparisonListExpression();
                    // Count with a count of 1 against the ActionName literal forms the default
                    // test, built like a standard rule's list expression but with fixed values
                    // instead of values from XML.
                    countListexpr.ListOperator = ListOperator.Count;
                    countListexpr.Count = new ValueExpression(1);

                    // specify action result as targeted option = datafieldpart
                    var dataFieldPart = Common.ActionResultDataFieldPart();
                    dataFieldPart.IsList = true;
                    dataFieldPart.ListOption = FieldListOption.All;

                    var actionField = new K2Field();
                    actionField.IsList = true;
                    actionField.Parts.Add(dataFieldPart);


                    countListexpr.Left = new ValueExpression(actionField);
                    countListexpr.Operator = ComparisonOperator.Equal;
                    countListexpr.Right = new ValueExpression(Resources.ActionName);

                    // add level 0 expression
                    simpleRule.Expressions.Add(new ExpressionLevelPair(countListexpr));
                    outcome.Rule = simpleRule;
                    infoPathSucceedingRule.Outcomes.Add(outcome);
                    newActivity.SucceedingRule = infoPathSucceedingRule;

                    #endregion //No outcome item
                }
            }
            else
            {
                #region No Outcome Node

                // Without an Outcomes element the same default outcome as the empty case is built,
                // so a change to one default must be made in the other as well.
                outcome = new OutcomeItem();
                outcome.Name = Resources.ActionName;

                // can be multiple levels of rules
                var simpleRule = new SimpleRule();

                // create expression
                var countListexpr = new ComparisonListExpression();
                countListexpr.ListOperator = ListOperator.Count;
                countListexpr.Count = new ValueExpression(1);

                // specify action result as targeted option = datafieldpart
                var dataFieldPart = Common.ActionResultDataFieldPart();
                dataFieldPart.IsList = true;
                dataFieldPart.ListOption = FieldListOption.All;

                var actionField = new K2Field();
                actionField.IsList = true;
                actionField.Parts.Add(dataFieldPart);


                countListexpr.Left = new ValueExpression(actionField);
                countListexpr.Operator = ComparisonOperator.Equal;
                countListexpr.Right = new ValueExpression(Resources.ActionName);

                // add level 0 expression
                simpleRule.Expressions.Add(new ExpressionLevelPair(countListexpr));
                outcome.Rule = simpleRule;
                infoPathSucceedingRule.Outcomes.Add(outcome);
                newActivity.SucceedingRule = infoPathSucceedingRule;

                #endregion // No outcome node
            }
        }
    }

}

#pragma warning restore 1591
