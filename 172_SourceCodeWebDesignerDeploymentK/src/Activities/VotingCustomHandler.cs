/*
 * Converts a configured custom voting rule from the web designer model into workflow authoring
 * objects. An if/then/else statement becomes a ConditionalFieldPart: its condition is a SimpleRule
 * field, and each branch is an outcome title, a nested conditional or a wait-for-responses marker.
 * Deploy enters through BuildVotingCustomRule, which takes only the first statement.
 * BuildConditionalFieldPart and BuildThenElseField then recurse into nested statements, and
 * BuildConditionField recurses into nested group expressions. Voting expressions become list
 * comparisons over the default single-user action result field, and many built objects are
 * registered in the shared ShapesView under the model item's internalId. Load passes a persisted
 * rule to RuleHandler to get a ConfiguredRule back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes;
using SourceCode.WebDesigner.Deployment.K2Process.Rules;
using ConfiguredComplexLogicalGroupExpression = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredComplexLogicalGroupExpression;
using ConfiguredExpression = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredExpression;
using ConfiguredGroupOperator = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredGroupOperator;
using ConfiguredSimpleExpression = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredSimpleExpression;
using ConfiguredStatement = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredStatement;
using Expression = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression;
using SimpleRuleExpression = SourceCode.Workflow.Design.SimpleRules.Expression;
using LogicalOperator = SourceCode.Workflow.Design.SimpleRules.LogicalOperator;
using SourceCode.Framework;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities
{
    /// <summary>
    /// Holds no state of its own beyond HandlerBase, so the Controller and ShapesView set by the
    /// chosen constructor are what the builders use to resolve outcomes and register shape view
    /// items.
    /// </summary>
    public class VotingCustomHandler : HandlerBase
    {
        #region Constants
        const string WaitForResponses = @"Wait for Responses";
        #endregion

        #region Public Methods
        public VotingCustomHandler()
        {
        }

        public VotingCustomHandler(ComponentController controller) : base(controller)
        {
        }

        public VotingCustomHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        /// <summary>
        /// The cast is 'as', so a model object of any other type arrives as null and
        /// BuildVotingCustomRule throws ArgumentNullException. The ConditionalFieldPart it returns
        /// is then cast to T, so T must be a type that part converts to.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            // assume the modelObject is of a given type
            return (T)this.BuildVotingCustomRule(this.Controller, modelObject as ConfiguredVotingCustomRule);
        }

        /// <summary>
        /// Builds Voting custom rule.
        /// </summary>
        /// <param name="componentController">The component controller. Cannot be null.</param>
        /// <param name="modelObject">The model object. Cannot be null.</param>
        /// <returns>
        /// Returns the conditional field part.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when the component controller or model object is null.</exception>
        public object BuildVotingCustomRule(ComponentController componentController, ConfiguredVotingCustomRule modelObject)
        {
            if (componentController == null)
                throw new ArgumentNullException(@"componentController");

            if (modelObject == null)
                throw new ArgumentNullException(@"modelObject");

            // Only the first statement is converted, and it must be an if/then/else voting
            // statement; any other type becomes null through 'as' and is rejected by
            // BuildConditionalFieldPart.
            return BuildConditionalFieldPart(modelObject.statements[0] as ConfiguredVotingCustomRuleIfThenElseStatement);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Builds the conditional field part.
        /// </summary>
        /// <param name="modelIfThenElseStatement">The model if then else statement. Cannot be null.</param>
        /// <returns>Returns the conditional field.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the model if then else statement is null.</exception>
        internal ConditionalFieldPart BuildConditionalFieldPart(ConfiguredVotingCustomRuleIfThenElseStatement modelIfThenElseStatement)
        {
            // Beyond this check, the first if-expression must be a
            // ConfiguredComplexLogicalGroupExpression, or BuildConditionField receives null and
            // throws; a missing then or else statement only yields an empty field.
            if (modelIfThenElseStatement == null)
                throw new ArgumentNullException(@"modelIfThenElseStatement");

            // build the condition based on all the ifExpressions
            // the code assumes there is a group expression, which 
            // appears to be a fact
             
            var conditionalFieldPart = new ConditionalFieldPart()
            {
                Condition = BuildConditionField(modelIfThenElseStatement.IfExpressions.FirstOrDefault() as ConfiguredComplexLogicalGroupExpression),
                Then = BuildThenElseField(modelIfThenElseStatement.thenStatements.FirstOrDefault()),
                Else = BuildThenElseField(modelIfThenElseStatement.elseStatements.FirstOrDefault()),
            };

            // Registered with an empty reference, so no outcome link is attached. It runs after
            // Condition, Then and Else are built, so the shape items from those nested calls are
            // added to ShapesView before this one.
            BuildCustomVotingShapeView(conditionalFieldPart, ((Component)modelIfThenElseStatement).internalId, string.Empty);

            return conditionalFieldPart;
        }

        /// <summary>
        /// Converts one group expression into a K2Field holding a single SimpleRuleFieldPart.
        /// Children are appended to the SimpleRule in model order, so comparisons and the group
        /// operators between them keep their sequence; for example this-response, AND, responses
        /// gives three ExpressionLevelPairs in that order. Nested groups recurse through
        /// HandleGroupExpression, and children of any type not listed are skipped without error.
        /// </summary>
        internal K2Field BuildConditionField(ConfiguredComplexLogicalGroupExpression modelGroupExpression)
        {
            if (modelGroupExpression == null)
                throw new ArgumentNullException(@"modelGroupExpression");

            // set up the simplerule based on the expressions in the modelGroupExpression
            SimpleRule simpleRule = new SimpleRule();

            foreach (var modelExpression in modelGroupExpression.expressions)
            {
                // The two response builders register a VotingCustomRuleExpression shape item for
                // their comparison before it is wrapped in the pair here.
                if (modelExpression is ConfiguredThisResponseExpression)
                {
                    simpleRule.Expressions.Add(
                        new ExpressionLevelPair(BuildThisResponseCondition(modelExpression as ConfiguredThisResponseExpression)));
                }
                else if (modelExpression is ConfiguredVotingResponseExpression)
                {
                    simpleRule.Expressions.Add(
                        new ExpressionLevelPair(BuildResponsesCondition(modelExpression as ConfiguredVotingResponseExpression)));
                }
                else if (modelExpression is ConfiguredGroupOperator)
                {
                    // A group operator becomes its own pair and gets a VotingCustomRulePart shape
                    // item keyed by the operator's internalId.
                    var groupOperator = new ExpressionLevelPair(GetLogicalOperator(modelExpression as ConfiguredGroupOperator));
                    BuildCustomVotingShapeView(groupOperator, modelExpression.internalId, string.Empty);
                    simpleRule.Expressions.Add(groupOperator);
                }
                else if (modelExpression is ConfiguredTaskExpression)
                {
                    simpleRule.Expressions.Add(
                        new ExpressionLevelPair(BuildTaskExpression(modelExpression as ConfiguredTaskExpression)));
                }
                else if (modelExpression is ConfiguredComplexLogicalGroupExpression)
                {
                    // A nested group is wrapped whole as a ValueExpression, so its own SimpleRule
                    // acts as one operand at this level.
                    simpleRule.Expressions.Add(
                        new ExpressionLevelPair(HandleGroupExpression(modelExpression as ConfiguredComplexLogicalGroupExpression)));
                }
                else if (modelExpression is ConfiguredSimpleExpression)
                {
                    simpleRule.Expressions.Add(
                        new ExpressionLevelPair(HandleSimpleExpression(modelExpression as ConfiguredSimpleExpression)));
                }
            }

            // Unlike BuildCustomVotingShapeView, the registration that follows does not check
            // ShapesView for null, so this method needs a handler built with a shapes view.
            K2Field conditionField = new K2Field(
                new K2FieldPart[]
                    {
                        new SimpleRuleFieldPart() { Rule = simpleRule }
                    });

            // Build the ShapeViewItem
            ShapesView.AddShapeViewItem("ConditionalField", conditionField, modelGroupExpression.internalId);

            return conditionField;
        }

        /// <summary>
        /// Delegates to BuildConditionField, so each nested group also gets its own
        /// ConditionalField shape item.
        /// </summary>
        internal ValueExpression HandleGroupExpression(ConfiguredComplexLogicalGroupExpression modelExpression)
        {
            if (modelExpression == null)
                throw new ArgumentNullException(@"modelExpression");

            return new ValueExpression(BuildConditionField(modelExpression));
        }

        /// <summary>
        /// Handles the condition expression.
        /// </summary>
        /// <param name="modelSimpleExpression">The model condition expression.</param>
        /// <returns>Returns the simple rules expression.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the model condition expression is null.</exception>
        internal ComparisonExpression HandleSimpleExpression(ConfiguredSimpleExpression modelSimpleExpression)
        {
            if (modelSimpleExpression == null)
                throw new ArgumentNullException(@"modelSimpleExpression");
            // A fresh RuleHandler is created on each call with this handler's controller and
            // views, so the comparison it builds and any shape items it adds share them.
            var ruleHandler = new Rules.RuleHandler(Controller, ShapesView, ProcessView);
            return ruleHandler.HandleSimpleExpression(modelSimpleExpression);
        }

        /// <summary>
        /// Chooses the branch content by statement type: a wait-for-responses marker, an outcome
        /// title or a nested conditional, each in a list field. Any other statement type throws.
        /// </summary>
        internal K2Field BuildThenElseField(ConfiguredStatement modelStatement)
        {
            // A missing branch yields an empty field that is not a list, unlike every field built
            // below.
            if (modelStatement == null)
            {
                return new K2Field();
            }

            K2Field thenElseField = new K2Field{IsList = true};

            ConfiguredOutcomeStatement modelConfiguredOutcomeStatement = modelStatement as ConfiguredOutcomeStatement;
            if (modelConfiguredOutcomeStatement != null)
            {
                // A waiting branch carries no parts; only its shape item, flagged
                // WaitForResponses, records what the branch means.
                if (modelConfiguredOutcomeStatement.waitForResponse)
                {
                    thenElseField.IsList = true;
                    BuildWaitForResponsesShapeView(thenElseField, ((Component)modelConfiguredOutcomeStatement).internalId);
                    return thenElseField;
                }

                // Only the first linked outcome is used; with none, the outcome cannot be named,
                // so the branch is rejected.
                if (modelConfiguredOutcomeStatement.linkedOutcomeReferences.Count == 0)
                    throw new Exception(Resources.VotingCustom_OutcomeResolveError);
                
                SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome linkedOutcome = Controller.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome>(modelConfiguredOutcomeStatement.linkedOutcomeReferences[0]);

                // The branch value is the outcome's title from OutcomeHandler, not the reference;
                // the reference is kept on the shape item below.
                ValueTypePart valueTypePart = new ValueTypePart(OutcomeHandler.GetOutcomeTitle(Controller, linkedOutcome));
                thenElseField.Parts.Add(valueTypePart);
                BuildCustomVotingShapeView(valueTypePart, ((Component)modelConfiguredOutcomeStatement).internalId, modelConfiguredOutcomeStatement.linkedOutcomeReferences[0]);

                return thenElseField;
            }

            ConfiguredVotingCustomRuleIfThenElseStatement modelIfThenElseStatement = modelStatement as ConfiguredVotingCustomRuleIfThenElseStatement;
            if (modelIfThenElseStatement != null)
            {
                // Recurses, so an else-if chain becomes nested ConditionalFieldParts, each wrapped
                // in its own list field.
                ConditionalFieldPart conditionalFieldPart = BuildConditionalFieldPart(modelIfThenElseStatement);
                thenElseField.Parts.Add(conditionalFieldPart);

                return thenElseField;
            }

            throw new Exception(string.Format(Resources.General_ParameterGeneralTypeException, @"modelStatement"));
        }

        internal LogicalOperator GetLogicalOperator(ConfiguredGroupOperator modelGroupOperator)
        {
            if (modelGroupOperator == null)
                throw new ArgumentNullException("modelGroupOperator");

            // A parameterless RuleHandler is used here, as only the model's expressionOperator
            // value is passed to it.
            var ruleHandler = new RuleHandler();
            return ruleHandler.ConvertConfiguredComplexOperator(modelGroupOperator.expressionOperator);
        }

        /// <summary>
        /// Attaches the expression type, operator type and left operand type the designer chose.
        /// The comparison alone cannot show them, since Of with All and DidNotRespond with None
        /// build identical comparisons. ShapesView is not checked for null here.
        /// </summary>
        internal void BuildConditionShapeView(PersistableObject persistable, int internalId, VotingExpressionType expressionType, LogicalOperatorType logicalOperatorType, LeftOperandType leftOperandType)
        {
            ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("VotingCustomRuleExpression", persistable, internalId);
            
            ShapeClientEventItem shapeClientEventItem = new ShapeClientEventItem();
            shapeClientEventItem.ShapeVotingRuleItem.VotingExpressionType = expressionType;
            shapeClientEventItem.ShapeVotingRuleItem.LogicalOperatorType = logicalOperatorType;
            shapeClientEventItem.ShapeVotingRuleItem.LeftOperandType = leftOperandType;

            shapeViewItem.ShapeEventItemData = shapeClientEventItem;
        }

        /// <summary>
        /// Does nothing without a ShapesView. The outcome reference is attached only when it is not
        /// blank, so callers pass string.Empty for parts that are not outcomes.
        /// </summary>
        internal void BuildCustomVotingShapeView(PersistableObject persistable, int internalId, string reference)
        {
            if (ShapesView != null)
            {
                ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("VotingCustomRulePart", persistable, internalId);
                if (!string.IsNullOrWhiteSpace(reference))
                    shapeViewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(new ShapeItemString("linkedOutcomeReference", reference));
            }
        }

        /// <summary>
        /// Also a no-op without a ShapesView; the WaitForResponses flag is the only data that marks
        /// the branch as waiting.
        /// </summary>
        internal void BuildWaitForResponsesShapeView(PersistableObject persistable, int internalId)
        {
            if (ShapesView != null)
            {
                ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("VotingCustomRuleFieldPart", persistable, internalId);

                ShapeClientEventItem shapeClientEventItem = new ShapeClientEventItem();
                shapeClientEventItem.ShapeVotingRuleItem.WaitForResponses = true;
                shapeViewItem.ShapeEventItemData = shapeClientEventItem;
            }
        }

        /// <summary>
        /// Picks the list operator, comparison and count from the two parsed strings: Of/None is
        /// Any LessThan 0, Of/NumberOfRecipients is Count Equal value, Of/All is Any Equal 0,
        /// DidNotRespond/None is Any Equal 0, DidNotRespond/NumberOfRecipients is Count LessThan
        /// value, and DidNotRespond/All is Count LessThan 1. Every other pair throws.
        /// </summary>
        internal SimpleRuleExpression BuildResponsesCondition(ConfiguredVotingResponseExpression modelExpression)
        {
            if (modelExpression == null)
                throw new ArgumentNullException(@"modelExpression");

            // Both strings are parsed case-insensitively against the private enums. An unknown
            // name makes Enum.Parse throw ArgumentException before the switch, and a null string
            // throws ArgumentNullException.
            LogicalOperatorEnum logicalOperator = (LogicalOperatorEnum)Enum.Parse(typeof(LogicalOperatorEnum), modelExpression.logicalOperator, true);
            LeftOperandTypeEnum leftOperandType = (LeftOperandTypeEnum)Enum.Parse(typeof(LeftOperandTypeEnum), modelExpression.leftOperandType, true);
            ComparisonListExpression simpleRuleExpression = null;

            switch (logicalOperator)
	        {
                case LogicalOperatorEnum.Of:
                    switch (leftOperandType)
                    {
                        case LeftOperandTypeEnum.None:
                            simpleRuleExpression = BuildResponsesExpression(ListOperator.Any, ComparisonOperator.LessThan, new K2Field(new ValueTypePart(0)));
                            BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.Responses, LogicalOperatorType.of, LeftOperandType.none);
                            break;
                        case LeftOperandTypeEnum.NumberOfRecipients:
                            // Only the NumberOfRecipients cases take their count from the model's
                            // leftOperandValue; the other cases use constants.
                            simpleRuleExpression = BuildResponsesExpression(ListOperator.Count, ComparisonOperator.Equal, CreateAuthoringModel<K2Field>(modelExpression.leftOperandValue));
                            BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.Responses, LogicalOperatorType.of, LeftOperandType.numberOfRecipients); 
                            break;
                        case LeftOperandTypeEnum.All:
                            simpleRuleExpression = BuildResponsesExpression(ListOperator.Any, ComparisonOperator.Equal, new K2Field(new ValueTypePart(0)));
                            BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.Responses, LogicalOperatorType.of, LeftOperandType.all); 
                            break;
                        // EveryResponse, NumberOfResponses and NoResponse parse, but they belong
                        // to this-response expressions and end here.
                        default:
		                    throw new Exception(string.Format(Resources.VotingCustom_LeftOperandTypeError, modelExpression.leftOperandType));
                    }
                    break;
                case LogicalOperatorEnum.DidNotRespond:
                    switch (leftOperandType)
                    {
                        case LeftOperandTypeEnum.None:
                            // The same comparison as Of with All; only the shape metadata below
                            // tells the two apart.
                            simpleRuleExpression = BuildResponsesExpression(ListOperator.Any, ComparisonOperator.Equal, new K2Field(new ValueTypePart(0)));
                			BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.Responses, LogicalOperatorType.DidNotRespond, LeftOperandType.none);
                            break;
                        case LeftOperandTypeEnum.NumberOfRecipients:
                            simpleRuleExpression = BuildResponsesExpression(ListOperator.Count, ComparisonOperator.LessThan, CreateAuthoringModel<K2Field>(modelExpression.leftOperandValue));
                			BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.Responses, LogicalOperatorType.DidNotRespond, LeftOperandType.numberOfRecipients);
                            break;
                        case LeftOperandTypeEnum.All:
                            // A constant 1 stands in for a model value here.
                            simpleRuleExpression = BuildResponsesExpression(ListOperator.Count, ComparisonOperator.LessThan, new K2Field(new ValueTypePart(1)));
                			BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.Responses, LogicalOperatorType.DidNotRespond, LeftOperandType.all);
                            break;
                        default:
		                    throw new Exception(string.Format(Resources.VotingCustom_LeftOperandTypeError, modelExpression.leftOperandType));
                    }
                    break;
                // LogicalOperatorEnum.None parses successfully but is rejected here.
                default:
		            throw new Exception(string.Format(Resources.VotingCustom_OperatorError, modelExpression.logicalOperator));
	        }
           

            return simpleRuleExpression;
        }

        /// <summary>
        /// Builds a list comparison whose right side is the task action title and whose operator
        /// comes from the model string. Every response uses Any with count 0, number of responses
        /// uses Count or All with the model's count, and no response uses First with count 0. The
        /// three responses-only operand types throw.
        /// </summary>
        internal SimpleRuleExpression BuildThisResponseCondition(ConfiguredThisResponseExpression modelExpression)
        {
            if (modelExpression == null)
                throw new ArgumentNullException(@"modelExpression");

            LeftOperandTypeEnum leftOperandType = (LeftOperandTypeEnum)Enum.Parse(typeof(LeftOperandTypeEnum), modelExpression.leftOperandType, true);
            ComparisonListExpression simpleRuleExpression = null;

            switch (leftOperandType)
            {
                case LeftOperandTypeEnum.EveryResponse:
                    simpleRuleExpression = BuildMultipleResponseExpression(ListOperator.Any, modelExpression.logicalOperator, new K2Field(new ValueTypePart(0)), modelExpression.taskActionTitle);
                    BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.ThisResponse, LogicalOperatorType.ThisResponse, LeftOperandType.everyResponse);
                    break;
                case LeftOperandTypeEnum.NumberOfResponses:
                    // Must run before the next two lines, because it rewrites specialOperator and
                    // leftOperandValue and both are read afterwards. For example, greaterThan 2
                    // becomes greaterThanEqual with a Sum over '2, 1' and selects Count; lessThan
                    // 2 becomes lessThanEqual with '2, -1' and selects All.
                    AdaptNumberOfResponsesExpression(modelExpression);
                    // Compared in upper case, so any casing of lessThanEqual selects All. Every
                    // other operator, including those the adaptation left untouched, selects
                    // Count.
                    ListOperator listOperator = modelExpression.specialOperator.ToUpperInvariant() == @"LESSTHANEQUAL" ? ListOperator.All : ListOperator.Count;
                    simpleRuleExpression = BuildMultipleResponseExpression(listOperator, modelExpression.logicalOperator, CreateAuthoringModel<K2Field>(modelExpression.leftOperandValue), modelExpression.taskActionTitle);
                    BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.ThisResponse, LogicalOperatorType.ThisResponse, LeftOperandType.numberOfResponses);
                    break;
                case LeftOperandTypeEnum.NoResponse:
                    simpleRuleExpression = BuildMultipleResponseExpression(ListOperator.First, modelExpression.logicalOperator, new K2Field(new ValueTypePart(0)), modelExpression.taskActionTitle);
                    BuildConditionShapeView(simpleRuleExpression, modelExpression.internalId, VotingExpressionType.ThisResponse, LogicalOperatorType.ThisResponse, LeftOperandType.noResponse);
                    break;
                default:
		            throw new Exception(string.Format(Resources.VotingCustom_LeftOperandTypeError, modelExpression.leftOperandType));
            }
            return simpleRuleExpression;
        }

        /// <summary>
        /// Turns strict comparisons into inclusive ones by offsetting the count: greaterThan N gets
        /// +1 and lessThan N gets -1, both through a Sum expression around N. The model object is
        /// changed in place. The rewritten operators match no case, so a second call leaves the
        /// model unchanged, and other operators pass through as they are. A null specialOperator
        /// throws NullReferenceException here.
        /// </summary>
        internal void AdaptNumberOfResponsesExpression(ConfiguredThisResponseExpression modelExpression)
        {
            switch (modelExpression.specialOperator.ToUpperInvariant())
            {
                case @"GREATERTHAN":
                    modelExpression.specialOperator = @"greaterThanEqual";
                    modelExpression.leftOperandValue = CreateSumFunctionExpression(modelExpression.leftOperandValue.smartFields, 1);
                    break;
                case @"LESSTHAN":
                    modelExpression.specialOperator = @"lessThanEqual";
                    modelExpression.leftOperandValue = CreateSumFunctionExpression(modelExpression.leftOperandValue.smartFields, -1);
                    break;
            }
        }

        /// <summary>
        /// Builds a Sum function whose Values parameter is a Split over a Text parameter and a ','
        /// Separator. It then fills Text with the caller's smart fields followed by a text field ',
        /// {valueToAdd}'. With fields rendering 5 and valueToAdd -1, Text becomes '5, -1', which
        /// Split breaks into '5' and ' -1' for Sum.
        /// </summary>
        internal Expression CreateSumFunctionExpression(VariantListCollection<ConfiguredSmartField> smartFields, int valueToAdd)
        {
            var result = new Expression
                {
                    smartFields = new VariantListCollection<ConfiguredSmartField>
                        {
                            new InlineFunctionField
                                {
                                    internalId = 1,
                                    assemblyId = 2,
                                    className = "SourceCode.Workflow.Functions.Mathematical",
                                    functionName = "Sum",
                                    methodReturnType = "System.Int64",
                                    title = "Sum",
                                    parameters = new VariantListCollection<InlineFunctionParameter>
                                        {
                                            new InlineFunctionParameter
                                            {
                                                internalId = 1,
                                                parameterType = "System.Int64[]",
                                                title = "Values",
                                                type = ConfiguredSmartFieldTypes.List,
                                                value = new Expression
                                                {
                                                    smartFields = new VariantListCollection<ConfiguredSmartField>
                                                    {
                                                        new InlineFunctionField
                                                        {
                                                            internalId = 1,
                                                            assemblyId = 2,
                                                            className = "SourceCode.Workflow.Functions.TextManipulation",
                                                            functionName = "Split",
                                                            methodReturnType = "System.String[]",
                                                            returnType = ConfiguredSmartFieldTypes.List,
                                                            title = "Split",
                                                            parameters = new VariantListCollection<InlineFunctionParameter>
                                                            {
                                                                new InlineFunctionParameter
                                                                {
                                                                    // Text starts empty; the caller's smart fields are
                                                                    // appended after the template is built.
                                                                    internalId = 1,
                                                                    parameterType = "System.String",
                                                                    title = "Text",
                                                                    type = ConfiguredSmartFieldTypes.@string,
                                                                    value = new Expression
                                                                    {
                                                                        smartFields = new VariantListCollection<ConfiguredSmartField>()
                                                                    }
                                                                },
                                                                new InlineFunctionParameter
                                                                {
                                                                    internalId = 2,
                                                                    parameterType = "System.String",
                                                                    title = "Separator",
                                                                    type = ConfiguredSmartFieldTypes.@string,
                                                                    value = new Expression
                                                                    {
                                                                         smartFields = new VariantListCollection<ConfiguredSmartField>
                                                                             {
                                                                                 new TextField
                                                                                 {
                                                                                     internalId = 1,
                                                                                     text = @","
                                                                                 }
                                                                             }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                }
                        }
                };

            // Collects the ids of the appended fields so that the trailing text field gets an id
            // that does not clash with them.
            var existingInternalIds = new List<int>();
            // Walks from Sum to its Values parameter, then to the Split field and Split's Text
            // parameter; these indexes and the cast must follow the template above if it changes.
            var functionTextField = ((((InlineFunctionField) result.smartFields[0]).parameters[0].value.smartFields[0] as InlineFunctionField).parameters[0].value.smartFields);
            foreach (var smartField in smartFields)
            {
                existingInternalIds.Add(smartField.internalId);
                // The caller's field objects are added as they are, in their original order, so
                // they now also sit in the returned expression.
                functionTextField.Add(smartField);
            }

            // Picks the smallest positive id not yet used: with ids 1, 2 and 4 the loop stops at
            // 3, and with no fields it stays 1.
            var newInternalId = 1;
            while (existingInternalIds.Contains(newInternalId))
                newInternalId++;
            // The leading comma separates the offset from the last field's text; a negative offset
            // keeps its sign, as in ', -1'.
            functionTextField.Add(new TextField
            {
                internalId = newInternalId,
                text = string.Format(@", {0}", valueToAdd)
            });

            return result;
        }

        /// <summary>
        /// Compares the task expression, turned into a function field part by RuleHandler, against
        /// the constant true using the model's operator; this RuleHandler gets no process view.
        /// </summary>
        internal ComparisonExpression BuildTaskExpression(ConfiguredTaskExpression modelTaskExpression)
        {
            if (modelTaskExpression == null)
                throw new ArgumentNullException(@"modelTaskExpression");

            Rules.RuleHandler ruleHandler = new Rules.RuleHandler(Controller, ShapesView, null);

            return new ComparisonExpression
            {
                Left = new ValueExpression(new K2Field(ruleHandler.HandleTaskExpressionAsFunctionFieldPart(modelTaskExpression))),
                Operator = Rules.RuleHandler.GetSimpleRulesComparisonOperator(modelTaskExpression.logicalOperator),
                Right = new ValueExpression(new K2Field(new ValueTypePart(true)))
            };
        }

        /// <summary>
        /// Left is the default single-user action result field marked as a list, and Right is an
        /// empty string, so only the list operator, comparison operator and count vary between
        /// responses conditions. A null or empty count throws.
        /// </summary>
        internal ComparisonListExpression BuildResponsesExpression(ListOperator listOperator, ComparisonOperator comparisonOperator, K2Field count)
        {
            if (K2Field.IsNullOrEmpty(count))
                throw new ArgumentNullException(@"count");

            ComparisonListExpression comparisonListExpression = new ComparisonListExpression
            {
                ListOperator = listOperator,
                Operator = comparisonOperator,
                Count = new ValueExpression(count)
            };


            // A new ActionStatementHandler supplies the field part on each call;
            // BuildMultipleResponseExpression builds the same left side.
            comparisonListExpression.Left = new ValueExpression(new K2Field(new ActionStatementHandler().GetDefaultActionResultFieldPart(FieldListOption.SingleUser)) { IsList = true });
            comparisonListExpression.Right = new ValueExpression(string.Empty);

            return comparisonListExpression;
        }

        /// <summary>
        /// Works like BuildResponsesExpression, but the operator is converted from the model's
        /// operator string and Right holds the action title instead of an empty string. All three
        /// inputs are required.
        /// </summary>
        internal ComparisonListExpression BuildMultipleResponseExpression(ListOperator listOperator, string logicalOperator, K2Field count, string actionTitle)
        {
            if (string.IsNullOrWhiteSpace(logicalOperator))
                throw new ArgumentNullException(@"logicalOperator");

            if (string.IsNullOrWhiteSpace(actionTitle))
                throw new ArgumentNullException(@"actionTitle");

            if (K2Field.IsNullOrEmpty(count))
                throw new ArgumentNullException(@"count");

            ComparisonListExpression comparisonListExpression = new ComparisonListExpression
            {
                ListOperator = listOperator,
                Operator = Rules.RuleHandler.GetSimpleRulesComparisonOperator(logicalOperator),
                Count = new ValueExpression(count)
            };

            comparisonListExpression.Left = new ValueExpression(new K2Field(new ActionStatementHandler().GetDefaultActionResultFieldPart(FieldListOption.SingleUser)) { IsList = true });
            comparisonListExpression.Right = new ValueExpression(actionTitle);

            return comparisonListExpression;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Loading is delegated to a RuleHandler built with this handler's controller and views. An
        /// object that is not a ConditionalOutcomeActivitySucceedingRule is passed on as null.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
                throw new ArgumentNullException(@"persistableObject");

            RuleHandler ruleHandler = new RuleHandler(this.Controller, this.ShapesView, this.ProcessView);
            return
                ruleHandler.Load<ConfiguredRule>(persistableObject as ConditionalOutcomeActivitySucceedingRule);
        }
        #endregion

        #region Enums
        /// <summary>
        /// Names are matched case-insensitively against the model's leftOperandType strings. None,
        /// NumberOfRecipients and All are accepted only by BuildResponsesCondition; EveryResponse,
        /// NumberOfResponses and NoResponse only by BuildThisResponseCondition.
        /// </summary>
        enum LeftOperandTypeEnum
        {
            None,
            NumberOfRecipients,
            All,
            EveryResponse,
            NumberOfResponses,
            NoResponse
        }

        /// <summary>
        /// Matched case-insensitively against the responses expression's logicalOperator; None
        /// parses but BuildResponsesCondition rejects it.
        /// </summary>
        enum LogicalOperatorEnum
        {
            None,
            Of,
            DidNotRespond
        }
        #endregion
    }
}
