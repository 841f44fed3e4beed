using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.Destinations;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes;
using SourceCode.WebDesigner.Deployment.K2Process.Processes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Interfaces;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.workflow.ConfiguredRules;
using ComparisonExpression = SourceCode.Workflow.Design.SimpleRules.ComparisonExpression;
using ComparisonOperator = SourceCode.Workflow.Design.SimpleRules.ComparisonOperator;
using ValueExpression = SourceCode.Workflow.Design.SimpleRules.ValueExpression;
using ConditionalProcessStartRule = SourceCode.Workflow.Design.Shapes.Rules.ConditionalProcessStartRule;

namespace SourceCode.WebDesigner.Deployment.K2Process.Rules
{
    /// <summary>
    /// Converts rules in both directions: Deploy turns designer ConfiguredRule objects into
    /// authoring field parts, and Load turns authoring rules back into configured rules. Every
    /// authoring object it creates is registered in the ShapesView under the model internalId, and
    /// loading relies on those view items to recover ids and references.
    /// </summary>
    public class RuleHandler : HandlerBase
    {
        #region Constants

        /// <summary>
        /// These three names must match the designer statement property names exactly.
        /// PopulateIfThenElseStatement finds the lists by reflection with a case-sensitive
        /// comparison, so "thenStatements" and "elseStatements" keep their lower-case first letter.
        /// </summary>
        private const string IfExpressions = "IfExpressions";
        private const string ThenStatements = "thenStatements";
        private const string ElseStatements = "elseStatements";
        private const string DecisionStepInlineFunction = "DecisionStepInlineFunction";

        private const string LastMethodName = "Last";

        /// <summary>
        /// Holds the same assembly-qualified path and method name, joined by "|", that
        /// CreateListLastItemInlineFunction passes separately.
        /// </summary>
        private const string LastMethodPath = "SourceCode.Workflow.Functions.Lists, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Last";

        private const string WizardDefinition = "Function FieldPart Wizard";

        private const string ValuesParameter = "Values";

        // Modeling Rule Directives

        /// <summary>
        /// Signifies a Voting Response expression type. This directive is used for Voting expressions.
        /// </summary>
        private const string VotingResponseDirective = "k2-voting-response-expression";

        /// <summary>
        /// Signifies a This Response expression type. This directive is used for Voting expressions.
        /// </summary>
        private const string VotingThisResponseDirective = "k2-this-response-expression";

        /// <summary>
        /// Signifies an expression of type "boolean group operator".
        /// </summary>
        private const string GroupBooleanOperatorDirective = "k2-group-boolean-operator-expression";

        /// <summary>
        /// Signifies an expression of type "simple expression".
        /// </summary>
        private const string SimpleExpressionDirective = "k2-simple-expression";

        /// <summary>
        /// Signifies an expression of type "task expression".
        /// </summary>
        private const string TaskExpressionDirective = "k2-task-expression";

        /// <summary>
        /// Signifies an expression of type "complex logical group expression".
        /// </summary>
        private const string GroupExpressionDirective = "k2-group-expression";

        /// <summary>
        /// Signifies an expression of type "outcome statement".
        /// </summary>
        private const string OutcomeStatementDirective = "k2-outcome-statement";

        /// <summary>
        /// Signifies an Statement of type "If Then Else statement".
        /// </summary>
        private const string IfThenElseStatementDirective = "k2-if-then-else-statement";

        /// <summary>
        /// Signifies an expression of type "end point".
        /// </summary>
        private const string EndPointDirective = "k2-endpoint";

        /// <summary>
        /// Signifies a Statement of type "destination set statement".
        /// </summary>
        private const string DestinationSetDirective = "k2-destination-set-statement";

        /// <summary>
        /// Signifies a Statement of type "merge expression".
        /// </summary>
        private const string DirectiveMergeExpression = "k2-merge-expression";

        /// <summary>
        /// Signifies an Statement of type "return statement".
        /// This is used to handle the return values of SmartFields.
        /// </summary>
        private const string ResultStatementDirective = "k2-result-statement";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleHandler"/> class.
        /// </summary>
        public RuleHandler()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleHandler"/> class.
        /// </summary>
        /// <param name="controller">The Component Controller.</param>
        public RuleHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleHandler"/> class.
        /// </summary>
        /// <param name="controller">The Component Controller.</param>
        /// <param name="view">The Shape View.</param>
        /// <param name="processView">The Process View.</param>
        public RuleHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        #endregion

        #region Public API

        /// <summary>
        /// Deploys the specified object to its authoring model equivalent.
        /// </summary>
        /// <typeparam name="T">The type of authoring model object.</typeparam>
        /// <param name="modelObject">The model to be deployed to its authoring model equivalent .</param>
        /// <returns>The generic authoring model object, else null.</returns>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException("modelObject");
            }

            // A model object that is not a ConfiguredRule is passed on as null, and Deploy then
            // throws on modelRule.statements. Only the first statement is deployed.
            return (T)this.Deploy(Controller, modelObject as ConfiguredRule);
        }

        /// <summary>
        /// Deploys the specified rule to the authoring one.
        /// </summary>
        /// <param name="controller">The associated controller.</param>
        /// <param name="modelRule">The rule to deploy.</param>
        /// <returns>Object representing this handler's authoring model type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "HandlerBase never uses controller.")]
        public object Deploy(ComponentController controller, ConfiguredRule modelRule)
        {
            // A rule with no statements deploys to null instead of throwing.
            ConfiguredStatement configuredStatement = modelRule.statements.FirstOrDefault();
            return configuredStatement != null ? this.GetRuleConditionalFieldPart(configuredStatement) : (object)null;
        }

        #endregion

        #region Build Rule Field Parts

        /// <summary>
        /// Gets the conditional K2 field part from ConfiguredStatement.
        /// </summary>
        /// <param name="modelConfiguredStatement">The designer model ConfiguredStatement.</param>
        /// <returns>ConditionalFieldPart authoring models representation of the configured statement.</returns>
        internal ConditionalFieldPart GetRuleConditionalFieldPart(ConfiguredStatement modelConfiguredStatement)
        {
            if (modelConfiguredStatement == null)
            {
                throw new ArgumentNullException("modelConfiguredStatement");
            }

            // Only the two if/then/else statement shapes can be deployed. Any other statement type
            // is rejected with an ArgumentException.
            ConfiguredIfThenElseStatement modelIfThenElseStatement = modelConfiguredStatement as ConfiguredIfThenElseStatement;
            if (modelIfThenElseStatement != null)
            {
                return this.BuildIfThenElseField(modelIfThenElseStatement);
            }

            ConfiguredDestinationIfThenElseStatement modelDestinationIfThenElse = modelConfiguredStatement as ConfiguredDestinationIfThenElseStatement;
            if (modelDestinationIfThenElse == null)
            {
                throw new ArgumentException(
                    string.Format(
                    CultureInfo.InvariantCulture, Resources.General_ParameterTypeException, "ModelConfiguredStatement", "ModelConfiguredIfThenElseStatement"));
            }

            return this.BuildDestinationIfThenElseField(modelDestinationIfThenElse);
        }

        /// <summary>
        /// Builds the destination rule conditional field part using the given ConfiguredDestinationIfThenElseStatement object. 
        /// </summary>
        /// <param name="modelConfiguredStatement">ConfiguredDestinationIfThenElseStatement that contains the values to be used to build the conditional field part.</param>
        /// <returns>ConditionalFieldPart that represents the configured destination if then else statement conditions.</returns>
        internal ConditionalFieldPart BuildDestinationIfThenElseField(ConfiguredDestinationIfThenElseStatement modelConfiguredStatement)
        {
            if (modelConfiguredStatement == null)
            {
                throw new ArgumentNullException("modelConfiguredStatement");
            }

            // Only the first If expression and the first Then and Else statements are used; later
            // entries are ignored. A missing If expression throws in HandleIfExpression. A missing
            // Then or Else statement becomes an empty K2Field.
            K2Field ifExpressionConditionHolder = this.HandleIfExpression(modelConfiguredStatement.IfExpressions.FirstOrDefault());
            K2Field thenStatement = this.HandleStatements(modelConfiguredStatement.thenStatements.FirstOrDefault());
            K2Field elseStatement = this.HandleStatements(modelConfiguredStatement.elseStatements.FirstOrDefault());

            ConditionalFieldPart conditionalFieldPart = Factory.CreateConditionalFieldPart(ifExpressionConditionHolder, thenStatement, elseStatement);
            // The view item ties the authoring part back to the model internalId, which
            // BuildIfThenElseStatement reads when the rule is loaded again.
            K2Process.Extensions.AddShapeViewItem(this.ShapesView, "DestinationIfThenElseStatement", conditionalFieldPart, modelConfiguredStatement.internalId);
            return conditionalFieldPart;
        }

        /// <summary>
        /// Builds the rule conditional field part using the given ConfiguredConditionalIfThenElseStatement object. 
        /// </summary>
        /// <param name="modelConfiguredStatement">ConfiguredConditionalIfThenElseStatement that contains the values to be used to build the conditional field part.</param>
        /// <returns>ConditionalFieldPart that represents the configured end if then else statement conditions.</returns>
        internal ConditionalFieldPart BuildIfThenElseField(ConfiguredIfThenElseStatement modelConfiguredStatement)
        {
            if (modelConfiguredStatement == null)
            {
                throw new ArgumentNullException("modelConfiguredStatement");
            }

            // Follows the same rules as the destination variant: the first If expression is
            // required, and the first Then and Else statements are optional.
            K2Field ifExpressionConditionHolder = this.HandleIfExpression(modelConfiguredStatement.IfExpressions.FirstOrDefault());
            K2Field thenStatement = this.HandleStatements(modelConfiguredStatement.thenStatements.FirstOrDefault());
            K2Field elseStatement = this.HandleStatements(modelConfiguredStatement.elseStatements.FirstOrDefault());

            ConditionalFieldPart conditionalFieldPart = Factory.CreateConditionalFieldPart(ifExpressionConditionHolder, thenStatement, elseStatement);
            K2Process.Extensions.AddShapeViewItem(this.ShapesView, "IfThenElseStatement", conditionalFieldPart, modelConfiguredStatement.internalId);

            return conditionalFieldPart;
        }

        /// <summary>
        /// Handles the Given Simple Expression.
        /// </summary>
        /// <param name="modelSimpleExpression">The Simple Expression to handle.</param>
        /// <returns>The Authoring model representation of the ConfiguredSimpleExpression</returns>
        internal ComparisonExpression HandleSimpleExpression(ConfiguredSimpleExpression modelSimpleExpression)
        {
            if (modelSimpleExpression == null)
            {
                throw new ArgumentNullException("modelSimpleExpression");
            }

            // Both operands are converted through their own handlers before UpdateTypes aligns
            // their value types.
            K2Field leftExpressionField = this.CreateAuthoringModel<K2Field>(modelSimpleExpression.leftExpression.value);
            ComparisonOperator logicalOperator = GetSimpleRulesComparisonOperator(modelSimpleExpression.logicalOperator);
            K2Field rightExpressionField = this.CreateAuthoringModel<K2Field>(modelSimpleExpression.rightExpression.value);

            // The left operand must have at least one smart field, because index 0 is read without
            // a check; an empty list throws here. Component id 10004 marks the left side as a
            // string for UpdateTypes.
            UpdateTypes(leftExpressionField, rightExpressionField, modelSimpleExpression.leftExpression.value.smartFields[0].componentId == 10004);

            ComparisonExpression beforeRulesExpression = Factory.CreateComparisonExpression(new ValueExpression(leftExpressionField), logicalOperator, new ValueExpression(rightExpressionField));

            K2Process.Extensions.AddShapeViewItem(this.ShapesView, "SimpleExpression", beforeRulesExpression, modelSimpleExpression.internalId);

            return beforeRulesExpression;
        }

        /// <summary>
        /// Sets each field's ValueType. A single-part field takes its part's type, and any other
        /// part count, including zero, becomes string. When the left side is flagged as a string
        /// and the right side's first part is int or decimal, the left field and its first part are
        /// switched to the right field's type. For example, a string field compared with 5 becomes
        /// an int comparison.
        /// </summary>
        internal void UpdateTypes(K2Field leftK2Field, K2Field rightK2Field, bool leftFieldIsString)
        {
            if (leftK2Field.Parts.Count == 1)
            {
                leftK2Field.ValueType = leftK2Field.Parts[0].ValueType;
            }
            else
            {
                leftK2Field.ValueType = typeof(string);
            }

            if (rightK2Field.Parts.Count == 1)
            {
                rightK2Field.ValueType = rightK2Field.Parts[0].ValueType;
            }
            else
            {
                rightK2Field.ValueType = typeof(string);
            }

            // Reads Parts[0] after the count check. The left field is also assumed to have at
            // least one part, because line 309 indexes it without a check.
            if (leftFieldIsString && rightK2Field.Parts.Count > 0 && rightK2Field.Parts[0].ValueType != null)
            {
                if (rightK2Field.Parts[0].ValueType == typeof(int) || rightK2Field.Parts[0].ValueType == typeof(decimal))
                {
                    leftK2Field.ValueType = rightK2Field.ValueType;
                    // Rewrites the part's type as well, so the comparison sees a consistent type
                    // whether it reads the field or the part.
                    leftK2Field.Parts[0].ValueType = rightK2Field.ValueType;
                }
            }
        }

        /// <summary>
        /// Handles the given task expression.
        /// </summary>
        /// <param name="expression">The task expression.</param>
        /// <returns>The authoring model equivalent of the task expression.</returns>
        internal ComparisonExpression HandleTaskExpressionAsComparisonExpression(ConfiguredExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // Adds a Function FieldPart
            ValueExpression inlineFunctionExpression = new ValueExpression((HandleTaskExpressionAsFunctionFieldPart(expression as ConfiguredTaskExpression)).WrapInK2Field(false));
            ConfiguredTaskExpression modelTaskExpression = expression as ConfiguredTaskExpression;
            // With no operator in the model, the default ComparisonOperator enum value is used.
            ComparisonOperator operatorReference = default(ComparisonOperator);
            if (modelTaskExpression != null && !string.IsNullOrEmpty(modelTaskExpression.logicalOperator))
            {
                operatorReference = GetSimpleRulesComparisonOperator((expression as ConfiguredTaskExpression).logicalOperator);
            }

            // ************ defaulting the operator to equals for now ************
            ValueExpression comparisonBooleanValue = new ValueExpression("True");

            ComparisonExpression newComparisonExpression = Factory.CreateComparisonExpression(inlineFunctionExpression, operatorReference, comparisonBooleanValue);

            K2Process.Extensions.AddShapeViewItem(this.ShapesView, "TaskExpression", newComparisonExpression, expression.internalId);

            return newComparisonExpression;
        }

        /// <summary>
        /// Handles the given task expression.
        /// </summary>
        /// <param name="modelConfiguredTaskExpression">The task expression.</param>
        /// <returns>The authoring model equivalent of the task expression.</returns>
        internal FunctionFieldPart HandleTaskExpressionAsFunctionFieldPart(ConfiguredTaskExpression modelConfiguredTaskExpression)
        {
            if (modelConfiguredTaskExpression == null)
            {
                throw new ArgumentNullException("modelConfiguredTaskExpression");
            }

            ActivityOutcomesFieldPart activityOutcomeFieldPart = new ActivityOutcomesFieldPart();
            activityOutcomeFieldPart.IsList = true;

            // The activity is resolved only after the EventManager raises Completed. At that point
            // the session lookup from model activity internalId to authoring Activity has been
            // filled, which is not yet true while this rule is being built. The throw inside the
            // handler therefore happens at completion time, not here.
            Controller.SessionVariable<EventManager>("EventManager").Completed += (e) =>
            {
                if (modelConfiguredTaskExpression.activityReference == null)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.General_ReferenceNotSet, "activityReference", "modelConfiguredTaskExpression"));
                }

                SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity activity = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity>(Controller, modelConfiguredTaskExpression.activityReference);

                if (activity != null)
                {
                    // The dictionary indexer throws KeyNotFoundException if the activity was never
                    // added to the lookup.
                    activityOutcomeFieldPart.Activity = Controller.SessionVariable<System.Collections.Generic.Dictionary<int, SourceCode.Workflow.Authoring.Activity>>(DefaultProcessHandler.ActivityIdLookupSessionVarName)[activity.internalId];
                }
            };

            // This check runs immediately. Only the activity reference is deferred.
            if (string.IsNullOrWhiteSpace(modelConfiguredTaskExpression.outcomeReference))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.General_ReferenceNotSet, "outcomeReference", "modelConfiguredTaskExpression"));
            }

            SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome outcome = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome>(this.Controller, modelConfiguredTaskExpression.outcomeReference);
            string outcomeTitle = OutcomeHandler.GetOutcomeTitle(Controller, outcome);

            // Valuetypepart doesnt really matter here at this level. Will be overridden by the function.
            FunctionFieldPart customOutcomeInlineFunction = this.CreateListContainsInlineFunction(this.CreateListLastItemInlineFunction(activityOutcomeFieldPart), new ValueTypePart(outcomeTitle));

            if (ShapesView != null)
            {
                // The metadata flag and the two quick references are what
                // BuildModelConfiguredTaskExpressionForDecisionStep reads on load to rebuild the
                // task expression. Without them the decision step cannot be loaded back.
                ShapeViewItem viewData = ShapesView.AddShapeViewItem("DecisionStepInlineFunction", customOutcomeInlineFunction, modelConfiguredTaskExpression.internalId);
                if (viewData != null)
                {
                    viewData.HasDecisionStepRuleMetaData = true;
                    viewData.ShapeSmartFieldData.SmartFieldType = SourceCode.Workflow.Design.SmartFieldTypes.Task;
                    viewData.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString("activityReference", modelConfiguredTaskExpression.activityReference));
                    viewData.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString("outcomeReference", modelConfiguredTaskExpression.outcomeReference));
                }
            }

            return customOutcomeInlineFunction;
        }

        /// <summary>
        /// Create the inline function to call the List.Last function.
        /// </summary>
        /// <param name="values">The container containing the collection(s) of outcome names to search.</param>
        /// <returns>The created function field part.</returns>
        internal FunctionFieldPart CreateListLastItemInlineFunction(ActivityOutcomesFieldPart values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // Uses Object for both the source type and the return type, because the list holds
            // outcome names of no fixed type.
            Type functionReturnAndSourceType = System.Type.GetType("System.Object");

            // List of function inputs
            System.Collections.Generic.List<FunctionInput> listOfinputs = new System.Collections.Generic.List<FunctionInput>();

            // Values function input
            FunctionInput valuesParameter = Factory.CreateFunctionInput(ValuesParameter, functionReturnAndSourceType, values.WrapInK2Field(false));
            listOfinputs.Add(valuesParameter);

            // Expected When Empty function input
            FunctionInput expectedWhenEmpty = Factory.CreateFunctionInput("Expected When Empty", Type.GetType("System.Boolean"), new ValueTypePart(false).WrapInK2Field(false));
            listOfinputs.Add(expectedWhenEmpty);

            // The display name, assembly path and method name together identify the function, and
            // the path must stay in step with LastMethodPath.
            FunctionFieldPart listLastItemInlineFunction = Factory.CreateFunctionFieldPart("Last Item(Values,Expected When Empty)", "SourceCode.Workflow.Functions.Lists, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", LastMethodName, functionReturnAndSourceType, functionReturnAndSourceType, listOfinputs);

            return listLastItemInlineFunction;
        }

        /// <summary>
        /// Create the inline function to call the List.Contains function.
        /// </summary>
        /// <param name="values">The container containing the collection(s) of outcome names to search.</param>
        /// <param name="valueToLocate">The container contain the value to find.</param>
        /// <returns>The created function field part.</returns>
        internal FunctionFieldPart CreateListContainsInlineFunction(K2FieldPart values, ValueTypePart valueToLocate)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            if (valueToLocate == null)
            {
                throw new ArgumentNullException("valueToLocate");
            }

            const string ListContainsPath = "SourceCode.Workflow.Functions.Lists, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
            const string ListContainsName = "Contains";

            // Object is used for the return type and for both inputs.
            Type functionReturnType = Type.GetType("System.Object");

            List<FunctionInput> functionInputs = new List<FunctionInput>();

            // Values function input
            FunctionInput valuesParameter = Factory.CreateFunctionInput(ValuesParameter, functionReturnType, values.WrapInK2Field(false));
            functionInputs.Add(valuesParameter);

            // ValueToLocate function input
            FunctionInput locateParameter = Factory.CreateFunctionInput("Value To Locate", functionReturnType, valueToLocate.WrapInK2Field(false));
            functionInputs.Add(locateParameter);

            FunctionFieldPart listContainsInlineFunction = Factory.CreateFunctionFieldPart("Contains(Values,Value To Locate)", ListContainsPath, ListContainsName, functionReturnType, functionReturnType, functionInputs);

            return listContainsInlineFunction;
        }

        /// <summary>
        /// Handles the group expressions.
        /// </summary>
        /// <param name="groupedExpressions">The grouped expressions.</param>
        /// <returns>A SimpleRuleFieldPart.</returns>
        internal SimpleRuleFieldPart HandleGroupExpressions(IEnumerable<ConfiguredExpression> groupedExpressions)
        {
            if (groupedExpressions == null)
            {
                throw new ArgumentNullException("groupedExpressions");
            }

            SimpleRuleFieldPart expressions = new SimpleRuleFieldPart();
            expressions.Rule = new SourceCode.Workflow.Design.SimpleRules.SimpleRule();

            // Each expression is added in input order as one ExpressionLevelPair, so operator
            // entries sit between comparisons in the same sequence as in the model.
            foreach (ConfiguredExpression expression in groupedExpressions)
            {
                SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair expressionLevelPair = GetExpressionLevelPairForExpression(expression);

                expressions.Rule.Expressions.Add(expressionLevelPair);
            }

            return expressions;
        }

        /// <summary>
        /// Gets the expression level pair for a given expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>A ExpressionLevelPair from the model configured expression.</returns>
        internal SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair GetExpressionLevelPairForExpression(ConfiguredExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            if (expression is ConfiguredSimpleExpression)
            {
                return new SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair(this.HandleSimpleExpression(expression as ConfiguredSimpleExpression));
            }

            if (expression is ConfiguredGroupOperator)
            {
                SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair newGroupOperatorExpression = new SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair(this.HandleComplexOperatorExpression(expression as ConfiguredGroupOperator));

                // Only group operators register their view item here. The other branches register
                // inside their own handlers.
                K2Process.Extensions.AddShapeViewItem(this.ShapesView, "GroupOperator", newGroupOperatorExpression, expression.internalId);

                return newGroupOperatorExpression;
            }

            if (expression is ConfiguredTaskExpression)
            {
                return new SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair(this.HandleTaskExpressionAsComparisonExpression(expression));
            }

            if (expression is ConfiguredComplexLogicalGroupExpression)
            {
                return new SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair(this.GetValueExpressionWrappedSimpleRuleFromGroupExpression(expression as ConfiguredComplexLogicalGroupExpression));
            }

            // An unrecognised expression type becomes an empty pair instead of throwing.
            return new SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair();
        }

        /// <summary>
        /// Gets a value expression wrapping a simple rule for a given configured model expression.
        /// </summary>
        /// <param name="groupExpression">The group expression to handle.</param>
        /// <returns>A ValueExpression containing a simple rule field part.</returns>
        internal ValueExpression GetValueExpressionWrappedSimpleRuleFromGroupExpression(ConfiguredComplexLogicalGroupExpression groupExpression)
        {
            if (groupExpression == null)
            {
                throw new ArgumentNullException("groupExpression");
            }

            // The nested group is wrapped in its own K2Field so that on load
            // GetNestedSimpleRuleFieldPartContainerforGroupExpression can recognise a single
            // SimpleRuleFieldPart and recurse.
            SimpleRuleFieldPart nestedGroupExpression = this.HandleGroupExpressions(groupExpression.expressions);

            K2Field nestedGroup = new K2Field();
            nestedGroup.Parts.Add(nestedGroupExpression);

            K2Process.Extensions.AddShapeViewItem(this.ShapesView, "simpleRuleK2Field", nestedGroup, groupExpression.internalId);

            return new ValueExpression(nestedGroup);
        }

        /// <summary>
        /// Handles the complex operator expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The authoring logical operator.</returns>
        internal SourceCode.Workflow.Design.SimpleRules.LogicalOperator HandleComplexOperatorExpression(ConfiguredGroupOperator expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            return ConvertConfiguredComplexOperator(expression.expressionOperator);
        }

        /// <summary>
        /// Handles the provided if expression.
        /// </summary>
        /// <param name="ifExpression">The if expression.</param>
        /// <returns>A K2Field containing the expression.</returns>
        internal K2Field HandleIfExpression(ConfiguredExpression ifExpression)
        {
            if (ifExpression == null)
            {
                // Every if/then/else must have a condition.
                throw new Exception(Resources.MissingIfThenElse_Error);
            }

            K2Field ifExpressionHolder = new K2Field();
            K2Process.Extensions.AddShapeViewItem(this.ShapesView, "IfExpressions", ifExpressionHolder, ifExpression.internalId);

            // Only a complex logical group fills the holder. Any other expression type yields an
            // empty K2Field that is still registered in the view.
            if (ifExpression is ConfiguredComplexLogicalGroupExpression)
            {
                ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression = ifExpression as ConfiguredComplexLogicalGroupExpression;
                if (modelComplexLogicalGroupExpression != null)
                {
                    // The loop body runs at most once and builds from the whole expressions list,
                    // not from the current item. An empty list therefore leaves the holder without
                    // parts.
                    foreach (ConfiguredExpression configuredExpression in modelComplexLogicalGroupExpression.expressions)
                    {
                        SimpleRuleFieldPart groupExpressions = this.HandleGroupExpressions(modelComplexLogicalGroupExpression.expressions);
                        ifExpressionHolder.Parts.Add(groupExpressions);

                        break;
                    }
                }
            }

            return ifExpressionHolder;
        }

        /// <summary>
        /// Handles all the statetments in the given list.
        /// </summary>
        /// <param name="statement">The starement list.</param>
        /// <returns>A k2field wrapping all the statements in the given list</returns>
        internal K2Field HandleStatements(ConfiguredStatement statement)
        {
            // A missing statement becomes an empty field, so an absent Else branch is allowed.
            if (statement == null)
            {
                return new K2Field();
            }

            K2Field openStatementHolder = new K2Field()
            {
                IsList = true,
            };

            if (statement is ConfiguredOutcomeStatement)
            {
                ConfiguredOutcomeStatement modelConfiguredOutcomeStatement = statement as ConfiguredOutcomeStatement;
                if (modelConfiguredOutcomeStatement != null)
                {
                    // Adds one part per linked outcome, in reference order. Each part gets its own
                    // view item that carries its reference, so the outcome can be recovered on
                    // load.
                    foreach (string id in modelConfiguredOutcomeStatement.linkedOutcomeReferences)
                    {
                        SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome outcome = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome>(Controller, id);

                        ValueTypePart valueTypePart = null;

                        StartOutcome startOutcome = outcome as StartOutcome;
                        if (startOutcome != null)
                        {
                            // A start outcome is stored as its boolean startWorkflow flag, not as
                            // a title.
                            valueTypePart = new ValueTypePart(startOutcome.startWorkflow) { ValueType = typeof(bool) };
                        }
                        else
                        {
                            valueTypePart = new ValueTypePart(OutcomeHandler.GetOutcomeTitle(Controller, outcome));
                        }

                        openStatementHolder.Parts.Add(valueTypePart);

                        if (ShapesView != null)
                        {
                            ShapeViewItem viewData = K2Process.Extensions.AddShapeViewItem(this.ShapesView, "OutcomeRuleValueTypePart", valueTypePart, modelConfiguredOutcomeStatement.internalId);

                            if (viewData != null)
                            {
                                viewData.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(new ShapeItemString("linkedOutcomeReference", id));
                            }
                        }
                    }
                }
            }
            else if (statement is ConfiguredIfThenElseStatement)
            {
                openStatementHolder.Parts.Add(this.BuildIfThenElseField(statement as ConfiguredIfThenElseStatement));
            }
            else if (statement is ConfiguredDestinationIfThenElseStatement)
            {
                openStatementHolder.Parts.Add(this.BuildDestinationIfThenElseField(statement as ConfiguredDestinationIfThenElseStatement));
            }
            else if (statement is ConfiguredDestinationSetStatement)
            {
                ConfiguredDestinationSetStatement modelDestinationSetStatement = statement as ConfiguredDestinationSetStatement;
                List<SourceCode.Workflow.Design.Shapes.UserTaskDestinationSet> authoringDestinationSets = new List<UserTaskDestinationSet>();

                foreach (string id in modelDestinationSetStatement.linkedDestinationSetReferences)
                {
                    DestinationSet destinationSet = this.Controller.ResolveReference<DestinationSet>(id);
                    SourceCode.Workflow.Design.Shapes.UserTaskDestinationSet authoringDestinationSet = this.CreateAuthoringModel<SourceCode.Workflow.Design.Shapes.UserTaskDestinationSet>(destinationSet);
                    authoringDestinationSets.Add(authoringDestinationSet);
                }

                // Replaces the list holder built above with the field returned by the destination
                // set handler.
                openStatementHolder = DestinationSetHandler.WrapDestinationSetIdentifiers(authoringDestinationSets, this.ShapesView, modelDestinationSetStatement.linkedDestinationSetReferences, modelDestinationSetStatement.internalId);
            }
            else if (statement is ConfiguredBooleanStatement)
            {
                ConfiguredBooleanStatement modelBooleanStatement = statement as ConfiguredBooleanStatement;

                openStatementHolder.Parts.Add(new ValueTypePart(modelBooleanStatement.Value));
            }
            else if (statement is ConfiguredReturnStatement)
            {
                openStatementHolder = this.CreateAuthoringModel<K2Field>(statement as ConfiguredReturnStatement);

                // this is a special case where we need to flatten the part list.
                // this is used to unwrap the double part list where we are sorting out clinging and returning a single part list in the statement.
                if (openStatementHolder.Parts.Count == 1 && openStatementHolder.Parts[0].IsList)
                {
                    openStatementHolder.IsList = true;
                }
            }

            return openStatementHolder;
        }

        /// <summary>
        /// Gets the authoring simple rules operator given a model operator string representation.
        /// </summary>
        /// <param name="modelLogicalOperator">String representation of the authoring comparison operator.</param>
        /// <returns>The SimpleRules.ComparisonOperator.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This method does not use the controller.")]
        internal static SourceCode.Workflow.Design.SimpleRules.ComparisonOperator GetSimpleRulesComparisonOperator(string modelLogicalOperator)
        {
            // An empty or whitespace operator throws; any other unknown text falls back to Equals.
            if (string.IsNullOrWhiteSpace(modelLogicalOperator))
            {
                throw new ArgumentNullException("modelLogicalOperator");
            }

            // Matching ignores case, so "lessThan" and "LESSTHAN" map alike. This is the inverse
            // of ConvertComparisonOperator.
            switch (modelLogicalOperator.ToUpperInvariant())
            {
                case "EQUALS":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Equal;

                case "NOTEQUAL":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.NotEqual;

                case "LESSTHAN":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.LessThan;

                case "LESSTHANEQUAL":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.LessThanOrEqual;

                case "GREATERTHAN":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.GreaterThan;

                case "GREATERTHANEQUAL":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.GreaterThanOrEqual;

                case "STARTSWITH":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.StartsWith;

                case "ENDSWITH":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.EndsWith;

                case "CONTAINS":
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Contains;
                // Unknown operator names are treated as Equals and raise no error.
                default:
                    return SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Equal;
            }
        }

        /// <summary>
        /// Converts the Authoring ComparisonOperator to its designer model representation.
        /// </summary>
        /// <param name="comparisonOperator">The authoring comparison operator to convert.</param>
        /// <returns>String representation of the comparison operator.</returns>
        internal string ConvertComparisonOperator(SourceCode.Workflow.Design.SimpleRules.ComparisonOperator comparisonOperator)
        {
            switch (comparisonOperator)
            {
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Equal:
                    return "equals";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.NotEqual:
                    return "notEqual";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.LessThan:
                    return "lessThan";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.LessThanOrEqual:
                    return "lessThanEqual";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.GreaterThan:
                    return "greaterThan";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.GreaterThanOrEqual:
                    return "greaterThanEqual";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.StartsWith:
                    return "startsWith";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.EndsWith:
                    return "endsWith";
                case SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Contains:
                    return "contains";
                default:
                    return "equals";
            }
        }

        /// <summary>
        /// Converts the Authoring ListOperator to its designer model representation.
        /// </summary>
        /// <param name="listOperator">The authoring comparison operator to convert.</param>
        /// <returns>String representation of the comparison operator.</returns>
        internal string ConvertListOperator(SourceCode.Workflow.Design.SimpleRules.ListOperator listOperator)
        {
            // List operators are stored as inclusive comparisons: AtLeast becomes
            // "greaterThanEqual" and AtMost becomes "lessThanEqual". Anything else becomes
            // "equals".
            switch (listOperator)
            {
                case SourceCode.Workflow.Design.SimpleRules.ListOperator.AtLeast:
                    return "greaterThanEqual";
                case SourceCode.Workflow.Design.SimpleRules.ListOperator.AtMost:
                    return "lessThanEqual";
                default:
                    return "equals";
            }
        }

        /// <summary>
        /// Converts the configured complex operator to the authoring complex operator type.
        /// </summary>
        /// <param name="modelComplexOperator">The model configured complex operator</param>
        /// <returns>The authoring complex operator.</returns>
        internal SourceCode.Workflow.Design.SimpleRules.LogicalOperator ConvertConfiguredComplexOperator(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ComplexOperator modelComplexOperator)
        {
            // The value is round-tripped through its name and compared against each member. Any
            // value outside Not and Or, including unknown ones, becomes And.
            if ((ComplexOperator)System.Enum.Parse(typeof(ComplexOperator), modelComplexOperator.ToString()) == ComplexOperator.Not)
            {
                return SourceCode.Workflow.Design.SimpleRules.LogicalOperator.Not;
            }
            else if ((ComplexOperator)System.Enum.Parse(typeof(ComplexOperator), modelComplexOperator.ToString()) == ComplexOperator.Or)
            {
                return SourceCode.Workflow.Design.SimpleRules.LogicalOperator.Or;
            }
            else if ((ComplexOperator)System.Enum.Parse(typeof(ComplexOperator), modelComplexOperator.ToString()) == ComplexOperator.And)
            {
                return SourceCode.Workflow.Design.SimpleRules.LogicalOperator.And;
            }
            else
            {
                return SourceCode.Workflow.Design.SimpleRules.LogicalOperator.And;
            }
        }
        #endregion

        #region Load Rule Field Parts

        /// <summary>
        /// Loads the specified K2 object into the designer model.
        /// </summary>
        /// <param name="persistableObject">A K2 object that is to be represented by the designer model.</param>
        /// <returns>A model object that represents the designer model object.</returns>
        [SuppressMessage("Microsoft.Quality", "CA1309:UseOrdinalStringComparison", Justification = "This comparison is case insensitive")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Method will grow when more rules is added")]
        protected override object Load(PersistableObject persistableObject)
        {
            // Rule types are tested in a fixed order, and the first match wins. Anything unmatched
            // loads as null.
            ExecutableItem executableItemRule = persistableObject as ExecutableItem;
            if (executableItemRule != null)
            {
                ActivityFinishRule activityFinishRule = executableItemRule as ActivityFinishRule;
                if (activityFinishRule != null)
                {
                    return this.LoadActivityFinishRule(activityFinishRule);
                }

                ConditionalDestinationRule conditionalDestinationRule = executableItemRule as ConditionalDestinationRule;
                if (conditionalDestinationRule != null)
                {
                    return this.LoadConditionalDestinationRule(conditionalDestinationRule);
                }

                ConditionalOutcomeActivitySucceedingRule votingCustomeRule = executableItemRule as ConditionalOutcomeActivitySucceedingRule;
                if (votingCustomeRule != null)
                {
                    return this.LoadVotingCustomRule(votingCustomeRule);
                }

                ConditionalMergePrecedingRule conditionalMergePrecedingRule = executableItemRule as ConditionalMergePrecedingRule;
                if (conditionalMergePrecedingRule != null)
                {
                    // The merge rule must have at least one part, and only its first part is
                    // loaded. If that part is not a ConditionalFieldPart, it arrives as null and
                    // LoadMergeRule throws.
                    return this.LoadMergeRule((((K2FieldPart)conditionalMergePrecedingRule.MergeRule.Parts[0]) as ConditionalFieldPart));
                }

                // not exactly sure how start rules or custom rules are handled... they still have no UI, but lets do this anyway.
                ConditionalProcessStartRule conditionalProcessStartRule = executableItemRule as ConditionalProcessStartRule;
                if (conditionalProcessStartRule != null)
                {
                    // The same first-part rule applies to the start rule condition.
                    return this.LoadStartRule((((K2FieldPart)conditionalProcessStartRule.Condition.Parts[0]) as ConditionalFieldPart));
                }
            }
            else if (persistableObject is ConditionalFieldPart)
            {
                return this.LoadConditionalRule(persistableObject as ConditionalFieldPart);
            }

            return null;
        }

        /// <summary>
        /// Builds the configured rule from a conditional field part source.
        /// </summary>
        /// <param name="rule">The authoring conditional field part to load.</param>
        /// <returns>A configured representation of the provided conditional field part.</returns>
        internal ConfiguredConditionalRule LoadConditionalRule(ConditionalFieldPart rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            ConfiguredConditionalRule modelDestinationRule = new ConfiguredConditionalRule();

            // Conditional rules use return statements for Then and Else. If the statement cannot
            // be built, the rule is returned with no statements.
            ConfiguredConditionalIfThenElseStatement modelDestinationIfThenElseStatement = this.BuildIfThenElseStatement<ConfiguredConditionalIfThenElseStatement, ConfiguredReturnStatement>(rule);

            if (modelDestinationIfThenElseStatement != null)
            {
                modelDestinationRule.statements.Add(modelDestinationIfThenElseStatement);
            }

            return modelDestinationRule;
        }

        /// <summary>
        /// Builds the configured Start rule from a Starting rule conditional field part source.
        /// </summary>
        /// <param name="rule">The authoring start conditional field part to load.</param>
        /// <returns>A configured representation of the provided start conditional field part.</returns>
        internal ConfiguredStartRule LoadStartRule(ConditionalFieldPart rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            ConfiguredStartRule modelDestinationRule = new ConfiguredStartRule();

            // Start rules load their branches as outcome statements.
            ConfiguredIfThenElseStatement modelStartRuleIfThenElseStatement = this.BuildIfThenElseStatement<ConfiguredIfThenElseStatement, ConfiguredOutcomeStatement>(rule);

            if (modelStartRuleIfThenElseStatement != null)
            {
                modelDestinationRule.statements.Add(modelStartRuleIfThenElseStatement);
            }

            return modelDestinationRule;
        }

        /// <summary>
        /// Loads the voting custom rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <returns>ConfiguredRule.</returns>
        internal ConfiguredRule LoadVotingCustomRule(ConditionalOutcomeActivitySucceedingRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            ConfiguredRule modelCustomRule = new ConfiguredVotingCustomRule();

            ConfiguredVotingCustomRuleIfThenElseStatement modelCustomVotingIfThenElseStatement = this.BuildIfThenElseStatement<ConfiguredVotingCustomRuleIfThenElseStatement, ConfiguredOutcomeStatement>(
                (((K2FieldPart)rule.Outcomes.Parts[0]) as ConditionalFieldPart));
            if (modelCustomVotingIfThenElseStatement != null)
            {
                modelCustomRule.statements.Add(modelCustomVotingIfThenElseStatement);
            }

            return modelCustomRule;
        }

        /// <summary>
        /// Loads the merge rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <returns>ConfiguredRule.</returns>
        internal ConfiguredMergeRule LoadMergeRule(ConditionalFieldPart rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            ConfiguredMergeRule modelMergeRule = new ConfiguredMergeRule();

            ConfiguredMergeRuleIfThenElseStatement modelMergeVotingIfThenElseStatement = this.BuildIfThenElseStatement<ConfiguredMergeRuleIfThenElseStatement, ConfiguredMergeStatement>(rule);
            if (modelMergeVotingIfThenElseStatement != null)
            {
                modelMergeRule.statements.Add(modelMergeVotingIfThenElseStatement);
            }

            return modelMergeRule;
        }

        /// <summary>
        /// Loads the provided activity finish rule.
        /// </summary>
        /// <param name="activityFinishRule">ActivityFinishRule to be handled.</param>
        /// <returns>A RuleHandler representation of the activityFinishRule.</returns>
        internal ConfiguredRule LoadActivityFinishRule(ActivityFinishRule activityFinishRule)
        {
            if (activityFinishRule == null)
            {
                throw new ArgumentNullException("activityFinishRule");
            }
            ConfiguredDecisionRule modelDecisionRule = new ConfiguredDecisionRule();
            ConfiguredIfThenElseStatement modelDecisionStatement = default(ConfiguredIfThenElseStatement);
            ConditionalOutcomeActivityFinishRule conditionalFieldPart = activityFinishRule as ConditionalOutcomeActivityFinishRule;
            // Only a rule with exactly one outcome part is loaded. Otherwise an empty decision
            // rule is returned.
            if (conditionalFieldPart != null && conditionalFieldPart.Outcomes.Parts.Count == 1)
            {
                ConditionalFieldPart earlyIfThenElseCondition = conditionalFieldPart.Outcomes.Parts[0] as ConditionalFieldPart;
                // The condition must have a view item, because its internalId is needed even for
                // an empty rule.
                ShapeViewItem viewData = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(earlyIfThenElseCondition);

                if (viewData == null)
                {
                    throw new Exception(string.Format(Resources.General_ViewNotFoundError, "conditionalFieldPart"));
                }

                // An if/then/else with no condition and no branches loads as a bare statement,
                // keeping only its id and directive.
                if (earlyIfThenElseCondition.Condition.Parts.Count == 0 && earlyIfThenElseCondition.Then.Parts.Count == 0 && earlyIfThenElseCondition.Else.Parts.Count == 0)
                {
                    modelDecisionStatement = new ConfiguredIfThenElseStatement();
                    modelDecisionStatement.directive = IfThenElseStatementDirective;
                    modelDecisionStatement.internalId = viewData.InternalId;
                }
                else
                {
                    modelDecisionStatement = this.BuildIfThenElseStatement<ConfiguredIfThenElseStatement, ConfiguredOutcomeStatement>(earlyIfThenElseCondition);
                }

                modelDecisionRule.statements.Add(modelDecisionStatement);
            }

            return modelDecisionRule;
        }

        /// <summary>
        /// Loads the conditional destination rule from the provided K2Field
        /// </summary>
        /// <param name="destinationRule">Destination rule to load.</param>
        /// <returns>Configured Rule contining configured statements.</returns>
        internal ConfiguredRule LoadConditionalDestinationRule(ConditionalDestinationRule destinationRule)
        {
            if (destinationRule == null)
            {
                throw new ArgumentNullException("destinationRule");
            }

            // An empty destinations field returns null, not an empty rule.
            if (!K2Field.IsNullOrEmpty(destinationRule.Destinations))
            {
                return this.GetConditionalDestinationRule((((K2FieldPart)destinationRule.Destinations.Parts[0]) as ConditionalFieldPart));
            }

            return null;
        }

        /// <summary>
        /// Gets the conditional destination rule by from a ConditionalFieldPart authoring rule.
        /// This is the inverse of CreateDestinationRuleConditionalFieldPart.
        /// </summary>
        /// <param name="rule">The authoring rule to adapt.</param>
        /// <returns>A destination rule configured from the specified authoring rule.</returns>
        internal ConfiguredDestinationRule GetSimpleDestinationRule(SourceCode.Workflow.Design.SimpleRules.SimpleRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            ConfiguredDestinationRule modelDestinationRule = new ConfiguredDestinationRule();

            ConditionalFieldPart ruleConditionalFieldPart = this.GetDestinationSetRuleConditionalFieldPart(rule);
            // A rule without a condition gets the default empty template. A condition whose first
            // part is not a SimpleRuleFieldPart leaves the rule with no statements.
            if (ruleConditionalFieldPart != null && ruleConditionalFieldPart.Condition != null && ruleConditionalFieldPart.Condition.Parts.Count > 0)
            {
                if (ruleConditionalFieldPart.Condition.Parts[0] is SimpleRuleFieldPart)
                {
                    ConfiguredDestinationIfThenElseStatement modelDestinationIfThenElseStatement = this.BuildIfThenElseStatement<ConfiguredDestinationIfThenElseStatement, ConfiguredDestinationSetStatement>(ruleConditionalFieldPart);
                    modelDestinationRule.statements.Add(modelDestinationIfThenElseStatement);
                }
            }
            else
            {
                this.BuildEmptyModelDestinationRule(modelDestinationRule);
            }

            return modelDestinationRule;
        }

        /// <summary>
        /// Gets the conditional destination rule by loading a previously saved authoring condition.
        /// </summary>
        /// <param name="field">The authoring condition to load.</param>
        /// <returns>A configured representation of the provided condition.</returns>
        internal ConfiguredDestinationRule GetConditionalDestinationRule(ConditionalFieldPart field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            ConfiguredDestinationRule modelDestinationRule = new ConfiguredDestinationRule();

            ConfiguredDestinationIfThenElseStatement modelDestinationIfThenElseStatement = this.BuildIfThenElseStatement<ConfiguredDestinationIfThenElseStatement, ConfiguredDestinationSetStatement>(field);
            // BuildIfThenElseStatement never returns null for this type, because it either builds
            // the statement or throws.
            modelDestinationRule.statements.Add(modelDestinationIfThenElseStatement);

            return modelDestinationRule;
        }

        /// <summary>
        /// Builds an empty destination rule, when model has no destination rule.
        /// </summary>
        /// <param name="modelDestinationRule">The model destination rule to build out.</param>
        internal void BuildEmptyModelDestinationRule(ConfiguredDestinationRule modelDestinationRule)
        {
            if (modelDestinationRule == null)
            {
                throw new ArgumentNullException("modelDestinationRule");
            }

            // Every placeholder element uses internalId 1. The template has an Equals comparison
            // with no operands and empty Then and Else destination sets.
            ConfiguredDestinationIfThenElseStatement modelDestinationIfThenElseStatement = new ConfiguredDestinationIfThenElseStatement() { internalId = 1 };

            ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression = new ConfiguredComplexLogicalGroupExpression() { internalId = 1, directive = GroupExpressionDirective };

            ConfiguredSimpleExpression modelSimpleExpression = new ConfiguredSimpleExpression()
            {
                logicalOperator = this.ConvertComparisonOperator(SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Equal),
                directive = SimpleExpressionDirective,
                internalId = 1
            };

            modelComplexLogicalGroupExpression.expressions.Add(modelSimpleExpression);
            modelDestinationIfThenElseStatement.IfExpressions.Add(modelComplexLogicalGroupExpression);
            modelDestinationIfThenElseStatement.thenStatements.Add(new ConfiguredDestinationSetStatement() { directive = DestinationSetDirective, internalId = 1 });
            modelDestinationIfThenElseStatement.elseStatements.Add(new ConfiguredDestinationSetStatement() { directive = DestinationSetDirective, internalId = 1 });
            modelDestinationRule.statements.Add(modelDestinationIfThenElseStatement);
        }

        /// <summary>
        /// Builds IfThenElse Configured Statements from an authoring conditional field part statement model.
        /// This is the inverse of PersistIfThenElseFieldTypePartStatement.
        /// </summary>
        /// <typeparam name="T">The type of IfThenElse Configured statement to build.</typeparam>
        /// <typeparam name="U">The type to use for then and else statements.</typeparam>
        /// <param name="conditionalFieldPart">The field part to adapt.</param>
        /// <returns>A configured representation of the specified authoring field part.</returns>        
        internal T BuildIfThenElseStatement<T, U>(ConditionalFieldPart conditionalFieldPart)
        {
            if (conditionalFieldPart == null)
            {
                throw new ArgumentNullException("conditionalFieldPart");
            }

            // The part must have been registered in the ShapesView, either when it was deployed or
            // when it was loaded. A missing view item throws, because the statement id comes from
            // it.
            ShapeViewItem viewDataItem = ShapesView.ItemData.GetViewItem<ShapeViewItem>(conditionalFieldPart);

            if (viewDataItem != null)
            {
                // The condition and both branches are built before the statement itself, so any
                // nested if/then/else is fully built first.
                ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression = this.BuildComplexLogicalGroupExpression(conditionalFieldPart.Condition);
                ConfiguredStatement thenStatement = this.GetConfiguredStatement<T, U>(conditionalFieldPart.Then);
                ConfiguredStatement elseStatement = this.GetConfiguredStatement<T, U>(conditionalFieldPart.Else);
                dynamic configuredIfThenElseStatement = null;

                // Only these five statement types are supported; any other T returns default(T).
                // The dynamic variable lets one populate call serve all five, because they share
                // no typed base exposing the lists.
                Type paramType = typeof(T);
                if (paramType == typeof(ConfiguredDestinationIfThenElseStatement))
                {
                    configuredIfThenElseStatement = new ConfiguredDestinationIfThenElseStatement();
                    (configuredIfThenElseStatement as ConfiguredDestinationIfThenElseStatement).internalId = viewDataItem.InternalId;
                    (configuredIfThenElseStatement as ConfiguredDestinationIfThenElseStatement).directive = IfThenElseStatementDirective;
                }
                else if (paramType == typeof(ConfiguredConditionalIfThenElseStatement))
                {
                    configuredIfThenElseStatement = new ConfiguredConditionalIfThenElseStatement();
                    (configuredIfThenElseStatement as ConfiguredConditionalIfThenElseStatement).internalId = viewDataItem.InternalId;
                    (configuredIfThenElseStatement as ConfiguredConditionalIfThenElseStatement).directive = IfThenElseStatementDirective;
                }
                else if (paramType == typeof(ConfiguredIfThenElseStatement))
                {
                    configuredIfThenElseStatement = new ConfiguredIfThenElseStatement();
                    (configuredIfThenElseStatement as ConfiguredIfThenElseStatement).internalId = viewDataItem.InternalId;
                    (configuredIfThenElseStatement as ConfiguredIfThenElseStatement).directive = IfThenElseStatementDirective;
                }
                else if (paramType == typeof(ConfiguredVotingCustomRuleIfThenElseStatement))
                {
                    configuredIfThenElseStatement = new ConfiguredVotingCustomRuleIfThenElseStatement();
                    (configuredIfThenElseStatement as ConfiguredVotingCustomRuleIfThenElseStatement).internalId = viewDataItem.InternalId;
                    (configuredIfThenElseStatement as ConfiguredVotingCustomRuleIfThenElseStatement).directive = IfThenElseStatementDirective;
                }
                else if (paramType == typeof(ConfiguredMergeRuleIfThenElseStatement))
                {
                    configuredIfThenElseStatement = new ConfiguredMergeRuleIfThenElseStatement();
                    (configuredIfThenElseStatement as ConfiguredMergeRuleIfThenElseStatement).internalId = viewDataItem.InternalId;
                    (configuredIfThenElseStatement as ConfiguredMergeRuleIfThenElseStatement).directive = IfThenElseStatementDirective;
                }

                if (configuredIfThenElseStatement != null)
                {
                    this.PopulateIfThenElseStatement(configuredIfThenElseStatement, modelComplexLogicalGroupExpression, thenStatement, elseStatement);
                    return (T)configuredIfThenElseStatement;
                }
            }
            else
            {
                throw new Exception(string.Format(Resources.General_ViewNotFoundError, "conditionalFieldPart"));
            }

            return default(T);
        }

        /// <summary>
        /// Populates the provided IfThenElse statement type with the provided Configured Statement Objects. 
        /// </summary>
        /// <param name="ifThenElseStatement">Object of IfThenElse statement type(ConfiguredIfThenElseStatement, ConfiguredConditionalIfThenElseStatement or ConfiguredDestinationIfThenElseStatement.</param>
        /// <param name="modelComplexLogicalGroupExpression">Complex Logical Expression for the If Condition.</param>
        /// <param name="thenStatement">Then Statement.</param>
        /// <param name="elseStatement">Else Statement.</param>
        internal void PopulateIfThenElseStatement(object ifThenElseStatement, ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression, ConfiguredStatement thenStatement, ConfiguredStatement elseStatement)
        {
            // Set the If, Then and Else statement values
            PropertyInfo[] properties = ifThenElseStatement.GetType().GetProperties();

            // Null parts are skipped, leaving the matching list empty.
            if (modelComplexLogicalGroupExpression != null)
            {
                this.SetListPropertyValue<ConfiguredExpression>(properties, IfExpressions, ifThenElseStatement, modelComplexLogicalGroupExpression);
            }
            if (thenStatement != null)
            {
                this.SetListPropertyValue<ConfiguredStatement>(properties, ThenStatements, ifThenElseStatement, thenStatement);
            }
            if (elseStatement != null)
            {
                this.SetListPropertyValue<ConfiguredStatement>(properties, ElseStatements, ifThenElseStatement, elseStatement);
            }
        }

        /// <summary>
        /// Sets the Value for the specified List Property. 
        /// </summary>
        /// <typeparam name="U">Property Type.</typeparam>
        /// <param name="properties">List of PropertyInfo for the object.</param>
        /// <param name="propertyName">Name of the List Property.</param>
        /// <param name="target">Object containing the List Property.</param>
        /// <param name="value">Ekement to be set in the List Property.</param>
        internal void SetListPropertyValue<U>(PropertyInfo[] properties, string propertyName, object target, object value) where U : Component, new()
        {
            // The name match is case-sensitive. If the property is not found, or is not a
            // VariantListCollection of U, nothing is added and no error is raised.
            PropertyInfo property = properties.FirstOrDefault(p => p.Name.Equals(propertyName));

            VariantListCollection<U> container = property?.GetValue(target) as VariantListCollection<U>;

            if (container != null)
            {
                container.Add(value);
            }
        }

        /// <summary>
        /// Builds a complex representation of the provided condition.
        /// </summary>
        /// <param name="condition">The authoring condition to adapt.</param>
        /// <returns>A complex configured representation of the specified authoring condition.</returns>
        internal ConfiguredComplexLogicalGroupExpression BuildComplexLogicalGroupExpression(K2Field condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException("condition");
            }

            ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression = new ConfiguredComplexLogicalGroupExpression();
            modelComplexLogicalGroupExpression.directive = GroupExpressionDirective;

            // The condition field keeps the id of its view item. Without one, the id stays at its
            // default.
            ShapeViewItem modelKey = ShapesView.ItemData.GetViewItem<ShapeViewItem>(condition);
            if (modelKey != null)
            {
                modelComplexLogicalGroupExpression.internalId = modelKey.InternalId;
            }

            // Only the first part is used. A SimpleRuleFieldPart is treated as a rule condition,
            // and a FunctionFieldPart as a decision-step task. An empty condition or any other
            // part type returns null, and the statement is then built without an If expression.
            if (condition.Parts.Count > 0)
            {
                K2FieldPart fieldPart = condition.Parts[0];

                SimpleRuleFieldPart simpleRuleFieldPart = fieldPart as SimpleRuleFieldPart;
                if (simpleRuleFieldPart != null)
                {
                    return this.BuildModelConfiguredComplexLogicalGroupExpressionForRuleFieldParts(modelComplexLogicalGroupExpression, simpleRuleFieldPart);
                }

                FunctionFieldPart functionFieldPart = fieldPart as FunctionFieldPart;
                if (functionFieldPart != null)
                {
                    return this.BuildComplexLogicalGroupExpressionForDecisionStep(modelComplexLogicalGroupExpression, functionFieldPart);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds an decision rule expression to the model based upon the provided expression level pair.
        /// </summary>
        /// <param name="leftOrRightExpression">The expression level pair containing the expression for either the left or right side of an expression.</param>
        /// <param name="modelComplexLogicalGroupExpression">The expression level pair containing the expression for either the left or right side of an expression.</param>
        /// <returns>True if a decision rule was processed. False if not.</returns>
        internal bool AddDecisionRuleExpressionFromExpressionLevelPair(SourceCode.Workflow.Design.SimpleRules.Expression leftOrRightExpression, ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression)
        {
            // Defaults to Equals when no operator is given.
            return this.AddDecisionRuleExpressionFromExpressionLevelPair(leftOrRightExpression, modelComplexLogicalGroupExpression, SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Equal);
        }

        /// <summary>
        /// Adds an decision rule expression to the model based upon the provided expression level pair.
        /// </summary>
        /// <param name="leftOrRightExpression">The expression level pair containing the expression for either the left or right side of an expression.</param>
        /// <param name="modelComplexLogicalGroupExpression">The expression level pair containing the expression for either the left or right side of an expression.</param>
        /// <param name="operatorExpression">The comparison operator used to check the equality of the function part.</param>
        /// <returns>True if a decision rule was processed. False if not.</returns>
        internal bool AddDecisionRuleExpressionFromExpressionLevelPair(SourceCode.Workflow.Design.SimpleRules.Expression leftOrRightExpression, ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression, SourceCode.Workflow.Design.SimpleRules.ComparisonOperator operatorExpression)
        {
            // Returns true only for a single-part function operand whose view item carries
            // decision-step metadata. It still returns true if no task expression could be built,
            // so the caller does not add a simple expression in its place.
            if (this.ShapesView != null)
            {
                ValueExpression leftExpression = leftOrRightExpression as ValueExpression;
                if (leftExpression != null && leftExpression.Value != null && leftExpression.Value.Parts.Count == 1)
                {
                    FunctionFieldPart conditionFunctionFieldPart = leftExpression.Value.Parts[0] as FunctionFieldPart;
                    if (conditionFunctionFieldPart != null)
                    {
                        ShapeViewItem viewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(conditionFunctionFieldPart);
                        if (viewItem != null && viewItem.HasDecisionStepRuleMetaData)
                        {
                            ConfiguredTaskExpression newConfiguredTaskExpression = BuildModelConfiguredTaskExpressionForDecisionStep(conditionFunctionFieldPart, operatorExpression);

                            if (newConfiguredTaskExpression != null)
                            {
                                modelComplexLogicalGroupExpression.expressions.Add(newConfiguredTaskExpression);
                            }

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a GroupExpression (used in case of Boolean operations like AND, OR, etc.) as part of Complex Logical Grouping
        /// based on the the provided expression level pair.
        /// </summary>
        /// <param name="expressionLevelPair">The expression level pair to be processed.</param>
        /// <param name="modelComplexLogicalGroupExpression">The complex logical group expression being built.</param>
        internal void BuildGroupOperatorFromExpression(SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair expressionLevelPair, ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression)
        {
            if (expressionLevelPair == null)
            {
                throw new ArgumentNullException("expressionLevelPair");
            }

            if (modelComplexLogicalGroupExpression == null)
            {
                throw new ArgumentNullException("modelComplexLogicalGroupExpression");
            }

            SourceCode.Workflow.Design.SimpleRules.Operator myLogicalGroupOperator = expressionLevelPair.Exp as SourceCode.Workflow.Design.SimpleRules.Operator;
            if (myLogicalGroupOperator != null)
            {
                ConfiguredGroupOperator newConfiguredGroupOperator = new ConfiguredGroupOperator();

                // The operator's view item is looked up by its ExpressionLevelPair, matching how
                // it was registered on deploy.
                ShapeViewItem viewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(expressionLevelPair);
                if (viewItem != null)
                {
                    newConfiguredGroupOperator.internalId = viewItem.InternalId;
                }

                newConfiguredGroupOperator.directive = GroupBooleanOperatorDirective;
                newConfiguredGroupOperator.expressionOperator = this.ConvertLogicalOperator(myLogicalGroupOperator.Op);
                modelComplexLogicalGroupExpression.expressions.Add(newConfiguredGroupOperator);
            }
        }

        /// <summary>
        /// Builds an Expression (Single Boolean Condition) from an ComparisonExpression part and adds it to a ConfiguredComplexLogicalGroupExpression.
        /// </summary>
        /// <param name="comparisonExpression">The comparison expression.</param>
        /// <param name="modelComplexLogicalGroupExpression">The model complex logical group expression to contain the comparison.</param>
        internal void BuildModelExpressionFromComparisonExpression(SourceCode.Workflow.Design.SimpleRules.ComparisonExpression comparisonExpression, ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression)
        {
            if (comparisonExpression == null)
            {
                throw new ArgumentNullException("comparisonExpression");
            }

            if (modelComplexLogicalGroupExpression == null)
            {
                throw new ArgumentNullException("modelComplexLogicalGroupExpression");
            }

            // The left side is tried first and the right side only if the left is not a decision
            // step, so a task can sit on either side. When neither side is one, the comparison is
            // loaded as a regular expression.
            bool decisionRulePartProcessed = this.AddDecisionRuleExpressionFromExpressionLevelPair(comparisonExpression.Left, modelComplexLogicalGroupExpression, comparisonExpression.Operator);

            if (!decisionRulePartProcessed)
            {
                decisionRulePartProcessed = this.AddDecisionRuleExpressionFromExpressionLevelPair(comparisonExpression.Right, modelComplexLogicalGroupExpression, comparisonExpression.Operator);
            }

            if (!decisionRulePartProcessed)
            {
                ConfiguredExpression newConfiguredTaskExpression = this.BuildModelExpression(comparisonExpression);

                modelComplexLogicalGroupExpression.expressions.Add(newConfiguredTaskExpression);
            }
        }

        /// <summary>
        /// Builds an Expression (Multiple Boolean Condition) from an ComporisonListExpression part and adds it to a ConfiguredComplexLogicalGroupExpression.
        /// </summary>
        /// <param name="comparisonListExpression">ComporisonListExpression part to parse.</param>
        /// <param name="modelComplexLogicalGroupExpression">Contains all the logical expression for a rule.</param>
        internal void BuildModelExpressionFromComparisonListExpression(SourceCode.Workflow.Design.SimpleRules.ComparisonListExpression comparisonListExpression, ConfiguredComplexLogicalGroupExpression modelComplexLogicalGroupExpression)
        {
            if (comparisonListExpression == null)
            {
                throw new ArgumentNullException("comparisonListExpression");
            }

            if (modelComplexLogicalGroupExpression == null)
            {
                throw new ArgumentNullException("modelComplexLogicalGroupExpression");
            }

            ConfiguredExpression newExpression = this.BuildModelExpression(comparisonListExpression);
            if (newExpression != null)
            {
                modelComplexLogicalGroupExpression.expressions.Add(newExpression);
            }
        }

        /// <summary>
        /// Gets the nested simple rule field part that provides the complex logical grouping.
        /// </summary>
        /// <param name="valueExpression">The expression holding the field part.</param>
        /// <returns>The nested K2 field containing the SimpleRuleFieldPart.</returns>
        internal K2Field GetNestedSimpleRuleFieldPartContainerforGroupExpression(ValueExpression valueExpression)
        {
            if (valueExpression == null)
            {
                throw new ArgumentNullException("valueExpression");
            }

            // Only a field that holds exactly one SimpleRuleFieldPart counts as a nested group.
            if (valueExpression != null && valueExpression.Value?.Parts?.Count == 1 && valueExpression.Value.Parts[0] is SimpleRuleFieldPart)
            {
                return valueExpression.Value as K2Field;
            }

            return null;
        }

        /// <summary>
        /// Builds the model configured complex logical group expression for rule field parts.
        /// </summary>
        /// <param name="modelGroupExpression">The model group expression.</param>
        /// <param name="part">The authoring model field part.</param>
        /// <returns>Populated modelGroupExpression condition.</returns>
        internal ConfiguredComplexLogicalGroupExpression BuildModelConfiguredComplexLogicalGroupExpressionForRuleFieldParts(ConfiguredComplexLogicalGroupExpression modelGroupExpression, SimpleRuleFieldPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            if (modelGroupExpression == null)
            {
                throw new ArgumentNullException("modelGroupExpression");
            }

            if (part.Rule != null)
            {
                SourceCode.Workflow.Design.SimpleRules.SimpleRule simpleRuleFieldPart = part.Rule;
                if (simpleRuleFieldPart.Expressions != null)
                {
                    foreach (SourceCode.Workflow.Design.SimpleRules.ExpressionLevelPair expressionLevelPair in simpleRuleFieldPart.Expressions)
                    {
                        // Exact type checks are used, so subclasses of these expression types fall
                        // through to the group-operator branch. That branch adds something only
                        // for Operator instances.
                        if (expressionLevelPair.Exp.GetType() == typeof(SourceCode.Workflow.Design.SimpleRules.ComparisonExpression))
                        {
                            //// Comparison Expressions
                            this.BuildModelExpressionFromComparisonExpression(expressionLevelPair.Exp as SourceCode.Workflow.Design.SimpleRules.ComparisonExpression, modelGroupExpression);
                        }
                        else if (expressionLevelPair.Exp.GetType() == typeof(SourceCode.Workflow.Design.SimpleRules.ComparisonListExpression))
                        {
                            //// Comparison List Expression
                            this.BuildModelExpressionFromComparisonListExpression(expressionLevelPair.Exp as SourceCode.Workflow.Design.SimpleRules.ComparisonListExpression, modelGroupExpression);
                        }
                        else if (expressionLevelPair.Exp.GetType() == typeof(SourceCode.Workflow.Design.SimpleRules.ValueExpression))
                        {
                            K2Field nestedSimpleRuleFieldPartContainer = this.GetNestedSimpleRuleFieldPartContainerforGroupExpression(expressionLevelPair.Exp as ValueExpression);

                            if (nestedSimpleRuleFieldPartContainer != null)
                            {
                                // Nested groups recurse through BuildComplexLogicalGroupExpression
                                // and are added even if the result is null.
                                ConfiguredComplexLogicalGroupExpression newComplexGroupExpression = this.BuildComplexLogicalGroupExpression(nestedSimpleRuleFieldPartContainer);
                                modelGroupExpression.expressions.Add(newComplexGroupExpression);
                            }
                        }
                        else
                        {
                            //// Complex Logical Grouping
                            this.BuildGroupOperatorFromExpression(expressionLevelPair, modelGroupExpression);
                        }
                    }
                }
            }

            return modelGroupExpression;
        }

        /// <summary>
        /// Builds an Expression from the ComparisonListExpression part.
        /// </summary>
        /// <param name="expression">The ComparisonListExpression part to parse.</param>
        /// <returns>ConfiguredExpression. Model Expression for the passed ComparisonListExpression. Returns NULL if unable to parse the Expression.</returns>
        internal ConfiguredExpression BuildModelExpression(SourceCode.Workflow.Design.SimpleRules.Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // The kind of expression is chosen from its view item. A voting rule item selects a
            // voting expression, a merge activity item selects a merge expression, and otherwise,
            // or without a view item, a simple comparison is built.
            ShapeViewItem viewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(expression);

            if (viewItem != null)
            {
                ShapeClientEventItem clientEventItem = viewItem.ShapeEventItemData as ShapeClientEventItem;
                if (clientEventItem != null)
                {
                    ShapeVotingRuleItem shapeCustomRuleItem = clientEventItem.ShapeVotingRuleItem;

                    if (shapeCustomRuleItem != null)
                    {
                        VotingExpressionType expressionType = shapeCustomRuleItem.VotingExpressionType;
                        if (expressionType == VotingExpressionType.Responses)
                        {
                            // Any voting type other than VotingResult is loaded as a this-response
                            // expression.
                            return this.BuildVotingResponseExpression(expression as SourceCode.Workflow.Design.SimpleRules.ComparisonListExpression, viewItem, shapeCustomRuleItem);
                        }
                        else
                        {
                            return this.BuildlVotingThisResponseExpression(expression as SourceCode.Workflow.Design.SimpleRules.ComparisonListExpression, viewItem, shapeCustomRuleItem);
                        }
                    }
                }
                else
                {
                    ShapeMergeActivityItem activityItem = viewItem.ShapeActivityItem as ShapeMergeActivityItem;
                    if (activityItem != null)
                    {
                        return this.BuildModelMergeExpression(viewItem, activityItem);
                    }
                    else
                    {
                        return this.BuildSimpleExpression(viewItem, expression as SourceCode.Workflow.Design.SimpleRules.ComparisonExpression);
                    }
                }
            }
            else
            {
                // Without a view item the simple expression keeps no id or directive.
                return this.BuildSimpleExpression(null, expression as SourceCode.Workflow.Design.SimpleRules.ComparisonExpression);
            }

            return null;
        }

        /// <summary>
        /// Builds the model merge expression.
        /// </summary>
        /// <param name="viewItem">The view item to represent a merge expression.</param>
        /// <param name="activityItem">The activity item to create a merge expression from.</param>
        /// <returns>The created merge expression.</returns>
        internal ConfiguredMergeExpression BuildModelMergeExpression(ShapeViewItem viewItem, ShapeMergeActivityItem activityItem)
        {
            if (viewItem == null)
            {
                throw new ArgumentNullException("viewItem");
            }

            if (activityItem == null)
            {
                throw new ArgumentNullException("activityItem");
            }

            ShapeMergeRuleItem shapeMergeRuleItem = activityItem.MergeRuleItem;
            if (shapeMergeRuleItem == null)
            {
                throw new Exception(string.Format(RuleHandlerResources.LoadShapeError, "MergeRuleItem"));
            }

            ConfiguredMergeExpression modelMergeExpression = new ConfiguredMergeExpression();
            modelMergeExpression.internalId = viewItem.InternalId;
            modelMergeExpression.directive = DirectiveMergeExpression;
            modelMergeExpression.pathTitle = shapeMergeRuleItem.LeftTitle;
            // The right side is stored as its string form.
            modelMergeExpression.state = shapeMergeRuleItem.Right.ToString();
            modelMergeExpression.pathReference = shapeMergeRuleItem.LeftReference;

            return modelMergeExpression;
        }

        /// <summary>
        /// Builds a ConfiguredSimpleExpression from a SimpleRules.ComparisonExpression.
        /// </summary>
        /// <param name="shapeViewItem">The ShapeViewItem containing the details.</param>
        /// <param name="expression">The ComparisonExpression to parse.</param>
        /// <returns>ConfiguredSimpleExpression. Model Expression that represents the ComparisonExpression part. Returns NULL if unable to create the expression.</returns>
        internal ConfiguredSimpleExpression BuildSimpleExpression(ShapeViewItem shapeViewItem, SourceCode.Workflow.Design.SimpleRules.ComparisonExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            ////Default Voting event or Decision Step or Activity Condition can generate simple comparison expression
            ConfiguredSimpleExpression modelSimpleComparisonExpression = new ConfiguredSimpleExpression();
            // The id and directive are set only when there is a view item, so expressions without
            // one are saved with default values.
            if (shapeViewItem != null)
            {
                modelSimpleComparisonExpression.internalId = shapeViewItem.InternalId;
                modelSimpleComparisonExpression.directive = SimpleExpressionDirective;
            }

            // An operand that is not a ValueExpression loads as a null end point.
            modelSimpleComparisonExpression.leftExpression = this.GetConfiguredEndPoint(expression.Left);
            modelSimpleComparisonExpression.rightExpression = this.GetConfiguredEndPoint(expression.Right);
            modelSimpleComparisonExpression.logicalOperator = this.ConvertComparisonOperator(expression.Operator);

            return modelSimpleComparisonExpression;
        }

        /// <summary>
        /// Creates the configured custom rule expression from an authoring custom rule expression.
        /// </summary>
        /// <param name="expression">A voting rule described by a comparison list authoring expression.</param>
        /// <param name="shapeViewItem">The viewItem that described the expression.</param>
        /// <param name="shapeRuleItem">The shape rule item of the viewItem.</param>
        /// <returns>A configured representation of the expression.</returns>
        internal ConfiguredVotingResponseExpression BuildVotingResponseExpression(SourceCode.Workflow.Design.SimpleRules.ComparisonListExpression expression, ShapeViewItem shapeViewItem, ShapeVotingRuleItem shapeRuleItem)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            if (shapeRuleItem == null)
            {
                throw new ArgumentNullException("shapeRuleItem");
            }

            if (shapeViewItem == null)
            {
                throw new ArgumentNullException("shapeViewItem");
            }

            ConfiguredVotingResponseExpression modelConfiguredVotingResponseExpression = new ConfiguredVotingResponseExpression();
            modelConfiguredVotingResponseExpression.internalId = shapeViewItem.InternalId;
            modelConfiguredVotingResponseExpression.leftOperandType = shapeRuleItem.LeftOperandType.ToString();

            // A count value is loaded only for the Count operand type. Every other type gets an
            // empty expression.
            if (shapeRuleItem.LeftOperandType == LeftOperandType.Count)
            {
                modelConfiguredVotingResponseExpression.leftOperandValue = this.CreateModelObject<Expression>(
                    (expression.Count as ValueExpression).Value,
                    ShapesView,
                    base.ProcessView);
            }
            else
            {
                modelConfiguredVotingResponseExpression.leftOperandValue = new Expression();
            }

            modelConfiguredVotingResponseExpression.directive = VotingResponseDirective;
            modelConfiguredVotingResponseExpression.logicalOperator = shapeRuleItem.LogicalOperatorType.ToString();
            // The cast to ComparisonExpression assumes the list expression derives from it.
            modelConfiguredVotingResponseExpression.spetialOperator = this.ConvertComparisonOperator(((SourceCode.Workflow.Design.SimpleRules.ComparisonExpression)expression).Operator);

            return modelConfiguredVotingResponseExpression;
        }

        /// <summary>
        /// Creates the configured 'this response' expression from an authoring 'this response' expression.
        /// </summary>
        /// <param name="expression">A this response described by a comparison list authoring expression.</param>
        /// <param name="shapeViewItem">The viewItem that described the expression.</param>
        /// <param name="shapeRuleItem">The shape rule item of the viewItem.</param>
        /// <returns>A configured representation of the expression.</returns>
        internal ConfiguredThisResponseExpression BuildlVotingThisResponseExpression(SourceCode.Workflow.Design.SimpleRules.ComparisonListExpression expression, ShapeViewItem shapeViewItem, ShapeVotingRuleItem shapeRuleItem)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            if (shapeRuleItem == null)
            {
                throw new ArgumentNullException("shapeRuleItem");
            }

            if (shapeViewItem == null)
            {
                throw new ArgumentNullException("shapeViewItem");
            }

            ConfiguredThisResponseExpression modelConfiguredThisResponseExpression = new ConfiguredThisResponseExpression();
            modelConfiguredThisResponseExpression.internalId = shapeViewItem.InternalId;
            modelConfiguredThisResponseExpression.leftOperandType = shapeRuleItem.LeftOperandType.ToString();

            // The this-response count is loaded only for PercentageCount.
            if (shapeRuleItem.LeftOperandType == LeftOperandType.PercentageCount)
            {
                modelConfiguredThisResponseExpression.leftOperandValue = this.CreateModelObject<Expression>((expression.Count as ValueExpression).Value, ShapesView, base.ProcessView);
            }
            else
            {
                modelConfiguredThisResponseExpression.leftOperandValue = new Expression();
            }

            modelConfiguredThisResponseExpression.directive = VotingThisResponseDirective;
            modelConfiguredThisResponseExpression.logicalOperator = this.ConvertComparisonOperator(expression.Operator);
            modelConfiguredThisResponseExpression.specialOperator = this.ConvertListOperator(expression.ListOperator);
            // The right side must be a ValueExpression whose field has Text set to the task action
            // title.
            modelConfiguredThisResponseExpression.taskActionTitle = ((K2FieldPart)((ValueExpression)expression.Right).Value).Text;

            return modelConfiguredThisResponseExpression;
        }

        /// <summary>
        /// Builds a ConfiguredTaskExpression representation of a supplied decision step expression.
        /// </summary>
        /// <param name="conditionFunctionFieldPart">The expression function field part.</param>
        /// <param name="operatorExpression">The comparison operator used to check the equality of the function part.</param>
        /// <returns>A configured task expression representing the provided function field part.</returns>
        [SuppressMessage("Microsoft.Reliability",
            "CA2000:Dispose objects before losing scope",
            Justification = "There are not any disposable objects")]
        internal ConfiguredTaskExpression BuildModelConfiguredTaskExpressionForDecisionStep(FunctionFieldPart conditionFunctionFieldPart, SourceCode.Workflow.Design.SimpleRules.ComparisonOperator operatorExpression = SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Equal)
        {
            if (conditionFunctionFieldPart == null)
            {
                throw new ArgumentNullException("conditionFunctionFieldPart");
            }

            if (this.ShapesView != null)
            {
                ShapeViewItem functionShapeViewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(conditionFunctionFieldPart);
                if (functionShapeViewItem != null && functionShapeViewItem.HasDecisionStepRuleMetaData)
                {
                    if (functionShapeViewItem.ShapeSmartFieldData != null)
                    {
                        // Missing quick references stay empty, which makes
                        // BuildModelConfiguredTaskExpression throw.
                        string outcomeReference = string.Empty;
                        string activityReference = string.Empty;

                        ShapeItemString outcomeReferenceValue = null;
                        if (functionShapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue("outcomeReference", out outcomeReferenceValue))
                        {
                            outcomeReference = outcomeReferenceValue.Value;
                        }

                        ShapeItemString activityReferenceValue = null;
                        if (functionShapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue("activityReference", out activityReferenceValue))
                        {
                            activityReference = activityReferenceValue.Value;
                        }

                        return this.BuildModelConfiguredTaskExpression(outcomeReference, activityReference, functionShapeViewItem.InternalId, operatorExpression);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a Model Representation of a logical group with the provided complex logical expression group.
        /// </summary>
        /// <param name="modelGroupExpression">Model Expression that the elements are being added to. Not NULL.</param>
        /// <param name="conditionFunctionFieldPart">The condition function field part.</param>
        /// <returns>ConfiguredComplexLogicalGroupExpression. Same modelGroupExpression object with elements added.</returns>
        internal ConfiguredComplexLogicalGroupExpression BuildComplexLogicalGroupExpressionForDecisionStep(ConfiguredComplexLogicalGroupExpression modelGroupExpression, FunctionFieldPart conditionFunctionFieldPart)
        {
            if (conditionFunctionFieldPart == null)
            {
                throw new ArgumentNullException("conditionFunctionFieldPart");
            }

            if (modelGroupExpression == null)
            {
                throw new ArgumentNullException("modelGroupExpression");
            }

            ConfiguredTaskExpression modelConfiguredTaskExpression = this.BuildModelConfiguredTaskExpressionForDecisionStep(conditionFunctionFieldPart);

            if (modelConfiguredTaskExpression != null)
            {
                modelGroupExpression.expressions.Add(modelConfiguredTaskExpression);
            }

            return modelGroupExpression;
        }

        /// <summary>
        /// Builds a model configured task expression.
        /// </summary>
        /// <param name="outcomeReference">The outcome reference.</param>
        /// <param name="activityReference">The activity reference.</param>
        /// <param name="internalId">The internal id.</param>
        /// <param name="operatorReference">The operator reference.</param>
        /// <returns>A configured task expression.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Is not null or empty")]
        internal ConfiguredTaskExpression BuildModelConfiguredTaskExpression(string outcomeReference, string activityReference, int internalId, SourceCode.Workflow.Design.SimpleRules.ComparisonOperator operatorReference = SourceCode.Workflow.Design.SimpleRules.ComparisonOperator.Equal)
        {
            if (string.IsNullOrWhiteSpace(outcomeReference))
            {
                throw new ArgumentNullException("outcomeReference");
            }

            if (string.IsNullOrWhiteSpace(activityReference))
            {
                throw new ArgumentNullException("activityReference");
            }

            // Ids must be positive. Zero is the unset value left by view items that were never
            // registered.
            if (internalId <= 0)
            {
                throw new ArgumentNullException("internalId");
            }

            ConfiguredTaskExpression newConfiguredTaskExpression = new ConfiguredTaskExpression();
            newConfiguredTaskExpression.internalId = internalId;
            newConfiguredTaskExpression.directive = TaskExpressionDirective;
            newConfiguredTaskExpression.outcomeReference = outcomeReference;
            newConfiguredTaskExpression.activityReference = activityReference;

            newConfiguredTaskExpression.logicalOperator = this.ConvertComparisonOperator(operatorReference);

            return newConfiguredTaskExpression;
        }

        /// <summary>
        /// Gets the configured statement representation of an Authoring model field based upon the generic type supplied.
        /// </summary>
        /// <typeparam name="T">The container container for the supplied generic U type.</typeparam>
        /// <typeparam name="U">The type to populate the configured statement with.</typeparam>
        /// <param name="thenOrElse">The authoring Then or Else field to adapt.</param>
        /// <returns>The configured statement type U loaded from the specified authoring field.</returns>
        internal ConfiguredStatement GetConfiguredStatement<T, U>(K2Field thenOrElse)
        {
            if (thenOrElse == null)
            {
                throw new ArgumentNullException("thenOrElse");
            }

            Type paramType = typeof(U);

            ////Note: This looks agressive, but this simply provides the correct namespace object argument to the authoring model.
            ConfiguredStatement modelConfiguredStatement = null;

            // Branch statements whose field has its own view item are resolved from that item
            // first. Destination statements are tried before outcome statements, and the parts are
            // scanned only if both attempts return null.
            ShapeViewItem thenOrElseFieldViewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(thenOrElse);

            if (thenOrElseFieldViewItem != null)
            {
                if (typeof(T) == typeof(ConfiguredDestinationIfThenElseStatement))
                {
                    modelConfiguredStatement = this.BuildModelConfiguredDestinationSetStatement(thenOrElseFieldViewItem);
                    if (modelConfiguredStatement != null)
                    {
                        return modelConfiguredStatement;
                    }
                }

                modelConfiguredStatement = this.BuildModelConfiguredOutcomeStatement(thenOrElseFieldViewItem, modelConfiguredStatement as ConfiguredOutcomeStatement);

                if (modelConfiguredStatement != null)
                {
                    return modelConfiguredStatement;
                }
            }

            // A nested ConditionalFieldPart returns as soon as it is found. Other parts build up
            // one outcome or destination statement across iterations, so several outcome parts
            // merge into a single statement.
            foreach (object singlePart in thenOrElse.Parts)
            {
                ConditionalFieldPart conditionalFieldPart = singlePart as ConditionalFieldPart;

                if (conditionalFieldPart != null)
                {
                    if (paramType == typeof(ConfiguredReturnStatement))
                    {
                        // For return statements, a decorated field or a field with several parts
                        // loads as a single return value, not as a nested if/then/else.
                        if ((thenOrElseFieldViewItem != null && thenOrElseFieldViewItem.ShapeExpressionItem != null && thenOrElseFieldViewItem.ShapeExpressionItem.IsDecoratedPart) || thenOrElse.Parts.Count > 1)
                        {
                            return this.BuildOrCreateConfiguredReturnStatement(thenOrElseFieldViewItem, thenOrElse);
                        }
                    }

                    return (ConfiguredStatement)(object)this.BuildIfThenElseStatement<T, U>(conditionalFieldPart);
                }
                else if (singlePart != null && this.ShapesView != null)
                {
                    ShapeViewItem singlePartViewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(singlePart as PersistableObject);
                    if (singlePartViewItem != null)
                    {
                        if (paramType == typeof(ConfiguredOutcomeStatement))
                        {
                            modelConfiguredStatement = this.BuildModelConfiguredOutcomeStatement(singlePartViewItem, modelConfiguredStatement as ConfiguredOutcomeStatement);
                        }
                        else if (paramType == typeof(ConfiguredDestinationSetStatement))
                        {
                            modelConfiguredStatement = this.BuildOrCreateModelConfiguredDestinationSetStatement(singlePartViewItem, modelConfiguredStatement as ConfiguredDestinationSetStatement);
                        }
                        else if (paramType == typeof(ConfiguredReturnStatement))
                        {
                            return this.BuildOrCreateConfiguredReturnStatement(singlePartViewItem, thenOrElse);
                        }
                    }
                }
            }

            return modelConfiguredStatement;
        }

        /// <summary>
        /// Builds the model configured outcome statement from the provided view item.
        /// </summary>
        /// <param name="viewData">Contains the model internalId and any desginer pased values.</param>
        /// <param name="thenOrElseStatement">Model Outcome Statement that the activityOutcomes names are being added to.</param>
        /// <returns>Completed Statement object. Returns null if the underlying type cannot be processed.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method does not use the controller")]
        internal ConfiguredStatement BuildModelConfiguredOutcomeStatement(ShapeViewItem viewData, ConfiguredOutcomeStatement thenOrElseStatement)
        {
            if (viewData == null)
            {
                throw new ArgumentNullException("viewData");
            }

            // When a statement is passed in, references are appended to it, so repeated calls
            // collect every linked outcome in one statement.
            if (thenOrElseStatement == null)
            {
                thenOrElseStatement = new ConfiguredOutcomeStatement();
                thenOrElseStatement.internalId = viewData.InternalId;
                thenOrElseStatement.directive = OutcomeStatementDirective;
            }

            if (viewData.ShapeOutcomeReferenceData != null)
            {   
                ShapeItemString productionValue = null;

                if (viewData.ShapeOutcomeReferenceData.QuickReferenceCollection.TryGetValue("linkedOutcomeReference", out productionValue))
                {
                    thenOrElseStatement.linkedOutcomeReferences.Add(productionValue.Value);
                    return thenOrElseStatement;
                }
            }

            ShapeClientEventItem clientEventItem = viewData.ShapeEventItemData as ShapeClientEventItem;
            if (clientEventItem != null)
            {
                // This assumes the voting rule item is present on a client event item.
                thenOrElseStatement.waitForResponse = clientEventItem.ShapeVotingRuleItem.WaitForResponses;
                return thenOrElseStatement;
            }

            ShapeMergeEventItem mergeEventItem = viewData.ShapeEventItemData as ShapeMergeEventItem;
            if (mergeEventItem != null)
            {
                ConfiguredMergeStatement modelConfiguredMergeStatement = new ConfiguredMergeStatement();
                modelConfiguredMergeStatement.internalId = viewData.InternalId;
                // Merge statements reuse the outcome directive.
                modelConfiguredMergeStatement.directive = OutcomeStatementDirective;
                modelConfiguredMergeStatement.isMergeActionResult = mergeEventItem.IsMergeAction;
                return modelConfiguredMergeStatement;
            }

            return null;
        }

        /// <summary>
        /// Builds the model configured destination set statement from the suppiod view item.
        /// </summary>
        /// <param name="viewData">The users quick refernces when they clicked on the line.</param>
        /// <param name="thenOrElseStatement">Model Destination Set Statement that the destinationSetNames are being added to.</param>        
        /// <returns>Completed Statement object. Returns NULL if unable to create Statement Object.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method does not use the controller.")]
        internal ConfiguredStatement BuildOrCreateModelConfiguredDestinationSetStatement(ShapeViewItem viewData, ConfiguredDestinationSetStatement thenOrElseStatement)
        {
            if (viewData == null)
            {
                throw new ArgumentNullException("viewData");
            }

            if (thenOrElseStatement == null)
            {
                thenOrElseStatement = new ConfiguredDestinationSetStatement();
            }

            ShapeClientEventItem clientEventItem = viewData.ShapeEventItemData as ShapeClientEventItem;
            if (clientEventItem != null)
            {
                // All linked destination set references are appended, in collection order.
                IEnumerable<string> linkedDestinationSetReferences = clientEventItem.LinkedDestinationSetReferenceCollection.Cast<ShapeItemString>().Select(x => x.Value);
                thenOrElseStatement.linkedDestinationSetReferences.AddRange(linkedDestinationSetReferences);
                thenOrElseStatement.internalId = viewData.InternalId;
                return thenOrElseStatement;
            }

            return null;
        }

        /// <summary>
        /// Builds a ConfiguredStatement based upon a ConfiguredReturnStatement 
        /// and popuates the statement with an Expression.
        /// </summary>
        /// <param name="viewData">The ShapeViewItem containing the details.</param>
        /// <param name="k2Field">The field to load the expression from.</param>
        /// <returns>ConfiguredStatement.</returns>
        /// <exception cref="ArgumentNullException">The k2 source to be populated cannot be null. Exception thrown if it is.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method does not use the controller.")]
        internal ConfiguredStatement BuildOrCreateConfiguredReturnStatement(ShapeViewItem viewData, K2Field k2Field)
        {
            if (k2Field == null)
            {
                throw new ArgumentNullException("k2Field");
            }

            if (k2Field.Parts.Count > 0)
            {
                return new ConfiguredReturnStatement()
                {
                    directive = ResultStatementDirective,
                    value = this.CreateModelObject<Expression>(k2Field, this.ShapesView, base.ProcessView),
                    internalId = (this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(k2Field) ?? viewData)?.InternalId ?? 0,
                };
            }

            return null;
        }

        /// <summary>
        /// Builds the model configured destination set statement from the provided view item.
        /// </summary>
        /// <param name="viewData">Contains the model internalId and any desginer pased values.</param>
        /// <returns>ConfiguredStatement Configured Destination Set Statement.</returns>
        internal ConfiguredStatement BuildModelConfiguredDestinationSetStatement(ShapeViewItem viewData)
        {
            if (viewData == null)
            {
                throw new ArgumentNullException("viewData");
            }

            ShapeClientEventItem clientEventItem = viewData.ShapeEventItemData as ShapeClientEventItem;
            if (clientEventItem != null)
            {
                IEnumerable<string> linkedDestinationSetReferences = clientEventItem.LinkedDestinationSetReferenceCollection.Cast<ShapeItemString>().Select(x => x.Value);
                ConfiguredDestinationSetStatement modelDestinationSetStatement = new ConfiguredDestinationSetStatement();
                modelDestinationSetStatement.linkedDestinationSetReferences.AddRange(linkedDestinationSetReferences);
                modelDestinationSetStatement.internalId = viewData.InternalId;
                return modelDestinationSetStatement;
            }

            return null;
        }

        /// <summary>
        /// Grabs the inner destination rule field part. This method and CreateDestinationRuleConditionalFieldPart are converse.
        /// </summary>
        /// <param name="rule">The authoring rule to get the destination rule template fieldpart from.</param>
        /// <returns>A destination rule template field part.</returns>
        internal ConditionalFieldPart GetDestinationSetRuleConditionalFieldPart(SourceCode.Workflow.Design.SimpleRules.SimpleRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            // Reverses the destination template by reading the left value of the first comparison
            // as the conditional part. Any other shape returns null.
            if (rule.Expressions.Count > 0)
            {
                SourceCode.Workflow.Design.SimpleRules.ComparisonExpression comparisonExpression = rule.Expressions[0].Exp as SourceCode.Workflow.Design.SimpleRules.ComparisonExpression;
                if (comparisonExpression != null)
                {
                    SourceCode.Workflow.Design.SimpleRules.ValueExpression valueExpression = comparisonExpression.Left as SourceCode.Workflow.Design.SimpleRules.ValueExpression;
                    if (valueExpression != null && valueExpression.Value.Parts.Count > 0)
                    {
                        return valueExpression.Value.Parts[0] as ConditionalFieldPart;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the configured end point representation of an authoring comparison operand.
        /// </summary>
        /// <param name="expression">The authoring comparison operand.</param>
        /// <returns>A configured end point.</returns>
        internal ConfiguredEndPoint GetConfiguredEndPoint(SourceCode.Workflow.Design.SimpleRules.Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            var valueExpression = expression as ValueExpression;
            if (valueExpression != null)
            {
                Expression value = this.CreateModelObject<Expression>(valueExpression.Value, this.ShapesView, ProcessView);
                return this.CreateEndPoint(value);
            }

            return null;
        }
        #endregion

        #region Create Model Rule Objects
        /// <summary>
        /// Create a configured end point based upon a configured expression.
        /// </summary>
        /// <param name="value">The configured expression.</param>
        /// <returns>The end point wrapping the supplied expression.</returns>
        internal ConfiguredEndPoint CreateEndPoint(Expression value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return new ConfiguredEndPoint()
            {
                directive = EndPointDirective,
                value = value
            };
        }

        /// <summary>
        /// Converts the authoring logical operator to a complex operator.
        /// </summary>
        /// <param name="logicalOperator">The authoring logical operator.</param>
        /// <returns>A complex operator.</returns>
        internal ComplexOperator ConvertLogicalOperator(SourceCode.Workflow.Design.SimpleRules.LogicalOperator logicalOperator)
        {
            switch (logicalOperator)
            {
                case SourceCode.Workflow.Design.SimpleRules.LogicalOperator.Not:
                    return ComplexOperator.Not;
                case SourceCode.Workflow.Design.SimpleRules.LogicalOperator.Or:
                    return ComplexOperator.Or;
                case SourceCode.Workflow.Design.SimpleRules.LogicalOperator.And:
                    return ComplexOperator.And;
                // Values other than Not and Or map to And, mirroring
                // ConvertConfiguredComplexOperator.
                default:
                    return ComplexOperator.And;
            }
        }
        #endregion
    }
}
