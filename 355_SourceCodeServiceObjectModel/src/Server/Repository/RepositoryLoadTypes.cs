using System;

namespace SourceCode.ServiceObjectModel.Server.Repository
{
	/// <summary>
	/// The parts of the server information GetComponentRepository loads; ONLY_SERVER_INFO loads
	/// none of them.
	/// </summary>
	[Flags]
	public enum RepositoryLoadTypes
	{
		ONLY_SERVER_INFO = 0,
		DEVELOPER_SEAT_INFO = 1,
		COMPONENTS = 2,
		WITH_BINARIES = 4,
		APPLICATION_SERVER = 8,
		WITH_APPLICATION_BINARIES = 16,
		CONNECTORS = 32,
		FOREIGN_COORDINATORS = 64,
		Default = WITH_BINARIES | COMPONENTS | APPLICATION_SERVER | CONNECTORS,
		LoadApplication = APPLICATION_SERVER | WITH_APPLICATION_BINARIES,
		// The global components with their metadata, without application instances or connectors.
		GlobalOnly = WITH_BINARIES | COMPONENTS
	}
}
