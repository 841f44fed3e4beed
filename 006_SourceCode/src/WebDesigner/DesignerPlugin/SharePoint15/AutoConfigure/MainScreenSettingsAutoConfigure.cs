/*
 * Builds the default settings XML for a SharePoint workflow main screen from the designer's input
 * properties and, when a settings id is present, from events fetched from a SOAP web service.
 * Initialize reads the input, syncs the SmartObject item references and adds a Folio element.
 * SharePoint15EventsSettings then either starts the asynchronous call or raises CallsCompleted at
 * once. GetEventsCompleted turns the reply into a SharePoint15Settings element with a StartOption
 * and raises CallsCompleted. Results are shared through _elDefaultValue and _successful, which
 * callers read through GetDefaultValue and Succesful after CallsCompleted.
 */
using System;
using System.Linq;
using System.Xml.XPath;

using System.Xml.Linq;
using System.ServiceModel;

using Sourcecode.WebDesigner.Designer.MVC;
using System.ServiceModel.Channels;


namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.AutoConfigure
{
    public class MainScreenSettingsAutoConfigure : IPluginAutoConfigure
    {
        /// <summary>
        /// Signals that the work has ended, with or without success. The sender is null when it is
        /// raised from Initialize or SharePoint15EventsSettings, and is the SOAP client when it is
        /// raised from the reply handler.
        /// </summary>
        public event EventHandler CallsCompleted;

        /// <summary>
        /// Root element that collects the Folio, SecondaryItemRef and SharePoint15Settings
        /// children. GetDefaultValue returns this same instance, so children added after the reply
        /// also appear in it.
        /// </summary>
        private XElement _elDefaultValue = new XElement("Settings");
        /// <summary>
        /// Stays Guid.Empty when the property is absent or does not parse, and that skips the web
        /// service call.
        /// </summary>
        private Guid _settingsId = Guid.Empty;
        /// <summary>
        /// Starts as the WorkflowStartType input value and is replaced by the value derived from
        /// the fetched events.
        /// </summary>
        private string workflowStartType = "";

        private SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.SharePoint15ServiceSoapClient _soapClient;

        /// <summary>
        /// Value element of the SecondarySmartObjects property, or null when that property is
        /// absent. It is passed to the item reference sync and read again in the reply handler.
        /// </summary>
        private XElement _secondaryItemRefs;

        private string _hostServerConnectionString = string.Empty;

        /// <summary>
        /// Starts true and is only ever cleared, so any failed step leaves it false.
        /// </summary>
        private bool _successful = true;

        public bool ContainsAsyncCalls
        {
            get { return true; }
        }

        public XElement GetDefaultValue()
        {
            return _elDefaultValue;
        }

        public void Initialize()
        {
            bool isLinkedDocument = false;
            string method = "Load";
            bool isSp2013Process = false;
            string spMethod = "GetListItem";
            string spMethod2013 = "GetDocumentById";
            string operation = "read";

            // InputData is parsed outside the try, so malformed input XML throws to the caller
            // instead of raising CallsCompleted.
            XElement inputData = XElement.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);

            try
            {
                // Get property elements
                XElement elSmartObjectSystemname = inputData.XPathSelectElement("Property[Name='ListSmartObjectSystemName']/Value");
                XElement elDisplayName = inputData.XPathSelectElement("Property[Name='ListSmartObjectDisplayName']/Value");
                XElement elWorkflowProcessValue = inputData.XPathSelectElement("Property[Name='IsSharepoint2013ProcessEnabled']/Value");
                XElement elDefaultFolioTitle = inputData.XPathSelectElement("Property[Name='DefaultFolioTitleDisplayName']/Value");
                // Reads .Value directly, so a missing WorkflowStartType property throws and is
                // handled by the catch below.
                workflowStartType = inputData.XPathSelectElement("Property[Name='WorkflowStartType']/Value").Value;
                XElement elIsDocLib = inputData.XPathSelectElement("Property[Name='IsDocLib']/Value");
                XElement settingsId = inputData.XPathSelectElement("Property[Name='SharePointWorkflowSettingsId']/Value");
                XElement elServerConnectionString = inputData.XPathSelectElement("Property[Name='SmartObjectServer']/Value");

                // IF secondary objects are specified
                if (inputData.XPathSelectElement("Property[Name='SecondarySmartObjects']") != null)
                {
                    _secondaryItemRefs = inputData.XPathSelectElement("Property[Name='SecondarySmartObjects']").Element("Value");
                }

                // Get connection string from SmartObjectServer
                if (elServerConnectionString != null)
                {
                    _hostServerConnectionString = elServerConnectionString.Value;
                }

                if (settingsId != null)
                {
                    Guid.TryParse(settingsId.Value, out _settingsId);
                }

                if (elWorkflowProcessValue != null)
                {
                    // bool.Parse accepts only true or false text, ignoring case; any other text
                    // throws into the catch.
                    isSp2013Process = bool.Parse(elWorkflowProcessValue.Value);
                }

                if (elIsDocLib != null)
                {
                    isLinkedDocument = bool.Parse(elIsDocLib.Value);
                }


                // Chooses the SmartObject method. When the process is not SP2013, the method stays
                // Load. For SP2013, a document library gives GetDocumentById and a list gives
                // GetListItem.
                if (isSp2013Process)
                {
                    if (isLinkedDocument)
                    {
                        method = spMethod2013;
                    }
                    else
                    {
                        method = spMethod;
                    }
                }

                if (elSmartObjectSystemname != null)
                {
                    SourceCode.WebDesigner.DesignerPlugin.General.Helpers.ItemReferences itemReferences = new SourceCode.WebDesigner.DesignerPlugin.General.Helpers.ItemReferences();
                    // The display name property must be present along with the system name,
                    // because its Value is read here without a null check.
                    itemReferences.SyncProcessItemReferences(elSmartObjectSystemname.Value,
                                                             "SmartObjectItem",
                                                             elDisplayName.Value,
                                                             isLinkedDocument,
                                                             method,
                                                             operation,
                                                             _secondaryItemRefs);

                    if (elDefaultFolioTitle != null)
                    {
                        if (string.IsNullOrEmpty(elDefaultFolioTitle.Value) == false)
                        {
                            // The folio uses the same method and operation, with LinkFilename as
                            // the title field for document libraries and Title otherwise. An empty
                            // folio title adds no Folio element.
                            _elDefaultValue.Add(new XElement("Folio", Helpers.General.DefaultFolio(elSmartObjectSystemname.Value, elDisplayName.Value, method, operation, isLinkedDocument ? "LinkFilename" : "Title", elDefaultFolioTitle.Value).ToString()));
                        }
                    }

                    // Runs only after the item references and folio are in place; this is where
                    // the asynchronous part begins.
                    SharePoint15EventsSettings();
                }
            }

            catch
            {
                // Raised after _successful is cleared, so a handler that reads Succesful at once
                // sees false.
                _successful = false;

                if (CallsCompleted != null)
                    CallsCompleted(null, EventArgs.Empty);
            }

        }

        private void SharePoint15EventsSettings()
        {
            if (!_settingsId.Equals(Guid.Empty))
            {
                EndpointAddress endpoint = new EndpointAddress(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL + @"EventWeb/SharePoint15Service.asmx");
                // Uses transport security when the lower-cased service address starts with https,
                // and no security otherwise.
                var _binding = Helpers.General.GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                _soapClient = new SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.SharePoint15ServiceSoapClient(_binding, endpoint);
                // The handler is attached before the async call starts so that the reply cannot be
                // missed.
                _soapClient.GetSettingsEventsCompleted += GetEventsCompleted;
                _soapClient.GetSettingsEventsAsync(_hostServerConnectionString, _settingsId.ToString());
            }
            else if (CallsCompleted != null)
            {
                CallsCompleted(null, EventArgs.Empty);
            }
        }

        private void GetEventsCompleted(object sender, SharePoint15Service.GetSettingsEventsCompletedEventArgs e)
        {
            // Error results and "<Error>" replies raise CallsCompleted and return. A null
            // Result without an Error throws here.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                _successful = false;
                if (CallsCompleted != null)
                    CallsCompleted(sender, e);
                return;
            }

            if (e.Result != null)
            {
                string eventsXml = e.Result;
                // An empty reply marks the run unsuccessful and raises CallsCompleted.
                if (eventsXml == string.Empty)
                {
                    _successful = false;
                    if (CallsCompleted != null)
                        CallsCompleted(sender, e);
                }
                else
                {
                    try
                    {


                        // Reads only the Event elements under EventDataCollection children of the
                        // reply's root. A reply that is not XML throws into the catch and is
                        // marked unsuccessful.
                        var events = XElement.Parse(eventsXml).Elements("EventDataCollection").Elements("Event");

                        if (events.Count() > 0)
                        {
                            bool remoteTypeManual = false;
                            bool remoteTypeEvent = false;

                            XElement eventsData = new XElement("SharePoint15Settings");
                            XElement remoteEventTypes = new XElement("SharePointRemoteEventTypes");
                            eventsData.Add(remoteEventTypes);

                            foreach (var el in events)
                            {
                                // Each Id attribute is copied as it is; an Event without an Id
                                // throws into the catch.
                                remoteEventTypes.Add(new XElement("SharePointRemoteEventType", el.Attribute("Id").Value));

                                // An Id of "1111" sets the manual flag, and every other Id sets
                                // the event flag.
                                if (el.Attribute("Id").Value == "1111")
                                {
                                    remoteTypeManual = true;
                                }
                                else
                                {
                                    remoteTypeEvent = true;
                                }
                            }

                            // For example, Ids 1111 and 2 set both flags and give EventAndManual,
                            // 1111 alone gives Manual, and only other Ids give Events.
                            if (remoteTypeManual && !remoteTypeEvent)
                            {
                                workflowStartType = "Manual";
                            }

                            if (remoteTypeManual && remoteTypeEvent)
                            {
                                workflowStartType = "EventAndManual";
                            }
                            if (!remoteTypeManual && remoteTypeEvent)
                            {
                                workflowStartType = "Events";
                            }
                            if (!remoteTypeManual && !remoteTypeEvent)
                            {
                                workflowStartType = "None";
                            }

                            XElement xmlNodeStartOption = new XElement("StartOption", workflowStartType);
                            eventsData.Add(xmlNodeStartOption);

                            if (_secondaryItemRefs != null)
                            {
                                // Element returns only the first SecondaryItemRef child, so only
                                // that one is copied into the settings.
                                _elDefaultValue.Add(_secondaryItemRefs.Element("SecondaryItemRef"));
                            }
                            
                            _elDefaultValue.Add(eventsData);
                        }
                        else
                        {
                            // A well-formed reply with no events adds nothing and marks the run
                            // unsuccessful, but CallsCompleted is still raised in the finally
                            // block.
                            _successful = false;
                        }
                    }
                    catch
                    {
                        _successful = false;
                    }

                    finally
                    {
                        // Raised once for each non-empty reply, whether it parsed or failed, after
                        // _elDefaultValue and _successful are final.
                        if (CallsCompleted != null)
                            CallsCompleted(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// Read after CallsCompleted to learn whether every step succeeded; it reads true until a
        /// step fails.
        /// </summary>
        public bool Succesful
        {
            get
            {
                return _successful;
            }
        }
    }
}
