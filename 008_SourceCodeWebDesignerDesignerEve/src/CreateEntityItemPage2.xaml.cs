/*
 * Second step of a CRM "create entity item" wizard. It asks a web service for the attributes of
 * the entity chosen on the first page and shows them as checkable fields. On finish it records the
 * checked attributes and registers a process reference field pointing at the created item.
 * SetPages must run before InitializeBaseCrmItem or OnActivated, because every path reads the
 * first page through _page1. Attribute loading is asynchronous: GetAttributes starts the call, and
 * generateControls fills the list and records which server, organization and entity it loaded.
 * TryFinish validates the selection and the reference name, and ApplyToActivity then writes both
 * into the first page's inputs and the activity XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows.Controls;
using System.Xml.Linq;

using SourceCode.WebDesigner.Designer.Events.CRM.Service;
using SourceCode.WebDesigner.Designer.Events.CRM.Controls;
using Sourcecode.WebDesigner.Designer.Loaders;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using static Sourcecode.WebDesigner.Designer.Page;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public partial class CreateEntityItemPage2 : BaseCrmItemPage
    {
        #region Private Variables
        /// <summary>
        /// Panel supplied by the host through SetDragPanel; it is handed to the field list each
        /// time attributes finish loading.
        /// </summary>
        private Panel _dragPanel;
        /// <summary>
        /// First wizard page, taken from index 0 in SetPages; it owns the server, organization,
        /// entity type, input list and event XML that this page reads and updates.
        /// </summary>
        private CreateEntityItemPage1 _page1;
        /// <summary>
        /// Names of every reference field in the process, captured in OnActivated; used to pick an
        /// unused suggested name and for the duplicate check in TryFinish.
        /// </summary>
        private List<string> _referenceFields;
        private XDocument _xDocAttributes;
        /// <summary>
        /// Values from the last successful attribute load; HasPage1DetailsChanged compares page 1
        /// against them to decide whether to call the service again.
        /// </summary>
        private string _previousEntityType;
        private string _previousCRMServer;
        private string _previousOrganization;
        /// <summary>
        /// Set false when the service reports an error, so the next GetAttributes retries even if
        /// page 1 is unchanged.
        /// </summary>
        private bool _webServiceReturnedSuccessfully;
        private string previousSelectedEntity = string.Empty;
        /// <summary>
        /// Set true on every activation; IsComplete returns it whatever showMessages is.
        /// </summary>
        private bool _isComplete;
        #endregion

        #region Public Properties

        public string EntityId { get; set; }

        public string ReferenceName { get; set; }

        #endregion

        #region Constructors

        public CreateEntityItemPage2()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies server, organization and entity id into page 1's inputs. It builds a reference
        /// field whose Settings are three sibling XML elements with no root, for example
        /// "&lt;webServiceUrl&gt;u&lt;/webServiceUrl&gt;&lt;organizationName&gt;o&lt;/organizationName&gt;&lt;entityName&gt;e&lt;/entityName&gt;".
        /// It then either replaces the field named OldReferenceName or appends a new one, and
        /// serializes the event data into the activity. Any failure, such as Single finding zero or
        /// several matching inputs, is shown as a message instead of being thrown.
        /// </summary>
        public override void ApplyToActivity(Activity activity)
        {
            try
            {
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "CrmServerUrl").Element("Value").Value = _page1.CRMServer;
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "OrganizationName").Element("Value").Value = _page1.Organization;
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "EntityType").Element("Value").Value = this.EntityId;

                var referenceField = new ReferenceField();
                referenceField.Name = ReferenceName;
                referenceField.Type = References.ReferenceFieldType;

                var stringBuilder = new StringBuilder();
                stringBuilder.Append(new XElement("webServiceUrl", _page1.CRMServer).ToString());
                stringBuilder.Append(new XElement("organizationName", _page1.Organization).ToString());
                // The entity id comes from the entity control stored in the Tag of page 1's entity
                // panel.
                stringBuilder.Append(new XElement("entityName", ((EntityItemControl)_page1.stackEntity.Tag).Id).ToString());
                referenceField.Settings = stringBuilder.ToString();

                // A non-empty old name means an existing event is being edited, so the field is
                // replaced in place and no new event-data elements are added.
                if (!string.IsNullOrEmpty(_page1.OldReferenceName))
                {
                    for (int index = 0; index < MainApplicationControl.Process.ReferenceFields.Count; index++)
                    {
                        if (MainApplicationControl.Process.ReferenceFields[index].Name == _page1.OldReferenceName)
                        {
                            MainApplicationControl.Process.ReferenceFields[index] = referenceField;

                            _page1.XDocEventData.Root.Element("EventPageDetails").Element("ItemReferenceName").Value = this.ReferenceName;
                        }
                    }
                }
                else
                {
                    // New reference: append the field and record its name and type under
                    // EventPageDetails so later loads can find them.
                    MainApplicationControl.Process.ReferenceFields.Add(referenceField);
                    _page1.XDocEventData.Root.Element("EventPageDetails").Add(new XElement("ItemReferenceName", this.ReferenceName));
                    _page1.XDocEventData.Root.Element("EventPageDetails").Add(new XElement("ItemReferenceType", References.ReferenceFieldType));
                }

                // The ItemReference input always ends up holding the final reference name, whether
                // new or replaced.
                _page1.InputList.Single(tmp => tmp.Element("Name").Value == "ItemReference").Element("Value").Value = referenceField.Name;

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
        /// Prepares the page each time it is shown. A name saved earlier in the ItemReference input
        /// wins; otherwise a unique name is derived from the entity title. The attributes are then
        /// loaded, and load errors are shown only while the window is open.
        /// </summary>
        public override void OnActivated()
        {
            _isComplete = true;

            this.EntityId = ((EntityItemControl)_page1.stackEntity.Tag).Id;
            string entityName = ((EntityItemControl)_page1.stackEntity.Tag).Title.Text;

            // Example: title "Account" gives "Account" plus a space and the postfix resource, e.g.
            // "Account X"; if that is taken the loop tries "Account X1", then "Account X2", and so
            // on.
            string suggestedErfName = string.Format("{0} {1}", entityName, Resource.ReferenceNamePostfix);
            _referenceFields = new List<string>();
            for (int index = 0; index < MainApplicationControl.Process.ReferenceFields.Count; index++)
            {
                _referenceFields.Add(MainApplicationControl.Process.ReferenceFields[index].Name);
            }
            this.ReferenceName = _page1.InputList.Single(tmp => tmp.Element("Name").Value == "ItemReference").Element("Value").Value;
            if (string.IsNullOrEmpty(this.ReferenceName))
            {
                this.ReferenceName = suggestedErfName;
                int count = 1;
                while (_referenceFields.Contains(this.ReferenceName))
                {
                    this.ReferenceName = suggestedErfName + count;
                    count = count += 1;
                }
            }
            this.txtReferencedItem.SetValue(this.ReferenceName);
            try
            {
                // GetAttributes only calls the service when page 1 details changed or the last
                // call failed, so returning to this page normally keeps the current field list.
                GetAttributes();
            }
            catch (Exception ex)
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        public override string PageTitle
        {
            get { return Resource.WizardStepHeadingPage2; }
        }
        public override bool RequiresContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Rebuilds the Property children of the Attributes input from the checked controls. Each
        /// child holds Name = control ID, the entered Value when there is one, and a fixed Parts
        /// type name. Finishing is then allowed only if at least one field is checked, an edited
        /// reference name is not already used, and ValidateFields reports no problem.
        /// </summary>
        public override bool TryFinish()
        {
            _xDocAttributes = new XDocument();

            XElement element = _page1.InputList.Single(tmp => tmp.Element("Name").Value == "Attributes");
            // Existing Property children are removed first so fields that have been unchecked do
            // not survive from an earlier finish.
            element.Elements("Property").Remove();

            foreach (ObjectListBoxControl control in this.ObjectListBoxFields.StackObjectControls().Children)
            {
                if (control.IsChecked())
                {
                    XElement property = new XElement("Property");

                    XElement name = new XElement("Name");
                    XElement parts = new XElement("Parts");
                    XElement value = new XElement("Value");

                    property.Add(name);
                    property.Add(value);
                    property.Add(parts);
                    element.Add(property);

                    name.Value = control.ID;

                    if (ObjectListBoxFields.FindValueByName(control.ID).Value != null)
                    {
                        value.Value = ObjectListBoxFields.FindValueByName(control.ID).Value;
                    }

                    parts.Value = "SourceCode.Workflow.Design.ValueTypePart";


                }
            }

            // The input element already has a parent, so XDocument.Add stores a copy and the input
            // list keeps the original; the lookup below expects that element to be named Property.
            _xDocAttributes.Add(element);

            if (_xDocAttributes.Element("Property").Elements("Property").Count() > 0)
            {
                // Uniqueness is only checked when the name was changed, so keeping the page's own
                // current name is not reported as a duplicate.
                if (this.txtReferencedItem.GetText() != this.ReferenceName)
                {
                    if (_referenceFields.Contains(this.txtReferencedItem.GetText()))
                    {
                        if (!WindowClosed)
                        {
                            MainPage.ShowMessage(Resource.UniqueReferenceName, false);
                        }
                        return false;
                    }
                }

                this.ReferenceName = this.txtReferencedItem.GetText();

                // ValidateFields returns an empty string when every field value is acceptable, or
                // otherwise the message to show.
                string validateMessage = ObjectListBoxFields.ValidateFields(false);
                if (string.IsNullOrEmpty(validateMessage))
                {
                    return true;
                }
                else
                {
                    if (!WindowClosed)
                    {
                        MainPage.ShowMessage(validateMessage, false);
                    }
                    return false;
                }
            }
            else
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(Resource.SearchEntity, false);
                }
                return false;
            }
        }
        public override string ContextBrowserType
        {
            get { return "Wizards"; }
        }
        public override void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }
        /// <summary>
        /// Assumes the first page in the list is a CreateEntityItemPage1; the cast throws
        /// otherwise.
        /// </summary>
        public override void SetPages(List<IWizardControl> eventWizardPages)
        {
            _page1 = (CreateEntityItemPage1)eventWizardPages[0];
        }
        /// <summary>
        /// Restricts the reference name box to typed input, sets the labels and starts loading
        /// attributes if page 1 already has complete details.
        /// </summary>
        public override void InitializeBaseCrmItem(Process process, Activity activity)
        {
            this.txtReferencedItem.TypeOnly();

            lblReferenceItem.Text = Resource.ReferenceItem;
            txtHeader.Text = Resource.ReferencePageTwoSectionHeader;

            GetAttributes();
        }

        /// <summary>
        /// Also disposes page 1, so this page owns its cleanup once SetPages has run.
        /// </summary>
        public override void Dispose()
        {
            if (_page1 != null)
            {
                _page1.Dispose();
            }
            ObjectListBoxFields.Dispose();
        }

        public override IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return ObjectListBoxFields.OnDragOver(dragData, e);
        }

        /// <summary>
        /// True only when server, organization and entity type are all non-empty and either one
        /// differs from the last successful load or that load failed. Example: same three values
        /// after a successful call gives false, so no reload happens; an empty entity type also
        /// gives false.
        /// </summary>
        private bool HasPage1DetailsChanged
        {

            get
            {
                return !string.IsNullOrEmpty(_page1.CRMServer)
                    && !string.IsNullOrEmpty(_page1.Organization)
                    && !string.IsNullOrEmpty(_page1.EntityType)
                    && (_previousEntityType != _page1.EntityType
                    || _previousCRMServer != _page1.CRMServer
                    || _previousOrganization != _page1.Organization
                    || !_webServiceReturnedSuccessfully);
            }
        }

        /// <summary>
        /// Called only from the success path of generateControls, which also sets the success flag.
        /// </summary>
        private void StorePreviousValues()
        {
            _previousEntityType = _page1.EntityType;
            _previousCRMServer = _page1.CRMServer;
            _previousOrganization = _page1.Organization;
            _webServiceReturnedSuccessfully = true;
        }

        /// <summary>
        /// Clears the list, shows the loader and the disabling panel, then calls the service
        /// asynchronously; generateControls receives the result and hides them again. Transport
        /// security is used when the URL begins with https in any letter case, because the URL is
        /// lowercased before the check; any other scheme uses no security.
        /// </summary>
        private void GetAttributes()
        {
            if (HasPage1DetailsChanged)
            {
                ObjectListBoxFields.ClearItems();
                this.ObjectListBoxFields.Tag = null;

                System.ServiceModel.EndpointAddress endpoint = null;

                this.IsLoading = true;
                this.Loader.StartAnimation();
                this.disablePanel.Visibility = System.Windows.Visibility.Visible;

                endpoint = new System.ServiceModel.EndpointAddress(_page1.WebServiceUrl);

                CRMWebServiceSoapClient client = new CRMWebServiceSoapClient(
                                                GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https")
                                                    ? BasicHttpSecurityMode.Transport
                                                    : BasicHttpSecurityMode.None), endpoint);
                client.GetAttributesCompleted += new EventHandler<GetAttributesCompletedEventArgs>(generateControls);
                client.GetAttributesAsync(_page1.CRMServer, _page1.Organization, _page1.EntityType);
            }
        }
        /// <summary>
        /// Handles the asynchronous attribute result. A transport error or a result starting with
        /// "&lt;Error&gt;" clears the success flag, shows the message and returns. Otherwise it
        /// stores the loaded values, adds the attributes sorted by their Title, and restores checks
        /// that were saved earlier in the Attributes input. The finally block hides the loader on
        /// every path, including the early return.
        /// </summary>
        private void generateControls(object sender, GetAttributesCompletedEventArgs e)
        {
            XElement error = null;
            try
            {
                // Error is tested first, and the || stops there, because reading Result of a
                // completed call that has an Error throws.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorMessage = string.Empty;
                    if (e.Error != null)
                    {
                        errorMessage = e.Error.Message;
                    }
                    else
                    {
                        error = XElement.Parse(e.Result);
                        errorMessage = error.Value;
                    }
                    _webServiceReturnedSuccessfully = false;
                    MainPage.ShowMessage(errorMessage, false);
                    return;
                }
                StorePreviousValues();

                var data = from _attribute in XDocument.Parse(e.Result).Root.Elements()
                           orderby _attribute.Element("Title").Value
                           select _attribute;

                ObjectListBoxFields.ClearItems();
                foreach (XElement attribute in data)
                {
                    ObjectListBoxFields.AddItem(attribute, false, true, true);
                }
                ObjectListBoxFields.UpdateTextboxesLayout();
                ObjectListBoxFields.SetDragPanel(this._dragPanel);

                // When editing, previously saved Property entries are applied to the freshly built
                // controls so earlier selections and values reappear.
                if (_page1.InputList.Single(tmp => tmp.Element("Name").Value == "Attributes").Elements("Property").Count() > 0)
                {
                    ObjectListBoxFields.PopulateControls(_page1.InputList.Single(tmp => tmp.Element("Name").Value == "Attributes"), true);
                }

            }
            catch (Exception ex)
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                this.Loader.StopAnimation();
                this.disablePanel.Visibility = System.Windows.Visibility.Collapsed;
                this.IsLoading = false;

                if (error != null)
                {
                    error = null;
                }
            }
        }

        /// <summary>
        /// If no service call is pending when the control loads, the loader and the disabling panel
        /// are hidden; during a pending call they stay until generateControls ends.
        /// </summary>
        void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.IsLoading)
            {
                this.Loader.StopAnimation();
                this.disablePanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion
    }
}
