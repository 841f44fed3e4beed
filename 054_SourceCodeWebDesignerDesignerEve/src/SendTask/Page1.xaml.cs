/*
 * Implements a wizard page that configures a task-sending event activity. Initialize reads the
 * plugin input data and the activity's saved event XML, builds the start and due date pickers and
 * their expression-editor alternatives in code, fills the status and priority combo boxes, and
 * loads the saved values into the controls. BeforeNext, which TryFinish also uses, validates every
 * field and reports all failures in one message. ApplyToActivity writes the control values back
 * into the same property elements of _xDocEventData; for each date it stores either the picker's
 * date or the expression XML, depending on which control is visible. The toggle buttons, the
 * lost-focus handlers and OnDragOver switch each date between picker and expression editor, and
 * the CollapseOndragLeave flags decide whether an empty editor falls back to the picker.
 * Initialize must run first, because the other methods use the controls, property list and
 * document it creates.
 */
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
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using DateTimePickerControl = SourceCode.WebDesigner.DesignerPlugin.General.Controls.DateTimePickerControl;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.General.Validation;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.ObjectModel.ObjectTypes;
using System.Windows.Threading;
using Sourcecode.WebDesigner.Designer.Loaders;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.SendTask
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Expression editors for the start and due dates, created in Initialize. Each shares its
        /// grid cell and tab index with the matching date picker, and the code keeps only one of
        /// each pair visible at a time.
        /// </summary>
        private WatermarkExpressionBuilder _txtDateStart;
        private WatermarkExpressionBuilder _txtDueDate;

        /// <summary>
        /// Assigned in Initialize from the Value of the plugin input's SmartObjectServer property.
        /// </summary>
        private string smoConnectionString = string.Empty;
        WizardContainer _wizContainer;
        /// <summary>
        /// Lookup helper that the constructor describes by name, assembly and type. Initialize
        /// registers both combo boxes with it, and ApplyToActivity appends its result XML to the
        /// event properties.
        /// </summary>
        private CustomPropertiesHelper _resourceLookup = new CustomPropertiesHelper();
        private bool active = false;
        public bool IsBack;
        /// <summary>
        /// Set by OnClose. While true, the catch blocks and BeforeNext suppress their error
        /// messages.
        /// </summary>
        private bool windowClosed = false;
        /// <summary>
        /// Filled from activity.DisplayName in Initialize and returned by PageHeading.
        /// </summary>
        string activityName = string.Empty;
        /// <summary>
        /// Deferred query over the children of EventItemProperties in _xDocEventData, so writes
        /// made through it change that document. Every lookup uses Single on the Name child, so a
        /// missing or duplicated property name throws.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        public XDocument _xDocEventData;
        /// <summary>
        /// Date pickers created in Initialize and placed in the same grid cells as _txtDateStart
        /// and _txtDueDate.
        /// </summary>
        DateTimePickerControl _dtDueDate;
        DateTimePickerControl _dtStartDate;
        /// <summary>
        /// While true, an empty expression editor collapses back to its picker when it loses focus.
        /// The toggle buttons set the flag to false when the user opens the editor and back to true
        /// when the user returns to the picker.
        /// </summary>
        bool StartDateCollapseOndragLeave = true;
        bool DueDateCollapseOndragLeave = true;
        #region Constructor
        public Page1()
        {
            InitializeComponent();

            // These three values describe the lookup type to the helper, and they are set before
            // Initialize or ApplyToActivity use it.
            this._resourceLookup.Name = "ResourceLookup";
            this._resourceLookup.Assembly = "SourceCode.Workflow.Design.Exchange, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
            this._resourceLookup.ObjectName = "SourceCode.Workflow.Design.Exchange.ResourceLookup";
        }
        #endregion

        #region IWizardControl Members
        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Override the IsComplete() method to perform as thorough a validation as possible;
        /// </summary>
        /// <returns></returns>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Copies each control's value into the Value child of the property element with the
        /// matching Name. Any exception, such as a missing property or Initialize not having run,
        /// stops the copy at that point, but the earlier writes stay in the document.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            try
            {
                //To
                _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("To")).Element("Value").Value = txtTo.GetXml();
                //Subject
                _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("Subject")).Element("Value").Value = txtSubject.GetXml();
                //PercentComplete
                _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("PercentComplete")).Element("Value").Value = txtPercCompleted.GetXml();
                //StartDate 
                if (_dtStartDate.Visibility.Equals(Visibility.Visible))
                {
                    // The picker's date is stored as text in the current culture's format.
                    // Initialize reads it back with Convert.ToDateTime, which also uses the
                    // current culture.
                    _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("StartDate")).Element("Value").Value = _dtStartDate.SelectedDate.ToString();
                }
                else
                {
                    // Otherwise the expression XML is stored. Initialize recognises it by the
                    // Simple="True" marker.
                    _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("StartDate")).Element("Value").Value = _txtDateStart.GetXml();
                }
                //DueDate
                if (_dtDueDate.Visibility.Equals(Visibility.Visible))
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("DueDate")).Element("Value").Value = _dtDueDate.SelectedDate.ToString();
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("DueDate")).Element("Value").Value = _txtDueDate.GetXml();
                }

                //Status
                _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("Status")).Element("Value").Value = this.ExpressionComboBoxStatus.GetValue();

                //Priority
                _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("Priority")).Element("Value").Value = this.ExpressionComboBoxPriority.GetValue();

                // Appends another element to EventItemProperties on every call.
                _xDocEventData.Root.Element("EventItemProperties").Add(_resourceLookup.GetK2FieldResultXML());

            }
            catch (Exception ex)
            {
                //Do not show message if browser window is closed.
                if (!windowClosed)
                {
                    // Reports the exception text to the user instead of letting it reach the host.
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }


        /// <summary>
        /// Keeps the container so that pressing Enter can invoke Next. It also turns off every user
        /// search default and applies the deploy destination search options.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(MainApplicationControl.DeployDestinationSearchOptions);
        }
        /// <summary>
        /// This is invoked when this wizard page becomes the active page.
        /// </summary>
        public void OnActivated()
        {
            //set the active flag to true
            active = true;
        }
        /// <summary>
        /// This is invoked when this wizard page ceases to be the active page.
        /// </summary>
        public void OnDeactivated()
        {
        }
        /// <summary>
        /// The text displayed at the top the wizard window
        /// </summary>
        public string PageTitle
        {
            get
            {
                return Resource.SendTaskPage1Heading;
            }
        }
        /// <summary>
        /// The heading shown at the top of this wizard page.
        /// </summary>
        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }
        /// <summary>
        /// The required height for this control.
        /// </summary>
        public double RequiredHeight
        {
            get
            {
                return 200 + 10;
            }
        }
        /// <summary>
        /// The preferred width for this control.
        /// </summary>
        public double RequiredWidth
        {
            get
            {
                return 550 + 16;
            }
        }
        /// <summary>
        /// Whether this wizard page requires the context browser for its functioning.
        /// </summary>
        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Whether the page will return some kind of graphic to represent itself
        /// </summary>
        public bool RequiresIcon
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// controls whether the users search control should be shown
        /// </summary>
        public bool RequiresUsersSearch
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Runs every validator and gathers all failure messages, one per line, instead of stopping
        /// at the first failure, so the user sees every problem at once. Each field label comes
        /// from resources with its colons removed, so "Subject:" becomes "Subject".
        /// </summary>
        public bool BeforeNext()
        {
            StringBuilder errorMessage = new StringBuilder();

            //instantiate your validators here
            EmailValidator emailValidator = new EmailValidator();
            RequiredValidator reqValidator = new RequiredValidator();
            DateValidator dateStartValidator = new DateValidator();
            DateValidator dateEndValidator = new DateValidator();

            // The range validator refers to both date validators and runs after them, so it checks
            // the start and due dates those validators have just handled.
            DateRangeValidator dateRange = new DateRangeValidator();
            dateRange.Start = dateStartValidator;
            dateRange.End = dateEndValidator;

            NumberValidator percValidator = new NumberValidator();
            // Percent complete is checked against the bounds 0 and 100.
            percValidator.MinValue = 0M;
            percValidator.MaxValue = 100M;

            // Receives the message from whichever validator fails.
            string partial = null;
            //controls

            if (!emailValidator.TryValidate(txtTo, Resource.SendTaskPage1To.Replace(":", ""), out partial))
            {
                errorMessage.AppendLine(partial);
            }

            if (!reqValidator.TryValidate(txtSubject, Resource.SendTaskPage1Subject.Replace(":", ""), out partial))
            {
                errorMessage.AppendLine(partial);
            }
            if (!percValidator.TryValidate(txtPercCompleted, Resource.SendTaskPage1PercComplete.Replace(":", ""), out partial))
            {
                errorMessage.AppendLine(partial);
            }

            // Each date validator receives both the picker and the expression editor, because
            // either one may hold the value.
            if (!dateStartValidator.TryValidate(_dtStartDate, _txtDateStart, Resource.SendTaskPage1StartDate.Replace(":", ""), out partial))
            {
                errorMessage.AppendLine(partial);
            }

            if (!dateEndValidator.TryValidate(_dtDueDate, _txtDueDate, Resource.SendTaskPage1DueDate.Replace(":", ""), out partial))
            {
                errorMessage.AppendLine(partial);
            }


            if (!dateRange.TryValidate(out partial))
            {
                errorMessage.AppendLine(partial);
            }

            // Any collected message blocks navigation: the method returns false and shows the
            // message unless the window has closed.
            if (errorMessage.Length > 0)
            {
                //Do not show messaeg if browser window is closed.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(errorMessage.ToString(), false);
                }
                return false;
            }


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

        /// <summary>
        /// Performs validation to ensure the screen is in a valid state to finish activity configuration.
        /// </summary>
        /// <returns>False if validation fails, true otherwise.</returns>
        public bool TryFinish()
        {
            // Finishing requires the same validation as moving to the next page.
            return this.BeforeNext();
        }

        public Point Location
        {
            get
            {
                // Always reports the origin, and the setter ignores assigned values.
                return new Point();
            }
            set
            {
                //do not touch
             }
        }

        public void OnClose()
        {
            // Marks the window as closed so that later errors are not shown.
            windowClosed = true;
        }
        #endregion

        #region IDragDrop Members
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }
        #endregion

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
            }
        }

        #region IWizardControl Members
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
        public void SetPages(List<IWizardControl> eventWizardPages)
        {

        }
        #endregion

        /// <summary>
        /// Loads the page in order: plugin data, event XML, dynamic controls, labels, then saved
        /// values. An exception at any step, such as Single finding no match, skips the remaining
        /// steps and is shown unless the window has closed.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            try
            {
                // Stops the loader animation here when loaded is false. UserControl_Loaded stops
                // it when loaded is true.
                if (!loaded)
                {
                    //if control is rendered causing our timer to take too long, stop animation
                    this.loader.StopAnimation();
                }
                XDocument xDocPluginData = XDocument.Parse(MainApplicationControl.InputData);

                // Finds the Property element whose Name child equals "SmartObjectServer" and takes
                // its Value sibling. Single throws if there are zero matches or more than one.
                smoConnectionString = ((from tmp in xDocPluginData.Root.Elements("Property").Elements()
                                        where tmp.Name == "Name" && tmp.Value == "SmartObjectServer"
                                        select tmp).Single().Parent).Element("Value").Value;

                activityName = activity.DisplayName;

                // Types the percent-complete editor as a double expression, which matches the
                // numeric range check in BeforeNext.
                txtPercCompleted.ExpressionType = "system.Double";
                txtPercCompleted.SetParentType("system.Double", false);

                //For editing event activity, parse the properties stored in wizardData
                _xDocEventData = XDocument.Parse(activity.WizardEventXml);
                // The Select is an identity projection, so the query yields the property elements
                // themselves and stays deferred.
                _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);

                // Pickers are placed in column 1, rows 6 and 8, with the same margin and tab index
                // as the expression editors created below.
                _dtStartDate = new DateTimePickerControl(false);
                _dtStartDate.SetValue(Grid.RowProperty, 6);
                _dtStartDate.TabIndex = 3;
                _dtStartDate.SetValue(Grid.ColumnProperty, 1);
                _dtStartDate.Margin = new Thickness(26, 0, 0, 0);
                _dtStartDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                _dtDueDate = new DateTimePickerControl(false);
                _dtDueDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                _dtDueDate.SetValue(Grid.RowProperty, 8);
                _dtDueDate.TabIndex = 4;
                _dtDueDate.SetValue(Grid.ColumnProperty, 1);
                _dtDueDate.Margin = new Thickness(26, 0, 0, 0);
  
                // Both dates default to now and are replaced further down only when a saved fixed
                // date exists.
                this._dtStartDate.SelectedDate = DateTime.Now;
                this._dtDueDate.SelectedDate = DateTime.Now;
                // The display text comes from resources, while the stored value is the fixed
                // second argument, which keeps saved data independent of language.
                ExpressionComboBoxPriority.AddItem(Resource.SendTaskPage1Priority_Low, "Low");
                ExpressionComboBoxPriority.AddItem(Resource.SendTaskPage1Priority_Normal, "Normal");
                ExpressionComboBoxPriority.AddItem(Resource.SendTaskPage1Priority_High, "High");
                // Registered after the items are added so the helper sees the full list.
                this._resourceLookup.AddItems(this.ExpressionComboBoxPriority);

                ExpressionComboBoxStatus.AddItem(Resource.SendTaskPage1Status_NotStarted, "NotStarted");
                ExpressionComboBoxStatus.AddItem(Resource.SendTaskPage1Status_InProgress, "InProgress");
                ExpressionComboBoxStatus.AddItem(Resource.SendTaskPage1Status_Completed, "Completed");
                ExpressionComboBoxStatus.AddItem(Resource.SendTaskPage1Status_WaitingForSomeoneElse, "Waitingonothers");
                ExpressionComboBoxStatus.AddItem(Resource.SendTaskPage1Status_Deferred, "Deferred");
                this._resourceLookup.AddItems(this.ExpressionComboBoxStatus);
                _txtDateStart = new WatermarkExpressionBuilder();
                _txtDateStart.ExpressionType = "system.datetime";
                _txtDateStart.SetParentType("system.datetime", false);
                _txtDateStart.MinHeight = 24;
                _txtDateStart.Width = 252;
                _txtDateStart.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // Losing focus lets an empty start-date editor fall back to the picker; see
                // HideDateStartExpresionControlLostFocus.
                _txtDateStart.LostFocus += new RoutedEventHandler(HideDateStartExpresionControlLostFocus);
                // Starts hidden so the picker is the default view for a new activity.
                _txtDateStart.Visibility = Visibility.Collapsed;
                _txtDateStart.SetValue(Grid.RowProperty, 6);
                _txtDateStart.TabIndex = 3;
                _txtDateStart.SetValue(Grid.ColumnProperty, 1);
                _txtDateStart.Margin = new Thickness(26, 0, 0, 0);

                // The editor sits in the same grid cell as _dtStartDate; the visibility settings
                // decide which one the user sees.
                this.LayoutRoot.Children.Add(_txtDateStart);

                _txtDueDate = new WatermarkExpressionBuilder();
                _txtDueDate.ExpressionType = "system.datetime";
                _txtDueDate.SetParentType("system.datetime", false);
                _txtDueDate.MinHeight = 24;
                _txtDueDate.Width = 252;
                _txtDueDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                _txtDueDate.LostFocus += new RoutedEventHandler(HideDateEndExpresionControlLostFocus);
                _txtDueDate.Visibility = Visibility.Collapsed;
                _txtDueDate.SetValue(Grid.RowProperty, 8);
                _txtDueDate.TabIndex = 4;
                _txtDueDate.SetValue(Grid.ColumnProperty, 1);
                _txtDueDate.Margin = new Thickness(26, 0, 0, 0);
                this.LayoutRoot.Children.Add(_txtDueDate);
                this.LayoutRoot.Children.Add(_dtStartDate);
                this.LayoutRoot.Children.Add(_dtDueDate);

                // Hides the overlay so the form can be used once initialization reaches this
                // point.
                disableRectangle.Visibility = Visibility.Collapsed;

                this.lblHeader.Text = Resource.SendTaskPage1HelperText;
                this.lblTo.Text = Resource.SendTaskPage1To;
                this.lblSubject.Text = Resource.SendTaskPage1Subject;

                lblStartDate.Text = Resource.SendTaskPage1StartDate;
                lblDueDate.Text = Resource.SendTaskPage1DueDate;


                lblStatus.Text = Resource.SendTaskPage1Status;

                this.lblPriority.Text = Resource.SendTaskPage1Priority;
                this.lblPercCompleted.Text = Resource.SendTaskPage1PercComplete;


                // Reads all saved values before filling any control. Every listed property must
                // exist, or Single throws and the controls below stay unfilled.
                string subject = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("Subject")).Element("Value").Value;
                string to = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("To")).Element("Value").Value;

                string startDate = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("StartDate")).Element("Value").Value;
                string dueDate = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("DueDate")).Element("Value").Value;

                string status = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("Status")).Element("Value").Value;
                string priority = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("Priority")).Element("Value").Value;

                string percentComplete = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("PercentComplete")).Element("Value").Value;

                // SendReport and SendReportTo are looked up the same way, so the stored event XML
                // must contain them as well.
                string sendReport = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("SendReport")).Element("Value").Value;

                string sendReportTo = _propertyList.Single(tmp => tmp.Element("Name").Value.Equals("SendReportTo")).Element("Value").Value;

                // An empty value means the field was never set. A non-empty value must be
                // well-formed XML for XElement.Parse.
                if (!string.IsNullOrEmpty(subject))
                {
                    this.txtSubject.SetValue(XElement.Parse(subject));
                }

                if (!string.IsNullOrEmpty(to))
                {
                    this.txtTo.SetValue(XElement.Parse(to));
                }
                // Sets DropEmail on the To field.
                txtTo.DropEmail = true;

                if (!string.IsNullOrEmpty(percentComplete))
                {
                    this.txtPercCompleted.SetValue(XElement.Parse(percentComplete));
                }

                // Both toggles start in picker mode and switch below only when a saved expression
                // is found.
                btnStartDateToggle.ShowExpression = false;
                btnDueDateToggle.ShowExpression = false;

                // A date is treated as an expression if it is saved simple expression XML. For
                // example, the text "<Expression Simple="True">…" switches to the editor. Any
                // other non-empty text is parsed as a fixed date.
                if (startDate.Length>0 && startDate.Contains("<Expression Simple=\"True\""))
                {
                    // Shows the editor with the saved expression in place of the picker.
                    btnStartDateToggle.ShowExpression = true;
                    _dtStartDate.Visibility = Visibility.Collapsed;
                    _txtDateStart.Visibility = Visibility.Visible;
                    _txtDateStart.SetValue(XElement.Parse(startDate));
                }
                else if (startDate.Length>0)
                {
                // Plain saved text is parsed with the current culture. Text that is not a valid
                // date throws and ends Initialize.
                _dtStartDate.SelectedDate = Convert.ToDateTime(startDate);
                }

                if (dueDate.Length>0 && dueDate.Contains("<Expression Simple=\"True\""))
                {
                    // Same choice as for the start date: a saved expression opens the editor, and
                    // plain text sets the picker.
                    btnDueDateToggle.ShowExpression = true;
                    _dtDueDate.Visibility = Visibility.Collapsed;
                    _txtDueDate.Visibility = Visibility.Visible;
                     _txtDueDate.SetValue(XElement.Parse(dueDate));
                }
                else if (dueDate.Length>0)
                {
                    _dtDueDate.SelectedDate = Convert.ToDateTime(dueDate);
                }


                // A saved status is restored. When none is saved, the first item added above,
                // NotStarted, is selected.
                if (status.Length > 0)
                {
                    this.ExpressionComboBoxStatus.SetValue(status);
                }
                else
                {
                    this.ExpressionComboBoxStatus.SelectFirst();
                }

                // With no saved priority, SelectFirst picks Low, because it was added first.
                if (priority.Length > 0)
                {
                    this.ExpressionComboBoxPriority.SetValue(priority);
                }
                else
                {
                    this.ExpressionComboBoxPriority.SelectFirst();
                }


            }
            catch (Exception ex)
            {
                //Do not show messaeg if browser window is closed.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            // Returns false, and BeginAsynchronousIsComplete below does nothing and never calls
            // its callback.
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        /// <summary>
        /// All loading in Initialize is synchronous, so the host is told right away that the page
        /// is ready.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #region IDisposable Members
        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Releases the references to the property list, the wizard container and the event
        /// document.
        /// </summary>
        public void Dispose()
        {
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

        #region IDragDrop Members
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Offers the drag to each target in a fixed order: To, Subject, start date, due date,
        /// priority, status, then percent complete. The first non-null result wins. A hit on a date
        /// pair also switches that date's toggle to expression mode.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop dragDrop = null;
            dragDrop = ControlDragOverHelper.ControlDragOver(this.txtTo, dragData, e);
            if (dragDrop != null)
            {
                return dragDrop;
            }
            dragDrop = ControlDragOverHelper.ControlDragOver(this.txtSubject, dragData, e);
            if (dragDrop != null)
            {
                return dragDrop;
            }
            // This overload receives both the picker and the editor of the start date.
            dragDrop = ControlDragOverHelper.ControlDragOver(this._dtStartDate,this._txtDateStart, dragData, e);
            if (dragDrop != null)
            {
                this.btnStartDateToggle.ShowExpression = true;
                return dragDrop;
            }
            dragDrop = ControlDragOverHelper.ControlDragOver(this._dtDueDate, this._txtDueDate, dragData, e);
            if (dragDrop != null)
            {
                this.btnDueDateToggle.ShowExpression = true;
                return dragDrop;
            }
            dragDrop = ExpressionComboBoxPriority.ControlDragOver(dragData, e);
            if (dragDrop != null)
            {
                return dragDrop;
            }
            dragDrop = ExpressionComboBoxStatus.ControlDragOver(dragData, e);
            if (dragDrop != null)
            {
                return dragDrop;
            }
            // The last target's result is returned as is, whether or not it is null.
            dragDrop = ControlDragOverHelper.ControlDragOver(this.txtPercCompleted, dragData, e);
            return dragDrop;
        }
        /// <summary>
        /// Collapses the start-date editor back to the picker only when the editor is empty and the
        /// flag is still true. An editor opened by a drag, which leaves the flag true, therefore
        /// reverts if nothing was entered, while one opened with the toggle button stays open.
        /// </summary>
        public void HideDateStartExpresionControlLostFocus(object sender, RoutedEventArgs e)
        {
            if (this._txtDateStart != null)
            {
                if (this._txtDateStart.IsEmpty() && StartDateCollapseOndragLeave)
                {
                    this.btnStartDateToggle.ShowExpression = false;
                    this._txtDateStart.Visibility = Visibility.Collapsed;
                    this._dtStartDate.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Same rule for the due date, controlled by DueDateCollapseOndragLeave.
        /// </summary>
        public void HideDateEndExpresionControlLostFocus(object sender, RoutedEventArgs e)
        {
            if (this._txtDueDate != null)
            {
                if (this._txtDueDate.IsEmpty() && DueDateCollapseOndragLeave)
                {
                    this.btnDueDateToggle.ShowExpression = false;
                    this._txtDueDate.Visibility = Visibility.Collapsed;
                    this._dtDueDate.Visibility = Visibility.Visible;
                }
            }
        }
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        #endregion


        public bool loaded = false;
        /// <summary>
        /// Stops the loader animation once the control has loaded, if loaded is already true.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                this.loader.StopAnimation();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

            // Depends on SetWizardContainer having run; otherwise _wizContainer is null.
            if (e.Key == Key.Enter)
            { this._wizContainer.InvokeNext(); }
        }

        /// <summary>
        /// Flips which start-date control is visible. Opening the editor clears the flag so an
        /// empty editor stays open on lost focus, and returning to the picker sets the flag again.
        /// </summary>
        private void btnStartDateToggle_Click(object sender, RoutedEventArgs e)
        {
            if (this._dtStartDate.Visibility == Visibility.Collapsed)
            {
                this.StartDateCollapseOndragLeave = true;
                this._txtDateStart.Visibility = Visibility.Collapsed;
                this._dtStartDate.Visibility = Visibility.Visible;
            }
            else
            {
                this.StartDateCollapseOndragLeave = false;
                this._txtDateStart.Visibility = Visibility.Visible;
                this._dtStartDate.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Same switch for the due date, using DueDateCollapseOndragLeave.
        /// </summary>
        private void btnDueDateToggle_Click(object sender, RoutedEventArgs e)
        {
            if (this._dtDueDate.Visibility == Visibility.Collapsed)
            {
                this.DueDateCollapseOndragLeave = true;
                this._txtDueDate.Visibility = Visibility.Collapsed;
                this._dtDueDate.Visibility = Visibility.Visible;
            }
            else
            {
                this.DueDateCollapseOndragLeave = false;
                this._txtDueDate.Visibility = Visibility.Visible;
                this._dtDueDate.Visibility = Visibility.Collapsed;
            }
        }
    }
}
