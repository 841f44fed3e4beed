/*
 * Converts a timer activity, one whose start is governed by a start rule, in both directions
 * between the web designer model and the workflow authoring activity. Load reads either of two
 * SimpleActivityStartRule types from the activity and maps its fields into a Deadline, taking the
 * time-span parts when UseTime is set and the specific date otherwise. Deploy builds the base
 * activity through DefaultActivityHandler, then writes a start rule from the model Deadline, using
 * timeChecked to pick the time-span or the date form. In both directions empty parts are skipped,
 * so only days, hours, minutes or seconds that hold content are carried across.
 */
using System;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes.Rules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.TimerActivity;
using Design = SourceCode.Workflow.Design;
using Process = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using Activity = SourceCode.Workflow.Authoring.Activity;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.TimerActivity
{
	public class TimerActivityHandler : HandlerBase
	{
		#region Constructors

		public TimerActivityHandler() {}

		public TimerActivityHandler(ComponentController controller)
		: base(controller)
		{
		}

		public TimerActivityHandler(ComponentController controller, ShapesView shapesView, ProcessView processView)
		: base(controller, shapesView, processView)
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Claims any Activity that has a start rule, whatever the rule's type; mappedViewItem is
		/// not read.
		/// </summary>
		public static bool HandlesType(ShapeViewItem mappedViewItem, PersistableObject persistableObject)
		{
			var activity = persistableObject as Activity;

			if (activity != null)
			{
				if (activity.StartRule != null)
				{
					return true;
				}
			}

			return false;
		}

		public override T Deploy<T>(object modelObject)
		{
			// A model object of another type arrives as null and is rejected by the internal
			// Deploy.
			return (T)Deploy(Controller, modelObject as Process.K2Process.Activities.TimerActivity.TimerActivity);
		}

		protected override object Load(PersistableObject persistableObject)
		{
			if (persistableObject == null)
			{
				throw new ArgumentNullException("persistableObject");
			}

			var activity = persistableObject as Activity;

			if (activity == null)
			{
				// Unlike the split handler, a non-Activity input throws here instead of returning
				// null.
				throw new InvalidCastException(string.Format(Resources.General_ParameterTypeException, "persistableObject", "Activity"));
			}

			// Title, system name and description are copied directly; the timer configuration is
			// added below only when a recognised start rule is found.
			var modelActivity = new Process.K2Process.Activities.TimerActivity.TimerActivity
								{
									title = activity.DisplayName,
									systemName = activity.Name,
									description = activity.Description
								};

			// The unqualified SimpleActivityStartRule type is tried first, then the SimpleRules
			// one; both expose the same fields and feed the same loader.
			var simpleActivityStartRule = activity.StartRule as SimpleActivityStartRule;

			if (simpleActivityStartRule != null)
			{
				modelActivity.configuration = LoadModelTimerActivityConfiguration(simpleActivityStartRule.UseTime,
				                                                                  simpleActivityStartRule.StartDate,
				                                                                  simpleActivityStartRule.StartDays,
				                                                                  simpleActivityStartRule.StartHours,
				                                                                  simpleActivityStartRule.StartMinutes,
				                                                                  simpleActivityStartRule.StartSeconds);
			}
			else
			{
				var simpleActivityStartRuleV2 = activity.StartRule as Design.SimpleRules.SimpleActivityStartRule;

				if (simpleActivityStartRuleV2 != null)
				{
					modelActivity.configuration = LoadModelTimerActivityConfiguration(simpleActivityStartRuleV2.UseTime,
					                                                                  simpleActivityStartRuleV2.StartDate,
					                                                                  simpleActivityStartRuleV2.StartDays,
					                                                                  simpleActivityStartRuleV2.StartHours,
					                                                                  simpleActivityStartRuleV2.StartMinutes,
					                                                                  simpleActivityStartRuleV2.StartSeconds);
				}
			}

			// If the start rule is neither type, the model is returned with its default
			// configuration.
			return modelActivity;
		}

		#endregion

		#region Internal methods

		internal object Deploy(ComponentController componentController, Process.K2Process.Activities.TimerActivity.TimerActivity modelActivity)
		{
			if (componentController == null)
			{
				throw new ArgumentNullException("componentController");
			}

			if (modelActivity == null)
			{
				throw new ArgumentNullException("modelActivity");
			}

			var activity = new DefaultActivityHandler(componentController, ShapesView, null).Deploy<Activity>(modelActivity);
			// A configuration of another type leaves the activity's start rule as the default
			// handler produced it.
			if (modelActivity.configuration is TimerActivityConfiguration modelTimerActivityConfiguration)
			{
				// Only timeChecked decides the form; dateChecked is not consulted, so a deadline
				// with both flags false gets a date start.
				activity.StartRule = modelTimerActivityConfiguration.deadline.timeChecked
									 ? (StartRule)CreateTimeStart(activity, modelTimerActivityConfiguration.deadline)
									 : CreateDateStart(activity, modelTimerActivityConfiguration.deadline);
			}

			return activity;
		}

		/// <summary>
		/// Builds a relative start. Each of days, hours, minutes and seconds is converted only when
		/// its expression has smart fields, so a deadline of 2 days with empty hours, minutes and
		/// seconds sets only StartDays and leaves the rest unset.
		/// </summary>
		internal SimpleActivityStartRule CreateTimeStart(Activity activity, Deadline modelDeadline)
		{
			if (activity == null)
			{
				throw new ArgumentNullException("activity");
			}

			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			var simpleActivityStartRule = new SimpleActivityStartRule();

			simpleActivityStartRule.UseTime = true;

			if (modelDeadline.expressDays.smartFields.Any())
			{
				simpleActivityStartRule.StartDays = CreateAuthoringModel<K2Field>(modelDeadline.expressDays);
			}

			if (modelDeadline.expressHours.smartFields.Any())
			{
				simpleActivityStartRule.StartHours = CreateAuthoringModel<K2Field>(modelDeadline.expressHours);
			}

			if (modelDeadline.expressMinutes.smartFields.Any())
			{
				simpleActivityStartRule.StartMinutes = CreateAuthoringModel<K2Field>(modelDeadline.expressMinutes);
			}

			if (modelDeadline.expressSeconds.smartFields.Any())
			{
				simpleActivityStartRule.StartSeconds = CreateAuthoringModel<K2Field>(modelDeadline.expressSeconds);
			}

			return simpleActivityStartRule;
		}

		/// <summary>
		/// Builds an absolute start from the specific date; unlike CreateTimeStart, it converts the
		/// date expression without checking for smart fields.
		/// </summary>
		internal SimpleActivityStartRule CreateDateStart(Activity activity, Deadline modelDeadline)
		{
			if (activity == null)
			{
				throw new ArgumentNullException("activity");
			}

			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			return new SimpleActivityStartRule
				   {
					   UseDate = true,
					   StartDate = CreateAuthoringModel<K2Field>(modelDeadline.specificDate)
				   };
		}

		/// <summary>
		/// Wraps the deadline in a fresh configuration; Load uses this one method for both start
		/// rule types.
		/// </summary>
		internal TimerActivityConfiguration LoadModelTimerActivityConfiguration(bool usetime, K2Field startDate, K2Field startDays, K2Field startHours, K2Field startMinutes, K2Field startSeconds)
		{
			return new TimerActivityConfiguration
				   {
					   deadline = LoadModelDeadline(usetime, startDate, startDays, startHours, startMinutes, startSeconds)
				   };
		}

		/// <summary>
		/// Reverses CreateTimeStart and CreateDateStart. Exactly one of timeChecked and dateChecked
		/// is set, and null or empty fields are skipped, so the Deadline keeps its initial value
		/// for that part.
		/// </summary>
		internal Deadline LoadModelDeadline(bool usetime, K2Field startDate, K2Field startDays, K2Field startHours, K2Field startMinutes, K2Field startSeconds)
		{
			var deadline = new Deadline();

			if (usetime)
			{
				deadline.timeChecked = true;
				deadline.dateChecked = false;

				if (!K2Field.IsNullOrEmpty(startDays))
				{
					deadline.expressDays = LoadModelDeadlineExpressions(startDays);
				}

				if (!K2Field.IsNullOrEmpty(startHours))
				{
					deadline.expressHours = LoadModelDeadlineExpressions(startHours);
				}

				if (!K2Field.IsNullOrEmpty(startMinutes))
				{
					deadline.expressMinutes = LoadModelDeadlineExpressions(startMinutes);
				}

				if (!K2Field.IsNullOrEmpty(startSeconds))
				{
					deadline.expressSeconds = LoadModelDeadlineExpressions(startSeconds);
				}
			}
			else
			{
				deadline.timeChecked = false;
				deadline.dateChecked = true;

				if (!K2Field.IsNullOrEmpty(startDate))
				{
					deadline.specificDate = LoadModelDeadlineExpressions(startDate);
				}
			}

			return deadline;
		}

		internal Expression LoadModelDeadlineExpressions(K2Field k2Field)
		{
			// Every caller in this file filters out null or empty fields first, so this throw
			// fires only on other direct calls.
			if (K2Field.IsNullOrEmpty(k2Field))
			{
				throw new ArgumentNullException("k2Field");
			}

			// The conversion into a model expression goes through the base handler, using this
			// handler's shape view.
			return CreateModelObject<Expression>(k2Field, ShapesView, null);
		}

		#endregion
	}
}
