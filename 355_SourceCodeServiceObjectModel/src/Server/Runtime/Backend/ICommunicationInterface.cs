using System.Drawing;

using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Backend
{
	/// <summary>
	/// The entry class of a connector assembly (its "CommunicationInterface"): it hands out the
	/// backend server and tells what the connector supports and which settings it needs.
	/// </summary>
	public interface ICommunicationInterface
	{
		ServiceObjectModelServer GetServiceObjectModelServerInstance();
		SupportedPackages GetSupportedPackages();
		Image GetLogoBitmap();
		ProxyParameterList GetDefinedConnectionParameters();
		ProxyParameterList GetCollectionByParamName(ProxyParameterList _params, string _name);
	}
}
