/*
 * A wizard page for picking a SharePoint list, site and folder for a document reference event.
 * Initialize parses the activity's WizardEventXml and the application's input data, loads the
 * saved list, site URL and folder into the SharePointBrowser control, resolves its web service
 * address, and then initializes it. TryFinish lets the wizard finish only once the browser reports
 * a non-empty Library. OnClose sets a flag that stops Initialize from showing error messages after
 * the window has closed. Dispose disposes the browser and clears the reference to it, and
 * drag-over events are passed on to the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Linq;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace SourceCode.WebDesigner.Designer.Events.ReferenceItem.AddDocumentReference
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDragDrop
    {
        string currentSiteListId = string.Empty;
        private WizardContainer _wizardContainer = null;
        public string activityName = string.Empty;
        public string currentListName = string.Empty;
        /// <summary>
        /// Starts true and is set true again by the browser's ValueChanged handler; nothing in this
        /// class sets it to false.
        /// </summary>
        public bool ListSelectionChanged = true;
        /// <summary>
        /// Set by OnClose and read only by Initialize's catch block, so errors raised after the
        /// window closes are not shown.
        /// </summary>
        private bool windowClosed = false;

        public Page1()
        {
            InitializeComponent();
        }

        public bool WaitForAsynchronousIsComplete() { return false; }
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }
        public int HelpId { get { return -1; } }
        public bool ShowDataFieldsInContextBrowser { get { return true; } }
        public bool ShowReferenceFieldsInContextBrowser { get { return true; } }

        public bool IsMinMaxButtonEnabled { get { return false; } set { value = false; } }
        public void OnPageSizeMaximized(Size newSize) { }
        public void OnPageSizeRestored() { }
        public bool IsComplete(bool showMessages) { return true; }

        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity) { }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        public void OnActivated() { }

        public void OnDeactivated() { }

        public string PageTitle { get { return ReferenceItem.Resources.WizardStepHeading; } }
        /// <summary>
        /// Holds the activity's display name once Initialize has read it; before that it is empty.
        /// </summary>
        public string PageHeading { get { return activityName; } }
        /// <summary>
        /// The page asks for a fixed size of 558 by 329, independent of its content.
        /// </summary>
        public double RequiredHeight { get { return 329; } }
        public double RequiredWidth { get { return 558; } }
        public bool RequiresContextBrowser { get { return true; } }
        public bool RequiresIcon { get { return true; } }
        public bool RequiresUsersSearch { get { return false; } }

        public bool BeforeNext() { return true; }
        public bool BeforeBack() { return true; }
        public bool ForceAllowNextButton() { return false; }
        public bool ForceAllowBackButton() { return false; }


        /// <summary>
        /// Finishing is refused, with a message, while the browser has no library selected; an
        /// empty string and null are both treated as no selection.
        /// </summary>
        public bool TryFinish()
        {
            try
            {
                if (string.IsNullOrEmpty(SharePointBrowser.Library))
                {
                    MainPage.ShowMessage(ReferenceItem.Resources.SelectListMessage.ToString(), false);
                    return false;
                }
                return true;
            }
            catch (Exception _ue)
            {
                MainPage.ShowMessage(_ue.Message, false);
                return false;
            }
        }

        public Point Location { get { return default(Point); } set { } }
        public void OnClose() { windowClosed = true; }

        public bool ContextBrowserUsesSilverlightDragDrop { get { return true; } }
        public string ContextBrowserType { get { return ""; } }
        public string ContextBrowserHeading { get { return ""; } }
        public void SetDragPanel(Panel panel) { }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // The callback runs synchronously, so the host treats the page as initialized as soon
            // as it makes this call.
            onInitializationCompleted(this);
        }

        #region IEventWizardControl Members

        public void SetPages(System.Collections.Generic.List<IWizardControl> eventWizardPages)
        {
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Both size limits equal Int32.MaxValue (2147483647). The timeouts are 59 minutes to
        /// close, 53 to open, 30 to receive and 21 to send.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            var defaultBinding = new BasicHttpBinding(securityMode);
            try
            {
                defaultBinding.MaxBufferSize = Int32.MaxValue;
                defaultBinding.MaxReceivedMessageSize = 2147483647;
                defaultBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                defaultBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                defaultBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                defaultBinding.SendTimeout = new TimeSpan(0, 21, 0);
                defaultBinding.Security.Mode = securityMode;
                // The return value is taken before the finally block runs, so setting the local to
                // null afterwards does not affect the binding the caller receives.
                return defaultBinding;
            }
            finally
            {
                defaultBinding = null;
            }
        }

        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument _displayControlProperties = null;
            XDocument _inputDefinition = null;
            try
            {
                _inputDefinition = XDocument.Parse(MainApplicationControl.InputData);
                _displayControlProperties = XDocument.Parse(activity.WizardEventXml);

                // Selects every child of EventItemProperties; each child is expected to contain a
                // Name element and a Value element, which the lookups below match on.
                var _getListXMLNode = from _prop in _displayControlProperties.Root.Element("EventItemProperties").Elements()
                                      select _prop;

                this.SharePointBrowser.Heading = ReferenceItem.Resources.GetSharePointDocumentPage1HelperText.ToString();
                this.SharePointBrowser.HelperText = ReferenceItem.Resources.ListHeading.ToString();
                this.SharePointBrowser.SharePointSiteHeading = ReferenceItem.Resources.CreateListItemReferenceHeading.ToString();
                this.SharePointBrowser.SharePointBrowserType = SharePointBrowser.BrowserType.ListItem;

                // Single throws if no entry, or more than one entry, has the given Name; the catch
                // block then shows that exception's message and the browser is never initialized.
                this.SharePointBrowser.SavedLibrary = _getListXMLNode.Single(_tmp => _tmp.Element("Name").Value == "SharePointList").Element("Value").Value;
                this.SharePointBrowser.SavedSharePointSiteURL = _getListXMLNode.Single(_tmp => _tmp.Element("Name").Value == "SiteUrl").Element("Value").Value;

                this.SharePointBrowser.SavedFolder = _getListXMLNode.Single(_tmp => _tmp.Element("Name").Value == "SharePointFolder").Element("Value").Value;

                this.SharePointBrowser.ExcludeDocSets = false;
                activityName = activity.DisplayName;

                // Whether ListName is read depends only on a ListId entry being present. For
                // example, Property children Name=ListName and Value=Docs set currentListName to
                // "Docs". If ListId is present but ListName is missing, Single throws.
                if (_inputDefinition.Root.Elements("Property").Elements().Count(_tmp => _tmp.Name == "Name" && _tmp.Value == "ListId") > 0)
                {
                    currentListName = _inputDefinition.Root.Elements("Property").Elements().Single(_tmp => _tmp.Name == "Name" && _tmp.Value == "ListName").Parent.Element("Value").Value;
                }

                // The address is read from Event/EventPageDetails/WebServiceURL in the same event
                // XML that supplied the saved values.
                string _webServiceAddressUrl = MainApplication.SelectSingleNode(_displayControlProperties.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                // A relative address is prefixed with the application root; an address already
                // starting with "http" in any case is assigned to the browser as it stands.
                if (!_webServiceAddressUrl.ToLower().StartsWith("http"))
                {
                    this.SharePointBrowser.WebServiceAddressUrl = MainApplicationControl.RootURL + _webServiceAddressUrl;
                }
                else
                {
                    this.SharePointBrowser.WebServiceAddressUrl = _webServiceAddressUrl;
                }

                // Reached only if every lookup above succeeded, so the browser is initialized
                // after its saved library, site, folder and address have all been assigned.
                this.SharePointBrowser.Initialize();
                return;
            }
            catch (Exception _ex)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(_ex.Message, false);
                }
                return;
            }
            finally
            {
                // The two parsed documents are released on success and on failure alike.
                _inputDefinition = null;
                _displayControlProperties = null;
            }
        }
        bool _isDisposed;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// The flag is set first. The browser is then disposed and set to null, so a second call
        /// skips the browser.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            if (SharePointBrowser != null)
            {
                SharePointBrowser.Dispose();
                SharePointBrowser = null;
            }
        }

        #endregion

        #region Events

        private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
        {
            // Marks that the user changed the selection in the browser.
            ListSelectionChanged = true;
        }

        #endregion

        #region IDragDrop Implementation
        public void OnDragLeave(object dragdata, MouseEventArgs e) { }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Drag-over handling is fully delegated, and whatever target the browser returns is
            // passed back to the caller.
            return this.SharePointBrowser.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e) { }
        #endregion
    }
}
