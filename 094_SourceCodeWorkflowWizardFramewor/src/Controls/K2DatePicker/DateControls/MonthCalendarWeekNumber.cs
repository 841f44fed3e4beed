/*
 * Control with no behaviour of its own; its static constructor overrides DefaultStyleKey so the
 * style keyed by this type is applied.
 */
#region NameSpaces...

using System.Windows;
using System.Windows.Controls;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
	public class MonthCalendarWeekNumber : Control
	{
		#region Static Constructor...

		static MonthCalendarWeekNumber()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarWeekNumber), new FrameworkPropertyMetadata(typeof(MonthCalendarWeekNumber)));
		}

		#endregion
		 
	}
}
