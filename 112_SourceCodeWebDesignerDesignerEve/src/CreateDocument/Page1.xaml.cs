/*
 * Wizard page for a create-document event that collects a SharePoint site, library and folder, a
 * content type, a file name expression and a document reference name, all stored in the activity's
 * WizardEventXml. Initialize reads the saved values from that XML and from the host's input data,
 * fills the controls, and builds the web service address and binding. When the SharePoint
 * browser's value changes, SharePointBrowser_ValueChanged suggests a reference name and asks the
 * service for the library's content types, which populateContentType loads into the combo box,
 * preselecting the saved one. TryFinish validates the inputs and ApplyToActivity writes them back
 * into the XML. Initialize must run before any browser change, because the service call uses the
 * address and binding it creates.
 */
namespace SourceCode.WebDesigner.Designer.Events.WDE.CreateDocument
{
    #region using statements

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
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
    using SourceCode.WebDesigner.DesignerPlugin.General.Service;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.MVC;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using static Sourcecode.WebDesigner.Designer.Page;
    using SourceCode.WebDesigner.Designer.Events.WDE;
    using SourceCode.WebDesigner.DesignerPlugin.General;
    using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
    using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

    #endregion

    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {
        /// <summary>
        /// Value returned by ContextBrowserType, telling the host which context browser to show.
        /// </summary>
        private const string Wizards = "Wizards";
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose; once true, caught exceptions are no longer shown as messages.
        /// </summary>
        private bool windowClosed = false;
        private General general;
        /// <summary>
        /// Holds the EventFields Field Name node found in the last ApplyToActivity call; its old
        /// value decides whether a field rename is needed.
        /// </summary>
        private XElement elEventFieldsFieldName;
        private StringBuilder docName;
        /// <summary>
        /// Becomes true in OnActivated and is what IsComplete returns, so the page counts as
        /// complete once it has been shown.
        /// </summary>
        private bool isActive = false;
        /// <summary>
        /// Address and binding are created in Initialize and reused for each SOAP client made in
        /// SharePointBrowser_ValueChanged.
        /// </summary>
        private BasicHttpBinding _binding;
        private EndpointAddress _address;
        /// <summary>
        /// Read from the host input data on the first service call and cached for later ones.
        /// </summary>
        private string smoConnectionString = string.Empty;
        /// <summary>
        /// Characters rejected by TryFinish in both the file name and the document reference name.
        /// </summary>
        private readonly char[] InvalidChars = new char[] { '~', '(', ')', '!', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}' };

        public string activityName = string.Empty;
        public string fileName = string.Empty;
        /// <summary>
        /// Saved reference field name with the WD_ prefix removed; when it is non-empty, choosing a
        /// library does not overwrite the reference name.
        /// </summary>
        public string referenceFieldName = string.Empty;
        /// <summary>
        /// Set to the activity's Name in Initialize and passed to the process field name checks.
        /// </summary>
        private string activityId = string.Empty;
        public string currentListName = string.Empty;
        /// <summary>
        /// Saved content type; populateContentType selects it when the service returns a matching
        /// entry.
        /// </summary>
        private string contentType = string.Empty;
        /// <summary>
        /// Set from the host's ListName property, braces removed, only when the context type is
        /// document.
        /// </summary>
        private string currentDocName = string.Empty;
        /// <summary>
        /// Replaced on each browser change that has a site URL; Dispose unsubscribes from the one
        /// held at that time.
        /// </summary>
        private SilverlightServiceSoapClient _soapClient;

        public Page1()
        {
            InitializeComponent();
        }


        #region IWizardControl Members

        /// <summary>
        /// There is no asynchronous completion check: this returns false and
        /// BeginAsynchronousIsComplete does nothing.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        #endregion

        public int HelpId
        {
            get { return -1; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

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

        public bool IsComplete(bool showMessages)
        {
            return isActive;
        }

        /// <summary>
        /// Writes the page values into the activity's WizardEventXml. Each EventItemProperties
        /// property is found with Single, so a missing or duplicated property name throws; every
        /// exception is caught and shown unless the window is closed, and WizardEventXml then keeps
        /// its old text because it is only reassigned at the end.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            activity.WizardEventXml = activity.WizardEventXml;

            XDocument xd = null;
            XElement elEventFieldsRefFieldName = null;
            XElement elEventSharePointURL = null;
            XElement elEventFolder = null;
            XElement elEventLibraryName = null;
            XElement elEventFileName = null;
            XElement elEventContentType = null;
            try
            {
                xd = XDocument.Parse(activity.WizardEventXml);

                elEventFieldsFieldName = MainApplication.SelectSingleNode(xd.Root, "/Event/EventFields/Field/Name");
                XElement eventPageSettings = MainApplication.SelectSingleNode(xd.Root, "/Event/EventPageDetails/ContentType") as XElement;
                IEnumerable<XElement> items = from _prop in xd.Root.Element("EventItemProperties").Elements()
                                    select _prop;

                elEventSharePointURL = items.Single((XElement tmp) => tmp.Element("Name").Value == "OutputSharePointUrl").Element("Value");
                elEventLibraryName = items.Single((XElement tmp) => tmp.Element("Name").Value == "OutputLibraryName").Element("Value");
                elEventFolder = items.Single((XElement tmp) => tmp.Element("Name").Value == "OutputFolder").Element("Value");
                elEventFileName = items.Single((XElement tmp) => tmp.Element("Name").Value == "OutputFileName").Element("Value");
                elEventContentType = items.Single((XElement tmp) => tmp.Element("Name").Value == "ContentType").Element("Value");
                elEventFieldsRefFieldName = items.Single((XElement tmp) => tmp.Element("Name").Value == "ReferenceFieldName").Element("Value");

                // The reference name is stored with a WD_ prefix: typing Invoice gives WD_Invoice.
                string refFieldName = "WD_" + (MainApplication.SelectSingleNode(XElement.Parse(txtDocRefName.GetXml()), "Expression/Text") as XElement).Value;
                // A rename happens only when a field name was already stored and differs, e.g.
                // stored WD_Report and new WD_Invoice renames the content field in the activity's
                // lines.
                if(elEventFieldsFieldName.Value != String.Empty && refFieldName != elEventFieldsFieldName.Value)
                {
                    new Functions().renameDocumentContentFieldInProcess(activity.Lines, elEventFieldsFieldName.Value, refFieldName,activity.Name);
                }

                // Relies on a selected content type, which TryFinish requires; the same value goes
                // to EventPageDetails and to the ContentType property.
                eventPageSettings.Value = cboContentType.SelectedItemData.ToString();


                // The site URL and library use the browser's XML forms, the folder is stored as
                // plain text and the file name as the text box's expression XML.
                elEventSharePointURL.Value = SharePointBrowser.SharePointUrlXML;
                elEventLibraryName.Value = SharePointBrowser.LibraryXML;
                elEventFolder.Value = SharePointBrowser.Folder;
                elEventFileName.Value = txtFileName.GetXml();


                // Both the EventFields name and the ReferenceFieldName property hold the prefixed
                // name, so the next call compares against the current value.
                elEventFieldsFieldName.Value = refFieldName;
                elEventFieldsRefFieldName.Value = refFieldName;
                elEventContentType.Value = cboContentType.SelectedItemData.ToString();
                // Serializing back is the last step, so the activity XML is only updated when
                // every lookup and assignment above succeeded.
                activity.WizardEventXml = xd.ToString();
            }
            catch (Exception ex)
            {
                if (!this.windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                xd = null;
                elEventLibraryName = null;
                elEventFolder = null;
                elEventFileName = null;
            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
            isActive = true;
        }

        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get
            {
                return WDE.Resources.WizardHeadingOutputLocation;
            }
        }

        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }

        public double RequiredHeight
        {
            get
            {
                return 410;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return 558;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool RequiresIcon
        {
            get
            {
                return true;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        public bool BeforeNext()
        {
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

        /// <summary>
        /// Collects every failed check into one message, shows it once and returns false; returns
        /// true only when no check fails.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder errorText = new StringBuilder();

            if (txtFileName.IsEmpty())
                errorText.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.FileName) + Environment.NewLine);
            if (cboContentType.SelectedItemData == null)
                errorText.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.ContentTypeLabel.ToString()) + Environment.NewLine);

            if (txtDocRefName.IsEmpty())
                errorText.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.DocumentReferenceName) + Environment.NewLine);

            // The reference name must not clash: it fails if WD_ plus the text already names a
            // process field for this activity, or if the text equals the list-item resource filled
            // with currentListName.
            if (!txtDocRefName.IsEmpty())
            {
                var refFieldText = MainApplication.SelectSingleNode(XElement.Parse(txtDocRefName.GetXml()), "Expression/Text").Value;
                var newRefFieldText = "WD_" + refFieldText;
                if (Functions.checkProcessFieldNameExists(newRefFieldText, activityId) || (refFieldText == WDE.Resources.ListItem.Replace("{0}", currentListName)))
                {
                    errorText.Append(WDE.Resources.ContentFieldExists + Environment.NewLine);
                }
            }

            // Character checks run on the trimmed plain text returned by GetText(true).
            string tmpFileName = txtFileName.GetText(true).Trim();
            if (tmpFileName.IndexOfAny(InvalidChars) > -1)
            {
                errorText.Append(WDE.Resources.CreateFileInvalidCharsNameMessage.ToString().Replace("{FN}", tmpFileName) + Environment.NewLine);
            }

            string tmpRefDocumentContentType = txtDocRefName.GetText(true).Trim();
            if (tmpRefDocumentContentType.IndexOfAny(InvalidChars) > -1)
            {
                errorText.Append(WDE.Resources.DocumentContentTypeInvalidChar.ToString().Replace("{0}", tmpRefDocumentContentType) + Environment.NewLine);
            }

            // Dots are rejected at either end or doubled: .docx, report. and a..b all fail with
            // the same message as invalid characters.
            if (tmpFileName.StartsWith(".") || tmpFileName.EndsWith(".") || tmpFileName.IndexOf("..") > -1)
            {
                errorText.Append(WDE.Resources.CreateFileInvalidCharsNameMessage.ToString().Replace("{FN}", tmpFileName) + Environment.NewLine);
            }

            // A site and a library must both be chosen in the SharePoint browser; the folder is
            // not checked.
            if (string.IsNullOrEmpty(SharePointBrowser.SharePointUrl))
            {
                errorText.Append(WDE.Resources.SelectSharePointSite.ToString() + System.Environment.NewLine);
            }

            if (string.IsNullOrEmpty(SharePointBrowser.Library))
            {
                errorText.Append(WDE.Resources.SelectSharePointLibrary.ToString() + System.Environment.NewLine);
            }

            if (errorText.Length > 0)
            {
                MainPage.ShowMessage(errorText.ToString(), false);
                return false;
            }
            else
            {
                return true;
            }
        }

        public Point Location
        {
            get { return new Point(); }
            set { }
        }

        public void OnClose()
        {
            this.windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return Page1.Wizards; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {

        }

        /// <summary>
        /// Calls back synchronously, so the host treats the page as initialized as soon as it asks.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Builds a binding with buffer and message size limits raised to Int32.MaxValue and close,
        /// open, receive and send timeouts of 59, 53, 30 and 21 minutes; Initialize passes the
        /// security mode chosen from the URL scheme.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding result = null;
            try
            {
                result = new BasicHttpBinding(securityMode);
                result.MaxBufferSize = Int32.MaxValue;
                result.MaxReceivedMessageSize = Int32.MaxValue;
                result.CloseTimeout = new TimeSpan(0, 59, 0);
                result.OpenTimeout = new TimeSpan(0, 53, 0);
                result.ReceiveTimeout = new TimeSpan(0, 30, 0);
                result.SendTimeout = new TimeSpan(0, 21, 0);
                result.Security.Mode = securityMode;

                return result;
            }
            finally
            {
                if (result != null)
                    result = null;
            }
        }

        /// <summary>
        /// Loads saved settings into the controls and prepares the service endpoint. The XPath
        /// lookups cast to XElement and read Value, so a missing property throws; the catch shows
        /// the message unless the window is closed, and the remaining steps, including
        /// SharePointBrowser.Initialize, are skipped.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XDocument xd = null;
            XDocument xdRawData = null;
            try
            {
                general = new General();
                xdRawData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                xd = XDocument.Parse(activity.WizardEventXml);


                SharePointBrowser.Heading = WDE.Resources.CreateDocumentPage1HelperText;
                SharePointBrowser.HelperText = WDE.Resources.DocumentsHeading;
                SharePointBrowser.SharePointSiteHeading = WDE.Resources.SitesHeading;
                // The browser shows document content only, and document sets are not excluded from
                // it.
                SharePointBrowser.SharePointBrowserType = SharePointBrowser.BrowserType.DocumentContentOnly;

                SharePointBrowser.SavedLibrary = (MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='OutputLibraryName']/Value") as XElement).Value.ToString();
                SharePointBrowser.SavedSharePointSiteURL = (MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='OutputSharePointUrl']/Value") as XElement).Value.ToString();
                SharePointBrowser.SavedFolder = (MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='OutputFolder']/Value") as XElement).Value.ToString();
                SharePointBrowser.ExcludeDocSets = false;

                lblDocRefName.Text = WDE.Resources.DocumentReferenceName;
                lblContentType.Text = WDE.Resources.ContentTypeLabel;
                lblFileName.Text = WDE.Resources.FileName;

                // The reference name box takes typed text only, while the file name box is a
                // string expression that accepts extended drag and drop.
                txtDocRefName.TypeOnly();
                txtFileName.ExpressionType = "system.string";
                txtFileName.EnableExtendedStringDragDrop();

                this.fileName = (MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='OutputFileName']/Value") as XElement).Value.ToString();
                this.referenceFieldName = (MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value") as XElement).Value.ToString();
                this.contentType = xd.Element("Event").Element("EventPageDetails").Element("ContentType").Value;
                // The host input data must contain exactly one ContextType Name element, or Single
                // throws.
                string type = (xdRawData.Root.Elements("Property").Elements().Single((XElement tmp) => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value);

                // For a document context the list name is kept, e.g. {Contracts} becomes
                // Contracts, so SharePointBrowser_ValueChanged can give a numbered reference name
                // when that same library is chosen.
                if (string.Equals("document", type, StringComparison.OrdinalIgnoreCase))
                    currentDocName = (xdRawData.Root.Elements("Property").Elements().Single((XElement tmp) => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value).Replace(@"{", "").Replace(@"}", "");


                // Removes every WD_ occurrence so the text box shows the bare name, e.g.
                // WD_Invoice shows as Invoice; ApplyToActivity adds the prefix back.
                this.referenceFieldName = this.referenceFieldName.Replace("WD_", "");
                this.activityId = activity.Name;

                // The saved content type is added as the only item so it is shown before the
                // service returns the full list.
                if (!String.IsNullOrEmpty(contentType))
                {
                    cboContentType.AddItem(contentType, contentType);
                    cboContentType.SelectedItemData = contentType;
                    cboContentType.SelectedItemText = contentType;
                }

                if (!String.IsNullOrEmpty(referenceFieldName))
                {
                    txtDocRefName.SetValue(referenceFieldName);
                }
                activityName = activity.DisplayName;

                if (!String.IsNullOrEmpty(fileName))
                {
                    // The stored file name is expression XML, so it is parsed before being set.
                    txtFileName.SetValue(XElement.Parse(fileName));
                }
                contentType = xd.Element("Event").Element("EventPageDetails").Element("ContentType").Value;
                string webServicePath = (MainApplication.SelectSingleNode(xd.Root, "Event/EventPageDetails/WebServiceURL") as XElement).Value.ToString();
                // A relative path is prefixed with the application root URL. A path starting with
                // "http" or "https" is used as it is.
                if (!webServicePath.ToLower().StartsWith("http"))
                {
                    SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + webServicePath;
                }
                else
                {
                    SharePointBrowser.WebServiceAddressUrl = webServicePath;
                }

                _address = new EndpointAddress(SharePointBrowser.WebServiceAddressUrl);
                // The scheme check is case-insensitive: an https address gets Transport security,
                // anything else none.
                _binding = GetWebServiceBinding(_address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

                // Runs last, after the web service address has been set on the browser.
                SharePointBrowser.Initialize();
            }
            catch (Exception ex)
            {
                if (!this.windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                xdRawData = null;
                xd = null;
            }
        }

        private void ListTree_SelectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles the content type reply. An error is either a call exception or a result
        /// beginning with &lt;Error&gt;, whose element text is shown. Otherwise the combo is
        /// cleared, every child of the result's root is added by its value, and the saved content
        /// type is selected if listed; failing that the first item is selected, and an empty list
        /// leaves no item chosen.
        /// </summary>
        private void populateContentType(object sender, getSharepointContentTypeCompletedEventArgs e)
        {
            XDocument xDocContentTypes = null;
            XElement xElement = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string error = String.Empty;
                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        xElement = XElement.Parse(e.Result);
                        error = xElement.Value;
                    }
                    MainPage.ShowMessage(error, false);
                }
                else if (cboContentType != null)
                {
                    cboContentType.ClearItems();

                    // After clearing, a leftover selection is reset to the please-select text.
                    if (cboContentType.SelectedItemData != null && cboContentType.SelectedItemData != null)
                    {
                        cboContentType.SelectedItemText = WDE.Resources.PleaseSelect;
                        cboContentType.SelectedItemData = null;
                    }

                    xDocContentTypes = XDocument.Parse(e.Result);
                    Boolean selectedSet = false;

                    foreach (XElement contentType in xDocContentTypes.Root.Elements())
                    {
                        cboContentType.AddItem(contentType.Value, contentType.Value);
                        if (this.contentType != string.Empty && contentType.Value == this.contentType)
                        {
                            cboContentType.SelectedItemData = this.contentType;
                            cboContentType.SelectedItemText = this.contentType;
                            selectedSet = true;
                        }
                    }

                    if (cboContentType.ItemCount > 0 && !selectedSet)
                    {
                        cboContentType.SelectFirst();
                        selectedSet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!this.windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Even after an error the overlay is removed here, whether the reply comes before
                // or after the control has loaded.
                disableRectangle.Visibility = Visibility.Collapsed;
                loaderLists.StopAnimation();
                if (xDocContentTypes != null)
                    xDocContentTypes = null;
                if (xElement != null)
                    xElement = null;

            }
        }

        /// <summary>
        /// The finalizer disposes without touching the SOAP client event, which only the
        /// Dispose(true) path unhooks.
        /// </summary>
        ~Page1()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _isDisposed;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }


        /// <summary>
        /// _isDisposed makes any later call a no-op. The service event is unhooked only when
        /// disposing; the loader, address and binding are dropped and the SharePoint browser is
        /// disposed in both paths.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                if (disposing && _soapClient != null)
                {
                    _soapClient.getSharepointContentTypeCompleted -= populateContentType;
                }
                loaderLists = null;
                _address = null;
                _binding = null;
                if (SharePointBrowser != null)
                {
                    SharePointBrowser.Dispose();
                    SharePointBrowser = null;
                }
            }
        }

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hit-tests the pointer against the file name box and the SharePoint browser, each in its
        /// own coordinates; the left, top and right edges are excluded and the bottom edge is
        /// included. If both match, the browser's result wins because it is checked second, and
        /// null is returned when neither matches.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop result = null;
            Point posFileName = e.GetPosition(this.txtFileName as UIElement);
            Point posSharePoint = e.GetPosition(this.SharePointBrowser as UIElement);

            if ((posFileName.X > 0 && posFileName.X < this.txtFileName.ActualWidth && posFileName.Y > 0 && posFileName.Y <= this.txtFileName.ActualHeight))
            {
                result = ControlDragOverHelper.ControlDragOver(this.txtFileName, dragData, e);
            }

            if ((posSharePoint.X > 0 && posSharePoint.X < this.SharePointBrowser.ActualWidth && posSharePoint.Y > 0 && posSharePoint.Y <= this.SharePointBrowser.ActualHeight))
            {
                result = this.SharePointBrowser.OnDragOver(dragData, e);
            }

            return result;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Runs when the browser selection changes. With a library chosen and no saved reference
        /// name, it suggests one: a numbered name from getIncremtalString when WD_ plus the default
        /// content field name already exists or the library is the current document's list,
        /// otherwise the default name built from the resource and the library.
        /// </summary>
        private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(SharePointBrowser.Library))
            {
                StringBuilder defaultRefDocName = new StringBuilder();
                defaultRefDocName.Append(SharePointBrowser.Library);
                defaultRefDocName.Append(" ");
                defaultRefDocName.Append(WDE.Resources.Document);

                string contentFieldName = WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", SharePointBrowser.Library);
                general = new General();
                if (String.IsNullOrEmpty(referenceFieldName))
                {
                    if (Functions.checkProcessFieldNameExists("WD_" + contentFieldName, activityId))
                    {

                        txtDocRefName.SetValue(general.getIncremtalString(activityId, SharePointBrowser.Library));
                    }
                    else if (SharePointBrowser.Library.ToString() == currentDocName)
                    {
                        txtDocRefName.SetValue(general.getIncremtalString(activityId, currentDocName));
                    }
                    else
                    {
                        txtDocRefName.SetValue(contentFieldName);
                    }
                }
            }

            // A new SOAP client is made for each change with a site URL, using the address and
            // binding from Initialize, so Initialize must have run first.
            if (SharePointBrowser.SharePointUrl != string.Empty)
            {
                _soapClient = new SilverlightServiceSoapClient(_binding, _address);
                // The SmartObjectServer value is read from the host input data once and reused;
                // Single throws if it is missing or repeated.
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    XDocument xdRawData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                    smoConnectionString = (xdRawData.Root.Elements("Property").Elements().Single((XElement tmp) => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value);
                }

                // The connection string is sent in a custom header on calls from this client, and
                // the reply arrives in populateContentType.
                _soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                _soapClient.getSharepointContentTypeCompleted += populateContentType;
                _soapClient.getSharepointContentTypeAsync(SharePointBrowser.SharePointUrl, SharePointBrowser.Library);
            }
        }
    }
}
