/*
 * WCF contract with a single HTTP GET operation at the relative path "WhoAmI". It returns the
 * calling user's name as a bare XML string, serialized with XmlSerializer. Errors are declared as
 * Failure faults.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using SourceCode.Services.DataContracts;

namespace SourceCode.Services.ServiceContracts
{
	[ServiceContract(Namespace = "http://schemas.k2.example/core/d1")]
	[XmlSerializerFormat]
	public interface ICoreService
	{
		/// <summary>
		/// Gets the user name of the authenticated user invoking
		/// this service.
		/// </summary>
		[OperationContract(Name = "WhoAmI")]
		[FaultContract(typeof(Failure))]
		[WebInvoke(Method = WebRequestMethods.Http.Get, UriTemplate = "WhoAmI",
			RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		[ServiceKnownType(typeof(Atom10ItemFormatter))]
		string WhoAmI();
	}
}
