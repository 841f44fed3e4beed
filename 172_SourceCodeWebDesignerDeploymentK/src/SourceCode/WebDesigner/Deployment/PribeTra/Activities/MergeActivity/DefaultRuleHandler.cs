using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity;
using SourceCode.WebDesigner.Deployment.K2Process.Rules;
using Authoring = SourceCode.Workflow.Authoring;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.MergeActivity
{
    /// <summary>
    ///     Class that allow to define 'DefaultPreceedingRule' for an 'MergeActivity'-type authoring item.
    /// </summary>
    public static class DefaultRuleHandler
    {
        private const string ContainsMethodName = "Contains";
        private const string LastMethodName = "Last";
        private const string NotMethodName = "Not";
        private const string ContainsMethodPath = "SourceCode.Workflow.Functions.Lists, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Contains";
        private const string LastMethodPath = "SourceCode.Workflow.Functions.Lists, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Last";
        private const string NotMethodPath = "SourceCode.Workflow.Functions.Logic, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Not";
        private const string WizardDefinition = "Function FieldPart Wizard";
        private const string ConditionParameter = "Condition";
        private const string ValuesParameter = "Values";
        private const string ValuesToLocate = "ValueToLocate";
        private const string ExpectedWhenEmpty = "ExpectedWhenEmpty";

        /// <summary>
        ///     Set the default PrecedingRule for a MergeActivity.
        /// </summary>
        /// <param name="rule">The merge preceeding to set</param>
        /// <param name="mergeActivity">Merge activity containing the merge preceeding rule</param>
        /// <param name="splitActivity">Split activity containing the merge activity</param>
        /// <param name="modelConfiguration">Model configuration</param>
        /// <remarks>
        /// As a general rule, the merge captures all outcomes from within the block created by the split and merge,
        /// so we look at all outcomes on the merge that have the same name as an outcome on the split, and grab the activities set on each.
        /// </remarks>
        internal static void SetDefaultMergePreceedingRule(ConditionalMergePrecedingRule rule, Authoring.Activity mergeActivity, Authoring.Activity splitActivity, MergeActivityConfiguration modelConfiguration)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            if (mergeActivity == null)
                throw new ArgumentNullException("mergeActivity");

            if (splitActivity == null)
                throw new ArgumentNullException("splitActivity");

            if (modelConfiguration == null)
                throw new ArgumentNullException("modelConfiguration");

            // An empty outcome set is rejected up front because the wait-for-first and
            // wait-for-all rules are built with one entry per outcome, and their builders throw on
            // an empty list.
            if (mergeActivity.Outcomes.Count == 0)
                throw new Exception(Resources.MergeActivity_OutcomesError);

            //Check no logic.
            if (modelConfiguration.checkNoLogic)
            {
                // A constant true condition inside an if/then/else, so the merge always continues.
                var conditionFieldPart = CreateNoLogicCondition();
                rule.MergeRule = CreateMergeRuleNoLogic(conditionFieldPart);
                return;
            }

            if (modelConfiguration.checkWaitForFirst)
            {
                // This builds one Contains(Last(ActivityOutcomes(merge), false), outcome name)
                // part per merge outcome. For outcomes A and B it builds two parts, and the rule
                // is true when exactly one of them is true.
                var functionFieldParts = new List<FunctionFieldPart>();
                foreach (Outcome item in mergeActivity.Outcomes)
                    AddContainFunctionFieldPart(functionFieldParts, new ValueTypePart(item.Name).WrapInK2Field(), mergeActivity);
                
                rule.MergeRule = CreateMergeRuleWaitForFirst(functionFieldParts);
                return;
            }

            if (modelConfiguration.checkWaitForAll)
            {
                // This builds one expression per outcome, and they are joined with And below, so
                // every outcome must satisfy its own test before the merge continues.
                var expressions = new List<ComparisonListExpression>();
                foreach (Outcome item in mergeActivity.Outcomes)
                {
                    expressions.Add(CreateComparisonWaitForAll(item.Name, mergeActivity, splitActivity));
                }
                rule.MergeRule = CreateMergeRuleWaitForAll(expressions);
            }
        }

        /// <summary>
        ///     Create 'K2Field' with activity outcomes. 
        /// </summary>
        /// <param name="activity">Activity containing outcomes</param>
        /// <returns>A new instance of an 'K2Field' initialize with an outcome list.</returns>
        internal static K2Field CreateActivityOutcomesFieldPart(Authoring.Activity activity)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");

            var k2Field = new K2Field();
            // IsList is set so that the outcomes part is treated as a list, which Last reads as
            // its Values input.
            var activityOutcomesFieldPart = new ActivityOutcomesFieldPart() { Activity = activity, IsList = true };
            k2Field.Parts.Add(activityOutcomesFieldPart);
            return k2Field;
        }

        /// <summary>
        ///     Create new 'ComparisonListExpression' based on the 'If all items in a list match some values' case provide by the 'Merge Rule Wizard'.
        /// </summary>
        /// <param name="outcomeName">The outcome name to use to create the comparison</param>
        /// <param name="mergeActivity">Merge activity containing the merge preceeding rule</param>
        /// <param name="splitActivity">Split activity containing the merge activity</param>
        internal static ComparisonListExpression CreateComparisonWaitForAll(string outcomeName, Authoring.Activity mergeActivity, Authoring.Activity splitActivity)
        {
            if (string.IsNullOrWhiteSpace(outcomeName))
                throw new ArgumentNullException("outcomeName");

            if (mergeActivity == null)
                throw new ArgumentNullException("mergeActivity");

            if (splitActivity == null)
                throw new ArgumentNullException("splitActivity");

            // The field is a list of two booleans. The first is whether the merge's last outcome
            // matches the name, and the second is whether the split's last outcome does not match
            // it. The comparison below counts how many of them equal true.
            var k2Field = new K2Field() { IsList = true };
            k2Field.Parts.Add(CreateContainFunctionFieldPart(new ValueTypePart(outcomeName).WrapInK2Field(), mergeActivity));
            k2Field.Parts.Add(CreateNotFunctionFieldPart(CreateContainFunctionFieldPart(new ValueTypePart(outcomeName).WrapInK2Field(), splitActivity)));

            return new ComparisonListExpression
            {
                Left = new ValueExpression(k2Field),
                ListOperator = ListOperator.Count,
                Count = new ValueExpression(1),
                Right = new ValueExpression(new K2Field(new[]
                {
                    new ValueTypePart(true){ValueType = typeof(bool)}
                }))
            };
        }
        #region FunctionFieldPart

        /// <summary>
        ///     Create a 'Contains' function through a 'FunctionFieldPart' and addit to the list provided.
        /// </summary>
        /// <param name="functionFieldPartList">The list of 'FunctionFieldPart'.</param>
        /// <param name="outcomeName">The outcome to use in the 'Contains' function part.</param>
        /// <param name="mergeAuthoringActivity">Merge activity containing the merge preceeding rule</param>
        /// <remarks>
        ///     Value to put into Contains =
        ///         Last(ActivityOutcomes(mergeActivity),False),
        /// </remarks>
        internal static void AddContainFunctionFieldPart(List<FunctionFieldPart> functionFieldPartList, K2Field outcomeName, Authoring.Activity mergeAuthoringActivity)
        {
            functionFieldPartList.Add(CreateContainFunctionFieldPart(outcomeName, mergeAuthoringActivity));
        }

        /// <summary>
        ///     Create a 'Contains' function 'FunctionFieldPart'. 
        /// </summary>
        /// <param name="outcome">The outcome to use in the 'Contains' function part.</param>
        /// <param name="activity">Merge activity containing the merge preceeding rule</param>
        /// <remarks>
        ///     Value to put into Contains =
        ///         Last(ActivityOutcomes(mergeActivity),False),
        /// </remarks>
        internal static FunctionFieldPart CreateContainFunctionFieldPart(K2Field outcome, Authoring.Activity activity)
        {
            // The outcome must have at least one part, since an empty field cannot be passed as
            // the value to locate.
            if (K2Field.IsNullOrEmpty(outcome))
                throw new ArgumentNullException("outcome");     

            if (activity == null)
                throw new ArgumentNullException("activity");

            var containsMethod = new FunctionFieldPart
            {
                Name = ContainsMethodName,
                MethodPath = ContainsMethodPath,
                ValueType = typeof(bool),
                ReturnType = typeof(bool),
                WizardDefinition = Factory.CreateWizardDefinition(WizardDefinition, SourceCode.Framework.WizardStatus.Finished)
            };

            //Input for Value : Last Function
            containsMethod.Inputs.Add(CreateFunctionInput(ValuesParameter, CreateLastFunctionFieldPart(activity)));

            //Local variable to locate in the list
            containsMethod.Inputs.Add(CreateFunctionInput(ValuesToLocate, outcome));

            return containsMethod;
        }

        /// <summary>
        ///     Create a 'Last' function as an 'K2Field'. 
        /// </summary>
        /// <param name="activity">Merge activity containing the merge preceeding rule</param>
        internal static K2Field CreateLastFunctionFieldPart(Authoring.Activity activity)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");

            var lastMethodFieldPart = new FunctionFieldPart
            {
                IsList = true,
                Name = LastMethodName,
                MethodPath = LastMethodPath,
                ValueType = typeof(object),
                ReturnType = typeof(object),
                WizardDefinition = Factory.CreateWizardDefinition(WizardDefinition, SourceCode.Framework.WizardStatus.Finished)
            };

            //Input will be the activity outcomes
            lastMethodFieldPart.Inputs.Add(CreateFunctionInput(ValuesParameter, CreateActivityOutcomesFieldPart(activity)));

            // If the activity has no outcomes yet, Last returns false instead of failing, so
            // Contains then looks for the outcome name in a false value.
            lastMethodFieldPart.Inputs.Add(CreateFunctionInput(ExpectedWhenEmpty, new K2Field(new[]{new ValueTypePart(false)})));

            // The part is wrapped as a list field, as the Values input expects.
            return lastMethodFieldPart.WrapInK2Field(true);
        }

        /// <summary>
        ///     Create a 'Not' function through a 'FunctionFieldPart' and add it to the list provided.
        /// </summary>
        /// <param name="functionFieldPartList">The list of 'FunctionFieldPart' which will be clear and replaced by a new 'FunctionFieldPart'</param>
        /// <remarks>
        ///     Condition to put into Not =
        ///         Contains(
        ///             ActivityOutcomes(splitAuthoringActivity),
        ///             Last(ActivityOutcomes(mergeAuthoringActivity),False)
        ///         )
        /// </remarks>
        internal static void CreateNotFunctionFieldPart(List<FunctionFieldPart> functionFieldPartList)
        {
            // An empty list throws because Not needs a condition, and CreateFunctionInput would
            // also reject an empty field.
            if (functionFieldPartList.Count == 0)
                throw new ArgumentOutOfRangeException("functionFieldPartList");

            var notMethodFieldPart = new FunctionFieldPart
            {
                Name = NotMethodName,
                MethodPath = NotMethodPath,
                ValueType = typeof(bool),
                ReturnType = typeof(bool),
                WizardDefinition = Factory.CreateWizardDefinition(WizardDefinition, SourceCode.Framework.WizardStatus.Finished)
            };

            // All parts currently in the list become the Not condition. The list is then cleared
            // and left holding only the Not part, so callers see it modified in place.
            var condition = new K2Field();
            condition.Parts.AddRange(functionFieldPartList.ToArray());
            notMethodFieldPart.Inputs.Add(CreateFunctionInput(ConditionParameter, condition));

            functionFieldPartList.Clear();
            functionFieldPartList.Add(notMethodFieldPart);
        }

        /// <summary>
        /// This overload wraps a single part in Not and returns it, leaving the caller's list
        /// untouched.
        /// </summary>
        internal static FunctionFieldPart CreateNotFunctionFieldPart(FunctionFieldPart part)
        {
            if (part == null)
                throw new ArgumentNullException("part");
            var notMethodFieldPart = new FunctionFieldPart
            {
                Name = NotMethodName,
                MethodPath = NotMethodPath,
                ValueType = typeof(bool),
                ReturnType = typeof(bool),
                WizardDefinition = Factory.CreateWizardDefinition(WizardDefinition, SourceCode.Framework.WizardStatus.Finished)
            };
            notMethodFieldPart.Inputs.Add(CreateFunctionInput(ConditionParameter, part.WrapInK2Field()));
            return notMethodFieldPart;
        }
        #endregion

        /// <summary>
        ///     Create 'FunctionInput'.
        /// </summary>
        /// <param name="inputName">Name of input</param>
        /// <param name="inputValue">Value of input</param>
        internal static FunctionInput CreateFunctionInput(string inputName, K2Field inputValue)
        {
            if (string.IsNullOrWhiteSpace(inputName))
                throw new ArgumentNullException("inputName");

            // Empty fields are rejected here, so every function built through this helper has all
            // of its inputs filled.
            if (K2Field.IsNullOrEmpty(inputValue))
                throw new ArgumentNullException("inputValue");

            return new FunctionInput()
            {
                Name = inputName,
                Value = inputValue,
                Type = typeof(object)
            };
        }

        /// <summary>
        ///     Create a no logic condition.
        /// </summary>
        internal static K2Field CreateNoLogicCondition()
        {
            return new ValueTypePart(true).WrapInK2Field();
        }

        /// <summary>
        ///     Create a 'MergeRule' on no logic configuration
        /// </summary>
        /// <param name="condition">Condition to use in the 'MergeRule'</param>
        internal static K2Field CreateMergeRuleNoLogic(K2Field condition)
        {
            if (K2Field.IsNullOrEmpty(condition))
                throw new ArgumentNullException("condition");

            return new ConditionalFieldPart
            {
                Condition = condition,
                Then = new ValueTypePart(true).WrapInK2Field(),
                Else = new ValueTypePart(false).WrapInK2Field()
            }.WrapInK2Field();
        }

        /// <summary>
        ///     Create a 'MergeRule' on 'wait for first' configuration
        /// </summary>
        /// <param name="functionFieldPartList">The filled list of 'FunctionFieldPart' to use a condition</param>
        /// <remarks>
        ///     Condition to create :
        ///     K2FieldPart.Parts Condition = [Contains(
        ///         ActivityOutcomes(
        ///             splitAuthoringActivity)]
        ///                 Operator: 
        ///     Value = True => No Logic dialog check WaitFor
        ///     Then = Yes
        ///     Else = No
        /// </remarks>
        internal static K2Field CreateMergeRuleWaitForFirst(List<FunctionFieldPart> functionFieldPartList)
        {
            if (functionFieldPartList.Count == 0)
                throw new ArgumentNullException("functionFieldPartList");

            return new K2Field(new[]
            {
                new ConditionalFieldPart
                {
                    Condition = CreateWaitForFirstCondition(functionFieldPartList),
                    Then = new K2Field(new[] { new ValueTypePart(true) }),
                    Else = new K2Field(new[] { new ValueTypePart(false) })
                }
            });
        }

        /// <summary>
        ///     Create a 'MergeRule' on 'wait for all' configuration
        /// </summary>
        /// <param name="expressions">The List of 'ComparisonListExpression' to off 'MergeRule' to create</param>
        internal static K2Field CreateMergeRuleWaitForAll(List<ComparisonListExpression> expressions)
        {        
            return new K2Field(new[]
            {
                new ConditionalFieldPart
                {
                    Condition = CreateSimpleRuleFromComparisonListExpressions(expressions),
                    Then = new ValueTypePart(true).WrapInK2Field(),
                    Else = new ValueTypePart(false).WrapInK2Field()
                }
            });
        }

        /// <summary>
        ///     Create a 'MergeRule' condition
        /// </summary>
        /// <param name="functionFieldPartList">The filled list of 'FunctionFieldPart' to use a condition</param>
        /// <remarks>
        ///     Condition to create :
        ///     K2FieldPart.Parts Condition = [Contains(
        ///         ActivityOutcomes(
        ///             splitAuthoringActivity)]
        ///                 Operator: 
        ///     Value = True => No Logic dialog check WaitFor
        /// </remarks>
        internal static K2Field CreateWaitForFirstCondition(List<FunctionFieldPart> functionFieldPartList)
        {
            // A null list passes this check because the null-conditional gives null, not 0. It is
            // caught further down instead.
            if (functionFieldPartList?.Count == 0)
                throw new ArgumentNullException("functionFieldPartList");

            return CreateSimpleRuleFromComparisonListExpression(CreateWaitForFirstComparisonListExpression(functionFieldPartList));
        }

        /// <summary>
        ///     Create a 'ComparisonListExpression' for a 'MergeRule' with a WaitForFirst mode.
        ///     Object use to deploy a new 'MergeRule' on a remote environment: 
        ///     K2FieldPart.Parts = [Contains(
        ///         ActivityOutcomes(
        ///             splitAuthoringActivity)]
        ///                 Operator: 
        ///                     comparison operator n [EqualTo, ListOperator Count: Any, ExpressionLevelPair Right: True]
        /// </summary>
        /// <param name="functionFieldPartList">The filled list of 'FunctionFieldPart' to use a condition</param>
        /// <remarks>
        ///  CreateSimpleRuleFromComparisonListExpression =
        ///     Contains(
        ///         ActivityOutcomes(splitAuthoringActivity), Last(ActivityOutcomes(mergeAuthoringActivity),False)
        ///        )
        /// </remarks>
        internal static ComparisonListExpression CreateWaitForFirstComparisonListExpression(List<FunctionFieldPart> functionFieldPartList)
        {
            if (functionFieldPartList.Count == 0)
                throw new ArgumentOutOfRangeException("functionFieldPartList");

            var comparisonListExpression = new ComparisonListExpression();

            // The Contains parts go into one list field, one item per merge outcome, and each item
            // is compared with true.
            var multipleParts = new K2Field { IsList = true };
            multipleParts.Parts.AddRange(functionFieldPartList.ToArray());
            comparisonListExpression.Left = new ValueExpression(multipleParts);
            comparisonListExpression.Operator = ComparisonOperator.Equal;

            comparisonListExpression.Right = new ValueExpression(new K2Field(new[]
            {
                new ValueTypePart(true) {ValueType = typeof(bool)}
            }));

            // A count of 1 means exactly one outcome has matched.
            // ConfigureOutcomeExpressionListOperator applies the same setting when waitForAll is
            // false.
            comparisonListExpression.ListOperator = ListOperator.Count;
            comparisonListExpression.Count = new ValueExpression(1);

            return comparisonListExpression;
        }

        /// <summary>
        ///     Configure the 'ListOperator' expression of a comparison  expression
        /// </summary>
        /// <param name="expression">The 'ComparisonListExpression' to configure</param>
        /// <param name="waitForAll">If True 'ListOperator' will be set to all else 'itListOperator will be et to count</param>
        /// <remarks>
        ///     If 'All' the 'ListOperator' will be set to All
        ///     If 'Any' 'ListOperator' will be set to Count, and the 'Count' expression the value 1.
        /// </remarks>
        internal static void ConfigureOutcomeExpressionListOperator(ComparisonListExpression expression, bool waitForAll)
        {
            if (waitForAll)
            {
                // All requires every list item to match, which needs no Count.
                expression.ListOperator = ListOperator.All;
            }
            else
            {
                expression.ListOperator = ListOperator.Count;
                expression.Count = new ValueExpression(1);
            }
        }

        /// <summary>
        ///    Create a 'MergeRule' object 'SimpleRule' from a 'ComparisonListExpression' to use in the K2Field part.
        /// </summary>
        /// <param name="comparisonListExpression">The 'ComparisonListExpression' to set in the 'MergeRule'</param>
        internal static K2Field CreateSimpleRuleFromComparisonListExpression(ComparisonListExpression comparisonListExpression)
        {
            if (comparisonListExpression == null)
                throw new ArgumentNullException("comparisonListExpression");

            var simpleRule = new SimpleRule();
            simpleRule.Expressions.Add(new ExpressionLevelPair(comparisonListExpression)); //(True, equal to,ListOperator.Count, "1" )
            return new K2Field(new[] { new SimpleRuleFieldPart(simpleRule) });
        }

        /// <summary>
        ///    Create a 'MergeRule' object 'SimpleRule' from a list of 'ComparisonListExpression' to use in the K2Field part.
        /// </summary>
        /// <param name="expressions">The List of 'ComparisonListExpression' to use in the 'MergeRule'</param>
        /// <returns>Item condition to use in order to set the 'Condition' of the 'ConditionalFieldPart'</returns>
        internal static K2Field CreateSimpleRuleFromComparisonListExpressions(List<ComparisonListExpression> expressions)
        {
            if (expressions == null)
                throw new ArgumentNullException("expressions");

            if (expressions.Count == 0)
                throw new ArgumentOutOfRangeException("expressions");

            var simpleRule = new SimpleRule();

            for (var i = 0; i < expressions.Count; i++)
            {
                simpleRule.Expressions.Add(new ExpressionLevelPair(expressions[i])); //(True, equal to,ListOperator.Count, "1" )

                // And is inserted between expressions but never after the last one. For three
                // expressions the result is e1, And, e2, And, e3.
                if (!i.Equals(expressions.Count - 1))
                {
                    simpleRule.Expressions.Add(new ExpressionLevelPair(LogicalOperator.And));
                }
            }

            return new SimpleRuleFieldPart(simpleRule).WrapInK2Field();
        }
    }
}
