/*
 * Control with no members of its own; its static constructor points WPF at the default style keyed
 * by this type.
 */
#region NameSpaces...

using System.Windows;
using System.Windows.Controls;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
	public class MonthCalendarTitle : Control
	{

		#region Static Constructor...

		static MonthCalendarTitle()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarTitle), new FrameworkPropertyMetadata(typeof(MonthCalendarTitle)));
		}

		#endregion

	}
}
