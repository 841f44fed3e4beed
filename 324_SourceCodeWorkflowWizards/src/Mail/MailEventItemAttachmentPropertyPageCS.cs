/*
 * Edits the list of mail attachments that belongs to a workflow mail event or escalation, inside a
 * wizard page. The Properties getter finds the attachment collection from the page's DataObject.
 * LoadData wraps each attachment for the list view, and each add, edit, remove or modal OK changes
 * that collection and then rebuilds the rows through InitializeListView and resets the ribbon
 * buttons. Single-line attachments are edited in place in a text box inside each row's data
 * template, found by walking the visual tree, and SaveData copies those text boxes back into the
 * items before rows are rebuilt and when the page is left. Multi-line attachments are edited in a
 * modal add page whose OK handlers validate and save. The _skipSelectionUpdate flag keeps the
 * selection handler from syncing checkboxes while code changes the selection itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Mail;
using SourceCode.Workflow.Wizards.Mail.Resources;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.Mail
{

    public partial class MailEventItemAttachmentPropertyPage : WizardPage
    {
        /// <summary>
        /// Process the attachment fields are resolved against, handed to WrapFieldPart; it stays
        /// null when an escalation's container is none of the three types the constructor checks.
        /// </summary>
        private Process _process;
        private MailEventItem _eventItem;
        private IMailItemWithAttachments _propertiesMail;

        /// <summary>
        /// Created in InitializeRibbon, so these are null until OnSetPluginContext has run;
        /// SetRibbonButtonsAccordingToSelectedItem writes to them and therefore depends on that
        /// order.
        /// </summary>
        private K2RibbonItem addRibbonItem;
        private K2RibbonItem editRibbonItem;
        private K2RibbonItem removeRibbonItem;
        private K2RibbonItem removeAllRibbonItem;

        /// <summary>
        /// Evaluated on every access, never cached. The three checks run in order and a later match
        /// overwrites an earlier one, so a DataObject that itself implements the interface wins
        /// over its event item or escalation action. When nothing matches it throws with the
        /// resource message, which surfaces through LoadData, the add, remove and remove-all
        /// handlers and the OK handlers.
        /// </summary>
        private IMailItemWithAttachments Properties
        {
            get
            {
                IMailItemWithAttachments _properties = null;
                if (this.DataObject is SourceCode.Workflow.Authoring.Event && ((SourceCode.Workflow.Authoring.Event)this.DataObject).EventItem is IMailItemWithAttachments)
                {
                    _properties = (IMailItemWithAttachments)((SourceCode.Workflow.Authoring.Event)this.DataObject).EventItem;
                }

                if (this.DataObject is Escalation && ((Escalation)this.DataObject).Action is IMailItemWithAttachments)
                {
                    _properties = (IMailItemWithAttachments)((Escalation)this.DataObject).Action;
                }

                if (this.DataObject is IMailItemWithAttachments)
                {
                    _properties = (IMailItemWithAttachments)this.DataObject;
                }

                if (_properties == null)
                {
                    throw new Exception(Resource.errorIMailItemWithAttachments);
                }

                return _properties;
            }
        }

        /// <summary>
        /// Write-only; assigns the base Wizard, whose Host supplies the window handle, service
        /// provider and modal windows that the message boxes and ShowModalAttachments use, so it
        /// must be set before any of those run.
        /// </summary>
        internal Workflow.WizardFramework.PropertyWizard BaseWizard
        {
            set
            {
                this.Wizard = value;
            }
        }

        public MailEventItemAttachmentPropertyPage(PersistableContainerObject mailObject) : base(mailObject)
        {
            this.PageHelpIndex = "10004";
            this.InitializeComponent();
            // _eventItem is only set for a MailEvent. For an escalation it stays null, which makes
            // the version check in addRibbonItem_Click pass by default, and code that reads
            // _eventItem.Event must check it first.
            if (mailObject is Design.Mail.MailEvent)
            {
                var _mailEventItem = mailObject as Design.Mail.MailEvent;
                _process = _mailEventItem.Activity.Process;
                _eventItem = _mailEventItem.EventItem;
            }
            else if (mailObject is Workflow.Design.Escalations.DefaultEscalation)
            {
                var mailEventItem = mailObject as Workflow.Design.Escalations.DefaultEscalation;
                // For an escalation the process is found by walking up from its container: the
                // process itself, an activity's process, or an event's activity's process.
                if (mailEventItem.Container is Workflow.Authoring.Process)
                {
                    _process = mailEventItem.Container as Workflow.Authoring.Process;
                }
                else if (mailEventItem.Container is Workflow.Authoring.Activity)
                {
                    _process = (mailEventItem.Container as Workflow.Authoring.Activity).Process;
                }
                else if (mailEventItem.Container is Workflow.Authoring.Event)
                {
                    _process = (mailEventItem.Container as Workflow.Authoring.Event).Activity.Process;
                }
            }
        }

        #region OnPage

        /// <summary>
        /// Resource strings and the ribbon are set up here rather than in the constructor;
        /// OnActivate enables and disables ribbon items, so it relies on this having run first.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.InitializeResources();
            this.InitializeRibbon();
        }

        protected override bool OnActivate()
        {
            // Pins the list view's current size as its minimum before rebinding, so reloading the
            // rows cannot make it smaller than it was when the page was activated.
            lvAttachmentsAdded.MinWidth = lvAttachmentsAdded.ActualWidth;
            lvAttachmentsAdded.MinHeight = lvAttachmentsAdded.ActualHeight;
            this.InitializeListView();
            this.SetRibbonButtonsAccordingToSelectedItem();
            return true;
        }

        /// <summary>
        /// Validation also copies each non-empty single-line text box into its attachment item, so
        /// it changes data as well as checking it.
        /// </summary>
        protected override bool OnValidate()
        {
            return this.ValidateData();
        }

        /// <summary>
        /// SaveData always returns true, so leaving the page is never blocked here.
        /// </summary>
        protected override bool OnDeactivate()
        {
            return this.SaveData();
        }

        #endregion

        #region Logic Methods

        private void InitializeResources()
        {
            try
            {
                // The resource manager is disposed once the strings are applied; a failure is
                // shown as an error message instead of stopping page setup.
                using (var resources = new ResManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource"))
                {
                    resources.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.Continue);
            }
        }

        /// <summary>
        /// Builds a new list on each call, one wrapper per attachment in collection order; a null
        /// Attachments collection gives an empty list. Exceptions, including the one from the
        /// Properties getter, go to the caller, and InitializeListView turns them into a message.
        /// </summary>
        private IEnumerable<Common.MailItemWrapper> LoadData()
        {
            var mailItemWrapperList = new List<Common.MailItemWrapper>();
            try
            {
                if (this.Properties.Attachments != null)
                {
                    foreach (MailAttachmentItem attachment in this.Properties.Attachments)
                    {
                        mailItemWrapperList.Add(new Common.MailItemWrapper(attachment));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return mailItemWrapperList;
        }

        /// <summary>
        /// Checks only single-line rows; multi-line rows pass without checks. The loop does not
        /// stop at the first empty row, so every empty row gets its own error and the result is
        /// false if any was empty. Example: three single-line rows with the middle one empty shows
        /// one error, saves the other two and returns false.
        /// </summary>
        private bool ValidateData()
        {
            var result = true;

            try
            {
                
                foreach (Common.MailItemWrapper item in lvAttachmentsAdded.Items)
                {
                    if ((item.Tag as MailAttachmentItem).IsSingleLineAttachments)
                    {
                        var k2txtContent = (K2TextBox)FindControl(item.Tag, "SimpleModeAttachmentTextBox");
                        // Clears an error left from an earlier validation, so a row that has since
                        // been filled stops showing it.
                        this.HideK2Error(k2txtContent);

                        if (k2txtContent.IsEmpty)
                        {
                            this.ShowK2Error(k2txtContent, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorEmptyAttachments);
                            result = false;
                        }
                        else
                        {
                            (item.Tag as MailAttachmentItem).Content = k2txtContent.K2Field;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Copies each single-line row's text box field into the item's Content. Rebuilding the
        /// list creates new wrappers and row templates from the items, so any text box value not
        /// copied first would be lost; that is why the add, checkbox and selection handlers call
        /// this before they touch the list.
        /// </summary>
        private bool SaveData()
        {
            bool result = true;

            foreach (Common.MailItemWrapper item in lvAttachmentsAdded.Items)
            {
                //Single line attachments only. Don't wan to modifly anything if multiple lines selected.
                if ((item.Tag as MailAttachmentItem).IsSingleLineAttachments)
                {
                    var k2txtContent = (K2TextBox)FindControl(item.Tag, "SimpleModeAttachmentTextBox");
                    (item.Tag as MailAttachmentItem).Content = k2txtContent.K2Field;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a resource Bitmap to a WPF Image control by encoding it as PNG; used for the
        /// ribbon icons.
        /// </summary>
        private System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
        {
            var imageItem = new System.Windows.Controls.Image();
            imageItem.Source = CommonMethods.CreateBitmapFromSource(image, ImageFormat.Png);
            return imageItem;
        }

        /// <summary>
        /// Refreshes the items first so the counts match the current rows. Resulting states: no
        /// rows disables Edit, Remove and Remove All; rows but no selection leaves only Remove All;
        /// one single-line row selected enables Remove; one multi-line row selected enables Edit
        /// and Remove; several selected enables Remove only. The Add button is never changed here.
        /// </summary>
        private void SetRibbonButtonsAccordingToSelectedItem()
        {
            lvAttachmentsAdded.Items.Refresh();

            if (lvAttachmentsAdded.Items.Count > 0)
            {
                this.removeAllRibbonItem.IsEnabled = true;

                //Nothing Selected
                if (lvAttachmentsAdded.SelectedItems.Count == 0)
                {
                    this.editRibbonItem.IsEnabled = false;
                    this.removeRibbonItem.IsEnabled = false;
                }
                //One Selected
                else if (lvAttachmentsAdded.SelectedItems.Count == 1)
                {
                    this.removeRibbonItem.IsEnabled = true;

                    //Single Line Selected
                    if ((((Common.MailItemWrapper)lvAttachmentsAdded.SelectedItem).Tag as MailAttachmentItem).IsSingleLineAttachments)
                    {
                        this.editRibbonItem.IsEnabled = false;
                    }
                    //MultiLine Selected
                    else
                    {
                        this.editRibbonItem.IsEnabled = true;
                    }
                }
                //Multiple Selected 
                else
                {
                    this.editRibbonItem.IsEnabled = false;
                    this.removeRibbonItem.IsEnabled = true;
                }
            }
            else
            {
                this.editRibbonItem.IsEnabled = false;
                this.removeRibbonItem.IsEnabled = false;
                this.removeAllRibbonItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Initialize the ListView with all the items added so far.
        /// </summary>
        private void InitializeListView()
        {
            try
            {
                // Clearing the source before assigning the fresh list makes the view regenerate
                // every row container from the new wrappers. If LoadData throws, the error is
                // shown and the list is left empty.
                this.lvAttachmentsAdded.ItemsSource = null;
                this.lvAttachmentsAdded.ItemsSource = LoadData();
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.Continue);
            }
        }

        #endregion

        #region Ribbon
        /// <summary>
        /// Setup Ribbon.
        /// </summary>
        private void InitializeRibbon()
        {
            // Builds Add, Edit, Remove and Remove All with separators between them and places the
            // ribbon in row 2, column 0 of gridMain; the Click handlers attached here are detached
            // again in Dispose.
            var ribbon = new K2Ribbon();

            this.addRibbonItem = new K2RibbonItem();
            this.addRibbonItem.SetContent(Resource.labelMailEventItemAttachmentPropertyPage_RibbonItem_Add, GetImage(Resource.AddImage));
            this.addRibbonItem.Click += this.addRibbonItem_Click;

            ribbon.Items.Add(this.addRibbonItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            this.editRibbonItem = new K2RibbonItem();
            this.editRibbonItem.SetContent(Resource.labelMailEventItemAttachmentPropertyPage_RibbonItem_Edit, GetImage(Resource.EditImage));
            this.editRibbonItem.Click += this.editRibbonItem_Click;

            ribbon.Items.Add(this.editRibbonItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            this.removeRibbonItem = new K2RibbonItem();
            this.removeRibbonItem.SetContent(Resource.labelMailEventItemAttachmentPropertyPage_RibbonItem_Remove, GetImage(Resource.RemoveImage));
            this.removeRibbonItem.Click += this.removeRibbonItem_Click;

            ribbon.Items.Add(this.removeRibbonItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            this.removeAllRibbonItem = new K2RibbonItem();
            this.removeAllRibbonItem.SetContent(Resource.labelMailEventItemAttachmentPropertyPage_RibbonItem_RemoveAll, GetImage(Resource.RemoveAllImage));
            this.removeAllRibbonItem.Click += this.removeAllRibbonItem_Click;

            ribbon.Items.Add(this.removeAllRibbonItem);

            Grid.SetRow(ribbon, 2);
            Grid.SetColumn(ribbon, 0);

            this.gridMain.Children.Add(ribbon);
        }

        #endregion

        #region modalware

        /// <summary>
        /// Set by the remove, remove-all and checkbox handlers while they change the selection
        /// themselves, so lvAttachmentsAdded_SelectionChanged neither saves nor rewrites every
        /// checkbox in the middle of that change.
        /// </summary>
        bool _skipSelectionUpdate = false;
        /// <summary>
        /// Holds the most recently opened modal window; Dispose detaches both OK handlers from it.
        /// </summary>
        IModalWindow modalWindow;

        /// <summary>
        /// Creates a new add page on each call and overwrites _mailEventItemAttachmentAddPage; both
        /// OK handlers read that field, so they always act on the page shown last. newAttachment
        /// picks the handler: the new handler adds the page's item to the collection, and the edit
        /// handler only saves into the item passed in, which is already in the collection.
        /// </summary>
        private void ShowModalAttachments(MailAttachmentItem mailattachmentitem, bool newAttachment)
        {
            _mailEventItemAttachmentAddPage = new MailEventItemAttachmentAddPage(mailattachmentitem);
            _mailEventItemAttachmentAddPage.Provider = this.Wizard.Host.ServiceProvider;
            _mailEventItemAttachmentAddPage.PersistableObject = this.DataObject;
            _mailEventItemAttachmentAddPage.WizardHost = this.Wizard.Host;
            modalWindow = this.Wizard.Host.ShowModalWindow(new IWizardPage[] { _mailEventItemAttachmentAddPage }, new System.Drawing.Size(380, 100), false);
            // Each text box on the add page gets the modal window as its parent window; this can
            // only happen after ShowModalWindow has created that window.
            _mailEventItemAttachmentAddPage.k2txtContent.ParentWindow = (System.Windows.Window)modalWindow.AvalonWindowObject;
            _mailEventItemAttachmentAddPage.k2txtFilename.ParentWindow = (System.Windows.Window)modalWindow.AvalonWindowObject;
            _mailEventItemAttachmentAddPage.k2txtFilenameDynamic.ParentWindow = (System.Windows.Window)modalWindow.AvalonWindowObject;
            _mailEventItemAttachmentAddPage.k2txtLocation
    .           ParentWindow = (System.Windows.Window)modalWindow.AvalonWindowObject;
            _mailEventItemAttachmentAddPage.k2txtMultipleItemList.ParentWindow = (System.Windows.Window)modalWindow.AvalonWindowObject;

            if (newAttachment)
            {
                modalWindow.OKClicked += modalPageNew_OKClicked;
            }
            else
            {
                modalWindow.OKClicked += modalPageEdit_OKClicked;
            }

            modalWindow.SetTitle(SourceCode.Workflow.Wizards.Mail.Resources.Resource.pageAttachmentAdd_TitleBarContent);
            modalWindow.ShowButton(ModalWindowButtonTypes.Continue);
            modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
            modalWindow.Show();
        }

        /// <summary>
        /// Detaches every ribbon Click handler before disposing its item, disposes the add page and
        /// unhooks both OK handlers from the last modal window. The list view's bindings are
        /// cleared and the process and event item released whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.addRibbonItem != null)
                {
                    this.addRibbonItem.Click -= this.addRibbonItem_Click;
                    this.addRibbonItem.Dispose();
                    this.addRibbonItem = null;
                }

                if (this.editRibbonItem != null)
                {
                    this.editRibbonItem.Click -= this.editRibbonItem_Click;
                    this.editRibbonItem.Dispose();
                    this.editRibbonItem = null;
                }

                if (this.removeRibbonItem != null)
                {
                    this.removeRibbonItem.Click -= this.removeRibbonItem_Click;
                    this.removeRibbonItem.Dispose();
                    this.removeRibbonItem = null;
                }

                if (this.removeAllRibbonItem != null)
                {
                    this.removeAllRibbonItem.Click -= this.removeAllRibbonItem_Click;
                    this.removeAllRibbonItem.Dispose();
                    this.removeAllRibbonItem = null;
                }

                if (this._mailEventItemAttachmentAddPage != null)
                {
                    this._mailEventItemAttachmentAddPage.Dispose();
                    this._mailEventItemAttachmentAddPage = null;
                }

                if (this.modalWindow != null)
                {
                    this.modalWindow.OKClicked -= this.modalPageNew_OKClicked;
                    this.modalWindow.OKClicked -= this.modalPageEdit_OKClicked;
                }
            }

            if (lvAttachmentsAdded != null)
            {
                BindingOperations.ClearAllBindings(lvAttachmentsAdded);
                lvAttachmentsAdded.DataContext = null;
                lvAttachmentsAdded = null;
            }

            this._process = null;
            this._eventItem = null;

            base.Dispose(disposing);
        }

        #endregion
        #region Attachment Events
        /// <summary>
        /// The button's Tag holds its row's attachment. The row text box is opened for browsing
        /// only when its own Tag is that same item, and the chosen field is copied into Content at
        /// once rather than waiting for SaveData.
        /// </summary>
        private void cmdK2txtAttachmentsBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as FrameworkElement;
                if (button != null)
                {
                    var mailAttachmentItem = button.Tag as MailAttachmentItem;
                    var k2txtContent = (K2TextBox)FindControl(mailAttachmentItem, "SimpleModeAttachmentTextBox");
                    if (k2txtContent.Tag == mailAttachmentItem)
                    {
                        Common.BrowseForAttachment(ref k2txtContent, false);
                        mailAttachmentItem.Content = k2txtContent.K2Field;
                    }
                }
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.Continue);
            }
        }

        /// <summary>
        /// Find a control in the current data context
        /// </summary>
        /// <param name="context">DataTemplate Container</param>
        /// <param name="controlName">Control Name</param>
        /// <returns>control</returns>
        private FrameworkElement FindControl(object context, string controlName)
        {
            // Rows are matched by reference equality between the wrapper's Tag and context; the
            // first matching row whose generated container holds a control with that name is
            // returned, otherwise null.
            for (int i = 0; i <= lvAttachmentsAdded.Items.Count - 1; i++)
            {
                if (((Common.MailItemWrapper)lvAttachmentsAdded.Items[i]).Tag == context)
                {
                    DependencyObject item = lvAttachmentsAdded.ItemContainerGenerator.ContainerFromItem(lvAttachmentsAdded.Items[i]);
                    var textbox = this.FindVisualChild(item, controlName);

                    if (textbox != null)
                    {
                        return textbox;
                    }
                }
            }
            return null;
        }


        //we use a recursive method here, to get visual children, visual children and so on
        //it returns as soon as it finds the named control in a data template
        private FrameworkElement FindVisualChild(DependencyObject DependencyObj, string controlName)
        {
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(DependencyObj) - 1; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(DependencyObj, i);
                // A ContentPresenter is not descended into; the name is looked up in its
                // ContentTemplate's name scope instead, because controls created from a data
                // template are registered there. Other elements are searched depth-first.
                if (child != null && child is ContentPresenter)
                {
                    var presenter = child as ContentPresenter;
                    var template = presenter.ContentTemplate;
                    //find the control inside data template
                    var findVisual = ((FrameworkElement)template.FindName(controlName, presenter));
                    

                    if (findVisual != null)
                    {
                        return findVisual;
                    }
                }
                else
                {
                    FrameworkElement visualChild = FindVisualChild(child, controlName);
                    if (visualChild != null)
                    {
                        return visualChild;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Events

        #region Ribbon Event

        /// <summary>
        /// Adds a blank single-line attachment directly in the list, without the modal page, after
        /// saving pending inline edits so they survive the rebuild.
        /// </summary>
        private void addRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            var addXmlFields = true;
            // Example: a mail event with AttachmentsVersion 1 only shows the upgrade warning and
            // adds nothing; version 2 or higher, or an escalation, proceeds.
            if (this._eventItem != null && (this._eventItem.AttachmentsVersion) < 2)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.errorUpgradeEventTemplatesHeading, Resource.errorUpgradeEventTemplates, ModalWindowButtonTypes.Continue);
                addXmlFields = false;
            }

            if (addXmlFields == true)
            {
                SaveData();

                // The new item starts with empty file name and content fields that the user fills
                // in its row's text box.
                MailAttachmentItem newMailAttachmentItem = new MailAttachmentItem { IsSingleLineAttachments = true, FileName = new K2Field(new ValueTypePart()), Content = new K2Field(new ValueTypePart()) };
                Properties.Attachments.Add(newMailAttachmentItem);

                this.UpdateLayout();
                this.lvAttachmentsAdded.UpdateLayout();
                this.InitializeListView();
                // After the rebuild the last row is scrolled into view.
                this.lvAttachmentsAdded.ScrollIntoView(this.lvAttachmentsAdded.Items[this.lvAttachmentsAdded.Items.Count - 1]);

                this.SetRibbonButtonsAccordingToSelectedItem();

            }

        }

        /// <summary>
        /// Copies the selected items into an array first, then opens one modal editor per item and
        /// refreshes the list afterwards. The ribbon enables Edit only when exactly one multi-line
        /// row is selected, so this normally opens a single modal.
        /// </summary>
        private void editRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            var xmlFieldSelected = new MailAttachmentItem[this.lvAttachmentsAdded.SelectedItems.Count];
            for (int i = 0; i <= this.lvAttachmentsAdded.SelectedItems.Count - 1; i++)
            {
                xmlFieldSelected[i] = ((Common.MailItemWrapper)this.lvAttachmentsAdded.SelectedItems[i]).Tag as MailAttachmentItem;
            }

            for (int i = 0; i <= xmlFieldSelected.GetLength(0) - 1; i++)
            {
                this.ShowModalAttachments(xmlFieldSelected[i], false);
            }

            this.SetRibbonButtonsAccordingToSelectedItem();
            this.InitializeListView();
            this.lvAttachmentsAdded.UpdateLayout();
        }

        /// <summary>
        /// Takes a snapshot of the selected attachments before removing them from the collection,
        /// then clears the selection with the flag set so the selection handler does not save or
        /// sync checkboxes in between. The flag is reset at the end even when an error was shown.
        /// </summary>
        private void removeRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            this._skipSelectionUpdate = true;

            try
            {
                var attachmentsSelected = new MailAttachmentItem[this.lvAttachmentsAdded.SelectedItems.Count];
                for (int i = 0; i <= this.lvAttachmentsAdded.SelectedItems.Count - 1; i++)
                {
                    attachmentsSelected[i] = ((Common.MailItemWrapper)this.lvAttachmentsAdded.SelectedItems[i]).Tag as MailAttachmentItem;
                }

                for (int i = 0; i <= attachmentsSelected.GetLength(0) - 1; i++)
                {
                    this.Properties.Attachments.Remove(attachmentsSelected[i]);
                }

                this.lvAttachmentsAdded.SelectedItem = -1;
                this.lvAttachmentsAdded.SelectedItem = null;
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.Continue);
            }

            this.InitializeListView();
            this.lvAttachmentsAdded.UpdateLayout();
            this.SetRibbonButtonsAccordingToSelectedItem();

            this._skipSelectionUpdate = false;
        }

        /// <summary>
        /// Clears the collection only when the user answers Yes; the list and ribbon are rebuilt in
        /// either case.
        /// </summary>
        private void removeAllRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            this._skipSelectionUpdate = true;

            if (VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, Resource.MailEventItemAttachmentPropertyPage_RemoveAllConfirmation, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
            {
                Properties.Attachments.Clear();
            }

            this.InitializeListView();
            this.lvAttachmentsAdded.UpdateLayout();
            this.SetRibbonButtonsAccordingToSelectedItem();

            this._skipSelectionUpdate = false;
        }

        #endregion
        MailEventItemAttachmentAddPage _mailEventItemAttachmentAddPage;

        /// <summary>
        /// The add page's item is added to the collection only when its validation passes; the list
        /// is rebuilt and the ribbon updated either way.
        /// </summary>
        private void modalPageNew_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if ((_mailEventItemAttachmentAddPage.ValidateData() == true))
            {
                _mailEventItemAttachmentAddPage.SaveData();
                this.Properties.Attachments.Add(_mailEventItemAttachmentAddPage.AttachmentItem);
            }

            this.SetRibbonButtonsAccordingToSelectedItem();
            this.InitializeListView();
            this.LoadData();
            this.lvAttachmentsAdded.UpdateLayout();
        }

        /// <summary>
        /// Saves straight into the attachment item that was passed to the add page; nothing is
        /// added, since that item is already in the collection.
        /// </summary>
        private void modalPageEdit_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if ((_mailEventItemAttachmentAddPage.ValidateData() == true))
            {
                _mailEventItemAttachmentAddPage.SaveData();
            }

            this.SetRibbonButtonsAccordingToSelectedItem();
            this.InitializeListView();
            this.LoadData();
            this.lvAttachmentsAdded.UpdateLayout();
        }

        /// <summary>
        /// Double-click opens the modal editor only for multi-line rows; single-line rows are
        /// edited in place.
        /// </summary>
        private void lvAttachmentsAdded_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedWrapper = this.lvAttachmentsAdded.SelectedItem as Common.MailItemWrapper;
            if (this.lvAttachmentsAdded.SelectedItem != null && !(selectedWrapper.Tag as MailAttachmentItem).IsSingleLineAttachments)
            {
                this.ShowModalAttachments(selectedWrapper.Tag as MailAttachmentItem, false);
                this.SetRibbonButtonsAccordingToSelectedItem();
                this.lvAttachmentsAdded.UpdateLayout();
            }
        }
        #endregion

        #region Attachment methods

        void EditLegacyItem(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        //This event is just for if the user has a field available that coincides directly with an attachement item PartType which we might be able to wrap in K2FieldPart Function.
        private bool SimpleModeAttachmentTextBox_AddingFieldPart(object sender, K2FieldPart part)
        {
            // Data and XML field parts, and workflow context parts, are accepted only when the
            // helper says they can be wrapped as an attachment; any other part type is accepted.
            if ((part is SourceCode.Workflow.Design.DataFieldPart || part is SourceCode.Workflow.Design.XmlFieldPart))
            {
                if (Common.CanWrapDataFieldAsAttachment(part) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else if ((part is SourceCode.Workflow.Design.WorkflowContextFieldPart))
            {
                if (Common.CanWrapWorkflowContextFieldPartAsAttachment(part) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private void SimpleModeAttachmentTextBox_FieldPartAdded(object sender, K2FieldPart part)
        {
            // Sender is the row's text box; its Tag gives the attachment, which is used to find
            // the same text box again by name.
            var textbox = sender as FrameworkElement;
            if (textbox != null)
            {
                var attachmentItem = textbox.Tag as MailAttachmentItem;
                var k2Textbox = (K2TextBox)FindControl(attachmentItem, "SimpleModeAttachmentTextBox");
                this.HideK2Error(k2Textbox);

                //This event is just for if the user has a field available that coincides directly with an attachement item PartType which we might be able to wrap in K2FieldPart Function.
                if (Common.CanWrapWorkflowContextFieldPartAsAttachment(part) == true)
                {
                    Common.WrapWorkflowAttachmentsInFunction(part, ref k2Textbox);
                }
                else
                {
                    // Parts that cannot be wrapped as a workflow attachment are wrapped against
                    // the process and, for a mail event, the event's activity.
                    Common.WrapFieldPart(_process, _eventItem != null ? _eventItem.Event.Activity : null, part, ref k2Textbox);
                }
            }
        }

        /// <summary>
        /// Runs as each row's template loads. It finds the row's text box by its attachment,
        /// changes its focus behaviour, registers the wizard's context service, limits accepted
        /// field parts to the seven listed types and links the row's browse button as the text
        /// box's context browser button.
        /// </summary>
        private void SimpleModeAttachmentTextBox_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            var attachmentItem = (sender as FrameworkElement).Tag as MailAttachmentItem;
            var k2Textbox = (K2TextBox)FindControl(attachmentItem, "SimpleModeAttachmentTextBox");
            (k2Textbox as K2TextBoxEx).ChangeFocusBehaviour();

            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(k2Textbox, this.Wizard);
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(k2Textbox, true, new[] { typeof(SourceCode.Workflow.Functions.Design.FunctionFieldPart), typeof(SmartObjectFieldPart), typeof(DataFieldPart), typeof(XmlFieldPart), typeof(ComplexTypeReferenceFieldPart), typeof(ItemReferenceFieldPart), typeof(WorkflowContextFieldPart) });
            var button = (Button)FindControl(attachmentItem, "cmdK2txtAttachments");
            k2Textbox.ContextBrowserButton = button;
        }

        /// <summary>
        /// Gives the checkbox's templated parent a 2-pixel left margin.
        /// </summary>
        private void IsSelectedCheckBox_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            ((sender as CheckBox).TemplatedParent as FrameworkElement).Margin = new System.Windows.Thickness(2, 0, 0, 0);
        }

        /// <summary>
        /// Checking a row's checkbox selects its row. The flag is set first so the resulting
        /// selection change does not make lvAttachmentsAdded_SelectionChanged rewrite all
        /// checkboxes; the loop stops at the first row whose Tag matches. Exceptions are swallowed.
        /// </summary>
        private void IsSelectedCheckBox_Checked(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this._skipSelectionUpdate = true;
                SaveData();

                var attachmentItem = (sender as FrameworkElement).Tag as MailAttachmentItem;
                foreach (Common.MailItemWrapper item in this.lvAttachmentsAdded.Items)
                {
                    if (item.Tag == attachmentItem)
                    {
                        var lvi = (ListViewItem)this.lvAttachmentsAdded.ItemContainerGenerator.ContainerFromItem(item);
                        lvi.IsSelected = true;
                        break;
                    }
                }

                this._skipSelectionUpdate = false;
                this.SetRibbonButtonsAccordingToSelectedItem();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: unchecking deselects the matching row under the same
        /// flag, and exceptions are swallowed.
        /// </summary>
        private void IsSelectedCheckBox_Unchecked(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this._skipSelectionUpdate = true;
                this.SaveData();

                var attachmentItem = (sender as FrameworkElement).Tag as MailAttachmentItem;
                foreach (Common.MailItemWrapper item in this.lvAttachmentsAdded.Items)
                {
                    if (item.Tag == attachmentItem)
                    {
                        var lvi = (ListViewItem)this.lvAttachmentsAdded.ItemContainerGenerator.ContainerFromItem(item);
                        lvi.IsSelected = false;
                        break;
                    }
                }

                this._skipSelectionUpdate = false;
                this.SetRibbonButtonsAccordingToSelectedItem();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs only for selection changes not made by this page's own handlers. It saves inline
        /// edits, then sets each row's checkbox to match whether that row is selected. Setting
        /// IsChecked raises the checkbox handlers, but their row already has the matching selection
        /// state, so no further change follows.
        /// </summary>
        private void lvAttachmentsAdded_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((this._skipSelectionUpdate == false))
                {
                    this.SaveData();

                    //Select or deselect all checkboxes based on selectly status.
                    foreach (Common.MailItemWrapper item in this.lvAttachmentsAdded.Items)
                    {
                        var attachmentItem = item.Tag as MailAttachmentItem;

                        var chkIsSelected = (CheckBox)FindControl(attachmentItem, "IsSelectedCheckBox");
                        if (this.lvAttachmentsAdded.SelectedItems.Contains(item))
                        {
                            chkIsSelected.IsChecked = true;
                        }
                        else
                        {
                            chkIsSelected.IsChecked = false;
                        }
                    }

                    this.SetRibbonButtonsAccordingToSelectedItem();
                }
            }
            catch
            {
            }
        }

        private void SimpleModeAttachmentTextBox_K2FieldChanged(K2Field field)
        {

        }
        #endregion
    }
}
