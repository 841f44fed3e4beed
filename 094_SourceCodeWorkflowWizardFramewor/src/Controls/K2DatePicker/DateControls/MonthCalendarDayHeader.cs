/*
 * Control with no members of its own; its static constructor makes WPF look up the default style
 * keyed by this type.
 */
#region NameSpaces...

using System.Windows;
using System.Windows.Controls;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{	
	public class MonthCalendarDayHeader : Control
	{

		#region Static Constructor...

		static MonthCalendarDayHeader()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarDayHeader), new FrameworkPropertyMetadata(typeof(MonthCalendarDayHeader)));
		}

		#endregion

	}
}
