/*
 * Creates, updates or deletes an event-bus custom event for workflow errors, whose policy starts a
 * process through a scheduler method. ManageOnErrorEvent first looks the event up by the
 * subscription identifier. If the subscription is enabled, it saves the event and attaches the
 * mapping built by GetPolicyMapping; otherwise it deletes the event. GetPolicyMapping turns the
 * subscription data into input values for the process starter, including an XML string that
 * carries workflow context values into data fields. The connection string is read once in the
 * constructor and reused for every connection.
 */
using System;
using System.Xml;
using SourceCode.Logging;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events;
using ConfiguredSmartFields = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;

using SourceCode.EventBus.ClientAPI;
using SourceCode.EventBus.Authoring;
using SourceCode.Xml;

namespace SourceCode.Designer.Client.EventPlatform.EventBus
{
    public class EventBusManager
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Used only to resolve data field references while building the fields XML.
        /// </summary>
        private readonly ComponentController _controller;
        private const string _messageSource = "SourceCode.Designer.Client";
        private const string _eventIdentifier = "com.k2.anyprocess";
        private const string _eventData = "OnProcessErrorDetails";
        /// <summary>
        /// Assembly, type and method the policy calls; the nine parameter types of the signature
        /// line up, in order, with the nine input mappings added in GetPolicyMapping.
        /// </summary>
        private const string _assembly = "SourceCode.EventBus.Scheduler.ProcessStarter";
        private const string _assemblyTypeName = "SourceCode.EventBus.Scheduler.ProcessStarter.ProcessStarter";
        private const string _methodSignature = "Void StartProcess(System.String, System.String, System.String, System.String, Boolean, System.String, System.String, Int32, Int32)";
        private readonly string _connectionstring = "";

        /// <summary>
        /// ConfigurationManager returns null for a missing HostServer entry, so construction then
        /// fails with NullReferenceException; a null logger throws ArgumentNullException first.
        /// </summary>
        public EventBusManager(ILogger logger, ComponentController controller)
        {
            if (logger == null) throw new ArgumentNullException("logger");
            _logger = logger;
            _connectionstring = System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
            _controller = controller;
        }

        public void ManageOnErrorEvent(Subscription subscription)
        {
            // The authoring connection stays open for the whole method and is closed explicitly
            // before the using block disposes it.
            EventAuthoring client = new EventAuthoring();
            using (client.CreateConnection())
            {
                client.Connection.Open(_connectionstring);

                // Uses its own separate connection; 0 means the identifier is empty or no event
                // has exactly this name.
                int eventId = GetCustomEventByName(subscription.identifier);
                if (eventId == 0)
                    _logger?.LogInfoMessage(_messageSource, string.Format("No On Workflow Error event with name '{0}' '({1})' found. Creating new On Workflow Error event...", subscription.identifier, subscription.mapping.data.id));

                // The event is saved with the id found (0 when none), and the id returned by
                // UpdateCustomEvent replaces it because the policy mapping must carry the saved
                // event's id.
                if (subscription.state == State.Enabled)
                {
                    // The description joins the subscription description and the mapped process id
                    // with a colon, e.g. "Notify" and "Proc1" give "Notify:Proc1".
                    CustomEvent eventData = new CustomEvent(eventId, subscription.identifier, subscription.description + ":" + subscription.mapping.data.id, _eventIdentifier, _eventData, 3);
                    eventData.SystemID = "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee";
                    eventId = client.UpdateCustomEvent(eventData);
                    var policyMapping = GetPolicyMapping(eventId, subscription.mapping.data);
                    eventData.ActionPolicyMappings.Add(policyMapping);
                    client.UpdateEventPolicyMapping(eventId, policyMapping, 2);
                    _logger?.LogInfoMessage(_messageSource, string.Format("On Workflow Error event created/updated. EventID: {0}", eventId));
                }
                else if (eventId > 0)
                {
                    client.DeleteCustomEventWithMappings(eventId);
                    _logger?.LogInfoMessage(_messageSource, string.Format("On Workflow Error event deleted. EventID: {0}", eventId));
                }
                client.Connection.Close();
            }
        }

        /// <summary>
        /// Mappings are added in the parameter order of _methodSignature: fixed host, connection,
        /// folio, synchronous, impersonation and priority values, plus the subscription's process
        /// id, version and the fields XML.
        /// </summary>
        private PolicyMapping GetPolicyMapping(int eventId, Data subscriptionData)
        {
            var mapping = new PolicyMapping(eventId, _assembly, _assemblyTypeName, _methodSignature);
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("hostName", "system.string", false, true, true),
                new SourceField(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", string.Empty))
                ));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("connStr", "system.string", false, true, true),
                new SourceField(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", string.Empty))
                ));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("processFullname", "system.string", false, true, true),
                new SourceField(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", subscriptionData.id))
                ));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("folio", "system.string", false, true, true),
                new SourceField(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", ""))
                ));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("synchronous", "system.boolean", false, true, true),
                new SourceField(new SourceFieldPart("system.boolean", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", "false"))
                ));

            // The fields XML is a sequence of parts joined in order, literal tag text around one
            // workflow context part per field, so each context part must sit between its CDATA
            // opening and closing literals.
            SourceField fieldsXML = new SourceField();
            fieldsXML.DesignFormating = string.Empty;
            fieldsXML.SourceFieldParts.Add(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", "<fields>"));

            //add Datafields to xml
            foreach (var set in subscriptionData.fields)
            {
                // Only sets whose value holds exactly one smart field that is a text field are
                // mapped; null sets, sets without a value and any other shape add nothing.
                if (set != null && set.value?.smartFields.Count == 1 && set.value.smartFields[0] as ConfiguredSmartFields.TextField is ConfiguredSmartFields.TextField textField)
                {
                    // The data field title becomes the name attribute, e.g. title Reason with text
                    // error_message gives <field type="data" name="Reason"><![CDATA[, then the
                    // process error message, then ]]></field>.
                    DataField dataField = _controller.ResolveReference<DataField>(set.dataFieldReference);
                    fieldsXML.SourceFieldParts.Add(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", string.Format("<field type=\"data\" name=\"{0}\"><![CDATA[", dataField.title)));
                    SourceFieldPart sourceField = new SourceFieldPart();
                    sourceField.IsList = false;
                    sourceField.IsValueType = false;
                    sourceField.DataProvider = "SourceCode.Workflow.Design.WorkflowContextFieldPart";
                    // Maps the text token to a workflow context property and type, e.g. inst_start
                    // gives ProcessStartDate as system.datetime; any other text still adds the
                    // part, with no provider data or type set.
                    switch (textField.text)
                    {
                        case "inst_id":
                            sourceField.DataProviderData = "ProcessId";
                            sourceField.DataType = "system.int32";
                            break;
                        case "set_name":
                            sourceField.DataProviderData = "ProcessName";
                            sourceField.DataType = "system.string";
                            break;
                        case "set_folder":
                            sourceField.DataProviderData = "ProcessCategory";
                            sourceField.DataType = "system.string";
                            break;
                        case "inst_start":
                            sourceField.DataProviderData = "ProcessStartDate";
                            sourceField.DataType = "system.datetime";
                            break;
                        case "inst_originator_name":
                            sourceField.DataProviderData = "ProcessOriginatorFQN";
                            sourceField.DataType = "system.string";
                            break;
                        case "inst_priority":
                            sourceField.DataProviderData = "ProcessPriority";
                            sourceField.DataType = "system.string";
                            break;
                        case "inst_folio":
                            sourceField.DataProviderData = "ProcessFolio";
                            sourceField.DataType = "system.string";
                            break;
                        case "error_message":
                            sourceField.DataProviderData = "ProcessErrorMessage";
                            sourceField.DataType = "system.string";
                            break;
                        case "error_date":
                            sourceField.DataProviderData = "ProcessErrorDate";
                            sourceField.DataType = "system.datetime";
                            break;
                        default:
                            break;
                    }
                    fieldsXML.SourceFieldParts.Add(sourceField);
                    fieldsXML.SourceFieldParts.Add(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", "]]></field>"));
                }
            }
            // With no mapped fields the result is just <fields></fields>.
            fieldsXML.SourceFieldParts.Add(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", "</fields>"));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("fieldsXML", "system.string", false, true, true),
                fieldsXML
                ));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("impersonateUser", "system.string", false, true, true),
                new SourceField(new SourceFieldPart("system.string", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", string.Empty))
                ));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("defaultVersion", "system.int32", false, true, true),
                new SourceField(new SourceFieldPart("system.int32", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", subscriptionData.version.ToString()))
                ));
            mapping.InputMappings.Add(new InputMapping(
                new PolicyField("priority", "system.int32", false, true, true),
                new SourceField(new SourceFieldPart("system.int32", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", "0"))
                ));

            return mapping;
        }

        /// <summary>
        /// Returns 0 for a null or empty name or when no event matches exactly.
        /// </summary>
        private int GetCustomEventByName(string name)
        {
            int eventId = 0;

            if (!string.IsNullOrEmpty(name))
            {
                var client = new SourceCode.EventBus.ClientAPI.Client();
                using (client.CreateConnection())
                {
                    client.Connection.Open(_connectionstring);
                    // The server filter uses only the first character, e.g. "O" for "OnError", so
                    // the loop below must still compare whole names.
                    var xml = client.GetCustomEventsPerFilterAllUsers(name[0].ToString());
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXmlDocument(xml, true);

                    // Scans the children of the document's second top-level node; the first node
                    // whose name attribute equals the name wins, and its id is parsed as an
                    // integer.
                    foreach (XmlNode node in xmldoc.ChildNodes[1].ChildNodes)
                    {
                        if (node.Attributes["name"].InnerText == name)
                        {
                            eventId = int.Parse(node.Attributes["id"].InnerText);
                            break;
                        }
                    }
                    client.Connection.Close();
                }
            }

            return eventId;
        }
    }
}
