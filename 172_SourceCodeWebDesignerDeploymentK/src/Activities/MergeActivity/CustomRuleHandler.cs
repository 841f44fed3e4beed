/*
 * Converts a configured custom merge rule, an if/then/else tree from the web designer model, into
 * workflow authoring rule objects, and records designer shape view items for what it builds
 * whenever a ShapesView is present. SetCustomMergePreceedingRule starts the walk and hands the
 * first statement to BuildIfThenElseStatement. That method builds the condition through
 * CreateConditionK2Field and each branch through CreateThenElseK2Field, which recurses back into
 * BuildIfThenElseStatement for nested statements. The condition's expressions are dispatched by
 * runtime type to the Handle methods, and each one appends entries to a shared SimpleRule in model
 * order. Task expressions read an activity lookup from a Controller session variable, so that
 * dictionary must be filled before conversion runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Functions.Design;
using Activity = SourceCode.Workflow.Authoring.Activity;
using LogicalOperator = SourceCode.Workflow.Design.SimpleRules.LogicalOperator;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.MergeActivity
{
    /// <summary>
    /// Converts configured custom merge rules into workflow authoring rules.
    /// </summary>
    public class CustomRuleHandler : HandlerBase
    {
        #region Fields & Properties

        /// <summary>
        /// Display names passed to ShapesView.AddShapeViewItem. Each one tags a shape view item
        /// with the kind of authoring object it maps back to, so the designer can pair built
        /// objects with model items by internalId.
        /// </summary>
        private const string ShapesView_IfExpression = "IfExpressions";
        private const string ShapesView_SimpreRuleFieldPart = "MergeCustomRuleSimpleRuleFieldPart";
        private const string ShapesView_CustomRuleFieldPart = "MergeCustomRuleFieldPart";
        private const string ShapesView_CustomRuleExpression = "MergeCustomRuleExpression";
        private const string ShapesView_CustomRuleInlineFunction = "MergeCustomRuleInlineFunction";
        private const string ShapesView_SimpleExpression = "SimpleExpression";
        private const string ShapesView_MergeCustomRuleCondition = "MergeCustomRuleCondition";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomRuleHandler" /> class.
        /// </summary>
        /// <param name="controller">
        /// The controller.</param>
        public CustomRuleHandler(ComponentController controller) : base(controller)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomRuleHandler" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="shapesView">The shapes view.</param>
        /// <param name="processView">The process view.</param>
        public CustomRuleHandler(ComponentController controller, ShapesView shapesView, ProcessView processView) : base(controller, shapesView, processView)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deploying a model object directly is not supported by this handler.
        /// </summary>
        /// <typeparam name="T">Generic type that this method will return.</typeparam>
        /// <param name="modelObject">The model object.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        public override T Deploy<T>(object modelObject)
        {
            // This handler's work is done through its internal Set/Build/Handle methods; the
            // generic deploy entry point throws unconditionally.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loading a persistable object is not supported by this handler.
        /// </summary>
        /// <param name="persistableObject">The persitable object.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
        {
            // Same as Deploy: this handler never rebuilds model objects from persisted authoring
            // objects.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the custom merge preceeding rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="mergeAuthoringActivity">The authoring activity.</param>
        /// <param name="modelMergeActivityConfiguration">The model activity configuration.</param>
        internal void SetCustomMergePreceedingRule(ConditionalMergePrecedingRule rule, Activity mergeAuthoringActivity, MergeActivityConfiguration modelMergeActivityConfiguration)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            if (mergeAuthoringActivity == null)
            {
                throw new ArgumentNullException("mergeAuthoringActivity");
            }

            if (modelMergeActivityConfiguration == null)
            {
                throw new ArgumentNullException("modelMergeActivityConfiguration");
            }

            // When the configuration has no outcome rule, rule.MergeRule is left as it was.
            if (modelMergeActivityConfiguration.outcomeRule != null)
            {
                // Only the first outcome-rule statement is converted. If the list is empty or its
                // first item is not an if/then/else statement, the cast yields null and
                // BuildIfThenElseStatement throws ArgumentNullException. A null rule.SplitActivity
                // also throws there.
                rule.MergeRule = new K2Field(BuildIfThenElseStatement(modelMergeActivityConfiguration.outcomeRule.statements.FirstOrDefault() as ConfiguredMergeRuleIfThenElseStatement, mergeAuthoringActivity, rule.SplitActivity));
            }
        }

        /// <summary>
        /// Builds the statement.
        /// </summary>
        /// <param name="modelMergeIfThenElseStatement">The statement.</param>
        /// <param name="mergeAuthoringActivity">The merge authoring activity.</param>
        /// <param name="splitAuthoringActivity">The split authoring activity.</param>
        /// <returns>A <see cref="ConditionalFieldPart"/> object.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// modelMergeIfThenElseStatement
        /// or
        /// mergeAuthoringActivity
        /// or
        /// splitAuthoringActivity
        /// </exception>
        internal ConditionalFieldPart BuildIfThenElseStatement(ConfiguredMergeRuleIfThenElseStatement modelMergeIfThenElseStatement, Activity mergeAuthoringActivity, Activity splitAuthoringActivity)
        {
            if (modelMergeIfThenElseStatement == null)
            {
                throw new ArgumentNullException("modelMergeIfThenElseStatement");
            }

            if (mergeAuthoringActivity == null)
            {
                throw new ArgumentNullException("mergeAuthoringActivity");
            }

            if (splitAuthoringActivity == null)
            {
                throw new ArgumentNullException("splitAuthoringActivity");
            }

            // The result holds three slots: Condition, Then and Else. Each is filled from the
            // first item of the matching model list only.
            ConditionalFieldPart if_Then_ElseK2Field = new ConditionalFieldPart();

            // A first IfExpression that is not a complex logical group casts to null and makes
            // CreateConditionK2Field throw. Empty then/else lists make FirstOrDefault return null,
            // which also throws downstream. Both branches are therefore required.
            if_Then_ElseK2Field.Condition = CreateConditionK2Field(modelMergeIfThenElseStatement.IfExpressions.FirstOrDefault() as ConfiguredComplexLogicalGroupExpression, mergeAuthoringActivity, splitAuthoringActivity);
            if_Then_ElseK2Field.Then = CreateThenElseK2Field(modelMergeIfThenElseStatement.thenStatements.FirstOrDefault(), mergeAuthoringActivity, splitAuthoringActivity);
            if_Then_ElseK2Field.Else = CreateThenElseK2Field(modelMergeIfThenElseStatement.elseStatements.FirstOrDefault(), mergeAuthoringActivity, splitAuthoringActivity);

            // Registered after the condition and branch items, so child shape items are added to
            // the ShapesView before this parent item.
            BuildShapeView(ShapesView_MergeCustomRuleCondition, if_Then_ElseK2Field, modelMergeIfThenElseStatement.internalId);

            return if_Then_ElseK2Field;
        }

        /// <summary>
        /// Creates the condition K2 field.
        /// </summary>
        /// <param name="modelConfiguredComplexLogicalExpression">The expression.</param>
        /// <param name="authMergeActivity">The auth merge activity.</param>
        /// <param name="authSplitActivity">The auth split activity.</param>
        /// <returns>
        /// A <see cref="K2Field"/> object.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// modelConfiguredComplexLogicalExpression
        /// or
        /// authMergeActivity
        /// or
        /// authSplitActivity
        /// </exception>
        internal K2Field CreateConditionK2Field(ConfiguredComplexLogicalGroupExpression modelConfiguredComplexLogicalExpression, Activity authMergeActivity, Activity authSplitActivity)
        {
            if (modelConfiguredComplexLogicalExpression == null)
            {
                throw new ArgumentNullException("modelConfiguredComplexLogicalExpression");
            }
            if (authMergeActivity == null)
            {
                throw new ArgumentNullException("authMergeActivity");
            }

            if (authSplitActivity == null)
            {
                throw new ArgumentNullException("authSplitActivity");
            }

            // The returned K2Field wraps a SimpleRuleFieldPart whose Rule is the SimpleRule filled
            // below. All Handle calls append to this one SimpleRule, so their order sets the order
            // of the rule's expressions.
            SimpleRule simpleRule = new SimpleRule();
            SimpleRuleFieldPart simpleRuleFieldPart = new SimpleRuleFieldPart();
            K2Field field = new K2Field(simpleRuleFieldPart);

            // The outer field's shape item is added before any child expression's item, and the
            // rule part's item is added after them. Both use the same internalId.
            BuildShapeView(ShapesView_IfExpression, field, modelConfiguredComplexLogicalExpression.internalId);

            simpleRuleFieldPart.Rule = simpleRule;

            // Each expression is tested against all five model types independently, with no else.
            // An expression matching none of them adds nothing. Operators are separate list items,
            // so model [merge A, And, simple B] becomes Expressions [list comparison A, And,
            // comparison B].
            foreach (ConfiguredExpression expression in modelConfiguredComplexLogicalExpression.expressions)
            {
                ConfiguredMergeExpression modelConfiguredMergeExpression = expression as ConfiguredMergeExpression;

                if (modelConfiguredMergeExpression != null)
                {
                    // Merge expressions are the only leaf kind that needs the merge and split
                    // authoring activities, because they test which outcomes those activities
                    // took.
                    HandleMergeExpression(simpleRule, modelConfiguredMergeExpression, authMergeActivity, authSplitActivity);
                }

                ConfiguredSimpleExpression modelConfiguredSimpleExpression = expression as ConfiguredSimpleExpression;

                if (modelConfiguredSimpleExpression != null)
                {
                    HandleSimpleExpression(simpleRule, modelConfiguredSimpleExpression);
                }

                ConfiguredGroupOperator modelConfiguredGroupOperator = expression as ConfiguredGroupOperator;

                if (modelConfiguredGroupOperator != null)
                {
                    // Group operators add a bare logical-operator entry between the surrounding
                    // expressions rather than combining them directly.
                    HandleConfiguredGroupOperator(simpleRule, modelConfiguredGroupOperator);
                }

                ConfiguredTaskExpression modelConfiguredTaskExpression = expression as ConfiguredTaskExpression;

                if (modelConfiguredTaskExpression != null)
                {
                    HandleTaskExpression(simpleRule, modelConfiguredTaskExpression);
                }

                // Nested groups recurse through HandleGroupExpression back into this method, which
                // yields a nested SimpleRule of any depth.
                ConfiguredComplexLogicalGroupExpression modelExpresion = expression as ConfiguredComplexLogicalGroupExpression;

                if (modelExpresion != null)
                {
                    HandleGroupExpression(simpleRule, modelExpresion, authMergeActivity, authSplitActivity);
                }
            }

            BuildShapeView(ShapesView_SimpreRuleFieldPart, simpleRuleFieldPart, modelConfiguredComplexLogicalExpression.internalId);

            return field;
        }

        /// <summary>
        /// Creates the then else K2 field.
        /// </summary>
        /// <param name="modelConfiguredStatement">The configured statement.</param>
        /// <param name="authMergeActivity">The auth merge activity.</param>
        /// <param name="authSplitActivity">The auth split activity.</param>
        /// <returns>
        /// A <see cref="K2Field" /> object.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// modelConfiguredStatement
        /// or
        /// authMergeActivity
        /// or
        /// authSplitActivity.
        /// </exception>
        /// <exception cref="System.ArgumentException">modelConfiguredStatement.</exception>
        internal K2Field CreateThenElseK2Field(ConfiguredStatement modelConfiguredStatement, Activity authMergeActivity, Activity authSplitActivity)
        {
            if (modelConfiguredStatement == null)
            {
                throw new ArgumentNullException("modelConfiguredStatement");
            }

            if (authMergeActivity == null)
            {
                throw new ArgumentNullException("authMergeActivity");
            }

            if (authSplitActivity == null)
            {
                throw new ArgumentNullException("authSplitActivity");
            }

            // Starts empty; exactly one part is added by whichever branch below matches.
            K2Field field = new K2Field();

            ConfiguredMergeStatement modelConfiguredMergeStatement = modelConfiguredStatement as ConfiguredMergeStatement;

            // A merge statement is a leaf branch. Its result is the constant isMergeActionResult
            // flag, typed bool, so the branch evaluates straight to true or false.
            if (modelConfiguredMergeStatement != null)
            {
                field.Parts.Add(new ValueTypePart(modelConfiguredMergeStatement.isMergeActionResult) { ValueType = typeof(bool) });

                // The shape item carries the same flag so the designer can show which merge action
                // the branch stands for.
                BuildMergeStatementShapeView(field, modelConfiguredMergeStatement.internalId, modelConfiguredMergeStatement.isMergeActionResult);

                return field;
            }

            ConfiguredMergeRuleIfThenElseStatement modelIfThenElseStatement = modelConfiguredStatement as ConfiguredMergeRuleIfThenElseStatement;

            // A nested if/then/else recurses into BuildIfThenElseStatement. The returned
            // ConditionalFieldPart is wrapped as a part of this field, and this field gets its own
            // MergeCustomRuleCondition shape item too, so two items share the nested statement's
            // internalId.
            if (modelIfThenElseStatement != null)
            {
                ConditionalFieldPart if_Then_ElseK2Field = BuildIfThenElseStatement(modelIfThenElseStatement, authMergeActivity, authSplitActivity);

                field.Parts.Add(if_Then_ElseK2Field);

                BuildShapeView(ShapesView_MergeCustomRuleCondition, field, modelIfThenElseStatement.internalId);

                return field;
            }

            // Any statement type other than the two handled above is rejected.
            throw new ArgumentException(string.Format(Resources.General_ParameterGeneralTypeException, "modelConfiguredStatement"));
        }

        /// <summary>
        /// Builds the merge statement shape view.
        /// </summary>
        /// <param name="persistable">The persistable.</param>
        /// <param name="internalId">The internal identifier.</param>
        /// <param name="isMergeAction">if set to <c>true</c> [is merge action].</param>
        /// <returns>The created shape view item, or <c>null</c> when there is no shapes view.</returns>
        internal ShapeViewItem BuildMergeStatementShapeView(SourceCode.Framework.PersistableObject persistable, int internalId, bool isMergeAction = false)
        {
            // Uses the MergeCustomRuleFieldPart display name and attaches a ShapeMergeEventItem
            // holding the merge-action flag. With no ShapesView nothing is attached and null comes
            // back.
            ShapeViewItem shapeViewItem = BuildShapeView(ShapesView_CustomRuleFieldPart, persistable, internalId);
            if (shapeViewItem != null)
            {
                shapeViewItem.ShapeEventItemData = new ShapeMergeEventItem { IsMergeAction = isMergeAction };
            }
            return shapeViewItem;
        }

        /// <summary>
        /// Builds the shape view.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="persistable">The persistable.</param>
        /// <param name="internalId">The internal identifier.</param>
        /// <returns>The created shape view item, or <c>null</c> when there is no shapes view.</returns>
        internal ShapeViewItem BuildShapeView(string displayName, SourceCode.Framework.PersistableObject persistable, int internalId)
        {
            // Shape view recording is optional. When ShapesView is null the authoring objects are
            // still built in full and only the designer mapping is skipped, so callers must handle
            // a null return.
            if (ShapesView == null)
            {
                return null;
            }

            return ShapesView.AddShapeViewItem(displayName, persistable, internalId);
        }

        /// <summary>
        /// Handles the task expression.
        /// </summary>
        /// <param name="simpleRule">The simple rule.</param>
        /// <param name="modelConfiguredTaskExpression">The modelConfiguredTaskExpression.</param>
        /// <exception cref="System.ArgumentNullException">
        /// simpleRule
        /// or
        /// modelConfiguredTaskExpression </exception>
        internal void HandleTaskExpression(SimpleRule simpleRule, ConfiguredTaskExpression modelConfiguredTaskExpression)
        {
            if (simpleRule == null)
            {
                throw new ArgumentNullException("simpleRule");
            }

            if (modelConfiguredTaskExpression == null)
            {
                throw new ArgumentNullException("modelConfiguredTaskExpression");
            }

            // The model outcome is resolved from its reference, and its display title is taken
            // through OutcomeHandler. That title is the value the runtime check looks for on the
            // activity.
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome modelOutcome = Controller.ResolveReference<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome>(modelConfiguredTaskExpression.outcomeReference);
            string title = SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes.OutcomeHandler.GetOutcomeTitle(Controller, modelOutcome);

            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity = Controller.ResolveReference<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity>(modelConfiguredTaskExpression.activityReference);
            // The activity lookup maps model internalId to authoring Activity and is read from a
            // Controller session variable. The dictionary indexer throws KeyNotFoundException when
            // the activity was not registered there before this handler runs.
            Activity authActivity = Controller.SessionVariable<Dictionary<int, Activity>>(SourceCode.WebDesigner.Deployment.K2Process.Processes.DefaultProcessHandler.ActivityIdLookupSessionVarName)[modelActivity.internalId];

            // Builds a contain-function part that checks the outcome title against the resolved
            // authoring activity.
            SourceCode.Workflow.Functions.Design.FunctionFieldPart functionFieldPart = DefaultRuleHandler.CreateContainFunctionFieldPart(
                        new K2Field(new ValueTypePart(title)),
                        authActivity);

            // This item is added directly rather than through BuildShapeView because it needs
            // decision-step metadata. The quick references keep both raw model references so the
            // designer can map the inline function back to its activity and outcome.
            if (ShapesView != null)
            {
                ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem(
                            ShapesView_CustomRuleInlineFunction,
                            functionFieldPart,
                            modelConfiguredTaskExpression.internalId);

                if (shapeViewItem != null)
                {
                    shapeViewItem.HasDecisionStepRuleMetaData = true;
                    shapeViewItem.ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.KO;
                    shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString("activityReference", modelConfiguredTaskExpression.activityReference));
                    shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString("outcomeReference", modelConfiguredTaskExpression.outcomeReference));
                }
            }

            // The function result is compared to the constant true, using the operator that
            // RuleHandler maps from the model's logicalOperator text.
            ComparisonExpression comparisonExpression = Factory.CreateComparisonExpression(
                        new ValueExpression(new K2Field(functionFieldPart)),
                        SourceCode.WebDesigner.Deployment.K2Process.Rules.RuleHandler.GetSimpleRulesComparisonOperator(modelConfiguredTaskExpression.logicalOperator),
                        new ValueExpression(new K2Field(new ValueTypePart(true))));

            simpleRule.Expressions.Add(new ExpressionLevelPair(comparisonExpression));
        }

        /// <summary>
        /// Handles the merge expression.
        /// </summary>
        /// <param name="simpleRule">The simple rule.</param>
        /// <param name="modelMergeExpression">The model configured merge expression.</param>
        /// <param name="authMergeActivity">The auth merge activity.</param>
        /// <param name="authSplitActivity">The auth split activity.</param>
        /// <exception cref="System.ArgumentNullException">simpleRule
        /// or
        /// modelConfiguredMergeExpression or authMergeActivity or authSplitActivity </exception>
        /// <exception cref="System.Exception">Expression state is invalid or not recognized.</exception>
        internal void HandleMergeExpression(SimpleRule simpleRule, ConfiguredMergeExpression modelMergeExpression, Activity authMergeActivity, Activity authSplitActivity)
        {
            if (simpleRule == null)
            {
                throw new ArgumentNullException("simpleRule");
            }

            if (modelMergeExpression == null)
            {
                throw new ArgumentNullException("modelMergeExpression");
            }

            if (authMergeActivity == null)
            {
                throw new ArgumentNullException("authMergeActivity");
            }

            if (authSplitActivity == null)
            {
                throw new ArgumentNullException("authSplitActivity");
            }

            // Parsing ignores case, so "equal" and "EQUAL" both give Equal. Text that cannot be
            // parsed makes the method throw before anything is appended to the rule.
            MergeRuleRightOperand state;

            if (!Enum.TryParse<MergeRuleRightOperand>(modelMergeExpression.state, true, out state))
            {
                throw new Exception(Resources.MergeActivity_StateError);
            }

            switch (state)
            {
                // NotEqual works against the split activity's outcomes. The path list is passed to
                // DefaultRuleHandler.CreateNotFunctionFieldPart and then turned into an
                // Any-equals-true list comparison.
                case MergeRuleRightOperand.NotEqual:
                    {
                        List<SourceCode.Workflow.Functions.Design.FunctionFieldPart> pathParts = CheckPathTitle(modelMergeExpression.pathTitle, authSplitActivity);
                        DefaultRuleHandler.CreateNotFunctionFieldPart(pathParts);
                        simpleRule.Expressions.Add(new ExpressionLevelPair(CreateComparisonListExpression(pathParts)));
                    }

                    break;
                // Equal becomes an Any-equals-true list comparison over the split activity's
                // contain parts for the path title. With the all-paths title that is one part per
                // split outcome.
                case MergeRuleRightOperand.Equal:
                    {
                        simpleRule.Expressions.Add(new ExpressionLevelPair(CreateComparisonListExpression(CheckPathTitle(modelMergeExpression.pathTitle, authSplitActivity))));
                    }

                    break;
                // EqualOrNotTaken builds an inner rule: (split-activity path parts Any = true) And
                // (merge-activity parts after CreateNotFunctionFieldPart, Any = true). It wraps
                // that rule as a bool field compared Equal to true, so the outer rule sees the
                // whole conjunction as one expression.
                case MergeRuleRightOperand.EqualOrNotTaken:
                    {
                        SimpleRule innerRule = new SimpleRule();

                        // The not-taken parts are built against the merge activity, while the
                        // positive test below uses the split activity.
                        List<SourceCode.Workflow.Functions.Design.FunctionFieldPart> notTakenParts = CheckPathTitle(modelMergeExpression.pathTitle, authMergeActivity);
                        DefaultRuleHandler.CreateNotFunctionFieldPart(notTakenParts);

                        innerRule.Expressions.Add(new ExpressionLevelPair(CreateComparisonListExpression(CheckPathTitle(modelMergeExpression.pathTitle, authSplitActivity))));
                        innerRule.Expressions.Add(new ExpressionLevelPair(LogicalOperator.And));
                        innerRule.Expressions.Add(new ExpressionLevelPair(CreateComparisonListExpression(notTakenParts)));

                        SimpleRuleFieldPart fieldPart = new SimpleRuleFieldPart();
                        fieldPart.Rule = innerRule;

                        K2Field leftInnerField = new K2Field(fieldPart);
                        leftInnerField.ValueType = typeof(bool);

                        ValueExpression leftInnerExpression = new ValueExpression(leftInnerField);
                        K2Field rightInnerField = new K2Field(new ValueTypePart(true));
                        rightInnerField.ValueType = typeof(bool);

                        ValueExpression rightInnerExpression = new ValueExpression(rightInnerField);
                        simpleRule.Expressions.Add(new ExpressionLevelPair(Factory.CreateComparisonExpression(leftInnerExpression, ComparisonOperator.Equal, rightInnerExpression)));
                    }

                    break;
                // NotTaken uses only the merge activity's path parts, passed through
                // CreateNotFunctionFieldPart before the list comparison is built.
                case MergeRuleRightOperand.NotTaken:
                    {
                        List<SourceCode.Workflow.Functions.Design.FunctionFieldPart> notTakenParts = CheckPathTitle(modelMergeExpression.pathTitle, authMergeActivity);
                        DefaultRuleHandler.CreateNotFunctionFieldPart(notTakenParts);
                        simpleRule.Expressions.Add(new ExpressionLevelPair(CreateComparisonListExpression(notTakenParts)));
                    }

                    break;
            }

            // Every case above appends exactly one expression, so the last entry is the one just
            // built and gets this model expression's shape item. The null-conditional guards a
            // rule that is still empty.
            Expression lastExpression = simpleRule.Expressions.LastOrDefault()?.Exp as Expression;

            if (lastExpression != null)
            {
                BuildMergeExpressionShapeView(lastExpression, modelMergeExpression.internalId, modelMergeExpression.pathReference, modelMergeExpression.pathTitle, state);
            }
        }

        /// <summary>
        /// Builds the shape view.
        /// </summary>
        /// <param name="persistable">The k2 field.</param>
        /// <param name="internalId">The internal identifier.</param>
        /// <param name="reference">The reference.</param>
        /// <param name="title">The title.</param>
        /// <param name="rightOperand">The state.</param>
        private void BuildMergeExpressionShapeView(SourceCode.Framework.PersistableObject persistable, int internalId, string reference, string title, MergeRuleRightOperand rightOperand)
        {
            ShapeViewItem expShapeViewItem = BuildShapeView(
                        ShapesView_CustomRuleExpression,
                        persistable,
                        internalId);

            if (expShapeViewItem == null)
            {
                return;
            }

            // The activity item stores the left path reference and title plus the parsed state as
            // the right operand, so the designer can rebuild the merge rule row from the shape
            // view.
            ShapeMergeActivityItem activityItem = new ShapeMergeActivityItem();
            ShapeMergeRuleItem ruleItem = activityItem.MergeRuleItem;
            ruleItem.LeftReference = reference;
            ruleItem.LeftTitle = title;

            ruleItem.Right = rightOperand;
            expShapeViewItem.ShapeActivityItem = activityItem;
        }

        /// <summary>
        /// Checks the path title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="authActivity">The authActivity.</param>
        /// <returns>List of contain function field parts.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// title
        /// or
        /// authActivity.
        /// </exception>
        internal List<SourceCode.Workflow.Functions.Design.FunctionFieldPart> CheckPathTitle(string title, Activity authActivity)
        {
            // A null, empty or whitespace-only title throws ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentNullException("title");
            }

            if (authActivity == null)
            {
                throw new ArgumentNullException("authActivity");
            }

            List<SourceCode.Workflow.Functions.Design.FunctionFieldPart> functionFieldParts = new List<SourceCode.Workflow.Functions.Design.FunctionFieldPart>();

            // A title equal to the all-paths resource text, ignoring case, expands to one contain
            // part per activity outcome. Outcomes Approve and Reject give two parts, and an
            // activity with no outcomes gives an empty list. Any other title gives a single part.
            if (string.Equals(title, Resources.CustomMergeRuleAllPaths, StringComparison.OrdinalIgnoreCase))
            {
                foreach (SourceCode.Workflow.Authoring.Outcome outcome in authActivity.Outcomes)
                {
                    DefaultRuleHandler.AddContainFunctionFieldPart(functionFieldParts, new K2Field(new ValueTypePart(outcome.Name)), authActivity);
                }
            }
            else
            {
                DefaultRuleHandler.AddContainFunctionFieldPart(functionFieldParts, new K2Field(new ValueTypePart(title)), authActivity);
            }

            return functionFieldParts;
        }

        /// <summary>
        /// Handles the simple expression.
        /// </summary>
        /// <param name="simpleRule">The simple rule.</param>
        /// <param name="modelConfiguredSimpleExpression">The model configured simple expression.</param>
        /// <exception cref="System.ArgumentNullException">
        /// simpleRule
        /// or
        /// modelConfiguredSimpleExpression
        /// </exception>
        internal void HandleSimpleExpression(SimpleRule simpleRule, ConfiguredSimpleExpression modelConfiguredSimpleExpression)
        {
            if (simpleRule == null)
            {
                throw new ArgumentNullException("simpleRule");
            }

            if (modelConfiguredSimpleExpression == null)
            {
                throw new ArgumentNullException("modelConfiguredSimpleExpression");
            }

            ComparisonExpression comparisonExpression = new ComparisonExpression();

            // Both operands come from the model values through the base class's
            // CreateAuthoringModel<K2Field>.
            comparisonExpression.Left = new ValueExpression(CreateAuthoringModel<K2Field>(modelConfiguredSimpleExpression.leftExpression.value));
            comparisonExpression.Right = new ValueExpression(CreateAuthoringModel<K2Field>(modelConfiguredSimpleExpression.rightExpression.value));
            // The operator is mapped from text by GetComparisonOperator. A null or whitespace
            // operator throws, and unknown text becomes Equal.
            comparisonExpression.Operator = GetComparisonOperator(modelConfiguredSimpleExpression.logicalOperator);

            simpleRule.Expressions.Add(new ExpressionLevelPair(comparisonExpression));

            BuildShapeView(ShapesView_SimpleExpression, comparisonExpression, modelConfiguredSimpleExpression.internalId);
        }

        /// <summary>
        /// Appends a nested parenthesised group to the rule as one value entry. The activity
        /// arguments are not checked here; CreateConditionK2Field checks them and throws
        /// ArgumentNullException when either is null.
        /// </summary>
        internal void HandleGroupExpression(SimpleRule simpleRule, ConfiguredComplexLogicalGroupExpression modelExpression, Activity authMergeActivity, Activity authSplitActivity)
        {
            if (simpleRule == null)
            {
                throw new ArgumentNullException("simpleRule");
            }

            if (modelExpression == null)
            {
                throw new ArgumentNullException("modelExpression");
            }

            // The nested group's K2Field, with its own SimpleRule and IfExpressions shape item,
            // becomes a single ValueExpression in the outer rule.
            simpleRule.Expressions.Add(new ExpressionLevelPair(new ValueExpression(CreateConditionK2Field(modelExpression, authMergeActivity, authSplitActivity))));
        }

        /// <summary>
        /// Handles the logical operator.
        /// </summary>
        /// <param name="simpleRule">The simple rule.</param>
        /// <param name="modelConfiguredGroupOperator">The model configured group operator.</param>
        /// <exception cref="System.ArgumentNullException">
        /// simpleRule
        /// or
        /// modelConfiguredGroupOperator
        /// </exception>
        internal void HandleConfiguredGroupOperator(SimpleRule simpleRule, ConfiguredGroupOperator modelConfiguredGroupOperator)
        {
            if (simpleRule == null)
            {
                throw new ArgumentNullException("simpleRule");
            }

            if (modelConfiguredGroupOperator == null)
            {
                throw new ArgumentNullException("modelConfiguredGroupOperator");
            }

            ExpressionLevelPair expressionLevelPair;

            // Equals maps to LogicalOperator.Equal, while Or and And map directly. Any other
            // operator value falls back to And.
            switch (modelConfiguredGroupOperator.expressionOperator)
            {
                case ComplexOperator.Equals:
                    expressionLevelPair = new ExpressionLevelPair(LogicalOperator.Equal);
                    break;
                case ComplexOperator.Or:
                    expressionLevelPair = new ExpressionLevelPair(LogicalOperator.Or);
                    break;
                case ComplexOperator.And:
                    expressionLevelPair = new ExpressionLevelPair(LogicalOperator.And);
                    break;
                default:
                    expressionLevelPair = new ExpressionLevelPair(LogicalOperator.And);
                    break;
            }

            simpleRule.Expressions.Add(expressionLevelPair);
        }

        /// <summary>
        /// Creates the comparison list expression.
        /// </summary>
        /// <param name="functionFieldPartList">The function field part list.</param>
        /// <returns>A new instance of the <see cref="ComparisonListExpression"/> object.</returns>
        /// <exception cref="System.ArgumentNullException">functionFieldPartList.</exception>
        internal ComparisonListExpression CreateComparisonListExpression(List<SourceCode.Workflow.Functions.Design.FunctionFieldPart> functionFieldPartList)
        {
            if (functionFieldPartList == null)
            {
                throw new ArgumentNullException("functionFieldPartList");
            }

            ComparisonListExpression comparisonListExpression = new ComparisonListExpression();

            // All function parts become one list-valued field. Two contain parts A and B give a
            // left list [A, B].
            K2Field leftField = new K2Field(functionFieldPartList.ToArray());
            leftField.IsList = true;

            comparisonListExpression.Left = new ValueExpression(leftField);

            K2Field rightField = new K2Field(new ValueTypePart(true));
            rightField.ValueType = typeof(bool);

            comparisonListExpression.Right = new ValueExpression(rightField);
            comparisonListExpression.Operator = ComparisonOperator.Equal;
            // With Operator Equal and ListOperator Any, the expression holds when any element of
            // the left list equals true. For [A, B] that is true when A or B is true.
            comparisonListExpression.ListOperator = ListOperator.Any;

            return comparisonListExpression;
        }

        /// <summary>
        /// Turns the value into a workflow comparison operator.
        /// </summary>
        /// <param name="value">The value that will be turned into a comparison operator.</param>
        /// <returns>A comparison operator.</returns>
        internal ComparisonOperator GetComparisonOperator(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentNullException("value");
            }

            // Matching is on lower-invariant text, so "LessThanEqual" gives LessThanOrEqual.
            // Unrecognised text such as "contains" silently gives Equal.
            switch (value.ToLowerInvariant())
            {
                case "equals":
                    return ComparisonOperator.Equal;
                case "notequal":
                    return ComparisonOperator.NotEqual;
                case "lessthan":
                    return ComparisonOperator.LessThan;
                case "lessthanequal":
                    return ComparisonOperator.LessThanOrEqual;
                case "greaterthan":
                    return ComparisonOperator.GreaterThan;
                case "greaterthanequal":
                    return ComparisonOperator.GreaterThanOrEqual;
                default:
                    return ComparisonOperator.Equal;
            }
        }

        #endregion
    }
}
