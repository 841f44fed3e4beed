/*
 * Chooses the output file name and the InfoPath view for the event. OnInitialize loads the saved
 * file name and view, reads the source site and list from the input data XML, can take the form
 * template from the context browser parameters, and builds the service client. On its first
 * activation the page shows a loader. It then asks the service either for the list's forms (and
 * next for the default form's views) or straight for the views. AsyncCompleted handles both
 * replies and hands the result to ProcessAsyncResult, using the operation id passed as user state.
 * ProcessAsyncResult fills the model and the UI. OnApplyToActivity writes this page's values and
 * the first page's values back into the activity's event XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.ComponentModel;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.Events.InfoPath.Models;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Reflection;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using SourceCode.WebDesigner.Designer.Events.InfoPath.Sharepoint;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    public partial class UploadFormPage2 : WizardPage, IDragDrop
    {
        /// <summary>
        /// The source site URL and the library name come from the input data XML and are used in
        /// the service calls.
        /// </summary>
        private String _sourceSiteUrl = String.Empty;
        private String _sourceDocumentLibraryName = String.Empty;
        /// <summary>
        /// This is set only when the context browser parameters hold an InfoPath form template. It
        /// stays empty otherwise, which makes OnActivated look the forms up.
        /// </summary>
        private String _sourceFormTemplateLocation = String.Empty;
        private String smoConnectionString = String.Empty;
        /// <summary>
        /// This list is supplied through OnSetPages. OnApplyToActivity expects index 0 to be an
        /// UploadFormPage1.
        /// </summary>
        private List<IWizardControl> _wizardPages;
        /// <summary>
        /// Set on the first activation so the service lookup runs only once. It also decides
        /// whether FormTemplateName is written back in OnApplyToActivity.
        /// </summary>
        private Boolean _activated;
        private SilverlightServiceSoapClient _silverlightService;
        /// <summary>
        /// Passed as the user state of each async call and parsed back in ProcessAsyncResult, so
        /// the reply can be matched to the call that produced it.
        /// </summary>
        private const int ASYNC_GET_FORMS = 0;
        private const int ASYNC_GET_FORM_VIEWS = 1;

        #region Constructor

        public UploadFormPage2()
        {
            InitializeComponent();
        }

        public override int HelpId
        {
            get { return 10212; }
        }

        public override String PageTitle
        {
            get { return Resource.Page2Title; }
        }

        /// <summary>
        /// Hides the content grid and shows the animated loader while service calls are pending.
        /// StopContentLoader reverses this.
        /// </summary>
        private void StartContentLoader()
        {
            this.contentLoader.StartAnimation();
            this.grdContent.Visibility = System.Windows.Visibility.Collapsed;
            this.grdLoader.Visibility = System.Windows.Visibility.Visible;
        }

        private void StopContentLoader()
        {
            this.contentLoader.StopAnimation();
            this.grdContent.Visibility = System.Windows.Visibility.Visible;
            this.grdLoader.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region Overrided methods

        protected internal override void OnInitialize()
        {
            // get stored values from the XML.
            XDocument eventDoc = XDocument.Parse(this.Activity.WizardEventXml);
            this.PageModel.FileName = eventDoc.GetEventItemPropertyValue("FileName");
            this.PageModel.SelectedView = eventDoc.GetEventItemPropertyValue("View");

            //The site URL and document library names of the source are used to find a list of forms in the source library.
            _sourceSiteUrl = this.InputDataXml.Root.XPathSelectElementValue("Property[Name='SiteUrl']/Value");
            // XPathSelectElementValue returns null when the property is missing, so these fields
            // can become null.
            _sourceDocumentLibraryName = this.InputDataXml.Root.XPathSelectElementValue("Property[Name='ListName']/Value");

            //see if the form template name is saved as part of a context here.
            if (MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("InfoPathFormTemplate"))
            {
                // The form template name is saved as part of a context.
                // This context value is in the format "SharePoint | DocumentLibraryPath | FormTemplateName.xsn"
                String[] formTemplateDetails = MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"].Split(new char[] { '|' });
                // The value is split on '|' and needs at least three parts. For example,
                // "SharePoint|Shared Documents|Expense.xsn" gives the location "Shared
                // Documents/Expense.xsn" and the template name "Expense.xsn".
                _sourceFormTemplateLocation = String.Format("{0}/{1}", formTemplateDetails[1], formTemplateDetails[2]);
                String formTemplateName = formTemplateDetails[2];
                this.PageModel.FormTemplateName = formTemplateName;
            }

            // Throws if Event/EventPageDetails/WebServiceURL is missing. A relative value is
            // appended to the root URL; an absolute one is used as it is.
            String webServiceURL = this.WizardEventXml.Element("Event").Element("EventPageDetails").Element("WebServiceURL").Value;
            // This resolves the URL the same way as UploadFormPage1: a value starting with "http"
            // is used as it is, and any other value gets the root URL in front.
            _silverlightService = ServiceHelper.GetSilverlightServiceSoapClient(webServiceURL.ToLower().StartsWith("http") ? webServiceURL : MainApplicationControl.RootURL + webServiceURL);

            this.ctlHeader.Header = Resource.Page2Header;
            this.txbColField.Text = Resource.Page2ColField;
            this.txbColValue.Text = Resource.Page2ColValue;
            this.txbFileName.Text = Resource.Page2FileName;
            this.txbView.Text = Resource.Page2View;
        }

        /// <summary>
        /// After the first call the method returns at once, so coming back to the page does not
        /// reload forms or views.
        /// </summary>
        public override void OnActivated()
        {
            if (_activated == true)
                return;

            _activated = true;

            this.StartContentLoader();

            // The views can be fetched directly only when both the template name and its location
            // are known. Otherwise the default form is found first.
            if (String.IsNullOrEmpty(this.PageModel.FormTemplateName) || String.IsNullOrEmpty(_sourceFormTemplateLocation))
            {
                // find the existing list of form templates in the source Library.
                this.BeginGetForms();
            }
            else
            {
                BeginGetViews(this.PageModel.FormTemplateName, _sourceFormTemplateLocation);
            }
        }

        /// <summary>
        /// The list id is read from the input data XML. ASYNC_GET_FORMS goes along as the user
        /// state, so the reply is handled as a forms list.
        /// </summary>
        private void BeginGetForms()
        {
            String listId = this.InputDataXml.Root.XPathSelectElementValue("Property[Name='ListId']/Value");

            // The handler is attached before the async call starts, so the completion event is
            // caught. Both service events share AsyncCompleted.
            _silverlightService.getInfoPathFormsCompleted += AsyncCompleted;
            _silverlightService.getInfoPathFormsAsync(_sourceSiteUrl, listId, ASYNC_GET_FORMS);
        }

        private void BeginGetViews(String formTemplateName, String formTemplateLocation)
        {
            _silverlightService.getViewsFromInfoPathLocationCompleted += AsyncCompleted;
            // The request uses the source site, the source library name and the template name.
            // ASYNC_GET_FORM_VIEWS marks the reply as a views list.
            _silverlightService.getViewsFromInfoPathLocationAsync(_sourceSiteUrl, _sourceDocumentLibraryName, formTemplateName, ASYNC_GET_FORM_VIEWS);
        }

        /// <summary>
        /// Handles the completion of both service calls. A transport error shows its message and
        /// stops the loader. Because the two completed-event argument types differ, reflection
        /// reads a string property named "Result". If there is no such property or the result is
        /// empty, the loader is stopped and nothing else happens.
        /// </summary>
        private void AsyncCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MainPage.ShowMessage(e.Error.Message, false);
                this.StopContentLoader();
                return;
            }

            String result = String.Empty;
            PropertyInfo prop = e.GetType().GetProperty("Result", typeof(String));
            if (prop != null)
            {
                result = prop.GetGetMethod().Invoke(e, null).ToString();
            }

            if (!String.IsNullOrEmpty(result))
            {
                // The service reports failures as XML with an <error> root, and the element's text
                // is shown to the user.
                if (result.StartsWith("<error>", StringComparison.OrdinalIgnoreCase))
                {
                    XElement xResult = XElement.Parse(result);
                    MainPage.ShowMessage(xResult.Value, false);
                    this.StopContentLoader();
                    return;
                }

                // The loader is left running here. ProcessAsyncResult stops it after the
                // forms-then-views chain ends or when no default form is found.
                this.ProcessAsyncResult(result, e.UserState);
            }
            else
            {
                this.StopContentLoader();
            }
        }

        private void ProcessAsyncResult(String result, object userState)
        {
            // userState holds the ASYNC_* constant that was passed when the call started, so 0
            // means forms and 1 means views.
            int asyncOperationId = int.Parse(userState.ToString());

            switch (asyncOperationId)
            {
                case ASYNC_GET_FORMS:
                    XElement xResult = XElement.Parse(result);
                    // The default form is the Form child with default="true". Its "name" attribute
                    // becomes FormTemplateName, and its "url" attribute is passed on as the
                    // location.
                    XElement defaultForm = xResult.XPathSelectElement("Form[@default='true']");
                    if (defaultForm != null)
                    {
                        String formName = defaultForm.Attribute("name").Value;
                        String formUrl = defaultForm.Attribute("url").Value;

                        this.PageModel.FormTemplateName = formName;

                        this.BeginGetViews(formName, formUrl);
                    }
                    else
                    {
                        // this shouldn't ever happen. If the source doc library has no InfoPath form template, the event can't be setup...
                        // and this means this wizard page won't be invoked.
                        this.StopContentLoader();
                    }
                    break;
                case ASYNC_GET_FORM_VIEWS:
                    // Each child of the result root becomes a View named from its "name"
                    // attribute. A child without that attribute makes .Value throw.
                    IEnumerable<View> views = XElement.Parse(result).Elements().Select(el => new View() { Name = el.Attribute("name").Value });
                    this.PageModel.Views = new List<View>(views);

                    // The UI is filled before StopContentLoader makes the content grid visible.
                    this.PopulateUI();
                    this.StopContentLoader();
                    break;
            }
        }

        #endregion

        #region Public/Internal methods

        /// <summary>
        /// If there is no DataContext, a new Page2Model is created and set as the DataContext. Any
        /// other DataContext type yields null.
        /// </summary>
        public Page2Model PageModel
        {
            get
            {
                if (this.DataContext == null)
                    this.DataContext = new Page2Model();
                return this.DataContext as Page2Model;
            }
        }

        /// <summary>
        /// The saved FileName is the expression builder's own XML from TryFinish, so it is parsed
        /// and loaded back into txtFilename. A saved view is selected again. With no saved view,
        /// only a single view is selected automatically. With several views and no saved choice
        /// nothing is selected, and Validate will ask the user to pick one.
        /// </summary>
        private void PopulateUI()
        {
            // set up filename section.
            if (!string.IsNullOrEmpty(this.PageModel.FileName))
            {
                XElement xFileName = XElement.Parse(this.PageModel.FileName);
                this.txtFilename.SetValue(xFileName);
            }

            // set up form views.
            foreach (View view in this.PageModel.Views)
            {
                this.cboViews.AddItem(view.Name, view.Name);
            }

            if (!string.IsNullOrEmpty(this.PageModel.SelectedView))
            {
                this.cboViews.SelectedItemData = this.PageModel.SelectedView;
                this.cboViews.Select();
            }
            else if (this.PageModel.Views.Count == 1)
            {
                this.cboViews.SelectFirst();
            }
        }

        /// <summary>
        /// The file name is stored as the expression builder's XML, not as plain text. Validate has
        /// already made sure a view is selected before its data is read.
        /// </summary>
        public override Boolean TryFinish()
        {
            if (this.Validate())
            {
                this.PageModel.FileName = this.txtFilename.GetXml();
                this.PageModel.SelectedView = this.cboViews.SelectedItemData.ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks run in order: a file name must exist, it must end in ".xml", and a view must be
        /// selected. Only the first failure is reported.
        /// </summary>
        private Boolean Validate()
        {
            if (this.txtFilename.IsEmpty())
            {
                MainPage.ShowMessage(Resource.ValidationMessageFileNameRequired, false);
                return false;
            }

            if (!IsValidFilename(this.txtFilename, ".xml"))
            {
                MainPage.ShowMessage(Resource.ValidationMessageFileNameMustEndWithXml, false);
                return false;
            }

            if (this.cboViews.SelectedItemData == null)
            {
                MainPage.ShowMessage(Resource.ValidationMessageViewRequired, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the last child node of the builder's XML is checked. If it is not an element, or it
        /// is an element other than "Text", the name is accepted. A trailing Text element must end
        /// with fileExt, ignoring case. For example, "report.XML" passes and "report" fails.
        /// </summary>
        private Boolean IsValidFilename(WatermarkExpressionBuilder expressionBuilder, String fileExt)
        {
            XElement xml = XElement.Parse(expressionBuilder.GetXml());
            XElement lastElement = xml.LastNode as XElement;
            if (lastElement == null)
                return true;

            return (!lastElement.Name.LocalName.Equals("Text", StringComparison.OrdinalIgnoreCase) || lastElement.Value.EndsWith(fileExt, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The activity passed in is parsed fresh here, not read from the cached WizardEventXml.
        /// OnSetPages must have run first, because _wizardPages[0] is cast to UploadFormPage1. The
        /// first page's values are read from its model, so they are the ones its TryFinish stored.
        /// </summary>
        protected internal override void OnApplyToActivity(Activity activity)
        {
            XDocument eventDoc = XDocument.Parse(activity.WizardEventXml);

            Page1Model page1 = (_wizardPages[0] as UploadFormPage1).PageModel;

            String docLib = page1.DestinationDocumentLibrary;
            String docLibFolder = page1.DestinationDocumentLibraryFolder;
            String spSiteUrl = page1.DestinationSharePointSiteUrl;

            eventDoc.SetEventItemPropertyValue("SharePointSiteURL", spSiteUrl);
            eventDoc.SetEventItemPropertyValue("DocumentLibrary", docLib);
            eventDoc.SetEventItemPropertyValue("DocumentLibraryFolder", docLibFolder);

            eventDoc.SetEventItemPropertyValue("FileName", this.PageModel.FileName);
            eventDoc.SetEventItemPropertyValue("View", this.PageModel.SelectedView);

            // If the page was never activated, the FormTemplateName already in the event XML is
            // left unchanged.
            if (_activated)
            {
                eventDoc.SetEventItemPropertyValue("FormTemplateName", this.PageModel.FormTemplateName);
            }

            // The whole edited document is written back as a string to the activity's
            // WizardEventXml.
            activity.WizardEventXml = eventDoc.ToString();
        }

        protected internal override void OnSetPages(List<IWizardControl> eventWizardPages)
        {
            _wizardPages = eventWizardPages;
        }

        #endregion

        #region IDragDrop methods
        /// <summary>
        /// All drag-and-drop events go to the file name expression builder, so dropped fields
        /// become part of the file name.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            this.txtFilename.OnDragLeave(dragdata, e);
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return this.txtFilename.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            this.txtFilename.OnDrop(dragData, e);
        }

        #endregion
    }
}
