/*
 * Wizard page for an export-mailbox event that edits four properties held in the activity's event
 * XML: Alias, FolderPath, FileName and ClearContent. Initialize parses the activity's
 * WizardEventXml and the application input data, keeps a live view of the property elements, and
 * loads each stored value into its text box or into the check box. ApplyToActivity writes all four
 * back into that same parsed document and serializes it to the activity, so Initialize must have
 * run first. TryFinish gathers every empty required box into one message, and OnDragOver hands a
 * drag to whichever text box lies under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Text;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization.Json;
using System.Resources;
using System.ServiceModel.Security;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.DesignerPlugin.General.Expressions;

using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.Plugin;
using Sourcecode.WebDesigner.Designer.WizardInterfaces;
using System.Net.Browser;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.ExportMailbox
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl
    {
        #region Variables
        /// <summary>
        /// Host container received through SetWizardContainer; the Enter key handler calls
        /// InvokeNext on it, and Dispose clears it.
        /// </summary>
        WizardContainer _wizContainer = null;
        string activityName = String.Empty;
        /// <summary>
        /// Filled by Initialize from the Value of the metadata property whose Name is
        /// SmartObjectServer.
        /// </summary>
        string smoConnectionString = String.Empty;
        public bool contentTypeChanged = false;
        public bool IsBack = false;
        /// <summary>
        /// Set by OnClose; once true, TryFinish and Initialize stop showing messages through
        /// MainPage.ShowMessage, while the rest of their behaviour is unchanged.
        /// </summary>
        private bool windowClosed;
        #endregion

        #region Constructor
        public Page1()
        {
            InitializeComponent();

        }
        #endregion

        #region IWizardControl Members

        #region Variables
        #region Variables
        /// <summary>
        /// Deferred query over the child elements of EventItemProperties in _xDocEventData; each
        /// enumeration walks the live elements, so setting a Value through it changes the document
        /// that ApplyToActivity serializes.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        /// <summary>
        /// Parsed copy of the activity's WizardEventXml, created in Initialize and written back to
        /// the activity in ApplyToActivity.
        /// </summary>
        public XDocument _xDocEventData = null;

        #endregion
        private bool _isDisposed;
        #endregion

        #region Properties

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #endregion

        #region IWizardControl Methods

        /// <summary>
        /// Always true, whatever showMessages is; the required-field checks are made in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Writes all four properties unconditionally, including the XML of an empty box; each
        /// Single throws InvalidOperationException if its property is absent or repeated.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            _propertyList.Single(tmp => tmp.Element("Name").Value == "Alias").Element("Value").Value = txtAlias.GetXml();
            _propertyList.Single(tmp => tmp.Element("Name").Value == "FolderPath").Element("Value").Value = txtPSTFolderPath.GetXml();
            _propertyList.Single(tmp => tmp.Element("Name").Value == "FileName").Element("Value").Value = txtFilename.GetXml();
            // IsChecked is a nullable bool, so this stores "true" or "false", or an empty string
            // when it has no value; Initialize skips an empty string when loading.
            _propertyList.Single(tmp => tmp.Element("Name").Value == "ClearContent").Element("Value").Value = chkDeleteContent.IsChecked.ToString().ToLower();
            // Serializes the whole document, so properties this page does not edit are written
            // back unchanged.
            activity.WizardEventXml = _xDocEventData.ToString();
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public void OnActivated()
        {
            txtAlias.SetFocus();
        }

        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get { return Resource.ExportMailboxHeader; }
        }

        public string PageHeading
        {
            // Empty until Initialize copies the activity's display name.
            get { return activityName; }
        }

        public double RequiredHeight
        {
            // Fixed page size of 566 by 165 requested from the host.
            get { return 165; }
        }

        public double RequiredWidth
        {
            get { return 566; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public bool BeforeNext() { return true; }
        public bool BeforeBack() { return true; }
        public bool ForceAllowNextButton() { return false; }
        public bool ForceAllowBackButton() { return false; }

        #region TryFinish
        /// <summary>
        /// Checks the three text boxes in order and adds one line per empty box, so a single
        /// message lists every missing field; the check box is never required.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder sb = new StringBuilder();

            if (this.txtAlias.IsEmpty())
            {
                // Each line puts the field's label, with all colons removed, in place of {0}; with
                // alias and file name both empty, the message has two lines and the method returns
                // false.
                sb.Append(Resource.RequiredField.Replace("{0}",Resource.ExportMailboxAlias.Replace(":","")) + Environment.NewLine);
            }
            if (this.txtPSTFolderPath.IsEmpty())
            {
                sb.Append(Resource.RequiredField.Replace("{0}", Resource.ExportMailboxPSTFolder.Replace(":", "")) + Environment.NewLine);
            }
            if (this.txtFilename.IsEmpty())
            {
                sb.Append(Resource.RequiredField.Replace("{0}", Resource.ExportMailboxFileName.Replace(":", "")) + Environment.NewLine);
            }

            // Any collected line means failure; the message is shown only if the window has not
            // been closed.
            if (sb.Length > 0)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(sb.ToString(), false);
                }
                return false;
            }

            return true;
        }
        #endregion
        public Point Location
        {
            // Always reports the default point; assignments are ignored.
            get { return default(Point); }
            set { }
        }
        public void OnClose()
        {
            windowClosed = true;
        }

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

        public bool ShowDataFieldsInContextBrowser { get { return true; } }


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

        #endregion

        #endregion

        #region IEventWizardControl Members

        public void SetPages(List<IWizardControl> eventWizardPages)
        {

        }

        /// <summary>
        /// The text boxes' expression types, drag support and labels are set before the try block,
        /// so they apply even if the XML below fails to parse.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {

            XDocument xDocMetadata;

            txtAlias.ExpressionType = "System.String";
            txtAlias.EnableExtendedStringDragDrop();
            txtFilename.ExpressionType = "System.String";
            txtFilename.EnableExtendedStringDragDrop();
            txtPSTFolderPath.ExpressionType = "System.String";
            txtPSTFolderPath.EnableExtendedStringDragDrop();

            #region Localize Text

            lblHeader.Text = Resource.ExportMailboxHelperText;
            lblAlias.Text = Resource.ExportMailboxAlias;
            lblFileName.Text = Resource.ExportMailboxFileName;
            lblPSTFolder.Text = Resource.ExportMailboxPSTFolder;
            chkDeleteContent.Content = Resource.ExportMailboxDeleteContent;
            #endregion

            try
            {
                this.activityName = activity.DisplayName;

                // Both parses throw on malformed or empty XML, and the catch below reports that.
                xDocMetadata = XDocument.Parse(MainApplicationControl.InputData);


                _xDocEventData = XDocument.Parse(activity.WizardEventXml);



                _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);

                // Searches the children of every Property element for one named Name with the
                // value SmartObjectServer, then reads the Value sibling through its parent; no
                // match or several matches throw.
                smoConnectionString = xDocMetadata.Root.Elements("Property").Elements()
                        .Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer")
                        .Parent.Element("Value").Value;

                // Any of the four lookups throws if its property is missing or repeated, which
                // skips loading all the fields below.
                string xmlAlias = _propertyList.Single(tmp => tmp.Element("Name").Value == "Alias").Element("Value").Value;
                string xmlPSTFolder = _propertyList.Single(tmp => tmp.Element("Name").Value == "FolderPath").Element("Value").Value;
                string xmlFilename = _propertyList.Single(tmp => tmp.Element("Name").Value == "FileName").Element("Value").Value;
                string xmlClearContent = _propertyList.Single(tmp => tmp.Element("Name").Value == "ClearContent").Element("Value").Value;

                // The text values are the XML of expressions and are parsed before being set; an
                // empty value leaves the box as it is.
                if (!string.IsNullOrEmpty(xmlAlias)) 
                    txtAlias.SetValue(XElement.Parse(xmlAlias));
                if (!string.IsNullOrEmpty(xmlPSTFolder)) 
                    txtPSTFolderPath.SetValue(XElement.Parse(xmlPSTFolder));
                if (!string.IsNullOrEmpty(xmlFilename)) 
                    txtFilename.SetValue(XElement.Parse(xmlFilename));
                // bool.Parse accepts "true" or "false" in any letter case, which covers the
                // lower-case text ApplyToActivity writes; any other text throws into the catch.
                if (!string.IsNullOrEmpty(xmlClearContent))
                    chkDeleteContent.IsChecked = bool.Parse(xmlClearContent);

                return;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the page stays open with whatever fields were set
                // before the failure.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Returns false, and BeginAsynchronousIsComplete is empty, so this page offers no
        /// asynchronous completion check.
        /// </summary>
        public bool WaitForAsynchronousIsComplete() { return false; }
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

        /// <summary>
        /// Calls back at once on the caller's thread, since Initialize finishes its work
        /// synchronously.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Required to change state in the WizardContainer
            onInitializationCompleted(this);
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Only drops the references to the container and the event document; ApplyToActivity and
        /// the Enter key handler use both, so they have to run before Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_wizContainer != null)
            {
                _wizContainer = null;
            }
            if (this._xDocEventData != null)
                _xDocEventData = null;
        }

        #endregion

        #region IDragDrop Members

        public void OnDragLeave(Object dragdata, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Tests each box against the pointer position taken relative to that box; if more than one
        /// matched, the last in the order alias, file name, folder path wins, and null means none
        /// matched.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop ddDroppedOn = null;

            Point alias = e.GetPosition(txtAlias);
            Point filename = e.GetPosition(txtFilename);
            Point pstfolder = e.GetPosition(txtPSTFolderPath);


            // X must lie strictly inside the width, but Y may equal the height; in a 200 by 24
            // box, (10, 24) counts as inside while (0, 5) does not.
            if (alias.X > 0 && alias.X < txtAlias.ActualWidth && alias.Y > 0 && alias.Y <= txtAlias.ActualHeight)
                ddDroppedOn = txtAlias.OnDragOver(dragData, e);
            if (filename.X > 0 && filename.X < txtFilename.ActualWidth && filename.Y > 0 && filename.Y <= txtFilename.ActualHeight)
                ddDroppedOn = txtFilename.OnDragOver(dragData, e);
            if (pstfolder.X > 0 && pstfolder.X < txtPSTFolderPath.ActualWidth && pstfolder.Y > 0 && pstfolder.Y <= txtPSTFolderPath.ActualHeight)
                ddDroppedOn = txtPSTFolderPath.OnDragOver(dragData, e);


            return ddDroppedOn;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Enter pressed anywhere in this control moves the wizard to its next step through the
        /// container.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }
    }
}
