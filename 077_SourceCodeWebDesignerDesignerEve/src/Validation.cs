/*
 * Checks designer property values against the validation rules held in each property's XML. It
 * also drives the third page of an upload-document wizard, which loads a document library's
 * metadata fields from a SharePoint web service and writes the entered values back into the
 * activity's event XML. Validation returns all error text as one newline-separated string, which
 * is empty when everything passes. On the page, Initialize parses the stored event XML.
 * OnActivated calls the service asynchronously when page one reports a changed selection, and
 * generateControls fills the list box from the reply. ApplyToActivity then combines pages one and
 * two with the list box and rewrites the event XML; SetPages and SetWizardContainer must run
 * before activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Text.RegularExpressions;


namespace SourceCode.WebDesigner.Designer.Events
{
    /// <summary>
    /// Has no fields, so each call reads its rules afresh from the property element it is given
    /// through MainApplication.SelectSingleNode, and one instance can serve any property.
    /// </summary>
    public class Validation
    {
        public Validation(XElement el, string valueToValidate, string requiredFieldMessge)
        {
            validateProperties(el, valueToValidate, requiredFieldMessge);
        }

        public Validation()
        {

        }

        /// <summary>
        /// Runs up to two checks and joins their messages, each followed by a newline. The regex
        /// check runs only when the property has a Validation node, and the required check only
        /// when it has a Required node, so a property with neither yields an empty string.
        /// </summary>
        public string validateProperties(XElement el, string valueToValidate, string requiredFieldMessage)
        {
            StringBuilder errorMessageToDisplay = new StringBuilder();

            if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Validation") != null)
            {

                // Regex.Match succeeds on a match anywhere in the input, so a partial match passes
                // unless the pattern from the property XML is anchored with ^ and $.
                Regex hiddenFieldRegEx = new Regex(Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Validation/RegEx").Value);
                if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Splitter") != null)
                {
                    char splitter = Convert.ToChar(Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Splitter").Value);

                    // Rebuilds the expression as plain text: literal Text parts are kept and every
                    // ExpressionField becomes the #placeholder# marker, so the loop below can
                    // recognise and skip parts that depend on an inserted field.
                    StringBuilder text = new StringBuilder();
                    XDocument.Parse(valueToValidate).Root.Elements().ToList().ForEach(node =>
                     {
                         if (node.Name == "Text") { text.Append(node.Value); }
                         if (node.Name == "ExpressionField") { text.Append("#placeholder#"); }
                     });
                    string[] emails = text.ToString().Split(';');
                    if (emails.Count<string>() > 0)
                    {
                        for (int i = 0; i < emails.Count<string>(); i++)
                        {
                            // Blank parts, such as the one after a trailing ';', are ignored. The
                            // break stops at the first bad part, so several bad addresses still
                            // produce a single message line.
                            if (!hiddenFieldRegEx.Match(emails[i]).Success && emails[i].Trim() != string.Empty && !emails[i].Contains("#placeholder#"))
                            {
                                errorMessageToDisplay.Append(Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Validation/Message").Value + Environment.NewLine);
                                break;
                            }
                        }
                    }

                }
                else
                {
                    // Without a Splitter the value is tested as one item: the regex runs against
                    // the Text child of the Expression root, so valueToValidate must have that
                    // shape or this line throws.
                    if (!hiddenFieldRegEx.Match(XDocument.Parse(valueToValidate).Element("Expression").Element("Text").Value).Success)
                    {
                        errorMessageToDisplay.Append(Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Validation/Message").Value + Environment.NewLine);
                    }
                }
            }

            if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Required") != null) //The property can be a Textboc or a FieldControl
            {
                string fieldValue = string.Empty;
                // The value may be expression XML or a plain string. Element("Expression").Value
                // joins all text under that root; a parse failure, or a root with another name
                // (Element returns null), throws and falls back to the raw string.
                try
                {
                    fieldValue = XDocument.Parse(valueToValidate).Element("Expression").Value;
                }
                catch
                {
                    fieldValue = valueToValidate;
                }
                // Only the exact text "true" makes the field required, and only a completely empty
                // value fails, so whitespace alone counts as a value.
                if (fieldValue == string.Empty && Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(el, "/Property/Required").Value == "true")
                {
                    errorMessageToDisplay.Append(requiredFieldMessage + Environment.NewLine);
                }
            }

            return errorMessageToDisplay.ToString();
        }

        //Validates that each text part of the from address holds no more than one address separated by ";"
        public string validateFromEmailCount(string emailAddress)
        {
            StringBuilder errorMessageToDisplay = new StringBuilder();
            char splitters = Convert.ToChar(";");
            // The input must be expression XML with an Expression root, or the lookup below
            // throws.
            XDocument emailDoc = XDocument.Parse(emailAddress);
            foreach (XElement elementto in emailDoc.Element("Expression").Elements("Text"))
            {
                if (elementto.Value.Split(splitters).Count<string>() > 1)
                {
                    errorMessageToDisplay.Append(Events.Resources.MailValidFromCount + Environment.NewLine);
                }
            }
            return errorMessageToDisplay.ToString();
        }
    }
}

namespace SourceCode.WebDesigner.Designer.Events.UploadDocument
{
    public partial class UploadDocumentPage3 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// SmartObject connection read from the host's input data on the first activation and
        /// reused afterwards; it reaches the web service through the header added by
        /// CustomHeaderBehavior.
        /// </summary>
        private string smoConnectionString = string.Empty;

        private bool _isDisposed;
        /// <summary>
        /// Fields already saved in the activity's event XML, copied into their own document by
        /// Initialize; they fill the controls when no values from an earlier visit to this page
        /// exist.
        /// </summary>
        private XDocument docEventMetaDataFields = null;
        /// <summary>
        /// Field list returned by the metadata service. SaveTempFieldValues writes entered values
        /// into these elements, so this document also holds the latest values.
        /// </summary>
        private XDocument docSPFieldsXML = null;
        /// <summary>
        /// Drag panel supplied by the host; kept so it can be handed to the list box again after
        /// its items are rebuilt.
        /// </summary>
        private Panel _dragPanel;
        /// <summary>
        /// True while the metadata request is in flight, which stops UserControl_Loaded from hiding
        /// the loader before the reply arrives.
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Values captured by BeforeBack; when the controls are refilled they take precedence over
        /// docEventMetaDataFields.
        /// </summary>
        private XElement savedXMLTempFieldValues = null; //<Property><Name>MetaDataDetail</Name><Value><Fields>xxx</Fields>
        private UploadDocumentPage2 _page2;
        private UploadDocumentPage1 _page1;
        private XDocument docWizardEventXML;

        private string currentDocumentName = string.Empty;
        private string currentItemfolders = "";

        private string selectedListUrl = string.Empty;
        private string selectedSiteUrl = string.Empty;
        private string contentType = string.Empty;
        private string webSerUrl = string.Empty;
        #endregion

        #region IWIZARD
        public UploadDocumentPage3()
        {
            InitializeComponent();

        }
        #region IWizardControl members


        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Completion mirrors ActivePage: true once OnActivated has run, and false after Initialize
        /// or BeforeBack. Field values are checked separately in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return ActivePage;
        }
        #endregion

        #region Save and Apply To Activity

        /// <summary>
        /// Collects the value entered for each service field into a new Fields element. It returns
        /// null when no field has a value, or when anything throws, in which case the error is
        /// shown first. RemoveFormatNode is true when saving into the event XML and false when
        /// values are only kept for a return to this page.
        /// </summary>
        private XElement SaveTempFieldValues(bool RemoveFormatNode)
        {
            XElement XMLFieldValuesAdded = null;
            try
            {
                XMLFieldValuesAdded = new XElement("Fields");
                bool anyFieldsAdded = false;

                foreach (XElement tmpFieldElement in this.docSPFieldsXML.Root.Elements())
                {
                    string returnedDataType = tmpFieldElement.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
                    string returnedID = tmpFieldElement.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString();
                    // The entered value is looked up by the field's id attribute, and fields left
                    // empty are skipped. A field without a datatype or id attribute makes
                    // FirstOrDefault return null, so the read throws and the catch handles it.
                    string folder = ObjectListBoxMetaData.FindValueByName(returnedID).Value;

                    if (!string.IsNullOrEmpty(folder))
                    {
                        string SPFieldValue = string.Empty;

                        if (returnedDataType == "datetime" && tmpFieldElement.Element("Format") != null)
                        {
                            // Date-only fields holding a literal date are stored as a long date
                            // string. Values that are simple expression markup are kept unchanged,
                            // because that markup is not a date. A literal that DateTime.Parse
                            // rejects throws, and the whole save returns null.
                            if (tmpFieldElement.Element("Format").Value.ToLower() == "dateonly" && !folder.Contains("<Expression Simple=\"True\""))
                            {
                                SPFieldValue = DateTime.Parse(folder).ToLongDateString();
                            }
                            // Removing Format changes the element inside docSPFieldsXML itself, so
                            // later saves no longer reformat that field.
                            if (RemoveFormatNode)
                            {
                                tmpFieldElement.Element("Format").Remove();
                            }
                        }
                        // The chosen value overwrites the Value child of the service element, and
                        // that same element is then added to the result.
                        if (SPFieldValue != string.Empty)
                        {
                            tmpFieldElement.Element("Value").Value = SPFieldValue;
                        }
                        else
                        {
                            tmpFieldElement.Element("Value").Value = folder;
                        }
                        XMLFieldValuesAdded.Add(tmpFieldElement);
                        anyFieldsAdded = true;
                    }
                }
                if (anyFieldsAdded)
                {
                    return XMLFieldValuesAdded;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exMessage)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(exMessage.Message, false);
                return null;
            }
            finally
            {
                if (XMLFieldValuesAdded != null) { XMLFieldValuesAdded = null; }
            }
        }

        /// <summary>
        /// Writes the wizard's choices into the activity's event XML: site URL, library and folder
        /// from page one, document name and attachment field from page two, and the metadata Fields
        /// from the list box. The XML is written back only at the end, so a missing Value node or
        /// any other exception shows a message and leaves activity.WizardEventXml unchanged.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument docEvent = null;
            XElement prop1 = null;
            XElement prop2 = null;
            XElement prop4 = null;

            XElement prop7 = null;

            XElement prop9 = null;
            XElement prop11 = null;

            XElement fields = null;
            XElement addTo = null;

            try
            {
                docEvent = XDocument.Parse(activity.WizardEventXml);

                prop4 = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value");
                prop7 = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentLibrary']/Value");
                prop9 = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventItemProperties/Property/Property[Name='DocLibFolder']/Value");

                prop1 = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentName']/Value");
                prop2 = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventItemProperties/Property/Property[Name='UploadAttachmentField']/Value");

                prop4.Value = _page1.SharePointBrowser.SharePointUrlXML;
                prop1.Value = _page2.txtDocumentName.GetXml();

                // Only the Template text of the attachment box's ExpressionField is stored, not
                // the whole expression XML as for the document name; a box without an
                // ExpressionField throws here.
                prop2.Value = XElement.Parse(_page2.txtAttachment.GetXml()).Element("ExpressionField").Element("Template").Value;
                prop7.Value = _page1.SharePointBrowser.LibraryXML;
                prop9.Value = _page1.SharePointBrowser.Folder;


                // Old Fields are removed first, so a save neither keeps stale values nor adds a
                // second Fields element. If no field has a value, MetaDataDetail is left without
                // Fields.
                prop11 = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields");
                if (prop11 != null) { prop11.Remove(); }

                // Passing true drops the Format hints from the fields written into the event XML.
                fields = SaveTempFieldValues(true);
                if (fields != null)
                {
                    addTo = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value");
                    addTo.Add(fields);
                }
                activity.WizardEventXml = docEvent.ToString();

            }
            catch (Exception exMessage)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(exMessage.Message, false);
            }
            finally
            {
                if (docEvent != null)
                {
                    docEvent = null;
                }
                if (prop4 != null)
                {
                    prop4 = null;
                }
                if (prop7 != null)
                {
                    prop7 = null;
                }


                if (prop2 != null)
                {
                    prop2 = null;
                }
                if (prop9 != null)
                {
                    prop9 = null;
                }


                if (prop1 != null)
                {
                    prop1 = null;
                }


                if (prop11 != null)
                {
                    prop11 = null;
                }
                if (fields != null)
                {
                    fields = null;
                }
                if (addTo != null)
                {
                    addTo = null;
                }

            }
        }
        #endregion

        #endregion

        /// <summary>
        ///  Walks up from the tree view item past its folder items and returns the data of the first item that is not a folder
        /// </summary>
        /// <param name="currentTreeItem">TreeViewItemControl</param>
        /// <returns></returns>
        private string getDocumentName(SourceCode.WebDesigner.DesignerPlugin.General.Controls.TreeViewItemControl currentTreeItem)
        {
            currentDocumentName = string.Empty;

            try
            {
                // Each Data string is parsed as XML, and the walk climbs while the root element is
                // Folder. Data that is not XML throws and ends the walk at that item, whose raw
                // Data is returned.
                while (XDocument.Parse(((currentTreeItem.Data)).ToString()).Element("Folder") != null)
                {
                    currentTreeItem = currentTreeItem.ParentItem;

                }
            }
            catch
            {

                return ((currentTreeItem.Data)).ToString();
            }
            return ((currentTreeItem.Data)).ToString();
        }

        /// <summary>
        ///  Builds the folder path of the tree view item from the names of its folder items
        /// </summary>
        /// <param name="currentTreeItem">TreeViewItemControl</param>
        /// <returns></returns>
        private string getFoldersFromTree(SourceCode.WebDesigner.DesignerPlugin.General.Controls.TreeViewItemControl currentTreeItem)
        {
            try
            {
                currentItemfolders = string.Empty;
                // Names are prepended, so the path runs from the outermost folder down. Example:
                // starting at folder C under B under A, the string grows C, then B/C, then A/B/C,
                // and the walk stops at the first parent that is not a folder.
                while (XElement.Parse(((currentTreeItem.Data)).ToString()).Name.LocalName == "Folder")
                {
                    if (!string.IsNullOrEmpty(currentItemfolders))
                    {
                        currentItemfolders = XElement.Parse(((currentTreeItem.Data)).ToString()).Element("Name").Value + "/" + currentItemfolders;
                    }
                    else
                    {
                        currentItemfolders = XElement.Parse(((currentTreeItem.Data)).ToString()).Element("Name").Value;
                    }

                    currentTreeItem = currentTreeItem.ParentItem;
                }
                return currentItemfolders;
            }
            catch
            {

                // Non-XML Data or a missing parent ends the walk, and the path built so far is
                // returned, which is empty if nothing was built.
                return currentItemfolders;
            }
        }

        #region IWizardControl members
        /// <summary>
        /// Stores the host used by CheckButtons and InvokeNext; it must be set before OnActivated
        /// runs.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        WizardContainer _wizardContainer;

        /// <summary>
        /// Marks the page active and, only when page one reports a changed selection, rebuilds the
        /// field list: it clears the list box, starts the loader and calls the metadata service
        /// asynchronously, with generateControls handling the reply. Without a new selection, the
        /// existing controls and their values stay as they are.
        /// </summary>
        public void OnActivated()
        {
            EndpointAddress ep = null;
            System.ServiceModel.BasicHttpBinding BasicBinding = null;
            try
            {
                this.ActivePage = true;
                _wizardContainer.CheckButtons();
                if (_page1.selectionChanged)
                {
                    _wizardContainer.CheckButtons();
                    ObjectListBoxMetaData.ClearItems();
                    //Fades in the animation,
                    _isLoading = true;
                    Loader.StartAnimation();


                    //Gets the webservice address for this sharepoint site
                    ep = new EndpointAddress(_page1.SharePointBrowser.WebServiceAddressUrl);
                    //Changes the binding for the service to match the url
                    BasicBinding = GetWebServiceBinding(ep.Uri.AbsoluteUri.ToLower().StartsWith("https") ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None);

                    SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.SilverlightServiceSoapClient ws = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.SilverlightServiceSoapClient(BasicBinding, ep);

                    //Only reads the SmartObject connection if its the first time the method has been called
                    if (string.IsNullOrEmpty(smoConnectionString))
                    {
                        XDocument docEvent = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                        // Finds the Property whose Name child is SmartObjectServer and takes its
                        // sibling Value. Single throws when there is no such property or more than
                        // one, and the catch reports it.
                        smoConnectionString = (from tmp in docEvent.Root.Elements("Property").Elements() where tmp.Name == "Name" && tmp.Value == "SmartObjectServer" select tmp).Single().Parent.Element("Value").Value;
                    }


                    ws.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));


                    // The handler is attached before the call starts, so the reply is always
                    // handled.
                    ws.getDocumentMetaDataCompleted += new EventHandler<SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentMetaDataCompletedEventArgs>(generateControls);


                    ws.getDocumentMetaDataAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.Library);


                }
            }
            catch (Exception exMessage)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(exMessage.Message, false);
                return;
            }
            finally
            {
                if (ep != null)
                    ep = null;

                if (BasicBinding != null)
                    BasicBinding = null;
            }

        }


        /// <summary>
        /// Builds the binding for the metadata client with size limits raised to int.MaxValue, far
        /// above BasicHttpBinding's default of 65536 bytes, so large field lists fit. The timeouts
        /// run from 21 to 59 minutes.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding(securityMode);
            try
            {
                result.MaxBufferSize = int.MaxValue;
                result.MaxReceivedMessageSize = 2147483647;
                result.CloseTimeout = new TimeSpan(0, 59, 0);
                result.OpenTimeout = new TimeSpan(0, 53, 0);
                result.ReceiveTimeout = new TimeSpan(0, 30, 0);
                result.SendTimeout = new TimeSpan(0, 21, 0);
                result.Security.Mode = securityMode;
                return result;
            }
            finally
            {
                // Clearing the local does not change the return value, which is already evaluated,
                // so the caller still gets the configured binding.
                if (result != null)
                    result = null;
            }
        }


        /// <summary>
        /// Set by OnActivated and cleared by Initialize and BeforeBack; IsComplete reports it.
        /// </summary>
        public bool ActivePage
        {
            get;
            set;
        }


        /// <summary>
        /// Resets ActivePage and parses the event XML. Any saved Fields are copied into a separate
        /// document through ToString and Parse, so they stay independent of docWizardEventXML.
        /// Errors are shown only while the window is open.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            this.ActivePage = false;
            txtProvideFieldValuesPage3.Text = SourceCode.WebDesigner.Designer.Events.Resources.UploadDocumentPage3Heading;
            try
            {
                this.docWizardEventXML = XDocument.Parse(activity.WizardEventXml);

                // No need to check the name correpsonds here. This is done later by looping through the items available.
                if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields") != null)
                {
                    this.docEventMetaDataFields = XDocument.Parse(((Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields")).ToString()));
                }
            }
            catch (Exception exMessage)
            {
                if (!this.windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(exMessage.Message, true);
                }
            }
        }

        /// <summary>
        /// Completion handler for getDocumentMetaDataAsync. The short-circuit || reads e.Result
        /// only when e.Error is null. A service-side failure arrives as a result starting with
        /// &lt;Error&gt;, and its text becomes the message.
        /// </summary>
        private void generateControls(object sender, SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentMetaDataCompletedEventArgs e)
        {
            _isLoading = false;
            XElement node = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorMessage = string.Empty;
                    if (e.Error != null)
                    {
                        errorMessage = e.Error.Message;
                    }
                    else
                    {
                        node = XElement.Parse(e.Result);
                        errorMessage = node.Value;
                    }

                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(errorMessage, false);
                }
                else
                {
                    // On success, each top-level element of the reply becomes one list box item,
                    // and docSPFieldsXML keeps the parsed list for SaveTempFieldValues.
                    docSPFieldsXML = XDocument.Parse(e.Result);

                    foreach (XElement result in docSPFieldsXML.Root.Elements())
                    {
                        ObjectListBoxMetaData.AddItem(result, true, true);
                    }
                    //This is required because the drag panel is supplied in the container which is not available when
                    //the page is initialized.
                    ObjectListBoxMetaData.SetDragPanel(_dragPanel);

                    //Update the positions of the controls. This is called to that the first set of controls will line
                    //up correctly with the labels.
                    ObjectListBoxMetaData.UpdateTextboxesLayout();

                    // Values saved by BeforeBack win over those stored in the event XML, so edits
                    // made before going Back survive a rebuild of the list.
                    if (savedXMLTempFieldValues != null)
                    {
                        ObjectListBoxMetaData.PopulateControls(savedXMLTempFieldValues);
                    }
                    else if (docEventMetaDataFields != null)
                    {
                        ObjectListBoxMetaData.PopulateControls(docEventMetaDataFields.Root);
                    }
                }
            }
            catch (Exception exMessage)
            {
                if (!this.windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(exMessage.Message, false);
                }
            }
            finally
            {
                //Removes the transition animation
                Loader.StopAnimation();
                if (node != null)
                {
                    node = null;
                }

            }

        }

        /// <summary>
        /// If the page loads while a request is pending, the loader keeps running until
        /// generateControls stops it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoading)
                Loader.StopAnimation();
        }

        public void OnDeactivated()
        {



        }

        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.Resources.WizardStepHeading; }
        }

        public string PageHeading
        {
            get { return ""; }
        }

        public double RequiredHeight
        {
            get { return 299; }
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

        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// Going back deactivates the page and keeps the current values with their Format nodes so
        /// they can be reapplied. It also clears page one's selectionChanged flag, so OnActivated
        /// reloads the fields only if that flag is set again.
        /// </summary>
        public bool BeforeBack()
        {
            this.ActivePage = false;
            savedXMLTempFieldValues = SaveTempFieldValues(false);
            _page1.selectionChanged = false;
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
        /// Field validation is delegated to the list box. An empty string means every field passed;
        /// any other text is shown and false is returned.
        /// </summary>
        public bool TryFinish()
        {
            try
            {
                string validationResult = ObjectListBoxMetaData.ValidateFields(false);

                if (validationResult.Length == 0)
                {
                    return true;
                }
                else
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(validationResult, false);
                    return false;
                }
            }


            catch (Exception exMessage)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(exMessage.Message, false);
                return false;
            }


        }

        /// <summary>
        /// Set by OnClose. Initialize and generateControls check it, so a service reply that
        /// arrives after closing raises no message.
        /// </summary>
        private bool windowClosed = false;

        /// <summary>
        /// Always reports the origin; assigned values are ignored.
        /// </summary>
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

        public void OnClose()
        {
            windowClosed = true;
            //If the wizard window is closed do not show any messages.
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
        #endregion

        /// <summary>
        /// The host supplies the panel after construction. It is passed on now, and again in
        /// generateControls after the items are rebuilt.
        /// </summary>
        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
            ObjectListBoxMetaData.SetDragPanel(_dragPanel);
        }

        /// <summary>
        /// Always false; the setter only overwrites its own parameter, so assignments have no
        /// effect.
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

        public int HelpId
        {
            get
            {
                return Convert.ToInt32(-1);
            }
        }

        /// <summary>
        /// Reports completion at once, on the calling thread.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Expects page one at index 0 and page two at index 1; any other type there makes the cast
        /// throw. This must run before OnActivated, BeforeBack and ApplyToActivity, which all use
        /// these pages.
        /// </summary>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            this._page2 = (UploadDocumentPage2)(object)eventWizardPages[1];
            this._page1 = (UploadDocumentPage1)(object)eventWizardPages[0];
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Disposes the list box and drops the held page, document, panel and container references.
        /// Afterwards, methods and handlers that use ObjectListBoxMetaData, the pages or the
        /// container would throw, so this must be the last call.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            // Clean up dispose references
            if (_dragPanel != null)
                _dragPanel = null;

            ObjectListBoxMetaData.Dispose();
            if (ObjectListBoxMetaData != null)
                ObjectListBoxMetaData = null;

            if (_page1 != null)
                _page1 = null;

            if (_page2 != null)
                _page2 = null;

            if (docWizardEventXML != null)
                docWizardEventXML = null;

            if (docSPFieldsXML != null)
                docSPFieldsXML = null;

            if (savedXMLTempFieldValues != null)
                savedXMLTempFieldValues = null;

            if (_wizardContainer != null)
                _wizardContainer = null;

            if (docEventMetaDataFields != null)
                docEventMetaDataFields = null;

        }
        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Drag-over and drag-leave are forwarded to the list box, while OnDrop does nothing at
        /// this level.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return ObjectListBoxMetaData.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            ObjectListBoxMetaData.OnDragLeave(dragdata, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Enter moves to the next wizard page unless a multiline field has focus, in which case
        /// the key is left to that field.
        /// </summary>
        private void ObjectListBoxMetaData_KeyDown(object sender, KeyEventArgs e)
        {
            if (!ObjectListBoxMetaData.MultilineFocussed && e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        /// <summary>
        /// Applies the same Enter rule to key presses on the page itself.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (!ObjectListBoxMetaData.MultilineFocussed && e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
    }
}
