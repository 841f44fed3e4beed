/*
 * Internal request body that names a database server and a database.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("SetProviderDatabaseRequest")]
	internal struct SetProviderDatabaseRequest
	{
		private const string ElementName = "SetProviderDatabaseRequest";

		/// <summary>
		/// AllowNull requires the key to be present when read but lets it be null. DatabaseName
		/// uses Default, so it may be missing.
		/// </summary>
		[JsonProperty("ServerFqn", Order = 1, Required = Required.AllowNull)]
		internal string ServerFqn { get; private set; }

		[JsonProperty("DatabaseName", Order = 2, Required = Required.Default)]
		internal string DatabaseName { get; private set; }

		/// <summary>
		/// Calling this() zero-fills the struct first so that the auto-property setters can be
		/// called.
		/// </summary>
		internal SetProviderDatabaseRequest(string serverFqn, string databaseName) : this()
		{
			ServerFqn = serverFqn;
			DatabaseName = databaseName;
		}
	}
}
