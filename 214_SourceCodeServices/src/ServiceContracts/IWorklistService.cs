using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Syndication;
using System.Xml;
using SourceCode.Services.DataContracts;
using SourceCode.Services.DataContracts.Filter;

namespace SourceCode.Services.ServiceContracts
{
    /// <summary>
    /// Worklist information processing service.
    /// Example URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items(38908418)?allocate=False&actDataField=True&actXmlField=True&piDataField=True&piXmlField=True
    /// Example URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items(38908418)/Actions(Approve)/Execute?synchronous=False
    /// </summary>
    [XmlSerializerFormat]
    [ServiceContract(Namespace = "http://schemas.workflow.example/worklist/d1")]
    public interface IWorklistService
    {
        /// <summary>
        /// Opens a filtered worklist collection based on credentials ( logged in user or user provided as a URI parameter ).
        /// URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items?actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        WorklistItemCollection OpenWorklist(bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);

        /// <summary>
        /// Opens a worklist collection filtered by the posted criteria.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items/Filtered
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "POST", UriTemplate = "Items/Filtered?actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        WorklistItemCollection OpenWorklistFiltered(Criteria filter, bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);

        /// <summary>
        /// Open a specific worklist item.
        /// Allows to specify whether or not to set record to allocated during retrieval.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items({serialNumber})
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})?allocate={allocate}&actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        WorklistItem OpenWorklistItem(string serialNumber, bool allocate, bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);

        /// <summary>
        /// Executes specific action of a specified worklist item by serial number.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items({serialNumber})/Actions({action})/Execute
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="action"></param>
        /// <param name="synchronous"></param>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Actions({action})/Execute?synchronous={synchronous}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        void ExecuteActionBySerial(string serialNumber, string action, bool synchronous);

        /// <summary>
        /// Executes specific action of a specified worklist item.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items/ExecuteAction
        /// </summary>
        /// <param name="item"></param>
        /// <param name="action"></param>
        /// <param name="synchronous"></param>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "POST", UriTemplate = "Items/ExecuteAction?action={action}&synchronous={synchronous}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        void ExecuteActionByWorklistItem(WorklistItem item, string action, bool synchronous);

        /// <summary>
        /// Searches the worklist for items based on criteria provided as URI parameters.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items/SearchForWorklistItems
        /// </summary>
        /// <param name="processFullName"></param>
        /// <param name="folio"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10FeedFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items/SearchForWorklistItems?processFullName={processFullName}&folio={folio}&actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        WorklistItemCollection SearchForWorklistItems(string processFullName, string folio, bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);

        /// <summary>
        /// Sleeps specified worklist item for provided amount of time.
        /// URI: http://server/sitedirectory/workflow/worklist.svc/atom/Items({serialNumber})/Actions/Sleep
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Actions/Sleep?duration={duration}", 
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        void SleepWorklistItem(string serialNumber, object duration);

        /// <summary>
        /// Redirects specified worklist item to provided destination.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="destination"></param>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Actions/Redirect?destination={destination}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        void RedirectWorklistItem(string serialNumber, string destination);

        /// <summary>
        /// Delegates specified worklist item for provided destination
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="destination"></param>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Actions/Delegate?destination={destination}",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        void DelegateWorklistItem(string serialNumber, string destination);

        /// <summary>
        /// Releases specified worklist item.
        /// </summary>
        /// <param name="serialNumber"></param>
        [OperationContract]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        [WebInvoke(Method = "GET", UriTemplate = "Items({serialNumber})/Actions/Release",
        BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml,
        ResponseFormat = WebMessageFormat.Xml)]
        void ReleaseWorklistItem(string serialNumber);
    }
}
