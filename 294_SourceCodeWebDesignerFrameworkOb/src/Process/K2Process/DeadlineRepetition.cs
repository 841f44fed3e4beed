/*
 * Builds a deadline repetition setting from a JSON object or as an empty default. It holds five
 * `Expression` values for days, hours, minutes, seconds and count, plus a `repeatInfinitely` flag.
 * For each expression, the controller is first asked for a component id. A positive id makes the
 * controller supply the object, and any other id builds a new `Expression` from the raw JSON
 * token. When no JSON is given, every expression starts as a new empty instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
	[Component(-1)]
	public class DeadlineRepetition : ValidatedComponent
	{
		/// <summary>
		/// Hides the base `parent` with `new` and carries `JsonIgnore`, so Json.NET leaves the
		/// owner reference out when serializing this component.
		/// </summary>
		[JsonIgnore]
		public new object parent { get; set; }

		/// <summary>
		/// Used when no JSON is available, so every expression property starts as a fresh empty
		/// `Expression`.
		/// </summary>
		public DeadlineRepetition()
		{
			InitializeComponent();
		}

		public DeadlineRepetition(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			// Sets the hiding `parent` property as well, because the base constructor only
			// receives the value and does not set this member.
			this.parent = parent;

			if (jsonObject != null)
			{
				dynamic json = jsonObject;

				// 'repeatDays'
				int repeatDaysComponentId = controller.GetComponentId(json.repeatDays, typeof(Core.ConfiguredSmartFields.Expression));

				// The same check-then-fallback pattern repeats for each expression: id > 0 calls
				// `GetObject` with that id, otherwise the token is wrapped in a new `Expression`
				// owned by this instance.
				if (repeatDaysComponentId > 0)
					this.repeatDays = controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, json.repeatDays, repeatDaysComponentId);
				else
					this.repeatDays = new Core.ConfiguredSmartFields.Expression(controller, this, json.repeatDays);

				// 'repeatHours'
				int repeatHoursComponentId = controller.GetComponentId(json.repeatHours, typeof(Core.ConfiguredSmartFields.Expression));

				if (repeatHoursComponentId > 0)
					this.repeatHours = controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, json.repeatHours, repeatHoursComponentId);
				else
					this.repeatHours = new Core.ConfiguredSmartFields.Expression(controller, this, json.repeatHours);

				// 'repeatMinutes'
				int repeatMinutesComponentId = controller.GetComponentId(json.repeatMinutes, typeof(Core.ConfiguredSmartFields.Expression));

				if (repeatMinutesComponentId > 0)
					this.repeatMinutes = controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, json.repeatMinutes, repeatMinutesComponentId);
				else
					this.repeatMinutes = new Core.ConfiguredSmartFields.Expression(controller, this, json.repeatMinutes);

				// 'repeatSeconds'
				int repeatSecondsComponentId = controller.GetComponentId(json.repeatSeconds, typeof(Core.ConfiguredSmartFields.Expression));

				if (repeatSecondsComponentId > 0)
					this.repeatSeconds = controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, json.repeatSeconds, repeatSecondsComponentId);
				else
					this.repeatSeconds = new Core.ConfiguredSmartFields.Expression(controller, this, json.repeatSeconds);

				// 'repeatCount'
				int repeatCountComponentId = controller.GetComponentId(json.repeatCount, typeof(Core.ConfiguredSmartFields.Expression));

				if (repeatCountComponentId > 0)
					this.repeatCount = controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, json.repeatCount, repeatCountComponentId);
				else
					this.repeatCount = new Core.ConfiguredSmartFields.Expression(controller, this, json.repeatCount);

				// A missing `repeatInfinitely` key falls back to the property type's default,
				// which is false for `bool`.
				this.repeatInfinitely = json.repeatInfinitely != null ? json.repeatInfinitely : GetDefaultValue("repeatInfinitely");
			}
			else
				InitializeComponent();
		}

		/// <summary>
		/// Shared by the parameterless constructor and the null-JSON branch, so both start from the
		/// same empty expressions.
		/// </summary>
		private void InitializeComponent()
		{
			this.repeatDays = new Core.ConfiguredSmartFields.Expression();
			this.repeatHours = new Core.ConfiguredSmartFields.Expression();
			this.repeatMinutes = new Core.ConfiguredSmartFields.Expression();
			this.repeatSeconds = new Core.ConfiguredSmartFields.Expression();
			this.repeatCount = new Core.ConfiguredSmartFields.Expression();
		}

		private object GetDefaultValue(string propName)
		{
			// Reads the property's declared type through reflection on the runtime type. A value
			// type yields its default instance, and a reference type yields null.
			Type t = GetType().GetProperty(propName).PropertyType;

			if (t.IsValueType)
				return Activator.CreateInstance(t);
			else
				return null;
		}

		public Core.ConfiguredSmartFields.Expression repeatDays { get; set; }

		public Core.ConfiguredSmartFields.Expression repeatHours { get; set; }

		public Core.ConfiguredSmartFields.Expression repeatMinutes { get; set; }

		public Core.ConfiguredSmartFields.Expression repeatSeconds { get; set; }

		public Core.ConfiguredSmartFields.Expression repeatCount { get; set; }

		public bool repeatInfinitely { get; set; }
	}
}
