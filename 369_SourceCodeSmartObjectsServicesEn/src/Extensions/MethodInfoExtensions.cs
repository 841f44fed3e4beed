/*
 * Decides whether a reflected method is a SOAP web method by looking for an RPC-style or
 * document-style SOAP method attribute declared directly on it.
 */
using System.Reflection;
using System.Web.Services.Protocols;

namespace SourceCode.SmartObjects.Services.Endpoints.WebService.Extensions
{
	public static class MethodInfoExtensions
	{
		public static bool IsSupportedSoapMethod(this MethodInfo method)
		{
			if (method.GetCustomAttributes(typeof(SoapRpcMethodAttribute), false).Length > 0 || method.GetCustomAttributes(typeof(SoapDocumentMethodAttribute), false).Length > 0)
			{
				return true;
			}

			return false;
		}
	}
}
