using System;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Backend
{
	/// <summary>
	/// The kinds of backend calls a connector offers; a connector combines the flags it supports.
	/// </summary>
	[Flags]
	public enum SupportedPackages
	{
		RFC = 1,
		RFC_BACKEND = 2,
		QUERIES = 4,
		WEBMETHODS = 8,
		BackendMethods = 16,
		Invoke = RFC,
		Query = QUERIES
	}
}
