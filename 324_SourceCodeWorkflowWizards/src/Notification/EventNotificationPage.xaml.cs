/*
 * Edits an event's notification settings: whether a notification is sent, whether it uses a custom
 * subject and body, and whether that body is HTML or plain text. Settings flow from
 * Event.EventItem into the controls in SetControlsFromDataObject on Loaded and on activation, and
 * back in SetDataObjectFromControls on deactivation and finish. Checkbox and radio handlers enable
 * or disable controls through ToggleCustomControls and SetBodyFormatting, which read
 * _hasTemplateLoaded and use _toolBar, so InitializeK2Resources must have built the toolbar first.
 * An empty body is filled from a template file that GetMessageTemplate splits into literal text
 * and workflow-context parts. A full-screen editor works on a clone of the body and copies it back
 * on OK unless Cancel was clicked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.EventBus.ClientAPI;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.Common.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Mail;
using SourceCode.Workflow.Wizards.Mail.Resources;
using SourceCode.Workflow.Wizards.Notification.Resources;
using MessageBox=System.Windows.MessageBox;

namespace SourceCode.Workflow.Wizards.Notification
{
    /// <summary>
    /// Interaction logic for EventNotificationPage.xaml
    /// </summary>
    public partial class EventNotificationPage : WizardPage
    {
        // Fields
        private FormattingToolbar _toolBar = null;
        /// <summary>
        /// Base name handed to ResManager in InitializeResources to load this page's localized
        /// strings.
        /// </summary>
        private const string LocalizationResourcesBaseName = "SourceCode.Workflow.Wizards.Notification.Resources.Resource";
        /// <summary>
        /// Set to true each time the full-screen editor opens and to false by its Cancel handler;
        /// the OK/Finish handler copies the edited body back only while it is true.
        /// </summary>
        private bool _bWindowContinue;
        /// <summary>
        /// A new full-screen editor is created on every click of the full-screen image; the last
        /// one created is disposed with the page.
        /// </summary>
        private MessageBodyExpanded _messageBodyExpanded;
        private bool _bIsDiry;
        /// <summary>
        /// True when the body holds a loaded HTML template file rather than text edited here. It
        /// decides which toolbar controls are enabled and is saved as
        /// NotificationMessage.IsHTMLTemplate.
        /// </summary>
        private bool _hasTemplateLoaded;
        /// <summary>
        /// Cached result of IsSmartActionsEnabled; the companion flag below records that the lookup
        /// has already run.
        /// </summary>
        private bool _isSmartActionsEnabled;
        private bool _isSmartActionsEnabledSet;

        public EventNotificationPage(Authoring.Event dataObject)
            : base(dataObject)
        {
            // Handlers are attached after InitializeComponent because the named controls exist
            // only once it has run.
            InitializeComponent();
            this.PageHelpIndex = "41001";
            this.chkNotification.Checked += new RoutedEventHandler(chkNotification_Checked);
            this.chkNotification.Unchecked += new RoutedEventHandler(chkNotification_Unchecked);
            this.chkCustomNotification.Checked += new RoutedEventHandler(chkCustomNotification_Checked);
            this.chkCustomNotification.Unchecked += new RoutedEventHandler(chkCustomNotification_Unchecked);
            this.radEventNotificationPage_Html.Click += new RoutedEventHandler(radEventNotificationPage_Html_Click);
            this.radEventNotificationPage_PlainText.Click += new RoutedEventHandler(radEventNotificationPage_PlainText_Click);
            this.k2txtBody.TextChanged += new System.Windows.Controls.TextChangedEventHandler(k2txtBody_TextChanged);
            // The body box gets a one-item name list taken from the notification resources.
            this.k2txtBody.ItemFilterByName = new List<string>
				{
					Notification.Resources.Resource.UpdateDataField
				};

        }

        public EventNotificationPage(Authoring.Event dataObject, string wizardHeader)
            : this(dataObject)
        {
            this.chkNotification.Checked += new RoutedEventHandler(chkNotification_Checked);
            this.chkNotification.Unchecked += new RoutedEventHandler(chkNotification_Unchecked);
            this.radEventNotificationPage_Html.Click += new RoutedEventHandler(radEventNotificationPage_Html_Click);
            this.radEventNotificationPage_PlainText.Click += new RoutedEventHandler(radEventNotificationPage_PlainText_Click);
            this.k2txtBody.TextChanged += new System.Windows.Controls.TextChangedEventHandler(k2txtBody_TextChanged);
        }

        // Properties
        private Authoring.Event Event
        {
            // Null when DataObject is not an Authoring.Event; every Event.EventItem access on this
            // page depends on that cast succeeding.
            get { return DataObject as Authoring.Event; }
        }

        public bool IsSmartActionsEnabled
        {
            get
            {
                // The lookup runs at most once per page. The flag is set before connecting, so if
                // the connection throws, later calls return false without retrying.
                if (!_isSmartActionsEnabledSet)
                {
                    _isSmartActionsEnabledSet = true;
                    var client = new SourceCode.EventBus.ClientAPI.Client();
                    client.CreateConnection();
                    // The connection is disposed as soon as the listener query returns, so it
                    // stays open only for this one call.
                    using (var connection = client.Connection)
                    {
                        connection.Open(DesignHelper.GetSmartObjectServerConnectionString());
                        _isSmartActionsEnabled = client.IsMessageBusListenersEnabled();
                    }
                }
                return _isSmartActionsEnabled;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Sets the OK/Finish button state on this page, when the framework loads this page.
            Enabled = true;
            // Applies the localized resource strings to the page and loads the full-screen icon
            // from the Mail wizard's resources.
            InitializeResources(this);
        }

        /// <summary>
        /// Rebuilds the toolbar and reloads the controls from the event each time the page becomes
        /// active. Any error is shown to the user and returned as false instead of being thrown.
        /// </summary>
        protected override bool OnActivate()
        {
            try
            {
                InitializeK2Resources();
                SetControlsFromDataObject();
                return true;
            }
            catch (Exception ex)
            {
                Associations.Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override bool OnDeactivate()
        {
            // Activation reloads the controls from the data object, so leaving the page saves them.
            SetDataObjectFromControls();
            return true;
        }
        
        /// <summary>
        /// Saves to the event only after ValidatePage passes. An exception is shown in a message
        /// box and returns false, so the wizard does not finish.
        /// </summary>
        protected override bool OnFinish()
        {
            try
            {
                var bResult = ValidatePage();
                if (bResult) SetDataObjectFromControls();
                return bResult;
            }
            catch (Exception ex)
            {
                Associations.Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the same validation as OnFinish but does not write anything to the event.
        /// </summary>
        protected override bool OnValidate()
        {
            try
            {
                var bResult = ValidatePage();

                return bResult;
            }
            catch (Exception ex)
            {
                Associations.Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Managed children are disposed only on an explicit dispose, but both fields are
            // cleared on either path before the base class cleans up.
            if (disposing)
            {
                if (this._toolBar != null)
                    this._toolBar.Dispose();
                if (this._messageBodyExpanded != null)
                    this._messageBodyExpanded.Dispose();
                if (this.k2txtBody != null)
                    this.k2txtBody.PreparingFieldPart -= k2txtBody_PreparingFieldPart;
            }
            if (this._toolBar != null)
                this._toolBar = null;
            if (this._messageBodyExpanded != null)
                this._messageBodyExpanded = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Repeats the activation work when the page first loads, then puts keyboard focus on the
        /// notification checkbox. Errors are only shown here because this handler cannot return a
        /// failure.
        /// </summary>
        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeK2Resources();
                SetControlsFromDataObject();
                chkNotification.Focus();
            }
            catch (Exception ex)
            {
                Associations.Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        //Data event handlers
        private void chkNotification_Checked(object sender, RoutedEventArgs e)
        {
            // Turning notifications on only makes the custom option available; it leaves the
            // custom option unchecked.
            this.chkCustomNotification.IsEnabled = true;
        }

        private void chkNotification_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the custom checkbox first raises its Unchecked handler. The explicit toggle
            // then disables and empties the subject and body, and the custom option is left
            // disabled while notifications are off.
            this.chkCustomNotification.IsChecked = false;
            this.ToggleCustomControls(false);
            this.chkCustomNotification.IsEnabled = false;
        }

        private void chkCustomNotification_Checked(object sender, RoutedEventArgs e)
        {
            // Starting a custom notification clears the template flag, so the body opens as
            // editable text and not as a loaded file.
            _hasTemplateLoaded = false;

            // Controls are enabled before the defaults are filled in so the subject and body boxes
            // accept the new values.
            ToggleCustomControls(true);
            //Initialize Subject and body if they are not set
            if (this.k2txtSubject.K2Field.Parts.Count == 0)
            {
                // The default subject is the event name plus " Notification"; for an event named
                // "Approve" this gives "Approve Notification".
                var field = new K2Field(Event.EventItem);
                field.Parts.Add(new ValueTypePart(Event.Name + " Notification"));
                this.k2txtSubject.K2Field = field;
            }

            if (this.k2txtBody.K2Field.Parts.Count == 0)
            {
                // An empty body is filled from the template for the selected format. HTML goes
                // into the HTML property and plain text into K2Field.
                if (this.radEventNotificationPage_Html.IsChecked.Value)
                {
                    this.k2txtBody.HTML = this.GetMessageTemplate("HTML");
                }
                else
                {
                    this.k2txtBody.K2Field = this.GetMessageTemplate("TEXT");
                }
            }
        }

        private void chkCustomNotification_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleCustomControls(false);
        }

        private void radEventNotificationPage_PlainText_Click(object sender, RoutedEventArgs e)
        {
            // The "== true" test treats an indeterminate radio button as not selected.
            if (this.radEventNotificationPage_PlainText.IsChecked == true)
            {
                // Switching to plain text removes HTML formatting from the body first, then turns
                // off the toolbar's formatting controls and the box's own formatting.
                this.k2txtBody.ClearHTMLFormatting();
                if (this._toolBar != null)
                {
                    this.SetBodyFormatting(false);
                }
                this.k2txtBody.EnableFormatting = false;

                if (this.k2txtBody.K2Field.Parts.Count == 0)
                {
                    // When the body is empty, the HTML representation is emptied too before the
                    // plain-text template is loaded.
                    this.k2txtBody.HTML.Parts.Clear();
                    this.k2txtBody.K2Field = this.GetMessageTemplate("TEXT");
                }
            }
        }

        private void radEventNotificationPage_Html_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value requires the radio button to be checked or unchecked, never
            // indeterminate.
            if (this.radEventNotificationPage_Html.IsChecked.Value)
            {
                if (this._toolBar != null)
                {
                    // The HTML format turns formatting back on unless a template file is loaded
                    // (see SetBodyFormatting). An empty body then gets the HTML template.
                    this.SetBodyFormatting(true);
                }
                this.k2txtBody.EnableFormatting = true;

                if (this.k2txtBody.K2Field.Parts.Count == 0)
                {
                    this.k2txtBody.HTML.Parts.Clear();
                    this.k2txtBody.HTML = this.GetMessageTemplate("HTML");
                }
            }
        }

        private void imgFullScreen_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgFullScreen.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void imgFullScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each click builds a new 750 by 550 editor page and shows it as the only page of a
            // modal wizard window of the same size.
            this._messageBodyExpanded = new MessageBodyExpanded(DataObject);
            this._messageBodyExpanded.Width = 750;
            this._messageBodyExpanded.Height = 550;
            this._messageBodyExpanded.HasTemplateLoaded = _hasTemplateLoaded;

            var modalWindow = Wizard.Host.ShowModalWindow(new IWizardPage[] { this._messageBodyExpanded }, new System.Drawing.Size(Convert.ToInt32(this._messageBodyExpanded.Width), Convert.ToInt32(this._messageBodyExpanded.Height)), false);
            // The editor's text box gets the modal window's WPF window as its parent window.
            this._messageBodyExpanded.K2TxTBody.ParentWindow = (Window)modalWindow.AvalonWindowObject;

            if (this.radEventNotificationPage_Html.IsChecked.Value)
            {
                // The editor receives a clone of the body in its current format, so edits there
                // leave this page untouched until OK is clicked.
                this._messageBodyExpanded.K2Field = this.k2txtBody.HTML.Clone<K2Field>();
            }
            else
            {
                this._messageBodyExpanded.K2Field = this.k2txtBody.K2Field.Clone<K2Field>();
            }

            this._messageBodyExpanded.IsHTML = this.radEventNotificationPage_Html.IsChecked.Value;
            modalWindow.SetTitle(Mail.Resources.Resource.labelWizard_Heading);
            // Finish and OK both go to the same handler, which copies the edited body back.
            modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalWindow_OKClicked);
            modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalWindow_OKClicked);
            modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalWindow_CancelClicked);

            // Reset before showing, so a Cancel in an earlier session does not block this one.
            _bWindowContinue = true;
            modalWindow.Show();
        }

        private void modalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _bWindowContinue = false;
        }

        private void modalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (_bWindowContinue)
            {
                var field = new K2Field(Event.EventItem);
                field = this._messageBodyExpanded.K2Field.Clone<K2Field>();
                // The clone of the editor's field is written to HTML or K2Field, whichever matches
                // the currently selected format.
                if (this.radEventNotificationPage_Html.IsChecked.Value == true)
                {
                    this.k2txtBody.HTML = field;
                }
                else
                {
                    this.k2txtBody.K2Field = field;
                }
            }
        }

        void k2txtBody_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this._bIsDiry = true;
        }

        private void SelectHtmlTemplateClick(object sender, RoutedEventArgs e)
        {
            // Prompt the user to select a template.
            var fileDialog = new Microsoft.Win32.OpenFileDialog();
            // Only .htm and .html files can be chosen, one at a time; if the dialog is cancelled,
            // nothing changes.
            fileDialog.Filter = "HTML Files|*.htm;*.html";
            fileDialog.Multiselect = false;

            if ((bool)fileDialog.ShowDialog())
            {
                using (TextReader reader = new StreamReader(fileDialog.OpenFile()))
                {
                    // The whole file becomes one literal value part that replaces the body, so
                    // placeholders in it are not turned into workflow-context parts.
                    this.k2txtBody.K2Field = new K2Field(new ValueTypePart(reader.ReadToEnd()));
                }
                this._hasTemplateLoaded = true;

                // With the template flag now set, this toggle disables the formatting controls and
                // enables the template controls.
                ToggleCustomControls(true);
            }
        }

        private void ClearHtmlTemplateClick(object sender, RoutedEventArgs e)
        {
            // Replaces the body with an empty literal part, makes it editable and clears the
            // template flag. The following toggle switches the formatting controls back on.
            this.k2txtBody.K2Field = new K2Field(new ValueTypePart());
            this.k2txtBody.IsReadOnly = false;
            this._hasTemplateLoaded = false;

            ToggleCustomControls(true);
        }

        private void PreviewHtmlClick(object sender, RoutedEventArgs e)
        {
            // The preview is built from K2Field, the plain field representation of the body, and
            // is shown as a modal dialog.
            var messageBody = new PreviewMessage(this.k2txtBody.K2Field);
            messageBody.ShowDialog();
        }

        private void k2txtBody_PreparingFieldPart(object sender, K2FieldPartEventArgs e)
        {
            // Swaps each part being prepared for the result of PrepareFieldPart, which may wrap
            // it.
            e.FieldPart = PrepareFieldPart(e.FieldPart);
        }

        // Functions
        private void InitializeResources(WizardPage page)
        {
            // The resource manager is disposed once the page's strings and the full-screen image
            // have been set.
            using (ResManager manager = new ResManager(LocalizationResourcesBaseName))
            {
                manager.InitializeResources(page);
                this.imgFullScreen.Source = CommonMethods.CreateBitmapFromSource(Mail.Resources.Resource.FullScreenImage, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// This runs on both Loaded and OnActivate. Each call replaces the toolbar in grdToolBar
        /// with a new one, and _toolBar always refers to the latest one.
        /// </summary>
        private void InitializeK2Resources()
        {
            // Each text box is linked to the button beside it that opens its context browser.
            this.k2txtBody.ContextBrowserButton = this.cmdK2txtBody;
            this.k2txtBody.VerticalContentAlignment = VerticalAlignment.Top;
            this.k2txtBody.CollapseRequiredVisualSpace = true;
            this.k2txtBody.AcceptsReturn = true;

            this.k2txtSubject.ContextBrowserButton = this.cmdK2txtSubject;

            // The old toolbar is removed from the grid and disposed before its replacement is
            // added, so the grid never holds two toolbars.
            if (this._toolBar != null)
            {
                this.grdToolBar.Children.Remove(this._toolBar);
                this._toolBar.Dispose();
            }
            this._toolBar = new FormattingToolbar(this.k2txtBody);
            this._toolBar.SelectHtmlTemplateClick += new EventHandler<RoutedEventArgs>(this.SelectHtmlTemplateClick);
            this._toolBar.ClearHtmlTemplateClick += new EventHandler<RoutedEventArgs>(this.ClearHtmlTemplateClick);
            this._toolBar.PreviewHtmlClick += new EventHandler<RoutedEventArgs>(this.PreviewHtmlClick);
            this._toolBar.Margin = new Thickness(0, 0, 0, -1);
            this._toolBar.SelectionControlsHeight = 20;

            this.grdToolBar.Children.Add(this._toolBar);
            // The toolbar and body formatting start on only when the HTML radio is checked; an
            // indeterminate radio counts as plain text.
            if (this.radEventNotificationPage_Html.IsChecked == true)
            {
                this._toolBar.IsEnabled = true;
                this.k2txtBody.EnableFormatting = true;
            }
            else
            {
                this._toolBar.IsEnabled = false;
                this.k2txtBody.EnableFormatting = false;
            }

            // Both boxes use the event's notification message as their plugin context.
            this.k2txtBody.PluginContext = Event.EventItem.NotificationMessage;
            this.k2txtSubject.PluginContext = Event.EventItem.NotificationMessage;
        }

        // Initialize form according to data object
        private void SetControlsFromDataObject()
        {
            // Setting the checkboxes below raises their handlers. The custom Checked handler
            // clears _hasTemplateLoaded and may fill in a default subject and body, so the flag is
            // read again and the saved subject and body are assigned afterward.
            _hasTemplateLoaded = Event.EventItem.NotificationMessage.IsHTMLTemplate;
            this.chkNotification.IsChecked = Event.EventItem.Notification;
            // Checked against the custom checkbox's current state, before it is reloaded from the
            // event. When unchecked, the subject, body, format radios and toolbar start disabled.
            if (this.chkCustomNotification.IsChecked == false)
            {
                this.k2txtBody.IsEnabled = false;
                this.k2txtSubject.IsEnabled = false;
                this.radEventNotificationPage_Html.IsEnabled = false;
                this.radEventNotificationPage_PlainText.IsEnabled = false;
                this.grdToolBar.IsEnabled = false;
            }

            this.chkCustomNotification.IsChecked = Event.EventItem.UseCustomNotification;
            _hasTemplateLoaded = Event.EventItem.NotificationMessage.IsHTMLTemplate;
            // Exactly one format radio is set from HTMLEmail; false means plain text.
            if (Event.EventItem.NotificationMessage.HTMLEmail == true)
                this.radEventNotificationPage_Html.IsChecked = true;
            else
                this.radEventNotificationPage_PlainText.IsChecked = true;

            this.k2txtSubject.K2Field = Event.EventItem.NotificationMessage.Subject;

            // Only HTML bodies that were not loaded from a template go through the HTML property.
            // Template files and plain text go into K2Field; for example, HTMLEmail true with
            // IsHTMLTemplate true loads the raw file text into K2Field.
            if (Event.EventItem.NotificationMessage.HTMLEmail == true &&
                Event.EventItem.NotificationMessage.IsHTMLTemplate == false)
            {
                k2txtBody.HTML = Event.EventItem.NotificationMessage.Body;
                // The toolbar is refreshed after an HTML body is loaded.
                if (_toolBar != null) _toolBar.Refresh();
            }
            else k2txtBody.K2Field = Event.EventItem.NotificationMessage.Body;

            // Template controls are enabled only when the saved body came from a template file.
            if (_toolBar != null)
                _toolBar.SetHtmlTemplateControlsState(_hasTemplateLoaded);
        }

        private void SetDataObjectFromControls()
        {
            // Each .Value here requires the control to be checked or unchecked, not indeterminate.
            Event.EventItem.Notification = this.chkNotification.IsChecked.Value;
            Event.EventItem.UseCustomNotification = this.chkCustomNotification.IsChecked.Value;
            Event.EventItem.NotificationMessage.HTMLEmail = this.radEventNotificationPage_Html.IsChecked.Value;
            Event.EventItem.NotificationMessage.Subject = this.k2txtSubject.K2Field;
            Event.EventItem.NotificationMessage.IsHTMLTemplate = _hasTemplateLoaded;

            // Decorator parts are given the selected format before the body is stored, so bulleted
            // lists are saved as HTML or plain text to match.
            SetDecoratorPartsFormatting();

            // Uses the same rule as loading: HTML without a template is saved from the HTML
            // property, and everything else from K2Field.
            if (Event.EventItem.NotificationMessage.HTMLEmail == true &&
                Event.EventItem.NotificationMessage.IsHTMLTemplate == false)
                Event.EventItem.NotificationMessage.Body = this.k2txtBody.HTML;
            else Event.EventItem.NotificationMessage.Body = this.k2txtBody.K2Field;
        }

        private void ToggleCustomControls(bool state)
        {
            // The custom checkbox is disabled only when the controls are being turned off while
            // notifications are also off. In every other case it stays enabled.
            if (state == false && this.chkNotification.IsChecked.Value == false)
            {
                this.chkCustomNotification.IsEnabled = false;
            }
            else
            {
                this.chkCustomNotification.IsEnabled = true;
            }
            this.labelEventNotificationPage_Subject.IsEnabled = state;
            this.k2txtSubject.IsEnabled = state;
            this.k2txtSubject.IsReadOnly = !state;
            this.cmdK2txtSubject.IsEnabled = state;
            this.labelEventNotificationPage_MessageFormat.IsEnabled = state;
            this.radEventNotificationPage_PlainText.IsEnabled = state;
            this.radEventNotificationPage_Html.IsEnabled = state;
            this.imgFullScreen.IsEnabled = state;
            this.k2txtBody.IsEnabled = state;
            this.k2txtBody.IsReadOnly = !state;
            this.cmdK2txtBody.IsEnabled = state;

            // Turning the custom controls off replaces the subject and body with new empty fields
            // bound to the event item, so any custom text is discarded.
            if (state == false)
            {
                this.k2txtSubject.K2Field = new K2Field(Event.EventItem);
                this.k2txtBody.K2Field = new K2Field(Event.EventItem);
            }

            this.grdToolBar.IsEnabled = state;
            // Dereferences _toolBar without a null check, so InitializeK2Resources must have run
            // before any caller reaches this line.
            this._toolBar.IsEnabled = state;
            this.SetBodyFormatting(state);
        }

        private void SetBodyFormatting(bool state)
        {
            // The three cases are: state false turns everything off; state true with no template
            // turns formatting on and template controls off; state true with a template turns
            // formatting off and template controls on.
            this._toolBar.IsEnabled = state;
            this._toolBar.SetFormattingControlsState(state && !this._hasTemplateLoaded);
            this._toolBar.SetHtmlTemplateControlsState(state && this._hasTemplateLoaded);
            this.k2txtBody.EnableFormatting = state && !this._hasTemplateLoaded;
        }

        private bool ValidatePage()
        {
            return true;
        }

        // Save function of EventNotificationPage
        private bool Save()
        {
            return true;
        }

        // Get the message template for HTML and TEXT
        private K2Field GetMessageTemplate(string type)
        {
            // Starts from an empty field bound to the event item; that empty field is returned
            // when the template text is empty.
            var field = new K2Field(Event.EventItem);

            string messageTemplate = string.Empty;
            StreamReader streamReader = null;
            // The install directory is read from the local machine registry. The file name depends
            // on the type and on whether smart actions are enabled, giving four possible template
            // files.
            using (Microsoft.Win32.RegistryKey key =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\SourceCode\\BELBERA\\BELBERA STUDIO"))
            {
                try
                {
                    // Type is compared case-insensitively. Any value other than TEXT or HTML
                    // leaves the template empty and returns the empty field.
                    switch (type.ToUpper())
                    {
                        case "TEXT":
                            if (IsSmartActionsEnabled)
                            {
                                streamReader =
                                    File.OpenText(key.GetValue("INSTALLDIR") +
                                                  "/Bin/SourceCode.Workflow.Wizards.Notification_TEXT_Template_SmartActions_Enabled");
                            }
                            else
                            {
                                streamReader =
                                    File.OpenText(key.GetValue("INSTALLDIR") +
                                                  "/Bin/SourceCode.Workflow.Wizards.Notification_TEXT_Template");
                            }
                            messageTemplate = streamReader.ReadToEnd();
                            break;
                        case "HTML":
                            if (IsSmartActionsEnabled)
                            {
                                streamReader =
                                    File.OpenText(key.GetValue("INSTALLDIR") +
                                                  "/Bin/SourceCode.Workflow.Wizards.Notification_HTML_Template_SmartActions_Enabled");
                            }
                            else
                            {
                                streamReader =
                                    File.OpenText(key.GetValue("INSTALLDIR") + "/Bin/SourceCode.Workflow.Wizards.Notification_HTML_Template");
                            }
                            messageTemplate = streamReader.ReadToEnd();
                            break;
                    }
                }
                finally
                {
                    // The reader is closed whether or not the read succeeded.
                    if (streamReader != null)
                    {
                        streamReader.Close();
                        streamReader.Dispose();
                    }
                    streamReader = null;
                }
            }


            if (!string.IsNullOrEmpty(messageTemplate))
            {
                // These five placeholders are the only markers turned into workflow-context parts;
                // all other template text stays literal.
                string[] array =
                        {
                            "[PARTICIPANTNAME]",
                            "[TASKITEMURL]",
                            "[CONFIGUREDACTIONS]",
                            "[STANDARDACTIONS]",
                            "[WORKLISTITEM_SERIALNUMBER]"
                        };

                // Sort the wf context parts based on the sequence in the message template.
                // The five placeholders are ordered by where they first appear in the template, so
                // that the split below walks the template from left to right. A placeholder that is
                // absent has IndexOf -1 and comes first; the split skips it. For example, if
                // "[STANDARDACTIONS]" is at 40 and "[CONFIGUREDACTIONS]" is at 90, STANDARDACTIONS
                // comes before CONFIGUREDACTIONS.
                List<string> sortedList = new List<string>(array);
                sortedList.Sort((a, b) => messageTemplate.IndexOf(a).CompareTo(messageTemplate.IndexOf(b)));

                // Maps each placeholder to the part that replaces it. The participant name is
                // wrapped in a K2Field whose displayed text is "{Recipient DisplayName}", as
                // PrepareFieldPart does for the same property.
                Dictionary<string, K2FieldPart> wfContextParts = new Dictionary<string, K2FieldPart>();
                wfContextParts.Add("[PARTICIPANTNAME]",
                new K2Field(
                    new WorkflowContextFieldPart(WorkflowContextProperty.ActivityInstanceDestUserDisplayName))
                { FormattingOptions = "<font:Verdana><size:10>", VirtualizingFieldPart = new ValueTypePart("{Recipient DisplayName}") });

                wfContextParts.Add("[TASKITEMURL]",
                    new WorkflowContextFieldPart(WorkflowContextProperty.WorklistItemUrl)
                    { FormattingOptions = "<font:Verdana><size:10>" });

                // Bulleted action lists are rendered in the same format as the template being
                // built.
                DecoratorPartFormatOptions option = type.ToUpper() == "HTML" ? DecoratorPartFormatOptions.Html : DecoratorPartFormatOptions.PlainText;
                using (WorkflowContextFieldPart wFCFP = new WorkflowContextFieldPart(WorkflowContextProperty.WorklistConfiguredActions))
                {
                    wFCFP.FormattingOptions = "<font:Verdana><size:10>";
                    // Configured actions appear as a bulleted list, each item starting with "• ".
                    wfContextParts.Add("[CONFIGUREDACTIONS]", new DecoratorPart(wFCFP)
                    {
                        DecoratorPartOption = DecoratorPartOptions.BulletedList,
                        DecoratorPartFormatOption = option,
                        DecoratorBullet = "• "
                    });
                }
                using (WorkflowContextFieldPart wFCFP = new WorkflowContextFieldPart(WorkflowContextProperty.WorklistStandardActions))
                {
                    wFCFP.FormattingOptions = "<font:Verdana><size:10>";
                    // Standard actions use the same bulleted-list settings as configured actions.
                    wfContextParts.Add("[STANDARDACTIONS]", new DecoratorPart(wFCFP)
                    {
                        DecoratorPartOption = DecoratorPartOptions.BulletedList,
                        DecoratorPartFormatOption = option,
                        DecoratorBullet = "• "
                    });
                }

                wfContextParts.Add("[WORKLISTITEM_SERIALNUMBER]",
                   new WorkflowContextFieldPart(WorkflowContextProperty.WorklistItemSerialNumber)
                   { FormattingOptions = "<font:Verdana><size:10>" });

                // startIndex marks the end of the last placeholder consumed. For "Hi
                // [PARTICIPANTNAME], open [TASKITEMURL]." the name is found at 3 and the URL at
                // 27, giving the parts "Hi ", name, ", open ", URL and ".".
                int startIndex = 0;
                int index = 0;
                int count = 0;
                foreach (string s in sortedList)
                {
                    // IndexOf finds only the first occurrence, so a placeholder repeated in the
                    // template stays literal text after its first use.
                    index = messageTemplate.IndexOf(s);
                    if (index > -1)
                    {
                        // The literal text before a placeholder is added even when it is empty,
                        // which happens when two placeholders are adjacent.
                        field.Parts.Add(messageTemplate.Substring(startIndex, index - startIndex));
                        field.Parts.Add(wfContextParts[s]);
                        startIndex = index + s.Length;
                    }
                    count++;
                    // After the last placeholder, the remaining tail is appended. If no
                    // placeholder occurs, startIndex is still 0 and the whole template becomes a
                    // single literal part.
                    if (count == sortedList.Count && index < messageTemplate.Length)
                    {
                        field.Parts.Add(messageTemplate.Substring(startIndex, messageTemplate.Length - startIndex));
                    }
                }

                // For HTML, the parts are loaded into a temporary Verdana 10 text box, and its
                // HTML representation becomes the result.
                if (type.ToUpper() == "HTML")
                {
                    using (K2TextBox k2tbNew = new K2TextBox())
                    {
                        k2tbNew.FontFamily = new System.Windows.Media.FontFamily("Verdana");
                        k2tbNew.FontSize = double.Parse("10");
                        k2tbNew.K2Field = field;
                        field.Parts.Clear();
                        field = k2tbNew.HTML;
                    }
                }
            }

            return field;
        }

        private void SetDecoratorPartsFormatting()
        {
            // Every decorator part is given the format of the selected radio, in both the plain
            // field parts and the HTML parts of the body.
            foreach (K2FieldPart part in k2txtBody.FieldParts)
            {
                if (part is DecoratorPart)
                {
                    if (this.radEventNotificationPage_Html.IsChecked.HasValue && radEventNotificationPage_Html.IsChecked.Value)
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.Html;
                    else
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.PlainText;
                }
            }
            foreach (K2FieldPart part in k2txtBody.HTML.Parts)
            {
                if (part is DecoratorPart)
                {
                    if (this.radEventNotificationPage_Html.IsChecked.HasValue && radEventNotificationPage_Html.IsChecked.Value)
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.Html;
                    else
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.PlainText;
                }
            }
        }

        // Special function for Custom Notification feature in workflow events wizard
        internal static K2FieldPart PrepareFieldPart(K2FieldPart fieldPart)
        {
            // Only workflow-context parts for the eight recipient properties below are changed.
            // Each is wrapped in a K2Field that displays a placeholder; for example, the recipient
            // email shows as "{Recipient Email}". Any other part is returned unchanged.
            var part = fieldPart as WorkflowContextFieldPart;
            if (part == null) return fieldPart;
            switch (part.WorkflowContextProperty)
            {
                case WorkflowContextProperty.ActivityInstanceDestUserEmail:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient Email}") };
                    break;
                case WorkflowContextProperty.ActivityInstanceDestUserFQN:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient Fqn}") };
                    break;
                case WorkflowContextProperty.ActivityInstanceDestUserLabel:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient Label}") };
                    break;
                case WorkflowContextProperty.ActivityInstanceDestUserManagedUsers:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient ManagedUsers}") };
                    break;
                case WorkflowContextProperty.ActivityInstanceDestUserManager:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient Manager}") };
                    break;
                case WorkflowContextProperty.ActivityInstanceDestUserName:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient Name}") };
                    break;
                case WorkflowContextProperty.ActivityInstanceDestUserDisplayName:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient DisplayName}") };
                    break;
                case WorkflowContextProperty.ActivityInstanceDestUserDescription:
                    fieldPart = new K2Field(fieldPart) { VirtualizingFieldPart = new ValueTypePart("{Recipient Description}") };
                    break;
            }
            return fieldPart;
        }
    }
}
