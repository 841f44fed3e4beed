/*
 * Response payload describing a server event raised inside a workflow instance. Its members
 * serialize in a fixed order and under fixed names. Data fields and item references are held as
 * JObject values and are also exposed as string copies computed on each read. The class supplies
 * its own Swagger example through the SchemaProvider base class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models
{
  public class ServerEventDataResponse : SchemaProvider
  {
    [JsonProperty(PropertyName = "serialNumber", Order = 1)]
    public string SerialNumber { get; internal set; }

    /// <summary>
    /// JsonIgnore takes precedence over the JsonProperty attribute, so workflowID is never written
    /// to JSON.
    /// </summary>
    [JsonIgnore]
    [JsonProperty(PropertyName = "workflowID", Order = 2)]
    public int WorkflowID { get; set; }

    [JsonProperty(PropertyName = "workflowName", Order = 3)]
    public string WorkflowName { get; set; }

    [JsonProperty(PropertyName = "workflowDisplayName", Order = 4)]
    public string WorkflowDisplayName { get; set; }

    [JsonProperty(PropertyName = "workflowCategory", Order = 5)]
    public string WorkflowCategory { get; set; }

    [JsonProperty(PropertyName = "workflowInstanceID", Order = 6)]
    public int WorkflowInstanceID { get; set; }

    [JsonProperty(PropertyName = "workflowInstanceFolio", Order = 7)]
    public string WorkflowInstanceFolio { get; set; }

    [JsonProperty(PropertyName = "activityInstanceID", Order = 8)]
    public int ActivityInstanceID { get; set; }

    [JsonProperty(PropertyName = "activityInstanceDestinationID", Order = 9)]
    public int ActivityInstanceDestinationID { get; set; }

    [JsonProperty(PropertyName = "activityName", Order = 10)]
    public string ActivityName { get; set; }

    [JsonProperty(PropertyName = "eventName", Order = 11)]
    public string EventName { get; set; }

    [JsonProperty(PropertyName = "eventDescription", Order = 12)]
    public string EventDescription { get; set; }

    /// <summary>
    /// Also ignored during serialization, despite the JsonProperty attribute.
    /// </summary>
    [JsonIgnore]
    [JsonProperty(PropertyName = "originator", Order = 13)]
    public User Originator { get; set; }

    [JsonProperty(PropertyName = "eventInstance", Order = 14)]
    public IEventInstance EventInstance { get; internal set; }

    /// <summary>
    /// Free-form JSON object whose shape depends on the workflow's data fields.
    /// </summary>
    [JsonProperty(PropertyName = "dataFields", Order = 15)]
    public JObject WorkfowInstanceDataFieldsJson { get; set; }


    [JsonProperty(PropertyName = "xmlFields", Order = 16)]
    public IEnumerable<UserDefinedXmlField> WorkflowInstanceXmlFields { get; set; }


    [JsonProperty(PropertyName = "itemReferences", Order = 17)]
    public JObject ItemReferencesJson { get; set; }

    /// <summary>
    /// Computed from the JObject on each read. It is null when the object is null, and otherwise is
    /// the indented text that JToken.ToString produces.
    /// </summary>
    [JsonProperty(PropertyName = "workflowInstanceDataFieldsString", Order = 18)]
    public string WorkflowInstanceDataFieldsString => WorkfowInstanceDataFieldsJson?.ToString();

    /// <summary>
    /// Same derivation as the data-fields string, applied to ItemReferencesJson.
    /// </summary>
    [JsonProperty(PropertyName = "itemReferencesString", Order = 19)]
    public string ItemReferencesString => ItemReferencesJson?.ToString();

    [JsonProperty(PropertyName = "viewFlowURL", Order = 20)]
    public string ViewFlowURL { get; set; }

    /// <summary>
    /// The example is built by the base GetSwaggerExample for this type, with justValidJson passed
    /// as true.
    /// </summary>
    public override object CreateExample() { return GetSwaggerExample<ServerEventDataResponse>(justValidJson: true); }
  }
}
