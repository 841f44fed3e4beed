/*
 * Hosts one wizard page for a create-folder event, where the user picks a SharePoint site, library
 * and folder in SharePointBrowser and enters a folder name in txtFolderName. Initialize parses the
 * activity's WizardEventXml, loads the saved site, library, folder and name into these controls,
 * and then starts the browser. ApplyToActivity reads the controls back into the same property
 * nodes and stores the rewritten XML on the activity. IsComplete lets the page finish only with a
 * valid folder name and a chosen library. OnClose sets a flag that silences error messages from
 * both XML paths, and OnDragOver sends a drag to the control under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using System.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Windows.Input;
using System.Windows;

namespace SourceCode.WebDesigner.Designer.Events.CreateFolder
{
    public partial class CreateFolderPage1 : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {
        #region Fields

        /// <summary>
        /// Set by OnClose. While it is true, the catch blocks in Initialize and ApplyToActivity
        /// swallow exceptions instead of showing them.
        /// </summary>
        private bool windowClosed = false;
        private Panel _dragPanel = null;
        private WizardContainer _wizardContainer = null;
        /// <summary>
        /// Filled from activity.DisplayName in Initialize and returned as PageHeading, so it stays
        /// empty until Initialize runs.
        /// </summary>
        private string _activityName = string.Empty;
        private bool _isDisposed = false;

        #endregion Fields

        #region Constructors

        public CreateFolderPage1()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Round-trips the activity XML: parse it, find each property's Value node by its Name,
        /// overwrite the node from the controls, and serialize the whole document back onto the
        /// activity.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument activityDoc = null;
            XElement sharePointUrl = null;
            XElement documentLibrary = null;
            XElement folder = null;
            XElement defaultSharePointUrl = null;
            XElement folderName = null;
            XDocument eventPageDetails = null;

            try
            {
                activityDoc = XDocument.Parse(activity.WizardEventXml);

                // All of these lookups must succeed, because the assignments below dereference
                // them. A missing node raises an exception that ends in the catch block, and
                // WizardEventXml then keeps its old content.
                sharePointUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value");
                documentLibrary = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentLibrary']/Value");
                folder = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='DocLibFolder']/Value");
                defaultSharePointUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventPageDetails/SharePointUrl");
                folderName = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='FolderName']/Value");
                
                // The site, library and folder come from the browser's current selection. The site
                // and library are stored in their XML forms, and the folder is stored as plain
                // text.
                sharePointUrl.Value = this.SharePointBrowser.SharePointUrlXML;
                documentLibrary.Value = this.SharePointBrowser.LibraryXML;
                folder.Value = this.SharePointBrowser.Folder;
                // The folder name is stored as the text box's XML, which Initialize later parses
                // back with XDocument.Parse and SetValue.
                folderName.Value = this.txtFolderName.GetXml();

                // This is the only write to the activity. It happens after every node is set, so a
                // failure on any earlier step leaves the activity unchanged.
                activity.WizardEventXml = activityDoc.ToString();
            }
            catch (Exception ex)
            {
                // After the wizard window is closed, errors are dropped silently rather than
                // shown.
                if (!this.windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                folderName = null;
                folder = null;
                documentLibrary = null;
                sharePointUrl = null;
                activityDoc = null;
                eventPageDetails = null;
            }
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public string ContextBrowserHeading
        {
            get { return string.Empty ; }
        }

        #region IWizardControl Members

        public string ContextBrowserType
        {
            get
            {
                return "Wizards";
            }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure returns false. The order is:
        /// empty name, forbidden characters, dot rules, then a missing library. Messages appear
        /// only when showMessages is true.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (this.txtFolderName.IsEmpty())
            {
                if (showMessages) MainPage.ShowMessage(Events.Resources.CreateFolderEmptyNameMessage.ToString(), false);
                return false;
            }

            // Leading and trailing spaces are trimmed before any check. For example, "  Reports. "
            // becomes "Reports." and then fails the trailing-dot rule.
            String vInputString = txtFolderName.GetText(false).Trim();

            //Check for Illegal characters

            foreach (char TestChar in vInputString)
            {
                // A name fails if it contains even one of the characters listed here. The message
                // substitutes the trimmed name for the "{FN}" placeholder.
                if ("~\"#%&*:<>?/\\{|}".Contains(TestChar))
                {
                    if (showMessages) MainPage.ShowMessage(Events.Resources.CreateFolderInvalidCharsNameMessage.ToString().Replace("{FN}", vInputString), false);
                    return false;
                }
            }

            // Dots may appear only inside the name and never side by side. For example, "a.b"
            // passes, while ".a", "a." and "a..b" all fail.
            if (vInputString.StartsWith(".") || vInputString.EndsWith(".") || vInputString.IndexOf("..") > -1)
            {
                if (showMessages) MainPage.ShowMessage(Events.Resources.CreateFolderInvalidCharsNameMessage.ToString().Replace("{FN}", vInputString), false);
                return false;
            }

            // The folder name is checked before the library. A valid name with no library selected
            // still returns false here, with the select-list message.
            String listName = SharePointBrowser.Library;
            if (String.IsNullOrEmpty(listName))
            {
                if (showMessages) MainPage.ShowMessage(Events.Resources.CreateListItemSelectListMessage.ToString(), false);
                return false;
            }

            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { }
        }

        public Point Location
        {
            get { return new Point(0, 0); }
            set { }
        }

        /// <summary>
        /// Calls the host back at once with this page, since the page has no asynchronous setup of
        /// its own to wait for.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void OnActivated()
        {
        }

        /// <summary>
        /// The flag is never reset, so once the window is closed this page stops showing error
        /// messages.
        /// </summary>
        public void OnClose()
        {
            this.windowClosed = true;
        }

        public void OnDeactivated()
        {
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public string PageHeading
        {
            get { return this._activityName; }

        }

        public string PageTitle
        {
            get { return Events.Resources.WizardStepHeading; }
        }

        /// <summary>
        /// The page asks the host for a fixed size of 558 wide by 356 high.
        /// </summary>
        public double RequiredHeight
        {
            get { return 356; }
        }

        public double RequiredWidth
        {
            get { return 558; }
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

        public void SetDragPanel(Panel panel)
        {
            this._dragPanel = panel;
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }



        public bool TryFinish()
        {
            return true;
        }

        #endregion EventHandlers

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }


        /// <summary>
        /// Disposes the SharePointBrowser and releases the references to the host panel and wizard
        /// container. The null check lets a second call skip the browser.
        /// </summary>
        public void Dispose()
        {
            this._isDisposed = true;
            this._dragPanel = null;
            this._wizardContainer = null;
            if (this.SharePointBrowser != null)
            {
                this.SharePointBrowser.Dispose();
                this.SharePointBrowser = null;
            }
        }

        /// <summary>
        /// Fills the page from the activity's WizardEventXml. Any exception is caught and shown
        /// unless the window has closed. A failure part way leaves the controls partly set and
        /// SharePointBrowser.Initialize not called.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument MainApplicationInput = null;
            XDocument activityDoc = null;

            try
            {
                this.lblFolderHeader.Text = Events.Resources.CreateFolderFolderHeading.ToString();
                this._activityName = activity.DisplayName;

                // MainApplicationInput is parsed here, but nothing below reads it. A malformed
                // InputData still throws and skips the rest of the setup.
                MainApplicationInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                activityDoc = XDocument.Parse(activity.WizardEventXml);
                 
                SharePointBrowser.Heading = Events.Resources.CreateFolderHeading.ToString();
                SharePointBrowser.HelperText = Events.Resources.CreateFolderListHeading.ToString();
                SharePointBrowser.SharePointSiteHeading = Events.Resources.CreateFolderSitesHeading.ToString();
                SharePointBrowser.SharePointBrowserType = SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointBrowser.BrowserType.ListItems;
                // The saved library, site URL and folder are handed to the browser. The browser is
                // set to list items and to exclude document sets.
                SharePointBrowser.SavedLibrary = MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentLibrary']/Value").Value.ToString();
                SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value").Value.ToString();
                SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='DocLibFolder']/Value").Value.ToString();
                SharePointBrowser.ExcludeDocSets = true;
                SharePointBrowser.ListRequiresDesignTimeValue = false;

                String folderNameXML = MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property[Name='FolderName']/Value").Value;

                // An empty stored name leaves the text box as it is; otherwise the stored XML
                // fragment is parsed and its root is loaded into the box.
                if (!String.IsNullOrEmpty(folderNameXML))
                {
                    this.txtFolderName.SetValue(XDocument.Parse(folderNameXML).Root);
                }

                // This chain needs both the Event and EventPageDetails elements, or it throws. A
                // missing or empty SharePointUrl leaves the browser's default URL unchanged.
                XElement sharePointUrl = activityDoc.Element("Event").Element("EventPageDetails").Element("SharePointUrl");
                if ((sharePointUrl != null) && !String.IsNullOrEmpty(sharePointUrl.Value))
                {
                    this.SharePointBrowser.DefaultSharePointUrl = sharePointUrl.Value;
                }

                String testValue = MainApplication.SelectSingleNode(activityDoc.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

                // A relative web service path such as a path starting with "/" is prefixed with
                // the application's root URL; the check ignores case, so a value starting with
                // "HTTP" is kept as given. An absolute value is used as saved.
                if (!testValue.ToLower().StartsWith("http"))
                {
                    SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + testValue;
                }
                else
                {
                    SharePointBrowser.WebServiceAddressUrl = testValue;
                }

                // This is called last, after every saved value and the web service address have
                // been assigned to the browser.
                SharePointBrowser.Initialize();
            }
            catch (Exception ex)
            {
                // This has the same rule as ApplyToActivity: the error is shown only while the
                // wizard window is still open.
                if (!this.windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                MainApplicationInput = null;
                activityDoc = null;
            }
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        public bool IsDisposed
        {
            get { return false; }
        }

        #endregion

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Gets the pointer position relative to each child control and tests it against that
        /// control's bounds. If the pointer is over neither control, the result is null.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop currentTarget = null;

            Point pos = e.GetPosition((UIElement)this.txtFolderName);

            // The pointer must lie strictly inside the text box horizontally and in (0,
            // ActualHeight] vertically. For example, Y equal to ActualHeight counts as inside.
            if (pos.X > 0 && pos.X < this.txtFolderName.ActualWidth && pos.Y > 0 && pos.Y <= this.txtFolderName.ActualHeight)
                currentTarget = this.txtFolderName.OnDragOver(dragData, e);

            Point pos2 = e.GetPosition((UIElement)this.SharePointBrowser);

            // SharePointBrowser is tested second, so if both controls report a hit, its target
            // replaces the text box's.
            if (pos2.X > 0 && pos2.X < this.SharePointBrowser.ActualWidth && pos2.Y > 0 && pos2.Y <= this.SharePointBrowser.ActualHeight)
                currentTarget = this.SharePointBrowser.OnDragOver(dragData, e);

            return currentTarget;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {

        }

        #endregion
    }
}
