/*
 * Lets the user pick which CRM item reference an update event targets and which of that entity's
 * attributes to set. InitializeBaseCrmItem reads the saved server, organization, entity type and
 * reference, then fills the reference combo box from References. It then calls
 * cboReferencedItem_Selected, which takes the connection values either from the page's input
 * properties or from a process reference field's settings. FireGetAttributesAsync asks the CRM web
 * service for the entity's attributes, and generateControls lists them and re-checks the saved
 * ones. TryFinish rebuilds the Attributes property from the checked fields, and ApplyToActivity
 * stores the event XML on the activity, while IsLoading, Loader and disablePanel keep the page
 * blocked during a request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.Loaders;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.Events.CRM.Service;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public partial class EditEntityItemPage1 : BaseCrmItemPage
    {
                        
        /// <summary>
        /// Receives a copy of the Attributes input entry in TryFinish and is used only to count the
        /// checked fields there.
        /// </summary>
        private XDocument _xDocAttributes;
        private System.Windows.Controls.Panel _dragPanel;
                
        public EditEntityItemPage1() 
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Any InputList lookup that finds no entry, or more than one, throws from Single. The
        /// catch then shows the error, and XDocEventData is not stored on the activity.
        /// </summary>
        public override void ApplyToActivity(Activity activity)
        {
            try
            {                
                InputList.Single(tmp => tmp.Element("Name").Value == "CrmServerUrl").Element("Value").Value = CRMServer;
                InputList.Single(tmp => tmp.Element("Name").Value == "OrganizationName").Element("Value").Value = Organization;
                InputList.Single(tmp => tmp.Element("Name").Value == "EntityType").Element("Value").Value = EntityType;
                InputList.Single(tmp => tmp.Element("Name").Value == "ItemReference").Element("Value").Value = ItemReference;
                
                activity.WizardEventXml = XDocEventData.ToString();
            }
            catch (Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// While an attribute request is pending, the overlay and animation stay on;
        /// generateControls turns them off when the response arrives.
        /// </summary>
        public override void OnActivated()
        {
            if (!IsLoading)
            {
                Loader.StopAnimation();
                disablePanel.Visibility = System.Windows.Visibility.Collapsed;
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
        /// Returns true only when at least one field is checked and ValidateFields returns empty
        /// text. Otherwise it shows a message, unless the window is closed, and returns false.
        /// </summary>
        public override bool TryFinish()
        {
            _xDocAttributes = new XDocument();

            var attributes = InputList.Single(tmp => tmp.Element("Name").Value == "Attributes");

            // Earlier Property children are removed so the list is rebuilt from the current check
            // state; without this, fields unchecked since a previous pass would stay saved.
            attributes.Elements("Property").Remove();
            
            foreach (var tmp in this.ObjectListBoxFields.StackObjectControls().Children)
            {
                ObjectListBoxControl tmpControl = (ObjectListBoxControl)tmp;

                if (tmpControl.IsChecked())
                {
                    // Each checked control becomes a Property whose Name is the control's ID,
                    // whose Value is the field's entered value and whose Parts is a fixed type
                    // name.
                    var property = new XElement("Property");
                    var name = new XElement("Name");
                    var parts = new XElement("Parts");
                    var value = new XElement("Value");

                    property.Add(name);
                    property.Add(value);
                    property.Add(parts);
                    attributes.Add(property);

                    name.Value = tmpControl.ID;
                    value.Value =  this.ObjectListBoxFields.FindValueByName(tmpControl.ID).Value;
                    parts.Value = "SourceCode.Workflow.Design.ValueTypePart";
                }
            }

            // The Attributes entry still has its parent in InputList, so LINQ to XML adds a copy
            // as the document root; the InputList entry itself keeps the new Property children.
            _xDocAttributes.Add(attributes);

            // Element("Property") reads the copied root by that name, so this counts the Property
            // elements just added for checked fields. With none checked, the UpdateEntity message
            // is shown.
            if (_xDocAttributes.Element("Property").Elements("Property").Count() > 0)
            {
                var result = ObjectListBoxFields.ValidateFields(true);
                
                if (string.IsNullOrEmpty(result))
                {
                    return true;
                }
                else
                {
                    if (!WindowClosed)
                    {
                        Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(result, false);
                    }

                    return false;
                }
            }
            else
            {
                if (!WindowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Resource.UpdateEntity, false);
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

        /// <summary>
        /// If no usable references are found, NoReferencesFound is shown and the wizard is
        /// cancelled, because this page has no item to update.
        /// </summary>
        public override void InitializeBaseCrmItem(Process process, Activity activity)
        {
            lblReferenceItem.Text = Resource.ReferenceItem;
            txtHeader.Text = Resource.UpdatePageOneSectionHeader;

            try
            {
                //Fetch values for input, needed to get fields for selected crm entity
                this.Organization = LoadPropertyValue("OrganizationName");
                this.EntityType = LoadPropertyValue("EntityType");
                this.CRMServer = LoadPropertyValue("CrmServerUrl");
                this.ItemReference = LoadPropertyValue("ItemReference");

                List<string> listResult = new List<string>();

                // References reads the required and excluded event names from XDocEventData. The
                // result holds CRM reference fields set by earlier required events and, when
                // IsInCrm is true, the CurrentEntity token unless it is excluded.
                References accReference = new References(this.XDocEventData);
                listResult = accReference.GetCreatedUserEventReferrences(activity, process, IsInCrm);

                if (listResult.Count > 0)
                {
                    foreach (string referencename in listResult)
                    {
                        if (referencename == References.ISCONTEXTENTITY)
                        {
                            // The current-entity entry shows localized text but carries the
                            // ISCONTEXTENTITY token as its data, which cboReferencedItem_Selected
                            // compares against.
                            this.cboReferencedItem.AddItem(Resource.CurrentEntityItem, References.ISCONTEXTENTITY);
                        }
                        else
                        {
                            this.cboReferencedItem.AddItem(referencename, referencename);
                        }
                    }

                    this.cboReferencedItem.Selected += new EventHandler(cboReferencedItem_Selected);

                    // A saved reference is re-selected; otherwise the first entry is taken. The
                    // handler is then called directly with null arguments, which it ignores, so
                    // attributes load for the initial choice.
                    if (!string.IsNullOrEmpty(ItemReference))
                    {
                        this.cboReferencedItem.SelectedItemData = ItemReference;
                        this.cboReferencedItem.Select();
                        cboReferencedItem_Selected(null, null);
                    }
                    else
                    {
                        this.cboReferencedItem.SelectFirst();
                        cboReferencedItem_Selected(null, null);
                    }
                }
                else
                {
                    if (!WindowClosed)
                    {
                        Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Resource.NoReferencesFound, false);
                    }
                    
                    this.CurrentWizardContainer.InvokeCancel();
                }
            }
            catch (Exception ex)
            {
                if (!WindowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }                
            }
        }

        public override void Dispose()
        {
            ObjectListBoxFields.Dispose();
        }

        public override Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return ObjectListBoxFields.OnDragOver(dragData, e);
        }

        /// <summary>
        /// Builds the service address from WebServiceURL in the event page details. A value not
        /// starting with "http" (checked in lower case, so "https" also passes) is treated as
        /// relative and prefixed with RootURL, e.g. "Services/Crm.asmx" becomes RootURL followed by
        /// that path. An https address gets Transport security, any other address none. The result
        /// arrives later in generateControls.
        /// </summary>
        private void FireGetAttributesAsync()
        {
            IsLoading = true;
            Loader.StartAnimation();
            disablePanel.Visibility = System.Windows.Visibility.Visible;

            string tmpUrl = string.Empty;
            string url = string.Empty;

            tmpUrl = this.XDocEventData.Element("Event").Element("EventPageDetails").Element("WebServiceURL").Value;

            if (!tmpUrl.ToLower().StartsWith("http"))
            {
                url = Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL + tmpUrl;
            }
            else
            {
                url = tmpUrl;
            }

            EndpointAddress address = null;

            IsLoading = true;
            Loader.StartAnimation();
            disablePanel.Visibility = System.Windows.Visibility.Visible;

            address = new EndpointAddress(url);

            CRMWebServiceSoapClient service = new CRMWebServiceSoapClient(GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), address);
            service.GetAttributesCompleted += new EventHandler<GetAttributesCompletedEventArgs>(generateControls);
            service.GetAttributesAsync(this.CRMServer, this.Organization, this.EntityType);
        }

        /// <summary>
        /// A failure is either a transport error in e.Error or a result string beginning with
        /// "&lt;Error&gt;", whose text content is shown. Otherwise each child of the result's root
        /// is taken as one attribute, sorted by its Title text. The finally block clears the
        /// loading state even after an exception, so the page does not stay blocked.
        /// </summary>
        private void generateControls(object sender, GetAttributesCompletedEventArgs e)
        {
            XElement xError = null;

            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>")){
                    string error = string.Empty;

                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        xError = XElement.Parse(e.Result);
                        error = xError.Value;
                    }

                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(error, false);
                }
                else
                {
                    //Put Attributes in UI                     
                    var xEditableAttributes = from _attribute in XDocument.Parse(e.Result).Root.Elements()
                                              orderby _attribute.Element("Title").Value
                                              select _attribute; 

                    // Cleared first because every reference selection starts a new request;
                    // otherwise fields from earlier entities would pile up.
                    ObjectListBoxFields.ClearItems();

                    foreach (var tmp in xEditableAttributes)
                    {
                        this.ObjectListBoxFields.AddItem(tmp, false, false, true);
                    }

                    ObjectListBoxFields.UpdateTextboxesLayout();
                    ObjectListBoxFields.SetDragPanel(_dragPanel);

                    // When the Attributes input already holds Property entries from an earlier
                    // save or TryFinish, they re-check and fill the matching fields.
                    if (InputList.Single(tmp => tmp.Element("Name").Value == "Attributes").Elements("Property").Count() > 0)
                    {
                        ObjectListBoxFields.PopulateControls(InputList.Single(tmp => tmp.Element("Name").Value == "Attributes"), true);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!WindowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }                
            }
            finally
            {
                Loader.StopAnimation();
                this.disablePanel.Visibility = System.Windows.Visibility.Collapsed;
                IsLoading = false;

                if (xError != null)
                {
                    xError = null;
                }
            }

            
        }

        /// <summary>
        /// Same guard as OnActivated: on load the overlay is hidden only if no attribute request is
        /// running.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsLoading)
            {
                this.Loader.StopAnimation();
                this.disablePanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Changing the reference changes which CRM entity is edited, so the connection values are
        /// resolved again and the attribute list is fetched again.
        /// </summary>
        private void cboReferencedItem_Selected(object sender, EventArgs args)
        {
            ItemReference = this.cboReferencedItem.SelectedItemData.ToString();
            
            // The current entity takes its server, organization and entity type from the page's
            // input properties rather than from a reference field.
            if (ItemReference == References.ISCONTEXTENTITY)
            {
                this.Organization = this.LoadInputPropertyValue("OrganizationName");
                this.EntityType = this.LoadInputPropertyValue("EntityType");
                this.CRMServer = this.LoadInputPropertyValue("CrmServerUrl");
                ItemReference = References.ISCONTEXTENTITY;
            }
            else
            {
                ReferenceField tmpRefItem = null;

                // The loop does not stop at a match, so when several reference fields share the
                // name, the last one is used.
                for (int i = 0; i < MainApplication.MainApplicationControl.Process.ReferenceFields.Count; i++)
                {
                    if (ItemReference == MainApplication.MainApplicationControl.Process.ReferenceFields[i].Name)
                    {
                        tmpRefItem = MainApplication.MainApplicationControl.Process.ReferenceFields[i];
                    }
                }

                // Settings is wrapped in a root element so that its sibling elements parse as one
                // element; webServiceUrl, organizationName and entityName must each be present.
                XElement xSettings = XElement.Parse(string.Format("<root>{0}</root>", tmpRefItem.Settings));

                this.CRMServer = xSettings.Element("webServiceUrl").Value;
                this.Organization = xSettings.Element("organizationName").Value;
                this.EntityType = xSettings.Element("entityName").Value;
            }

            FireGetAttributesAsync();
        }

    }
}
