/*
 * Presents a wizard page where the user picks one of four kinds of design-time value (true/false,
 * text, date and time, or number) and enters or selects it. The constructor fills the hour, minute
 * and AM/PM combo boxes. It then routes the incoming value by its type name to a TrySetup method,
 * and each of these falls back to plain text when the value won't parse. The change handlers tick
 * the matching kind option whenever its input is edited, and that checked option decides which
 * input GetDesigntimeValue reads back. IsComplete validates that string for the wizard, and most
 * of the other IWizardControl members return fixed answers.
 */
namespace Sourcecode.WebDesigner.Designer
{
    using System;
    using System.Windows;
    using Sourcecode.WebDesigner.Designer.MVC;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DesigntimeValueControl.xaml
    /// </summary>
    public partial class DesigntimeValueControl : UserControl, IWizardControl, IDisposable
    {
        /// <summary>
        /// Type name of the value being edited; the constructor uses it only to choose which input
        /// to prefill.
        /// </summary>
        private string _designTimeType;
        private string _designTimeValue;
        /// <summary>
        /// When true, IsComplete accepts any input, including an empty one.
        /// </summary>
        private bool _isDesignTimeValueOptional;
        /// <summary>
        /// Set by SetWizardContainer and needed by OnActivated; Dispose clears it again.
        /// </summary>
        private WizardContainer _wizardContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesigntimeValueControl"/> class.
        /// </summary>
        /// <param name="designTimeType">Type of the design time.</param>
        /// <param name="designTimeValue">The design time value.</param>
        /// <param name="isDesignTimeValueOptional">if set to <c>true</c> [is design time value optional].</param>
        public DesigntimeValueControl(string designTimeType, string designTimeValue, bool isDesignTimeValueOptional)
        {
            this._isDesignTimeValueOptional = isDesignTimeValueOptional;
            this._designTimeType = designTimeType;
            this._designTimeValue = designTimeValue;

            // The fields are stored before the XAML is loaded, but every named element used below
            // exists only after this call.
            InitializeComponent();

            MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_Heading;

            SelectTrueFalseValue.Content = Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_TrueFalseValue;
            TrueValue.Content = Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_True;
            FalseValue.Content = Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_False;

            SelectTextValue.Content = Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_TextValue;

            SelectDateTimeValue.Content = Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_DateTimeValue;

            SelectNumberValue.Content = Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_NumericValue;

            // The "---" entry carries null data, so GetDesigntimeValue falls back to its defaults
            // when it stays selected. The hours are padded to two digits, for example 7 becomes
            // "07", to match the text FixComboSelection produces later.
            Hour.AddItem("---", null);
            for (var i = 1; i < 13; i++)
            {
                // A one-character number is below 10, so it gets a leading zero.
                if (i.ToString().Length == 1)
                {
                    Hour.AddItem("0" + i.ToString(), "0" + i.ToString());
                }
                else
                {
                    Hour.AddItem(i.ToString(), i.ToString());
                }
            }
            // The combos must be filled before the TrySetup calls below, because those select
            // items by their text.
            Hour.SelectedItemText = "---";

            // Minutes run from 00 to 59 with the same padding as the hours.
            Minute.AddItem("---", null);
            for (var i = 0; i < 60; i++)
            {
                if (i.ToString().Length == 1)
                {
                    Minute.AddItem("0" + i.ToString(), "0" + i.ToString());
                }
                else
                {
                    Minute.AddItem(i.ToString(), i.ToString());
                }
            }
            Minute.SelectedItemText = "---";

            // Together with Hour, this holds a 12-hour clock; TrySetupDateTime converts a 24-hour
            // value into the pair.
            AMPM.AddItem("---", null);
            AMPM.AddItem("AM", "AM");
            AMPM.AddItem("PM", "PM");
            AMPM.SelectedItemText = "---";

            // Gives the calendar pop-up a style looked up from the application resources by key.
            DatePicker.CalendarStyle = (Style)Application.Current.Resources["BlackPointCalender"];

            // This handler swallows every key, so a date can only be picked from the calendar.
            DatePicker.KeyDown += new System.Windows.Input.KeyEventHandler(DatePicker_KeyDown);

            // The first type check that matches wins; a type that matches none of the three is
            // edited as text.
            if (SourceCode.WebDesigner.Designer.ObjectModel.Utilities.IsBoolean(_designTimeType))
            {
                TrySetupBoolean(_designTimeValue);
            }
            else if (SourceCode.WebDesigner.Designer.ObjectModel.Utilities.IsDateTime(_designTimeType))
            {
                TrySetupDateTime(_designTimeValue);
            }
            else if (SourceCode.WebDesigner.Designer.ObjectModel.Utilities.IsNumeric(_designTimeType))
            {
                TrySetupNumeric(_designTimeValue);
            }
            else
            {
                SetupText(_designTimeValue);
            }

            // In Safari, an extra handler is added for KeyUp on both free-text boxes; passing true
            // means it also runs for events that are already handled.
            if (System.Windows.Browser.HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                TextValue.AddHandler(KeyUpEvent, new System.Windows.Input.KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
                NumberValue.AddHandler(KeyUpEvent, new System.Windows.Input.KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }

        /// <summary>
        /// Used directly for text types and as the fallback when a value doesn't parse as its
        /// declared type.
        /// </summary>
        private void SetupText(string designTimeValue)
        {
            SelectTextValue.IsChecked = true;
            TextValue.Text = designTimeValue;
        }

        /// <summary>
        /// The value is only checked with double.TryParse and is shown exactly as given,
        /// unformatted. For example, "abc" on a numeric type ends up in the text box instead.
        /// </summary>
        private void TrySetupNumeric(string designTimeValue)
        {
            double valueForCheck = 0;
            if (double.TryParse(designTimeValue, out valueForCheck))
            { 
                SelectNumberValue.IsChecked = true;
                NumberValue.Text = designTimeValue;
            }
            else
            {
                SetupText(designTimeValue);
            }
        }

        /// <summary>
        /// Pads a one-character string to two characters and returns the default for null or
        /// non-string input. For example, "5" gives "05", "12" stays "12", and a null "---" item
        /// gives the default.
        /// </summary>
        private string FixComboSelection(object selection, string @default)
        {
            if (selection != null && selection is string)
            {
                var selectionAsText = (string)selection;
                if (selectionAsText.Length == 1)
                {
                    return "0" + selectionAsText;
                }
                return selectionAsText;
            }

            return @default;
        }

        /// <summary>
        /// Parsing uses the current culture. On failure, the raw string is shown as text instead.
        /// </summary>
        private void TrySetupDateTime(string designTimeValue)
        {
            DateTime parsedDateTime = DateTime.Now;
            if (DateTime.TryParse(designTimeValue, out parsedDateTime))
            {
                SelectDateTimeValue.IsChecked = true;
                DatePicker.SelectedDate = parsedDateTime;
                // Each combo's text and data are both set, because GetDesigntimeValue later reads
                // the data and not the text.
                Minute.SelectedItemText = FixComboSelection(parsedDateTime.Minute.ToString(), "00");
                Minute.SelectedItemData = FixComboSelection(parsedDateTime.Minute.ToString(), "00");
                // Hours 0 to 11 are AM and 12 to 23 are PM.
                AMPM.SelectedItemText = parsedDateTime.Hour > 11 ? "PM" : "AM";
                AMPM.SelectedItemData = parsedDateTime.Hour > 11 ? "PM" : "AM";
                // Hour 0 (midnight) is shown as 12 AM, because the hour list holds 01 to 12 and
                // has no 00.
                if (parsedDateTime.Hour == 0)
                {
                    Hour.SelectedItemText = (12).ToString();
                    Hour.SelectedItemData = (12).ToString();
                }
                else
                {
                    // Hours 13 to 23 drop by 12 while 12 stays, so 13:05 shows as 01:05 PM and
                    // 12:30 as 12:30 PM.
                    var displayHour = parsedDateTime.Hour > 12 ? parsedDateTime.Hour - 12 : parsedDateTime.Hour;
                    Hour.SelectedItemText = FixComboSelection(displayHour.ToString(), "00");
                    Hour.SelectedItemData = FixComboSelection(displayHour.ToString(), "00");
                }
            }
            else
            {
                SetupText(designTimeValue);
            }
        }

        /// <summary>
        /// Only strings that bool.TryParse accepts, such as "true" or "False" in any letter case,
        /// select the true/false option; anything else becomes text.
        /// </summary>
        private void TrySetupBoolean(string designTimeValue)
        {
            bool parsedBool = false;
            // The text input is left empty on success, so switching kinds later starts from blank
            // text.
            if (bool.TryParse(designTimeValue, out parsedBool))
            {
                SelectTrueFalseValue.IsChecked = true;
                if (parsedBool)
                {
                    TrueValue.IsChecked = true;
                }
                else
                {
                    FalseValue.IsChecked = true;
                }
            }
            else
            {
                SetupText(designTimeValue);
            }
        }

        /// <summary>
        /// This is wired in the constructor, not in XAML. Marking every key as handled blocks
        /// typing in the date box.
        /// </summary>
        void DatePicker_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Typing in this box is disallowed
            e.Handled=true;
        }

        #region IWizardControl Members

        /// <summary>
        /// Validation is synchronous, so BeginAsynchronousIsComplete has nothing to do.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {   
        }

        /// <summary>
        /// Determines whether this page is in a valid state, according to our criteria
        /// </summary>
        /// <param name="showMessages">Whether or not to show messages</param>
        /// <returns></returns>
        public bool IsComplete(bool showMessages)
        {
            // A required value must be non-empty. For the number kind, it must also parse as a
            // decimal, which is stricter about formats than the double check used when prefilling.
            if (!this._isDesignTimeValueOptional)
            {
                if (string.IsNullOrEmpty(GetDesigntimeValue()))
                {
                    if (showMessages)
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.InlineFunction_InvalidDesignTimeValue, false);
                    }
                    return false;
                }

                // The true/false and date kinds need no further check, because their strings are
                // built from fixed choices; text only has to be non-empty.
                if (SelectNumberValue.IsChecked.Value)
                {
                    decimal i;
                    if (!decimal.TryParse(NumberValue.Text, out i))
                    {
                        if (showMessages)
                        {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.InlineFunction_InvalidDesignTimeNumericValue, false);
                        }
                        return false;
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Applies the setting(s) on this control to the specified Activity
        /// </summary>
        /// <param name="activity">The activity to apply the setting(s) to</param>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
        }

        /// <summary>
        /// Sets the wizard container.
        /// </summary>
        /// <param name="wizardContainer">The wizard container.</param>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
            // Refreshes the wizard buttons when this page is shown. This needs SetWizardContainer
            // to have been called first.
            this._wizardContainer.ResetButtonStates();
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return Sourcecode.WebDesigner.Designer.Resources.DesignTimeValue_PageTitle; }
        }

        public string PageHeading
        {
            get { return string.Empty; }
        }

        public double RequiredHeight
        {
            // The wizard sizes the page from the control's own Height and Width, adjusted by fixed
            // offsets.
            get { return this.Height - 2; }
        }

        public double RequiredWidth
        {
            get { return this.Width + 12; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool TryFinish()
        {
            return true;
        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set { }
        }

        public void OnClose()
        {
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public string ContextBrowserHeading
        {
            get { return string.Empty; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

public void SetDragPanel(Panel panel)
{
}

public bool IsMinMaxButtonEnabled {get {return false;} set {} }

public void OnPageSizeMaximized(Size newSize)
{
}

public void OnPageSizeRestored()
{
}


public int HelpId
{
    get { return -1; }
}



public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
{
}
        #endregion

        /// <summary>
        /// Reads only the input whose kind option is checked, and text is the fallback when none of
        /// the first three is checked.
        /// </summary>
        internal string GetDesigntimeValue()
        {
            // This gives "True" or "False" from bool.ToString; if neither radio is checked, the
            // result is "False".
            if (SelectTrueFalseValue.IsChecked.Value)
            {
                return TrueValue.IsChecked.Value.ToString();
            }

            if (SelectDateTimeValue.IsChecked.Value)
            {
                // Without a date, the result is empty, so IsComplete rejects a required date
                // value.
                if (!DatePicker.SelectedDate.HasValue)
                {
                    return string.Empty;
                }
                // Builds a date plus a 12-hour time from the combo data, with each "---" replaced
                // by a default. For example, hour 01, minute 05 and PM give the short date
                // followed by " 01:05:00 PM". With all three left at "---", the time is "12:00:00
                // AM", which is midnight.
                return DatePicker.SelectedDate.Value.ToShortDateString() + " " + FixComboSelection(Hour.SelectedItemData, "12") + ":" + FixComboSelection(Minute.SelectedItemData, "00") + ":00 " + FixComboSelection(AMPM.SelectedItemData, "AM");
            }

            if (SelectNumberValue.IsChecked.Value)
            {
                return NumberValue.Text;
            }

            return TextValue.Text;
        }

        /// <summary>
        /// These handlers tick the kind option matching whichever input changes, so the user does
        /// not have to select it first.
        /// </summary>
        private void TrueValue_Checked(object sender, RoutedEventArgs e)
        {
            SelectTrueFalseValue.IsChecked = true;
        }

        private void FalseValue_Checked(object sender, RoutedEventArgs e)
        {
            SelectTrueFalseValue.IsChecked = true;
        }

        private void TextValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            SelectTextValue.IsChecked = true;
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectDateTimeValue.IsChecked = true;
        }

        private void Hour_Selected(object sender, EventArgs e)
        {
            SelectDateTimeValue.IsChecked = true;
        }

        private void Minute_Selected(object sender, EventArgs e)
        {
            SelectDateTimeValue.IsChecked = true;
        }

        private void AMPM_Selected(object sender, EventArgs e)
        {
            SelectDateTimeValue.IsChecked = true;
        }

        private void NumberValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            SelectNumberValue.IsChecked = true;
        }


        #region IDisposable Members

        /// <summary>
        /// This only drops the container reference; the control keeps its other handlers.
        /// </summary>
        public void Dispose()
        {
            _wizardContainer = null;
        }

        #endregion
    }
}
