/*
 * Builds a date picker in code from a text box and a toggle button, with a popup calendar that
 * lists one month's days in a seven-column grid. Typing and picking both end by setting Value. The
 * Value change handler then writes the short date back to the box and raises the bubbling
 * ValueChanged event, so every path shows the same text. The toggle, popup and day selection keep
 * each other in step: checking the toggle opens the popup on Value's month, and a pick or a close
 * unchecks it.
 */
#region NameSpaces...

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
	/// <summary>
	/// Date entry box with a drop-down month calendar. The date is typed in the text box or picked
	/// from the calendar; Value holds it, or null while the box is empty.
	/// </summary>
	public class DatePicker : UserControl
	{

		#region Fields...

		private readonly TextBox _textBox = new TextBox();
		private readonly ToggleButton _dropDownButton = new ToggleButton();
		private readonly Popup _popup = new Popup();
		private readonly TextBlock _monthTitle = new TextBlock();
		private readonly MonthCalendarContainer _days = new MonthCalendarContainer();
		/// <summary>
		/// ShowMonth sets this to the first day of the month on show; the previous and next buttons
		/// step it by one month.
		/// </summary>
		private DateTime _shownMonth = DateTime.Today;
		/// <summary>
		/// True while ShowMonth rebuilds the days, so the selection changes that clearing and
		/// reselecting cause are not taken as picks.
		/// </summary>
		private bool _fillingDays;

		#endregion


		#region Dependency properties and events...

		/// <summary>
		/// Binds two-way by default, so a binding on Value receives both typed and picked dates.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DatePicker),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
			typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(DatePicker));

		#endregion


		#region Constructor...

		public DatePicker()
		{
			_dropDownButton.Content = "...";
			_dropDownButton.Width = 22;
			// ShowMonth runs before the popup opens, so the popup shows the month of the current
			// value, or the current month when Value is null.
			_dropDownButton.Checked += delegate { ShowMonth(Value ?? DateTime.Today); _popup.IsOpen = true; };
			_dropDownButton.Unchecked += delegate { _popup.IsOpen = false; };
			_textBox.LostFocus += delegate { ReadText(); };
			_textBox.KeyDown += delegate(object sender, KeyEventArgs e) { if (e.Key == Key.Enter) ReadText(); };

			DockPanel entry = new DockPanel();
			DockPanel.SetDock(_dropDownButton, Dock.Right);
			DockPanel.SetDock(_popup, Dock.Right);
			entry.Children.Add(_dropDownButton);
			entry.Children.Add(_popup);
			// Added last, the text box fills the space the docked button leaves.
			entry.Children.Add(_textBox);

			// The calendar: month title between previous and next buttons, then the days of the month.
			Button previous = new Button { Content = "<", Width = 22 };
			Button next = new Button { Content = ">", Width = 22 };
			previous.Click += delegate { ShowMonth(_shownMonth.AddMonths(-1)); };
			next.Click += delegate { ShowMonth(_shownMonth.AddMonths(1)); };
			_monthTitle.HorizontalAlignment = HorizontalAlignment.Center;
			_monthTitle.VerticalAlignment = VerticalAlignment.Center;
			DockPanel title = new DockPanel();
			DockPanel.SetDock(previous, Dock.Left);
			DockPanel.SetDock(next, Dock.Right);
			title.Children.Add(previous);
			title.Children.Add(next);
			title.Children.Add(_monthTitle);

			FrameworkElementFactory grid = new FrameworkElementFactory(typeof(UniformGrid));
			grid.SetValue(UniformGrid.ColumnsProperty, 7);
			_days.ItemsPanel = new ItemsPanelTemplate(grid);
			// Days show their day number; the blank placeholder objects have no Day member and
			// show nothing.
			_days.DisplayMemberPath = "Day";
			_days.SelectionChanged += delegate
			{
				// Placeholders and cleared selections are ignored; a picked day sets Value and
				// unchecks the toggle, which closes the popup.
				if (_fillingDays || !(_days.SelectedItem is DateTime)) return;
				Value = (DateTime)_days.SelectedItem;
				_dropDownButton.IsChecked = false;
			};
			_days.Loaded += delegate
			{
				// MonthCalendarItem keys its style to its own type; without a theme entry it takes the list box item's.
				if (_days.ItemContainerStyle == null && _days.TryFindResource(typeof(ListBoxItem)) is Style itemStyle)
					_days.ItemContainerStyle = new Style(typeof(MonthCalendarItem), itemStyle);
			};

			StackPanel calendar = new StackPanel();
			calendar.Children.Add(title);
			calendar.Children.Add(_days);
			_popup.Child = new Border { Child = calendar, BorderThickness = new Thickness(1), BorderBrush = SystemColors.ControlDarkBrush, Background = SystemColors.WindowBrush };
			_popup.PlacementTarget = entry;
			// With StaysOpen off, a click outside closes the popup; Closed then unchecks the
			// toggle so that the next click opens it again.
			_popup.StaysOpen = false;
			_popup.Closed += delegate { _dropDownButton.IsChecked = false; };

			Content = entry;
		}

		#endregion


		#region Properties and events...

		public DateTime? Value
		{
			get { return (DateTime?)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<DateTime?> ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		#endregion


		#region Private methods...

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DatePicker picker = (DatePicker)d;
			DateTime? value = (DateTime?)e.NewValue;
			picker._textBox.Text = value.HasValue ? value.Value.ToShortDateString() : string.Empty;
			picker.RaiseEvent(new RoutedPropertyChangedEventArgs<DateTime?>((DateTime?)e.OldValue, value, ValueChangedEvent));
		}

		/// <summary>
		/// Takes the typed text as the value; an empty box clears it, text that is no date is put back.
		/// </summary>
		private void ReadText()
		{
			string text = _textBox.Text.Trim();
			DateTime date;
			// Trimmed empty text clears Value, and parsed text keeps only its date part, so a
			// typed time of day is dropped.
			if (text.Length == 0)
				Value = null;
			else if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
				Value = date.Date;
			else
				_textBox.Text = Value.HasValue ? Value.Value.ToShortDateString() : string.Empty;
		}

		private void ShowMonth(DateTime month)
		{
			_shownMonth = new DateTime(month.Year, month.Month, 1);
			_monthTitle.Text = _shownMonth.ToString("MMMM yyyy", CultureInfo.CurrentCulture);
			_fillingDays = true;
			_days.Items.Clear();
			// Blank cells before the first day, so each day falls in its weekday's column.
			int lead = ((int)_shownMonth.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
			for (int i = 0; i < lead; i++)
				_days.Items.Add(new object());
			for (DateTime day = _shownMonth; day.Month == _shownMonth.Month; day = day.AddDays(1))
				_days.Items.Add(day);
			// Selects the value's day only when it lies in the shown month; Date is used so that a
			// value carrying a time still equals the midnight item.
			_days.SelectedItem = Value.HasValue && Value.Value.Year == _shownMonth.Year && Value.Value.Month == _shownMonth.Month ? (object)Value.Value.Date : null;
			_fillingDays = false;
		}

		#endregion

	}
}
