/*
 * WCF contract for starting, updating and opening process instances over HTTP with XML bodies.
 * Bare body style means a request or response body is the ProcessInstance XML itself, with no
 * wrapper element. Boolean options come from the query string, and a query value left out of the
 * URI binds to its default of false. All four operations declare Failure faults.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using SourceCode.Services.DataContracts;

namespace SourceCode.Services.ServiceContracts
{
	[ServiceContract(Namespace = "http://schemas.k2.example/process/d1")]
	[XmlSerializerFormat]
	public interface IProcessService
	{
		#region StartNewProcessInstance
		/// <summary>
		/// The instance to start is posted as the body. The flags come from the query, for example
		/// "Instances/StartInstance?synchronous=true&amp;piDataField=true" sets those two and
		/// leaves the other three false.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebInvoke(Method = WebRequestMethods.Http.Post, BodyStyle = WebMessageBodyStyle.Bare, 
			UriTemplate = "Instances/StartInstance?synchronous={synchronous}&actDataField={actDataField}&actXmlField={actXmlField}&piDataField={piDataField}&piXmlField={piXmlField}", 
			RequestFormat = WebMessageFormat.Xml, ResponseFormat=WebMessageFormat.Xml)]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		ProcessInstance StartNewProcessInstance(ProcessInstance processInstance, bool synchronous,
			bool actDataField, bool actXmlField, bool piDataField, bool piXmlField);
		#endregion

		#region UpdateProcessInstance
		/// <summary>
		/// The whole instance is posted as the body. The operation has no response content.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebInvoke(Method = WebRequestMethods.Http.Post, BodyStyle = WebMessageBodyStyle.Bare,
			UriTemplate = "Instances/UpdateProcessInstance", RequestFormat = WebMessageFormat.Xml,
			ResponseFormat=WebMessageFormat.Xml)]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		void UpdateProcessInstance(ProcessInstance processInstance);
		#endregion

		#region OpenProcessInstance
		/// <summary>
		/// A GET on "Instances(7)?piDataField=true&amp;piXmlField=false" binds the id "7" from the
		/// path and the two flags from the query.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebInvoke(UriTemplate = "Instances({processInstanceId})?piDataField={piDataField}&piXmlField={piXmlField}", 
			Method = WebRequestMethods.Http.Get, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml,
			BodyStyle = WebMessageBodyStyle.Bare)]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		ProcessInstance OpenProcessInstance(string processInstanceId, bool piDataField, bool piXmlField);
		#endregion

		#region StartNewProcessInstanceScalar

		/// <summary>
		/// Starts an instance with a single GET and no body: fullName comes from the path and folio
		/// and synchronous from the query. It returns a long rather than a ProcessInstance.
		/// FaultContractAttribute is the same attribute written elsewhere as FaultContract.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = WebRequestMethods.Http.Get, BodyStyle = WebMessageBodyStyle.Bare,
			UriTemplate = "Definitions({fullName})/StartInstance?folio={folio}&synchronous={synchronous}",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
		[FaultContractAttribute(typeof(Failure))]
		long StartNewProcessInstanceScalar(string fullName, string folio, bool synchronous);
		#endregion
	}
}
