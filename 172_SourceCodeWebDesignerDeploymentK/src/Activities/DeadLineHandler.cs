/*
 * Converts a designer Deadline model into a workflow Escalation on deploy, and rebuilds a Deadline
 * from a stored Escalation on load. Deploy picks an escalation action from the deadline's action
 * type and fills it. It then sets a timing rule (escalate after an interval, on a date, or at a
 * computed time before a parent deadline) with working-hours zones and repetition. It also records
 * view data in ShapesView: a reminder item, dynamic working-hours markers and quick-reference
 * strings; the load path reads these back to restore reference ids that the escalation holds only
 * as system names. IsEventEscalation is set by SetEscalation and selects event variants of rules
 * and actions in later calls on the same instance, so it must be settled before the action and
 * rule builders run.
 */
using SourceCode.Framework.Design;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Workflow.Expressions.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.Deployment.K2Process.Activities.Destinations;
using SourceCode.WebDesigner.Deployment.K2Process.Events.Email;
using SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards;
using SourceCode.WebDesigner.Deployment.K2Process.Processes;
using SourceCode.WebDesigner.Deployment.K2Process.SmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Activity = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity;
using DataField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DataField;
using DefaultEscalation = SourceCode.Workflow.Design.Escalations.DefaultEscalation;
using DefaultEscalationAction = SourceCode.Workflow.Design.Escalations.Action.DefaultEscalationAction;
using DestinationSet = SourceCode.Workflow.Design.SimpleRules.DestinationSet;
using EnvironmentSmartObjectField = SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField;
using GotoActivityEscalationAction = SourceCode.Workflow.Design.Escalations.Action.GotoActivityEscalationAction;
using LegacyEmailEscalationAction = SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction;
using LegacyEscalateAfterRule = SourceCode.Workflow.Design.Escalations.Rule.EscalateAfterRule;
using LegacyEscalateOnRule = SourceCode.Workflow.Design.Escalations.Rule.EscalateOnRule;
using LegacyRedirectEscalationAction = SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction;
using ModelDestinationSet = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DestinationSet;
using ProcessDataField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField;
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities
{
	/// <summary>
	/// DeadLine component handler
	/// </summary>
	public class DeadLineHandler : HandlerBase
	{
		#region Private fields

		/// <summary>
		/// Names of date functions that BuildFunctionFieldPart puts into the method path; Now takes
		/// no inputs, and each Add/Subtract method takes a date or time plus an integer amount.
		/// </summary>
		private const string DateTimeNowMethodName = "Now";
		private const string AddDaysMethodName = "AddDays";
		private const string SubtractDaysMethodName = "SubtractDays";
		private const string AddHoursMethodName = "AddHours";
		private const string SubtractHoursMethodName = "SubtractHours";
		private const string AddMinutesMethodName = "AddMinutes";
		private const string SubtractMinutesMethodName = "SubtractMinutes";
		private const string AddSecondsMethodName = "AddSeconds";
		private const string SubtractSecondsMethodName = "SubtractSeconds";
		/// <summary>
		/// Assembly-qualified type path with a {0} slot; BuildFunctionFieldPart fills the slot with
		/// one of the method names above to form FunctionFieldPart.MethodPath.
		/// </summary>
		private const string DateAndTimeMethodPath = "SourceCode.Workflow.Functions.DateAndTime, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|{0}";
		/// <summary>
		/// Input names used in the nested function chain: the Date or Time input carries the
		/// DateTime being adjusted, and the unit input carries the integer amount.
		/// </summary>
		private const string DateInputName = "Date";
		private const string TimeInputName = "Time";
		private const string DaysInputName = "Days";
		private const string HoursInputName = "Hours";
		private const string MinutesInputName = "Minutes";
		private const string SecondsInputName = "Seconds";
		private const string FunctionFieldPartWizardName = "Function FieldPart Wizard";
		/// <summary>
		/// Repeat count written when a deadline repeats infinitely; the loaders compare the stored
		/// count text to this value, ignoring case, and turn a match back into the Infinite text
		/// field with repeatInfinitely set.
		/// </summary>
		private const string RepeatInfiniteAmount = "2000001";
		private const string Infinite = "Infinite";
		/// <summary>
		/// Chooses the event variants of rules and email actions. SetEscalation sets it only when
		/// the deadline's parent is a Reminder; otherwise the value from construction (false) or
		/// from an earlier call on this instance stays in force.
		/// </summary>
		internal bool IsEventEscalation;
		#endregion

		#region Public ctor
		///<summary>
		/// Creates a new instance of the <see cref="DeadLineHandler"/> class.
		///</summary>
		public DeadLineHandler()
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DeadLineHandler"/> class.
		/// </summary>
		/// <param name="controller">Instance of the <see cref="ComponentController"/> class.</param>
		public DeadLineHandler(ComponentController controller)
			: base(controller)
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DeadLineHandler"/> class.
		/// </summary>
		/// <param name="controller">Instance of the <see cref="ComponentController"/> class.</param>
		public DeadLineHandler(ComponentController controller, ShapesView shapesView, ProcessView processView)
			: base(controller, shapesView, processView)
		{
		}
        #endregion

        #region IDeployable Members
        /// <summary>
        /// Deploys the given <see cref="Deadline"/> component
        /// </summary>
        /// <typeparam name="T">Type of the runtime process to deploy to.</typeparam>
        /// <param name="modelObject">Instance of the <see cref="Deadline"/> class.</param>
        /// <returns>Process object of type T</returns>
        public override T Deploy<T>(object modelObject)
        {
            // A model object that is not a Deadline arrives as null and makes SetEscalation throw
            // ArgumentNullException.
            return (T)SetEscalation(modelObject as Deadline);
        }
        #endregion

        #region public SetEscalation

        /// <summary>
        /// Sets the escalation.
        /// </summary>
        /// <param name="modelDeadLine">The model dead line.</param>
        /// <returns>The escalation.</returns>
        /// <exception cref="System.ArgumentNullException">modelDeadLine</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public object SetEscalation(Deadline modelDeadLine)
        {
            if (modelDeadLine == null)
            {
                throw new ArgumentNullException("modelDeadLine");
            }

            // Only a deadline that sits under a Reminder can change IsEventEscalation. It becomes
            // true when the action is not a redirect and the reminder's parent is not an
            // ActivityConfiguration; a redirect or an activity-level reminder gives false.
            Reminder deadLineParent = modelDeadLine.parent as Reminder;
            if (deadLineParent != null)
            {
                ActivityConfiguration gatewayParent = deadLineParent.parent as ActivityConfiguration;
                this.IsEventEscalation = modelDeadLine.actionType != DeadlineActionType.RedirectToRoleEscalationAction && gatewayParent == null;
            }

            // A blank heading leaves the default Name and DisplayName of the new escalation
            // untouched.
            Escalation escalation = new DefaultEscalation();
            if (!string.IsNullOrWhiteSpace(modelDeadLine.heading))
            {
                escalation.Name = escalation.DisplayName = modelDeadLine.heading;
            }

            // The action must exist before the switch, since each setter below casts
            // escalation.Action to its expected type. A GotoActivity action type throws here,
            // before any rule is built.
            escalation.Action = this.GetEscalationAction(modelDeadLine.actionType);
            // Every branch reaches SetDefaultEscalationProperties, which sets the timing rule; the
            // branches differ in how they fill the action. Wait-for-deadline and any other
            // unlisted type fall to the default branch, which holds an
            // ExpireActivityEscalationAction.
            switch (modelDeadLine.actionType)
            {
                case DeadlineActionType.RedirectToRoleEscalationAction:
                    this.SetRedirectEscalationActionDestinations(modelDeadLine, escalation);
                    break;
                case DeadlineActionType.NotifyOfDeadlineEscalationAction:
                    this.SetEmailActivityEscalation(modelDeadLine, escalation);
                    break;
                case DeadlineActionType.SmartObjectEscalationAction:
                    this.SetSmartObjectEscalationAction(modelDeadLine, escalation);
                    break;
                default:
                    this.SetExpireActivityEscalationAction(modelDeadLine, escalation);
                    break;
            }

            return escalation;
        }
		#endregion

		#region SetDefaultEscalationProperties

		/// <summary>
		/// Registers the escalation in ShapesView under the deadline's internalId, sets the timing
		/// rule and attaches a reminder view item. Each rule setter assigns escalation.Rule and the
		/// item's ReminderOption. When several run, for example timeChecked plus reminderActionType
		/// Time, the last call decides both.
		/// </summary>
		private void SetDefaultEscalationProperties(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			ShapeReminderActivityItem viewItem = new ShapeReminderActivityItem();
			// The key ReminderActivityItem and the internalId tie this escalation to its view
			// data; Load finds it again through GetMappedViewItem, and LoadDeadLineViewData copies
			// the internalId back.
			ShapeViewItem mappedItem = ShapesView.AddShapeViewItem("ReminderActivityItem", escalation, modelDeadline.internalId);
			// timeChecked selects a relative interval (after rule) and dateChecked a fixed date
			// (on rule); the switch below then applies the reminder's own choice on top.
			if (modelDeadline.timeChecked)
			{
				this.SetEscalateAfterRule(modelDeadline, escalation, viewItem);
			}
			if (modelDeadline.dateChecked)
			{
				this.SetEscalateOnRule(modelDeadline, escalation, viewItem);
			}

			switch (modelDeadline.reminderActionType)
			{
				case ReminderActionType.Deadline:
					this.SetEscalateAfterRule(modelDeadline, escalation, viewItem);
					break;
				case ReminderActionType.Time:
					this.SetEscalateOnRule(modelDeadline, escalation, viewItem);
					break;
				// Before computes a time ahead of a parent deadline, which SetBeforeEscalationRule
				// finds through the model's parent chain.
				case ReminderActionType.Before:
					{
						this.SetBeforeEscalationRule(modelDeadline, escalation, viewItem);
						break;
					}
			}

			// Expire and wait flags are recorded in the view item so LoadDeadLineViewData can
			// restore them.
			this.SetExpireOptionViewData(modelDeadline, viewItem);
			mappedItem.ShapeActivityItem = viewItem;
		}

		/// <summary>
		/// expireOnDeadline takes precedence: when both flags are set the type is ExpireOnDeadline
		/// and waitForDeadline is not recorded. The outcomeReference string is kept under the
		/// outcomeReference key, which LoadDeadLineViewData reads back.
		/// </summary>
		internal void SetExpireOptionViewData(Deadline modelDeadline, ShapeReminderActivityItem shapeReminderActivityItem)
		{
			if (modelDeadline.expireOnDeadline)
			{
				shapeReminderActivityItem.DeadlineType = DeadlineType.ExpireOnDeadline;
				shapeReminderActivityItem.QuickReferenceCollection.Add(new ShapeItemString("outcomeReference", modelDeadline.outcomeReference));
				return;
			}
			if (modelDeadline.waitForDeadline)
			{
				shapeReminderActivityItem.DeadlineType = DeadlineType.WaitForDeadline;
			}
		}

		/// <summary>
		/// Walks up from the reminder to the deadline it precedes. A reminder under a client event
		/// uses the deadline of the Activity that owns the event; otherwise a reminder directly
		/// under an ActivityConfiguration uses that configuration's deadline. If neither is found,
		/// no rule is set and only ReminderOption.Before is marked.
		/// </summary>
		internal void SetBeforeEscalationRule(Deadline modelDeadline, Escalation escalation, ShapeReminderActivityItem item)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			item.ReminderOption = ReminderOption.Before;
			Reminder reminderParent = modelDeadline.parent as Reminder;
			if (reminderParent != null)
			{
				ClientEventConfiguration clientEventConfigurationParent = reminderParent.parent as ClientEventConfiguration;
				if (clientEventConfigurationParent != null)
				{
					SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEvent clientEventParent = clientEventConfigurationParent.parent as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEvent;
					if (clientEventParent != null)
					{
						// The event's parent is cast directly to Activity; a null configuration is
						// treated by the null-conditional test below as having no deadline.
						ActivityConfiguration grandParent = ((Activity)clientEventParent.parent).configuration;
						if (grandParent?.deadline != null)
						{
							this.SetEscalateBeforeOnRule(grandParent.deadline, modelDeadline, escalation, item);
							// Returning here skips the ActivityConfiguration lookup below.
							return;
						}
					}
				}

				ActivityConfiguration gatewayParent = reminderParent.parent as ActivityConfiguration;
				if (gatewayParent?.deadline != null)
				{
					this.SetEscalateBeforeOnRule(gatewayParent.deadline, modelDeadline, escalation, item);
				}
			}
		}

		/// <summary>
		/// modelDeadline is the parent deadline and modelBeforeDeadline the reminder. The parent's
		/// option decides how the reminder time is computed: a relative parent (timeChecked) gives
		/// a time from now, a dated parent (dateChecked) gives a time before that date, and a
		/// parent with neither flag throws. Repetition is then taken from the reminder, not from
		/// the parent.
		/// </summary>
		internal void SetEscalateBeforeOnRule(Deadline modelDeadline, Deadline modelBeforeDeadline, Escalation escalation, ShapeReminderActivityItem item)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (modelBeforeDeadline == null)
			{
				throw new ArgumentNullException("modelBeforeDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			// Both options end in an absolute date-time expression, so an on-rule is used even
			// when the parent deadline is relative.
			EscalateOnRule escalateOnRule = this.IsEventEscalation ? new EventEscalateOnRule() : new EscalateOnRule();

			if (modelDeadline.timeChecked)
			{
				this.SetTimeSelectedBefore(modelDeadline, modelBeforeDeadline, escalation, escalateOnRule, item);
			}
			else if (modelDeadline.dateChecked)
			{
				this.SetDateSelectedBefore(modelDeadline, modelBeforeDeadline, escalation, escalateOnRule, item);
			}
			else
			{
				throw new Exception(Resources.No_Deadline_Error);
			}

			this.SetEscalateThenAfterWithRepeat(modelBeforeDeadline, escalateOnRule);
		}

		/// <summary>
		/// Builds specificDate minus the reminder's days, hours, minutes and seconds as four nested
		/// function calls, each taking the previous result as its first input. Example:
		/// specificDate 10:00 with a reminder of 0 days, 1 hour and 30 minutes gives
		/// SubtractSeconds(SubtractMinutes(SubtractHours(SubtractDays(10:00, 0), 1), 30), 0), which
		/// is 08:30.
		/// </summary>
		internal void SetDateSelectedBefore(Deadline modelDeadline, Deadline modelBeforeDeadline, Escalation escalation, EscalateOnRule escalateOnRule, ShapeReminderActivityItem item)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (modelBeforeDeadline == null)
			{
				throw new ArgumentNullException("modelBeforeDeadline");
			}
			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}
			if (escalateOnRule == null)
			{
				throw new ArgumentNullException("escalateOnRule");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			item.DeadlineOption = DeadlineOption.Date;

			// specificDate comes from the parent deadline; the amounts below come from the
			// reminder.
			K2Field specificDateValue = this.CreateAuthoringModel<K2Field>(modelDeadline.specificDate);

			K2Field beforeDaysValue = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressDays);
			// An empty amount becomes a literal 0, so every function in the chain has its integer
			// input; LoadEscalateOnRule reads input [1] at each level.
			if (beforeDaysValue.Parts.Count == 0)
			{
				beforeDaysValue.Parts.Add(new ValueTypePart(0));
			}
			K2Field startDateFieldIntervalExpressionDays = new K2Field(this.BuildFunctionFieldPart(SubtractDaysMethodName, DateInputName, specificDateValue, DaysInputName, beforeDaysValue));

			K2Field beforeHoursValue = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressHours);
			if (beforeHoursValue.Parts.Count == 0)
			{
				beforeHoursValue.Parts.Add(new ValueTypePart(0));
			}
			K2Field startDateIntervalExpressionExpressionHours = new K2Field(this.BuildFunctionFieldPart(SubtractHoursMethodName, TimeInputName, startDateFieldIntervalExpressionDays, HoursInputName, beforeHoursValue));

			K2Field beforeMinutesValue = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressMinutes);
			if (beforeMinutesValue.Parts.Count == 0)
			{
				beforeMinutesValue.Parts.Add(new ValueTypePart(0));
			}
			var startDateIntervalExpressionExpressionMinutes = new K2Field(this.BuildFunctionFieldPart(SubtractMinutesMethodName, TimeInputName, startDateIntervalExpressionExpressionHours, MinutesInputName, beforeMinutesValue));

			K2Field beforeSecondsValue = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressSeconds);
			if (beforeSecondsValue.Parts.Count == 0)
			{
				beforeSecondsValue.Parts.Add(new ValueTypePart(0));
			}
			K2Field escalatedOnValue = new K2Field(this.BuildFunctionFieldPart(SubtractSecondsMethodName, TimeInputName, startDateIntervalExpressionExpressionMinutes, SecondsInputName, beforeSecondsValue));

			escalateOnRule.UseZones = modelBeforeDeadline.withinWorkingHoursOnly;
			escalateOnRule.UseDefaultZone = modelBeforeDeadline.isDefaultWorkingHours;
			// The zone on/off flags and the branch test come from the reminder, and any dynamic
			// zone is taken from the parent deadline.
			if (modelBeforeDeadline.withinWorkingHoursOnly && !modelBeforeDeadline.isDefaultWorkingHours)
			{
				if (modelDeadline.dynamicWorkingHours?.isDynamic ?? false)
				{
					escalateOnRule.Zone = this.CreateAuthoringModel<K2Field>(modelDeadline.dynamicWorkingHours);

					if (this.ShapesView == null)
					{
						throw new ArgumentNullException(nameof(this.ShapesView));
					}
					// The DynamicWorkingHoursK2Field entry with IsDynamic set is what the loaders
					// check to restore dynamicWorkingHours instead of plain workingHours text.
					ShapeViewItem mappedItem = this.ShapesView.AddShapeViewItem("DynamicWorkingHoursK2Field", escalateOnRule.Zone, modelDeadline.dynamicWorkingHours.internalId);
					if (mappedItem != null)
					{
						mappedItem.ShapeExpressionItem = new ShapeExpressionItem
						{
							IsDynamic = true
						};
					}
				}
				else
				{
					escalateOnRule.Zone = new K2Field(new ValueTypePart(modelBeforeDeadline.workingHours));
				}
			}

			// Assigning the rule replaces any rule set earlier on this escalation.
			escalateOnRule.EscalateDateTime = escalatedOnValue;
			escalation.Rule = escalateOnRule;
		}

		/// <summary>
		/// Builds a time measured from now. For each unit the amount is the parent's value minus
		/// the reminder's value, and the four amounts are added to Now in nested calls. Example: a
		/// parent deadline of 2 days with a reminder 1 day before and every other unit empty gives
		/// AddDays(Now, 2 - 1), then additions of 0 - 0 for hours, minutes and seconds, so the
		/// reminder fires one day from now.
		/// </summary>
		internal void SetTimeSelectedBefore(Deadline modelDeadline, Deadline modelBeforeDeadline, Escalation escalation, EscalateOnRule escalateOnRule, ShapeReminderActivityItem item)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (modelBeforeDeadline == null)
			{
				throw new ArgumentNullException("modelBeforeDeadline");
			}
			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}
			if (escalateOnRule == null)
			{
				throw new ArgumentNullException("escalateOnRule");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			item.DeadlineOption = DeadlineOption.Time;

			// Now takes no inputs, so both input names are blank and BuildFunctionFieldPart adds
			// none.
			K2Field startDateFieldValue = new K2Field(this.BuildFunctionFieldPart(DateTimeNowMethodName, string.Empty, null, string.Empty, null));

			// Empty amounts become integer 0 on both sides, so each subtraction expression has two
			// operands.
			K2Field deadlineDaysValue = this.CreateAuthoringModel<K2Field>(modelDeadline.expressDays);
			if (deadlineDaysValue.Parts.Count == 0)
			{
				deadlineDaysValue.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			K2Field beforeDeadlineDay = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressDays);
			if (beforeDeadlineDay.Parts.Count == 0)
			{
				beforeDeadlineDay.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			// Produces the expression parent minus reminder for days; on load,
			// GetModelExpressionValue takes its third part to recover the reminder's value.
			K2Field beforeElapsedDays = new K2Field(this.BuildExpression(deadlineDaysValue, beforeDeadlineDay)) { ValueType = typeof(int) };

			K2Field deadlineHoursValue = this.CreateAuthoringModel<K2Field>(modelDeadline.expressHours);
			if (deadlineHoursValue.Parts.Count == 0)
			{
				deadlineHoursValue.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			K2Field beforeDeadlineHour = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressHours);
			if (beforeDeadlineHour.Parts.Count == 0)
			{
				beforeDeadlineHour.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			K2Field beforeElapsedHours = new K2Field(this.BuildExpression(deadlineHoursValue, beforeDeadlineHour)) { ValueType = typeof(int) };

			K2Field deadlineMinutesValue = this.CreateAuthoringModel<K2Field>(modelDeadline.expressMinutes);
			if (deadlineMinutesValue.Parts.Count == 0)
			{
				deadlineMinutesValue.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			K2Field beforeDeadlineMinute = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressMinutes);
			if (beforeDeadlineMinute.Parts.Count == 0)
			{
				beforeDeadlineMinute.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			K2Field beforeElapsedMinutes = new K2Field(this.BuildExpression(deadlineMinutesValue, beforeDeadlineMinute)) { ValueType = typeof(int) };

			K2Field deadlineSecondsValue = this.CreateAuthoringModel<K2Field>(modelDeadline.expressSeconds);
			if (deadlineSecondsValue.Parts.Count == 0)
			{
				deadlineSecondsValue.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			K2Field beforeDeadlineSeconds = this.CreateAuthoringModel<K2Field>(modelBeforeDeadline.expressSeconds);
			if (beforeDeadlineSeconds.Parts.Count == 0)
			{
				beforeDeadlineSeconds.Parts.Add(new ValueTypePart(0) { ValueType = typeof(int) });
			}

			K2Field beforeElapsedSeconds = new K2Field(this.BuildExpression(deadlineSecondsValue, beforeDeadlineSeconds)) { ValueType = typeof(int) };

			// Days are applied first, to the DateTime from Now; each later call takes the previous
			// K2Field as its Time input, so the outermost function is AddSeconds.
			// LoadEscalateOnRule unwinds the chain in reverse order, from seconds to days.
			K2Field escalationFieldIntervalExpressionDays = new K2Field(this.BuildFunctionFieldPart(AddDaysMethodName, DateInputName, startDateFieldValue, DaysInputName, beforeElapsedDays));
			K2Field escalationFieldIntervalExpressionHours = new K2Field(this.BuildFunctionFieldPart(AddHoursMethodName, TimeInputName, escalationFieldIntervalExpressionDays, HoursInputName, beforeElapsedHours));
			K2Field escalationFieldIntervalExpressionMinutes = new K2Field(this.BuildFunctionFieldPart(AddMinutesMethodName, TimeInputName, escalationFieldIntervalExpressionHours, MinutesInputName, beforeElapsedMinutes));
			K2Field escalatedOnValue = new K2Field(this.BuildFunctionFieldPart(AddSecondsMethodName, TimeInputName, escalationFieldIntervalExpressionMinutes, SecondsInputName, beforeElapsedSeconds));

			escalateOnRule.UseZones = modelBeforeDeadline.withinWorkingHoursOnly;
			escalateOnRule.UseDefaultZone = modelBeforeDeadline.isDefaultWorkingHours;
			// As in the Date option, this branch tests the reminder's own working-hours flag.
			// Dynamic hours are still read from the parent deadline.
			if (modelBeforeDeadline.withinWorkingHoursOnly && !modelBeforeDeadline.isDefaultWorkingHours)
			{
				if (modelDeadline.dynamicWorkingHours?.isDynamic ?? false)
				{
					escalateOnRule.Zone = this.CreateAuthoringModel<K2Field>(modelDeadline.dynamicWorkingHours);
					if (this.ShapesView == null)
					{
						throw new ArgumentNullException(nameof(this.ShapesView));
					}
					// Same view marker as in the Date option, read back by LoadEscalateOnRule.
					ShapeViewItem mappedItem = this.ShapesView.AddShapeViewItem("DynamicWorkingHoursK2Field", escalateOnRule.Zone, modelDeadline.dynamicWorkingHours.internalId);
					if (mappedItem != null)
					{
						mappedItem.ShapeExpressionItem = new ShapeExpressionItem
						{
							IsDynamic = true
						};
					}
				}
				else
				{
					escalateOnRule.Zone = new K2Field(new ValueTypePart(modelBeforeDeadline.workingHours));
				}
			}

			escalateOnRule.EscalateDateTime = escalatedOnValue;

			escalation.Rule = escalateOnRule;
		}

		/// <summary>
		/// Creates one call to a date function whose MethodPath is DateAndTimeMethodPath filled
		/// with methodName, and whose return and value types are DateTime. Inputs are added in
		/// order, first the DateTime input and then the integer input, and each is skipped when its
		/// name is blank. This order is why the loaders read index 0 for the nested date and index
		/// 1 for the amount. A blank methodName throws ArgumentNullException.
		/// </summary>
		internal FunctionFieldPart BuildFunctionFieldPart(string methodName, string firstInputName, K2Field firstInputValue, string secondInputName, K2Field secondInputValue)
		{
			if (string.IsNullOrWhiteSpace(methodName))
			{
				throw new ArgumentNullException("methodName");
			}

			FunctionFieldPart fieldPart = new FunctionFieldPart
			{
				Name = methodName,
				MethodPath = string.Format(DateAndTimeMethodPath, methodName),
				WizardDefinition = Factory.CreateWizardDefinition(FunctionFieldPartWizardName, SourceCode.Framework.WizardStatus.FullyComplete),
				ReturnType = typeof(DateTime),
				ValueType = typeof(DateTime)
			};

			if (!string.IsNullOrWhiteSpace(firstInputName))
			{
				fieldPart.Inputs.Add(new FunctionInput { Name = firstInputName, Value = firstInputValue, Type = typeof(DateTime) });
			}
			if (!string.IsNullOrWhiteSpace(secondInputName))
			{
				fieldPart.Inputs.Add(new FunctionInput() { Name = secondInputName, Value = secondInputValue, Type = typeof(int) });
			}

			return fieldPart;
		}

		/// <summary>
		/// Produces an expression of exactly three parts: the deadline value, a literal minus sign
		/// and the before value. It also sets ValueType to int on both passed fields, changing the
		/// caller's objects. GetModelExpressionValue expects this three-part shape and reads the
		/// before value from index 2.
		/// </summary>
		internal ExpressionFieldPart BuildExpression(K2Field deadlineValue, K2Field beforeValue)
		{
			deadlineValue.ValueType = typeof(int);
			beforeValue.ValueType = typeof(int);
			ExpressionFieldPart expression = new ExpressionFieldPart();

			expression.Expression.Parts.Add(deadlineValue);
			expression.Expression.Parts.Add(new ValueTypePart("-") { ValueType = typeof(string) });
			expression.Expression.Parts.Add(beforeValue);

			return expression;
		}

		/// <summary>
		/// Builds a relative rule that fires after the deadline's days, hours, minutes and seconds.
		/// A unit with no smart fields is left unset on the rule rather than set to 0. Repetition
		/// and working-hours zones follow, and the rule replaces escalation.Rule.
		/// </summary>
		internal void SetEscalateAfterRule(Deadline modelDeadline, Escalation escalation, ShapeReminderActivityItem item)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			item.ReminderOption = ReminderOption.Deadline;
			EscalateAfterRule deadLine = this.IsEventEscalation ? new EventEscalateAfterRule() : new EscalateAfterRule();
			if (modelDeadline.expressDays.smartFields.Count > 0)
			{
				deadLine.EscalateDays = this.CreateAuthoringModel<K2Field>(modelDeadline.expressDays);
			}

			if (modelDeadline.expressHours.smartFields.Count > 0)
			{
				deadLine.EscalateHours = this.CreateAuthoringModel<K2Field>(modelDeadline.expressHours);
			}

			if (modelDeadline.expressMinutes.smartFields.Count > 0)
			{
				deadLine.EscalateMinutes = this.CreateAuthoringModel<K2Field>(modelDeadline.expressMinutes);
			}

			if (modelDeadline.expressSeconds.smartFields.Count > 0)
			{
				deadLine.EscalateSeconds = this.CreateAuthoringModel<K2Field>(modelDeadline.expressSeconds);
			}

			// Only the repeat count is applied to after rules; no then-after interval is set here.
			if (modelDeadline.repeatReminder)
			{
				this.SetEscalationRepeatAmount(modelDeadline, deadLine);
			}

			deadLine.UseZones = modelDeadline.withinWorkingHoursOnly;
			deadLine.UseDefaultZone = modelDeadline.isDefaultWorkingHours;
			// A zone is written only for non-default working hours; with default hours,
			// UseDefaultZone alone carries the choice.
			if (modelDeadline.withinWorkingHoursOnly && !modelDeadline.isDefaultWorkingHours)
			{
				if (modelDeadline.dynamicWorkingHours?.isDynamic ?? false)
				{
					deadLine.Zone = this.CreateAuthoringModel<K2Field>(modelDeadline.dynamicWorkingHours);

					if (this.ShapesView == null)
					{
						throw new ArgumentNullException(nameof(this.ShapesView));
					}
					// Read back by LoadEscalateAfterRule to tell a dynamic zone from static
					// working hours.
					ShapeViewItem mappedItem = this.ShapesView.AddShapeViewItem("DynamicWorkingHoursK2Field", deadLine.Zone, modelDeadline.dynamicWorkingHours.internalId);
					if (mappedItem != null)
					{
						mappedItem.ShapeExpressionItem = new ShapeExpressionItem
						{
							IsDynamic = true
						};
					}
				}
				else
				{
					// Static working hours go in as a literal value; the loaders read them back
					// through Zone.Text.
					deadLine.Zone = new K2Field(new ValueTypePart(modelDeadline.workingHours));
				}
			}

			escalation.Rule = deadLine;
		}

		/// <summary>
		/// Builds a rule that fires at the deadline's specificDate, then applies the then-after
		/// intervals, the repeat count and the working-hours zones.
		/// </summary>
		internal void SetEscalateOnRule(Deadline modelDeadline, Escalation escalation, ShapeReminderActivityItem item)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			item.ReminderOption = ReminderOption.Time;
			EscalateOnRule deadLineOn = this.IsEventEscalation ? new EventEscalateOnRule() : new EscalateOnRule();

			// With no date given, today's date is added to the model's specificDate, so the model
			// itself changes and the conversion below picks up that date.
			if (modelDeadline.specificDate.smartFields.Count == 0)
			{
				modelDeadline.specificDate.smartFields.Add(new DateTimeField { dateTime = DateTime.Today });
				deadLineOn.EscalateDateTime = new K2Field(new ValueTypePart(DateTime.Today));
			}
			deadLineOn.EscalateDateTime = this.CreateAuthoringModel<K2Field>(modelDeadline.specificDate);
			// For this option the then-after intervals and the repeat count come from the same
			// deadline.
			this.SetEscalateThenAfterWithRepeat(modelDeadline, deadLineOn);
			deadLineOn.UseZones = modelDeadline.withinWorkingHoursOnly;
			deadLineOn.UseDefaultZone = modelDeadline.isDefaultWorkingHours;
			if (modelDeadline.withinWorkingHoursOnly && !modelDeadline.isDefaultWorkingHours)
			{
				if (modelDeadline.dynamicWorkingHours?.isDynamic ?? false)
				{
					deadLineOn.Zone = this.CreateAuthoringModel<K2Field>(modelDeadline.dynamicWorkingHours);
					if (this.ShapesView == null)
					{
						throw new ArgumentNullException(nameof(this.ShapesView));
					}
					ShapeViewItem mappedItem = this.ShapesView.AddShapeViewItem("DynamicWorkingHoursK2Field", deadLineOn.Zone, modelDeadline.dynamicWorkingHours.internalId);
					if (mappedItem != null)
					{
						mappedItem.ShapeExpressionItem = new ShapeExpressionItem
						{
							IsDynamic = true
						};
					}
				}
				else
				{
					deadLineOn.Zone = new K2Field(new ValueTypePart(modelDeadline.workingHours));
				}
			}

			escalation.Rule = deadLineOn;
		}

		/// <summary>
		/// Marks the on-rule as repeating only when a repeat count is present. With
		/// repeatInfinitely, RepeatInfiniteAmount is written as an integer in place of the model's
		/// count; otherwise the count expression is converted as it is.
		/// </summary>
		internal void SetRepeatForOnRule(Deadline modelDeadline, EscalateOnRule escalateOnRule)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("escalateOnRule");
			}

			if (modelDeadline.repetition.repeatCount.smartFields.Count > 0)
			{
				escalateOnRule.EscalateRepeated = true;
				if (modelDeadline.repetition.repeatInfinitely)
				{
					K2Field numberInputRepeatInfinitelyOnRuleValue = new K2Field(new ValueTypePart(Convert.ToInt32(RepeatInfiniteAmount)));
					escalateOnRule.EscalateRepeatedTimes = numberInputRepeatInfinitelyOnRuleValue;
				}
				else
				{
					escalateOnRule.EscalateRepeatedTimes = this.CreateAuthoringModel<K2Field>(modelDeadline.repetition.repeatCount);
				}
			}
		}

		/// <summary>
		/// Unlike the on-rule version, this sets EscalateRepeated even when no repeat count is
		/// present, in which case EscalateRepeatedTimes stays unset.
		/// </summary>
		internal void SetRepeatForAfterRule(Deadline modelDeadline, EscalateAfterRule escalateAfterRule)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (escalateAfterRule == null)
			{
				throw new ArgumentNullException("escalateAfterRule");
			}

			escalateAfterRule.EscalateRepeated = true;
			if (modelDeadline.repetition.repeatCount.smartFields.Count > 0)
			{
				if (modelDeadline.repetition.repeatInfinitely)
				{
					K2Field numberInputRepeatInfinitelyAfterRuleValue = new K2Field(new ValueTypePart(Convert.ToInt32(RepeatInfiniteAmount)));
					escalateAfterRule.EscalateRepeatedTimes = numberInputRepeatInfinitelyAfterRuleValue;
				}
				else
				{
					escalateAfterRule.EscalateRepeatedTimes = this.CreateAuthoringModel<K2Field>(modelDeadline.repetition.repeatCount);
				}
			}
		}

		/// <summary>
		/// Dispatches on the rule's runtime type. When IsEventEscalation is true only the event
		/// rule classes match; when it is false, any rule assignable to the plain classes matches.
		/// A rule matching neither gets no repeat settings.
		/// </summary>
		internal void SetEscalationRepeatAmount(Deadline modelDeadline, EscalationRule escalationRule)
		{
			EscalateOnRule escalateOnRule = this.IsEventEscalation ? escalationRule as EventEscalateOnRule : escalationRule as EscalateOnRule;
			if (escalateOnRule != null)
			{
				this.SetRepeatForOnRule(modelDeadline, escalateOnRule);
			}

			EscalateAfterRule escalateAfterRule = this.IsEventEscalation ? escalationRule as EventEscalateAfterRule : escalationRule as EscalateAfterRule;
			if (escalateAfterRule != null)
			{
				this.SetRepeatForAfterRule(modelDeadline, escalateAfterRule);
			}
		}

		/// <summary>
		/// Each repeat-interval unit that has smart fields is copied and turns on
		/// EscalateThenAfter, so one non-empty unit is enough. Example: with only repeatHours set
		/// to 2, the rule gets EscalateHours 2 and EscalateThenAfter true, and the other units stay
		/// unset. The repeat count is added only when repeatReminder is true.
		/// </summary>
		internal void SetEscalateThenAfterWithRepeat(Deadline modelDeadline, EscalateOnRule escalateOnRule)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (escalateOnRule == null)
			{
				throw new ArgumentNullException("escalateOnRule");
			}

			if (modelDeadline.repetition.repeatDays.smartFields.Count > 0)
			{
				escalateOnRule.EscalateDays = this.CreateAuthoringModel<K2Field>(modelDeadline.repetition.repeatDays);
				escalateOnRule.EscalateThenAfter = true;
			}
			if (modelDeadline.repetition.repeatHours.smartFields.Count > 0)
			{
				escalateOnRule.EscalateHours = this.CreateAuthoringModel<K2Field>(modelDeadline.repetition.repeatHours);
				escalateOnRule.EscalateThenAfter = true;
			}
			if (modelDeadline.repetition.repeatMinutes.smartFields.Count > 0)
			{
				escalateOnRule.EscalateMinutes = this.CreateAuthoringModel<K2Field>(modelDeadline.repetition.repeatMinutes);
				escalateOnRule.EscalateThenAfter = true;
			}
			if (modelDeadline.repetition.repeatSeconds.smartFields.Count > 0)
			{
				escalateOnRule.EscalateSeconds = this.CreateAuthoringModel<K2Field>(modelDeadline.repetition.repeatSeconds);
				escalateOnRule.EscalateThenAfter = true;
			}

			if (modelDeadline.repeatReminder)
			{
				this.SetEscalationRepeatAmount(modelDeadline, escalateOnRule);
			}
		}

		#endregion

		#region Setters

		/// <summary>
		/// Reached for expire, wait and any other unlisted action type. An outcome is written only
		/// when the action is an ExpireActivityEscalationAction and expireOnDeadline is set; the
		/// timing rule is set afterwards in every case.
		/// </summary>
		internal void SetExpireActivityEscalationAction(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}
			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			ExpireActivityEscalationAction action = escalation.Action as ExpireActivityEscalationAction;
			if (action != null)
			{
				if (modelDeadline.expireOnDeadline)
				{
					SetExpireOnDeadLineTaskResultRule(action, modelDeadline.outcomeReference, this.Controller);
				}
			}

			this.SetDefaultEscalationProperties(modelDeadline, escalation);
		}

		/// <summary>
		/// Sets the expire on dead line task result rule.
		/// </summary>
		/// <param name="expireEscalationAction">The expire escalation action.</param>
		/// <param name="outcomeReference">The outcome reference.</param>
		/// <param name="controller">The controller.</param>
		/// <exception cref="System.ArgumentNullException">expireEscalationAction</exception>
		/// <exception cref="System.Exception"></exception>
		public static void SetExpireOnDeadLineTaskResultRule(ExpireActivityEscalationAction expireEscalationAction, string outcomeReference, ComponentController controller)
		{
			// The outcome reference is resolved through the controller to an Outcome, and its
			// title becomes the single literal part of the Outcomes field, passed without cloning.
			// An empty reference throws; a reference that resolves to null leaves the outcomes
			// unchanged.
			if (expireEscalationAction == null)
			{
				throw new ArgumentNullException("expireEscalationAction");
			}

			if (string.IsNullOrEmpty(outcomeReference))
			{
				throw new Exception(string.Format(Resources.UserTask_ExpireDeadline));
			}

			var deadLineResolution = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome>(controller, outcomeReference);
			if (deadLineResolution != null)
			{
				K2Field ruleValue = new K2Field();
				ruleValue.Parts.Add(new ValueTypePart(deadLineResolution.title));
				SetExpireActivityEscalationActionOutcomes(expireEscalationAction, ruleValue, false);
			}
		}

		/// <summary>
		/// Sets the wait for dead line task result rule.
		/// </summary>
		/// <param name="expireEscalationAction">The expire escalation action.</param>
		/// <param name="ruleOutcomes">The rule outcomes.</param>
		/// <exception cref="System.ArgumentNullException">
		/// expireEscalation
		/// or
		/// ruleOutcomes
		/// </exception>
		public static void SetWaitForDeadLineTaskResultRule(ExpireActivityEscalationAction expireEscalationAction, K2Field ruleOutcomes)
		{
			// Passes true, so the action receives ruleOutcomes.Clone rather than the caller's
			// field.
			if (expireEscalationAction == null)
			{
				throw new ArgumentNullException("expireEscalationAction");
			}

			if (K2Field.IsNullOrEmpty(ruleOutcomes))
			{
				throw new ArgumentNullException("ruleOutcomes");
			}

			SetExpireActivityEscalationActionOutcomes(expireEscalationAction, ruleOutcomes, true);
		}

		/// <summary>
		/// Sets the expire activity escalation action outcomes.
		/// </summary>
		/// <param name="expireEscalationAction">The expire escalation action.</param>
		/// <param name="ruleOutcomes">The rule outcomes.</param>
		/// <param name="cloneRuleOutomes">if set to <c>true</c> [clone rule outomes].</param>
		/// <exception cref="System.ArgumentNullException">
		/// expireEscalationAction
		/// or
		/// ruleOutcomes
		/// </exception>
		internal static void SetExpireActivityEscalationActionOutcomes(ExpireActivityEscalationAction expireEscalationAction, K2Field ruleOutcomes, bool cloneRuleOutomes)
		{
			// Both public outcome setters go through here; an empty K2Field is rejected just like
			// null.
			if (expireEscalationAction == null)
			{
				throw new ArgumentNullException("expireEscalationAction");
			}

			if (K2Field.IsNullOrEmpty(ruleOutcomes))
			{
				throw new ArgumentNullException("ruleOutcomes");
			}

			expireEscalationAction.Outcomes = cloneRuleOutomes ? ruleOutcomes.Clone<K2Field>() : ruleOutcomes;
		}

		/// <summary>
		/// The timing rule is set first. Destinations are then appended only when the model has
		/// some and the action is a RedirectEscalationAction, each converted through a
		/// DestinationSetHandler that shares this handler's controller and views.
		/// </summary>
		private void SetRedirectEscalationActionDestinations(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			this.SetDefaultEscalationProperties(modelDeadline, escalation);
			if (modelDeadline.deadlineRedirectAction.destinations.Count > 0)
			{
				RedirectEscalationAction action = escalation.Action as RedirectEscalationAction;
				if (action != null)
				{
					DestinationSetHandler destinationSet = new DestinationSetHandler(this.Controller, this.ShapesView, this.ProcessView);
					foreach (Expression destination in modelDeadline.deadlineRedirectAction.destinations)
					{
						UserTaskDestination userTaskDestination = destinationSet.CreateUserTaskDestination(destination);
						action.DestinationSet.Destinations.Add(userTaskDestination);
					}
				}
			}
		}

		/// <summary>
		/// Copies the deadline's email configuration onto the action's BaseItem; with no
		/// configuration the action keeps its defaults. When a configuration exists the To list is
		/// configured, while body, subject, cc, bcc and attachments are written only when
		/// non-empty.
		/// </summary>
		private void SetEmailActivityEscalation(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			this.SetDefaultEscalationProperties(modelDeadline, escalation);
			EmailEventItemHandler emailEventItemHandler = new EmailEventItemHandler(this.Controller, this.ShapesView, this.ProcessView);
			// The cast matches the action that GetEscalationAction created for the same
			// IsEventEscalation value; a mismatch leaves the email unconfigured.
			EmailEscalationAction emailEscalationAction = this.IsEventEscalation ? (escalation.Action as EventEmailEscalationAction) : (escalation.Action as EmailEscalationAction);
			if (emailEscalationAction != null)
			{
				if (modelDeadline.deadlineEmailAction?.emailConfiguration != null)
				{
					EmailConfiguration emailConfiguration = modelDeadline.deadlineEmailAction.emailConfiguration;

					emailEventItemHandler.ConfigureDestinationPart(emailConfiguration.to, emailEscalationAction.BaseItem.To, false, false);
					emailEscalationAction.BaseItem.ToOriginator = emailConfiguration.sendEmailToWorkflowOriginator;
					emailEscalationAction.BaseItem.ToDestinationUser = emailConfiguration.sendEmailToTaskParticipants;
					emailEscalationAction.BaseItem.Priority = this.GetPriority(emailConfiguration.mailPriority);
					emailEscalationAction.BaseItem.From = this.CreateAuthoringModel<K2Field>(emailConfiguration.from);
					if (emailConfiguration.body.smartFields.Count > 0)
					{
						emailEscalationAction.BaseItem.Body = this.CreateAuthoringModel<K2Field>(emailConfiguration.body);
					}
					if (emailConfiguration.subject.smartFields.Count > 0)
					{
						emailEscalationAction.BaseItem.Subject = this.CreateAuthoringModel<K2Field>(emailConfiguration.subject);
					}
					if (emailConfiguration.cc.Count > 0)
					{
						emailEventItemHandler.ConfigureDestinationPart(emailConfiguration.cc, emailEscalationAction.BaseItem.Cc, false, false);
					}
					if (emailConfiguration.bcc.Count > 0)
					{
						emailEventItemHandler.ConfigureDestinationPart(emailConfiguration.bcc, emailEscalationAction.BaseItem.Bcc, false, false);
					}
					if (emailConfiguration.attachments.Count > 0)
					{
						emailEventItemHandler.PopulateAttachments(emailEscalationAction.BaseItem.Attachments, emailConfiguration.attachments);
					}
				}
			}
		}

		/// <summary>
		/// Writes the SmartObject call into the action by system names and stores the matching
		/// reference ids as quick-reference strings on a ShapeEventItem, which
		/// LoadSmartObjectProperties uses to restore the ids. Each referenced definition is
		/// resolved through the controller and flagged with FlagExternalReferenceDefinition. A
		/// missing action throws; a null deadlineSmoAction leaves the action empty apart from the
		/// rule.
		/// </summary>
		internal void SetSmartObjectEscalationAction(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			this.SetDefaultEscalationProperties(modelDeadline, escalation);

			SmartObjectEscalateAction action = escalation.Action as SmartObjectEscalateAction;
			DeadlineSmartObjectAction smoDeadlineAction = modelDeadline.deadlineSmoAction;
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			if (modelDeadline.deadlineSmoAction != null)
			{
				ShapeEventItem shapeEventItem = new ShapeEventItem();

				// Without ShapesView the quick references are still collected but are not attached
				// to any view item.
				if (this.ShapesView != null)
				{
					ShapeViewItem mappedItem = this.ShapesView.AddShapeViewItem("SmartObjectReminderAction", action, modelDeadline.internalId);
					if (mappedItem != null)
					{
						mappedItem.ShapeEventItemData = shapeEventItem;
					}
				}

				// The server is the default SmartObject environment field, not a value taken from
				// the model.
				action.Server = EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(this.Controller, typeof(EnvironmentSmartObjectField));

				// Reference, method and identifier ids are read from the first smart field of each
				// expression, which must be a SmartWizardField; CreateModelValue builds that same
				// shape on load.
				string smartObjectReferenceId = ((SmartWizardField)smoDeadlineAction.smartObjectReference.smartFields[0]).id;
				var smoField = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField>(this.Controller, smartObjectReferenceId);
				ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(smoField);

				string smoName = smoField.systemName;
				action.SmartObjectName = new K2Field(new ValueTypePart(smoName));
				shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("SmartObjectQP", smartObjectReferenceId));

				string methodReferenceId = ((SmartWizardField)smoDeadlineAction.smartObjectMethodReference.smartFields[0]).id;
				var methodField = Helper.ResolveReference<SmartObjectMethodField>(this.Controller, methodReferenceId);
				ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(methodField);

				string methodName = methodField.systemName;
				action.MethodName = new K2Field(new ValueTypePart(methodName));
				shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("MethodQP", methodReferenceId));

				// The identifier is optional. Without an identifier reference, neither the
				// action's Identifier nor the IdentifierQP key is set, and
				// LoadSmartObjectProperties reads IdentifierQP only when Identifier is non-empty.
				if (smoDeadlineAction.smartObjectIdentifierReference != null && smoDeadlineAction.smartObjectIdentifierReference.smartFields.Count > 0)
				{
					string identifierReferenceId = ((SmartWizardField)smoDeadlineAction.smartObjectIdentifierReference.smartFields[0]).id;
					var identifierField = Helper.ResolveReference<SmartObjectPropertyField>(this.Controller, identifierReferenceId);
					ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(identifierField);

					string identifierName = identifierField.systemName;
					action.Identifier = new K2Field(new ValueTypePart(identifierName));
					shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("IdentifierQP", identifierReferenceId));
				}

                // The return type is stored as the enum name; LoadSmartObjectProperties parses
                // that text back with Enum.TryParse.
                action.ReturnType = new K2Field(new ValueTypePart(smoDeadlineAction.returnType.ToString()));

				// Action inputs are keyed by the property's system name, and the key
				// Input_<systemName>_QP keeps the token reference for load.
				foreach (string propertyInputName in smoDeadlineAction.inputs.Keys)
				{
					PropertyMapperRowValueCollection rowInputDefinition = smoDeadlineAction.inputs[propertyInputName];
					var inputField = Helper.ResolveReference<SmartObjectPropertyField>(this.Controller, rowInputDefinition.tokenReference);
					ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(inputField);

					string inputName = inputField.systemName;
					action.Inputs.Add(inputName, this.CreateAuthoringModel<K2Field>(rowInputDefinition.value));
					shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("Input_" + inputName + "_QP", rowInputDefinition.tokenReference));
				}

                switch (smoDeadlineAction.returnType)
				{
					case SmartObjectEscalationActionReturnTypes.DataFields:
						foreach (string propertyName in smoDeadlineAction.returns.Keys)
						{
							PropertyMapperRowValueCollection rowDefinition = smoDeadlineAction.returns[propertyName];
							var returnField = Helper.ResolveReference<SmartObjectPropertyField>(this.Controller, rowDefinition.tokenReference);
							ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(returnField);

							string returnName = returnField.systemName;
							shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("Return_" + returnName + "_QP", rowDefinition.tokenReference));

							// A return mapped to a single text or data-field reference is resolved
							// to a process data field. Its reference goes under Return_<name>_DF,
							// and the model's smart field is replaced by a TextField holding the
							// data field's title before conversion, so the model itself changes.
							// Any other shape is converted unchanged.
							if (rowDefinition.value.smartFields != null && rowDefinition.value.smartFields.Count == 1)
							{
								ProcessDataField dataField = null;
								string dataFieldReference = string.Empty;
								if (rowDefinition.value.smartFields[0] is TextField)
								{
									TextField textField = rowDefinition.value.smartFields[0] as TextField;
									dataField = Helper.ResolveReference<ProcessDataField>(this.Controller, textField.text);
									dataFieldReference = textField.text;
								}
								else if (rowDefinition.value.smartFields[0] is DataField)
								{
									DataField dataFieldValue = rowDefinition.value.smartFields[0] as DataField;
									dataField = Helper.ResolveReference<ProcessDataField>(this.Controller, dataFieldValue.dataFieldReference);
									dataFieldReference = dataFieldValue.dataFieldReference;
								}

								if (dataField != null)
								{
									if (shapeEventItem != null)
									{
										shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("Return_" + returnName + "_DF", dataFieldReference));
									}

									rowDefinition.value.smartFields[0] = new TextField { text = dataField.title };
								}
							}

							action.Returns.Add(returnName, this.CreateAuthoringModel<K2Field>(rowDefinition.value));
						}

						break;
					// For a Reference return type only the item reference is set, and only when
					// one is given.
					case SmartObjectEscalationActionReturnTypes.Reference:
						if (!string.IsNullOrEmpty(smoDeadlineAction.itemReference))
						{
							var itemReference = Helper.ResolveReference<ItemReference>(this.Controller, smoDeadlineAction.itemReference);
							action.ReferenceName = new K2Field(new ValueTypePart(itemReference.systemName));
							shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("ItemReferenceQP", smoDeadlineAction.itemReference));
						}

						break;
				}

				// The filter handler is given shapeEventItem as well as this handler and its
				// views.
				if (smoDeadlineAction.filter != null)
				{
					SmartObjectFilterHandler filterHandler = new SmartObjectFilterHandler(this, this.ShapesView, this.Controller, shapeEventItem);
					action.Filter = filterHandler.CreateSmartObjectFilter(smoDeadlineAction.filter.expressions, null, true);
				}

				if (smoDeadlineAction.listOptions != null)
				{
					// A blank filterOption is set to all on the model before the list options are
					// built.
					if (string.IsNullOrEmpty(smoDeadlineAction.listOptions.filterOption))
					{
						smoDeadlineAction.listOptions.filterOption = "all";
					}

					// The ordered-by property is swapped from its reference id to its system name
					// on the model, and the id is kept under OrderedBy_<systemName>_QP so the
					// loader can swap it back.
					if (smoDeadlineAction.listOptions.orderedBy)
					{
						string orderByName = smoDeadlineAction.listOptions.orderedByProperty;
						if (!string.IsNullOrEmpty(orderByName))
						{
							var orderedField = Helper.ResolveReference<SmartObjectPropertyField>(this.Controller, orderByName);
							ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(orderedField);
							shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("OrderedBy_" + orderedField.systemName + "_QP", orderByName));
							smoDeadlineAction.listOptions.orderedByProperty = orderedField.systemName;
						}
					}

					action.ListOptions = SmartObjectListOptionsHandler.CreateListOptions(smoDeadlineAction.listOptions);
				}
			}
		}

		/// <summary>
		/// Maps the action type to a new action object; email uses the event variant when
		/// IsEventEscalation is true. GotoActivity is rejected with InvalidOperationException, and
		/// wait-for-deadline and any unlisted type get an ExpireActivityEscalationAction.
		/// </summary>
		internal EscalationAction GetEscalationAction(DeadlineActionType type)
		{
			switch (type)
			{
				case DeadlineActionType.NotifyOfDeadlineEscalationAction:
					return this.IsEventEscalation ? (EscalationAction)new EventEmailEscalationAction() : (EscalationAction)new EmailEscalationAction();
				case DeadlineActionType.ExpireActivityEscalationAction:
					return new ExpireActivityEscalationAction();
				case DeadlineActionType.GotoActivityEscalationAction:
					throw new InvalidOperationException(string.Format(WebDesigner.Deployment.K2Process.Properties.Resource.ex_UnsupportedEsclationType, nameof(GotoActivityEscalationAction)));
				case DeadlineActionType.RedirectToRoleEscalationAction:
					return new RedirectEscalationAction();
				case DeadlineActionType.SmartObjectEscalationAction:
					return new SmartObjectEscalateAction();
				default:
					return new ExpireActivityEscalationAction();
			}
		}

		#endregion

		#region Loaders

		/// <summary>
		/// Loads the object from the persisted object.
		/// </summary>
		/// <param name="persistableObject">Instance of the <see cref="SourceCode.Framework.PersistableObject" /> class.</param>
		/// <returns>Instance of the object from the model.</returns>
		/// <exception cref="System.ArgumentNullException">persistableObject</exception>
		protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
		{
			// Rebuilds a Deadline from a stored escalation: the heading from Name, the action type
			// from the action's class, then the action data and the timing rule. Any persistable
			// object that is not an Escalation yields null.
			if (persistableObject == null)
			{
				throw new ArgumentNullException("persistableObject");
			}

			Escalation escalation = persistableObject as Escalation;
			if (escalation != null)
			{
				Deadline modelDeadLine = new Deadline();

				modelDeadLine.heading = escalation.Name;
				modelDeadLine.actionType = this.GetDeadlineActionType(escalation.Action);

				// Action data is loaded before the rule, and the rule loaders branch on
				// modelDeadLine.actionType set just above.
				switch (modelDeadLine.actionType)
				{
					case DeadlineActionType.RedirectToRoleEscalationAction:
						this.LoadRedirectDestinations(modelDeadLine, escalation);
						this.LoadEscalationRule(modelDeadLine, escalation);
						break;
					case DeadlineActionType.NotifyOfDeadlineEscalationAction:
						this.LoadEmailProperties(modelDeadLine, escalation);
						this.LoadEscalationRule(modelDeadLine, escalation);
						break;
					case DeadlineActionType.SmartObjectEscalationAction:
						this.LoadSmartObjectProperties(modelDeadLine, escalation);
						this.LoadEscalationRule(modelDeadLine, escalation);
						break;
					case DeadlineActionType.WaitForDeadlineEscalationAction:
					case DeadlineActionType.ExpireActivityEscalationAction:
						this.LoadEscalationRule(modelDeadLine, escalation);
						break;
				}

				// View data is optional; without a mapped item, the internalId and the expire and
				// wait flags stay at their defaults.
				ShapeViewItem mappedItem = this.GetMappedViewItem<ShapeViewItem>();
				if (mappedItem != null)
				{
					this.LoadDeadLineViewData(modelDeadLine, mappedItem);
				}

				return modelDeadLine;
			}

			return null;
		}

		/// <summary>
		/// Reverses SetExpireOptionViewData. An ExpireOnDeadline item without an outcomeReference
		/// entry still sets expireOnDeadline but leaves outcomeReference unchanged.
		/// </summary>
		internal void LoadDeadLineViewData(Deadline modelDeadLine, ShapeViewItem mappedViewItem)
		{
			if (modelDeadLine == null)
			{
				throw new ArgumentNullException("modelDeadLine");
			}

			if (mappedViewItem == null)
			{
				throw new ArgumentNullException("mappedViewItem");
			}

			modelDeadLine.internalId = mappedViewItem.InternalId;

			ShapeReminderActivityItem shapeReminderActivityItem = mappedViewItem.ShapeActivityItem as ShapeReminderActivityItem;
			if (shapeReminderActivityItem != null)
			{
				switch (shapeReminderActivityItem.DeadlineType)
				{
					case DeadlineType.WaitForDeadline:
						modelDeadLine.waitForDeadline = true;
						break;
					case DeadlineType.ExpireOnDeadline:
						modelDeadLine.expireOnDeadline = true;
						ShapeItemString outcome = null;
						if (shapeReminderActivityItem.QuickReferenceCollection.TryGetValue("outcomeReference", out outcome))
						{
							modelDeadLine.outcomeReference = outcome.Value;
						}

						break;
				}
			}
		}

		/// <summary>
		/// Fills the model's existing email configuration from whichever of the three email action
		/// classes the escalation holds. The legacy class exposes its fields directly and the other
		/// two through BaseItem; each is turned into a mail object and then a MailEventProxy by
		/// EmailEventItemHandler. The checks run in order, so the first matching class wins.
		/// </summary>
		internal void LoadEmailProperties(Deadline model, Escalation escalation)
		{
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (escalation == null)
            {
                throw new ArgumentNullException("escalation");
            }

            EmailEventItemHandler emailEventItemHandler = new EmailEventItemHandler(this.Controller, this.ShapesView, (ProcessView)null);
            MailEventProxy emailEventProxy = null;
            bool toOriginator = false;
            bool toDestinationUser = false;
            // The configuration object is taken from the model and filled in place, so it must
            // exist before this call.
            EmailConfiguration emailEventConfiguration = model.deadlineEmailAction.emailConfiguration;

            if (escalation.Action is LegacyEmailEscalationAction)
            {
                var action = escalation.Action as LegacyEmailEscalationAction;
                emailEventProxy = emailEventItemHandler.PopulateMailProxy<MailEventProxy>(EmailEventItemHandler.TransferToMailObject(action));
                toOriginator = action.ToOriginator;
                toDestinationUser = action.ToDestinationUser;
            }
            else if (escalation.Action is EmailEscalationAction)
            {
                var action = escalation.Action as EmailEscalationAction;
                emailEventProxy = emailEventItemHandler.PopulateMailProxy<MailEventProxy>(EmailEventItemHandler.TransferToMailObject(action.BaseItem));
                toOriginator = action.BaseItem.ToOriginator;
                toDestinationUser = action.BaseItem.ToDestinationUser;
            }
            else if (escalation.Action is EventEmailEscalationAction)
            {
                var action = escalation.Action as EventEmailEscalationAction;
                emailEventProxy = emailEventItemHandler.PopulateMailProxy<MailEventProxy>(EmailEventItemHandler.TransferToMailObject(action.BaseItem));
                toOriginator = action.BaseItem.ToOriginator;
                toDestinationUser = action.BaseItem.ToDestinationUser;
            }

            emailEventConfiguration.from = emailEventProxy.From;
            emailEventConfiguration.body = emailEventProxy.Body;
            emailEventConfiguration.subject = emailEventProxy.Subject;
            emailEventConfiguration.to = emailEventProxy.To;
            emailEventConfiguration.cc = emailEventProxy.Cc;
            emailEventConfiguration.bcc = emailEventProxy.Bcc;
            emailEventConfiguration.attachments = emailEventProxy.Attachments;
            emailEventConfiguration.mailPriority = emailEventProxy.MailPriority;
            emailEventConfiguration.sendEmailToWorkflowOriginator = toOriginator;
            emailEventConfiguration.sendEmailToTaskParticipants = toDestinationUser;
        }

        /// <summary>
        /// Reverses SetSmartObjectEscalationAction, restoring reference ids from the
        /// quick-reference strings stored on the action's view item. If the view item has no event
        /// data, an empty ShapeEventItem is used and the keyed lookups below have no entries to
        /// read.
        /// </summary>
        internal void LoadSmartObjectProperties(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			SmartObjectEscalateAction action = escalation.Action as SmartObjectEscalateAction;
			DeadlineSmartObjectAction smoDeadlineAction = modelDeadline.deadlineSmoAction;
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			if (modelDeadline.deadlineSmoAction != null)
			{
				ShapeViewItem shapeViewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(action);
				ShapeEventItem shapeEventItem = new ShapeEventItem();

				if (shapeViewItem != null && shapeViewItem.ShapeEventItemData != null)
				{
					shapeEventItem = shapeViewItem.ShapeEventItemData;
				}

				smoDeadlineAction.smartObjectReference = this.CreateModelValue(shapeEventItem.QuickReferenceCollection["SmartObjectQP"].Value);
				smoDeadlineAction.smartObjectMethodReference = this.CreateModelValue(shapeEventItem.QuickReferenceCollection["MethodQP"].Value);

				if (!K2Field.IsNullOrEmpty(action.Identifier))
				{
					smoDeadlineAction.smartObjectIdentifierReference = this.CreateModelValue(shapeEventItem.QuickReferenceCollection["IdentifierQP"].Value);
				}

				// Return type text that is not an enum name throws ArgumentNullException.
				if (Enum.TryParse(action.ReturnType.Text, out SmartObjectEscalationActionReturnTypes returnType))
				{
					smoDeadlineAction.returnType = returnType;
				}
				else
				{
					throw new ArgumentNullException(nameof(returnType));
				}

				switch (smoDeadlineAction.returnType)
				{
					case SmartObjectEscalationActionReturnTypes.DataFields:
						// Return keys are system names, matching the Return_<name>_QP and _DF keys
						// written on deploy. Each return expression becomes a data-field reference
						// taken from the _DF entry, which replaces its first smart field.
						foreach (string propertyName in action.Returns.Keys)
						{
							PropertyMapperRowValueCollection rowDefinition = new PropertyMapperRowValueCollection();
							rowDefinition.tokenReference = shapeEventItem.QuickReferenceCollection["Return_" + propertyName + "_QP"].Value;
							rowDefinition.value = this.CreateModelObject<Expression>(action.Returns[propertyName], this.ShapesView, this.ProcessView);
							rowDefinition.value.type = "Datafield";
							rowDefinition.value.smartFields[0] = new DataField { dataFieldReference = shapeEventItem.QuickReferenceCollection["Return_" + propertyName + "_DF"].Value };
							smoDeadlineAction.returns.Add(propertyName, rowDefinition);
						}

						break;
					case SmartObjectEscalationActionReturnTypes.Reference:
						if (shapeEventItem != null && shapeEventItem.QuickReferenceCollection != null && shapeEventItem.QuickReferenceCollection.Contains("ItemReferenceQP"))
						{
							smoDeadlineAction.itemReference = shapeEventItem.QuickReferenceCollection["ItemReferenceQP"].Value;
						}

						break;
				}

				// Inputs are keyed by the system names the action stored them under, which are
				// also the names in the Input_<name>_QP keys.
				foreach (string propertyInputName in action.Inputs.Keys)
				{
					PropertyMapperRowValueCollection rowInputDefinition = new PropertyMapperRowValueCollection();
					rowInputDefinition.tokenReference = shapeEventItem.QuickReferenceCollection["Input_" + propertyInputName + "_QP"].Value;
					rowInputDefinition.value = this.CreateModelObject<Expression>(action.Inputs[propertyInputName], this.ShapesView, this.ProcessView);
					smoDeadlineAction.inputs.Add(propertyInputName, rowInputDefinition);
				}

				if (!K2Field.IsNullOrEmpty(action.Filter))
				{
					SmartObjectFilterHandler filterHandler = new SmartObjectFilterHandler(this, this.ShapesView, this.Controller, shapeEventItem);
					smoDeadlineAction.filter = new ConfiguredFilter();
					smoDeadlineAction.filter.expressions = filterHandler.LoadSmartObjectFilter(action.Filter);
				}

				// List options are parsed from the field's text, and the ordered-by system name is
				// then swapped back to its reference id through the OrderedBy key.
				if (!K2Field.IsNullOrEmpty(action.ListOptions))
				{
					smoDeadlineAction.listOptions = SmartObjectListOptionsHandler.LoadListOptions(action.ListOptions.Text);
					if (smoDeadlineAction.listOptions.orderedBy)
					{
						var orderedByKey = smoDeadlineAction.listOptions.orderedByProperty;
						if (!string.IsNullOrEmpty(orderedByKey))
						{
							smoDeadlineAction.listOptions.orderedByProperty = shapeEventItem.QuickReferenceCollection["OrderedBy_" + orderedByKey + "_QP"].Value;
						}
					}
				}
			}
		}

		/// <summary>
		/// For the legacy action only the first destination set is read, because the loop breaks
		/// after one pass; the current action has a single DestinationSet. Destination items are
		/// appended to the model's existing list.
		/// </summary>
		internal void LoadRedirectDestinations(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			EscalationAction escalationAction = escalation.Action;

			if (escalationAction is LegacyRedirectEscalationAction)
			{
				foreach (DestinationSet destinationSet in ((LegacyRedirectEscalationAction)escalationAction).DestinationSets)
				{
					ModelDestinationSet modelObject = this.CreateModelObject<ModelDestinationSet>(destinationSet, this.ShapesView, this.ProcessView);
					modelDeadline.deadlineRedirectAction.destinations.AddRange(modelObject.destinationItems);
					break;
				}
			}
			else if (escalationAction is RedirectEscalationAction)
			{
				ModelDestinationSet modelObject = this.CreateModelObject<ModelDestinationSet>(((RedirectEscalationAction)escalationAction).DestinationSet, this.ShapesView, this.ProcessView);
				modelDeadline.deadlineRedirectAction.destinations.AddRange(modelObject.destinationItems);
			}
		}

		/// <summary>
		/// The on-rule and after-rule checks are independent; a rule is loaded by whichever group
		/// of classes it belongs to.
		/// </summary>
		internal void LoadEscalationRule(Deadline modelDeadline, Escalation escalation)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			if (escalation.Rule is LegacyEscalateOnRule || escalation.Rule is EscalateOnRule || escalation.Rule is EventEscalateOnRule)
			{
				this.LoadEscalateOnRule(modelDeadline, escalation);
			}
			if (escalation.Rule is LegacyEscalateAfterRule || escalation.Rule is EscalateAfterRule || escalation.Rule is EventEscalateAfterRule)
			{
				this.LoadEscalateAfterRule(modelDeadline, escalation);
			}
		}

		/// <summary>
		/// Reads the legacy after-rule if there is one, otherwise the current EscalateAfterRule,
		/// and copies working hours, interval units and repeat count into the model.
		/// </summary>
		internal void LoadEscalateAfterRule(Deadline modelDeadLine, Escalation escalation)
		{
			if (modelDeadLine == null)
			{
				throw new ArgumentNullException("modelDeadLine");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			LegacyEscalateAfterRule afterRule = escalation.Rule as LegacyEscalateAfterRule;
			EscalateAfterRule shapesAfterRule = null;
			bool isAfterRule = afterRule != null;
			if (!isAfterRule)
			{
				shapesAfterRule = escalation.Rule as EscalateAfterRule;
			}

			bool useZones = isAfterRule ? afterRule.UseZones : shapesAfterRule.UseZones;
			modelDeadLine.withinWorkingHoursOnly = useZones;
			if (useZones)
			{
				modelDeadLine.isDefaultWorkingHours = isAfterRule ? afterRule.UseDefaultZone : shapesAfterRule.UseDefaultZone;
				if (isAfterRule)
				{
					modelDeadLine.workingHours = afterRule.Zone.Text;
				}
				else
				{
					// The IsDynamic marker written on deploy decides between a dynamic expression
					// and plain working-hours text.
					ShapeViewItem mappedItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(shapesAfterRule.Zone);
					if (mappedItem?.ShapeExpressionItem?.IsDynamic == true)
					{
						modelDeadLine.dynamicWorkingHours = this.CreateModelObject<Expression>(shapesAfterRule.Zone, this.ShapesView, null);
					}
					else
					{
						modelDeadLine.workingHours = shapesAfterRule.Zone.Text;
					}
				}
			}

			// Wait and expire deadlines read back as relative (timeChecked); every action type
			// except expire is marked with ReminderActionType.Deadline, so an expire deadline
			// keeps its default reminderActionType.
			if (modelDeadLine.actionType == DeadlineActionType.WaitForDeadlineEscalationAction || modelDeadLine.actionType == DeadlineActionType.ExpireActivityEscalationAction)
			{
				modelDeadLine.noDeadline = false;
				modelDeadLine.timeChecked = true;
				modelDeadLine.dateChecked = false;
			}

			if (modelDeadLine.actionType != DeadlineActionType.ExpireActivityEscalationAction)
			{
				modelDeadLine.reminderActionType = ReminderActionType.Deadline;
			}

			// All four units are converted whether or not the rule set them.
			K2Field expressDaysModelValue = isAfterRule ? afterRule.EscalateDays : shapesAfterRule.EscalateDays;
			K2Field expressHoursModelValue = isAfterRule ? afterRule.EscalateHours : shapesAfterRule.EscalateHours;
			K2Field expressMinutesModelValue = isAfterRule ? afterRule.EscalateMinutes : shapesAfterRule.EscalateMinutes;
			K2Field expressSecondsModelValue = isAfterRule ? afterRule.EscalateSeconds : shapesAfterRule.EscalateSeconds;

			modelDeadLine.expressDays = this.CreateModelObject<Expression>(expressDaysModelValue, this.ShapesView, null);
			modelDeadLine.expressHours = this.CreateModelObject<Expression>(expressHoursModelValue, this.ShapesView, null);
			modelDeadLine.expressMinutes = this.CreateModelObject<Expression>(expressMinutesModelValue, this.ShapesView, null);
			modelDeadLine.expressSeconds = this.CreateModelObject<Expression>(expressSecondsModelValue, this.ShapesView, null);

			this.LoadRepeatAmountAfter(modelDeadLine, shapesAfterRule, afterRule);
		}

		/// <summary>
		/// Picks the date-time expression from whichever on-rule class was found.
		/// </summary>
		internal K2Field GetEscalateDateTime(bool isShapesEscalateOnRule, EscalateOnRule shapesEscalateOnRule, LegacyEscalateOnRule legacyEscalationOnRule)
		{
			if (isShapesEscalateOnRule)
			{
				return shapesEscalateOnRule.EscalateDateTime;
			}

			return legacyEscalationOnRule.EscalateDateTime;
		}

		/// <summary>
		/// Restores a date-based deadline or a reminder from an on-rule. Wait and expire actions
		/// become date-checked deadlines with specificDate. Email, redirect and SmartObject actions
		/// consult the reminder view item: Time restores specificDate, and Before unwinds the
		/// nested function chain built on deploy. Then-after intervals and the repeat count are
		/// restored only for email and SmartObject actions.
		/// </summary>
		internal void LoadEscalateOnRule(Deadline modelDeadLine, Escalation escalation)
		{
			if (modelDeadLine == null)
			{
				throw new ArgumentNullException("modelDeadLine");
			}

			if (escalation == null)
			{
				throw new ArgumentNullException("escalation");
			}

			bool isShapesOnRule = false;
			// afterRule holds a legacy on-rule despite its name; it is used only when the rule is
			// not an EscalateOnRule.
			LegacyEscalateOnRule afterRule = null;
			EscalateOnRule shapesOnRule = escalation.Rule as EscalateOnRule;
			if (shapesOnRule != null)
			{
				isShapesOnRule = true;
			}
			else
			{
				afterRule = escalation.Rule as LegacyEscalateOnRule;
			}

			bool isAfterRule = afterRule != null;

			bool useZones = isAfterRule ? afterRule.UseZones : shapesOnRule.UseZones;
			modelDeadLine.withinWorkingHoursOnly = useZones;
			if (useZones)
			{
				modelDeadLine.isDefaultWorkingHours = isAfterRule ? afterRule.UseDefaultZone : shapesOnRule.UseDefaultZone;
				if (isAfterRule)
				{
					modelDeadLine.workingHours = afterRule.Zone.Text;
				}
				else
				{
					ShapeViewItem mappedItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(shapesOnRule.Zone);
					if (mappedItem?.ShapeExpressionItem?.IsDynamic == true)
					{
						modelDeadLine.dynamicWorkingHours = this.CreateModelObject<Expression>(shapesOnRule.Zone, this.ShapesView, null);
					}
					else
					{
						modelDeadLine.workingHours = shapesOnRule.Zone.Text;
					}
				}
			}

			if (modelDeadLine.actionType == DeadlineActionType.WaitForDeadlineEscalationAction || modelDeadLine.actionType == DeadlineActionType.ExpireActivityEscalationAction)
			{
				modelDeadLine.noDeadline = false;
				modelDeadLine.timeChecked = false;
				modelDeadLine.dateChecked = true;

				modelDeadLine.specificDate = this.CreateModelObject<Expression>(this.GetEscalateDateTime(isShapesOnRule, shapesOnRule, afterRule), this.ShapesView, null);
			}

			else if (modelDeadLine.actionType == DeadlineActionType.NotifyOfDeadlineEscalationAction || modelDeadLine.actionType == DeadlineActionType.RedirectToRoleEscalationAction || modelDeadLine.actionType == DeadlineActionType.SmartObjectEscalationAction)
			{
				// The reminder view item, not the rule, records whether a reminder was Time or
				// Before and, for Before, which parent option was used.
				ShapeViewItem mappedItem = this.GetMappedViewItem<ShapeViewItem>();

				ShapeReminderActivityItem shapeReminderActivityItem = mappedItem?.ShapeActivityItem as ShapeReminderActivityItem;
				if (shapeReminderActivityItem != null)
				{
					DeadlineActionType actionType = this.GetDeadlineActionType(escalation.Action);
					if (shapeReminderActivityItem.ReminderOption == ReminderOption.Time)
					{
						modelDeadLine.reminderActionType = ReminderActionType.Time;
						modelDeadLine.specificDate = this.CreateModelObject<Expression>(this.GetEscalateDateTime(isShapesOnRule, shapesOnRule, afterRule), this.ShapesView, null);

						if (actionType == DeadlineActionType.NotifyOfDeadlineEscalationAction || actionType == DeadlineActionType.SmartObjectEscalationAction)
						{
							if (isShapesOnRule)
							{
								this.LoadIntervals(modelDeadLine, shapesOnRule);
								this.BuildRepeatAmountOn(modelDeadLine, shapesOnRule);
							}
							else
							{
								this.LoadIntervals(modelDeadLine, afterRule);
								this.BuildRepeatAmountOn(modelDeadLine, afterRule);
							}
						}
					}

					if (shapeReminderActivityItem.ReminderOption == ReminderOption.Before)
					{
						modelDeadLine.reminderActionType = ReminderActionType.Before;
						if (shapeReminderActivityItem.DeadlineOption == DeadlineOption.Time)
						{
							// Time option: at each level, input [1] is the parent-minus-reminder
							// expression, and GetModelExpressionValue returns its third part, the
							// reminder's amount; input [0] is the next inner call. Seconds are
							// outermost, so the walk goes seconds, minutes, hours, days. Example:
							// AddDays(Now, 2 - 1) yields expressDays 1.
							FunctionInputCollection secondsElapsedFunctionInputs = this.GetInputsFromFunctionFieldPart(this.GetEscalateDateTime(isShapesOnRule, shapesOnRule, afterRule));
							modelDeadLine.expressSeconds = this.CreateModelObject<Expression>(this.GetModelExpressionValue(secondsElapsedFunctionInputs[1].Value), this.ShapesView, null);
							FunctionInputCollection minutesElapsedFunctionInputs = this.GetInputsFromFunctionFieldPart(secondsElapsedFunctionInputs[0].Value);
							modelDeadLine.expressMinutes = this.CreateModelObject<Expression>(this.GetModelExpressionValue(minutesElapsedFunctionInputs[1].Value), this.ShapesView, null);
							FunctionInputCollection hoursElapsedFunctionInputs = this.GetInputsFromFunctionFieldPart(minutesElapsedFunctionInputs[0].Value);
							modelDeadLine.expressHours = this.CreateModelObject<Expression>(this.GetModelExpressionValue(hoursElapsedFunctionInputs[1].Value), this.ShapesView, null);
							FunctionInputCollection daysElapsedFunctionInputs = this.GetInputsFromFunctionFieldPart(hoursElapsedFunctionInputs[0].Value);
							modelDeadLine.expressDays = this.CreateModelObject<Expression>(this.GetModelExpressionValue(daysElapsedFunctionInputs[1].Value), this.ShapesView, null);
						}

						if (shapeReminderActivityItem.DeadlineOption == DeadlineOption.Date)
						{
							// Date option: at each level, input [1] already holds the reminder's
							// amount, so it is converted directly without unwrapping an
							// expression.
							FunctionInputCollection secondsEscalatedInputs = this.GetInputsFromFunctionFieldPart(this.GetEscalateDateTime(isShapesOnRule, shapesOnRule, afterRule));
							modelDeadLine.expressSeconds = this.CreateModelObject<Expression>(secondsEscalatedInputs[1].Value, this.ShapesView, null);
							FunctionInputCollection secondsStartedInputs = this.GetInputsFromFunctionFieldPart(secondsEscalatedInputs[0].Value);
							modelDeadLine.expressMinutes = this.CreateModelObject<Expression>(secondsStartedInputs[1].Value, this.ShapesView, null);
							FunctionInputCollection minutesStartedInputs = this.GetInputsFromFunctionFieldPart(secondsStartedInputs[0].Value);
							modelDeadLine.expressHours = this.CreateModelObject<Expression>(minutesStartedInputs[1].Value, this.ShapesView, null);
							FunctionInputCollection hoursStartedInputs = this.GetInputsFromFunctionFieldPart(minutesStartedInputs[0].Value);
							modelDeadLine.expressDays = this.CreateModelObject<Expression>(hoursStartedInputs[1].Value, this.ShapesView, null);
						}

						if (actionType == DeadlineActionType.NotifyOfDeadlineEscalationAction || actionType == DeadlineActionType.SmartObjectEscalationAction)
						{
							if (isShapesOnRule)
							{
								this.LoadIntervals(modelDeadLine, shapesOnRule);
								this.BuildRepeatAmountOn(modelDeadLine, shapesOnRule);
							}
							else
							{
								this.LoadIntervals(modelDeadLine, afterRule);
								this.BuildRepeatAmountOn(modelDeadLine, afterRule);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks the reminder as repeating and copies the count; a first smart field whose text
		/// equals RepeatInfiniteAmount is replaced by the Infinite text field, and repeatInfinitely
		/// is set. The count must convert to at least one smart field, as index 0 is read without a
		/// count check.
		/// </summary>
		internal void BuildRepeatAmountOn(Deadline modelDeadLine, LegacyEscalateOnRule rule)
		{
			if (modelDeadLine == null)
			{
				throw new ArgumentNullException("modelDeadLine");
			}

			if (rule == null)
			{
				throw new ArgumentNullException("rule");
			}

			if (rule.EscalateRepeated)
			{
				modelDeadLine.repeatReminder = true;
				modelDeadLine.repetition.repeatCount = this.CreateModelObject<Expression>(rule.EscalateRepeatedTimes, this.ShapesView, null);

				TextField textField = modelDeadLine.repetition.repeatCount.smartFields[0] as TextField;
				if (textField != null && string.Compare(RepeatInfiniteAmount, textField.text, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					modelDeadLine.repetition.repeatCount.smartFields[0] = new TextField { text = Infinite, internalId = 1 };

					modelDeadLine.repetition.repeatInfinitely = true;
				}
			}
		}

		/// <summary>
		/// Same steps as the legacy overload, for the current on-rule class.
		/// </summary>
		internal void BuildRepeatAmountOn(Deadline modelDeadLine, EscalateOnRule rule)
		{
			if (modelDeadLine == null)
			{
				throw new ArgumentNullException("modelDeadLine");
			}

			if (rule == null)
			{
				throw new ArgumentNullException("rule");
			}

			if (rule.EscalateRepeated)
			{
				modelDeadLine.repeatReminder = true;
				modelDeadLine.repetition.repeatCount = this.CreateModelObject<Expression>(rule.EscalateRepeatedTimes, this.ShapesView, null);

				TextField textField = modelDeadLine.repetition.repeatCount.smartFields[0] as TextField;
				if (textField != null && string.Compare(RepeatInfiniteAmount, textField.text, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					modelDeadLine.repetition.repeatCount.smartFields[0] = new TextField { text = Infinite, internalId = 1 };

					modelDeadLine.repetition.repeatInfinitely = true;
				}
			}
		}

		/// <summary>
		/// Uses the legacy rule when one is given, otherwise the current one; passing neither
		/// throws. Here an empty count is allowed, and the Infinite check is then skipped.
		/// </summary>
		internal void LoadRepeatAmountAfter(Deadline modelDeadLine, EscalateAfterRule shapesRule, LegacyEscalateAfterRule legacyRule)
		{
			if (modelDeadLine == null)
			{
				throw new ArgumentNullException("modelDeadLine");
			}

			if (shapesRule == null && legacyRule == null)
			{
				throw new ArgumentNullException("Escalation After Rule");
			}

			bool isLegacyAction = legacyRule != null;
			if (isLegacyAction ? legacyRule.EscalateRepeated : shapesRule.EscalateRepeated)
			{
				modelDeadLine.repeatReminder = true;
				K2Field repeatCount = isLegacyAction ? legacyRule.EscalateRepeatedTimes : shapesRule.EscalateRepeatedTimes;
				modelDeadLine.repetition.repeatCount = this.CreateModelObject<Expression>(repeatCount, this.ShapesView, null);

				if (modelDeadLine.repetition.repeatCount.smartFields.Count > 0)
				{
					TextField textField = modelDeadLine.repetition.repeatCount.smartFields[0] as TextField;
					if (textField != null && string.Compare(RepeatInfiniteAmount, textField.text, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						modelDeadLine.repetition.repeatCount.smartFields[0] = new TextField { text = Infinite, internalId = 1 };

						modelDeadLine.repetition.repeatInfinitely = true;
					}
				}
			}
		}

		/// <summary>
		/// Interval units are restored only when EscalateThenAfter is set, which
		/// SetEscalateThenAfterWithRepeat does when any unit is present; all four are then
		/// converted, set or not.
		/// </summary>
		internal void LoadIntervals(Deadline modelDeadline, LegacyEscalateOnRule rule)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (rule == null)
			{
				throw new ArgumentNullException("rule");
			}

			if (rule.EscalateThenAfter)
			{
				modelDeadline.repetition.repeatDays = this.CreateModelObject<Expression>(rule.EscalateDays, this.ShapesView, null);
				modelDeadline.repetition.repeatHours = this.CreateModelObject<Expression>(rule.EscalateHours, this.ShapesView, null);
				modelDeadline.repetition.repeatMinutes = this.CreateModelObject<Expression>(rule.EscalateMinutes, this.ShapesView, null);
				modelDeadline.repetition.repeatSeconds = this.CreateModelObject<Expression>(rule.EscalateSeconds, this.ShapesView, null);
			}
		}

		/// <summary>
		/// Same steps as the legacy overload, for the current on-rule class.
		/// </summary>
		internal void LoadIntervals(Deadline modelDeadline, EscalateOnRule rule)
		{
			if (modelDeadline == null)
			{
				throw new ArgumentNullException("modelDeadline");
			}

			if (rule == null)
			{
				throw new ArgumentNullException("rule");
			}

			if (rule.EscalateThenAfter)
			{
				modelDeadline.repetition.repeatDays = this.CreateModelObject<Expression>(rule.EscalateDays, this.ShapesView, null);
				modelDeadline.repetition.repeatHours = this.CreateModelObject<Expression>(rule.EscalateHours, this.ShapesView, null);
				modelDeadline.repetition.repeatMinutes = this.CreateModelObject<Expression>(rule.EscalateMinutes, this.ShapesView, null);
				modelDeadline.repetition.repeatSeconds = this.CreateModelObject<Expression>(rule.EscalateSeconds, this.ShapesView, null);
			}
		}

		/// <summary>
		/// Returns the third part of a three-part expression built by BuildExpression, which is the
		/// reminder's amount. A first part that is not an expression gives null, and an expression
		/// of any other length throws ArgumentOutOfRangeException.
		/// </summary>
		internal K2Field GetModelExpressionValue(K2Field field)
		{
			if (K2Field.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}

			ExpressionFieldPart fieldPart = field.Parts[0] as ExpressionFieldPart;
			if (fieldPart != null)
			{
				if (fieldPart.Expression.Parts.Count != 3)
				{
					throw new ArgumentOutOfRangeException("fieldPart");
				}

				return fieldPart.Expression.Parts[2] as K2Field;
			}

			return null;
		}

		/// <summary>
		/// Returns the inputs of the function call in the field's first part, or null when that
		/// part is not a function call.
		/// </summary>
		internal FunctionInputCollection GetInputsFromFunctionFieldPart(K2Field field)
		{
			if (K2Field.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}

			FunctionFieldPart fieldPart = field.Parts[0] as FunctionFieldPart;
			if (fieldPart != null)
			{
				return fieldPart.Inputs;
			}

			return null;
		}

		/// <summary>
		/// Maps the action's class back to a DeadlineActionType. GotoActivity throws
		/// InvalidOperationException, as on deploy, and an unrecognised class falls back to
		/// wait-for-deadline. Because ExpireActivityEscalationAction maps to expire, a
		/// wait-for-deadline deadline deployed with that action is told apart only by the view data
		/// that LoadDeadLineViewData restores.
		/// </summary>
		internal DeadlineActionType GetDeadlineActionType(EscalationAction escalationAction)
		{
			if (escalationAction == null)
			{
				throw new ArgumentNullException("escalationAction");
			}

			if (escalationAction is DefaultEscalationAction)
			{
				return DeadlineActionType.WaitForDeadlineEscalationAction;
			}
			else if (escalationAction is LegacyEmailEscalationAction || escalationAction is EmailEscalationAction || escalationAction is EventEmailEscalationAction)
			{
				return DeadlineActionType.NotifyOfDeadlineEscalationAction;
			}
			else if (escalationAction is ExpireActivityEscalationAction)
			{
				return DeadlineActionType.ExpireActivityEscalationAction;
			}
			else if (escalationAction is SmartObjectEscalateAction)
			{
				return DeadlineActionType.SmartObjectEscalationAction;
			}
			else if (escalationAction is GotoActivityEscalationAction)
			{
				throw new InvalidOperationException(string.Format(WebDesigner.Deployment.K2Process.Properties.Resource.ex_UnsupportedEsclationType, nameof(GotoActivityEscalationAction)));
			}
			else if (escalationAction is LegacyRedirectEscalationAction || escalationAction is RedirectEscalationAction)
			{
				return DeadlineActionType.RedirectToRoleEscalationAction;
			}

			return DeadlineActionType.WaitForDeadlineEscalationAction;
		}

		#endregion

		/// <summary>
		/// med maps to Normal and high to High; every other value gives Low.
		/// </summary>
		private EmailPriority GetPriority(EmailPriorityTypes mailPriority)
		{
			switch (mailPriority)
			{
				case EmailPriorityTypes.med:
					return EmailPriority.Normal;
				case EmailPriorityTypes.high:
					return EmailPriority.High;
			}

			return EmailPriority.Low;
		}

		/// <summary>
		/// Builds the single-SmartWizardField expression that SetSmartObjectEscalationAction reads
		/// its ids from, so a loaded reference can be deployed again.
		/// </summary>
		internal Expression CreateModelValue(string key)
		{
			return new Expression()
			{
				smartFields = { new SmartWizardField() { id = key } }
			};
		}
	}
}

#pragma warning restore 1591
