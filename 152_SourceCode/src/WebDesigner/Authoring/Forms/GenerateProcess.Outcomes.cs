/*
 * Turns one activity of an XML process definition into workflow design objects: its outcome rules
 * and its layout in the process view and the web view. CreateOutcomes reads the activity's
 * Outcomes element. It builds a SimpleRule for each outcome from that outcome's rule child nodes,
 * passes each finished outcome to CreateLine, and collects all of them into one succeeding rule on
 * the activity. When there are no outcomes it falls back to a single default outcome named
 * Resources.ActionName. GetSmoType and SOType map drop data or a .NET type name to a type label.
 * The two layout methods find the activity's WebWorkflowActivityLayoutData by name and copy
 * position, icon, size and flags from it.
 */
using System;
using System.Xml;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.Rules;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Data;
using SourceCode.Workflow.Design.Designer;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.ActivityLayoutData;
using SourceCode.WebDesigner.DynamicEvents;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.Data.Context;
using SourceCode.Workflow.Functions.Design;

using SourceCode.Workflow.Management;
using SourceCode.Forms.Management;
using System.Drawing;
using SourceCode.WebDesigner.Framework.Forms.Dependencies;
using SourceCode.WebDesigner.UtilsForms;
using SourceCode.Workflow.Design.Security;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.Filters.Data;
using SourceCode.WebDesigner.Authoring.Forms;

namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        /// <summary>
        /// Handles three cases: an Outcomes element with children, an empty Outcomes element, and
        /// no Outcomes element. Every path ends with newActivity.SucceedingRule set to spRule,
        /// unless parsing throws first. Many child nodes and attributes are read without null
        /// checks, so a missing node raises NullReferenceException. Enum.Parse throws
        /// ArgumentException on names that are not enum members.
        /// </summary>
        private void CreateOutcomes(Activity newActivity, XmlNode activity, XmlDocument xmlProcess, Process newProcess)
        {
            // A single succeeding rule gathers every outcome of the activity and is assigned to
            // the activity once they are all built.
            DefaultOutcomeSucceedingRule spRule = new DefaultOutcomeSucceedingRule();
            string outcomePath = "Outcomes";
            Workflow.Design.Outcome.Base.OutcomeItem item = null;
            XmlNode outcomeElement = activity.SelectSingleNode(outcomePath);

            if (outcomeElement != null)
            {
                #region Outcomes Exist
                if (outcomeElement.ChildNodes.Count > 0)
                {
                    // Each child of Outcomes becomes one OutcomeItem. A "name" attribute is
                    // required on each child, or the next line throws.
                    foreach (XmlNode outcome in outcomeElement)
                    {
                        item = new Workflow.Design.Outcome.Base.OutcomeItem();
                        item.Name = outcome.Attributes["name"].Value;
                        SimpleRule rule = new SimpleRule();

                        #region Outcome Description
                        // Child nodes other than Description are rule fragments, appended to the
                        // same SimpleRule in document order.
                        foreach (XmlNode fieldRule in outcome)
                        {
                            #region This Is NOT Outcome Description
                            if (fieldRule.Name != "Description")
                            {

                                // A fragment with no type attribute counts as standard. A type
                                // other than "standard" or "metadata" adds nothing to the rule.
                                if (fieldRule.Attributes["type"] == null || fieldRule.Attributes["type"].Value == "standard")
                                {
                                    #region Standard Outcome Expression
                                    ComparisonListExpression expr = new ComparisonListExpression();

                                    #region Logical Operator AND || OR
                                    // A non-empty BoolOp adds its logical operator ahead of this
                                    // fragment's comparison. Fragments therefore join as
                                    // expression, operator, expression in document order. The
                                    // BoolOp node itself must exist.
                                    if (fieldRule.SelectSingleNode("BoolOp").InnerText != "")
                                    {
                                        LogicalOperator logicOP = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), fieldRule.SelectSingleNode("BoolOp").InnerText);
                                        rule.Expressions.Add(new ExpressionLevelPair(logicOP));
                                    }
                                    #endregion

                                    #region Outcome Condition (Action equals "Approved")
                                    ListOperator lo = (ListOperator)Enum.Parse(typeof(ListOperator), fieldRule.SelectSingleNode("LogicalFunc").InnerText);
                                    // For any list operator except All, LogicalData gives the
                                    // count, and a count of 0 replaces the operator with Empty.
                                    // For example, AtLeast with "2" gives AtLeast 2, while AtLeast
                                    // with "0" gives Empty with Count 0. For All, the count is
                                    // fixed at 0 and LogicalData is not read. Int32.Parse throws
                                    // FormatException on text that is not a number.
                                    if ((ListOperator)Enum.Parse(typeof(ListOperator), fieldRule.SelectSingleNode("LogicalFunc").InnerText) != ListOperator.All)
                                    {
                                        expr.Count = new ValueExpression(Int32.Parse(fieldRule.SelectSingleNode("LogicalData").InnerText));
                                        if (Int32.Parse(fieldRule.SelectSingleNode("LogicalData").InnerText) == 0)
                                        {
                                            expr.ListOperator = ListOperator.Empty;
                                        }
                                        else
                                        {
                                            expr.ListOperator = lo;
                                        }
                                    }
                                    else
                                    {
                                        expr.Count = new ValueExpression(0);
                                        expr.ListOperator = lo;
                                    }

                                    // The left side is the activity's action results, flagged as a
                                    // list and compared by value. With Right set to the Action
                                    // text, the expression tests how many action results equal
                                    // that action against the count and list operator above.
                                    DataFieldPart actionsDfp = Workflow.Design.Outcome.Common.ActionResultDataFieldPart();
                                    actionsDfp.IsList = true;
                                    actionsDfp.ListOption = FieldListOption.Value;
                                    K2Field actionsKF = new K2Field();
                                    actionsKF.IsList = true;
                                    actionsKF.Parts.Add(actionsDfp);
                                    expr.Left = new ValueExpression(actionsKF);

                                    expr.Operator = ComparisonOperator.Equal;
                                    expr.Right = new ValueExpression(fieldRule.SelectSingleNode("Action").InnerText);

                                    rule.Expressions.Add(new ExpressionLevelPair(expr));
                                    #endregion
                                    #endregion Standard Outcome Expression
                                }

                                else if (fieldRule.Attributes["type"].Value == "metadata")
                                {

                                    #region Metadata Outcome Expression
                                    // A metadata fragment compares two resolved fields with the
                                    // operator named in FieldOperator, instead of testing the
                                    // action-result list.
                                    ComparisonExpression expr;

                                    #region Logical Operator AND || OR
                                    if (fieldRule.SelectSingleNode("BoolOp").InnerText != "")
                                    {
                                        LogicalOperator logicOP = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), fieldRule.SelectSingleNode("BoolOp").InnerText);
                                        rule.Expressions.Add(new ExpressionLevelPair(logicOP));
                                    }
                                    #endregion

                                    expr = new ComparisonExpression();
                                    #region Left Field candidate
                                    K2Field leftField = null;
                                    // LeftField text is split on '~', and its second segment picks
                                    // the source of the field. The text needs at least one '~', or
                                    // dropData[1] throws IndexOutOfRangeException.
                                    string[] dropData = fieldRule.SelectSingleNode("LeftField").InnerText.Split('~');
                                    switch (dropData[1])
                                    {
                                        case "SmartObjects":
                                            // The whole split array and the side label "Left" go
                                            // to the helper, which returns the finished field.
                                            leftField = SetSmartObjectFieldPartValue(dropData, fieldRule, newProcess, newActivity, "Left");
                                            break;
                                        case "InlineFunctions":
                                            leftField = SetInlineFunctionFieldPartValue(fieldRule, newProcess, newActivity, "Left");
                                            break;
                                        case "ExpressionBuilder":
                                            leftField = new K2Field();
                                            // For ExpressionBuilder, the inner XML of the plugin's
                                            // UserData node is passed to the resolver along with
                                            // the new leftField, which the resolver fills in
                                            // place. No return value is used.
                                            _dynamicEvents.GetResolverValueForExpression(fieldRule.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, leftField, false, _CurrentEnvironment, false);
                                            break;
                                        default:
                                            // Any other source resolves the full unsplit LeftField
                                            // text and wraps the result in a new K2Field.
                                            leftField = new K2Field(_dynamicEvents.GetResolverValue(fieldRule.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                            break;
                                    }
                                    #endregion
                                    #region Right Field candidate
                                    K2Field rightField = null;
                                    // The RightField node must carry a type attribute. Only "drop"
                                    // goes through the same source dispatch as the left side.
                                    if (fieldRule.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                                    {
                                        dropData = fieldRule.SelectSingleNode("RightField").InnerText.Split('~');
                                        switch (dropData[1])
                                        {
                                            case "SmartObjects":
                                                rightField = SetSmartObjectFieldPartValue(dropData, fieldRule, newProcess, newActivity, "Right");
                                                break;
                                            case "InlineFunctions":
                                                rightField = SetInlineFunctionFieldPartValue(fieldRule, newProcess, newActivity, "Right");
                                                break;
                                            case "ExpressionBuilder":
                                                rightField = new K2Field();
                                                _dynamicEvents.GetResolverValueForExpression(fieldRule.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment, false);
                                                break;
                                            default:
                                                rightField = new K2Field(_dynamicEvents.GetResolverValue(fieldRule.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // Any other RightField type turns the raw text into a
                                        // literal value part.
                                        rightField = new K2Field(new ValueTypePart(fieldRule.SelectSingleNode("RightField").InnerText));
                                    }
                                    #endregion
                                    // Both fields are passed by reference with the raw LeftField
                                    // text, so GetFieldType may replace either one. The expression
                                    // sides are therefore set only after this call.
                                    GetFieldType(ref rightField, ref leftField, fieldRule.SelectSingleNode("LeftField").InnerText);
                                    expr.Left = new ValueExpression(leftField);
                                    ComparisonOperator op = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), fieldRule.SelectSingleNode("FieldOperator").InnerText);
                                    expr.Operator = op;
                                    expr.Right = new ValueExpression(rightField);
                                    rule.Expressions.Add(new ExpressionLevelPair(expr));

                                    #endregion Metadata Outcome Expression
                                }
                            }
                            #endregion This Is NOT Outcome Description
                        }
                        #endregion Outcome Description
                        // The rule is attached before CreateLine runs, so CreateLine gets the
                        // complete item together with its source XML node. The item joins spRule
                        // afterwards.
                        item.Rule = rule;
                        CreateLine(item, newActivity, activity, xmlProcess, newProcess, outcome);
                        spRule.Outcomes.Add(item);
                    }
                    // Assigned only after every outcome is processed. If any parse in the loop
                    // throws, the activity's succeeding rule is left as it was.
                    newActivity.SucceedingRule = spRule;
                }
                #endregion
                #region N/A Outcome
                else
                {
                    // An empty Outcomes element gets one default outcome. It passes when at least
                    // 1 action result equals Resources.ActionName. Unlike the explicit branch,
                    // CreateLine is not called here.
                    item = new Workflow.Design.Outcome.Base.OutcomeItem() { Name = Resources.ActionName };
                    {

                        SimpleRule rule = new SimpleRule();
                        {
                            // AtLeast with Count 1 sets the default threshold: a single matching
                            // action result is enough.
                            ComparisonListExpression expr = new ComparisonListExpression() { ListOperator = ListOperator.AtLeast, Count = new ValueExpression(1) };
                            {
                                DataFieldPart actionsDfp = Workflow.Design.Outcome.Common.ActionResultDataFieldPart();
                                actionsDfp.IsList = true;
                                actionsDfp.ListOption = FieldListOption.Value;
                                {
                                    K2Field actionsKF = new K2Field();
                                    actionsKF.IsList = true;
                                    actionsKF.Parts.Add(actionsDfp);
                                    expr.Left = new ValueExpression(actionsKF);
                                    expr.Operator = ComparisonOperator.Equal;
                                    expr.Right = new ValueExpression(Resources.ActionName);
                                    rule.Expressions.Add(new ExpressionLevelPair(expr));
                                    item.Rule = rule;
                                    spRule.Outcomes.Add(item);
                                    newActivity.SucceedingRule = spRule;
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                // With no Outcomes element at all, the same default outcome as the empty case is
                // built: at least 1 action result equal to Resources.ActionName. CreateLine is not
                // called.
                item = new Workflow.Design.Outcome.Base.OutcomeItem() { Name = Resources.ActionName };
                {
                    SimpleRule rule = new SimpleRule();
                    {
                        ComparisonListExpression expr = new ComparisonListExpression() { ListOperator = ListOperator.AtLeast, Count = new ValueExpression(1) };
                        {
                            DataFieldPart actionsDfp = Workflow.Design.Outcome.Common.ActionResultDataFieldPart();
                            actionsDfp.IsList = true;
                            actionsDfp.ListOption = FieldListOption.Value;
                            {
                                K2Field actionsKF = new K2Field();
                                actionsKF.IsList = true;
                                actionsKF.Parts.Add(actionsDfp);
                                expr.Left = new ValueExpression(actionsKF);
                                expr.Operator = ComparisonOperator.Equal;
                                expr.Right = new ValueExpression(Resources.ActionName);
                                rule.Expressions.Add(new ExpressionLevelPair(expr));
                                item.Rule = rule;
                                spRule.Outcomes.Add(item);
                                newActivity.SucceedingRule = spRule;
                            }
                        }
                    }
                }
            }

        }



        #region Private Methods
        /// <summary>
        /// Needs at least five segments in eventDropData. The fifth is split on '|'. With more than
        /// seven parts, the seventh part (index 6) is returned as-is. For example, eight parts
        /// return attType[6]. Otherwise the first segment is mapped as a .NET type name through
        /// SOType.
        /// </summary>
        internal string GetSmoType(string[] eventDropData)
        {
            string[] attType      = eventDropData[4].Split('|');
            if(attType.Length > 7)
                return attType[6];
            else
                return SOType(eventDropData[0]);
        }

        /// <summary>
        /// Compares the type name case-insensitively by lowering it first. For example,
        /// "System.Int32" gives "Number" and "System.Double" gives "Decimal". Any unlisted name,
        /// such as "System.Single", falls back to "Text". A null argument throws on ToLower.
        /// </summary>
        internal string SOType(string GetDotNetType)
        {
            string result = "Text";
            switch (GetDotNetType.ToLower())
            {
                case "system.string":
                    result = "Text";
                    break;
                case "system.int64":
                case "system.int32":
                    result = "Number";
                    break;
                case "system.guid":
                    result = "Guid";
                    break;
                case "system.decimal":
                case "system.double":
                    result = "Decimal";
                    break;
                case "system.datetime":
                    result = "DateTime";
                    break;
                case "system.timespan":
                    result = "Time";
                    break;
                case "system.boolean":
                    result = "YesNo";
                    break;
            }
            return result;
        }


        /// <summary>
        /// Sets process-view layout only when layout data with the activity's name exists.
        /// Otherwise the method does nothing. The path is relative to the document, so it matches
        /// when the root element is Process.
        /// </summary>
        private void CreateActivityProcessLayout(XmlDocument xmlProcess, XmlNode activity, Activity newActivity, ProcessView newProcView, Boolean Start)
        {
            // The activity name goes through XPathLiteral before it is placed in the name
            // predicate.
            string activityLayoutDataPath = "Process/WebWorkflowView/ActivitiesLayoutData/WebWorkflowActivityLayoutData[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]";
            XmlNode activityLayoutDataElement = xmlProcess.SelectSingleNode(activityLayoutDataPath);
            if (activityLayoutDataElement != null)
            {
                ProcessViewActivityLayoutData layoutDataItem = newProcView.ActivityLayoutData(newActivity);
                // The start activity keeps its stored coordinates, except that a 0 in either axis
                // becomes 1. For example, (0, 40) becomes (1, 40).
                if (Start)
                {
                    int activityLayoutDataX = Int32.Parse(activityLayoutDataElement.SelectSingleNode("X").InnerText);
                    int activityLayoutDataY = Int32.Parse(activityLayoutDataElement.SelectSingleNode("Y").InnerText);
                    if (activityLayoutDataX == 0)
                        activityLayoutDataX = 1;
                    if (activityLayoutDataY == 0)
                        activityLayoutDataY = 1;
                    layoutDataItem.Location = new Point(activityLayoutDataX, activityLayoutDataY);
                }
                else
                    layoutDataItem.Location = new Point(Int32.Parse(activityLayoutDataElement.SelectSingleNode("X").InnerText) + (Int32.Parse(activity.Attributes["level"].Value) * _layoutOffset), Int32.Parse(activityLayoutDataElement.SelectSingleNode("Y").InnerText));

                layoutDataItem.IsMinimized = false;
                layoutDataItem.IsActionStripOpen = false;
                layoutDataItem.IsActivityStripOpen = false;
                // Only the first event's layout entry is unlocked. Activities without events skip
                // this step.
                if (newActivity.Events.Count > 0)
                    layoutDataItem.EventLayoutData(newActivity.Events[0]).Locked = false;
                // The layout entry is named by the activity GUID in "B" format, which is wrapped
                // in braces.
                layoutDataItem.Name = newActivity.Guid.ToString("B");
            }
        }

        /// <summary>
        /// Fills web-view layout from the same named layout data. Unlike the process view, the
        /// position is copied with no level offset or zero adjustment. Nothing is set when the
        /// layout data is absent.
        /// </summary>
        private void CreateActivityWebViewLayout(XmlDocument xmlProcess, XmlNode activity, Activity newActivity, WebView newWebView)
        {
            string activityLayoutDataPath = "Process/WebWorkflowView/ActivitiesLayoutData/WebWorkflowActivityLayoutData[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]";
            // An absolute path to the activity element. It is used for the display name, the
            // level, the drop image and the event type lookups.
            string activityPath = "/Process/Activities/Activity[@name=" + XPathLiteral(activity.Attributes["name"].Value) + "]";
            string imagePath = activityPath + "/Event/EventPageDetails/DropImage";
            XmlNode activityLayoutData = xmlProcess.SelectSingleNode(activityLayoutDataPath);
            if (activityLayoutData != null)
            {
                WebViewActivityLayoutData layoutDataItem = newWebView.ActivityLayoutData(newActivity);
                layoutDataItem.Location = new Point(Int32.Parse(activityLayoutData.SelectSingleNode("X").InnerText), Int32.Parse(activityLayoutData.SelectSingleNode("Y").InnerText));

                XmlNode user = xmlProcess.SelectSingleNode(activityPath);
                XmlNode dropImage = xmlProcess.SelectSingleNode(imagePath);
                // A DropImage under the event page details supplies the icon and marks the
                // template ServerSide. Otherwise the layout's optional Icon child is used, or an
                // empty string, and the template is ClientSide.
                if (dropImage != null)
                {
                    layoutDataItem.Icon = dropImage.InnerText;
                    layoutDataItem.TemplateType = "ServerSide";
                }
                else
                {
                    layoutDataItem.Icon = activityLayoutData.SelectSingleNode("Icon") != null ? (string)activityLayoutData.SelectSingleNode("Icon").InnerText : "";
                    layoutDataItem.TemplateType = "ClientSide";
                }

                if (newActivity.Events.Count > 0)
                    layoutDataItem.EventLayoutData(newActivity.Events[0]).Locked = false;
                layoutDataItem.Guid = newActivity.Guid;
                layoutDataItem.Name = newActivity.Name;
                // The activity element must have displayname and level attributes, or these reads
                // throw NullReferenceException.
                layoutDataItem.DisplayName = user.Attributes["displayname"].Value;
                // Level is compared as the text "0", so only that exact value marks the start
                // activity. The start activity is sized 53×53, and every other activity 68×53.
                if (user.Attributes["level"].Value == "0")
                {
                    layoutDataItem.IsStart = true;
                    layoutDataItem.Width = 53;
                    layoutDataItem.Height = 53;
                }
                else
                {
                    layoutDataItem.IsStart = false;
                    layoutDataItem.Width = 68;
                    layoutDataItem.Height = 53;
                }

                // EventType is set only when an EventObject node exists under the event wizard.
                // Otherwise it keeps its existing value.
                string EventTypePath = activityPath + "/Event/EventWizard/EventObject";
                if (xmlProcess.SelectSingleNode(EventTypePath) != null)
                    layoutDataItem.EventType = xmlProcess.SelectSingleNode(EventTypePath).InnerText;
            }
        }

        #endregion

    }



}
