using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using SourceCode.Services.DataContracts;
using SourceCode.Services.DataContracts.Filter;

namespace SourceCode.Services.ServiceContracts
{
    /// <summary>
    /// Worklist Navigational Service using the Atom data format.
    /// http://www.ietf.org/rfc/rfc4287.txt
    /// Example URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})
    /// </summary>
    [NavigationServiceAttribute]
    [ServiceContract(Namespace = "http://schemas.workflow.example/worklist/d1:navigation")]
    [XmlSerializerFormat]
    public interface IWorklistNavigationService : IWorklistService
    {
        /// <summary>
        /// Opens the actions collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/Actions
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Actions",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        ActionCollection OpenWorklistItemActions(string serialNumber);

        /// <summary>
        /// Opens the a specific action of a specified worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/Actions({actionName})
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Actions({actionName})",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        Action OpenWorklistItemAction(string serialNumber, string actionName);

        /// <summary>
        /// Opens the process instance collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ProcessInstance
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ProcessInstance?piDataField={piDataField}&piXmlField={piXmlField}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        ProcessInstance OpenWorklistItemProcessInstance(string serialNumber, bool piDataField, bool piXmlField);

        /// <summary>
        /// Opens the process instance data field collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ProcessInstance/DataFields
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ProcessInstance/DataFields",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        DataFieldCollection OpenWorklistItemProcessInstanceDataFields(string serialNumber);

        /// <summary>
        /// Opens a specific process instance data field of a specified worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ProcessInstance/DataFields({dataFieldName})
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ProcessInstance/DataFields({dataFieldName})",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        DataField OpenWorklistItemProcessInstanceDataField(string serialNumber, string dataFieldName);

        /// <summary>
        /// Opens the process instance xml field collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ProcessInstance/XmlFields
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ProcessInstance/XmlFields",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        XmlFieldCollection OpenWorklistItemProcessInstanceXmlFields(string serialNumber);

        /// <summary>
        /// Opens a specific process instance xml field of a specified worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ProcessInstance/XmlFields({xmlFieldName})
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ProcessInstance/XmlFields({xmlFieldName})",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        XmlField OpenWorklistItemProcessInstanceXmlField(string serialNumber, string xmlFieldName);

        /// <summary>
        /// Opens the activity instance destination collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ActivityInstanceDestination
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ActivityInstanceDestination?actDataField={actDataField}&actXmlField={actXmlField}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        ActivityInstanceDestination OpenWorklistItemActivityInstanceDestination(string serialNumber, bool actDataField, bool actXmlField);

        /// <summary>
        /// Opens the activity instance data field collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ActivityInstanceDestination/DataFields
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ActivityInstanceDestination/DataFields",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        DataFieldCollection OpenWorklistItemActivityInstanceDestinationDataFields(string serialNumber);

        /// <summary>
        /// Opens a specific activity instance data field of a specified worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ActivityInstanceDestination/DataFields({dataFieldName})
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ActivityInstanceDestination/DataFields({dataFieldName})",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        DataField OpenWorklistItemActivityInstanceDestinationDataField(string serialNumber, string dataFieldName);

        /// <summary>
        /// Opens the activity instance xml field collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ActivityInstanceDestination/XmlFields
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ActivityInstanceDestination/XmlFields",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        XmlFieldCollection OpenWorklistItemActivityInstanceDestinationXmlFields(string serialNumber);

        /// <summary>
        /// Opens a specific activity instance xml field of a specified worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/ActivityInstanceDestination/XmlFields({xmlFieldName})
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/ActivityInstanceDestination/XmlFields({xmlFieldName})",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        XmlField OpenWorklistItemActivityInstanceDestinationXmlField(string serialNumber, string xmlFieldName);

        /// <summary>
        /// Opens the event instance of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/EventInstance
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/EventInstance",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        EventInstance OpenWorklistItemEventInstance(string serialNumber);

        /// <summary>
        /// Open the destination collection of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/Destinations
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Destinations",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        DestinationCollection OpenWorklistItemDestinations(string serialNumber);

        /// <summary>
        /// Open  a specific destination of a specific worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/navigation/Items({serialNumber})/Destinations({index})
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Destinations({index})",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        Destination OpenWorklistItemDestination(string serialNumber, string index);
    }
}
