/*
 * Drives the second step of a wizard that sets up a list-item reference event: the user names the
 * process field that will hold the reference, picks a content type and chooses metadata filters.
 * Initialize parses the activity's event XML into docWizardEventXML and propertyList, and SetPages
 * supplies the first page, whose list browser provides the site, list, folder and service address.
 * When the list has changed, OnActivated asks the web service for content types;
 * populateContentType fills the combo box and calls getFields, whose callback generateControls
 * builds one filter row per returned field and refills the rows from values saved on Back or from
 * the stored filters. TryFinish validates the page and rebuilds the filter element held in _elRoot
 * from the checked rows, and ApplyToActivity then writes the field name, content type, list
 * settings and that element into the activity's event XML and renames the field in downstream
 * events that read it.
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
using System.Diagnostics;
using System.Text;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System.ServiceModel;
using SourceCode.WebDesigner.Designer.Events.ReferenceItem.SilverlightServiceReference;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;

namespace SourceCode.WebDesigner.Designer.Events.ReferenceItem.AddListItemReference
{
    public partial class Page2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Host wizard given by SetWizardContainer; used to refresh the buttons on activation and
        /// to move to the next step when Enter is pressed.
        /// </summary>
        private WizardContainer _wizardContainer;
        public bool IsBack = false;
        /// <summary>
        /// Event XML parsed once in Initialize; getFields and TryFinish read and edit its property
        /// elements through propertyList.
        /// </summary>
        XDocument docWizardEventXML;
        /// <summary>
        /// Deferred query over the EventItemProperties children of docWizardEventXML, so every
        /// Single call on it searches the children as they are at that moment; getFields rebuilds
        /// it before reading the stored filters.
        /// </summary>
        IEnumerable<XElement> propertyList;
        /// <summary>
        /// Snapshot of the filled-in field rows taken by BeforeBack; when not null,
        /// generateControls refills the rows from it instead of from the filters stored in the
        /// event XML.
        /// </summary>
        XElement savedXMLTempFieldValues;
        /// <summary>
        /// Holds two different things over the page's life: getFields stores the first Property
        /// child of the SPMetadataFilters element (null when there is none), while TryFinish
        /// replaces it with the SPMetadataFilters element itself, emptied and refilled.
        /// ApplyToActivity swaps in the second form, so TryFinish has to run before it.
        /// </summary>
        XElement _elRoot;
        /// <summary>
        /// Line collections already visited by renameContentFieldInProcess, so a collection reached
        /// twice through the process graph is walked only once and a loop in the graph cannot make
        /// the walk recurse forever.
        /// </summary>
        List<EventedList<Line>> _dropCheckedLines;
        /// <summary>
        /// Set when the user picks a content type in the combo box.
        /// </summary>
        public bool ContentTypeSelectionChanged;

        Panel _dragPanel;
        /// <summary>
        /// First wizard page, assigned in SetPages; its list browser supplies the site URL, list,
        /// folder and service address, and its flags tell this page whether the list changed and
        /// whether the user went back.
        /// </summary>
        public Page1 _page1;
        /// <summary>
        /// Activity passed to Initialize; its event XML is the starting point in ApplyToActivity
        /// and its outgoing lines are the root of the rename walk.
        /// </summary>
        Activity _activity;
        /// <summary>
        /// True while a content-type request started by OnActivated is pending; both service
        /// callbacks reset it, and UserControl_Loaded stops the loader only while it is false.
        /// </summary>
        bool _isLoading = false;

        public Page2()
        {
            InitializeComponent();
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public int HelpId
        {
            get { return -1; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool IsMinMaxButtonEnabled { get { return false; } set { value = false; } }

        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public bool Completed { get; set; }
        /// <summary>
        /// Reports the Completed flag, which OnActivated sets to true and BeforeBack sets back to
        /// false.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return this.Completed;
        }

        /// <summary>
        /// Copies the captured activity's event XML onto the target, then edits a parsed copy and
        /// writes it back only at the end, so a failure partway leaves the target with the captured
        /// XML. Each Single lookup throws when the named property is missing or repeated; the catch
        /// shows the message unless the window has closed.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            activity.WizardEventXml = _activity.WizardEventXml;

            XDocument docEvent = null;
            XElement sharepointUrlField = null;
            XElement sharepointListField = null;
            XElement sharepointFolderField = null;
            XElement contentTypeValue = null;
            XElement contentFieldValue = null;
            XElement returnOnlyFirstFieldValue = null;
            XDocument docEventShort = null;
            XElement RequiredInternalEvent = null;
            XElement mainFilterElement = null;
            XElement singleRequestNode = null;
            XDocument docXMLTrimmedDeli = null;

            try
            {

                docEvent = XDocument.Parse(activity.WizardEventXml);
                // Same deferred query as propertyList but over this parsed copy, so the lookups
                // below edit the copy rather than docWizardEventXML.
                IEnumerable<XElement> propertyList = docEvent.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);

                sharepointUrlField = propertyList.Single(tmp => tmp.Element("Name").Value == "SiteUrl").Element("Value");
                returnOnlyFirstFieldValue = propertyList.Single(tmp => tmp.Element("Name").Value == "ReturnOnlyFirstItem").Element("Value");
                sharepointListField = propertyList.Single(tmp => tmp.Element("Name").Value == "SharePointList").Element("Value");
                sharepointFolderField = propertyList.Single(tmp => tmp.Element("Name").Value == "SharePointFolder").Element("Value");

                // The content type lives in the page-details section, not among the item
                // properties.
                contentTypeValue = MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventPageDetails/ContentType");

                // Destination keeps the target process field name in a FieldName child rather than
                // in Value.
                contentFieldValue = propertyList.Single(tmp => tmp.Element("Name").Value == "Destination").Element("FieldName");
                // Only the first EventFields/Field/Name is taken; it receives the same prefixed
                // field name as Destination.
                RequiredInternalEvent = MainApplication.SelectSingleNode(docEvent.Root, "/Event/EventFields/Field/Name");

                // The All entry carries an empty string as its data, so choosing All stores an
                // empty content type; a null selection throws here and is reported by the catch.
                contentTypeValue.Value = cboContentType.SelectedItemData.ToString();

                // Site URL and list come from Page1's browser as XML text, the folder as a plain
                // string.
                sharepointUrlField.Value = _page1.SharePointBrowser.SharePointUrlXML.ToString();
                sharepointListField.Value = _page1.SharePointBrowser.ListXML.ToString();
                sharepointFolderField.Value = _page1.SharePointBrowser.Folder;

                // The process field name is the expression box text with WD_ put in front, e.g.
                // typed text Orders becomes WD_Orders.
                string newContent = ("WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value);
                contentFieldValue.Value = newContent;

                // contentFieldName holds the prefixed name loaded in Initialize, so the rename
                // walk runs only when the name was changed on this page: stored WD_Orders and
                // typed Orders2 give WD_Orders2, which differs and starts the walk from this
                // activity's lines.
                if (newContent != string.Empty && newContent != this.contentFieldName)
                {
                    // Each walk needs a fresh visited list; collections left from an earlier walk
                    // would otherwise be skipped.
                    this._dropCheckedLines = new List<EventedList<Line>>();
                    renameContentFieldInProcess(this._activity.Lines, ("WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value), this._activity.Name);
                }

                RequiredInternalEvent.Value = newContent;

                // return only first check
                if (rdbOnlyFirst.IsChecked.Value)
                {
                    // IsChecked is a nullable bool; reading Value throws when it is null, and that
                    // case ends in the catch.
                    returnOnlyFirstFieldValue.Value = "true";
                }
                else
                {
                    returnOnlyFirstFieldValue.Value = "false";
                }

                // The whole SPMetadataFilters property element is swapped for the one TryFinish
                // rebuilt, so filters the user did not check are dropped from the saved XML.
                mainFilterElement = propertyList.Single(tmp => tmp.Element("Name").Value == "SPMetadataFilters");
                mainFilterElement.ReplaceWith(_elRoot);

                // Only this assignment makes the edits visible on the activity; every step before
                // it works on the parsed document.
                activity.WizardEventXml = docEvent.ToString();


            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (contentFieldValue != null)
                    RequiredInternalEvent = null;

                if (RequiredInternalEvent != null)
                    RequiredInternalEvent = null;

                if (docEvent != null)
                    docEvent = null;

                if (sharepointUrlField != null)
                    sharepointUrlField = null;

                if (sharepointListField != null)
                    sharepointListField = null;

                if (sharepointListField != null)
                    sharepointFolderField = null;

                if (contentTypeValue != null)
                    contentTypeValue = null;

                if (docEventShort != null)
                    docEventShort = null;

                if (mainFilterElement != null)
                    mainFilterElement = null;

                if (singleRequestNode != null)
                    singleRequestNode = null;

                if (docXMLTrimmedDeli != null)
                    docXMLTrimmedDeli = null;

                // The rename walk's visited list is dropped here, after the whole walk.
                if (this._dropCheckedLines != null)
                    this._dropCheckedLines = null;

            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Marks the page complete and refreshes the wizard buttons first, so the buttons are right
        /// even if a later step throws. A content-type reload starts only when Page1 reports a
        /// changed list; otherwise the disabling overlay is hidden because the rows from the last
        /// visit are still in place. The second half chooses the text shown in the field-name box.
        /// </summary>
        public void OnActivated()
        {
            EndpointAddress endpoint = null;

            try
            {
                this.Completed = true;
                _wizardContainer.CheckButtons();

                if (_page1.ListSelectionChanged)
                {
                    _isLoading = true;
                    // The loader keeps spinning through populateContentType and getFields; only
                    // generateControls stops it once the fields reply arrives.
                    Loader.StartAnimation();

                    // With no list or no site chosen no request is made, and the loader and
                    // overlay are left as they are.
                    if (_page1.SharePointBrowser.List != string.Empty && _page1.SharePointBrowser.SharePointUrl != string.Empty)
                    {
                        endpoint = new EndpointAddress(_page1.SharePointBrowser.WebServiceAddressUrl);
                        // An https address gets transport security and any other gets none; the
                        // address is lowercased first, so an upper-case HTTPS scheme also matches.
                        BasicHttpBinding webServiceBinding = GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

                        SourceCode.WebDesigner.DesignerPlugin.General.Service.SilverlightServiceSoapClient c = new SourceCode.WebDesigner.DesignerPlugin.General.Service.SilverlightServiceSoapClient(webServiceBinding, endpoint);

                        // The SmartObjectServer value is read from the host's input data only on
                        // first need and cached in smoConnectionString; Single throws when the
                        // input has no such property or more than one, and the catch reports it.
                        if (string.IsNullOrEmpty(smoConnectionString))
                        {
                            XDocument xdoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                            smoConnectionString = xdoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                        }
                        // Each request carries that value in a custom header added as an endpoint
                        // behavior.
                        c.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

                        // The handler is attached before the asynchronous call starts, so
                        // populateContentType runs when the reply arrives.
                        c.getSharepointContentTypeCompleted +=
                            new EventHandler<getSharepointContentTypeCompletedEventArgs>(populateContentType);
                        c.getSharepointContentTypeAsync(
                            _page1.SharePointBrowser.SharePointUrl,
                            _page1.SharePointBrowser.List);
                    }
                }
                else
                {
                    disablePanel.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Applies when there is no saved list yet and a different list is chosen. The
                // default name is the ListItem resource with the list name in place of {0}; when
                // the prefixed default already names a process field, or the list equals Page1's
                // current list, IncrementName derives a new name from that default and the current
                // list's default. Text typed before Back is restored when the list did not change
                // since then.
                if (_page1.SharePointBrowser.List != _page1.SharePointBrowser.SavedList && String.IsNullOrEmpty(_page1.SharePointBrowser.SavedList))
                {

                    if (SourceCode.WebDesigner.DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists("WD_" + ReferenceItem.Resources.ListItem.Replace("{0}", _page1.SharePointBrowser.List), this.activityId) || _page1.currentListName == _page1.SharePointBrowser.List)
                    {
                        string incrementName = SourceCode.WebDesigner.DesignerPlugin.General.Helpers.Functions.IncrementName("WD_" + ReferenceItem.Resources.ListItem.Replace("{0}", _page1.SharePointBrowser.List), ("WD_" + ReferenceItem.Resources.ListItem.Replace("{0}", _page1.currentListName)), this.activityId);
                        txtContentField.SetValue(incrementName);
                    }
                    else if (!_page1.ListSelectionChanged && valueBeforBack != "")
                        txtContentField.SetValue(this.valueBeforBack);
                    else
                        txtContentField.SetValue(ReferenceItem.Resources.ListItem.Replace("{0}", _page1.SharePointBrowser.List));
                }
                else if (!_page1.ListSelectionChanged && valueBeforBack != "")
                    txtContentField.SetValue(this.valueBeforBack);
                else
                {
                    // Otherwise the stored prefixed name is shown without its three-character
                    // prefix, e.g. WD_Orders shows as Orders; a name of three characters or fewer
                    // has nothing after the prefix, so the box is left untouched.
                    if (this.contentFieldName.Length <= 3)
                        return;

                    txtContentField.SetValue(this.contentFieldName.Substring(3));
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                endpoint = null;

            }
        }
        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get
            {
                return ReferenceItem.Resources.WizardStepHeading;
            }
        }

        public string PageHeading
        {
            get { return ""; }
        }

        public double RequiredHeight
        {
            get
            {
                return this.Height - 3;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return this.Width + 7;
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
            get { return false; }
        }

        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// Walks the process graph depth-first from the given lines and points every downstream
        /// get, delete or copy list-item event that reads this activity's reference at the new
        /// field name. A target matches when its event name is one of the three names, compared
        /// without regard to case, and its RequiredInternalEventDataValue equals the start activity
        /// name with braces removed, e.g. {A1} compares as A1.
        /// </summary>
        private void renameContentFieldInProcess(EventedList<Line> Lines, string ContentField, string startActivity)
        {

            // Needs _dropCheckedLines created by the caller; a collection already in it ends this
            // branch of the walk.
            if (_dropCheckedLines.Contains(Lines))
                return;
            _dropCheckedLines.Add(Lines);

            XElement ele = null;
            XElement ele2 = null;
            XElement ele3 = null;
            XDocument docTemp = null;

            try
            {
                foreach (Line line in Lines)
                {
                    if ((string.Compare(line.To.WizardEventName, "GetSharePointListItemReference", StringComparison.OrdinalIgnoreCase) == 0)
                        || (string.Compare(line.To.WizardEventName, "DeleteListItem", StringComparison.OrdinalIgnoreCase) == 0)
                        || (string.Compare(line.To.WizardEventName, "CopyListItem", StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        docTemp = XDocument.Parse(line.To.WizardEventXml);

                        ele = MainApplication.SelectSingleNode(docTemp.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");

                        if (ele.Value == startActivity.Replace("{", "").Replace("}", ""))
                        {
                            // Both the Destination field name and the nested ProcessField name are
                            // changed; if either node is missing, the dereference throws and the
                            // exception leaves the walk and reaches the catch in ApplyToActivity.
                            ele2 = MainApplication.SelectSingleNode(docTemp.Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName");
                            ele3 = MainApplication.SelectSingleNode(docTemp.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");

                            ele2.Value = ContentField;
                            ele3.Value = ContentField;

                            // The edited XML is stored back on the target activity; without this
                            // the parsed copy would be discarded.
                            line.To.WizardEventXml = docTemp.ToString();
                        }
                    }

                    // The recursion runs for every line, so events further down the graph are
                    // reached through targets that did not match.
                    this.renameContentFieldInProcess(line.To.Lines, ContentField, startActivity);
                }
            }
            finally
            {
                if (ele != null)
                    ele = null;

                if (ele2 != null)
                    ele2 = null;

                if (ele3 != null)
                    ele3 = null;

                if (docTemp != null)
                    docTemp = null;

            }

        }

        /// <summary>
        /// Text typed in the field-name box before Back, kept so OnActivated can restore it when
        /// the list is unchanged on return.
        /// </summary>
        string valueBeforBack = string.Empty;
        /// <summary>
        /// Leaves the page incomplete and records the typed name and the current field values, so a
        /// later reload can refill the rows. Clearing ListSelectionChanged on Page1 makes
        /// OnActivated skip the reload unless Page1 sets it again; the overlay shown here is hidden
        /// by OnActivated or by generateControls.
        /// </summary>
        public bool BeforeBack()
        {
            this.Completed = false;
            if (!txtContentField.IsEmpty())
                valueBeforBack = MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value;

            savedXMLTempFieldValues = SaveTempFieldValues(false);
            _page1.ListSelectionChanged = false;
            _page1.isBack = true;
            disablePanel.Visibility = System.Windows.Visibility.Visible;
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
        /// Gathers validation messages into one list and shows them together, but the filter rows
        /// are rebuilt before the messages are shown, so the element in docWizardEventXML changes
        /// even when the method then returns false. With no checked rows the select-filter message
        /// is shown alone and the collected errors are not. Any exception is shown and gives false.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder ErrList = new StringBuilder();
            try
            {
                // Content Field
                if (txtContentField.IsEmpty())
                    ErrList.Append(ReferenceItem.Resources.MessageRequiredField.Replace("{0}", ReferenceItem.Resources.CreateListItemReferenceContentField) + Environment.NewLine);

                if (!txtContentField.IsEmpty())
                {
                    // The typed name clashes when its prefixed form already names a process field,
                    // or when it equals the default name for Page1's current list.
                    if (SourceCode.WebDesigner.DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists("WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value, this.activityId) || MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value == ReferenceItem.Resources.ListItem.Replace("{0}", _page1.currentListName))
                        ErrList.Append(ReferenceItem.Resources.ContentFieldExists + Environment.NewLine);
                }

                // Check for error in the metadata fields on the right hand side.
                string errMsg = ObjectListBoxMetaData.ValidateFields(false);
                if (errMsg.Length > 0)
                    ErrList.Append(errMsg.ToString() + Environment.NewLine);

                // The All entry has an empty string as data, not null, so it passes this check.
                if (cboContentType.SelectedItemData == null)
                    ErrList.Append(ReferenceItem.Resources.SelectContentTypeMessage.ToString() + Environment.NewLine);

                // GetInvalidChars returns the characters in the typed text that process names may
                // not contain; a non-empty result adds a message listing them.
                string contentType = SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.GetInvalidChars(ValidationTypes.Process, txtContentField.GetText());

                if (!string.IsNullOrEmpty(contentType))
                {
                    ErrList.Append(ReferenceItem.Resources.CreateListItemReferencePage2ContentTypeInvalidChar.Replace("{0}", contentType));
                }

                // Takes the SPMetadataFilters element of docWizardEventXML itself and removes its
                // existing Property children, so the rows checked now fully replace the stored
                // filters.
                _elRoot = propertyList.Single(tmp => tmp.Element("Name").Value == "SPMetadataFilters");
                _elRoot.Elements("Property").Remove();

                // Metadata
                int numOfCheckedItems = 0;
                // Each checked row becomes one SPMetaDataFilter Property with five child
                // properties: Value from the row's entered value, Operator, Field from the display
                // name, InternalName, and FieldType from the row's type. Unchecked rows add
                // nothing.
                foreach (ObjectListBoxControl control in ObjectListBoxMetaData.StackObjectControls().Children)
                {
                    if (control.IsChecked())
                    {
                        numOfCheckedItems++;
                        XElement pr = new XElement("Property");
                        XElement name = new XElement("Name");
                        XElement assembly = new XElement("Assembly");
                        XElement obj = new XElement("Object");
                        XElement nw = new XElement("New");
                        XElement method = new XElement("Method");
                        XElement type = new XElement("Type");
                        XElement value = new XElement("Value");

                        name.Value = "SPMetaDataFilter";
                        assembly.Value = "SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
                        obj.Value = "SourceCode.Workflow.Design.SharePoint.Search.SPMetaDataFilter";
                        nw.Value = "EventItemObject";
                        method.Value = "Set";
                        type.Value = "Set";

                        pr.Add(name);
                        pr.Add(assembly);
                        pr.Add(obj);
                        pr.Add(nw);
                        pr.Add(method);
                        pr.Add(type);

                        XElement field = new XElement("Property");
                        XElement fieldName = new XElement("Name");
                        XElement parts = new XElement("Type");
                        XElement partsValue = new XElement("Parts");
                        XElement required = new XElement("Required");
                        XElement exposed = new XElement("Exposed");
                        XElement fieldValue = new XElement("Value");

                        field.Add(fieldName);
                        field.Add(parts);
                        field.Add(partsValue);
                        field.Add(required);
                        field.Add(exposed);
                        field.Add(fieldValue);

                        fieldName.Value = "Value";
                        parts.Value = "SourceCode.Workflow.Authoring.K2Field";
                        partsValue.Value = "SourceCode.Workflow.Design.ValueTypePart";
                        required.Value = "true";
                        exposed.Value = "true";
                        // The entered value is looked up by the control's ID, while the Field and
                        // InternalName entries come from the control's own names.
                        fieldValue.Value = ObjectListBoxMetaData.FindValueByName(control.ID).Value;

                        pr.Add(field);

                        field = new XElement("Property");
                        fieldName = new XElement("Name");
                        XElement assemblyType = new XElement("Assembly");
                        XElement objType = new XElement("Object");
                        XElement objTypeType = new XElement("Type");
                        XElement objTypeValue = new XElement("Value");

                        field.Add(fieldName);
                        field.Add(assemblyType);
                        field.Add(objType);
                        field.Add(objTypeType);
                        field.Add(objTypeValue);

                        fieldName.Value = "Operator";
                        assemblyType.Value = "SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
                        objType.Value = "SourceCode.Workflow.Design.SharePoint.Search.Operators";
                        objTypeType.Value = "Enumerator";
                        // Every filter is written with Equals; no other operator is produced here.
                        objTypeValue.Value = "Equals";

                        pr.Add(field);

                        field = new XElement("Property");
                        fieldName = new XElement("Name");
                        parts = new XElement("Type");
                        partsValue = new XElement("Parts");
                        required = new XElement("Required");
                        exposed = new XElement("Exposed");
                        fieldValue = new XElement("Value");

                        field.Add(fieldName);
                        field.Add(parts);
                        field.Add(partsValue);
                        field.Add(required);
                        field.Add(exposed);
                        field.Add(fieldValue);

                        fieldName.Value = "Field";
                        parts.Value = "SourceCode.Workflow.Authoring.K2Field";
                        partsValue.Value = "SourceCode.Workflow.Design.ValueTypePart";
                        required.Value = "true";
                        exposed.Value = "true";
                        fieldValue.Value = control.DisplayName;

                        pr.Add(field);

                        field = new XElement("Property");
                        fieldName = new XElement("Name");
                        parts = new XElement("Type");
                        partsValue = new XElement("Parts");
                        required = new XElement("Required");
                        exposed = new XElement("Exposed");
                        fieldValue = new XElement("Value");

                        field.Add(fieldName);
                        field.Add(parts);
                        field.Add(partsValue);
                        field.Add(required);
                        field.Add(exposed);
                        field.Add(fieldValue);

                        fieldName.Value = "InternalName";
                        parts.Value = "SourceCode.Workflow.Authoring.K2Field";
                        partsValue.Value = "SourceCode.Workflow.Design.ValueTypePart";
                        required.Value = "true";
                        exposed.Value = "true";
                        fieldValue.Value = control.InternalName;

                        pr.Add(field);

                        field = new XElement("Property");
                        fieldName = new XElement("Name");
                        parts = new XElement("Type");
                        fieldValue = new XElement("Value");

                        field.Add(fieldName);
                        field.Add(parts);
                        field.Add(fieldValue);

                        fieldName.Value = "FieldType";
                        parts.Value = "System.String";
                        fieldValue.Value = control.CRMType;

                        pr.Add(field);

                        _elRoot.Add(pr);
                    }
                }

                // Zero filters blocks finishing even when no other error was found, and this check
                // runs before the collected errors are shown.
                if (_elRoot.Elements("Property").Count() == 0)
                {
                    if (!windowClosed)
                        MainPage.ShowMessage(ReferenceItem.Resources.CreateListItemReferenceSelectFilter, false);
                    return false;
                }

                if (ErrList.Length > 0)
                {
                    MainPage.ShowMessage(ErrList.ToString(), false);
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
                if (ErrList != null)
                    ErrList = null;
                return false;
            }
        }

        /// <summary>
        /// The page keeps no position: the setter ignores the value and the getter returns a
        /// default point.
        /// </summary>
        public Point Location
        {
            set
            {

            }
            get
            {
                return new Point();
            }
        }

        /// <summary>
        /// Set by OnClose; while true the service callbacks and most catch blocks stay silent
        /// instead of showing messages for a window that is gone.
        /// </summary>
        bool windowClosed = false;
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
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        /// <summary>
        /// The same drag panel is handed to the metadata list here and again in generateControls
        /// after the rows are rebuilt.
        /// </summary>
        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
            ObjectListBoxMetaData.SetDragPanel(_dragPanel);
        }

        /// <summary>
        /// Initialization needs nothing asynchronous, so the host is told at once.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// The first page in the list has to be a Page1; any other type makes the cast throw.
        /// </summary>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            _page1 = (Page1)eventWizardPages[0];
        }

        //all bindings added to this function
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            // Builds the binding used for every service call on this page: buffer and received
            // message limits raised to int.MaxValue (2147483647 bytes), with close, open, receive
            // and send timeouts of 59, 53, 30 and 21 minutes.
            BasicHttpBinding webServiceBinding = new BasicHttpBinding(securityMode);
            try
            {
                webServiceBinding.MaxBufferSize = int.MaxValue;
                webServiceBinding.MaxReceivedMessageSize = 2147483647L;
                webServiceBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                webServiceBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                webServiceBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                webServiceBinding.SendTimeout = new TimeSpan(0, 21, 0);
                webServiceBinding.Security.Mode = securityMode;
                return webServiceBinding;
            }
            finally
            {
                if (webServiceBinding != null)
                    webServiceBinding = null;
            }
        }

        string _entityName = string.Empty;
        /// <summary>
        /// Value of the SmartObjectServer input property, read on first need by OnActivated or
        /// getFields and reused for later requests.
        /// </summary>
        string smoConnectionString = string.Empty;
        /// <summary>
        /// Content type stored in the event XML at Initialize; populateContentType selects it again
        /// when the service still returns it.
        /// </summary>
        string contentType = string.Empty;
        /// <summary>
        /// Prefixed field name stored in Destination when the page was initialized; ApplyToActivity
        /// compares the new name with it to decide on the rename walk.
        /// </summary>
        string contentFieldName = string.Empty;
        string returnFirstFieldName = string.Empty;
        XDocument docEventMetaDataFields;
        /// <summary>
        /// Last field list returned by the service; SaveTempFieldValues walks it to snapshot the
        /// entered values.
        /// </summary>
        XDocument docSPFieldsXML;
        /// <summary>
        /// Activity name, used when checking whether a field name already exists in the process.
        /// </summary>
        string activityId = string.Empty;
        string wizardEventName = string.Empty;
        string oldListValue = string.Empty;

        /// <summary>
        /// Has to run before the page is shown: it loads the saved content type, return-first flag,
        /// field name and list from the event XML and sets up labels and the expression box. A
        /// ReturnOnlyFirstItem value of exactly true selects the only-first option; any other text
        /// selects return-all. A missing or repeated property makes Single throw, and the message
        /// is shown.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            try
            {
                this._activity = activity;
                wizardEventName = activity.WizardEventName;
                activityId = activity.Name;
                lblContentField.Text = ReferenceItem.Resources.CreateListItemReferenceContentField;
                frameControl.Text = ReferenceItem.Resources.CreateListItemReferencePage2Heading;
                lblContentField.Text = ReferenceItem.Resources.CreateListItemReferenceContentField;
                lblContentType.Text = ReferenceItem.Resources.ContentType;

                rdbAll.Content = ReferenceItem.Resources.ReturnAll;
                rdbOnlyFirst.Content = ReferenceItem.Resources.ReturnOnlyFirst;
                ObjectListBoxMetaData.ActionHeader = ReferenceItem.Resources.Filter;

                // Expression
                txtContentField.EnableSimpleExpressions();
                txtContentField.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                txtContentField.Width = 325;
                txtContentField.Height = 24;

                docWizardEventXML = XDocument.Parse(activity.WizardEventXml);
                propertyList = docWizardEventXML.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);

                XElement ele2 = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventPageDetails/ContentType");
                contentType = ele2.Value;

                returnFirstFieldName = propertyList.Single(tmp => tmp.Element("Name").Value == "ReturnOnlyFirstItem").Element("Value").Value;

                if (returnFirstFieldName == "true")
                {
                    rdbOnlyFirst.IsChecked = true;
                    rdbAll.IsChecked = false;
                }
                else
                {
                    rdbOnlyFirst.IsChecked = false;
                    rdbAll.IsChecked = true;
                }

                contentFieldName = propertyList.Single(tmp => tmp.Element("Name").Value == "Destination").Element("FieldName").Value;
                oldListValue = propertyList.Single(tmp => tmp.Element("Name").Value == "SharePointList").Element("Value").Value;
            }
            catch (Exception ex)
            {

                MainPage.ShowMessage(ex.Message, false);
            }
        }
        /// <summary>
        /// Handles the content-type reply. A transport error, or a reply starting with
        /// &lt;Error&gt;, is shown as a message, the latter after parsing it and taking its inner
        /// text. Otherwise the combo box is emptied and refilled: an All entry with empty data is
        /// added and selected first, then one entry per child of the reply's root, and the stored
        /// content type is selected when an entry matches it.
        /// </summary>
        void populateContentType(object sender, getSharepointContentTypeCompletedEventArgs e)
        {

            XDocument docFields = null;
            XElement root2 = null;

            try
            {

                // The or short-circuits, so Result is not read when the call itself failed.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string err = string.Empty;
                    if (e.Error != null)
                        err = e.Error.Message;
                    else
                    {
                        root2 = XElement.Parse(e.Result);
                        err = root2.Value;
                    }
                    MainPage.ShowMessage(err, false);
                }
                else
                {

                    if (this.cboContentType != null)
                    {

                        if (this.cboContentType != null)
                        {
                            this.cboContentType.ClearItems();

                            if (this.cboContentType.SelectedItemData != null || this.cboContentType.SelectedItemData != null)
                            {
                                this.cboContentType.SelectedItemText = ReferenceItem.Resources.PleaseSelect;
                                this.cboContentType.SelectedItemData = null;
                            }
                        }

                        // The pending flag is cleared once a good reply is in, even though
                        // getFields below starts the next request.
                        _isLoading = false;

                        string result = e.Result;

                        docFields = XDocument.Parse(e.Result);

                        cboContentType.AddItem(ReferenceItem.Resources.All, string.Empty);
                        cboContentType.SelectedItemData = string.Empty;
                        cboContentType.SelectedItemText = ReferenceItem.Resources.All;

                        bool itemFound = false;
                        foreach (XElement node in docFields.Root.Elements())
                        {
                            cboContentType.AddItem(node.Value, node.Value);

                            if (contentType != string.Empty && node.Value == contentType)
                            {
                                cboContentType.SelectedItemData = contentType;
                                cboContentType.SelectedItemText = contentType;
                                itemFound = true;
                            }
                        }

                        // When the stored type is not among the entries, the first entry is
                        // selected instead, so a type that is no longer offered falls back rather
                        // than leaving nothing selected; any selection then loads the fields.
                        if (cboContentType.ItemCount > 0 && !itemFound)
                        {
                            cboContentType.SelectFirst();
                            itemFound = true;
                        }

                        if (itemFound)
                            getFields();

                        // With only one entry, as when the reply lists no content types and just
                        // All remains, the combo box and its label are hidden and the filter list
                        // grows to fill the space (278 and 186 instead of 251 and 159).
                        if (cboContentType.ItemCount == 1)
                        {
                            requiredField.Visibility = System.Windows.Visibility.Collapsed;
                            cboContentType.Visibility = System.Windows.Visibility.Collapsed;
                            lblContentType.Visibility = System.Windows.Visibility.Collapsed;
                            ObjectListBoxMetaData.Height = 278;
                            ObjectListBoxMetaData.Scroller.Height = 186;
                        }
                        else if (cboContentType.ItemCount > 1)
                        {
                            requiredField.Visibility = System.Windows.Visibility.Visible;
                            cboContentType.Visibility = System.Windows.Visibility.Visible;
                            lblContentType.Visibility = System.Windows.Visibility.Visible;
                            ObjectListBoxMetaData.Height = 251;
                            ObjectListBoxMetaData.Scroller.Height = 159;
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
                if (docFields != null)
                    docFields = null;

                if (root2 != null)
                    root2 = null;

            }

        }

        /// <summary>
        /// The loader is stopped on load only if no request is pending; otherwise generateControls
        /// stops it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoading)
                Loader.StopAnimation();


        }

        /// <summary>
        /// Each new content-type choice reloads the field rows for that type.
        /// </summary>
        private void cboContentType_Selected(object sender, EventArgs e)
        {
            this.ContentTypeSelectionChanged = true;
            getFields();
        }

        /// <summary>
        /// Reloads the filter rows for the selected content type. It shows the overlay and loader,
        /// re-reads propertyList and the stored filters, clears the current rows and starts an
        /// asynchronous request whose reply goes to generateControls, which hides the overlay
        /// again. The request sends the site URL, the list and the selected content type data, an
        /// empty string for All.
        /// </summary>
        private void getFields()
        {
            EndpointAddress endpoint = null;
            BasicHttpBinding webServiceBinding = null;
            try
            {

                disablePanel.Visibility = System.Windows.Visibility.Visible;
                Loader.StartAnimation();
                propertyList = docWizardEventXML.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);
                // Only the first stored filter Property is kept here; generateControls later
                // passes its parent, the SPMetadataFilters element, to PopulateSPMetadataFilters.
                _elRoot = propertyList.Single(tmp => tmp.Element("Name").Value == "SPMetadataFilters").Element("Property");

                if (_elRoot != null && _elRoot.Elements().Count() > 0)
                    docEventMetaDataFields = XDocument.Parse(propertyList.Single(tmp => tmp.Element("Name").Value == "SPMetadataFilters").Element("Property").ToString());

                // Old rows are disposed and removed before the request, so a failed request leaves
                // the list empty.
                ObjectListBoxMetaData.Dispose();
                ObjectListBoxMetaData.ClearItems();

                endpoint = new EndpointAddress(_page1.SharePointBrowser.WebServiceAddressUrl);
                webServiceBinding = GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                SourceCode.WebDesigner.DesignerPlugin.General.Service.SilverlightServiceSoapClient c = new SourceCode.WebDesigner.DesignerPlugin.General.Service.SilverlightServiceSoapClient(webServiceBinding, endpoint);


                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    XDocument xdoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    // Same cached read as in OnActivated; whichever runs first fills
                    // smoConnectionString.
                    smoConnectionString = xdoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }

                c.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));




                c.getFieldsForReferenceEventCompleted +=
                    new EventHandler<getFieldsForReferenceEventCompletedEventArgs>(generateControls);
                c.getFieldsForReferenceEventAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.List, cboContentType.SelectedItemData.ToString());

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, true);
            }
            finally
            {
                if (endpoint != null)
                    endpoint = null;

                if (webServiceBinding != null)
                    webServiceBinding = null;
            }
        }

        /// <summary>
        /// Handles the fields reply. Errors are reported as in populateContentType. On success one
        /// row is added per child of the reply's root, then the rows are filled from the Back
        /// snapshot when there is one, or else from the filters stored in the event XML. The
        /// overlay and loader are cleared in finally whatever the outcome, so a failed reply does
        /// not leave the page blocked.
        /// </summary>
        private void generateControls(object sender, getFieldsForReferenceEventCompletedEventArgs e)
        {
            // Cleared first so a later Loaded event may stop the loader.
            _isLoading = false;
            XElement root2 = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string err = string.Empty;
                    if (e.Error != null)
                        err = e.Error.Message;
                    else
                    {
                        root2 = XElement.Parse(e.Result);
                        err = root2.Value;
                    }
                    MainPage.ShowMessage(err, false);
                }
                else
                {
                    // The parsed reply is kept in docSPFieldsXML, so SaveTempFieldValues can later
                    // walk the same field definitions.
                    docSPFieldsXML = XDocument.Parse(e.Result);

                    // Create the sharepoint fields dynamically on the form
                    foreach (XElement node in docSPFieldsXML.Root.Elements())
                    {
                        ObjectListBoxMetaData.AddItem(node, false, false, false, true);
                    }

                    ObjectListBoxMetaData.UpdateTextboxesLayout();
                    ObjectListBoxMetaData.SetDragPanel(this._dragPanel);

                    // since the controls are created, lets populate them with the tempdata
                    if (savedXMLTempFieldValues != null)
                    {
                        ObjectListBoxMetaData.PopulateControls(savedXMLTempFieldValues, false, true);
                    }
                    else
                    {
                        // initially populate them from the source file
                        if (_elRoot != null && _elRoot.Elements().Count() > 0)
                        {
                            ObjectListBoxMetaData.PopulateSPMetadataFilters(_elRoot.Parent);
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
                this.disablePanel.Visibility = System.Windows.Visibility.Collapsed;
                if (Loader != null)
                    Loader.StopAnimation();

                if (root2 != null)
                    root2 = null;
            }
        }

        /// <summary>
        /// Builds a Fields element from the field definitions of the last reply, each carrying the
        /// value now entered in its row, and returns null when no field list has loaded, when no
        /// row has a value, or when anything throws. The datatype and internalName attributes have
        /// to exist on every field; a missing one throws, the message is shown and null is
        /// returned.
        /// </summary>
        private XElement SaveTempFieldValues(bool RemoveFormatNode)
        {

            XElement ele = null;
            try
            {
                if (docSPFieldsXML == null)
                    return null;

                ele = new XElement("Fields");
                bool AtLeastOneSet = false;
                foreach (var node in docSPFieldsXML.Root.Elements())
                {
                    string fieldType = node.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();

                    // check if value exists

                    string internalName = node.Attributes().FirstOrDefault(a => a.Name.LocalName == "internalName").Value.ToString();
                    string value = ObjectListBoxMetaData.FindValueByName(internalName).Value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        // Handle DateOnly value
                        string dtValue = string.Empty;
                        // For a datetime field whose Format is dateonly, a plain entered value is
                        // parsed and rewritten as a long date in the current culture, while a
                        // value holding a simple expression is kept as typed. With
                        // RemoveFormatNode set, the Format child is removed from the definition
                        // itself, which also changes docSPFieldsXML.
                        if (fieldType == "datetime" && node.Element("Format") != null)
                        {
                            if (node.Element("Format").Value.ToLower() == "dateonly" && !value.Contains("<Expression Simple=\"True\""))
                            {
                                dtValue = DateTime.Parse(value).ToLongDateString();
                            }
                            if (RemoveFormatNode)
                                node.Element("Format").Remove();
                        }

                        // The Value child of the definition node is overwritten in place, so
                        // docSPFieldsXML carries the entered values afterwards.
                        if (dtValue != string.Empty)
                            node.Element("Value").Value = dtValue;
                        else
                            node.Element("Value").Value = value;

                        ele.Add(node);
                        AtLeastOneSet = true;

                    }
                }
                // Returning null rather than an empty Fields element lets generateControls fall
                // back to the stored filters when nothing was entered.
                if (AtLeastOneSet)
                    return ele;
                else
                    return null;

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
                return null;
            }

            finally
            {
                if (ele != null)
                    ele = null;
            }

        }

        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        /// <summary>
        /// Marks the page disposed, disposes the combo box and the metadata list and drops the
        /// parsed documents, loader and activity. It also disposes the first page, so Page1 is
        /// released along with this one.
        /// </summary>
        public void Dispose()
        {
            this._isDisposed = true;
            if (this.cboContentType != null)
            {
                this.cboContentType.Dispose();
                this.cboContentType = null;
            }

            if (ObjectListBoxMetaData != null)
            {
                ObjectListBoxMetaData.Dispose();
                ObjectListBoxMetaData.ClearItems();
            }

            if (docEventMetaDataFields != null)
                docEventMetaDataFields = null;

            if (this.docWizardEventXML != null)
                docWizardEventXML = null;

            if (this.Loader != null)
                Loader = null;

            if (this._activity != null)
                _activity = null;

            if (this._dropCheckedLines != null)
                this._dropCheckedLines = null;

            if (this._page1 != null)
            {
                this._page1.Dispose();
                this._page1 = null;
            }
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Drag-over is handed to the metadata list, which decides the drop target.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return ObjectListBoxMetaData.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void txtContentField_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the field-name box moves the wizard on, as the Next button would.
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        private void ObjectListBoxMetaData_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves to the next step only while no multiline box in the filter list has
            // focus, so Enter can still start a new line inside such a box.
            if (!ObjectListBoxMetaData.MultilineFocussed)
                if (e.Key == Key.Enter)
                {
                    _wizardContainer.InvokeNext();
                }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // The page-wide handler applies the same rule as the filter list handler.
            if (!ObjectListBoxMetaData.MultilineFocussed)
                if (e.Key == Key.Enter)
                {
                    _wizardContainer.InvokeNext();
                }
        }
    }
}
