/*
 * Edits the body of a mail item and lets the user choose between an HTML and a plain-text body,
 * optionally loaded from an HTML template file. The mail item comes from the page's data object:
 * an event's mail item, an escalation's mail action, or the data object itself. OnActivate sets up
 * resources, rebuilds the formatting toolbar around the body text box and then loads the body.
 * OnFinish writes the body back; OnDeactivate writes it back only for escalation email actions.
 * The HTML radio button and the _hasTemplateLoaded flag decide, through SetBodyFormatting, whether
 * free formatting or the template controls are active, and whether the body is stored as HTML or
 * as a K2Field. Clicking the full-screen image saves the body, opens a second instance of this
 * page on the same data object in a modal window, and reloads from the mail item when that window
 * closes.
 */
#region Using Directives

using Microsoft.Win32;
using System;
using System.Xml;
using System.Runtime;
using System.ComponentModel;

using System.Collections.Generic;

using System.IO;

using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

#endregion Using Directives

namespace SourceCode.Workflow.Wizards.Mail
{
    /// <summary>
    /// Interaction logic for MailEventItemBodyPropertyPage.xaml
    /// </summary>
    public partial class MailEventItemBodyPropertyPage : WizardPage
    {
        /// <summary>
        /// Second instance of this page shown in the full-screen modal window. It shares DataObject
        /// with this page, so its edits reach this page only through LoadData in the OK and Cancel
        /// handlers.
        /// </summary>
        MailEventItemBodyPropertyPage _mailEventItemBodyPropertyPage;

        /// <summary>
        /// Radio state captured before the full-screen window opens; the Cancel handler restores
        /// it.
        /// </summary>
        bool _tmpIsHtmlEmail = false;
        /// <summary>
        /// Clone of the body taken when the full-screen window opens; it is disposed in Dispose.
        /// </summary>
        K2Field _tmpBody;
        /// <summary>
        /// Null until the first OnActivate and rebuilt on each activation, which is why handlers
        /// test it before use.
        /// </summary>
        FormattingToolbar _toolBar = null;
        /// <summary>
        /// Window from the latest full-screen opening, kept so Dispose can detach the OK and Cancel
        /// handlers.
        /// </summary>
        IModalWindow modalWindow = null;

        ResManager _resourceManager = null;

        /// <summary>
        /// True when the body holds a loaded HTML template rather than a freely formatted body.
        /// LoadData sets it from IsHTMLTemplate, the template buttons change it, and SaveData
        /// stores it back.
        /// </summary>
        bool _hasTemplateLoaded;

        #region Constructors
        /// <summary>
        /// Radio and field-part handlers are attached once here and detached in Dispose; the
        /// toolbar and the data are set up later, in OnActivate.
        /// </summary>
        public MailEventItemBodyPropertyPage(PersistableContainerObject mailObject)
            : base(mailObject)
        {
            this.PageHelpIndex = "10003";
            InitializeComponent();

            radMailEventItemBodyPropertyPage_Html.Click += radMailEventItemBodyPropertyPage_Html_Click;
            radMailEventItemBodyPropertyPage_PlainText.Click += radMailEventItemBodyPropertyPage_PlainText_Click;
            k2txtBody.FieldPartAdded += k2txtBody_FieldPartAdded;
        }

        #endregion Constructors

        #region OnSetPluginContext

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
        }

        #endregion OnSetPluginContext

        #region OnActivate, OnValidate, OnDeactivate and OnFinish

        /// <summary>
        /// The order matters: InitializeK2Resources creates _toolBar, which LoadData then uses
        /// through Refresh and SetBodyFormatting. Activation returns true even when LoadData fails.
        /// </summary>
        protected override bool OnActivate()
        {
            this.InitializeResources();
            this.InitializeK2Resources();
            this.LoadData();
            return true;
        }

        protected override bool OnValidate()
        {
            return this.ValidateData();
        }

        /// <summary>
        /// Moving off the page saves only for escalation email actions; other mail items are saved
        /// in OnFinish.
        /// </summary>
        protected override bool OnDeactivate()
        {
            return this.SaveEscalationEmailData();
        }

        protected override bool OnFinish()
        {
            return this.SaveData();
        }

        #endregion OnActivate, OnValidate, OnDeactivate and OnFinish

        #region Internal Helper Methods

        /// <summary>
        /// Any failure is shown in an error message box and then swallowed, so activation goes on.
        /// </summary>
        void InitializeResources()
        {
            try
            {
                this.ResourceManager.InitializeResources(this);
                this.imgFullScreen.Source = CommonMethods.CreateBitmapFromSource(Mail.Resources.Resource.FullScreenImage, System.Drawing.Imaging.ImageFormat.Png);

                this.txbPreviewMessage.Text = Notification.Resources.Resource.txbPreviewMessage;
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }

        /// <summary>
        /// Initializes the K2 resources.
        /// </summary>
        private void InitializeK2Resources()
        {
            k2txtBody.ContextBrowserButton = this.cmdK2txtBody;
            k2txtBody.VerticalContentAlignment = VerticalAlignment.Top;
            k2txtBody.CollapseRequiredVisualSpace = true;
            k2txtBody.AcceptsReturn = true;
            k2txtBody.AcceptsTab = true;

            // OnActivate can run more than once. The previous toolbar is therefore unhooked,
            // removed from the grid and disposed first, so handlers are not attached twice and
            // toolbars do not stack up.
            if (_toolBar != null)
            {
                _toolBar.SelectHtmlTemplateClick -= SelectHtmlTemplateClick;
                _toolBar.ClearHtmlTemplateClick -= ClearHtmlTemplateClick;
                _toolBar.PreviewHtmlClick -= PreviewHtmlClick;
                grdToolBar.Children.Remove(_toolBar);
                _toolBar.Dispose();
            }

            _toolBar = new FormattingToolbar(k2txtBody);
            _toolBar.SelectHtmlTemplateClick += SelectHtmlTemplateClick;
            _toolBar.ClearHtmlTemplateClick += ClearHtmlTemplateClick;
            _toolBar.PreviewHtmlClick += PreviewHtmlClick;
            _toolBar.Margin = new Thickness(0, 0, 30, 0);
            _toolBar.SelectionControlsHeight = 20;

            // Uses the stored HTMLEmail flag together with the _hasTemplateLoaded value left from
            // the previous load; LoadData recalculates both right after this.
            this.SetBodyFormatting(this.Properties.HTMLEmail);

            grdToolBar.Children.Add(_toolBar);
            // LoadData calls SetBodyFormatting afterwards, which sets EnableFormatting again.
            this.k2txtBody.EnableFormatting = radMailEventItemBodyPropertyPage_Html.IsChecked.GetValueOrDefault() && _hasTemplateLoaded;

            SharePoint.Common.Shared.AddContextService(k2txtBody, this.Wizard);
        }
        /// <summary>
        /// Method to load the data.
        /// </summary>
        private bool LoadData()
        {
            bool bRetVal = true;
            try
            {
                _hasTemplateLoaded = this.Properties.IsHTMLTemplate;

                // Only a non-template HTML body is loaded through the HTML property. Template
                // bodies and plain-text bodies go through K2Field, because a template is held as a
                // single raw value part (see SelectHtmlTemplateClick).
                if (this.Properties.HTMLEmail && !this.Properties.IsHTMLTemplate)
                {
                    k2txtBody.HTML = this.Properties.Body;
                    _toolBar.Refresh();
                }
                else
                    k2txtBody.K2Field = this.Properties.Body;

                // An empty body defaults to HTML. For example, an item with no body and HTMLEmail
                // false comes up with HTML checked.
                if (k2txtBody.IsEmpty)
                    this.Properties.HTMLEmail = true;                
                     
                radMailEventItemBodyPropertyPage_Html.IsChecked = this.Properties.HTMLEmail;
                radMailEventItemBodyPropertyPage_PlainText.IsChecked = !this.Properties.HTMLEmail;

                // The preview label is shown only for an HTML body that comes from a template.
                this.labelPreview.Visibility = _hasTemplateLoaded && this.Properties.HTMLEmail ? Visibility.Visible : Visibility.Collapsed;
                this.SetBodyFormatting(this.Properties.HTMLEmail);
            }
            catch (Exception)
            {
                // Any exception, including a missing mail item in Properties, makes the method
                // return false; OnActivate does not check the result.
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Sets the HTML enabled state of the page
        /// </summary>
        /// <param name="state"></param>
        private void SetBodyFormatting(bool state)
        {
            // With state false the toolbar is disabled and no formatting is allowed. With state
            // true and no template, the formatting controls and text-box formatting are on. With
            // state true and a template, only the template controls are on.
            _toolBar.IsEnabled = state;
            _toolBar.SetFormattingControlsState(state && !_hasTemplateLoaded);
            _toolBar.SetHtmlTemplateControlsState(state && _hasTemplateLoaded);
            k2txtBody.EnableFormatting = state && !_hasTemplateLoaded;
        }

        /// <summary>
        /// Method to validate the data on the page first off.
        /// </summary>
        /// <returns></returns>
        bool ValidateData()
        {
            // Always succeeds; it is called for its side effect of stamping each decorator part
            // with the selected format.
            this.SetDecoratorPartsFormatting();
            return true;
        }

        /// <summary>
        /// Sets the decorator parts formatting.
        /// </summary>
        private void SetDecoratorPartsFormatting()
        {
            // k2txtbody
            foreach (K2FieldPart part in k2txtBody.FieldParts)
            {
                // Each decorator part, in both the field parts and the HTML parts, gets the Html
                // or the PlainText format from the radio. The check == true treats a null radio
                // state as plain text.
                if (part is DecoratorPart)
                {
                    if (radMailEventItemBodyPropertyPage_Html.IsChecked == true)
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.Html;
                    else
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.PlainText;
                }
            }
            // HTML body
            foreach (K2FieldPart part in k2txtBody.HTML.Parts)
            {
                if (part is DecoratorPart)
                {
                    if (radMailEventItemBodyPropertyPage_Html.IsChecked == true)
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.Html;
                    else
                        ((DecoratorPart)part).DecoratorPartFormatOption = DecoratorPartFormatOptions.PlainText;
                }
            }
        }

        /// <summary>
        /// Method to save the data on the page first off.
        /// </summary>
        /// <returns></returns>
        private bool SaveData()
        {
            bool bRetVal = true;

            try
            {
                // IsChecked.Value throws when the radio state is null. Exceptions are rethrown
                // after bRetVal is set, so callers see the exception rather than a false result.
                this.Properties.HTMLEmail = radMailEventItemBodyPropertyPage_Html.IsChecked.Value;
                this.Properties.IsHTMLTemplate = _hasTemplateLoaded;

                // Uses the same branch as LoadData, so a saved body is reloaded through the same
                // representation it was stored from.
                if (this.Properties.HTMLEmail && !this.Properties.IsHTMLTemplate)
                    this.Properties.Body = k2txtBody.HTML;
                else
                    this.Properties.Body = k2txtBody.K2Field;
            }
            catch (Exception ex)
            {
                bRetVal = false;
                throw ex;
            }

            return bRetVal;
        }

        /// <summary>
        /// Method to save the data on the page first off.
        /// </summary>
        /// <returns></returns>
        private bool SaveEscalationEmailData()
        {
            bool bRetVal = true;

            try
            {
                // Only escalation email actions are written here; other mail items are left for
                // SaveData on finish.
                if (this.Properties is Workflow.Design.Escalations.Action.EmailEscalationAction)
                {
                    this.Properties.HTMLEmail = radMailEventItemBodyPropertyPage_Html.IsChecked.Value;
                    this.Properties.IsHTMLTemplate = _hasTemplateLoaded;

                    if (this.Properties.HTMLEmail && !this.Properties.IsHTMLTemplate)
                        this.Properties.Body = k2txtBody.HTML;
                    else
                        this.Properties.Body = k2txtBody.K2Field;
                }
            }
            catch (Exception ex)
            {
                bRetVal = false;
                throw ex;
            }

            return bRetVal;
        }

        /// <summary>
        /// Write-only. True hides the full-screen image, so the expanded copy offers no way to open
        /// another full-screen window.
        /// </summary>
        public bool FullScreen
        {
            set
            {
                if (imgFullScreen != null)
                {
                    if (value)
                    {
                        this.imgFullScreen.Visibility = Visibility.Hidden;
                    }

                    else
                    {
                        this.imgFullScreen.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only setter that assigns the page's Wizard.
        /// </summary>
        public PropertyWizard baseWizard
        {
            set
            {
                this.Wizard = value;
            }
        }

        /// <summary>
        /// The mail item is resolved as the event's EventItem, then the escalation's Action, then
        /// the data object itself, and a later match overrides an earlier one. If none matches, it
        /// throws with a resource message.
        /// </summary>
        private IMailItem Properties
        {
            get
            {
                IMailItem properties = null;

                if (this.DataObject is Event && (this.DataObject as Event).EventItem is IMailItem)
                    properties = ((this.DataObject as Event).EventItem as IMailItem);

                if (this.DataObject is Escalation && (this.DataObject as Escalation).Action is IMailItem)
                    properties = ((this.DataObject as Escalation).Action as IMailItem);

                if (this.DataObject is IMailItem)
                    properties = this.DataObject as IMailItem;

                if (properties == null)
                    throw new Exception(Mail.Resources.Resource.errorIMailItem);

                return properties;
            }
        }

        #endregion Internal Helper Methods

        /// <summary>
        /// Created on first access and disposed in Dispose.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource");
                return _resourceManager;
            }
        }

        #region Component Events

        #region Page_Loaded

        /// <summary>
        /// Refreshes the toolbar once the page has loaded, provided OnActivate has already built
        /// it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_toolBar != null)
            {
                _toolBar.Refresh();
            }
        }

        #endregion Page_Loaded

        #region radMailEventItemBodyPropertyPage_PlainText_Click

        private void radMailEventItemBodyPropertyPage_PlainText_Click(object sender, RoutedEventArgs e)
        {
            if (radMailEventItemBodyPropertyPage_PlainText.IsChecked == true)
            {
                // Switching to plain text strips the HTML formatting from the body at once;
                // switching back to HTML does not restore it.
                k2txtBody.ClearHTMLFormatting();

                if (_toolBar != null)
                {
                    this.SetBodyFormatting(false);
                }

                this.labelPreview.Visibility = Visibility.Hidden;
            }
        }

        #endregion radMailEventItemBodyPropertyPage_PlainText_Click

        #region radMailEventItemBodyPropertyPage_Html_Click

        private void radMailEventItemBodyPropertyPage_Html_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (radMailEventItemBodyPropertyPage_Html.IsChecked.Value)
            {
                if (_toolBar != null)
                {
                    this.SetBodyFormatting(true);
                }

                // Sets formatting again even when the toolbar is null and SetBodyFormatting was
                // skipped; with a template loaded, formatting stays off.
                k2txtBody.EnableFormatting = !_hasTemplateLoaded;

                this.labelPreview.Visibility = _hasTemplateLoaded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        #endregion radMailEventItemBodyPropertyPage_Html_Click

        #region imgFullScreen_MouseEnter

        private void imgFullScreen_MouseEnter(object sender, MouseEventArgs e)
        {
            imgFullScreen.Cursor = Cursors.Hand;
        }
        #endregion imgFullScreen_MouseEnter

        #region imgFullScreen_MouseUp

        private void imgFullScreen_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Saves the current state into the shared mail item first, so the new page, built on
            // the same DataObject, starts from it.
            this.SaveData();

            _tmpIsHtmlEmail = this.radMailEventItemBodyPropertyPage_Html.IsChecked.Value;
            _tmpBody = k2txtBody.K2Field.Clone<K2Field>();

            _mailEventItemBodyPropertyPage = new MailEventItemBodyPropertyPage(DataObject);
            _mailEventItemBodyPropertyPage.FullScreen = true;
            _mailEventItemBodyPropertyPage.Width = 750;
            _mailEventItemBodyPropertyPage.Height = 550;

            _mailEventItemBodyPropertyPage.InfoBarContent = Mail.Resources.Resource.pageBody_InfoBarContentExpanded;

            _mailEventItemBodyPropertyPage.radMailEventItemBodyPropertyPage_Html.Content = Mail.Resources.Resource.radMailEventItemBodyPropertyPage_Html;
            _mailEventItemBodyPropertyPage.radMailEventItemBodyPropertyPage_PlainText.Content = Mail.Resources.Resource.radMailEventItemBodyPropertyPage_PlainText;
            _mailEventItemBodyPropertyPage.labelMailEventItemBodyPropertyPage_MessageFormat.Content = Mail.Resources.Resource.labelMailEventItemBodyPropertyPage_MessageFormat;
            _mailEventItemBodyPropertyPage.TitleBarContent = Mail.Resources.Resource.pageBody_TitleBarContent;

            try
            {
                // Sets row 2 of the expanded page's grid to 28 pixels; any failure, such as the
                // grid having fewer rows, is ignored.
                _mailEventItemBodyPropertyPage.gridMain.RowDefinitions[2].Height = new GridLength(28);
            }
            catch { }

            // The expanded page's toolbar is built here with its own margin, in template or
            // formatting mode according to _hasTemplateLoaded.
            _mailEventItemBodyPropertyPage._toolBar = new FormattingToolbar(_mailEventItemBodyPropertyPage.k2txtBody);
            _mailEventItemBodyPropertyPage._toolBar.SetFormattingControlsState(!_hasTemplateLoaded);
            _mailEventItemBodyPropertyPage._toolBar.SetHtmlTemplateControlsState(_hasTemplateLoaded);
            _mailEventItemBodyPropertyPage._toolBar.Margin = new Thickness(6, 0, 30, 0);

            _mailEventItemBodyPropertyPage.grdToolBar.Children.Add(_mailEventItemBodyPropertyPage._toolBar);

            // The plugin context is set only when the data object is a MailEvent, using its
            // activity's process.
            if (DataObject is MailEvent)
                _mailEventItemBodyPropertyPage.k2txtBody.PluginContext = (DataObject as Workflow.Design.Mail.MailEvent).Activity.Process;

            _mailEventItemBodyPropertyPage.k2txtBody.ContextBrowserButton = _mailEventItemBodyPropertyPage.cmdK2txtBody;
            // The expanded page's radio mirrors this page's radio, while SetBodyFormatting here
            // acts on this page's own toolbar and text box.
            if (this.radMailEventItemBodyPropertyPage_Html.IsChecked == true)
            {
                SetBodyFormatting(true);                
                _mailEventItemBodyPropertyPage.radMailEventItemBodyPropertyPage_Html.IsChecked = true;                
            }
            else
            {                
                SetBodyFormatting(false);
                _mailEventItemBodyPropertyPage.radMailEventItemBodyPropertyPage_PlainText.IsChecked = true;
            }

            // The window size comes from the expanded page's Width and Height, that is 750 by 550.
            modalWindow = Wizard.Host.ShowModalWindow(new IWizardPage[] { _mailEventItemBodyPropertyPage }, new System.Drawing.Size(Convert.ToInt32(_mailEventItemBodyPropertyPage.Width), Convert.ToInt32(_mailEventItemBodyPropertyPage.Height)), false);
            modalWindow.SetTitle(Mail.Resources.Resource.labelWizard_Heading);

            // These handlers are detached in Dispose.
            modalWindow.OKClicked += MailEventItemBodyFullScreenPage_OKClicked;
            modalWindow.CancelClicked += MailEventItemBodyFullScreenPage_CancelClicked;

            modalWindow.ShowButton(ModalWindowButtonTypes.OK);
            modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

            modalWindow.Show();
        }

        #endregion imgFullScreen_MouseUp

        #region void MailEventItemBodyFullScreenPage_CancelClicked

        void MailEventItemBodyFullScreenPage_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Cancel restores the radio state, writes this page's current body and format back to
            // the mail item, and then reloads from it.
            this.radMailEventItemBodyPropertyPage_Html.IsChecked = _tmpIsHtmlEmail;
            this.InfoBarContent = Mail.Resources.Resource.pageBody_InfoBarContent;
            this.SaveData();
            this.LoadData();
        }

        #endregion void MailEventItemBodyFullScreenPage_CancelClicked

        #region void MailEventItemBodyFullScreenPage_OKClicked

        /// <summary>
        /// OK reloads from the shared mail item, picking up whatever the expanded page stored
        /// there.
        /// </summary>
        void MailEventItemBodyFullScreenPage_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            this.InfoBarContent = Mail.Resources.Resource.pageBody_InfoBarContent;
            this.LoadData();
        }

        #endregion void MailEventItemBodyFullScreenPage_OKClicked

        #region void k2txtBody_FieldPartAdded

        void k2txtBody_FieldPartAdded(object sender, K2FieldPart part)
        {
            // Only parts that Common reports as wrappable are wrapped as workflow comments, as
            // they are added.
            if (Common.CanWrapWorkflowContextFieldPartAsComment(part))
                this.WrapWorkflowComments(part, ref k2txtBody);
        }

        #endregion void k2txtBody_FieldPartAdded

        #endregion Component Events

        /// <summary>
        /// After wrapping, if formatting is off (plain text or template mode), the HTML formatting
        /// is stripped and the toolbar is switched to plain mode.
        /// </summary>
        void WrapWorkflowComments(K2FieldPart part, ref K2TextBox k2txtBody)
        {
            Common.WrapWorkflowComments(part, ref k2txtBody);

            if (!k2txtBody.EnableFormatting)
            {
                k2txtBody.ClearHTMLFormatting();

                if (_toolBar != null)                
                    this.SetBodyFormatting(false);                
            }
        }

        #region void Dispose

        /// <summary>
        /// Managed objects are disposed only when disposing is true; the resource manager and
        /// _tmpBody references are cleared in both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_tmpBody != null)
                    (_tmpBody as PersistableObject).Dispose();

                if (_toolBar != null)
                {
                    _toolBar.Dispose();
                    _toolBar = null;
                }

                if (k2txtBody != null)
                {
                    k2txtBody.FieldPartAdded -= k2txtBody_FieldPartAdded;
                    k2txtBody.Dispose();
                    k2txtBody = null;
                }

                if (_mailEventItemBodyPropertyPage != null)
                {
                    _mailEventItemBodyPropertyPage.Dispose();
                    _mailEventItemBodyPropertyPage = null;
                }

                if (radMailEventItemBodyPropertyPage_Html != null)
                {
                    radMailEventItemBodyPropertyPage_Html.Click -= radMailEventItemBodyPropertyPage_Html_Click;
                }

                if (radMailEventItemBodyPropertyPage_PlainText != null)
                {
                    radMailEventItemBodyPropertyPage_PlainText.Click -= radMailEventItemBodyPropertyPage_PlainText_Click;
                }

                if (modalWindow != null)
                {
                    modalWindow.OKClicked -= MailEventItemBodyFullScreenPage_OKClicked;
                    modalWindow.CancelClicked -= MailEventItemBodyFullScreenPage_CancelClicked;
                }

                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }
            }
            _resourceManager = null;
            _tmpBody = null;
            base.Dispose(disposing);
        }

        #endregion void Dispose

        #region Formatting Toolbar Events

        /// <summary>
        /// Reads the whole chosen file into one raw value part, replacing the current body.
        /// Cancelling the dialog changes nothing. Afterwards, the template flag and
        /// SetBodyFormatting(true) put the toolbar into template mode.
        /// </summary>
        private void SelectHtmlTemplateClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "HTML Files|*.htm;*.html";
            fileDialog.Multiselect = false;

            if (fileDialog.ShowDialog().GetValueOrDefault())
            {
                using (TextReader reader = new StreamReader(fileDialog.OpenFile()))
                {
                    this.k2txtBody.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(reader.ReadToEnd()) });
                }
                _hasTemplateLoaded = true;
                this.labelPreview.Visibility = Visibility.Visible;
                this.SetBodyFormatting(true);
            }
        }

        /// <summary>
        /// Replaces the body with a single empty value part, makes it editable and returns the
        /// toolbar to free-format HTML mode.
        /// </summary>
        private void ClearHtmlTemplateClick(object sender, RoutedEventArgs e)
        {
            this.k2txtBody.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart() });
            this.k2txtBody.IsReadOnly = false;
            _hasTemplateLoaded = false;
            this.labelPreview.Visibility = Visibility.Hidden;
            this.SetBodyFormatting(true);
        }

        /// <summary>
        /// Shows a modal preview of the current K2Field body.
        /// </summary>
        private void PreviewHtmlClick(object sender, RoutedEventArgs e)
        {
            Notification.PreviewMessage previewMessage = new Notification.PreviewMessage(k2txtBody.K2Field);
            previewMessage.ShowDialog();
        }

        /// <summary>
        /// Opens the same preview as the toolbar's preview button, from a hyperlink.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Notification.PreviewMessage previewMessage = new Notification.PreviewMessage(k2txtBody.K2Field);
            previewMessage.ShowDialog();
        }

        #endregion Formatting Toolbar Events
    }
}
