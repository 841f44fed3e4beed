/*
 * Lets the user name a new folder and pick a SharePoint site, list and optional parent folder for
 * a create-folder event, and stores the choices in the activity's event XML. Initialize parses the
 * activity's WizardEventXml and the host's input data, fills the SharePointBrowser with the saved
 * site, list and folder and the web service address, and loads the saved folder name into
 * txtFolderName. IsComplete checks the folder name and that a list is chosen. ApplyToActivity
 * writes the values back to the same XML paths that Initialize reads. OnDragOver passes drag
 * feedback to whichever child control is under the pointer, and the windowClosed flag set by
 * OnClose stops error messages once the page is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.CreateFolder
{
    public partial class CreateFolderInListPage1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        #region Fields
        /// <summary>
        /// Set only by OnClose; once true, exceptions caught in Initialize and ApplyToActivity are
        /// swallowed without showing a message.
        /// </summary>
        private bool windowClosed;

        /// <summary>
        /// Panel handed over by SetDragPanel; this class only holds it, and Dispose clears it.
        /// </summary>
        private System.Windows.Controls.Panel _dragPanel;
        /// <summary>
        /// Captured from the activity in Initialize and returned as PageHeading, so the heading is
        /// empty until Initialize runs.
        /// </summary>
        private string _activityName = string.Empty;
        /// <summary>
        /// Set by SetWizardContainer and cleared again by Dispose.
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Filled in Initialize from the input data's ListName property, but only when the input
        /// data also has a ListId property.
        /// </summary>
        private string _currentListName = string.Empty;
        /// <summary>
        /// Set by Dispose and reported through IsDisposed.
        /// </summary>
        private bool _isDisposed;
        #endregion

        #region Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreateFolderInListPage1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Apply the settings in the UserControl to the underlying business object.
        /// </summary>
        /// <param name="activity">The Activity settings go here.</param>
        public void ApplyToActivity(Activity activity)
        {
            XDocument doc = null;
            XElement spsUrl = null;
            XElement listName = null;
            XElement listFolder = null;
            XElement sharePointUrl = null;
            XElement folderName = null;
            XDocument xDoc = null;
            try
            {
                // The stored event XML is parsed and edited in place. If any lookup below yields
                // null, the matching assignment throws a NullReferenceException, the catch reports
                // it, and activity.WizardEventXml keeps its old text.
                doc = XDocument.Parse(activity.WizardEventXml);


                spsUrl = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value");
                listName = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ListName']/Value");
                listFolder = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ListFolder']/Value");
                sharePointUrl = MainApplication.SelectSingleNode(doc.Root, "/Event/EventPageDetails/SharePointUrl");
                folderName = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='FolderName']/Value");

                // Site, list and folder come from the browser's current selection. The folder name
                // is stored as XML from txtFolderName, which Initialize later parses back with
                // XDocument.Parse.
                spsUrl.Value = SharePointBrowser.SharePointUrlXML;
                listName.Value = SharePointBrowser.ListXML;
                listFolder.Value = SharePointBrowser.Folder;
                folderName.Value = txtFolderName.GetXml();

                // The edited document is written back only if every lookup and assignment above
                // succeeded; any exception skips this step.
                activity.WizardEventXml = doc.ToString();
            }
            catch (Exception ex)
            {
                // The exception message is shown only while the page is still open.
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (folderName != null)
                {
                    folderName = null;
                }
                if (listFolder != null)
                {
                    listFolder = null;
                }
                if (listName != null)
                {
                    listName = null;
                }
                if (spsUrl != null)
                {
                    spsUrl = null;
                }
                if (doc != null)
                {
                    doc = null;
                }
                if (sharePointUrl != null)
                {
                    sharePointUrl = null;
                }
                if (xDoc != null)
                {
                    xDoc = null;
                }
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
            get { return string.Empty; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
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

        public bool IsComplete(bool showMessages)
        {
            // Characters not allowed anywhere in a folder name; each character of the trimmed name
            // is tested against this set below.
            const string invalidChars = "~\"#%&*:<>?/\\{|}";
            string folderName;

            // An empty box fails before the text is read, and it uses its own message.
            if (txtFolderName.IsEmpty())
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Events.Resources.CreateFolderEmptyNameMessage.ToString(), false);
                }
                return false;
            }

            // The name is trimmed before checking, so outer spaces do not count: " a.b " becomes
            // "a.b", which passes every rule below.
            folderName = txtFolderName.GetText(true).Trim();

            foreach (var c in folderName)
            {
                // The first bad character ends the check; for example "Q1/Q2" fails on '/'. The
                // message replaces {FN} with the trimmed name.
                if (invalidChars.Contains(c))
                {
                    if (showMessages)
                    {
                        Page.MainPage.ShowMessage(Events.Resources.CreateFolderInvalidCharsNameMessage.ToString().Replace("{FN}", folderName), false);
                    }
                    return false;
                }

            }

            // Dots may not lead, trail or repeat: ".x", "x." and "a..b" all fail, while "a.b"
            // passes. These cases reuse the invalid-characters message.
            if (folderName.StartsWith(".")
                || folderName.EndsWith(".")
                || folderName.IndexOf("..") > -1)
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Events.Resources.CreateFolderInvalidCharsNameMessage.ToString().Replace("{FN}", folderName), false);
                }
                return false;
            }

            // A list must be selected in the browser; the parent folder is not checked, so it may
            // be left unset.
            if (string.IsNullOrEmpty(SharePointBrowser.List))
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Events.Resources.CreateListItemSelectListMessage.ToString(), false);
                }
                return false;
            }




            // Reached only when the name is non-empty, free of bad characters and dot rules, and a
            // list is chosen.
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {

            }
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports to the host right away that initialization is finished; this page has no
            // asynchronous setup.
            onInitializationCompleted((IWizardControl)this);
        }

        public void OnActivated()
        {

        }

        public void OnClose()
        {
            // After this, caught exceptions no longer produce messages.
            windowClosed = true;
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
            get { return _activityName; }
        }

        public string PageTitle
        {
            get
            {
                return Events.Resources.WizardStepHeading;
            }
        }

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

        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {
            _dragPanel = panel;
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;

        }
        /// <summary>
        /// Do you show data fields in the context browser?
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Do you show reference fields in the context browser?
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        /// <summary>
        /// Validate the settings - called before Finish button.
        /// </summary>
        public bool TryFinish()
        {
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        /// <summary>
        /// Releases the references held by the page.
        /// </summary>
        public void Dispose()
        {
            // Only drops references; child controls are not disposed here.
            _isDisposed = true;
            _dragPanel = null;
            _wizardContainer = null;

        }
        /// <summary>
        /// Populates the UserControl with the settings from the underlying object.
        /// </summary>        
        /// <param name="process">The business object containing Process settings.</param>
        /// <param name="activity">The business object containing Activity settings.</param>
        public void Initialize(Process process, Activity activity)
        {
            XDocument doc = null;
            XDocument xmlDoc = null;

            try
            {
                // The heading text and activity name are set first, so they are already in place
                // even if parsing below fails.
                lblFolderHeader.Text = Events.Resources.CreateFolderFolderHeading.ToString();

                _activityName = activity.DisplayName;


                // The host's input data is used below only to find the current list name.
                xmlDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                doc = XDocument.Parse(activity.WizardEventXml);

                // Browser captions and mode are set before the saved values and before
                // SharePointBrowser.Initialize is called at the end.
                SharePointBrowser.Heading = Events.Resources.CreateFolderHeading.ToString();
                SharePointBrowser.HelperText = Events.Resources.CreateFolderListHeading.ToString();
                SharePointBrowser.SharePointSiteHeading = Events.Resources.CreateFolderSitesHeading.ToString();
                SharePointBrowser.SharePointBrowserType = SharePointBrowser.BrowserType.Lists;
                // The saved list, site URL and folder are read from the event XML. If a node is
                // missing, .Value throws, the catch reports it, and SharePointBrowser.Initialize
                // is never reached.
                SharePointBrowser.SavedList = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ListName']/Value").Value.ToString();
                SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value").Value.ToString();
                SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ListFolder']/Value").Value.ToString();


                SharePointBrowser.ExcludeDocSets = false;
                SharePointBrowser.ListRequiresDesignTimeValue = false;
                // The stored folder name is an XML fragment. It is parsed only when non-empty, so
                // an event with no saved name leaves the text box as it is.
                string temp = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='FolderName']/Value").Value.ToString();
                if (!string.IsNullOrEmpty(temp))
                {
                    txtFolderName.SetValue(XDocument.Parse(temp).Root);
                }

                // Element returns null for a missing SharePointUrl, which the check below handles.
                // A missing Event or EventPageDetails element makes the chained call throw
                // instead.
                XElement xShareP = doc.Element("Event").Element("EventPageDetails").Element("SharePointUrl");
                if (xShareP != null && !string.IsNullOrEmpty(xShareP.Value))
                {
                    SharePointBrowser.DefaultSharePointUrl = xShareP.Value;
                }

                //update the current list if adding to a list item.
                if (xmlDoc.Root.Elements("Property").Elements().Count(tmp => tmp.Name == "Name" && tmp.Value == "ListId") > 0)
                {
                    // Single throws unless there is exactly one ListName property, so a ListId
                    // without exactly one matching ListName ends in the catch.
                    _currentListName = xmlDoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value;
                }
                string webAdd = MainApplication.SelectSingleNode(doc.Root, @"Event/EventPageDetails/WebServiceURL").Value.ToString();
                // A relative web service address is made absolute with the application root; an
                // address starting with "http" is used as saved.
                if (!webAdd.ToLower().StartsWith("http"))
                {
                    SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + webAdd;
                }
                else
                {
                    SharePointBrowser.WebServiceAddressUrl = webAdd;
                }

                // Called last, once every saved value, caption and the web service address are set
                // on the browser.
                SharePointBrowser.Initialize();

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (xmlDoc != null)
                {
                    xmlDoc = null;
                }
                if (doc != null)
                {
                    doc = null;
                }
            }
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {

        }

        /// <summary>
        /// Is the form disposed of.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }

        }
        /// <summary>
        /// Per drag drop implemenation.
        /// </summary>
        /// <param name="dragdata"></param>
        /// <param name="e"></param>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Per drag drop implemenation.
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // The pointer is hit-tested against each child in that child's own coordinates. The
            // left and top edges count as outside and the bottom edge as inside. If the pointer is
            // over neither child, the result is null.
            IDragDrop retVal = null;
            Point point = e.GetPosition(txtFolderName);
            if (point.X > 0
                && point.X < txtFolderName.ActualWidth
                && point.Y > 0
                && point.Y <= txtFolderName.ActualHeight)
            {
                retVal = txtFolderName.OnDragOver(dragData, e);
            }
            // The browser is checked second and returns at once, so when both areas match, its
            // result replaces the text box's result.
            point = e.GetPosition(SharePointBrowser);
            if (point.X > 0
                && point.X < SharePointBrowser.ActualWidth
                && point.Y > 0
                && point.Y <= SharePointBrowser.ActualHeight)
            {
                return SharePointBrowser.OnDragOver(dragData, e);
            }

            return retVal;
        }
        /// <summary>
        /// Per drag drop implemenation.
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }



        #endregion Methods

        private void ListTree_SelectionChanged(object sender, EventArgs e)
        {

        }
    }
}
