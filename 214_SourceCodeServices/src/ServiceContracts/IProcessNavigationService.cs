/*
 * Extends the process contract with read-only GETs that navigate into one process instance's data
 * fields and XML fields. An implementer therefore provides all four inherited process operations
 * as well as these four. Each operation takes the instance id from the path. Collection reads
 * register the Atom feed formatter, and single-field reads register the Atom item formatter. The
 * contract uses its own namespace and carries NavigationServiceAttribute.
 */
using System;
using System.CodeDom.Compiler;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using SourceCode.Services.DataContracts;

namespace SourceCode.Services.ServiceContracts
{
	[ServiceContract(Namespace = "http://schemas.k2.example/process/d1:navigation")]
	[XmlSerializerFormat]
	[NavigationServiceAttribute]
	public interface IProcessNavigationService
		: IProcessService
	{
		#region GetProcessInstanceDataFields
		/// <summary>
		/// For example, a GET on "Instances(42)/DataFields" binds processInstanceId to the string
		/// "42". The id is a string because it comes from a path segment.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Instances({processInstanceId})/DataFields", 
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[ServiceKnownType(typeof(Atom10FeedFormatter))]
		DataFieldCollection GetProcessInstanceDataFields(string processInstanceId);
		#endregion

		#region GetProcessInstanceDataField
		/// <summary>
		/// A GET on "Instances(42)/DataFields(Amount)" binds "42" and "Amount". Both values are
		/// strings taken from the path.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Instances({processInstanceId})/DataFields({dataFieldName})",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		DataField GetProcessInstanceDataField(string processInstanceId, string dataFieldName);
		#endregion

		#region GetProcessInstanceXmlFields
		/// <summary>
		/// Same shape as the data-field list, but it returns the instance's XML fields.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Instances({processInstanceId})/XmlFields", 
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[ServiceKnownType(typeof(Atom10FeedFormatter))]
		XmlFieldCollection GetProcessInstanceXmlFields(string processInstanceId);
		#endregion

		#region GetProcessInstanceXmlField
		/// <summary>
		/// A GET on "Instances(42)/XmlFields(Doc)" binds the id and the field name from the path,
		/// as the single data-field read does.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "Instances({processInstanceId})/XmlFields({xmlFieldName})",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		XmlField GetProcessInstanceXmlField(string processInstanceId, string xmlFieldName);
		#endregion
	}
}
