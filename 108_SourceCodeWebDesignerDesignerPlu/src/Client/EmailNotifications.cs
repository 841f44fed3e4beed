/*
 * A designer plugin that edits a client notification email: a custom-message switch, subject,
 * body, optional Cc, Bcc and attachments, and an HTML or plain-text format. Initialize loads the
 * saved XML into the editors and also keeps the raw XML of each section. GetResultXml builds the
 * result from the live editors once OnActivate has run, and from those saved strings before that.
 * CheckUIStatus enables or disables every field from the custom-message checkbox and the format
 * choice. Expanding the twisty reveals Cc, Bcc and attachments and moves the format controls down.
 * CanFinish checks the Cc and Bcc addresses through validateEmails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.DesignerPlugin.General.Services;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
    public partial class EmailNotifications : UserControl, IPlugin
    {

        #region Properties

        public int HelpId
        {
            get
            {
                return 10211;
            }
        }

        /// <summary>
        /// Fixed context browser type this plugin asks the host for; RequiresContextBrowser below
        /// is always true.
        /// </summary>
        public string ContextBrowserType
        {
            get
            {
                return @"ClientNotification";
            }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        #endregion

        //backup
        private Thickness formatLbl;
        /// <summary>
        /// Together with formatLbl, these hold the designed margins and border height captured in
        /// the constructor; the twisty handler offsets from them when expanding and puts them back
        /// when collapsing.
        /// </summary>
        private Thickness formatBtn1;
        private Thickness formatBtn2;
        private Thickness richText;
        private double topBorder;
        private bool isTwistyClicked;

        /// <summary>
        /// Starts with all editing fields disabled until Initialize calls CheckUIStatus, and with
        /// Cc, Bcc and attachments hidden until the twisty is expanded.
        /// </summary>
        public EmailNotifications()
        {
            InitializeComponent();
            this.richTextBox.IsEnabled = false;
            this.MessageSubject.IsEnabled = false;
            this.CustomMessage.IsEnabled = false;
            this.txtCc.IsEnabled = false;
            this.txtBcc.IsEnabled = false;
            this.MessageAttachment.IsEnabled = false;
            this.Twisty.IsEnabled = false;

            txtBcc.TrimSpaces();
            txtCc.TrimSpaces();

            // The layout must be captured here, before any expansion, because the expand branch
            // computes its offsets from these saved values rather than from the current ones.
            formatLbl = lblMessageFormat.Margin;
            formatBtn1 = Html.Margin;
            formatBtn2 = Text.Margin;
            richText = richTextBox.Margin;
            topBorder = TopBorder.Height;

            //xml hide cc and bcc
            lblCC.Visibility = System.Windows.Visibility.Collapsed;
            lblBcc.Visibility = System.Windows.Visibility.Collapsed;
            lblAttachments.Visibility = System.Windows.Visibility.Collapsed;
            MessageAttachment.Visibility = System.Windows.Visibility.Collapsed;
            txtBcc.Visibility = System.Windows.Visibility.Collapsed;
            txtCc.Visibility = System.Windows.Visibility.Collapsed;

            MessageSubject.EnableSimpleExpressions(false);
            MessageAttachment.EnableSimpleExpressions(false);
            txtBcc.EnableSimpleExpressions(false);
            txtCc.EnableSimpleExpressions(false);

            this.MessageAttachment.DisableUserType();

            // Body, twisty and attachment events are wired once here; Dispose detaches the drop
            // handlers and the twisty handler.
            this.richTextBox.MaximizeClicked += new EventHandler(richTextBox_MaximizeClicked);
            this.richTextBox.OnPreviewClicked += new EmailControl.PreviewClicked(richTextBox_PreviewClicked);
            Twisty.OnTwistyStateChanged += new Twisty.TwistyStateChanged(Twisty_OnTwistyStateChanged);

            this.MessageAttachment.txtValue.BeforeDrop += new EventHandler(messageAttachment_beforeDrop);
            this.richTextBox.richTextBox.BeforeDrop += new EventHandler(body_beforeDrop);
        }

        /// <summary>
        /// Does nothing while the custom message is off. Collapsing hides the optional fields and
        /// restores the saved layout; expanding shows them, moves the format label, both format
        /// buttons and the body down by 80, and sets the top border height to 230.
        /// </summary>
        private void Twisty_OnTwistyStateChanged(bool isExpanded)
        {
            if (CustomMessage.IsChecked.Value)
            {
                if (!isExpanded)
                {
                    lblBcc.Visibility = System.Windows.Visibility.Collapsed;
                    txtBcc.Visibility = System.Windows.Visibility.Collapsed;
                    lblCC.Visibility = System.Windows.Visibility.Collapsed;
                    txtCc.Visibility = System.Windows.Visibility.Collapsed;
                    MessageAttachment.Visibility = System.Windows.Visibility.Collapsed;
                    lblAttachments.Visibility = System.Windows.Visibility.Collapsed;

                    this.lblMessageFormat.Margin = formatLbl;
                    this.Html.Margin = formatBtn1;
                    this.Text.Margin = formatBtn2;
                    this.richTextBox.Margin = richText;
                    this.TopBorder.Height = topBorder;
                }
                else
                {
                    isTwistyClicked = true;
                    lblBcc.Visibility = System.Windows.Visibility.Visible;
                    txtBcc.Visibility = System.Windows.Visibility.Visible;
                    lblCC.Visibility = System.Windows.Visibility.Visible;
                    txtCc.Visibility = System.Windows.Visibility.Visible;
                    MessageAttachment.Visibility = System.Windows.Visibility.Visible;
                    lblAttachments.Visibility = System.Windows.Visibility.Visible;

                    // Each Top is saved Top + 80, not current Top + 80, so a second expand gives
                    // the same position. Example: a saved label Top of 10 becomes 90 every time.
                    // Left, Right and Bottom keep their current values.
                    this.lblMessageFormat.Margin = new Thickness(this.lblMessageFormat.Margin.Left, formatLbl.Top + 80, this.lblMessageFormat.Margin.Right, this.lblMessageFormat.Margin.Bottom);
                    this.Html.Margin = new Thickness(this.Html.Margin.Left, formatBtn1.Top + 80, this.Html.Margin.Right, this.Html.Margin.Bottom);
                    this.Text.Margin = new Thickness(this.Text.Margin.Left, formatBtn2.Top + 80, this.Text.Margin.Right, this.Text.Margin.Bottom);
                    this.richTextBox.Margin = new Thickness(this.richTextBox.Margin.Left, richText.Top + 80, this.richTextBox.Margin.Right, this.richTextBox.Margin.Bottom);
                    this.TopBorder.Height = 230;
                }
            }
        }

        bool _maximized = false;
        Thickness _oldEmailMargin;
        /// <summary>
        /// Toggles between a zero margin for the body and the margin stored on the previous click.
        /// OnDragOver reads _maximized to offer drops only to the body while it fills the page.
        /// </summary>
        private void richTextBox_MaximizeClicked(object sender, EventArgs e)
        {
            _maximized = !_maximized;
            if (_maximized)
            {
                _oldEmailMargin = richTextBox.Margin;
                richTextBox.Margin = new Thickness(0.0);
            }
            else
            {
                richTextBox.Margin = _oldEmailMargin;
            }
        }

        /// <summary>
        /// The format buttons follow the preview state the body editor reports.
        /// </summary>
        void richTextBox_PreviewClicked(bool state)
        {
            this.Html.IsEnabled = state;
            this.Text.IsEnabled = state;
        }

        /// <summary>
        /// True when Initialize received no saved data; CustomMessage_Checked then fills the body
        /// with a default template once and clears the flag.
        /// </summary>
        bool _isEmpty = false;
        /// <summary>
        /// Disables everything first and then re-enables by state, so the result depends only on
        /// the current checkboxes. CustomMessage itself is always enabled. The body gets its
        /// HTML-specific status only in HTML mode, and it takes focus whenever the custom message
        /// is on.
        /// </summary>
        private void CheckUIStatus()
        {
            this.CustomMessage.IsEnabled = false;
            this.MessageSubject.IsEnabled = false;
            this.richTextBox.IsEnabled = false;
            this.Html.IsEnabled = false;
            this.Text.IsEnabled = false;
            this.txtBcc.IsEnabled = false;
            this.txtCc.IsEnabled = false;
            this.MessageAttachment.IsEnabled = false;
            this.Twisty.IsEnabled = false;
            this.richTextBox.CheckUIStatus(false);
            this.CustomMessage.IsEnabled = true;
            if (CustomMessage.IsChecked.Value)
            {
                this.MessageSubject.IsEnabled = true;
                this.richTextBox.IsEnabled = true;
                this.Twisty.IsEnabled = true;
                this.txtBcc.IsEnabled = true;
                this.txtCc.IsEnabled = true;
                this.MessageAttachment.IsEnabled = true;
                this.Html.IsEnabled = true;
                this.Text.IsEnabled = true;
                if (Html.IsChecked.Value)
                {
                    this.richTextBox.CheckUIStatus(true);
                }
                this.richTextBox.Focus();
            }
        }

        #region IPlugin Members
        /// <summary>
        /// Saved data must have a root with customMessage and sendAsHtml attributes and Subject and
        /// Message children, each holding at least one element. A missing attribute or child makes
        /// this throw, and bool.Parse throws on anything but a boolean string. Cc, Bcc and
        /// Attachments are optional.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            if (!String.IsNullOrEmpty(objectData))
            {
                XDocument temp = XDocument.Parse(objectData, LoadOptions.PreserveWhitespace);
                this.CustomMessage.IsChecked = bool.Parse(temp.Root.Attribute("customMessage").Value);
                this.Html.IsChecked = bool.Parse(temp.Root.Attribute("sendAsHtml").Value);
                // Text is the negation of the nullable Html value, so exactly one format button
                // ends up checked.
                Text.IsChecked = !Html.IsChecked;
                this.MessageSubject.SetValue(temp.Root.Element("Subject").Elements().First().ToString(), true);
                this.richTextBox.SetValue(temp.Root.Element("Message").Elements().First().ToString(), true, Html.IsChecked.Value);

                //backup
                _subject = temp.Root.Element("Subject").Elements().First().ToString();
                _message = temp.Root.Element("Message").Elements().First().ToString();

                if (temp.Root.Element("Cc") != null)
                {
                    this.txtCc.SetValue(temp.Root.Element("Cc").Elements().First().ToString(), true);
                    _cc = temp.Root.Element("Cc").Elements().First().ToString();
                }
                if (temp.Root.Element("Bcc") != null)
                {
                    this.txtBcc.SetValue(temp.Root.Element("Bcc").Elements().First().ToString(), true);
                    _bcc = temp.Root.Element("Bcc").Elements().First().ToString();
                }
                if (temp.Root.Element("Attachments") != null)
                {
                    this.MessageAttachment.SetValue(temp.Root.Element("Attachments").Elements().First().ToString(), true);
                    _attachments = temp.Root.Element("Attachments").Elements().First().ToString();
                }
                _isEmpty = false;
            }
            else
            {
                _isEmpty = true;
            }
            // Runs for both empty and loaded data so the enabled state matches the checkbox.
            CheckUIStatus();
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// _loaded is set by OnActivate and makes GetResultXml read the editors; _isLoaded is set
        /// by the Loaded event and gates the format-switch handlers.
        /// </summary>
        bool _loaded;
        bool _isLoaded;
        /// <summary>
        /// Validates only when the custom message is on. Bcc is checked only if Cc passed, so at
        /// most one message is shown. With showMessage false the method returns true whatever the
        /// addresses contain.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            bool result = true;
            if (CustomMessage.IsChecked.Value)
            {
                if (!txtCc.IsEmpty() && validateEmails(txtCc.GetXml().ToString()).Length > 0)
                {
                    result = false;
                    if (showMessage)
                    {
                        MainPage.ShowMessage(validateEmails(txtCc.GetXml().ToString()), false);
                    }
                }
                else if (!txtBcc.IsEmpty() && validateEmails(txtBcc.GetXml().ToString()).Length > 0)
                {
                    result = false;
                    if (showMessage)
                    {
                        MainPage.ShowMessage(validateEmails(txtBcc.GetXml().ToString()), false);
                    }
                }
            }
            // result || !showMessage: a failed check yields false only when messages were
            // requested.
            return result || !showMessage;
        }

        /// <summary>
        /// Returns an empty string when the custom message is off. Otherwise it returns an Email
        /// element with customMessage and sendAsHtml attributes and Subject, Message and the
        /// optional sections, each wrapping one element.
        /// </summary>
        public string GetResultXml()
        {
            if (!this.CustomMessage.IsChecked.Value)
            {
                return String.Empty;
            }
            XElement result = new XElement("Email");
            result.Add(new XAttribute("customMessage", this.CustomMessage.IsChecked.Value));
            result.Add(new XAttribute("sendAsHtml", this.Html.IsChecked.Value));
            // After activation the live editors are read and all five sections are always written;
            // before it, the strings saved by Initialize are used.
            if (_loaded)
            {
                result.Add(new XElement("Subject", XElement.Parse(MessageSubject.GetXml())));
                // HTML mode stores the body's HTML; text mode stores the text along with any
                // dropped objects.
                result.Add(new XElement("Message", XElement.Parse(Html.IsChecked.Value ? richTextBox.GetHtml() : richTextBox.GetTextWithDroppedObjects())));
                result.Add(new XElement("Cc", XElement.Parse(txtCc.GetXml())));
                result.Add(new XElement("Bcc", XElement.Parse(txtBcc.GetXml())));
                result.Add(new XElement("Attachments", XElement.Parse(this.MessageAttachment.GetXml())));
            }
            else
            {
                // Subject and Message are parsed without a check, so this branch relies on
                // Initialize having stored them; the other three sections are written only when
                // saved.
                result.Add(new XElement("Subject", XElement.Parse(_subject)));
                result.Add(new XElement("Message", XElement.Parse(_message)));
                if (!String.IsNullOrEmpty(_cc))
                    result.Add(new XElement("Cc", XElement.Parse(_cc)));
                if (!String.IsNullOrEmpty(_bcc))
                    result.Add(new XElement("Bcc", XElement.Parse(_bcc)));
                if (!String.IsNullOrEmpty(_attachments))
                    result.Add(new XElement("Attachments", XElement.Parse(_attachments)));
            }
            return result.ToString();
        }

        public string GetResultDisplayText()
        {
            return String.Empty;
        }

        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// The drop handler is detached while richTextBox still refers to the editor; the field is
        /// nulled only after the editor is removed from the layout and disposed.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            this.LayoutRoot.Children.Remove(richTextBox);
            this.richTextBox.richTextBox.BeforeDrop -= new EventHandler(body_beforeDrop);
            richTextBox.Dispose();
            richTextBox = null;
            Twisty.OnTwistyStateChanged -= new Twisty.TwistyStateChanged(Twisty_OnTwistyStateChanged);

            this.MessageAttachment.txtValue.BeforeDrop -= new EventHandler(messageAttachment_beforeDrop);
        }
        #endregion

        #region Helper Methods

        private Size _originalSize;
        private WizardContainer _wizardContainer;

        /// <summary>
        /// If any optional field already holds content, the twisty is expanded so saved Cc, Bcc or
        /// attachments are visible. The layout only changes when the custom message is on.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            if (!MessageAttachment.IsEmpty() || !txtBcc.IsEmpty() || !txtCc.IsEmpty())
            {
                Twisty.Expand();
            }
        }

        /// <summary>
        /// Refreshes the UI, and on the first check for a notification with no saved data fills the
        /// body with a default template. The page's subject gets focus after a short delay.
        /// </summary>
        private void CustomMessage_Checked(object sender, RoutedEventArgs e)
        {
            CheckUIStatus();
            if (_isEmpty)
            {
                bool isSmartActionsEnabled = false;
                // Single requires exactly one Name element equal to IsSmartActionsEnabled among
                // the host input's Property children, and throws otherwise. Its parent Property
                // supplies the Value element. An empty value leaves the flag false.
                string propValue = ((((from tmp in XDocument.Parse(MainApplicationControl.InputData).Root.Elements("Property").Elements()
                                       where tmp.Name == "Name" && tmp.Value == "IsSmartActionsEnabled" //To find IsSmartActionsEnabled from a smartObject method
                                       select tmp).Single()).Parent)).Element("Value").Value;
                string dummyEmailMessage = String.Empty;
                if (!string.IsNullOrEmpty(propValue))
                {
                    isSmartActionsEnabled = Boolean.Parse(propValue);
                }
                // The smart-actions setting decides which of the two resource templates becomes
                // the default body.
                if (isSmartActionsEnabled)
                {
                    dummyEmailMessage = General.Resources.MailTemplate3;
                }
                else
                {
                    dummyEmailMessage = General.Resources.MailTemplate2;
                }
                // Placeholders are replaced by resource text. "{1}" cannot match inside "{10}" to
                // "{13}" because the closing brace must follow the 1, so the order of these calls
                // does not matter. {1} and {2} both receive the participant name, and {4} and {5}
                // both receive the worklist link.
                dummyEmailMessage = dummyEmailMessage.Replace("{0}", General.Resources.DearMail);
                dummyEmailMessage = dummyEmailMessage.Replace("{1}", General.Resources.ParticipantName);
                dummyEmailMessage = dummyEmailMessage.Replace("{2}", General.Resources.ParticipantName);
                dummyEmailMessage = dummyEmailMessage.Replace("{3}", General.Resources.DefaultWorkListItemLinkDescriptionBody);
                dummyEmailMessage = dummyEmailMessage.Replace("{4}", General.Resources.DefaultWorkListItemLink);
                dummyEmailMessage = dummyEmailMessage.Replace("{5}", General.Resources.DefaultWorkListItemLink);
                dummyEmailMessage = dummyEmailMessage.Replace("{6}", General.Resources.DefaultWorkListItemLinkDescription);
                dummyEmailMessage = dummyEmailMessage.Replace("{7}", General.Resources.DefaultMailFooterPart1);
                dummyEmailMessage = dummyEmailMessage.Replace("{8}", General.Resources.DefaultMailFooterPart2);
                dummyEmailMessage = dummyEmailMessage.Replace("{9}", General.Resources.WorklistItemSerialNum);
                dummyEmailMessage = dummyEmailMessage.Replace("{10}", General.Resources.ConfiguredActionsGreenBlockDesc);
                dummyEmailMessage = dummyEmailMessage.Replace("{11}", General.Resources.ConfiguredActionsGreenBlockTitle);
                dummyEmailMessage = dummyEmailMessage.Replace("{12}", General.Resources.StandardActionsGreenBlockDesc);
                dummyEmailMessage = dummyEmailMessage.Replace("{13}", General.Resources.StandardActionsGreenBlockTitle);
                this.richTextBox.SetValue(XElement.Parse(dummyEmailMessage));
                _isEmpty = false;
            }
            // Focus is deferred through the host helper so that it follows the enabling done by
            // CheckUIStatus.
            MainApplicationControl.CallMethodWithDelay(200, new CallMethodWithDelayCallback(DoFocusOnSubject));
        }

        private void DoFocusOnSubject(params object[] parameters)
        {
            MessageSubject.Focus();
        }

        private void CustomMessage_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckUIStatus();
        }

        /// <summary>
        /// Switching to text reloads the body from its text-with-dropped-objects form. The
        /// _isLoaded guard stops Initialize's setting of the radio buttons from converting the body
        /// before the control has loaded.
        /// </summary>
        private void Text_Checked(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                XDocument t = XDocument.Parse(richTextBox.GetTextWithDroppedObjects());
                richTextBox.SetValue(t.Root);
                CheckUIStatus();
            }
        }

        private void Html_Checked(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                CheckUIStatus();
            }
        }

        #endregion

        #region IPlugin Members


        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// The current size is saved before it is replaced, so OnPageSizeRestored can return to it.
        /// </summary>
        public void OnPageSizeMaximized(Size newSize)
        {
            _originalSize = new Size(this.Width, this.Height);
            this.Height = newSize.Height;
            this.Width = newSize.Width;
        }

        public void OnPageSizeRestored()
        {
            this.Height = _originalSize.Height;
            this.Width = _originalSize.Width;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #endregion

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Marks the page as active, which makes GetResultXml read the editors, and keeps the
        /// wizard container for the Enter key in the subject.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            _loaded = true;
            _wizardContainer = (WizardContainer)wizardContainer;
            CustomMessage.Focus();
        }

        #region IPlugin Members

        /// <summary>
        /// Offers no drop target while the custom message is off, or for the UpdateDataField inline
        /// function. Otherwise the first editor that accepts wins, in this order: subject, Bcc, Cc,
        /// attachments, then body. While maximized, only the body is asked.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (!CustomMessage.IsChecked.Value)
                return null;

            //To check whether the InlineFunction is from BSD or not.
            if (dragData is ContextRuleTemplate && (dragData as ContextRuleTemplate).ContextType == "InlineFunction" && (dragData as ContextRuleTemplate).Name == "UpdateDataField")
            {
                return null;
            }

            IDragDrop result = null;
            if (!_maximized)
            {
                result = MessageSubject.OnDragOver(dragData, e);
                if (result == null)
                    result = txtBcc.OnDragOver(dragData, e);
                if (result == null)
                    result = txtCc.OnDragOver(dragData, e);
                if (result == null)
                    result = MessageAttachment.OnDragOver(dragData, e);
            }
            if (result == null)
                result = richTextBox.OnDragOver(dragData, e);
            return result;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            // nothing at the moment
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            // nothing at the moment
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            return;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        /// <summary>
        /// Reports completion to the host straight away, since initialization here finishes
        /// synchronously.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted).Invoke();
        }

        #endregion

        #region plugin must have methods
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Enter in the subject moves the wizard to the next page, using the container stored by
        /// OnActivate.
        /// </summary>
        private void MessageSubject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        /// <summary>
        /// A ProcessComments item dropped into the body is renamed to ProcessCommentsFormatted on
        /// the drag data object itself before the drop completes; the subject and other fields keep
        /// the plain name.
        /// </summary>
        private void body_beforeDrop(object sender, EventArgs e)
        {
            ExpressionBuilder eb = sender as ExpressionBuilder;
            if (eb.dragData is ContextRuleTemplate && ((eb.dragData as ContextRuleTemplate).Name == "ProcessComments"))
            {
                (eb.dragData as ContextRuleTemplate).Name = "ProcessCommentsFormatted";
            }
        }

        /// <summary>
        /// Before anything is dropped on the attachment field, it inserts an inline function.
        /// </summary>
        private void messageAttachment_beforeDrop(object sender, EventArgs e)
        {
            this.MessageAttachment.txtValue.DropInlineFunction();
        }

        #endregion

        #region Backup

        /// <summary>
        /// Raw XML of each section as loaded by Initialize; they stay empty when no data or no
        /// optional section was supplied.
        /// </summary>
        private string _subject = string.Empty;
        private string _message = string.Empty;
        private string _cc = string.Empty;
        private string _bcc = string.Empty;
        private string _attachments = string.Empty;

        /// <summary>
        /// Returns an empty string when every address is acceptable. It looks only at the Text
        /// children of the Expression root and splits each on semicolons. Blank pieces are skipped.
        /// The first failing piece produces a single resource message and ends both loops.
        /// </summary>
        private string validateEmails(string emailAddress)
        {
            StringBuilder stb = new StringBuilder();
            char splitter = Convert.ToChar(";");
            Regex objNotNaturalPattern = new Regex("\\b[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,10}\\b");
            bool doBreak = false;
            foreach (XElement elem in XDocument.Parse(emailAddress).Element("Expression").Elements("Text"))
            {
                string[] Emails = elem.Value.Split(splitter);
                for (int j = 0; j < Emails.Count(); j++)
                {
                    if (!objNotNaturalPattern.Match(Emails[j]).Success && Emails[j].Trim() != String.Empty)
                    {
                        stb.Append((General.Resources.Email_ValidAddress.Replace("{0}", Emails[j]) + Environment.NewLine));
                        doBreak = true;
                        break;
                    }
                }
                if (doBreak)
                    break;
            }
            return stb.ToString();
        }

        #endregion
    }
}
