/*
 * Edits a date-and-time initial value for a data field, with a checkbox that stands for no date.
 * The Value getter builds a DateTime from the date picker and the time picker, and returns
 * DateTime.MinValue when the checkbox is ticked. The setter splits a DateTime back into the two
 * pickers. Update writes Value into the field, and Validate checks the picker's content.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls;
using SourceCode.Workflow.WizardFramework.Controls.K2DatePicker;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Interaction logic for InitialValueDate2.xaml
	/// </summary>
	public partial class InitialValueDate2 : UserControl, IInitialValue
	{
		DataField _dataField;
		DateTime _dateValue;
		public InitialValueDate2()
		{
			InitializeComponent();
			this.chkEmptyDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			this.datePicker.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
		}

		System.Windows.Threading.DispatcherTimer tmrTime = new System.Windows.Threading.DispatcherTimer();

		public DataField DataField
		{
			get { return _dataField; }
			set { _dataField = value; }
		}
		
		public DateTime Value
		{
			get
			{
				try
				{
					// The day comes from the date picker and the time of day from the time
					// picker's text. Both are formatted and the joined string is parsed with the
					// current culture; for example, a time picker showing 14, 5 and 30 gives that
					// day at 14:05:30.
					if (chkEmptyDate.IsChecked == true)
						return DateTime.MinValue;
					else
					{
						DateTime date = (DateTime)datePicker.Value.Value;
						DateTime time = DateTime.Parse(tpTime.Time);
						return DateTime.Parse(date.ToShortDateString() + " " + time.ToLongTimeString());
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
			set
			{				
				try
				{
					_dateValue = (DateTime)value;
					// DateTime.MinValue means an empty date. The box is ticked and the picker is
					// set to today, so unticking it shows a current day.
					if (value == DateTime.MinValue)
					{
						chkEmptyDate.IsChecked = true;
						datePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
					}
					else
					{
						datePicker.Value = new DateTime(value.Year, value.Month, value.Day);
						tpTime.Hours = value.Hour;
						tpTime.Minutes = value.Minute;
						tpTime.Seconds = value.Second;
						tpTime.UpdateLayout();
						chkEmptyDate.IsChecked = false;
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				


			}
		}
		private void datePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
		{
			_dateValue = e.NewValue ?? DateTime.MinValue;
		}

		
	

	
		private void chkEmptyDate_Unchecked(object sender, RoutedEventArgs e)
		{
			this.datePicker.IsEnabled = true;
			this.tpTime.IsEnabled = true;
		}

		/// <summary>
		/// While the empty box is ticked, both pickers are disabled and Value ignores them.
		/// </summary>
		private void chkEmptyDate_Checked(object sender, RoutedEventArgs e)
		{
			this.datePicker.IsEnabled = false;
			this.tpTime.IsEnabled = false;
		}

		#region IInitialValue
		void IInitialValue.Update()
		{
			_dataField.Value  = this.Value;
		}
		bool IInitialValue.Validate()
		{
			DateTime dt = DateTime.MinValue;
			// A picker holding a value is valid when its text parses. An empty picker is valid
			// only when the empty-date box is ticked.
			if (!string.IsNullOrEmpty(datePicker.Value.ToString()))
			{
				if (DateTime.TryParse(datePicker.Value.ToString(), out dt))
					return true;
				else
					return false;
			}
			else
			{
				if (chkEmptyDate.IsChecked == true)
					return true;
				else
					return false;
			}
			
		}
		#endregion
	}
}
