/*
 * Turns an XML description of a workflow activity into design objects: notification settings on an
 * event item, the event's actions, and outcome rules, each with a matching line. CreateOutcomes
 * reads each Outcome node and builds a SimpleRule from its rule children. It then calls
 * CreateLine, which parses the same node again into a SimpleLineRule and adds a line to the
 * process. For each rule operand, the second '~'-separated segment of the field text picks the
 * builder: SetSmartObjectFieldPartValue, SetInlineFunctionFieldPartValue, or the DynamicEvents
 * resolvers. GetFieldType then retypes both operands from the first segment. Every resolver call
 * gets its own clone of SmartObjectServer, so the shared field is never handed out directly.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.ResolverFramework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.ComponentModel;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Workflow.Design.AppliedAction;
using SourceCode.Workflow.Design.ResourceRequest;
using SourceCode.Workflow.Design.ServiceInstance;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.SmartFormat;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.SmartFormat.Filters;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.Configuration;
using SourceCode.Expressions;
using SourceCode.WebDesigner;
using SourceCode.WebDesigner.DynamicEvents;

/// <summary>
/// Most members are virtual, so a derived class can replace single steps. CreateNotification,
/// GetFieldType's helper FixType and the default-outcome building are not overridable this way.
/// </summary>
public abstract class ClientEventBase
{

    /// <summary>
    /// Sets eventItem.Notification from the activity's Notification text. Only when that text is
    /// "true" and a ClientEmail/Email node exists does it also fill in the subject, body, Cc, Bcc
    /// and attachments, each resolved through _dynamicEvents.GetValue. In every other case those
    /// message fields are left as they were.
    /// </summary>
    public void CreateNotification(EventItem eventItem,
                                      Activity newActivity,
                                  XmlNode activity,
                                 XmlDocument xmlProcess,
                                    Process newProcess,
                                     K2Field SmartObjectServer,
                           DynamicEvents _dynamicEvents,
                                       string _ContextType,
                                    string _CurrentEnvironment)
    {
        // A missing Notification node turns notification off, the same as any text other than
        // "true".
        if (activity.SelectSingleNode("Notification") != null) //if check
        {
            // The text is lowered before comparing, so "True" and "TRUE" both enable notification;
            // "yes" or "1" do not.
            if (activity.SelectSingleNode("Notification").InnerText.ToLower() == "true")
            {
                eventItem.Notification = true;
                // The path is relative to the activity node. Without an Email element the flag
                // stays true, but the message is not touched and UseCustomNotification is not set.
                XmlNode notificationNode = activity.SelectSingleNode("ClientEmail/Email");
                if (notificationNode != null)
                {
                    // The Email node must have a Subject child; otherwise the InnerXml access
                    // throws. The markup, not the plain text, is handed to the resolver, so
                    // embedded field elements are kept.
                    eventItem.NotificationMessage.Subject = _dynamicEvents.GetValue(notificationNode.SelectSingleNode("Subject").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

                    // The sendAsHtml attribute is required on the Email node; if it is missing,
                    // the indexer yields null and reading Value throws.
                    if (notificationNode.Attributes["sendAsHtml"].Value.ToLower() == "true")
                    {
                        // In the HTML branch a Message/Expression node must exist. IsHTMLTemplate
                        // is set only when it also has a MailTemplate attribute equal to "true" in
                        // any case; otherwise the flag keeps its earlier value.
                        if (notificationNode.SelectSingleNode("Message/Expression").Attributes["MailTemplate"] != null && notificationNode.SelectSingleNode("Message/Expression").Attributes["MailTemplate"].Value.ToLower() == "true")
                        {
                            eventItem.NotificationMessage.IsHTMLTemplate = true;
                        }
                        eventItem.NotificationMessage.HTMLEmail = true;
                        // Only this HTML body call passes true as the sixth argument; the subject,
                        // plain body, Cc, Bcc and attachment calls all pass false.
                        K2Field field = _dynamicEvents.GetValue(notificationNode.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, true, _CurrentEnvironment);
                        // Clear the body:
                        eventItem.NotificationMessage.Body.Parts.Clear();
                        // The resolved parts are copied one by one, in order, into the existing
                        // Body, which was emptied just above. The Body object itself is kept
                        // rather than replaced.
                        for (int i = 0; i < field.Parts.Count; i++)
                        {
                            eventItem.NotificationMessage.Body.Parts.Add(field.Parts[i]);
                        } // End For

                    }
                    else
                    {
                        eventItem.NotificationMessage.HTMLEmail = false;
                        // Unlike the HTML branch, the plain-text body replaces the whole Body
                        // field with the resolved one.
                        eventItem.NotificationMessage.Body = _dynamicEvents.GetValue(notificationNode.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                    }

                    // This is set for both HTML and plain messages, but only inside the Email-node
                    // branch.
                    eventItem.UseCustomNotification = true;

                    // Cc is resolved only when the node exists and has non-empty text. Otherwise
                    // any Cc already on the message stays. The emptiness test uses InnerText,
                    // while the resolver gets InnerXml.
                    if (notificationNode.SelectSingleNode("Cc") != null && !String.IsNullOrEmpty(notificationNode.SelectSingleNode("Cc").InnerText))
                    {
                        eventItem.NotificationMessage.Cc = _dynamicEvents.GetValue(notificationNode.SelectSingleNode("Cc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                    }

                    // Bcc follows the same rule as Cc: it is assigned only when present and
                    // non-empty.
                    if (notificationNode.SelectSingleNode("Bcc") != null && !String.IsNullOrEmpty(notificationNode.SelectSingleNode("Bcc").InnerText))
                    {
                        eventItem.NotificationMessage.Bcc = _dynamicEvents.GetValue(notificationNode.SelectSingleNode("Bcc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                    }

                    // Attachments follow the same rule and are resolved from the node's markup
                    // like the other fields.
                    if (notificationNode.SelectSingleNode("Attachments") != null && !String.IsNullOrEmpty(notificationNode.SelectSingleNode("Attachments").InnerText))
                    {
                        eventItem.NotificationMessage.Attachments = _dynamicEvents.GetValue(notificationNode.SelectSingleNode("Attachments").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                    }
                }
            }
            else
            {
                eventItem.Notification = false;
            }
        }
        else
        {
            eventItem.Notification = false;
        }
    }

    /// <summary>
    /// Returns the inner text of the first node matching xPath, or "" when nothing matches. The
    /// expression is evaluated twice, once for the null test and once for the value. For a matching
    /// element with no content the result is also "", so an empty node and a missing node cannot be
    /// told apart.
    /// </summary>
    public virtual string GetXmlValue(XmlDocument xDoc, string xPath)
    {
        string retVal = "";
        if (xDoc.SelectSingleNode(xPath) != null)
        {
            retVal = xDoc.SelectSingleNode(xPath).InnerText;
        }
        else
        {
            retVal = "";
        }
        return retVal;
    }

    /// <summary>
    /// Rebuilds newEvent.Actions from the activity's Actions/Action elements. Each one gets a
    /// DefaultOutcomeAction, its name attribute as Name and its text as Description. When there are
    /// none, a single action named Resources.ActionName is added instead, so the event always ends
    /// with at least one action.
    /// </summary>
    public virtual void CreateEventActions(XmlNode activity, Event newEvent, Process newProcess)
    {
        string xPath = "Actions/Action";
        XmlNodeList actions = activity.SelectNodes(xPath);

        // Clearing first means a second call on the same event replaces the actions instead of
        // appending duplicates.
        newEvent.Actions.Clear();
        EventAction eventAction = null;
        for (int i = 0; i < actions.Count; i++)
        {
            eventAction = new EventAction();

            eventAction.ActionItem = new DefaultOutcomeAction();

            // Every Action element needs a name attribute; a missing one makes the indexer return
            // null and this line throw.
            eventAction.Name = actions[i].Attributes["name"].Value;
            eventAction.Description = actions[i].InnerText;

            // BatchProcessed is read from the activity, not from the Action element, so all
            // actions built in one call share the same value. Only the text "true" in any case
            // turns it on.
            if (activity.SelectSingleNode("BatchProcessed") != null) //if check
            {
                if (activity.SelectSingleNode("BatchProcessed").InnerText.ToLower() == "true")
                {
                    eventAction.BatchProcessed = true;
                }
                else
                {
                    eventAction.BatchProcessed = false;
                }
            }
            else
            {
                eventAction.BatchProcessed = false; //Default
            }

            newEvent.Actions.Add(eventAction);
        }

        // This fallback action is named Resources.ActionName. The default outcome built in
        // CreateOutcomes compares against that same name.
        if (newEvent.Actions.Count == 0)
        {
            eventAction = new EventAction();
            eventAction.ActionItem = new DefaultOutcomeAction();
            eventAction.Name = Resources.ActionName;
            eventAction.Description = Resources.ActionDescription;

            if (activity.SelectSingleNode("BatchProcessed") != null)
            {
                if (activity.SelectSingleNode("BatchProcessed").InnerText.ToLower() == "true")
                {
                    eventAction.BatchProcessed = true;
                }
                else
                {
                    eventAction.BatchProcessed = false;
                }
            }
            else
            {
                eventAction.BatchProcessed = false; //Default
            }
           
            newEvent.Actions.Add(eventAction);
        }
    }

    /// <summary>
    /// Builds a fresh DefaultOutcomeSucceedingRule for newActivity and always assigns it. When the
    /// activity has Outcome children, each becomes an OutcomeItem with a rule and a line from
    /// CreateLine. When the Outcomes node is missing or has no children, one default outcome is
    /// built instead, and no line is created for it.
    /// </summary>
    public virtual void CreateOutcomes(Activity newActivity,
                                        XmlNode activity,
                                        XmlDocument xmlProcess,
                                        Process newProcess,
                                        K2Field SmartObjectServer,
                                        DynamicEvents _dynamicEvents,
                                        string _ContextType,
                                        string _CurrentEnvironment)
    {
        DefaultOutcomeSucceedingRule succeedingRule = new DefaultOutcomeSucceedingRule();

        string xPathy = "Outcomes";
        OutcomeItem outcomeItem = null;

        XmlNode Outcomes = activity.SelectSingleNode(xPathy);

        if (Outcomes != null)
        {
            // An Outcomes node with no children is handled exactly like a missing one.
            if (Outcomes.ChildNodes.Count > 0)
            {
                // Every child of Outcomes is treated as an outcome and must carry a name
                // attribute.
                foreach (XmlNode outcome in Outcomes)
                {
                    outcomeItem = new OutcomeItem();
                    outcomeItem.Name = outcome.Attributes["name"].Value;

                    // A single SimpleRule collects the expressions of all rule children of this
                    // outcome in document order. When a rule has a BoolOp, its logical operator
                    // entry is placed just before that rule's expression.
                    SimpleRule simpleRule = new SimpleRule();

                    foreach (XmlNode rulenode in outcome)
                    {
                        // Apart from Description, every other child is parsed as a rule, whatever
                        // its element name.
                        if (rulenode.Name != "Description") // not sure how, but there is a node called "Description" coming through
                        {

                            // A rule with no type attribute is treated as "standard". Type values
                            // other than "standard" and "metadata" are skipped silently and add no
                            // expression.
                            if (rulenode.Attributes["type"] == null || rulenode.Attributes["type"].Value == "standard")
                            {
                                ComparisonListExpression expression = new ComparisonListExpression();

                                // Each rule needs a BoolOp child, even if it is empty. Non-empty
                                // text goes to a case-sensitive Enum.Parse, which throws
                                // ArgumentException on an unknown name.
                                if (rulenode.SelectSingleNode("BoolOp").InnerText != "")
                                {
                                    LogicalOperator op = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), rulenode.SelectSingleNode("BoolOp").InnerText);
                                    simpleRule.Expressions.Add(new ExpressionLevelPair(op));
                                }

                                // LogicalFunc is required and is parsed case-sensitively; it is
                                // parsed again on the next line with the same result.
                                ListOperator listOp = (ListOperator)Enum.Parse(typeof(ListOperator), rulenode.SelectSingleNode("LogicalFunc").InnerText);
                                // For any operator other than the enum's zero value, LogicalData
                                // must be an integer. For example, LogicalFunc "Count" with
                                // LogicalData "3" gives Count 3 with ListOperator.Count.
                                // LogicalData "0" gives Count 0 with ListOperator.None, whatever
                                // LogicalFunc said.
                                if ((ListOperator)Enum.Parse(typeof(ListOperator), rulenode.SelectSingleNode("LogicalFunc").InnerText) != default(ListOperator))
                                {
                                    expression.Count = new ValueExpression(int.Parse(rulenode.SelectSingleNode("LogicalData").InnerText));
                                    if (int.Parse(rulenode.SelectSingleNode("LogicalData").InnerText) == 0)
                                    {
                                        expression.ListOperator = ListOperator.None;
                                    }
                                    else
                                    {
                                        expression.ListOperator = listOp;
                                    }
                                }
                                else
                                {
                                    // For the zero-valued operator, LogicalData is not read at
                                    // all, and Count is fixed at 0.
                                    expression.Count = new ValueExpression(0);
                                    expression.ListOperator = listOp;
                                }

                                // The left side is the activity's action result, held as a
                                // comma-delimited list field. A standard rule therefore tests the
                                // chosen actions against the Action text on the right.
                                DataFieldPart leftField1 = Common.ActionResultDataFieldPart();
                                leftField1.IsList = true;
                                leftField1.ListOption = FieldListOption.CommaDelimitedList;

                                K2Field leftField = new K2Field();
                                leftField.IsList = true;
                                leftField.Parts.Add(leftField1);

                                expression.Left = new ValueExpression(leftField);
                                // The operator is whichever ComparisonOperator member has the
                                // value 0.
                                expression.Operator = (SourceCode.Workflow.Design.SimpleRules.ComparisonOperator)0;
                                // The right side is the raw text of the required Action child,
                                // taken as a literal.
                                expression.Right = new ValueExpression(rulenode.SelectSingleNode("Action").InnerText);
                                simpleRule.Expressions.Add(new ExpressionLevelPair(expression));
                            }
                            else if (rulenode.Attributes["type"].Value == "metadata")
                            {

                                // Metadata rules handle BoolOp the same way as standard ones: a
                                // non-empty value adds a logical operator entry before the
                                // expression.
                                if (rulenode.SelectSingleNode("BoolOp").InnerText != "")
                                {
                                    LogicalOperator op = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), rulenode.SelectSingleNode("BoolOp").InnerText);
                                    simpleRule.Expressions.Add(new ExpressionLevelPair(op));
                                }

                                ComparisonExpression simpleExpression = new ComparisonExpression();

                                /*   "LeftField"  task   */

                                K2Field LeftField = null;
                                // LeftField text must contain at least one '~'; with fewer than
                                // two segments, field[1] throws IndexOutOfRangeException. Segment
                                // 0 is later read as a .NET type name by GetFieldType. The
                                // SmartObjects branch hands over the whole array, because
                                // SetSmartObjectFieldPartValue reads segments 0, 2 and 4.
                                string[] field = rulenode.SelectSingleNode("LeftField").InnerText.Split('~');
                                switch (field[1])
                                {
                                    case "SmartObjects":
                                        LeftField = SetSmartObjectFieldPartValue(field, rulenode, newProcess, newActivity, "Left", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                                        break;
                                    case "InlineFunctions":
                                        LeftField = SetInlineFunctionFieldPartValue(rulenode, newProcess, newActivity, "Left", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                                        break;
                                    case "ExpressionBuilder":
                                        LeftField = new K2Field();
                                        // For ExpressionBuilder, an empty field is passed to the
                                        // resolver together with the markup under
                                        // LeftFieldPluginData/ContextTemplatePlugin/UserData, and
                                        // that field is used afterwards as the operand.
                                        _dynamicEvents.GetResolverValueForExpression(rulenode.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, LeftField, false, _CurrentEnvironment, false);
                                        break;
                                    default:
                                        // Any other source name sends the whole LeftField text,
                                        // '~' segments included, to GetResolverValue, and the
                                        // result is wrapped in a new K2Field.
                                        LeftField = new K2Field(_dynamicEvents.GetResolverValue(rulenode.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                        break;
                                }

                                /*   "RightField" task   */

                                K2Field RightField = null;
                                // RightField must have a type attribute. Only "drop" sends it
                                // through the same source dispatch as the left side; any other
                                // value makes its text a literal.
                                if (rulenode.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                                {
                                    string[] Rightfield = rulenode.SelectSingleNode("RightField").InnerText.Split('~');
                                    switch (Rightfield[1])
                                    {
                                        case "SmartObjects":
                                            RightField = SetSmartObjectFieldPartValue(Rightfield, rulenode, newProcess, newActivity, "Right", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                                            break;
                                        case "InlineFunctions":
                                            RightField = SetInlineFunctionFieldPartValue(rulenode, newProcess, newActivity, "Right", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                                            break;
                                        case "ExpressionBuilder":
                                            RightField = new K2Field();
                                            _dynamicEvents.GetResolverValueForExpression(rulenode.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, RightField, false, _CurrentEnvironment, false);
                                            break;
                                        default:
                                            RightField = new K2Field(_dynamicEvents.GetResolverValue(rulenode.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                            break;
                                    }
                                }
                                else
                                {
                                    // A literal right side is a one-part field. GetFieldType below
                                    // therefore gives it the left side's type.
                                    RightField = new K2Field(new ValueTypePart(rulenode.SelectSingleNode("RightField").InnerText));
                                }

                                /*   Final Check   */

                                GetFieldType(ref RightField, ref LeftField, rulenode.SelectSingleNode("LeftField").InnerText);

                                // Both operands have just been retyped from segment 0 of the
                                // LeftField text. FixType treats each one the same way, so the
                                // swapped order of the ref arguments has no effect.
                                simpleExpression.Left = new ValueExpression(LeftField);
                                // FieldOperator is required and parsed case-sensitively; an
                                // unknown name throws before the expression is added.
                                ComparisonOperator comOp = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), rulenode.SelectSingleNode("FieldOperator").InnerText);
                                simpleExpression.Operator = comOp;
                                simpleExpression.Right = new ValueExpression(RightField);
                                simpleRule.Expressions.Add(new ExpressionLevelPair(simpleExpression));
                            }
                        }
                    }
                    // The rule is attached only after all rule children have been read, so an
                    // exception in any rule leaves this outcome unfinished and not added.
                    outcomeItem.Rule = simpleRule;

                    // CreateLine parses this outcome node again to build the line's rule. Any
                    // change to rule parsing here has to be made there too, or the outcome and its
                    // line will disagree.
                    CreateLine(outcomeItem, newActivity, activity, xmlProcess, newProcess, outcome, SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);

                    succeedingRule.Outcomes.Add(outcomeItem);
                }
                // The succeeding rule is assigned once, after all outcomes have been collected.
                newActivity.SucceedingRule = succeedingRule;
            }
            else
            {
                // This default outcome is named Resources.ActionName and uses ListOperator.Count
                // with Count 1 against the action result list. Its right side is the same name
                // CreateEventActions gives its fallback action. CreateLine is not called here.
                outcomeItem = new OutcomeItem();
                outcomeItem.Name = Resources.ActionName;

                SimpleRule simpleRule = new SimpleRule();
                ComparisonListExpression expression = new ComparisonListExpression();
                expression.ListOperator = ListOperator.Count;
                expression.Count = new ValueExpression(1);

                DataFieldPart leftField1 = Common.ActionResultDataFieldPart();
                leftField1.IsList = true;
                leftField1.ListOption = FieldListOption.CommaDelimitedList;

                K2Field leftField = new K2Field();
                leftField.IsList = true;
                leftField.Parts.Add(leftField1);

                expression.Left = new ValueExpression(leftField);
                expression.Operator = (SourceCode.Workflow.Design.SimpleRules.ComparisonOperator)0;
                expression.Right = new ValueExpression(Resources.ActionName);
                simpleRule.Expressions.Add(new ExpressionLevelPair(expression));

                outcomeItem.Rule = simpleRule;
                succeedingRule.Outcomes.Add(outcomeItem);
                newActivity.SucceedingRule = succeedingRule;
            }
        }//END IF NOT NULL
        else
        {
            // This repeats the empty-Outcomes default exactly, for an activity that has no
            // Outcomes node at all.
            outcomeItem = new OutcomeItem();
            outcomeItem.Name = Resources.ActionName;

            SimpleRule simpleRule = new SimpleRule();
            ComparisonListExpression expression = new ComparisonListExpression();
            expression.ListOperator = ListOperator.Count;
            expression.Count = new ValueExpression(1);

            DataFieldPart leftField1 = Common.ActionResultDataFieldPart();
            leftField1.IsList = true;
            leftField1.ListOption = FieldListOption.CommaDelimitedList;

            K2Field leftField = new K2Field();
            leftField.IsList = true;
            leftField.Parts.Add(leftField1);

            expression.Left = new ValueExpression(leftField);
            expression.Operator = (SourceCode.Workflow.Design.SimpleRules.ComparisonOperator)0;
            expression.Right = new ValueExpression(Resources.ActionName);
            simpleRule.Expressions.Add(new ExpressionLevelPair(expression));

            outcomeItem.Rule = simpleRule;
            succeedingRule.Outcomes.Add(outcomeItem);
            newActivity.SucceedingRule = succeedingRule;
        }
    }

    /// <summary>
    /// Builds a K2Field holding one FunctionFieldPart. The data comes from '|'-separated init data:
    /// segment 0 is the name, 2 the return type name, 3 the description and 4 the path. A "Left" or
    /// "Right" argument selects the matching PluginData and Field nodes. Any other value is used as
    /// both node names, and "" reads ContextTemplatePlugin directly under rulenode. Function inputs
    /// are built only when plugin data is present.
    /// </summary>
    public virtual K2Field SetInlineFunctionFieldPartValue(XmlNode rulenode,
                                                         Process newProcess,
                                                        Activity newActivity,
                                                          String LeftRight,
                                                        K2Field SmartObjectServer,
                                              DynamicEvents _dynamicEvents,
                                                          string _ContextType,
                                                       string _CurrentEnvironment)
    {
        #region Drill into xml correctly, Basic check previous values in process incase we are editing the event
        string LeftOrRight = "";
        string XmlNodeName = "";

        #region Set Variables
        if (LeftRight == "Left")
        {
            LeftOrRight = "LeftFieldPluginData";
            XmlNodeName = "LeftField";
        }
        else if (LeftRight == "Right")
        {
            LeftOrRight = "RightFieldPluginData";
            XmlNodeName = "RightField";
        }
        else
        {
            LeftOrRight = LeftRight;
            XmlNodeName = LeftRight;
        }
        #endregion Set Variables
        #endregion
        // initData will contain some extra info about the function.
        string initdata = "";
        string[] temp = null;
        string returntype = "";
        string name = "";
        string instance = "";
        String description = "";
        string path = "";
        Type type = null;
        bool hasPluginData = false;
        // Plugin data is used when LeftOrRight is "" or its node exists. Otherwise the init data
        // is taken from the field node's own text, where segment 0 is itself '~'-separated.
        if (LeftOrRight == "" || rulenode.SelectSingleNode(LeftOrRight) != null)
        {
            hasPluginData = true;
            if (LeftOrRight == "")
            {
                initdata = rulenode.SelectSingleNode("ContextTemplatePlugin/InitData").InnerText;
            }
            else
            {
                initdata = rulenode.SelectSingleNode(LeftOrRight + "/ContextTemplatePlugin/InitData").InnerText;
            }
            // The init data must split into at least five segments. For example,
            // "Fn|a|System.String|desc|Lib" gives name "Fn", return type "System.String",
            // description "desc" and path "Lib", so MethodPath later becomes "Lib|Fn".
            temp = initdata.Split('|');
            returntype = temp[2];
            name = temp[0];
            description = temp[3];
            path = temp[4];
            instance = name;

        }
        else
        {
            initdata = rulenode.SelectSingleNode(XmlNodeName).InnerText;
            temp = initdata.Split('|');
            returntype = temp[2];
            // In the fallback form the name is the third '~' part of segment 0. For example,
            // "System.String~InlineFunctions~Fn|a|System.String|desc|Lib" gives name "Fn".
            name = temp[0].Split('~')[2];
            description = temp[3];
            path = temp[4];
            instance = name;
        }

        // A Name child on the rule node overrides the instance name. It is stored as CustomName
        // only when it differs from the function name.
        if (rulenode.SelectSingleNode("Name") != null)
        {
            instance = rulenode.SelectSingleNode("Name").InnerText;
        }

        // set the type of the thingy !
        type = Type.GetType(returntype);

        // Type.GetType returns null for names it cannot resolve, so the return type text must
        // resolve. The IsArray check that follows dereferences the type.
        FunctionFieldPart ffp = new FunctionFieldPart();
        // The wizard definition comes from the ConfigurationManager.Wizards entry with this fixed
        // key.
        WizardElement wizardElement = ConfigurationManager.Wizards["Function FieldPart Wizard"];
        ffp.WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(wizardElement);

        ffp.Name = name;
        if (instance != name)
        {
            ffp.CustomName = instance;
        }

        ffp.MethodDescription = description;
        ffp.ValueType = type;

        ffp.ReturnType = Type.GetType(returntype);

        // if its an array iseach inputs $value is an array type...
        if (type.IsArray)
            ffp.IsList = true;

        // In the fallback form no Parameter nodes are read, so the function part has no inputs.
        if (hasPluginData)
        {
            XmlNode inlineFunction = null;
            if (LeftOrRight == "")
            {
                inlineFunction = rulenode.SelectSingleNode("ContextTemplatePlugin/UserData/InlineFunction");
            }
            else
            {
                inlineFunction = rulenode.SelectSingleNode(LeftOrRight + "/ContextTemplatePlugin/UserData/InlineFunction");
            }
            // When plugin data is present, an InlineFunction node must exist under UserData. Each
            // Parameter becomes one FunctionInput, added in document order.
            foreach (XmlNode param in inlineFunction.SelectNodes("Parameters/Parameter"))
            {
                FunctionInput input = new FunctionInput();
                string typeName = param.SelectSingleNode("Type").InnerText;
                // The generic RuntimeData type name is matched with its "`1[System.Object]"
                // suffix removed and mapped to RuntimeData<object>, instead of being resolved
                // by name. Any other type text without "system." in any case gets a "System."
                // prefix. For example, "Int32" becomes System.Int32.
                if (typeName.Replace("`1[System.Object]", "") == "SourceCode.Framework.Data.RuntimeData")//replacing the 1[system.object
                {
                    input.Type = typeof(RuntimeData<object>);//setting the type to runtimedata
                }
                else if (typeName.ToLower().IndexOf("system.") == -1)
                {
                    input.Type = Type.GetType("System." + typeName);
                }
                else
                {
                    input.Type = Type.GetType(typeName);
                }
                // Name, Description, Optional and Type are all required children of each
                // Parameter.
                input.Name = param.SelectSingleNode("Name").InnerText;
                input.Description = param.SelectSingleNode("Description").InnerText;
                // bool.Parse accepts only "true" or "false" in any case, and throws on anything
                // else, including an empty string.
                input.Optional = bool.Parse(param.SelectSingleNode("Optional").InnerText);
                K2Field field = new K2Field();

                // Every parameter needs a Value/Expression child with Simple='True'. Its Text
                // children become literal parts and its ExpressionField children are resolved into
                // the same field, both in document order; other child names are ignored.
                foreach (XmlNode node in param.SelectSingleNode("Value/Expression[@Simple='True']").ChildNodes)
                {
                    if (node.Name == "Text")
                    {
                        field.Parts.Add(new ValueTypePart(node.InnerText));
                    }
                    if (node.Name == "ExpressionField")
                    {
                        // Only this resolver call passes true as the seventh argument; the operand
                        // and filter calls pass false.
                        _dynamicEvents.GetResolverValueForExpression(node.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(),
                                                                    _ContextType, field, true, _CurrentEnvironment, false);
                    }
                }
                input.Value = field;
                ffp.Inputs.Add(input);
            }//close foreach
        }

        // The path and name are joined with '|', the same separator used in the init data.
        ffp.MethodPath = path + "|" + name;

        // The result has exactly one part. FixType, called through GetFieldType, will therefore
        // set that part's type and the field's type to the left operand's type.
        K2Field TempField = new K2Field();
        TempField.ValueType = type;
        TempField.Parts.Add(ffp);

        return TempField;
    }

    /// <summary>
    /// Builds a K2Field holding one SmartObjectFieldPart, described by ExtraData, the '~'-split
    /// field text. Segment 0 is a .NET type name, segment 2 the returned property name, and segment
    /// 4 a '|'-separated SmartObject description. It then adds the filters, groupings and inputs
    /// found under the chosen plugin data, plus one selected return and one property named by
    /// segment 2.
    /// </summary>
    public virtual K2Field SetSmartObjectFieldPartValue(String[] ExtraData,
                                                      XmlNode rulenode,
                                                     Process newProcess,
                                                    Activity newActivity,
                                                      String LeftRight,
                                                    K2Field SmartObjectServer,
                                          DynamicEvents _dynamicEvents,
                                                      string _ContextType,
                                                   string _CurrentEnvironment)
    {
        #region Drill into xml correctly, Basic check previous values in process incase we are editing the event
        // Only "Left" selects the left plugin data; any other value, not just "Right", selects
        // RightFieldPluginData.
        string LeftOrRight = "LeftFieldPluginData";
        if (LeftRight == "Left")
        {
            LeftOrRight = "LeftFieldPluginData";
        }
        else
        {
            LeftOrRight = "RightFieldPluginData";
        }
        #endregion
      
        string smartObjectName = "";
        string smartObjectDisplayName = "";
        string propertyOrMethodName = "";
        string displayObjectPropertyMethodName = "";
        Guid   objectGuid;
        String[] SOData;

        // SOData needs at least five segments: GUID, name, display name, method name and method
        // display name. new Guid throws FormatException if segment 0 is not a valid GUID.
        SOData = ExtraData[4].Split('|');
        objectGuid = new Guid(SOData[0]);
        smartObjectName       = SOData[1];
        smartObjectDisplayName = SOData[2];
        propertyOrMethodName  = SOData[3];
        displayObjectPropertyMethodName = SOData[4];

        SmartObjectFieldPart newSmartObjectFieldPart = new SmartObjectFieldPart();

        newSmartObjectFieldPart.Name = new K2Field(new ValueTypePart(smartObjectName));
        newSmartObjectFieldPart.Server = SmartObjectServer.Clone<K2Field>();
        newSmartObjectFieldPart.DisplayName = new K2Field(new ValueTypePart(smartObjectDisplayName));
        newSmartObjectFieldPart.SmartObjectGuid = objectGuid;

        //Display name from the method/Property
        newSmartObjectFieldPart.MethodDisplayName = new K2Field(new ValueTypePart(displayObjectPropertyMethodName));
        //Real name from the method/property
        newSmartObjectFieldPart.MethodName = new K2Field(new ValueTypePart(propertyOrMethodName));

        // The part starts out as a list method, and only the optional eighth segment can change
        // that.
        newSmartObjectFieldPart.ListType = ListType.List;
        newSmartObjectFieldPart.IsListMethod = true;


        // The list flag is checked only when there are exactly eight segments. If segment 7 is
        // anything other than "list" in any case, the method is not a list method. With seven or
        // nine segments it stays a list method.
        if (SOData.Length == 8)
            if (SOData[7].ToLower() != "list")
            {
                newSmartObjectFieldPart.IsListMethod = false;
            }


        // The Return setting is read from TemplatePluginData, not from the left or right plugin
        // data. Both operands of one rule therefore share it. For non-list methods it stays
        // "None".
        string newSelectionType = "None";

        if (newSmartObjectFieldPart.IsListMethod == true)
        {
            if (rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null)
            {
                newSelectionType = rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
            }
        }

        // The parse ignores case, so "index" and "Index" both work. An unknown option name throws.
        newSmartObjectFieldPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), newSelectionType, true);

        // Any single-item option other than None marks the list options as set and turns the part
        // into a single value.
        if (newSmartObjectFieldPart.SingleItemOption != SingleItemOption.None)
        {
            newSmartObjectFieldPart.IsListOptionsSet = true;
            newSmartObjectFieldPart.IsList = false;
        }

        // The Index option requires a Settings/Index node; its markup is resolved into the index
        // field.
        if (newSmartObjectFieldPart.SingleItemOption == SingleItemOption.Index)
        {
            K2Field SingleItemIndex = new K2Field();
            _dynamicEvents.GetResolverValueForExpression(rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, SingleItemIndex, false, _CurrentEnvironment, false);
            newSmartObjectFieldPart.SingleItemIndex = SingleItemIndex;
        }

        if (newSmartObjectFieldPart.IsListMethod == true)
        {
            // Ordering also comes from the shared TemplatePluginData. When Order is present,
            // OrderProp/Field/Name must exist too, or the next line throws.
            if (rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
            {
                newSmartObjectFieldPart.OrderBy = (OrderByDirection)Enum.Parse(typeof(OrderByDirection), rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                newSmartObjectFieldPart.OrderByPropertyName = rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
            }
        }

        //Get the filters....
        XmlNodeList RedundantFilterItems = rulenode.SelectNodes(LeftOrRight + "/ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");

        MethodFilter soFilter = null;

        // A MethodFilter is created only when there is at least one SOFilter. With none, the
        // Filter property is not assigned below.
        if (RedundantFilterItems.Count > 0)
            soFilter = new MethodFilter();

        foreach (XmlNode soFilter_item in RedundantFilterItems)
        {
            // A non-empty LogicOperator is parsed case-sensitively and added before this filter's
            // value, so it links the value to the previous one.
            if (soFilter_item.SelectSingleNode("LogicOperator").InnerText != "")
            {
                FilterOperatorItem foi = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), soFilter_item.SelectSingleNode("LogicOperator").InnerText));
                soFilter.Items.Add(foi);
            }

            FilterValue filters = new FilterValue();

            // The left side of a filter is always a property of this SmartObject part. Its type
            // comes from Type.GetType on the Type text, which gives null for unresolvable names.
            SmartObjectPropertyFieldPart leftsoFilterItem_item = new SmartObjectPropertyFieldPart();
            leftsoFilterItem_item.Name = soFilter_item.SelectSingleNode("Left/Field/Name").InnerText;
            leftsoFilterItem_item.ParentPart = newSmartObjectFieldPart;
            leftsoFilterItem_item.ValueType = System.Type.GetType(soFilter_item.SelectSingleNode("Left/Field/Type").InnerText);
            filters.Left = new SourceCode.Workflow.Authoring.K2Field(leftsoFilterItem_item);
            // Operator is required and parsed case-sensitively into FilterOperation.
            filters.Operation = (SourceCode.Workflow.Design.Filters.FilterOperation)Enum.Parse(typeof(SourceCode.Workflow.Design.Filters.FilterOperation), soFilter_item.SelectSingleNode("Operator").InnerText);

            //Check if its a property field
            if (soFilter_item.SelectSingleNode("Right/Field/Name") != null)
            {
                // The right side is checked in this order: a property field, then an
                // ExpressionField resolved from the Right markup, then the literal text of
                // Right/Value.
                SmartObjectPropertyFieldPart rightsoFilterItem_item = new SmartObjectPropertyFieldPart();
                rightsoFilterItem_item.Name = soFilter_item.SelectSingleNode("Right/Field/Name").InnerText;
                rightsoFilterItem_item.ParentPart = newSmartObjectFieldPart;
                rightsoFilterItem_item.ValueType = System.Type.GetType(soFilter_item.SelectSingleNode("Right/Field/Type").InnerText);
                filters.Right = new K2Field(rightsoFilterItem_item);
            }
            else if (soFilter_item.SelectSingleNode("Right/ExpressionField") != null) //Check if its a Expression/plugin field
            {
                K2Field rightsoFilterItem_item = new K2Field();
                _dynamicEvents.GetResolverValueForExpression(soFilter_item.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightsoFilterItem_item, false, _CurrentEnvironment, false);
                filters.Right = rightsoFilterItem_item;
            }
            else
            {
                filters.Right = new K2Field(new ValueTypePart(soFilter_item.SelectSingleNode("Right/Value").InnerText));
            }

            soFilter.Items.Add(filters);
        }

        // Each Grouping gives a start and stop index read with int.Parse. Both attributes are
        // required and must be integers.
        XmlNodeList groupItems = rulenode.SelectNodes(LeftOrRight + "/ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
        GroupDataCollection group = null;
        if (groupItems.Count > 0)
            group = new GroupDataCollection();

        foreach (XmlNode groupItems_item in groupItems)
        {
            GroupData groups = new GroupData();
            groups.Start = int.Parse(groupItems_item.Attributes["startIndex"].Value);
            groups.End = int.Parse(groupItems_item.Attributes["stopIndex"].Value);
            group.Add(groups);
        }

        // The filter is attached only if it was created above.
        if (soFilter != null)
            newSmartObjectFieldPart.Filter = soFilter;

        if (group != null)
        {
            // The collected groupings are stored through a new GroupData whose Groups collection
            // is the one built above.
            newSmartObjectFieldPart.Filter.Groups = new GroupData();
            newSmartObjectFieldPart.Filter.Groups.Groups = group;
        }

        // Inputs are stored under their Name text on the part's Properties.Inputs, each carrying
        // its resolved value field and its Type text.
        XmlNodeList InputList = rulenode.SelectNodes(LeftOrRight + "/ContextTemplatePlugin/UserData/SOFilters/Inputs/Input");

        foreach (XmlNode input_item in InputList)
        {
            K2Field field = new K2Field();
            // If Value has an element child, its markup is resolved; otherwise its plain text is.
            // For example, <Value>abc</Value> passes "abc".
            _dynamicEvents.GetResolverValueForExpression(input_item.SelectSingleNode("Value").SelectSingleNode("*") != null ? input_item.SelectSingleNode("Value").InnerXml : input_item.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, field, false, _CurrentEnvironment, false);
            Input si = new Input(input_item.SelectSingleNode("Name").InnerText, field);
            si.Type = input_item.SelectSingleNode("Type").InnerText;
            newSmartObjectFieldPart.Properties.Inputs[input_item.SelectSingleNode("Name").InnerText] = si;
        }

        // The return and the property both use segment 2 as name. Their type is SOType of the
        // resolved .NET type's full name, so "System.Int32" becomes "Number". Segment 0 must
        // resolve through Type.GetType, or ToString throws.
        SourceCode.Workflow.Design.Return re = new SourceCode.Workflow.Design.Return(ExtraData[2]);

        re.Type = SOType(Type.GetType(ExtraData[0]).ToString());
        newSmartObjectFieldPart.Properties.Returns[ExtraData[2]] = re;
        // The return is marked selected after it has been stored, by looking it up again under the
        // same key.
        newSmartObjectFieldPart.Properties.Returns[ExtraData[2]].IsSelected = true;


        SourceCode.Workflow.Design.Property pro = new Property();
        pro.Name = ExtraData[2];
        pro.DisplayName = ExtraData[2];
        pro.Type = SOType(Type.GetType(ExtraData[0]).ToString());
        newSmartObjectFieldPart.Properties.Properties.Add(ExtraData[2], pro);

        // The part and the wrapper field both take the type named by segment 0. GetFieldType later
        // overwrites both with the left operand's type.
        newSmartObjectFieldPart.ValueType = Type.GetType(ExtraData[0]);

        K2Field tempfield = new K2Field();
        tempfield.ValueType = Type.GetType(ExtraData[0]);
        tempfield.Parts.Add(newSmartObjectFieldPart);

        return tempfield;
    }

    /// <summary>
    /// Sets both operands to the type named by the text before the first '~' of fieldValue. For
    /// example, "System.Int32~SmartObjects~..." gives System.Int32, and text without '~' is used
    /// whole. An unresolvable name yields null, which is then assigned as the type.
    /// </summary>
    public virtual void GetFieldType(ref K2Field leftfield, ref K2Field rightfield, string fieldValue)
    {
        Type temptype = Type.GetType(fieldValue.Split('~')[0]);

        FixType(ref leftfield, temptype);
        FixType(ref rightfield, temptype);
    }

    /// <summary>
    /// A field with exactly one part gets the type on both that part and the field. With zero or
    /// several parts, for example literal text mixed with a resolved field, only the field's type
    /// is set, and it is set to string.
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

    /// <summary>
    /// Maps a .NET type name to a SmartObject type label, ignoring case. For example,
    /// "System.Int64" gives "Number" and "System.Double" gives "Decimal". Any type not listed, such
    /// as System.Single, falls back to "Text".
    /// </summary>
    public virtual string SOType(string GetDotNetType)
    {
        string ReturnType = "Text";

        switch (GetDotNetType.ToLower())
        {
            case "system.string": //Text
                ReturnType = "Text";
                break;
            case "system.int64": //Number
            case "system.int32":
                ReturnType = "Number";
                break;
            case "system.guid": //Unique Identifier
                ReturnType = "Guid";
                break;
            case "system.decimal": //Decimal
            case "system.double":
                ReturnType = "Decimal";
                break;
            case "system.datetime": //DateTime
                ReturnType = "DateTime";
                break;
            case "system.boolean": //True/False
                ReturnType = "YesNo";
                break;
        }
        return ReturnType;
    }

    /// <summary>
    /// Adds a DefaultLine to the process that starts at newActivity and carries the outcome node's
    /// id as metadata. Its rule is rebuilt from the outcome's rule children with the same parsing
    /// as CreateOutcomes, but the expressions go into simpleLineRule.Rule. The line's wizard is
    /// then marked complete.
    /// </summary>
    public virtual void CreateLine(OutcomeItem outcomeItem,
                                 Activity newActivity,
                                  XmlNode activity,
                                    XmlDocument xmlProcess,
                                    Process newProcess,
                                    XmlNode outcomeNode,
                                   K2Field SmartObjectServer,
                         DynamicEvents _dynamicEvents,
                                     string _ContextType,
                                 string _CurrentEnvironment)
    {
        // create a new line.
        Line newLine = new DefaultLine();
        // The line is added to the process first; the rest of the method configures that same
        // object.
        newProcess.Lines.Add(newLine);

        string xPath = "Outcomes/Outcome[@name='" + outcomeItem.Name + "']";
        // Each Outcome node needs an id attribute; it is stored unchanged as the line's MetaData.
        string edgejson = outcomeNode.Attributes["id"].Value;

        // The "B" format wraps the GUID in braces, as in "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}",
        // so each line's name is unique to it.
        newLine.Name = newLine.Guid.ToString("B");
        newLine.MetaData = edgejson;
        // The line wizard definition is looked up by a fixed key, as the function part wizard is.
        newLine.WizardDefinition = new SourceCode.Workflow.Design.DefaultLineWizardDefinition(ConfigurationManager.Wizards["Default Line Wizard"]);

        newLine.StartActivity = newActivity;

        SimpleLineRule simpleLineRule = new SimpleLineRule();

        // This loop mirrors the rule loop in CreateOutcomes: Description children are skipped, a
        // missing type means standard, and unknown types add nothing.
        foreach (XmlNode rulenode in outcomeNode)
        {
            if (rulenode.Name != "Description") // not sure how, but there is a node called "Description" coming through
            {

                if (rulenode.Attributes["type"] == null || rulenode.Attributes["type"].Value == "standard")
                {
                    ComparisonListExpression expression = new ComparisonListExpression();

                    // A non-empty BoolOp is parsed case-sensitively and placed before this rule's
                    // expression in the line rule.
                    if (rulenode.SelectSingleNode("BoolOp").InnerText != "")
                    {
                        LogicalOperator op = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), rulenode.SelectSingleNode("BoolOp").InnerText);
                        simpleLineRule.Rule.Expressions.Add(new ExpressionLevelPair(op));
                    }

                    ListOperator listOp = (ListOperator)Enum.Parse(typeof(ListOperator), rulenode.SelectSingleNode("LogicalFunc").InnerText);
                    // The Count and ListOperator are chosen as in CreateOutcomes: LogicalData "0"
                    // with a non-zero operator forces ListOperator.None.
                    if ((ListOperator)Enum.Parse(typeof(ListOperator), rulenode.SelectSingleNode("LogicalFunc").InnerText) != default(ListOperator))
                    {
                        expression.Count = new ValueExpression(int.Parse(rulenode.SelectSingleNode("LogicalData").InnerText));
                        if (int.Parse(rulenode.SelectSingleNode("LogicalData").InnerText) == 0)
                        {
                            expression.ListOperator = ListOperator.None;
                        }
                        else
                        {
                            expression.ListOperator = listOp;
                        }
                    }
                    else
                    {
                        expression.Count = new ValueExpression(0);
                        expression.ListOperator = listOp;
                    }

                    // The left side is the action result as a comma-delimited list, compared with
                    // the literal Action text.
                    DataFieldPart leftField1 = Common.ActionResultDataFieldPart();
                    leftField1.IsList = true;
                    leftField1.ListOption = FieldListOption.CommaDelimitedList;

                    K2Field leftField = new K2Field();
                    leftField.IsList = true;
                    leftField.Parts.Add(leftField1);

                    expression.Left = new ValueExpression(leftField);
                    expression.Operator = (SourceCode.Workflow.Design.SimpleRules.ComparisonOperator)0;
                    expression.Right = new ValueExpression(rulenode.SelectSingleNode("Action").InnerText);
                    simpleLineRule.Rule.Expressions.Add(new ExpressionLevelPair(expression));
                }
                else if (rulenode.Attributes["type"].Value == "metadata")
                {

                    if (rulenode.SelectSingleNode("BoolOp").InnerText != "")
                    {
                        LogicalOperator op = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), rulenode.SelectSingleNode("BoolOp").InnerText);
                        simpleLineRule.Rule.Expressions.Add(new ExpressionLevelPair(op));
                    }

                    ComparisonExpression simpleExpression = new ComparisonExpression();

                    /*   "LeftField"  task   */

                    K2Field LeftField = null;
                    // The left operand is chosen by the second '~' segment, with the same four
                    // branches as in CreateOutcomes.
                    string[] field = rulenode.SelectSingleNode("LeftField").InnerText.Split('~');
                    switch (field[1])
                    {
                        case "SmartObjects":
                            LeftField = SetSmartObjectFieldPartValue(field, rulenode, newProcess, newActivity, "Left", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                            break;
                        case "InlineFunctions":
                            LeftField = SetInlineFunctionFieldPartValue(rulenode, newProcess, newActivity, "Left", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                            break;
                        case "ExpressionBuilder":
                            LeftField = new K2Field();
                            _dynamicEvents.GetResolverValueForExpression(rulenode.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, LeftField, false, _CurrentEnvironment, false);
                            break;
                        default:
                            LeftField = new K2Field(_dynamicEvents.GetResolverValue(rulenode.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                            break;
                    }

                    /*   "RightField" task   */

                    K2Field RightField = null;
                    // Only a RightField of type "drop" is resolved through a source; any other
                    // type value is used as literal text.
                    if (rulenode.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                    {
                        string[] Rightfield = rulenode.SelectSingleNode("RightField").InnerText.Split('~');
                        switch (Rightfield[1])
                        {
                            case "SmartObjects":
                                RightField = SetSmartObjectFieldPartValue(Rightfield, rulenode, newProcess, newActivity, "Right", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                                break;
                            case "InlineFunctions":
                                RightField = SetInlineFunctionFieldPartValue(rulenode, newProcess, newActivity, "Right", SmartObjectServer, _dynamicEvents, _ContextType, _CurrentEnvironment);
                                break;
                            case "ExpressionBuilder":
                                RightField = new K2Field();
                                _dynamicEvents.GetResolverValueForExpression(rulenode.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, RightField, false, _CurrentEnvironment, false);
                                break;
                            default:
                                RightField = new K2Field(_dynamicEvents.GetResolverValue(rulenode.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                break;
                        }
                    }
                    else
                    {
                        RightField = new K2Field(new ValueTypePart(rulenode.SelectSingleNode("RightField").InnerText));
                    }

                    /*   Final Check   */

                    GetFieldType(ref RightField, ref LeftField, rulenode.SelectSingleNode("LeftField").InnerText);

                    // Both operands were just retyped from the first segment of the LeftField
                    // text. FieldOperator is parsed case-sensitively.
                    simpleExpression.Left = new ValueExpression(LeftField);
                    ComparisonOperator comOp = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), rulenode.SelectSingleNode("FieldOperator").InnerText);
                    simpleExpression.Operator = comOp;
                    simpleExpression.Right = new ValueExpression(RightField);
                    simpleLineRule.Rule.Expressions.Add(new ExpressionLevelPair(simpleExpression));
                }
            }
        }

        // The line rule is assigned only after every rule child has been parsed. If parsing
        // throws, the line stays in the process without this rule.
        newLine.LineRule = simpleLineRule;

        // The wizard is marked complete once the line has its start activity, metadata and rule.
        newLine.WizardDefinition.Status = WizardStatus.Complete;
    }
}
