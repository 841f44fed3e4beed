using System;

namespace SourceCode.Workflow.WizardFramework
{
	/// <summary>
	/// Causes the event to not be stored, so that it cannot be undone.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class IgnoreEventAttribute : Attribute
	{
		/// <summary>
		/// Empty Function
		/// </summary>
		public IgnoreEventAttribute()
		{
		}
	}
}
