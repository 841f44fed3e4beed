/*
 * Lets the user choose the destination SharePoint site, document library and optional folder.
 * OnInitialize reads earlier choices from the activity's event XML, configures the spBrowser
 * control and points it at the web service address from the wizard event XML. Validate requires a
 * site URL and a library; OnBeforeNext and TryFinish both run it. Only TryFinish copies the
 * browser's selection into the Page1Model held as DataContext, which UploadFormPage2 later reads
 * from the first wizard page when it writes the event XML.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.ComponentModel;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.Designer.Events.InfoPath.Models;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using SourceCode.WebDesigner.Designer.Events.InfoPath.Sharepoint;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Input;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    public partial class UploadFormPage1 : WizardPage, IDragDrop
    {
        #region Constructor

        public UploadFormPage1()
        {
            InitializeComponent();
        }

        public override int HelpId
        {
            get { return 10212; }
        }

        public override String PageTitle
        {
            get { return Resource.Page1Title; }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// WizardPage.Initialize sets Activity before calling this, so Activity is available here.
        /// A property missing from the event XML comes back as an empty string, so a new event
        /// starts with no saved library or folder.
        /// </summary>
        protected internal override void OnInitialize()
        {
            // get stored values from the XML.
            XDocument eventDoc = XDocument.Parse(this.Activity.WizardEventXml);
            this.PageModel.DestinationDocumentLibraryFolder = eventDoc.GetEventItemPropertyValue("DocumentLibraryFolder");
            this.PageModel.DestinationDocumentLibrary = eventDoc.GetEventItemPropertyValue("DocumentLibrary");

            this.spBrowser.Heading = Resource.SharePointBrowserHeading;
            this.spBrowser.HelperText = Resource.SharePointBrowserHelperText;
            this.spBrowser.SharePointSiteHeading = Resource.SharePointBrowserSiteHeading;
            // The browser is set to show document libraries, and document sets are not excluded.
            this.spBrowser.SharePointBrowserType = SharePointBrowser.BrowserType.Document;
            this.spBrowser.ExcludeDocSets = false;

            // Throws if Event/EventPageDetails/WebServiceURL is missing. A relative value is
            // appended to the root URL; an absolute one is used as it is.
            String webServiceURL = this.WizardEventXml.Element("Event").Element("EventPageDetails").Element("WebServiceURL").Value;
            if (!webServiceURL.ToLower().StartsWith("http"))
            {
                this.spBrowser.WebServiceAddressUrl = MainApplicationControl.RootURL + webServiceURL;
            }
            else
            {
                this.spBrowser.WebServiceAddressUrl = webServiceURL;
            }
            // The saved library and folder are given to the browser before spBrowser.Initialize()
            // runs, so they are in place when it starts.
            this.spBrowser.SavedLibrary = this.PageModel.DestinationDocumentLibrary;
            this.spBrowser.SavedFolder = this.PageModel.DestinationDocumentLibraryFolder;
            spBrowser.Initialize();
        }

        /// <summary>
        /// The model is written only when validation passes. On failure the model keeps its earlier
        /// values and false is returned.
        /// </summary>
        public override Boolean TryFinish()
        {
            if (this.Validate())
            {
                this.PageModel.DestinationDocumentLibrary = spBrowser.Library;
                this.PageModel.DestinationDocumentLibraryFolder = spBrowser.Folder;
                this.PageModel.DestinationSharePointSiteUrl = this.spBrowser.SharePointUrl;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moving to the next page needs the same checks, but nothing is copied into the model
        /// here.
        /// </summary>
        protected internal override bool OnBeforeNext()
        {
            return Validate();
        }

        #endregion

        #region Public/Private methods and properties

        /// <summary>
        /// If there is no DataContext, a new Page1Model is created and set as the DataContext. If
        /// the DataContext holds any other type, the "as" cast returns null.
        /// </summary>
        public Page1Model PageModel
        {
            get
            {
                if (this.DataContext == null)
                    this.DataContext = new Page1Model();
                return this.DataContext as Page1Model;
            }
        }

        /// <summary>
        /// Checks run in order: site URL first, then library, and only the first failure's message
        /// is shown. The folder is optional.
        /// </summary>
        private Boolean Validate()
        {
            if (string.IsNullOrEmpty(this.spBrowser.SharePointUrl))
            {
                MainPage.ShowMessage(Resource.ValidationMessageSharePointSiteURLRequired, false);
                return false;
            }

            if (String.IsNullOrEmpty(this.spBrowser.Library))
            {
                MainPage.ShowMessage(Resource.ValidationMessageSharePointLibraryRequired, false);
                return false;
            }

            return true;
        }

        #endregion

        #region IDragDrop methods
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Drag-over is handed to spBrowser. Drag-leave and drop do nothing on this page.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return spBrowser.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion
    }
}
