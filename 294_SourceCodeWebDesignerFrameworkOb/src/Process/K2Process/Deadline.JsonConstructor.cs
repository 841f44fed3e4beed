/*
 * Builds a Deadline component from its serialized JSON form, or initializes it without JSON when
 * none is given. Plain settings such as flags, strings and enums are read from the JSON object,
 * and GetDefaultValue supplies the value for each property the JSON lacks. Each nested component
 * is resolved through the controller: a positive id from GetComponentId makes GetObject return the
 * tracked instance, and any other id makes the constructor build a new instance from the JSON
 * fragment with this Deadline as its parent. The component id is then copied from the
 * ComponentAttribute on the runtime type, if that attribute is present.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
	public partial class Deadline : ValidatedComponent
	{
		/// <summary>
		/// The base constructor runs first with the same three arguments, and only then are the
		/// Deadline-specific members filled in.
		/// </summary>
		public Deadline(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;
			// When JSON is present, every member is populated from it here and InitializeComponent
			// is not called.
			if (jsonObject != null)
			{
				// Dynamic access on the JObject lets each property be read by name, and a property
				// missing from the JSON reads as null. That null is what sends each scalar to its
				// GetDefaultValue fallback.
				dynamic json = jsonObject;
				// The string cast converts the JSON token when it is present; otherwise it
				// converts the default for "heading".
				heading = (string)(json.heading != null ? json.heading : GetDefaultValue("heading"));
				repeatReminder = (bool)(json.repeatReminder != null ? json.repeatReminder : GetDefaultValue("repeatReminder"));
				// The id decides between reuse and creation. For example, an id of 7 makes
				// GetObject look up instance 7 for this fragment, while an id of 0 makes a new
				// DeadlineRedirectAction from json.deadlineRedirectAction.
				var deadlineRedirectAction_temp0 = (int)controller.GetComponentId(json.deadlineRedirectAction, typeof(DeadlineRedirectAction));
				if (deadlineRedirectAction_temp0 > 0)
				{
					this.deadlineRedirectAction = (DeadlineRedirectAction)controller.GetObject<DeadlineRedirectAction>(this, json.deadlineRedirectAction, deadlineRedirectAction_temp0);
				}
				else
				{
					this.deadlineRedirectAction = new DeadlineRedirectAction(controller, this, json.deadlineRedirectAction);
				}
				// The email action is resolved the same way, keyed by the DeadlineEmailAction
				// type.
				var deadlineEmailAction_temp0 = (int)controller.GetComponentId(json.deadlineEmailAction, typeof(DeadlineEmailAction));
				if (deadlineEmailAction_temp0 > 0)
				{
					this.deadlineEmailAction = (DeadlineEmailAction)controller.GetObject<DeadlineEmailAction>(this, json.deadlineEmailAction, deadlineEmailAction_temp0);
				}
				else
				{
					this.deadlineEmailAction = new DeadlineEmailAction(controller, this, json.deadlineEmailAction);
				}
				// The JSON property is named deadlineSmoAction, but the type it is checked against
				// and built as is DeadlineSmartObjectAction.
				var deadlineSmoAction_temp0 = (int)controller.GetComponentId(json.deadlineSmoAction, typeof(DeadlineSmartObjectAction));
				if (deadlineSmoAction_temp0 > 0)
				{
					this.deadlineSmoAction = (DeadlineSmartObjectAction)controller.GetObject<DeadlineSmartObjectAction>(this, json.deadlineSmoAction, deadlineSmoAction_temp0);
				}
				else
				{
					this.deadlineSmoAction = new DeadlineSmartObjectAction(controller, this, json.deadlineSmoAction);
				}
				// The JSON value, or the default, is converted explicitly to the
				// DeadlineActionType enum.
				actionType = (DeadlineActionType)(json.actionType != null ? json.actionType : GetDefaultValue("actionType"));
				// The specific date is held as an Expression rather than a plain value, and it
				// goes through the same reuse-or-create choice as the actions.
				var specificDate_temp0 = (int)controller.GetComponentId(json.specificDate, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
				if (specificDate_temp0 > 0)
				{
					this.specificDate = (SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression)controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, json.specificDate, specificDate_temp0);
				}
				else
				{
					this.specificDate = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, json.specificDate);
				}
				// The days, hours, minutes and seconds parts each get their own Expression,
				// resolved independently in the same way.
				var expressDays_temp0 = (int)controller.GetComponentId(json.expressDays, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
				if (expressDays_temp0 > 0)
				{
					this.expressDays = (SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression)controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, json.expressDays, expressDays_temp0);
				}
				else
				{
					this.expressDays = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, json.expressDays);
				}
				var expressHours_temp0 = (int)controller.GetComponentId(json.expressHours, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
				if (expressHours_temp0 > 0)
				{
					this.expressHours = (SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression)controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, json.expressHours, expressHours_temp0);
				}
				else
				{
					this.expressHours = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, json.expressHours);
				}
				var expressMinutes_temp0 = (int)controller.GetComponentId(json.expressMinutes, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
				if (expressMinutes_temp0 > 0)
				{
					this.expressMinutes = (SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression)controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, json.expressMinutes, expressMinutes_temp0);
				}
				else
				{
					this.expressMinutes = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, json.expressMinutes);
				}
				var expressSeconds_temp0 = (int)controller.GetComponentId(json.expressSeconds, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
				if (expressSeconds_temp0 > 0)
				{
					this.expressSeconds = (SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression)controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, json.expressSeconds, expressSeconds_temp0);
				}
				else
				{
					this.expressSeconds = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, json.expressSeconds);
				}
				// Each boolean flag falls back to its own named default, so a JSON object that
				// sets only some flags still yields a full set of values.
				noDeadline = (bool)(json.noDeadline != null ? json.noDeadline : GetDefaultValue("noDeadline"));
				expireActiveSubWorkflow = (bool)(json.expireActiveSubWorkflow != null ? json.expireActiveSubWorkflow : GetDefaultValue("expireActiveSubWorkflow"));
				dateChecked = (bool)(json.dateChecked != null ? json.dateChecked : GetDefaultValue("dateChecked"));
				timeChecked = (bool)(json.timeChecked != null ? json.timeChecked : GetDefaultValue("timeChecked"));
				withinWorkingHoursOnly = (bool)(json.withinWorkingHoursOnly != null ? json.withinWorkingHoursOnly : GetDefaultValue("withinWorkingHoursOnly"));
				isDefaultWorkingHours = (bool)(json.isDefaultWorkingHours != null ? json.isDefaultWorkingHours : GetDefaultValue("isDefaultWorkingHours"));
				// The working hours come both as a plain string here and, just below, as a
				// dynamicWorkingHours Expression.
				workingHours = (string)(json.workingHours != null ? json.workingHours : GetDefaultValue("workingHours"));
				var dynamicWorkingHours_temp0 = (int)controller.GetComponentId(json.dynamicWorkingHours, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
				if (dynamicWorkingHours_temp0 > 0)
				{
					this.dynamicWorkingHours = (SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression)controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, json.dynamicWorkingHours, dynamicWorkingHours_temp0);
				}
				else
				{
					this.dynamicWorkingHours = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, json.dynamicWorkingHours);
				}
				// These two flags and the two values after them are read the same way: the JSON
				// value if present, otherwise the named default.
				waitForDeadline = (bool)(json.waitForDeadline != null ? json.waitForDeadline : GetDefaultValue("waitForDeadline"));
				expireOnDeadline = (bool)(json.expireOnDeadline != null ? json.expireOnDeadline : GetDefaultValue("expireOnDeadline"));
				outcomeReference = (string)(json.outcomeReference != null ? json.outcomeReference : GetDefaultValue("outcomeReference"));
				reminderActionType = (ReminderActionType)(json.reminderActionType != null ? json.reminderActionType : GetDefaultValue("reminderActionType"));
				// The repetition settings are a nested DeadlineRepetition component, obtained
				// through the same id check as the other children.
				var repetition_temp0 = (int)controller.GetComponentId(json.repetition, typeof(DeadlineRepetition));
				if (repetition_temp0 > 0)
				{
					this.repetition = (DeadlineRepetition)controller.GetObject<DeadlineRepetition>(this, json.repetition, repetition_temp0);
				}
				else
				{
					this.repetition = new DeadlineRepetition(controller, this, json.repetition);
				}
				// isExpanded is the last value read from the JSON before the component id is
				// assigned.
				isExpanded = (bool)(json.isExpanded != null ? json.isExpanded : GetDefaultValue("isExpanded"));
				// GetType() returns the runtime type, so the attribute is looked up on the actual
				// class being constructed.
				ComponentAttribute component = GetType().GetCustomAttribute<ComponentAttribute>();
				// If the type carries no ComponentAttribute, the lookup returns null and
				// componentId is left unchanged.
				if (component != null)
				{
					componentId = component.ComponentId;
				}
			}
			else
			{
				// With no JSON, InitializeComponent is called instead, and this constructor
				// assigns none of the JSON-derived members.
				InitializeComponent();
			}
		}
	}
}
