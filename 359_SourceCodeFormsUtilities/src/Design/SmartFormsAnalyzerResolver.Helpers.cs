using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities.Design
{
	public partial class SmartFormsAnalyzerResolver
	{
		/// <summary>
		/// The conditions that ask whether a form or view is in the context of a workflow activity:
		/// their expressions name the activity as "process\activity".
		/// </summary>
		private static readonly string[] WorkflowConditionNamePropertyValues =
		{
			"IsCurrentActivityContextCondition", "FormIsCurrentActivityContextCondition", "FormViewIsCurrentActivityContextCondition",
			"SubFormIsCurrentActivityContextCondition", "SubFormViewIsCurrentActivityContextCondition", "SubViewIsCurrentActivityContextCondition",
			"ViewIsCurrentActivityContextCondition", "ServerIsCurrentActivityContextCondition", "ServerFormIsCurrentActivityContextCondition",
			"ServerFormViewIsCurrentActivityContextCondition", "ServerSubFormIsCurrentActivityContextCondition",
			"ServerSubFormViewIsCurrentActivityContextCondition", "ServerSubViewIsCurrentActivityContextCondition",
			"ServerViewIsCurrentActivityContextCondition"
		};

		/// <summary>
		/// Mapping sources whose id names nothing to resolve; none is known beside those the type already tells apart.
		/// </summary>
		private static readonly List<Tuple<MappingSourceType, string>> MappingSourcesToIgnore = new List<Tuple<MappingSourceType, string>>();

		private static SystemVariableCollection _systemVariables;

		/// <summary>
		/// The system variables a form can read, with the type of their value.
		/// </summary>
		private static SystemVariableCollection SystemVariables
		{
			get
			{
				if (_systemVariables == null)
				{
					var variables = new SystemVariableCollection();
					foreach (var name in new[] { "CurrentDate", "CurrentDateOnly", "CurrentTime" })
						variables.Add(new SystemVariable(name, name, name == "CurrentDateOnly" ? "Date" : name == "CurrentTime" ? "Time" : "DateTime"));
					foreach (var name in new[] { "CurrentUser", "CurrentUserName", "CurrentUserFQN", "CurrentUserDisplayName", "CurrentUserDescription", "CurrentUserEmail", "CurrentUserManagerID", "BrowserPlatform", "BrowserUserAgent", "BrowserCulture" })
						variables.Add(new SystemVariable(name, name, "Text"));
					foreach (var name in new[] { "ScreenHeight", "ScreenWidth" })
						variables.Add(new SystemVariable(name, name, "Number"));
					_systemVariables = variables;
				}
				return _systemVariables;
			}
		}

		/// <summary>
		/// The reference type a filter or condition expression's source stands for: the mapping
		/// source of the same name.
		/// </summary>
		internal ReferenceType GetReferenceType(PropertyExpressionSourceType type, string sourceID = null)
		{
			return Enum.TryParse(type.ToString(), out MappingSourceType mappingType) ? this.GetReferenceType(mappingType, sourceID) : ReferenceType.Unknown;
		}

		/// <summary>
		/// The reference type a mapping's target stands for: the mapping source of the same name.
		/// </summary>
		internal ReferenceType GetReferenceType(MappingTargetType type, string targetID = null)
		{
			return Enum.TryParse(type.ToString(), out MappingSourceType mappingType) ? this.GetReferenceType(mappingType, targetID) : ReferenceType.Unknown;
		}

		/// <summary>
		/// The reference a method (or, for an event, the event) is looked up under, and its type:
		/// the control if one is given, else the SmartObject, else the view, else the form.
		/// </summary>
		private void SelectMethodReference(Reference formReference, Reference viewReference, Reference objectReference, Reference controlReference, out Reference target, out ReferenceType methodType, bool isEvent = false)
		{
			if (controlReference != null)
			{
				target = controlReference;
				methodType = isEvent ? ReferenceType.ControlEvent : ReferenceType.ControlMethod;
			}
			else if (objectReference != null && !isEvent)
			{
				target = objectReference;
				methodType = ReferenceType.ObjectMethod;
			}
			else if (viewReference != null)
			{
				target = viewReference;
				methodType = isEvent ? ReferenceType.ViewEvent : ReferenceType.ViewMethod;
			}
			else
			{
				target = formReference;
				methodType = isEvent ? ReferenceType.FormEvent : ReferenceType.FormMethod;
			}
		}

		/// <summary>
		/// Splits "process\activity" at its last backslash; a process name may hold backslashes of
		/// its own. Without one the whole value is the process name.
		/// </summary>
		private void SplitActivityFullName(string fullName, out string processName, out string activityName)
		{
			processName = null;
			activityName = null;
			if (string.IsNullOrEmpty(fullName))
				return;

			int index = fullName.LastIndexOf('\\');
			if (index < 0)
			{
				processName = fullName;
				return;
			}

			processName = fullName.Substring(0, index);
			activityName = fullName.Substring(index + 1);
		}

		/// <summary>
		/// Reads the activity full name an expression holds: the value of a value expression, or
		/// the source of a property expression with its display name.
		/// </summary>
		private void GetActivityFullName(Expression expression, out string processName, out string activityName, out string processDisplayName, out string activityDisplayName)
		{
			string fullName = null;
			string displayName = null;
			var valueExpression = expression as ValueExpression;
			if (valueExpression != null)
				fullName = valueExpression.Value as string;
			else
			{
				var propertyExpression = expression as PropertyExpression;
				if (propertyExpression != null)
				{
					fullName = propertyExpression.SourceName ?? propertyExpression.SourceID;
					displayName = propertyExpression.SourceDisplayName;
				}
			}

			this.SplitActivityFullName(fullName, out processName, out activityName);
			this.SplitActivityFullName(displayName, out processDisplayName, out activityDisplayName);
		}

		/// <summary>
		/// Writes "process\activity" back into the expression; with neither part the value is cleared.
		/// </summary>
		private void SetActivityFullName(Expression expression, string processName, string activityName, string displayName)
		{
			string fullName = processName == null && activityName == null ? null : processName + "\\" + activityName;
			var valueExpression = expression as ValueExpression;
			if (valueExpression != null)
			{
				valueExpression.Value = fullName;
				return;
			}

			var propertyExpression = expression as PropertyExpression;
			if (propertyExpression != null)
			{
				propertyExpression.SourceID = fullName;
				propertyExpression.SourceName = fullName;
				propertyExpression.SourceDisplayName = displayName;
			}
		}
	}
}
