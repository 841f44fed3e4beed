/*
 * Runs the first step of a wizard that adds a CRM entity reference: it collects a CRM server and
 * organisation, fetches that server's entities from a SOAP web service, and will not let the user
 * move on until one entity is selected. Initialisation reads stored property values, then asks the
 * service for environment defaults. That reply fills in a blank server or organisation, updates
 * the textboxes and then starts an entity load. Entity loads are asynchronous: IsLoading and the
 * overlay panels block input until the completion handler resets them in its finally block.
 * Reading ServerOrOrganisationValueChanged also records the current pair, and BeforeNext, the
 * Enter key and Refresh all depend on that side effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.Events.CRM.Controls;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.Events.CRM.Service;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public partial class AddEntityReferencePage1 : BaseCrmItemPage
    {
        public string OldReferenceName { get; set; }
        /// <summary>
        /// Holds the entity elements from the last successful GetEntitiesCompleted, as a deferred
        /// query sorted by DisplayName.
        /// </summary>
        public IEnumerable<XElement> _entityList;
        /// <summary>
        /// The last server and organisation pair recorded by ServerOrOrganisationValueChanged. Both
        /// start empty, so the first non-empty pair always counts as changed.
        /// </summary>
        private string _oldServerUrl = string.Empty;
        private string _oldOrganisation = string.Empty;

        /// <summary>
        /// returns if the server or organisation values have changed
        /// </summary>
        public bool ServerOrOrganisationValueChanged
        {
            get
            {
                // The getter has a side effect. It returns true only when both values are
                // non-empty and either one differs, and in that case it stores them. For example,
                // with old values ("", "") and current values ("s1", "o1"), the first read returns
                // true and the next read returns false. An empty value returns false and records
                // nothing.
                if (!string.IsNullOrEmpty(CRMServer) && !string.IsNullOrEmpty(Organization) &&
                    (_oldServerUrl != CRMServer || _oldOrganisation != Organization))
                {
                    _oldServerUrl = CRMServer;
                    _oldOrganisation = Organization;
                    return true;
                }

                return false;
            }
        }

        public AddEntityReferencePage1()
        {
            InitializeComponent();
        }

        public override string PageTitle
        {
            get
            {
                return Resource.WizardStepHeadingPage1;
            }
        }

        #region base class overrides

        /// <summary>
        /// Copies the textbox values into CRMServer and Organization, takes EntityType from the
        /// selected entity control, then validates. While a load is running it always returns
        /// false.
        /// </summary>
        public override bool BeforeNext()
        {
            if (IsLoading)
                return false;

            // Set CRMServer to current textbox value
            CRMServer = txtServerUrl.GetText().Trim();

            // Set Organisation to current textbox value
            Organization = txtOrganisation.GetText().Trim();

            // stackEntity.Tag holds the selected EntityItemControl. GetEntities resets it to null.
            if (stackEntity.Tag != null)
            {
                EntityType = ((EntityItemControl) stackEntity.Tag).Id;
            }
            else
            {
                EntityType = null;
            }

            // check validation requirement
            if (string.IsNullOrEmpty(CRMServer))
            {
                if (!WindowClosed)
                    MainPage.ShowMessage(String.Format(Resource.MessageRequiredField, Resource.LabelCrmUrl.Replace(":", "")), false);

                return false;
            }

            if (string.IsNullOrEmpty(Organization))
            {
                if (!WindowClosed)
                    MainPage.ShowMessage(String.Format(Resource.MessageRequiredField, Resource.LabelOrganization.Replace(":", "")), false);

                return false;
            }
                       
            // If the pair differs from the one recorded last, the displayed list belongs to the
            // old server. The page therefore reloads it and stays on this step. The getter has
            // already recorded the new pair, so after the user picks an entity the next click
            // passes this check.
            if (ServerOrOrganisationValueChanged)
            {
                if (!WindowClosed)
                    MainPage.ShowMessage(Resource.SelectEntity, false);

                GetEntities();
                return false;
            }

            if (stackEntity.Tag == null)
            {
                if (!WindowClosed)
                    MainPage.ShowMessage(Resource.SelectEntity, false);

                return false;
            }

            return true;
        }

        public override bool TryFinish()
        {
            return true;
        }

        /// <summary>
        /// Sets the labels, loads the saved organisation, server, entity type and reference name,
        /// then starts the asynchronous defaults request. Any exception is shown as a message
        /// unless the window is closed.
        /// </summary>
        public override void InitializeBaseCrmItem(Process process, Activity activity)
        {
            try
            {
                lblServerUrl.Text = Resource.LabelCrmUrl;
                lblOrganisation.Text = Resource.LabelOrganization;

                txtHeader.Text = Resource.ReferencePageOneSectionHeader;
                txtServerUrl.TypeOnly();
                txtOrganisation.TypeOnly();

                Organization = LoadPropertyValue("OrganizationName");
                CRMServer = LoadPropertyValue("WebServiceUrl");
                EntityType = LoadPropertyValue("EntityName");
                OldReferenceName = LoadPropertyValue("ItemReference");

                // This must run after the values are loaded, because its callback fills in only
                // the blank ones and then loads the entities.
                GetEnvironmentDefaults();
            }
            catch (Exception ex)
            {
                if (!WindowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
        }

        public override void Dispose()
        {
            // Disposes each entity control that GetEntitiesCompleted added, then empties the
            // panel.
            foreach (EntityItemControl ctrl in stackEntity.Children)
            {
                ctrl.Dispose();
            }
            stackEntity.Children.Clear();
        }

        public override void ApplyToActivity(Activity activity)
        {
        }

        /// <summary>
        /// Loads the input property value.
        /// </summary>
        /// <param name="keyToSearch">The key to search.</param>
        public override string LoadInputPropertyValue(string keyToSearch)
        {
            // Returns a value only when IsInCrm is true. The wizard key is first mapped to its
            // name in the input XML; for example, OrganizationName becomes OrgName. EntityName
            // maps to EntityType, which the check below excludes, so it always yields an empty
            // string. A key with zero or duplicate matches also yields an empty string.
            string value = string.Empty;

            if (IsInCrm)
            {
                string inputKeyToSearch = string.Empty;

                switch (keyToSearch)
                {
                    case "OrganizationName": inputKeyToSearch = "OrgName"; break;
                    case "WebServiceUrl": inputKeyToSearch = "SiteUrl"; break;
                    case "EntityName": inputKeyToSearch = "EntityType"; break;
                    default: inputKeyToSearch = keyToSearch; break;
                }
                
                // Check if this key exists exactly once
                if (inputKeyToSearch != "EntityType")
                {
                    if (DocInputXML.Root.Elements("Property").Count(tmp => tmp.Element("Name") != null && tmp.Element("Name").Value == inputKeyToSearch) == 1)
                    { 
                        value = DocInputXML.Root.Elements("Property").Single(
                            tmp => tmp.Element("Name").Value == inputKeyToSearch).Element("Value").Value;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Loads the saved property value.
        /// </summary>
        /// <param name="keyToSearch">The key to search.</param>
        public override string LoadSavedPropertyValue(string keyToSearch)
        {
            string value = string.Empty;
            // The property list is built once from XDocEventData and then reused by later calls.
            // The Select is an identity projection.
            if (InputList == null)
                InputList = XDocEventData.Root.Element("EventItemProperties").Elements("Property").Select(_prop => _prop);

            // Check if this key exists exactly once
            if (InputList.Count(tmp => tmp.Element("Name").Value == keyToSearch) == 1)
            {
                value = InputList.Single(
                    tmp => tmp.Element("Name").Value == keyToSearch).Element("Value").Value;
            }

            return value;
        }

        #endregion

        /// <summary>
        /// Shows the disable panel, then sends the SmartObjectServer property value from the input
        /// XML to the service. Single requires that property to appear exactly once.
        /// </summary>
        private void GetEnvironmentDefaults()
        {
            disablePanel.Visibility = Visibility.Visible;

            string pluginconfiguration = DocInputXML.Root.Elements("Property").Elements().Single(
                    tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
            
            string WebServiceURL = string.Empty;
            EndpointAddress endPoint = null;

            WebServiceURL = MainApplication.SelectSingleNode(XDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
            // A relative service path is prefixed with the application's root URL. An absolute URL
            // is used as it is.
            if (!WebServiceURL.ToLower().StartsWith("http"))
            {
                this.WebServiceUrl = MainApplication.MainApplicationControl.RootURL + WebServiceURL;
            }
            else
            {
                this.WebServiceUrl = WebServiceURL;
            }

            endPoint = new EndpointAddress(this.WebServiceUrl);

            // The security mode is chosen from the lowercased absolute URI. A URI beginning with
            // https uses Transport security; any other URI uses None.
            CRMWebServiceSoapClient client = new CRMWebServiceSoapClient(GetWebServiceBinding(endPoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), endPoint);
            client.GetEnvironmentDefaultsCompleted += GetEnvironmentDefaultsCompleted;            
            
            // The call returns at once. The reply arrives in GetEnvironmentDefaultsCompleted,
            // which hides the panel.
            client.GetEnvironmentDefaultsAsync(pluginconfiguration);
        }

        /// <summary>
        /// A failure is either a transport error or a reply that starts with "&lt;Error&gt;". In
        /// the second case the element's text content is shown as the message. On success, only
        /// child elements named CRMServer or Organization are used, and other names are ignored.
        /// </summary>
        private void GetEnvironmentDefaultsCompleted(object sender, GetEnvironmentDefaultsCompletedEventArgs e)
        {
            disablePanel.Visibility = Visibility.Collapsed;

            // The || short-circuits, so e.Result is never read when e.Error is set.
            if (e.Error != null ||
                e.Result.StartsWith("<Error>"))
            {
                string strMessage = string.Empty;

                if (e.Error != null)
                {
                    strMessage = e.Error.Message;
                }
                else
                {
                    XElement messageXml = XElement.Parse(e.Result);
                    strMessage = messageXml.Value;
                }

                if (!WindowClosed)
                    MainPage.ShowMessage(strMessage, false);
            }
            else
            {                                                
                XElement xmlResult = XElement.Parse(e.Result);
                
                var xSelect = xmlResult.Elements();

                foreach (var xEnvDefaults in xSelect)
                {
                    switch (xEnvDefaults.Name.LocalName)
                    {
                        case "CRMServer":
                            // Set CRM Server to the default environment server address
                            if (string.IsNullOrEmpty(this.CRMServer))
                                this.CRMServer = xEnvDefaults.Value;
                            break;

                        case "Organization":
                            // Set Organization to the default environment organization
                            if (string.IsNullOrEmpty(this.Organization))
                                this.Organization = xEnvDefaults.Value;
                            break;
                    }
                }

                if (!string.IsNullOrEmpty(this.Organization))
                    txtOrganisation.SetValue(this.Organization); // Reset textbox text
                if (!string.IsNullOrEmpty(this.CRMServer))
                    txtServerUrl.SetValue(this.CRMServer); // Reset textbox text

                // Evaluating the property records the current server and organisation values
                if (ServerOrOrganisationValueChanged)
                {
                }
            }

            // This runs on both the error path and the success path. GetEntities does nothing if
            // the server or organisation is still empty.
            GetEntities();
        }

        /// <summary>
        /// Runs only when both the server and the organisation are non-empty. It locks the page
        /// with IsLoading and the overlays, and clears the list and the selection. Until the user
        /// picks again, BeforeNext therefore sees no entity.
        /// </summary>
        private void GetEntities()
        {
            if (!String.IsNullOrEmpty(CRMServer) && !String.IsNullOrEmpty(Organization))
            {
                IsLoading = true;
                Loader.StartAnimation();
                disablePanel.Visibility = Visibility.Visible;
                disableRectangle.Visibility = Visibility.Visible;
                stackEntity.Children.Clear();
                stackEntity.Tag = null;

                string WebServiceURL = string.Empty;
                EndpointAddress endPoint = null;

                WebServiceURL = MainApplication.SelectSingleNode(XDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                // Uses the same relative-or-absolute URL rule as GetEnvironmentDefaults.
                if (!WebServiceURL.ToLower().StartsWith("http"))
                {
                    this.WebServiceUrl = MainApplication.MainApplicationControl.RootURL + WebServiceURL;
                }
                else
                {
                    this.WebServiceUrl = WebServiceURL;
                }

                endPoint = new EndpointAddress(this.WebServiceUrl);

                CRMWebServiceSoapClient client = new CRMWebServiceSoapClient(GetWebServiceBinding(endPoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), endPoint);
                client.GetEntitiesCompleted += GetEntitiesCompleted;
                            
                // Call the web service to get the entity names
                client.GetEntitiesAsync(this.CRMServer, this.Organization);
            }
        }
        
        /// <summary>
        /// On an error, shows the message the same way GetEnvironmentDefaultsCompleted does.
        /// Otherwise it builds one EntityItemControl per entity from its DisplayName, Description,
        /// Name and TypeCode. An entity missing any of these children throws, and the catch shows
        /// that as a message.
        /// </summary>
        private void GetEntitiesCompleted(object sender, GetEntitiesCompletedEventArgs e)
        {
            XElement xmlResult = null;

            try
            {
                if (
                    e.Error != null ||
                    e.Result.StartsWith("<Error>")
                    )
                {
                    string strMessage = string.Empty;

                    if (e.Error != null)
                    {
                        strMessage = e.Error.Message;
                    }
                    else
                    {
                        xmlResult = XElement.Parse(e.Result);
                        strMessage = xmlResult.Value;
                    }

                    if (!WindowClosed)
                        MainPage.ShowMessage(strMessage, false);
                }
                else
                {
                    XDocument doc = XDocument.Parse(e.Result);

                    // The sort is deferred, so the entities are ordered by DisplayName only when
                    // the foreach below enumerates them.
                    _entityList = doc.Root.Elements().OrderBy(_entity => _entity.Element("DisplayName").Value);                    

                    foreach (XElement xmlEntity in _entityList)
                    {
                        EntityItemControl entityItem = new EntityItemControl(xmlEntity.Element("DisplayName").Value, xmlEntity.Element("Description").Value, xmlEntity.Element("Name").Value, stackEntity, xmlEntity.Element("TypeCode").Value);                        
                        stackEntity.Children.Add(entityItem);

                        // Preselects the saved entity. Only EntityType is lowercased, so it
                        // matches only if the control's Id is lowercase; for example, "Account"
                        // matches the Id "account".
                        if (!String.IsNullOrEmpty(EntityType) && entityItem.Id == EntityType.ToLower())
                            entityItem.IsSelected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!WindowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // The finally block runs after success, an error reply or an exception, so the
                // page is always unlocked and the loader always stops.
                IsLoading = false;
                disablePanel.Visibility = Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
                Loader.StopAnimation();

                if (xmlResult != null)
                    xmlResult = null;
            }
        }

        /// <summary>
        /// Hides the overlays only when no load is running, so an entity fetch that started before
        /// the control loaded keeps the page locked.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsLoading)
            {
                Loader.StopAnimation();
                disablePanel.Visibility = Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// While a load is running, every key is marked handled, which blocks typing. Otherwise
        /// Enter takes the textbox values and reloads the entities.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsLoading == false)
            {
                if (e.Key == Key.Enter)
                {
                    // Set CRMServer to current textbox value
                    CRMServer = txtServerUrl.GetText().Trim();

                    // Set Organisation to current textbox value
                    Organization = txtOrganisation.GetText().Trim();

                    // Evaluating the property records the current server and organisation values
                    if (ServerOrOrganisationValueChanged)
                    {
                    }

                    // Unlike BeforeNext, this reloads even when the server and organisation have
                    // not changed.
                    GetEntities();
                }
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Does the same as pressing Enter, but a click during a load is ignored without being
        /// marked handled.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsLoading == false)
            {
                // Set CRMServer to current textbox value
                CRMServer = txtServerUrl.GetText().Trim();

                // Set Organisation to current textbox value
                Organization = txtOrganisation.GetText().Trim();

                // Evaluating the property records the current server and organisation values
                if (ServerOrOrganisationValueChanged)
                {
                }

                GetEntities();
            }
        }
    }
}
