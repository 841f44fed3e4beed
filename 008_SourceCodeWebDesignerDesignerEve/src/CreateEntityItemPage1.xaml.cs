/*
 * Drives the first wizard step for creating a CRM entity item. It collects a CRM server URL and
 * organisation, asks a SOAP web service for environment defaults and then for the entity list, and
 * shows the entities as selectable controls in stackEntity. InitializeBaseCrmItem loads saved
 * values and starts GetEnvironmentDefaults, whose completion fills blank fields and then calls
 * GetEntities. Enter, the refresh button and BeforeNext can call GetEntities again. Both service
 * calls are asynchronous, and IsLoading with the disable overlays blocks input between GetEntities
 * and GetEntitiesCompleted.
 */
using System;
using System.ServiceModel;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using SourceCode.WebDesigner.Designer.Events.CRM.Service;
using SourceCode.WebDesigner.Designer.Events.CRM.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer;
using System.Windows;
using Sourcecode.WebDesigner.Designer;


namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public partial class CreateEntityItemPage1 : BaseCrmItemPage
    {
        /// <summary>
        /// Deferred LINQ query over the last entity response, sorted by display name; it is rebuilt
        /// on each successful GetEntitiesCompleted and re-runs its ordering whenever it is
        /// enumerated.
        /// </summary>
        public IEnumerable<XElement> _entityList;
        /// <summary>
        /// Last server and organisation seen by ServerOrOrganisationValueChanged; because they
        /// start empty, the first check with both values filled reports a change.
        /// </summary>
        string _oldServerUrl = string.Empty;
        string _oldOrganisation = string.Empty;
        public CreateEntityItemPage1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the ItemReference value loaded in InitializeBaseCrmItem.
        /// </summary>
        public string OldReferenceName { get; set; }

        /// <summary>
        /// Check if the Server or Organisation has Changed
        /// </summary>
        public bool ServerOrOrganisationValueChanged
        {
            get
            {
                // Reading this property has a side effect: when both values are filled and differ
                // from the stored pair, the pair is overwritten, so a second read without new
                // input returns false. An empty server or organisation always yields false and
                // leaves the stored pair unchanged.
                if (!string.IsNullOrEmpty(CRMServer) && !string.IsNullOrEmpty(Organization))
                {
                    if (_oldServerUrl != CRMServer
                        || _oldOrganisation != Organization)
                    {
                        _oldServerUrl = CRMServer;
                        _oldOrganisation = Organization;
                        return true;
                    }
                }
                return false;
            }
        }

        public override string PageTitle
        {
            get { return Resource.WizardStepHeadingPage1; }
        }

        /// <summary>
        /// Work with what was typed on BeforeNext, as Silverlight 3 wonot let you type in a txtbox then hit <Next>
        /// </summary>
        public override bool BeforeNext()
        {
            // While a fetch is running the page refuses to advance, since the entity list is being
            // rebuilt.
            if (IsLoading)
            {
                return false;
            }
            // The text box values are copied into the shared properties here so that text typed
            // just before Next is used.
            CRMServer = txtServerUrl.GetText().Trim();
            Organization = txtOrganisation.GetText().Trim();
            // stackEntity.Tag is read as the chosen EntityItemControl; GetEntities resets it to
            // null, so any refetch drops the selection.
            if (stackEntity.Tag != null)
            {
                EntityType = ((EntityItemControl)stackEntity.Tag).Id;
            }
            else
            {
                EntityType = null;
            }
            if (string.IsNullOrEmpty(CRMServer))
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(string.Format(Resource.MessageRequiredField, Resource.LabelCrmUrl.Replace(":", "")), false);
                }
                return false;
            }
            if (string.IsNullOrEmpty(Organization))
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(string.Format(Resource.MessageRequiredField, Resource.LabelOrganization.Replace(":", "")), false);
                }
                return false;
            }
            // A changed pair refetches entities and blocks the step. For example, if the server
            // goes from a to b, this Next fails; the user picks an entity and presses Next again,
            // and the property then reads false.
            if (ServerOrOrganisationValueChanged)
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(Resource.SelectEntity, false);
                }
                GetEntities();
                return false;
            }
            // With no entity chosen the step cannot advance, even when server and organisation are
            // valid.
            if (stackEntity.Tag == null)
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(Resource.SelectEntity, false);
                }
                return false;
            }
            return true;
        }

        public override bool TryFinish()
        {
            return true;
        }

        /// <summary>
        /// Set Text of resource and load variables
        /// </summary>
        /// <param name="process"></param>
        /// <param name="activity"></param>
        public override void InitializeBaseCrmItem(Process process, Activity activity)
        {
            try
            {
                lblServerUrl.Text = Resource.LabelCrmUrl;
                lblOrganisation.Text = Resource.LabelOrganization;
                txtHeader.Text = Resource.CreatePageOneSectionHeader;
                txtServerUrl.TypeOnly();
                txtOrganisation.TypeOnly();
                // Saved values are loaded before GetEnvironmentDefaults runs, so the defaults only
                // fill fields that are still empty.
                Organization = LoadPropertyValue("OrganizationName");
                CRMServer = LoadPropertyValue("CrmServerUrl");
                EntityType = LoadPropertyValue("EntityType");
                OldReferenceName = LoadPropertyValue("ItemReference");
                GetEnvironmentDefaults();
            }
            catch (Exception ex)
            {
                // Any exception, such as Single throwing in GetEnvironmentDefaults, is shown as a
                // message instead of propagating.
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        public override void Dispose()
        {
            // Each child is cast to EntityItemControl, so the stack must hold only those controls;
            // they are disposed before the stack is cleared.
            foreach (var _item in stackEntity.Children)
            {
                ((EntityItemControl)(_item)).Dispose();
            }
            stackEntity.Children.Clear();
        }

        public override void ApplyToActivity(Activity activity)
        {
        }

        /// <summary>
        /// Loads the Input Property's value
        /// Inputs to read may be different to inputs to write to, OrganizationName for example differs to OrgName
        /// </summary>
        /// <param name="keyToSearch">variable name</param>
        /// <returns>the inputs value otherwise string.empty</returns>
        public override string LoadInputPropertyValue(string keyToSearch)
        {
            string result = string.Empty;
            // Outside CRM the method returns an empty string for every key.
            if (IsInCrm)
            {
                string inputKeyToSearch = string.Empty;
                // Read keys differ from write keys: OrganizationName is read from OrgName and
                // CrmServerUrl from SiteUrl, while other keys pass through unchanged.
                switch (keyToSearch)
                {
                    case "OrganizationName":
                        inputKeyToSearch = "OrgName";
                        break;
                    case "CrmServerUrl":
                        inputKeyToSearch = "SiteUrl";
                        break;
                    default:
                        inputKeyToSearch = keyToSearch;
                        break;
                }
                // EntityType is never read from the input document and always yields an empty
                // string.
                if (inputKeyToSearch != "EntityType")
                {
                    // A value is taken only when exactly one Property element has the matching
                    // Name; zero or duplicate matches leave the result empty.
                    if (DocInputXML.Root.Elements("Property").Count(tmp => tmp.Element("Name") != null && tmp.Element("Name").Value == inputKeyToSearch) == 1)
                    {
                        result = DocInputXML.Root.Elements("Property").Single(tmp => tmp.Element("Name").Value == inputKeyToSearch).Element("Value").Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the Environment default Variables
        /// </summary>
        void GetEnvironmentDefaults()
        {
            // The overlay stays visible until GetEnvironmentDefaultsCompleted collapses it.
            disablePanel.Visibility = Visibility.Visible;
            // The SmartObjectServer property's Value is sent as the environment name; Single
            // throws unless exactly one such Name element exists.
            XElement _environmentNode = DocInputXML.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value");
            string _environment = _environmentNode.Value;
            string _webServiceUrl = string.Empty;
            EndpointAddress _endPointAddress = null;
            _webServiceUrl = MainApplication.SelectSingleNode(XDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
            // A URL that does not start with http (case-insensitive, so https also counts) is
            // treated as relative and prefixed with the application root URL.
            if (!_webServiceUrl.ToLower().StartsWith("http"))
            {
                WebServiceUrl = MainApplication.MainApplicationControl.RootURL + _webServiceUrl;
            }
            else
            {
                WebServiceUrl = _webServiceUrl;
            }
            _endPointAddress = new EndpointAddress(WebServiceUrl);
            // An https address gets transport security; any other address uses an unsecured
            // binding.
            BasicHttpBinding _binding = GetWebServiceBinding(_endPointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            CRMWebServiceSoapClient _serviceClient = new CRMWebServiceSoapClient(_binding, _endPointAddress);
            _serviceClient.GetEnvironmentDefaultsCompleted += new EventHandler<GetEnvironmentDefaultsCompletedEventArgs>(this.GetEnvironmentDefaultsCompleted);
            // The call returns at once; the result arrives in GetEnvironmentDefaultsCompleted.
            _serviceClient.GetEnvironmentDefaultsAsync(_environment);
        }

        private void GetEnvironmentDefaultsCompleted(object sender, GetEnvironmentDefaultsCompletedEventArgs e)
        {
            disablePanel.Visibility = Visibility.Collapsed;
            // A failure comes either as a transport error or as a result string starting with
            // <Error>, whose element text becomes the message.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorMsg = string.Empty;
                if (e.Error != null)
                {
                    errorMsg = e.Error.Message;
                }
                else
                {
                    errorMsg = XElement.Parse(e.Result).Value;
                }
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(errorMsg, false);
                }
            }
            else
            {
                XElement _xeleResult = XElement.Parse(e.Result);
                // Defaults fill only blank values, so saved or typed server and organisation
                // values take precedence.
                foreach (XElement _xele in _xeleResult.Elements())
                {
                    switch (_xele.Name.LocalName)
                    {
                        case "CRMServer":
                            if (string.IsNullOrEmpty(CRMServer))
                                CRMServer = _xele.Value;
                            break;
                        case "Organization":
                            if (string.IsNullOrEmpty(Organization))
                            {
                                Organization = _xele.Value;
                            }
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(Organization))
                    txtOrganisation.SetValue(Organization);
                if (!string.IsNullOrEmpty(CRMServer))
                    txtServerUrl.SetValue(CRMServer);
                // Reading the property records the current pair as last seen, so a later
                // BeforeNext does not count these loaded values as a change.
                if (ServerOrOrganisationValueChanged)
                {

                }
            }
            // This runs even after an error; GetEntities itself does nothing unless both server
            // and organisation are set.
            GetEntities();
        }

        /// <summary>
        /// Gets the CRM Entities
        /// </summary>
        void GetEntities()
        {
            // With either value empty nothing is fetched and no loading state is set.
            if (!string.IsNullOrEmpty(CRMServer) && !string.IsNullOrEmpty(Organization))
            {
                // IsLoading blocks BeforeNext, Enter and refresh until GetEntitiesCompleted clears
                // it in its finally block.
                IsLoading = true;
                Loader.StartAnimation();
                disablePanel.Visibility = Visibility.Visible;
                disableRectangle.Visibility = Visibility.Visible;
                // Old entries and the selection are removed before the request, so a failed fetch
                // leaves an empty list.
                stackEntity.Children.Clear();
                stackEntity.Tag = null;
                string _webServiceUrl = string.Empty;
                EndpointAddress _endPointAddress = null;
                _webServiceUrl = MainApplication.SelectSingleNode(XDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

                if (!_webServiceUrl.ToLower().StartsWith("http"))
                {
                    WebServiceUrl = MainApplication.MainApplicationControl.RootURL + _webServiceUrl;
                }
                else
                {
                    WebServiceUrl = _webServiceUrl;
                }
                _endPointAddress = new EndpointAddress(WebServiceUrl);
                BasicHttpBinding _binding = GetWebServiceBinding(_endPointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                CRMWebServiceSoapClient _serviceClient = new CRMWebServiceSoapClient(_binding, _endPointAddress);
                _serviceClient.GetEntitiesCompleted += new EventHandler<GetEntitiesCompletedEventArgs>(GetEntitiesCompleted);
                // A new client and handler are created for each call; the results arrive in
                // GetEntitiesCompleted.
                _serviceClient.GetEntitiesAsync(CRMServer, Organization);
            }
        }

        private void GetEntitiesCompleted(object sender, GetEntitiesCompletedEventArgs e)
        {
            XElement _xelePointer = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorMsg = string.Empty;
                    if (e.Error != null)
                    {
                        errorMsg = e.Error.Message;
                    }
                    else
                    {
                        _xelePointer = XElement.Parse(e.Result);
                        errorMsg = _xelePointer.Value;
                    }

                    if (!WindowClosed)
                    {
                        MainPage.ShowMessage(errorMsg, false);
                    }
                }
                else
                {
                    // Each entity element needs DisplayName, Description, Name and TypeCode
                    // children; if one is missing, an exception is thrown and reported by the
                    // catch below.
                    XDocument _docEntities = XDocument.Parse(e.Result);
                    _entityList = from _entity in _docEntities.Root.Elements()
                                  orderby _entity.Element("DisplayName").Value
                                  select _entity;
                    foreach (XElement _entity in _entityList)
                    {
                        EntityItemControl _entityItemControl = new EntityItemControl(_entity.Element("DisplayName").Value, _entity.Element("Description").Value, _entity.Element("Name").Value, stackEntity, _entity.Element("TypeCode").Value);
                        stackEntity.Children.Add(_entityItemControl);
                        // A saved EntityType reselects its entity when the control's Id equals the
                        // lowercased type; for example, a saved value Account matches an Id of
                        // account.
                        if (!string.IsNullOrEmpty(EntityType))
                        {
                            if (_entityItemControl.Id == EntityType.ToLower())
                            {
                                _entityItemControl.IsSelected = true;
                            }
                        }
                    }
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
                // Loading state and overlays are reset whether the response succeeded, reported an
                // error or threw.
                IsLoading = false;
                disablePanel.Visibility = Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
                Loader.StopAnimation();
                _xelePointer = null;
            }
        }


        /// <summary>
        /// Hides the loading overlay once the control has loaded, unless entities are still being loaded
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When a fetch has already begun, GetEntitiesCompleted hides the overlay instead.
            if (!IsLoading)
            {
                Loader.StopAnimation();
                disablePanel.Visibility = Visibility.Collapsed;
                disableRectangle.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // During a fetch every key press is marked handled, so it is swallowed.
            if (!IsLoading)
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    // Enter copies the text boxes into the properties and refetches whether or not
                    // the values changed.
                    CRMServer = txtServerUrl.GetText().Trim();
                    Organization = txtOrganisation.GetText().Trim();
                    // Reading the property records the typed pair as last seen, so a following
                    // BeforeNext does not refetch again.
                    if (ServerOrOrganisationValueChanged)
                    {

                    }
                    GetEntities();
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void RefreshButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same refetch as Enter; clicks are ignored while a fetch is running.
            if (!IsLoading)
            {
                CRMServer = txtServerUrl.GetText().Trim();
                Organization = txtOrganisation.GetText().Trim();
                if (ServerOrOrganisationValueChanged)
                {

                }
                GetEntities();
            }
        }
    }
}
