#pragma warning disable 1591

namespace SourceCode.WebDesigner.Designer.Events.Exchange.SendMeetingRequest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using Sourcecode.WebDesigner.Designer.MVC;
    using static Sourcecode.WebDesigner.Designer.Page;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
    using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
    using SourceCode.WebDesigner.DesignerPlugin.General.Validation;
    using DateTimePickerControl = SourceCode.WebDesigner.DesignerPlugin.General.Controls.DateTimePickerControl;

    /// <summary>
    /// Wizard page holding the meeting request details.
    /// </summary>
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Indicates whether the page was opened by going back.
        /// </summary>
        public bool IsBack;

        /// <summary>
        /// Event item properties of the activity.
        /// </summary>
        public IEnumerable<XElement> _propertyList;

        /// <summary>
        /// Event data document of the activity.
        /// </summary>
        public XDocument _xDocEventData;

        /// <summary>
        /// Indicates whether the page has loaded.
        /// </summary>
        public bool loaded;

        private WizardContainer _wizContainer;
        private bool active;
        private bool windowClosed;
        private DateTimePickerControl _dtEndDate;
        private DateTimePickerControl _dtStartDate;
        private bool _isDisposed;
        private WatermarkExpressionBuilder _txtStartDate;
        private WatermarkExpressionBuilder _txtEndDate;
        private string smoConnectionString = string.Empty;
        private CustomPropertiesHelper _resourceLookup = new CustomPropertiesHelper();
        private bool firstLoad = true;
        private string activityName = string.Empty;
        private bool StartDateCollapseOndragLeave = true;
        private bool DueDateCollapseOndragLeave = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Page1"/> class.
        /// </summary>
        public Page1()
        {
            this.InitializeComponent();
            this._resourceLookup.Name = "ResourceLookup";
            this._resourceLookup.Assembly = "SourceCode.Workflow.Design.Exchange, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
            this._resourceLookup.ObjectName = "SourceCode.Workflow.Design.Exchange.ResourceLookup";
        }

        /// <summary>
        /// Gets a value indicating whether ShowReferenceFieldsInContextBrowser
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Is the step complete to the point step can end processing.
        /// </summary>
        /// <param name="showMessages">show validation messages boolean</param>
        /// <returns>True if user is finished in right way.</returns>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Applies to activity.
        /// </summary>
        /// <param name="activity">Reference to activity object</param>
        public void ApplyToActivity(Activity activity)
        {
            try
            {
                // Each Single throws if a property name is missing or appears twice; the catch
                // then shows the message and stops, so properties after the failing one are left
                // unwritten.
                this._propertyList.Single(tmp => tmp.Element("Name").Value == "OnBehalfOf").Element("Value").Value = this.txtScheduleOnBehalf.GetXml();
                this._propertyList.Single(tmp => tmp.Element("Name").Value == "Subject").Element("Value").Value = this.txtSubject.GetXml();
                this._propertyList.Single(tmp => tmp.Element("Name").Value == "Location").Element("Value").Value = this.txtLocation.GetXml();

                // The visible control decides the stored form: a visible picker stores
                // SelectedDate as plain text, otherwise the expression XML is stored. Initialize
                // reads it back the same way, taking text holding a simple expression as an
                // expression.
                if (this._dtStartDate.Visibility == Visibility.Visible)
                {
                    // SelectedDate.ToString() uses the current culture, and Initialize parses it
                    // back with Convert.ToDateTime under the current culture, so the round trip
                    // relies on both running with the same culture.
                    this._propertyList.Single(tmp => tmp.Element("Name").Value == "StartDate").Element("Value").Value = this._dtStartDate.SelectedDate.ToString();
                }
                else
                {
                    this._propertyList.Single(tmp => tmp.Element("Name").Value == "StartDate").Element("Value").Value = _txtStartDate.GetXml();
                }

                if (this._dtEndDate.Visibility == Visibility.Visible)
                {
                    this._propertyList.Single(tmp => tmp.Element("Name").Value == "EndDate").Element("Value").Value = this._dtEndDate.SelectedDate.ToString();
                }
                else
                {
                    this._propertyList.Single(tmp => tmp.Element("Name").Value == "EndDate").Element("Value").Value = _txtEndDate.GetXml();
                }

                // Stored as "true" or "false" so that bool.Parse in Initialize reads it back.
                // IsChecked.Value throws if the check box is ever in the indeterminate state.
                this._propertyList.Single(tmp => tmp.Element("Name").Value == "AllDayEvent").Element("Value").Value = this.chkAllDayEvent.IsChecked.Value.ToString().ToLower();
                this._propertyList.Single(tmp => tmp.Element("Name").Value == "ReminderPeriod").Element("Value").Value = this.ExpressionComboBoxReminderPeriod.GetValue();
                this._propertyList.Single(tmp => tmp.Element("Name").Value == "ReminderNumber").Element("Value").Value = this.ExpressionTextBoxReminderNo.GetXml();
                this._propertyList.Single(tmp => tmp.Element("Name").Value == "ShowTimeAs").Element("Value").Value = this.ExpressionComboBoxShowTimeAs.GetValue();

                // Adds the resource lookup result to EventItemProperties. This runs on every call
                // and nothing here removes an earlier one, so applying twice to the same loaded
                // document adds it twice.
                this._xDocEventData.Root.Element("EventItemProperties").Add(this._resourceLookup.GetK2FieldResultXML());
            }
            catch (Exception ex)
            {
                // Errors are not shown once OnClose has run, because the window is closing and a
                // message box would show after it.
                if (!this.windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Sets the wizard container.
        /// </summary>
        /// <param name="wizardContainer">wizard container</param>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizContainer = wizardContainer;
            this._wizContainer.SetUserSearchDefaults(false, false, false, false);
            this._wizContainer.SetUserSearchOptions(MainApplicationControl.DeployDestinationSearchOptions);
        }

        /// <summary>
        /// Called after this page is replaced by new current page
        /// </summary>
        public void OnActivated()
        {
            this.active = true;

            if (this.firstLoad)
            {
                this.firstLoad = false;
            }
        }

        /// <summary>
        /// Called after "Back" or "Next" is pressed on this page. The page remains open but
        /// no longer active
        /// </summary>
        public void OnDeactivated()
        {
        }

        /// <summary>
        /// Gets page title for the current wizard step
        /// </summary>
        public string PageTitle
        {
            get { return Resource.SendMeetingReqPage1Header; }
        }

        /// <summary>
        /// Gets long title for the current wizard step
        /// </summary>
        public string PageHeading
        {
            get { return this.activityName; }
        }

        /// <summary>
        /// Gets the height required by this page
        /// </summary>
        public double RequiredHeight
        {
            get { return 240; }
        }

        /// <summary>
        /// Gets the width required by this page
        /// </summary>
        public double RequiredWidth
        {
            get { return 566; }                
        }

        /// <summary>
        /// Gets a value indicating whether context browser required on this page
        /// </summary>
        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether icon required on this page
        /// </summary>
        public bool RequiresIcon
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether users search required on this page
        /// </summary>
        public bool RequiresUsersSearch
        {
            get { return true; }
        }

        /// <summary>
        /// Does this step allow going to the next page.        
        /// </summary>
        /// <returns>True of the user can go to the next page, False if not.</returns>
        public bool BeforeNext()
        {
            // Every validator runs and every failure message is collected, so the user sees all
            // problems at once and not only the first one.
            StringBuilder errorBuilder = new StringBuilder();
            string result = null;
            var emailValidator = new EmailValidator();
            var requiredValidator = new RequiredValidator();
            var startDateValidator = new DateValidator();
            var dueDateValidator = new DateValidator();
            // The range check compares the results of the two date validators, so it must run
            // after both of their TryValidate calls.
            var startEndDateValidator = new DateRangeValidator();
            startEndDateValidator.Start = startDateValidator;
            startEndDateValidator.End = dueDateValidator;

            // Labels end in a colon for display; it is removed so the label reads well inside a
            // validation message.
            if (!emailValidator.TryValidate(this.txtScheduleOnBehalf, Resource.SendMeetingReqPage1ScheduleOnBeh.Replace(":", ""), out result))
            {
                errorBuilder.AppendLine(result);
            }

            if (!requiredValidator.TryValidate(this.txtSubject, Resource.SendMeetingReqPage1Subject.Replace(":", ""), out result))
            {
                errorBuilder.AppendLine(result);
            }

            if (!requiredValidator.TryValidate(this.txtLocation, Resource.SendMeetingReqPage1Location.Replace(":", ""), out result))
            {
                errorBuilder.AppendLine(result);
            }

            if (!startDateValidator.TryValidate(_dtStartDate, _txtStartDate, Resource.SendMeetingReqPage1StartDate.Replace(":", ""), out result))
            {
                errorBuilder.AppendLine(result);
            }

            if (!dueDateValidator.TryValidate(this._dtEndDate, _txtEndDate, Resource.SendMeetingReqPage1EndDate.Replace(":", ""), out result))
            {
                errorBuilder.AppendLine(result);
            }


            if (!startEndDateValidator.TryValidate(out result))
            {
                errorBuilder.AppendLine(result);
            }

            if (errorBuilder.Length > 0)
            {
                if (!this.windowClosed)
                {
                    MainPage.ShowMessage(errorBuilder.ToString(), false);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// When the user clicks back.
        /// </summary>
        /// <returns>True of the user can go to the previous page, False if not.</returns>
        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// To force the allow next to enable, Return true. 
        /// </summary>
        /// <returns>bool value</returns>
        public bool ForceAllowNextButton()
        {
            return false;
        }

        /// <summary>
        /// To force the allow Back to enable, Return true. 
        /// </summary>
        /// <returns>bool value</returns>
        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether user clicked finish
        /// When the user clicks finish.       
        /// </summary>
        /// <returns>True of the user can finish the wizard, False if not.</returns>
        public bool TryFinish()
        {
            // Finishing uses the same checks as moving to the next page.
            return this.BeforeNext();
        }

        /// <summary>
        /// Gets or sets Location of the wizard window
        /// </summary>
        public Point Location
        {
            get { return default(Point); }
            set { }
        }

        /// <summary>
        /// Notifies current page that it is being closed
        /// </summary>
        public void OnClose()
        {
            this.windowClosed = true;
        }

        /// <summary>
        /// Gets a value indicating whether context browser uses silverlight drag drop
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets ContextBrowserType
        /// </summary>
        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        /// <summary>
        /// Gets ContextBrowserHeading
        /// </summary>
        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        /// <summary>
        /// Sets the drag panel.
        /// </summary>
        /// <param name="panel">panel object</param>
        public void SetDragPanel(Panel panel)
        {
        }

        /// <summary>
        /// Gets a value indicating whether context browser uses data fields
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Maximize button is enabled on Wizard
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { value = false; }
        }

        /// <summary>
        /// Notifies the page that the window has been maximized.
        /// </summary>
        /// <param name="newSize">new size</param>
        public void OnPageSizeMaximized(Size newSize)
        {
        }

        /// <summary>
        /// Notifies the page that the window has been returned to its original size
        /// </summary>
        public void OnPageSizeRestored()
        {
        }

        /// <summary>
        /// Gets HelpId
        /// </summary>
        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Sets pages
        /// </summary>
        /// <param name="eventWizardPages">event wizard pages list</param>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Initializes the specified process.
        /// </summary>
        /// <param name="process">process object</param>
        /// <param name="activity">activity object</param>
        public void Initialize(Process process, Activity activity)
        {
            try
            {
                // The loader animation is stopped here when the page has not loaded yet;
                // UserControl_Loaded stops it when it has.
                if (!this.loaded)
                {
                    loader.StopAnimation();
                }
 
                var inputXml = XDocument.Parse(MainApplicationControl.InputData);

                // Reads the SmartObject server connection string from the host input; Single
                // throws unless exactly one property child is a Name element with that value, and
                // the catch below then shows the message and skips the rest of initialization.
                this.smoConnectionString = inputXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

                this.activityName = activity.DisplayName;
                this.txtLocation.ExpressionType = "System.String";              
                this.txtLocation.EnableExtendedStringDragDrop();
                this.txtScheduleOnBehalf.ExpressionType = "System.String";
                this.txtScheduleOnBehalf.EnableExtendedStringDragDrop();
                this.txtScheduleOnBehalf.DropEmail = true;
                this.txtSubject.ExpressionType = "System.String";
                this.txtSubject.EnableExtendedStringDragDrop();

                this._xDocEventData = XDocument.Parse(activity.WizardEventXml);

                // This is a deferred query over the live event document, so every later Single
                // lookup sees the current elements and writes through ApplyToActivity land in
                // _xDocEventData itself.
                this._propertyList = this._xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => { return _prop; });

                // The date pickers and the expression builders are created in code and share grid
                // rows 8 and 10 and the same tab index. Only one of each pair is visible at a
                // time; the toggle buttons and the lost-focus handlers switch between them.
                this._dtStartDate = new DateTimePickerControl(false);
                this._dtStartDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this._dtStartDate.SetValue(Grid.RowProperty, 8);                
                this._dtStartDate.TabIndex = 4;
                this._dtStartDate.SetValue(Grid.ColumnProperty, 1);
                this._dtStartDate.Margin = new Thickness(26, 0, 0, 0);

                this._dtEndDate = new DateTimePickerControl(false);
                this._dtEndDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;                
                this._dtEndDate.TabIndex = 5;
                this._dtEndDate.SetValue(Grid.RowProperty, 10);
                this._dtEndDate.SetValue(Grid.ColumnProperty, 1);
                this._dtEndDate.Margin = new Thickness(26, 0, 0, 0);

                btnStartDateToggle.ShowExpression = false;
                btnDueDateToggle.ShowExpression = false;

                // Default to now; a stored start or end date further down replaces this.
                this._dtStartDate.SelectedDate = DateTime.Now;
                this._dtEndDate.SelectedDate = DateTime.Now;

                //Populating Reminder Period
                this.ExpressionComboBoxReminderPeriod.AddItem(Resource.SendMeetingReqPage1Minutes, "Minutes");
                this.ExpressionComboBoxReminderPeriod.AddItem(Resource.SendMeetingReqPage1Hours, "Hours");
                this.ExpressionComboBoxReminderPeriod.AddItem(Resource.SendMeetingReqPage1Days, "Days");
                this.ExpressionComboBoxReminderPeriod.AddItem(Resource.SendMeetingReqPage1Weeks, "Weeks");
                // A default is selected first so a new step saves a valid period; a stored value
                // further down replaces it.
                this.ExpressionComboBoxReminderPeriod.SelectFirst();
                
                // Registers the combo box items with the resource lookup, so this must run after
                // the items are added.
                this._resourceLookup.AddItems(this.ExpressionComboBoxReminderPeriod);

                //Populating ShowTimeAs
                this.ExpressionComboBoxShowTimeAs.AddItem(Resource.SendMeetingReqPage1ShowTimeAs_Free, "Free");
                this.ExpressionComboBoxShowTimeAs.AddItem(Resource.SendMeetingReqPage1ShowTimeAs_Tentative, "Tentative");
                this.ExpressionComboBoxShowTimeAs.AddItem(Resource.SendMeetingReqPage1ShowTimeAs_Busy, "Busy");
                this.ExpressionComboBoxShowTimeAs.AddItem(Resource.SendMeetingReqPage1ShowTimeAs_OOF, "OOF");
                this.ExpressionComboBoxShowTimeAs.SelectFirst();

                this._resourceLookup.AddItems(this.ExpressionComboBoxShowTimeAs);

                //Simple Expressions
                this._txtStartDate = new WatermarkExpressionBuilder();
                this._txtStartDate.ExpressionType = "system.datetime";
                this._txtStartDate.SetParentType("system.datetime", false);
                this._txtStartDate.EnableSimpleExpressions();

                this._txtStartDate.MinHeight = 24;
                this._txtStartDate.Width = 252;
                this._txtStartDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // The handler moves back to the picker when the user leaves an empty expression
                // box, unless the toggle button chose expression mode.
                this._txtStartDate.LostFocus += HideDateStartExpresionControlLostFocus;
                this._txtStartDate.Visibility = Visibility.Collapsed;
                this._txtStartDate.SetValue(Grid.RowProperty, 8);
                this._txtStartDate.TabIndex = 4;
                this._txtStartDate.SetValue(Grid.ColumnProperty, 1);
                this._txtStartDate.Margin = new Thickness(26, 0, 0, 0);         
                LayoutRoot.Children.Add(this._txtStartDate);

                this._txtEndDate = new WatermarkExpressionBuilder();
                this._txtEndDate.ExpressionType = "system.datetime";
                this._txtEndDate.SetParentType("system.datetime", false);
                this._txtEndDate.EnableSimpleExpressions();

                this._txtEndDate.MinHeight = 24;
                this._txtEndDate.Width = 252;
                this._txtEndDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this._txtEndDate.LostFocus += HideDateEndExpresionControlLostFocus;                
                this._txtEndDate.Visibility = Visibility.Collapsed;
                this._txtEndDate.SetValue(Grid.RowProperty, 10);
                this._txtEndDate.TabIndex = 5;
                this._txtEndDate.SetValue(Grid.ColumnProperty, 1);
                this._txtEndDate.Margin = new Thickness(26, 0, 0, 0);
                LayoutRoot.Children.Add(this._txtEndDate);

                this.ExpressionTextBoxReminderNo.EnableSimpleExpressions();
                this.ExpressionTextBoxReminderNo.ExpressionType = "System.Int32";
                this.ExpressionTextBoxReminderNo.SetParentType("System.Int32", false);
                this.ExpressionTextBoxReminderNo.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this.ExpressionTextBoxReminderNo.SetValue(Grid.RowProperty, 16);                
                this.ExpressionTextBoxReminderNo.SetValue(Grid.ColumnProperty, 1);
                this.ExpressionTextBoxReminderNo.Width = 150;
                this.ExpressionTextBoxReminderNo.EnableExtendedStringDragDrop();

                this.LayoutRoot.Children.Add(this._dtStartDate);
                this.LayoutRoot.Children.Add(this._dtEndDate);

                // Takes away the overlay that blocks input while the page loads.
                this.disableRectangle.Visibility = Visibility.Collapsed;

                //Localized Content
                this.lblHeader.Text = Resource.SendMeetingReqPage1HelperText;
                this.lblScheduleOnBehalf.Text = Resource.SendMeetingReqPage1ScheduleOnBeh;
                this.lblSubject.Text = Resource.SendMeetingReqPage1Subject;
                this.lblLocation.Text = Resource.SendMeetingReqPage1Location;                
                this.lblStartDate.Text = Resource.SendMeetingReqPage1StartDate;                
                this.lblEndDate.Text = Resource.SendMeetingReqPage1EndDate;
                this.lblAllDayEvent.Text = Resource.SendMeetingReqPage1AllDayEvent;
                this.lblShowTimeAs.Text = Resource.SendMeetingReqPage1ShowTimeAs;
                this.lblReminder.Text = Resource.SendMeetingReqPage1Reminder;

                // Missing or empty stored values leave the controls at their defaults. A value
                // that is present but malformed throws from XElement.Parse or Convert.ToDateTime
                // and ends initialization through the catch.
                var onBehalf = this._propertyList.Single(tmp => tmp.Element("Name").Value == "OnBehalfOf").Element("Value").Value;                
                var txtSubject = this._propertyList.Single(tmp => tmp.Element("Name").Value == "Subject").Element("Value").Value;
                var txtLocation = this._propertyList.Single(tmp => tmp.Element("Name").Value == "Location").Element("Value").Value;
                var startDate = this._propertyList.Single(tmp => tmp.Element("Name").Value == "StartDate").Element("Value").Value;
                var endDate = this._propertyList.Single(tmp => tmp.Element("Name").Value == "EndDate").Element("Value").Value;
                var allDayEvent = this._propertyList.Single(tmp => tmp.Element("Name").Value == "AllDayEvent").Element("Value").Value;
                var showTimeAs = this._propertyList.Single(tmp => tmp.Element("Name").Value == "ShowTimeAs").Element("Value").Value;
                var reminderPeriod = this._propertyList.Single(tmp => tmp.Element("Name").Value == "ReminderPeriod").Element("Value").Value;
                var reminderNo = this._propertyList.Single(tmp => tmp.Element("Name").Value == "ReminderNumber").Element("Value").Value;

                 if (!string.IsNullOrEmpty(onBehalf))
                {
                    this.txtScheduleOnBehalf.SetValue(XElement.Parse(onBehalf));
                }

                if (!string.IsNullOrEmpty(txtSubject))
                {
                    this.txtSubject.SetValue(XElement.Parse(txtSubject));
                }

                if (!string.IsNullOrEmpty(txtLocation))
                {
                    this.txtLocation.SetValue(XElement.Parse(txtLocation));
                }

                // Text that is not a simple expression is treated as a fixed date.
                if (startDate.Length > 0)
                {
                    if (startDate.Length > 0 && startDate.Contains("<Expression Simple=\"True\""))
                    {
                        this.btnStartDateToggle.ShowExpression = true;
                        this._dtStartDate.Visibility = Visibility.Collapsed;
                        this._txtStartDate.Visibility = Visibility.Visible;
                        this._txtStartDate.SetValue(XElement.Parse(startDate));
                    }
                    else
                    {
                        if (startDate.Length > 0)
                        {
                            this._dtStartDate.SelectedDate = Convert.ToDateTime(startDate);
                        }
                    }
                }

                if (endDate.Length > 0)
                {
                    if (endDate.Length > 0 && endDate.Contains("<Expression Simple=\"True\""))
                    {
                        this.btnDueDateToggle.ShowExpression = true;
                        this._dtEndDate.Visibility = Visibility.Collapsed;
                        this._txtEndDate.Visibility = Visibility.Visible;
                        this._txtEndDate.SetValue(XElement.Parse(endDate));
                    }
                    else
                    {
                        if (endDate.Length > 0)
                        {
                            this._dtEndDate.SelectedDate = Convert.ToDateTime(endDate);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(allDayEvent))
                {
                    this.chkAllDayEvent.IsChecked = bool.Parse(allDayEvent);
                }

                if (showTimeAs.Length > 0)
                {
                    this.ExpressionComboBoxShowTimeAs.SetValue(showTimeAs);
                }

                if (reminderPeriod.Length > 0)
                {
                    this.ExpressionComboBoxReminderPeriod.SetValue(reminderPeriod);
                }

                if (reminderNo.Length > 0)
                {
                    // Reminder numbers are stored either as simple expression XML or as plain
                    // text, and the two need different SetValue overloads.
                    if (reminderNo != null && reminderNo.Contains("<Expression Simple=\"True\""))
                    {
                        this.ExpressionTextBoxReminderNo.SetValue(XElement.Parse(reminderNo));
                    }
                    else
                    {
                        this.ExpressionTextBoxReminderNo.SetValue(reminderNo);
                    }
                }

            }
            catch (Exception ex)
            {
                if (!this.windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Tell the wizard container to wait asynchronous to complete
        /// </summary>
        /// <returns>False if it does not need to wait</returns>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        /// <summary>
        /// Starts a asynchronous check to see if the page is complete
        /// </summary>
        /// <param name="showMessages">If condition should pop up messages</param>
        /// <param name="onFinishedMethod">When done, call this method</param>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Tell host to call back when the initalization is completed
        /// </summary>
        /// <param name="onInitializationCompleted">Call this method when completed</param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #region IDisposable Members

        /// <summary>
        /// Gets IsDisposed
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }

         /// <summary>
        /// Dispose function Override
        /// </summary>
        public void Dispose()
        {
            // Drops references so the document and container can be collected. _isDisposed is
            // never set here, so IsDisposed keeps returning false.
            if (this._propertyList != null)
            {
                this._propertyList = null;
            }

            if (this._wizContainer != null)
            {
                this._wizContainer = null;
            }

            if (this._xDocEventData != null)
            {
                this._xDocEventData = null;
            }
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Gets the On drag leave event
        /// </summary>
        /// <param name="dragdata">The drag data (OBJECT)</param>
        /// <param name="e">The routed event arguements</param>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Fires When we drag a valid item over the Window.
        /// </summary>
        /// <param name="dragData">What we're dragging.</param>
        /// <param name="e">Our MouseEventArgs</param>
        /// <returns>The IDragDrop item to visibly drag (If we are to drag a custom item), 
        /// else return null (To Use the Drag Data As the Visible Drag item)</returns>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop caughtDrop = null;

            // Drop targets are tried in order and the first control that takes the drag wins.
            if ((caughtDrop = ControlDragOverHelper.ControlDragOver(
                this.txtScheduleOnBehalf,
                dragData,
                e)) != null)
            {
                return caughtDrop;
            }
            else if ((caughtDrop = ControlDragOverHelper.ControlDragOver(
                    this.txtSubject,
                    dragData,
                    e)) != null)
            {
                return caughtDrop;
            }
            else if ((caughtDrop = ControlDragOverHelper.ControlDragOver(
                    this.txtLocation,
                    dragData,
                    e)) != null)
            {
                return caughtDrop;
            }
            else if ((caughtDrop = ControlDragOverHelper.ControlDragOver(
                    this._dtStartDate,
                    this._txtStartDate,
                    dragData,
                    e)) != null)
            {
                // Turns the toggle to expression mode while a field is dragged over the start
                // date, since only an expression can hold a dropped field.
                this.btnStartDateToggle.ShowExpression = true;
                return caughtDrop;
            }
            else if ((caughtDrop = ControlDragOverHelper.ControlDragOver(
                    this._dtEndDate,
                    this._txtEndDate,
                    dragData,
                    e)) != null)
            {
                this.btnDueDateToggle.ShowExpression = true;
                return caughtDrop;
            }
            else if ((caughtDrop = ControlDragOverHelper.ControlDragOver(
                    this.ExpressionTextBoxReminderNo,
                    dragData,
                    e)) != null)
            {
                return caughtDrop;
            }
            else if ((caughtDrop = this.ExpressionComboBoxReminderPeriod.ControlDragOver(
                    dragData,
                    e)) != null)
            {
                return caughtDrop;
            }
            else if ((caughtDrop = this.ExpressionComboBoxShowTimeAs.ControlDragOver(
                    dragData,
                    e)) != null)
            {
                return caughtDrop;
            }

            return caughtDrop;
        }

        /// <summary>
        /// Hides the start date expression control when it has lost focus while empty
        /// </summary>
        /// <param name="sender">Sender control</param>
        /// <param name="e">Routed Event Args</param>
        public void HideDateStartExpresionControlLostFocus(object sender, RoutedEventArgs e)
        {
            // StartDateCollapseOndragLeave is false only after the toggle button has picked
            // expression mode. That choice keeps the empty expression box visible when it loses
            // focus.
            if (this._txtStartDate != null && this._txtStartDate.IsEmpty() == true && StartDateCollapseOndragLeave)
            {
                this.btnStartDateToggle.ShowExpression = false;
                this._txtStartDate.Visibility = Visibility.Collapsed;
                this._dtStartDate.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the end date expression control when it has lost focus while empty
        /// </summary>
        /// <param name="sender">Sender control</param>
        /// <param name="e">Routed Event Args</param>
        public void HideDateEndExpresionControlLostFocus(object sender, RoutedEventArgs e)
        {
            if (this._txtEndDate != null && this._txtEndDate.IsEmpty() == true && DueDateCollapseOndragLeave)
            {
                this.btnDueDateToggle.ShowExpression = false;
                this._txtEndDate.Visibility = Visibility.Collapsed;
                this._dtEndDate.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// When the user places mouse inside the drag panel and drops
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// When the page loads after it is already initialized, the loader animation is stopped
        /// here instead of in Initialize.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.loaded)
            {
                loader.StopAnimation();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter anywhere on the page goes to the next page. This uses the container
            // given through SetWizardContainer, so that must have been called first.
            if (e.Key == Key.Enter)
                this._wizContainer.InvokeNext();
        }

        /// <summary>
        /// Switches between the fixed date picker and the expression box. Choosing the expression
        /// stops the lost-focus handler from hiding it while it is empty.
        /// </summary>
        private void btnStartDateToggle_Click(object sender, RoutedEventArgs e)
        {
            if (_dtStartDate.Visibility == Visibility.Collapsed)
            {
                StartDateCollapseOndragLeave = true;
                this._txtStartDate.Visibility = Visibility.Collapsed;                
                this._dtStartDate.Visibility = Visibility.Visible;
            }
            else
            {
                StartDateCollapseOndragLeave = false;
                this._txtStartDate.Visibility = Visibility.Visible;
                this._dtStartDate.Visibility = Visibility.Collapsed;
            }
        }

        private void btnDueDateToggle_Click(object sender, RoutedEventArgs e)
        {
            if (_dtEndDate.Visibility == Visibility.Collapsed)
            {
                DueDateCollapseOndragLeave = true; 
                this._txtEndDate.Visibility = Visibility.Collapsed;                
                this._dtEndDate.Visibility = Visibility.Visible;
            }
            else
            {
                DueDateCollapseOndragLeave = false;
                this._txtEndDate.Visibility = Visibility.Visible;
                this._dtEndDate.Visibility = Visibility.Collapsed;
            }
        }
    }
}
