/*
 * Drives the second page of a document reference wizard. On this page the user picks a SharePoint
 * content type, checks metadata fields to filter on, names the field that will hold the document,
 * and chooses whether to return only the first match. Initialize parses the activity's
 * WizardEventXml. OnActivated then asks the service for content types; populateContentType fills
 * the combo and calls getFields, and generateControls builds the metadata list and restores
 * earlier selections. BeforeBack snapshots the current values. TryFinish rebuilds the
 * SPMetadataFilters element held in _elRoot and validates it. ApplyToActivity writes that element
 * and the other settings back into the activity XML, so it uses whatever the last TryFinish call
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.ReferenceItem.SilverlightServiceReference;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.Events.ReferenceItem;

namespace SourceCode.WebDesigner.Designer.Events.ReferenceItem.AddDocumentReference
{
    /// <summary>
    /// Lets the user select the metadata to return as documents.
    /// </summary>
    public partial class Page2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Host container received through SetWizardContainer. OnActivated uses it to refresh the
        /// navigation buttons, and the Enter key handlers use it to move to the next page.
        /// </summary>
        private WizardContainer _wizardContainer;

        /// <summary>
        /// Set to true whenever the user picks a content type in the combo. Nothing in this class
        /// resets it to false.
        /// </summary>
        public bool ContentTypeSelectionChanged;

        /// <summary>
        /// Value of the SmartObjectServer property from the application input data. OnActivated or
        /// getFields reads it the first time it is empty, and it is then reused in the custom
        /// header added to every service proxy.
        /// </summary>
        string smoConnectionString = string.Empty;
        /// <summary>
        /// Destination field name with its first three characters stripped, so a stored
        /// "WD_Invoice" becomes "Invoice". This is the text shown in the content field box.
        /// </summary>
        string friendlyContetnFieldName = string.Empty;
        /// <summary>
        /// Text the content field box held when the user pressed Back. OnActivated puts it back
        /// into the box when the list selection has not changed since then.
        /// </summary>
        string valueBeforBack = string.Empty;
        /// <summary>
        /// Content type stored in the saved event XML. populateContentType preselects the combo
        /// item whose text equals it.
        /// </summary>
        string contentType = string.Empty;
        /// <summary>
        /// Stored Destination field name, including its "WD_" prefix, as read by Initialize.
        /// </summary>
        string contentFieldName = string.Empty;
        /// <summary>
        /// Activity name, passed as the scope when checking whether a process field name already
        /// exists.
        /// </summary>
        string activityId = string.Empty;
        /// <summary>
        /// Snapshot taken by BeforeBack. When it is non-null, generateControls restores the
        /// metadata values from it instead of from the saved SPMetadataFilters element.
        /// </summary>
        private XElement savedXMLTempFieldValues;
        private XDocument docEventMetaDataFields;
        /// <summary>
        /// Last field list returned by getFieldsForReferenceEvent. SaveTempFieldValues reads it and
        /// also writes values into its elements.
        /// </summary>
        private XDocument docSPFieldsXML;
        string wizardEventName = string.Empty;
        /// <summary>
        /// The SPMetadataFilters property element inside docWizardEventXML. TryFinish refills it
        /// with one Property per checked field, and ApplyToActivity swaps it into the event XML.
        /// </summary>
        XElement _elRoot = null;
        /// <summary>
        /// Deferred LINQ query over the child elements of EventItemProperties in docWizardEventXML.
        /// It runs again on every enumeration, so it always reflects edits made to that document.
        /// </summary>
        IEnumerable<XElement> propertyList;
        string oldListValue = string.Empty;
        /// <summary>
        /// Set by OnClose. Once it is true, error popups are suppressed so nothing is shown after
        /// the window has gone.
        /// </summary>
        private bool windowClosed;

        public Page2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No asynchronous completion check is used: this returns false, and
        /// BeginAsynchronousIsComplete does nothing and never calls its callback.
        /// </summary>
        public bool WaitForAsynchronousIsComplete() { return false; }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }


        /// <summary>
        /// Help Id for this page
        /// </summary>
        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Gets whether or not we want to show the datafields in the context browser
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether or not we want to show the reference fields in the context browser
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Always reports false. Values assigned to the property are not stored.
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
        /// Set to true in OnActivated and to false in BeforeBack. IsComplete returns it unchanged.
        /// </summary>
        public bool Completed
        {
            get;
            set;
        }

        #region IActivate/IDeactivate Members

        public bool IsComplete(bool showMessages)
        {
            return Completed;
        }

        /// <summary>
        /// Applys the page to an activity.
        /// </summary>
        /// <param name="activity">Activity to apply the page to.</param>
        public void ApplyToActivity(Activity activity)
        {
            // Starts from the XML held by _activity since Initialize. If anything below throws,
            // the target activity keeps this copied XML without the page's edits.
            activity.WizardEventXml = _activity.WizardEventXml;
            XElement elSiteUrl = null;
            XElement elSharePointList = null;
            XElement elSharePointFolder = null;
            XElement elContentType = null;
            XDocument docInputData = null;
            XElement elRecipient = null;
            XElement elSmartObject = null;
            XElement elProperty = null;
            XElement elContentField = null;
            XElement elFieldName = null;
            try
            {
                // Each XPath lookup below must find its node. A missing node makes the later
                // .Value assignment throw, and the catch block then shows the message.
                docInputData = XDocument.Parse(activity.WizardEventXml);

                //Get the old nodes
                elSiteUrl = MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventItemProperties/Property[Name='SiteUrl']/Value");
                elSharePointList = MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventItemProperties/Property[Name='SharePointList']/Value");
                elSharePointFolder = MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventItemProperties/Property[Name='SharePointFolder']/Value");
                elContentType = MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventPageDetails/ContentType");
                elContentField = MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName");
                // Takes the first Field/Name under EventFields. It is kept equal to the
                // Destination FieldName further down.
                elFieldName = MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventFields/Field/Name");

                //Replace the node containing the Sharepoint field filters
                MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventItemProperties/Property[Name='SPMetadataFilters']").ReplaceWith(_elRoot);

                //Set the return one or all
                MainApplication.SelectSingleNode(docInputData.Root, "/Event/EventItemProperties/Property[Name='ReturnOnlyFirstItem']/Value").Value = rdbOnlyFirst.IsChecked.ToString();

                //Set the new values
                elContentType.Value = cboContentType.SelectedItemData.ToString();
                // Site URL, list and folder all come from Page1's SharePoint browser, not from
                // controls on this page.
                elSiteUrl.Value = _page1.SharePointBrowser.SharePointUrlXML;
                elSharePointList.Value = _page1.SharePointBrowser.LibraryXML;
                elSharePointFolder.Value = _page1.SharePointBrowser.Folder;
                // The box holds the name without its prefix, so typing "Invoice" gives
                // "WD_Invoice".
                string contentFieldValue = "WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value;
                // A rename runs only when a name was stored before and it differs from the new
                // one; a first save skips it. The old name passed to the rename is taken from
                // EventFields/Field/Name, not from Destination.
                if (elContentField.Value != "" && elContentField.Value != contentFieldValue)
                {
                    //If the content field has changed, rename all references to it
                    Functions functions = new Functions();
                    // Rewrites every reference to the old field name across the activity's lines
                    // in the process, so they point to the new name.
                    functions.renameDocumentContentFieldInProcess(_activity.Lines, elFieldName.Value, contentFieldValue, _activity.Name);
                }
                //Update the content field
                elContentField.Value = contentFieldValue;
                // Destination FieldName and the EventFields field name are both set to the same
                // prefixed value.
                elFieldName.Value = contentFieldValue;

                //Save back
                activity.WizardEventXml = docInputData.ToString();
            }
            catch (Exception ex)
            {
                // Parse or lookup failures are shown to the user only while the window is still
                // open.
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Drops the local references to the parsed nodes and document.
                if (elContentField != null)
                    elFieldName = null;
                if (elFieldName != null)
                    elFieldName = null;
                if (elSiteUrl != null)
                    elSiteUrl = null;
                if (elSharePointList != null)
                    elSharePointList = null;
                if (elSharePointFolder != null)
                    elSharePointFolder = null;
                if (elContentType != null)
                    elContentType = null;
                if (elRecipient != null)
                    elRecipient = null;
                if (elSmartObject != null)
                    elSmartObject = null;
                if (elProperty != null)
                    elProperty = null;
                if (docInputData != null)
                    docInputData = null;
            }
        }

        /// <summary>
        /// Sets the parent container this page has been hosted in, for manual 'Next/Back' navigation
        /// </summary>
        /// <param name="wizardContainer"></param>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Called when this page is activated
        /// </summary>
        public void OnActivated()
        {
            EndpointAddress endPointUri = null;
            SilverlightServiceSoapClient proxy;
            try
            {
                // The page is marked complete and the buttons refreshed right away. disablePanel
                // blocks input while the asynchronous load is running.
                Completed = true;
                _wizardContainer.CheckButtons();
                // Content types are reloaded only when Page1 reports a changed list. Otherwise the
                // disable panel left visible by BeforeBack is hidden, and the existing metadata
                // list is kept.
                if (_page1.ListSelectionChanged)
                {
                    // _isLoading stays true until populateContentType or generateControls clears
                    // it. While it is true, UserControl_Loaded does not stop the loader animation.
                    _isLoading = true;
                    Loader.StartAnimation();
                    // The service call needs both a library and a site URL. If either is empty, no
                    // content types are requested.
                    if (_page1.SharePointBrowser.Library != string.Empty && _page1.SharePointBrowser.SharePointUrl != string.Empty)
                    {
                        endPointUri = new EndpointAddress(_page1.SharePointBrowser.WebServiceAddressUrl);
                        // Uses Transport security when the service address begins with "https"
                        // (compared in lower case), and no security otherwise.
                        proxy = new SilverlightServiceSoapClient(GetWebServiceBinding(endPointUri.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), endPointUri);
                        if (string.IsNullOrEmpty(smoConnectionString))
                        {
                            XDocument docInputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                            // Single throws when no Property child, or more than one, is a Name
                            // element with the value SmartObjectServer. The catch block below then
                            // shows the error. The matched Name's parent Property supplies the
                            // Value.
                            smoConnectionString = docInputData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                        }
                        // The header behavior has to be added to each new proxy, because every
                        // call creates a fresh client.
                        proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                        proxy.getSharepointContentTypeCompleted += new EventHandler<getSharepointContentTypeCompletedEventArgs>(populateContentType);
                        // The result arrives later in populateContentType, which goes on to load
                        // the fields for the chosen content type.
                        proxy.getSharepointContentTypeAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.Library);
                    }
                }
                else
                {
                    disablePanel.Visibility = Visibility.Collapsed;
                }
                // This branch applies to a new event: the library differs from the saved one and
                // nothing was saved before. It proposes a default document field name.
                if (_page1.SharePointBrowser.Library != _page1.SharePointBrowser.SavedLibrary &&
                    string.IsNullOrEmpty(_page1.SharePointBrowser.SavedLibrary))
                {
                    // The candidate name is the resource text with {0} replaced by the library
                    // name, plus the "WD_" prefix. It counts as taken if that field already exists
                    // in the process, or if Page1's current list name equals the library.
                    if (Functions.checkProcessFieldNameExists("WD_" + SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.SelectCurrentDocumentContentField.Replace("{0}", _page1.SharePointBrowser.Library), activityId) || _page1.currentListName == _page1.SharePointBrowser.Library)
                    {
                        // IncrementName receives the library-based candidate, the name based on
                        // Page1's current list name, and the activity scope, and returns a name to
                        // use in their place.
                        string newFieldName = Functions.IncrementName("WD_" + SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.SelectCurrentDocumentContentField.Replace("{0}", _page1.SharePointBrowser.Library), "WD_" + SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.SelectCurrentDocumentContentField.Replace("{0}", _page1.currentListName), activityId);
                        // The box shows whatever IncrementName returned, without adding a prefix
                        // of its own.
                        txtContentField.SetValue(newFieldName);
                    }
                    else if (_page1.ListSelectionChanged == false && valueBeforBack != "")
                    {
                        // The user went Back and returned without changing the list, so the text
                        // captured in BeforeBack is put back.
                        txtContentField.SetValue(valueBeforBack);
                    }
                    else
                    {
                        // The default name is shown without the "WD_" prefix. TryFinish and
                        // ApplyToActivity add the prefix again.
                        txtContentField.SetValue(SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.SelectCurrentDocumentContentField.Replace("{0}", _page1.SharePointBrowser.Library));
                    }
                }
                else
                    if (_page1.ListSelectionChanged == false && valueBeforBack != "")
                    {
                        // Same restore as above, for events that already have a saved library.
                        txtContentField.SetValue(valueBeforBack);
                    }
                    else
                        if (contentFieldName.Length > 3)
                        {
                            // Strips the three-character prefix: "WD_Invoice" becomes "Invoice".
                            // The length check keeps a bare "WD_" from showing as an empty box.
                            friendlyContetnFieldName = contentFieldName.Substring(3);
                            txtContentField.SetValue(friendlyContetnFieldName);
                        }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Clears the local endpoint reference; the proxy keeps its own copy of the
                // address.
                endPointUri = null;
            }
        }

        /// <summary>
        /// Called when this page is deactivated.
        /// </summary>
        public void OnDeactivated()
        {
        }

        /// <summary>
        /// Gets the title of this page.
        /// </summary>
        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.WizardStepHeading; }
        }

        /// <summary>
        /// Gets the heading of this page.
        /// </summary>
        public string PageHeading
        {
            get { return ""; }
        }

        /// <summary>
        /// Height that this page is requiring
        /// </summary>
        public double RequiredHeight
        {
            get { return this.Height; }
        }

        /// <summary>
        /// Width that this page is requiring
        /// </summary>
        public double RequiredWidth
        {
            // Reports seven units more than the control's own width.
            get { return this.Width + 7; }
        }

        /// <summary>
        /// Gets whether this page requires the context browser
        /// </summary>
        public bool RequiresContextBrowser
        {
            get { return true; }
        }
        /// <summary>
        /// Gets whether this page requires the icon selector
        /// </summary>
        public bool RequiresIcon
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether this page requires the user search facility
        /// </summary>
        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Event fired before the 'Next' button is invoked. Can force the Finish State
        /// </summary>
        /// <returns>whether the state is going to close</returns>
        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// Event fired before the 'Back' button is invoked. Can force the Finish State
        /// </summary>
        /// <returns>whether the state is going to close</returns>
        public bool BeforeBack()
        {
            // The page counts as incomplete again until OnActivated runs.
            Completed = false;
            // The current text is captured only when the box has content. Otherwise valueBeforBack
            // keeps its previous value.
            if (txtContentField.IsEmpty() == false)
            {
                XElement contentField = XElement.Parse(txtContentField.GetXml());
                valueBeforBack = MainApplication.SelectSingleNode(contentField, "Expression/Text").Value;
            }
            // Snapshots the non-empty metadata values so generateControls can restore them after
            // the list is rebuilt. Passing false keeps the date Format nodes in the field XML.
            savedXMLTempFieldValues = SaveTempFieldValues(false);
            // Clears the flag so that coming back without a list change skips the reload and
            // restores valueBeforBack. Page1 can set it again if the list changes.
            _page1.ListSelectionChanged = false;
            //Ensure a user can't progress while loading
            disablePanel.Visibility = Visibility.Visible;
            // Going back is always allowed.
            return true;
        }

        /// <summary>
        /// This allows a page to force a next state to occur
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowNextButton()
        {
            return false;
        }

        /// <summary>
        /// This allows a page to force a back state to occur
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// Event Fired when the Finish button is clicked
        /// </summary>
        /// <returns>whether the state is going to close</returns>
        public bool TryFinish()
        {
            StringBuilder validationErrors = new StringBuilder();
            string validateMetaDataFieldErrors;
            string invalid = string.Empty;

            try
            {
                // Single throws if SPMetadataFilters is missing or appears more than once. The
                // catch block then shows the error and returns false.
                _elRoot = (from tmp in propertyList
                          where tmp.Element("Name").Value == "SPMetadataFilters"
                          select tmp).Single();
                // Clears the old filters before rebuilding them from the current checkboxes.
                // Because _elRoot lives inside docWizardEventXML, this also empties the filters
                // that generateControls would restore from.
                _elRoot.Elements("Property").Remove();

                //Sharepoint fields
                int count = 0;
                // Each checked control adds one filter Property, and count records how many were
                // added.
                foreach (ObjectListBoxControl control in ObjectListBoxMetaData.StackObjectControls().Children)
                {
                    if (control.IsChecked())
                    {
                        count++;
                        // A filter Property holds Name, Assembly, Object, New, Method and Type. It
                        // then gets five nested properties: Value, Operator, Field, InternalName
                        // and FieldType.
                        XElement newProperty = new XElement("Property");
                        XElement newPropertyName = new XElement("Name");
                        XElement newPropertyAssembly = new XElement("Assembly");
                        XElement newPropertyObject = new XElement("Object");
                        XElement newPropertyNew = new XElement("New");
                        XElement newPropertyMethod = new XElement("Method");
                        XElement newPropertyType = new XElement("Type");
                        XElement newPropertyValue = new XElement("Value");
                        // These fixed strings describe the filter object for the consumer of the
                        // event XML. They are written as they are.
                        newPropertyName.Value = "SPMetaDataFilter";
                        newPropertyAssembly.Value = "SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
                        newPropertyObject.Value = "SourceCode.Workflow.Design.SharePoint.Search.SPMetaDataFilter";
                        newPropertyNew.Value = "EventItemObject";
                        newPropertyMethod.Value = "Set";
                        newPropertyType.Value = "Set";
                        newProperty.Add(newPropertyName);
                        newProperty.Add(newPropertyAssembly);
                        newProperty.Add(newPropertyObject);
                        newProperty.Add(newPropertyNew);
                        newProperty.Add(newPropertyMethod);
                        newProperty.Add(newPropertyType);

                        XElement newPropertyFieldValue = new XElement("Property");
                        XElement newPropertyFieldValueName = new XElement("Name");
                        XElement newPropertyFieldValueType = new XElement("Type");
                        XElement newPropertyFieldValueParts = new XElement("Parts");
                        XElement newPropertyFieldValueRequired = new XElement("Required");
                        XElement newPropertyFieldValueExposed = new XElement("Exposed");
                        XElement newPropertyFieldValueValue = new XElement("Value");
                        newPropertyFieldValue.Add(newPropertyFieldValueName);
                        newPropertyFieldValue.Add(newPropertyFieldValueType);
                        newPropertyFieldValue.Add(newPropertyFieldValueParts);
                        newPropertyFieldValue.Add(newPropertyFieldValueRequired);
                        newPropertyFieldValue.Add(newPropertyFieldValueExposed);
                        newPropertyFieldValue.Add(newPropertyFieldValueValue);
                        newPropertyFieldValueName.Value = "Value";
                        newPropertyFieldValueType.Value = "SourceCode.Workflow.Authoring.K2Field";
                        newPropertyFieldValueParts.Value = "SourceCode.Workflow.Design.ValueTypePart";
                        newPropertyFieldValueRequired.Value = "true";
                        newPropertyFieldValueExposed.Value = "true";
                        // The filter value comes from the list entry whose name matches the
                        // control's ID.
                        newPropertyFieldValueValue.Value = ObjectListBoxMetaData.FindValueByName(control.ID).Value;
                        newProperty.Add(newPropertyFieldValue);

                        XElement newPropertyOperator = new XElement("Property");
                        XElement newPropertyOperatorName = new XElement("Name");
                        XElement newPropertyOperatorAssembly = new XElement("Assembly");
                        XElement newPropertyOperatorObject = new XElement("Object");
                        XElement newPropertyOperatorType = new XElement("Type");
                        XElement newPropertyOperatorValue = new XElement("Value");
                        newPropertyOperator.Add(newPropertyOperatorName);
                        newPropertyOperator.Add(newPropertyOperatorAssembly);
                        newPropertyOperator.Add(newPropertyOperatorObject);
                        newPropertyOperator.Add(newPropertyOperatorType);
                        newPropertyOperator.Add(newPropertyOperatorValue);
                        newPropertyOperatorName.Value = "Operator";
                        newPropertyOperatorAssembly.Value = "SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
                        newPropertyOperatorObject.Value = "SourceCode.Workflow.Design.SharePoint.Search.Operators";
                        newPropertyOperatorType.Value = "Enumerator";
                        // Every filter uses the Equals operator; this page offers no other choice.
                        newPropertyOperatorValue.Value = "Equals";
                        newProperty.Add(newPropertyOperator);

                        XElement newPropertyField = new XElement("Property");
                        XElement newPropertyFieldName = new XElement("Name");
                        XElement newPropertyFieldType = new XElement("Type");
                        XElement newPropertyFieldParts = new XElement("Parts");
                        XElement newPropertyFieldRequired = new XElement("Required");
                        XElement newPropertyFieldExposed = new XElement("Exposed");
                        XElement newPropertyFieldFieldValue = new XElement("Value");
                        newPropertyField.Add(newPropertyFieldName);
                        newPropertyField.Add(newPropertyFieldType);
                        newPropertyField.Add(newPropertyFieldParts);
                        newPropertyField.Add(newPropertyFieldRequired);
                        newPropertyField.Add(newPropertyFieldExposed);
                        newPropertyField.Add(newPropertyFieldFieldValue);
                        newPropertyFieldName.Value = "Field";
                        newPropertyFieldType.Value = "SourceCode.Workflow.Authoring.K2Field";
                        newPropertyFieldParts.Value = "SourceCode.Workflow.Design.ValueTypePart";
                        newPropertyFieldRequired.Value = "true";
                        newPropertyFieldExposed.Value = "true";
                        // Field carries the display name. The internal name is stored separately
                        // below.
                        newPropertyFieldFieldValue.Value = control.DisplayName;
                        newProperty.Add(newPropertyField);

                        XElement newPropertyInternalName = new XElement("Property");
                        XElement newPropertyInternalNameName = new XElement("Name");
                        XElement newPropertyInternalNameType = new XElement("Type");
                        XElement newPropertyInternalNameParts = new XElement("Parts");
                        XElement newPropertyInternalNameRequired = new XElement("Required");
                        XElement newPropertyInternalNameExposed = new XElement("Exposed");
                        XElement newPropertyInternalNameValue = new XElement("Value");
                        newPropertyInternalName.Add(newPropertyInternalNameName);
                        newPropertyInternalName.Add(newPropertyInternalNameType);
                        newPropertyInternalName.Add(newPropertyInternalNameParts);
                        newPropertyInternalName.Add(newPropertyInternalNameRequired);
                        newPropertyInternalName.Add(newPropertyInternalNameExposed);
                        newPropertyInternalName.Add(newPropertyInternalNameValue);
                        newPropertyInternalNameName.Value = "InternalName";
                        newPropertyInternalNameType.Value = "SourceCode.Workflow.Authoring.K2Field";
                        newPropertyInternalNameParts.Value = "SourceCode.Workflow.Design.ValueTypePart";
                        newPropertyInternalNameRequired.Value = "true";
                        newPropertyInternalNameExposed.Value = "true";
                        // Internal name of the control's field.
                        newPropertyInternalNameValue.Value = control.InternalName;
                        newProperty.Add(newPropertyInternalName);

                        XElement newPropertyFieldDataType = new XElement("Property");
                        XElement newPropertyFieldValueTypeName = new XElement("Name");
                        XElement newPropertyFieldValueTypeType = new XElement("Type");
                        XElement newPropertyFieldValueTypeValue = new XElement("Value");
                        newPropertyFieldDataType.Add(newPropertyFieldValueTypeName);
                        newPropertyFieldDataType.Add(newPropertyFieldValueTypeType);
                        newPropertyFieldDataType.Add(newPropertyFieldValueTypeValue);
                        newPropertyFieldValueTypeName.Value = "FieldType";
                        newPropertyFieldValueTypeType.Value = "System.String";
                        // FieldType is stored as a plain string taken from the control's CRMType.
                        newPropertyFieldValueTypeValue.Value = control.CRMType;
                        newProperty.Add(newPropertyFieldDataType);

                        // Adds the completed filter to _elRoot, which ApplyToActivity later writes
                        // into the activity XML.
                        _elRoot.Add(newProperty);
                    }
                }
                // An empty box adds a required-field message. The DocumentIdentifier label text,
                // with its colon removed, fills the field name into that message.
                if (txtContentField.IsEmpty())
                {
                    validationErrors.Append(SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.MessageRequiredField.Replace("{0}", SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.DocumentIdentifier.Replace(":", "")) + Environment.NewLine);
                }
                if (txtContentField.IsEmpty() == false)
                {
                    // Rejects the name if the prefixed field already exists in this activity
                    // scope. It also rejects a name equal to the ListItem resource text for the
                    // current list, for example "Orders" filled into {0}.
                    string fieldName = "WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value;
                    if (Functions.checkProcessFieldNameExists(fieldName, activityId) == true || MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value == SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.ListItem.Replace("{0}", _page1.currentListName))
                    {
                        validationErrors.Append(SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.ContentFieldExists + Environment.NewLine);
                    }
                }
                //Get the validation messages for the metadata fields
                validateMetaDataFieldErrors = ObjectListBoxMetaData.ValidateFields(false);
                // ValidateFields returns the combined messages from the metadata list, and an
                // empty string means no errors.
                if (validateMetaDataFieldErrors.Length > 0)
                {
                    validationErrors.Append(validateMetaDataFieldErrors + Environment.NewLine);
                }
                // A combo with no selection adds the ContentFieldExists message.
                if (cboContentType.SelectedItemData == null)
                {
                    validationErrors.Append(SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.ContentFieldExists + Environment.NewLine);
                }
                // With no filter checked, the SelectFilter message is shown on its own and
                // TryFinish returns at once. Any other errors collected so far are not reported.
                if (count == 0)
                {
                    if (!windowClosed)
                        MainPage.ShowMessage(SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.SelectFilter, false);
                    return false;
                }
                // Checks the raw text typed in the box, without the prefix, for characters not
                // allowed in field names.
                invalid = MVCBaseObject.GetInvalidChars(ValidationTypes.FieldName, txtContentField.GetText());
                if (!string.IsNullOrEmpty(invalid))
                {
                    validationErrors.Append(SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.DocumentContentTypeInvalidChar.Replace("{0}", invalid));
                }
                // All collected messages go into one popup, and any message at all blocks Finish.
                if (validationErrors.Length > 0)
                {
                    MainPage.ShowMessage(validationErrors.ToString(), false);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one shows the error even after the window has
                // closed.
                MainPage.ShowMessage(ex.Message, false);
                if (validationErrors != null)
                {
                    validationErrors = null;
                }
                return false;
            }
        }

        #endregion

        #region Location

        public Point Location
        {
            get
            {
                // Always reports the default point. Assigned values are ignored.
                return new Point();
            }
            set { ;}
        }

        #endregion

        #region IWizardControl Members

        public void OnClose()
        {
            // Suppresses the error popups raised by asynchronous callbacks that finish after
            // closing.
            windowClosed = true;
        }

        #endregion

        #region IContextDragDrop

        /// <summary>
        /// Gets whether this page is using silverlight dragdrop
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the type of controls
        /// </summary>
        public string ContextBrowserType
        {
            get
            {
                return "Wizards";
            }
        }

        /// <summary>
        /// Gets the heading for the context browser
        /// </summary>
        public string ContextBrowserHeading
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Simply as a way to pass through the drag information to other methods
        /// </summary>
        /// <param name="panel"></param>
        public void   SetDragPanel(Panel   panel)
        {
            // The panel is stored so that generateControls can pass it on again after it rebuilds
            // the metadata list.
            _dragPanel = panel;
            ObjectListBoxMetaData.SetDragPanel(_dragPanel);
        }
        #endregion

        #region IActivate Members

 
        /// <summary>
        /// The host will call this before OnActivated to allow the page to initialize before being 'Activated'
        /// </summary>
        /// <param name="onInitializationCompleted"></param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Call back to notify initialization has completed.
            onInitializationCompleted(this);
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            // Expects Page1 as the first page in the list. Any other type at index 0 makes the
            // cast throw.
            _page1 = (Page1)eventWizardPages[0];
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Shared by OnActivated and getFields. The security mode is chosen by each caller from the
        /// address scheme.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = new BasicHttpBinding(securityMode);
            try
            {
                // match default maximums to WCF service settings
                binding.MaxBufferSize = int.MaxValue;
                // Both size limits are set to int.MaxValue, which is 2147483647, so large field
                // lists are not rejected.
                binding.MaxReceivedMessageSize = 2147483647;
                // set timeouts
                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                // Timeouts are 59 minutes to close, 53 to open, 30 to receive and 21 to send.
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                // setting security
                binding.Security.Mode = securityMode;
                // The finally block clears only the local variable; the caller still gets the
                // binding.
                return binding;
            }
            finally
            {
                if (binding != null)
                {
                    binding = null;
                }
            }
        }
        #endregion

        #region SharePoint Document
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            try
            {
                // The activity is kept for ApplyToActivity, which starts from its WizardEventXml.
                _activity = activity;
                wizardEventName = activity.WizardEventName;
                activityId = activity.Name;
                // Label and radio button texts all come from the resource strings.
                frameControl.Text = SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.GetSharePointDocumentPage2HelperText;
                lblContentField.Text = SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.DocumentIdentifier;
                lblContentType.Text = SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.ContentType;
                rdbOnlyFirst.Content = SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.ReturnOnlyFirst;
                rdbAll.Content = SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.ReturnAll;
                ObjectListBoxMetaData.ActionHeader = SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.Filter;
                txtContentField.TypeOnly();
                txtContentField.HorizontalAlignment = HorizontalAlignment.Right;
                // Fixed size and alignment for the content field box.
                txtContentField.Width = 325;
                txtContentField.Height = 24;

                // propertyList is a query over this document. Edits made through it, such as in
                // TryFinish, change this document.
                docWizardEventXML = XDocument.Parse(activity.WizardEventXml);
                // This chained Element access throws if Event, EventPageDetails or ContentType is
                // missing. The catch block below then shows the error.
                contentType = docWizardEventXML.Element("Event").Element("EventPageDetails").Element("ContentType").Value;
                contentFieldName = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value.ToString();
                oldListValue = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property[Name='SharePointList']/Value").Value.ToString();
                // Deferred query. It is only evaluated later, in TryFinish and generateControls.
                propertyList = from _prop in docWizardEventXML.Root
                                        .Element("EventItemProperties").Elements()
                               select _prop;
                // Compares case-insensitively, so "True" and "TRUE" select only the first item.
                // Any other value selects all items.
                if (string.Equals(MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property[Name='ReturnOnlyFirstItem']/Value").Value, "true", StringComparison.OrdinalIgnoreCase))
                {
                    //Return only first
                    rdbOnlyFirst.IsChecked = true;
                    rdbAll.IsChecked = false;
                }
                else
                {
                    rdbOnlyFirst.IsChecked = false;
                    rdbAll.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                // Parse errors are shown and the page stays with its default control state.
                MainPage.ShowMessage(ex.Message, false);
            }
        }

        private void populateContentType(object sender, getSharepointContentTypeCompletedEventArgs e)
        {
            XDocument contentTypesTable = null;
            XElement elFromWebService = null;
            string errorMessage = string.Empty;
            try
            {
                // A failure can be a transport error or a result starting with "<Error>". For the
                // second kind, the text of that element is shown. e.Error is checked first, so
                // e.Result is not read when it is set.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    errorMessage = string.Empty;
                    if (e.Error != null)
                    {
                        errorMessage = e.Error.Message;
                    }
                    else
                    {
                        elFromWebService = XElement.Parse(e.Result);
                        errorMessage = elFromWebService.Value;
                    }
                    MainPage.ShowMessage(errorMessage, false);
                }
                else
                {
                    // The combo is rebuilt from scratch on each load, with an "All" entry whose
                    // data is an empty string placed first.
                    if (cboContentType != null)
                    {
                        cboContentType.ClearItems();
                        cboContentType.AddItem("All", "");
                        // Any selection left from before is replaced by the PleaseSelect text with
                        // null data.
                        if (cboContentType.SelectedItemData != null)
                        {
                            if(cboContentType.SelectedItemData != null)
                            {
                            cboContentType.SelectedItemText = SourceCode.WebDesigner.Designer.Events.ReferenceItem.Resources.PleaseSelect;
                            cboContentType.SelectedItemData = null;
                            }
                        }
                        // Clears the flag before parsing, so the flag is already false if parsing
                        // fails.
                        _isLoading = false;
                        // Each child element of the result's root becomes one item, using its text
                        // as both label and data.
                        contentTypesTable = XDocument.Parse(e.Result);
                        bool done = false;
                        foreach (XElement temp in contentTypesTable.Root.Elements())
                        {
                            cboContentType.AddItem(temp.Value, temp.Value);
                            // If the stored content type is among the results, it becomes the
                            // selection.
                            if (string.IsNullOrEmpty(contentType) == false)
                            {
                                if (temp.Value == contentType)
                                {
                                    cboContentType.SelectedItemData = contentType;
                                    cboContentType.SelectedItemText = contentType;
                                    done = true;
                                }
                            }
                        }
                        // When the stored type was not found, the first item is selected, which is
                        // the "All" entry added above.
                        if (cboContentType.ItemCount > 0 && done == false)
                        {
                            cboContentType.SelectFirst();
                            done = true;
                        }
                        // The fields are requested only once a selection has been made.
                        if (done == true)
                        {
                            getFields();
                        }
                        // A count of one means only the "All" entry is there, so the combo, its
                        // label and its required marker are hidden. With more items they are
                        // shown.
                        if (cboContentType.ItemCount == 1)
                        {
                            requiredField.Visibility = Visibility.Collapsed;
                            cboContentType.Visibility = Visibility.Collapsed;
                            lblContentType.Visibility = Visibility.Collapsed;
                        }
                        else if (cboContentType.ItemCount > 1)
                        {
                            requiredField.Visibility = Visibility.Visible;
                            cboContentType.Visibility = Visibility.Visible;
                            lblContentType.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Releases the local references to the parsed result.
                if (contentTypesTable != null)
                {
                    contentTypesTable = null;
                }
                if (elFromWebService != null)
                {
                    elFromWebService = null;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Stops the animation only when no service load is in progress. Otherwise
            // generateControls stops it.
            if (_isLoading == false)
                Loader.StopAnimation();
        }

        private void cboContentType_Selected(object sender, EventArgs e)
        {
            // Each new selection rebuilds the metadata list for that content type.
            ContentTypeSelectionChanged = true;
            getFields();
        }

        private void getFields()
        {
            EndpointAddress endPointUri = null;
            BasicHttpBinding binding = null;
            XDocument docInputData = null;
            try
            {
                // Blocks input and starts the loader. generateControls removes both in its finally
                // block, whatever the outcome.
                disablePanel.Visibility = Visibility.Visible;
                Loader.StartAnimation();
                // Clears the previous fields before the request so that old controls do not stay
                // visible.
                ObjectListBoxMetaData.Dispose();
                ObjectListBoxMetaData.ClearItems();
                endPointUri = new EndpointAddress(_page1.SharePointBrowser.WebServiceAddressUrl);
                // Same scheme-based security choice as OnActivated.
                binding = GetWebServiceBinding(endPointUri.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(binding, endPointUri);
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    docInputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    // Same lazy SmartObjectServer lookup as in OnActivated; it runs only while the
                    // cached string is empty.
                    smoConnectionString = docInputData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }
                proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                proxy.getFieldsForReferenceEventCompleted += new EventHandler<getFieldsForReferenceEventCompletedEventArgs>(generateControls);
                // Sends the selected item's data. For "All" that is an empty string. A null
                // selection makes ToString throw, and the error is shown below.
                proxy.getFieldsForReferenceEventAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.Library, cboContentType.SelectedItemData.ToString());
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, true);
            }
            finally
            {
                if (endPointUri != null)
                {
                    endPointUri = null;
                }
                if (binding != null)
                {
                    binding = null;
                }
                if (docInputData != null)
                {
                    docInputData = null;
                }
            }
        }

        private void generateControls(object sender, getFieldsForReferenceEventCompletedEventArgs e)
        {
            // Cleared first so that the Loaded handler stops the animation even when the call
            // failed.
            _isLoading = false;
            XElement elFromWebService = null;
            try
            {
                // Same error handling as populateContentType: a transport error, or the text of an
                // "<Error>" element.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorMessage = string.Empty;
                    if (e.Error != null)
                    {
                        errorMessage = e.Error.Message;
                    }
                    else
                    {
                        elFromWebService = XElement.Parse(e.Result);
                        errorMessage = elFromWebService.Value;
                    }
                    MainPage.ShowMessage(errorMessage, false);
                }
                else
                {
                    // Kept so that SaveTempFieldValues can read and update these field elements
                    // later.
                    docSPFieldsXML = XDocument.Parse(e.Result);
                    //Display the fields
                    foreach (XElement item in docSPFieldsXML.Root.Elements())
                    {
                        // One list entry is added per child element of the result.
                        ObjectListBoxMetaData.AddItem(item, false, false, false, true);
                    }
                    ObjectListBoxMetaData.UpdateTextboxesLayout();
                    // Passes the drag panel to the rebuilt list again.
                    ObjectListBoxMetaData.SetDragPanel(_dragPanel);

                    //Restore fields
                    if (savedXMLTempFieldValues != null)
                    {
                        // The Back snapshot takes priority, so values edited before pressing Back
                        // come back instead of the saved filters.
                        ObjectListBoxMetaData.PopulateControls(savedXMLTempFieldValues, false, true);
                    }
                    else
                    {
                        // Saved filters are restored only when SPMetadataFilters has at least one
                        // Property child. TryFinish empties it before rebuilding.
                        if ((from tmp in propertyList
                             where tmp.Element("Name").Value == "SPMetadataFilters"
                             select tmp).Single().Element("Property") != null)
                        {
                            ObjectListBoxMetaData.PopulateSPMetadataFilters((from tmp in propertyList
                                                                         where tmp.Element("Name").Value == "SPMetadataFilters"
                                                                         select tmp).Single());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Always removes the input block and stops the loader, on success or failure.
                disablePanel.Visibility = Visibility.Collapsed;
                if (Loader != null)
                    Loader.StopAnimation();
                if (elFromWebService != null)
                {
                    elFromWebService = null;
                }
            }
        }

        /// <summary>
        /// This functions stores the selected meta data fields so when a user selects back and then next the selected data fields are still ticked
        /// </summary>
        /// <returns></returns>
        private XElement SaveTempFieldValues(bool RemoveFormatNode)
        {
            XElement fieldsElement = null;
            try
            {
                // Nothing can be saved until a field list has been loaded.
                if (docSPFieldsXML == null)
                {
                    return null;
                }
                fieldsElement = new XElement("Fields");
                bool anyChecked = false;
                // Each value is written into the element inside docSPFieldsXML. Because that
                // element already has a parent, Add puts a copy into Fields.
                foreach (XElement item in docSPFieldsXML.Root.Elements())
                {
                    // FirstOrDefault returns null when the attribute is missing, so .Value throws
                    // and the method returns null through the catch block.
                    string dataType = item.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
                    string internalName = item.Attributes().FirstOrDefault(a => a.Name.LocalName == "internalName").Value.ToString();
                    // A field counts as selected only when its list entry has a non-empty value.
                    string fieldValue = ObjectListBoxMetaData.FindValueByName(internalName).Value;
                    if (!string.IsNullOrEmpty(fieldValue))
                    {
                        string dateValue = string.Empty;
                        // For a datetime field with Format "dateonly" (any case) whose value is
                        // not a simple expression, the value is parsed and replaced by its long
                        // date text, dropping the time.
                        if (dataType == "datetime" && item.Element("Format") != null)
                        {
                            //Remove date time formatting ('Dateonly') as this was allowing it to return time in SharePoint
                            if (item.Element("Format").Value.ToLower() == "dateonly")
                            {
                                if (!fieldValue.Contains("<Expression Simple=\"True\""))
                                {
                                    dateValue = DateTime.Parse(fieldValue).ToLongDateString();
                                }
                            }
                            // When RemoveFormatNode is true, the Format node is removed from the
                            // element in docSPFieldsXML itself. BeforeBack passes false.
                            if (RemoveFormatNode)
                            {
                                item.Element("Format").Remove();
                            }
                        }
                        if (dateValue != string.Empty)
                        {
                            item.Element("Value").Value = dateValue;
                        }
                        else
                        {
                            item.Element("Value").Value = fieldValue;
                        }
                        fieldsElement.Add(item);
                        anyChecked = true;
                    }
                }
                // Returns null when no field has a value, so generateControls falls back to the
                // saved filters.
                if (anyChecked)
                {
                    return fieldsElement;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
                return null;
            }
            finally
            {
                // Clears only the local variable; the caller still gets the element.
                if (fieldsElement != null)
                {
                    fieldsElement = null;
                }
            }
        }

        /// <summary>
        /// Set by Dispose and exposed through IsDisposed.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Public so it can be read directly. Assigned by SetPages and disposed together with this
        /// page.
        /// </summary>
        public Page1 _page1;
        /// <summary>
        /// Drag panel from SetDragPanel, kept for rebuilding the list.
        /// </summary>
        private Panel _dragPanel;
        /// <summary>
        /// Activity given to Initialize. ApplyToActivity reads its XML and lines.
        /// </summary>
        private Activity _activity;
        /// <summary>
        /// Parsed event XML that propertyList and _elRoot point into.
        /// </summary>
        private XDocument docWizardEventXML;
        /// <summary>
        /// True between the start of a content type load and the first service callback.
        /// </summary>
        private bool _isLoading;

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        public void Dispose()
        {
            _isDisposed = true;
            if (cboContentType != null)
            {
                // The combo is disposed and the field set to null.
                cboContentType.Dispose();
                cboContentType = null;
            }
            if (ObjectListBoxMetaData != null)
            {
                // Releases and empties the metadata list.
                ObjectListBoxMetaData.Dispose();
                ObjectListBoxMetaData.ClearItems();
            }
            if (docEventMetaDataFields != null)
            {
                docEventMetaDataFields = null;
            }
            if (docWizardEventXML != null)
            {
                docWizardEventXML = null;
            }
            if (Loader != null)
            {
                Loader = null;
            }
            if (_activity != null)
            {
                _activity = null;
            }
            if (_page1 != null)
            {
                // Disposing this page also disposes Page1 and drops the reference to it.
                _page1.Dispose();
                _page1 = null;
            }
        }

        
        #endregion

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            // Drag-over is delegated to the metadata list, whose return value decides the drop
            // target.
            return ObjectListBoxMetaData.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        #endregion

        private void txtContentField_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the content field moves to the next page.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        private void ObjectListBoxMetaData_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves on only when no multiline box in the list has focus, so new lines can
            // still be typed there.
            if (e.Key == System.Windows.Input.Key.Enter && !ObjectListBoxMetaData.MultilineFocussed)
            {
                _wizardContainer.InvokeNext();
            }
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The same Enter rule applies to keys that reach the page itself.
            if (e.Key == System.Windows.Input.Key.Enter && !ObjectListBoxMetaData.MultilineFocussed)
            {
                _wizardContainer.InvokeNext();
            }
        }
    }
}
