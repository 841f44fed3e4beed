/*
 * A wizard page where the user picks a SharePoint document library for an upload-document event.
 * Initialize parses the activity's saved WizardEventXml and configures the embedded
 * SharePointBrowser. It sets the headings, the saved library, site URL and folder, and a web
 * service address, then initializes the browser. BeforeNext and TryFinish refuse to proceed until
 * the browser reports a library, showing a message instead. Most other wizard members return fixed
 * values or do nothing, and ApplyToActivity writes nothing back to the activity.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace SourceCode.WebDesigner.Designer.Events.UploadDocument
{
    public partial class UploadDocumentPage1 : UserControl, IWizardControl, IEventWizardControl, IDisposable
    {
        /// <summary>
        /// Set by OnClose; Initialize checks it so errors raised after the wizard closes are not
        /// shown.
        /// </summary>
        private bool windowClosed = false;
        /// <summary>
        /// Wizard container
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Set to true by SharePointBrowser_ValueChanged and never reset within this class.
        /// </summary>
        public bool selectionChanged = false;
        /// <summary>
        /// The name of the activity
        /// </summary>
        string activityName = string.Empty;
        /// <summary>
        /// Indicates that the object has been diposed
        /// </summary>
        private bool _isDisposed = false;

        public UploadDocumentPage1()
        {
            InitializeComponent();
        }
      
        #region IWizardControl Members

      
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Always complete here; the library requirement is enforced in BeforeNext and TryFinish
        /// instead.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }
        
        #endregion IWizardControl Members
        #region IEventWizardControl Members 

        #region WizardControl Methods
        /// <summary>
        /// Nothing is written to the activity from this page.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
        }
        #endregion WizardControl Methods

        

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        #region IWizardControl Members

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
            get { return Events.Resources.WizardStepHeading; }
        }

        public string PageHeading
        {
            // The activity display name captured in Initialize, empty until it runs.
            get { return activityName; }
        }

        /// <summary>
        /// Fixed size requested from the container; page 2 asks for the same width but a height of
        /// 299.
        /// </summary>
        public double RequiredHeight
        {
            get { return 329; }
        }

        public double RequiredWidth
        {
            get { return 558; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Blocks moving forward while no library is selected; TryFinish repeats the same check, so
        /// finishing from this page is refused too.
        /// </summary>
        public bool BeforeNext()
        {
            if (string.IsNullOrEmpty(this.SharePointBrowser.Library))
            {
                MainPage.ShowMessage(Events.Resources.UploadDocumentSelectLibraryMessage.ToString(), false);
                return false;
            }
            return true;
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

        public bool TryFinish()
        {
            if (string.IsNullOrEmpty(this.SharePointBrowser.Library))
            {
                MainPage.ShowMessage(Events.Resources.UploadDocumentSelectLibraryMessage.ToString(), false);
                return false;
            }
            return true;
        }

        public System.Windows.Point Location
        {
            get { return default(Point); }
            set
            {
            }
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

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            // The assigned value is discarded, so the property always reads false.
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

        /// <summary>
        /// This method is called before initialize. It passes control back to 
        /// the wizard container so that the container can be modal if it needs to be (whilst 
        /// performing and asynchronous operation).
        /// </summary>
        /// <param name="onInitializationCompleted"></param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // The callback runs synchronously, so initialization is reported complete before this
            // method returns and nothing asynchronous is awaited.
            onInitializationCompleted(this);
        }

        #endregion IWizardControl Members

        #endregion IEventWizardControl Members

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }
        
        /// <summary>
        /// Reads saved settings from the Property entries under /Event/EventItemProperties/Property
        /// whose Name is DocumentLibrary, SPSUrl or DocLibFolder, plus
        /// Event/EventPageDetails/WebServiceURL. Any exception stops setup where it happened, so
        /// the browser may be partly configured and never initialized. The message is shown only if
        /// the window has not been closed.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XDocument docSelected = null;
            XDocument docActivitySaved = null;

            try
            {
                // The input data is parsed first, so malformed input data also ends in the catch
                // block.
                string strInputData = MainApplication.MainApplicationControl.InputData;
                docSelected = XDocument.Parse(strInputData);
                docActivitySaved = XDocument.Parse(activity.WizardEventXml);
                activityName = activity.DisplayName;

                    SharePointBrowser.Heading = Events.Resources.UploadDocumentHeading.ToString();
                    SharePointBrowser.HelperText = Events.Resources.UploadDocumentLibrariesHeading.ToString();
                    SharePointBrowser.SharePointSiteHeading = Events.Resources.SiteUrl;
                    SharePointBrowser.SharePointBrowserType = SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointBrowser.BrowserType.Document;
                    SharePointBrowser.SavedLibrary = MainApplication.SelectSingleNode(docActivitySaved.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentLibrary']/Value").Value.ToString();

                    SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(docActivitySaved.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value").Value.ToString();

                    SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(docActivitySaved.Root, "/Event/EventItemProperties/Property/Property[Name='DocLibFolder']/Value").Value.ToString();

                    SharePointBrowser.ExcludeDocSets = false;

                    string serviceURL = MainApplication.SelectSingleNode(docActivitySaved.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                    // A relative service path is resolved against the application root. An
                    // absolute http or https URL is used as it is.
                    if (!serviceURL.ToLower().StartsWith("http"))
                    {
                        SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + serviceURL;
                    }
                    else
                    {
                        SharePointBrowser.WebServiceAddressUrl = serviceURL;
                    }

                    // Runs after every saved value and the service address are assigned, so the
                    // browser starts with them.
                    SharePointBrowser.Initialize();
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
                return;
            }
            finally
            {
                if (docSelected != null)
                {
                    docSelected = null;
                }

                if (docActivitySaved != null)
                {
                    docActivitySaved = null;
                }
            }
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
        private void List_SelectionChanged(object sender, EventArgs e)
        {
        }
        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Only sets the flag; nothing is released here.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }

        #endregion

        private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
        {
            this.selectionChanged = true;
        }
    }
}
