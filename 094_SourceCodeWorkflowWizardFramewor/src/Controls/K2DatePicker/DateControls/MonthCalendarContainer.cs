/*
 * ListBox that wraps each of its items in a MonthCalendarItem container.
 */
#region NameSpaces...

using System.Windows;
using System.Windows.Controls;


#endregion

namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
	public class MonthCalendarContainer : ListBox
	{

		#region Override methods...

		/// <summary>
		/// An item that is already a MonthCalendarItem is used directly, and any other item gets a
		/// new one below.
		/// </summary>
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return (item is MonthCalendarItem);
		}


		protected override DependencyObject GetContainerForItemOverride()
		{
			return new MonthCalendarItem();
		}

		#endregion
	}
}
