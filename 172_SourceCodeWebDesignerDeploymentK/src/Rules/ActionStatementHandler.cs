/*
 * Builds the list comparison expressions that decide when an action rule reaches its target
 * outcome, each comparing the list-valued action result field with that outcome.
 * GetActionStatementExpression picks a fixed shape from the rule template type.
 * GetComparisonListExpressionForMutipleResponses instead reads a count and an operator out of
 * user-built statement parts and passes them to
 * CompileComparisonListExpressionForMutipleResponses. That method turns the operator into one or
 * two expressions, each pairing a ListOperator with a Count. Every expression gets a fresh action
 * result field part from GetDefaultActionResultFieldPart, and each method returns a new list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.WebDesigner.Deployment;
using SourceCode.WebDesigner.Deployment.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Expressions.Design;
using SourceCode.Workflow.Functions.Design;
using k2FunctionsDesign = SourceCode.Workflow.Functions.Design;
using K2ClientEvent  = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;

namespace SourceCode.WebDesigner.Deployment.K2Process.Rules
{
    /// <summary>
    /// Carries the inputs to ActionStatementHandler.GetActionStatementExpression: the rule template
    /// type selects the expression shape and TargetOutcome becomes the right-hand value.
    /// </summary>
    public class ActionStatementGetOptions
    {
        /// <summary>
        /// Modeling Rules Templates Types
        /// </summary>
        internal SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.RuleTemplateTypes ModelRuleTemplateTypes { get; set; }
        /// <summary>
        /// Targeted outcome
        /// </summary>
        internal string TargetOutcome { get; set; }
        /// <summary>
        /// K2 field expression used to define the action rule.
        /// </summary>
        internal ExpressionFieldPart ActionRuleExpressionFieldPart { get; set; }
    }

    /// <summary>
    /// Has no state; each method builds new expression objects on every call, so returned lists can
    /// be changed freely by callers.
    /// </summary>
    public class ActionStatementHandler
    {
        /// <summary>
        /// Get the assocated DefaultActionStatementExpression corresponding to the current Rule Template.
        /// </summary>
        internal List<ComparisonListExpression> GetActionStatementExpression(ActionStatementGetOptions actionStatementGetOpions)
        {
            // The first-response template gets its own shape; consensus and every other template
            // type get the same single Set/Count 0 expression.
            switch (actionStatementGetOpions.ModelRuleTemplateTypes)
            {
                case SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.RuleTemplateTypes.firstResponse:
                    {
                        return GetFirstResponseActionStatementExperssion(actionStatementGetOpions.TargetOutcome);
                    }
                case SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.RuleTemplateTypes.ConsensusIsSatisfied:
                    {
                        return GetConsesnsusActionStatementExperssion(actionStatementGetOpions.TargetOutcome);
                    }
                default:
                    return new List<ComparisonListExpression>() { GetDefaultActionStatementExperssion(actionStatementGetOpions.TargetOutcome) };
            }
        }

        /// <summary>
        /// Unlike the other builders, this one uses Contains instead of Equal, sets no Count and
        /// uses an empty string value as the right-hand side.
        /// </summary>
        internal ComparisonListExpression GetActionStatementExpressionForRootConsensusIfK2Field()
        {
            return new ComparisonListExpression()
            {

                ListOperator = ListOperator.Set,
                Left = new ValueExpression(GetDefaultActionResultFieldPart(FieldListOption.All).WrapInK2Field(true)),
                Operator = ComparisonOperator.Contains,
                Right = new ValueExpression("")
            };
        }

        internal List<ComparisonListExpression> GetConsesnsusActionStatementExperssion(string targetOutcome)
        {
            return new List<ComparisonListExpression>() { GetDefaultActionStatementExperssion(targetOutcome) };
        }

        internal List<ComparisonListExpression> GetFirstResponseActionStatementExperssion(string targetOutcome)
        {
            // Any with Count 1 against the target outcome, with Equal as the comparison.
            var actionStatementComparisonListExpression = new ComparisonListExpression()
            {
                ListOperator = ListOperator.Any,
                Count = new ValueExpression(1),
                Left = new ValueExpression(GetDefaultActionResultFieldPart(FieldListOption.All).WrapInK2Field(true)),
                Operator = ComparisonOperator.Equal,
                Right = new ValueExpression(targetOutcome),
            };
            return new List<ComparisonListExpression>() { actionStatementComparisonListExpression };
        }

        /// <summary>
        /// Set with Count 0 and Equal against the target outcome; both the consensus path and the
        /// default path return this expression, each wrapped in a one-item list.
        /// </summary>
        internal ComparisonListExpression GetDefaultActionStatementExperssion(string targetOutcome)
        {
            return new ComparisonListExpression()
            {
                ListOperator = ListOperator.Set,
                Count = new ValueExpression(0),
                Left = new ValueExpression(GetDefaultActionResultFieldPart(FieldListOption.All).WrapInK2Field(true)),
                Operator = ComparisonOperator.Equal,
                Right = new ValueExpression(targetOutcome),
            };

        }
        /// <summary>
        /// Takes a fresh action result data field part from Outcome.Common on each call, then marks
        /// it as a list and applies the requested ListOption (All unless given).
        /// </summary>
        internal DataFieldPart GetDefaultActionResultFieldPart(FieldListOption listOpion= FieldListOption.All)
        {
            var actionResultsDataFieldPart = SourceCode.Workflow.Design.Outcome.Common.ActionResultDataFieldPart();
            actionResultsDataFieldPart.IsList = true;
            actionResultsDataFieldPart.ListOption = listOpion;
            return actionResultsDataFieldPart;
        }

        /// <summary>
        /// Scans the parts in order, and a later match overwrites an earlier one. For example,
        /// parts "3" and "&gt;=" give count 3 and operator "&gt;=", which compile to a single Any
        /// expression with Count 3.
        /// </summary>
        internal List<ComparisonListExpression> GetComparisonListExpressionForMutipleResponses(IEnumerable<K2FieldPart> statementParts, string targetOutcome)
        {
            DataFieldPart logicalData = null;
            var logicalDataByInt = -1;
            var comparisonOperator = string.Empty;
            var actionStatementComparisonListExpressions = new List<ComparisonListExpression>();


            foreach (var rulesPart in statementParts)
            {
                var vTypePart = rulesPart as ValueTypePart;
                if (vTypePart != null)
                {
                    // A value is tried as an integer first, so a part that parses as a number is
                    // never taken as an operator.
                    var count = -1;
                    if (int.TryParse(vTypePart.DesignTimeValue, out count))
                    {
                        logicalDataByInt = count;
                    }
                    else if (vTypePart.DesignTimeValue.IsDefinedComparisonOperator())
                    {
                        comparisonOperator = vTypePart.DesignTimeValue;
                    }
                    else if (rulesPart is DataFieldPart)
                    {
                        logicalData = rulesPart as DataFieldPart;
                    }
                }
            }
            // With no count or no operator, an empty list comes back instead of an exception.
            if ((logicalDataByInt == -1 && logicalData == null) || string.IsNullOrEmpty(comparisonOperator))
                return new List<ComparisonListExpression>();

            // When only a data field supplied the count, logicalDataByInt is still -1 here, so the
            // compiled counts are placeholders that the data field overwrites below.
            actionStatementComparisonListExpressions = CompileComparisonListExpressionForMutipleResponses(comparisonOperator, logicalDataByInt, targetOutcome);

            if (logicalData == null)
                return actionStatementComparisonListExpressions;

            // Only an Integer data field may stand in for the count; any other data type falls
            // through to the ArgumentException.
            if (logicalData.Type == DataTypes.Integer)
                return ModifyComparisonListExpressionWithDataFieldLogicalData(actionStatementComparisonListExpressions, logicalData);

            throw new ArgumentException(RuleHandlerResources.Deploy_action_rule_whole_numbers_only);
        }

        internal List<ComparisonListExpression> ModifyComparisonListExpressionWithDataFieldLogicalData(List<ComparisonListExpression> comparisonListExpressions, DataFieldPart logicalData)
        {
            foreach (var comparisonListExpression in comparisonListExpressions)
            {
                // Each expression's Count is replaced by a reference to the same field. This also
                // overrides the +1/-1 offsets the compile step added, so "<" and ">" keep their
                // ListOperator but lose the shift.
                comparisonListExpression.Count = new ValueExpression(logicalData.WrapInK2Field(false));
            }
            return comparisonListExpressions;
        }

        /// <summary>
        /// Maps the operator onto ListOperator and Count. Traced with 3: "&lt;" gives Any/4,
        /// "&lt;=" gives All/3, "&gt;" gives All/2 and "&gt;=" gives Any/3. "&lt;&gt;" gives two
        /// expressions, All/2 and Any/4, and "=" gives All/3 and Any/3. Any other operator string
        /// gives an empty list.
        /// </summary>
        internal List<ComparisonListExpression> CompileComparisonListExpressionForMutipleResponses(string comparisonOperator, int logicalData, string targetOutcome)
        {
            var comparisonListExpressions = new List<ComparisonListExpression>();

            // Passes default(FieldListOption), the enum's zero value, instead of the All used by
            // the template builders. ListOperator and Count stay unset until the switch picks
            // them.
            var defaultActionStatemnet = new ComparisonListExpression()
            {
                Left = new ValueExpression(GetDefaultActionResultFieldPart(default(FieldListOption)).WrapInK2Field(true)), //Need to ensure that the ActionStatement is a Data Field
                Operator = ComparisonOperator.Equal,
                Right = new ValueExpression(targetOutcome)
            };
            switch (comparisonOperator)
            {
                case "<":
                    {
                        // The count is shifted up by one, so 3 becomes Count 4 with Any.
                        defaultActionStatemnet.Count = new ValueExpression(logicalData + 1);
                        defaultActionStatemnet.ListOperator = ListOperator.Any;
                        comparisonListExpressions.Add(defaultActionStatemnet);
                        break;
                    }
                case "<=":
                    {
                        defaultActionStatemnet.Count = new ValueExpression(logicalData);
                        defaultActionStatemnet.ListOperator = ListOperator.All;
                        comparisonListExpressions.Add(defaultActionStatemnet);
                        break;
                    }
                case ">":
                    {
                        // The count is shifted down by one, so 3 becomes Count 2 with All.
                        defaultActionStatemnet.Count = new ValueExpression(logicalData - 1);
                        defaultActionStatemnet.ListOperator = ListOperator.All;
                        comparisonListExpressions.Add(defaultActionStatemnet);
                        break;
                    }
                case ">=":
                    {
                        defaultActionStatemnet.Count = new ValueExpression(logicalData);
                        defaultActionStatemnet.ListOperator = ListOperator.Any;
                        comparisonListExpressions.Add(defaultActionStatemnet);
                        break;
                    }
                case "<>":
                    {
                        defaultActionStatemnet.Count = new ValueExpression(logicalData - 1);
                        defaultActionStatemnet.ListOperator = ListOperator.All;
                        comparisonListExpressions.Add(defaultActionStatemnet);
                        // "<>" adds a second expression with its own fresh field part, covering
                        // the count above the value (3 gives Any/4) next to the All/2 one added
                        // above.
                        var defaultExclusionTargetOutcomeExpression = new ComparisonListExpression()
                        {
                            Left = new ValueExpression(GetDefaultActionResultFieldPart(default(FieldListOption)).WrapInK2Field(true)),
                            Operator = ComparisonOperator.Equal,
                            Right = new ValueExpression(targetOutcome),
                            Count = new ValueExpression(logicalData + 1),
                            ListOperator = ListOperator.Any
                        };
                        comparisonListExpressions.Add(defaultExclusionTargetOutcomeExpression);
                        break;
                    }
                case "=":
                    {
                        defaultActionStatemnet.Count = new ValueExpression(logicalData);
                        defaultActionStatemnet.ListOperator = ListOperator.All;
                        comparisonListExpressions.Add(defaultActionStatemnet);
                        // "=" pairs the All expression with an Any expression at the same count,
                        // so the value 3 gives both All/3 and Any/3.
                        var defaultExclusionTargetOutcomeExpression = new ComparisonListExpression()
                        {
                            Left = new ValueExpression(GetDefaultActionResultFieldPart(default(FieldListOption)).WrapInK2Field(true)),
                            Operator = ComparisonOperator.Equal,
                            Right = new ValueExpression(targetOutcome),
                            Count = new ValueExpression(logicalData),
                            ListOperator = ListOperator.Any
                        };
                        comparisonListExpressions.Add(defaultExclusionTargetOutcomeExpression);

                        break;
                    }
            }
            return comparisonListExpressions;
        }
    }
}
