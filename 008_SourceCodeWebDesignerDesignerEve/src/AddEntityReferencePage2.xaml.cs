/*
 * Second page of the wizard that adds a CRM entity reference. It takes the server, organization
 * and entity chosen on the first page, fetches that entity's attributes asynchronously from a CRM
 * web service, and lists them so the user can check attributes and give them values. OnActivated
 * fills in the reference name and starts the attribute load. TryFinish writes the checked
 * attributes back into the first page's "Attributes" input and validates the name. ApplyToActivity
 * then copies the inputs, adds or replaces the process reference field and stores the event XML on
 * the activity. SetPages has to run first, because nearly every member reads state through _page1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.CRM.Service;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using DragDrop = Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public partial class AddEntityReferencePage2 : BaseCrmItemPage
    {
        /// <summary>
        /// The attribute list receives this panel after each successful load, so that its items can
        /// be dragged.
        /// </summary>
        Panel _dragPanel;
        string previousSelectedEntity = string.Empty;
        private AddEntityReferencePage1 _page1;
        private List<string> _referenceFields;
        private XDocument _xDocAttributes;
        /// <summary>
        /// These three values come from the last successful attribute load, and
        /// HasPage1DetailsChanged compares against them to decide whether to query again.
        /// </summary>
        private string _previousEntityType;
        private string _previousCRMServer;
        private string _previousOrganization;
        /// <summary>
        /// When false, the next GetAttributes call queries again even if the first-page details
        /// have not changed.
        /// </summary>
        private bool _webServiceReturnedSuccessfully;
        /// <summary>
        /// IsComplete reports this flag, which OnActivated sets.
        /// </summary>
        bool _isComplete;

        public AddEntityReferencePage2()
        {
            InitializeComponent();
        }

        #region Properties

        public string EntityId { get; set; }

        public string ReferenceName { get; set; }

        /// <summary>
        /// Copies the server, organization, entity and return mode into the first page's inputs,
        /// builds the reference field, and records everything on the activity.
        /// </summary>
        public override void ApplyToActivity(Activity activity)
        {
            // Single throws unless exactly one input has the given name, and any exception raised
            // here is shown as a message instead of propagating.
            try
            {
                // Set the webservice url
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "WebServiceUrl").Element("Value").Value = _page1.CRMServer;

                // set the organization name
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "OrganizationName").Element("Value").Value = _page1.Organization;

                // Set the entity name
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "EntityName").Element("Value").Value = EntityId;

                // Set the return first item value
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "ReturnAllItems").Element("Value").Value = (!boolAddReferenceReturnAll.Value).ToString();

                // Create a reference field
                ReferenceField itemReference = new ReferenceField();
                itemReference.Name = ReferenceName;
                itemReference.Type = References.ReferenceFieldType;
                // and the settings
                StringBuilder settingsXml = new StringBuilder();
                // The settings are sibling elements with no shared root, e.g.
                // <webServiceUrl>…</webServiceUrl><organizationName>…</organizationName><entityName>…</entityName>.
                settingsXml.Append(new XElement("webServiceUrl", _page1.CRMServer).ToString());
                settingsXml.Append(new XElement("organizationName", _page1.Organization).ToString());
                settingsXml.Append(new XElement("entityName", ((Controls.EntityItemControl)_page1.stackEntity.Tag).Id));
                itemReference.Settings = settingsXml.ToString();

                // An empty old name means a new reference, so it is appended and its name and type
                // are recorded. Otherwise an existing reference is being edited.
                if (String.IsNullOrEmpty(_page1.OldReferenceName))
                {
                    MainApplicationControl.Process.ReferenceFields.Add(itemReference);
                    _page1.XDocEventData.Root.Element("EventPageDetails").Add(new XElement("ItemReferenceName", ReferenceName));
                    _page1.XDocEventData.Root.Element("EventPageDetails").Add(new XElement("ItemReferenceType", References.ReferenceFieldType));
                }
                else
                {
                    // Each reference field whose name matches the old name is replaced in place,
                    // so its position in the list is kept.
                    for(int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++)
                    { 
                        if (MainApplicationControl.Process.ReferenceFields[i].Name == _page1.OldReferenceName)
                        {
                            MainApplicationControl.Process.ReferenceFields[i] = itemReference;
                            _page1.XDocEventData.Root.Element("EventPageDetails").Element("ItemReferenceName").Value = ReferenceName;
                        }
                    }
                }
                // OnActivated reads this input back, so reopening the wizard shows the saved name
                // instead of a generated one.
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "ItemReference").Element("Value").Value = itemReference.Name;

                // The event data is serialized last, after every edit above has been made to it.
                activity.WizardEventXml = _page1.XDocEventData.ToString();
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
        }

        public override bool IsComplete(bool showMessages)
        {
            return _isComplete;
        }

        /// <summary>
        /// Prepares the page each time it is shown: it restores the return mode, works out the
        /// reference name and reloads the attributes if needed.
        /// </summary>
        public override void OnActivated()
        {
            _isComplete = true;

            // The stored value is inverted because the toggle's true side is labelled "return
            // first item".
            boolAddReferenceReturnAll.Value = !System.Convert.ToBoolean(_page1.LoadPropertyValue("ReturnAllItems"));

            // Get Entity Details
            EntityId = ((Controls.EntityItemControl)_page1.stackEntity.Tag).Id;

            string strEntityTitle = ((Controls.EntityItemControl)_page1.stackEntity.Tag).Title.Text;
            // The default name is the entity title followed by the resource postfix, separated by
            // a space.
            string defaultReferenceName = String.Format("{0} {1}", strEntityTitle, Resource.ReferenceNamePostfix);

            _referenceFields = new List<string>();
            for (int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++)
            {
                _referenceFields.Add(MainApplicationControl.Process.ReferenceFields[i].Name);
            }
            // A previously saved name is kept as is. Only an empty name gets the generated
            // default.
            ReferenceName = this._page1.InputList.Single(tmp => tmp.Element("Name").Value == "ItemReference").Element("Value").Value;
            if (string.IsNullOrEmpty(ReferenceName))
            {
                ReferenceName = defaultReferenceName;
                // if the reference field name already exists, make it
                // unique by adding a number at the end e.g. I2 or I3
                int postFix = 1;
                // If the default D is taken, the loop tries D1, then D2, and so on until it finds
                // a name not in the list (no space before the number).
                while (_referenceFields.Contains(ReferenceName))
                {
                    ReferenceName = string.Format("{0}{1}", defaultReferenceName, postFix);
                    postFix++;
                }
            }
            txtReferencedItem.SetValue(ReferenceName);

            try
            {
                GetAttributes();
            }
            catch (Exception ex)
            {
                // Errors are only reported while the wizard window is still open.
                if (!WindowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        public override string PageTitle
        {
            get
            {
                return Resource.WizardStepHeadingPage2; 
            }
        }

        public override bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the "Attributes" input from the checked list items, then checks that at least
        /// one attribute is chosen, that the name is unique and that the field values are valid.
        /// </summary>
        public override bool TryFinish()
        {
            _xDocAttributes = new XDocument();
            XElement newProperty = _page1.InputList.Single(tmp => tmp.Element("Name").Value == "Attributes");
            // remove the values from previous elements
            newProperty.Elements("Property").Remove();
            foreach (ObjectListBoxControl attributeList in (ObjectListBoxFields.StackObjectControls() as Panel).Children)
            {
                //only get the selected properties
                if (attributeList.IsChecked())
                {
                    XElement property = new XElement("Property");
                    XElement name = new XElement("Name");
                    XElement parts = new XElement("Parts");
                    XElement value = new XElement("Value");

                    property.Add(name);
                    property.Add(value);
                    property.Add(parts);
                    newProperty.Add(property);

                    name.Value = attributeList.ID;
                    // When no value is found the Value element stays empty.
                    if (ObjectListBoxFields.FindValueByName(attributeList.ID).Value != null)
                    {
                        value.Value = ObjectListBoxFields.FindValueByName(attributeList.ID).Value;
                    }
                    parts.Value = "SourceCode.Workflow.Design.ValueTypePart";
                }
            }
            // The input element is itself named "Property", so it becomes the document root looked
            // up below, and its "Property" children are the checked attributes.
            _xDocAttributes.Add(newProperty);
            if (_xDocAttributes.Element("Property").Elements("Property").Count() > 0)
            {
                // The name loaded for this page is accepted even though it is already in the list.
                // Any other existing name is rejected.
                if (txtReferencedItem.GetText() != ReferenceName && _referenceFields.Contains(txtReferencedItem.GetText()))
                {
                    if (!WindowClosed)
                    {
                        Page.MainPage.ShowMessage(Resource.UniqueReferenceName, false);
                    }
                    return false;
                }
                ReferenceName = txtReferencedItem.GetText();
                // An empty string means every field passed validation. Otherwise the text holds
                // the messages to show.
                string errors = ObjectListBoxFields.ValidateFields(true);
                if (string.IsNullOrEmpty(errors))
                {
                    return true;
                }
                else
                {
                    if (!WindowClosed)
                    {
                        Page.MainPage.ShowMessage(errors, false);
                    }
                    return false;
                }
            }
            else
            {
                if (!WindowClosed)
                {
                    Page.MainPage.ShowMessage(Resource.SearchEntity, false);
                }
                return false;
            }
        }

        public override string ContextBrowserType
        {
            get
            {
                return "Wizards";
            }
        }
        #endregion

        #region Methods

        public override void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        /// <summary>
        /// The first page is expected at index 0. The cast throws if that entry is another page
        /// type.
        /// </summary>
        public override void SetPages(List<IWizardControl> eventWizardPages)
        {
            _page1 = (AddEntityReferencePage1)eventWizardPages[0];
        }

        /// <summary>
        /// Sets up labels and defaults, then loads attributes. GetAttributes reads _page1, so
        /// SetPages must already have run.
        /// </summary>
        public override void InitializeBaseCrmItem(SourceCode.WebDesigner.Designer.ObjectModel.Process process, Activity activity)
        {
            txtReferencedItem.TypeOnly();
            lblReferenceItem.Text = Resource.ReferenceItem;
            txtHeader.Text = Resource.ReferencePageTwoSectionHeader;
            txtAddReferenceReturnAllHeader.Text = Resource.AddReferenceReturnAllHeader;
            boolAddReferenceReturnAll.ContentTrue = Resource.LabelAddReferenceReturnFirst;
            boolAddReferenceReturnAll.ContentFalse = Resource.LabelAddReferenceReturnAll;
            // True selects the "return first item" side of the toggle.
            boolAddReferenceReturnAll.Value = true;
            GetAttributes();
        }

        /// <summary>
        /// Also disposes the first page that this page holds.
        /// </summary>
        public override void Dispose()
        {
            if (_page1 != null)
            {
                _page1.Dispose();
            }
            ObjectListBoxFields.Dispose();
        }

        public override DragDrop.IDragDrop OnDragOver(Object dragData, MouseEventArgs e)
        {
            return ObjectListBoxFields.OnDragOver(dragData, e);
        }

        /// <summary>
        /// True only when all three first-page values are non-empty and at least one differs from
        /// the last successful load, or the last call failed. Example: same server and organization
        /// but the entity changes from A to B gives true.
        /// </summary>
        private bool HasPage1DetailsChanged
        {
            get
            {
                return 
                    (!string.IsNullOrEmpty(_page1.CRMServer) &&
                    !string.IsNullOrEmpty(_page1.Organization) &&
                    !string.IsNullOrEmpty(_page1.EntityType) &&
                    (
                        this._previousEntityType != _page1.EntityType ||
                        this._previousCRMServer != _page1.CRMServer ||
                        this._previousOrganization != _page1.Organization ||
                        !this._webServiceReturnedSuccessfully
                    )
                );
            }
        }

        /// <summary>
        /// Called only when a response is not an error, which marks the current details as loaded.
        /// </summary>
        private void StorePreviousValues()
        {
            this._previousEntityType = _page1.EntityType;
            this._previousCRMServer = _page1.CRMServer;
            this._previousOrganization = _page1.Organization;
            this._webServiceReturnedSuccessfully = true;
        }

        /// <summary>
        /// When a reload is needed, clears the list, shows the loader and the blocking panel, and
        /// calls the service asynchronously. generateControls handles the reply and hides the
        /// loader again.
        /// </summary>
        private void GetAttributes()
        {
            if (HasPage1DetailsChanged)
            {
                ObjectListBoxFields.ClearItems();

                ObjectListBoxFields.Tag = null;

                EndpointAddress endpointAdress = null;
                IsLoading = true;
                Loader.StartAnimation();
                disablePanel.Visibility = Visibility.Visible;

                endpointAdress = new EndpointAddress(_page1.WebServiceUrl);
                // Transport security is chosen when the lower-cased URI starts with "https", and
                // none otherwise.
                System.ServiceModel.BasicHttpSecurityMode security = endpointAdress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None;

                // A new proxy is built for each call, and the handler is attached before the call
                // is made.
                CRMWebServiceSoapClient proxyClient = new CRMWebServiceSoapClient(GetWebServiceBinding(security), endpointAdress);

                proxyClient.GetAttributesCompleted += new EventHandler<GetAttributesCompletedEventArgs>(generateControls);
                proxyClient.GetAttributesAsync(_page1.CRMServer, _page1.Organization, _page1.EntityType);
            }
        }

        /// <summary>
        /// Handles the service reply. A transport error, or a result starting with "&lt;Error&gt;",
        /// is shown as a message and forces a retry next time. Otherwise the attributes are listed,
        /// sorted by title.
        /// </summary>
        private void generateControls(object sender, GetAttributesCompletedEventArgs e)
        {
            XElement errorElement = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorText = string.Empty;
                    if (e.Error != null)
                    {
                        errorText = e.Error.Message;
                    }
                    else
                    {
                        // For a service-side error, the message is the text content of the
                        // returned <Error> element.
                        errorElement = XElement.Parse(e.Result);
                        errorText = errorElement.Value;
                    }
                    _webServiceReturnedSuccessfully = false; // reset basic details
                    Page.MainPage.ShowMessage(errorText, false);
                }
                else
                {
                    StorePreviousValues();
                    // there was a change in some of the basic details
                    XDocument xDocEntity = XDocument.Parse(e.Result);
                    int childCount = xDocEntity.Root.Elements().Count();

                    // Elements are sorted by the value of their Title child, so an element without
                    // a Title throws and the error goes to the catch block.
                    var resultOrderedByTitle = from element in xDocEntity.Root.Elements()
                                               orderby element.Element("Title").Value
                                               select element;

                    ObjectListBoxFields.ClearItems();
                    foreach (var entityAttribute in resultOrderedByTitle)
                    {
                        // The "id" attribute is matched by its local name, and its value becomes
                        // the list item's ID.
                        ObjectListBoxFields.AddItem(entityAttribute, false, false, true, ((string)(from XAttribute a in entityAttribute.Attributes() where a.Name.LocalName == "id" select a).FirstOrDefault().Value).ToString(), true);
                    }
                    ObjectListBoxFields.UpdateTextboxesLayout();
                    ObjectListBoxFields.SetDragPanel(_dragPanel);

                    // Attributes saved earlier are re-applied, so they show up checked again with
                    // their values.
                    if (_page1.InputList.Single(tmp => tmp.Element("Name").Value == "Attributes").Elements("Property").Count() > 0)
                    {
                        this.ObjectListBoxFields.PopulateControls(_page1.InputList.Single(tmp => tmp.Element("Name").Value == "Attributes"), true);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!WindowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                // The loader and blocking panel are hidden whether or not the reply succeeded.
                Loader.StopAnimation();
                disablePanel.Visibility = Visibility.Collapsed;
                IsLoading = false;
                if (errorElement != null)
                {
                    errorElement = null;
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// If no attribute load is running when the control loads, the loader is stopped here so it
        /// does not keep spinning.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //check if we need to stop the loader
            if (!IsLoading)
            {
                Loader.StopAnimation();
                disablePanel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
