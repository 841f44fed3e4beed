/*
 * ListBoxItem used as the calendar's item container, styled by a default style keyed to its own
 * type.
 */
#region NameSpaces...

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


#endregion

namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
	public class MonthCalendarItem : ListBoxItem
	{

		#region Static Constructor...

		static MonthCalendarItem()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarItem), new FrameworkPropertyMetadata(typeof(MonthCalendarItem)));
		}

		#endregion


		#region Override methods...

		/// <summary>
		/// The empty override skips the base ListBoxItem handling, so a right button press does
		/// nothing here.
		/// </summary>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) { }

		#endregion

	}
}
