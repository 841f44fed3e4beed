/*
 * Drives the wizard page where the user picks the source of the documents to convert: either a
 * referenced document field chosen from a combo box, or a SharePoint site and library chosen
 * through an embedded SharePointBrowser. Initialize reads the application's input XML and the
 * activity's saved event XML. From them it restores the radio-button choice, fills the combo with
 * related content fields minus disallowed ones, picks a default entry and then initializes the
 * browser. The radio Checked handlers keep selectedConvertDocFrom and the panel visibility in step
 * with the chosen source. BeforeNext and TryFinish validate that choice and report every problem
 * in a single message. Initialize relies on SetWizardContainer having been called first, because a
 * duplicate field label cancels the wizard through _wizardContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General;

namespace SourceCode.WebDesigner.Designer.Events.WDE.ConvertMultipleDocuments
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// The two values written into selectedConvertDocFrom; their text is the same as the case
        /// labels of the SourceLocationType switch in Initialize.
        /// </summary>
        const string REFERENCEDDOCUMENT = "ItemReference", SHAREPOINTDOCUMENTLIBRARY = "SharePointDocumentLibrary";
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose and when Initialize cancels the wizard; once true, Initialize shows no
        /// further error or duplicate messages.
        /// </summary>
        private bool windowClosed = false;
        private bool _isLoadingLeft = false;
        /// <summary>
        /// UserControl_Loaded hides the overlay and stops the loader animation only while this is
        /// false.
        /// </summary>
        private bool _isLoadingRight = false;
        private XElement _elRoot = null;
        private XDocument docSitesXML;
        /// <summary>
        /// Becomes true when the SharePoint browser raises ValueChanged; nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool ListSelectionChanged = false;
        public bool isBack;
        string currentSiteListId = string.Empty;
        public string activityName = string.Empty;
        /// <summary>
        /// Holds REFERENCEDDOCUMENT or SHAREPOINTDOCUMENTLIBRARY; Initialize starts it at
        /// REFERENCEDDOCUMENT and the radio Checked handlers change it.
        /// </summary>
        public string selectedConvertDocFrom = string.Empty;
        /// <summary>
        /// The saved SourceLocationType value from the event XML, used by the switch in Initialize
        /// to pick the initial radio button.
        /// </summary>
        public string sourceSelected = string.Empty;
        public string savedList = string.Empty;
        public string currentListName = string.Empty;
        private string SharePointUrl = string.Empty;
        private string currentDocName = string.Empty;

        public Page1()
        {
            InitializeComponent();
        }

        #region IWizardControl Members

        /// <summary>
        /// This page runs no asynchronous completion check, and BeginAsynchronousIsComplete below
        /// is empty to match.
        /// </summary>
        public bool WaitForAsynchronousIsComplete() { return false; }

        public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

        public int HelpId
        {
            get { return -1; }
        }

        public bool ShowDataFieldsInContextBrowser { get { return true; } }

        public bool ShowReferenceFieldsInContextBrowser { get { return true; } }

        /// <summary>
        /// The setter discards any assigned value, so the getter returns false whatever callers
        /// assign.
        /// </summary>
        public bool IsMinMaxButtonEnabled { get { return false; } set { value = false; } }

        public void OnPageSizeMaximized(Size newSize) { }

        public void OnPageSizeRestored() { }

        /// <summary>
        /// Always reports complete; the real validation happens in BeforeNext and TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages) { return true; }

        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity) { }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer) { _wizardContainer = wizardContainer; }

        public void OnActivated() { }

        public void OnDeactivated() { }

        public string PageTitle
        {
            get { return WDE.Resources.WizardHeadingInputLocation; }
        }

        public string PageHeading
        {
            get { return activityName; }
        }

        public double RequiredHeight
        {
            get { return 384; }
        }

        public double RequiredWidth
        {
            get { return 587; }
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
            get{return false;}
        }

        /// <summary>
        /// Gathers every validation message in one builder so the user sees all problems at once.
        /// For example, with SharePoint checked and neither a URL nor a library chosen, both
        /// messages are shown on separate lines and the method returns false.
        /// </summary>
        public bool BeforeNext()
        {
            StringBuilder sbErrorFields = new StringBuilder();
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate (null)
            // state as unchecked.
            if (sharepointRdb.IsChecked == true)
            {
                if (string.IsNullOrEmpty(SharePointBrowser.SharePointUrl))
                {
                    sbErrorFields.Append(WDE.Resources.SelectSharePointSite + System.Environment.NewLine);
                }
                if (string.IsNullOrEmpty(SharePointBrowser.Library))
                {
                    sbErrorFields.Append(WDE.Resources.SelectSharePointLibrary + System.Environment.NewLine);
                }
            }
            else if ((refDocRdb.IsChecked == true) && (RefDocCbo.SelectedItemData == null))
            {
                // The {0} placeholder in the required-field template is filled with the Referenced
                // Document label.
                sbErrorFields.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.ReferencedDocument) + System.Environment.NewLine);
            }

            if (sbErrorFields.Length > 0)
            {
                Page.MainPage.ShowMessage(sbErrorFields.ToString(), false);
                return false;
            }
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton() { return false; }

        public bool ForceAllowBackButton() { return false; }

        /// <summary>
        /// Like BeforeNext, but in SharePoint mode it checks only the site URL and not the library,
        /// using the SpecifySharePointUrl message. Any exception is shown to the user and blocks
        /// finishing by returning false.
        /// </summary>
        public bool TryFinish()
        {
            try
            {
                StringBuilder sbErrorFields = new StringBuilder();

                if (sharepointRdb.IsChecked == true)
                {
                    if (string.IsNullOrEmpty(SharePointBrowser.SharePointUrl))
                    {
                        sbErrorFields.Append(WDE.Resources.SpecifySharePointUrl + System.Environment.NewLine);
                    }
                }
                else if ((refDocRdb.IsChecked == true) && (RefDocCbo.SelectedItemData == null))
                {
                    sbErrorFields.Append(
                        WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.ReferencedDocument) + System.Environment.NewLine);
                }

                if (sbErrorFields.Length > 0)
                {
                    Page.MainPage.ShowMessage(sbErrorFields.ToString(), false);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(ex.Message, false);
                return false;
            }
        }

        public Point Location
        {
            // Assignments are ignored, and reads return the default Point, which is (0,0).
            get { return default(Point); }
            set { }
        }

        public void OnClose()
        {
            // Stops Initialize from showing more messages after the window has been closed.
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Initialization is complete once Initialize returns, so the host is told at once, on
            // the calling thread.
            onInitializationCompleted(this);
            return;
        }

        public void SetPages(List<IWizardControl> eventWizardPages) { }

        /// <summary>
        /// Builds a basic HTTP SOAP binding with the largest buffer and message size (2147483647 is
        /// int.MaxValue). Timeouts are close 59 min, open 53 min, receive 30 min and send 21 min.
        /// The finally block clears only the local variable after the return value has been taken,
        /// so the caller still receives the binding.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding bindingSoap = null;

            try
            {
                bindingSoap = new BasicHttpBinding(securityMode);
                bindingSoap.MaxBufferSize = int.MaxValue;
                bindingSoap.MaxReceivedMessageSize = 2147483647;
                bindingSoap.CloseTimeout = new TimeSpan(0, 59, 0);
                bindingSoap.OpenTimeout = new TimeSpan(0, 53, 0);
                bindingSoap.ReceiveTimeout = new TimeSpan(0, 30, 0);
                bindingSoap.SendTimeout = new TimeSpan(0, 21, 0);
                bindingSoap.Security.Mode = securityMode;

                return bindingSoap;
            }
            finally
            {
                if (bindingSoap != null)
                {
                    bindingSoap = null;
                }
            }
        }

        /// <summary>
        /// Restores the page from saved state and fills its controls. Any exception, such as a
        /// failed parse or a Single match that finds no entry or several, ends in the catch block,
        /// which shows the message unless the window is already closed.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument formDefDoc = null;
            XDocument xdoc = null;
            EndpointAddress endPointAddress = null;
            BasicHttpBinding basicHttpBinding = null;
            var referenceDictionary = new Dictionary<string, string>();
            Dictionary<string, string> Items = null;
            string contextType = string.Empty;
            string dataFieldType = string.Empty;
            try
            {
                // The application input XML holds Property elements with Name/Value children;
                // ContextType and ListName are read from it below.
                xdoc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
                // The activity's saved event configuration; the SharePoint settings, saved source
                // type and saved reference field are all read from it.
                formDefDoc = XDocument.Parse(activity.WizardEventXml);
                frameControl.Text = WDE.Resources.ConvertMultipleDocumentsPage1HelperText1;
                sharepointRdb.Content = WDE.Resources.SharePointSiteUrl;
                refDocRdb.Content = WDE.Resources.ReferencedDocument;
                // Default set before the switch; setting IsChecked there can raise the Checked
                // handlers, which overwrite this value.
                selectedConvertDocFrom = REFERENCEDDOCUMENT;

                SharePointBrowser.Heading = WDE.Resources.ConvertMultipleDocumentsPage1HelperText1;
                SharePointBrowser.HelperText = WDE.Resources.DocumentsHeading;
                SharePointBrowser.SharePointSiteHeading = WDE.Resources.SharePointSiteUrl;
                SharePointBrowser.SharePointBrowserType = SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointBrowser.BrowserType.NotDefined;
                // Only SourceItemReferenceField is tested for null before its Value is read; these
                // properties and WebServiceURL are expected in the event XML.
                SharePointBrowser.SavedLibrary = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(formDefDoc.Root, "/Event/EventItemProperties/Property[Name='SourceLibraryName']/Value").Value;
                SharePointBrowser.SavedSharePointSiteURL = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(formDefDoc.Root, "/Event/EventItemProperties/Property[Name='SourceSharePointUrl']/Value").Value;
                SharePointBrowser.SavedFolder = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(formDefDoc.Root, "/Event/EventItemProperties/Property[Name='SourceFolderName']/Value").Value;
                SharePointBrowser.ExcludeDocSets = false;
                string webServiceURL = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(formDefDoc.Root, "Event/EventPageDetails/WebServiceURL").Value;
                sourceSelected = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(formDefDoc.Root, "/Event/EventItemProperties/Property[Name='SourceLocationType']/Value").Value;
                if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(formDefDoc.Root, "/Event/EventItemProperties/Property[Name='SourceItemReferenceField']/FieldName") != null)
                {
                    dataFieldType = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(formDefDoc.Root, "/Event/EventItemProperties/Property[Name='SourceItemReferenceField']/FieldName").Value;
                }

                activityName = activity.DisplayName;

                // Any source type other than the two known ones, including an empty value, is
                // handled the same as ItemReference.
                switch (sourceSelected)
                {
                    case "ItemReference":
                        refDocRdb.IsChecked = true;
                        RefDocStackPanel.Visibility = System.Windows.Visibility.Visible;
                        disableRectangle.Visibility = Visibility.Visible;
                        break;
                    case "SharePointDocumentLibrary":
                        sharepointRdb.IsChecked = true;
                        RefDocStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                        disableRectangle.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        refDocRdb.IsChecked = true;
                        RefDocStackPanel.Visibility = System.Windows.Visibility.Visible;
                        disableRectangle.Visibility = Visibility.Visible;
                        break;
                }

                // Event and EventPageDetails are assumed present. DefaultSharePointUrl is changed
                // only when SharePointUrl exists and is not empty.
                XElement sharePointUrlEl = formDefDoc.Element("Event").Element("EventPageDetails").Element("SharePointUrl");
                if ((sharePointUrlEl != null) && (!string.IsNullOrEmpty(sharePointUrlEl.Value)))
                {
                    SharePointBrowser.DefaultSharePointUrl = sharePointUrlEl.Value;
                }

                // A relative service path is prefixed with the application root URL. Any value
                // starting with "http" (including "https") is used as it is.
                // The ToLower makes the check case-insensitive.
                if (!webServiceURL.ToLower().StartsWith("http"))
                {
                    SharePointBrowser.WebServiceAddressUrl = Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL + webServiceURL;
                }
                else
                {
                    SharePointBrowser.WebServiceAddressUrl = webServiceURL;
                }

                General GT = new General();
                //Getting Context Type for Document
                contextType = xdoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;
                //Getting the Data fileds for the Document
                if (string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                {
                    currentDocName = xdoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    referenceDictionary.Add("WFIProcessField", WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName));
                }
                // The dictionary built so far is passed in and replaced by the one returned.
                referenceDictionary = GT.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, referenceDictionary);

                Dictionary<string, string> unallowedDictionary = new Dictionary<string, string>();
                // Keys found here are left out of the combo box.
                unallowedDictionary = GT.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                Items = new Dictionary<string, string>();
                // Keys become the combo's item data and values its display text. A repeated
                // display text is treated as a duplicate step name. The user sees a message
                // (unless the window is closed), the wizard is cancelled and the loop stops. The
                // rest of Initialize still runs on the entries added so far.
                foreach (KeyValuePair<string, string> keyValuepair in referenceDictionary)
                {
                    if (!unallowedDictionary.ContainsKey(keyValuepair.Key.ToString()))
                    {
                        if (!Items.ContainsValue(keyValuepair.Value))
                        {
                            RefDocCbo.AddItem(keyValuepair.Value, keyValuepair.Key);
                            Items.Add(keyValuepair.Key, keyValuepair.Value);
                        }
                        else
                        {
                            if (!windowClosed)
                            {
                                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(WDE.Resources.DuplicateStepNamesNotAllowed, false);
                            }
                            _wizardContainer.InvokeCancel();
                            windowClosed = true;
                            break;
                        }
                    }
                }

                // Selection order: the saved field name first, then the current document when the
                // context is a document and WFIProcessField is allowed, then the first item. If
                // the combo is empty nothing is selected, and BeforeNext rejects reference mode.
                if (!string.IsNullOrEmpty(dataFieldType))
                {
                    RefDocCbo.SelectedItemData = dataFieldType;
                    RefDocCbo.Select();
                }
                else if (RefDocCbo.ItemCount > 0)
                {
                    if (!unallowedDictionary.ContainsKey("WFIProcessField") && string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                    {
                        RefDocCbo.SelectedItemData = "WFIProcessField";
                        RefDocCbo.Select();
                    }
                    else
                    {
                        RefDocCbo.SelectFirst();
                        RefDocCbo.Select();
                    }
                }
                // Called last, after the saved site, library, folder, default URL and service
                // address have been set.
                SharePointBrowser.Initialize();
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (xdoc != null)
                {
                    xdoc = null;
                }
                if (formDefDoc != null)
                {
                    formDefDoc = null;
                }
                if (basicHttpBinding != null)
                {
                    basicHttpBinding = null;
                }
                if (endPointAddress != null)
                {
                    endPointAddress = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// The Initialize switch can make the disable rectangle visible; here it is hidden again
        /// once the control loads, unless _isLoadingRight is set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoadingRight)
            {
                disableRectangle.Visibility = Visibility.Collapsed;
                loaderLists.StopAnimation();
            }
        }

        /// <summary>
        /// The null check covers Checked firing before RefDocStackPanel has been assigned, as can
        /// happen while the XAML is still loading.
        /// </summary>
        private void RefDocRdb_Checked(object sender, RoutedEventArgs e)
        {
            if (RefDocStackPanel != null)
            {
                RefDocStackPanel.Visibility = System.Windows.Visibility.Visible;
                // Unlike the ItemReference case in Initialize, choosing this option by hand hides
                // the disable rectangle.
                disableRectangle.Visibility = Visibility.Collapsed;
                selectedConvertDocFrom = REFERENCEDDOCUMENT;
            }
        }

        /// <summary>
        /// Hides the referenced-document panel and switches the source to the SharePoint library;
        /// the same null check guards early Checked events.
        /// </summary>
        private void SharepointRdb_Checked(object sender, RoutedEventArgs e)
        {
            if (RefDocStackPanel != null)
            {
                RefDocStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
                selectedConvertDocFrom = SHAREPOINTDOCUMENTLIBRARY;
            }
        }

        #region IDisposable Members
        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Marks the object disposed first. It then disposes the SharePoint browser and clears the
        /// field, so OnDragOver, which forwards to that browser, cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            if (docSitesXML != null)
            {
                docSitesXML = null;
            }
            if (loaderLists != null)
            {
                loaderLists = null;
            }
            if (SharePointBrowser != null)
            {
                SharePointBrowser.Dispose();
                SharePointBrowser = null;
            }
        }

        #endregion
        /// <summary>
        /// Records that the user changed the SharePoint selection; nothing else happens here.
        /// </summary>
        private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
        {
            ListSelectionChanged = true;
        }

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Drag-over is handed to the SharePoint browser, and its result is returned as the drop
        /// target; OnDragLeave and OnDrop do nothing.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return SharePointBrowser.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion
    }
}
