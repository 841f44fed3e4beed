/*
 * WCF contract for worklist items: listing them, reading one, updating one or many, and acting on
 * a single item. The actDataField, actXmlField, piDataField and piXmlField query flags recur on
 * the read operations. Query values left out of the URI bind to false. Items are addressed by a
 * serial number placed in parentheses in the path, such as "Items(5_12)". Action operations add
 * their target or duration as a query value. Bodies are bare XML handled by XmlSerializer.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using SourceCode.Services.DataContracts;
using SourceCode.Services.DataContracts.Filter;

namespace SourceCode.Services.ServiceContracts
{
	[ServiceContract(Namespace = "http://schemas.k2.example/task/d1")]
	[XmlSerializerFormat]
	public interface ITaskService
	{
		#region UpdateTasks
		/// <summary>
		/// Updates a batch of tasks posted as one UpdateTaskCollection body and returns a
		/// MultipleOperationResult. Unlike every other operation in this contract, it declares no
		/// Failure fault contract.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = WebRequestMethods.Http.Post, BodyStyle = WebMessageBodyStyle.Bare,
			UriTemplate = "Items/UpdateTasks", RequestFormat = WebMessageFormat.Xml, 
			ResponseFormat = WebMessageFormat.Xml)]
		[ServiceKnownType(typeof(Atom10FeedFormatter))]
		MultipleOperationResult UpdateTasks(UpdateTaskCollection tasks);
		#endregion

		#region UpdateTask
		/// <summary>
		/// Updates a single task posted as the body and returns no content.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = WebRequestMethods.Http.Post, BodyStyle = WebMessageBodyStyle.Bare,
			UriTemplate = "Items/UpdateTask", RequestFormat = WebMessageFormat.Xml,
			ResponseFormat = WebMessageFormat.Xml)]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		[FaultContract(typeof(Failure))]
		void UpdateTask(UpdateTask task);
		#endregion

		#region GetTasks
		/// <summary>
		/// A plain GET on "Items" returns the current user's list, and the four query flags are
		/// optional. For example, "Items?piDataField=true" sets only that flag.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "Items?actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}",
			ResponseFormat = WebMessageFormat.Xml)]
		[FaultContract(typeof(Failure))]
		[ServiceKnownType(typeof(Atom10FeedFormatter))]
		TaskCollection GetTasks(bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);
		#endregion

		#region GetTasksFiltered
		/// <summary>
		/// Uses POST instead of GET so that the Criteria filter can travel as the bare request
		/// body. The same four flags are read from the query string.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = WebRequestMethods.Http.Post, BodyStyle = WebMessageBodyStyle.Bare,
			UriTemplate = "Items/Filtered?actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
		[FaultContract(typeof(Failure))]
		[ServiceKnownType(typeof(Atom10FeedFormatter))]
		TaskCollection GetTasksFiltered(Criteria filter, bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);
		#endregion

		#region GetTask
		/// <summary>
		/// WCF binds template variables by name, so the parameter order here need not match the
		/// URI. For example, "Items(5_12)?allocate=true" binds serialNumber "5_12" from the path
		/// and allocate true from the query.
		/// </summary>
		[OperationContract]
		[WebGet(ResponseFormat = WebMessageFormat.Xml,
			UriTemplate = "Items({serialNumber})?allocate={allocate}&actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}")]
		[FaultContract(typeof(Failure))]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		Task GetTask(bool allocate, string serialNumber, bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);
		#endregion

		#region SleepWorklistItem
		/// <summary>
		/// The serial number comes from the path and duration from the "duration" query value.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Items({serialNumber})/Actions/Sleep?duration={duration}",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[FaultContract(typeof(Failure))]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		void SleepWorklistItem(string serialNumber, object duration);
		#endregion

		#region RedirectWorklistItem
		/// <summary>
		/// The serial number comes from the path. The destination comes from the query, as in
		/// "Items(5_12)/Actions/Redirect?destination=x".
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Items({serialNumber})/Actions/Redirect?destination={destination}",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[FaultContract(typeof(Failure))]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		void RedirectWorklistItem(string serialNumber, string destination);
		#endregion

		#region DelegateWorklistItem

        /// <summary>
        /// Same URI shape and binding as Redirect, but the path ends in "Actions/Delegate".
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Items({serialNumber})/Actions/Delegate?destination={destination}",
            RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        [FaultContract(typeof(Failure))]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        void DelegateWorklistItem(string serialNumber, string destination);
        #endregion

		#region ReleaseWorklistItem
		/// <summary>
		/// Takes only the serial number from the path. It has no query values and returns nothing.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Items({serialNumber})/Actions/Release",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[FaultContract(typeof(Failure))]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		void ReleaseWorklistItem(string serialNumber);
		#endregion
	}
}
