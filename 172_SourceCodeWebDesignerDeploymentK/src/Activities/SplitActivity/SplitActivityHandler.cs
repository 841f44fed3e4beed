/*
 * Converts a split activity in both directions between the web designer model and the workflow
 * authoring activity. Load reads the shape view item mapped to an existing activity and rebuilds a
 * model split activity that carries only the CustomLogic flag. Deploy goes the other way: it
 * builds a default activity and, when custom logic is off, first generates an outcome rule that
 * routes to every outcome. That rule is built in three steps: a True-equals-True comparison, one
 * quick-path reference string per outcome, and an if/then/else statement that links all those
 * references. Deploy also records the flag on a ShapeSplitActivityItem, which lets a later
 * HandlesType and Load recognise the shape.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.SplitActivity;
using SourceCode.WebDesigner.Deployment.K2Process.Rules;
using Convert = System.Convert;
using Activity = SourceCode.Workflow.Authoring.Activity;
using Outcome = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome;
using Process = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.SplitActivity
{
	public class SplitActivityHandler : HandlerBase
	{
		#region Constructors

		public SplitActivityHandler() {}

		public SplitActivityHandler(ComponentController controller)
		: base(controller)
		{
		}

		public SplitActivityHandler(ComponentController controller, ShapesView shapesView, ProcessView processView)
		: base(controller, shapesView, processView)
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Decides from the mapped shape alone and returns true only when its activity item is a
		/// ShapeSplitActivityItem; persistableObject is not read.
		/// </summary>
		public static bool HandlesType(ShapeViewItem mappedViewItem, PersistableObject persistableObject)
		{
			if (mappedViewItem != null)
			{
				if (mappedViewItem.ShapeActivityItem != null)
				{
					if (mappedViewItem.ShapeActivityItem is ShapeSplitActivityItem)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// When modelObject is not a model SplitActivity, the as cast passes null on, and the
		/// internal Deploy rejects it with ArgumentNullException.
		/// </summary>
		public override T Deploy<T>(object modelObject)
		{
			return (T)Deploy(Controller, modelObject as Process.K2Process.Activities.SplitActivity.SplitActivity);
		}

		protected override object Load(PersistableObject persistableObject)
		{
			if (persistableObject == null)
			{
				throw new ArgumentNullException("persistableObject");
			}

			// The shape view item is required because the split flag lives only on its activity
			// item, not on the authoring activity.
			var shapeViewItem = GetMappedViewItem<ShapeViewItem>();

			if (shapeViewItem == null)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.ViewDataNotSet, "ModelSplitActivity"));
			}

			// Returns null rather than throwing when the object is not an Activity or when the
			// shape's item is not a split item.
			var activity = persistableObject as Activity;

			if (activity != null)
			{
				if (shapeViewItem != null)
				{
					if (shapeViewItem.ShapeActivityItem != null)
					{
						if (shapeViewItem.ShapeActivityItem is ShapeSplitActivityItem)
						{
							var shapeSplitActivityItem = shapeViewItem.ShapeActivityItem as ShapeSplitActivityItem;

							if (shapeSplitActivityItem != null)
							{
								var modelSplitActivity = new Process.K2Process.Activities.SplitActivity.SplitActivity();

								var modelSplitActivityConfiguration = new SplitActivityConfiguration();

								modelSplitActivityConfiguration.doCustomLogic = shapeSplitActivityItem.CustomLogic;

								modelSplitActivity.configuration = modelSplitActivityConfiguration;
								modelSplitActivity.internalId = shapeViewItem.InternalId;

								// Without custom logic the split follows all paths, so the stored
								// finish rule and any outcome rule are dropped; Deploy regenerates
								// the follow-all-paths rule from the outcomes.
								if (!modelSplitActivityConfiguration.doCustomLogic)
								{
									activity.FinishRule = null;
									modelSplitActivity.configuration.outcomeRule = null;
								}

								return modelSplitActivity;
							}
						}
					}
				}
			}

			return null;
		}

		#endregion

		#region Internal methods

		internal object Deploy(ComponentController controller, Process.K2Process.Activities.SplitActivity.SplitActivity modelSplitActivity)
		{
			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}

			if (modelSplitActivity == null)
			{
				throw new ArgumentNullException("modelSplitActivity");
			}

			// The default handler gets the same shape view and no process view.
			var defaultActivityHandler = new DefaultActivityHandler(controller, ShapesView, null);
			var defaultActivity = defaultActivityHandler.CreateDefaultActivity(modelSplitActivity);

			// Reads the custom-logic flag; the cast throws InvalidCastException if the
			// configuration is of another type.
			var modelDoWorklistItems = ((SplitActivityConfiguration)modelSplitActivity.configuration).doCustomLogic;

			// The generated rule is placed on the model before ConfigureOutcomeRules receives it,
			// so that call sees the generated rule rather than none.
			if (!modelDoWorklistItems)
			{
				AddOutcomeRuleForFollowAllPaths(modelSplitActivity);
			}

			defaultActivityHandler.ConfigureOutcomeRules(defaultActivity, modelSplitActivity);
			
			// Without a shape view the activity is still built, but no split shape is recorded, so
			// HandlesType would not later pick this handler for it.
			if (ShapesView != null)
			{
				// The internal id ties the shape back to the model node, which lets Load restore
				// modelSplitActivity.internalId.
				var shapeViewItem = ShapesView.AddShapeViewItem("SplitActivityItem", defaultActivity, modelSplitActivity.internalId);

				var shapeSplitActivityItem = new ShapeSplitActivityItem();

				shapeSplitActivityItem.CustomLogic = modelDoWorklistItems;

				shapeViewItem.ShapeActivityItem = shapeSplitActivityItem;
			}

			return defaultActivity;
		}

		/// <summary>
		/// Replaces any existing outcome rule on the configuration with one that, when True equals
		/// True, links every current outcome of this split.
		/// </summary>
		internal void AddOutcomeRuleForFollowAllPaths(Process.K2Process.Activities.SplitActivity.SplitActivity modelSplitActivity)
		{
			if (modelSplitActivity == null)
			{
				throw new ArgumentNullException("modelSplitActivity");
			}

			var falseEqualsTrueComparisonExpression = CreateFollowAllPathsComparisonExpression();
			var outcomeReferenceQuickPaths = GetOutcomesAsQuickPathReferences(modelSplitActivity);

			modelSplitActivity.configuration.outcomeRule = GetSplitStepDefaultOutcomeRule(falseEqualsTrueComparisonExpression, outcomeReferenceQuickPaths);
		}

		/// <summary>
		/// Puts the same True logic function, wrapped as a field, on both sides of an Equal
		/// comparison, so the if-branch of the generated rule is the one taken.
		/// </summary>
		internal ComparisonExpression CreateFollowAllPathsComparisonExpression()
		{
			//make default case into custom split logic rather than strictly followallpaths

			var firstAndSecondExpression = new ComparisonExpression();

			// The function field is created once and wrapped separately for each side of the
			// comparison.
			var trueValue = Factory.CreateFunctionFieldPart("True", "SourceCode.Workflow.Functions.Logic, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", "True", typeof(bool), typeof(bool), new List<Workflow.Functions.Design.FunctionInput>());

			firstAndSecondExpression.Left = new ValueExpression(trueValue.WrapInK2Field(false));
			firstAndSecondExpression.Operator = ComparisonOperator.Equal;
			firstAndSecondExpression.Right = new ValueExpression(trueValue.WrapInK2Field(false));

			return firstAndSecondExpression;
		}

		/// <summary>
		/// Formats one quick-path reference per outcome, in the configuration's order. For example,
		/// split internalId 5 with outcome internalId 7 gives
		/// root.nodes[{"internalId":5}].configuration.outcomes[{"internalId":7}]. No outcomes gives
		/// an empty list.
		/// </summary>
		internal List<string> GetOutcomesAsQuickPathReferences(Process.K2Process.Activities.SplitActivity.SplitActivity modelSplitActivity)
		{
			if (modelSplitActivity == null)
			{
				throw new ArgumentNullException("modelSplitActivity");
			}

			var outcomeReferenceQuickPaths = new List<string>();

			foreach (Outcome outcome in modelSplitActivity.configuration.outcomes)
			{
				outcomeReferenceQuickPaths.Add("root.nodes[{\"internalId\":" + modelSplitActivity.internalId + "}].configuration.outcomes[{\"internalId\":" + outcome.internalId + "}]");
			}

			return outcomeReferenceQuickPaths;
		}

		/// <summary>
		/// Assembles a ConfiguredSplitRule holding one if/then/else. The if is a logical group
		/// containing the converted comparison, the then is a single outcome statement linking
		/// every given reference, and the else is a boolean false statement. An empty reference
		/// list still yields the outcome statement, with no linked outcomes.
		/// </summary>
		internal ConfiguredSplitRule GetSplitStepDefaultOutcomeRule(ComparisonExpression comparisonExpression, List<string> outcomeReferenceQuickPaths)
		{
			if (comparisonExpression == null)
			{
				throw new ArgumentNullException("comparisonExpression");
			}

			if (outcomeReferenceQuickPaths == null)
			{
				throw new ArgumentNullException("outcomeReferenceQuickPaths");
			}

			var ifThenElseStatement = new ConfiguredIfThenElseStatement();

			// RuleHandler converts the authoring comparison into its configured model form.
			var ruleHandler = new RuleHandler(Controller, ShapesView, null);

			var comparisonExpressions = ruleHandler.BuildModelExpression(comparisonExpression) as ConfiguredSimpleExpression;
			var logicalGroupExpression = new ConfiguredComplexLogicalGroupExpression();
			logicalGroupExpression.expressions.Add(comparisonExpressions);
			ifThenElseStatement.IfExpressions.Add(logicalGroupExpression);

			var outcomeStatement = new ConfiguredOutcomeStatement();
			foreach (var s in outcomeReferenceQuickPaths)
			{
				outcomeStatement.linkedOutcomeReferences.Add(s);
			}

			ifThenElseStatement.thenStatements.Add(outcomeStatement);

			ifThenElseStatement.elseStatements.Add(new ConfiguredBooleanStatement
												   {
													   Value = false
												   });

			var outcomeRule = new ConfiguredSplitRule();

			outcomeRule.statements.Add(ifThenElseStatement);

			return outcomeRule;
		}

		#endregion
	}
}
