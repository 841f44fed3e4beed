/*
 * Wizard page where the user picks a SharePoint list through the embedded SharePointBrowser
 * control. Initialize copies the saved list, site URL and folder from the activity's
 * EventItemProperties into the browser and sets its web service address. It then initializes the
 * browser. Moving forward goes through BeforeNext and TryFinish, which block Next until a list is
 * chosen. ApplyToActivity writes nothing back, and Dispose passes disposal on to the browser.
 * Drag-over is forwarded to the browser, while drops on the page itself do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.Designer.Events.ReferenceItem.AddListItemReference
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        public Page1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by OnClose; while it is true, Initialize no longer shows its error messages.
        /// </summary>
        public bool windowClosed = false;
        private WizardContainer _wizardContainer;
        public bool isBack = false;

        #region Public Properties

        /// <summary>
        /// Filled from the activity's display name in Initialize and shown as PageHeading.
        /// </summary>
        public string activityName = string.Empty;
        /// <summary>
        /// Set from the process's ListName property only when the process XML also has a ListId
        /// property.
        /// </summary>
        public string currentListName = string.Empty;
        /// <summary>
        /// Set to true again on every browser value change; nothing in this class sets it to false.
        /// </summary>
        public bool ListSelectionChanged = true;


        #endregion Public Properties

        #region IEventWizardPage Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        /// <summary>
        /// Does nothing and never calls onFinishedMethod.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        #endregion

        #region IWizardControl Implementation
        public int HelpId
        {
            get { return -1; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// The getter always returns false; the setter only reassigns its own parameter, so no
        /// value is kept.
        /// </summary>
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

        /// <summary>
        /// Always true here; the real gate on moving forward is TryFinish through BeforeNext.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Writes nothing to the activity.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
        }
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return ReferenceItem.Resources.WizardStepHeading; }
        }

        public string PageHeading
        {
            get { return this.activityName; }
        }

        /// <summary>
        /// The page asks its host for a fixed size, 330 high by 558 wide.
        /// </summary>
        public double RequiredHeight
        {
            get { return 330; }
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

        #endregion
        /// <summary>
        /// Next is allowed only when TryFinish succeeds.
        /// </summary>
        public bool BeforeNext()
        {
            if (TryFinish())
            {
                return true;
            }
            return false;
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
        /// Returns false and shows SelectListMessage while the browser has no list (null or empty).
        /// Any exception thrown while checking is also shown as a message and gives false.
        /// </summary>
        public bool TryFinish()
        {
            try
            {
                if (String.IsNullOrEmpty(SharePointBrowser.List))
                {
                    Page.MainPage.ShowMessage(ReferenceItem.Resources.SelectListMessage, false);                    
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

        public System.Windows.Point Location
        {
            get { return default(System.Windows.Point); }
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
            get { return ""; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }
        public void SetDragPanel(Panel panel)
        {
        }


        /// <summary>
        /// Reports completion at once, before this method returns.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Any failure here is caught and shown as a message. This includes a missing property,
        /// where Single throws. In that case the browser's Initialize is skipped.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XDocument _wizardEventXml = null;
            XDocument _processXml = null;

             IEnumerable<XElement> _activityProperties = null;
            try
            {

                activityName = activity.DisplayName;
                _processXml = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
                _wizardEventXml = XDocument.Parse(activity.WizardEventXml);

                // Each property element is expected to hold Name and Value children. A name that
                // is absent or repeated makes the Single calls below throw.
                _activityProperties = from _prop in _wizardEventXml.Root.Element("EventItemProperties").Elements() select _prop;
                #region 	

                this.SharePointBrowser.Heading = ReferenceItem.Resources.GetSharePointListItemPage1HelperText;
                this.SharePointBrowser.HelperText = ReferenceItem.Resources.ListHeading;
                this.SharePointBrowser.SharePointSiteHeading = ReferenceItem.Resources.CreateListItemReferenceHeading;
                this.SharePointBrowser.SharePointBrowserType = SharePointBrowser.BrowserType.ListBrowser;
                this.SharePointBrowser.SavedList = _activityProperties.Single(tmp => tmp.Element("Name").Value == "SharePointList").Element("Value").Value;
                this.SharePointBrowser.SavedSharePointSiteURL = _activityProperties.Single(tmp => tmp.Element("Name").Value == "SiteUrl").Element("Value").Value;
                this.SharePointBrowser.SavedFolder = _activityProperties.Single(tmp => tmp.Element("Name").Value == "SharePointFolder").Element("Value").Value;
                this.SharePointBrowser.ExcludeDocSets = false;

                // The presence of ListId decides whether ListName is read; Single throws if
                // ListName is then missing or repeated.
                if (_processXml.Root.Elements("Property").Elements().Count(tmp => tmp.Name == "Name" && tmp.Value == "ListId") > 0)
                {
                    currentListName = _processXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value;
                }
                string _webServiceUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(_wizardEventXml.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

                // A relative web service path is prefixed with the application's root URL, so
                // "/_vti_bin/x" becomes RootURL + "/_vti_bin/x". An address starting with "http"
                // (which covers "https") is used as it is.
                if (!_webServiceUrl.ToLower().StartsWith("http"))
                {
                    this.SharePointBrowser.WebServiceAddressUrl = Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL + _webServiceUrl;
                }
                else
                {
                    this.SharePointBrowser.WebServiceAddressUrl = _webServiceUrl;
                }
                #endregion 

                // Called last so the browser starts with the saved list, site, folder and web
                // service address already set.
                this.SharePointBrowser.Initialize();
            }
            catch (Exception ex)
            {
                // Once the window has closed, errors from this setup are dropped without a
                // message.
                if (!windowClosed)
                { Page.MainPage.ShowMessage(ex.Message, false); }
            }
            finally
            {
                if (_processXml != null)
                {
                    _processXml = null;
                }
                if (_wizardEventXml != null)
                {
                    _wizardEventXml = null;
                }
            }
           
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Sets the disposed flag first, then disposes the browser control.
        /// </summary>
        public void Dispose()
        {
            this._isDisposed = true;
            SharePointBrowser.Dispose();
        }

        private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
        {
            ListSelectionChanged = true;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Returns whatever drop target the browser reports for this drag.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return SharePointBrowser.OnDragOver(dragData, e);
        }
         #region IDragDrop Members

        /// <summary>
        /// Drops are not handled on this page itself.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion
    }
}
